using RallaLix.Engine.Html.Engine;
using RallaLix.Awt;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Layout
{
    /// <summary>An inline fragment is a part of an inline box that appears in a
    /// line box</summary>
    public class InlineFragment
    {
        /// <summary>A pointer to the actual inline box</summary>
        public Box box;

        /// <summary>
        /// If this fragment represents text then an actual string containing this
        /// text otherwise null
        /// </summary>
        public string? text;

        public float x;

        public float y;

        public float width;

        public float height;

        /// <summary>Baseline of the text in this fragment</summary>
        public float baseline;

        /// <summary>
        /// Extra space added by justification, kept apart from the natural width.
        /// </summary>
        public float justification;

        /// <summary>Bidi level if this fragment contains text</summary>
        public sbyte bidiLevel;

        /// <summary>
        /// If this fragment contains text then this is the font that describes how
        /// to draw it at the given size
        /// </summary>
        public Font? font;

        /// <summary>A list of pointers to actual inline boxes that precede</summary>
        public List<InlineBox>? ancestors;

        /// <summary>
        /// Indicates if the actual inline box starts in the next fragment -- needed
        /// for table of contents generation
        /// </summary>
        public bool startsBox;

        /// <summary>
        /// Indicates that the actual inline box ends in this fragment -- needed for
        /// table of contents generation
        /// </summary>
        public bool endsBox;

        /// <summary>Marker for static position of a BFC / removed FP of this fragment</summary>
        public bool staticPositionMarker;

        /// <returns>true if this fragment represents text, false otherwise</returns>
        public virtual bool IsText()
        {
            // Text-ness rests on null alone, so an empty string still counts as a text fragment.
            return text != null;
        }

        /// <returns>the x position plus the fragment's width</returns>
        public virtual float Right()
        {
            // Right edge in the same coordinates as x; with x 10 and width 25 it gives 35.
            return x + width;
        }

        /// <returns>the y position plus the fragment's height</returns>
        public virtual float Bottom()
        {
            // Bottom edge in the same coordinates as y; with y 4 and height 12 it gives 16.
            return y + height;
        }

        public override string ToString()
        {
            // Text fragments show their quoted text; other fragments show their box instead, so
            // output tells the two kinds apart.
            return "Fragment[" + (text != null ? "'" + text + "'" : JString.ValueOf
                ((object)box)) + "," + JString.ValueOf(x) + "," + JString.ValueOf(y) + "]";
        }
    }
}

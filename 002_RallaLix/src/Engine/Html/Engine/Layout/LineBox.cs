/*
 * Represents one laid-out line as an ordered list of inline fragments plus the line's position,
 * size and baseline, which callers set directly.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Layout
{
    public class LineBox
    {
        public readonly List<InlineFragment> fragments = new ArrayList<InlineFragment>(4);
        public float x;
        public float y;
        public float width;
        public float height;
        public float baseline;

        public virtual void Add(InlineFragment f)
        {
            fragments.Add(f);
        }

        public virtual bool IsEmpty()
        {
            return fragments.IsEmpty();
        }

        /// <summary>
        /// The bottom edge is y plus height, so a line at y 10 with height 18 ends at 28.
        /// </summary>
        public virtual float Bottom()
        {
            return y + height;
        }

        public override string ToString()
        {
            return "Line(" + JString.ValueOf(x) + "," + JString.ValueOf(y) + " " + JString.ValueOf(width) + "x" + JString.ValueOf(height) + " frag=" + fragments.Size() + ")";
        }
    }
}

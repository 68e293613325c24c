using RallaLix.Engine.Html.Engine;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;

namespace RallaLix.Engine.Html.Engine.Layout
{
    /// <summary>An inline box corresponds to a node in the DOM graph.</summary>
    /// <remarks>
    /// An inline box corresponds to a node in the DOM graph. While the node is
    /// broken down in numerous line boxes, it has only one associated inline
    /// box. The inline box acts as a container for child inline boxes but does
    /// not participate in semantic layout.
    /// </remarks>
    public class InlineBox : Box
    {
        /// <summary>
        /// Set when this box must end the current line regardless of remaining width.
        /// </summary>
        public bool forcedBreak;

        /// <summary>
        /// Marks a box that carries only the first letter of its element's text.
        /// </summary>
        public bool firstLetter;

        /// <param name="style">the computed style that describes this box</param>
        /// <param name="element">the DOM node that this box belongs to</param>
        public InlineBox(ComputedStyle style, Element element) : base(style, element
            )
        {
        }

        /// <returns>false</returns>
        public override bool IsBlockLevel()
        {
            // Inline boxes always report as inline, even when they hold block-level children
            // through the fragments of their lines.
            return false;
        }
    }
}

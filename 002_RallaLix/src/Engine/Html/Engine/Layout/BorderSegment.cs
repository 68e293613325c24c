using RallaLix.Awt;
namespace RallaLix.Engine.Html.Engine.Layout
{
    /// <summary>A single-side border rectangle with its CSS border-style and resolved color.</summary>
    public sealed class BorderSegment
    {
        /// <summary>
        /// All fields are readonly and set only by the constructor, though the rectangle object
        /// itself stays mutable through this reference.
        /// </summary>
        public readonly Rectangle2D.Float rect;

        public readonly string style;

        public readonly Color color;

        public BorderSegment(Rectangle2D.Float rect, string style, Color color)
        {
            this.rect = rect;
            this.style = style;
            this.color = color;
        }
    }
}

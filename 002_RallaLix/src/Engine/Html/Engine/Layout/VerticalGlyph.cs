/*
 * Holds one character of vertical text with its font and color. The character, font, color and
 * rotation flag are fixed at construction. Position, sizes, the remaining flags and an optional
 * atom box stay public and mutable, and logical and origin start at -1.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Stream;
using RallaLix.Engine.Fonts;

namespace RallaLix.Engine.Html.Engine.Layout
{
	public sealed class VerticalGlyph
	{
		public readonly string ch;

		public readonly Font font;

		public readonly Color color;

		public float x, y, cellWidth, advance;

		public readonly bool rotated;

		public bool counterClockwise;

		/// <summary>
		/// Vertical substitute glyph, or -1 if none is used for this character.
		/// </summary>
		public int verticalGlyph = -1;

		public bool combined;

		public Box atom;

		public int logical = -1;

		public bool spaced;

		public bool rtl;

		public float origin = -1;

		public VerticalGlyph(string ch, Font font, Color color, bool rotated)
		{
			this.ch = ch;
			this.font = font;
			this.color = color;
			this.rotated = rotated;
		}
	}
}

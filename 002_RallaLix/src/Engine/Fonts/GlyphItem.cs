/*
 * Holds a glyph code, x/y position, width and utf32 value, plus a growable array of ints appended
 * one at a time through AddGlyphComponent.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Fonts {
	/// <summary>GlyphItem Class.</summary>
	public class GlyphItem {
		public int glyphCode;

		public int posx;

		public int posy;

		public int[] chars;

		public int utf32;

		public int width;

		public GlyphItem() {
		}

		public virtual void AddGlyphComponent(int i) {
			if (chars == null) {
				chars = new int[1];
				chars[0] = i;
			}
			else {
				// Each call copies into an array one element longer, so appending n components
				// costs O(n²) copying in total.
				int[] tmp = new int[chars.Length + 1];
				JSystem.Arraycopy(chars, 0, tmp, 0, chars.Length);
				tmp[chars.Length] = i;
				chars = tmp;
			}
		}

		public override string ToString() {
			// Shows at most the first two entries of chars, concatenated with no separator.
			return "GLYPH: " + glyphCode + " X: " + posx + " WIDTH: " + width + " AND: " + (chars != null ? chars[0].ToString() + (chars.Length > 1 ? chars[1].ToString() : "") : "None");
		}
	}
}

/*
 * FontMetrics for a Font whose string widths come from a CachedFontMetrics instead of the base
 * class. It also carries a setFont flag that is only stored and reported back.
 */
using RallaLix.Awt;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Fonts {
	/// <summary>FontMetrics Class.</summary>
	public class SpecialFontMetrics : FontMetrics {
		private CachedFontMetrics cfm;

		readonly bool setFont;

		public virtual CachedFontMetrics GetCfm() {
			return cfm;
		}

		public SpecialFontMetrics(Font font, CachedFontMetrics cfm) : this(font, cfm, false) {
		}

		public SpecialFontMetrics(Font font, CachedFontMetrics cfm, bool setFont) : base(font) {
			this.cfm = cfm;
			this.setFont = setFont;
		}

		public virtual bool IsSetFont() {
			return setFont;
		}

		public override int StringWidth(string str) {
			try {
				// Converts the width from GetStringWidth with JavaCast.ToInt; an IOException from
				// the cache is swallowed and reported as width 0.
				return JavaCast.ToInt(cfm.GetStringWidth(str, false));
			}
			catch (System.IO.IOException ignored) {
				_ = ignored;
				return 0;
			}
		}
	}
}

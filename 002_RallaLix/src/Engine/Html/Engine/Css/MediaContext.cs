using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css
{
	/// <summary>Output medium used to evaluate <c>@media</c> queries.</summary>
	/// <remarks>
	/// Output medium used to evaluate <c>@media</c> queries. Lengths are CSS pixels.
	/// </remarks>
	public class MediaContext
	{
		public string type;

		/// <summary>Media types a query may name besides <c>type</c> / <c>all</c>, each evaluating true in its own right.
		/// </summary>
		public readonly Set<string> additionalTypes;

		public float widthPx;

		public float heightPx;

		public float dpi;

		public bool darkMode;

		public bool monochrome;

		public string orientation;

		/// <summary>
		/// The default is a 1024x768 landscape screen at 96 dpi, with darkMode and monochrome
		/// false.
		/// </summary>
		public MediaContext()
		{
			type = Keyword.SCREEN;
			additionalTypes = new HashSet<string>(4);
			widthPx = 1024f;
			heightPx = 768f;
			dpi = 96f;
			orientation = Keyword.LANDSCAPE;
		}

		/// <summary>
		/// The defaults are assigned first and then overwritten; dpi stays 96. Orientation is
		/// derived from the size, and equal width and height count as portrait.
		/// </summary>
		public MediaContext(string type, float widthPx, float heightPx)
		{
			this.type = Keyword.SCREEN;
			additionalTypes = new HashSet<string>(4);
			this.widthPx = 1024f;
			this.heightPx = 768f;
			dpi = 96f;
			orientation = Keyword.LANDSCAPE;
			this.type = type;
			this.widthPx = widthPx;
			this.heightPx = heightPx;
			this.orientation = widthPx > heightPx ? Keyword.LANDSCAPE : Keyword.PORTRAIT;
		}

		public static MediaContext Screen(float w, float h)
		{
			return new MediaContext(Keyword.SCREEN, w, h);
		}

		public static MediaContext Print(float w, float h)
		{
			return new MediaContext(Keyword.PRINT, w, h);
		}
	}
}

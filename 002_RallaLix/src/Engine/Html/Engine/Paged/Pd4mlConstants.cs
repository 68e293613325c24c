namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>
	/// Names and style pieces used while page headers, footers and page-number anchors are
	/// rendered and looked up.
	/// </summary>
	public static class Pd4mlConstants
	{
		/// <summary>Never filled: the members read from here are hidden strings.</summary>
		private static string[] slots;

		public const string A = "a";

		public const string Name = "name";

		internal static string Pd4mlBoxContainer => slots[0];

		internal static string ForwardedDocHeightProperty => slots[1];

		internal static string MarkerAttrClass => slots[2];

		internal static string MarkupClassBlock1 => slots[3];

		internal static string MarkupClassBlock2 => slots[4];

		internal static string MarkupClassPage3 => slots[5];

		internal static string Pd4mlPageW => slots[6];

		internal static string PageH => slots[7];

		internal static string Pd4mlPageH => slots[8];

		internal static string StyleSuffix => slots[9];

		internal static string PlaceholderPageNumber => slots[10];

		internal static string PlaceholderPageCount => slots[11];
	}
}

namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>
	/// Names and style pieces used while page headers, footers and page-number anchors are
	/// rendered and looked up.
	/// </summary>
	public static class Pd4mlConstants
	{
		public const string A = "a";

		public const string Name = "name";

		public const string Pd4mlBoxContainer = "body";

		public const string ForwardedDocHeightProperty = "height";

		/// <summary>The style attribute, the same slot <see cref="WatermarkResolver"/> sets.</summary>
		public static string MarkerAttrClass => baa.bgq.hR();

		public const string MarkupClassBlock1 = ";";

		public const string MarkupClassBlock2 = "margin:0;padding:0;";

		public const string MarkupClassPage3 = "display:block;margin:0;";

		public const string Pd4mlPageW = "width:";

		public const string PageH = "px;height:";

		public const string Pd4mlPageH = "height:";

		public const string StyleSuffix = "px;";

		/// <summary>The page number placeholder, as <see cref="WatermarkResolver"/> fills it.</summary>
		public static string PlaceholderPageNumber => baa.bgq.dk();

		/// <summary>The page count placeholder, as <see cref="WatermarkResolver"/> fills it.</summary>
		public static string PlaceholderPageCount => baa.bgq.dL();
	}
}

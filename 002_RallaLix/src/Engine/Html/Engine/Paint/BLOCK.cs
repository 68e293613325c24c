namespace RallaLix.Engine.Html.Engine.Paint
{
	/// <summary>Border and outline property names, sides and styles that <see cref="BorderPainter"/> reads.</summary>
	public static class BLOCK
	{
		public const string AUTO = "auto";
		public const string B = "border-";
		public const string STYLE = "-style";
		public const string COLOR = "-color";
		public const string MTOP = "top";
		public const string MRIGHT = "right";
		public const string MBOTTOM = "bottom";
		public const string MLEFT = "left";
		public const string BSTYLE = "border-right-style";
		public const string BTSTYLE = "border-top-style";
		public const string BLSTYLE = "border-left-style";
		public const string BBSTYLE = "border-bottom-style";
		public const string BCOLOR = "border-right-color";
		public const string BTCOLOR = "border-top-color";
		public const string BLCOLOR = "border-left-color";
		public const string BBCOLOR = "border-bottom-color";
		/// <summary>Marks a border style that came from the default style sheet.</summary>
		public const string BSTYLE_ORIGIN = "-pd4ml-border-style-origin";
		public const string DEFAULT = "default";
		public const string OSTYLE = "outline-style";
		public const string OWIDTH = "outline-width";
		public const string OOFFSET = "outline-offset";
		public const string OCOLOR = "outline-color";
		public const string SOLID = "solid";
		public const string DASHED = "dashed";
		public const string DOTTED = "dotted";
		public const string DOUBLE = "double";
		public const string GROOVE = "groove";
		public const string RIDGE = "ridge";
		public const string INSET = "inset";
		public const string OUTSET = "outset";
		public const string NONE = "none";
		public const string HIDDEN = "hidden";
		public const string THIN = "thin";
		public const string THICK = "thick";
	}
}

namespace RallaLix.Engine.Html.Engine.Paint
{
	/// <summary>Border and outline property names, sides and styles that <see cref="BorderPainter"/> reads.</summary>
	public static class BLOCK
	{
		/// <summary>Never filled: the members read from here are hidden strings.</summary>
		private static string[] slots;

		public const string AUTO = "auto";
		/// <summary>
		/// Internal members read slots 0 to 19 in declaration order; the public keywords between
		/// them take no slot.
		/// </summary>
		internal static string B => slots[0];
		internal static string STYLE => slots[1];
		internal static string COLOR => slots[2];
		internal static string MTOP => slots[3];
		internal static string MRIGHT => slots[4];
		internal static string MBOTTOM => slots[5];
		internal static string MLEFT => slots[6];
		internal static string BSTYLE => slots[7];
		internal static string BTSTYLE => slots[8];
		internal static string BLSTYLE => slots[9];
		internal static string BBSTYLE => slots[10];
		internal static string BCOLOR => slots[11];
		internal static string BTCOLOR => slots[12];
		internal static string BLCOLOR => slots[13];
		internal static string BBCOLOR => slots[14];
		internal static string BSTYLE_ORIGIN => slots[15];
		public const string DEFAULT = "default";
		internal static string OSTYLE => slots[16];
		internal static string OWIDTH => slots[17];
		internal static string OOFFSET => slots[18];
		internal static string OCOLOR => slots[19];
		/// <summary>
		/// SOLID to OUTSET are the CSS border styles that draw a line; NONE and HIDDEN both draw no
		/// line.
		/// </summary>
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
		/// <summary>
		/// THIN and THICK are border-width keywords, not styles.
		/// </summary>
		public const string THIN = "thin";
		public const string THICK = "thick";
	}
}

namespace RallaLix.Engine.Fonts.Kerning
{
    /// <summary>
    /// Where the kerning pair tables of the standard Type 1 fonts lie among the library's resources:
    /// KerningData + font name + TabelExtend, one "left;right;value" pair a line.
    /// </summary>
    public static class StaticIdentities
    {
        public const string KerningData = "kerning/";

        public const string TabelExtend = ".kern";

        public const string Helvetica = "Helvetica";
        public const string HelveticaBold = "Helvetica-Bold";
        public const string HelveticaBoldOblique = "Helvetica-BoldOblique";
        public const string HelveticaOblique = "Helvetica-Oblique";
        public const string TimesRoman = "Times-Roman";
        public const string TimesBold = "Times-Bold";
        public const string TimesBoldItalic = "Times-BoldItalic";
        public const string TimesItalic = "Times-Italic";
    }
}

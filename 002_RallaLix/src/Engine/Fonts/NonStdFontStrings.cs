namespace RallaLix.Engine.Fonts
{
    /// <summary>Strings the built-in Type 1 fonts use: the separators removed from face names and their charset.</summary>
    public static class NonStdFontStrings
    {
        /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
        private static string[] slots;

        public const string IN_SPACE = " ";

        public const string IN_HYPHEN = "-";

        public const string EMPTY = "";

        /// <summary>The charset of the WinAnsiEncoding the built-in fonts are written in.</summary>
        public static string ENCODE => slots[0];
    }
}

namespace RallaLix.Engine.Pdf.Xfdf
{
    /// <summary>
    /// Attribute names, list syntax and texts of the XFDF annotation model.
    /// </summary>
    public static class Strings
    {
        /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
        private static string[] slots;

        public const string ANNOT_ATTR_NAME = "name";
        public const string ANNOT_ATTR_PAGE = "page";
        public const string ANNOT_ATTR_RECT = "rect";
        public const string LIST_DELIMITER = ",";
        public static string LIST_DELIMITER_REGEX => slots[0];
        public static string ANNOT_TO_STRING => slots[1];
        public static string PAIR_BRACKET_LEFT => slots[2];
        public static string TO_STRING_END => slots[3];
    }
}

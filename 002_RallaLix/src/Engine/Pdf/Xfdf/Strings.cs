namespace RallaLix.Engine.Pdf.Xfdf
{
    /// <summary>
    /// Attribute names, list syntax and texts of the XFDF annotation model.
    /// </summary>
    public static class Strings
    {
        public const string ANNOT_ATTR_NAME = "name";
        public const string ANNOT_ATTR_PAGE = "page";
        public const string ANNOT_ATTR_RECT = "rect";
        public const string LIST_DELIMITER = ",";
        public const string LIST_DELIMITER_REGEX = "[,;\\s]+";
        public const string ANNOT_TO_STRING = "XfdfAnnotation{type=";
        public const string PAIR_BRACKET_LEFT = ", attributes=";
        public const string TO_STRING_END = "}";
    }
}

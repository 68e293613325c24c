namespace RallaLix.Engine.Fonts
{
    /// <summary>OpenType script and feature tags.</summary>
    public static class OTTags
    {
        public const string DEFAULT_SCRIPT = "DFLT";
        public const string ROMAN = "latn";
        public const string CYRILLIC = "cyrl";
        public const string GREEK = "grek";
        public const string KANJI = "hani";
        public const string KANA = "kana";
        public const string HANGUL = "hang";
        public const string ARMENIAN = "armn";
        public const string GEORGIAN = "geor";
        public const string HEBREW = "hebr";
        public const string ARABIC = "arab";
        public const string THAI = "thai";
        public const string BOPOMOFO = "bopo";

        public const string CONTEXTUAL_LIGATURES = "clig";
        public const string DISCRETIONARY_LIGATURES = "dlig";
        public const string STYLISTIC_ALTERNATIVES = "salt";
        public const string HISTORICAL_FORMS = "hist";
        public const string LOCALIZED_FORMS = "locl";
        /// <summary>Glyph composition and decomposition, which also covers default ignorable characters.</summary>
        public const string DEFAULTS_IGNORABLE = "ccmp";
        /// <summary>The missing glyph; as a feature tag it selects no lookup.</summary>
        public const string MISSING_GLYPH = ".notdef";
        public const string VERTICAL_ALTERNATIVES = "vert";
        public const string VERTICAL_ROTATION = "vrt2";
    }
}

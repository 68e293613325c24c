namespace RallaLix.Engine.Fonts
{
    /// <summary>OpenType script and feature tags.</summary>
    public static class OTTags
    {
        /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
        private static string[] slots;

        public static string DEFAULT_SCRIPT => slots[0];
        public static string ROMAN => slots[1];
        public static string CYRILLIC => slots[2];
        public static string GREEK => slots[3];
        public static string KANJI => slots[4];
        public const string KANA = "kana";
        public static string HANGUL => slots[5];
        public static string ARMENIAN => slots[6];
        public static string GEORGIAN => slots[7];
        public static string HEBREW => slots[8];
        public static string ARABIC => slots[9];
        public const string THAI = "thai";
        public static string BOPOMOFO => slots[10];

        public static string CONTEXTUAL_LIGATURES => slots[11];
        public static string DISCRETIONARY_LIGATURES => slots[12];
        public static string STYLISTIC_ALTERNATIVES => slots[13];
        public static string HISTORICAL_FORMS => slots[14];
        public static string LOCALIZED_FORMS => slots[15];
        /// <summary>Glyph composition and decomposition, which also covers default ignorable characters.</summary>
        public static string DEFAULTS_IGNORABLE => slots[16];
        /// <summary>The missing glyph; as a feature tag it selects no lookup.</summary>
        public static string MISSING_GLYPH => slots[17];
        public static string VERTICAL_ALTERNATIVES => slots[18];
        public static string VERTICAL_ROTATION => slots[19];
    }
}

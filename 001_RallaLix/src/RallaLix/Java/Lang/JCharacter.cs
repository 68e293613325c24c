using System.Globalization;

namespace RallaLix.Java.Lang;

/// <summary>
/// Java's Character. The classification methods keep Java's rules through J2N; blocks, scripts and
/// directionality are derived from .NET's Unicode categories and the ranges listed here.
/// </summary>
public static class JCharacter
{
    /// <summary>U+FFFD, the character that stands in for one that cannot be decoded.</summary>
    public const int ReplacementChar = 0xFFFD;

    /// <summary>
    /// These carry Java's general-category numbers, the same numbering GetType returns.
    /// </summary>
    public const sbyte NON_SPACING_MARK = 6;
    public const sbyte FORMAT = 16;
    public const sbyte CURRENCY_SYMBOL = 26;

    /// <summary>
    /// Java's directionality numbering, from -1 to 17. The private short names below use the same
    /// numbers, so a value from GetDirectionality compares directly with these.
    /// </summary>
    public const sbyte DIRECTIONALITY_UNDEFINED = -1;
    public const sbyte DIRECTIONALITY_LEFT_TO_RIGHT = 0;
    public const sbyte DIRECTIONALITY_RIGHT_TO_LEFT = 1;
    public const sbyte DIRECTIONALITY_RIGHT_TO_LEFT_ARABIC = 2;
    public const sbyte DIRECTIONALITY_RIGHT_TO_LEFT_EMBEDDING = 16;
    public const sbyte DIRECTIONALITY_RIGHT_TO_LEFT_OVERRIDE = 17;

    public static bool IsWhitespace(char c) => J2N.Character.IsWhiteSpace(c);
    public static bool IsWhitespace(int codePoint) => J2N.Character.IsWhiteSpace(codePoint);
    public static bool IsSpaceChar(char c) => J2N.Character.IsSpaceChar(c);
    public static bool IsSpaceChar(int codePoint) => J2N.Character.IsSpaceChar(codePoint);
    public static bool IsLetter(char c) => J2N.Character.IsLetter(c);
    public static bool IsLetter(int codePoint) => J2N.Character.IsLetter(codePoint);
    public static bool IsDigit(char c) => J2N.Character.IsDigit(c);
    public static bool IsDigit(int codePoint) => J2N.Character.IsDigit(codePoint);
    public static bool IsLetterOrDigit(char c) => J2N.Character.IsLetterOrDigit(c);
    public static bool IsLetterOrDigit(int codePoint) => J2N.Character.IsLetterOrDigit(codePoint);
    public static bool IsUpperCase(char c) => J2N.Character.IsUpper(c);
    public static bool IsUpperCase(int codePoint) => J2N.Character.IsUpper(codePoint);
    public static bool IsLowerCase(char c) => J2N.Character.IsLower(c);
    public static bool IsLowerCase(int codePoint) => J2N.Character.IsLower(codePoint);
    public static bool IsISOControl(char c) => J2N.Character.IsISOControl(c);
    public static bool IsISOControl(int codePoint) => J2N.Character.IsISOControl(codePoint);

    /// <summary>Case mapping is locale-independent, as Java's is.</summary>
    public static char ToUpperCase(char c) => (char)J2N.Character.ToUpperInvariant(c);
    public static int ToUpperCase(int codePoint) => J2N.Character.ToUpperInvariant(codePoint);
    public static char ToLowerCase(char c) => (char)J2N.Character.ToLowerInvariant(c);
    public static int ToLowerCase(int codePoint) => J2N.Character.ToLowerInvariant(codePoint);

    /// <summary>The value of the digit in the radix, or -1.</summary>
    public static int Digit(char c, int radix) => J2N.Character.Digit(c, radix);
    public static int Digit(int codePoint, int radix) => J2N.Character.Digit(codePoint, radix);

    /// <summary>The lower-case digit character for the value, or '\0' when it is out of range.</summary>
    public static char ForDigit(int digit, int radix) => J2N.Character.ForDigit(digit, radix);

    public static bool IsSurrogate(char c) => char.IsSurrogate(c);
    public static bool IsHighSurrogate(char c) => char.IsHighSurrogate(c);
    public static bool IsLowSurrogate(char c) => char.IsLowSurrogate(c);
    public static bool IsSupplementaryCodePoint(int codePoint) => J2N.Character.IsSupplementaryCodePoint(codePoint);
    /// <summary>
    /// Only meaningful for supplementary code points; nothing is checked. Subtracting 0x10000 is
    /// folded into the constant. Example: U+1F600 gives 0x7D + 0xD7C0 = 0xD83D.
    /// </summary>
    public static char HighSurrogate(int codePoint) => (char)((codePoint >>> 10) + (0xD800 - (0x10000 >>> 10)));
    /// <summary>
    /// Example: U+1F600 gives (0x1F600 &amp; 0x3FF) + 0xDC00 = 0x200 + 0xDC00 = 0xDE00.
    /// </summary>
    public static char LowSurrogate(int codePoint) => (char)((codePoint & 0x3FF) + 0xDC00);
    public static int CharCount(int codePoint) => J2N.Character.CharCount(codePoint);
    public static char[] ToChars(int codePoint) => J2N.Character.ToChars(codePoint);
    public static int CodePointAt(string s, int index) => J2N.Character.CodePointAt(s, index);
    public static int CodePointAt(char[] a, int index) => J2N.Character.CodePointAt(a, index);
    public static int OffsetByCodePoints(string s, int index, int codePointOffset) => J2N.Character.OffsetByCodePoints(s, index, codePointOffset);
    public static string ToString(char c) => c.ToString();

    /// <summary>Java's general category constant (Character.getType) of the code point.</summary>
    public static int GetType(char c) => GetType((int)c);

    public static int GetType(int codePoint)
    {
        // Out-of-range values give 0, Java's UNASSIGNED, rather than throwing.
        if (codePoint < 0 || codePoint > 0x10FFFF)
            return 0;
        // JavaTypes needs exactly one entry per UnicodeCategory, in enum order, because the
        // category is used as its index. Java swaps the two mark kinds: SpacingCombiningMark (6)
        // maps to 8 and EnclosingMark (7) maps to 7. Format (15) maps to 16, and OtherNotAssigned
        // (29) maps to 0.
        return JavaTypes[(int)CharUnicodeInfo.GetUnicodeCategory(codePoint)];
    }

    /// <summary>Java's type constants in the order of .NET's UnicodeCategory.</summary>
    private static readonly int[] JavaTypes =
    [
        1, 2, 3, 4, 5, 6, 8, 7, 9, 10, 11, 12, 13, 14, 15, 16, 19, 18, 23, 20, 21, 22, 29, 30, 24, 25, 26, 27, 28, 0,
    ];

    /// <summary>
    /// True for the code points with the Unicode Ideographic property: the CJK and compatibility
    /// ideographs with their extensions, the ideographic number signs, Tangut, Khitan and Nushu.
    /// </summary>
    public static bool IsIdeographic(int codePoint) => InRanges(Ideographic, codePoint);

    /// <summary>
    /// Inclusive start-end pairs in ascending order with no overlaps, as InRanges requires. A
    /// single code point is written as a pair of the same value, for example 0x16FE4, 0x16FE4.
    /// </summary>
    private static readonly int[] Ideographic =
    [
        0x3006, 0x3007, 0x3021, 0x3029, 0x3038, 0x303A, 0x3400, 0x4DBF, 0x4E00, 0x9FFF, 0xF900, 0xFA6D,
        0xFA70, 0xFAD9, 0x16FE4, 0x16FE4, 0x17000, 0x187F7, 0x18800, 0x18CD5, 0x18D00, 0x18D08,
        0x1B170, 0x1B2FB, 0x20000, 0x2A6DF, 0x2A700, 0x2B739, 0x2B740, 0x2B81D, 0x2B820, 0x2CEA1,
        0x2CEB0, 0x2EBE0, 0x2F800, 0x2FA1D, 0x30000, 0x3134A, 0x31350, 0x323AF,
    ];

    /// <summary>True when the code point falls in one of the sorted start-end pairs.</summary>
    private static bool InRanges(int[] ranges, int codePoint)
    {
        // The search runs over pair indexes, not array indexes. An odd-length array would leave
        // the last value unused.
        int lo = 0, hi = ranges.Length / 2 - 1;
        while (lo <= hi)
        {
            int mid = (lo + hi) >>> 1;
            // Example: for 0x3030 against Ideographic, the pair 0x3021-0x3029 lies below it and
            // 0x3038-0x303A above it, so the search ends without a match.
            if (codePoint < ranges[2 * mid]) hi = mid - 1;
            else if (codePoint > ranges[2 * mid + 1]) lo = mid + 1;
            else return true;
        }
        return false;
    }

    /// <summary>
    /// A lone surrogate char gets no special treatment. It reaches the default case and comes out
    /// L.
    /// </summary>
    public static sbyte GetDirectionality(char c) => GetDirectionality((int)c);

    /// <summary>
    /// The bidirectional class as Java's DIRECTIONALITY_* constant; -1 for unassigned or invalid
    /// code points. Marks are non-spacing; then the listed exceptions apply; then the Hebrew and
    /// Arabic script areas; then the general category, where punctuation and symbols of the shared
    /// blocks are neutral and those of a particular script take its (left-to-right) direction.
    /// </summary>
    public static sbyte GetDirectionality(int codePoint)
    {
        if (codePoint < 0 || codePoint > 0x10FFFF)
            return DIRECTIONALITY_UNDEFINED;
        var category = CharUnicodeInfo.GetUnicodeCategory(codePoint);
        // Marks are tested first, so combining marks inside the Arabic and Hebrew areas give NSM
        // rather than AL or R. No exception entry can override them.
        if (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.EnclosingMark)
            return NSM;
        // BidiExceptions holds triples of start, end and class, sorted and non-overlapping, and is
        // searched by triple index. It is consulted before the unassigned test, so a listed range
        // wins even where .NET calls some code point in it unassigned.
        int lo = 0, hi = BidiExceptions.Length / 3 - 1;
        while (lo <= hi)
        {
            int mid = (lo + hi) >>> 1;
            if (codePoint < BidiExceptions[3 * mid]) hi = mid - 1;
            else if (codePoint > BidiExceptions[3 * mid + 1]) lo = mid + 1;
            else return (sbyte)BidiExceptions[3 * mid + 2];
        }
        // Unassigned code points get -1 only after the exception list has had its turn.
        if (category == UnicodeCategory.OtherNotAssigned)
            return DIRECTIONALITY_UNDEFINED;
        // Arabic is tested before Hebrew because the wider right-to-left spans, 0x10800-0x10FFF
        // and 0x1E800-0x1EFFF, contain Arabic areas that must give AL. Digits in these areas need
        // exception entries, as 0x0660-0x0669 has for AN; otherwise they would come out AL or R.
        if (InRanges(ArabicAreas, codePoint))
            return AL;
        if (InRanges(HebrewAreas, codePoint))
            return R;
        switch (category)
        {
            case UnicodeCategory.SpaceSeparator:
            case UnicodeCategory.LineSeparator:
                return WS;
            case UnicodeCategory.ParagraphSeparator:
                return B;
            case UnicodeCategory.Control:
            case UnicodeCategory.Format:
                return BN;
            // Only currency signs outside the exception list reach this case; those listed, such
            // as 0x0024 and 0x00A2-0x00A5, are already ET.
            case UnicodeCategory.CurrencySymbol:
                return ET;
            case UnicodeCategory.ConnectorPunctuation:
            case UnicodeCategory.DashPunctuation:
            case UnicodeCategory.OpenPunctuation:
            case UnicodeCategory.ClosePunctuation:
            case UnicodeCategory.InitialQuotePunctuation:
            case UnicodeCategory.FinalQuotePunctuation:
            case UnicodeCategory.OtherPunctuation:
            case UnicodeCategory.MathSymbol:
            case UnicodeCategory.ModifierSymbol:
            case UnicodeCategory.OtherSymbol:
            case UnicodeCategory.OtherNumber:
                // Example: U+2192 is a math symbol inside 0x2000-0x27FF, so it is ON. A sign of
                // the same category in a script's own block, outside CommonAreas, is L.
                return InRanges(CommonAreas, codePoint) ? ON : L;
            default:
                // Letters, unlisted digits, spacing marks and private-use code points all come out
                // L.
                return L;
        }
    }

    /// <summary>
    /// The values follow Java's DIRECTIONALITY_* numbering from 0 to 22, so the class column of
    /// BidiExceptions can be cast straight to the result.
    /// </summary>
    private const sbyte L = 0, R = 1, AL = 2, EN = 3, ES = 4, ET = 5, AN = 6, CS = 7, NSM = 8, BN = 9, B = 10, S = 11, WS = 12, ON = 13;
    private const sbyte LRE = 14, LRO = 15, RLE = 16, RLO = 17, PDF = 18, LRI = 19, RLI = 20, FSI = 21, PDI = 22;

    /// <summary>
    /// Blocks of signs shared by all scripts: their punctuation, symbols and numbers are neutral,
    /// where those of a particular script's block take the script's direction.
    /// </summary>
    private static readonly int[] CommonAreas =
    [
        0x0000, 0x02FF, 0x2000, 0x27FF, 0x2900, 0x2BFF, 0x2E00, 0x2E7F, 0x3000, 0x303F, 0xFE10, 0xFE1F,
        0xFE30, 0xFE6F, 0xFF00, 0xFFFF, 0x1F000, 0x1FBFF,
    ];

    /// <summary>Areas whose letters and unlisted signs are right-to-left Arabic.</summary>
    private static readonly int[] ArabicAreas =
    [
        0x0600, 0x07BF, 0x0860, 0x08FF, 0xFB50, 0xFDCF, 0xFDF0, 0xFDFF, 0xFE70, 0xFEFF, 0x10D00, 0x10D3F,
        0x10EC0, 0x10EFF, 0x10F30, 0x10F6F, 0x1EC70, 0x1ECBF, 0x1ED00, 0x1ED4F, 0x1EE00, 0x1EEFF,
    ];

    /// <summary>Areas whose letters and unlisted signs are right-to-left.</summary>
    private static readonly int[] HebrewAreas =
    [
        0x0590, 0x05FF, 0x07C0, 0x085F, 0xFB1D, 0xFB4F, 0x10800, 0x10FFF, 0x1E800, 0x1EFFF,
    ];

    /// <summary>Start, end and class of the code points the rules above would get wrong, sorted.</summary>
    private static readonly int[] BidiExceptions =
    [
        0x0000, 0x0008, BN, 0x0009, 0x0009, S, 0x000A, 0x000A, B, 0x000B, 0x000B, S, 0x000C, 0x000C, WS,
        0x000D, 0x000D, B, 0x000E, 0x001B, BN, 0x001C, 0x001E, B, 0x001F, 0x001F, S, 0x0020, 0x0020, WS,
        0x0021, 0x0022, ON, 0x0023, 0x0025, ET, 0x0026, 0x002A, ON, 0x002B, 0x002B, ES, 0x002C, 0x002C, CS,
        0x002D, 0x002D, ES, 0x002E, 0x002F, CS, 0x0030, 0x0039, EN, 0x003A, 0x003A, CS, 0x003B, 0x0040, ON,
        0x005B, 0x0060, ON, 0x007B, 0x007E, ON, 0x007F, 0x0084, BN, 0x0085, 0x0085, B, 0x0086, 0x009F, BN,
        0x00A0, 0x00A0, CS, 0x00A1, 0x00A1, ON, 0x00A2, 0x00A5, ET, 0x00A6, 0x00A9, ON, 0x00AB, 0x00AC, ON,
        0x00AD, 0x00AD, BN, 0x00AE, 0x00AF, ON, 0x00B0, 0x00B1, ET, 0x00B2, 0x00B3, EN, 0x00B4, 0x00B4, ON,
        0x00B6, 0x00B8, ON, 0x00B9, 0x00B9, EN, 0x00BB, 0x00BF, ON, 0x00D7, 0x00D7, ON, 0x00F7, 0x00F7, ON,
        0x02B9, 0x02BA, ON, 0x02C6, 0x02CF, ON, 0x02EC, 0x02EC, ON, 0x0374, 0x0375, ON, 0x037E, 0x037E, ON,
        0x0384, 0x0385, ON, 0x0387, 0x0387, ON, 0x03F6, 0x03F6, ON,
        0x058A, 0x058A, ON, 0x058D, 0x058E, ON, 0x0600, 0x0605, AN, 0x0606, 0x0607, ON, 0x0609, 0x060A, ET,
        0x060C, 0x060C, CS, 0x060E, 0x060F, ON, 0x061C, 0x061C, AL, 0x0660, 0x0669, AN, 0x066A, 0x066A, ET,
        0x066B, 0x066C, AN, 0x06DD, 0x06DD, AN, 0x06DE, 0x06DE, ON, 0x06E9, 0x06E9, ON, 0x06F0, 0x06F9, EN,
        0x07F6, 0x07F9, ON, 0x07FE, 0x07FF, ET, 0x0890, 0x0891, AN, 0x08E2, 0x08E2, AN, 0x0964, 0x0965, L,
        0x0BF3, 0x0BF8, ON, 0x0BFA, 0x0BFA, ON, 0x0C78, 0x0C7E, ON, 0x0F00, 0x0F39, L, 0x0F3A, 0x0F3D, ON,
        0x10FB, 0x10FB, L, 0x1390, 0x1399, ON, 0x1400, 0x1400, ON, 0x169B, 0x169C, ON, 0x16EB, 0x16ED, L,
        0x1735, 0x1736, L, 0x17F0, 0x17F9, ON, 0x1800, 0x180A, ON, 0x180E, 0x180E, BN, 0x1940, 0x1940, ON,
        0x1944, 0x1945, ON, 0x19DE, 0x19FF, ON, 0x1FBD, 0x1FBD, ON, 0x1FBF, 0x1FC1, ON,
        0x1FCD, 0x1FCF, ON, 0x1FDD, 0x1FDF, ON, 0x1FED, 0x1FEF, ON, 0x1FFD, 0x1FFE, ON, 0x2000, 0x200A, WS, 0x200B, 0x200D, BN, 0x200E, 0x200E, L,
        0x200F, 0x200F, R, 0x2028, 0x2028, WS, 0x2029, 0x2029, B, 0x202A, 0x202A, LRE, 0x202B, 0x202B, RLE,
        0x202C, 0x202C, PDF, 0x202D, 0x202D, LRO, 0x202E, 0x202E, RLO, 0x202F, 0x202F, CS, 0x2030, 0x2034, ET,
        0x2044, 0x2044, CS, 0x205F, 0x205F, WS, 0x2060, 0x2064, BN, 0x2066, 0x2066, LRI, 0x2067, 0x2067, RLI,
        0x2068, 0x2068, FSI, 0x2069, 0x2069, PDI, 0x206A, 0x206F, BN, 0x2070, 0x2070, EN, 0x2074, 0x2079, EN,
        0x207A, 0x207B, ES, 0x2080, 0x2089, EN, 0x208A, 0x208B, ES, 0x212E, 0x212E, ET, 0x2212, 0x2212, ES,
        0x2213, 0x2213, ET, 0x2336, 0x237A, L, 0x2395, 0x2395, L, 0x2488, 0x249B, EN, 0x249C, 0x24E9, L, 0x2800, 0x28FF, L, 0x2CE5, 0x2CEA, ON,
        0x2CF9, 0x2CFF, ON, 0x2E80, 0x2FFF, ON, 0x3190, 0x319F, L, 0x31C0, 0x31E3, ON, 0x3200, 0x321C, L, 0x321D, 0x321E, ON,
        0x321F, 0x324F, L, 0x3250, 0x325F, ON, 0x3260, 0x327B, L, 0x327C, 0x327E, ON, 0x327F, 0x32B0, L,
        0x32B1, 0x32BF, ON, 0x32C0, 0x32CB, L, 0x32CC, 0x32CF, ON, 0x32D0, 0x3376, L, 0x3377, 0x337A, ON,
        0x337B, 0x33DD, L, 0x33DE, 0x33DF, ON, 0x33E0, 0x33FE, L, 0x33FF, 0x33FF, ON, 0x4DC0, 0x4DFF, ON, 0xA490, 0xA4C6, ON,
        0xA700, 0xA721, ON,
        0xA788, 0xA788, ON, 0xA828, 0xA82B, ON, 0xA830, 0xA837, L, 0xA838, 0xA839, ET, 0xA874, 0xA877, ON,
        0xFB29, 0xFB29, ES, 0xFD3E, 0xFD4F, ON, 0xFDCF, 0xFDCF, ON, 0xFDFD, 0xFDFF, ON, 0xFE50, 0xFE50, CS,
        0xFE52, 0xFE52, CS, 0xFE55, 0xFE55, CS, 0xFE5F, 0xFE5F, ET, 0xFE62, 0xFE63, ES, 0xFE69, 0xFE6A, ET,
        0xFEFF, 0xFEFF, BN, 0xFF03, 0xFF05, ET, 0xFF0B, 0xFF0B, ES, 0xFF0C, 0xFF0C, CS, 0xFF0D, 0xFF0D, ES,
        0xFF0E, 0xFF0F, CS, 0xFF10, 0xFF19, EN, 0xFF1A, 0xFF1A, CS, 0xFFE0, 0xFFE1, ET, 0xFFE5, 0xFFE6, ET,
        0xFFF9, 0xFFFD, ON, 0x10D30, 0x10D39, AN, 0x10E60, 0x10E7E, AN, 0x1D7CE, 0x1D7FF, EN,
        0x1EEF0, 0x1EEF1, ON, 0x1F100, 0x1F10A, EN, 0x1F110, 0x1F12E, L, 0x1F130, 0x1F169, L,
        0x1F170, 0x1F1AC, L, 0x1F1E6, 0x1F202, L, 0x1F210, 0x1F23B, L, 0x1F240, 0x1F248, L, 0x1F250, 0x1F251, L,
        0x1FBF0, 0x1FBF9, EN,
    ];

    /// <summary>Java's UnicodeScript, with the scripts callers tell apart; any other is UNKNOWN.</summary>
    public enum UnicodeScript
    {
        /// <summary>
        /// The order is fixed. LATIN to HAN take the values 1 to 13, which UnicodeScriptOf computes
        /// as the ScriptRanges index plus one, so a new script needs its range array inserted at
        /// the matching position. COMMON must stay 0.
        /// </summary>
        COMMON,
        LATIN,
        GREEK,
        CYRILLIC,
        ARMENIAN,
        HEBREW,
        ARABIC,
        THAI,
        GEORGIAN,
        HANGUL,
        HIRAGANA,
        KATAKANA,
        BOPOMOFO,
        HAN,
        INHERITED,
        UNKNOWN
    }

    /// <summary>
    /// The script of the code point; an invalid code point throws IllegalArgumentException. A
    /// letter, mark or digit outside the listed scripts' ranges belongs to another script
    /// (UNKNOWN); any other sign is COMMON.
    /// </summary>
    public static UnicodeScript UnicodeScriptOf(int codePoint)
    {
        // Unlike GetType and GetDirectionality, which return a marker value, an invalid code point
        // throws here.
        if (codePoint < 0 || codePoint > 0x10FFFF)
            throw new IllegalArgumentException("Not a valid Unicode code point: 0x" + codePoint.ToString("X"));
        // The arrays are tried in order and the first match wins, so any overlap would go to the
        // earlier script.
        for (int i = 0; i < ScriptRanges.Length; i++)
            if (InRanges(ScriptRanges[i], codePoint))
                return (UnicodeScript)(i + 1);
        if (InRanges(InheritedRanges, codePoint))
            return UnicodeScript.INHERITED;
        // Only code points outside every listed script and outside InheritedRanges reach this
        // point.
        switch (CharUnicodeInfo.GetUnicodeCategory(codePoint))
        {
            case UnicodeCategory.DecimalDigitNumber:
                // Only decimal digits get here, so codePoint <= 0x39 means '0' to '9'. Fullwidth
                // digits are COMMON as well. Other digits, such as U+0966, are UNKNOWN; Thai
                // digits never get here because the THAI range holds them.
                return codePoint <= 0x39 || (codePoint >= 0xFF10 && codePoint <= 0xFF19) ? UnicodeScript.COMMON : UnicodeScript.UNKNOWN;
            case UnicodeCategory.UppercaseLetter:
            case UnicodeCategory.LowercaseLetter:
            case UnicodeCategory.TitlecaseLetter:
            case UnicodeCategory.OtherLetter:
            case UnicodeCategory.NonSpacingMark:
            case UnicodeCategory.SpacingCombiningMark:
            case UnicodeCategory.EnclosingMark:
            case UnicodeCategory.OtherNotAssigned:
                // Unassigned code points are UNKNOWN, as are letters and marks of scripts that
                // have no range array here.
                return UnicodeScript.UNKNOWN;
            default:
                return UnicodeScript.COMMON;
        }
    }

    /// <summary>The code point ranges of LATIN to HAN, in the order of UnicodeScript.</summary>
    private static readonly int[][] ScriptRanges =
    [
        [
            0x0041, 0x005A, 0x0061, 0x007A, 0x00AA, 0x00AA, 0x00BA, 0x00BA, 0x00C0, 0x00D6, 0x00D8, 0x00F6,
            0x00F8, 0x02B8, 0x02E0, 0x02E4, 0x1D00, 0x1D25, 0x1D2C, 0x1D5C, 0x1D62, 0x1D65, 0x1D6B, 0x1D77,
            0x1D79, 0x1DBE, 0x1E00, 0x1EFF, 0x2071, 0x2071, 0x207F, 0x207F, 0x2090, 0x209C, 0x212A, 0x212B,
            0x2132, 0x2132, 0x214E, 0x214E, 0x2160, 0x2188, 0x2C60, 0x2C7F, 0xA722, 0xA787, 0xA78B, 0xA7FF,
            0xAB30, 0xAB5A, 0xAB5C, 0xAB64, 0xAB66, 0xAB69, 0xFB00, 0xFB06, 0xFF21, 0xFF3A, 0xFF41, 0xFF5A,
            0x10780, 0x107BA, 0x1DF00, 0x1DF2A,
        ],
        [
            0x0370, 0x0373, 0x0375, 0x0377, 0x037A, 0x037D, 0x037F, 0x037F, 0x0384, 0x0384, 0x0386, 0x0386,
            0x0388, 0x03E1, 0x03F0, 0x03FF, 0x1D26, 0x1D2A, 0x1D5D, 0x1D61, 0x1D66, 0x1D6A, 0x1DBF, 0x1DBF,
            0x1F00, 0x1FFE, 0x2126, 0x2126, 0xAB65, 0xAB65, 0x10140, 0x1018E, 0x101A0, 0x101A0, 0x1D200, 0x1D245,
        ],
        [
            0x0400, 0x0484, 0x0487, 0x052F, 0x1C80, 0x1C88, 0x1D2B, 0x1D2B, 0x1D78, 0x1D78, 0x2DE0, 0x2DFF,
            0xA640, 0xA69F, 0xFE2E, 0xFE2F, 0x1E030, 0x1E08F,
        ],
        [0x0531, 0x0556, 0x0559, 0x058A, 0x058D, 0x058F, 0xFB13, 0xFB17],
        [0x0591, 0x05C7, 0x05D0, 0x05EA, 0x05EF, 0x05F4, 0xFB1D, 0xFB4F],
        [
            0x0600, 0x0604, 0x0606, 0x060B, 0x060D, 0x061A, 0x061C, 0x061E, 0x0620, 0x063F, 0x0641, 0x064A,
            0x0656, 0x066F, 0x0671, 0x06DC, 0x06DE, 0x06FF, 0x0750, 0x077F, 0x0870, 0x088E, 0x0890, 0x0891,
            0x0898, 0x08E1, 0x08E3, 0x08FF, 0xFB50, 0xFBC2, 0xFBD3, 0xFD3D, 0xFD40, 0xFDCF, 0xFDF0, 0xFDFF,
            0xFE70, 0xFEFC, 0x10E60, 0x10E7E, 0x1EE00, 0x1EEFF,
        ],
        [0x0E01, 0x0E3A, 0x0E40, 0x0E5B],
        [
            0x10A0, 0x10C5, 0x10C7, 0x10C7, 0x10CD, 0x10CD, 0x10D0, 0x10FA, 0x10FC, 0x10FF, 0x1C90, 0x1CBA,
            0x1CBD, 0x1CBF, 0x2D00, 0x2D25, 0x2D27, 0x2D27, 0x2D2D, 0x2D2D,
        ],
        [
            0x1100, 0x11FF, 0x302E, 0x302F, 0x3131, 0x318E, 0x3200, 0x321E, 0x3260, 0x327E, 0xA960, 0xA97C,
            0xAC00, 0xD7A3, 0xD7B0, 0xD7C6, 0xD7CB, 0xD7FB, 0xFFA0, 0xFFBE, 0xFFC2, 0xFFC7, 0xFFCA, 0xFFCF,
            0xFFD2, 0xFFD7, 0xFFDA, 0xFFDC,
        ],
        [0x3041, 0x3096, 0x309D, 0x309F, 0x1B001, 0x1B11F, 0x1B132, 0x1B132, 0x1B150, 0x1B152, 0x1F200, 0x1F200],
        [
            0x30A1, 0x30FA, 0x30FD, 0x30FF, 0x31F0, 0x31FF, 0x32D0, 0x32FE, 0x3300, 0x3357, 0xFF66, 0xFF6F,
            0xFF71, 0xFF9D, 0x1AFF0, 0x1AFFE, 0x1B000, 0x1B000, 0x1B120, 0x1B122, 0x1B155, 0x1B155, 0x1B164, 0x1B167,
        ],
        [0x02EA, 0x02EB, 0x3105, 0x312F, 0x31A0, 0x31BF],
        [
            0x2E80, 0x2E99, 0x2E9B, 0x2EF3, 0x2F00, 0x2FD5, 0x3005, 0x3005, 0x3007, 0x3007, 0x3021, 0x3029,
            0x3038, 0x303B, 0x3400, 0x4DBF, 0x4E00, 0x9FFF, 0xF900, 0xFA6D, 0xFA70, 0xFAD9, 0x16FE2, 0x16FE3,
            0x16FF0, 0x16FF1, 0x20000, 0x2A6DF, 0x2A700, 0x2EBE0, 0x2F800, 0x2FA1D, 0x30000, 0x323AF,
        ],
    ];

    /// <summary>Combining marks that take the script of the character they follow.</summary>
    private static readonly int[] InheritedRanges =
    [
        0x0300, 0x036F, 0x0485, 0x0486, 0x064B, 0x0655, 0x0670, 0x0670, 0x1AB0, 0x1AFF, 0x1CD0, 0x1CD2,
        0x1CD4, 0x1CE0, 0x1CE2, 0x1CE8, 0x1CED, 0x1CED, 0x1CF4, 0x1CF4, 0x1CF8, 0x1CF9, 0x1DC0, 0x1DFF,
        0x200C, 0x200D, 0x20D0, 0x20F0, 0x302A, 0x302D, 0x3099, 0x309A, 0xFE00, 0xFE0F, 0xFE20, 0xFE2D,
        0x101FD, 0x101FD, 0x102E0, 0x102E0, 0x1133B, 0x1133B, 0x1CF00, 0x1CF46, 0x1D167, 0x1D169,
        0x1D17B, 0x1D182, 0x1D185, 0x1D18B, 0x1D1AA, 0x1D1AD, 0xE0100, 0xE01EF,
    ];

    /// <summary>
    /// Java's Character.UnicodeBlock for the blocks callers name. Of gives the block of a
    /// character, or null when it is in none of them.
    /// </summary>
    public sealed class UnicodeBlock
    {
        /// <summary>
        /// Blocks must be declared before the block fields. Static initializers run in textual
        /// order, and each constructor adds to this list, so a later declaration would leave it
        /// null at the first registration.
        /// </summary>
        private static readonly System.Collections.Generic.List<UnicodeBlock> Blocks = new();

        private readonly string name;
        private readonly int start;
        private readonly int end;

        /// <summary>
        /// Every instance except SURROGATES_AREA registers itself, so the block fields alone
        /// populate the list that Of searches.
        /// </summary>
        private UnicodeBlock(string name, int start, int end)
        {
            this.name = name;
            this.start = start;
            this.end = end;
            // SURROGATES_AREA spans three other blocks and is never the answer of Of, as in Java.
            if (name != "SURROGATES_AREA")
                Blocks.Add(this);
        }

        public static UnicodeBlock Of(char c) => Of((int)c);

        /// <summary>
        /// A linear scan in declaration order. The registered ranges do not overlap, so the order
        /// never changes the answer. Gaps give null: for example 0x0800, which lies between THAANA
        /// and DEVANAGARI. Every supplementary or negative code point also gives null.
        /// </summary>
        public static UnicodeBlock Of(int codePoint)
        {
            foreach (var b in Blocks)
                if (codePoint >= b.start && codePoint <= b.end)
                    return b;
            return null;
        }

        /// <summary>
        /// The constant's name, for example "BASIC_LATIN", as Java prints a block.
        /// </summary>
        public override string ToString() => name;

        public static readonly UnicodeBlock BASIC_LATIN = new("BASIC_LATIN", 0x0000, 0x007F);
        public static readonly UnicodeBlock LATIN_1_SUPPLEMENT = new("LATIN_1_SUPPLEMENT", 0x0080, 0x00FF);
        public static readonly UnicodeBlock LATIN_EXTENDED_A = new("LATIN_EXTENDED_A", 0x0100, 0x017F);
        public static readonly UnicodeBlock LATIN_EXTENDED_B = new("LATIN_EXTENDED_B", 0x0180, 0x024F);
        public static readonly UnicodeBlock IPA_EXTENSIONS = new("IPA_EXTENSIONS", 0x0250, 0x02AF);
        public static readonly UnicodeBlock SPACING_MODIFIER_LETTERS = new("SPACING_MODIFIER_LETTERS", 0x02B0, 0x02FF);
        public static readonly UnicodeBlock COMBINING_DIACRITICAL_MARKS = new("COMBINING_DIACRITICAL_MARKS", 0x0300, 0x036F);
        public static readonly UnicodeBlock GREEK = new("GREEK", 0x0370, 0x03FF);
        public static readonly UnicodeBlock CYRILLIC = new("CYRILLIC", 0x0400, 0x04FF);
        public static readonly UnicodeBlock ARMENIAN = new("ARMENIAN", 0x0530, 0x058F);
        public static readonly UnicodeBlock HEBREW = new("HEBREW", 0x0590, 0x05FF);
        public static readonly UnicodeBlock ARABIC = new("ARABIC", 0x0600, 0x06FF);
        public static readonly UnicodeBlock SYRIAC = new("SYRIAC", 0x0700, 0x074F);
        public static readonly UnicodeBlock THAANA = new("THAANA", 0x0780, 0x07BF);
        public static readonly UnicodeBlock DEVANAGARI = new("DEVANAGARI", 0x0900, 0x097F);
        public static readonly UnicodeBlock BENGALI = new("BENGALI", 0x0980, 0x09FF);
        public static readonly UnicodeBlock GURMUKHI = new("GURMUKHI", 0x0A00, 0x0A7F);
        public static readonly UnicodeBlock GUJARATI = new("GUJARATI", 0x0A80, 0x0AFF);
        public static readonly UnicodeBlock ORIYA = new("ORIYA", 0x0B00, 0x0B7F);
        public static readonly UnicodeBlock TAMIL = new("TAMIL", 0x0B80, 0x0BFF);
        public static readonly UnicodeBlock TELUGU = new("TELUGU", 0x0C00, 0x0C7F);
        public static readonly UnicodeBlock KANNADA = new("KANNADA", 0x0C80, 0x0CFF);
        public static readonly UnicodeBlock MALAYALAM = new("MALAYALAM", 0x0D00, 0x0D7F);
        public static readonly UnicodeBlock SINHALA = new("SINHALA", 0x0D80, 0x0DFF);
        public static readonly UnicodeBlock THAI = new("THAI", 0x0E00, 0x0E7F);
        public static readonly UnicodeBlock LAO = new("LAO", 0x0E80, 0x0EFF);
        public static readonly UnicodeBlock TIBETAN = new("TIBETAN", 0x0F00, 0x0FFF);
        public static readonly UnicodeBlock MYANMAR = new("MYANMAR", 0x1000, 0x109F);
        public static readonly UnicodeBlock GEORGIAN = new("GEORGIAN", 0x10A0, 0x10FF);
        public static readonly UnicodeBlock HANGUL_JAMO = new("HANGUL_JAMO", 0x1100, 0x11FF);
        public static readonly UnicodeBlock ETHIOPIC = new("ETHIOPIC", 0x1200, 0x137F);
        public static readonly UnicodeBlock CHEROKEE = new("CHEROKEE", 0x13A0, 0x13FF);
        public static readonly UnicodeBlock UNIFIED_CANADIAN_ABORIGINAL_SYLLABICS = new("UNIFIED_CANADIAN_ABORIGINAL_SYLLABICS", 0x1400, 0x167F);
        public static readonly UnicodeBlock OGHAM = new("OGHAM", 0x1680, 0x169F);
        public static readonly UnicodeBlock RUNIC = new("RUNIC", 0x16A0, 0x16FF);
        public static readonly UnicodeBlock KHMER = new("KHMER", 0x1780, 0x17FF);
        public static readonly UnicodeBlock MONGOLIAN = new("MONGOLIAN", 0x1800, 0x18AF);
        public static readonly UnicodeBlock LATIN_EXTENDED_ADDITIONAL = new("LATIN_EXTENDED_ADDITIONAL", 0x1E00, 0x1EFF);
        public static readonly UnicodeBlock GREEK_EXTENDED = new("GREEK_EXTENDED", 0x1F00, 0x1FFF);
        public static readonly UnicodeBlock GENERAL_PUNCTUATION = new("GENERAL_PUNCTUATION", 0x2000, 0x206F);
        public static readonly UnicodeBlock SUPERSCRIPTS_AND_SUBSCRIPTS = new("SUPERSCRIPTS_AND_SUBSCRIPTS", 0x2070, 0x209F);
        public static readonly UnicodeBlock CURRENCY_SYMBOLS = new("CURRENCY_SYMBOLS", 0x20A0, 0x20CF);
        public static readonly UnicodeBlock COMBINING_MARKS_FOR_SYMBOLS = new("COMBINING_MARKS_FOR_SYMBOLS", 0x20D0, 0x20FF);
        public static readonly UnicodeBlock LETTERLIKE_SYMBOLS = new("LETTERLIKE_SYMBOLS", 0x2100, 0x214F);
        public static readonly UnicodeBlock NUMBER_FORMS = new("NUMBER_FORMS", 0x2150, 0x218F);
        public static readonly UnicodeBlock ARROWS = new("ARROWS", 0x2190, 0x21FF);
        public static readonly UnicodeBlock MATHEMATICAL_OPERATORS = new("MATHEMATICAL_OPERATORS", 0x2200, 0x22FF);
        public static readonly UnicodeBlock MISCELLANEOUS_TECHNICAL = new("MISCELLANEOUS_TECHNICAL", 0x2300, 0x23FF);
        public static readonly UnicodeBlock CONTROL_PICTURES = new("CONTROL_PICTURES", 0x2400, 0x243F);
        public static readonly UnicodeBlock OPTICAL_CHARACTER_RECOGNITION = new("OPTICAL_CHARACTER_RECOGNITION", 0x2440, 0x245F);
        public static readonly UnicodeBlock ENCLOSED_ALPHANUMERICS = new("ENCLOSED_ALPHANUMERICS", 0x2460, 0x24FF);
        public static readonly UnicodeBlock BOX_DRAWING = new("BOX_DRAWING", 0x2500, 0x257F);
        public static readonly UnicodeBlock BLOCK_ELEMENTS = new("BLOCK_ELEMENTS", 0x2580, 0x259F);
        public static readonly UnicodeBlock GEOMETRIC_SHAPES = new("GEOMETRIC_SHAPES", 0x25A0, 0x25FF);
        public static readonly UnicodeBlock MISCELLANEOUS_SYMBOLS = new("MISCELLANEOUS_SYMBOLS", 0x2600, 0x26FF);
        public static readonly UnicodeBlock DINGBATS = new("DINGBATS", 0x2700, 0x27BF);
        public static readonly UnicodeBlock BRAILLE_PATTERNS = new("BRAILLE_PATTERNS", 0x2800, 0x28FF);
        public static readonly UnicodeBlock CJK_RADICALS_SUPPLEMENT = new("CJK_RADICALS_SUPPLEMENT", 0x2E80, 0x2EFF);
        public static readonly UnicodeBlock KANGXI_RADICALS = new("KANGXI_RADICALS", 0x2F00, 0x2FDF);
        public static readonly UnicodeBlock IDEOGRAPHIC_DESCRIPTION_CHARACTERS = new("IDEOGRAPHIC_DESCRIPTION_CHARACTERS", 0x2FF0, 0x2FFF);
        public static readonly UnicodeBlock CJK_SYMBOLS_AND_PUNCTUATION = new("CJK_SYMBOLS_AND_PUNCTUATION", 0x3000, 0x303F);
        public static readonly UnicodeBlock HIRAGANA = new("HIRAGANA", 0x3040, 0x309F);
        public static readonly UnicodeBlock KATAKANA = new("KATAKANA", 0x30A0, 0x30FF);
        public static readonly UnicodeBlock BOPOMOFO = new("BOPOMOFO", 0x3100, 0x312F);
        public static readonly UnicodeBlock HANGUL_COMPATIBILITY_JAMO = new("HANGUL_COMPATIBILITY_JAMO", 0x3130, 0x318F);
        public static readonly UnicodeBlock KANBUN = new("KANBUN", 0x3190, 0x319F);
        public static readonly UnicodeBlock BOPOMOFO_EXTENDED = new("BOPOMOFO_EXTENDED", 0x31A0, 0x31BF);
        public static readonly UnicodeBlock ENCLOSED_CJK_LETTERS_AND_MONTHS = new("ENCLOSED_CJK_LETTERS_AND_MONTHS", 0x3200, 0x32FF);
        public static readonly UnicodeBlock CJK_COMPATIBILITY = new("CJK_COMPATIBILITY", 0x3300, 0x33FF);
        public static readonly UnicodeBlock CJK_UNIFIED_IDEOGRAPHS_EXTENSION_A = new("CJK_UNIFIED_IDEOGRAPHS_EXTENSION_A", 0x3400, 0x4DBF);
        public static readonly UnicodeBlock CJK_UNIFIED_IDEOGRAPHS = new("CJK_UNIFIED_IDEOGRAPHS", 0x4E00, 0x9FFF);
        public static readonly UnicodeBlock YI_SYLLABLES = new("YI_SYLLABLES", 0xA000, 0xA48F);
        public static readonly UnicodeBlock YI_RADICALS = new("YI_RADICALS", 0xA490, 0xA4CF);
        public static readonly UnicodeBlock HANGUL_SYLLABLES = new("HANGUL_SYLLABLES", 0xAC00, 0xD7AF);
        public static readonly UnicodeBlock HIGH_SURROGATES = new("HIGH_SURROGATES", 0xD800, 0xDB7F);
        public static readonly UnicodeBlock HIGH_PRIVATE_USE_SURROGATES = new("HIGH_PRIVATE_USE_SURROGATES", 0xDB80, 0xDBFF);
        public static readonly UnicodeBlock LOW_SURROGATES = new("LOW_SURROGATES", 0xDC00, 0xDFFF);
        /// <summary>
        /// HIGH_SURROGATES, HIGH_PRIVATE_USE_SURROGATES and LOW_SURROGATES together cover this
        /// range, so Of still finds a block for every surrogate.
        /// </summary>
        public static readonly UnicodeBlock SURROGATES_AREA = new("SURROGATES_AREA", 0xD800, 0xDFFF);
        public static readonly UnicodeBlock PRIVATE_USE_AREA = new("PRIVATE_USE_AREA", 0xE000, 0xF8FF);
        public static readonly UnicodeBlock CJK_COMPATIBILITY_IDEOGRAPHS = new("CJK_COMPATIBILITY_IDEOGRAPHS", 0xF900, 0xFAFF);
        public static readonly UnicodeBlock ALPHABETIC_PRESENTATION_FORMS = new("ALPHABETIC_PRESENTATION_FORMS", 0xFB00, 0xFB4F);
        public static readonly UnicodeBlock ARABIC_PRESENTATION_FORMS_A = new("ARABIC_PRESENTATION_FORMS_A", 0xFB50, 0xFDFF);
        public static readonly UnicodeBlock COMBINING_HALF_MARKS = new("COMBINING_HALF_MARKS", 0xFE20, 0xFE2F);
        public static readonly UnicodeBlock CJK_COMPATIBILITY_FORMS = new("CJK_COMPATIBILITY_FORMS", 0xFE30, 0xFE4F);
        public static readonly UnicodeBlock SMALL_FORM_VARIANTS = new("SMALL_FORM_VARIANTS", 0xFE50, 0xFE6F);
        public static readonly UnicodeBlock ARABIC_PRESENTATION_FORMS_B = new("ARABIC_PRESENTATION_FORMS_B", 0xFE70, 0xFEFF);
        public static readonly UnicodeBlock HALFWIDTH_AND_FULLWIDTH_FORMS = new("HALFWIDTH_AND_FULLWIDTH_FORMS", 0xFF00, 0xFFEF);
        public static readonly UnicodeBlock SPECIALS = new("SPECIALS", 0xFFF0, 0xFFFF);
    }
}

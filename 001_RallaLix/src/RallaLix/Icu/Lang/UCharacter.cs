using RallaLix.Java.Lang;

namespace RallaLix.Icu.Lang;

/// <summary>
/// ICU4J <c>UCharacter</c> analog: the bidirectional constants and a handful of Unicode
/// property accessors.
/// </summary>
public static class UCharacter
{
    public static class BidiPairedBracketType
    {
        public const int NONE = 0;
        public const int OPEN = 1;
        public const int CLOSE = 2;
    }

    /// <summary>ICU <c>UCharacterDirection</c> values: the bidi classes GetDirection returns.</summary>
    public const int LEFT_TO_RIGHT = 0;
    public const int RIGHT_TO_LEFT = 1;
    public const int EUROPEAN_NUMBER = 2;
    public const int EUROPEAN_NUMBER_SEPARATOR = 3;
    public const int EUROPEAN_NUMBER_TERMINATOR = 4;
    public const int ARABIC_NUMBER = 5;
    public const int COMMON_NUMBER_SEPARATOR = 6;
    public const int BLOCK_SEPARATOR = 7;
    public const int SEGMENT_SEPARATOR = 8;
    public const int WHITE_SPACE_NEUTRAL = 9;
    public const int OTHER_NEUTRAL = 10;
    public const int LEFT_TO_RIGHT_EMBEDDING = 11;
    public const int LEFT_TO_RIGHT_OVERRIDE = 12;
    public const int RIGHT_TO_LEFT_ARABIC = 13;
    public const int RIGHT_TO_LEFT_EMBEDDING = 14;
    public const int RIGHT_TO_LEFT_OVERRIDE = 15;
    public const int POP_DIRECTIONAL_FORMAT = 16;
    public const int DIR_NON_SPACING_MARK = 17;
    public const int BOUNDARY_NEUTRAL = 18;
    public const int FIRST_STRONG_ISOLATE = 19;
    public const int LEFT_TO_RIGHT_ISOLATE = 20;
    public const int RIGHT_TO_LEFT_ISOLATE = 21;
    public const int POP_DIRECTIONAL_ISOLATE = 22;

    /// <summary><c>Character.DIRECTIONALITY_LEFT_TO_RIGHT</c> ordinal.</summary>
    public const sbyte DIRECTIONALITY_LEFT_TO_RIGHT = 0;

    /// <summary><c>Character.DIRECTIONALITY_RIGHT_TO_LEFT</c> ordinal.</summary>
    public const sbyte DIRECTIONALITY_RIGHT_TO_LEFT = 1;

    /// <summary><c>Character.DIRECTIONALITY_RIGHT_TO_LEFT_ARABIC</c> ordinal.</summary>
    public const sbyte DIRECTIONALITY_RIGHT_TO_LEFT_ARABIC = 2;

    /// <summary><c>Character.DIRECTIONALITY_ARABIC_NUMBER</c> ordinal.</summary>
    public const sbyte DIRECTIONALITY_ARABIC_NUMBER = 6;

    /// <summary><c>Character.DIRECTIONALITY_RIGHT_TO_LEFT_EMBEDDING</c> ordinal.</summary>
    public const sbyte DIRECTIONALITY_RIGHT_TO_LEFT_EMBEDDING = 16;

    /// <summary><c>Character.DIRECTIONALITY_RIGHT_TO_LEFT_OVERRIDE</c> ordinal.</summary>
    public const sbyte DIRECTIONALITY_RIGHT_TO_LEFT_OVERRIDE = 17;

    /// <summary>JDK <c>Character.DIRECTIONALITY_*</c> ordinal to the ICU bidi class value.</summary>
    private static readonly int[] DirectionConstants =
    [
        0, 1, 13, 2, 3, 4, 5, 6, 17, 18, 7, 8, 9, 10, 11, 12, 14, 15, 16, 20, 21, 19, 22,
    ];

    /// <summary>
    /// JDK <c>Character.getDirectionality(c)</c>: the <c>Character.DIRECTIONALITY_*</c> constant
    /// for a code point.
    /// </summary>
    public static sbyte GetDirectionality(int c) => JCharacter.GetDirectionality(c);

    /// <summary>
    /// ICU bidi class of a code point, translated from its JDK directionality.
    /// </summary>
    public static int GetDirection(int c)
    {
        int charClass = JCharacter.GetDirectionality(c);
        // The unsigned compare also rejects negatives, such as Java's DIRECTIONALITY_UNDEFINED
        // (-1), mapping them to left-to-right (0).
        return (uint)charClass < DirectionConstants.Length
            ? DirectionConstants[charClass]
            : DIRECTIONALITY_LEFT_TO_RIGHT;
    }

    /// <summary>
    /// ICU4J <c>UCharacter.getIntPropertyValue(int, int)</c>, covering <c>4096</c> =
    /// <c>UProperty.BIDI_CLASS</c> and <c>4117</c> = <c>UProperty.BIDI_PAIRED_BRACKET_TYPE</c>;
    /// any other property yields <c>0</c>.
    /// </summary>
    public static int GetIntPropertyValue(int c, int property)
    {
        if (property == 0x1000)
        {
            return GetDirection(c);
        }

        if (property == 0x1015)
        {
            // Returns 0, 1 or 2, matching the NONE, OPEN and CLOSE values in
            // BidiPairedBracketType.
            return global::Adapters.BracketTable.GetBracketType(c);
        }

        return 0;
    }

    /// <summary>ICU4J <c>UCharacter.getIntPropertyMaxValue(int)</c>.</summary>
    public static int GetIntPropertyMaxValue(int property)
    {
        if (property == 0x1000) // UProperty.BIDI_CLASS
        {
            // Derived from the table size, so it gives 22 while the table holds 23 entries.
            return DirectionConstants.Length - 1;
        }

        if (property == 0x1015) // UProperty.BIDI_PAIRED_BRACKET_TYPE
        {
            // The CLOSE value, the largest bracket type.
            return 2;
        }

        return 0;
    }

    /// <summary>
    /// ICU4J <c>UCharacter.getBidiPairedBracket(int)</c> — the paired-bracket character <c>c</c>
    /// maps to, or <c>c</c> unchanged when it has none.
    /// </summary>
    public static int GetBidiPairedBracket(int c) =>
        global::Adapters.BracketTable.GetPairedBracket(c);

    public static int CodePointAt(char[] text, int index) => JCharacter.CodePointAt(text, index);

    public static int CodePointAt(string text, int index) => JCharacter.CodePointAt(text, index);

    public static int OffsetByCodePoints(string text, int index, int codePointOffset) =>
        JCharacter.OffsetByCodePoints(text, index, codePointOffset);
}

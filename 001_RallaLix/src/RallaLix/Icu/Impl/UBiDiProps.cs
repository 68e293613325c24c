using RallaLix.Icu.Lang;

namespace RallaLix.Icu.Impl;

/// <summary>
/// ICU4J <c>UBiDiProps</c> analog, carrying only <c>getType</c>.
/// </summary>
public sealed class UBiDiProps
{
    /// <summary>
    /// Stateless, so a single shared instance is enough.
    /// </summary>
    public static readonly UBiDiProps INSTANCE = new UBiDiProps();

    /// <summary>
    /// ICU4J <c>UBiDiProps.getType</c>; returns the ICU bidi class of a code point.
    /// </summary>
    public int GetType(int c) => UCharacter.GetDirection(c);
}

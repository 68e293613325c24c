/*
 * Returns the code point at an index, combining a valid high-low surrogate pair and otherwise
 * returning the single UTF-16 unit unchanged.
 */
namespace Adapters;

internal static class CodePointReader
{
    public static int CodePointAt(string text, int index)
    {
        char ch = text[index];
        if (char.IsHighSurrogate(ch) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]))
        {
            return char.ConvertToUtf32(ch, text[index + 1]);
        }
        return ch;
    }
}

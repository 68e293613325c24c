using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Bidi
{
    /// <summary>
    /// Embedding levels of a paragraph by the Unicode bidirectional algorithm. Inline items are
    /// levelled as one character each: right-to-left items as a strong right-to-left letter, the
    /// others by their first content character.
    /// </summary>
    public sealed class BidiOrder
    {
        private readonly sbyte[] levels;

        public BidiOrder(char[] text, int offset, int length, sbyte paragraphEmbeddingLevel)
        {
            levels = Resolve(text, offset, length, paragraphEmbeddingLevel);
        }

        public BidiOrder(ArrayList<InlineItem> chunks, sbyte paragraphEmbeddingLevel)
        {
            char[] text = new char[chunks.Size()];
            for (int i = 0; i < text.Length; i++)
            {
                InlineItem item = chunks.Get(i);
                text[i] = item.IsRTL() ? '\u05D0' : item.GetFirstContentChar();
            }

            levels = Resolve(text, 0, text.Length, paragraphEmbeddingLevel);
        }

        private static sbyte[] Resolve(char[] text, int offset, int length, sbyte paragraphEmbeddingLevel)
        {
            sbyte[] result = new sbyte[length];
            if (length == 0)
            {
                return result;
            }

            RallaLix.Java.Text.Bidi bidi = new RallaLix.Java.Text.Bidi(text, offset, null, 0, length, (paragraphEmbeddingLevel & 1) == 1 ? RallaLix.Java.Text.Bidi.DIRECTION_RIGHT_TO_LEFT : RallaLix.Java.Text.Bidi.DIRECTION_LEFT_TO_RIGHT);
            for (int i = 0; i < length; i++)
            {
                result[i] = (sbyte)bidi.GetLevelAt(i);
            }

            return result;
        }

        /// <summary>One level per character or item; odd levels are right-to-left.</summary>
        public sbyte[] GetLevels()
        {
            return levels;
        }
    }
}

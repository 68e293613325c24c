/*
 * Builds a font for invisible text in which every distinct pairing of text and width becomes one
 * glyph code. Code assigns codes in order of first use and returns -1 once 255 glyphs exist. Touch
 * reads the collected glyphs and writes the font dictionary: a 0.001 matrix, a bounding box, one
 * stream per distinct width, glyph names and widths, and a stream that maps each code to its text.
 * All Code calls must come before Touch, which only builds the dictionary when touched is not
 * already set.
 */
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;
using Objects = RallaLix.Engine.Pdf.Parser.Objects;

namespace RallaLix.Engine.Pdf.Builder
{
    public sealed class PdfInvisibleTextFont : PdfFontObject
    {
        /// <summary>
        /// Keys have the form width, separator, text. It is a LinkedHashMap, so insertion order is
        /// kept.
        /// </summary>
        private readonly Map<string, int?> codeByKey;

        /// <summary>
        /// glyphTexts and glyphWidths run in parallel: index i holds the glyph with code i + 1.
        /// </summary>
        private readonly List<string> glyphTexts;

        private readonly List<int?> glyphWidths;

        private const int MaxGlyphs = 255;

        public PdfInvisibleTextFont(Objects xref, string alias) : base(xref, alias, true)
        {
            codeByKey = new LinkedHashMap<string, int?>();
            glyphTexts = new ArrayList<string>();
            glyphWidths = new ArrayList<int?>();
            Set(baa.bgq.Rl(), new Name(baa.bgq.So()));
            Set(baa.bgq.pI(), new Name(baa.bgq.BuN()));
        }

        public int Code(string text, int width)
        {
            // The width is part of the key, so "ab" at width 500 and "ab" at width 600 get
            // different codes.
            string key = width.ToString() + baa.bgq.aaF() + text;
            int? code = codeByKey.Get(key);
            if (code!= null)
            {
                return code.Value;
            }
            if (glyphTexts.Size() >= MaxGlyphs)
            {
                return -1;
            }
            glyphTexts.Add(text);
            glyphWidths.Add(width);
            // Codes start at 1 and equal the list size after the add: the first new glyph gets 1
            // and the 255th gets 255.
            code = (glyphTexts.Size());
            codeByKey.Put(key, code);
            return code.Value;
        }

        public override void Touch(HashMap<Id, Ref> duplicates)
        {
            if (touched)
            {
                return;
            }
            int size = glyphTexts.Size();
            var matrix = new Array(xref);
            foreach (double m in new double[] { 0.001, 0, 0, 0.001, 0, 0 })
            {
                matrix.Add(new Real(m));
            }
            Set(baa.bgq.Bun(), matrix);
            // The bounding box is at least 1000 wide. Widths of 600 and 1200 give [0 -250 1200
            // 950].
            int maxWidth = 1000;
            foreach (int? width in glyphWidths)
            {
                int w = width.Value;
                maxWidth = JMath.Max(maxWidth, w);
            }
            var bbox = new Array(xref);
            foreach (int v in new int[] { 0, -250, maxWidth, 950 })
            {
                bbox.Add(new Int(v));
            }
            Set(baa.bgq.BuO(), bbox);
            Set(baa.bgq.SH(), new DictObject(xref));
            var descendantFont = new DictObject(xref);
            var refs = new HashMap<int?, Ref>();
            var widths = new Array(xref);
            // The names array opens with the first code, 1, followed by one glyph name per code in
            // order.
            widths.Add(new Int(1));
            var glyphs = new Array(xref);
            for (int i = 0; i < size; i++)
            {
                int width = glyphWidths.Get(i).Value;
                Ref @ref = refs.Get(width);
                // Glyphs of the same width share one stream. Widths 500, 500 and 700 create two
                // streams.
                if (@ref == null)
                {
                    var charWidth = new NewStreamObject(xref);
                    charWidth.Print(width + baa.bgq.Buo());
                    xref.Add(charWidth);
                    @ref = new Ref(charWidth.id, xref);
                    refs.Put(width, @ref);
                }
                string glyphName = baa.bgq.jV() + (i + 1);
                descendantFont.Set(glyphName, @ref);
                widths.Add(new Name(glyphName));
                glyphs.Add(new Int(width));
            }
            Set(baa.bgq.BuP(), descendantFont);
            var font = new DictObject(xref);
            font.Set(baa.bgq.Rl(), new Name(baa.bgq.BQM()));
            font.Set(baa.bgq.BQN(), widths);
            Set(baa.bgq.BQM(), font);
            Set(baa.bgq.BUx(), new Int(1));
            // The last-code entry is at least 1, so a font with no glyphs still gets a range of 1
            // to 1.
            Set(baa.bgq.BUY(), new Int(JMath.Max(1, size)));
            Set(baa.bgq.BUy(), glyphs);
            var compressed = new StringBuilder();
            compressed.Append(baa.bgq.Bup()).Append(baa.bgq.BuQ()).Append(baa.bgq.Buq()).Append(baa.bgq.BuR());
            int endIndex;
            // Entries are written in blocks of at most 100, each headed by its count. 250 glyphs
            // give blocks of 100, 100 and 50.
            for (int beginIndex = 0; beginIndex < size; beginIndex += 100)
            {
                endIndex = JMath.Min(size, beginIndex + 100);
                compressed.Append(endIndex - beginIndex).Append(baa.bgq.Bur());
                for (int i = beginIndex; i < endIndex; i++)
                {
                    compressed.Append(JString.Format(baa.bgq.BuS(), new object[] { i + 1}));
                    string text = glyphTexts.Get(i);
                    for (int j = 0; j < JString.Length(text); j++)
                    {
                        // Each text character is formatted from its UTF-16 code unit, so a
                        // surrogate pair contributes two values.
                        compressed.Append(JString.Format(baa.bgq.hx(), new object[] {(int) JString.CharAt(text, j)}));
                    }
                    compressed.Append(baa.bgq.KW());
                }
                compressed.Append(baa.bgq.Bus());
            }
            compressed.Append(baa.bgq.BuT());
            var cmapStreamObj = new NewStreamObject(xref);
            cmapStreamObj.Print(compressed.ToString());
            xref.Add(cmapStreamObj);
            Set(baa.bgq.But(), new Ref(cmapStreamObj.id, xref));
            base.Touch(duplicates);
        }
    }
}

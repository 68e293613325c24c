/*
 * Renders a QR code for the text inside a custom tag. A prototype made by the parameterless
 * constructor creates per-tag copies through GetInstance. Each copy sizes itself lazily from the
 * element's logical width and a style length, and falls back to 64 pixels when these are missing.
 * Paint encodes the tag's inner text with ZXing and works out how many bitmap pixels make one
 * module. It then redraws the modules as filled squares inside a framed box.
 */
using baa;
using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Zxing;

namespace RallaLix.Engine.Plugins
{
    public sealed class ORCodeCustomTag : CustomTag
    {
        public const int DEFAULT_SIZE = 64;
        /// <summary>
        /// When set, the parameterless constructor throws UnsatisfiedLinkError at once, so no
        /// prototype can be created.
        /// </summary>
        public static bool disable;

        public override CustomTag GetInstance(string code, FontCache fontCache)
        {
            return new ORCodeCustomTag(code, fontCache, this);
        }

        public ORCodeCustomTag()
        {
            if (disable) throw new UnsatisfiedLinkError(bgq.Bpm());
            Init();
            // -32768 marks width and height as not yet computed. GetWidth and GetHeight replace it
            // on their first call and cache the result, so the base passed to that first call is
            // the one that sticks.
            this.width = -32768;
            this.height = -32768;
        }

        public ORCodeCustomTag(string code, FontCache fontCache, CustomTag prime) : base(code, fontCache, prime)
        {
            Init();
            this.width = -32768;
            this.height = -32768;
            // The prime passed here is the prototype that produced this instance through
            // GetInstance.
            this.debugLevel = fontCache.fileCache.GetLogLevel();
        }

        private void Init()
        { }

        public override bool IsEmptyTag()
        {
            return false;
        }

        public override int GetWidth(int base_)
        {
            if (this.width == -32768)
            {
                var w = element.GetLogicalWidth();
                // A missing, undefined or negative width all fall back to DEFAULT_SIZE.
                if (w == null || w.IsUndefined())
                {
                    this.width = DEFAULT_SIZE;
                }
                else if (w.IsNegative())
                {
                    this.width = DEFAULT_SIZE;
                }
                else
                {
                    this.width = w.ComputeIntValue(base_, element);
                }
            }
            return this.width;
        }

        public override int GetHeight(int base_)
        {
            if (this.height == -32768)
            {
                var h = element.Style().GetLengthAttributeValue(bgq.jx());
                if (h == null || h.IsUndefined())
                {
                    this.height = DEFAULT_SIZE;
                }
                else if (h.IsNegative())
                {
                    this.height = DEFAULT_SIZE;
                }
                else
                {
                    this.height = h.ComputeIntValue(base_, element);
                }
            }
            return this.height;
        }

        public override void Paint(float xx, float yy, Graphics2D g)
        {
            int unit = 1;
            // Both sizes are resolved with base 0 and then serve as the matrix size requested from
            // the encoder.
            int width = GetWidth(0);
            int height = GetHeight(0);
            g.SetColor(new RallaLix.Awt.Color(255, 99, 71));
            g.DrawRect((int)xx, (int)yy, GetWidth(0), GetHeight(0));
            g.SetFont(new RallaLix.Awt.Font(bgq.aHl(), Font.BOLD, 14));
            var code = GetInnerCode();
            // Keeps only what lies between the first '>' and the last '<', which drops the
            // enclosing tag markup around the payload.
            code = JString.Substring(code, JString.IndexOf(code, '>') + 1);
            code = JString.Substring(code, 0/*beginIndex*/, JString.LastIndexOf(code, '<'));
            var hints = new Hashtable<EncodeHintType, object>();
            hints.Put(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.L);
            hints.Put(EncodeHintType.CHARACTER_SET, bgq.ax());
            // Low error correction and a one-module margin keep the symbol as small as the encoder
            // allows.
            hints.Put(EncodeHintType.MARGIN, JInteger.ValueOf(1));
            var writer = new QRCodeWriter();
            try
            {
                var bitMatrix = writer.Encode(code, BarcodeFormat.QR_CODE, width, height, hints);
                g.SetColor(RallaLix.Awt.Color.BLACK);
                var min = 0;
                var w = bitMatrix.GetWidth();
                var h = bitMatrix.GetHeight();
                // Counts the first unbroken run of set cells in the first column that has any set
                // cell. That run is the side of a finder pattern, which is seven modules tall.
                for (var i = 0; i < w; i++)
                {
                    for (var j = 0; j < h; j++)
                    {
                        if (bitMatrix.Get(i, j))
                        {
                            min++;
                        }
                        else if (min > 0)
                        {
                            break;
                        }
                    }
                    if (min > 0)
                    {
                        break;
                    }
                }
                if (min == 0)
                {
                    min = 1;
                }
                else
                {
                    // Dividing by seven gives pixels per module. A run of 14 gives min 2, so a
                    // 64-pixel matrix yields 32 cells and uni = round(64 / 32) = 2. With no set
                    // cells, min stays 1 and every pixel counts as a cell.
                    min = min / 7;
                }
                w = bitMatrix.GetWidth() / min;
                h = bitMatrix.GetHeight() / min;
                var uni = (int)(((float)width) / w + 0.5);
                for (var i = 0; i < w; i++)
                {
                    for (var j = 0; j < h; j++)
                    {
                        // Samples the top-left pixel of each cell and draws it at the rounded cell
                        // size uni, measured from the box origin.
                        if (bitMatrix.Get(i * min, j * min))
                        {
                            g.FillRect((int)(xx + i * uni * unit), (int)(yy + j * uni * unit), uni, uni);
                            g.DrawRect((int)(xx + i * uni * unit), (int)(yy + j * uni * unit), uni, uni);
                        }
                    }
                }
            }
            catch (WriterException e)
            {
                // If encoding fails, only the frame is drawn.
                JThrowable.PrintStackTrace(e);
            }
        }
    }
}

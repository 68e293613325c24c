/*
 * Embeds inline SVG markup as a custom tag. The prototype's GetInstance creates per-tag instances,
 * which parse the tag's inner code to find their own size and later render it into the box they
 * are given. Each parse and render runs with the current thread's standard error redirected, and
 * any captured output goes to the tag's log at level 64. Parsers come from CreateSvgParser, whose
 * subclass overrides font selection. On a PDF device, text then uses the font cache and its
 * metrics instead of a single plain font.
 */
using baa;
using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using System;
using StderrRedirector = RallaLix.Engine.Css.Util.StderrRedirector;

namespace RallaLix.Engine.Plugins
{
    public class PD4MLSvgCustomTag : CustomTag
    {
        public override CustomTag GetInstance(string code, FontCache fontCache)
        {
            return new PD4MLSvgCustomTag(code, fontCache, this);
        }

        public PD4MLSvgCustomTag()
        {
            // -32768 means the size is unknown. GetWidth and GetHeight treat any value below 2 as
            // unknown and parse again.
            width = -32768;
            height = -32768;
        }

        public PD4MLSvgCustomTag(string code, FontCache fontCache, CustomTag prime) : base(code, fontCache, prime)
        {
            width = -32768;
            height = -32768;
        }

        public sealed class Anon_SVGParser_1 : SVGParser
        {
            public Anon_SVGParser_1()
            { }

            /// <summary>
            /// Maps SVG font attributes onto a style bitmask and a list of candidate families. The
            /// size defaults to 16 and is truncated to int for the device font, while the metrics
            /// lookup keeps the float value.
            /// </summary>
            public override FontMetrics SetFont(Graphics2D device, string fontName, float? fontSize, string fontStyle, string fontWeight, string text, bool idleMode)
            {
                int size = fontSize != null ? JNumber.IntValue(fontSize) : 16;
                int style = 0;
                if (fontWeight != null)
                {
                    if (JString.Equals(fontWeight, bgq.Kx()) || JString.Equals(fontWeight, bgq.arD()))
                    {
                        style |= Font.BOLD;
                    }
                }
                if (fontStyle != null && JString.Equals(fontStyle, bgq.KX()))
                {
                    style |= Font.ITALIC;
                }
                if (fontName == null || JString.Length(fontName) == 0)
                {
                    fontName = bgq.Kd();
                }
                string[] fonts;
                // Only a comma after the first character splits the name. Each token is trimmed
                // and dequoted, so "A, B" yields two candidates.
                if (JString.IndexOf(fontName, ',') > 0)
                {
                    var st = new StringTokenizer(fontName, bgq.Cn());
                    fonts = new string[st.CountTokens()];
                    var nth = 0;
                    while (st.HasMoreTokens())
                    {
                        var f = JString.Trim(st.NextToken());
                        f = Dequote(f);
                        fonts[nth++] = f;
                    }
                }
                else
                {
                    fontName = Dequote(fontName);
                    fonts = new string[] { fontName };
                }
                if (fontSize == null)
                {
                    fontSize = JFloat.ValueOf(16);
                }
                // PDF output gets the whole candidate list so the font cache can choose among
                // them, and the metrics are measured for the given text.
                if (device is PdfGraphics2D)
                {
                    ((PdfGraphics2D)device).SetFont(fonts, style, size);
                    try
                    {
                        var fm = ((PdfGraphics2D)device).fontCache.GetFontMetrics(fonts, style, JNumber.FloatValue(fontSize), text);
                        fm.InitMetrics();
                        return new SpecialFontMetrics(device.GetFont(), fm);
                    }
                    catch (ForcedTerminationException)
                    { }
                    catch (System.IO.IOException)
                    {
                        return device.GetFontMetrics();
                    }
                }
                // Other devices, and the fallback path, use only the first candidate.
                Font font = new Font(fonts[0], style, size);
                device.SetFont(font);
                return device.GetFontMetrics();
            }
        }

        public override bool IsEmptyTag()
        {
            return false;
        }

        public override int GetWidth(int base_)
        {
            // A value below 2 triggers a preparse of the inner code, encoded with the tag's
            // charset, using base_ for both reference dimensions. One preparse fills both width
            // and height, so a later GetHeight finding a height of 2 or more skips the work. If
            // parsing throws, the exception is logged and the fields keep their previous values.
            if (width < 2)
            {
                var parser = CreateSvgParser();
                var stderr = StderrRedirector.Redirect(JThread.CurrentThread());
                try
                {
                    parser.Preparse(new ByteArrayInputStream(JString.GetBytes(GetInnerCode(), bgq.ax())), base_, base_);
                    width = (int)parser.width;
                    height = (int)parser.height;
                }
                catch (Exception e)
                {
                    Log2(64, bgq.BpN() + e);
                }
                // Finish ends the redirection and returns whatever was written to standard error
                // in the meantime.
                var o = StderrRedirector.Finish(stderr);
                if (JString.Length(o) > 0)
                {
                    Log2(64, o);
                }
            }
            return width;
        }

        public override int GetHeight(int base_)
        {
            if (height < 2)
            {
                var parser = CreateSvgParser();
                var stderr = StderrRedirector.Redirect(JThread.CurrentThread());
                try
                {
                    parser.Preparse(new ByteArrayInputStream(JString.GetBytes(GetInnerCode(), bgq.ax())), base_, base_);
                    width = (int)parser.width;
                    height = (int)parser.height;
                }
                catch (Exception e)
                {
                    Log2(64, bgq.BpN() + e);
                }
                var o = StderrRedirector.Finish(stderr);
                if (JString.Length(o) > 0)
                {
                    Log2(64, o);
                }
            }
            return height;
        }

        public override void Paint(float x, float y, float width, float height, float containerWidth, float containerHeight, Graphics2D g)
        {
            var stderr = StderrRedirector.Redirect(JThread.CurrentThread());
            try
            {
                // On a PDF device the graphics context is pushed here and popped in finally,
                // bracketing the transform, clip and translation set below.
                if (g is PdfGraphics2D)
                {
                    ((PdfGraphics2D)g).context.PushGContext();
                }
                // An identity transform followed by the translation puts the SVG origin at the
                // box's top-left corner, and the clip keeps drawing inside the box.
                g.SetTransform(new AffineTransform());
                g.SetClip((int)x, (int)y, (int)width, (int)height);
                g.Translate((int)x, (int)y);
                // Entities in the inner code are replaced before rendering, and the container size
                // is passed truncated to int.
                SVGParser.Render(
                    RallaLix.Engine.Util.Commons.ReplaceEntities(GetInnerCode(), true),
                    0, 0, width, height,
                    (int)containerWidth, (int)containerHeight,
                    g, CreateSvgParser());
            }
            catch (Exception e)
            {
                // Render failures are logged with the cache's error policy and NORMAL as the
                // policy argument, and they do not propagate.
                Log(64, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.NORMAL, JThrowable.GetMessage(e));
            }
            finally
            {
                var o = StderrRedirector.Finish(stderr);
                if (JString.Length(o) > 0)
                {
                    Log2(64, o);
                }
                // The clip is cleared on every path, including after a failure.
                g.SetClip((Shape)null);
                if (g is PdfGraphics2D)
                {
                    ((PdfGraphics2D)g).context.PopGContext();
                }
            }
        }

        /// <summary>
        /// Returns a new parser on each call, so parse state never carries over between sizing and
        /// painting.
        /// </summary>
        public static SVGParser CreateSvgParser()
        {
            return new Anon_SVGParser_1();
        }
    }
}

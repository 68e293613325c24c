/*
 * Parses SVG markup with a SAX reader that streams elements into an SVGHandler, and offers three
 * ways to use the result. Parse builds an SVG object holding the image and its bounds. Render
 * draws straight onto a Graphics2D and restores the target's drawing state afterwards. Preparse
 * runs the handler in idle mode on an instance to collect definitions and a size. An SVGParser
 * instance also serves the handler during a parse: its font factory, baseStyle and SetFont decide
 * which font and metrics each text run gets. Every failure surfaces as SVGParseException wrapping
 * the original exception.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Svg;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Xml.Parsers;
using RallaLix.Org.Xml.Sax;
using Font = RallaLix.Awt.Font;

namespace RallaLix.Engine.Svg.Parser;

public class SVGParser
{
    /// <summary>
    /// A factory for custom fonts.
    /// </summary>
    public interface FontFactory
    {
        /// <summary>
        /// Called by NewFont with the family, style and size it receives, where the size arrives as
        /// an int widened to float.
        /// </summary>
        Font Create(String family, int style, float size);
    }

    /// <summary>
    /// A factory for custom fonts.
    /// </summary>
    private FontFactory fontFactory;

    /// <summary>
    /// Set by Preparse from the handler's width and height, or from the extent of the handler's
    /// limits when a value is below 2 and the matching base size is positive.
    /// </summary>
    public float width;
    public float height;
    /// <summary>
    /// Set by Preparse from the definitions the handler collected.
    /// </summary>
    public SVGHandler.SVGDefs defs;
    /// <summary>
    /// GetBaseStyle returns this whenever it is not negative. The constructor's -1 makes it fall
    /// back to the device font's style. Render overwrites it with the target font's style, or 0
    /// when the target has no font.
    /// </summary>
    public int baseStyle;

    public SVGParser()
    {
        baseStyle = -1;
    }

    /// <summary>
    /// Affects later NewFont calls, and also decides the flag SetFont passes to SpecialFontMetrics
    /// for PDF targets.
    /// </summary>
    public virtual void SetFontFactory(FontFactory factory)
    {
        fontFactory = factory;
    }

    /// <summary>
    /// Without a factory, a plain Font of the given family, style and size is built.
    /// </summary>
    public virtual Font NewFont(String family, int style, int size)
    {
        if (fontFactory == null)
        {
            return new Font(family, style, size);
        }
        return fontFactory.Create(family, style, size);
    }

    /// <summary>
    /// The base width is also passed as the base height.
    /// </summary>
    public static SVG Parse(InputStream svgData, int baseWidth, float scale)
    {
        return ParseInternal(svgData, baseWidth, baseWidth, scale, false, null);
    }

    /// <summary>
    /// The string is encoded as UTF-8 bytes before parsing, and the base height equals the base
    /// width.
    /// </summary>
    public static SVG Parse(String svgData, int baseWidth, float scale)
    {
        return ParseInternal(new ByteArrayInputStream(JString.GetBytes(svgData, RallaLix.Java.Nio.Charset.StandardCharsets.UTF_8)),
            baseWidth, baseWidth, scale, false, null);
    }

    public static SVG Parse(String svgData, int baseWidth, int baseHeight, float scale)
    {
        return ParseInternal(new ByteArrayInputStream(JString.GetBytes(svgData, RallaLix.Java.Nio.Charset.StandardCharsets.UTF_8)),
            baseWidth, baseHeight, scale, false, null);
    }

    /// <summary>
    /// The font factory is handed to the handler for text in this parse only.
    /// </summary>
    public static SVG Parse(String svgData, int baseWidth, int baseHeight, float scale, FontFactory fonts)
    {
        return ParseInternal(new ByteArrayInputStream(JString.GetBytes(svgData, RallaLix.Java.Nio.Charset.StandardCharsets.UTF_8)),
            baseWidth, baseHeight, scale, false, fonts);
    }

    /// <summary>
    /// Encodes the string as UTF-8 and delegates to the stream overload, so the same state
    /// restoring and error wrapping apply.
    /// </summary>
    public static void Render(String svgData, int x, int y, float width, float height, int baseWidth, int baseHeight, Graphics2D g, SVGParser parser)
    {
        Render(new ByteArrayInputStream(JString.GetBytes(svgData, RallaLix.Java.Nio.Charset.StandardCharsets.UTF_8)), x,
            y, width, height, baseWidth, baseHeight, g, parser);
    }

    /// <summary>
    /// Builds a fresh SAX reader that is not namespace aware, with four features switched off on
    /// the factory and one of them again on the reader. SVGHandler builds the image while the
    /// document streams in, then the image and bounds are wrapped in an SVG. Any exception,
    /// including configuration failures, is rethrown as SVGParseException.
    /// </summary>
    private static SVG ParseInternal(InputStream input, int baseWidth, int baseHeight, float scale, bool idleMode, FontFactory fonts)
    {
        try
        {
            var factory = SAXParserFactory.NewInstance();
            factory.SetFeature(baa.bgq.KG(), false);
            factory.SetFeature(baa.bgq.Kg(), false);
            factory.SetFeature(baa.bgq.KH(), false);
            factory.SetFeature(baa.bgq.Kh(), false);
            factory.SetNamespaceAware(false);
            var reader = factory.NewSAXParser().GetXMLReader();
            reader.SetFeature(baa.bgq.Kg(), false);
            var handler = new SVGHandler(baseWidth, baseHeight, scale);
            handler.SetIdleMode(idleMode);
            if (fonts != null)
            {
                handler.SetFontFactory(fonts);
            }
            reader.SetContentHandler(handler);
            reader.Parse(new InputSource(input));
            var svg = new SVG(handler.GetImage(), handler.bounds);
            // An infinite top counts as no limits recorded, in which case SetLimits is skipped.
            if (!JFloat.IsInfinite(handler.limits.top))
            {
                svg.SetLimits(handler.limits);
            }
            return svg;
        }
        catch (System.Exception ex)
        {
            throw new SVGParseException(ex);
        }
    }

    /// <summary>
    /// Draws the document at x, y on g through the handler, with this parser serving fonts. Errors
    /// from reader setup and from parsing are both wrapped in SVGParseException.
    /// </summary>
    public static void Render(InputStream in_, int x, int y, float width, float height, int baseWidth, int baseHeight,
        Graphics2D g, SVGParser parser)
    {
        // Set before the handler exists, so text drawn during the parse uses the target's font
        // style as its base.
        if (parser != null)
        {
            parser.baseStyle = g.GetFont() == null ? 0 : g.GetFont().GetStyle();
        }
        try
        {
            var factory = SAXParserFactory.NewInstance();
            factory.SetFeature(baa.bgq.KG(), false);
            factory.SetFeature(baa.bgq.Kg(), false);
            factory.SetFeature(baa.bgq.KH(), false);
            factory.SetFeature(baa.bgq.Kh(), false);
            var reader = factory.NewSAXParser().GetXMLReader();
            // Transform, paint, stroke and color are saved before the handler draws and put back
            // after the parse, whether or not it completes.
            var transform = g.GetTransform();
            var paint = g.GetPaint();
            var stroke = g.GetStroke();
            var color = g.GetColor();
            // PDF targets also get a graphics context pushed here, which is popped in the finally
            // block.
            if (g is PdfGraphics2D)
            {
                ((PdfGraphics2D)g).PushGContext();
            }
            try
            {
                // Width and height are converted to int for the handler.
                var handler = new SVGHandler(x, y, JavaCast.ToInt(width), JavaCast.ToInt(height), g, parser);
                handler.SetIdleMode(false);
                reader.SetContentHandler(handler);
                reader.Parse(new InputSource(in_));
            }
            finally
            {
                if (g is PdfGraphics2D)
                {
                    ((PdfGraphics2D)g).PopGContext();
                }
                // These calls run in finally, so even a failed parse leaves stroke, paint, color
                // and transform as they were. The font set by SetFont during drawing is not among
                // the saved values.
                g.SetStroke(stroke);
                g.SetPaint(paint);
                g.SetColor(color);
                g.SetTransform(transform);
            }
        }
        catch (System.Exception ex)
        {
            throw new SVGParseException(ex);
        }
    }

    /// <summary>
    /// Runs the handler in idle mode with no graphics target and this instance attached. The
    /// results land in defs, width and height rather than being returned.
    /// </summary>
    public virtual void Preparse(InputStream in_, int baseWidth, int baseHeight)
    {
        try
        {
            var factory = SAXParserFactory.NewInstance();
            factory.SetFeature(baa.bgq.KG(), false);
            factory.SetFeature(baa.bgq.Kg(), false);
            factory.SetFeature(baa.bgq.KH(), false);
            factory.SetFeature(baa.bgq.Kh(), false);
            var reader = factory.NewSAXParser().GetXMLReader();
            var handler = new SVGHandler(0, 0, baseWidth, baseHeight, null, this);
            handler.SetIdleMode(true);
            reader.SetContentHandler(handler);
            reader.Parse(new InputSource(in_));
            defs = handler.svgDefs;
            width = handler.width;
            // A width below 2 counts as missing. For example, a handler width of 0 with limits
            // left 10 and right 110, and a positive base width, gives a width of 100.
            if (width < 2.0f && handler.limits != null && baseWidth > 0)
            {
                width = handler.limits.right - handler.limits.left;
            }
            height = handler.height;
            // The same rule applies to height, using bottom minus top.
            if (height < 2.0f && handler.limits != null && baseHeight > 0)
            {
                height = handler.limits.bottom - handler.limits.top;
            }
        }
        catch (System.Exception ex)
        {
            throw new SVGParseException(ex);
        }
    }

    /// <summary>
    /// Strips one pair of delimiters from a font family token. A null token yields a fixed value
    /// instead.
    /// </summary>
    public static String Dequote(String token)
    {
        if (token == null)
        {
            return baa.bgq.M();
        }
        var trimmed = JString.Trim(token);
        // Both ends must carry the same one of the two delimiters, so a mixed pair is left in
        // place.
        if (JString.StartsWith(trimmed, baa.bgq.Ci()) && JString.EndsWith(trimmed, baa.bgq.Ci()) ||
            JString.StartsWith(trimmed, baa.bgq.dB()) && JString.EndsWith(trimmed, baa.bgq.dB()))
        {
            // The inner text is trimmed again, whereas an unquoted token is returned as given,
            // untrimmed.
            return JString.Trim(JString.Substring(trimmed, 1, JString.Length(trimmed) - 1));
        }
        return token;
    }

    /// <summary>
    /// A negative baseStyle means none was set, so the current font's style of the graphics is
    /// used.
    /// </summary>
    private int GetBaseStyle(Graphics2D graphics)
    {
        if (baseStyle < 0)
        {
            return graphics.GetFont().GetStyle();
        }
        return baseStyle;
    }

    /// <summary>
    /// Picks a font from name, size, style and weight, installs it on the device and returns
    /// metrics for it. Text matters only for the PDF font cache lookup. In idle mode, or when text
    /// is null, it returns null without touching the device.
    /// </summary>
    public virtual FontMetrics SetFont(Graphics2D device, String fontName, float? fontSize, String fontStyle, String fontWeight, String text, bool idleMode)
    {
        if (idleMode || text == null)
        {
            return null;
        }
        // Style is summed from the inputs: a matching fontStyle adds 2 and a matching fontWeight
        // adds 1. Giving either one, even if it matches nothing, marks the font as styled, so the
        // computed style replaces the base style.
        var style = 0;
        var styled = false;
        if (fontWeight != null || fontStyle != null)
        {
            styled = true;
            if (JString.EqualsIgnoreCase(baa.bgq.KX(), fontStyle))
            {
                style += 2;
            }
            if (JString.EqualsIgnoreCase(baa.bgq.Kx(), fontWeight))
            {
                style++;
            }
            try
            {
                // A numeric weight above 400 adds 1, so 700 adds 1 and 400 adds nothing. A weight
                // that does not parse is skipped by the empty catch.
                if (JInteger.ParseInt(fontWeight) > 400)
                {
                    style++;
                }
            }
            catch (NumberFormatException)
            {
            }
        }
        Font font;
        // With no family, the device's current font is derived. An explicit style wins, and
        // otherwise GetBaseStyle supplies one.
        if (fontName == null)
        {
            if (fontSize.HasValue & styled)
            {
                // The size is truncated here, so 12.5 becomes 12, while the unstyled branch below
                // keeps the fraction.
                font = device.GetFont().DeriveFont(style, (float)JNumber.IntValue(fontSize));
            }
            else if (styled)
            {
                font = device.GetFont().DeriveFont(style);
            }
            else if (fontSize.HasValue)
            {
                font = device.GetFont().DeriveFont(GetBaseStyle(device), JNumber.FloatValue(fontSize));
            }
            else
            {
                font = device.GetFont().DeriveFont(GetBaseStyle(device));
            }
        }
        else
        {
            // Only the first family of a comma-separated list is kept, so "Foo,Bar" becomes "Foo".
            // A comma at position 0 leaves the name whole.
            var commaIndex = JString.IndexOf(fontName, ',');
            if (commaIndex > 0)
            {
                fontName = JString.Substring(fontName, 0, commaIndex);
            }
            fontName = Dequote(fontName);
            if (fontSize.HasValue & styled)
            {
                // NewFont takes sizes truncated to int, and a missing size takes the device font's
                // size.
                font = NewFont(fontName, style, JNumber.IntValue(fontSize));
            }
            else if (styled)
            {
                font = NewFont(fontName, style, device.GetFont().GetSize());
            }
            else if (fontSize.HasValue)
            {
                font = NewFont(fontName, GetBaseStyle(device), JNumber.IntValue(fontSize));
            }
            else
            {
                font = NewFont(fontName, GetBaseStyle(device), device.GetFont().GetSize());
            }
        }
        // This default of 16 only feeds the PDF metrics lookup below. The font already chosen
        // keeps the device size.
        if (!fontSize.HasValue)
        {
            fontSize = JFloat.ValueOf(16.0f);
        }
        device.SetFont(font);
        if (device is PdfGraphics2D)
        {
            var graphics2D = (PdfGraphics2D)device;
            try
            {
                var metrics = graphics2D.fontCache.GetFontMetrics(new String[] { fontName }, style,
                    JNumber.FloatValue(fontSize), text);
                metrics.InitMetrics();
                // The last argument tells the metrics whether a custom font factory is in use.
                return new SpecialFontMetrics(font, metrics, fontFactory != null);
            }
            catch (ForcedTerminationException)
            {
            }
            catch (System.IO.IOException)
            {
                return device.GetFontMetrics(font);
            }
        }
        // Reached for non-PDF devices and after a ForcedTerminationException, which is swallowed.
        // An IOException returns these same device metrics.
        return device.GetFontMetrics(font);
    }
}

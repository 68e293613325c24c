/*
 * Base font metrics: the ascent defaults to the font size and other vertical values to zero. Width
 * queries route between a 256-entry table, single characters, character arrays and strings. These
 * methods call one another, so a subclass must override StringWidth or CharsWidth, and GetWidths
 * or CharWidth(char), to end the recursion. Line metrics and bounds go to the font with the render
 * context of the given graphics.
 */
using ja;

namespace RallaLix.Awt;

public class FontMetrics
{
    private static readonly FontRenderContext DefaultRenderContext = new FontRenderContext((AffineTransform)null, false, false);
    
    protected Font font;

    protected FontMetrics(Font font)
    {
        this.font = font;
    }

    public virtual Font GetFont()
    {
        return font;
    }

    public virtual FontRenderContext GetFontRenderContext()
    {
        return DefaultRenderContext;
    }

    public virtual int GetLeading()
    {
        return 0;
    }

    public virtual int GetAscent()
    {
        return font.GetSize();
    }

    public virtual int GetDescent()
    {
        return 0;
    }

    public virtual int GetHeight()
    {
        return GetLeading() + GetAscent() + GetDescent();
    }

    public virtual int GetMaxAscent()
    {
        return GetAscent();
    }

    public virtual int GetMaxDescent()
    {
        return GetDescent();
    }

    public virtual int GetMaxAdvance()
    {
        return -1;
    }

    public virtual int CharWidth(int codePoint)
    {
        // Out-of-range code points, negatives included, are measured as 0xFFFF.
        if (codePoint < 0 || codePoint > 0x10FFFF)
        {
            codePoint = 0xFFFF;
        }

        // Codes below 256 read the table, which the base GetWidths rebuilds on every call.
        if (codePoint < 256)
        {
            return GetWidths()[codePoint];
        }
        else
        {
            // Code points in the surrogate range make ConvertFromUtf32 throw
            // ArgumentOutOfRangeException.
            string str = char.ConvertFromUtf32(codePoint);
            return CharsWidth(str.ToCharArray(), 0, str.Length);
        }
    }

    public virtual int CharWidth(char ch)
    {
        if (ch < 256)
        {
            return GetWidths()[ch];
        }
        else
        {
            return CharsWidth(new char[] { ch }, 0, 1);
        }
    }

    public virtual int StringWidth(string str)
    {
        return CharsWidth(str.ToCharArray(), 0, str.Length);
    }
    
    public virtual int CharsWidth(char[] data, int off, int len)
    {
        return this.StringWidth(new string(data, off, len));
    }

    public virtual int[] GetWidths()
    {
        int[] widths = new int[256];
        for (char ch = '\0'; ch < 256; ch++)
        {
            widths[ch] = CharWidth(ch);
        }
        return widths;
    }

    public virtual LineMetrics GetLineMetrics(string str, Graphics context)
    {
        return font.GetLineMetrics(str, GetContextFRC(context));
    }

    public virtual Rectangle2D GetStringBounds(string str, Graphics context)
    {
        return font.GetStringBounds(str, GetContextFRC(context));
    }

    private FontRenderContext GetContextFRC(Graphics context)
    {
        // A null context or a non-2D Graphics falls back to the shared default render context.
        if (!(context is Graphics2D g2d))
        {
            return DefaultRenderContext;
        }
        return g2d.GetFontRenderContext();
    }

    public override string ToString()
    {
        return GetType().FullName +
               Messages.HB() + GetFont() +
               Messages.Hb() + GetAscent() +
               Messages.HC() + GetDescent() +
               Messages.Hc() + GetHeight() + Messages.aO();
    }
}

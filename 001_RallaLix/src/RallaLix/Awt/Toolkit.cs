/*
 * Supplies one shared default toolkit that builds font metrics and images.
 */
using App.Rendering;

namespace RallaLix.Awt;

public class Toolkit
{
    private static readonly Toolkit DefaultToolkit = new Toolkit();

    public static Toolkit GetDefaultToolkit()
    {
        return DefaultToolkit;
    }

    public virtual FontMetrics GetFontMetrics(Font font)
    {
        // Creates a new metrics object on every call, with no caching.
        return new GlyphFontMetrics(font);
    }

    public virtual Image CreateImage(ImageProducer producer)
    {
        // Any producer other than MemoryImageSource throws InvalidCastException.
        var imageProducer = (MemoryImageSource) producer;
        var image = new BufferedImage(imageProducer.Width, imageProducer.Height, 2);
        image.SetRGB(0, 0, imageProducer.Width, imageProducer.Height, imageProducer.Pixels, imageProducer.Offset, imageProducer.ScanSize);
        return image;
    }

    public virtual Image CreateImage(byte[] imagedata)
    {
        return ImageIO.Read(new MemoryStream(imagedata));
    }
}

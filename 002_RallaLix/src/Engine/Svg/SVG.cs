using RallaLix.Awt;
using Rectangle = RallaLix.Engine.Svg.Parser.Rectangle;

namespace RallaLix.Engine.Svg;

/// <summary>A parsed SVG drawing: the picture it was drawn into and its bounds.</summary>
public class SVG
{
    private readonly BufferedImage picture;

    private readonly Rectangle bounds;

    /// <summary>The area the drawing covers, when it is known.</summary>
    private Rectangle limits;

    public SVG(BufferedImage picture, Rectangle bounds)
    {
        this.picture = picture;
        this.bounds = bounds;
    }

    public virtual BufferedImage GetPicture()
    {
        return picture;
    }

    public virtual void SetLimits(Rectangle limits)
    {
        this.limits = limits;
    }
}

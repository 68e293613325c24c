/*
 * Applies an affine transform to a BufferedImage by drawing the source through the transform onto
 * a destination image's graphics context. The interpolation mode is fixed at construction, either
 * given directly or taken from a rendering hint. Filter makes a destination when none is passed:
 * it is sized from GetBounds2D and built by CreateCompatibleDestImage. It then sets a Src
 * composite and the interpolation hint, draws, and disposes the graphics context.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Util;
namespace RallaLix.Awt;

public class AffineTransformOp : BufferedImageOp
{
    public const int TYPE_NEAREST_NEIGHBOR = 1;
    public const int TYPE_BILINEAR = 2;
    public const int TYPE_BICUBIC = 3;

    private readonly AffineTransform transform;
    private readonly int interpolation;

    public AffineTransformOp(AffineTransform xform, int interpolationType)
    {
        transform = new AffineTransform(xform);
        interpolation = interpolationType;
    }

    /// <summary>
    /// Bicubic is tested before bilinear; null hints, a missing interpolation key or any other
    /// value such as nearest-neighbour all give TYPE_NEAREST_NEIGHBOR.
    /// </summary>
    public AffineTransformOp(AffineTransform xform, RenderingHints hints)
        : this(xform, hints != null && Equals(hints.Get(RenderingHints.KEY_INTERPOLATION), RenderingHints.VALUE_INTERPOLATION_BICUBIC)
            ? TYPE_BICUBIC
            : hints != null && Equals(hints.Get(RenderingHints.KEY_INTERPOLATION), RenderingHints.VALUE_INTERPOLATION_BILINEAR)
                ? TYPE_BILINEAR
                : TYPE_NEAREST_NEIGHBOR)
    {
    }

    public int GetInterpolationType() => interpolation;

    public Rectangle2D GetBounds2D(BufferedImage src)
    {
        // The bounds are those of the full source rectangle at the origin after the transform, so
        // they can have a negative or fractional origin.
        Shape transformedShape = transform.CreateTransformedShape(new Rectangle(0, 0, src.GetWidth(), src.GetHeight()));
        return transformedShape.GetBounds2D();
    }

    public BufferedImage CreateCompatibleDestImage(BufferedImage src, ColorModel? destCM)
    {
        Rectangle2D bounds = GetBounds2D(src);
        // The size reaches from the origin to the far edge of the transformed bounds, with each
        // part truncated separately, so content at negative coordinates is clipped. For example,
        // x=10 and width 50.7 give tw=60, while x=-20 and width 30 give tw=10.
        int tw = (int)bounds.GetX() + (int)bounds.GetWidth();
        int th = (int)bounds.GetY() + (int)bounds.GetHeight();
        // Throws when the transformed image lies wholly left of or above the origin.
        if (tw <= 0 || th <= 0)
        {
            throw new System.InvalidOperationException(
                $"Transformed image has non-positive dimensions {tw}x{th}");
        }
        // A custom source type cannot be recreated by type code, so ARGB is used in its place.
        int imageType = src.GetType() == BufferedImage.TYPE_CUSTOM
            ? BufferedImage.TYPE_INT_ARGB
            : src.GetType();
        return new BufferedImage(tw, th, imageType);
    }

    public BufferedImage Filter(BufferedImage src, BufferedImage? dst)
    {
        if (dst == null)
        {
            dst = CreateCompatibleDestImage(src, null);
        }

        var g2d = dst.CreateGraphics();
        try
        {
            // Src replaces destination pixels, alpha included, instead of blending over whatever
            // the destination already holds.
            g2d.SetComposite(AlphaComposite.Src);
            // Maps the stored constant back to a hint value; any constant other than bilinear or
            // bicubic draws nearest-neighbour.
            g2d.SetRenderingHint(RenderingHints.KEY_INTERPOLATION,
                interpolation switch
                {
                    TYPE_BILINEAR => RenderingHints.VALUE_INTERPOLATION_BILINEAR,
                    TYPE_BICUBIC => RenderingHints.VALUE_INTERPOLATION_BICUBIC,
                    _ => RenderingHints.VALUE_INTERPOLATION_NEAREST_NEIGHBOR
                });
            g2d.DrawImage((Image)src, transform, (ImageObserver?)null);
        }
        finally
        {
            // Runs in finally so the graphics context is released even when drawing throws.
            g2d.Dispose();
        }
        return dst;
    }
}

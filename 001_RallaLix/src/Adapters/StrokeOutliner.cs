using RallaLix.Awt;
using SkiaSharp;

namespace Adapters
{
    /// <summary>
    /// Builds the filled outline of a stroked shape with Skia's stroker, dashes included.
    /// </summary>
    internal static class StrokeOutliner
    {
        /// <summary>
        /// The outline in the shape's own coordinates.
        /// </summary>
        public static Shape Outline(Shape shape, BasicStroke stroke)
        {
            return Outline(shape, stroke, null);
        }

        /// <summary>
        /// The stroke is laid out in user space, then the outline is mapped through the transform,
        /// so a scaled transform widens the pen as well. A null transform leaves it in user space.
        /// </summary>
        public static Shape Outline(Shape shape, BasicStroke stroke, AffineTransform transform)
        {
            using SKPath path = PathConverter.ToSkPath(shape, null);
            using SKPaint paint = stroke.CreatePaint();
            using SKPath outline = new SKPath();
            // The resolution scale keeps curve pieces fine enough once the outline is enlarged.
            float resScale = transform == null ? 1f : (float)System.Math.Max(1.0, System.Math.Sqrt(System.Math.Abs(transform.GetDeterminant())));
            paint.GetFillPath(path, outline, resScale);
            if (transform != null)
            {
                outline.Transform(PathConverter.ToSkMatrix(transform));
            }
            return PathConverter.ToPath2D(outline);
        }
    }
}

/*
 * Translates geometry between the RallaLix.Awt path model and SkiaSharp. ToSkPath walks a Shape's
 * PathIterator segment by segment into an SKPath. ToPath2D replays an SKPath's raw verbs into a
 * Path2D.Double. ToSkMatrix copies an AffineTransform's six coefficients into an SKMatrix.
 * Coordinates are narrowed from double to float going into Skia, so very large or very precise
 * values can lose precision on a round trip.
 */
using SkiaSharp;
using RallaLix.Awt;
using System;

namespace Adapters
{
    /// <summary>
    /// Converts between RallaLix.Awt shapes and SKPath (internal use).
    /// </summary>
    internal static class PathConverter
    {
        public static SKPath ToSkPath(Shape s, AffineTransform t)
        {
            SKPath path = new SKPath();
            PathIterator pi = s.GetPathIterator(t);
            // Only WIND_NON_ZERO maps to Winding; any other winding rule becomes EvenOdd.
            path.FillType = pi.GetWindingRule() == PathIterator.WIND_NON_ZERO ? SKPathFillType.Winding : SKPathFillType.EvenOdd;
            // Six slots hold the largest segment, a cubic with two control points and an end
            // point; CurrentSegment fills only as many as the segment type uses.
            double[] coords = new double[6];
            while (!pi.IsDone())
            {
                // A segment type not listed in the cases adds nothing to the path, but the
                // iterator still advances past it.
                switch (pi.CurrentSegment(coords))
                {
                    case PathIterator.SEG_MOVETO:
                        path.MoveTo((float)coords[0], (float)coords[1]);
                        break;
                    case PathIterator.SEG_LINETO:
                        path.LineTo((float)coords[0], (float)coords[1]);
                        break;
                    case PathIterator.SEG_QUADTO:
                        path.QuadTo((float)coords[0], (float)coords[1], (float)coords[2], (float)coords[3]);
                        break;
                    case PathIterator.SEG_CUBICTO:
                        path.CubicTo((float)coords[0], (float)coords[1], (float)coords[2], (float)coords[3], (float)coords[4], (float)coords[5]);
                        break;
                    case PathIterator.SEG_CLOSE:
                        path.Close();
                        break;
                }
                pi.Next();
            }
            return path;
        }

        /// <summary>
        /// Convert an SKPath to a Path2D.Double preserving all verbs.
        /// </summary>
        public static Path2D.Double ToPath2D(SKPath s)
        {
            // Inverse fill types collapse to their plain rule, so the inversion flag is lost;
            // InverseWinding, like Winding, becomes WIND_NON_ZERO.
            bool evenOdd = s.FillType == SKPathFillType.EvenOdd || s.FillType == SKPathFillType.InverseEvenOdd;
            Path2D.Double path = new Path2D.Double(evenOdd ? Path2D.WIND_EVEN_ODD : Path2D.WIND_NON_ZERO);
            using SKPath.RawIterator iter = s.CreateRawIterator();
            // The raw iterator writes up to four points, and for every verb after Move, points[0]
            // repeats the current point, so each verb's new coordinates start at index 1.
            SKPoint[] points = new SKPoint[4];
            SKPathVerb verb;
            while ((verb = iter.Next(points)) != SKPathVerb.Done)
            {
                switch (verb)
                {
                    case SKPathVerb.Move:
                        path.MoveTo(points[0].X, points[0].Y);
                        break;
                    case SKPathVerb.Line:
                        path.LineTo(points[1].X, points[1].Y);
                        break;
                    case SKPathVerb.Quad:
                        path.QuadTo(points[1].X, points[1].Y, points[2].X, points[2].Y);
                        break;
                    case SKPathVerb.Conic:
                    {
                        // Approximate conic with quad segments
                        SKPoint[] quads = SKPath.ConvertConicToQuads(
                            points[0], points[1], points[2], iter.ConicWeight(), 2);
                        // With pow2 = 2, Skia splits the conic into 2^2 = 4 quads and returns 1 +
                        // 2*4 = 9 points, the first being the shared start point; the loop visits
                        // i = 1, 3, 5, 7 and emits the control/end pairs (1,2), (3,4), (5,6),
                        // (7,8).
                        for (int i = 1; i + 1 < quads.Length; i += 2)
                        {
                            path.QuadTo(quads[i].X, quads[i].Y, quads[i + 1].X, quads[i + 1].Y);
                        }
                        break;
                    }
                    case SKPathVerb.Cubic:
                        path.CurveTo(points[1].X, points[1].Y, points[2].X, points[2].Y, points[3].X, points[3].Y);
                        break;
                    case SKPathVerb.Close:
                        path.ClosePath();
                        break;
                }
            }
            return path;
        }

        public static SKMatrix ToSkMatrix(AffineTransform s)
        {
            // SKMatrix takes its nine values row by row: scale X, skew X, translate X, then skew
            // Y, scale Y, translate Y, and a fixed 0, 0, 1 perspective row for an affine map.
            return new SKMatrix(
                (float)s.GetScaleX(), (float)s.GetShearX(), (float)s.GetTranslateX(),
                (float)s.GetShearY(), (float)s.GetScaleY(), (float)s.GetTranslateY(),
                0, 0, 1);
        }
    }
}

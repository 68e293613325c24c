using System;
using System.Collections.Generic;
using System.Linq;
using RallaLix.Awt;

namespace Adapters;

/// <summary>
/// Software rasterizer for filled geometry. Flattens a <see cref="Shape"/> through its path
/// iterator and scan-converts it with the nonzero or even-odd fill rule into a one byte per
/// pixel coverage mask. Edges are sampled at 256 horizontal and 8 vertical subsamples per pixel.
/// </summary>
internal static class Rasterizer
{
    #region Constants

    private const double SubX = 256; // horizontal subsamples per pixel

    private const double SubY = 8; // vertical subsamples (scanlines) per pixel

    /// <summary>
    /// x is scaled by 256 and y by 8, so weighting y by 32 measures both in 1/256 pixel.
    /// </summary>
    private const double FlatWeightY = 32; // weight of the vertical second difference in the flatness test

    /// <summary>
    /// The part of an edge position below 1/256 pixel is kept as a count of 1/2^31 units and always
    /// stays in [0, FracOne).
    /// </summary>
    private const long FracOne = 2147483648L; // fixed-point unit of the fractional edge position

    private const double Step = 0.25; // initial parameter step when flattening curves

    private const int SegMoveTo = 0;

    private const int SegLineTo = 1;

    private const int SegQuadTo = 2;

    private const int SegCubicTo = 3;

    private const int SegClose = 4;

    #endregion

    #region Creation

    /// <summary>
    /// Rasterizes the flattened outline to an alpha mask, or <see langword="null"/> if it covers
    /// no pixels. <paramref name="clipW"/>/<paramref name="clipH"/> are EXCLUSIVE bounds; mask
    /// stays 1 byte/pixel, 0..255.
    /// </summary>
    public static byte[] RasterizeShape(Shape s, AffineTransform t, int clipX, int clipY, int clipW, int clipH, out int maskX, out int maskY, out int maskW, out int maskH)
    {
        maskX = maskY = maskW = maskH = 0;

        var pts = new List<double>(); // groups of four: x0,y0,x1,y1 in pixel coords
        var it = s.GetPathIterator(t);
        var evenOdd = it.GetWindingRule() == 0; // even-odd rule
        // The clip is widened by a quarter pixel so that curve pieces touching the clip edge are
        // still flattened rather than replaced by chords.
        double fx0 = clipX - 0.25, fx1 = clipW + 0.25, fy0 = clipY - 0.25, fy1 = clipH + 0.25;
        double mx = 0, my = 0, x = 0, y = 0;
        bool open = false;
        var seg = new double[6];
        while (!it.IsDone())
        {
            switch (it.CurrentSegment(seg))
            {
                case SegMoveTo:
                    // A new subpath closes the previous one with a straight edge, since filling
                    // treats open subpaths as closed. Without that edge, the winding of that
                    // subpath would not balance.
                    if (open && (x != mx || y != my)) Line(pts, x, y, mx, my);
                    mx = x = seg[0];
                    my = y = seg[1];
                    open = true;
                    break;
                case SegLineTo:
                    Line(pts, x, y, seg[0], seg[1]);
                    x = seg[0];
                    y = seg[1];
                    break;
                case SegQuadTo:
                    FlattenClipped(pts, new[] { x, seg[0], seg[2] }, new[] { y, seg[1], seg[3] }, fx0, fx1, fy0, fy1);
                    x = seg[2];
                    y = seg[3];
                    break;
                case SegCubicTo:
                    FlattenClipped(pts, new[] { x, seg[0], seg[2], seg[4] }, new[] { y, seg[1], seg[3], seg[5] }, fx0, fx1, fy0, fy1);
                    x = seg[4];
                    y = seg[5];
                    break;
                case SegClose:
                    if (x != mx || y != my) Line(pts, x, y, mx, my);
                    x = mx;
                    y = my;
                    break;
            }
            it.Next();
        }

        // The last subpath is closed the same way.
        if (open && (x != mx || y != my)) Line(pts, x, y, mx, my);
        if (pts.Count == 0) return null;

        // Bounds of the outline intersected with the clip
        double lo = double.MaxValue, rx = double.MinValue, bo = double.MaxValue, ro = double.MinValue;
        for (int i = 0; i < pts.Count; i += 4)
        {
            lo = Math.Min(lo, Math.Min(pts[i], pts[i + 2]));
            rx = Math.Max(rx, Math.Max(pts[i], pts[i + 2]));
            bo = Math.Min(bo, Math.Min(pts[i + 1], pts[i + 3]));
            ro = Math.Max(ro, Math.Max(pts[i + 1], pts[i + 3]));
        }

        int x0 = Math.Max(clipX, (int)Math.Floor(lo));
        int x1 = Math.Min(clipW, (int)Math.Ceiling(rx) + 1);
        // Vertical bounds are in subsample rows, 8 per pixel, with one row of margin on each side.
        // Multiplying the clip by 8 puts it in the same units.
        int y0 = Math.Max(clipY * 8, (int)Math.Floor(bo * 8) - 1);
        int y1 = Math.Min(clipH * 8, (int)Math.Ceiling(ro * 8) + 1);
        if (x1 <= x0 || y1 <= y0) return null;
        // The shift floors negative rows too, which division would not.
        int top = y0 >> 3;
        int width = x1 - x0;
        // Height rounds y1 up to a whole pixel row. For y0=17 and y1=43, top=2 and
        // height=(50>>3)-2=4.
        int height = (y1 + 7 >> 3) - top;

        // Scanline bins: edge crossings of each subsample row y0 .. y1-1.
        var bins = new List<(int x, int dir)>[y1 - y0];
        // Each edge is stepped row by row in fixed point: an integer x in 1/256 pixel plus a
        // fraction of FracOne, so the crossings accumulate without drift.
        for (int i = 0; i < pts.Count; i += 4)
        {
            double u0 = pts[i] * SubX, u1 = pts[i + 2] * SubX;
            // Subtracting half a row puts each subsample row's sample at its center, so the
            // ceiling picks the first row whose center is at or below the edge start. An edge from
            // y=0 to y=1 gives v0=-0.5 and v1=7.5, and crosses rows 0 to 7.
            double v0 = pts[i + 1] * SubY - 0.5, v1 = pts[i + 3] * SubY - 0.5;
            int dir = 1;
            // Edges are stepped top to bottom. dir keeps the original direction for the winding
            // count.
            if (v0 > v1)
            {
                (v0, v1) = (v1, v0);
                (u0, u1) = (u1, u0);
                dir = -1;
            }

            int yStart = (int)Math.Ceiling(v0), yEnd = (int)Math.Ceiling(v1);
            // Rows are half-open, [yStart, yEnd), so a vertex shared by two edges is counted once.
            // Horizontal edges, and edges lying between two row centers, add no crossing.
            if (yStart >= yEnd) continue;

            double dx_dy = (u1 - u0) / (v1 - v0);
            // The added half makes the floor round to the nearest 1/256 pixel.
            double startX = u0 + (yStart - v0) * dx_dy + 0.5;
            long fracX = (long)Math.Floor(startX);
            long fracRemX = (long)((startX - fracX) * FracOne);

            long fracDxDy = (long)Math.Floor(dx_dy);
            // Math.Floor keeps the remainder nonnegative even for negative slopes, so only the
            // upward carry in the loop is needed. A slope of -2.25 becomes -3 plus 0.75 of
            // FracOne.
            long fracRemDxDy = (long)((dx_dy - fracDxDy) * FracOne);

            int from = Math.Max(yStart, y0), to = Math.Min(yEnd, y1);
            // Rows above the mask are skipped in one jump. Here the remainder can carry several
            // whole units, which is why it is divided rather than carried once.
            if (from > yStart)
            {
                long dy = from - yStart;
                fracX += fracDxDy * dy;
                long rem = fracRemX + fracRemDxDy * dy;
                fracX += rem / FracOne;
                fracRemX = rem % FracOne;
            }
            for (int yi = from; yi < to; yi++)
            {
                bins[yi - y0] ??= new List<(int x, int dir)>();
                // Clamping to plus or minus 2^30 keeps the cast to int in range for far-off
                // crossings.
                bins[yi - y0].Add(((int)Math.Clamp(fracX, -(1L << 30), (1L << 30) - 1), dir));
                fracX += fracDxDy;
                fracRemX += fracRemDxDy;
                if (fracRemX >= FracOne)
                {
                    ++fracX;
                    fracRemX -= FracOne;
                }
            }
        }

        // Coverage accumulator: each pixel collects the horizontal length (in 1/256 pixel)
        // covered on each of its 8 subsample rows.
        int[] coverage = new int[width * height];
        int leftBound = x0 * 256, rightBound = x1 * 256;
        for (int yi = 0; yi < bins.Length; yi++)
        {
            List<(int x, int dir)> edges = bins[yi];
            // A row needs at least two crossings to hold a span.
            if (edges == null || edges.Count < 2) continue;

            edges.Sort((p, q) => p.x.CompareTo(q.x));
            int bandRow = (y0 + yi >> 3) - top;
            int winding = 0;
            for (int e = 0; e < edges.Count - 1; e++)
            {
                winding += edges[e].dir;
                // The span after crossing e is filled while the running winding is nonzero, or odd
                // for even-odd.
                if (evenOdd ? (winding & 1) == 0 : winding == 0) continue;
                int left = Math.Max(edges[e].x, leftBound);
                int right = Math.Min(edges[e + 1].x, rightBound);
                if (right <= left) continue;
                // right is exclusive, so right-1 finds the pixel holding the last covered unit.
                int px0 = left >> 8, px1 = right - 1 >> 8;
                for (int px = px0; px <= px1; px++)
                { // Index = y * width + x
                    // This is the overlap of the span with pixel px, in 1/256 pixel. A span from
                    // 300 to 700 gives 212 to pixel 1 and 188 to pixel 2.
                    int area = Math.Min(right, px + 1 << 8) - Math.Max(left, px << 8);
                    coverage[bandRow * width + (px - x0)] += area;
                }
            }
        }

        // A fully covered pixel sums 8 rows x 256 = 2^11; scale to 0..255 with rounding.
        byte[] mask = new byte[width * height];
        bool any = false;
        for (int i = 0; i < coverage.Length; i++)
        {
            // A full pixel sums to 2048 and maps to (2048*255+512)>>11 = 255.
            int b = coverage[i] * 0xFF + 512 >> 11;
            mask[i] = (byte)Math.Min(0xFF, b);
            any |= b != 0;
        }
        // An all-zero mask is reported as no coverage.
        if (!any) return null;

        maskX = x0;
        maskY = top;
        maskW = width;
        maskH = height;
        return mask;
    }

    /// <summary>
    /// Rasterizes a quad given as four interleaved x/y pairs in <paramref name="quad"/>, minus
    /// the optional quad <paramref name="hole"/>, without building a Shape. Returns
    /// <see langword="null"/> if nothing is covered.
    /// </summary>
    public static byte[] RasterizeQuad(double[] quad, double[] hole, int clipX, int clipY, int clipW, int clipH, out int maskX, out int maskY, out int maskW, out int maskH)
    {
        maskX = maskY = maskW = maskH = 0;

        double lo = double.MaxValue, rx = double.MinValue, bo = double.MaxValue, ro = double.MinValue;
        for (int i = 0; i < 8; i += 2)
        {
            lo = Math.Min(lo, quad[i]);
            rx = Math.Max(rx, quad[i]);
            bo = Math.Min(bo, quad[i + 1]);
            ro = Math.Max(ro, quad[i + 1]);
        }

        int x0 = Math.Max(clipX, (int)Math.Floor(lo));
        // Unlike RasterizeShape, these bounds are whole pixels with no margin, because each pixel
        // is tested directly.
        int x1 = Math.Min(clipW, (int)Math.Ceiling(rx));
        int y0 = Math.Max(clipY, (int)Math.Floor(bo));
        int y1 = Math.Min(clipH, (int)Math.Ceiling(ro));
        if (x1 <= x0 || y1 <= y0) return null;
        int w = x1 - x0;
        int h = y1 - y0;

        byte[] pixels = new byte[w * h];
        bool hasCover = false;
        // The sign orients the edge tests so the interior is positive for either vertex order. A
        // value of 0 marks a degenerate quad, which skips the corner test and uses the exact area.
        double quadWinding = SignedArea(quad);
        double holeWinding = hole == null ? 0 : SignedArea(hole);

        for (int i = 0; i < h; i++)
        {
            int y = y0 + i;
            int rowStart = i * w;

            // Columns are scanned inward from both ends for the first and last fully covered
            // pixel. Cover writes every pixel it visits, so each column outside that span gets its
            // value.
            int first = -1;
            for (int j = 0; j < w; j++)
            {
                if (Cover(j) > 0)
                {
                    first = j;
                    break;
                }
            }

            // With no fully covered pixel, the forward scan has already written the whole row.
            if (first < 0) continue;
            int last = first;
            for (int j = w - 1; j > first; j--)
            {
                if (Cover(j) > 0)
                {
                    last = j;
                    break;
                }
            }

            if (hole == null)
            {
                // Everything between the first and last fully covered pixels is inside.
                for (int j = first + 1; j < last; j++)
                    pixels[rowStart + j] = 0xFF;
                // The filled span counts as coverage only if it holds at least one column.
                hasCover = hasCover | last > first + 1;
            }
            else
            {
                int inner = -1;
                for (int j = first + 1; j < last; j++)
                {
                    if (Uncover(j) > 0)
                    {
                        inner = j;
                        break;
                    }
                }

                if (inner >= 0)
                {
                    for (int j = last - 1; j > inner; j--)
                    {
                        if (Uncover(j) > 0) break;
                    }
                }
            }

            // Writes the coverage of the quad minus the hole at a column; returns 1 if the
            // pixel lies fully inside the quad, -1 if fully outside one of its edges, else 0.
            int Cover(int column)
            {
                int px = x0 + column;
                int inside = quadWinding == 0 ? 0 : TestPixelHue(quad, quadWinding, px, y);
                // A pixel wholly outside one edge stays 0, and its area is never computed.
                if (inside < 0) return -1;
                double opacity = inside > 0 ? 1 : TestPixelLight(quad, px, y);
                if (opacity <= 0) return inside;
                if (hole != null)
                {
                    int holeInside = holeWinding == 0 ? 0 : TestPixelHue(hole, holeWinding, px, y);
                    opacity -= holeInside > 0 ? 1 : holeInside < 0 ? 0 : TestPixelLight(hole, px, y);
                }
                PixelVal(column, opacity);
                return inside;
            }

            // Writes the part of a column not covered by the hole; returns the hole test result.
            int Uncover(int column)
            {
                int px = x0 + column;
                int holeInside = holeWinding == 0 ? 0 : TestPixelHue(hole, holeWinding, px, y);
                PixelVal(column, 1 - (holeInside > 0 ? 1 : holeInside < 0 ? 0 : TestPixelLight(hole, px, y)));
                return holeInside;
            }

            void PixelVal(int column, double opacity)
            {
                // Opacity maps to 0..255 as ceil(opacity*256)-1: 1 gives 255, 0.5 gives 127, and a
                // tiny positive value gives 0. The clamp also catches negative results after the
                // hole is subtracted.
                int value = Math.Clamp((int)Math.Ceiling(opacity * 256) - 1, 0, 0xFF);
                pixels[rowStart + column] = (byte)value;
                hasCover = hasCover | value != 0;
            }
        }

        if (!hasCover) return null;
        maskX = x0;
        maskY = y0;
        maskW = w;
        maskH = h;
        return pixels;
    }

    #endregion

    /// <summary>
    /// Sign of the shoelace area of a four-point quad given as interleaved x/y pairs:
    /// 1, -1, or 0 when it is degenerate.
    /// </summary>
    private static double SignedArea(double[] xs)
    {
        // The shoelace sum gives twice the area. The 1e-12 tolerance treats near-flat quads as
        // degenerate.
        double a = 0;
        for (int i = 0; i < 8; i += 2)
        {
            int j = (i + 2) % 8;
            a += xs[i] * xs[j + 1] - xs[j] * xs[i + 1];
        }

        return a > 1e-12 ? 1 : a < -1e-12 ? -1 : 0;
    }

    /// <summary>
    /// Tests the four corners of pixel (<paramref name="x"/>, <paramref name="y"/>) against
    /// each edge of the quad oriented by <paramref name="winding"/>:
    ///   1: the pixel is completely inside,
    ///  -1: all corners lie outside one edge,
    ///   0: otherwise.
    /// </summary>
    private static int TestPixelHue(double[] xs, double winding, int x, int y)
    {
        bool all = true;
        for (int i = 0; i < 8; i += 2)
        {
            int j = (i + 2) % 8;
            double sx = xs[i], sy = xs[i + 1];
            double vx = xs[j] - sx, vy = xs[j + 1] - sy;
            int side = 0, sharpened = 0;
            for (int k = 0; k < 4; k++)
            {
                // The bits of k pick the corner: bit 0 adds 1 to x and bit 1 adds 1 to y.
                double dt = x + (k & 1), dy = y + (k >> 1);
                // Multiplying by winding makes interior corners positive whatever the vertex
                // order.
                double cross = (vx * (dy - sy) - vy * (dt - sx)) * winding;
                if (cross > 0) side++; // interior
                else if (cross < 0) sharpened++; // exterior
                else
                {
                    // A corner on the edge line counts for both sides, so a pixel touching an edge
                    // can still be fully inside or fully outside.
                    side++;
                    sharpened++;
                }
            }
            // For a convex quad, all four corners outside one edge means the pixel does not meet
            // the quad.
            if (sharpened == 4) return -1;
            all &= side == 4;
        }
        return all ? 1 : 0;
    }

    /// <summary>
    /// Exact area of the quad <paramref name="xs"/> (interleaved x/y pairs) inside the unit
    /// pixel at (<paramref name="x"/>, <paramref name="y"/>), by clipping it to the pixel's
    /// four sides.
    /// </summary>
    private static double TestPixelLight(double[] xs, int x, int y)
    {
        var pts = new List<(double px, double py)>(8);
        for (int i = 0; i < 8; i += 2)
            pts.Add((xs[i], xs[i + 1]));
        // Each side function is nonnegative inside the pixel, so the four clips leave the part of
        // the quad within the unit square.
        pts = ClipPlane(pts, p => p.px - x, (a, b, s) => (x, a.py + (b.py - a.py) * s));
        pts = ClipPlane(pts, p => x + 1 - p.px, (a, b, s) => (x + 1, a.py + (b.py - a.py) * s));
        pts = ClipPlane(pts, p => p.py - y, (a, b, s) => (a.px + (b.px - a.px) * s, y));
        pts = ClipPlane(pts, p => y + 1 - p.py, (a, b, s) => (a.px + (b.px - a.px) * s, y + 1));
        // Fewer than three points enclose no area.
        if (pts.Count < 3) return 0;

        double twice = 0;
        for (int i = 0; i < pts.Count; i++)
        {
            var (ax, ay) = pts[i == 0 ? pts.Count - 1 : i - 1];
            var (bx, by) = pts[i];
            twice += ax * by - bx * ay;
        }

        // Taking the absolute value makes the area independent of vertex order.
        return Math.Abs(twice) / 2;
    }


    private static List<(double px, double py)> ClipPlane(
        List<(double px, double py)> pts,
        Func<(double px, double py), double> side,
        Func<(double px, double py), (double px, double py), double, (double px, double py)> at) // intersection of the edge with the plane
    {
        var o = new List<(double px, double py)>(pts.Count + 2);
        for (int i = 0; i < pts.Count; i++)
        {
            var a = pts[i == 0 ? pts.Count - 1 : i - 1];
            var b = pts[i];
            double da = side(a), db = side(b);
            // Points with side >= 0 are kept. Where an edge crosses the plane, the intersection
            // lies at s = da/(da-db) from a; for example, da=1 and db=-3 give s=0.25.
            if (db >= 0)
            {
                if (da < 0) o.Add(at(a, b, da / (da - db)));
                o.Add(b);
            }
            else if (da >= 0)
            {
                o.Add(at(a, b, da / (da - db)));
            }
        }

        return o;
    }

    /// <summary>Appends one line segment to the edge list.</summary>
    private static void Line(List<double> o, double x0, double y0, double x1, double y1)
    {
        o.Add(x0);
        o.Add(y0);
        o.Add(x1);
        o.Add(y1);
    }

    /// <summary>
    /// Flattens a quadratic or cubic curve that may cross the clip: curves wholly inside are
    /// flattened, curves wholly outside one side become their chord, and the rest is split at
    /// the parameters where it crosses the clip lines.
    /// </summary>
    private static void FlattenClipped(List<double> o, double[] px, double[] py, double clipX0, double clipX1, double clipY0, double clipY1)
    {
        if (Inside(px, py, clipX0, clipX1, clipY0, clipY1)) Flatten(o, px, py);

        else if (Outside(px, py, clipX0, clipX1, clipY0, clipY1)) Line(o, px[0], py[0], px[^1], py[^1]);

        else
        {
            var ts = new List<double>();
            foreach (double x in new[] { clipX0, clipX1 }) ts.AddRange(Crossings(px, x));
            foreach (double y in new[] { clipY0, clipY1 }) ts.AddRange(Crossings(py, y));
            ts.Sort();

            double t = 0;
            double[] rx = px;
            double[] ry = py;
            // Distinct drops a root found on two clip lines at once, which would otherwise split
            // off an empty piece.
            foreach (double u in ts.Distinct())
            {
                // u is a parameter of the whole curve, but the remaining piece spans [t,1]. For
                // t=0.4 and u=0.7 the split falls at 0.5 of that piece.
                double scale = (u - t) / (1 - t);
                Subdivide(rx, ry, scale, out double[] p, out double[] q, out rx, out ry);
                FlattenPiece(o, p, q, clipX0, clipX1, clipY0, clipY1);
                t = u;
            }

            FlattenPiece(o, rx, ry, clipX0, clipX1, clipY0, clipY1);
        }
    }

    /// <summary>
    /// A piece between two clip crossings: flattened if its midpoint lies inside the clip,
    /// otherwise replaced by its chord.
    /// </summary>
    private static void FlattenPiece(List<double> o, double[] px, double[] py, double clipX0, double clipX1, double clipY0, double clipY1)
    {
        var mid = Mid(px, py, 0.5);
        double x = mid.x, y = mid.y;
        if (x >= clipX0 && x <= clipX1 && y >= clipY0 && y <= clipY1)
            Flatten(o, px, py);
        else
            Line(o, px[0], py[0], px[^1], py[^1]);
    }

    /// <summary>Whether all control points lie within the clip.</summary>
    private static bool Inside(double[] px, double[] py, double clipX0, double clipX1, double clipY0, double clipY1)
    {
        for (int i = 0; i < px.Length; i++)
            if (px[i] < clipX0 || px[i] > clipX1 || py[i] < clipY0 || py[i] > clipY1)
                return false;

        return true;
    }

    /// <summary>Whether all control points lie beyond one and the same clip line.</summary>
    private static bool Outside(double[] px, double[] py, double clipX0, double clipX1, double clipY0, double clipY1)
    {
        return px.All(v => v < clipX0) || px.All(v => v > clipX1)
            || py.All(v => v < clipY0) || py.All(v => v > clipY1);
    }

    /// <summary>De Casteljau evaluation of the curve at parameter t.</summary>
    private static (double x, double y) Mid(double[] px, double[] py, double t)
    {
        double[] x = (double[])px.Clone();
        double[] y = (double[])py.Clone();
        for (int k = x.Length - 1; k > 0; k--)
            for (int i = 0; i < k; i++)
            {
                x[i] += (x[i + 1] - x[i]) * t;
                y[i] += (y[i + 1] - y[i]) * t;
            }

        return (x[0], y[0]);
    }

    /// <summary>De Casteljau split at parameter t into (left, right) subcurves.</summary>
    private static void Subdivide(double[] px, double[] py, double t, out double[] outPx, out double[] outPy, out double[] outRx, out double[] outRy)
    {
        int n = px.Length;
        outPx = new double[n];
        outPy = new double[n];
        outRx = new double[n];
        outRy = new double[n];
        double[] dx = (double[])px.Clone();
        double[] dy = (double[])py.Clone();
        for (int k = 0; k < n; k++)
        {
            // After k rounds, dx[0] is control point k of the left half and dx[n-1-k] is the
            // matching point of the right half.
            outPx[k] = dx[0];
            outPy[k] = dy[0];
            outRx[n - 1 - k] = dx[n - 1 - k];
            outRy[n - 1 - k] = dy[n - 1 - k];
            for (int i = 0; i < n - 1 - k; i++)
            {
                dx[i] += (dx[i + 1] - dx[i]) * t;
                dy[i] += (dy[i + 1] - dy[i]) * t;
            }
        }
    }

    /// <summary>
    /// Parameters in (0,1) where the curve coordinate crosses <paramref name="plane"/>;
    /// sign changes are found on a grid of 64 samples, then refined by bisection.
    /// </summary>
    private static IEnumerable<double> Crossings(double[] s, double plane)
    {
        double prev = Offset(0);
        // Two crossings inside the same 1/64 interval cancel each other and are not found.
        for (int k = 1; k <= 64; k++)
        {
            double v = k / 64.0;
            double cur = Offset(v);
            // A value of exactly zero counts as nonnegative.
            if (prev < 0 != cur < 0)
            {
                double lo = (k - 1) / 64.0, hi = v;
                // Sixty bisections shrink the 1/64 interval to 2^-66, below double resolution near
                // 1.
                for (int it = 0; it < 60; it++)
                {
                    double mid = (lo + hi) / 2;
                    if (Offset(lo) < 0 != Offset(mid) < 0) hi = mid;
                    else lo = mid;
                }

                double root = (lo + hi) / 2;
                // Roots at the ends are dropped, as splitting there would give an empty piece.
                if (root > 1e-9 && root < 1 - 1e-9) yield return root;
            }
            prev = cur;
        }

        double Offset(double t)
        {
            double[] c = (double[])s.Clone();
            for (int k = c.Length - 1; k > 0; k--)
                for (int i = 0; i < k; i++)
                    c[i] += (c[i + 1] - c[i]) * t;
            return c[0] - plane;
        }
    }

    /// <summary>
    /// Flattens a quadratic or cubic curve into line segments by adaptive forward
    /// differencing in subsample space, halving the step while the curve bends too much and
    /// doubling it (cubics only) while it is flat enough.
    /// </summary>
    private static void Flatten(List<double> o, double[] px, double[] py)
    {
        bool cubic = px.Length == 4;
        double ax, bx, cx, ay, by, cy;
        // Coordinates are scaled to subsamples, 256 in x and 8 in y, so the flatness limits are in
        // 1/256 pixel.
        double sx = px[0] * SubX;
        double sy = py[0] * SubY;
        // These are power-basis coefficients, with the curve equal to a*t^3 + b*t^2 + c*t + start.
        if (cubic)
        {
            double x1 = px[1] * SubX, x2 = px[2] * SubX, x3 = px[3] * SubX;
            double y1 = py[1] * SubY, y2 = py[2] * SubY, y3 = py[3] * SubY;
            ax = -sx + 3 * x1 - 3 * x2 + x3;
            bx = 3 * sx - 6 * x1 + 3 * x2;
            cx = -3 * sx + 3 * x1;
            ay = -sy + 3 * y1 - 3 * y2 + y3;
            by = 3 * sy - 6 * y1 + 3 * y2;
            cy = -3 * sy + 3 * y1;
        }
        else
        {
            double x1 = px[1] * SubX, x2 = px[2] * SubX;
            double y1 = py[1] * SubY, y2 = py[2] * SubY;
            ax = ay = 0;
            bx = sx - 2 * x1 + x2;
            cx = 2 * (x1 - sx);
            by = sy - 2 * y1 + y2;
            cy = 2 * (y1 - sy);
        }

        // These are the forward differences for the step h=0.25: first a*h^3+b*h^2+c*h, second
        // 6a*h^3+2b*h^2, third 6a*h^3. Four such steps reach t=1.
        double dx = ax * Step * Step * Step + bx * Step * Step + cx * Step;
        double dy = ay * Step * Step * Step + by * Step * Step + cy * Step;
        double ddx = 6 * ax * Step * Step * Step + 2 * bx * Step * Step;
        double ddy = 6 * ay * Step * Step * Step + 2 * by * Step * Step;
        double dddx = 6 * ax * Step * Step * Step;
        double dddy = 6 * ay * Step * Step * Step;
        // The second difference may reach one pixel (256) for cubics and half a pixel for
        // quadratics before the step is halved.
        double maxFlat = cubic ? 256 : 128;
        double minFlat = cubic ? 51.2 : 0;
        double curX = sx, curY = sy;
        // Output segments stay in pixel coordinates, so the stepped values are divided back by
        // SubX and SubY.
        double lastX = px[0], lastY = py[0];
        long count = 4;
        while (count > 0)
        {
            // Doubling merges two steps into one, so it only happens while count is even.
            // Otherwise the final step would overshoot t=1. Quadratics never double.
            while (cubic && count % 2 == 0 && Math.Abs(ddx) + Math.Abs(ddy) * FlatWeightY <= minFlat)
            {
                dx = 2 * dx + ddx;
                dy = 2 * dy + ddy;
                ddx = 4 * (ddx + dddx);
                ddy = 4 * (ddy + dddy);
                dddx *= 8;
                dddy *= 8;
                count /= 2;
            }

            // Halving the step divides the third difference by 8, makes the second a quarter of
            // itself minus the new third, and makes the first (old first minus new second)/2.
            while (Math.Abs(ddx) + Math.Abs(ddy) * FlatWeightY >= maxFlat)
            {
                dddx /= 8;
                dddy /= 8;
                ddx = ddx / 4 - dddx;
                ddy = ddy / 4 - dddy;
                dx = (dx - ddx) / 2;
                dy = (dy - ddy) / 2;
                count *= 2;
            }

            count--;
            double nx, ny;
            // The last step ends on the exact endpoint, so rounding in the differences leaves no
            // gap to the next segment.
            if (count > 0)
            {
                curX += dx;
                curY += dy;
                dx += ddx;
                dy += ddy;
                ddx += dddx;
                ddy += dddy;
                nx = curX / SubX;
                ny = curY / SubY;
            }
            else
            {
                nx = px[^1];
                ny = py[^1];
            }

            Line(o, lastX, lastY, nx, ny);
            lastX = nx;
            lastY = ny;
        }
    }
}

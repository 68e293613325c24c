/*
 * Converts a CSS-style gradient into a PDF shading object, registers it in a resource dictionary
 * and returns the operator text that paints it. Linear and radial gradients go through
 * BuildShadingDict, which expands and normalizes the colour stops (BuildColorStops, FinalizeStops,
 * ColorAtT) and turns them into a chain of interpolating functions (FunctionRef). Conic gradients
 * are instead approximated by a stream of thin triangular wedges (ConicShadingDict). Mode decides
 * whether each colour becomes RGB components, a single alpha value, or RGB composited over white.
 * Stop colours travel as ARGB integers stored in the second slot of double[] pairs.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using BaT = baa;
using Objects = RallaLix.Engine.Pdf.Parser.Objects;

namespace RallaLix.Engine.Pdf.Builder
{
    public sealed class GradientShading
    {
        public enum Mode
        {
            COLOR,
            ALPHA,
            OVER_WHITE
        }

        /// <summary>
        /// Upper bound on the number of stops a repeating gradient may expand to; above it the
        /// builders return null and Ops returns null.
        /// </summary>
        private const int MAX_RAY_SAMPLES = 20000;
        /// <summary>
        /// Object table that every dictionary, array and stream built here is created in and added
        /// to.
        /// </summary>
        private readonly Objects xref;

        public GradientShading(Objects xref)
        {
            this.xref = xref;
        }

        /// <summary>
        /// Returns null, leaving resources untouched, when no shading can be built. Otherwise the
        /// shading is added to xref and referenced under name in a sub-dictionary of resources,
        /// which is created on first use.
        /// </summary>
        public string Ops(
            CssGradient g,
            Rectangle2D area,
            GradientShading.Mode? mode,
            DictObject resources,
            string name)
        {
            DictObject shading;
            switch (g.kind)
            {
                case CssGradient.Kind.CONIC:
                    shading = ConicShadingDict(g, area, mode);
                    break;
                default:
                    shading = BuildShadingDict(g, area, mode);
                    break;
            }
            if (shading == null)
            {
                return null;
            }
            xref.Add(shading);
            DictObject shadingResources = (DictObject) resources.Get(BaT.bgq.aAn());
            if (shadingResources == null)
            {
                shadingResources = new DictObject(xref);
                resources.Set(BaT.bgq.aAn(), shadingResources);
            }
            shadingResources.Set(name, new Ref(shading.id, xref));
            // An elliptical radial gradient is drawn as a circle of radius rx, so the returned
            // text carries a factor n and an offset chosen so that n * cy + cy * (1 - n) = cy. For
            // example, rx = 10, ry = 20 and cy = 50 give n = 2 and offset -50, which leaves cy at
            // 50.
            if (g.kind == CssGradient.Kind.RADIAL && JMath.Abs(g.ry - g.rx) > 1e-4)
            {
                float n = g.ry / g.rx;
                return BaT.bgq.aAO() + Util.Util.FormatDouble(n) + BaT.bgq.aAo() + Util.Util.FormatDouble(g.cy * (1f - n)) + BaT.bgq.aAP() + name + BaT.bgq.aAp();
            }
            return BaT.bgq.KV() + name + BaT.bgq.aAQ();
        }

        public static Color Solid(CssGradient g)
        {
            return g.Average();
        }

        private DictObject BuildShadingDict(
            CssGradient g,
            Rectangle2D area,
            GradientShading.Mode? mode)
        {
            bool radial = g.kind == CssGradient.Kind.RADIAL;
            // Stops are expanded to cover the whole t range the area needs; null means the
            // repeating expansion was too small or too large.
            double[] tRange = g.TRange(area);
            List<double[]> stops = BuildColorStops(g, tRange, radial);
            if (stops == null)
            {
                return null;
            }
            double tStart = stops.Get(0)[0];
            double tEnd = stops.Get(JavaCast.ToInt(stops.Size()) - 1)[0];
            // Keeps the divisor below nonzero when every stop sits at the same t.
            if (tEnd - tStart < 1e-6)
            {
                tEnd = tStart + 1e-6;
            }
            // Rescales stop positions to 0..1 in place. For example, tStart = -0.5 and tEnd = 1.5
            // move a stop at 0.5 to (0.5 + 0.5) / 2 = 0.5, and a stop at 1.5 to 1.
            foreach (double[] stop in stops)
            {
                stop[0] = (stop[0] - tStart) / (tEnd - tStart);
            }
            DictObject shading = new DictObject(xref);
            shading.Set(BaT.bgq.aAq(), new Int(radial ? 3 : 2));
            shading.Set(BaT.bgq.SU(), new Name(mode == GradientShading.Mode.ALPHA ? BaT.bgq.aAK() : BaT.bgq.Su()));
            Array coordsArray = new Array(xref);
            // Both circles share the centre, and their radii are rx scaled by the first and last
            // original t. That is why negative t is clamped for radial gradients.
            if (radial)
            {
                double[] coords =
                {
                    g.cx,
                    g.cy,
                    tStart * g.rx,
                    g.cx,
                    g.cy,
                    tEnd * g.rx
                };
                foreach (double c in coords)
                {
                    coordsArray.Add(Real.Precise(c));
                }
            }
            else
            {
                // The end points slide along the x0→x1 line to the first and last t. For example,
                // x0 = 0, x1 = 100, tStart = -0.5 and tEnd = 1.5 give x coordinates -50 and 150.
                double dx = g.x1 - g.x0;
                double dy = g.y1 - g.y0;
                double[] coords =
                {
                    g.x0 + dx * tStart,
                    g.y0 + dy * tStart,
                    g.x0 + dx * tEnd,
                    g.y0 + dy * tEnd
                };
                foreach (double c in coords)
                {
                    coordsArray.Add(Real.Precise(c));
                }
            }
            shading.Set(BaT.bgq.aAR(), coordsArray);
            shading.Set(BaT.bgq.aAr(), BuildRange(0, 1));
            shading.Set(BaT.bgq.aAS(), FunctionRef(stops, mode));
            // Both ends are extended, so colour continues past the first and last coordinates.
            Array extend = new Array(xref);
            extend.Add(new Bool(true));
            extend.Add(new Bool(true));
            shading.Set(BaT.bgq.aAs(), extend);
            return shading;
        }

        /// <summary>
        /// Builds (t, ARGB) pairs covering tRange and bracketed by interpolated end stops. For
        /// repeating gradients the stop pattern is copied once per period; null comes back when the
        /// period is too small or the copies would exceed MAX_RAY_SAMPLES.
        /// </summary>
        private static List<double[]> BuildColorStops(
            CssGradient g,
            double[] tRange,
            bool radial)
        {
            int n = g.t.Length;
            List<double[]> stops = new ArrayList<double[]>();
            if (!g.repeating)
            {
                for (int i = 0; i < n; i++)
                {
                    stops.Add(new[]
                    {
                        (double) g.t[i],
                        g.colors[i].GetRGB()
                    });
                }
                // The range is widened to include both the needed t range and every stop, so no
                // stop falls outside it.
                double lo = JMath.Min(tRange[0], g.t[0]);
                double hi = JMath.Max(tRange[1], g.t[n - 1]);
                if (radial)
                {
                    lo = JMath.Max(0.0, lo);
                }
                // The 0.0001 minimum width keeps tMax above tMin, which gives FinalizeStops at
                // least one nonzero segment.
                return FinalizeStops(g, stops, lo, JMath.Max(hi, lo + 0.0001));
            }
            double span = g.t[n - 1] - g.t[0];
            double tMin = radial ? JMath.Max(0.0, tRange[0]) : tRange[0];
            double tMax = tRange[1];
            // The product (tMax - tMin) / span * n estimates the number of stops produced. For
            // example, t = [0, 0.25] over 0..1 gives 1 / 0.25 * 2 = 8.
            if (span <= 1e-6 || (tMax - tMin) / span * n > MAX_RAY_SAMPLES)
            {
                return null;
            }
            // Periods run from the one containing tMin to the one containing tMax. In the example
            // above kFrom = 0 and kTo = 4, which makes five copies of two stops.
            long kFrom = JavaCast.ToLong(JMath.Floor((tMin - g.t[0]) / span));
            long kTo = JavaCast.ToLong(JMath.Ceil((tMax - g.t[0]) / span));
            for (long k = kFrom; k <= kTo; k++)
            {
                for (int i = 0; i < n; i++)
                {
                    stops.Add(new[]
                    {
                        (double) g.t[i] + k * span,
                        g.colors[i].GetRGB()
                    });
                }
            }
            return FinalizeStops(g, stops, tMin, JMath.Max(tMax, tMin + 0.0001));
        }

        /// <summary>
        /// Requires sortedStops in ascending t. Returns a stop at tMin, then the stops strictly
        /// inside (tMin, tMax), then a stop at tMax, with the two end colours interpolated.
        /// </summary>
        private static List<double[]> FinalizeStops(
            CssGradient g,
            List<double[]> sortedStops,
            double tMin,
            double tMax)
        {
            List<double[]> result = new ArrayList<double[]>();
            result.Add(new[]
            {
                tMin,
                ColorAtT(sortedStops, tMin, false)
            });
            foreach (double[] s in sortedStops)
            {
                if (s[0] > tMin && s[0] < tMax)
                {
                    result.Add(s);
                }
            }
            result.Add(new[]
            {
                tMax,
                ColorAtT(sortedStops, tMax, true)
            });
            return result;
        }

        /// <summary>
        /// Colour at t by linear interpolation between neighbouring stops, clamped to the end
        /// colours outside the list. The after flag resolves a stop that coincides with t. With
        /// stops (0,A), (0.5,R), (0.5,B), (1,C) and t = 0.5, after = false returns B, the colour
        /// leaving t upward, while after = true returns R, the colour arriving from below;
        /// FinalizeStops uses the latter at tMax.
        /// </summary>
        private static double ColorAtT(
            List<double[]> sorted,
            double t,
            bool after)
        {
            int n = sorted.Size();
            if (t <= sorted.Get(0)[0])
            {
                return sorted.Get(0)[1];
            }
            if (t >= sorted.Get(n - 1)[0])
            {
                return sorted.Get(n - 1)[1];
            }
            for (int i = 1; i < n; i++)
            {
                double[] s0 = sorted.Get(i - 1);
                double[] s1 = sorted.Get(i);
                if (s1[0] > t || s1[0] == t && after)
                {
                    if (s1[0] == s0[0])
                    {
                        return after ? s0[1] : s1[1];
                    }
                    double f = (t - s0[0]) / (s1[0] - s0[0]);
                    return Lerp(
                        JavaCast.ToInt(s0[1]),
                        JavaCast.ToInt(s1[1]), f);
                }
            }
            return sorted.Get(n - 1)[1];
        }

        /// <summary>
        /// Interpolates each ARGB channel separately, without premultiplying, and rounds to the
        /// nearest integer. The result is returned as a packed ARGB int widened to double.
        /// </summary>
        private static double Lerp(
            int c0,
            int c1,
            double f)
        {
            Color a = new Color(c0, true);
            Color b = new Color(c1, true);
            int r = (int) JMath.Round(a.GetRed() + (b.GetRed() - a.GetRed()) * f);
            int green = (int) JMath.Round(a.GetGreen() + (b.GetGreen() - a.GetGreen()) * f);
            int blue = (int) JMath.Round(a.GetBlue() + (b.GetBlue() - a.GetBlue()) * f);
            int alpha = (int) JMath.Round(a.GetAlpha() + (b.GetAlpha() - a.GetAlpha()) * f);
            return new Color(r, green, blue, alpha).GetRGB();
        }

        /// <summary>
        /// Creates one two-colour function per segment of positive width, so coincident stops (hard
        /// colour changes) add no function. The starting t of each segment after the first becomes
        /// a bound, which leaves one fewer bound than functions.
        /// </summary>
        private DictObject FunctionRef(
            List<double[]> stops,
            GradientShading.Mode? mode)
        {
            List<DictObject> functions = new ArrayList<DictObject>();
            List<double?> bounds = new ArrayList<double?>();
            for (int i = 1; i < stops.Size(); i++)
            {
                double[] s0 = stops.Get(i - 1);
                double[] s1 = stops.Get(i);
                if (s1[0] <= s0[0])
                {
                    continue;
                }
                if (!functions.IsEmpty())
                {
                    bounds.Add(s0[0]);
                }
                DictObject fn = new DictObject(xref);
                fn.Set(BaT.bgq.aAT(), new Int(2));
                fn.Set(BaT.bgq.aAr(), BuildRange(0, 1));
                fn.Set(BaT.bgq.aAt(), ComponentsArray(JavaCast.ToInt(s0[1]), mode));
                fn.Set(BaT.bgq.aAU(), ComponentsArray(JavaCast.ToInt(s1[1]), mode));
                fn.Set(BaT.bgq.RT(), new Int(1));
                functions.Add(fn);
            }
            double t0 = stops.Get(0)[0];
            double t1 = stops.Get(stops.Size() - 1)[0];
            // A single segment needs no stitching; its domain is simply widened to the stops'
            // range.
            if (functions.Size() == 1)
            {
                functions.Get(0).Set(BaT.bgq.aAr(), BuildRange(t0, t1));
                return functions.Get(0);
            }
            DictObject stitching = new DictObject(xref);
            stitching.Set(BaT.bgq.aAT(), new Int(3));
            stitching.Set(BaT.bgq.aAr(), BuildRange(t0, t1));
            Array fnArray = new Array(xref);
            Array boundsDomain = new Array(xref);
            foreach (DictObject fn in functions)
            {
                fnArray.Add(fn);
                // Each sub-function gets the pair 0,1, mapping its piece of the domain onto the
                // sub-function's own 0..1 domain.
                boundsDomain.Add(new Int(0));
                boundsDomain.Add(new Int(1));
            }
            stitching.Set(BaT.bgq.aAu(), fnArray);
            Array boundsArray = new Array(xref);
            foreach (double b in bounds)
            {
                boundsArray.Add(Real.Precise(b));
            }
            stitching.Set(BaT.bgq.aAV(), boundsArray);
            stitching.Set(BaT.bgq.aAv(), boundsDomain);
            return stitching;
        }

        private Array ComponentsArray(int argb, GradientShading.Mode? mode)
        {
            Array components = new Array(xref);
            float[] comps = ColorComponents(new Color(argb, true), mode);
            foreach (float c in comps)
            {
                components.Add(new Real(c));
            }
            return components;
        }

        /// <summary>
        /// ALPHA keeps only alpha, for example 128 → about 0.502. OVER_WHITE computes 1 - a + a * c
        /// per channel, so at a = 0.5 red 255 stays 1.0 and black becomes 0.5. COLOR or null
        /// returns plain RGB and drops alpha.
        /// </summary>
        private static float[] ColorComponents(Color awtColor, GradientShading.Mode? mode)
        {
            float a = (float) awtColor.GetAlpha() / 255f;
            if (mode != null)
            {
                switch (mode.Value)
                {
                    case GradientShading.Mode.ALPHA:
                        return new[]{ a };
                    case GradientShading.Mode.OVER_WHITE:
                    {
                        float r = 1f - a + a * (float) awtColor.GetRed() / 255f;
                        float green = 1f - a + a * (float) awtColor.GetGreen() / 255f;
                        float blue = 1f - a + a * (float) awtColor.GetBlue() / 255f;
                        return new[]{ r, green, blue };
                    }
                }
            }
            return new[]
            {
                (float) awtColor.GetRed() / 255f,
                (float) awtColor.GetGreen() / 255f,
                (float) awtColor.GetBlue() / 255f
            };
        }

        private Array BuildRange(double min, double max)
        {
            Array array = new Array(xref);
            array.Add(Real.Precise(min));
            array.Add(Real.Precise(max));
            return array;
        }

        /// <summary>
        /// Builds a triangle-mesh approximation of a conic gradient as wedges around (cx, cy). Each
        /// wedge joins two consecutive angles in a sorted set of turn fractions. Returns null for a
        /// repeating pattern whose stops per turn exceed MAX_RAY_SAMPLES.
        /// </summary>
        private DictObject ConicShadingDict(
            CssGradient g,
            Rectangle2D area,
            GradientShading.Mode? mode)
        {
            // A base grid of 181 fractions in steps of 1/180 turn keeps wedges narrow even with
            // few stops. The TreeSet sorts the added stop positions among them and removes
            // duplicates.
            TreeSet<double?> angles = new TreeSet<double?>();
            for (int i = 0; i <= 180; i++)
            {
                angles.Add((double) i / 180.0);
            }
            int n = g.t.Length;
            double span = g.t[n - 1] - g.t[0];
            if (g.repeating && span > 1e-6)
            {
                if ((double) n / span > MAX_RAY_SAMPLES)
                {
                    return null;
                }
                // Starts one period before the copy that reaches 0 and stops once a copy begins
                // past 1. Only positions strictly inside (0, 1) are kept, since 0 and 1 are
                // already in the grid.
                long kFrom = JavaCast.ToLong(JMath.Floor(-g.t[0] / span)) - 1L;
                for (long k = kFrom; g.t[0] + k * span <= 1.0; k++)
                {
                    for (int i = 0; i < n; i++)
                    {
                        double ang = g.t[i] + k * span;
                        if (ang > 0.0 && ang < 1.0)
                        {
                            angles.Add(ang);
                        }
                    }
                }
            }
            else
            {
                foreach (float t in g.t)
                {
                    if (t > 0f && t < 1f)
                    {
                        angles.Add(t);
                    }
                }
            }
            // The radius reaches every corner of the area from the centre with a 5% margin plus 2,
            // and is at least 2, so the wedges cover the whole area.
            double radius = 2.0;
            foreach (double x in new[]{area.GetMinX(),area.GetMaxX()})
            {
                foreach (double y in new[]{area.GetMinY(),area.GetMaxY()})
                {
                    radius = JMath.Max(radius, JMath.Hypot(x - g.cx, y - g.cy) * 1.05 + 2.0);
                }
            }
            double originX = g.cx - radius;
            double originY = g.cy - radius;
            double size = 2.0 * radius;
            int nComps = mode == GradientShading.Mode.ALPHA ? 1 : 3;
            ByteArrayOutputStream bos = new ByteArrayOutputStream();
            double? previous = null;
            foreach (double? theta in angles)
            {
                if (previous != null)
                {
                    double? delta = theta - previous;
                    if (delta.Value > 1e-9)
                    {
                        double s0 = (double) previous.Value;
                        double s1 = (double) theta.Value;
                        // Rim colours are sampled 1e-9 inside the wedge, so a hard stop at an edge
                        // does not take the neighbouring colour. The centre vertex gets the colour
                        // at the wedge's middle.
                        Color c0 = g.ColorAt(s0 + 1e-9);
                        Color c1 = g.ColorAt(s1 - 1e-9);
                        Color cMid = g.ColorAt((s0 + s1) / 2.0);
                        EmitConicTriangle(bos, g.cx, g.cy, cMid, originX, originY, size, mode);
                        // With from = 0, s = 0 lies at (cx, cy - radius) and s = 0.25 at (cx +
                        // radius, cy).
                        EmitConicTriangle(bos,
                            g.cx + radius * JMath.Sin(g.from + 2.0 * System.Math.PI * s0),
                            g.cy - radius * JMath.Cos(g.from + 2.0 * System.Math.PI * s0),
                            c0, originX, originY, size, mode);
                        EmitConicTriangle(bos,
                            g.cx + radius * JMath.Sin(g.from + 2.0 * System.Math.PI * s1),
                            g.cy - radius * JMath.Cos(g.from + 2.0 * System.Math.PI * s1),
                            c1, originX, originY, size, mode);
                    }
                }
                previous = theta;
            }
            NewStreamObject stream = new NewStreamObject(xref);
            stream.Set(BaT.bgq.aAq(), new Int(4));
            stream.Set(BaT.bgq.SU(), new Name(mode == GradientShading.Mode.ALPHA ? BaT.bgq.aAK() : BaT.bgq.Su()));
            // These widths match EmitConicTriangle's record: 32-bit coordinates, 16-bit components
            // and one leading byte.
            stream.Set(BaT.bgq.aAW(), new Int(32));
            stream.Set(BaT.bgq.SV(), new Int(16));
            stream.Set(BaT.bgq.aAw(), new Int(8));
            // Maps the quantized coordinates back to originX..originX+size and
            // originY..originY+size, and each component back to 0..1.
            Array decodeArray = new Array(xref);
            foreach (double v in new[]{originX,originX + size,originY,originY + size})
            {
                decodeArray.Add(new Real((float) v));
            }
            for (int j = 0; j < nComps; j++)
            {
                decodeArray.Add(new Int(0));
                decodeArray.Add(new Int(1));
            }
            stream.Set(BaT.bgq.aAX(), decodeArray);
            stream.Print(bos.ToByteArray());
            return stream;
        }

        /// <summary>
        /// Writes one vertex: a zero byte, then x and y as 32-bit fractions of the bounding square,
        /// then each colour component clamped to 0..1 and scaled to 16 bits, high byte first. For
        /// example, 1.0 becomes 65535, written as 0xFF, 0xFF.
        /// </summary>
        private static void EmitConicTriangle(
            ByteArrayOutputStream bos,
            double x,
            double y,
            Color color,
            double originX,
            double originY,
            double size,
            GradientShading.Mode? mode)
        {
            bos.Write(0);
            WriteUInt32(bos, (x - originX) / size);
            WriteUInt32(bos, (y - originY) / size);
            float[] comps = ColorComponents(color, mode);
            foreach (float c in comps)
            {
                int q = JMath.Round(JMath.Max(0f, JMath.Min(1f, c)) * 65535f);
                bos.Write(q >> 8);
                bos.Write(q & 0xFF);
            }
        }

        /// <summary>
        /// Clamps to 0..1 and scales to 0..4294967295, then writes the value big-endian. A point at
        /// originX + size / 2 maps to about 2^31.
        /// </summary>
        private static void WriteUInt32(ByteArrayOutputStream bos, double normalized01)
        {
            long u = JMath.Round(JMath.Max(0.0, JMath.Min(1.0, normalized01)) * 4294967295.0);
            bos.Write((int) (u >>> 24) & 0xFF);
            bos.Write((int) (u >>> 16) & 0xFF);
            bos.Write((int) (u >>> 8) & 0xFF);
            bos.Write((int) u & 0xFF);
        }

    }
}

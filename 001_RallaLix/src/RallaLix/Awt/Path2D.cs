/*
 * Stores a geometric path as a byte array of segment kinds beside a flat coordinate array owned by
 * the Float or Double subclass, which implement GetCoord, SetCoord and Append over it. MoveTo,
 * LineTo, QuadTo, CurveTo and ClosePath each add one type byte and zero to three points. LineTo,
 * QuadTo and CurveTo require an earlier segment. SegmentIterator walks both arrays in step with
 * separate type and coordinate indexes, and TightBounds replays that walk to compute bounds that
 * include curve turning points but not control points.
 */
using ja;
namespace RallaLix.Awt {
    using Adapters;
    using System;
    #pragma warning disable 0660,0661,0661

    public abstract class Path2D : Shape, ICloneable {
        public const int WIND_EVEN_ODD = 0;
        public const int WIND_NON_ZERO = 1;
        const int DefaultCapacity = 20;
        const int SEG_MOVETO = 0;
        const int SEG_LINETO = 1;
        const int SEG_QUADTO = 2;
        const int SEG_CUBICTO = 3;
        const int SEG_CLOSE = 4;
        /// <summary>
        /// Holds one entry per segment; only the first numTypes entries are in use and the rest is
        /// spare capacity.
        /// </summary>
        protected byte[] pointTypes;
        protected int numTypes;
        /// <summary>
        /// Counts coordinate values in the subclass array, two per point, not points.
        /// </summary>
        protected int numCoords;
        protected int windingRule;
        internal abstract double GetCoord(int index);
        protected abstract void Append(double x, double y);
        protected abstract void SetCoord(int i, double v);
        public abstract Rectangle2D GetBounds2D();
        public abstract object Clone();
        protected Path2D(int rule, int initialTypes) {
            SetWindingRule(rule);
            // At least one slot is allocated so that the doubling in AppendType always grows the
            // array; a zero-length array would stay at zero length.
            pointTypes = new byte[Math.Max(initialTypes, 1)];
        }
        public int GetWindingRule() {
            return windingRule;
        }
        public void SetWindingRule(int rule) {
            if (rule != WIND_EVEN_ODD && rule != WIND_NON_ZERO)
                throw new ArgumentException(Messages.iI());
            windingRule = rule;
        }
        void AppendType(int c) {
            if (numTypes == pointTypes.Length)
                Array.Resize(ref pointTypes, pointTypes.Length * 2);
            pointTypes[numTypes++] = (byte)c;
        }
        void EnsureStarted() {
            if (numTypes == 0)
                throw new IllegalPathStateException(Messages.ii());
        }
        public void MoveTo(double x, double y) {
            // A MoveTo directly after another MoveTo overwrites the stored point instead of adding
            // a segment, so a run of moves collapses to one.
            if (numTypes > 0 && pointTypes[numTypes - 1] == 0) {
                SetCoord(numCoords - 2, x);
                SetCoord(numCoords - 1, y);
            }
            else {
                AppendType(0);
                Append(x, y);
            }
        }
        public void LineTo(double x, double y) {
            // Without an earlier segment there is no current point, so this throws
            // IllegalPathStateException.
            EnsureStarted();
            AppendType(1);
            Append(x, y);
        }
        public void QuadTo(double x1, double y1, double x2, double y2) {
            EnsureStarted();
            AppendType(2);
            Append(x1, y1);
            Append(x2, y2);
        }
        public void CurveTo(double x1, double y1, double x2, double y2,
                               double x3, double y3) {
            EnsureStarted();
            AppendType(3);
            Append(x1, y1);
            Append(x2, y2);
            Append(x3, y3);
        }
        public void ClosePath() {
            // Repeated closes collapse to one, but closing an empty path still records a close
            // segment.
            if (numTypes == 0 || pointTypes[numTypes - 1] != SEG_CLOSE)
                AppendType(SEG_CLOSE);
        }
        public void Append(Shape s, bool connect) {
            Append(s.GetPathIterator(null), connect);
        }
        public void Append(PathIterator pi, bool connect) {
            // Six slots fit the largest segment, a cubic with three points.
            double[] p = new double[6];
            while (!pi.IsDone()) {
                switch (pi.CurrentSegment(p)) {
                case SEG_MOVETO:
                    // With connect, the appended shape's first MoveTo becomes a LineTo from the
                    // current point, joining the two paths. Without connect, or on an empty path,
                    // it stays a move.
                    if (!connect || numTypes < 1 || numCoords < 1) {
                        MoveTo(p[0], p[1]);
                        break;
                    }
                    // The comparison goes through Stored, so a Float path compares against the
                    // value as it would be rounded into its float array.
                    if (pointTypes[numTypes - 1] != SEG_CLOSE &&
                        GetCoord(numCoords - 2) == Stored(p[0]) &&
                        GetCoord(numCoords - 1) == Stored(p[1]))
                    {
                        // Collapse out initial moveto/lineto
                        break;
                    }
                    LineTo(p[0], p[1]);
                    break;
                case SEG_LINETO:
                    LineTo(p[0], p[1]);
                    break;
                case SEG_QUADTO:
                    QuadTo(p[0], p[1], p[2], p[3]);
                    break;
                case SEG_CUBICTO:
                    CurveTo(p[0], p[1], p[2], p[3], p[4], p[5]);
                    break;
                case SEG_CLOSE:
                    ClosePath();
                    break;
                }
                pi.Next();
                // Only the first segment can be joined; later moves in the appended shape stay
                // moves.
                connect = false;
            }
        }
        /// <summary>
        /// Rounds a value to the precision of the coordinate storage; the base version leaves it
        /// unchanged.
        /// </summary>
        protected virtual double Stored(double v) {
            return v;
        }
        public void Reset() {
            // Capacity and winding rule are kept and only the counts reset, so later appends
            // overwrite the old values.
            numTypes = numCoords = 0;
        }
        public Point2D GetCurrentPoint() {
            if (numTypes < 1 || numCoords < 1)
                return null;
            // After a close, the current point is the start of the closed subpath. This walks back
            // from the end, subtracting each segment's coordinates from ci, until it reaches the
            // MoveTo that opened that subpath.
            if (pointTypes[numTypes - 1] == SEG_CLOSE) {
                int i = numTypes - 2;
                int ci = numCoords;
                for (; i >= 0; i--) {
                    int t = pointTypes[i];
                    ci -= PathSegments.PointCount(t) * 2;
                    if (t == SEG_MOVETO)
                        return new Point2D.Double(GetCoord(ci), GetCoord(ci + 1));
                }
            }
            return new Point2D.Double(GetCoord(numCoords - 2), GetCoord(numCoords - 1));
        }
        public void Transform(AffineTransform at) {
            double[] ps = new double[2];
            // Each point is passed through the transform on its own using a two-element buffer and
            // written back in place; a Float path rounds the results to float.
            for (int i = 0; i < numCoords; i += 2) {
                ps[0] = GetCoord(i);
                ps[1] = GetCoord(i + 1);
                at.Transform(ps, 0, ps, 0, 1);
                SetCoord(i, ps[0]);
                SetCoord(i + 1, ps[1]);
            }
        }
        public Shape CreateTransformedShape(AffineTransform at) {
            // Cloning first leaves the receiver unchanged, and a null transform returns an
            // untransformed copy.
            var p2d = (Path2D) Clone();
            if (at != null)
                p2d.Transform(at);
            return p2d;
        }
        protected double[] TightBounds() {
            // An empty path yields four zeros, so GetBounds2D returns a zero-size rectangle at the
            // origin.
            if (numCoords == 0)
                return new double[4];
            Bounds r;
            // Starting from the infinities lets the first point set all four edges.
            r.MinX = r.MinY = double.PositiveInfinity;
            r.MaxX = r.MaxY = double.NegativeInfinity;
            // mmx and mmy track the current point, which is the start point of the next curve in
            // the BezierMath calls.
            double mmx = 0;
            double mmy = 0;
            int ci = 0;
            for (int i = 0; i < numTypes; i++) {
                // A close segment matches no case and owns no coordinates, so ci does not move.
                switch (pointTypes[i]) {
                case SEG_MOVETO:
                case SEG_LINETO:
                    mmx = GetCoord(ci);
                    mmy = GetCoord(ci + 1);
                    IncludePoint(mmx, mmy, ref r);
                    ci += 2;
                    break;
                case SEG_QUADTO:
                    double x1 = GetCoord(ci);
                    double y1 = GetCoord(ci + 1);
                    double x2 = GetCoord(ci + 2);
                    double y2 = GetCoord(ci + 3);
                    // Only the end point and interior turning points are added, never control
                    // points. For a quad from (0,0) with control (1,2) to (2,0), the y extremum is
                    // at t = (0 − 2)/(0 − 4 + 0) = 0.5, giving the point (1,1), so max y is 1
                    // rather than the control's 2.
                    IncludePoint(x2, y2, ref r);
                    // Each turning value of t is evaluated on both axes, because the curve point
                    // where x turns also has a y value that must be included.
                    foreach (double fe in BezierMath.QuadraticExtrema(mmx, x1, x2))
                        IncludePoint(BezierMath.QuadraticPoint(mmx, x1, x2, fe), BezierMath.QuadraticPoint(mmy, y1, y2, fe), ref r);
                    foreach (double fe in BezierMath.QuadraticExtrema(mmy, y1, y2))
                        IncludePoint(BezierMath.QuadraticPoint(mmx, x1, x2, fe), BezierMath.QuadraticPoint(mmy, y1, y2, fe), ref r);
                    mmx = x2;
                    mmy = y2;
                    ci += 4;
                    break;
                case SEG_CUBICTO:
                    x1 = GetCoord(ci);
                    y1 = GetCoord(ci + 1);
                    x2 = GetCoord(ci + 2);
                    y2 = GetCoord(ci + 3);
                    double x3 = GetCoord(ci + 4);
                    double y3 = GetCoord(ci + 5);
                    // The same steps as the quad case, with the cubic formulas and three points.
                    IncludePoint(x3, y3, ref r);
                    foreach (double fe in BezierMath.CubicExtrema(mmx, x1, x2, x3))
                        IncludePoint(BezierMath.CubicPoint(mmx, x1, x2, x3, fe), BezierMath.CubicPoint(mmy, y1, y2, y3, fe), ref r);
                    foreach (double fe in BezierMath.CubicExtrema(mmy, y1, y2, y3))
                        IncludePoint(BezierMath.CubicPoint(mmx, x1, x2, x3, fe), BezierMath.CubicPoint(mmy, y1, y2, y3, fe), ref r);
                    mmx = x3;
                    mmy = y3;
                    ci += 6;
                    break;
                }
            }
            return new double[4] { r.MinX, r.MinY, r.MaxX, r.MaxY };
        }
        public Rectangle GetBounds() {
            // The integer bounds come from the tight double bounds.
            return GetBounds2D().GetBounds();
        }
        public PathIterator GetPathIterator(AffineTransform at) {
            // Each call returns a new iterator that reads the live arrays, so changes made to the
            // path during iteration show up in it.
            return new SegmentIterator(this, at);
        }
        public PathIterator GetPathIterator(AffineTransform at, double flatness) {
            // Wraps the plain iterator so that curves come out as line segments within the given
            // flatness.
            return new FlatteningPathIterator(GetPathIterator(at), flatness);
        }
        public bool Contains(double x, double y) {
            return ShapeHitTest.Contains(this, x, y);
        }
        public bool Contains(Point2D p) {
            return Contains(p.GetX(), p.GetY());
        }
        public bool Intersects(double x, double y, double w, double h) {
            return ShapeHitTest.Intersects(this, x, y, w, h);
        }
        public bool Intersects(Rectangle2D r) {
            return Intersects(r.GetX(), r.GetY(), r.GetWidth(), r.GetHeight());
        }
        /// <summary>
        /// Widens r in place to cover one point.
        /// </summary>
        static void IncludePoint(double x, double y, ref Bounds r) {
            r.MinX = Math.Min(r.MinX, x);
            r.MinY = Math.Min(r.MinY, y);
            r.MaxX = Math.Max(r.MaxX, x);
            r.MaxY = Math.Max(r.MaxY, y);
        }
        sealed class SegmentIterator : PathSegments {
            readonly Path2D path;
            int typeIndex;
            int coordIndex;
            public SegmentIterator(Path2D c, AffineTransform d) : base(d) {
                path = c;
            }
            public override int GetWindingRule() {
                return path.windingRule;
            }
            public override bool IsDone() {
                return typeIndex >= path.numTypes;
            }
            public override void Next() {
                // Advances coordIndex past the current segment's coordinates while stepping
                // typeIndex, which keeps the two indexes aligned.
                coordIndex += PathSegments.PointCount(path.pointTypes[typeIndex++]) * 2;
            }
            protected override int CurrentSegment(double[] c) {
                // Copies only as many coordinates as this segment kind uses; later entries of c
                // keep their old values.
                int d = path.pointTypes[typeIndex];
                int ci = PathSegments.PointCount(d) * 2;
                for (int i = 0; i < ci; i++)
                    c[i] = path.GetCoord(coordIndex + i);
                return d;
            }
        }
        /// <summary>
        /// Holds the running min/max box for TightBounds. It is passed by ref so IncludePoint
        /// updates the caller's copy.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        struct Bounds {
            internal double MinX, MinY, MaxX, MaxY;
        }
        public class Float : Path2D {
            /// <summary>
            /// Holds the coordinates as floats, so every stored value is rounded.
            /// </summary>
            float[] floatCoords;
            public Float() : this(WIND_NON_ZERO, DefaultCapacity) {
            }
            public Float(int rule) : this(rule, DefaultCapacity) {
            }
            public Float(int rule, int initialCapacity) : base(rule, initialCapacity) {
                // Capacity is counted in points, two floats each.
                floatCoords = new float[Math.Max(initialCapacity, 1) * 2];
            }
            public Float(Shape s) : this(s, (AffineTransform) null) {
            }
            public Float(Shape s, AffineTransform at) : this(WIND_NON_ZERO, DefaultCapacity) {
                PathIterator pi = s.GetPathIterator(at);
                // The source's winding rule replaces the default set by the chained constructor
                // before the segments are copied.
                SetWindingRule(pi.GetWindingRule());
                Append(pi, false);
            }
            internal override double GetCoord(int c) {
                return floatCoords[c];
            }
            protected override void SetCoord(int i, double v) {
                floatCoords[i] = (float)v;
            }
            /// <summary>
            /// Rounds to float so that Append's join check compares like with like.
            /// </summary>
            protected override double Stored(double v) {
                return (float)v;
            }
            protected override void Append(double x, double y) {
                if (numCoords + 2 > floatCoords.Length)
                    Array.Resize(ref floatCoords, Math.Max(floatCoords.Length * 2, numCoords + 2));
                floatCoords[numCoords++] = (float)x;
                floatCoords[numCoords++] = (float)y;
            }
            /// <summary>
            /// These overloads widen to double and forward to the base; storage rounds the values
            /// back to float.
            /// </summary>
            public void MoveTo(float x, float y) {
                base.MoveTo(x, y);
            }
            public void LineTo(float x, float y) {
                base.LineTo(x, y);
            }
            public void QuadTo(float x1, float y1, float x2, float y2) {
                base.QuadTo(x1, y1, x2, y2);
            }
            public void CurveTo(float x1, float y1,
                                float x2, float y2,
                                float x3, float y3) {
                base.CurveTo(x1, y1, x2, y2, x3, y3);
            }
            public override Rectangle2D GetBounds2D() {
                double[] b = TightBounds();
                return new Rectangle2D.Double(b[0], b[1], b[2] - b[0], b[3] - b[1]);
            }
            public override object Clone() {
                // MemberwiseClone alone would share both arrays; copying them makes the clone
                // independent of this path.
                Float p2df = (Float)MemberwiseClone();
                p2df.pointTypes = (byte[])pointTypes.Clone();
                p2df.floatCoords = (float[])floatCoords.Clone();
                return p2df;
            }
        }
        public class Double : Path2D {
            /// <summary>
            /// Stores coordinates at full precision; Stored is not overridden here, so join
            /// comparisons are exact.
            /// </summary>
            double[] doubleCoords;
            public Double() : this(WIND_NON_ZERO, DefaultCapacity) {
            }
            public Double(int rule) : this(rule, DefaultCapacity) {
            }
            public Double(int rule, int initialCapacity) : base(rule, initialCapacity) {
                doubleCoords = new double[Math.Max(initialCapacity, 1) * 2];
            }
            public Double(Shape s) : this(s, (AffineTransform) null) {
            }
            public Double(Shape s, AffineTransform at) : this(WIND_NON_ZERO, DefaultCapacity) {
                PathIterator pi = s.GetPathIterator(at);
                SetWindingRule(pi.GetWindingRule());
                Append(pi, false);
            }
            internal override double GetCoord(int c) {
                return doubleCoords[c];
            }
            protected override void SetCoord(int i, double v) {
                doubleCoords[i] = v;
            }
            protected override void Append(double x, double y) {
                if (numCoords + 2 > doubleCoords.Length)
                    Array.Resize(ref doubleCoords, Math.Max(doubleCoords.Length * 2, numCoords + 2));
                doubleCoords[numCoords++] = x;
                doubleCoords[numCoords++] = y;
            }
            public override Rectangle2D GetBounds2D() {
                double[] b = TightBounds();
                return new Rectangle2D.Double(b[0], b[1], b[2] - b[0], b[3] - b[1]);
            }
            public override object Clone() {
                // As in Float, both arrays are copied so the clone shares nothing mutable.
                Double p2dd = (Double) MemberwiseClone();
                p2dd.pointTypes = (byte[])pointTypes.Clone();
                p2dd.doubleCoords = (double[])doubleCoords.Clone();
                return p2dd;
            }
        }
    }
#pragma warning restore 0660,0661
}

/*
 * Describes a stroke style: line width, end cap, line join, miter limit and an optional dash
 * pattern with phase, all fixed at construction. The full constructor validates its arguments. The
 * shorter constructors fill in defaults of width 1, square caps, miter joins, a miter limit of 10
 * and no dashes. The stored values are used to outline shapes through StrokeOutliner, to configure
 * a stroking SKPaint for Skia drawing, and to compare and hash strokes by value.
 */
using System;
using System.Linq;
using Adapters;

namespace RallaLix.Awt
{
    public class BasicStroke : Stroke
    {
        public const int JOIN_MITER = 0;
        public const int JOIN_ROUND = 1;
        public const int JOIN_BEVEL = 2;

        public const int CAP_BUTT   = 0;
        public const int CAP_ROUND  = 1;
        public const int CAP_SQUARE = 2;

        /// <summary>
        /// Fields are set once in the constructor; the dash array is copied both in and out, so
        /// callers cannot change it afterwards.
        /// </summary>
        private readonly float lineWidth;
        private readonly int lineJoin;
        private readonly int endCap;
        private readonly float miterLimit;
        private readonly float[] dashArray;
        private readonly float dashPhase;

        public BasicStroke() : this(1.0f, CAP_SQUARE, JOIN_MITER, 10.0f, null, 0.0f) { }

        public BasicStroke(float width) : this(width, CAP_SQUARE, JOIN_MITER, 10.0f, null, 0.0f) { }

        public BasicStroke(float width, int cap, int join) : this(width, cap, join, 10.0f, null, 0.0f) { }

        public BasicStroke(float width, int cap, int join, float miterlimit) : this(width, cap, join, miterlimit, null, 0.0f) { }

        public BasicStroke(float width, int cap, int join, float miterlimit, float[] dash, float dash_phase)
        {
            if (width < 0.0f)
            {
                throw new System.ArgumentException(ja.Messages.IZ());
            }

            if (cap != CAP_BUTT && cap != CAP_ROUND && cap != CAP_SQUARE)
            {
                throw new System.ArgumentException(ja.Messages.Iz());
            }

            // The miter limit is checked only for miter joins; round and bevel joins accept any
            // value, including one below 1.
            if (join == JOIN_MITER)
            {
                if (miterlimit < 1.0f)
                {
                    throw new System.ArgumentException(ja.Messages.iA());
                }
            }
            else if (join != JOIN_ROUND && join != JOIN_BEVEL)
            {
                throw new System.ArgumentException(ja.Messages.ia());
            }

            // Without a dash array the phase is stored unchecked and takes no part in Equals or
            // GetHashCode.
            if (dash != null)
            {
                if (dash_phase < 0.0f)
                {
                    throw new System.ArgumentException(ja.Messages.iB());
                }

                // An empty dash array leaves allZero true, so it is rejected the same way as one
                // whose entries are all zero. Zero entries mixed with positive ones are allowed.
                bool allZero = true;
                foreach (float f in dash)
                {
                    if (f > 0)
                    {
                        allZero = false;
                    }
                    else if (f < 0)
                    {
                        throw new System.ArgumentException(ja.Messages.ib());
                    }
                }

                if (allZero)
                {
                    throw new System.ArgumentException(ja.Messages.iC());
                }
            }

            lineWidth = width;
            endCap = cap;
            lineJoin = join;
            miterLimit = miterlimit;
            // Copying the array means later edits the caller makes to dash do not alter this
            // stroke.
            dashArray = dash != null ? (float[])dash.Clone() : null;
            this.dashPhase = dash_phase;
        }

        public float GetLineWidth() => lineWidth;

        public int GetEndCap() => endCap;

        public int GetLineJoin() => lineJoin;

        public float GetMiterLimit() => miterLimit;

        /// <summary>
        /// Returns a fresh copy on each call, or null when the stroke is solid.
        /// </summary>
        public float[] GetDashArray() => dashArray != null ? (float[])dashArray.Clone() : null;

        public float GetDashPhase() => dashPhase;

        public Shape CreateStrokedShape(Shape s)
        {
            // Outlining is delegated to StrokeOutliner with this stroke's settings.
            return StrokeOutliner.Outline(s, this);
        }

        internal SkiaSharp.SKPaint CreatePaint()
        {
            // Each call builds a new SKPaint that the caller owns and should dispose. Cap and join
            // fall back to Square and Bevel, which the constructor's checks leave as the only
            // remaining values.
            SkiaSharp.SKPaint paint = new SkiaSharp.SKPaint
            {
                IsStroke = true,
                StrokeWidth = lineWidth,
                StrokeMiter = miterLimit,
                StrokeCap = endCap == CAP_BUTT ? SkiaSharp.SKStrokeCap.Butt
                          : endCap == CAP_ROUND ? SkiaSharp.SKStrokeCap.Round
                          : SkiaSharp.SKStrokeCap.Square,
                StrokeJoin = lineJoin == JOIN_MITER ? SkiaSharp.SKStrokeJoin.Miter
                          : lineJoin == JOIN_ROUND ? SkiaSharp.SKStrokeJoin.Round
                          : SkiaSharp.SKStrokeJoin.Bevel
            };

            if (dashArray != null)
            {
                // Skia's dash effect needs an even number of intervals, so an odd-length pattern
                // is repeated once. For example, {5, 3, 2} becomes {5, 3, 2, 5, 3, 2}: on 5, off
                // 3, on 2, off 5, on 3, off 2.
                float[] dashes = dashArray.Length % 2 == 0 ? dashArray : dashArray.Concat(dashArray).ToArray();
                paint.PathEffect = SkiaSharp.SKPathEffect.CreateDash(dashes, dashPhase);
            }

            return paint;
        }

        public override int GetHashCode()
        {
            // Floats are hashed by their bit patterns and folded in with a multiply-by-31 scheme.
            int hash = BitConverter.SingleToInt32Bits(lineWidth);
            hash = hash * 31 + lineJoin;
            hash = hash * 31 + endCap;
            hash = hash * 31 + BitConverter.SingleToInt32Bits(miterLimit);
            if (dashArray != null)
            {
                // The phase is mixed in only when dashes exist, matching Equals, which ignores the
                // phase for solid strokes.
                hash = hash * 31 + BitConverter.SingleToInt32Bits(dashPhase);
                foreach (float f in dashArray)
                {
                    hash = hash * 31 + BitConverter.SingleToInt32Bits(f);
                }
            }
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj is not BasicStroke other)
            {
                return false;
            }

            // Floats are compared with ==, so width and miter limit must match exactly.
            if (lineWidth != other.lineWidth || lineJoin != other.lineJoin || endCap != other.endCap || miterLimit != other.miterLimit)
            {
                return false;
            }

            if (dashArray != null)
            {
                // A dashed stroke matches only another dashed stroke with the same phase and
                // element-by-element equal intervals.
                return dashPhase == other.dashPhase && other.dashArray != null && dashArray.SequenceEqual(other.dashArray);
            }

            // A solid stroke equals only another solid stroke.
            return other.dashArray == null;
        }
    }
}

/*
 * Holds a region as an SKPath and implements union, difference, intersection and exclusive-or by
 * delegating to Skia's path ops, with hit testing and bounds read straight from that path.
 * Alongside the path it keeps a list of Bezier segments gathered from the shapes that fed into the
 * area. When a path iterator is requested, PathOutliner.Outline combines the path with those
 * segments into a Path2D.Double that is cached. Each method that changes the path or the segments
 * clears that cached outline, so the next GetPathIterator rebuilds it.
 */
using System.Collections.Generic;
using System.Linq;
using Adapters;
using SkiaSharp;

namespace RallaLix.Awt
{
    /// <summary>
    /// Area class approximating Java's java.awt.geom.Area using SKPath operations.
    /// </summary>
    public class Area : Shape, System.ICloneable
    {
        /// <summary>
        /// An owned SKPath. It is disposed when an operation result replaces it, and Clone
        /// deep-copies it so a clone does not share the native path.
        /// </summary>
        private SKPath path;
        /// <summary>
        /// ApplyOp appends the other operand's segments whatever the operation; only Reset empties
        /// the list.
        /// </summary>
        private List<PathOutliner.BezierSegment> segments = new List<PathOutliner.BezierSegment>();
        /// <summary>
        /// The lazily built outline; null means it must be rebuilt from path and segments.
        /// </summary>
        private Path2D.Double outline;

        public Area()
        {
            path = new SKPath();
        }

        public Area(Shape s)
        {
            if (s is Area a2)
            {
                path = new SKPath(a2.path);
                segments = new List<PathOutliner.BezierSegment>(a2.segments);
            }
            else
            {
                using SKPath s2 = PathConverter.ToSkPath(s, null);
                // Simplify returns null when Skia cannot simplify. The fallback copies s2 because
                // s2 is disposed when this block ends.
                path = s2.Simplify() ?? new SKPath(s2);
                segments = PathOutliner.GetSegments(s);
            }
        }

        private void ApplyOp(Area other, SKPathOp op)
        {
            // Op returns null on failure; in that case the path, segments and cached outline all
            // stay unchanged.
            SKPath result = path.Op(other.path, op);
            if (result != null)
            {
                path.Dispose();
                path = result;
                segments = segments.Concat(other.segments).ToList();
                outline = null;
            }
        }

        public void Add(Area rhs)
        {
            ApplyOp(rhs, SKPathOp.Union);
        }

        public void Subtract(Area rhs)
        {
            ApplyOp(rhs, SKPathOp.Difference);
        }

        public void Intersect(Area rhs)
        {
            ApplyOp(rhs, SKPathOp.Intersect);
        }

        public void ExclusiveOr(Area rhs)
        {
            ApplyOp(rhs, SKPathOp.Xor);
        }

        public void Reset()
        {
            path.Reset();
            segments = new List<PathOutliner.BezierSegment>();
            outline = null;
        }

        public bool IsEmpty()
        {
            if (path.IsEmpty)
            {
                return true;
            }

            SKRect bounds = path.TightBounds;
            // A path with zero-area bounds counts as empty. For example, a single line from (0,5)
            // to (10,5) has height 0.
            return bounds.Width <= 0 || bounds.Height <= 0;
        }

        public bool IsRectangular()
        {
            // An empty area is reported as rectangular.
            return IsEmpty() || path.IsRect;
        }

        public void Transform(AffineTransform t)
        {
            path.Transform(PathConverter.ToSkMatrix(t));
            segments = segments.Select(segment => segment.Transform(t)).ToList();
            outline = null;
        }

        public Area CreateTransformedArea(AffineTransform t)
        {
            // Cloning first leaves this area untouched and gives the copy its own path.
            Area area = (Area)Clone();
            area.Transform(t);
            return area;
        }

        public Rectangle2D GetBounds2D()
        {
            if (IsEmpty())
            {
                // An empty area reports a zero rectangle rather than its degenerate tight bounds.
                return new Rectangle2D.Double();
            }

            SKRect bounds = path.TightBounds;
            return new Rectangle2D.Double(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
        }

        public Rectangle GetBounds()
        {
            return GetBounds2D().GetBounds();
        }

        public PathIterator GetPathIterator(AffineTransform at)
        {
            // The transform is passed to the outline's own iterator, so the cached outline is
            // built without it and is reused for any transform.
            return (outline ??= PathOutliner.Outline(path, segments)).GetPathIterator(at);
        }

        public PathIterator GetPathIterator(AffineTransform at, double flatness)
        {
            return new FlatteningPathIterator(GetPathIterator(at), flatness);
        }

        public bool Contains(double x, double y)
        {
            // Containment is tested against the Skia path with its fill rule, after narrowing the
            // point to float.
            return path.Contains((float)x, (float)y);
        }

        public bool Intersects(double x, double y, double w, double h)
        {
            if (w <= 0 || h <= 0)
            {
                return false;
            }

            using SKPath rectPath = new SKPath();
            rectPath.AddRect(new SKRect((float)x, (float)y, (float)(x + w), (float)(y + h)));
            using SKPath result = path.Op(rectPath, SKPathOp.Intersect);
            // A rectangle that only touches the area along an edge yields a zero-width or
            // zero-height result, so it does not count as intersecting.
            return result != null && !result.IsEmpty && result.TightBounds.Width > 0 && result.TightBounds.Height > 0;
        }

        public object Clone()
        {
            // MemberwiseClone copies references, so path and segments are replaced right after to
            // keep the clone independent; the outline is dropped and rebuilt on demand.
            Area area = (Area)this.MemberwiseClone();
            area.path = new SKPath(this.path);
            area.segments = new List<PathOutliner.BezierSegment>(this.segments);
            area.outline = null;
            return area;
        }
    }
}

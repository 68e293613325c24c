/*
 * Base for shapes defined by a frame of x, y, width and height. Subclasses supply the four
 * getters, SetFrame, the emptiness test, the bounds, the containment and intersection tests and a
 * path iterator. This class derives edges, centre, frame, integer bounds and flattened iteration
 * from those members.
 */
namespace RallaLix.Awt {
    using System;

public abstract class RectangularShape : Shape, ICloneable {
        public abstract double GetX();
        /// <returns> the Y coordinate of this <code>RectangularShape</code>. </returns>
        public abstract double GetY();
        public abstract double GetWidth();
        public abstract double GetHeight();
        public double GetMinX() {
            return GetX();
        }
        public double GetMinY() {
            return GetY();
        }
        public double GetMaxX() {
            // Each max edge adds the size to the origin, so a negative width or height puts the
            // max below the min.
            return GetX() + GetWidth();
        }
        public double GetMaxY() {
            return GetY() + GetHeight();
        }
        public double GetCenterX() {
            return GetX() + GetWidth()/2.0;
        }
        public double GetCenterY() {
            return GetY() + GetHeight()/2.0;
        }
        public Rectangle2D GetFrame() {
            return new Rectangle2D.Double(GetX(), GetY(), GetWidth(), GetHeight());
        }
        /// <summary>
        /// Accepts any two opposite corners. For example, (5,1) and (2,4) are reordered to x 2..5
        /// and y 1..4, which gives SetFrame(2, 1, 3, 3).
        /// </summary>
        public void SetFrameFromDiagonal(double x1, double y1, double x2, double y2) {
            if (x2 < x1) {
                double t = x2;
                x2 = x1;
                x1 = t;
            }
            if (y2 < y1) {
                double t = y2;
                y2 = y1;
                y1 = t;
            }
            SetFrame(x1, y1, x2 - x1, y2 - y1);
        }
        public abstract bool IsEmpty();
        public abstract void SetFrame(double x, double y, double w, double h);
        public abstract Rectangle2D GetBounds2D();
        public bool Intersects(Rectangle2D r) {
            return Intersects(r.GetX(), r.GetY(), r.GetWidth(), r.GetHeight());
        }
        public bool Contains(Point2D p) {
            return Contains(p.GetX(), p.GetY());
        }
        public virtual Rectangle GetBounds() {
            double w = GetWidth();
            double h = GetHeight();
            // A negative size yields an empty default Rectangle instead of a box with negative
            // extent.
            if (w < 0 || h < 0) {
                return new Rectangle();
            }

            var x0 = GetX();
            var y0 = GetY();
            var x1 = x0 + w;
            var y1 = y0 + h;
            // Flooring the min and ceiling the max gives the smallest integer rectangle that
            // covers fractional edges. For example, x 1.5 with width 2 has max 3.5, so the result
            // spans x 1 to 4 with width 3.
            double xMin = Math.Floor(GetX());
            double yMin = Math.Floor(GetY());
            double xMax = Math.Ceiling(x1);
            double yMax = Math.Ceiling(y1);
            return new Rectangle((int) xMin, (int) yMin,
                                 (int) (xMax - xMin), (int) (yMax - yMin));
        }
        public abstract PathIterator GetPathIterator(AffineTransform at);
        public PathIterator GetPathIterator(AffineTransform at, double flatness) {
            // The subclass iterator is wrapped so that curves come out as line segments within
            // flatness.
            return new FlatteningPathIterator(GetPathIterator(at), flatness);
        }
        public abstract bool Contains(double x, double y);
        public abstract bool Intersects(double x, double y, double w, double h);
        public virtual object Clone() {
            // Makes a shallow copy; a subclass with reference fields shares them with the clone
            // unless it overrides this.
            return MemberwiseClone();
        }
    }
}

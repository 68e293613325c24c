/*
 * Holds the eight resolved border-radius lengths of a box, one horizontal and one vertical per
 * corner, and turns them into a rounded-rectangle outline. Of reads the lengths from a
 * ComputedStyle and then calls Clamp so that opposite corners never overlap. Inset derives the
 * radii for a smaller box from the same instance, and Path draws the outline as straight edges
 * joined by cubic Bezier arcs.
 */
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Awt;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Engine.Paint
{
    /// <summary>Resolved border-radius per corner (absolute pixels).</summary>
    public class Corners
    {
        // 4*(SQRT2-1)/3 — circular-arc control point ratio.
        private const float Kappa = 0.5522848f;

        public float topLeftX;

        public float topLeftY;

        public float topRightX;

        public float topRightY;

        public float bottomRightX;

        public float bottomRightY;

        public float bottomLeftX;

        public float bottomLeftY;

        public static Engine.Paint.Corners Of(ComputedStyle style, float width, float height)
        {
            Engine.Paint.Corners corners = new Engine.Paint.Corners();
            // A null style yields an instance with every radius zero, which IsZero reports and
            // Path draws as a plain rectangle.
            if (style == null)
            {
                return corners;
            }
            // Horizontal radii are resolved against the width and vertical radii against the
            // height. Negative results are floored at 0 before clamping.
            corners.topLeftX = JMath.Max(0f, style.Length(baa.bgq.aHB(), width, 0f));
            corners.topLeftY = JMath.Max(0f, style.Length(baa.bgq.aJs(), height, 0f));
            corners.topRightX = JMath.Max(0f, style.Length(baa.bgq.aHb(), width, 0f));
            corners.topRightY = JMath.Max(0f, style.Length(baa.bgq.aJT(), height, 0f));
            corners.bottomRightX = JMath.Max(0f, style.Length(baa.bgq.aHC(), width, 0f));
            corners.bottomRightY = JMath.Max(0f, style.Length(baa.bgq.aJt(), height, 0f));
            corners.bottomLeftX = JMath.Max(0f, style.Length(baa.bgq.aHc(), width, 0f));
            corners.bottomLeftY = JMath.Max(0f, style.Length(baa.bgq.aJU(), height, 0f));
            corners.Clamp(width, height);
            return corners;
        }

        public virtual bool IsZero()
        {
            return topLeftX <= 0f && topLeftY <= 0f && topRightX <= 0f && topRightY <= 0f && bottomRightX <= 0f && bottomRightY <= 0f && bottomLeftX <= 0f && bottomLeftY <= 0f;
        }

        // radius edges (css backgrounds spec): if the horizontal/vertical sum of a
        // corner pair exceeds the side, scale every radius down proportionally.
        public virtual void Clamp(float width, float height)
        {
            float scale = 1f;
            scale = JMath.Min(scale, ScaleFactor(width, topLeftX + topRightX));
            scale = JMath.Min(scale, ScaleFactor(width, bottomLeftX + bottomRightX));
            scale = JMath.Min(scale, ScaleFactor(height, topLeftY + bottomLeftY));
            scale = JMath.Min(scale, ScaleFactor(height, topRightY + bottomRightY));
            if (scale < 1f)
            {
                topLeftX *= scale;
                topRightX *= scale;
                bottomRightX *= scale;
                bottomLeftX *= scale;
                topLeftY *= scale;
                topRightY *= scale;
                bottomRightY *= scale;
                bottomLeftY *= scale;
            }
        }

        private static float ScaleFactor(float available, float sum)
        {
            // A zero or negative sum cannot overflow its side, so it leaves the scale at 1.
            if (!(sum <= 0f))
            {
                return JMath.Min(1f, available / sum);
            }
            return 1f;
        }

        /// <summary>
        /// Each radius shrinks by the inset of the side it runs along and is floored at 0. For
        /// example, topLeftX 10 with left 4 gives 6. The result is a new instance, and this one is
        /// unchanged.
        /// </summary>
        public virtual Engine.Paint.Corners Inset(float top, float right, float bottom, float left)
        {
            return new Engine.Paint.Corners
            {
                topLeftX = JMath.Max(0f, topLeftX - left), 
                topLeftY = JMath.Max(0f, topLeftY - top), 
                topRightX = JMath.Max(0f, topRightX - right), 
                topRightY = JMath.Max(0f, topRightY - top), 
                bottomRightX = JMath.Max(0f, bottomRightX - right), 
                bottomRightY = JMath.Max(0f, bottomRightY - bottom), 
                bottomLeftX = JMath.Max(0f, bottomLeftX - left), 
                bottomLeftY = JMath.Max(0f, bottomLeftY - bottom)
            };
        }

        public virtual Path2D.Float Path(Rectangle2D.Float r)
        {
            return Path(r.x, r.y, r.width, r.height);
        }

        // beziers for the rounded corners
        public virtual Path2D.Float Path(float x, float y, float w, float h)
        {
            Path2D.Float path = new Path2D.Float();
            // With no positive area there is nothing to round, so a rectangle with its size
            // floored at 0 is returned instead.
            if (w <= 0f || h <= 0f)
            {
                path.Append(new Rectangle2D.Float(x, y, JMath.Max(0f, w), JMath.Max(0f, h)), false);
                return path;
            }
            float tlx = topLeftX;
            float tly = topLeftY;
            float trx = topRightX;
            float tr_y = topRightY;
            float brx = bottomRightX;
            float bry = bottomRightY;
            float blx = bottomLeftX;
            float bly = bottomLeftY;
            // This equals 1 - Kappa. It places each control point Kappa times the radius away from
            // its arc endpoint, toward the corner. For trx = tr_y = 10 on a box at 0,0 with width
            // 100, the curve runs from (90,0) via (95.52,0) and (100,4.48) to (100,10).
            float handle = 0.44771522f;
            path.MoveTo(x + tlx, y);
            path.LineTo(x + w - trx, y);
            // A corner with both radii zero gets no curve, because the two adjoining lines already
            // meet at the corner point.
            if (trx > 0f || tr_y > 0f)
            {
                path.CurveTo(x + w - trx * handle, y, x + w, y + tr_y * handle, x + w, y + tr_y);
            }
            path.LineTo(x + w, y + h - bry);
            if (brx > 0f || bry > 0f)
            {
                path.CurveTo(x + w, y + h - bry * handle, x + w - brx * handle, y + h, x + w - brx, y + h);
            }
            path.LineTo(x + blx, y + h);
            if (blx > 0f || bly > 0f)
            {
                path.CurveTo(x + blx * handle, y + h, x, y + h - bly * handle, x, y + h - bly);
            }
            path.LineTo(x, y + tly);
            if (tlx > 0f || tly > 0f)
            {
                path.CurveTo(x, y + tly * handle, x + tlx * handle, y, x + tlx, y);
            }
            // Closing the path joins the left edge back to the starting point just after the
            // top-left arc.
            path.ClosePath();
            return path;
        }
    }
}

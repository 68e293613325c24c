/*
 * Describes a two-colour linear gradient between two points, either clamped or repeating, and
 * renders it through a paint context. The context turns the gradient into how far the parameter t
 * moves per device pixel in x and y, and precomputes a table of interpolated colours at 1/256
 * steps. It then fills each raster by stepping t across rows and columns and looking colours up.
 * Non-cyclic gradients clamp to the end colours outside [0, 1], and cyclic ones run start to end
 * and back over each period of 2.
 */
using System;

namespace RallaLix.Awt
{
    public class GradientPaint : global::RallaLix.Awt.Paint, global::RallaLix.Awt.Transparency
    {
        /// <summary>
        /// GetPoint1 and GetPoint2 return fresh copies, so changing a returned point leaves the
        /// paint unchanged.
        /// </summary>
        private readonly global::RallaLix.Awt.Point2D.Float point1;
        private readonly global::RallaLix.Awt.Point2D.Float point2;
        private readonly global::RallaLix.Awt.Color color1;
        private readonly global::RallaLix.Awt.Color color2;
        private readonly bool cyclic;
        public GradientPaint(float x1, float y1, global::RallaLix.Awt.Color color1, float x2, float y2, global::RallaLix.Awt.Color color2) : this(x1, y1, color1, x2, y2, color2, false)
        {
        }
        public GradientPaint(float x1, float y1, global::RallaLix.Awt.Color color1, float x2, float y2, global::RallaLix.Awt.Color color2, bool cyclic)
        {
            // Null colours throw NullReferenceException with a message-table text before anything
            // is stored.
            if (color1 == null || color2 == null)
            {
                throw new global::System.NullReferenceException(global::ja.Messages.Jg());
            }
            point1 = new global::RallaLix.Awt.Point2D.Float(x1, y1);
            point2 = new global::RallaLix.Awt.Point2D.Float(x2, y2);
            this.color1 = color1;
            this.color2 = color2;
            this.cyclic = cyclic;
        }
        public global::RallaLix.Awt.Point2D GetPoint1()
        {
            return new global::RallaLix.Awt.Point2D.Float(point1.x, point1.y);
        }
        public global::RallaLix.Awt.Point2D GetPoint2()
        {
            return new global::RallaLix.Awt.Point2D.Float(point2.x, point2.y);
        }
        public global::RallaLix.Awt.Color GetColor1()
        {
            return color1;
        }
        public global::RallaLix.Awt.Color GetColor2()
        {
            return color2;
        }
        public bool IsCyclic()
        {
            return cyclic;
        }
        /// <summary>
        /// The bitwise AND is 255 only when both alphas are 255, so any translucent end gives 3 and
        /// otherwise the result is 1.
        /// </summary>
        public int GetTransparency()
        {
            if ((color1.GetAlpha() & color2.GetAlpha()) != 255)
            {
                return 3;
            }
            return 1;
        }
        /// <summary>
        /// Builds a new context from this paint and the user-to-device transform.
        /// </summary>
        public global::RallaLix.Awt.PaintContext CreateContext(global::RallaLix.Awt.ColorModel cm, global::RallaLix.Awt.Rectangle deviceBounds, global::RallaLix.Awt.Rectangle2D userBounds, global::RallaLix.Awt.AffineTransform xform, global::RallaLix.Awt.RenderingHints hints)
        {
            return new GradientPaint.GradientContext(this, xform);
        }
        /// <summary>
        /// All geometry and colours are computed at construction and stay read-only afterwards, so
        /// GetRaster can be called any number of times.
        /// </summary>
        private sealed class GradientContext : global::RallaLix.Awt.PaintContext
        {
            private readonly double originX;
            private readonly double originY;
            private readonly double stepX;
            private readonly double stepY;
            private readonly bool cyclic;
            private readonly int[] colors;
            public GradientContext(global::RallaLix.Awt.GradientPaint paint, global::RallaLix.Awt.AffineTransform transform)
            {
                global::RallaLix.Awt.Point2D start = paint.point1;
                global::RallaLix.Awt.Point2D end = paint.point2;
                global::RallaLix.Awt.Color startColor = paint.color1;
                global::RallaLix.Awt.Color endColor = paint.color2;
                // Unit steps along device x and y are mapped back to user space with the inverse's
                // delta transform (no translation), giving the user-space vector that one pixel
                // covers.
                global::RallaLix.Awt.Point2D unitX = new global::RallaLix.Awt.Point2D.Double(1.0, 0.0);
                global::RallaLix.Awt.Point2D unitY = new global::RallaLix.Awt.Point2D.Double(0.0, 1.0);
                try
                {
                    global::RallaLix.Awt.AffineTransform inverse = transform.CreateInverse();
                    inverse.DeltaTransform(unitX, unitX);
                    inverse.DeltaTransform(unitY, unitY);
                }
                catch (global::RallaLix.Awt.NoninvertibleTransformException)
                {
                    // A non-invertible transform zeroes both vectors, so both steps become 0 and t
                    // is constant.
                    unitX.SetLocation(0.0, 0.0);
                    unitY.SetLocation(0.0, 0.0);
                }
                double dx = end.GetX() - start.GetX();
                double dy = end.GetY() - start.GetY();
                // Projecting a vector onto the gradient axis and dividing by the squared length
                // gives its change in t. With start (0,0), end (100,0) and the identity transform,
                // stepX = 100 / 10000 = 0.01 and stepY = 0.
                double lengthSquared = dx * dx + dy * dy;
                // Coincident points give zero steps instead of a division by zero.
                if (lengthSquared <= global::System.Double.Epsilon)
                {
                    stepX = stepY = 0.0;
                }
                else
                {
                    double xStep = (unitX.GetX() * dx + unitX.GetY() * dy) / lengthSquared;
                    double yStep = (unitY.GetX() * dx + unitY.GetY() * dy) / lengthSquared;
                    if (paint.cyclic)
                    {
                        // Cyclic steps are reduced modulo the period of 2 that GetRaster also
                        // wraps t by.
                        xStep %= 2.0;
                        yStep %= 2.0;
                    }
                    else if (xStep < 0.0)
                    {
                        // When t would fall as device x grows, the endpoints and colours are
                        // swapped and both steps negated, so t rises left to right. Each pixel
                        // then gets the same colour, with t measured from the other end.
                        global::RallaLix.Awt.Point2D tempPoint = end;
                        end = start;
                        start = tempPoint;
                        global::RallaLix.Awt.Color tempColor = endColor;
                        endColor = startColor;
                        startColor = tempColor;
                        xStep = -xStep;
                        yStep = -yStep;
                    }
                    stepX = xStep;
                    stepY = yStep;
                }
                // The start point mapped to device space is the origin that GetRaster measures
                // pixel offsets from.
                global::RallaLix.Awt.Point2D origin = transform.Transform(start, null);
                originX = origin.GetX();
                originY = origin.GetY();
                cyclic = paint.cyclic;
                int startRgb = startColor.GetRGB();
                int endRgb = endColor.GetRGB();
                int startA = (startRgb >> 24) & 0xff;
                int startR = (startRgb >> 16) & 0xff;
                int startG = (startRgb >> 8) & 0xff;
                int startB = startRgb & 0xff;
                int deltaA = ((endRgb >> 24) & 0xff) - startA;
                int deltaR = ((endRgb >> 16) & 0xff) - startR;
                int deltaG = ((endRgb >> 8) & 0xff) - startG;
                int deltaB = (endRgb & 0xff) - startB;
                // The 257 entries cover t from 0 to 1 in steps of 1/256. Cyclic tables add a
                // mirrored half so that indices 256 to 512 fade back to the start colour.
                colors = new int[cyclic ? 513 : 257];
                for (int index = 0; index <= 256; index++)
                {
                    float fraction = index / 256.0f;
                    // Each channel is interpolated and truncated separately. Halfway (index 128)
                    // from red 0 to red 255 gives (int)127.5 = 127.
                    int argb = ((int) (startA + deltaA * fraction) << 24) | ((int) (startR + deltaR * fraction) << 16) | ((int) (startG + deltaG * fraction) << 8) | (int) (startB + deltaB * fraction);
                    colors[index] = argb;
                    if (cyclic)
                    {
                        // Index 512 - i gets the colour of index i, so index 512 equals the start
                        // colour.
                        colors[512 - index] = argb;
                    }
                }
            }
            public void Dispose()
            {
            }
            public global::RallaLix.Awt.ColorModel GetColorModel()
            {
                return global::RallaLix.Awt.ColorModel.GetRGBdefault();
            }
            public global::RallaLix.Awt.Raster GetRaster(int x, int y, int w, int h)
            {
                global::RallaLix.Awt.WritableRaster raster = GetColorModel().CreateCompatibleWritableRaster(w, h);
                int[] pixels = new int[w * h];
                // t for the raster's top-left pixel, found by projecting its offset from the
                // device origin. After that, each column adds stepX and each row adds stepY.
                double rowStart = (x - originX) * stepX + (y - originY) * stepY;
                int index = 0;
                for (int row = 0; row < h; row++)
                {
                    double position = rowStart;
                    for (int column = 0; column < w; column++)
                    {
                        double t = position;
                        int argb;
                        if (cyclic)
                        {
                            // Wraps t into [0, 2), negative values included. The Min keeps the
                            // index at 512 or below if t * 256 rounds up to 512.
                            t %= 2.0;
                            if (t < 0.0)
                            {
                                t += 2.0;
                            }
                            argb = colors[global::System.Math.Min(512, (int) (t * 256.0))];
                        }
                        else
                        {
                            // Non-cyclic t clamps to the end colours. With stepX 0.01, t = 0.5
                            // picks index 128.
                            argb = t <= 0.0 ? colors[0] : t >= 1.0 ? colors[256] : colors[(int) (t * 256.0)];
                        }
                        pixels[index++] = argb;
                        position += stepX;
                    }
                    rowStart += stepY;
                }
                // This raster has no linked image, so the pixels stay in its buffer.
                raster.SetDataElements(0, 0, w, h, pixels);
                return raster;
            }
        }
    }
}

/*
 * Evaluates one coordinate of a quadratic or cubic Bezier curve at a parameter t, and finds the t
 * values strictly between 0 and 1 where that coordinate's derivative is zero. Callers evaluate x
 * and y separately and combine these interior turning points with the curve's end points to get
 * tight bounds.
 */
namespace Adapters {
    using System;

    internal static class BezierMath {
        public static double QuadraticPoint(double start, double control, double end, double t) {
            // Bernstein form: for start 0, control 2, end 0 at t 0.5 this gives 0.25·0 +
            // 2·0.5·0.5·2 + 0.25·0 = 1.
            double vv = 1 - t;
            return (vv * vv * start + 2 * vv * t * control + t * t * end);
        }
        public static double CubicPoint(double start, double control1, double control2, double end, double t) {
            double ww = 1 - t;
            return (ww * ww * ww * start + 3 * ww * ww * t * control1 +
                    3 * ww * t * t * control2 + t * t * t * end);
        }
        public static System.Collections.Generic.IEnumerable<double> QuadraticExtrema(double start, double control, double end) {
            // The derivative is zero at t = (start − control)/d; when d is zero the derivative is
            // constant, so there is no interior extremum.
            double d = start - 2 * control + end;
            if (d == 0)
                yield break;
            double root = (start - control) / d;
            // The end points t = 0 and t = 1 are left to the caller, which adds them directly.
            if (root > 0 && root < 1)
                yield return root;
        }
        public static System.Collections.Generic.IEnumerable<double> CubicExtrema(double start, double control1, double control2, double end) {
            // d, d2 and d3 are the coefficients a, b, c of the derivative divided by 3, written as
            // a·t² + b·t + c.
            double d = (3 * control1) - start - (3 * control2) + end;
            double d2 = 2 * (start - (2 * control1) + control2);
            double d3 = control1 - start;
            // A near-zero leading coefficient turns the equation into a linear one with the single
            // root −d3/d2.
            if (Math.Abs(d) < 1e-12) {
                if (d2 != 0) {
                    double root = -d3 / d2;
                    if (root > 0 && root < 1)
                        yield return root;
                }
                yield break;
            }
            double disc = (d2 * d2) - 4 * d * d3;
            if (disc < 0)
                yield break;
            double sq = Math.Sqrt(disc);
            double d5 = (-d2 + sq) / (2 * d);
            double d6 = (-d2 - sq) / (2 * d);
            if (d5 > 0 && d5 < 1)
                yield return d5;
            // A double root is yielded only once.
            if (d6 > 0 && d6 < 1 && d6 != d5)
                yield return d6;
        }
    }
}

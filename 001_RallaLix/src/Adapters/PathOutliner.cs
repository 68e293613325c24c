using System;
using System.Collections.Generic;
using System.Linq;
using RallaLix.Awt;
using SkiaSharp;

#pragma warning disable CA1416
namespace Adapters {
    /// <summary>
    /// Rebuilds a text or shape outline so that its points and curve pieces come back onto the
    /// original segment coordinates. Snap distances below are absolute, in the path's own units.
    /// </summary>
    internal static class PathOutliner {
        // finding the proper edge to use is a sensitive process, so this is kind of arbitrary
        // due to differences in flattening and arclength-calculation approaches
        private const double SnapTolerance = 0.002d;

        // Loads an AWT shape into a list of segments
        internal static List<BezierSegment> GetSegments(Shape shape) {
            // Expects a path iterator that yields kinds 0–3 for move, line, quad and cubic, with
            // any other kind treated as close. Segments are in the shape's untransformed
            // coordinates.
            var segments = new List<BezierSegment>();
            // Create an iterator for the shape that specifies no affine transformation
            var coords = new double[6];
            double startX = 0d;
            double startY = 0d;
            double currentX = 0d;
            double currentY = 0d;
            var iterator = shape.GetPathIterator(null);
            while (!iterator.IsDone()) {
                switch (iterator.CurrentSegment(coords)) {
                    case 0: {
                        // move to
                        startX = currentX = coords[0];
                        startY = currentY = coords[1];
                        break;
                    }
                    case 1: {
                        // line to
                        segments.Add(new BezierSegment(new[] { currentX, coords[0] }, new[] { currentY, coords[1] }));
                        currentX = coords[0];
                        currentY = coords[1];
                        break;
                    }
                    case 2: {
                        // quadratic curve
                        segments.Add(new BezierSegment(new[] { currentX, coords[0], coords[2] }, new[] { currentY, coords[1], coords[3] }));
                        currentX = coords[2];
                        currentY = coords[3];
                        break;
                    }
                    case 3: {
                        // cubic curve
                        segments.Add(new BezierSegment(new[] { currentX, coords[0], coords[2], coords[4] }, new[] { currentY, coords[1], coords[3], coords[5] }));
                        currentX = coords[4];
                        currentY = coords[5];
                        break;
                    }
                    default: {
                        // close
                        if (currentX != startX || currentY != startY) {
                            segments.Add(new BezierSegment(new[] { currentX, startX }, new[] { currentY, startY }));
                        }

                        currentX = startX;
                        currentY = startY;
                        break;
                    }
                }

                iterator.Next();
            }

            return segments;
        }

        // Given the outline of a text, flatten it into overlapping polygons, and then reassemble those polygons
        // into a new outline that fits inside the original one
        public static Path2D.Double Outline(SKPath path, List<BezierSegment> originalSegments) {
            // collect the polygons from the path
            var ranker = new ContourRanker();
            var contours = SplitContours(path);
            // match segments to the original segments if applicable
            // WHY DOESN'T SKIA CONVERT FLOATS TO DOUBLES
            foreach (var contour in contours) {
                SnapToOriginal(contour, originalSegments);
            }

            // then remove any empty polygons
            contours.RemoveAll(candidate => candidate.Edges.Count == 0);

            // sample every contour into a polygon
            ranker.Samples = contours.Select(SampleContour).ToList();
            // find the direction of each polygon - clockwise i.e. shapes vs counter-clockwise i.e. holes
            // and reverse those whose direction doesn't match how deeply they are nested
            for (var i = 0; i < contours.Count; i++) {
                // point just inside the polygon
                var (pointX, pointY) = InteriorPoint(ranker.Samples[i]);
                var containing = 0;
                for (var j = 0; j < contours.Count; j++) {
                    if (j == i) continue;
                    if (ContainsPoint(ranker.Samples[j], pointX, pointY)) containing++;
                }

                var isHole = containing % 2 == 1;
                var area = SignedArea(ranker.Samples[i]);
                // Odd nesting means a hole. Holes must end up with positive signed area and shapes
                // with negative, so any contour with the wrong sign is reversed. A contour with
                // zero area is never reversed.
                if (isHole && area < 0 || !isHole && area > 0) {
                    ReverseContour(contours[i]);
                }

                // Rotation and seams come after any reversal, because both depend on the final
                // edge direction and on the corner flags.
                RotateToTop(contours[i]);
                InsertSeams(contours[i]);
            }

            // Rebuild source polygon into shapes and holes, ordered by their greatest y
            var ordered = contours.Select(ranker.CreateSortKey).OrderBy(key => key.Item2).ThenBy(key => key.Item3).Select(key => key.Item1);
            // finally, replace the original polygon with the new polygon
            var result = new Path2D.Double(1); // non-zero winding rule
            foreach (var contour in ordered) {
                result.MoveTo(contour.StartX, contour.StartY);
                for (var k = 0; k < contour.Edges.Count; k++) {
                    var edge = contour.Edges[k];
                    var isLast = k == contour.Edges.Count - 1;
                    if (edge.IsLine) {
                        // The last line only returns to the contour start, which ClosePath draws
                        // anyway. A zero-length last line is a seam marker and is still emitted.
                        if (isLast && !edge.IsZeroLength) continue;
                        result.LineTo(edge.Xs[1], edge.Ys[1]);
                        continue;
                    }

                    switch (edge.Xs.Length) {
                        case 3:
                            result.QuadTo(edge.Xs[1], edge.Ys[1], edge.Xs[2], edge.Ys[2]);
                            break;
                        default:
                            result.CurveTo(edge.Xs[1], edge.Ys[1], edge.Xs[2], edge.Ys[2], edge.Xs[3], edge.Ys[3]);
                            break;
                    }
                }

                result.ClosePath();
            }

            return result;
        }

        private static List<Contour> SplitContours(SKPath path) {
            var contours = new List<Contour>();
            double currentY, startY, currentX, startX;
            Contour current = null;
            currentY = startY = currentX = startX = 0;
            using var iterator = path.CreateRawIterator();
            // split path into straight lines and curves with subpath markers
            var points = new SKPoint[4];
            for (var verb = iterator.Next(points); verb != SKPathVerb.Done; verb = iterator.Next(points)) {
                switch (verb) {
                    case SKPathVerb.Move: {
                        FinishContour();
                        current = new Contour();
                        startX = currentX = points[0].X;
                        startY = currentY = points[0].Y;
                        break;
                    }
                    case SKPathVerb.Line: {
                        current.Edges.Add(new PathEdge(new double[] { currentX, points[1].X }, new double[] { currentY, points[1].Y }));
                        currentX = points[1].X;
                        currentY = points[1].Y;
                        break;
                    }
                    case SKPathVerb.Quad: {
                        current.Edges.Add(new PathEdge(new double[] { currentX, points[1].X, points[2].X }, new double[] { currentY, points[1].Y, points[2].Y }));
                        currentX = points[2].X;
                        currentY = points[2].Y;
                        break;
                    }
                    case SKPathVerb.Conic: {
                        // A conic with power 2 gives up to 4 quads. The array holds 1 + 2*n points
                        // that share their ends, so each pair (q, q+1) is one quad's control point
                        // and end point.
                        var quads = SKPath.ConvertConicToQuads(points[0], points[1], points[2], iterator.ConicWeight(), 2);
                        for (var q = 1; q + 1 < quads.Length; q += 2) {
                            current.Edges.Add(new PathEdge(new double[] { currentX, quads[q].X, quads[q + 1].X }, new double[] { currentY, quads[q].Y, quads[q + 1].Y }));
                            currentX = quads[q + 1].X;
                            currentY = quads[q + 1].Y;
                        }

                        break;
                    }
                    case SKPathVerb.Cubic: {
                        current.Edges.Add(new PathEdge(new double[] { currentX, points[1].X, points[2].X, points[3].X }, new double[] { currentY, points[1].Y, points[2].Y, points[3].Y }));
                        currentX = points[3].X;
                        currentY = points[3].Y;
                        break;
                    }
                    case SKPathVerb.Close: {
                        FinishContour();
                        break;
                    }
                }
            }

            // finish last path
            FinishContour();
            foreach (var contour in contours) {
                // Line edges of exactly zero length are dropped here, so that zero-length lines
                // later in the pipeline only come from InsertSeams.
                contour.Edges.RemoveAll(edge => edge.IsLine && edge.Xs[0] == edge.Xs[1] && edge.Ys[0] == edge.Ys[1]);
            }

            return contours;

            // close the current subpath if necessary and add it to the list
            void FinishContour() {
                // Empty subpaths, such as a Move followed straight by another Move or Close, are
                // discarded. An open subpath gets a closing line back to its start.
                if (current != null && current.Edges.Count > 0) {
                    if (currentX != startX || currentY != startY) {
                        current.Edges.Add(new PathEdge(new[] { currentX, startX }, new[] { currentY, startY }));
                    }

                    contours.Add(current);
                }

                current = null;
                // After a close, the pen returns to the subpath start, which is why current is
                // reset to the start and not cleared.
                currentX = startX;
                currentY = startY;
            }
        }

        // assign preexisting coordinate data if point or edge hits
        private static void SnapToOriginal(Contour contour, List<BezierSegment> originals) {
            if (originals == null || originals.Count == 0) return;
            var count = contour.Edges.Count;
            var xs = new double[count];
            var ys = new double[count];
            for (var i = 0; i < count; i++) {
                (xs[i], ys[i], var inside) = SnapEndpoint(contour.Edges[i].Xs[0], contour.Edges[i].Ys[0], originals);
                contour.Edges[i].IsInside = inside;
            }

            for (var i = 0; i < count; i++) {
                var edge = contour.Edges[i];
                // The modulo wraps the last edge's end to the first edge's start. This relies on
                // SplitContours closing every contour.
                var next = (i + 1) % count;
                var startX = xs[i];
                var startY = ys[i];
                var endX = xs[next];
                var endY = ys[next];
                if (edge.IsLine) {
                    edge.Xs = [startX, endX];
                    edge.Ys = [startY, endY];
                    continue;
                }

                var original = FindMatchingSegment(edge, originals, startX, startY, endX, endY, out var startTime, out var endTime);
                if (original != null) {
                    // Replaces the flattened curve with the exact piece of the original between
                    // the two matched parameters. The end points are then forced onto the snapped
                    // ends, because ClosestParameter only approximates them.
                    var (newXs, newYs) = original.Subdivide(startTime, endTime);
                    newXs[0] = startX;
                    newYs[0] = startY;
                    newXs[newXs.Length - 1] = endX;
                    newYs[newYs.Length - 1] = endY;
                    edge.Xs = newXs;
                    edge.Ys = newYs;
                    continue;
                }

                edge.Xs[0] = startX;
                edge.Ys[0] = startY;
                edge.Xs[edge.Xs.Length - 1] = endX;
                edge.Ys[edge.Ys.Length - 1] = endY;
                for (var k = 1; k < edge.Xs.Length - 1; k++) {
                    (edge.Xs[k], edge.Ys[k]) = SnapControlPoint(edge.Xs[k], edge.Ys[k], originals);
                }
            }
        }

        // Snap a control point to a nearby control point of an original segment
        private static (double, double) SnapControlPoint(double x, double y, List<BezierSegment> originals) {
            foreach (var original in originals) {
                for (var i = 0; i < original.Xs.Length; i++) {
                    if (Math.Abs(original.Xs[i] - x) < 0.002 && Math.Abs(original.Ys[i] - y) < 0.002) {
                        return (original.Xs[i], original.Ys[i]);
                    }
                }
            }

            return (x, y);
        }

        private static (double, double, bool) SnapEndpoint(double x, double y, List<BezierSegment> originals) {
            foreach (var original in originals) {
                // Index 0 and the last index are the segment's end points. For a line both give
                // the same two points.
                foreach (var index in new[] { 0, original.Xs.Length - 1 }) {
                    if (Math.Abs(original.Xs[index] - x) < 0.002 && Math.Abs(original.Ys[index] - y) < 0.002) {
                        // A hit on an original endpoint is not flagged as a corner, so no seam is
                        // inserted for it.
                        return (original.Xs[index], original.Ys[index], false); // strict original endpoint
                    }
                }
            }

            // Find all curves within 0.002 tolerance
            var nearby = new List<(BezierSegment, double)>();
            foreach (var original in originals) {
                var (time, distance) = original.ClosestParameter(x, y);
                if (distance < 0.002) nearby.Add((original, time));
            }

            // Check for intersections between nearby curves (corner points)
            for (var i = 0; i < nearby.Count; i++) {
                for (var j = i + 1; j < nearby.Count; j++) {
                    // Two nearby curves that meet within tolerance of the point mark a corner.
                    // Only the first such pair found is used.
                    if (TryIntersect(nearby[i].Item1, nearby[i].Item2, nearby[j].Item1, nearby[j].Item2, out var cornerX, out var cornerY) && Math.Abs(cornerX - x) < 0.002 && Math.Abs(cornerY - y) < 0.002) {
                        return (cornerX, cornerY, true);
                    }
                }
            }

            // Fallback: snap onto the first nearby curve
            if (nearby.Count > 0) {
                // With no corner, the point is projected onto the first curve in the original list
                // order, not onto the closest one.
                var (snappedX, snappedY) = nearby[0].Item1.PointAt(nearby[0].Item2);
                return (snappedX, snappedY, false);
            }

            return (x, y, false);
        }

        // Find point where curves intersect using Newton's method
        private static bool TryIntersect(BezierSegment first, double firstTime, BezierSegment second, double secondTime, out double x, out double y) {
            for (var iteration = 0; iteration < 50; iteration++) {
                var (x1, y1) = first.PointAt(firstTime);
                var (x2, y2) = second.PointAt(secondTime);
                var dx = x1 - x2;
                var dy = y1 - y2;
                // The loop stops once the two curves agree to within 1e-13 in each axis. If 50
                // iterations run out, the last estimate is still returned as an intersection.
                if (Math.Abs(dx) < 1e-13 && Math.Abs(dy) < 1e-13) break;
                // Jacobian
                var (tx1, ty1) = first.TangentAt(firstTime);
                var (tx2, ty2) = second.TangentAt(secondTime);
                // Solve 2x2 system: [tx1 -tx2; ty1 -ty2] * [dt; dv] = [-dx; -dy]
                var det = tx1 * -ty2 - -tx2 * ty1;
                // Parallel tangents make the Newton system singular, so no intersection is
                // reported.
                if (Math.Abs(det) < 1e-15) {
                    x = y = 0;
                    return false;
                }

                var stepFirst = (-dx * -ty2 - -tx2 * -dy) / det;
                var stepSecond = (tx1 * -dy - -dx * ty1) / det;
                firstTime += stepFirst;
                secondTime += stepSecond;
                // reject anything that gets far outside [0,1] (it's trash)
                if (firstTime < -0.01 || firstTime > 1.01 || secondTime < -0.01 || secondTime > 1.01) {
                    x = y = 0;
                    return false;
                }
            }

            (x, y) = first.PointAt(firstTime);
            return true;
        }

        // Find the original segment that a curved edge was cut from, and the parameters of its ends on it
        private static BezierSegment FindMatchingSegment(PathEdge edge, List<BezierSegment> originals, double startX, double startY, double endX, double endY, out double startTime, out double endTime) {
            startTime = 0;
            endTime = 0;
            BezierSegment best = null;
            var bestScore = double.MaxValue;
            // both ends and the middle of the edge must lie on the original segment
            foreach (var original in originals) {
                // Only segments of the same degree qualify, because the edge takes over the
                // subdivided control points as they are.
                if (original.Degree != edge.Xs.Length - 1) continue;
                var (fromTime, fromDistance) = original.ClosestParameter(startX, startY);
                var (toTime, toDistance) = original.ClosestParameter(endX, endY);
                // Both ends must lie within 0.002 and at distinct parameters. Ends at the same
                // parameter would give a degenerate piece.
                if (fromDistance > 0.002 || toDistance > 0.002 || Math.Abs(fromTime - toTime) < 1e-9) continue;
                var (midX, midY) = new BezierSegment(edge.Xs, edge.Ys).PointAt(0.5);
                var (midTime, midDistance) = original.ClosestParameter(midX, midY);
                // The midpoint tolerance is looser (0.05) because the midpoint comes from the
                // unsnapped curve. The midpoint's parameter must also lie between the two end
                // parameters, which rules out matching the wrong span on a looping segment.
                if (midDistance > 0.05 || midTime < Math.Min(fromTime, toTime) - 1e-6 || midTime > Math.Max(fromTime, toTime) + 1e-6) continue;
                var score = fromDistance + toDistance + midDistance;
                // The negated comparison also skips a NaN score.
                if (!(score < bestScore)) continue;
                bestScore = score;
                best = original;
                startTime = fromTime;
                endTime = toTime;
            }

            return best;
        }

        // Build a polygon from a contour
        private static List<(double, double)> SampleContour(Contour contour) {
            var points = new List<(double, double)>();
            // lines contribute their start point, curves 16 points along the curve
            foreach (var edge in contour.Edges) {
                if (edge.IsLine) {
                    points.Add((edge.Xs[0], edge.Ys[0]));
                    continue;
                }

                var curve = new BezierSegment(edge.Xs, edge.Ys);
                // sample 16 points along the curve using De Casteljau's algorithm
                for (var i = 0; i < 16; i++) points.Add(curve.PointAt(i / 16d));
            }

            return points;
        }

        // calculate polygon direction (positive for clockwise/shape, negative for counter-clockwise/hole)
        private static double SignedArea(List<(double, double)> p) {
            var sum = 0d;
            for (var i = 0; i < p.Count; i++) {
                var (x1, y1) = p[i];
                var (x2, y2) = p[(i + 1) % p.Count];
                sum += x1 * y2 - x2 * y1;
            }

            return sum / 2.0;
        }

        // point just inside the polygon next to its first edge
        private static (double, double) InteriorPoint(List<(double, double)> p) {
            var (x1, y1) = p[0];
            // 1 % Count makes a single-point polygon use the same point twice, so the length is 0
            // and the midpoint is returned.
            var (x2, y2) = p[1 % p.Count];
            // midpoint of first edge
            double midX = (x1 + x2) / 2, midY = (y1 + y2) / 2;
            // direction of first edge
            double dirX = x2 - x1, dirY = y2 - y1;
            double length = Math.Sqrt(dirX * dirX + dirY * dirY);
            if (length == 0) return (midX, midY);
            // step 0.0001 units to the inner side of the edge
            var side = SignedArea(p) > 0 ? 1 : -1;
            double step = 0.0001;
            return (midX - dirY / length * step * side, midY + dirX / length * step * side);
        }

        // point-in-polygon ray casting test
        private static bool ContainsPoint(List<(double, double)> poly, double x, double y) {
            var inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++) {
                var (xi, yi) = poly[i];
                var (xj, yj) = poly[j];
                // This is the even-odd crossing test. Points lying exactly on an edge may be
                // counted either way.
                if (yi > y != yj > y && x < (xj - xi) * (y - yi) / (yj - yi) + xi) inside = !inside;
            }

            return inside;
        }

        // reverse the direction of the contour, keeping each corner flag at its corner
        private static void ReverseContour(Contour contour) {
            var count = contour.Edges.Count;
            var flags = new bool[count];
            // Flag i marks the corner at the end of edge i, which is where edge i+1 starts. After
            // reversal that corner becomes the start of the reversed edge i. Example with 3 edges:
            // flags = [in1, in2, in0]; after Array.Reverse they are [in0, in2, in1], and these
            // match the new starts.
            for (var i = 0; i < count; i++) flags[i] = contour.Edges[(i + 1) % count].IsInside;
            contour.Edges.Reverse();
            Array.Reverse(flags);
            for (var i = 0; i < count; i++) {
                contour.Edges[i] = contour.Edges[i].Reversed();
                contour.Edges[i].IsInside = flags[i];
            }
        }

        // insert a zero-length seam edge before snapped corners
        private static void InsertSeams(Contour contour) {
            int count = contour.Edges.Count;
            var edges = new List<PathEdge>();
            for (var i = 0; i < count; i++) {
                var edge = contour.Edges[i];
                var previous = contour.Edges[(i - 1 + count) % count];
                var isHorizontal = edge.IsLine && edge.Ys[0] == edge.Ys[1];
                // The seam goes before a snapped corner whose incoming edge is a curve and whose
                // own edge is not a horizontal line. It also goes before edge 0 when edge 0 is a
                // curve, because the close wraps around to it. A seam is a line from a point to
                // itself.
                if (edge.IsInside && (i == 0 && !edge.IsLine || !previous.IsLine && !isHorizontal)) edges.Add(new PathEdge(new[] { edge.Xs[0], edge.Xs[0] }, new[] { edge.Ys[0], edge.Ys[0] }));
                edges.Add(edge);
            }

            contour.Edges = edges;
        }

        // start the contour at the topmost edge that heads downwards
        private static void RotateToTop(Contour contour) {
            var top = -1;
            for (var i = 0; i < contour.Edges.Count; i++) {
                var edge = contour.Edges[i];
                // Takes edges that head downward: lines whose end y is greater than the start y,
                // or horizontal first steps whose final point lies lower. Edges that are flat or
                // head upward are skipped.
                if (!(edge.Ys[1] > edge.Ys[0]) && (edge.Ys[1] != edge.Ys[0] || !(edge.Ys[^1] > edge.Ys[0]))) continue;
                if (top < 0 || edge.Ys[0] < contour.Edges[top].Ys[0] || edge.Ys[0] == contour.Edges[top].Ys[0] && edge.Xs[0] < contour.Edges[top].Xs[0]) top = i;
            }

            // With no candidate (top == -1) or with the candidate already first, the order is left
            // as it is.
            if (top <= 0) return;
            var rotated = contour.Edges.Skip(top).Concat(contour.Edges.Take(top)).ToList();
            contour.Edges = rotated;
        }

        // a Bezier curve of any degree given by its control points
        internal sealed class BezierSegment(double[] controlXs, double[] controlYs) {
            public readonly double[] Xs = controlXs;
            public readonly double[] Ys = controlYs;

            // degree of the curve
            public int Degree => Xs.Length - 1;

            // De Casteljau's algorithm
            public (double, double) PointAt(double time) {
                var workX = (double[])Xs.Clone();
                var workY = (double[])Ys.Clone();
                for (var level = workX.Length - 1; level > 0; level--) {
                    for (var i = 0; i < level; i++) {
                        // lerp intermediate points between control points
                        workX[i] += (workX[i + 1] - workX[i]) * time;
                        workY[i] += (workY[i + 1] - workY[i]) * time;
                    }
                }

                return (workX[0], workY[0]);
            }

            // De Casteljau's algorithm on the derivative to account for curve velocity
            public (double, double) TangentAt(double time) {
                var degree = Degree;
                var derivativeX = new double[degree];
                var derivativeY = new double[degree];
                for (var i = 0; i < degree; i++) {
                    // control points of the derivative: n * (P[i+1] - P[i])
                    derivativeX[i] = degree * (Xs[i + 1] - Xs[i]);
                    derivativeY[i] = degree * (Ys[i + 1] - Ys[i]);
                }

                // A line's derivative is constant. Its one-element array is returned directly,
                // without running De Casteljau on it.
                return degree == 1 ? (derivativeX[0], derivativeY[0]) : new BezierSegment(derivativeX, derivativeY).PointAt(time);
            }

            // transform each control point
            public BezierSegment Transform(AffineTransform transform) {
                var xs = new double[Xs.Length];
                var ys = new double[Ys.Length];
                for (var i = 0; i < Xs.Length; i++) {
                    var point = new[] { Xs[i], Ys[i] };
                    transform.Transform(point, 0, point, 0, 1);
                    xs[i] = point[0];
                    ys[i] = point[1];
                }

                return new BezierSegment(xs, ys);
            }

            // Find the parameter of the point on the curve closest to (x, y), and its distance
            public (double, double) ClosestParameter(double x, double y) {
                double minDist = double.MaxValue, bestTime = 0;
                // Coarse scan: sample 64 steps to find the nearest region
                for (var i = 0; i <= 64; i++) {
                    var time = i / 64.0;
                    var (cx, cy) = PointAt(time);
                    var dist2 = (cx - x) * (cx - x) + (cy - y) * (cy - y);
                    if (!(dist2 < minDist)) continue;
                    minDist = dist2;
                    bestTime = time;
                }

                // Newton-Raphson refinement from best coarse guess
                for (var iter = 0; iter < 30; iter++) {
                    var (bx, by) = PointAt(bestTime);
                    var (dx, dy) = TangentAt(bestTime);
                    // Second derivative (finite difference)
                    var eps = 0.0000001;
                    var (bx2, by2) = TangentAt(Math.Min(1.0, bestTime + eps));
                    var ddx = bx2 - dx;
                    var ddy = by2 - dy;
                    // Derivative of squared distance
                    var num = (bx - x) * dx + (by - y) * dy;
                    // Second derivative of squared distance
                    var den = dx * dx + dy * dy + (bx - x) * ddx / eps + (by - y) * ddy / eps;
                    if (Math.Abs(den) < 1e-18) break;
                    // clamp the parameter to [0, 1] to stay on the curve
                    var updated = Math.Clamp(bestTime - num / den, 0.0, 1.0);
                    if (Math.Abs(updated - bestTime) < 1e-15) {
                        bestTime = updated;
                        break;
                    }

                    bestTime = updated;
                }

                var (px, py) = PointAt(bestTime);
                return (bestTime, Math.Sqrt((px - x) * (px - x) + (py - y) * (py - y)));
            }

            // extract the part of the curve between two parameters
            public (double[], double[]) Subdivide(double from, double to) {
                var swap = from > to;
                if (from > to) (from, to) = (to, from);
                var (xs, ys) = Split(Xs, Ys, to, true);
                // After cutting at `to`, the kept piece is reparametrised over [0,1], so `from`
                // maps to from/to. Example: from 0.2 to 0.8 gives relative = 0.25.
                var relative = to <= 0 ? 0.0 : from / to;
                (xs, ys) = Split(xs, ys, relative, false);
                // When the caller passed from > to, the piece is reversed so that it runs from the
                // start point to the end point.
                if (!swap) return (xs, ys);
                Array.Reverse(xs);
                Array.Reverse(ys);

                return (xs, ys);
            }

            private static (double[], double[]) Split(double[] xs, double[] ys, double time, bool keepStart) {
                var count = xs.Length;
                var resultX = new double[count];
                var resultY = new double[count];
                var workX = (double[])xs.Clone();
                var workY = (double[])ys.Clone();
                // Each De Casteljau level yields one control point of the split. Taking the first
                // of each level gives the [0,t] half. Taking the last of each level, working
                // backwards, gives the [t,1] half.
                for (var level = 0; level < count; level++) {
                    if (keepStart) {
                        resultX[level] = workX[0];
                        resultY[level] = workY[0];
                    }
                    else {
                        resultX[count - 1 - level] = workX[count - 1 - level];
                        resultY[count - 1 - level] = workY[count - 1 - level];
                    }
                    // inner loop: interpolate each intermediate level
                    for (var i = 0; i < count - 1 - level; i++) {
                        workX[i] += (workX[i + 1] - workX[i]) * time;
                        workY[i] += (workY[i + 1] - workY[i]) * time;
                    }
                }

                return (resultX, resultY);
            }
        }

        // outline segment
        private sealed class PathEdge(double[] xs, double[] ys) {
            public double[] Xs = xs;
            public double[] Ys = ys;
            public bool IsInside;

            // helpers for reversing and checking for degeneracy
            public bool IsLine => Xs.Length == 2;

            public PathEdge Reversed() => new(Xs.Reverse().ToArray(), Ys.Reverse().ToArray());

            public bool IsZeroLength => IsLine && Xs[0] == Xs[1] && Ys[0] == Ys[1];
        }

        // subpath in an outline path
        private sealed class Contour {
            public List<PathEdge> Edges = [];

            public double StartX => Edges[0].Xs[0];

            public double StartY => Edges[0].Ys[0];
        }

        // temporary helper
        // for the loop where we sort subpaths
        private sealed class ContourRanker {
            public List<List<(double, double)>> Samples;

            /// <summary>
            /// The key is the contour, its largest sampled y, and its index. The index relies on
            /// Samples being built in the same order as the contours after the removal step.
            /// </summary>
            public (Contour, double, int) CreateSortKey(Contour contour, int index) => (contour, Samples[index].Max(p => p.Item2), index);
        }
    }
}
#pragma warning restore CA1416

using RallaLix.Awt;
using Xunit;

namespace RallaLix.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void ConcatenatedTransformAppliesNewestOperationFirst()
        {
            // Each call is appended on the right, so the newest operation applies first. (1,1)
            // scales to (2,3) and then moves to (12,23).
            AffineTransform at = new AffineTransform();
            at.Translate(10, 20);
            at.Scale(2, 3);
            Point2D p = at.Transform(new Point2D.Double(1, 1), null);
            Assert.Equal(12.0, p.GetX(), 9);
            Assert.Equal(23.0, p.GetY(), 9);

            AffineTransform rotate = new AffineTransform();
            rotate.Rotate(System.Math.PI / 2);
            AffineTransform shift = new AffineTransform();
            shift.Translate(5, 0);
            rotate.Concatenate(shift);
            // (0,0) is shifted to (5,0) first, then turned a quarter to (0,5).
            Point2D q = rotate.Transform(new Point2D.Double(0, 0), null);
            Assert.Equal(0.0, q.GetX(), 9);
            Assert.Equal(5.0, q.GetY(), 9);
        }

        [Fact]
        public void InverseUndoesTransformAndSingularThrows()
        {
            AffineTransform at = new AffineTransform();
            at.Translate(3, -4);
            at.Rotate(0.3);
            at.Scale(2, 0.5);
            // Translate, rotate, scale and shear together give a general matrix, so the round trip
            // checks the full inverse.
            at.Shear(0.25, 0);
            Point2D moved = at.Transform(new Point2D.Double(7, 11), null);
            Point2D back = at.CreateInverse().Transform(moved, null);
            Assert.Equal(7.0, back.GetX(), 9);
            Assert.Equal(11.0, back.GetY(), 9);

            AffineTransform flat = new AffineTransform();
            // Scaling y by 0 makes the determinant 0, so no inverse exists.
            flat.Scale(1, 0);
            Assert.Throws<NoninvertibleTransformException>(() => flat.CreateInverse());
        }

        [Fact]
        public void TypeFlagsSeparateRotationFromScale()
        {
            AffineTransform turn = new AffineTransform();
            turn.Translate(4, 4);
            turn.Rotate(System.Math.PI / 2);
            // A quarter turn about a shifted origin is flagged as translation plus quadrant
            // rotation, not as a general rotation.
            Assert.Equal(AffineTransform.TYPE_TRANSLATION | AffineTransform.TYPE_QUADRANT_ROTATION, turn.GetType());

            AffineTransform tilt = new AffineTransform();
            tilt.Rotate(0.3);
            // 0.3 radians is not a multiple of π/2.
            Assert.Equal(AffineTransform.TYPE_GENERAL_ROTATION, tilt.GetType());

            AffineTransform stretch = AffineTransform.GetScaleInstance(2, 3);
            // Unequal x and y factors give general scale rather than uniform scale.
            Assert.Equal(AffineTransform.TYPE_GENERAL_SCALE, stretch.GetType());
            Assert.Equal(AffineTransform.TYPE_IDENTITY, new AffineTransform().GetType());
        }

        [Fact]
        public void RectangleUnionAndIntersection()
        {
            Rectangle2D a = new Rectangle2D.Float(0, 0, 10, 10);
            Rectangle2D b = new Rectangle2D.Double(5, -5, 10, 10);
            Rectangle2D union = a.CreateUnion(b);
            Assert.Equal(new Rectangle2D.Double(0, -5, 15, 15), union);
            Rectangle2D overlap = a.CreateIntersection(b);
            // The overlap spans x from 5 to 10 and y from 0 to 5.
            Assert.Equal(new Rectangle2D.Double(5, 0, 5, 5), overlap);
            Assert.True(a.Intersects(b));
            // Edges that only touch at x = 10 do not count as intersecting.
            Assert.False(a.Intersects(new Rectangle2D.Float(10, 0, 5, 5)));
            Assert.True(new Rectangle(20, 20, 5, 5).CreateIntersection(new Rectangle(0, 0, 5, 5)).IsEmpty());

            // Integer bounds round outward.
            Assert.Equal(new Rectangle(1, 0, 3, 2), new Rectangle2D.Double(1.5, 0.2, 2, 1.5).GetBounds());
        }

        [Fact]
        public void PathIteratesTransformedSegments()
        {
            Path2D.Double path = new Path2D.Double();
            path.MoveTo(1, 1);
            path.LineTo(3, 1);
            // The quad's x reaches 3.5 at its midpoint, (3 + 2·4 + 3)/4, short of its control
            // point at 4. That is why the bounds width is 2.5.
            path.QuadTo(4, 2, 3, 3);
            path.ClosePath();
            // The scale is applied to each coordinate as it is read.
            PathIterator it = path.GetPathIterator(AffineTransform.GetScaleInstance(2, 2));
            double[] c = new double[6];
            Assert.Equal(PathIterator.SEG_MOVETO, it.CurrentSegment(c));
            Assert.Equal(new[] { 2.0, 2.0 }, new[] { c[0], c[1] });
            it.Next();
            Assert.Equal(PathIterator.SEG_LINETO, it.CurrentSegment(c));
            Assert.Equal(new[] { 6.0, 2.0 }, new[] { c[0], c[1] });
            it.Next();
            Assert.Equal(PathIterator.SEG_QUADTO, it.CurrentSegment(c));
            Assert.Equal(new[] { 8.0, 4.0, 6.0, 6.0 }, new[] { c[0], c[1], c[2], c[3] });
            it.Next();
            Assert.Equal(PathIterator.SEG_CLOSE, it.CurrentSegment(c));
            it.Next();
            Assert.True(it.IsDone());
            // The path itself is not changed by the iterator's transform.
            Assert.Equal(new Rectangle2D.Double(1, 1, 2.5, 2), path.GetBounds2D());
        }

        [Fact]
        public void RoundedCornerPathKeepsRadiiThatFitTheSides()
        {
            // The radii fit every side: 80 + 20 on top, 80 + 80 = 160 on the left against a height
            // of 200. So none are scaled down.
            var corners = new RallaLix.Engine.Html.Engine.Paint.Corners { topLeftX = 80, topLeftY = 80, topRightX = 20, topRightY = 20,
                bottomRightX = 20, bottomRightY = 20, bottomLeftX = 80, bottomLeftY = 80 };
            double[] c = new double[6];
            Assert.Equal(PathIterator.SEG_MOVETO, corners.Path(0, 0, 100, 200).GetPathIterator(null).CurrentSegment(c));
            Assert.Equal(new[] { 80.0, 0.0 }, new[] { c[0], c[1] }); // the top-left arc is an 80 circle
        }

        [Fact]
        public void FlatteningKeepsEndpointsAndEmitsOnlyLines()
        {
            GeneralPath curve = new GeneralPath();
            curve.MoveTo(0f, 0f);
            curve.CurveTo(0f, 10f, 10f, 10f, 10f, 0f);
            // Flatness 0.01 splits the cubic into many lines, and the last line must still end at
            // (10,0).
            PathIterator it = new FlatteningPathIterator(curve.GetPathIterator(null), 0.01);
            double[] c = new double[6];
            int lines = 0;
            Assert.Equal(PathIterator.SEG_MOVETO, it.CurrentSegment(c));
            for (it.Next(); !it.IsDone(); it.Next())
            {
                Assert.Equal(PathIterator.SEG_LINETO, it.CurrentSegment(c));
                lines++;
            }
            Assert.True(lines > 4);
            Assert.Equal(10.0, c[0], 9);
            Assert.Equal(0.0, c[1], 9);
        }

        [Fact]
        public void RectangleOutlineIsClosedAndShapesHitTest()
        {
            // The outline is one moveto, four linetos back to the start, and a close: six
            // segments.
            PathIterator it = new Rectangle(2, 3, 4, 5).GetPathIterator(null);
            double[] c = new double[6];
            int count = 0;
            int last = -1;
            for (; !it.IsDone(); it.Next())
            {
                last = it.CurrentSegment(c);
                count++;
            }
            Assert.Equal(6, count);
            Assert.Equal(PathIterator.SEG_CLOSE, last);

            Ellipse2D circle = new Ellipse2D.Float(0, 0, 10, 10);
            Assert.True(circle.Contains(5, 5));
            // The point (0.5,0.5) is inside the bounding box but about 6.36 from the centre (5,5),
            // outside the radius of 5.
            Assert.False(circle.Contains(0.5, 0.5));
            Assert.False(circle.Intersects(0, 0, 1, 1));
            // The square spanning x 4 to 6 and y −1 to 1 crosses the circle's top at (5,0).
            Assert.True(circle.Intersects(4, -1, 2, 2));

            // The line y = 5 crosses the square, while y = 20 passes outside it.
            Assert.True(new Line2D.Float(-5, 5, 15, 5).Intersects(0, 0, 10, 10));
            Assert.False(new Line2D.Float(-5, 20, 15, 20).Intersects(0, 0, 10, 10));
        }
    }
}

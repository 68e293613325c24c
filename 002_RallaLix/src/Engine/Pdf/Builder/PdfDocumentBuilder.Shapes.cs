/*
 * Builds the vector-drawing text for the page being written: rectangles, rings, fully and partly
 * rounded boxes, polygons, lines, AWT-style shapes, clips, gradients, colours, opacity and line
 * width. Each drawing method formats its coordinates with FormatNumber or Util.FormatDouble,
 * appends operator constants from Constants and passes the finished string to currentPage.Print.
 * Shared builder state links the calls. lineWidth drives the half-width position offsets, and
 * textStroke turns DrawShape into a fill of the stroked outline. currentAlpha and the dedupe
 * fields let SetLineColor skip repeated output, and the pending-rect fields let consecutive
 * FillRing calls merge adjacent rectangles already printed. Several methods return early when
 * currentPage is null, while the others print to it unconditionally.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using Color = RallaLix.Engine.Html.Doc.Color;

namespace RallaLix.Engine.Pdf.Builder
{
    public sealed partial class PdfDocumentBuilder : PdfDoc
    {
        /// <summary>
        /// Puts an outer rectangle and, when both inner sizes are positive, an inner rectangle into
        /// one path. Without an inner rectangle the path ends with Constants.n, and the call
        /// becomes a candidate for merging with the next plain rectangle. A non-positive outer
        /// width or height, or no page, prints nothing.
        /// </summary>
        public void FillRing(double ox, double oy, double ow, double oh, double ix, double iy, double iw, double ih, bool adjustPositionToLineWidth)
        {
            if (ow <= 0d || oh <= 0d || currentPage == null)
            {
                return;
            }
            // When requested, both corners shift by half the current line width: lineWidth 2 moves
            // (10, 20) to (11, 21). The sizes do not change.
            double lineOffset = adjustPositionToLineWidth ? (double)lineWidth / 2f : 0f;
            StringBuilder p = new StringBuilder(96);
            p.Append(FormatNumber(ox + lineOffset)).Append(' ').Append(FormatNumber(oy + lineOffset)).Append(' ')
                .Append(FormatNumber(ow)).Append(' ').Append(FormatNumber(oh)).Append(Constants.RE);
            bool ringHasInner = iw > 0d && ih > 0d;
            if (ringHasInner)
            {
                p.Append(FormatNumber(ix + lineOffset)).Append(' ').Append(FormatNumber(iy + lineOffset)).Append(' ')
                    .Append(FormatNumber(iw)).Append(' ').Append(FormatNumber(ih)).Append(Constants.RE);
            }
            else
            {
                p.Append(Constants.n);
            }
            // stream is the page's underlying text buffer, captured so the merge can inspect and
            // truncate what the previous call printed.
            StringBuilder stream = currentPage.stream == null ? null : currentPage.stream.stream;
            // rx, ry, rw and rh hold the outer rectangle actually drawn; they become the merged
            // rectangle when a merge happens and are recorded as the pending rectangle afterwards.
            double rx = ox + lineOffset, ry = oy + lineOffset, rw = ow, rh = oh;
            // Merging needs all of these: no inner rectangle, merging enabled, full opacity, the
            // same buffer object as last time, and a buffer length unchanged since the previous
            // rectangle was printed, so nothing else was printed in between.
            if (!ringHasInner && mergeRectFills && currentAlpha == 255 && stream != null
                    && pendingRectColor == stream && stream.Length() == pendingRectPage && pendingRectPage >= 2)
            {
                // Drops the last two characters of the previous rectangle's printed text before
                // adjacency is checked; this trim stays even when the rectangles turn out not to
                // touch.
                stream.SetLength(pendingRectPage - 2);
                // stackedY: same y and height, and this rectangle starts where the previous one
                // ends along x, within 0.001.
                bool stackedY = JMath.Abs(ry - pendingRectY) < 0.001 && JMath.Abs(rh - pendingRectHeight) < 0.001
                    && JMath.Abs(rx - (pendingRectX + pendingRectWidth)) < 0.001;
                // stackedX: same x and width, and this rectangle starts where the previous one
                // ends along y, within 0.001.
                bool stackedX = JMath.Abs(rx - pendingRectX) < 0.001 && JMath.Abs(rw - pendingRectWidth) < 0.001
                    && JMath.Abs(ry - (pendingRectY + pendingRectHeight)) < 0.001;
                // pendingRectIndex is the stream offset where the previous rect's text began, so truncating
                // there removes it entirely; the bounds check keeps SetLength from growing the
                // stream or taking a negative value.
                if ((stackedY || stackedX) && pendingRectIndex >= 0 && pendingRectIndex <= stream.Length())
                {
                    stream.SetLength(pendingRectIndex);
                    // Example: previous (0, 10, 5, 2) and new (5, 10, 3, 2) are stackedY, so the
                    // width becomes 5 + 3 - 0 = 8 starting at x 0. A stackedX pair extends the
                    // height the same way.
                    if (stackedY)
                    {
                        rw = rx + rw - pendingRectX;
                        rx = pendingRectX;
                    }
                    else
                    {
                        rh = ry + rh - pendingRectY;
                        ry = pendingRectY;
                    }
                    // The combined rectangle replaces this call's own text and is written with
                    // Constants.re rather than Constants.RE.
                    p.SetLength(0);
                    p.Append(FormatNumber(rx)).Append(' ').Append(FormatNumber(ry)).Append(' ').Append(FormatNumber(rw)).Append(' ').Append(FormatNumber(rh)).Append(Constants.re);
                }
            }
            // rectStart is where this call's text will begin, kept so a later merge can cut back
            // to it.
            int rectStart = stream == null ? -1 : stream.Length();
            currentPage.Print(p.ToString());
            // The pending fields are refreshed after every plain rectangle, merged or not, so a
            // third adjacent rectangle can keep extending the combined one.
            if (!ringHasInner && mergeRectFills)
            {
                StringBuilder afterStream = currentPage.stream == null ? null : currentPage.stream.stream;
                pendingRectColor = afterStream;
                pendingRectPage = afterStream == null ? -1 : afterStream.Length();
                // If the buffer object after printing differs from the one captured before (for
                // example it was null), the start offset does not apply to it, and -1 disables the
                // later truncation.
                pendingRectIndex = afterStream == stream ? rectStart : -1;
                pendingRectX = rx;
                pendingRectY = ry;
                pendingRectWidth = rw;
                pendingRectHeight = rh;
            }
        }

        /// <summary>
        /// Prints a rectangle followed by Constants.reW; it paints nothing and has no null-page
        /// check.
        /// </summary>
        public void SetClip(double x, double y, double width, double height)
        {
            StringBuilder p = new StringBuilder();
            p.Append(FormatNumber(x)).Append(Constants.spaceChar);
            p.Append(FormatNumber(y)).Append(Constants.spaceChar);
            p.Append(FormatNumber(width)).Append(Constants.spaceChar);
            p.Append(FormatNumber(height)).Append(Constants.reW);
            currentPage.Print(p.ToString());
        }

        /// <summary>
        /// Routes the shape through DrawShape with clip set, so the path ends with the clip
        /// operators, plus Constants.WSTAR for an even-odd GeneralPath. A null shape is ignored.
        /// </summary>
        public void SetClip(Shape shape)
        {
            if (shape != null)
            {
                DrawShape(shape, false, true, false);
            }
        }

        /// <summary>
        /// Builds a rounded-rectangle path of four straight edges and four cubic corners, then
        /// fills or strokes it. radiusH and radiusV are halved before use, so they act as the full
        /// corner width and height. Example: box (0, 0, 20, 10) with radii 4 and 4 uses radius 2.
        /// It moves to (2, 0), lines to (18, 0), curves to (20, 2), lines to (20, 8), curves to
        /// (18, 10), lines to (2, 10), curves to (0, 8), lines to (0, 2) and curves back to (2, 0).
        /// </summary>
        public void DrawRoundRect(float x, float y, float width, float height, float radiusH, float radiusV, bool fill, bool adjustPositionToLineWidth)
        {
            // An exact 8 by 8 box is replaced by a 4 by 4 box with the same centre: (0, 0, 8, 8)
            // becomes (2, 2, 4, 4).
            if (width == 8f && height == 8f)
            {
                width = 4f;
                height = 4f;
                x += 2f;
                y += 2f;
            }
            if (adjustPositionToLineWidth)
            {
                x += ((float)lineWidth) / 2f;
                y += ((float)lineWidth) / 2f;
            }
            radiusH = radiusH / 2f;
            radiusV = radiusV / 2f;
            // From here x and y track the centre of the current corner's arc, and the path is
            // walked by moving that centre between the four corners.
            x += radiusH;
            y += radiusV;
            // Each corner curve places its control points 0.5522422 times the radius from the
            // arc's end points, along the adjacent edges.
            float bezierH = 0.5522422f * radiusH;
            float bezierV = 0.5522422f * radiusV;
            StringBuilder p = new StringBuilder();
            p.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y - radiusV)).Append(Constants.m);
            // Moves the arc centre across to the far corners, a distance of the width minus both
            // radii.
            x += width - radiusH * 2f;
            p.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y - radiusV)).Append(Constants.l);
            p.Append(FormatNumber(x + bezierH)).Append(' ').Append(FormatNumber(y - radiusV)).Append(' ').Append(FormatNumber(x + radiusH)).Append(' ').Append(FormatNumber(y - bezierV)).Append(' ').Append(FormatNumber(x + radiusH)).Append(' ').Append(FormatNumber(y)).Append(Constants.c);
            y += height - radiusV * 2f;
            p.Append(FormatNumber(x + radiusH)).Append(' ').Append(FormatNumber(y)).Append(Constants.l);
            p.Append(FormatNumber(x + radiusH)).Append(' ').Append(FormatNumber(y + bezierV)).Append(' ').Append(FormatNumber(x + bezierH)).Append(' ').Append(FormatNumber(y + radiusV)).Append(' ').Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y + radiusV)).Append(Constants.c);
            x -= width - radiusH * 2f;
            p.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y + radiusV)).Append(Constants.l);
            p.Append(FormatNumber(x - bezierH)).Append(' ').Append(FormatNumber(y + radiusV)).Append(' ').Append(FormatNumber(x - radiusH)).Append(' ').Append(FormatNumber(y + bezierV)).Append(' ').Append(FormatNumber(x - radiusH)).Append(' ').Append(FormatNumber(y)).Append(Constants.c);
            y -= height - radiusV * 2f;
            p.Append(FormatNumber(x - radiusH)).Append(' ').Append(FormatNumber(y)).Append(Constants.l);
            p.Append(FormatNumber(x - radiusH)).Append(' ').Append(FormatNumber(y - bezierV)).Append(' ').Append(FormatNumber(x - bezierH)).Append(' ').Append(FormatNumber(y - radiusV)).Append(' ').Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y - radiusV)).Append(Constants.c);
            // No closing operator is appended; the last curve ends exactly at the starting point.
            if (fill)
            {
                p.Append(Constants.f);
            }
            else
            {
                p.Append(Constants.S);
            }
            currentPage.Print(p.ToString());
        }

        /// <summary>
        /// Emits all or part of a box outline whose corners each have their own horizontal radius
        /// in r1 and vertical radius in r2. Index 0 is the corner at (x, y), 1 the corner at (x +
        /// width, y), 2 the corner at (x + width, y + height) and 3 the corner at (x, y + height).
        /// Outside double-border mode, bt and bb trim the ends of partial pieces.
        /// </summary>
        public void DrawCustomRect(double x, double y, double width, double height, int i, int[] r1, int[] r2, double correctionX, double correctionY, bool fill, double bt, double bb, bool doubleBorderMode, bool clipOnly)
        {
            if (width == 8d && height == 8d)
            {
                width = 4d;
                height = 4d;
                x += 2d;
                y += 2d;
            }
            // A negative correctionX shifts both x and y by half the line width; a positive
            // correction shifts only its own axis by that amount.
            if (correctionX < 0d)
            {
                x += lineWidth / 2f;
                y += lineWidth / 2f;
            }
            if (correctionX > 0d)
            {
                x += correctionX;
            }
            if (correctionY > 0d)
            {
                y += correctionY;
            }
            // x2 and y2 become the path's start point, chosen by i. Any i without a case starts at
            // the corner-0 end point (x + r1[0], y).
            double x2 = x + r1[0];
            double y2 = y;
            // i picks the piece. 5 is the closed outline and 1 is the edge along y with both
            // corners. For the edge along x + width: 2 is the edge alone, 201 adds the corner
            // before it, 200 adds both corners and 210 adds the corner after it. 3 is the edge
            // along y + height with both corners. For the edge along x: 4 is the edge alone, 410
            // adds the corner-0 curve after it, 401 adds the corner-3 curve before it and 400 adds
            // both.
            switch (i)
            {
                case 1:
                    x2 = x;
                    y2 = y + r2[0];
                    break;
                case 210:
                case 2:
                    x2 = x + width;
                    y2 = y + r2[1];
                    break;
                case 200:
                case 201:
                    x2 = x + width - r1[1];
                    y2 = y;
                    break;
                case 3:
                    x2 = x + width;
                    y2 = y + height - r2[2];
                    break;
                case 400:
                case 401:
                    x2 = x + r1[3];
                    y2 = y + height;
                    break;
                case 4:
                case 410:
                    x2 = x;
                    y2 = y + height - r2[3];
                    break;
                case 5:
                    x2 = x;
                    y2 = y + r2[0];
                    break;
            }
            // Outside double-border mode the start point and height are trimmed by integer halves
            // of the values passed through JavaCast.ToInt. For example, bt 3 and lineWidth 2 give
            // 3/2 + 2/2 = 2.
            if (!doubleBorderMode)
            {
                int dcnInt2 = JavaCast.ToInt(lineWidth);
                // For i 4 and 401 the start point moves back toward y by half of bb plus half the
                // line width.
                if (i == 4 || i == 401)
                {
                    y2 -= (JavaCast.ToInt(bb) / 2 + dcnInt2 / 2);
                }
                // For i 2 and 210 the start point moves away from y by half of bt plus half the
                // line width, and the height loses the line-width half.
                if (i == 2 || i == 210)
                {
                    y2 += (JavaCast.ToInt(bt) / 2 + dcnInt2 / 2);
                    height -= dcnInt2 / 2;
                }
                // For i 2 and 201 the height also loses half of bb, so the edge along x + width
                // ends earlier.
                if (i == 2 || i == 201)
                {
                    height -= JavaCast.ToInt(bb) / 2;
                }
            }
            StringBuilder p = new StringBuilder();
            p.Append(FormatNumber(x2)).Append(' ').Append(FormatNumber(y2)).Append(Constants.m);
            // The corner-0 curve uses (x, y) as its control point and ends at (x + r1[0], y); the
            // straight edge to the start of corner 1 follows it.
            if (i == 5 || i == 1)
            {
                p.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y)).Append(' ').Append(FormatNumber(x + r1[0])).Append(' ').Append(FormatNumber(y)).Append(Constants.v);
            }
            if (i == 5 || i == 1)
            {
                p.Append(FormatNumber(x + width - r1[1])).Append(' ').Append(FormatNumber(y)).Append(Constants.l);
            }
            if (i == 5 || i == 1 || i == 201 || i == 200)
            {
                p.Append(FormatNumber(x + width)).Append(' ').Append(FormatNumber(y)).Append(' ').Append(FormatNumber(x + width)).Append(' ').Append(FormatNumber(y + r2[1])).Append(Constants.y);
            }
            if (i == 5 || i == 2 || (i >= 200 && i < 400))
            {
                p.Append(FormatNumber(x + width)).Append(' ').Append(FormatNumber(y + height - r2[2])).Append(Constants.l);
            }
            if (i == 5 || i == 3 || i == 200 || i == 210)
            {
                p.Append(FormatNumber(x + width)).Append(' ').Append(FormatNumber(y + height)).Append(' ').Append(FormatNumber(x + width - r1[2])).Append(' ').Append(FormatNumber(y + height)).Append(Constants.v);
            }
            if (i == 5 || i == 3)
            {
                p.Append(FormatNumber(x + r1[3])).Append(' ').Append(FormatNumber(y + height)).Append(Constants.l);
            }
            if (i == 5 || i == 3 || i == 400 || i == 401)
            {
                p.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y + height)).Append(' ').Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y + height - r2[3])).Append(Constants.y);
            }
            // The edge along x ends at y + r2[0]. For i 4 and 410 outside double-border mode it
            // stops dcnInt further from y, using the same bt and line-width halves as the start
            // trim for i 2 and 210.
            if (i == 5 || i == 4 || i >= 400)
            {
                int dcnInt = 0;
                if (!doubleBorderMode)
                {
                    if (i == 4 || i == 410)
                    {
                        dcnInt = JavaCast.ToInt(bt) / 2 + JavaCast.ToInt(lineWidth) / 2;
                    }
                }
                p.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y + r2[0] + dcnInt)).Append(Constants.l);
            }
            if (i == 410 || i == 400)
            {
                p.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y)).Append(' ').Append(FormatNumber(x + r1[0])).Append(' ').Append(FormatNumber(y)).Append(Constants.v);
            }
            // Only the full outline or a clip path is closed with Constants.h; partial pieces end
            // where they stop.
            if (i == 5 || clipOnly)
            {
                p.Append(Constants.h);
            }
            // fill takes precedence over clipOnly. A clip path ends with Constants.W and
            // Constants.n and is not painted, and every other case strokes with Constants.S.
            if (fill)
            {
                p.Append(Constants.f);
            }
            else if (clipOnly)
            {
                p.Append(Constants.W).Append(Constants.n);
            }
            else if (i == 5)
            {
                p.Append(Constants.S);
            }
            else
            {
                p.Append(Constants.S);
            }
            // Before printing, the path text is passed through CorrectionGraphsController, which
            // turns each v-form corner line into a full Constants.c curve.
            currentPage.Print(CorrectionGraphsController(p.ToString()));
        }

        /// <summary>
        /// Rewrites path text line by line. A five-token line ending in Constants.v or Constants.V
        /// becomes a Constants.c curve whose control points lie 0.5522848 of the way from the
        /// previous point, and from the end point, toward the given corner point. Every other line
        /// is copied unchanged with '\n' appended. Example: previous point (0, 0) and "10 0 10 10"
        /// with v give controls (5.522848, 0) and (10, 4.477152), ending at (10, 10).
        /// </summary>
        private string CorrectionGraphsController(string exe)
        {
            double multDif = 0.5522848;
            StringBuilder str1 = new StringBuilder(JString.Length(exe) + 64);
            // lastBaseX and lastBaseY hold the previous point. They start at (0, 0), so a v-form
            // line that comes before any move uses the origin.
            double lastBaseX = 0.0,
                  lastBaseY = 0.0;

            // get exe by lines
            foreach (string line in JString.Split(exe, Constants.NL))
            {
                // Tokens come from splitting the trimmed line on single spaces, so the token
                // counts assume single-space separation.
                string[] lasts = JString.Split(JString.Trim(line), Constants.spaceChar);
                string lastChar = lasts[lasts.Length - 1];
                try
                {
                    if (lasts.Length == 5 && (JString.Equals(lastChar, Constants.v) || JString.Equals(lastChar, Constants.V)))
                    { // type 3
                        // old base points
                        double baseX1 = JDouble.ParseDouble(lasts[0]),
                                baseY1 = JDouble.ParseDouble(lasts[1]),
                                x = JDouble.ParseDouble(lasts[2]),
                                y = JDouble.ParseDouble(lasts[3]);
                        // output graph constants
                        str1.Append(FormatNumber(lastBaseX + multDif * (baseX1 - lastBaseX))).Append(' ');
                        str1.Append(FormatNumber(lastBaseY + multDif * (baseY1 - lastBaseY))).Append(' ');
                        str1.Append(FormatNumber(x + multDif * (baseX1 - x))).Append(' ');
                        str1.Append(FormatNumber(y + multDif * (baseY1 - y))).Append(' ');
                        // The end point becomes the start for the next arc. Lines of the m and l
                        // forms update it too, so an arc that follows a line starts at its end.
                        str1.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y)).Append(Constants.c);

                        // new base points
                        lastBaseX = x;
                        lastBaseY = y;
                        // continue skips the default copy below, because the rewritten curve has
                        // already been appended.
                        continue;
                    }
                    else if (lasts.Length == 3 && (JString.Equals(lastChar, Constants.m) || JString.Equals(lastChar, Constants.M) || JString.Equals(lastChar, "l")))
                    { // type 1
                        // new base points
                        lastBaseX = JDouble.ParseDouble(lasts[0]);
                        // A parse failure is swallowed and the line is still copied below. A base
                        // coordinate parsed before the failure keeps its new value, and a failed
                        // v-form line appends nothing of its own.
                        lastBaseY = JDouble.ParseDouble(lasts[1]);
                    }
                }
                catch (NumberFormatException)
                {
                }
                // default
                str1.Append(line).Append('\n');
            }

            return str1.ToString();
        }

        /// <summary>
        /// Strokes or fills a straight-edged polygon inside a Constants.q and Constants.QD pair,
        /// printing the integer coordinates as they are. The point count is the smaller of nPoints
        /// and yPoints.Length, and fewer than two points prints nothing. xPoints must hold at least
        /// that many entries.
        /// </summary>
        public void DrawPolygon(int[] xPoints, int[] yPoints, int nPoints, bool fill, bool close)
        {
            int[] xpoints = xPoints;
            int[] ypoints = new int[yPoints.Length];
            int i = 0;
            for (; i < nPoints && i < yPoints.Length; i++)
            {
                ypoints[i] = yPoints[i];
            }
            if (i < 2)
            {
                return;
            }
            StringBuilder p = new StringBuilder(Constants.q);
            p.Append(xpoints[0]).Append(Constants.spaceChar);
            p.Append(ypoints[0]).Append(Constants.m);
            for (int j = 1; j < i; j++)
            {
                p.Append(xpoints[j]).Append(Constants.spaceChar);
                p.Append(ypoints[j]).Append(Constants.l);
            }
            // Filling ignores close. Stroking appends Constants.h first when close is set, then
            // Constants.s.
            if (fill)
            {
                p.Append(Constants.f);
            }
            else
            {
                if (close)
                {
                    p.Append(Constants.h);
                }
                p.Append(Constants.s);
            }
            p.Append(Constants.QD);
            currentPage.Print(p.ToString());
        }

        /// <summary>
        /// Prints only the rectangle and Constants.re; no paint operator is appended here.
        /// </summary>
        public void FillRectangle(double x, double y, double width, double height, bool adjustPositionToLineWidth)
        {
            StringBuilder p = new StringBuilder();
            p.Append(FormatNumber(x)).Append(Constants.spaceChar);
            p.Append(FormatNumber(y)).Append(Constants.spaceChar);
            p.Append(FormatNumber(width)).Append(Constants.spaceChar);
            p.Append(FormatNumber(height)).Append(Constants.re);
            currentPage.Print(p.ToString());
        }

        /// <summary>
        /// A non-null textStroke makes DrawShape replace each shape with its stroked outline and
        /// fill it.
        /// </summary>
        public bool HasTextStroke()
        {
            return textStroke != null;
        }

        public void SetTextStroke(TextStroke stroke)
        {
            textStroke = stroke;
        }

        /// <summary>
        /// Paints a CSS gradient inside a shape. It sets the opacity, opens a Constants.q block,
        /// clips to the shape through DrawShape, then prints the shading operators. Empty bounds or
        /// no page print nothing.
        /// </summary>
        public void FillGradient(Shape s, CssGradient g, int opacity)
        {
            Rectangle2D bbox = s.GetBounds2D();
            if (currentPage == null || bbox.IsEmpty())
            {
                return;
            }
            // Under PDF/A-1 a gradient with alpha is drawn in ALPHA mode directly. Otherwise COLOR
            // mode is used, with a separate soft-mask graphics state when the gradient has alpha.
            bool pdfa1 = pdfFormat.IsPdfa1();
            bool hasAlpha = g.HasAlpha();
            SetOpacity(opacity);
            GradientShading shading = new GradientShading(xref);
            // auxCounter is pre-incremented, so each gradient gets a distinct resource name within
            // this builder.
            string name = Constants.gs + (++auxCounter);
            string ops = shading.Ops(g, bbox, hasAlpha & pdfa1 ? GradientShading.Mode.ALPHA : GradientShading.Mode.COLOR, currentPage.GetResourcesDict(), name);
            StringBuilder p = new StringBuilder(Constants.q);
            currentPage.Print(p.ToString());
            DrawShape(s, false, true, false);
            // When the shading produced no operators, one solid colour from GradientShading.Solid
            // is used instead. It is written as fractions of 255 (red 255 gives 1) and followed by
            // the bounding-box rectangle.
            if (ops == null)
            {
                RallaLix.Awt.Color c = GradientShading.Solid(g);
                currentPage.
                    Print(Util.Util.FormatDouble(c.GetRed() / 255f) + Constants.spaceChar + Util.Util.FormatDouble(c.GetGreen() / 255f) + Constants.spaceChar + Util.Util.FormatDouble(c.GetBlue() / 255f) + Constants.F + Util.Util.FormatDouble(bbox.GetX()) + Constants.spaceChar + Util.Util.FormatDouble(bbox.GetY()) + Constants.spaceChar + Util.Util.FormatDouble(bbox.GetWidth()) + Constants.spaceChar + Util.Util.FormatDouble(bbox.GetHeight()) + Constants.R);
                return;
            }
            // The soft-mask state is printed with the same Constants.gsDEF and Constants.Q
            // wrapping that SetOpacity uses, before the colour shading operators.
            if (hasAlpha && !pdfa1)
            {
                currentPage.Print(Constants.gsDEF + CreateSoftMaskGraphicsState(shading, g, bbox, name) + Constants.Q);
            }
            currentPage.Print(ops + Constants.QD);
        }

        /// <summary>
        /// Builds the objects a soft-masked gradient needs and returns the key under which they are
        /// registered. A stream object holds the ALPHA-mode shading, or Constants.M when there is
        /// none, along with an array of the bounds padded by one unit per side and its own
        /// resources dictionary. A dictionary that refers to the stream by id is wrapped in another
        /// dictionary, which is added to xref and referenced from the page resources' "P1" entry
        /// under Constants.sh plus name.
        /// </summary>
        private string CreateSoftMaskGraphicsState(GradientShading shading, CssGradient style, Rectangle2D bbox, string name)
        {
            NewStreamObject @object = new NewStreamObject(xref);
            @object.Set("Length", new Name("PatternExtGState"));
            @object.Set("BBox", new Name("ExtGState"));
            Array array = new Array(xref);
            foreach (double i in new double[] {
            bbox.GetMinX() - 1, bbox.GetMinY() - 1,
            bbox.GetMaxX() + 1, bbox.GetMaxY() + 1
            })
            {
                array.Add(new Real((float)i));
            }
            @object.Set("Matrix", array);
            DictObject dict1 = new DictObject(xref);
            dict1.Set("OP", new Name("false"));
            dict1.Set("OPM", new Name("true"));
            @object.Set("Group", dict1);
            DictObject dict2 = new DictObject(xref);
            @object.Set("Resources", dict2);
            string ops = shading.Ops(style, bbox, GradientShading.Mode.ALPHA, dict2, "Sh0");
            @object.Print(ops == null ? Constants.M : ops);
            xref.Add(@object);
            DictObject dict = new DictObject(xref);
            dict.Set("Length", new Name("Pattern"));
            dict.Set("OP", new Name("ExtGState"));
            dict.Set("Shading", new Ref(@object.id, xref));
            DictObject dict3 = new DictObject(xref);
            dict3.Set("Length", new Name("P1"));
            dict3.Set("Shading", dict);
            xref.Add(dict3);
            // The "P1" sub-dictionary is created on first use and is then shared by later
            // gradients on the same page.
            DictObject dict4 = (DictObject)currentPage.GetResourcesDict().Get("P1");
            if (dict4 == null)
            {
                dict4 = new DictObject(xref);
                currentPage.GetResourcesDict().Set("P1", dict4);
            }
            string result = Constants.sh + name;
            dict4.Set(result, new Ref(dict3.id, xref));
            // A page "Group" entry is added only when missing, while transparencyGroup and the
            // output intents are set on every call.
            if (currentPage.Get("Group") == null)
            {
                DictObject o2 = new DictObject(xref);
                o2.Set("Length", new Name("Group"));
                o2.Set("OP", new Name("false"));
                o2.Set("OPM", new Name("DeviceRGB"));
                currentPage.Set("Group", o2);
            }
            currentPage.transparencyGroup = true;
            CreateOutputIntents();
            return result;
        }

        /// <summary>
        /// Converts a shape's path into path text and ends it with clip, fill or stroke operators,
        /// with clip winning over fill. Each point is cast to float and can be shifted by half the
        /// line width. An empty path prints nothing.
        /// </summary>
        public void DrawShape(Shape s, bool fill, bool clip, bool adjustPositionToLineWidth)
        {
            StringBuilder p = new StringBuilder();
            float lastX = 0f, lastY = 0f;
            bool skipIteration = true;
            // With a text stroke set, the stroked outline replaces the shape and fill is forced,
            // though clip still takes precedence.
            if (textStroke != null)
            {
                s = textStroke.CreateStrokedShape(s);
                fill = true;
            }
            PathIterator it = s.GetPathIterator(null);
            while (!it.IsDone())
            {
                double[] data = new double[6];
                int i = it.CurrentSegment(data);
                switch (i)
                {
                    case PathIterator.SEG_MOVETO:
                        {
                            float x = (float)data[0];
                            float y = (float)data[1];
                            if (adjustPositionToLineWidth)
                            {
                                x += ((float)lineWidth) / 2f;
                                y += ((float)lineWidth) / 2f;
                            }
                            p.Append(Util.Util.FormatDouble(x)).Append(Constants.spaceChar).Append(Util.Util.FormatDouble(y)).Append(Constants.m);
                            lastX = x;
                            lastY = y;
                            break;
                        }
                    case PathIterator.SEG_LINETO:
                        {
                            float x = (float)data[0];
                            float y = (float)data[1];
                            if (adjustPositionToLineWidth)
                            {
                                x += ((float)lineWidth) / 2f;
                                y += ((float)lineWidth) / 2f;
                            }
                            p.Append(Util.Util.FormatDouble(x)).Append(Constants.spaceChar).Append(Util.Util.FormatDouble(y)).Append(Constants.l);
                            lastX = x;
                            lastY = y;
                            break;
                        }
                    case PathIterator.SEG_QUADTO:
                        {
                            float x1 = (float)data[0];
                            float y1 = (float)data[1];
                            float x = (float)data[2];
                            float y = (float)data[3];
                            if (adjustPositionToLineWidth)
                            {
                                x1 += ((float)lineWidth) / 2f;
                                y1 += ((float)lineWidth) / 2f;
                                x += ((float)lineWidth) / 2f;
                                y += ((float)lineWidth) / 2f;
                            }
                            // Quadratic segments become cubics. The first control point is 2/3 of
                            // the way from the current point to the quadratic control, and the
                            // second is 2/3 of the way from the end point. Example: current (0,
                            // 0), control (3, 3) and end (6, 0) give (2, 2) and (4, 2).
                            float u1 = x + 2.0f / 3 * (x1 - x);
                            x1 = lastX + 2.0f / 3 * (x1 - lastX);
                            float v2 = y + 2.0f / 3 * (y1 - y);
                            y1 = lastY + 2.0f / 3 * (y1 - lastY);
                            p.Append(Util.Util.FormatDouble(x1)).Append(Constants.spaceChar).Append(Util.Util.FormatDouble(y1)).Append(Constants.spaceChar);
                            p.Append(Util.Util.FormatDouble(u1)).Append(Constants.spaceChar).Append(Util.Util.FormatDouble(v2)).Append(Constants.spaceChar);
                            p.Append(Util.Util.FormatDouble(x)).Append(Constants.spaceChar).Append(Util.Util.FormatDouble(y)).Append(Constants.spaceChar);
                            p.Append(Constants.c);
                            // lastX and lastY keep the shifted end point, which the next quadratic
                            // segment uses as its start.
                            lastX = x;
                            lastY = y;
                            break;
                        }
                    case PathIterator.SEG_CUBICTO:
                        {
                            float x1 = (float)data[0];
                            float y1 = (float)data[1];
                            float x2 = (float)data[2];
                            float y2 = (float)data[3];
                            float x = (float)data[4];
                            float y = (float)data[5];
                            if (adjustPositionToLineWidth)
                            {
                                x1 += ((float)lineWidth) / 2f;
                                y1 += ((float)lineWidth) / 2f;
                                x2 += ((float)lineWidth) / 2f;
                                y2 += ((float)lineWidth) / 2f;
                                x += ((float)lineWidth) / 2f;
                                y += ((float)lineWidth) / 2f;
                            }
                            p.Append(Util.Util.FormatDouble(x1)).Append(Constants.spaceChar).Append(Util.Util.FormatDouble(y1)).Append(Constants.spaceChar);
                            p.Append(Util.Util.FormatDouble(x2)).Append(Constants.spaceChar).Append(Util.Util.FormatDouble(y2)).Append(Constants.spaceChar);
                            p.Append(Util.Util.FormatDouble(x)).Append(Constants.spaceChar).Append(Util.Util.FormatDouble(y)).Append(Constants.spaceChar);
                            p.Append(Constants.c);
                            lastX = x;
                            lastY = y;
                            break;
                        }
                    case PathIterator.SEG_CLOSE:
                        {
                            p.Append(Constants.h);
                            break;
                        }
                }
                // Any segment, including a close, marks the path as non-empty.
                skipIteration = false;
                it.Next();
            }
            if (!skipIteration)
            {
                if (clip)
                {
                    p.Append(Constants.W);
                    // An even-odd GeneralPath gets Constants.WSTAR after the clip or fill
                    // operator; other shapes get nothing extra.
                    if (s is GeneralPath && ((GeneralPath)s).GetWindingRule() == GeneralPath.WIND_EVEN_ODD)
                    {
                        p.Append(Constants.WSTAR);
                    }
                    p.Append(Constants.n);
                }
                else if (fill)
                {
                    p.Append(Constants.f);
                    if (s is GeneralPath && ((GeneralPath)s).GetWindingRule() == GeneralPath.WIND_EVEN_ODD)
                    {
                        p.Append(Constants.WSTAR);
                    }
                    p.Append(Constants.NL);
                }
                else
                {
                    p.Append(Constants.S);
                }
                currentPage.Print(p.ToString());
            }
        }

        /// <summary>
        /// Prints the move and the line as two separate Print calls and appends no paint operator.
        /// Both points get the same optional half-width shift.
        /// </summary>
        public void DrawLine(double x1, double y1, double x2, double y2, bool adjustPositionToLineWidth)
        {
            MoveTo(x1, y1, adjustPositionToLineWidth);
            LineTo(x2, y2, adjustPositionToLineWidth);
        }
        protected internal void MoveTo(double x, double y, bool adjustPositionToLineWidth)
        {
            if (adjustPositionToLineWidth)
            {
                x += ((float)lineWidth) / 2f;
                y += ((float)lineWidth) / 2f;
            }
            StringBuilder p = new StringBuilder();
            p.Append(FormatNumber(x)).Append(Constants.spaceChar);
            p.Append(FormatNumber(y)).Append(Constants.m);
            currentPage.Print(p.ToString());
        }
        protected internal void LineTo(double x, double y, bool adjustPositionToLineWidth)
        {
            if (adjustPositionToLineWidth)
            {
                x += ((float)lineWidth) / 2f;
                y += ((float)lineWidth) / 2f;
            }
            StringBuilder p = new StringBuilder();
            p.Append(FormatNumber(x)).Append(Constants.spaceChar);
            p.Append(FormatNumber(y)).Append(Constants.l);
            currentPage.Print(p.ToString());
        }
        /// <summary>
        /// Sets the stroke and fill colour together. The same r, g and b fractions are written once
        /// with Constants.RG and once with Constants.F; for example, r 255, g 0, b 128 give 1, 0
        /// and about 0.502. A null colour or no page prints nothing.
        /// </summary>
        public void SetLineColor(Color color)
        {
            if (color == null || currentPage == null)
            {
                return;
            }
            // The colour is skipped if the same colour and alpha were already set on this page and
            // lastColorMode still equals the value recorded with it.
            if (dedupeColors && textColor != null && lastColorObject == currentPage && lastColorIndex == lastColorMode && color.alpha == currentAlpha && textColor.r == color.r && textColor.g == color.g && textColor.b == color.b && textColor.alpha == color.alpha)
            {
                return;
            }
            StringBuilder p = new StringBuilder();
            // The graphics state is only rewritten when alpha changes; currentAlpha caches the alpha now in
            // effect.
            if (color.alpha != currentAlpha)
            {
                // Full alpha resets to opaque; any other value writes a new opacity state.
                if (color.alpha == 255)
                {
                    ResetOpacity();
                }
                if (color.alpha != 255)
                {
                    SetOpacity(color.alpha);
                }
                currentAlpha = color.alpha;
            }
            p.Append((color.r & 255) / 255f).Append(Constants.spaceChar);
            p.Append((color.g & 255) / 255f).Append(Constants.spaceChar);
            p.Append((color.b & 255) / 255f).Append(Constants.RG);
            p.Append((color.r & 255) / 255f).Append(Constants.spaceChar);
            p.Append((color.g & 255) / 255f).Append(Constants.spaceChar);
            p.Append((color.b & 255) / 255f).Append(Constants.F);
            currentPage.Print(p.ToString());
            // The colour, page and lastColorMode are recorded for the dedupe check at the top of
            // the method.
            if (dedupeColors)
            {
                textColor = new Color(color);
                lastColorObject = currentPage;
                lastColorIndex = lastColorMode;
            }
        }
        public void ResetOpacity()
        {
            SetOpacity(255);
        }
        /// <summary>
        /// Prints a graphics-state change built by CreateTransparencyGraphicsState, wrapped in
        /// Constants.gsDEF and Constants.Q, even for alpha 255. Any alpha below 255 marks the page
        /// as a transparency group and creates output intents. Under PDF/A-1 it also logs that
        /// transparency is disabled, but only when the status message was newly added.
        /// </summary>
        public void SetOpacity(int alpha)
        {
            if (currentPage == null)
            {
                return;
            }
            string opac = CreateTransparencyGraphicsState(alpha);
            if (alpha < 255)
            {
                if (pdfFormat.IsPdfa1())
                {
                    if (StatusMessage.AddUniqueMessage(renderContext.statusMessages, StatusMessage.GetMessage(7, null)))
                    {
                        Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.PEDANTIC, "PDF/A-1 detected: Transparency is disabled");
                    }
                }
                currentPage.transparencyGroup = true;
                CreateOutputIntents();
            }
            currentPage.Print(Constants.gsDEF + opac + Constants.Q);
        }

        /// <summary>
        /// Non-positive values keep the previous width, yet the current width is still printed when
        /// a page exists: after 1.5, a call with 0 prints 1.5 again. lineWidth is updated even when
        /// there is no page.
        /// </summary>
        public void SetLineThickness(float thick)
        {
            if (thick > 0f)
            {
                lineWidth = thick;
            }
            if (currentPage == null)
            {
                return;
            }
            currentPage.Print(FormatNumber(lineWidth) + Constants.w);
        }
    }
}

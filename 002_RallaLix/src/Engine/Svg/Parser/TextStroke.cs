/*
 * A Stroke that lays the glyphs of a string along a shape instead of outlining it.
 * CreateStrokedShape flattens the path into straight segments and walks them. It centres each
 * glyph on the point at the right distance along the path, rotated to that segment's direction.
 * offsetX moves the start along the path and offsetY moves glyphs across it. With stretchToFit,
 * the spacing between glyphs is scaled so the text spreads over the length given by
 * MeasurePathLength. Glyphs left when the path ends are not drawn.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Svg.Parser;

public class TextStroke : Stroke
{
    /***
     * The text.
     */
    private String text;

    /***
     * The font.
     */
    private FontMetrics metrics;

    /***
     * The stretch to fit.
     */
    private bool stretchToFit;

    /***
     * The at.
     */
    private AffineTransform transform = new AffineTransform();

    /***
     * The offset x.
     */
    public float offsetX;

    /***
     * The offset y.
     */
    public float offsetY;

    /***
     * The flatness.
     */
    private const float Flatness = 0.0001f;

    public TextStroke(String text, FontMetrics font, bool rotate) : this(text, font, false, false, rotate)
    {
    }

    public TextStroke(String text, FontMetrics font, bool stretchToFit, bool repeat, bool rotate)
    {
        this.text = text;
        metrics = font;
        this.stretchToFit = stretchToFit;
    }

    /// <summary>
    /// offsetX and offsetY stay 0 when the other constructors are used.
    /// </summary>
    public TextStroke(String text, FontMetrics font, bool stretchToFit, float offsetX, float offsetY)
    {
        this.text = text;
        metrics = font;
        this.stretchToFit = stretchToFit;
        this.offsetX = offsetX;
        this.offsetY = offsetY;
    }

    public virtual Shape CreateStrokedShape(Shape shape)
    {
        // The font comes from the metrics. For SpecialFontMetrics without a set font, one is
        // derived from the underlying metrics instead, and the metrics' own font is kept if that
        // throws IOException.
        var renderContext = new FontRenderContext(null, true, true);
        var font = metrics.GetFont();
        if (metrics is SpecialFontMetrics && !((SpecialFontMetrics)metrics).IsSetFont())
        {
            try
            {
                font = ((SpecialFontMetrics)metrics).GetCfm().DeriveFont();
            }
            catch (System.IO.IOException)
            {
            }
        }
        var glyphs = font.CreateGlyphVector(renderContext, text);
        var result = new GeneralPath();
        // A flatness of 0.0001 splits curves into many short lines, so distances summed along them
        // follow the curve closely.
        PathIterator iterator = new FlatteningPathIterator(
            shape.GetPathIterator(null), Flatness);
        var points = new float[6];
        float moveX = 0;
        float moveY = 0;
        float lastX = 0;
        float lastY = 0;
        float thisX = 0;
        float thisY = 0;
        var type = 0;
        var next = 0.0f;
        var currentChar = 0;
        var length = glyphs.GetNumGlyphs();
        // Empty text yields an empty path.
        if (length == 0)
        {
            return result;
        }
        // Only glyph spacing is scaled, never the glyphs themselves. For example, a path of length
        // 200 and text 100 wide gives a factor of 2, doubling each centre-to-centre step.
        var factor = stretchToFit ? MeasurePathLength(shape) / (float)glyphs.GetLogicalBounds().GetWidth() : 1f;
        var nextAdvance = 0.0f;
        var startOffset = offsetX;
        float travelled = 0;
        // Whole segments before offsetX are consumed. The segment holding offsetX is left for
        // placement, with the remaining offset added to the distance to the first glyph.
        while (travelled < startOffset && !iterator.IsDone())
        {
            type = iterator.CurrentSegment(points);
            switch (type)
            {
                case PathIterator.SEG_MOVETO:
                    moveX = lastX = points[0];
                    moveY = lastY = points[1];
                    result.MoveTo(moveX, moveY);
                    // A move restarts placement, so the current glyph's centre sits half its
                    // advance from the subpath start.
                    nextAdvance = glyphs.GetGlyphMetrics(currentChar).GetAdvance() * 0.5f;
                    next = nextAdvance;
                    break;

                case PathIterator.SEG_CLOSE:
                case PathIterator.SEG_LINETO:
                    if (type == PathIterator.SEG_CLOSE)
                    {
                        points[0] = moveX;
                        points[1] = moveY;
                    }
                    thisX = points[0];
                    thisY = points[1];
                    var dx = thisX - lastX;
                    var dy = thisY - lastY;
                    var segment = (float)JMath.Sqrt(dx * dx + dy * dy);
                    // Offset 30 over segments of 20 and 50: the first segment is consumed, leaving
                    // travelled at 20. The second segment then adds 10 to next, so the first glyph
                    // lands 10 plus half its advance into that segment.
                    if (travelled + segment > startOffset)
                    {
                        next += startOffset - travelled;
                        travelled = startOffset;
                        // continue skips iterator.Next, so the main loop re-reads this segment
                        // from its start with the extra distance already added to next.
                        continue;
                    }
                    travelled += segment;
                    lastX = thisX;
                    lastY = thisY;
                    break;
            }
            iterator.Next();
        }
        // next holds the distance from the current segment's start to the next glyph centre.
        // Placement stops when either the glyphs or the path run out.
        while (currentChar < length && !iterator.IsDone())
        {
            type = iterator.CurrentSegment(points);
            switch (type)
            {
                case PathIterator.SEG_MOVETO:
                    moveX = lastX = points[0];
                    moveY = lastY = points[1];
                    result.MoveTo(moveX, moveY);
                    // Each subpath starts afresh, with the current glyph centred half its advance
                    // from the move point.
                    nextAdvance = glyphs.GetGlyphMetrics(currentChar).GetAdvance() * 0.5f;
                    next = nextAdvance;
                    break;

                case PathIterator.SEG_CLOSE:
                case PathIterator.SEG_LINETO:
                    if (type == PathIterator.SEG_CLOSE)
                    {
                        points[0] = moveX;
                        points[1] = moveY;
                    }
                    thisX = points[0];
                    thisY = points[1];
                    var dx = thisX - lastX;
                    var dy = thisY - lastY;
                    var distance = (float)JMath.Sqrt(dx * dx + dy * dy);
                    if (distance >= next)
                    {
                        var reciprocal = 1f / distance;
                        var angle = (float)JMath.Atan2(dy, dx);
                        // Several glyphs can fall on one segment. For example, with advances of 10
                        // on a segment 25 long, centres land at 5, 15 and 25, and next becomes 35.
                        while (currentChar < length && distance >= next)
                        {
                            var glyph = glyphs.GetGlyphOutline(currentChar);
                            var position = glyphs.GetGlyphPosition(currentChar);
                            var glyphX = (float)position.GetX();
                            // offsetY is subtracted before rotation, so it shifts the glyph across
                            // the path in the rotated frame.
                            var glyphY = (float)position.GetY() - offsetY;
                            var x = lastX + next * dx * reciprocal;
                            var y = lastY + next * dy * reciprocal;
                            var advance = nextAdvance;
                            // This is half the following glyph's advance, or 0 after the last
                            // glyph.
                            nextAdvance = currentChar < length - 1 ? glyphs.GetGlyphMetrics(currentChar + 1).GetAdvance() * 0.5f : 0.0f;
                            transform.SetToTranslation(x, y);
                            transform.Rotate(angle);
                            // The transforms take effect last-first: the glyph is shifted so its
                            // horizontal centre sits at the origin, rotated to the segment angle,
                            // then moved to the path point.
                            transform.Translate(-glyphX - advance, -glyphY);
                            result.Append(transform.CreateTransformedShape(glyph), false);
                            // The step is half of this glyph plus half of the next, times the
                            // stretch factor.
                            next += (advance + nextAdvance) * factor;
                            currentChar++;
                        }
                    }
                    // Whatever distance is left carries into the next segment. In the example
                    // above, 35 minus 25 leaves 10.
                    next -= distance;
                    lastX = thisX;
                    lastY = thisY;
                    break;
            }
            iterator.Next();
        }
        return result;
    }

    /// <summary>
    /// Sums the straight-line lengths of the flattened segments, counting closing segments back to
    /// the subpath start. Moves add nothing.
    /// </summary>
    public static float MeasurePathLength(Shape shape)
    {
        PathIterator iterator = new FlatteningPathIterator(
            shape.GetPathIterator(null), Flatness);
        var points = new float[6];
        float moveX = 0;
        float moveY = 0;
        float lastX = 0;
        float lastY = 0;
        float thisY = 0;
        var type = 0;
        var total = 0.0f;
        while (!iterator.IsDone())
        {
            type = iterator.CurrentSegment(points);
            switch (type)
            {
                case PathIterator.SEG_MOVETO:
                    moveX = lastX = points[0];
                    moveY = lastY = points[1];
                    break;

                case PathIterator.SEG_CLOSE:
                case PathIterator.SEG_LINETO:
                    if (type == PathIterator.SEG_CLOSE)
                    {
                        points[0] = moveX;
                        points[1] = moveY;
                    }
                    var thisX = points[0];
                    thisY = points[1];
                    var dx = thisX - lastX;
                    var dy = thisY - lastY;
                    total += (float)JMath.Sqrt(dx * dx + dy * dy);
                    lastX = thisX;
                    lastY = thisY;
                    break;
            }
            iterator.Next();
        }
        return total;
    }
}

/*
 * Turns a parsed CSS gradient function into a paint that colours each pixel from a gradient
 * position. Of checks the function name and hands the arguments to Linear, Radial or Conic. Each
 * of these reads an optional leading argument that holds no colour as the geometry, then calls
 * ParseStops, which fixes stop positions and adds extra samples around transparent stops and alpha
 * changes. The resulting immutable instance keeps the geometry for TAt and the sampled stops for
 * ColorAt. CreateContext inverts the device transform, and its PaintContext maps each pixel centre
 * back through TAt and ColorAt into ARGB ints.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Paint;

/// <summary>
/// A gradient-image paint (linear, radial or conic, optionally repeating) that maps each device pixel back into user space
/// to find the colour of the gradient.
/// </summary>
/// <remarks>
/// <para><b>The gradient point <t>t</t></b>: each pixel is classified by <t>t</t>
/// along the progression vector. For linear, t is the normalised projection of the point onto
/// the start→end line. For radial, t is sqrt((x-cx)²/rx² + (y-cy)²/ry²). For conic,
/// t = ( atan2(x-cx, -(y-cy)) - from ) / 2π, wrapped into [0,1).
/// <t> is then wrapped (repeating) or clamped (simple), mapped through the colour stops,
/// and converted to an ARGB pixel.</para>
/// </remarks>
public sealed class CssGradient : RallaLix.Awt.Paint, Transparency
{
    /// <summary>
    /// Selects the TAt formula; the switch's default branch handles CONIC and also a null value.
    /// </summary>
    public readonly Kind? kind;
    public readonly bool repeating;
    /// <summary>
    /// Sampled stop positions, parallel to colors and never decreasing; equal neighbours form hard
    /// stops. ParseStops always yields at least two entries.
    /// </summary>
    public readonly float[] t;
    public readonly Color[] colors;
    /// <summary>
    /// Start and end of the linear gradient line in user space, where t is 0 and 1; left at zero
    /// for radial and conic gradients.
    /// </summary>
    public readonly float x0;
    public readonly float y0;
    public readonly float x1;
    public readonly float y1;
    /// <summary>
    /// Centre of a radial or conic gradient; a linear gradient also stores its box centre here.
    /// </summary>
    public readonly float cx;
    public readonly float cy;
    /// <summary>
    /// Radial radii, each at least 0.01 so that TAt never divides by zero.
    /// </summary>
    public readonly float rx;
    public readonly float ry;
    /// <summary>
    /// Start angle of a conic gradient in radians, subtracted before the angle is converted to
    /// turns.
    /// </summary>
    public readonly float from;

    /// <summary>Subdivisions between two adjacent stops of differing alpha.</summary>
    private const int Steps = 8;

    private CssGradient(Kind? kind, bool repeating, float[] t, Color[] colors, float x0, float y0, float x1, float y1,
                float cx, float cy, float rx, float ry, float from)
    {
        this.kind = kind;
        this.repeating = repeating;
        this.t = t;
        this.colors = colors;
        this.x0 = x0;
        this.y0 = y0;
        this.x1 = x1;
        this.y1 = y1;
        this.cx = cx;
        this.cy = cy;
        this.rx = rx;
        this.ry = ry;
        this.from = from;
    }

    /// <summary>
    /// Tells whether the value is a gradient image.
    /// </summary>
    public static bool IsGradient(CssValue v)
    {
        // Tests only the name suffix, so Of can still return null for a value this accepts.
        return v is CssValue.Function && JString.EndsWith(((CssValue.Function) v).name, baa.bgq.aJu());
    }

    /// <summary>
    /// Parses the gradient image.
    /// </summary>
    /// <param name="f"> the parsed gradient function value </param>
    /// <param name="box"> the destination border box the gradient box occupies </param>
    /// <param name="style"> the computed style, for resolving colors and system colors,
    ///              or null when not available </param>
    /// <returns> the parsed gradient, or null when the value can't be parsed or names no colours </returns>
    public static CssGradient? Of(CssValue.Function f, Rectangle2D.Float box, ComputedStyle style)
    {
        // Lower-casing with a fixed English locale keeps the prefix and kind comparisons
        // case-insensitive and free of locale-specific case mappings.
        string name = JString.ToLowerCase(f.name, Locale.ENGLISH);
        // Names starting with any of these three prefixes are rejected before the kind is even
        // looked at.
        if (JString.StartsWith(name, baa.bgq.aJV()) || JString.StartsWith(name, baa.bgq.aJv())
                                               || JString.StartsWith(name, baa.bgq.aJW()))
        {
            return null;
        }
        // The repeating prefix is stripped so that the remaining kind name is compared the same
        // way for both simple and repeating forms.
        bool repeating = JString.StartsWith(name, baa.bgq.aJw());
        string kindName = repeating ? JString.Substring(name, JString.Length(baa.bgq.aJw())) : name;
        List<CssValue> args = new ArrayList<CssValue>(f.args);
        // An empty argument list or a box with no area gives nothing to paint; a zero-sized box
        // would also give a zero-length linear gradient line.
        if (((Collection<CssValue>) args).IsEmpty() || box.width <= 0 || box.height <= 0)
        {
            return null;
        }

        // Any RuntimeException from the argument parsers, such as an out-of-range list access,
        // turns into null, the same result as an unknown kind.
        try
        {
            if (JString.Equals(kindName, baa.bgq.aJX()))
            {
                return Linear(args, box, style, repeating);
            }

            if (JString.Equals(kindName, baa.bgq.aJx()))
            {
                return Radial(args, box, style, repeating);
            }

            if (JString.Equals(kindName, baa.bgq.aJY()))
            {
                return Conic(args, box, style, repeating);
            }
        }
        catch (RuntimeException )
        {
            return null;
        }

        return null;
    }

    private static CssGradient? Linear(List<CssValue> args, Rectangle2D.Float box, ComputedStyle style, bool repeating)
    {
        // The default of 180 degrees gives the direction vector (0, 1), so t grows down the box.
        double angle = 180d;
        int first = 0;
        // When the first argument holds no colour it is a direction, not a stop, so stop parsing
        // starts at index 1. A direction that is neither an angle nor the side keyword is still
        // skipped, and 180 degrees is kept.
        List<CssValue> head = Components(args.Get(0));
        if (!HasColor(head))
        {
            first = 1;
            // Only a single-component head is tried as an angle; Angle also accepts a unitless
            // zero as 0 degrees.
            float? explicitAngle = ((Collection<CssValue>) head).Size() == 1 ? Angle(head.Get(0)) : null;
            if (explicitAngle != null)
            {
                angle = (float) explicitAngle;
            }
            else if (!((Collection<CssValue>) head).IsEmpty() && JString.Equals(baa.bgq.aJy(), Keyword(head.Get(0))))
            {
                angle = AngleFromSides(head, box.width, box.height);
            }
        }

        // The angle is turned into a unit vector: 0 degrees gives (0, -1) and 90 degrees gives (1,
        // 0).
        double radians = JMath.ToRadians(angle);
        double dx = JMath.Sin(radians);
        double dy = -JMath.Cos(radians);
        /*
         * CSS gradient line length: the extent of the progression vector across the box, i.e. the projection of the box onto the gradient direction (|W*sin| + |H*cos|).
         */
        double length = JMath.Abs(box.width * dx) + JMath.Abs(box.height * dy);
        // Example: at 90 degrees in a box at x=0 with width 200, dx is 1 and the length is 200, so
        // the line runs from x0=0 to x1=200 through this centre.
        float centerX = box.x + (box.width / 2f);
        float centerY = box.y + (box.height / 2f);
        // Stop lengths are divided by the gradient line length, so a 50px stop on a 200px line
        // sits at t=0.25.
        CssGradient.Stops stops = ParseStops(args, first, style, (float)length, false);
        if (stops == null)
        {
            return null;
        }

        return new CssGradient(Kind.LINEAR, repeating, stops.t, stops.c, (float) (centerX - (((dx * length)) / 2)), (float) (centerY - (((dy * length)) / 2)), (float) (centerX + (((dx * length)) / 2)), (float) (centerY + (((dy * length)) / 2)), centerX, centerY, 0f, 0f, 0f);
    }

    /// <summary>
    /// Reads side keywords into a sign per axis, where the last keyword on each axis wins and
    /// unknown keywords are ignored, then converts the signs into a CSS angle in degrees.
    /// </summary>
    private static double AngleFromSides(List<CssValue> keywords, float width, float height)
    {
        int horizontal = 0;
        int vertical = 0;
        foreach (CssValue value in keywords)
        {
            string keyword = Keyword(value);
            if (JString.Equals(baa.bgq.mb(), keyword))
            {
                horizontal = -1;
            }
            else if (JString.Equals(baa.bgq.Lg(), keyword))
            {
                horizontal = 1;
            }
            else if (JString.Equals(baa.bgq.Mm(), keyword))
            {
                vertical = -1;
            }
            else if (JString.Equals(baa.bgq.Mn(), keyword))
            {
                vertical = 1;
            }
        }

        // With no recognised side keyword this falls back to the same 180-degree default as
        // Linear.
        if (horizontal == 0 && vertical == 0)
        {
            return 180d;
        }

        // A single-axis direction maps straight to 0, 90, 180 or 270 degrees, chosen by the sign
        // of that axis.
        if (horizontal == 0)
        {
            return vertical < 0 ? 0 : 180;
        }

        if (vertical == 0)
        {
            return horizontal < 0 ? 270 : 90;
        }

        // For a corner, the direction vector is proportional to (h·H, v·W), which is perpendicular
        // to the box diagonal that misses the named corner. Example: h=1, v=-1 in a 200×100 box
        // gives atan2(100, 200), about 26.57 degrees.
        return JMath.ToDegrees(JMath.Atan2((double) (horizontal * height), (double) (-vertical * width)));
    }

    /// <summary>
    /// Builds an elliptical or circular gradient: the head names a shape, an extent or explicit
    /// sizes, and an optional position after the Un() keyword. The radii come from explicit sizes
    /// or from the distances between the centre and the box sides.
    /// </summary>
    private static CssGradient? Radial(List<CssValue> args, Rectangle2D.Float box, ComputedStyle style, bool repeating)
    {
        int first = 0;
        float radiusX;
        float radiusY;
        string extent = null;
        string shape = null;
        List<CssValue> sizes = new ArrayList<CssValue>(2);
        float[] center = new float[]{box.x + (box.width / 2f), box.y + (box.height / 2f)};
        List<CssValue> head = Components(args.Get(0));
        if (!HasColor(head))
        {
            first = 1;
            // Tokens before the Un() keyword describe shape and size; the tokens after it give the
            // centre position.
            int at = IndexOf(head, baa.bgq.Un());
            int index = 0;
            while (index < (at < 0 ? ((Collection<CssValue>) head).Size() : at))
            {
                CssValue value = head.Get(index);
                string keyword = Keyword(value);
                // A later shape or extent keyword overwrites an earlier one. Unknown keywords are
                // dropped, and only values that are not keywords count as sizes.
                if (JString.Equals(baa.bgq.jT(), keyword) || JString.Equals(baa.bgq.jt(), keyword))
                {
                    shape = keyword;
                }
                else
                {
                    if (keyword != null && (JString.StartsWith(keyword, baa.bgq.aJZ()) || JString.StartsWith(keyword, baa.bgq.aJz())))
                    {
                        extent = keyword;
                    }
                    else
                    {
                        if (keyword == null)
                        {
                            ((Collection<CssValue>) sizes).Add(value);
                        }
                    }
                }

                index++;
            }

            if (at >= 0)
            {
                center = Position(head.SubList(at + 1, ((Collection<CssValue>) head).Size()), box);
            }
        }

        if (shape == null)
        {
            // The jT() shape, whose radii are always equal, is chosen by default only when exactly
            // one size and no extent were given.
            shape = ((Collection<CssValue>) sizes).Size() == 1 && extent == null ? baa.bgq.jT() : baa.bgq.jt();
        }

        // Distances from the centre to each side; Abs keeps them positive even when the position
        // puts the centre outside the box.
        float offsetX = center[0] - box.x;
        float offsetY = center[1] - box.y;
        float left = JMath.Abs(offsetX);
        float right = JMath.Abs(box.width - offsetX);
        float top = JMath.Abs(offsetY);
        float bottom = JMath.Abs(box.height - offsetY);
        // Explicit sizes: the first size is resolved against the width and the second against the
        // height. For the jT() shape both radii take the first size; otherwise a single size
        // serves both axes but is resolved against the height for the y radius.
        if (!((Collection<CssValue>) sizes).IsEmpty())
        {
            radiusX = ResolveLength(sizes.Get(0), box.width, style);
            radiusY = JString.Equals(shape, baa.bgq.jT()) ? radiusX : ResolveLength(((Collection<CssValue>) sizes).Size() > 1 ? sizes.Get(1) : sizes.Get(0), box.height, style);
        }
        else
        {
            if (extent == null)
            {
                extent = baa.bgq.ajA();
            }

            // The extent name picks min or max side distances per axis, and whether the radius
            // reaches a corner or only a side.
            bool closest = JString.StartsWith(extent, baa.bgq.aJZ());
            bool corner = JString.EndsWith(extent, baa.bgq.aja());
            float sideX = closest ? JMath.Min(left, right) : JMath.Max(left, right);
            float sideY = closest ? JMath.Min(top, bottom) : JMath.Max(top, bottom);
            if (JString.Equals(shape, baa.bgq.jT()))
            {
                if (corner)
                {
                    // Example: a centre at (30, 40) in a 100×100 box with the closest corner
                    // extent gives sideX=30, sideY=40 and a radius of 50.
                    radiusX = (float) JMath.Hypot((double) sideX, (double) sideY);
                }
                else
                {
                    radiusX = closest ? JMath.Min(sideX, sideY) : JMath.Max(sideX, sideY);
                }

                radiusY = radiusX;
            }
            else
            {
                /*
                 * A corner extent keeps the aspect ratio of the side distances and passes the ellipse through the corner.
                 */
                if (corner)
                {
                    // A zero side distance would make ratio divide by zero, so a circle through
                    // the corner is used instead.
                    if (sideX <= 0f || sideY <= 0f)
                    {
                        radiusX = (float) JMath.Hypot((double) sideX, (double) sideY);
                        radiusY = radiusX;
                    }
                    else
                    {
                        // This works out to radiusX = sideX·√2 and radiusY = sideY·√2. Example:
                        // sides 30 and 40 give radii 42.43 and 56.57, and (30/42.43)² +
                        // (40/56.57)² = 1, so the corner lies on the ellipse.
                        float ratio = sideY / sideX;
                        radiusX = (float) JMath.Sqrt((double) ((sideX * sideX) + ((sideY / ratio) * (sideY / ratio))));
                        radiusY = radiusX * ratio;
                    }
                }
                else
                {
                    radiusX = sideX;
                    radiusY = sideY;
                }
            }
        }

        radiusX = JMath.Max(radiusX, 0.01f);
        radiusY = JMath.Max(radiusY, 0.01f);
        // Stop lengths are measured along the x radius.
        Stops stops = ParseStops(args, first, style, radiusX, false);
        if (stops == null)
        {
            return null;
        }

        return new CssGradient(Kind.RADIAL, repeating, stops.t, stops.c, 0f, 0f, 0f, 0f, center[0], center[1], radiusX, radiusY, 0f);
    }

    /// <summary>
    /// Reads an optional start angle after the ajB() keyword and a position after the Un() keyword
    /// from the head, then parses the stops as fractions of a full turn.
    /// </summary>
    private static CssGradient? Conic(List<CssValue> args, Rectangle2D.Float box, ComputedStyle style, bool repeating)
    {
        int first = 0;
        float fromAngle = 0f;
        float[] center = new float[]{box.x + (box.width / 2f), box.y + (box.height / 2f)};
        List<CssValue> head = Components(args.Get(0));
        if (!HasColor(head))
        {
            first = 1;
            int fromIndex = IndexOf(head, baa.bgq.ajB());
            if (fromIndex >= 0 && fromIndex + 1 < ((Collection<CssValue>) head).Size())
            {
                // A value after ajB() that is not an angle is ignored, so the default start of 0
                // is kept.
                float? angle = Angle(head.Get(fromIndex + 1));
                if (angle != null)
                {
                    fromAngle = (float) JMath.ToRadians((float)angle);
                }
            }

            int at = IndexOf(head, baa.bgq.Un());
            if (at >= 0)
            {
                center = Position(head.SubList(at + 1, ((Collection<CssValue>) head).Size()), box);
            }
        }

        // Angular mode makes ParseStops use AnglePosition, so the length argument is not used.
        Stops stops = ParseStops(args, first, style, 0f, true);
        if (stops == null)
        {
            return null;
        }

        return new CssGradient(Kind.CONIC, repeating, stops.t, stops.c, 0f, 0f, 0f, 0f, center[0], center[1], 0f, 0f, fromAngle);
    }

    /// <summary>
    /// Resolves a CSS position list to an absolute point in the box; any axis left unset falls back
    /// to the centre of that axis.
    /// </summary>
    private static float[] Position(List<CssValue> values, Rectangle2D.Float box)
    {
        CssValue horizontal = null;
        CssValue vertical = null;
        float horizontalOffset = float.NaN;
        float verticalOffset = float.NaN;
        if (((Collection<CssValue>) values).Size() == 1)
        {
            string keyword = Keyword(values.Get(0));
            // A single vertical keyword, Mm() or Mn(), sets only y; any other single value is
            // taken as x.
            if (JString.Equals(baa.bgq.Mm(), keyword) || JString.Equals(baa.bgq.Mn(), keyword))
            {
                vertical = values.Get(0);
            }
            else
            {
                horizontal = values.Get(0);
            }
        }
        else if (((Collection<CssValue>) values).Size() == 2)
        {
            string firstKeyword = Keyword(values.Get(0));
            string secondKeyword = Keyword(values.Get(1));
            // Two values are swapped into (vertical, horizontal) order when the first is a
            // vertical keyword or the second a horizontal one.
            if (JString.Equals(baa.bgq.Mm(), firstKeyword) || JString.Equals(baa.bgq.Mn(), firstKeyword) || JString.Equals(baa.bgq.mb(), secondKeyword)
                  || JString.Equals(baa.bgq.Lg(), secondKeyword))
            {
                horizontal = values.Get(1);
                vertical = values.Get(0);
            }
            else
            {
                horizontal = values.Get(0);
                vertical = values.Get(1);
            }
        }
        else if (((Collection<CssValue>) values).Size() >= 3)
        {
            // Three or more values are read as keyword-and-optional-offset pairs. An offset is
            // consumed only when the next value is not a keyword, which advances the index by 2.
            for (int index = 0; index < ((Collection<CssValue>) values).Size(); )
            {
                string keyword = Keyword(values.Get(index));
                CssValue offset = index + 1 < ((Collection<CssValue>) values).Size() && Keyword(values.Get(index + 1)) == null ? values.Get(index + 1) : null;
                // Lf() counts as horizontal only while x is still unset, so a second Lf() falls
                // through to the vertical axis.
                if (JString.Equals(baa.bgq.mb(), keyword) || JString.Equals(baa.bgq.Lg(), keyword)
                                                 || JString.Equals(baa.bgq.Lf(), keyword) && horizontal == null)
                {
                    horizontal = values.Get(index);
                    horizontalOffset = offset == null ? float.NaN : ResolveLength(offset, box.width, null);
                }
                else
                {
                    vertical = values.Get(index);
                    verticalOffset = offset == null ? float.NaN : ResolveLength(offset, box.height, null);
                }

                index += offset == null ? 1 : 2;
            }
        }

        float x = Offset(horizontal, horizontalOffset, box.width);
        float y = Offset(vertical, verticalOffset, box.height);
        return new float[]{box.x + x, box.y + y};
    }

    /// <summary>
    /// Converts one axis value to a distance from the box's near edge, with extent as the axis
    /// size.
    /// </summary>
    private static float Offset(CssValue value, float offset, float extent)
    {
        if (value == null)
        {
            return extent / 2f;
        }

        string keyword = Keyword(value);
        if (keyword == null)
        {
            // A value that is not a keyword is a length or percentage resolved against the axis
            // size.
            return ResolveLength(value, extent, null);
        }

        bool fromFarSide = JString.Equals(keyword, baa.bgq.Lg()) || JString.Equals(keyword, baa.bgq.Mn());
        if (JString.Equals(keyword, baa.bgq.Lf()))
        {
            return extent / 2f;
        }

        // The far-side keywords Lg() and Mn() measure from the opposite edge. Example: Lg() with a
        // 10px offset on a width of 200 gives 190, and with no offset (NaN) it gives 200.
        float distance = JFloat.IsNaN(offset) ? 0f : offset;
        if (!fromFarSide)
        {
            return distance;
        }

        return extent - distance;
    }

    /// <summary>
    /// Parses the colour stops from the argument at <paramref name="first"/> on: each colour with zero or more positions, given as
    /// fractions of the gradient line (or of a full turn for conic gradients).
    /// </summary>
    /// <remarks>
    /// Missing end positions become 0 and 1, the others are spread evenly between their neighbours, and positions are made non-decreasing.
    /// A transparent stop takes its neighbours' colours with alpha 0, and between two stops of differing alpha in-between samples
    /// are added with premultiplied-alpha interpolation.
    /// </remarks>
    /// <returns>the parsed stops, or null when the gradient names no colors </returns>
    private static Stops? ParseStops(List<CssValue> args, int first, ComputedStyle style, float length, bool angular)
    {
        // Positions stay null for stops that gave none, so that the gaps can be filled in later.
        List<float?> positions = new ArrayList<float?>();
        List<Color> stopColors = new ArrayList<Color>();
        for (int index = first; index < ((Collection<CssValue>) args).Size(); index++)
        {
            Color? color = null;
            List<float?> stopPositions = new ArrayList<float?>(2);
            // Within one argument, the last colour found wins, and every non-colour part that
            // parses as a position is kept. An argument with no colour at all adds no stop.
            foreach (CssValue part in Components(args.Get(index)))
            {
                Color? parsed = ParseColor(part, style);
                if (parsed != null)
                {
                    color = parsed;
                }
                else
                {
                    float? stopAt = angular ? AnglePosition(part) : LengthPosition(part, length, style);
                    if (stopAt != null)
                    {
                        ((Collection<float?>) stopPositions).Add(stopAt);
                    }
                }
            }

            if (color != null)
            {
                if (((Collection<float?>) stopPositions).IsEmpty())
                {
                    ((Collection<float?>) positions).Add((float?) null);
                    ((Collection<Color>) stopColors).Add(color);
                }
                else
                {
                    // A colour with two positions gives two stops of the same colour, which forms
                    // a flat band.
                    foreach (float? stopAt in stopPositions)
                    {
                        ((Collection<float?>) positions).Add(stopAt);
                        ((Collection<Color>) stopColors).Add(color);
                    }
                }
            }
        }

        int count = ((Collection<Color>) stopColors).Size();
        if (count == 0)
        {
            return null;
        }

        // A single colour is duplicated so that every later step can rely on at least two stops,
        // which paints a solid fill.
        if (count == 1)
        {
            ((Collection<float?>) positions).Add((float?) null);
            ((Collection<Color>) stopColors).Add(stopColors.Get(0));
            count = 2;
        }

        if (positions.Get(0) == null)
        {
            positions.Set(0, (float?) 0f);
        }

        if (positions.Get(count - 1) == null)
        {
            positions.Set(count - 1, (float?) 1f);
        }

        // Clamps each given position to the largest one before it. Example: 0, 0.5, 0.3 becomes 0,
        // 0.5, 0.5. Null gaps are skipped here.
        float last = (float)positions.Get(0);
        for (int index = 1; index < count; index++)
        {
            float? position = positions.Get(index);
            if (position != null)
            {
                if ((float)position < last)
                {
                    positions.Set(index, (float?) last);
                }
                else
                {
                    last = (float) position;
                }
            }
        }

        // Each run of null positions is spread evenly between its neighbours. Example: 0, null,
        // null, 0.9 gives 0.3 and 0.6. The run always ends because the last position was set
        // above, and the values stay non-decreasing.
        for (int start = 1; start < count;)
        {
            if (positions.Get(start) != null)
            {
                start++;
                continue;
            }

            int end = start;
            while (positions.Get(end) == null)
            {
                end++;
            }

            float low = (float)positions.Get(start - 1);
            float high = (float)positions.Get(end);
            for (int index = start; index < end; index++)
            {
                positions.Set(index, (float?) (low + ((high - low) * (index - start + 1) / (end - start + 1))));
            }

            start = end;
        }

        List<float?> sampled = new ArrayList<float?>(count * 2);
        List<Color> sampledColors = new ArrayList<Color>(count * 2);
        for (int index = 0; index < count; index++)
        {
            Color color = stopColors.Get(index);
            float position = (float)positions.Get(index);
            // A transparent stop is replaced by its neighbours' RGB with alpha 0: the previous
            // colour comes first, then the next if it differs, at the same position. Fades then
            // keep the neighbour's hue instead of passing through black.
            if (color.GetAlpha() == 0)
            {
                Color? previous = index > 0 ? stopColors.Get(index - 1) : null;
                Color? next = index + 1 < count ? stopColors.Get(index + 1) : null;
                // When a neighbour is itself transparent or absent, the other neighbour is used
                // instead, and the stop's own colour is used when both give nothing.
                Color? before = Transparent(previous != null && previous.GetAlpha() > 0 ? previous : next);
                Color? after = Transparent(next != null && next.GetAlpha() > 0 ? next : previous);
                AddStop(sampled, sampledColors, position, before == null ? color : before);
                if (after != null && before != null && after.GetRGB() != before.GetRGB())
                {
                    AddStop(sampled, sampledColors, position, after);
                }
            }
            else
            {
                if (index > 0)
                {
                    Color previous = stopColors.Get(index - 1);
                    float previousPosition = (float)positions.Get(index - 1);
                    int previousAlpha = previous.GetAlpha();
                    // Between two visible stops of differing alpha, seven samples at eighths of
                    // the segment are added. ColorAt's straight interpolation between these
                    // samples then approximates premultiplied blending. A step from a transparent
                    // stop skips this, because that stop already carries the neighbour's RGB.
                    if (previousAlpha > 0 && previousAlpha != color.GetAlpha() && position > previousPosition)
                    {
                        for (int step = 1; step < 8; step++)
                        {
                            float fraction = step / 8f;
                            AddStop(sampled, sampledColors, previousPosition + ((position - previousPosition) * fraction), InterpolatePremultiplied(previous, color, fraction));
                        }
                    }
                }

                AddStop(sampled, sampledColors, position, color);
            }
        }

        // The result keeps the non-decreasing order of the positions, which ColorAt's linear
        // search relies on.
        Stops result = new Stops();
        result.t = new float[((Collection<float?>) sampled).Size()];
        result.c = ((Collection<Color>) sampledColors).ToArray<Color>(new Color[0]);
        for (int index = 0; index < result.t.Length; index++)
        {
            result.t[index] = (float)sampled.Get(index);
        }

        return result;
    }

    private static void AddStop(List<float?> positions, List<Color> stopColors, float position, Color color)
    {
        ((Collection<float?>) positions).Add((float?) position);
        ((Collection<Color>) stopColors).Add(color);
    }

    private static Color? Transparent(Color color)
    {
        if (color != null)
        {
            return new Color(color.GetRed(), color.GetGreen(), color.GetBlue(), 0);
        }

        return null;
    }

    /// <summary>
    /// Interpolates between two stop colours with premultiplied alpha (the alpha channel is interpolated linearly; rounded).
    /// </summary>
    private static Color InterpolatePremultiplied(Color from, Color to, float fraction)
    {
        // Channels are blended as premultiplied values and then divided back by the blended alpha.
        // Example: (200,0,0,255) to (0,0,100,51) at 0.5 gives alpha 0.6, red 100/0.6 ≈ 167 and
        // blue 10/0.6 ≈ 17, where straight blending would give red 100 and blue 50.
        float fromAlpha = from.GetAlpha() / 255f;
        float toAlpha = to.GetAlpha() / 255f;
        float alpha = fromAlpha + ((toAlpha - fromAlpha) * fraction);
        // Zero alpha would divide by zero, so it returns transparent black.
        if (alpha <= 0f)
        {
            return new Color(0, 0, 0, 0);
        }

        int red = (int) JMath.Round((from.GetRed() * fromAlpha + ((to.GetRed() * toAlpha - (from.GetRed() * fromAlpha)) * fraction)) / alpha);
        int green = (int) JMath.Round((from.GetGreen() * fromAlpha + ((to.GetGreen() * toAlpha - (from.GetGreen() * fromAlpha)) * fraction)) / alpha);
        int blue = (int) JMath.Round((from.GetBlue() * fromAlpha + ((to.GetBlue() * toAlpha - (from.GetBlue() * fromAlpha)) * fraction)) / alpha);
        return new Color(Clamp(red), Clamp(green), Clamp(blue), Clamp((int) JMath.Round(alpha * 255f)));
    }

    /// <summary>
    /// Limits a channel to the range 0 to 255.
    /// </summary>
    private static int Clamp(int value)
    {
        if (value >= 0)
        {
            if (value <= 255)
            {
                return value;
            }

            return 255;
        }

        return 0;
    }

    /// <summary>
    /// Converts a stop position to a fraction of the gradient line. Percentages are used directly,
    /// angle units are not positions here, and lengths, calc() and numbers are resolved and divided
    /// by the length.
    /// </summary>
    private static float? LengthPosition(CssValue value, float length, ComputedStyle style)
    {
        if (value is CssValue.Length cssLength)
        {
            if (cssLength.IsPercentage())
            {
                return (float?) (cssLength.value / 100f);
            }

            if (UnitMembers.IsAngle(cssLength.unit))
            {
                return null;
            }
        }
        else if (!(value is CssValue.Calc) && !(value is CssValue.Num))
        {
            return null;
        }

        // Without a positive line length every absolute position collapses to 0.
        if (length <= 0)
        {
            return (float?) 0f;
        }

        return (float?) (ResolveLength(value, length, style) / length);
    }

    /// <summary>
    /// Converts a conic stop position to a fraction of a turn, so that 90 degrees gives 0.25.
    /// Percentages are used directly, a zero length or number means 0, and any other value is not a
    /// position.
    /// </summary>
    private static float? AnglePosition(CssValue value)
    {
        if (value is CssValue.Length cssLength)
        {
            if (cssLength.IsPercentage())
            {
                return (float?) (cssLength.value / 100f);
            }

            if (UnitMembers.IsAngle(cssLength.unit))
            {
                return (float?) (UnitMembers.ToDegrees(cssLength.unit, cssLength.value) / 360f);
            }

            if (cssLength.value != 0)
            {
                return null;
            }

            return (float?) 0f;
        }

        if (value is CssValue.Num)
        {
            if (((CssValue.Num) value).value != 0)
            {
                return null;
            }

            return (float?) 0f;
        }

        return null;
    }

    private static float ResolveLength(CssValue value, float reference, ComputedStyle style)
    {
        return ComputedStyle.Resolve(value, reference, 0f);
    }

    /// <summary>
    /// Returns null for any value that is not a colour; HasColor and ParseStops both use that null
    /// to tell colours from positions.
    /// </summary>
    private static Color? ParseColor(CssValue value, ComputedStyle style)
    {
        if (value is CssValue.Color)
        {
            return ((CssValue.Color) value).Awt();
        }

        if (value is CssValue.Keyword)
        {
            string keyword = ((CssValue.Keyword) value).Lower();
            if (JString.Equals(keyword, baa.bgq.ajb()))
            {
                return new Color(0, 0, 0, 0);
            }

            if (JString.Equals(keyword, baa.bgq.ajC()))
            {
                // Without a style the ajC() keyword still counts as a colour, as black, which lets
                // HasColor detect it when called with a null style.
                if (style == null)
                {
                    return Color.BLACK;
                }

                return style.Color(baa.bgq.qf());
            }

            int? rgb = CssColors.ByName(keyword);
            if (rgb != null)
            {
                // The true flag keeps the alpha byte of the named colour's ARGB value.
                return new Color((int)rgb, true);
            }
        }

        return null;
    }

    /// <summary>
    /// Tells a leading geometry argument from a first colour stop; the null style is enough because
    /// only the presence of a colour matters here.
    /// </summary>
    private static bool HasColor(List<CssValue> values)
    {
        foreach (CssValue value in values)
        {
            if (ParseColor(value, null) != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Splits space-separated lists into their items; a comma list or a single value stays as one
    /// component.
    /// </summary>
    private static List<CssValue> Components(CssValue value)
    {
        List<CssValue> components = new ArrayList<CssValue>(4);
        if (value is CssValue.ValueList && ((CssValue.ValueList) value).separator != ',')
        {
            ((Collection<CssValue>) components).AddAll(((CssValue.ValueList) value).items);
        }
        else
        {
            ((Collection<CssValue>) components).Add(value);
        }

        return components;
    }

    /// <summary>
    /// Returns the lower-cased keyword, or null for a value that is not a keyword; several callers
    /// rely on null to spot lengths and offsets.
    /// </summary>
    private static string? Keyword(CssValue value)
    {
        if (!(value is CssValue.Keyword))
        {
            return null;
        }

        return ((CssValue.Keyword) value).Lower();
    }

    /// <summary>
    /// Index of the argument that is the given keyword, or <t>-1</t>.
    /// </summary>
    private static int IndexOf(List<CssValue> values, string keyword)
    {
        for (int index = 0; index < ((Collection<CssValue>) values).Size(); index++)
        {
            if (JString.Equals(keyword, Keyword(values.Get(index))))
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns degrees for angle units and 0 for a zero length without a percentage; any other
    /// value, percentages included, gives null.
    /// </summary>
    private static float? Angle(CssValue value)
    {
        if (value is CssValue.Length)
        {
            CssValue.Length cssLength = (CssValue.Length) value;
            if (UnitMembers.IsAngle(cssLength.unit))
            {
                return (float?) UnitMembers.ToDegrees(cssLength.unit, cssLength.value);
            }

            if (cssLength.value == 0 && !cssLength.IsPercentage())
            {
                return (float?) 0f;
            }
        }

        return null;
    }

    /// <summary>
    /// The gradient position for an arbitrary user space point.
    /// </summary>
    public double TAt(double x, double y)
    {
        // Linear: the projection onto the gradient line, divided by its squared length, so that t
        // is 0 at (x0, y0) and 1 at (x1, y1). Radial: t is 1 on the ellipse. Conic: 0 points up
        // and t grows clockwise in y-down space, so a point to the right of the centre gives 0.25.
        switch (kind)
        {
            case Kind.LINEAR:
                double dx = x1 - x0;
                double dy = y1 - y0;
                double lengthSquared = dx * dx + dy * dy;
                return lengthSquared <= 0 ? 0 : (((x - x0) * dx) + ((y - y0) * dy)) / lengthSquared;
            case Kind.RADIAL:
                double nx = (x - cx) / rx;
                double ny = (y - cy) / ry;
                return JMath.Sqrt(nx * nx + ny * ny);
            default:
            {
                double turns = (JMath.Atan2(x - cx, -(y - cy)) - from) / 6.2831853071795862d;
                // Subtracting the floor wraps negative turns into the range 0 to 1.
                return turns - JMath.Floor(turns);
            }
        }
    }

    /// <summary>
    /// The colour at a gradient position.
    /// </summary>
    /// <remarks>
    /// Repeating gradients wrap p into the range of the stops (a range of almost zero gives the average colour);
    /// positions outside the stops take the end colours.
    /// </remarks>
    public Color ColorAt(double p)
    {
        int count = t.Length;
        if (repeating)
        {
            // Wraps p into the range from t[0] to t[0]+span. Example: with t from 0.2 to 0.6 and
            // p=1.1, the offset 0.9 minus 2·0.4 leaves 0.1, so p becomes 0.3.
            double span = t[count - 1] - t[0];
            if (span <= 0.000001)
            {
                return Average();
            }

            p = t[0] + (p - t[0]) - (JMath.Floor((p - t[0]) / span) * span);
        }

        if (p <= t[0])
        {
            return colors[0];
        }

        if (p >= t[count - 1])
        {
            return colors[count - 1];
        }

        // The first loop finds the first stop at or beyond p. The second moves past stops that
        // equal p, so at a hard stop the last of the coinciding colours wins.
        int index = 1;
        while (index < count && t[index] < p)
        {
            index++;
        }

        while (index + 1 < count && t[index + 1] <= p)
        {
            index++;
        }

        float width = (float)(t[index] - t[index - 1]);
        // A zero-width segment is a hard stop and returns the later colour without dividing.
        if (width <= 0)
        {
            return colors[index];
        }

        float fraction = (float)((p - t[index - 1]) / width);
        return Interpolate(colors[index - 1], colors[index], fraction);
    }

    /// <summary>
    /// Straight interpolation of each ARGB channel. ParseStops' extra samples already cover
    /// premultiplied blending where alpha changes.
    /// </summary>
    private static Color Interpolate(Color from, Color to, float fraction)
    {
        return new Color(Clamp((int)JMath.Round(from.GetRed() + ((to.GetRed() - from.GetRed()) * fraction))),
                                Clamp((int)JMath.Round(from.GetGreen() + ((to.GetGreen() - from.GetGreen()) * fraction))),
                                Clamp((int)JMath.Round(from.GetBlue() + ((to.GetBlue() - from.GetBlue()) * fraction))),
                                Clamp((int)JMath.Round(from.GetAlpha() + ((to.GetAlpha() - from.GetAlpha()) * fraction))));
    }

    /// <summary>
    /// The average colour of all stops, weighted by the length of each segment.
    /// </summary>
    public Color Average()
    {
        // Each segment counts as the midpoint of its two end colours, weighted by its share of the
        // span. Example: red at 0 and blue at 1 give an equal mix. A span of zero returns the last
        // colour.
        int count = t.Length;
        float span = t[count - 1] - t[0];
        if (span <= 0)
        {
            return colors[count - 1];
        }

        double red = 0, green = 0, blue = 0, alpha = 0;
        for (int index = 1; index < count; index++)
        {
            double weight = (t[index] - t[index - 1]) / span;
            Color low = colors[index - 1];
            Color high = colors[index];
            red += weight * (low.GetRed() + high.GetRed()) / 2;
            green += weight * (low.GetGreen() + high.GetGreen()) / 2;
            blue += weight * (low.GetBlue() + high.GetBlue()) / 2;
            alpha += weight * (low.GetAlpha() + high.GetAlpha()) / 2;
        }

        return new Color(Clamp((int)JMath.Round(red)), Clamp((int)JMath.Round(green)), Clamp((int)JMath.Round(blue)),
                                Clamp((int)JMath.Round(alpha)));
    }

    /// <summary>
    /// True when any stop is below full alpha, including the samples ParseStops added.
    /// </summary>
    public bool HasAlpha()
    {
        foreach (Color color in colors)
        {
            if (color.GetAlpha() < 255)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The gradient position range that a rectangle maps into.
    /// </summary>
    /// <remarks>
    /// It's derived from the rectangle's corners; conic gradients always cover the whole range.
    /// For radial gradients the minimum is taken at the point of the rectangle nearest to the centre.
    /// </remarks>
    public double[] TRange(Rectangle2D r)
    {
        // Conic t is always wrapped into 0 to 1, so the whole range is returned without sampling
        // corners.
        if (kind == Kind.CONIC)
        {
            return new double[]{0, 1};
        }

        double[] xs = new double[]{((RectangularShape) r).GetMinX(), ((RectangularShape) r).GetMaxX()};
        double[] ys = new double[]{((RectangularShape) r).GetMinY(), ((RectangularShape) r).GetMaxY()};
        double min = double.MaxValue;
        double max = double.MinValue;
        // Linear t is affine, so both of its extremes lie at corners. Radial t is convex, so its
        // maximum is also at a corner.
        foreach (double x in xs)
        {
            foreach (double y in ys)
            {
                double position = TAt(x, y);
                min = JMath.Min(min, position);
                max = JMath.Max(max, position);
            }
        }

        if (kind == Kind.RADIAL)
        {
            /* the smallest t lies at the point of the rectangle nearest to the centre, which need not be a corner */
            double nearestX = JMath.Max(((RectangularShape) r).GetMinX(), JMath.Min((double) cx, ((RectangularShape) r).GetMaxX()));
            double nearestY = JMath.Max(((RectangularShape) r).GetMinY(), JMath.Min((double) cy, ((RectangularShape) r).GetMaxY()));
            // Clamping the centre into the rectangle gives its nearest point, so a centre inside
            // the rectangle gives a minimum of 0.
            min = TAt(nearestX, nearestY);
        }

        return new double[]{min, max};
    }

    /// <summary> 1 = Transparency#OPAQUE, 3 = Transparency#TRANSLUCENT </summary>
    public int GetTransparency()
    {
        // Opaque only when every stop is fully opaque.
        if (!HasAlpha())
        {
            return 1;
        }

        return 3;
    }

    /// <summary>
    /// Builds a context that maps device pixels back into user space. A transform with no inverse
    /// falls back to identity, so device coordinates are then used directly as user coordinates.
    /// </summary>
    public PaintContext CreateContext(ColorModel cm, Rectangle deviceBounds, Rectangle2D userBounds, AffineTransform xform,
                    RenderingHints hints)
    {
        AffineTransform inverse;
        try
        {
            inverse = xform.CreateInverse();
        }
        catch (NoninvertibleTransformException )
        {
            inverse = new AffineTransform();
        }

        // Colours come from Color.GetRGB as non-premultiplied ARGB ints, which is the layout the
        // 32-bit direct model below describes.
        AffineTransform toUser = inverse;
        /* The ARGB colour model, 32 bits per pixel. */
        ColorModel model = new DirectColorModel(32, 16711680, 65280, 255, -16777216);
        return new Anon_PaintContext_1(this, model, toUser);
    }

    /// <summary>
    /// Mutable holder that ParseStops uses to return positions and colours together; the two arrays
    /// are parallel.
    /// </summary>
    public sealed class Stops
    {
        public float[] t;
        public Color[] c;

        public Stops()
        {
        }
    }

    /// <summary>
    /// Context created per CreateContext call; it holds the gradient, the pixel model and the
    /// device-to-user transform, and it keeps no raster between calls.
    /// </summary>
    public sealed class Anon_PaintContext_1 : PaintContext
    {
        public readonly CssGradient outer__;
        public readonly ColorModel model;
        public readonly AffineTransform toUser;

        public Anon_PaintContext_1(CssGradient outer__, ColorModel model, AffineTransform toUser)
        {
            this.outer__ = outer__;
            this.model = model;
            this.toUser = toUser;
        }

        /// <summary>
        /// Nothing to release, since every raster is created fresh in GetRaster.
        /// </summary>
        public void Dispose()
        {
        }

        public ColorModel GetColorModel()
        {
            return model;
        }

        /// <summary>
        /// Fills a new w×h raster whose (0,0) element stands for device pixel (x, y), computing one
        /// row at a time and then copying it in.
        /// </summary>
        public Raster GetRaster(int x, int y, int w, int h)
        {
            WritableRaster raster = model.CreateCompatibleWritableRaster(w, h);
            int[] row = new int[w];
            Point2D.Double point = new Point2D.Double();
            for (int py = 0; py < h; py++)
            {
                for (int px = 0; px < w; px++)
                {
                    // Samples at the pixel centre, then transforms the point in place into user
                    // space before TAt is applied.
                    point.SetLocation(x + px + 0.5, y + py + 0.5);
                    toUser.Transform(point, point);
                    row[px] = outer__.ColorAt(outer__.TAt(point.x, point.y)).GetRGB();
                }

                raster.SetDataElements(0, py, w, 1, row);
            }

            return raster;
        }
    }

    public enum Kind
    {
        LINEAR,
        RADIAL,
        CONIC
    }
}

/*
 * Provides static helpers for CssRuntime that backslash-escape characters in CSS values and names,
 * and that convert a parsed number or length into a Util.Length. ToLength picks the Length type
 * from the unit. Physical units are converted to pixels through a points-per-pixel scale, unless
 * the caller asks for them to be kept. Angles are returned as fixed degree values.
 */
namespace RallaLix.Engine.Html.Doc.Css;

public sealed partial class CssRuntime : CssConstants
{
    public static string EscapeCSS(string value)
    {
        var escaped = new Java.Lang.StringBuilder();
        for (int i = Java.Lang.JString.Length(value), idx = 0; idx < i; idx++)
        {
            char c = Java.Lang.JString.CharAt(value, idx);
            // Each of these nine characters gets a backslash in front of it, and every other
            // character is copied as is; for example a,b becomes a\,b.
            if (c == '!' || c == '"' || c == '\'' || c == ',' || c == ':' || c == ';' || c == '\\' || c == '{' || c == '}')
            {
                escaped.Append('\\');
            }
            escaped.Append(c);
        }
        return escaped.ToString();
    }

    public static string EscapeCSSname(string name)
    {
        var escaped = new Java.Lang.StringBuilder();
        for (int i = Java.Lang.JString.Length(name), idx = 0; idx < i; idx++)
        {
            char c = Java.Lang.JString.CharAt(name, idx);
            // Because && binds tighter than ||, a hyphen is escaped only at index 0, while colons
            // and dots are escaped anywhere; for example -a:b.c becomes \-a\:b\.c.
            if (c == '-' && idx == 0 || c == ':' || c == '.')
            {
                escaped.Append('\\');
            }
            escaped.Append(c);
        }
        return escaped.ToString();
    }

    public static void ClearCache()
    {
    }

    public static Util.Length ToLength(RallaLix.Engine.Css.CSSValue lvalue, float scaleFactor, bool keepPhysicalUnits)
    {
        // Any value that is neither a length nor a number yields the default zero length.
        if (!(lvalue is RallaLix.Engine.Css.CSSLength) && !(lvalue is RallaLix.Engine.Css.CSSNumber))
        {
            return Util.Length.DEFAULT_0;
        }

        double pixelsPerPoint = PIXELS_PER_POINT;
        // A positive scaleFactor replaces the default ratio with its reciprocal; for example 0.5
        // gives 2 pixels per point, while zero or a negative value keeps PIXELS_PER_POINT.
        if (scaleFactor > 0.0f)
        {
            pixelsPerPoint = 1.0f / scaleFactor;
        }

        double value;
        string unit = null;

        if (lvalue is RallaLix.Engine.Css.CSSNumber)
        {
            value = Java.Lang.JNumber.DoubleValue(((RallaLix.Engine.Css.CSSNumber)lvalue).GetNumber());
        }
        else
        {
            value = ((RallaLix.Engine.Css.CSSLength)lvalue).GetValue();
            unit = ((RallaLix.Engine.Css.CSSLength)lvalue).GetUnit();
        }

        // A bare number has a null unit, so it is treated like px as a fixed value.
        if (unit is null || Java.Lang.JString.Equals(CSS_PX, unit))
        {
            return Util.Length.Instance(Util.Length.Type.Fixed, value);
        }
        if (Java.Lang.JString.Equals(CSS_EM, unit))
        {
            return Util.Length.Instance(Util.Length.Type.Relative, value);
        }
        if (Java.Lang.JString.Equals(CSS_REM, unit))
        {
            return Util.Length.Instance(Util.Length.Type.RootRelative, value);
        }
        if (Java.Lang.JString.Equals(CSS_EX, unit))
        {
            // An ex counts as half an em, so 3ex becomes a relative 1.5.
            return Util.Length.Instance(Util.Length.Type.Relative, value / 2.0);
        }
        if (Java.Lang.JString.Equals(CSS_PERCENTAGE, unit))
        {
            // Percentages are stored as fractions, so 50% becomes 0.5.
            return Util.Length.Instance(Util.Length.Type.Percent, value / 100.0);
        }
        if (Java.Lang.JString.Equals(CSS_CM, unit))
        {
            if (!keepPhysicalUnits)
            {
                // Multiplying by 10 turns centimetres into millimetres before the
                // millimetre-to-point factor is applied. With keepPhysicalUnits, the raw value is
                // kept and tagged with its unit instead.
                return Util.Length.Instance(Util.Length.Type.Fixed, value * 10 * POINTS_PER_MM * pixelsPerPoint);
            }
            else
            {
                return Util.Length.Instance(Util.Length.Type.Fixed, value, Util.Length.PhysicalUnit.CM);
            }
        }
        if (Java.Lang.JString.Equals(CSS_MM, unit))
        {
            if (!keepPhysicalUnits)
            {
                return Util.Length.Instance(Util.Length.Type.Fixed, value * POINTS_PER_MM * pixelsPerPoint);
            }
            else
            {
                return Util.Length.Instance(Util.Length.Type.Fixed, value, Util.Length.PhysicalUnit.MM);
            }
        }
        if (Java.Lang.JString.Equals(CSS_IN, unit))
        {
            if (!keepPhysicalUnits)
            {
                return Util.Length.Instance(Util.Length.Type.Fixed, value * POINTS_PER_INCH * pixelsPerPoint);
            }
            else
            {
                return Util.Length.Instance(Util.Length.Type.Fixed, value, Util.Length.PhysicalUnit.IN);
            }
        }
        if (Java.Lang.JString.Equals(CSS_PT, unit))
        {
            if (!keepPhysicalUnits)
            {
                return Util.Length.Instance(Util.Length.Type.Fixed, value * pixelsPerPoint);
            }
            else
            {
                return Util.Length.Instance(Util.Length.Type.Fixed, value, Util.Length.PhysicalUnit.PT);
            }
        }
        if (Java.Lang.JString.Equals(CSS_PC, unit) || Java.Lang.JString.Equals(CSS_PICA, unit))
        {
            if (!keepPhysicalUnits)
            {
                // One pica counts as 12 points, so 2pc becomes 24 points times pixelsPerPoint.
                return Util.Length.Instance(Util.Length.Type.Fixed, value * 12 * pixelsPerPoint);
            }
            else
            {
                return Util.Length.Instance(Util.Length.Type.Fixed, value, Util.Length.PhysicalUnit.PA);
            }
        }
        if (Java.Lang.JString.Equals(CSS_DEG, unit))
        {
            // Degrees pass through without being wrapped into one turn, unlike rad, grad and turn.
            return Util.Length.Instance(Util.Length.Type.Fixed, value);
        }
        if (Java.Lang.JString.Equals(CSS_RAD, unit))
        {
            // Radians and grads come back in degrees within one turn: pi rad gives 180, 100grad
            // gives 90. Negative input keeps its sign, as % does.
            return Util.Length.Instance(Util.Length.Type.Fixed, value % (2.0 * System.Math.PI) * 180.0 / System.Math.PI);
        }
        if (Java.Lang.JString.Equals(CSS_GRAD, unit))
        {
            return Util.Length.Instance(Util.Length.Type.Fixed, value % 400.0 * 360.0 / 400.0);
        }
        if (Java.Lang.JString.Equals(CSS_TURN, unit))
        {
            // The turn count is converted to degrees and then wrapped; for example 1.25turn gives
            // 450, which % 360 reduces to 90.
            return Util.Length.Instance(Util.Length.Type.Fixed, (value * 360.0) % 360.0);
        }
        if (Java.Lang.JString.Equals(CSS_FR, unit))
        {
            return Util.Length.Instance(Util.Length.Type.Fraction, value);
        }
        // Any unit not listed above falls back to the default zero length.
        return Util.Length.DEFAULT_0;
    }
}

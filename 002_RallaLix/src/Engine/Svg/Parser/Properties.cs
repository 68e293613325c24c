using RallaLix.Awt;
using RallaLix.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Org.Xml.Sax;

namespace RallaLix.Engine.Svg.Parser;

/// <summary>
/// The attributes of one SVG element together with the style the CSS cascade found for it. Style
/// values (GetString, GetFloat, GetColor, GetNumberParseAttr) come from the cascade first and then
/// from the attribute of the same name; the *Attr getters read only the attribute. Numbers are read
/// up to their unit, so "12px" gives 12.
/// </summary>
public class Properties
{
    private readonly Attributes atts;

    private readonly InlineRule style;

    public Properties(Attributes atts, InlineRule style)
    {
        this.atts = atts;
        this.style = style;
    }

    public virtual string GetStringAttr(string name)
    {
        return atts == null ? null : atts.GetValue(name);
    }

    public virtual string GetStringAttr(string name, string defaultValue)
    {
        string value = GetStringAttr(name);
        return value == null ? defaultValue : value;
    }

    public virtual string GetString(string name)
    {
        object value = style == null ? null : style.Get(name);
        if (value != null)
        {
            return JString.Trim(value.ToString());
        }
        return GetStringAttr(name);
    }

    public virtual float? GetFloatAttr(string name)
    {
        return ParseFloat(GetStringAttr(name));
    }

    public virtual float? GetFloatAttr(string name, float? defaultValue)
    {
        float? value = GetFloatAttr(name);
        return value.HasValue ? value : defaultValue;
    }

    public virtual float? GetFloat(string name)
    {
        return ParseFloat(GetString(name));
    }

    public virtual float? GetFloat(string name, float? defaultValue)
    {
        float? value = GetFloat(name);
        return value.HasValue ? value : defaultValue;
    }

    /// <summary>
    /// Reads an attribute that may be a percentage of reference. A missing attribute gives
    /// reference.
    /// </summary>
    public virtual float? GetScalledFloatAttr(string name, float? reference)
    {
        string value = GetStringAttr(name);
        if (value == null)
        {
            return reference;
        }
        return CalcScalledFloatAttr(value, reference.HasValue ? reference.Value : 0);
    }

    /// <summary>"25%" of 200 gives 50; a plain number is returned as it is.</summary>
    public static float? CalcScalledFloatAttr(string value, float reference)
    {
        if (value == null)
        {
            return null;
        }
        value = JString.Trim(value);
        if (JString.EndsWith(value, "%"))
        {
            float? percent = ParseFloat(JString.Substring(value, 0, JString.Length(value) - 1));
            return percent.HasValue ? percent.Value * reference / 100 : null;
        }
        return ParseFloat(value);
    }

    public virtual Numbers GetNumberParseAttr(string name)
    {
        string value = GetString(name);
        return value == null ? null : Numbers.ParseNumbers(value);
    }

    /// <summary>
    /// Reads a color: "none" gives a transparent color, "currentColor" the color property. When
    /// the element sets no fill or stroke, the one of ctx is taken, as both are inherited.
    /// </summary>
    public virtual Color GetColor(string name, Context ctx)
    {
        string value = GetString(name);
        if (value == null)
        {
            if (ctx != null && JString.Equals("fill", name))
            {
                return ctx.fillColor;
            }
            if (ctx != null && JString.Equals("stroke", name))
            {
                return ctx.strokeColor;
            }
            return null;
        }
        if (JString.EqualsIgnoreCase("currentColor", value))
        {
            string color = GetString("color");
            return color == null ? (ctx == null ? null : ctx.fillColor) : ParseColor(color);
        }
        return ParseColor(value);
    }

    /// <summary>
    /// Reads "#rgb", "#rrggbb", "rgb(r, g, b)" (numbers or percentages), "rgba(r, g, b, a)",
    /// "none" and the CSS color names. Anything else gives null.
    /// </summary>
    private static Color ParseColor(string value)
    {
        string v = JString.ToLowerCase(JString.Trim(value), Locale.ROOT);
        if (JString.Equals("none", v) || JString.Equals("transparent", v))
        {
            return new Color(0, 0, 0, 0);
        }
        if (JString.StartsWith(v, "#"))
        {
            string hex = JString.Substring(v, 1);
            try
            {
                if (JString.Length(hex) == 3)
                {
                    int rgb = JInteger.ParseInt(hex, 16);
                    return new Color(((rgb >> 8) & 0xF) * 17, ((rgb >> 4) & 0xF) * 17, (rgb & 0xF) * 17);
                }
                if (JString.Length(hex) == 6)
                {
                    return new Color(JInteger.ParseInt(hex, 16));
                }
            }
            catch (NumberFormatException)
            {
            }
            return null;
        }
        if (JString.StartsWith(v, "rgb"))
        {
            int open = JString.IndexOf(v, '(');
            int close = JString.IndexOf(v, ')');
            if (open < 0 || close < open)
            {
                return null;
            }
            string[] parts = JString.Split(JString.Substring(v, open + 1, close), "[,\\s/]+");
            ArrayList<string> channels = new ArrayList<string>();
            foreach (string part in parts)
            {
                if (JString.Length(part) > 0)
                {
                    channels.Add(part);
                }
            }
            if (channels.Size() < 3)
            {
                return null;
            }
            int alpha = 255;
            if (channels.Size() > 3)
            {
                float? a = CalcScalledFloatAttr(channels.Get(3), 1);
                if (!a.HasValue)
                {
                    return null;
                }
                alpha = Clamp(a.Value * 255);
            }
            float?[] c = new float?[3];
            for (int i = 0; i < 3; i++)
            {
                c[i] = CalcScalledFloatAttr(channels.Get(i), 255);
                if (!c[i].HasValue)
                {
                    return null;
                }
            }
            return new Color(Clamp(c[0].Value), Clamp(c[1].Value), Clamp(c[2].Value), alpha);
        }
        RallaLix.Engine.Html.Doc.Color named = RallaLix.Engine.Html.Doc.Color.GetColor(v);
        return named == null ? null : named.ToAWTColor();
    }

    private static int Clamp(float channel)
    {
        return (int)JMath.Round(JMath.Max(0f, JMath.Min(255f, channel)));
    }

    /// <summary>The leading number of value, e.g. 12.5 for "12.5px"; null when there is none.</summary>
    private static float? ParseFloat(string value)
    {
        if (value == null)
        {
            return null;
        }
        Numbers numbers = Numbers.ParseNumbers(value);
        return numbers.numbers.Size() == 0 ? null : numbers.GetNumber(0);
    }
}

using System.Collections.Concurrent;

namespace RallaLix.Engine.Html.Engine.Css
{

    /// <summary>
    /// A resolved CSS property value. Values are typed (keyword, length,
    /// number, colour, string, function) so the cascade and layout read
    /// computed values without re-parsing strings; <see cref="CssText"/> always
    /// reproduces a canonical declaration string.
    /// </summary>
    public abstract class CssValue
    {
        /// <summary>The canonical CSS text for this value.</summary>
        public abstract string CssText();

        public override string ToString()
        {
            return CssText();
        }

        /// <summary>True when the value is the given keyword (case-insensitive).</summary>
        public virtual bool IsKeyword(string kw)
        {
            return false;
        }

        /// <summary>True for lengths (px, pt, cm, in, …); percentages are separate.</summary>
        public virtual bool IsLength()
        {
            return false;
        }

        /// <summary>True for unitless numbers (line-height '1.5', opacity etc.).</summary>
        public virtual bool IsNumber()
        {
            return false;
        }

        /// <summary>True for percentages.</summary>
        public virtual bool IsPercentage()
        {
            return false;
        }

        public virtual bool IsAuto()
        {
            return IsKeyword("auto");
        }

        public virtual bool IsNone()
        {
            return IsKeyword("none");
        }

        /// <summary>
        /// The cache is concurrent because the shared keyword values are looked up from many places
        /// at once.
        /// </summary>
        private static readonly System.Collections.Generic.IDictionary<string, CssValue.Keyword> CACHE = new System.Collections.Concurrent.ConcurrentDictionary<string, CssValue.Keyword>();
        /// <summary>The canonical 'auto' keyword.</summary>
        public static readonly CssValue.Keyword AUTO = Keyword_("auto");
        /// <summary>The canonical 'none' keyword.</summary>
        public static readonly CssValue.Keyword NONE_KW = Keyword_("none");
        /// <summary>The canonical 'normal' keyword.</summary>
        public static readonly CssValue.Keyword NORMAL = Keyword_("normal");
        /// <summary>The canonical 'inherit' keyword.</summary>
        public static readonly CssValue.Keyword INHERIT = Keyword_("inherit");
        /// <summary>The canonical 'initial' keyword.</summary>
        public static readonly CssValue.Keyword INITIAL = Keyword_("initial");
        /// <summary>The canonical 'unset' keyword.</summary>
        public static readonly CssValue.Keyword UNSET = Keyword_("unset");
        /// <summary>A zero pixel length.</summary>
        public static readonly CssValue.Length ZERO = new CssValue.Length(0, Unit.PX);
        /// <summary>The fully transparent colour.</summary>
        public static readonly CssValue.Color TRANSPARENT = new CssValue.Color(0);
        /// <summary>Opaque black.</summary>
        public static readonly CssValue.Color BLACK = new CssValue.Color(unchecked((int)0xFF000000));
        /// <summary>Keyword texts, lower case as keywords are compared.</summary>
        public const string VALUE_ALL = "all";
        public const string VALUE_AUTO = "auto";
        public const string VALUE_BORDER_BOX = "border-box";
        public const string VALUE_HIDDEN = "hidden";
        public const string VALUE_MEDIUM = "medium";
        public const string VALUE_NONE = "none";
        public const string VALUE_THICK = "thick";
        public const string VALUE_THIN = "thin";

        /// <summary>The cached keyword instance for the given name.</summary>
        /// <param name="s">The keyword text.</param>
        /// <returns>The cached keyword.</returns>
        public static CssValue.Keyword Keyword_(string s)
        {
            CssValue.Keyword kw;
            // The check followed by the store is not atomic; two threads may each create a
            // keyword, and the later one replaces the earlier.
            CACHE.TryGetValue(s, out kw);
            if (kw == null)
            {
                kw = new CssValue.Keyword(s);
                // Keys keep their case, so "Auto" and "auto" are cached separately; they are still
                // equal through Equals.
                CACHE[s] = kw;
            }
            return kw;
        }

        /// <summary>A pixel length value.</summary>
        /// <param name="v">The value to store.</param>
        /// <returns>The resulting CssValue.Length.</returns>
        public static CssValue.Length Px(float v)
        {
            return new CssValue.Length(v, Unit.PX);
        }

        /// <summary>A percentage value.</summary>
        /// <param name="v">The value to store.</param>
        /// <returns>The resulting CssValue.Length.</returns>
        public static CssValue.Length Percent(float v)
        {
            return new CssValue.Length(v, Unit.PERCENT);
        }

        /// <summary>A unitless numeric value.</summary>
        /// <param name="v">The value to store.</param>
        /// <returns>The resulting CssValue.Num.</returns>
        public static CssValue.Num Number(float v)
        {
            return new CssValue.Num(v);
        }

        /// <summary>A colour from an ARGB integer.</summary>
        /// <param name="argb">The argb.</param>
        /// <returns>The resulting CssValue.Color.</returns>
        public static CssValue.Color Color_(int argb)
        {
            return new CssValue.Color(argb);
        }

        /// <summary>
        /// A space- (or comma-) separated list of values collapses to a single
        /// value when there is only one item (e.g. `margin: 5px`).
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="sep">The separator.</param>
        /// <returns>The resulting CssValue.</returns>
        public static CssValue List(RallaLix.Java.Util.List<CssValue> items, char sep)
        {
            // A list of one item returns that item itself, never a ValueList of length one.
            if (items.Size() == 1)
            {
                return items.Get(0);
            }
            // Lists of zero items still become a ValueList, whose text is empty.
            return new CssValue.ValueList(items, sep);
        }

        /// <summary>Float formatting without a trailing ".0" or grouping.</summary>
        /// <param name="f">The float value.</param>
        /// <returns>The formatted number.</returns>
        public static string Trim(float f)
        {
            // Whole numbers print with no decimal point, for example 5f gives "5".
            if (f == (long)(f))
            {
                return System.Convert.ToString((long)(f));
            }
            // Other values are rounded to four decimals and trailing zeros removed, so 1.5f gives
            // "1.5000" and then "1.5".
            string s = f.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
            while (s.EndsWith("0"))
            {
                s = s.Substring(0, s.Length - 1);
            }
            if (s.EndsWith("."))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s;
        }

        /// <summary>A keyword such as "solid" or "inherit".</summary>
        public sealed class Keyword : CssValue
        {
            /// <summary>The raw keyword as written.</summary>
            public readonly string value;
            /// <summary>
            /// Computed once here so that matching and hashing never need to lower-case again.
            /// </summary>
            internal readonly string lower;

            internal Keyword(string value)
            {
                this.value = value;
                this.lower = value.ToLowerInvariant();
            }

            /// <summary>The lower-cased keyword used for matching.</summary>
            /// <returns>The lower-cased keyword.</returns>
            public string Lower()
            {
                return lower;
            }

            public override bool IsKeyword(string kw)
            {
                // Only the stored value is lower-cased, so kw must already be lower case:
                // IsKeyword("Auto") is always false.
                return lower.Equals(kw);
            }

            public override string CssText()
            {
                return value;
            }

            public override bool Equals(object o)
            {
                // Equality ignores case, which agrees with GetHashCode using the lower-cased text.
                return o is CssValue.Keyword && ((CssValue.Keyword)o).lower.Equals(lower);
            }

            public override int GetHashCode()
            {
                return lower.GetHashCode();
            }
        }

        /// <summary>
        /// A CSS length: a number plus a unit. Percentages are distinct from
        /// absolute lengths — a percentage resolves only against a containing
        /// block, which the layout supplies.
        /// </summary>
        public sealed class Length : CssValue
        {
            /// <summary>The numeric value in this length's unit.</summary>
            public readonly float value;
            /// <summary>The length unit (px, pt, %…).</summary>
            public readonly Unit? unit;

            /// <summary>Create a length with the given value and unit.</summary>
            /// <param name="value">The value to store.</param>
            /// <param name="unit">The CSS unit (see Unit).</param>
            public Length(float value, Unit? unit)
            {
                this.value = value;
                this.unit = unit;
            }

            public override bool IsLength()
            {
                // Every unit other than percent counts as a length, including NONE.
                return unit != Unit.PERCENT;
            }

            public override bool IsPercentage()
            {
                return unit == Unit.PERCENT;
            }

            /// <summary>The length in pixels; percentages return the value unchanged (the layout resolves them against its context).</summary>
            public float Px()
            {
                // Only absolute units are converted; relative ones such as em pass through
                // unchanged before the clamp.
                return ComputedStyle.ClampLength(UnitMembers.IsAbsolute(unit) ? UnitMembers.ToPixels(unit, value) : value);
            }

            public override string CssText()
            {
                return Trim(value) + UnitMembers.Suffix(unit);
            }

            public override bool Equals(object o)
            {
                if (!(o is CssValue.Length))
                {
                    return false;
                }
                CssValue.Length l = (CssValue.Length)o;
                // Compares bit patterns, so 0 and -0 differ and NaN equals NaN, which keeps Equals
                // consistent with GetHashCode.
                return l.unit == unit && FloatBits(l.value) == FloatBits(value);
            }

            public override int GetHashCode()
            {
                return FloatBits(value) * 31 + unit.GetHashCode();
            }

            /// <summary>The bit pattern of a float, with every NaN mapped to one value.</summary>
            private static int FloatBits(float f)
            {
                return float.IsNaN(f) ? 0x7fc00000 : System.BitConverter.SingleToInt32Bits(f);
            }
        }

        /// <summary>A unitless number (line-height 1.5, opacity, z-index).</summary>
        public sealed class Num : CssValue
        {
            /// <summary>The numeric value of this unitless number.</summary>
            public readonly float value;

            /// <summary>Create a unitless number.</summary>
            /// <param name="value">The value to store.</param>
            public Num(float value)
            {
                this.value = value;
            }

            public override bool IsNumber()
            {
                return true;
            }

            public override string CssText()
            {
                return Trim(value);
            }
        }

        /// <summary>A resolved colour as a packed ARGB value, alpha included.</summary>
        public sealed class Color : CssValue
        {
            /// <summary>The packed ARGB colour value.</summary>
            public readonly int argb;

            public Color(int argb)
            {
                this.argb = argb;
            }

            /// <summary>The alpha component (0–255).</summary>
            /// <returns>The alpha component.</returns>
            public int Alpha()
            {
                // The shift copies the sign bit, so the mask is needed to keep alpha in the range
                // 0–255.
                return ((argb >> 24) & 0xFF);
            }

            /// <summary>The AWT colour this value maps to.</summary>
            /// <returns>The awt colour.</returns>
            public RallaLix.Awt.Color Awt()
            {
                // The second argument keeps the alpha byte, so transparency is kept.
                return new RallaLix.Awt.Color(argb, true);
            }

            public override string CssText()
            {
                int alpha = Alpha();
                if (alpha == 0xFF)
                {
                    // Opaque colours print as six-digit lower-case hex, for example 0xFFFF8000
                    // gives "#ff8000".
                    return "#" + (argb & 0xFFFFFF).ToString("x6", System.Globalization.CultureInfo.InvariantCulture);
                }
                // Otherwise alpha is printed as a fraction, for example alpha 128 gives
                // rgba(…,0.502).
                return "rgba(" + (((argb >> 16) & 0xFF).ToString()) + "," + (((argb >> 8) & 0xFF).ToString()) + "," + ((argb & 0xFF).ToString()) + "," + (Trim(alpha / 255f)) + ")";
            }

            public override bool Equals(object o)
            {
                return o is CssValue.Color && ((CssValue.Color)o).argb == argb;
            }

            public override int GetHashCode()
            {
                return argb;
            }
        }

        /// <summary>A quoted string (content: '…').</summary>
        public sealed class Str : CssValue
        {
            /// <summary>The underlying string value.</summary>
            public readonly string value;

            /// <summary>Create a string value.</summary>
            /// <param name="value">The value to store.</param>
            public Str(string value)
            {
                this.value = value;
            }

            public override string CssText()
            {
                // Only double quotes are escaped; backslashes in the value are written out
                // unchanged.
                return "\"" + value.Replace("\"", "\\\"") + "\"";
            }
        }

        /// <summary>A url() reference (background images).</summary>
        public sealed class Url : CssValue
        {
            /// <summary>The underlying url string.</summary>
            public readonly string url;

            /// <summary>Create a URL reference.</summary>
            /// <param name="url">The url string.</param>
            public Url(string url)
            {
                this.url = url;
            }

            public override string CssText()
            {
                // The url is written unquoted, so it is printed back exactly as it is stored.
                return "url(" + url + ")";
            }
        }

        /// <summary>
        /// A functional notation (rgb(…), calc(…)).
        /// </summary>
        public sealed class Function : CssValue
        {
            /// <summary>The function name without parentheses.</summary>
            public readonly string name;
            /// <summary>The function's arguments.</summary>
            public readonly RallaLix.Java.Util.List<CssValue> args;

            /// <summary>Create a function notation value with the given arguments.</summary>
            /// <param name="name">The function name.</param>
            /// <param name="args">The arguments.</param>
            public Function(string name, RallaLix.Java.Util.List<CssValue> args)
            {
                // Names are stored lower case, so "RGB" and "rgb" print the same way.
                this.name = name.ToLowerInvariant();
                // Copied and wrapped as read-only, so later changes to the caller's list do not
                // reach this value.
                this.args = RallaLix.Java.Util.Collections.UnmodifiableList(new RallaLix.Java.Util.ArrayList<CssValue>(args));
            }

            /// <summary>The i-th argument, or null.</summary>
            /// <param name="i">The index into the collection.</param>
            /// <returns>The resulting CssValue.</returns>
            public CssValue Arg(int i)
            {
                // Indices past the end return null instead of throwing; a negative index is passed
                // on to Get.
                return i < args.Size() ? args.Get(i) : null;
            }

            /// <summary>The number of arguments.</summary>
            /// <returns>The integer result.</returns>
            public int ArgCount()
            {
                return args.Size();
            }

            public override string CssText()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(name).Append('(');
                for (int i = 0; i < args.Size(); i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    sb.Append(args.Get(i).CssText());
                }
                return sb.Append(')').ToString();
            }
        }

        /// <summary>
        /// A CSS calc() expression flattened to its linear form
        /// <c>percent% + px</c>, which is what the layout can resolve against a
        /// known containing-block width.
        /// </summary>
        public sealed class Calc : CssValue
        {
            /// <summary>The percentage component of this calc() expression.</summary>
            public readonly float percent;
            /// <summary>The pixel component of this calc() expression.</summary>
            public readonly float px;

            /// <summary>Create a calc() expression with the given percent and pixel parts.</summary>
            /// <param name="percent">The percentage part of the calc() expression.</param>
            /// <param name="px">The pixel part of the calc() expression.</param>
            public Calc(float percent, float px)
            {
                this.percent = percent;
                this.px = px;
            }

            /// <summary>Resolve against a containing-block size in pixels.</summary>
            /// <param name="base_">The base size (e.g. containing width) in pixels.</param>
            /// <returns>The resolved size in pixels.</returns>
            public float Resolve(float base_)
            {
                // For example 50% + 10px against a base of 200 gives 0.5 × 200 + 10 = 110.
                return percent / 100.0f * base_ + px;
            }

            public override string CssText()
            {
                // A negative px part prints as "+-", for example calc(100%+-20px).
                return "calc(" + (Trim(percent)) + "%+" + (Trim(px)) + "px)";
            }
        }

        /// <summary>An ordered list of values (multi-value shorthands such as
        /// margins or background-position).</summary>
        public sealed class ValueList : CssValue
        {
            /// <summary>The items in this list.</summary>
            public readonly RallaLix.Java.Util.List<CssValue> items;
            /// <summary>The character separator used between the items.</summary>
            public readonly char separator;

            /// <summary>Create a value list with the given items and separator.</summary>
            /// <param name="items">The items.</param>
            /// <param name="separator">The separator.</param>
            public ValueList(RallaLix.Java.Util.List<CssValue> items, char separator)
            {
                this.items = RallaLix.Java.Util.Collections.UnmodifiableList(new RallaLix.Java.Util.ArrayList<CssValue>(items));
                this.separator = separator;
            }

            /// <summary>The number of items in this value list.</summary>
            /// <returns>The integer result.</returns>
            public int Size()
            {
                return items.Size();
            }

            /// <summary>The i-th item.</summary>
            /// <param name="i">The index into the collection.</param>
            /// <returns>The resulting CssValue.</returns>
            public CssValue Get(int i)
            {
                return items.Get(i);
            }

            public override string CssText()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < items.Size(); i++)
                {
                    if (i > 0)
                    {
                        // Any separator other than ',' is written as a single space.
                        sb.Append(separator == ',' ? "," : " ");
                    }
                    sb.Append(items.Get(i).CssText());
                }
                return sb.ToString();
            }
        }
    }
}

/*
 * Adapts CssRuntime's property expansion and value flattening to the CSSValueNormalizer interface.
 * Normalize expands a property, then flattens either the single resulting value or each entry of a
 * resulting map. Expand handles values marked important by expanding the inner value and then
 * re-marking whatever comes back, so importance survives the split into longhand properties.
 */
namespace RallaLix.Engine.Html.Doc.Css;

public class CSSValueNormalizerImpl : RallaLix.Engine.Css.Util.CSSValueNormalizer
{
    /// <summary>
    /// Every call is delegated to this runtime, which is set once in the constructor.
    /// </summary>
    private CssRuntime runtime;

    public CSSValueNormalizerImpl(CssRuntime runtime)
    {
        this.runtime = runtime;
    }

    public virtual object Normalize(string name, RallaLix.Engine.Css.CSSValue value)
    {
        var exp = this.runtime.ExpandProperty(name, value);
        if (exp is RallaLix.Engine.Css.CSSValue)
        {
            // A single value is flattened from the result of
            // ExpandProperty.
            return this.runtime.FlattenValue(name, (RallaLix.Engine.Css.CSSValue)exp);
        }
        // Flattens each entry; the flattened values are no CSSValues, so they go into a map of
        // their own with the same keys.
        if (exp is Java.Util.Map<string, RallaLix.Engine.Css.CSSValue>)
        {
            var map = (Java.Util.Map<string, RallaLix.Engine.Css.CSSValue>)exp;
            var flat = new Java.Util.HashMap<string, object>();
            var it = map.KeySet().Iterator();
            while (it.HasNext())
            {
                var key = it.Next();
                flat.Put(key, this.runtime.FlattenValue(key, map.Get(key)));
            }
            return flat;
        }
        // Any other result, including null from ExpandProperty, is returned unchanged.
        return exp;
    }

    public virtual object Expand(string name, RallaLix.Engine.Css.CSSValue value)
    {
        if (value is RallaLix.Engine.Css.CSSImportant)
        {
            // Unwraps the important marker so ExpandProperty sees the plain value.
            var cssValue = (RallaLix.Engine.Css.CSSValue)((RallaLix.Engine.Css.CSSImportant)value).GetValue();
            var exp = this.runtime.ExpandProperty(name, cssValue);
            if (exp is not null)
            {
                if (exp is Java.Util.Map<string, RallaLix.Engine.Css.CSSValue>)
                {
                    var map = (Java.Util.Map<string, RallaLix.Engine.Css.CSSValue>)exp;
                    // Iterates a copy of the key set, so the loop does not walk the map's live key
                    // view while Put writes to it.
                    var it = new Java.Util.ArrayList<string>(map.KeySet()).Iterator();
                    while (it.HasNext())
                    {
                        var key = it.Next();
                        // Rewraps each entry in place, so the returned map is the same object
                        // ExpandProperty produced, now holding only important values.
                        map.Put(key, new RallaLix.Engine.Css.CSSImportant(map.Get(key)));
                    }
                    return exp;
                }
                return new RallaLix.Engine.Css.CSSImportant((RallaLix.Engine.Css.CSSValue)exp);
            }
            // If expansion yields nothing, the original important value is returned rather than
            // null.
            return value;
        }

        return this.runtime.ExpandProperty(name, value);
    }
}

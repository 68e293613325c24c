namespace RallaLix.Engine.Html.Doc.Css;

public class CSSValueNormalizerImpl : Engine.Css.Util.CSSValueNormalizer
{
    private CssRuntime runtime;

    public CSSValueNormalizerImpl(CssRuntime runtime)
    {
        this.runtime = runtime;
    }

    public virtual object Normalize(string name, Engine.Css.CSSValue value)
    {
        var exp = this.runtime.ExpandProperty(name, value);
        if (exp is Engine.Css.CSSValue)
        {
            // A single value is flattened from the original argument, not from the result of
            // ExpandProperty.
            return this.runtime.FlattenValue(name, value);
        }
        // Replaces each entry in place while walking the key set; only values are overwritten, no
        // keys are added or removed.
        if (exp is Java.Util.HashMap<object, object>)
        {
            var it = ((Java.Util.HashMap<object, object>)exp).KeySet().Iterator();
            while (it.HasNext())
            {
                var key = (string)it.Next();
                var cssValue = (Engine.Css.CSSValue)((Java.Util.HashMap<object, object>)exp).Get(key);
                ((Java.Util.HashMap<object, object>)exp).Put(key, this.runtime.FlattenValue(key, cssValue));
            }
        }
        return exp;
    }

    /// <summary>
    /// Unwraps an important value, expands the inner value, then wraps each result again so every
    /// longhand keeps the flag.
    /// </summary>
    public virtual object Expand(string name, Engine.Css.CSSValue value)
    {
        if (value is Engine.Css.CSSImportant)
        {
            var cssValue = (Engine.Css.CSSValue)((Engine.Css.CSSImportant)value).GetValue();
            var exp = this.runtime.ExpandProperty(name, cssValue);
            // When the inner value does not expand, the original important wrapper is returned
            // unchanged.
            if (exp is not null)
            {
                if (exp is Java.Util.HashMap<object, object>)
                {
                    var it = ((Java.Util.HashMap<object, object>)exp).KeySet().Iterator();
                    while (it.HasNext())
                    {
                        var key = (string)it.Next();
                        var e = ((Java.Util.HashMap<object, object>)exp).Get(key);
                        ((Java.Util.HashMap<object, object>)exp).Put(key, new Engine.Css.CSSImportant((Engine.Css.CSSValue)e));
                    }
                    return exp;
                }
                return new Engine.Css.CSSImportant((Engine.Css.CSSValue)exp);
            }
            return value;
        }

        // Values without the important flag go straight to ExpandProperty with no wrapping.
        return this.runtime.ExpandProperty(name, value);
    }
}

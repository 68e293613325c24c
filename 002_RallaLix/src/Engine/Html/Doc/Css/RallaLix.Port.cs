using System;
using System.Linq;

#pragma warning disable CS0109

namespace RallaLix.Engine.Html.Doc.Css
{
    using RallaLix.Java.Lang;
    using RallaLix.Java.Util;
    using RallaLix.Engine.Css;

    public sealed partial class CssRuntime : CssConstants
    {
        #region Methods

        /// <summary>
        /// Returns a hashmap with property names as keys and property values
        /// as hashmap values, or null if no properties were found.
        /// 
        /// Parsing errors are logged when debugging is enabled.
        /// </summary>
        /// <param name="style">
        /// An inline style, i.e. css-declarations, without { }. No nested selectors.
        /// </param>
        /// <param name="engine">The cascade engine that receives the declarations.</param>
        /// <returns></returns>
        private HashMap<string, object> GetInlineStyleProperties(string style, CascadeEngine engine)
        {
            HashMap<string, object> result = null;
            InlineRule rule;
            Iterator<object> names;

            if (style != null)
            {
                ReadInlineStyle(style, engine);
                if (debugLevel > 0)
                {
                    Iterator<object> errors = Errors();
                    if (errors != null && errors.HasNext())
                    {
                        while (errors.HasNext())
                        {
                            CSSParsingError error = (CSSParsingError)errors.Next();
                            Log2(64, error.GetMessage(baa.bgq.BUk() + style + baa.bgq.Ci()));
                        }
                        // Errors are reset only after being logged, so with debugging off they
                        // stay with the parser.
                        parserScreen.ResetErrors();
                    }
                }
            }

            // The property set is read even when style is null, so a null style still returns
            // whatever the engine's cascade result already holds.
            rule = engine.GetCascadeResult().GetProperties().GetPropertySet();
            names = rule.Properties();
            while (names.HasNext())
            {
                // The map is created lazily, so a style that yields no properties returns null
                // rather than an empty map.
                if (result == null)
                {
                    result = new HashMap<string, object>();
                }
                string name = (string)names.Next();
                object value = rule.Get(name);
                // An important value is unwrapped, and a wrapped CSSValue is flattened for this
                // property name; values that are not important are stored unchanged.
                if (value is CSSImportant)
                {
                    value = ((CSSImportant)value).GetValue();
                    if (value is CSSValue)
                    {
                        value = FlattenValue(name, (CSSValue)value);
                    }
                }
                // Alias handling: a value under the first name always goes under the second name
                // and overwrites it, while a value under the second name itself is kept only if
                // nothing is stored there yet. The alias therefore wins regardless of iteration
                // order.
                if (JString.Equals(baa.bgq.aiG(), name))
                {
                    result.Put(baa.bgq.Km(), value);
                }
                else if (!JString.Equals(baa.bgq.Km(), name) || result.Get(baa.bgq.Km()) == null)
                {
                    // The same alias rule applies to a second pair of names, checked only after
                    // the first pair did not claim the property.
                    if (JString.Equals(baa.bgq.aif(), name))
                    {
                        result.Put(baa.bgq.jb(), value);
                    }
                    else if (!JString.Equals(baa.bgq.jb(), name) || result.Get(baa.bgq.jb()) == null)
                    {
                        result.Put(name, value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Attempts to define the media-type to be from a list of supported
        /// media-types.  Usually, there will be only one media-type given.
        /// This method returns null for the types that are not supported,
        /// which would, in effect, cause the rule's parse to fail.
        /// </summary>
        /// <param name="type">The media type to evaluate.</param>
        /// <returns>A Set containing the defined media types, or null
        /// if a type is unsupported or none was given.</returns>
        public Set<string> DefineMedia(string type)
        {
            if (type == null)
            {
                return null;
            }

            Set<string> media = new HashSet<string>();
            StringTokenizer tokenizer = new StringTokenizer(type, baa.bgq.Cn());
            while (tokenizer.HasMoreTokens())
            {
                // Trimming already strips leading whitespace, so the loop below only removes
                // characters the trim left in place.
                string token = JString.Trim(tokenizer.NextToken());

                // Remove remaining whitespace at the beginning.
                int start;
                for (start = 0; start < JString.Length(token); start++)
                {
                    if (!JCharacter.IsWhitespace(JString.CharAt(token, start)))
                    {
                        break;
                    }
                }
                if (start > 0)
                {
                    token = JString.Substring(token, start);
                }

                // One unsupported token rejects the whole list, even if supported types came
                // before it.
                if (JString.EqualsIgnoreCase(baa.bgq.aHW(), token) ||
                    JString.EqualsIgnoreCase(baa.bgq.ap(), token) ||
                    JString.EqualsIgnoreCase(baa.bgq.BX(), token))
                {
                    return null;
                }
                // These two types are rejected only when their flags are set.
                if (screenMediaEnabled)
                {
                    if (JString.EqualsIgnoreCase(baa.bgq.cw(), token))
                    {
                        return null;
                    }
                }
                if (printMediaEnabled)
                {
                    if (JString.EqualsIgnoreCase(baa.bgq.cX(), token))
                    {
                        return null;
                    }
                }

                media.Add(token);
            }
            // Input made only of separators yields no tokens and returns null.
            if (media.IsEmpty())
            {
                return null;
            }
            return media;
        }

        #endregion
    }
}

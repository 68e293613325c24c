namespace RallaLix.Engine.Html.Engine.Pd4ml
{
    /// <summary>Utility class for PD4ML specific style information.</summary>
    public sealed class Pd4mlStyle
    {
        /// <summary>PD4ML CSS property that allows to show/hide elements depending on the output.</summary>
        public const string DISPLAY = "pd4ml-display";

        /// <summary>PD4ML CSS property that allows to show/hide elements.</summary>
        public const string VISIBILITY = "pd4ml-visibility";

        /// <summary>PD4ML CSS property that allows to create a TOC without page numbers.</summary>
        public const string TOC = "pd4toc";

        /// <summary>PD4ML CSS property that allows to hide bookmarks.</summary>
        public const string BOOKMARK_VISIBILITY = "pd4ml-bookmark-visibility";

        /// <summary>PD4ML CSS property that allows to hide copies of table headers on new pages.</summary>
        public const string TABLE_HEADER_COPY = "pd4ml-new-page-table-header-copy";

        /// <summary>
        /// Private so this holder of constants and static tests is never instantiated.
        /// </summary>
        private Pd4mlStyle()
        {
        }

        /// <summary>Tests if the specified CSS style is a PD4ML specific extension.</summary>
        public static bool IsPd4mlProperty(string name)
        {
            // Exact, case-sensitive lookup; a null name is rejected here rather than passed to the
            // set.
            return name != null && Pd4mlStyle.PROPERTIES.Contains(name);
        }

        /// <summary>Returns the keyword of the PD4ML display property.</summary>
        public static string Display(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            // A null style yields the same fallback keyword as an absent property, so callers need
            // no null check.
            return style == null?baa.bgq.M():style.Keyword(baa.bgq.aif());
        }

        /// <summary>Returns the keyword of the PD4ML visibility property.</summary>
        public static string Visibility(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            return style == null?baa.bgq.M():style.Keyword(baa.bgq.aiG());
        }

        /// <summary>Tests if a TOC entry is to be created without page number.</summary>
        public static bool TocWithoutPageNumber(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            // Null style means no special TOC handling, so entries keep their page numbers by
            // default.
            return style != null && style.Is_(baa.bgq.aIg(), baa.bgq.aIG());
        }

        /// <summary>Tests if the bookmark of an element is hidden.</summary>
        public static bool BookmarkHidden(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            // Without a style the bookmark stays visible.
            if (style == null)
            {
                return false;
            }

            string keyword = style.Keyword(baa.bgq.aig());
            // Either of two keywords hides the bookmark; the comparison goes through the
            // null-tolerant string helper, since the keyword may be unset.
            return RallaLix.Java.Lang.JString.Equals(keyword, baa.bgq.KM()) || RallaLix.Java.Lang.JString.Equals(keyword, baa.bgq.ahs());
        }

        /// <summary>Tests if table headers are repeated on new pages.</summary>
        public static bool RepeatTableHeader(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            // Repeating headers is the default: only an explicit matching keyword turns it off,
            // and a null style keeps it on.
            return style == null || !style.Is_(baa.bgq.aiH(), baa.bgq.aih());
        }

        /// <summary>
        /// Built from the same property names the accessors above query, so a property added to an
        /// accessor must also be added here or IsPd4mlProperty will reject it.
        /// </summary>
        public static readonly RallaLix.Java.Util.Set<string> PROPERTIES = RallaLix.Java.Util.Collections.UnmodifiableSet<string>(new RallaLix.Java.Util.HashSet<string>(RallaLix.Java.Util.Arrays.AsList<string>(new string[] { baa.bgq.aif(), baa.bgq.aiG(), baa.bgq.aIg(), baa.bgq.aig(), baa.bgq.aiH() })));
    }
}

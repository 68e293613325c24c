namespace RallaLix.Engine.Html.Engine.Pd4ml
{
    /// <summary>Utility class for PD4ML specific tag names.</summary>
    public sealed class Pd4mlTags
    {
        /// <summary>PD4ML Tag Name prefix for all PD4ML specific tags.</summary>
        public const string PREFIX = "pd4ml:";

        /// <summary>Constant for PD4ML attachment pseudo tag.</summary>
        public const string ATTACHMENT = "pd4ml:attachment";

        /// <summary>Constant for PD4ML's bookmark pseudo tag.</summary>
        public const string BOOKMARK = "pd4ml:bookmark";

        /// <summary>Constant for PD4ML's page break pseudo tag.</summary>
        public const string PAGE_BREAK = "pd4ml:page.break";

        /// <summary>Constant for footnote pseudo tag.</summary>
        public const string FOOTNOTE = "pd4ml:footnote";

        /// <summary>Constant for footnote caption pseudo tag.</summary>
        public const string FOOTNOTE_CAPTION = "pd4ml:footnote.caption";

        /// <summary>Constant for footnote reference pseudo tag.</summary>
        public const string FOOTNOTE_REF = "pd4ml:footnote.ref";

        /// <summary>Constant for footnote destination pseudo tag.</summary>
        public const string FOOTNOTE_DEST = "pd4ml:footnote.dest";

        /// <summary>Constant for endnote pseudo tag.</summary>
        public const string ENDNOTE = "pd4ml:endnote";

        /// <summary>Constant for endnote caption pseudo tag.</summary>
        public const string ENDNOTE_CAPTION = "pd4ml:endnote.caption";

        /// <summary>Constant for endnote reference pseudo tag.</summary>
        public const string ENDNOTE_REF = "pd4ml:endnote.ref";

        /// <summary>Constant for endnote destination pseudo tag.</summary>
        public const string ENDNOTE_DEST = "pd4ml:endnote.dest";

        /// <summary>Constant for page footer pseudo tag.</summary>
        public const string PAGE_FOOTER = "pd4ml:page.footer";

        /// <summary>Constant for page header pseudo tag.</summary>
        public const string PAGE_HEADER = "pd4ml:page.header";

        /// <summary>Constant for page background pseudo tag.</summary>
        public const string PAGE_BACKGROUND = "pd4ml:page.background";

        /// <summary>Constant for watermark pseudo tag.</summary>
        public const string WATERMARK = "pd4ml:watermark";

        /// <summary>Constant for TOC creation pseudo tag.</summary>
        public const string TOC = "pd4ml:toc";

        /// <summary>Constant for include pseudo tag.</summary>
        public const string INCLUDE = "pd4ml:include";

        /// <summary>Constant for PD4ML page number pseudo tag.</summary>
        public const string PAGE_NUMBER = "pd4ml:page.number";

        /// <summary>TOC placeholder for dots between the title and page number.</summary>
        public const string TOC_DOTS = "pd4ml:dots";

        /// <summary>TOC placeholder for the page number.</summary>
        public const string TOC_NUM = "pd4ml:tocnum";

        /// <summary>
        /// Flag value passed to Pattern.Compile to make the empty-tag pattern match tags in any
        /// letter case.
        /// </summary>
        private const int CaseInsensitive = 2;

        /// <summary>Readonly view of all tags that PD4ML supports.</summary>
        public static readonly RallaLix.Java.Util.Set<string> ALL = RallaLix.Java.Util.Collections.UnmodifiableSet<string>(new RallaLix.Java.Util.HashSet<string>(RallaLix.Java.Util.Arrays.AsList<string>(new string[] { baa.bgq.aIo(), baa.bgq.agx(), baa.bgq.aIR(), baa.bgq.agv(), baa.bgq.agW(), baa.bgq.aIb(), baa.bgq.aIC(), baa.bgq.agw(), baa.bgq.agX(), baa.bgq.aIc(), baa.bgq.aID(), baa.bgq.agU(), baa.bgq.agt(), baa.bgq.agu(), baa.bgq.agV(), baa.bgq.aIs(), baa.bgq.agY(), baa.bgq.aiI() })));

        /// <summary>Readonly view that contains the tag names for empty elements.</summary>
        public static readonly RallaLix.Java.Util.Set<string> EMPTY = RallaLix.Java.Util.Collections.UnmodifiableSet<string>(new RallaLix.Java.Util.HashSet<string>(RallaLix.Java.Util.Arrays.AsList<string>(new string[] { baa.bgq.aIo(), baa.bgq.agx(), baa.bgq.aIR(), baa.bgq.aIs(), baa.bgq.agY(), baa.bgq.aiI() })));

        /// <summary>Tags that are hidden by the hidden style sheet.</summary>
        private static readonly RallaLix.Java.Util.Set<string> hiddenTags;

        /// <summary>Maps legacy tag names to their canonical tag names.</summary>
        private static readonly RallaLix.Java.Util.Map<string, string> legacyTagNames;

        /// <summary>Matches the empty tags that have to be closed.</summary>
        private static RallaLix.Java.Util.Regex.Pattern emptyTagPattern;

        /// <summary>
        /// Order matters: legacyTagNames must be assigned before BuildEmptyTagPattern runs, because
        /// the pattern also covers legacy names of empty tags.
        /// </summary>
        static Pd4mlTags()
        {
            // A subset of ALL; HiddenStyleSheet only emits selectors for tags found in both sets.
            hiddenTags = RallaLix.Java.Util.Collections.UnmodifiableSet<string>(new RallaLix.Java.Util.HashSet<string>(RallaLix.Java.Util.Arrays.AsList<string>(new string[] { baa.bgq.agx(), baa.bgq.agY(), baa.bgq.agt(), baa.bgq.agU(), baa.bgq.agu(), baa.bgq.agV(), baa.bgq.agv(), baa.bgq.agW(), baa.bgq.agw(), baa.bgq.agX() })));
            // Initial capacity 16 is a sizing hint only; the map holds 18 legacy-to-canonical
            // pairs and grows as needed.
            RallaLix.Java.Util.HashMap<string, string> map = new RallaLix.Java.Util.HashMap<string, string>(16);
            map.Put(baa.bgq.aii(), baa.bgq.aIo());
            map.Put(baa.bgq.aiJ(), baa.bgq.agx());
            map.Put(baa.bgq.aij(), baa.bgq.aIR());
            map.Put(baa.bgq.aiK(), baa.bgq.agv());
            map.Put(baa.bgq.aik(), baa.bgq.agW());
            map.Put(baa.bgq.aiL(), baa.bgq.aIb());
            map.Put(baa.bgq.ail(), baa.bgq.aIC());
            map.Put(baa.bgq.aiM(), baa.bgq.agw());
            map.Put(baa.bgq.aim(), baa.bgq.agX());
            map.Put(baa.bgq.aiN(), baa.bgq.aIc());
            map.Put(baa.bgq.ain(), baa.bgq.aID());
            map.Put(baa.bgq.aiO(), baa.bgq.agU());
            map.Put(baa.bgq.aio(), baa.bgq.agt());
            map.Put(baa.bgq.aiP(), baa.bgq.agu());
            map.Put(baa.bgq.aip(), baa.bgq.agV());
            map.Put(baa.bgq.aiQ(), baa.bgq.aIs());
            map.Put(baa.bgq.aiq(), baa.bgq.agY());
            map.Put(baa.bgq.aiR(), baa.bgq.aiI());
            // Wrapped read-only so the static mapping cannot be altered by callers after type
            // initialisation.
            legacyTagNames = RallaLix.Java.Util.Collections.UnmodifiableMap<string, string>(map);
            emptyTagPattern = Pd4mlTags.BuildEmptyTagPattern();
        }

        private Pd4mlTags()
        {
        }

        /// <summary>Test if an element is a PD4ML specific tag.</summary>
        /// <param name="tagName">(case insensitive) tag name.</param>
        /// <returns>true if element is a PD4ML specific tag, otherwise return false.</returns>
        public static bool IsPd4mlTag(string tagName)
        {
            // Lowercased with the English locale so the test is case-insensitive and independent
            // of the current culture, matching the lowercase entries in ALL.
            return tagName != null && Pd4mlTags.ALL.Contains(RallaLix.Java.Lang.JString.ToLowerCase(tagName, RallaLix.Java.Util.Locale.ENGLISH));
        }

        /// <summary>If the tag name is a legacy tag name, returns the corresponding canonical tag name.
        /// If the tag name is anything else, return it "as is".</summary>
        public static string CanonicalTagName(string tagName)
        {
            if (tagName == null)
            {
                return null;
            }

            // Unlike IsPd4mlTag, this lookup is case-sensitive: a legacy name in a different case
            // is returned unchanged.
            string canonical = Pd4mlTags.legacyTagNames.Get(tagName);
            return canonical == null?tagName:canonical;
        }

        /// <summary>Test if an element is a PD4ML specific empty tag.</summary>
        /// <param name="tagName">(case insensitive) tag name.</param>
        /// <returns>true if element is a PD4ML specific empty tag, otherwise return false.</returns>
        public static bool IsEmptyTag(string tagName)
        {
            // Same culture-independent lowercasing as IsPd4mlTag, so "PD4ML:..." and "pd4ml:..."
            // test alike.
            return tagName != null && Pd4mlTags.EMPTY.Contains(RallaLix.Java.Lang.JString.ToLowerCase(tagName, RallaLix.Java.Util.Locale.ENGLISH));
        }

        /// <summary>Converts an element name to a CSS selector by escaping ':' and '.'.</summary>
        public static string CssSelector(string tagName)
        {
            // Four spare characters cover the usual escapes; the builder grows if more are needed.
            // A null tagName is not guarded here.
            RallaLix.Java.Lang.StringBuilder builder = new RallaLix.Java.Lang.StringBuilder(RallaLix.Java.Lang.JString.Length(tagName) + 4);
            for (int index = 0; index < RallaLix.Java.Lang.JString.Length(tagName); index++)
            {
                char ch = RallaLix.Java.Lang.JString.CharAt(tagName, index);
                // ':' and '.' would otherwise be read as a pseudo-class and a class selector;
                // "pd4ml:page.break" becomes "pd4ml\:page\.break".
                if (ch == ':' || ch == '.')
                {
                    builder.Append('\\');
                }

                builder.Append(ch);
            }

            return builder.ToString();
        }

        /// <summary>Generate the stylesheet necessary to "turn off" the PD4ML tags.</summary>
        public static string HiddenStyleSheet()
        {
            RallaLix.Java.Lang.StringBuilder builder = new RallaLix.Java.Lang.StringBuilder(512);
            bool first = true;
            // Iteration order of the hash set is unspecified, so selector order in the output may
            // vary; that does not change CSS meaning.
            foreach (string tag in Pd4mlTags.ALL)
            {
                if (Pd4mlTags.hiddenTags.Contains(tag))
                {
                    // Separator goes before every selector except the first, avoiding a leading or
                    // trailing separator.
                    if (!first)
                    {
                        builder.Append(baa.bgq.Ba());
                    }

                    builder.Append(Pd4mlTags.CssSelector(tag));
                    first = false;
                }
            }

            // Closes the grouped selector list with its declaration block before the per-tag rules
            // follow.
            builder.Append(baa.bgq.air());
            builder.Append(Pd4mlTags.CssSelector(baa.bgq.aIR())).Append(baa.bgq.aiS());
            builder.Append(Pd4mlTags.CssSelector(baa.bgq.aIo())).Append(baa.bgq.ais());
            builder.Append(Pd4mlTags.CssSelector(baa.bgq.aIb())).Append(baa.bgq.Ba()).Append(Pd4mlTags.CssSelector(baa.bgq.aIC())).Append(baa.bgq.Ba()).Append(Pd4mlTags.CssSelector(baa.bgq.aIc())).Append(baa.bgq.Ba()).Append(Pd4mlTags.CssSelector(baa.bgq.aID())).Append(baa.bgq.aiT());
            // TOC rules are appended last so they come after the general hiding rules in the
            // sheet.
            builder.Append(Pd4mlTags.TocStyleRules());
            return builder.ToString();
        }

        private static string TocStyleRules()
        {
            RallaLix.Java.Lang.StringBuilder builder = new RallaLix.Java.Lang.StringBuilder(512);
            builder.Append(Pd4mlTags.CssSelector(baa.bgq.aIs())).Append(baa.bgq.ait());
            builder.Append(Pd4mlTags.CssSelector(baa.bgq.aIs())).Append(baa.bgq.aiU());
            // One rule per heading level 1 to 6, indented by (level - 1) * 16: level 1 gets 0,
            // level 3 gets 32, level 6 gets 80.
            for (int level = 1; level <= 6; level++)
            {
                builder.Append(baa.bgq.aiu()).Append(level).Append(baa.bgq.aiV()).Append((level - 1) * 16).Append(baa.bgq.aiv());
            }

            builder.Append(baa.bgq.aiW());
            builder.Append(baa.bgq.aiw());
            builder.Append(baa.bgq.aiX());
            builder.Append(Pd4mlTags.CssSelector(baa.bgq.aIl())).Append(baa.bgq.aix());
            return builder.ToString();
        }

        /// <summary>
        /// Creates a stylesheet with rules for all PD4ML tags and their legacy names.
        /// </summary>
        public static string HiddenFromReferenceStyleSheet()
        {
            RallaLix.Java.Lang.StringBuilder builder = new RallaLix.Java.Lang.StringBuilder(256);
            bool first = true;
            // Unlike HiddenStyleSheet, every tag in ALL is included, not only the hidden subset.
            foreach (string tag in Pd4mlTags.ALL)
            {
                if (!first)
                {
                    builder.Append(baa.bgq.Ba());
                }
                builder.Append(Pd4mlTags.CssSelector(tag));
                first = false;
            }
            // Legacy names are added too, so markup still using old tag names gets the same rule;
            // the first loop guarantees a preceding selector, so the separator is always valid
            // here.
            foreach (string legacyTag in Pd4mlTags.legacyTagNames.KeySet())
            {
                builder.Append(baa.bgq.Ba()).Append(Pd4mlTags.CssSelector(legacyTag));
            }

            builder.Append(baa.bgq.aiY());
            return builder.ToString();
        }

        private static RallaLix.Java.Util.Regex.Pattern BuildEmptyTagPattern()
        {
            // Copied into a mutable set so legacy aliases can be added without touching the
            // read-only EMPTY.
            RallaLix.Java.Util.Set<string> names = new RallaLix.Java.Util.HashSet<string>(Pd4mlTags.EMPTY);
            foreach (RallaLix.Java.Util.Map.Entry<string, string> entry in legacyTagNames.EntrySet())
            {
                // Only legacy names that map to an empty canonical tag are included, so non-empty
                // legacy tags are never rewritten.
                if (Pd4mlTags.EMPTY.Contains(entry.GetValue()))
                {
                    names.Add(entry.GetKey());
                }
            }

            RallaLix.Java.Lang.StringBuilder alternatives = new RallaLix.Java.Lang.StringBuilder();
            foreach (string name in names)
            {
                if (alternatives.Length() > 0)
                {
                    alternatives.Append('|');
                }

                // Quoted so '.' and ':' in tag names match literally instead of acting as regex
                // syntax.
                alternatives.Append(RallaLix.Java.Util.Regex.Pattern.Quote(name));
            }

            // Group 1 must capture the tag name and group 2 the attributes, as
            // CloseEmptyTagsForReferenceBrowser reads them by those indices.
            return RallaLix.Java.Util.Regex.Pattern.Compile(baa.bgq.aiy() + alternatives.ToString() + baa.bgq.aiZ(), Pd4mlTags.CaseInsensitive);
        }

        /// <summary>
        /// Closes the empty PD4ML tags in the raw html.
        /// </summary>
        /// <param name="html">html the raw html as a String</param>
        /// <returns>html where the empty tags are closed</returns>
        public static string CloseEmptyTagsForReferenceBrowser(string html)
        {
            // A null html is not guarded here.
            RallaLix.Java.Util.Regex.Matcher matcher = Pd4mlTags.emptyTagPattern.Matcher(html);
            RallaLix.Java.Lang.StringBuilder result = new RallaLix.Java.Lang.StringBuilder(RallaLix.Java.Lang.JString.Length(html) + 64);
            while (matcher.Find())
            {
                string name = matcher.Group(1);
                // Group 2 may not participate in a match; an absent group becomes the fallback
                // string instead of null.
                string attributes = matcher.Group(2) == null?baa.bgq.M():matcher.Group(2);

                // QuoteReplacement stops '$' or '\' in attributes from being read as group
                // references. The matched name is reused in the closing tag, keeping its original
                // case.
                matcher.AppendReplacement(result, RallaLix.Java.Util.Regex.Matcher.QuoteReplacement(baa.bgq.hS() + name + attributes + baa.bgq.aiz() + name + baa.bgq.CK()));
            }

            // Copies the text after the last match; without it the remainder of the document would
            // be lost.
            matcher.AppendTail(result);
            return result.ToString();
        }

        /// <summary>Creates the stylesheet for the PD4ML placeholder tags.</summary>
        public static string PlaceholderStyleSheet()
        {
            // Order of this concatenation defines the rule order, so later rules for the same
            // selector override earlier ones.
            return Pd4mlTags.CssSelector(baa.bgq.aIo()) + baa.bgq.Ba() + Pd4mlTags.CssSelector(baa.bgq.agx()) + baa.bgq.Ba() + Pd4mlTags.CssSelector(baa.bgq.aIs()) + baa.bgq.Ba() + Pd4mlTags.CssSelector(baa.bgq.agY()) + baa.bgq.aJA() + Pd4mlTags.CssSelector(baa.bgq.aIo()) + baa.bgq.aJa() + Pd4mlTags.CssSelector(baa.bgq.agx()) + baa.bgq.aJB() + Pd4mlTags.CssSelector(baa.bgq.aIs()) + baa.bgq.aJb() + Pd4mlTags.CssSelector(baa.bgq.agY()) + baa.bgq.aJC() + Pd4mlTags.CssSelector(baa.bgq.aIR()) + baa.bgq.aJc() + Pd4mlTags.CssSelector(baa.bgq.aIR()) + baa.bgq.aJD() + Pd4mlTags.CssSelector(baa.bgq.agt()) + baa.bgq.Ba() + Pd4mlTags.CssSelector(baa.bgq.agU()) + baa.bgq.Ba() + Pd4mlTags.CssSelector(baa.bgq.agu()) + baa.bgq.aJd() + Pd4mlTags.CssSelector(baa.bgq.agv()) + baa.bgq.Ba() + Pd4mlTags.CssSelector(baa.bgq.agW()) + baa.bgq.Ba() + Pd4mlTags.CssSelector(baa.bgq.agw()) + baa.bgq.Ba() + Pd4mlTags.CssSelector(baa.bgq.agX()) + baa.bgq.aJE() + Pd4mlTags.CssSelector(baa.bgq.agV()) + baa.bgq.aJe();
        }
    }
}

/*
 * Collects a parsed style sheet's contents under the origin it came from: style rules each paired
 * with an optional media query, font faces, page rules, imports and a feature-value map. Rules
 * enter through Add. Merge appends one sheet's rules, font faces and page rules to another.
 * WithCondition puts an extra media condition on the sheet without copying its lists.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css
{
    public class StyleSheet
    {
        public enum Origin
        {
            USER_AGENT,
            USER,
            AUTHOR
        }

        public readonly Origin? origin;
        public readonly List<ConditionalRule> rules;
        public readonly List<FontFace> fontFaces;
        /// <summary>
        /// Three string keys lead down to an int array; the map starts empty and nothing in this
        /// class adds to it.
        /// </summary>
        public readonly Map<string, Map<string, Map<string, int[]>>> featureValues = new HashMap<string, Map<string, Map<string, int[]>>>(0);
        public readonly List<Import> imports;
        public readonly List<PageRule> pageRules;
        public string href = baa.bgq.M();
        /// <summary>
        /// Media condition for the whole sheet, separate from each rule's own media, where null
        /// means none.
        /// </summary>
        public MediaQuery condition;

        public StyleSheet(Origin? origin)
        {
            this.origin = origin;
            rules = new ArrayList<ConditionalRule>();
            fontFaces = new ArrayList<FontFace>(0);
            imports = new ArrayList<Import>(0);
            pageRules = new ArrayList<PageRule>(0);
        }

        /// <summary>
        /// Copies references only, so the copy shares the rule, font-face, import and page-rule
        /// lists with its source, and an addition to one is seen through the other.
        /// </summary>
        private StyleSheet(StyleSheet other)
        {
            origin = other.origin;
            rules = other.rules;
            fontFaces = other.fontFaces;
            imports = other.imports;
            pageRules = other.pageRules;
            href = other.href;
            condition = other.condition;
        }

        /// <summary>
        /// Null media returns this same object. Otherwise a shallow copy takes media as its
        /// condition if none was set, or the existing condition combined with media through Within,
        /// and the original keeps its condition.
        /// </summary>
        public virtual StyleSheet WithCondition(MediaQuery media)
        {
            if (media == null)
            {
                return this;
            }
            return new StyleSheet(this)
            {
                condition = condition == null ? media : condition.Within(media)
            };
        }

        public virtual void Add(StyleRule rule, MediaQuery media)
        {
            rules.Add(new ConditionalRule(rule, media));
        }

        public virtual int Size()
        {
            return rules.Size();
        }

        /// <summary>
        /// Each rule is re-wrapped in a new ConditionalRule pointing at the same StyleRule and
        /// media; imports, feature values, href and the other sheet's condition are not carried
        /// over.
        /// </summary>
        public virtual void Merge(StyleSheet other)
        {
            foreach (var r in other.rules)
            {
                Add(r.rule, r.media);
            }
            fontFaces.AddAll(other.fontFaces);
            foreach (var pr in other.pageRules)
            {
                AddPageRule(pr);
            }
        }

        public virtual void AddPageRule(PageRule rule)
        {
            pageRules.Add(rule);
        }

        public class ConditionalRule
        {
            public readonly StyleRule rule;
            public readonly MediaQuery media;

            public ConditionalRule(StyleRule rule, MediaQuery media)
            {
                this.rule = rule;
                this.media = media;
            }
        }

        public class FontFace
        {
            public string family = baa.bgq.M();
            public readonly List<Source> sources = new ArrayList<Source>(2);
            public int weightMin = 400;
            public int weightMax = 400;
            public bool italic;
            public string unicodeRange;
            public string baseUri = baa.bgq.M();

            /// <summary>
            /// Both ends are inclusive: with the default 400..400 only 400 matches, and with
            /// 300..700 both 300 and 700 match but 800 does not.
            /// </summary>
            public virtual bool MatchesWeight(int weight)
            {
                return weight >= weightMin && weight <= weightMax;
            }

            public override string ToString()
            {
                return baa.bgq.Bkw() + family + baa.bgq.ba() + weightMin + baa.bgq.bX() + weightMax + (italic ? baa.bgq.BkX() : baa.bgq.M()) + baa.bgq.ba() + sources + baa.bgq.dw();
            }

            public class Source
            {
                public string url;
                public string format = baa.bgq.M();
                public string local;

                public override string ToString()
                {
                    // A null local picks the url form, which appends the format part only when
                    // format is non-empty; otherwise the local-name form is used.
                    return local == null ? baa.bgq.jc() + url + baa.bgq.eq() + (JString.IsEmpty(format) ? baa.bgq.M() : baa.bgq.BsA() + format + baa.bgq.eq()) : baa.bgq.Bsa() + local + baa.bgq.eq();
                }
            }
        }

        public class PageRule
        {
            public string name;
            public bool first;
            public bool left;
            public bool right;
            public bool blank;
            public readonly List<Declaration> declarations = new ArrayList<Declaration>(4);
            /// <summary>
            /// LinkedHashMap keeps margin boxes in insertion order.
            /// </summary>
            public readonly Map<string, List<Declaration>> marginBoxes = new LinkedHashMap<string, List<Declaration>>(0);
            public MediaQuery media;

            /// <summary>
            /// Name adds 100, first and blank 10 each, left and right 1 each, so a named page with
            /// first and left scores 100 + 10 + 1 = 111; the top score is 122, so no tier spills
            /// into the next.
            /// </summary>
            public virtual int Specificity()
            {
                int result = name != null ? 100 : 0;
                result += ((first ? 1 : 0) + (blank ? 1 : 0)) * 10;
                result += left ? 1 : 0;
                result += right ? 1 : 0;
                return result;
            }

            public override string ToString()
            {
                return baa.bgq.Bkx() + (name == null ? baa.bgq.M() : name) + (first ? baa.bgq.BkY() : baa.bgq.M()) + (left ? baa.bgq.Bky() : baa.bgq.M()) + (right ? baa.bgq.BkZ() : baa.bgq.M()) + (blank ? baa.bgq.Bkz() : baa.bgq.M()) + declarations + marginBoxes;
            }
        }

        public class Import
        {
            public string href = baa.bgq.M();
            public MediaQuery media;
        }
    }
}

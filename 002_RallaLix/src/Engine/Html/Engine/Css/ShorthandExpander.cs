/*
 * Rewrites one declaration (name, value, important flag) into zero or more declarations appended
 * to a caller-supplied list. Expand normalizes the name through PropertyRegistry, passes custom
 * properties straight through and sends CSS-wide keyword values to ExpandCssWide. It then walks a
 * long chain of name tests. Each test either emits longhands, directly or through a helper such as
 * ExpandBox, ExpandBorder or ExpandFont, and returns, or returns early with nothing emitted, which
 * rejects the declaration. Parts and Layers split values on spaces or commas, and ToFourSides,
 * ResolvePosition and SplitOnSeparator turn those pieces into per-longhand values. The only shared
 * state is the static keyword sets, which are never modified, so calls need no particular order.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css
{
    /// <summary>
    /// Expands CSS shorthand properties into their constituent longhand
    /// declarations.
    /// </summary>
    public sealed class ShorthandExpander
    {
        /// <summary>
        /// Private and empty, so the type is used only through its static members.
        /// </summary>
        private ShorthandExpander()
        {
        }

        /// <summary>
        /// Names that IsShorthand reports as shorthands. ExpandCssWide consults this set, after
        /// PropertyRegistry.IsKnown, to decide whether a CSS-wide keyword must be copied onto the
        /// longhand names that CollectLonghands produces. Expand itself routes by direct name
        /// comparisons and does not read this set.
        /// </summary>
        private static readonly Set<string> Shorthands = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.arz(), baa.bgq.aSA(), baa.bgq.arX(), baa.bgq.arw(), baa.bgq.aSy(), baa.bgq.ate(),
            baa.bgq.arx(), baa.bgq.arY(), baa.bgq.ary(), baa.bgq.arZ(), baa.bgq.atI(), baa.bgq.asd(),
            baa.bgq.arv(), baa.bgq.aqD(), baa.bgq.atL(), baa.bgq.alL(), baa.bgq.atl(), baa.bgq.atm(),
            baa.bgq.atN(), baa.bgq.atn(), baa.bgq.atO(), baa.bgq.atp(), baa.bgq.ato(), baa.bgq.atP(),
            baa.bgq.atS(), baa.bgq.alM(), baa.bgq.atQ(), baa.bgq.atq(), baa.bgq.ats(), baa.bgq.atT(),
            baa.bgq.att(), baa.bgq.atE(), baa.bgq.atj(), baa.bgq.atJ(), baa.bgq.arW(), baa.bgq.qV(),
            baa.bgq.aHW(), baa.bgq.atF(), baa.bgq.atf(), baa.bgq.atG(), baa.bgq.atH(), baa.bgq.atg(),
            baa.bgq.ath(), baa.bgq.atv(), baa.bgq.atu(), baa.bgq.atV(), baa.bgq.aac(), baa.bgq.atK(),
            baa.bgq.atk()
        }));

        /// <summary>
        /// Keywords that count as the style slot when ExpandBorder and the atE() and atV() branches
        /// sort parts into width, style and color. ExpandBorder and the atE() branch test
        /// membership after the Color check but before the width check, so a keyword in this set is
        /// not taken as a width there.
        /// </summary>
        private static readonly Set<string> BorderStyles = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.jB(), baa.bgq.KM(), baa.bgq.aDt(), baa.bgq.aDu(), baa.bgq.qU(),
            baa.bgq.agM(), baa.bgq.ahr(), baa.bgq.ahR(), baa.bgq.qV(), baa.bgq.ahq()
        }));

        /// <summary>
        /// Keyword widths accepted, besides lengths and plain numbers, when a part is sorted into
        /// the width slot.
        /// </summary>
        private static readonly Set<string> BorderWidths = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.aJq(), baa.bgq.amF(), baa.bgq.aJR()
        }));

        /// <summary>
        /// Properties whose value, when it is a lone keyword that is not CSS-wide, must appear in
        /// AlignmentKeywords. Otherwise Expand emits nothing, with one exception for names that
        /// start with aSf() when the keyword is jB(). Lists are not checked by this rule.
        /// </summary>
        private static readonly Set<string> AlignmentProperties = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.jX(), baa.bgq.jx(), baa.bgq.alB(), baa.bgq.akt(), baa.bgq.ala(), baa.bgq.alD()
        }));

        /// <summary>
        /// Keywords allowed as a lone value for the names in AlignmentProperties.
        /// </summary>
        private static readonly Set<string> AlignmentKeywords = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.mf(), baa.bgq.aLX(), baa.bgq.aLY(), baa.bgq.aLy(), baa.bgq.aUJ(), baa.bgq.aUj(),
            baa.bgq.aUK(), baa.bgq.alb(), baa.bgq.alC(), baa.bgq.aUk(), baa.bgq.aLx()
        }));

        /// <summary>
        /// Properties whose space-separated parts HasMisplacedAlignmentKeyword scans before Expand
        /// reaches their emitting branches. A positive result rejects the whole declaration.
        /// </summary>
        private static readonly Set<string> AlignmentCheckedProperties = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.amh(), baa.bgq.amH(), baa.bgq.amI(), baa.bgq.aPq(), baa.bgq.aPQ(),
            baa.bgq.amK(), baa.bgq.atQ(), baa.bgq.ats(), baa.bgq.atq()
        }));

        /// <summary>
        /// The only values accepted for the aHA() property, and only when the value is a single
        /// Keyword.
        /// </summary>
        private static readonly Set<string> AcceptedSideKeywords = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.mb(), baa.bgq.Lg(), baa.bgq.Lf(), baa.bgq.aHg(), baa.bgq.Ku(), baa.bgq.KU(),
            baa.bgq.aUL(), baa.bgq.aUl(), baa.bgq.apF(), baa.bgq.alA(), baa.bgq.aLz(), baa.bgq.aUM(),
            baa.bgq.aUm()
        }));

        /// <summary>
        /// Keyword values that IsAcceptedOffsetValue accepts. Any other keyword is rejected, while
        /// lengths, numbers, calc values and one named function are accepted regardless of this
        /// set.
        /// </summary>
        private static readonly Set<string> OffsetKeywords = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.amf(), baa.bgq.gw(), baa.bgq.mU(), baa.bgq.apE(), baa.bgq.ape(),
            baa.bgq.Kt(), baa.bgq.Mm(), baa.bgq.Mn(), baa.bgq.apd()
        }));

        /// <summary>
        /// Six longhand names in a fixed order. ExpandKeywordGroups writes its six buckets to them
        /// by position, ExpandFont resets all six (passing its variant to aMg()), and
        /// CollectLonghands lists them for CSS-wide expansion.
        /// </summary>
        private static readonly string[] GroupedProperties = new string[]
        {
            baa.bgq.aml(), baa.bgq.aMg(), baa.bgq.amM(), baa.bgq.amm(), baa.bgq.amN(), baa.bgq.amn()
        };

        /// <summary>
        /// First of the keyword buckets used by ExpandKeywordGroups. A part goes to the first set,
        /// tested in order first to fifth, that contains its lowercased keyword, so a keyword
        /// listed in two sets lands in the earlier one.
        /// </summary>
        private static readonly Set<string> FirstGroupKeywords = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.amq(), baa.bgq.amR(), baa.bgq.amS(), baa.bgq.ams(),
            baa.bgq.amT(), baa.bgq.amt(), baa.bgq.amU(), baa.bgq.amu()
        }));

        private static readonly Set<string> SecondGroupKeywords = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.aMh(), baa.bgq.aMI(), baa.bgq.aMi(), baa.bgq.aMJ(), baa.bgq.aMj(), baa.bgq.aMH()
        }));

        private static readonly Set<string> ThirdGroupKeywords = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.amv(), baa.bgq.amW(), baa.bgq.amw(), baa.bgq.amX(),
            baa.bgq.amx(), baa.bgq.amY(), baa.bgq.amy(), baa.bgq.amZ()
        }));

        /// <summary>
        /// Fourth bucket. Its two keywords also appear in OffsetKeywords.
        /// </summary>
        private static readonly Set<string> FourthGroupKeywords = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.gw(), baa.bgq.mU()
        }));

        /// <summary>
        /// Fifth bucket. A part in none of the five sets must be the aNj() keyword or a function to
        /// land in the sixth bucket; any other part makes ExpandKeywordGroups emit nothing at all.
        /// </summary>
        private static readonly Set<string> FifthGroupKeywords = new HashSet<string>(Arrays.AsList(new string[]
        {
            baa.bgq.aNB(), baa.bgq.aNb(), baa.bgq.aNC(), baa.bgq.aNc(), baa.bgq.aND(),
            baa.bgq.aNd(), baa.bgq.aNE(), baa.bgq.aNe(), baa.bgq.aNF()
        }));

        /// <summary>
        /// Exact string membership in Shorthands, so callers should pass a name already normalized,
        /// as Expand does with PropertyRegistry.Normalize.
        /// </summary>
        public static bool IsShorthand(string p)
        {
            return Shorthands.Contains(p);
        }

        /// <summary>
        /// Flattens a space-separated list one level into its items. Any other value, including a
        /// comma-separated list, becomes a one-item list, and null gives an empty list. Example: a
        /// space list of three lengths yields three parts, but a comma list of two layers yields
        /// one part, the list itself. The capacity of 4 is only a sizing hint.
        /// </summary>
        public static List<CssValue> Parts(CssValue v)
        {
            List<CssValue> parts = new ArrayList<CssValue>(4);
            if (v is CssValue.ValueList && ((CssValue.ValueList)v).separator == ' ')
            {
                parts.AddAll(((CssValue.ValueList)v).items);
            }
            else if (v != null)
            {
                parts.Add(v);
            }
            return parts;
        }

        /// <summary>
        /// True when any space-separated part is a keyword whose lowercased text starts with aJv().
        /// ContainsDeferredKeyword tests the same prefix among others, but this check does not look
        /// inside functions or nested lists.
        /// </summary>
        private static bool HasPrefixedKeyword(CssValue value)
        {
            foreach (CssValue part in Parts(value))
            {
                if (part is CssValue.Keyword && JString.StartsWith(KeywordOf(part), baa.bgq.aJv()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Comma counterpart of Parts. A comma-separated list yields its items, any other value a
        /// single item, and null none. ExpandBackground and ExpandFont split layers this way first
        /// and then call Parts on each layer.
        /// </summary>
        public static List<CssValue> Layers(CssValue v)
        {
            List<CssValue> layers = new ArrayList<CssValue>(2);
            if (v is CssValue.ValueList && ((CssValue.ValueList)v).separator == ',')
            {
                layers.AddAll(((CssValue.ValueList)v).items);
            }
            else if (v != null)
            {
                layers.Add(v);
            }
            return layers;
        }

        /// <summary>
        /// Appends the longhands for one declaration to out_, each carrying the same important
        /// flag. The first matching branch handles the name and returns; a branch that returns
        /// before emitting rejects the declaration with no output. Names that fall through every
        /// branch, and pass the validity checks near the end, are emitted unchanged, but only when
        /// PropertyRegistry.IsKnown accepts them.
        /// </summary>
        public static void Expand(string rawProperty, CssValue value, bool important, List<Declaration> out_)
        {
            // Every later comparison uses this normalized name rather than rawProperty.
            string property = PropertyRegistry.Normalize(rawProperty);
            // Custom properties skip all validation and CSS-wide handling and keep their value
            // untouched.
            if (CssVariables.IsCustomProperty(property))
            {
                out_.Add(new Declaration(property, value, important));
                return;
            }
            // CSS-wide keywords never reach the per-property parsers below, because ExpandCssWide
            // copies the keyword as it is onto each longhand.
            if (IsCssWideKeyword(value))
            {
                ExpandCssWide(property, value, important, out_);
                return;
            }
            // For jb(), only a single Keyword or a list accepted by IsMultiKeywordDisplay is kept.
            // After the possible rewrite below, the value continues down the chain and is finally
            // emitted through the IsKnown gate.
            if (JString.Equals(property, baa.bgq.jb()))
            {
                if (!(value is CssValue.Keyword) && !IsMultiKeywordDisplay(value))
                {
                    return;
                }
                string keyword = KeywordOf(value);
                // Three lone keywords are rewritten to alL() and three others to all(). A
                // multi-keyword list goes through KeywordOf's non-keyword path, so only a lone
                // Keyword can be rewritten here.
                if (JString.Equals(keyword, baa.bgq.atB()) || JString.Equals(keyword, baa.bgq.atb()) || JString.Equals(keyword, baa.bgq.atC()))
                {
                    value = CssValue.Keyword_(baa.bgq.alL());
                }
                else if (JString.Equals(keyword, baa.bgq.atc()) || JString.Equals(keyword, baa.bgq.atD()) || JString.Equals(keyword, baa.bgq.atd()))
                {
                    value = CssValue.Keyword_(baa.bgq.all());
                }
            }
            // Names that start with arX() or atE(), or end with ahp(), are rejected when any part
            // is a keyword with the aJv() prefix. This check runs before the branches that would
            // expand those names.
            if (JString.StartsWith(property, baa.bgq.arX()) || JString.StartsWith(property, baa.bgq.atE()) || JString.EndsWith(property, baa.bgq.ahp()))
            {
                if (HasPrefixedKeyword(value))
                {
                    return;
                }
            }
            // ExpandBox builds four names from the property name, one of four side strings and M()
            // as the suffix, and gives them the ToFourSides slots.
            if (JString.Equals(property, baa.bgq.arz()) || JString.Equals(property, baa.bgq.aSA()))
            {
                ExpandBox(property, baa.bgq.M(), value, important, out_);
                return;
            }
            // Four names with no prefix receive the ToFourSides slots in the order Mm(), Lg(),
            // Mn(), mb(). Example: parts a b give Mm()=a, Lg()=b, Mn()=a, mb()=b.
            if (JString.Equals(property, baa.bgq.qV()))
            {
                List<CssValue> sides = ToFourSides(Parts(value));
                Emit(out_, baa.bgq.Mm(), sides.Get(0), important);
                Emit(out_, baa.bgq.Lg(), sides.Get(1), important);
                Emit(out_, baa.bgq.Mn(), sides.Get(2), important);
                Emit(out_, baa.bgq.mb(), sides.Get(3), important);
                return;
            }
            // The suffix is what remains after cutting the length of arX() off the front of the
            // name. ExpandBox then builds arX() plus side plus suffix for each of the four sides.
            if (JString.Equals(property, baa.bgq.arw()) || JString.Equals(property, baa.bgq.aSy()) || JString.Equals(property, baa.bgq.ate()))
            {
                // This relies on each of the three names starting with the arX() text, so that the
                // cut leaves exactly the trailing part.
                string suffix = JString.Substring(property, JString.Length(baa.bgq.arX()));
                ExpandBox(baa.bgq.arX(), suffix, value, important, out_);
                return;
            }
            // A null side tells ExpandBorder to emit width, style and color for all four sides,
            // twelve declarations in total.
            if (JString.Equals(property, baa.bgq.arX()))
            {
                ExpandBorder(null, value, important, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.arx()) || JString.Equals(property, baa.bgq.arY()) ||
                JString.Equals(property, baa.bgq.ary()) || JString.Equals(property, baa.bgq.arZ()))
            {
                // Cutting the length of aho() off the name leaves the side string that
                // ExpandBorder puts between aho() and each slot suffix.
                ExpandBorder(JString.Substring(property, JString.Length(baa.bgq.aho())), value, important, out_);
                return;
            }
            // One value is applied to two sides, the Mm() and Mn() pair; each call parses the
            // value on its own and emits three declarations.
            if (JString.Equals(property, baa.bgq.atF()))
            {
                ExpandBorder(baa.bgq.Mm(), value, important, out_);
                ExpandBorder(baa.bgq.Mn(), value, important, out_);
                return;
            }
            // Same as above, for the mb() and Lg() pair.
            if (JString.Equals(property, baa.bgq.atf()))
            {
                ExpandBorder(baa.bgq.mb(), value, important, out_);
                ExpandBorder(baa.bgq.Lg(), value, important, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.atG()) || JString.Equals(property, baa.bgq.atg()))
            {
                // The prefix is arz() for names that start with it and aSA() otherwise. The first
                // part, or ZERO when there are none, goes to prefix+asn(); the second, or a repeat
                // of the first, goes to prefix+asm(). Example: a single 5px gives both names 5px.
                string prefix = JString.StartsWith(property, baa.bgq.arz()) ? baa.bgq.arz() : baa.bgq.aSA();
                List<CssValue> parts = Parts(value);
                CssValue first = parts.IsEmpty() ? CssValue.ZERO : parts.Get(0);
                CssValue second = parts.Size() > 1 ? parts.Get(1) : first;
                Emit(out_, prefix + baa.bgq.asn(), first, important);
                Emit(out_, prefix + baa.bgq.asm(), second, important);
                return;
            }
            if (JString.Equals(property, baa.bgq.atH()) || JString.Equals(property, baa.bgq.ath()))
            {
                // Same pairing rule as the previous branch, writing prefix+asM() and prefix+asN()
                // instead.
                string prefix = JString.StartsWith(property, baa.bgq.arz()) ? baa.bgq.arz() : baa.bgq.aSA();
                List<CssValue> parts = Parts(value);
                CssValue first = parts.IsEmpty() ? CssValue.ZERO : parts.Get(0);
                CssValue second = parts.Size() > 1 ? parts.Get(1) : first;
                Emit(out_, prefix + baa.bgq.asM(), first, important);
                Emit(out_, prefix + baa.bgq.asN(), second, important);
                return;
            }
            // Parts before a KV() keyword go to before and parts after it go to after; the KV()
            // keyword itself is discarded, and any further KV() keywords only set the same flag
            // again.
            if (JString.Equals(property, baa.bgq.atI()))
            {
                List<CssValue> parts = Parts(value);
                List<CssValue> before = new ArrayList<CssValue>();
                List<CssValue> after = new ArrayList<CssValue>();
                bool separatorSeen = false;
                foreach (CssValue part in parts)
                {
                    if (part is CssValue.Keyword && JString.Equals(((CssValue.Keyword)part).value, baa.bgq.KV()))
                    {
                        separatorSeen = true;
                    }
                    else
                    {
                        (separatorSeen ? after : before).Add(part);
                    }
                }
                // Each half is spread with ToFourSides, and a missing second half reuses the
                // first. The eight emits interleave a start name with its paired end name.
                // Example: a b KV() c gives starts a,b,a,b and ends c,c,c,c.
                List<CssValue> starts = ToFourSides(before);
                List<CssValue> ends = after.IsEmpty() ? starts : ToFourSides(after);
                Emit(out_, baa.bgq.aHB(), starts.Get(0), important);
                Emit(out_, baa.bgq.aJs(), ends.Get(0), important);
                Emit(out_, baa.bgq.aHb(), starts.Get(1), important);
                Emit(out_, baa.bgq.aJT(), ends.Get(1), important);
                Emit(out_, baa.bgq.aHC(), starts.Get(2), important);
                Emit(out_, baa.bgq.aJt(), ends.Get(2), important);
                Emit(out_, baa.bgq.aHc(), starts.Get(3), important);
                Emit(out_, baa.bgq.aJU(), ends.Get(3), important);
                return;
            }
            // The four single start names accept one or two values. The first goes to the name
            // itself and the second, or a repeat of the first, to the name plus ati(); ZERO is
            // used when the value is empty.
            if (JString.Equals(property, baa.bgq.aHB()) || JString.Equals(property, baa.bgq.aHb()) ||
                JString.Equals(property, baa.bgq.aHC()) || JString.Equals(property, baa.bgq.aHc()))
            {
                List<CssValue> parts = Parts(value);
                CssValue first = parts.IsEmpty() ? CssValue.ZERO : parts.Get(0);
                CssValue second = parts.Size() > 1 ? parts.Get(1) : first;
                Emit(out_, property, first, important);
                Emit(out_, property + baa.bgq.ati(), second, important);
                return;
            }
            if (JString.Equals(property, baa.bgq.asd()))
            {
                // Background parsing, with its per-layer lists and first-layer-only slots, is
                // handled entirely in ExpandBackground.
                ExpandBackground(value, important, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.arv()) || JString.Equals(property, baa.bgq.atJ()) || JString.Equals(property, baa.bgq.atj()))
            {
                // The nested conditional yields the same string the name was compared against, so
                // the emitted longhands are the property name plus aUa() and plus ati().
                ExpandPosition(JString.Equals(property, baa.bgq.arv()) ? baa.bgq.arv() : JString.Equals(property, baa.bgq.atJ()) ? baa.bgq.atJ() : baa.bgq.atj(), value, important, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.arW()))
            {
                // Pair rule as above: first part or ZERO to ahT(), second part or a repeat of the
                // first to apt().
                List<CssValue> parts = Parts(value);
                CssValue first = parts.IsEmpty() ? CssValue.ZERO : parts.Get(0);
                CssValue second = parts.Size() > 1 ? parts.Get(1) : first;
                Emit(out_, baa.bgq.ahT(), first, important);
                Emit(out_, baa.bgq.apt(), second, important);
                return;
            }
            // This branch and the next four delegate all value parsing, defaults and rejection to
            // one helper each; see each helper for the rules.
            if (JString.Equals(property, baa.bgq.aqD()))
            {
                ExpandFont(value, important, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.atK()))
            {
                ExpandKeywordGroups(value, important, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.atk()))
            {
                ExpandFlags(value, important, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.atL()))
            {
                ExpandListStyle(value, important, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.alL()))
            {
                ExpandFlex(value, important, out_);
                return;
            }
            // Each part is routed on its own: a keyword among atM(), amC() and amc() goes to aMZ()
            // and any other part to aMy(). A value with two parts of the same kind appends two
            // declarations for the same name, in part order.
            if (JString.Equals(property, baa.bgq.atl()))
            {
                foreach (CssValue part in Parts(value))
                {
                    string keyword = KeywordOf(part);
                    if (JString.Equals(keyword, baa.bgq.atM()) || JString.Equals(keyword, baa.bgq.amC()) || JString.Equals(keyword, baa.bgq.amc()))
                    {
                        Emit(out_, baa.bgq.aMZ(), part, important);
                    }
                    else
                    {
                        Emit(out_, baa.bgq.aMy(), part, important);
                    }
                }
                return;
            }
            if (JString.Equals(property, baa.bgq.atm()) || JString.Equals(property, baa.bgq.atN()))
            {
                // Pair rule: first part or ZERO to amD(), second part or a repeat of the first to
                // aMw().
                List<CssValue> parts = Parts(value);
                CssValue first = parts.IsEmpty() ? CssValue.ZERO : parts.Get(0);
                CssValue second = parts.Size() > 1 ? parts.Get(1) : first;
                Emit(out_, baa.bgq.amD(), first, important);
                Emit(out_, baa.bgq.aMw(), second, important);
                return;
            }
            // atn() and atO() each forward the whole value, unparsed, to one of the two names used
            // by the pair branch above.
            if (JString.Equals(property, baa.bgq.atn()))
            {
                Emit(out_, baa.bgq.amD(), value, important);
                return;
            }
            if (JString.Equals(property, baa.bgq.atO()))
            {
                Emit(out_, baa.bgq.aMw(), value, important);
                return;
            }
            if (JString.Equals(property, baa.bgq.ato()) || JString.Equals(property, baa.bgq.atP()))
            {
                // The value is split at KV() keywords into at most two lines. More lines, or any
                // line that is neither CSS-wide nor valid by IsValidGridLine, rejects the
                // declaration. The end name takes the second line, or else DefaultEndLine of the
                // first, which copies the first only when it is a plain keyword.
                string prefix = JString.Equals(property, baa.bgq.ato()) ? baa.bgq.ato() : baa.bgq.atP();
                List<CssValue> lines = SplitOnSeparator(Parts(value));
                if (lines.Size() > 2 || !AllValidGridLines(lines))
                {
                    return;
                }
                Emit(out_, prefix + baa.bgq.aPG(), lines.Get(0), important);
                Emit(out_, prefix + baa.bgq.aPg(), lines.Size() > 1 ? lines.Get(1) : DefaultEndLine(lines.Get(0)), important);
                return;
            }
            if (JString.Equals(property, baa.bgq.atp()))
            {
                // Up to four lines, each validated the same way. A missing second line is derived
                // from the first, a missing third from the first, and a missing fourth from
                // whatever the second became, so defaults chain through columnStart.
                List<CssValue> lines = SplitOnSeparator(Parts(value));
                if (lines.Size() > 4 || !AllValidGridLines(lines))
                {
                    return;
                }
                CssValue rowStart = lines.Get(0);
                CssValue columnStart = lines.Size() > 1 ? lines.Get(1) : DefaultEndLine(rowStart);
                Emit(out_, baa.bgq.aPj(), rowStart, important);
                Emit(out_, baa.bgq.aPk(), columnStart, important);
                Emit(out_, baa.bgq.aPK(), lines.Size() > 2 ? lines.Get(2) : DefaultEndLine(rowStart), important);
                Emit(out_, baa.bgq.aPL(), lines.Size() > 3 ? lines.Get(3) : DefaultEndLine(columnStart), important);
                return;
            }
            // These six names are rejected when any part is the mf() keyword. atQ() and atq() also
            // have emitting branches further down, so this check runs before them.
            if (JString.Equals(property, baa.bgq.amh()) || JString.Equals(property, baa.bgq.aPq()) || JString.Equals(property, baa.bgq.atQ()) ||
                JString.Equals(property, baa.bgq.amI()) || JString.Equals(property, baa.bgq.amK()) || JString.Equals(property, baa.bgq.atq()))
            {
                if (ContainsKeyword(Parts(value), baa.bgq.mf()))
                {
                    return;
                }
            }
            // Rejects values where HasMisplacedAlignmentKeyword finds an aPn() or aPO() modifier
            // in a position it does not accept.
            if (AlignmentCheckedProperties.Contains(property) && HasMisplacedAlignmentKeyword(property, value))
            {
                return;
            }
            // HasSideKeyword returns true only for six specific names, so other names with these
            // prefixes are not affected by this check.
            if (JString.StartsWith(property, baa.bgq.atR()) || JString.StartsWith(property, baa.bgq.atr()))
            {
                if (HasSideKeyword(property, value))
                {
                    return;
                }
            }
            // Rejected when ContainsDeferredKeyword finds a matching keyword outside bracket runs.
            // Otherwise ExpandTemplate runs, with its grid-only handling turned on only for alM().
            if (JString.Equals(property, baa.bgq.atS()) || JString.Equals(property, baa.bgq.alM()))
            {
                if (ContainsDeferredKeyword(value))
                {
                    return;
                }
                ExpandTemplate(JString.Equals(property, baa.bgq.alM()), value, out_, important);
                return;
            }
            // Two-name split: first part to amh(), second part or a repeat of the first to aPq().
            if (JString.Equals(property, baa.bgq.atQ()))
            {
                List<CssValue> parts = Parts(value);
                Emit(out_, baa.bgq.amh(), parts.Get(0), important);
                Emit(out_, baa.bgq.aPq(), parts.Size() > 1 ? parts.Get(1) : parts.Get(0), important);
                return;
            }
            // Same split into amI() and amK().
            if (JString.Equals(property, baa.bgq.atq()))
            {
                List<CssValue> parts = Parts(value);
                Emit(out_, baa.bgq.amI(), parts.Get(0), important);
                Emit(out_, baa.bgq.amK(), parts.Size() > 1 ? parts.Get(1) : parts.Get(0), important);
                return;
            }
            // Same split into amH() and aPQ().
            if (JString.Equals(property, baa.bgq.ats()))
            {
                List<CssValue> parts = Parts(value);
                Emit(out_, baa.bgq.amH(), parts.Get(0), important);
                Emit(out_, baa.bgq.aPQ(), parts.Size() > 1 ? parts.Get(1) : parts.Get(0), important);
                return;
            }
            // Same split into aaQ() and aaR(); this name is not among the alignment checks above.
            if (JString.Equals(property, baa.bgq.atT()))
            {
                List<CssValue> parts = Parts(value);
                Emit(out_, baa.bgq.aaQ(), parts.Get(0), important);
                Emit(out_, baa.bgq.aaR(), parts.Size() > 1 ? parts.Get(1) : parts.Get(0), important);
                return;
            }
            if (JString.Equals(property, baa.bgq.att()))
            {
                // Each part is routed on its own: Color values to aKf(), five listed keywords to
                // aKe(), and everything else, including non-keywords, to ahf().
                foreach (CssValue part in Parts(value))
                {
                    if (part is CssValue.Color)
                    {
                        Emit(out_, baa.bgq.aKf(), part, important);
                    }
                    else
                    {
                        string keyword = KeywordOf(part);
                        if (JString.Equals(keyword, baa.bgq.qU()) || JString.Equals(keyword, baa.bgq.agM()) || JString.Equals(keyword, baa.bgq.aDt()) ||
                            JString.Equals(keyword, baa.bgq.aDu()) || JString.Equals(keyword, baa.bgq.atU()))
                        {
                            Emit(out_, baa.bgq.aKe(), part, important);
                        }
                        else
                        {
                            Emit(out_, baa.bgq.ahf(), part, important);
                        }
                    }
                }
                return;
            }
            if (JString.Equals(property, baa.bgq.atE()))
            {
                // Per part, the Color test comes before the keyword tests. BorderStyles keywords
                // and mf() go to aJp(), and anything else, including unknown keywords, goes to
                // aJQ().
                foreach (CssValue part in Parts(value))
                {
                    string keyword = KeywordOf(part);
                    if (part is CssValue.Color)
                    {
                        Emit(out_, baa.bgq.aJS(), part, important);
                    }
                    else if (BorderStyles.Contains(keyword) || JString.Equals(keyword, baa.bgq.mf()))
                    {
                        Emit(out_, baa.bgq.aJp(), part, important);
                    }
                    else
                    {
                        Emit(out_, baa.bgq.aJQ(), part, important);
                    }
                }
                return;
            }
            if (JString.Equals(property, baa.bgq.aHW()))
            {
                // The same value is copied onto every name PropertyRegistry.Names() returns, with
                // no validation.
                foreach (string name in PropertyRegistry.Names())
                {
                    Emit(out_, name, value, important);
                }
                return;
            }
            if (JString.Equals(property, baa.bgq.aac()))
            {
                // The value is emitted under its own name and also under aaC().
                Emit(out_, baa.bgq.aac(), value, important);
                Emit(out_, baa.bgq.aaC(), value, important);
                return;
            }
            if (JString.Equals(property, baa.bgq.atu()))
            {
                // The last Num part becomes aMv() and the last length becomes aMW(); both default
                // to AUTO, and other parts are ignored.
                CssValue ratio = CssValue.AUTO;
                CssValue length = CssValue.AUTO;
                foreach (CssValue part in Parts(value))
                {
                    if (part is CssValue.Num)
                    {
                        ratio = part;
                    }
                    else if (part.IsLength())
                    {
                        length = part;
                    }
                }
                Emit(out_, baa.bgq.aMv(), ratio, important);
                Emit(out_, baa.bgq.aMW(), length, important);
                return;
            }
            if (JString.Equals(property, baa.bgq.atV()))
            {
                // Width, style and color are sorted as in ExpandBorder, but here the ajC() keyword
                // is tested together with Color before the style set, and a later part of the same
                // kind overwrites an earlier one. Unrecognized parts are ignored, and the defaults
                // fill any slot that stays empty.
                CssValue width = CssValue.Keyword_(baa.bgq.amF());
                CssValue style = CssValue.NONE_KW;
                CssValue color = CssValue.Keyword_(baa.bgq.ajC());
                foreach (CssValue part in Parts(value))
                {
                    string keyword = KeywordOf(part);
                    if (part is CssValue.Color || JString.Equals(keyword, baa.bgq.ajC()))
                    {
                        color = part;
                    }
                    else if (BorderStyles.Contains(keyword))
                    {
                        style = part;
                    }
                    else if (BorderWidths.Contains(keyword) || part.IsLength() || part is CssValue.Num)
                    {
                        width = part;
                    }
                }
                Emit(out_, baa.bgq.aMX(), width, important);
                Emit(out_, baa.bgq.ajt(), style, important);
                Emit(out_, baa.bgq.aMx(), color, important);
                return;
            }
            // Declarations of atv() produce no output.
            if (JString.Equals(property, baa.bgq.atv()))
            {
                return;
            }
            if (JString.Equals(property, baa.bgq.atW()))
            {
                // The value is forwarded unchanged under the name apb().
                Emit(out_, baa.bgq.apb(), value, important);
                return;
            }
            // These four names are emitted as given, bypassing the later checks and the IsKnown
            // gate.
            if (JString.Equals(property, baa.bgq.aJI()) || JString.Equals(property, baa.bgq.aJi()) ||
                JString.Equals(property, baa.bgq.asx()) || JString.Equals(property, baa.bgq.asY()))
            {
                Emit(out_, property, value, important);
                return;
            }
            // Only lone Keyword values are screened here. Any keyword outside the listed set is
            // rejected, and two groups are rewritten to aQb() or ass(). The remaining accepted
            // keywords fall through to the generic checks below.
            if (JString.Equals(property, baa.bgq.aMz()) && value is CssValue.Keyword)
            {
                string keyword = KeywordOf(value);
                if (!IsCssWideKeyword(value) && !JString.Equals(keyword, baa.bgq.ass()) && !JString.Equals(keyword, baa.bgq.aQb()) &&
                    !JString.Equals(keyword, baa.bgq.aQB()) && !JString.Equals(keyword, baa.bgq.aQC()) &&
                    !JString.Equals(keyword, baa.bgq.aQc()) && !JString.Equals(keyword, baa.bgq.atw()) &&
                    !JString.Equals(keyword, baa.bgq.atX()) && !JString.Equals(keyword, baa.bgq.atx()) &&
                    !JString.Equals(keyword, baa.bgq.atY()) && !JString.Equals(keyword, baa.bgq.aty()) &&
                    !JString.Equals(keyword, baa.bgq.atZ()))
                {
                    return;
                }
                if (JString.Equals(keyword, baa.bgq.atw()) || JString.Equals(keyword, baa.bgq.atX()))
                {
                    Emit(out_, property, CssValue.Keyword_(baa.bgq.aQb()), important);
                    return;
                }
                if (JString.Equals(keyword, baa.bgq.atx()) || JString.Equals(keyword, baa.bgq.atY()) ||
                    JString.Equals(keyword, baa.bgq.aty()) || JString.Equals(keyword, baa.bgq.atZ()))
                {
                    Emit(out_, property, CssValue.Keyword_(baa.bgq.ass()), important);
                    return;
                }
            }
            // A lone keyword outside AlignmentKeywords is rejected, unless the name starts with
            // aSf() and the keyword is jB(); that case continues down the chain.
            if (AlignmentProperties.Contains(property) && value is CssValue.Keyword && !IsCssWideKeyword(value) && !AlignmentKeywords.Contains(KeywordOf(value)))
            {
                if (!JString.StartsWith(property, baa.bgq.aSf()) || !JString.Equals(KeywordOf(value), baa.bgq.jB()))
                {
                    return;
                }
            }
            // The four single line names are kept only when the value passes IsValidGridLine.
            if (JString.Equals(property, baa.bgq.aPj()) || JString.Equals(property, baa.bgq.aPK()) ||
                JString.Equals(property, baa.bgq.aPk()) || JString.Equals(property, baa.bgq.aPL()))
            {
                if (!IsCssWideKeyword(value) && !IsValidGridLine(value))
                {
                    return;
                }
            }
            // These four names are rejected when ContainsDeferredKeyword matches anywhere outside
            // bracket runs.
            if (JString.Equals(property, baa.bgq.aPh()) || JString.Equals(property, baa.bgq.aPi()) ||
                JString.Equals(property, baa.bgq.aPI()) || JString.Equals(property, baa.bgq.aPJ()))
            {
                if (ContainsDeferredKeyword(value))
                {
                    return;
                }
            }
            // ahO() is kept only for the keywords, lengths, numbers, calc values and named
            // function that IsAcceptedOffsetValue allows.
            if (JString.Equals(property, baa.bgq.ahO()) && !IsAcceptedOffsetValue(value))
            {
                return;
            }
            // aHA() accepts only a single Keyword from AcceptedSideKeywords.
            if (JString.Equals(property, baa.bgq.aHA()))
            {
                if (!(value is CssValue.Keyword) || !AcceptedSideKeywords.Contains(KeywordOf(value)))
                {
                    return;
                }
            }
            // Final gate: names not known to PropertyRegistry are discarded without output.
            if (PropertyRegistry.IsKnown(property))
            {
                Emit(out_, property, value, important);
            }
        }

        /// <summary>
        /// Only aPn() and aPO() count here, because aPP() and pD() are exempted even though
        /// IsAlignmentModifier accepts them. Such a modifier is misplaced when it is the last part,
        /// or when it is not first and either the name does not start with atR() or the previous
        /// part is itself a modifier. Examples: [x, aPn()] is true because it is last; [aPn(), x]
        /// is false; [x, aPn(), y] is true except for atR() names.
        /// </summary>
        private static bool HasMisplacedAlignmentKeyword(string property, CssValue value)
        {
            List<CssValue> parts = Parts(value);
            for (int index = 0; index < parts.Size(); index++)
            {
                if (IsAlignmentModifier(parts.Get(index)) && !JString.Equals(KeywordOf(parts.Get(index)), baa.bgq.aPP()) && !JString.Equals(KeywordOf(parts.Get(index)), baa.bgq.pD()))
                {
                    if (index == parts.Size() - 1)
                    {
                        return true;
                    }
                    if (index > 0)
                    {
                        if (!JString.StartsWith(property, baa.bgq.atR()) || IsAlignmentModifier(parts.Get(index - 1)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies only to six names; for any other name it returns false at once. For names
        /// starting with atR(), only the leading parts are scanned: just the first when there are
        /// several and it is not a modifier, otherwise up to two. Examples: [mb(), y] is true; [y,
        /// Lg()] is false; [aPn(), Lg()] is true.
        /// </summary>
        private static bool HasSideKeyword(string property, CssValue value)
        {
            if (!JString.Equals(property, baa.bgq.amh()) && !JString.Equals(property, baa.bgq.amH()) && !JString.Equals(property, baa.bgq.amI()) &&
                !JString.Equals(property, baa.bgq.atQ()) && !JString.Equals(property, baa.bgq.ats()) && !JString.Equals(property, baa.bgq.atq()))
            {
                return false;
            }
            List<CssValue> parts = Parts(value);
            if (JString.StartsWith(property, baa.bgq.atR()) && !parts.IsEmpty())
            {
                parts = parts.SubList(0, parts.Size() > 1 && !IsAlignmentModifier(parts.Get(0)) ? 1 : JMath.Min(2, parts.Size()));
            }
            foreach (CssValue part in parts)
            {
                string keyword = KeywordOf(part);
                if (JString.Equals(keyword, baa.bgq.mb()) || JString.Equals(keyword, baa.bgq.Lg())) return true;
            }
            return false;
        }

        /// <summary>
        /// True for four lowercased keywords; Keyword matching is done through KeywordOf.
        /// </summary>
        private static bool IsAlignmentModifier(CssValue value)
        {
            string keyword = KeywordOf(value);
            return JString.Equals(keyword, baa.bgq.aPn()) || JString.Equals(keyword, baa.bgq.aPO()) ||
                   JString.Equals(keyword, baa.bgq.aPP()) || JString.Equals(keyword, baa.bgq.pD());
        }

        /// <summary>
        /// Every line must be CSS-wide or valid by IsValidGridLine; an empty list passes.
        /// </summary>
        private static bool AllValidGridLines(List<CssValue> values)
        {
            foreach (CssValue line in values)
            {
                if (!IsCssWideKeyword(line) && !IsValidGridLine(line))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts one to three parts, or a lone AUTO. Each part must be a nonzero whole Num, the
        /// aPN() keyword, or a name keyword other than mf() or a CSS-wide one, with at most one of
        /// each kind. With aPN(), a number or name is also required, and the number must be
        /// positive. Without it, either exactly one number, with or without a name, or a lone name.
        /// </summary>
        public static bool IsValidGridLine(CssValue v)
        {
            List<CssValue> parts = Parts(v);
            if (parts.IsEmpty() || parts.Size() > 3) return false;
            if (parts.Size() == 1 && parts.Get(0).IsAuto()) return true;
            int spans = 0, numbers = 0, names = 0;
            // Starts at 1 so that aPN() with only a name still passes the positive test at the
            // end. Examples: [3] and [-2, x] are valid; [aPN(), -1], [2.5] and [x, y] are not.
            float number = 1f;
            foreach (CssValue part in parts)
            {
                if (part is CssValue.Num)
                {
                    number = ((CssValue.Num)part).value;
                    // JMath.Rint rounds to the nearest whole value, so any fractional number fails
                    // this comparison.
                    if (number != JMath.Rint(number) || number == 0f) return false;
                    numbers++;
                }
                else if (part is CssValue.Keyword)
                {
                    string keyword = KeywordOf(part);
                    if (JString.Equals(keyword, baa.bgq.aPN()))
                    {
                        spans++;
                    }
                    else
                    {
                        if (JString.Equals(keyword, baa.bgq.mf()) || IsCssWideKeyword(part)) return false;
                        names++;
                    }
                }
                else return false;
            }
            if (spans > 1 || numbers > 1 || names > 1) return false;
            if (spans == 1) return (numbers == 1 || names == 1) && number > 0f;
            if (numbers != 1) return names == 1 && parts.Size() == 1;
            return true;
        }

        /// <summary>
        /// Searches lists and function arguments recursively for a keyword that starts with one of
        /// four prefixes. Inside a list, items after an ep() keyword are skipped until the next
        /// eQ() keyword. The flag is not a depth counter, so a second ep() does not need its own
        /// eQ(). Example: [a, ep(), x, eQ(), b] examines a and b only.
        /// </summary>
        private static bool ContainsDeferredKeyword(CssValue value)
        {
            if (value is CssValue.ValueList)
            {
                bool nested = false;
                foreach (CssValue item in ((CssValue.ValueList)value).items)
                {
                    if (item.IsKeyword(baa.bgq.ep())) nested = true;
                    else if (item.IsKeyword(baa.bgq.eQ())) nested = false;
                    else if (!nested && ContainsDeferredKeyword(item)) return true;
                }
                return false;
            }
            if (value is CssValue.Function)
            {
                CssValue.Function function = (CssValue.Function)value;
                for (int index = 0; index < function.ArgCount(); index++) if (ContainsDeferredKeyword(function.Arg(index))) return true;
                return false;
            }
            if (value is CssValue.Keyword)
            {
                string keyword = KeywordOf(value);
                return JString.StartsWith(keyword, baa.bgq.aJV()) || JString.StartsWith(keyword, baa.bgq.aJv()) ||
                       JString.StartsWith(keyword, baa.bgq.asy()) || JString.StartsWith(keyword, baa.bgq.aJW());
            }
            return false;
        }

        /// <summary>
        /// Keywords are checked against OffsetKeywords only. Length, Num and Calc values are
        /// accepted as they are, and so is a function whose name matches ars() ignoring case; any
        /// other value is rejected.
        /// </summary>
        private static bool IsAcceptedOffsetValue(CssValue value)
        {
            if (value is CssValue.Keyword) return OffsetKeywords.Contains(KeywordOf(value));
            return value is CssValue.Length || value is CssValue.Num || value is CssValue.Calc || (value is CssValue.Function && JString.EqualsIgnoreCase(((CssValue.Function)value).name, baa.bgq.ars()));
        }

        /// <summary>
        /// Null gives false. Otherwise the value must be one of four keywords, as tested by
        /// IsKeyword.
        /// </summary>
        private static bool IsCssWideKeyword(CssValue value)
        {
            return value != null && (value.IsKeyword(baa.bgq.aSb()) || value.IsKeyword(baa.bgq.alG()) || value.IsKeyword(baa.bgq.aSC()) || value.IsKeyword(baa.bgq.atz()));
        }

        /// <summary>
        /// aHW() fans out to every registry name. A known name is emitted as itself even if it is
        /// also a shorthand, because that test comes first. A shorthand gets the real keyword on
        /// each name that CollectLonghands produces into a scratch list. An unknown name that is
        /// not a shorthand produces nothing.
        /// </summary>
        private static void ExpandCssWide(string property, CssValue value, bool important, List<Declaration> out_)
        {
            if (JString.Equals(property, baa.bgq.aHW()))
            {
                foreach (string name in PropertyRegistry.Names()) Emit(out_, name, value, important);
                return;
            }
            if (PropertyRegistry.IsKnown(property)) { Emit(out_, property, value, important); return; }
            if (IsShorthand(property))
            {
                List<Declaration> longhands = new ArrayList<Declaration>();
                CollectLonghands(property, longhands);
                // Only the property names from the scratch list are used; their placeholder ZERO
                // values and false flags are discarded.
                foreach (Declaration declaration in longhands) Emit(out_, declaration.property, value, important);
            }
        }

        /// <summary>
        /// Produces the longhand names for a shorthand by running the usual expansion on ZERO with
        /// important false, or by listing names directly. Only the names matter to ExpandCssWide. A
        /// shorthand with no branch here adds nothing, so a CSS-wide value for it emits no
        /// declarations.
        /// </summary>
        private static void CollectLonghands(string property, List<Declaration> out_)
        {
            CssValue zero = CssValue.ZERO;
            if (JString.Equals(property, baa.bgq.arz()) || JString.Equals(property, baa.bgq.aSA()))
            {
                ExpandBox(property, baa.bgq.M(), zero, false, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.arX())) { ExpandBorder(null, zero, false, out_); return; }
            if (JString.Equals(property, baa.bgq.arw()) || JString.Equals(property, baa.bgq.aSy()) || JString.Equals(property, baa.bgq.ate()))
            {
                ExpandBox(baa.bgq.arX(), JString.Substring(property, JString.Length(baa.bgq.arX())), zero, false, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.arx()) || JString.Equals(property, baa.bgq.arY()) ||
                JString.Equals(property, baa.bgq.ary()) || JString.Equals(property, baa.bgq.arZ()))
            {
                ExpandBorder(JString.Substring(property, JString.Length(baa.bgq.aho())), zero, false, out_);
                return;
            }
            if (JString.Equals(property, baa.bgq.asd()))
            {
                // These are the same nine names, in the same order, that ExpandBackground emits.
                foreach (string name in new string[] { baa.bgq.aar(), baa.bgq.aHa(), baa.bgq.aJJ(), baa.bgq.aJI(), baa.bgq.aJi(), baa.bgq.aHD(), baa.bgq.asP(), baa.bgq.aJF(), baa.bgq.aJG() })
                {
                    Emit(out_, name, zero, false);
                }
                return;
            }
            if (JString.Equals(property, baa.bgq.aqD()))
            {
                // Together with GroupedProperties, these names match the set ExpandFont can emit,
                // including the size and family names that it emits only when those are present.
                foreach (string name in new string[] { baa.bgq.ji(), baa.bgq.jI(), baa.bgq.jh(), baa.bgq.aMG(), baa.bgq.jH(), baa.bgq.amO(), baa.bgq.amo(), baa.bgq.amp() })
                {
                    Emit(out_, name, zero, false);
                }
                foreach (string name in GroupedProperties) Emit(out_, name, zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.atK()))
            {
                foreach (string name in GroupedProperties) Emit(out_, name, zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.atk()))
            {
                foreach (string name in new string[] { baa.bgq.aoq(), baa.bgq.aoR(), baa.bgq.aMl() }) Emit(out_, name, zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.alL()))
            {
                // These are the same three names ExpandFlex writes.
                Emit(out_, baa.bgq.amd(), zero, false); Emit(out_, baa.bgq.amE(), zero, false); Emit(out_, baa.bgq.ame(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.atT()))
            {
                Emit(out_, baa.bgq.aaQ(), zero, false); Emit(out_, baa.bgq.aaR(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.atL()))
            {
                // These are the same three names ExpandListStyle writes.
                Emit(out_, baa.bgq.ajo(), zero, false); Emit(out_, baa.bgq.aKi(), zero, false); Emit(out_, baa.bgq.aMS(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.qV()))
            {
                Emit(out_, baa.bgq.Mm(), zero, false); Emit(out_, baa.bgq.Lg(), zero, false); Emit(out_, baa.bgq.Mn(), zero, false); Emit(out_, baa.bgq.mb(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.arW()))
            {
                Emit(out_, baa.bgq.ahT(), zero, false); Emit(out_, baa.bgq.apt(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.atp()))
            {
                Emit(out_, baa.bgq.aPj(), zero, false); Emit(out_, baa.bgq.aPk(), zero, false); Emit(out_, baa.bgq.aPK(), zero, false); Emit(out_, baa.bgq.aPL(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.ato()) || JString.Equals(property, baa.bgq.atP()))
            {
                Emit(out_, property + baa.bgq.aPG(), zero, false); Emit(out_, property + baa.bgq.aPg(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.atG()) || JString.Equals(property, baa.bgq.atg()))
            {
                string prefix = JString.StartsWith(property, baa.bgq.arz()) ? baa.bgq.arz() : baa.bgq.aSA();
                Emit(out_, prefix + baa.bgq.asn(), zero, false); Emit(out_, prefix + baa.bgq.asm(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.atH()) || JString.Equals(property, baa.bgq.ath()))
            {
                string prefix = JString.StartsWith(property, baa.bgq.arz()) ? baa.bgq.arz() : baa.bgq.aSA();
                Emit(out_, prefix + baa.bgq.asM(), zero, false); Emit(out_, prefix + baa.bgq.asN(), zero, false);
                return;
            }
            if (JString.Equals(property, baa.bgq.atF())) { ExpandBorder(baa.bgq.Mm(), zero, false, out_); ExpandBorder(baa.bgq.Mn(), zero, false, out_); return; }
            if (JString.Equals(property, baa.bgq.atf())) { ExpandBorder(baa.bgq.mb(), zero, false, out_); ExpandBorder(baa.bgq.Lg(), zero, false, out_); return; }
            if (JString.Equals(property, baa.bgq.atQ())) { Emit(out_, baa.bgq.amh(), zero, false); Emit(out_, baa.bgq.aPq(), zero, false); return; }
            if (JString.Equals(property, baa.bgq.atq())) { Emit(out_, baa.bgq.amI(), zero, false); Emit(out_, baa.bgq.amK(), zero, false); return; }
            if (JString.Equals(property, baa.bgq.ats())) { Emit(out_, baa.bgq.amH(), zero, false); Emit(out_, baa.bgq.aPQ(), zero, false); return; }
            // Each of the four start names is listed together with its ati()-suffixed partner,
            // giving eight names.
            if (JString.Equals(property, baa.bgq.atI()))
            {
                foreach (string name in new string[] { baa.bgq.aHB(), baa.bgq.aHb(), baa.bgq.aHC(), baa.bgq.aHc() })
                {
                    Emit(out_, name, zero, false);
                    Emit(out_, name + baa.bgq.ati(), zero, false);
                }
            }
        }

        /// <summary>
        /// Names are built as prefix plus a side string plus suffix, and the four side strings,
        /// asM(), asm(), asN() and asn(), receive ToFourSides slots 0 to 3 in that order.
        /// </summary>
        private static void ExpandBox(string prefix, string suffix, CssValue value, bool important, List<Declaration> out_)
        {
            List<CssValue> sides = ToFourSides(Parts(value));
            Emit(out_, prefix + baa.bgq.asM() + suffix, sides.Get(0), important);
            Emit(out_, prefix + baa.bgq.asm() + suffix, sides.Get(1), important);
            Emit(out_, prefix + baa.bgq.asN() + suffix, sides.Get(2), important);
            Emit(out_, prefix + baa.bgq.asn() + suffix, sides.Get(3), important);
        }

        /// <summary>
        /// An empty list becomes a single ZERO, which is then copied to all four slots. Otherwise
        /// two values give a b a b, three give a b c b, and four or more take the first four,
        /// ignoring any extras. Example: [1, 2, 3] gives 1, 2, 3, 2.
        /// </summary>
        private static List<CssValue> ToFourSides(List<CssValue> values)
        {
            List<CssValue> sides = new ArrayList<CssValue>(4);
            if (values.IsEmpty()) values = new ArrayList<CssValue>(Arrays.AsList<CssValue>(new CssValue[] { CssValue.ZERO }));
            switch (values.Size())
            {
                case 1: sides.Add(values.Get(0)); sides.Add(values.Get(0)); sides.Add(values.Get(0)); sides.Add(values.Get(0)); break;
                case 2: sides.Add(values.Get(0)); sides.Add(values.Get(1)); sides.Add(values.Get(0)); sides.Add(values.Get(1)); break;
                case 3: sides.Add(values.Get(0)); sides.Add(values.Get(1)); sides.Add(values.Get(2)); sides.Add(values.Get(1)); break;
                default: sides.Add(values.Get(0)); sides.Add(values.Get(1)); sides.Add(values.Get(2)); sides.Add(values.Get(3)); break;
            }
            return sides;
        }

        /// <summary>
        /// Each part is tested in order: Color, then BorderStyles, then width (BorderWidths, a
        /// length or a Num), then the ajC() keyword as color. A later part overwrites an earlier
        /// one of the same kind, and unrecognized parts are ignored. Empty slots take the defaults,
        /// and names are aho() plus side plus the width, style or color suffix.
        /// </summary>
        private static void ExpandBorder(string side, CssValue value, bool important, List<Declaration> out_)
        {
            CssValue width = null, style = null, color = null;
            foreach (CssValue part in Parts(value))
            {
                string keyword = KeywordOf(part);
                if (part is CssValue.Color) color = part;
                else if (BorderStyles.Contains(keyword)) style = part;
                else if (BorderWidths.Contains(keyword) || part.IsLength() || part is CssValue.Num) width = part;
                else if (JString.Equals(keyword, baa.bgq.ajC())) color = part;
            }
            if (width == null) width = CssValue.Keyword_(baa.bgq.amF());
            if (style == null) style = CssValue.NONE_KW;
            if (color == null) color = CssValue.Keyword_(baa.bgq.ajC());
            // With a null side the four sides are emitted in the order Mm(), Lg(), Mn(), mb().
            foreach (string s in side == null ? new string[] { baa.bgq.Mm(), baa.bgq.Lg(), baa.bgq.Mn(), baa.bgq.mb() } : new string[] { side })
            {
                Emit(out_, baa.bgq.aho() + s + baa.bgq.ajT(), width, important);
                Emit(out_, baa.bgq.aho() + s + baa.bgq.ahP(), style, important);
                Emit(out_, baa.bgq.aho() + s + baa.bgq.ahp(), color, important);
            }
        }

        /// <summary>
        /// Layers are split by commas and then parsed part by part. Image, attachment, position and
        /// size are recorded for each layer. Repeat, origin and clip are taken only from the first
        /// layer. Color is overwritten by any Color part in any layer, so the last one wins.
        /// </summary>
        private static void ExpandBackground(CssValue value, bool important, List<Declaration> out_)
        {
            List<CssValue> layers = Layers(value);
            CssValue color = CssValue.TRANSPARENT;
            List<CssValue> images = new ArrayList<CssValue>();
            CssValue attachment = CssValue.Keyword_(baa.bgq.aPE());
            CssValue positionX = CssValue.Percent(0f), positionY = CssValue.Percent(0f), size = CssValue.AUTO;
            CssValue repeat = CssValue.Keyword_(baa.bgq.aju());
            CssValue origin = CssValue.Keyword_(baa.bgq.aJf());
            CssValue clip = CssValue.Keyword_(baa.bgq.aJL());
            // Cleared after the first iteration, so all first-only slots come from layer 0.
            bool first = true;
            List<CssValue> attachments = new ArrayList<CssValue>();
            List<CssValue> positionsX = new ArrayList<CssValue>();
            List<CssValue> positionsY = new ArrayList<CssValue>();
            List<CssValue> sizes = new ArrayList<CssValue>();
            for (int index = 0; index < layers.Size(); index++)
            {
                List<CssValue> layerParts = Parts(layers.Get(index));
                CssValue layerAttachment = CssValue.Keyword_(baa.bgq.aPE());
                List<CssValue> positionParts = new ArrayList<CssValue>(2);
                List<CssValue> sizeParts = new ArrayList<CssValue>(2);
                bool afterSlash = false, originSet = false;
                CssValue image = null;
                // One part may set several slots. For example, the first box keyword assigns both
                // origin and clip, and a second one the clip only.
                foreach (CssValue part in layerParts)
                {
                    string keyword = KeywordOf(part);
                    // A KV() keyword switches later unrecognized parts from position to size.
                    // Keyword classes are tested before this flag, so a repeat or box keyword
                    // after it still goes to its own slot.
                    if (JString.Equals(keyword, baa.bgq.KV())) { afterSlash = true; }
                    else if (part is CssValue.Color) { color = part; }
                    else if (part is CssValue.Url || IsImageFunction(part)) { image = part; }
                    else if (JString.Equals(keyword, baa.bgq.jB())) { image = CssValue.NONE_KW; }
                    else if (JString.Equals(keyword, baa.bgq.aPE()) || JString.Equals(keyword, baa.bgq.aJh()) || JString.Equals(keyword, baa.bgq.aJg()) ||
                             JString.Equals(keyword, baa.bgq.aJH()) || JString.Equals(keyword, baa.bgq.tx()) || JString.Equals(keyword, baa.bgq.jE()))
                    {
                        layerAttachment = part;
                        if (first) attachment = part;
                    }
                    else if (JString.Equals(keyword, baa.bgq.aju()) || JString.Equals(keyword, baa.bgq.aap()) || JString.Equals(keyword, baa.bgq.arU()))
                    {
                        if (first) repeat = part;
                    }
                    else if (JString.Equals(keyword, baa.bgq.aJf()) || JString.Equals(keyword, baa.bgq.aJL()) || JString.Equals(keyword, baa.bgq.aJk()))
                    {
                        // originSet is reset for each layer, but it is only read while first is
                        // true.
                        if (first) { clip = part; if (!originSet) origin = part; originSet = true; }
                    }
                    else if (afterSlash)
                    {
                        sizeParts.Add(part);
                    }
                    else if (JString.Equals(keyword, baa.bgq.aJj()) || JString.Equals(keyword, baa.bgq.aJK()))
                    {
                        sizeParts.Add(part);
                    }
                    else
                    {
                        positionParts.Add(part);
                    }
                }
                CssValue layerX = CssValue.Percent(0f), layerY = CssValue.Percent(0f);
                // Position parts are resolved only when present; otherwise the layer keeps 0% 0%,
                // not the 50% defaults of ResolvePosition.
                if (!positionParts.IsEmpty())
                {
                    CssValue[] position = ResolvePosition(positionParts);
                    layerX = position[0]; layerY = position[1];
                }
                // Size parts are joined into one space list; with none the size is AUTO.
                CssValue layerSize = sizeParts.IsEmpty() ? CssValue.AUTO : CssValue.List(sizeParts, ' ');
                if (first) { positionX = layerX; positionY = layerY; size = layerSize; }
                attachments.Add(layerAttachment); positionsX.Add(layerX); positionsY.Add(layerY); sizes.Add(layerSize);
                images.Add(image == null ? CssValue.NONE_KW : image);
                first = false;
            }
            Emit(out_, baa.bgq.aar(), color, important);
            // The images list has one entry per layer. With exactly one layer the single image is
            // emitted; otherwise a comma list is emitted, and for a null value with zero layers
            // that list is empty.
            Emit(out_, baa.bgq.aHa(), images.Size() == 1 ? images.Get(0) : new CssValue.ValueList(images, ','), important);
            // With a single layer the scalar first-layer values are used; with several layers the
            // per-layer lists are emitted as comma lists. Repeat, origin and clip stay single
            // values either way.
            bool multiple = layers.Size() > 1;
            Emit(out_, baa.bgq.aJJ(), multiple ? new CssValue.ValueList(attachments, ',') : attachment, important);
            Emit(out_, baa.bgq.aJI(), multiple ? new CssValue.ValueList(positionsX, ',') : positionX, important);
            Emit(out_, baa.bgq.aJi(), multiple ? new CssValue.ValueList(positionsY, ',') : positionY, important);
            Emit(out_, baa.bgq.aHD(), multiple ? new CssValue.ValueList(sizes, ',') : size, important);
            Emit(out_, baa.bgq.asP(), repeat, important);
            Emit(out_, baa.bgq.aJF(), origin, important);
            Emit(out_, baa.bgq.aJG(), clip, important);
        }

        /// <summary>
        /// Matches a Function whose name ends with aJu() or equals gB() or aUA(). The comparison is
        /// case-sensitive, unlike the EqualsIgnoreCase test in IsAcceptedOffsetValue.
        /// </summary>
        public static bool IsImageFunction(CssValue v)
        {
            if (!(v is CssValue.Function)) return false;
            string name = ((CssValue.Function)v).name;
            return JString.EndsWith(name, baa.bgq.aJu()) || JString.Equals(name, baa.bgq.gB()) || JString.Equals(name, baa.bgq.aUA());
        }

        /// <summary>
        /// ResolvePosition gives the x and y values, emitted under the prefix plus aUa() and the
        /// prefix plus ati().
        /// </summary>
        private static void ExpandPosition(string prefix, CssValue value, bool important, List<Declaration> out_)
        {
            CssValue[] position = ResolvePosition(Parts(value));
            Emit(out_, prefix + baa.bgq.aUa(), position[0], important);
            Emit(out_, prefix + baa.bgq.ati(), position[1], important);
        }

        /// <summary>
        /// An empty list gives 0% 0%. Each of mb(), Lg(), Mm() and Mn() may consume a directly
        /// following Length as an offset. Lf() and any other part go to the unassigned list. x is
        /// the first horizontal value, else the next unassigned, else 50%, and y follows the same
        /// rule with vertical values. Examples: [25%, 75%] gives 25% 75%; [Lf(), Mm()] gives 50%
        /// 0%; [Mm(), 30%] gives 50% 30%.
        /// </summary>
        public static CssValue[] ResolvePosition(List<CssValue> comps)
        {
            CssValue x = CssValue.Percent(50f), y = CssValue.Percent(50f);
            if (comps.IsEmpty()) return new CssValue[] { CssValue.Percent(0f), CssValue.Percent(0f) };
            List<CssValue> horizontal = new ArrayList<CssValue>();
            List<CssValue> vertical = new ArrayList<CssValue>();
            List<CssValue> unassigned = new ArrayList<CssValue>();
            for (int index = 0; index < comps.Size(); index++)
            {
                CssValue comp = comps.Get(index);
                string keyword = KeywordOf(comp);
                // Only a Length is consumed as an offset, so a following Num is treated as a
                // separate unassigned part.
                CssValue offset = (JString.Equals(keyword, baa.bgq.mb()) || JString.Equals(keyword, baa.bgq.Lg()) || JString.Equals(keyword, baa.bgq.Mm()) || JString.Equals(keyword, baa.bgq.Mn())) && (index + 1 < comps.Size() && comps.Get(index + 1) is CssValue.Length) ? comps.Get(index + 1) : null;
                if (offset != null) index++;
                // mb() and Mm() use the offset as it is, or 0% without one; Lg() and Mn() measure
                // from the far edge through FromFarEdge, or use 100% without an offset.
                if (JString.Equals(keyword, baa.bgq.mb())) horizontal.Add(offset != null ? offset : CssValue.Percent(0f));
                else if (JString.Equals(keyword, baa.bgq.Lg())) horizontal.Add(offset != null ? FromFarEdge((CssValue.Length)offset) : CssValue.Percent(100f));
                else if (JString.Equals(keyword, baa.bgq.Mm())) vertical.Add(offset != null ? offset : CssValue.Percent(0f));
                else if (JString.Equals(keyword, baa.bgq.Mn())) vertical.Add(offset != null ? FromFarEdge((CssValue.Length)offset) : CssValue.Percent(100f));
                else if (JString.Equals(keyword, baa.bgq.Lf())) unassigned.Add(CssValue.Percent(50f));
                else unassigned.Add(comp);
            }
            int next = 0;
            // Only the first horizontal and the first vertical entries are used, and any extras
            // are ignored.
            if (horizontal.IsEmpty()) { if (next < unassigned.Size()) x = unassigned.Get(next++); else x = CssValue.Percent(50f); }
            else x = horizontal.Get(0);
            if (vertical.IsEmpty()) { if (next < unassigned.Size()) y = unassigned.Get(next++); else y = CssValue.Percent(50f); }
            else y = vertical.Get(0);
            return new CssValue[] { x, y };
        }

        /// <summary>
        /// A percentage p becomes 100 - p percent, so 20% gives 80%. An absolute unit becomes a
        /// Calc of 100 and the negated Px() of the length. Any other unit gives 100%, and its
        /// offset is discarded.
        /// </summary>
        private static CssValue FromFarEdge(CssValue.Length length)
        {
            if (length.IsPercentage()) return CssValue.Percent(100f - length.value);
            if (!UnitMembers.IsAbsolute(length.unit)) return CssValue.Percent(100f);
            return new CssValue.Calc(100f, -length.Px());
        }

        /// <summary>
        /// A lone akc() or jB() sets all six grouped names to NORMAL, except that jB() puts jB() on
        /// aml(). Otherwise each part is sorted into one of six buckets, and any part that fits
        /// none rejects the value with nothing emitted. Example: two first-set keywords and one
        /// fourth-set keyword give aml() a two-item list, amm() that one keyword, and NORMAL
        /// everywhere else.
        /// </summary>
        private static void ExpandKeywordGroups(CssValue value, bool important, List<Declaration> out_)
        {
            List<CssValue> parts = Parts(value);
            if (parts.Size() == 1 && (JString.Equals(KeywordOf(parts.Get(0)), baa.bgq.akc()) || JString.Equals(KeywordOf(parts.Get(0)), baa.bgq.jB())))
            {
                bool none = JString.Equals(KeywordOf(parts.Get(0)), baa.bgq.jB());
                foreach (string name in GroupedProperties) Emit(out_, name, (CssValue)(none && JString.Equals(name, baa.bgq.aml()) ? CssValue.Keyword_(baa.bgq.jB()) : CssValue.NORMAL), important);
                return;
            }
            List<CssValue> first = new ArrayList<CssValue>(), second = new ArrayList<CssValue>(), third = new ArrayList<CssValue>();
            List<CssValue> fourth = new ArrayList<CssValue>(), fifth = new ArrayList<CssValue>(), sixth = new ArrayList<CssValue>();
            foreach (CssValue part in parts)
            {
                string keyword = KeywordOf(part);
                if (FirstGroupKeywords.Contains(keyword)) first.Add(part);
                else if (SecondGroupKeywords.Contains(keyword)) second.Add(part);
                else if (ThirdGroupKeywords.Contains(keyword)) third.Add(part);
                else if (FourthGroupKeywords.Contains(keyword)) fourth.Add(part);
                else if (FifthGroupKeywords.Contains(keyword)) fifth.Add(part);
                else if (JString.Equals(keyword, baa.bgq.aNj()) || part is CssValue.Function) sixth.Add(part);
                else return;
            }
            Emit(out_, baa.bgq.aml(), JoinOrNormal(first), important);
            Emit(out_, baa.bgq.aMg(), JoinOrNormal(second), important);
            Emit(out_, baa.bgq.amM(), JoinOrNormal(third), important);
            Emit(out_, baa.bgq.amm(), JoinOrNormal(fourth), important);
            Emit(out_, baa.bgq.amN(), JoinOrNormal(fifth), important);
            Emit(out_, baa.bgq.amn(), JoinOrNormal(sixth), important);
        }

        /// <summary>
        /// Empty gives NORMAL, one value is returned unchanged, and several values are joined with
        /// spaces.
        /// </summary>
        private static CssValue JoinOrNormal(List<CssValue> values)
        {
            if (values.IsEmpty()) return CssValue.NORMAL;
            if (values.Size() != 1) return new CssValue.ValueList(values, ' ');
            return values.Get(0);
        }

        /// <summary>
        /// The lowercased keywords of all parts are collected into a set. For each of aUB(), hR()
        /// and aMh(), the name aUb() plus that keyword gets AUTO if the keyword is present, else
        /// jB(). Unrelated keywords are ignored. Example: a value holding only hR() gives AUTO for
        /// hR() and jB() for the other two.
        /// </summary>
        private static void ExpandFlags(CssValue value, bool important, List<Declaration> out_)
        {
            Set<string> keywords = new HashSet<string>();
            foreach (CssValue part in Parts(value)) keywords.Add(KeywordOf(part));
            foreach (string name in new string[] { baa.bgq.aUB(), baa.bgq.hR(), baa.bgq.aMh() })
            {
                Emit(out_, baa.bgq.aUb() + name, (CssValue)(keywords.Contains(name) ? CssValue.AUTO : CssValue.Keyword_(baa.bgq.jB())), important);
            }
        }

        /// <summary>
        /// Only the first comma layer is parsed, and the later layers are appended as extra
        /// families. One of six lone keywords emits only a 13px size and the aHM() family.
        /// Otherwise leading style, variant and weight keywords are read, then a size that must
        /// pass IsFontSize, then an optional KV() with a line height, then families. Example: KX()
        /// 700 12px KV() 1.5 F gives style KX(), weight 700, size 12px, line height 1.5 and family
        /// F.
        /// </summary>
        private static void ExpandFont(CssValue value, bool important, List<Declaration> out_)
        {
            List<CssValue> layers = Layers(value);
            List<CssValue> parts = Parts(layers.Get(0));
            List<CssValue> extraFamilies = new ArrayList<CssValue>(layers.Size() <= 1 ? new ArrayList<CssValue>() : layers.SubList(1, layers.Size()));
            if (parts.Size() == 1)
            {
                string keyword = KeywordOf(parts.Get(0));
                if (JString.Equals(keyword, baa.bgq.Rc()) || JString.Equals(keyword, baa.bgq.qO()) || JString.Equals(keyword, baa.bgq.aQZ()) ||
                    JString.Equals(keyword, baa.bgq.aUC()) || JString.Equals(keyword, baa.bgq.aUc()) || JString.Equals(keyword, baa.bgq.aUD()))
                {
                    Emit(out_, baa.bgq.jh(), CssValue.Px(13f), important);
                    Emit(out_, baa.bgq.jH(), CssValue.Keyword_(baa.bgq.aHM()), important);
                    return;
                }
            }
            CssValue style = CssValue.NORMAL, variant = CssValue.NORMAL, weight = CssValue.Number(400f), size = null, lineHeight = null;
            List<CssValue> families = new ArrayList<CssValue>();
            int index = 0;
            // A lone akc() keyword is consumed without setting anything. A Num from 100 to 900
            // inclusive is a weight, and a repeated keyword of the same kind overwrites the
            // earlier one. The first part that fits none of these ends the loop and is taken as
            // the size.
            for (; index < parts.Size(); index++)
            {
                CssValue part = parts.Get(index);
                string keyword = KeywordOf(part);
                if (JString.Equals(keyword, baa.bgq.KX()) || JString.Equals(keyword, baa.bgq.arE())) style = part;
                else if (JString.Equals(keyword, baa.bgq.aMh())) variant = part;
                else if (JString.Equals(keyword, baa.bgq.Kx()) || JString.Equals(keyword, baa.bgq.arD()) || JString.Equals(keyword, baa.bgq.ard())) weight = part;
                else if (part is CssValue.Num && ((CssValue.Num)part).value >= 100f && ((CssValue.Num)part).value <= 900f) weight = part;
                else if (!JString.Equals(keyword, baa.bgq.akc())) break;
            }
            // If every part was a leading keyword, size stays null: no size is emitted, the check
            // is skipped, and families come only from extra layers.
            if (index < parts.Size()) { size = parts.Get(index); index++; }
            // A size that fails IsFontSize, such as a Num of 50, rejects the whole value with
            // nothing emitted.
            if (size != null && !IsFontSize(size)) return;
            if (index < parts.Size() && JString.Equals(KeywordOf(parts.Get(index)), baa.bgq.KV()))
            {
                index++;
                if (index < parts.Size()) { lineHeight = parts.Get(index); index++; }
            }
            while (index < parts.Size())
            {
                families.Add(parts.Get(index));
                index++;
            }
            families.AddAll(extraFamilies);
            Emit(out_, baa.bgq.ji(), style, important);
            // All six grouped names are reset to NORMAL, except aMg(), which gets the parsed
            // variant.
            foreach (string name in GroupedProperties) Emit(out_, name, JString.Equals(name, baa.bgq.aMg()) ? variant : CssValue.NORMAL, important);
            Emit(out_, baa.bgq.amO(), CssValue.NORMAL, important);
            Emit(out_, baa.bgq.amo(), CssValue.AUTO, important);
            Emit(out_, baa.bgq.amp(), CssValue.NORMAL, important);
            Emit(out_, baa.bgq.jI(), weight, important);
            // Size and family are emitted only when present, so a value without them leaves those
            // longhands out.
            if (size != null) Emit(out_, baa.bgq.jh(), size, important);
            Emit(out_, baa.bgq.aMG(), lineHeight == null ? CssValue.NORMAL : lineHeight, important);
            if (!families.IsEmpty()) Emit(out_, baa.bgq.jH(), CssValue.List(families, ','), important);
        }

        /// <summary>
        /// Any Length counts. A Keyword counts when its lowercased text is one of ten listed names.
        /// A unitless Num does not count.
        /// </summary>
        private static bool IsFontSize(CssValue value)
        {
            if (value is CssValue.Length) return true;
            if (value is CssValue.Keyword)
            {
                string keyword = ((CssValue.Keyword)value).Lower();
                return JString.Equals(keyword, baa.bgq.aUd()) || JString.Equals(keyword, baa.bgq.aUE()) || JString.Equals(keyword, baa.bgq.aqE()) ||
                       JString.Equals(keyword, baa.bgq.amF()) || JString.Equals(keyword, baa.bgq.aUe()) || JString.Equals(keyword, baa.bgq.aUF()) ||
                       JString.Equals(keyword, baa.bgq.aUf()) || JString.Equals(keyword, baa.bgq.aUG()) || JString.Equals(keyword, baa.bgq.aUg()) ||
                       JString.Equals(keyword, baa.bgq.aUH());
            }
            return false;
        }

        /// <summary>
        /// Each part is tested in order: a Url or image function as the image, aKJ() or asU() as
        /// the position, and jB() as the type the first time and the image afterwards. Any other
        /// part overwrites the type. Empty slots get aMr(), asU() and NONE_KW. Example: [jB(),
        /// jB()] sets both type and image to jB().
        /// </summary>
        private static void ExpandListStyle(CssValue value, bool important, List<Declaration> out_)
        {
            CssValue type = null, position = null, image = null;
            foreach (CssValue part in Parts(value))
            {
                string keyword = KeywordOf(part);
                if (part is CssValue.Url || IsImageFunction(part)) image = part;
                else if (JString.Equals(keyword, baa.bgq.aKJ()) || JString.Equals(keyword, baa.bgq.asU())) position = part;
                else if (JString.Equals(keyword, baa.bgq.jB())) { if (type == null) type = part; else image = part; }
                else type = part;
            }
            Emit(out_, baa.bgq.ajo(), type == null ? CssValue.Keyword_(baa.bgq.aMr()) : type, important);
            Emit(out_, baa.bgq.aKi(), position == null ? CssValue.Keyword_(baa.bgq.asU()) : position, important);
            Emit(out_, baa.bgq.aMS(), image == null ? CssValue.NONE_KW : image, important);
        }

        /// <summary>
        /// A single value is handled by the special cases below. With several parts, the first Num
        /// is grow, the second is shrink, and any further numbers are counted but ignored. Every
        /// non-number part overwrites the basis. The defaults are 1, 1 and 0%. Example: [10px, 2]
        /// gives grow 2, shrink 1 and basis 10px.
        /// </summary>
        private static void ExpandFlex(CssValue value, bool important, List<Declaration> out_)
        {
            List<CssValue> parts = Parts(value);
            if (parts.Size() == 1)
            {
                CssValue single = parts.Get(0);
                string keyword = KeywordOf(single);
                // jB() gives 0 0 AUTO, mf() gives 1 1 AUTO, a lone number n gives n 1 0%, and any
                // other single value becomes the basis with grow and shrink of 1.
                if (JString.Equals(keyword, baa.bgq.jB()))
                {
                    Emit(out_, baa.bgq.amd(), CssValue.Number(0f), important);
                    Emit(out_, baa.bgq.amE(), CssValue.Number(0f), important);
                    Emit(out_, baa.bgq.ame(), CssValue.AUTO, important);
                    return;
                }
                if (JString.Equals(keyword, baa.bgq.mf()))
                {
                    Emit(out_, baa.bgq.amd(), CssValue.Number(1f), important);
                    Emit(out_, baa.bgq.amE(), CssValue.Number(1f), important);
                    Emit(out_, baa.bgq.ame(), CssValue.AUTO, important);
                    return;
                }
                if (single is CssValue.Num)
                {
                    Emit(out_, baa.bgq.amd(), single, important);
                    Emit(out_, baa.bgq.amE(), CssValue.Number(1f), important);
                    Emit(out_, baa.bgq.ame(), CssValue.Percent(0f), important);
                    return;
                }
                Emit(out_, baa.bgq.amd(), CssValue.Number(1f), important);
                Emit(out_, baa.bgq.amE(), CssValue.Number(1f), important);
                Emit(out_, baa.bgq.ame(), single, important);
                return;
            }
            CssValue grow = CssValue.Number(1f), shrink = CssValue.Number(1f), basis = CssValue.Percent(0f);
            int numbers = 0;
            foreach (CssValue part in parts)
            {
                if (part is CssValue.Num)
                {
                    if (numbers == 0) grow = part;
                    else if (numbers == 1) shrink = part;
                    numbers++;
                }
                else basis = part;
            }
            Emit(out_, baa.bgq.amd(), grow, important);
            Emit(out_, baa.bgq.amE(), shrink, important);
            Emit(out_, baa.bgq.ame(), basis, important);
        }

        /// <summary>
        /// Splits at KV() keywords and wraps each run with CssValue.List. A trailing separator adds
        /// no empty segment, but a leading or repeated separator does. Empty input gives one
        /// segment built from an empty list. Examples: [a, KV()] gives 1 segment; [KV(), b] and [a,
        /// KV(), b] give 2.
        /// </summary>
        private static List<CssValue> SplitOnSeparator(List<CssValue> values)
        {
            List<CssValue> segments = new ArrayList<CssValue>();
            List<CssValue> current = new ArrayList<CssValue>();
            foreach (CssValue value in values)
            {
                if (JString.Equals(KeywordOf(value), baa.bgq.KV()))
                {
                    segments.Add(CssValue.List(current, ' '));
                    current = new ArrayList<CssValue>();
                }
                else
                {
                    current.Add(value);
                }
            }
            if (!current.IsEmpty() || segments.IsEmpty()) segments.Add(CssValue.List(current, ' '));
            return segments;
        }

        /// <summary>
        /// The value is split at KV() keywords, and only the first two segments are read. With the
        /// grid flag, aUh() in the first segment sets the flow to ajQ() and fills the auto rows;
        /// aUh() in the second segment mirrors this with aDe() and the auto columns. Otherwise,
        /// unless the first segment is a lone jB(), it becomes rows, or areas and rows when it
        /// holds strings. Every slot not set stays NONE_KW or AUTO.
        /// </summary>
        private static void ExpandTemplate(bool isGrid, CssValue value, List<Declaration> out_, bool important)
        {
            CssValue none = CssValue.NONE_KW, rows = none, columns = none, areas = none;
            CssValue autoRows = CssValue.AUTO, autoColumns = CssValue.AUTO, flow = CssValue.Keyword_(baa.bgq.ajQ());
            List<CssValue> segments = SplitTemplate(Parts(value));
            List<CssValue> first = Parts(segments.Get(0));
            List<CssValue> second;
            if (segments.Size() <= 1)
            {
                second = new ArrayList<CssValue>();
            }
            else
            {
                second = Parts(segments.Get(1));
            }
            if (isGrid && ContainsKeyword(first, baa.bgq.aUh()))
            {
                // aPl() is appended to the flow only when it appears in the same segment. Both
                // keywords are then removed before the rest becomes the auto size, which falls
                // back to AUTO when nothing is left.
                flow = ContainsKeyword(first, baa.bgq.aPl()) ? CssValue.List(Arrays.AsList<CssValue>(new CssValue[] { CssValue.Keyword_(baa.bgq.ajQ()), CssValue.Keyword_(baa.bgq.aPl()) }), ' ') : CssValue.Keyword_(baa.bgq.ajQ());
                autoRows = WithoutKeywords(first, baa.bgq.aUh(), baa.bgq.aPl(), CssValue.AUTO);
                columns = second.IsEmpty() ? none : CssValue.List(second, ' ');
            }
            else if (isGrid && ContainsKeyword(second, baa.bgq.aUh()))
            {
                flow = ContainsKeyword(second, baa.bgq.aPl()) ? CssValue.List(Arrays.AsList<CssValue>(new CssValue[] { CssValue.Keyword_(baa.bgq.aDe()), CssValue.Keyword_(baa.bgq.aPl()) }), ' ') : CssValue.Keyword_(baa.bgq.aDe());
                autoColumns = WithoutKeywords(second, baa.bgq.aUh(), baa.bgq.aPl(), CssValue.AUTO);
                rows = first.IsEmpty() ? none : CssValue.List(first, ' ');
            }
            else if (first.Size() != 1 || !JString.Equals(KeywordOf(first.Get(0)), baa.bgq.jB()))
            {
                // Strings become area rows, and the other parts become row sizes, with AUTO
                // inserted for a string that has no size after it. A run from ep() through eQ() is
                // copied into the sizes. Example: ["a", 10px, "b"] gives areas "a" "b" and rows
                // 10px AUTO.
                bool hasStrings = false;
                foreach (CssValue part in first) { if (part is CssValue.Str) hasStrings = true; }
                if (hasStrings)
                {
                    List<CssValue> areaRows = new ArrayList<CssValue>();
                    List<CssValue> rowSizes = new ArrayList<CssValue>();
                    bool needsSize = false, inBrackets = false;
                    foreach (CssValue part in first)
                    {
                        string keyword = KeywordOf(part);
                        if (inBrackets)
                        {
                            rowSizes.Add(part);
                            inBrackets = !JString.Equals(keyword, baa.bgq.eQ());
                        }
                        else if (part is CssValue.Str)
                        {
                            if (needsSize) rowSizes.Add(CssValue.AUTO);
                            areaRows.Add(part);
                            needsSize = true;
                        }
                        else if (JString.Equals(keyword, baa.bgq.ep()))
                        {
                            // A bracket that follows a string closes that string's row with AUTO
                            // before the bracket is copied in.
                            if (needsSize) { rowSizes.Add(CssValue.AUTO); needsSize = false; }
                            rowSizes.Add(part);
                            inBrackets = true;
                        }
                        else
                        {
                            rowSizes.Add(part);
                            needsSize = false;
                        }
                    }
                    if (needsSize) rowSizes.Add(CssValue.AUTO);
                    areas = CssValue.List(areaRows, ' ');
                    rows = CssValue.List(rowSizes, ' ');
                }
                else
                {
                    rows = CssValue.List(first, ' ');
                }
                columns = second.IsEmpty() ? none : CssValue.List(second, ' ');
            }
            Emit(out_, baa.bgq.aPi(), rows, important);
            Emit(out_, baa.bgq.aPh(), columns, important);
            Emit(out_, baa.bgq.aPH(), areas, important);
            // The three implicit-grid names are emitted only for the grid form; the other form
            // writes just rows, columns and areas.
            if (isGrid)
            {
                Emit(out_, baa.bgq.aPJ(), autoRows, important);
                Emit(out_, baa.bgq.aPI(), autoColumns, important);
                Emit(out_, baa.bgq.aPM(), flow, important);
            }
        }

        /// <summary>
        /// A keyword other than mf(), aPN() and three CSS-wide keywords is copied as the default
        /// end line. Any other value, including numbers, lists and those excluded keywords, gives
        /// AUTO.
        /// </summary>
        private static CssValue DefaultEndLine(CssValue value)
        {
            if (value is CssValue.Keyword)
            {
                string keyword = KeywordOf(value);
                if (!JString.Equals(keyword, baa.bgq.mf()) && !JString.Equals(keyword, baa.bgq.aPN()) &&
                    !JString.Equals(keyword, baa.bgq.aSb()) && !JString.Equals(keyword, baa.bgq.alG()) &&
                    !JString.Equals(keyword, baa.bgq.aSC())) return value;
            }
            return CssValue.AUTO;
        }

        /// <summary>
        /// Compares each value's lowercased keyword text with the given string exactly.
        /// </summary>
        private static bool ContainsKeyword(List<CssValue> values, string keyword)
        {
            foreach (CssValue value in values) if (JString.Equals(KeywordOf(value), keyword)) return true;
            return false;
        }

        /// <summary>
        /// Removes both keywords and joins what is left with spaces, or returns the fallback when
        /// nothing remains.
        /// </summary>
        private static CssValue WithoutKeywords(List<CssValue> values, string first, string second, CssValue fallback)
        {
            List<CssValue> remaining = new ArrayList<CssValue>();
            foreach (CssValue value in values)
            {
                string keyword = KeywordOf(value);
                if (!JString.Equals(keyword, first) && !JString.Equals(keyword, second)) remaining.Add(value);
            }
            if (!remaining.IsEmpty()) return CssValue.List(remaining, ' ');
            return fallback;
        }

        /// <summary>
        /// Splitting templates uses exactly the same rule as SplitOnSeparator.
        /// </summary>
        private static List<CssValue> SplitTemplate(List<CssValue> values)
        {
            return SplitOnSeparator(values);
        }

        /// <summary>
        /// Accepts a space list of two or three keywords. Each must fill one role, outer, inner or
        /// the alR() marker, and no role may be filled twice; any other part rejects the list. When
        /// the marker appears with an inner keyword other than aUi(), the list is accepted only if
        /// that inner keyword is alr(). Examples: [ali(), alR()] is true; [alR(), alL()] is false.
        /// </summary>
        private static bool IsMultiKeywordDisplay(CssValue value)
        {
            if (!(value is CssValue.ValueList) || ((CssValue.ValueList)value).separator != ' ') return false;
            List<CssValue> items = ((CssValue.ValueList)value).items;
            if (items.Size() < 2 || items.Size() > 3) return false;
            string outer = null, inner = null;
            bool marker = false;
            foreach (CssValue item in items)
            {
                string keyword = KeywordOf(item);
                if (JString.Equals(keyword, baa.bgq.ali()) || JString.Equals(keyword, baa.bgq.alj()) || JString.Equals(keyword, baa.bgq.aUI()))
                {
                    if (outer != null) return false;
                    outer = keyword;
                }
                else if (JString.Equals(keyword, baa.bgq.aUi()) || JString.Equals(keyword, baa.bgq.alr()) || JString.Equals(keyword, baa.bgq.alJ()) ||
                         JString.Equals(keyword, baa.bgq.alL()) || JString.Equals(keyword, baa.bgq.alM()) || JString.Equals(keyword, baa.bgq.aNF()))
                {
                    if (inner != null) return false;
                    inner = keyword;
                }
                else if (JString.Equals(keyword, baa.bgq.alR()))
                {
                    if (marker) return false;
                    marker = true;
                }
                else return false;
            }
            if (marker && inner != null && !JString.Equals(inner, baa.bgq.aUi())) return JString.Equals(inner, baa.bgq.alr());
            return true;
        }

        /// <summary>
        /// A Keyword gives its lowercased text; any other value, including null, gives baa.bgq.M().
        /// Callers compare the result against keyword strings, so a non-keyword part is tested by
        /// the same comparisons as keywords.
        /// </summary>
        public static string KeywordOf(CssValue v)
        {
            if (v is CssValue.Keyword) return ((CssValue.Keyword)v).Lower();
            return baa.bgq.M();
        }

        /// <summary>
        /// Appends without removing duplicates, so repeated names stay in out_ in emission order.
        /// </summary>
        private static void Emit(List<Declaration> out_, string property, CssValue value, bool important)
        {
            out_.Add(new Declaration(property, value, important));
        }

        /// <summary>
        /// The English locale fixes the lowercasing rules, so the result does not depend on the
        /// machine's default locale.
        /// </summary>
        public static string Lower(string s)
        {
            return JString.ToLowerCase(s, Locale.ENGLISH);
        }
    }
}

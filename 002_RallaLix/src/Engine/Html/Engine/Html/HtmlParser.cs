/*
 * Builds a DOM Document from HTML source by pulling tokens from an HtmlTokenizer and placing each
 * one into a growing tree, following the shape of the HTML standard's tree-construction stage. Run
 * hands each token to a doctype, comment, character, start-tag or end-tag handler. These handlers
 * share the stack of open elements, the active formatting list with its marker entries, the cached
 * html, head and body elements, and the inHeadPhase flag. Static tag sets, filled once in the
 * static constructor, decide scope boundaries, implied closings, foster parenting and which
 * elements get rebuilt. ParseFragment wraps fragment text in a generated wrapper, parses it as a
 * whole document and lifts out the children of the element that carries a given attribute.
 */
using System;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Html
{
    /// <summary>
    /// Tree construction stage of the HTML parser.
    /// </summary>
    public sealed class HtmlParser
    {
        /// <summary>
        /// Maps each attribute name or value string to the first equal instance seen, so repeated
        /// equal strings from different tokens share one object for the life of this parser
        /// instance.
        /// </summary>
        private readonly Map<string, string> internedStrings = new HashMap<string, string>();

        /// <summary>
        /// Returns the cached instance equal to value, storing value itself the first time it is
        /// seen. Null and strings longer than 256 characters skip the cache, so large values never
        /// fill it: a 256-character value is cached, a 257-character one is returned as is.
        /// </summary>
        private string Intern(string value)
        {
            if (value == null || JString.Length(value) > 256)
            {
                return value;
            }
            // PutIfAbsent returns the previously stored equal string, or null when value was just
            // stored, so both branches below return the shared instance.
            string existing = internedStrings.PutIfAbsent(value, value);
            if (existing == null)
            {
                return value;
            }
            return existing;
        }

        /// <summary>
        /// Tag sets from here down are static, built once in the static constructor and read by
        /// every parser instance; voidTags marks tags that are inserted but never pushed, so they
        /// never receive children.
        /// </summary>
        private static readonly Set<string> voidTags;
        private static Set<string> paragraphClosingTags;
        private static Set<string> scopedEndTags;
        private static Set<string> directEndTags;
        private static Set<string> headTags;
        private static Set<string> defaultScopeTags;
        private static Set<string> tableSectionTags;
        private static Set<string> tableOnlyTags;
        private static Set<string> headingTags;
        private static Set<string> formattingTags;
        private static Set<string> specialTags;
        private readonly RallaLix.Engine.Html.Engine.Dom.Document document;
        private readonly HtmlTokenizer tokenizer;
        /// <summary>
        /// Stack of open elements. The last entry is the current node that receives new nodes, and
        /// the html element sits at the bottom once EnsureHtml has run; the scope searches below
        /// walk it from the top down.
        /// </summary>
        private readonly List<Element> openElements = new ArrayList<Element>();
        /// <summary>
        /// Active formatting list: formatting elements still in effect, plus marker entries whose
        /// tag is aRR(). A marker fences off earlier entries from the duplicate count in
        /// PushFormattingElement and from the backward searches in RunAdoptionAgency and
        /// reconstruction.
        /// </summary>
        private readonly List<Element> activeFormatting = new ArrayList<Element>();
        /// <summary>
        /// Maps each marker entry to the element whose start tag created it, compared by reference.
        /// ReconstructFormattingElements uses it to drop a marker, and everything after it, once
        /// the owner has left the open stack.
        /// </summary>
        private readonly IdentityHashMap<Element, Element> markerOwners = new IdentityHashMap<Element, Element>();
        private const string MarkerTag = "#marker";
        private static Set<string> reconstructingSpecialTags;
        private Element htmlElement;
        private Element headElement;
        private Element bodyElement;
        /// <summary>
        /// Stays true until a body start tag, an html, body or head end tag, a PopUntil through
        /// hp(), or EnsureBody clears it; while true, headTags start tags are routed into the head
        /// element.
        /// </summary>
        private bool inHeadPhase = true;
        private const string FragmentContextAttribute = "data-pd4ml-fragment-context";
        /// <summary>
        /// Lowercased public identifiers that start with any of these prefixes make DetermineMode
        /// return QUIRKS.
        /// </summary>
        private static string[] quirksPublicIdPrefixes;
        private static Set<string> knownTags;
        private static Set<string> impliedEndTags;
        private static Set<string> tableScopeTags;

        /// <summary>
        /// Fills every tag set once per process. voidTags also takes every name in Pd4mlTags.EMPTY,
        /// and knownTags every name in Pd4mlTags.ALL, so those names count as void or known too.
        /// SetOf builds HashSets, so a name listed twice is stored once.
        /// </summary>
        static HtmlParser()
        {
            voidTags = SetOf(
                baa.bgq.aIp(), baa.bgq.aaK(), baa.bgq.aQt(), baa.bgq.aQU(),
                baa.bgq.akX(), baa.bgq.ajr(), baa.bgq.aKL(), baa.bgq.aQu(),
                baa.bgq.ale(), baa.bgq.aak(), baa.bgq.aaL(), baa.bgq.aQV(),
                baa.bgq.hr(), baa.bgq.aQv(), baa.bgq.alt(), baa.bgq.aMa(),
                baa.bgq.aQW(), baa.bgq.aQw());
            voidTags.AddAll(Pd4mlTags.EMPTY);
            paragraphClosingTags = SetOf(baa.bgq.aQX(), baa.bgq.ajk(), baa.bgq.aQx(), baa.bgq.ajI(),
                baa.bgq.Lf(), baa.bgq.aMc(), baa.bgq.aQY(), baa.bgq.aPU(),
                baa.bgq.cs(), baa.bgq.ajg(), baa.bgq.ajH(), baa.bgq.ajh(),
                baa.bgq.agZ(), baa.bgq.ajJ(), baa.bgq.aji(), baa.bgq.aBK(),
                baa.bgq.aMe(), baa.bgq.ajL(), baa.bgq.ajl(), baa.bgq.ajM(),
                baa.bgq.ajm(), baa.bgq.ajN(), baa.bgq.ajn(), baa.bgq.aBj(),
                baa.bgq.aQy(), baa.bgq.ale(), baa.bgq.aMT(), baa.bgq.ajK(),
                baa.bgq.aQZ(), baa.bgq.ajj(), baa.bgq.ajG(), baa.bgq.UZ(),
                baa.bgq.aMU(), baa.bgq.ahX(), baa.bgq.ug(), baa.bgq.aMD(),
                baa.bgq.alJ(), baa.bgq.ajf(), baa.bgq.BS(), baa.bgq.aQz(),
                baa.bgq.aqA());
            scopedEndTags = SetOf(baa.bgq.aQX(), baa.bgq.ajk(), baa.bgq.aQx(), baa.bgq.ajI(),
                baa.bgq.aKE(), baa.bgq.Lf(), baa.bgq.aMc(), baa.bgq.aQY(),
                baa.bgq.aPU(), baa.bgq.cs(), baa.bgq.ajg(), baa.bgq.agZ(),
                baa.bgq.ajJ(), baa.bgq.aji(), baa.bgq.aBK(), baa.bgq.aBj(),
                baa.bgq.aQy(), baa.bgq.aQz(), baa.bgq.ajK(), baa.bgq.aQZ(),
                baa.bgq.ajj(), baa.bgq.ajG(), baa.bgq.aMU(), baa.bgq.ahX(),
                baa.bgq.ug(), baa.bgq.aMD(), baa.bgq.ajf());
            directEndTags = SetOf(baa.bgq.agt(), baa.bgq.agU(), baa.bgq.agu(), baa.bgq.agV(),
                baa.bgq.agv(), baa.bgq.agW(), baa.bgq.agw(), baa.bgq.agX());
            headTags = SetOf(baa.bgq.aaK(), baa.bgq.aQt(), baa.bgq.aQU(), baa.bgq.hr(),
                baa.bgq.aQv(), baa.bgq.DA(), baa.bgq.hR(), baa.bgq.aHQ(),
                baa.bgq.aqa());
            defaultScopeTags = SetOf(baa.bgq.hO(), baa.bgq.alJ(), baa.bgq.aIa(), baa.bgq.agr(),
                baa.bgq.Rc(), baa.bgq.aqa(), baa.bgq.aqB(), baa.bgq.aqb(),
                baa.bgq.aKk());
            tableSectionTags = SetOf(baa.bgq.aMF(), baa.bgq.agR(), baa.bgq.ajO());
            tableOnlyTags = SetOf(baa.bgq.Rc(), baa.bgq.ajr(), baa.bgq.ajS(), baa.bgq.aMF(),
                baa.bgq.agR(), baa.bgq.ajO(), baa.bgq.aCN(), baa.bgq.aIa(),
                baa.bgq.agr());
            headingTags = SetOf(baa.bgq.ajL(), baa.bgq.ajl(), baa.bgq.ajM(), baa.bgq.ajm(),
                baa.bgq.ajN(), baa.bgq.ajn());
            formattingTags = SetOf(baa.bgq.Ut(), baa.bgq.UU(), baa.bgq.aqC(), baa.bgq.aqc(),
                baa.bgq.BG(), baa.bgq.aqD(), baa.bgq.UW(), baa.bgq.aqd(),
                baa.bgq.JZ(), baa.bgq.aqE(), baa.bgq.aqe(), baa.bgq.aqF(),
                baa.bgq.aOV(), baa.bgq.ua());
            specialTags = SetOf(baa.bgq.aQX(), baa.bgq.aqB(), baa.bgq.aIp(), baa.bgq.ajk(),
                baa.bgq.aQx(), baa.bgq.aaK(), baa.bgq.aQt(), baa.bgq.aQU(),
                baa.bgq.ajI(), baa.bgq.hn(), baa.bgq.akX(), baa.bgq.aKE(),
                baa.bgq.Rc(), baa.bgq.Lf(), baa.bgq.ajr(), baa.bgq.ajS(),
                baa.bgq.ajh(), baa.bgq.aMc(), baa.bgq.aPU(), baa.bgq.cs(),
                baa.bgq.ajg(), baa.bgq.ajH(), baa.bgq.aKL(), baa.bgq.agZ(),
                baa.bgq.ajJ(), baa.bgq.aji(), baa.bgq.aBK(), baa.bgq.aMe(),
                baa.bgq.aQu(), baa.bgq.aqf(), baa.bgq.ajL(), baa.bgq.ajl(),
                baa.bgq.ajM(), baa.bgq.ajm(), baa.bgq.ajN(), baa.bgq.ajn(),
                baa.bgq.hp(), baa.bgq.aBj(), baa.bgq.aQy(), baa.bgq.ale(),
                baa.bgq.hO(), baa.bgq.alE(), baa.bgq.aak(), baa.bgq.aaL(),
                baa.bgq.aQV(), baa.bgq.aMT(), baa.bgq.hr(), baa.bgq.aQz(),
                baa.bgq.ajK(), baa.bgq.aqb(), baa.bgq.aQZ(), baa.bgq.aQv(),
                baa.bgq.ajj(), baa.bgq.aqG(), baa.bgq.aqg(), baa.bgq.aqH(),
                baa.bgq.aKk(), baa.bgq.ajG(), baa.bgq.UZ(), baa.bgq.alt(),
                baa.bgq.aqA(), baa.bgq.aMU(), baa.bgq.aHQ(), baa.bgq.ug(),
                baa.bgq.aHi(), baa.bgq.aMa(), baa.bgq.hR(), baa.bgq.aMD(),
                baa.bgq.alJ(), baa.bgq.aMF(), baa.bgq.aIa(), baa.bgq.aqa(),
                baa.bgq.aHI(), baa.bgq.ajO(), baa.bgq.agr(), baa.bgq.agR(),
                baa.bgq.DA(), baa.bgq.aCN(), baa.bgq.aQW(), baa.bgq.ajf(),
                baa.bgq.aQw());
            reconstructingSpecialTags = SetOf(baa.bgq.aak(), baa.bgq.aaL(), baa.bgq.akX(),
                baa.bgq.aIp(), baa.bgq.aKL(), baa.bgq.aQw(), baa.bgq.aQV(),
                baa.bgq.aqB(), baa.bgq.aqb(), baa.bgq.aKk(), baa.bgq.aHi(),
                baa.bgq.aKE());
            quirksPublicIdPrefixes = new[] {baa.bgq.aqh(), baa.bgq.aqI(), baa.bgq.aqi(), baa.bgq.aqJ(),
                baa.bgq.aqj(), baa.bgq.aqK(), baa.bgq.aqk(), baa.bgq.aqL(), baa.bgq.aql(),
                baa.bgq.aqM(), baa.bgq.aqm(), baa.bgq.aqN(), baa.bgq.aqn(), baa.bgq.aqO(),
                baa.bgq.aqo(), baa.bgq.aqP(), baa.bgq.aqp(), baa.bgq.aqQ(), baa.bgq.aqq(),
                baa.bgq.aqR(), baa.bgq.aqr(), baa.bgq.aqS(), baa.bgq.aqs(), baa.bgq.aqT(),
                baa.bgq.aqt(), baa.bgq.aqU(), baa.bgq.aqu(), baa.bgq.aqV(), baa.bgq.aqv(),
                baa.bgq.aqW(), baa.bgq.aqw(), baa.bgq.aqX(), baa.bgq.aqx(), baa.bgq.aqY(),
                baa.bgq.aqy()};
            knownTags = SetOf(baa.bgq.Ut(), baa.bgq.aqZ(), baa.bgq.aQX(), baa.bgq.ajk(),
                baa.bgq.aQx(), baa.bgq.alx(), baa.bgq.UU(), baa.bgq.aPu(),
                baa.bgq.aqz(), baa.bgq.ajI(), baa.bgq.hn(), baa.bgq.aKE(),
                baa.bgq.aKK(), baa.bgq.Rc(), baa.bgq.aRA(), baa.bgq.aqc(),
                baa.bgq.ajS(), baa.bgq.alT(), baa.bgq.aRa(), baa.bgq.ajh(),
                baa.bgq.aRB(), baa.bgq.aMc(), baa.bgq.aRb(), baa.bgq.aQY(),
                baa.bgq.cs(), baa.bgq.ajg(), baa.bgq.ajH(), baa.bgq.BG(),
                baa.bgq.agZ(), baa.bgq.ajJ(), baa.bgq.aji(), baa.bgq.aBK(),
                baa.bgq.aMe(), baa.bgq.ajL(), baa.bgq.ajl(), baa.bgq.ajM(),
                baa.bgq.ajm(), baa.bgq.ajN(), baa.bgq.ajn(), baa.bgq.hp(),
                baa.bgq.aBj(), baa.bgq.aQy(), baa.bgq.hO(), baa.bgq.UW(),
                baa.bgq.aRC(), baa.bgq.aRc(), baa.bgq.aps(), baa.bgq.agy(),
                baa.bgq.aMT(), baa.bgq.ajK(), baa.bgq.aRD(), baa.bgq.aRd(),
                baa.bgq.aQZ(), baa.bgq.aKM(), baa.bgq.ajj(), baa.bgq.aqH(),
                baa.bgq.aKk(), baa.bgq.ajG(), baa.bgq.apS(), baa.bgq.apR(),
                baa.bgq.aRE(), baa.bgq.UZ(), baa.bgq.aMA(), baa.bgq.aMU(),
                baa.bgq.aKl(), baa.bgq.Uz(), baa.bgq.aRe(), baa.bgq.aRF(),
                baa.bgq.aNF(), baa.bgq.JZ(), baa.bgq.aRf(), baa.bgq.ahX(),
                baa.bgq.ug(), baa.bgq.aHi(), baa.bgq.aqE(), baa.bgq.aPN(),
                baa.bgq.aqF(), baa.bgq.hR(), baa.bgq.gw(), baa.bgq.aMD(),
                baa.bgq.gX(), baa.bgq.alJ(), baa.bgq.aMF(), baa.bgq.aIa(),
                baa.bgq.aqa(), baa.bgq.aHI(), baa.bgq.ajO(), baa.bgq.agr(),
                baa.bgq.agR(), baa.bgq.ahy(), baa.bgq.DA(), baa.bgq.aCN(),
                baa.bgq.ua(), baa.bgq.ajf(), baa.bgq.aRG(), baa.bgq.aKj(),
                baa.bgq.Lf(), baa.bgq.aqD(), baa.bgq.aqC(), baa.bgq.aqe(),
                baa.bgq.aOV(), baa.bgq.aqd(), baa.bgq.aqb(), baa.bgq.aPU(),
                baa.bgq.BS(), baa.bgq.aQz(), baa.bgq.aqA(), baa.bgq.aqf(),
                baa.bgq.aQu(), baa.bgq.aqg(), baa.bgq.aps());
            knownTags.AddAll(Pd4mlTags.ALL);
            impliedEndTags = SetOf(baa.bgq.ajh(), baa.bgq.ajH(), baa.bgq.aMT(),
                baa.bgq.apS(), baa.bgq.apR(), baa.bgq.UZ(), baa.bgq.aRg(),
                baa.bgq.aRe(), baa.bgq.aRF(), baa.bgq.aRH());
            tableScopeTags = SetOf(baa.bgq.hO(), baa.bgq.alJ(), baa.bgq.aqa());
        }

        /// <summary>
        /// Public lookup against the shared voidTags set, available to callers outside the parser.
        /// </summary>
        public static bool IsVoid(string tagName)
        {
            return voidTags.Contains(tagName);
        }

        /// <summary>
        /// Copies the arguments into a new mutable HashSet, so the AddAll calls in the static
        /// constructor can extend the result; duplicate items collapse to one entry.
        /// </summary>
        private static Set<string> SetOf(params string[] items)
        {
            return new HashSet<string>(Arrays.AsList(items));
        }

        /// <summary>
        /// Delegates with null custom tag names.
        /// </summary>
        private HtmlParser(string source, string baseUri) : this(source, baseUri, null)
        {
        }

        /// <summary>
        /// Creates the empty document with baseUri and hands the whole source to the tokenizer;
        /// nothing is parsed until Run is called.
        /// </summary>
        private HtmlParser(string source, string baseUri, Set<string> customTagNames)
        {
            document = new RallaLix.Engine.Html.Engine.Dom.Document(baseUri);
            tokenizer = new HtmlTokenizer(source, customTagNames);
        }

        /// <summary>
        /// Each call builds a fresh parser, so stacks, caches and phase flags never carry over from
        /// one document to the next.
        /// </summary>
        public static RallaLix.Engine.Html.Engine.Dom.Document Parse(string source, string baseUri)
        {
            HtmlParser parser = new HtmlParser(source, baseUri);
            parser.Run();
            return parser.document;
        }

        public static RallaLix.Engine.Html.Engine.Dom.Document Parse(string source)
        {
            // Uses baa.bgq.M() as the base URI.
            return Parse(source, baa.bgq.M());
        }

        public static RallaLix.Engine.Html.Engine.Dom.Document Parse(string source, string baseUri, Set<string> customTagNames)
        {
            HtmlParser parser = new HtmlParser(source, baseUri, customTagNames);
            parser.Run();
            return parser.document;
        }

        /// <summary>
        /// Parses html as if it appeared inside an element named context. The parse runs on a
        /// complete synthetic document built from an optional prefix, a wrapper chosen by context
        /// tag, the marker text and the fragment. It returns the children of the first element that
        /// carries the aRN() attribute, detached from that element, or an empty list when no such
        /// element exists.
        /// </summary>
        public static List<RallaLix.Engine.Html.Engine.Dom.Node> ParseFragment(string html, string context,
            Set<string> customTagNames, bool quirks)
        {
            // A null context falls back to hn(); lowercasing with Locale.ENGLISH keeps the
            // comparison independent of the default locale.
            string contextTag = context == null ? baa.bgq.hn() : JString.ToLowerCase(context, Locale.ENGLISH);
            string marker = baa.bgq.aRh();
            string wrapper;
            // Each branch picks the wrapper prefix for one context tag or group of tags. Some
            // prefixes embed contextTag itself, and any tag not listed falls through to the aRM()
            // wrapper; every wrapper ends with marker followed by CK().
            if (JString.Equals(contextTag, baa.bgq.alJ()))
            {
                wrapper = baa.bgq.aRI() + marker + baa.bgq.CK();
            }
            else if (JString.Equals(contextTag, baa.bgq.aMF())
                     || JString.Equals(contextTag, baa.bgq.agR())
                     || JString.Equals(contextTag, baa.bgq.ajO())
                     || JString.Equals(contextTag, baa.bgq.ajS()))
            {
                wrapper = baa.bgq.aRi() + contextTag + marker + baa.bgq.CK();
            }
            else if (JString.Equals(contextTag, baa.bgq.aCN()))
            {
                wrapper = baa.bgq.aRJ() + marker + baa.bgq.CK();
            }
            else if (JString.Equals(contextTag, baa.bgq.aIa())
                     || JString.Equals(contextTag, baa.bgq.agr()))
            {
                wrapper = baa.bgq.aRj() + contextTag + marker + baa.bgq.CK();
            }
            else if (JString.Equals(contextTag, baa.bgq.aHi())
                     || JString.Equals(contextTag, baa.bgq.aRa()))
            {
                wrapper = baa.bgq.aRK() + marker + baa.bgq.CK();
            }
            else if (JString.Equals(contextTag, baa.bgq.apS()))
            {
                wrapper = baa.bgq.aRk() + marker + baa.bgq.CK();
            }
            else if (JString.Equals(contextTag, baa.bgq.hp()))
            {
                wrapper = baa.bgq.aRL() + marker + baa.bgq.CK();
            }
            else if (JString.Equals(contextTag, baa.bgq.hO()))
            {
                wrapper = baa.bgq.aRl() + marker + baa.bgq.CK();
            }
            else
            {
                wrapper = baa.bgq.aRM() + marker + baa.bgq.CK();
            }
            // The quirks flag only decides whether aRm() goes in front of the wrapper. A null html
            // adds M() instead of the text, and the wrapper document is parsed with the caller's
            // custom tag names.
            RallaLix.Engine.Html.Engine.Dom.Document parsed = Parse(
                (quirks ? baa.bgq.M() : baa.bgq.aRm()) + wrapper + (html == null ? baa.bgq.M() : html),
                baa.bgq.M(), customTagNames);
            string attribute = baa.bgq.aRN();
            // A one-element array lets the visitor object write its result back into this method.
            Element[] found = new Element[1];
            // Head fills found[0] only while it is still null, so the first matching element in
            // traversal order wins and later matches are ignored.
            parsed.Traverse(new Anon_NodeVisitor_1(found, attribute));
            List<RallaLix.Engine.Html.Engine.Dom.Node> nodes = new ArrayList<RallaLix.Engine.Html.Engine.Dom.Node>();
            // The children are added to nodes before RemoveAllChildren runs, so the list holds
            // what the element contained at that moment.
            if (found[0] != null)
            {
                nodes.AddAll(found[0].GetChildNodes());
                found[0].RemoveAllChildren();
            }
            return nodes;
        }

        /// <summary>
        /// Pulls tokens until one arrives without a type, or with a type value not handled below.
        /// Finish runs after either ending.
        /// </summary>
        private void Run()
        {
            bool running = true;
            while (running)
            {
                Token token = tokenizer.NextToken();
                if (!token.type.HasValue)
                {
                    break;
                }
                switch (token.type.Value)
                {
                    case Token.Type.DOCTYPE:
                        HandleDoctype(token);
                        break;
                    case Token.Type.COMMENT:
                        // Comments go to the current node, or to the document when the stack is
                        // empty. They never trigger body creation or foster parenting.
                        CurrentNode().AppendChild(new RallaLix.Engine.Html.Engine.Dom.CommentNode(token.data));
                        break;
                    case Token.Type.CHARACTERS:
                        HandleCharacters(token.data);
                        break;
                    case Token.Type.START_TAG:
                        HandleStartTag(token);
                        break;
                    case Token.Type.END_TAG:
                        HandleEndTag(token);
                        break;
                    default:
                        running = false;
                        break;
                }
            }
            Finish();
        }

        /// <summary>
        /// Completes the tree after the last token. Input that never produced an html element still
        /// gets html, head and body through EnsureBody, so even empty input yields that skeleton. A
        /// document without a doctype is forced into QUIRKS mode. The open stack is cleared because
        /// the parser is not run again.
        /// </summary>
        private void Finish()
        {
            if (htmlElement == null)
            {
                EnsureBody();
            }
            if (document.GetDoctype() == null)
            {
                document.SetMode(RallaLix.Engine.Html.Engine.Dom.Document.Mode.QUIRKS);
            }
            openElements.Clear();
        }

        /// <summary>
        /// Only the first doctype seen before any html element is recorded and sets the mode; later
        /// doctypes are ignored.
        /// </summary>
        private void HandleDoctype(Token token)
        {
            if (document.GetDoctype() == null && htmlElement == null)
            {
                document.AppendChild(new RallaLix.Engine.Html.Engine.Dom.DocumentType(token.name, token.publicId, token.systemId));
                document.SetMode(DetermineMode(token));
            }
        }

        /// <summary>
        /// True while no doctype has been recorded or the recorded mode is quirks;
        /// CloseImpliedBeforeStart uses it for one special case.
        /// </summary>
        private bool IsQuirksLike()
        {
            return document.GetDoctype() == null || document.IsQuirks();
        }

        /// <summary>
        /// Checks run in a fixed order and the first hit wins. A force-quirks flag, a missing name,
        /// or a name not equal to hO() (compared case-sensitively) gives QUIRKS. Next come exact
        /// public or system id matches, then the quirks prefixes. The two legacy prefixes give
        /// QUIRKS without a system id and ALMOST_STANDARDS with one, as do the aRQ() and aRq()
        /// prefixes; anything else is STANDARDS.
        /// </summary>
        private static RallaLix.Engine.Html.Engine.Dom.Document.Mode? DetermineMode(Token token)
        {
            if (token.forceQuirks || token.name == null || !JString.Equals(baa.bgq.hO(), token.name))
            {
                return RallaLix.Engine.Html.Engine.Dom.Document.Mode.QUIRKS;
            }
            // A missing public id becomes M() so the string tests below need no null checks; a
            // missing system id stays null, and the equality test with aRo() is written to accept
            // null.
            string publicId = token.publicId == null ? baa.bgq.M() : JString.ToLowerCase(token.publicId, Locale.ENGLISH);
            string systemId = token.systemId == null ? null : JString.ToLowerCase(token.systemId, Locale.ENGLISH);
            if (JString.Equals(publicId, baa.bgq.aRn()) || JString.Equals(publicId, baa.bgq.aRO())
                || JString.Equals(publicId, baa.bgq.hO()) || JString.Equals(baa.bgq.aRo(), systemId))
            {
                return RallaLix.Engine.Html.Engine.Dom.Document.Mode.QUIRKS;
            }
            for (int index = 0; index < quirksPublicIdPrefixes.Length; index++)
            {
                if (JString.StartsWith(publicId, quirksPublicIdPrefixes[index]))
                {
                    return RallaLix.Engine.Html.Engine.Dom.Document.Mode.QUIRKS;
                }
            }
            // Legacy prefixes split on whether the token has a system id at all: with the aRP()
            // prefix and no system id the mode is QUIRKS, and with the same prefix plus any system
            // id it is ALMOST_STANDARDS.
            bool legacyDoctype = JString.StartsWith(publicId, baa.bgq.aRP()) || JString.StartsWith(publicId, baa.bgq.aRp());
            if (legacyDoctype && token.systemId == null)
            {
                return RallaLix.Engine.Html.Engine.Dom.Document.Mode.QUIRKS;
            }
            if (legacyDoctype || JString.StartsWith(publicId, baa.bgq.aRQ()) || JString.StartsWith(publicId, baa.bgq.aRq()))
            {
                return RallaLix.Engine.Html.Engine.Dom.Document.Mode.ALMOST_STANDARDS;
            }
            return RallaLix.Engine.Html.Engine.Dom.Document.Mode.STANDARDS;
        }

        /// <summary>
        /// Falls back to the document when the stack is empty, so nodes inserted before any html
        /// element attach to the document itself.
        /// </summary>
        private Node CurrentNode()
        {
            if (!openElements.IsEmpty())
            {
                return openElements.Get(openElements.Size() - 1);
            }
            return document;
        }

        /// <summary>
        /// Returns null on an empty stack; CurrentTagName turns that into M() so callers can
        /// compare tag names without a null check.
        /// </summary>
        private Element CurrentElement()
        {
            if (!openElements.IsEmpty())
            {
                return openElements.Get(openElements.Size() - 1);
            }
            return null;
        }

        private string CurrentTagName()
        {
            Element current = CurrentElement();
            if (current != null)
            {
                return current.GetTagName();
            }
            return baa.bgq.M();
        }

        private void Push(Element element)
        {
            openElements.Add(element);
        }

        /// <summary>
        /// Returns null on an empty stack instead of failing, so the pop loops guarded by Size need
        /// no extra check.
        /// </summary>
        private Element Pop()
        {
            if (!openElements.IsEmpty())
            {
                return openElements.Remove(openElements.Size() - 1);
            }
            return null;
        }

        /// <summary>
        /// Creates the html element only once, appends it to the document and pushes it, making it
        /// the bottom of the open stack.
        /// </summary>
        private void EnsureHtml()
        {
            if (htmlElement == null)
            {
                htmlElement = new Element(baa.bgq.hO());
                document.AppendChild(htmlElement);
                Push(htmlElement);
            }
        }

        /// <summary>
        /// Creates head under html when missing but does not push it, unlike a head start tag in
        /// HandleStartTag, which does push it.
        /// </summary>
        private void EnsureHead()
        {
            EnsureHtml();
            if (headElement == null)
            {
                headElement = new Element(baa.bgq.hp());
                htmlElement.AppendChild(headElement);
            }
        }

        /// <summary>
        /// Creates body once under html. Everything above the bottom stack entry is popped first,
        /// such as an open head and its children, so body sits directly above html. inHeadPhase is
        /// cleared even when body already existed.
        /// </summary>
        private void EnsureBody()
        {
            EnsureHead();
            if (bodyElement == null)
            {
                bodyElement = new Element(baa.bgq.hn());
                htmlElement.AppendChild(bodyElement);
                inHeadPhase = false;
                if (openElements.Size() == 1)
                {
                    Push(bodyElement);
                }
                else
                {
                    while (openElements.Size() > 1)
                    {
                        Pop();
                    }
                    Push(bodyElement);
                }
            }
            inHeadPhase = false;
        }

        /// <summary>
        /// Builds the element with interned attributes and inserts it, possibly by foster
        /// parenting; it is not pushed, so each caller decides. SetAttributeIfAbsent keeps the
        /// first value when a token repeats an attribute name.
        /// </summary>
        private Element InsertElement(Token token)
        {
            Element element = new Element(token.name);
            for (int index = 0; index < token.AttributeCount(); index++)
            {
                element.SetAttributeIfAbsent(Intern(token.AttributeName(index)), Intern(token.AttributeValue(index)));
            }
            InsertNode(element);
            return element;
        }

        /// <summary>
        /// The foster parenting check comes before the plain append, so content that may not sit
        /// directly under a table-like current node is moved in front of the nearest alJ() element
        /// instead.
        /// </summary>
        private void InsertNode(Node node)
        {
            Node parent = CurrentNode();
            if (NeedsFosterParenting(node))
            {
                FosterParent(node);
                return;
            }
            parent.AppendChild(node);
        }

        /// <summary>
        /// True only when the current node's tag is alJ(), in tableSectionTags or aCN(). Elements
        /// from Pd4mlTags.ALL and the listed structural and raw-text tags stay where they are;
        /// every other element moves. Text moves only when it is not blank, and other node kinds,
        /// such as comments, never move. Example: with an aCN() current node, a non-blank text node
        /// returns true and a whitespace-only one false.
        /// </summary>
        private bool NeedsFosterParenting(Node node)
        {
            string current = CurrentTagName();
            if (!JString.Equals(baa.bgq.alJ(), current) && !tableSectionTags.Contains(current) && !JString.Equals(baa.bgq.aCN(), current))
            {
                return false;
            }
            if (node is Element)
            {
                string tagName = ((Element) node).GetTagName();
                if (Pd4mlTags.ALL.Contains(tagName))
                {
                    return false;
                }
                return !JString.Equals(tagName, baa.bgq.Rc()) && !JString.Equals(tagName, baa.bgq.ajS())
                    && !JString.Equals(tagName, baa.bgq.ajr()) && !JString.Equals(tagName, baa.bgq.aMF())
                    && !JString.Equals(tagName, baa.bgq.agR()) && !JString.Equals(tagName, baa.bgq.ajO())
                    && !JString.Equals(tagName, baa.bgq.aCN()) && !JString.Equals(tagName, baa.bgq.aIa())
                    && !JString.Equals(tagName, baa.bgq.agr()) && !JString.Equals(tagName, baa.bgq.aMe())
                    && !JString.Equals(tagName, baa.bgq.aHQ()) && !JString.Equals(tagName, baa.bgq.hR())
                    && !JString.Equals(tagName, baa.bgq.aqa());
            }
            return node is TextNode && !((TextNode) node).IsBlank();
        }

        /// <summary>
        /// Searches the stack from the top for the nearest alJ() element and inserts node into that
        /// element's parent at the element's own sibling index, so node lands directly before it.
        /// Without such an element, or when it has no parent, node is appended to the current node.
        /// </summary>
        private void FosterParent(Node node)
        {
            Element table = null;
            for (int index = openElements.Size() - 1; index >= 0; index--)
            {
                if (openElements.Get(index).Is_(baa.bgq.alJ()))
                {
                    table = openElements.Get(index);
                    break;
                }
            }
            if (table == null || table.GetParent() == null)
            {
                CurrentNode().AppendChild(node);
                return;
            }
            table.GetParent().InsertChild(table.GetSiblingIndex(), node);
        }

        /// <summary>
        /// Drops empty text. Before body exists, and outside raw-text elements, whitespace-only
        /// text is kept only when the stack is not empty and the head phase is over; otherwise it
        /// is discarded. Any non-blank text forces body creation. Once in body, non-whitespace text
        /// first rebuilds pending formatting elements so it lands inside them.
        /// </summary>
        private void HandleCharacters(string text)
        {
            if (JString.Length(text) == 0)
            {
                return;
            }
            if (bodyElement == null && !InRawTextElement())
            {
                bool blank = true;
                for (int index = 0; index < JString.Length(text); index++)
                {
                    if (!HtmlTokenizer.IsSpace(JString.CharAt(text, index)))
                    {
                        blank = false;
                        break;
                    }
                }
                if (blank)
                {
                    if (!openElements.IsEmpty() && !inHeadPhase)
                    {
                        AppendText(text);
                    }
                    return;
                }
                EnsureBody();
            }
            if (bodyElement != null && !InRawTextElement() && !IsWhitespace(text))
            {
                ReconstructFormattingElements();
            }
            AppendText(text);
        }

        /// <summary>
        /// Returns true for an empty string as well; HandleCharacters rules out empty text before
        /// it calls this.
        /// </summary>
        private static bool IsWhitespace(string text)
        {
            for (int index = 0; index < JString.Length(text); index++)
            {
                if (!HtmlTokenizer.IsSpace(JString.CharAt(text, index)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recognizes markers by tag name alone, so any element whose tag equals aRR() is treated
        /// as a marker.
        /// </summary>
        private static bool IsMarker(Element element)
        {
            return JString.Equals(baa.bgq.aRR(), element.GetTagName());
        }

        /// <summary>
        /// Works in two phases. First, each marker whose owner is no longer open is removed along
        /// with every entry after it, and those entries lose their markerOwners mapping. Then, if
        /// the last entry is neither a marker nor open, the method walks back to the earliest such
        /// entry after the last marker or open element. Each entry from there on is cloned,
        /// inserted into the current node, pushed and replaces its list slot. Example: entries [X,
        /// Y], both closed, give clone X under the current node and clone Y inside clone X.
        /// </summary>
        private void ReconstructFormattingElements()
        {
            for (int index = activeFormatting.Size() - 1; index >= 0; index--)
            {
                Element entry = activeFormatting.Get(index);
                if (!IsMarker(entry))
                {
                    continue;
                }
                if (!openElements.Contains(markerOwners.Get(entry)))
                {
                    while (activeFormatting.Size() > index)
                    {
                        markerOwners.Remove(activeFormatting.Remove(activeFormatting.Size() - 1));
                    }
                }
            }
            int count = activeFormatting.Size();
            if (count == 0)
            {
                return;
            }
            Element last = activeFormatting.Get(count - 1);
            if (IsMarker(last) || openElements.Contains(last))
            {
                return;
            }
            int start = count - 1;
            while (start > 0 && !IsMarker(activeFormatting.Get(start - 1)) && !openElements.Contains(activeFormatting.Get(start - 1)))
            {
                start--;
            }
            // Each clone is pushed before the next is inserted, so every later clone nests inside
            // the one before it.
            while (start < count)
            {
                Element clone = CloneElement(activeFormatting.Get(start));
                InsertNode(clone);
                Push(clone);
                activeFormatting.Set(start, clone);
                start++;
            }
        }

        /// <summary>
        /// Counts entries after the last marker that have the same tag name and equal attributes.
        /// When there are three or more, the earliest of them is removed before the new element is
        /// appended. Example: three identical entries plus a fourth arrival leave three, because
        /// the oldest is dropped.
        /// </summary>
        private void PushFormattingElement(Element element)
        {
            int matches = 0;
            int earliest = -1;
            for (int index = activeFormatting.Size() - 1; index >= 0; index--)
            {
                Element entry = activeFormatting.Get(index);
                if (IsMarker(entry))
                {
                    break;
                }
                if (JString.Equals(entry.GetTagName(), element.GetTagName())
                    && entry.GetAttributes().Equals(element.GetAttributes()))
                {
                    matches++;
                    earliest = index;
                }
            }
            if (matches >= 3)
            {
                activeFormatting.Remove(earliest);
            }
            activeFormatting.Add(element);
        }

        /// <summary>
        /// Creates a fresh marker element, records its owner and appends it after all current
        /// entries.
        /// </summary>
        private void PushMarker(Element owner)
        {
            Element marker = new Element(baa.bgq.aRR());
            markerOwners.Put(marker, owner);
            activeFormatting.Add(marker);
        }

        /// <summary>
        /// True when the current node is one of the four tags whose text must stay verbatim.
        /// HandleCharacters uses it so such text neither forces a body nor rebuilds formatting
        /// elements.
        /// </summary>
        private bool InRawTextElement()
        {
            string current = CurrentTagName();
            return JString.Equals(current, baa.bgq.DA()) || JString.Equals(current, baa.bgq.hR())
                || JString.Equals(current, baa.bgq.aHQ()) || JString.Equals(current, baa.bgq.aHI());
        }

        /// <summary>
        /// Merges text into a trailing text child of the current node, so consecutive character
        /// tokens become one node. The temporary TextNode exists only to ask NeedsFosterParenting.
        /// Foster-parented text always becomes a new node and is never merged.
        /// </summary>
        private void AppendText(string text)
        {
            Node parent = CurrentNode();
            if (!NeedsFosterParenting(new RallaLix.Engine.Html.Engine.Dom.TextNode(text)))
            {
                int childCount = parent.GetChildCount();
                if (childCount > 0)
                {
                    Node lastChild = parent.GetChild(childCount - 1);
                    if (lastChild is TextNode)
                    {
                        ((TextNode) lastChild).Append(text);
                        return;
                    }
                }
                parent.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(text));
                return;
            }
            FosterParent(new RallaLix.Engine.Html.Engine.Dom.TextNode(text));
        }

        /// <summary>
        /// Special start tags are handled first, each with its own early return: hO(), hp(), hn(),
        /// aqf(), jY(), tokens carrying custom raw content, and head content during the head phase.
        /// Every remaining tag goes through body insertion, which applies implied closings, table
        /// context preparation, formatting reconstruction, the push decision and the tokenizer mode
        /// switch, in that order.
        /// </summary>
        private void HandleStartTag(Token token)
        {
            string name = token.name;
            // A repeated html start tag only merges attributes into the existing element; values
            // that are already set win.
            if (JString.Equals(name, baa.bgq.hO()))
            {
                EnsureHtml();
                MergeAttributes(htmlElement, token);
                return;
            }
            if (JString.Equals(name, baa.bgq.hp()))
            {
                // Only the first head start tag creates and pushes head and reopens the head
                // phase; later head start tags are ignored.
                if (headElement == null)
                {
                    EnsureHtml();
                    headElement = new Element(baa.bgq.hp());
                    htmlElement.AppendChild(headElement);
                    Push(headElement);
                    inHeadPhase = true;
                }
                return;
            }
            if (JString.Equals(name, baa.bgq.hn()))
            {
                EnsureHead();
                // The first body start tag pops everything above the bottom entry so body is
                // pushed right above html. Later ones only merge attributes and end the head
                // phase.
                if (bodyElement == null)
                {
                    while (openElements.Size() > 1)
                    {
                        Pop();
                    }
                    bodyElement = new Element(baa.bgq.hn());
                    htmlElement.AppendChild(bodyElement);
                    Push(bodyElement);
                }
                MergeAttributes(bodyElement, token);
                inHeadPhase = false;
                return;
            }
            // An aqf() start tag always goes into body and is pushed, even during the head phase.
            if (JString.Equals(name, baa.bgq.aqf()))
            {
                EnsureBody();
                Element pushed = InsertElement(token);
                Push(pushed);
                return;
            }
            if (JString.Equals(name, baa.bgq.jY()))
            {
                EnsureBody();
                Element svg = InsertElement(token);
                // The tokenizer's raw content for jY() becomes one text child. The element is not
                // pushed, so tokens that follow go to its parent.
                if (token.svgRaw != null && JString.Length(token.svgRaw) > 0)
                {
                    svg.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(token.svgRaw));
                }
                return;
            }
            // Tags the tokenizer captured with raw content, such as custom tag names passed to
            // Parse, follow the same pattern: inserted in body, raw text as a single child, never
            // pushed.
            if (token.customTagRaw != null)
            {
                EnsureBody();
                Element custom = InsertElement(token);
                if (JString.Length(token.customTagRaw) > 0)
                {
                    custom.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(token.customTagRaw));
                }
                return;
            }
            // Head content seen in the head phase goes into head even after head was closed. When
            // neither head nor a template is the current node, the element is appended directly and
            // is not pushed, so it never receives children.
            if (inHeadPhase && headTags.Contains(name))
            {
                EnsureHead();
                // Head is pushed again when it is no longer on the stack, so head content arriving
                // after head was closed is appended inside it again.
                if (CurrentElement() != headElement && !openElements.Contains(headElement))
                {
                    Push(headElement);
                }
                Node parent = CurrentNode();
                if (!(parent is Element) || !(((Element) parent).Is_(baa.bgq.hp()) || ((Element) parent).Is_(baa.bgq.aqa())))
                {
                    headElement.AppendChild(CreateElement(token));
                    SwitchTokenizerForRawText(token, name);
                    return;
                }
                Element headChild = InsertElement(token);
                // Void and self-closing head children are not pushed; other head children are
                // pushed so their text, possibly read in raw-text mode, lands inside them.
                if (!voidTags.Contains(name) && !token.selfClosing)
                {
                    Push(headChild);
                }
                SwitchTokenizerForRawText(token, name);
                return;
            }
            EnsureBody();
            // Start tags in tableOnlyTags are dropped entirely when no alJ() element is in table
            // scope.
            if (tableOnlyTags.Contains(name) && !InTableScope(baa.bgq.alJ()))
            {
                return;
            }
            CloseImpliedBeforeStart(name);
            PrepareTableContext(name);
            // previousTag is read after the implied closings and table preparation, so it names
            // the node the new element will actually be inserted under.
            string previousTag = CurrentTagName();
            if (JString.Equals(name, baa.bgq.alJ()))
            {
                // An alJ() start while a table-like node is current closes the open alJ() element
                // first, so the new one becomes its sibling rather than its child.
                if (JString.Equals(baa.bgq.alJ(), previousTag) || tableSectionTags.Contains(previousTag) || JString.Equals(baa.bgq.aCN(), previousTag))
                {
                    if (InTableScope(baa.bgq.alJ()))
                    {
                        PopUntil(baa.bgq.alJ());
                    }
                }
            }
            // Formatting elements are rebuilt before every non-special tag and before the special
            // tags in reconstructingSpecialTags.
            if (!specialTags.Contains(name) || reconstructingSpecialTags.Contains(name))
            {
                ReconstructFormattingElements();
            }
            Element element = InsertElement(token);
            // Void elements stay inserted but are never pushed or recorded as formatting entries.
            if (voidTags.Contains(name))
            {
                return;
            }
            // Only non-self-closing formatting tags enter the active formatting list; aIa(), agr()
            // and Rc() instead push a marker owned by the new element.
            if (formattingTags.Contains(name) && !token.selfClosing)
            {
                PushFormattingElement(element);
            }
            else if (JString.Equals(name, baa.bgq.aIa()) || JString.Equals(name, baa.bgq.agr())
                     || JString.Equals(name, baa.bgq.Rc()))
            {
                PushMarker(element);
            }
            if (JString.Equals(name, baa.bgq.aMe()))
            {
                // An aMe() element inserted directly under a table-like node stays unpushed, so it
                // gets no children.
                if (JString.Equals(baa.bgq.alJ(), previousTag) || tableSectionTags.Contains(previousTag) || JString.Equals(baa.bgq.aCN(), previousTag))
                {
                    return;
                }
            }
            // A self-closing tag is still pushed when its name is known and not in Pd4mlTags.ALL.
            // Unknown names and Pd4mlTags.ALL names remain childless.
            if (token.selfClosing)
            {
                if (!IsKnownTag(name) || Pd4mlTags.ALL.Contains(name))
                {
                    return;
                }
            }
            Push(element);
            SwitchTokenizerForRawText(token, name);
        }

        /// <summary>
        /// Same attribute handling as InsertElement, but the element is returned without being
        /// placed anywhere; the head phase path appends it to head itself.
        /// </summary>
        private Element CreateElement(Token token)
        {
            Element element = new Element(token.name);
            for (int index = 0; index < token.AttributeCount(); index++)
            {
                element.SetAttributeIfAbsent(Intern(token.AttributeName(index)), Intern(token.AttributeValue(index)));
            }
            return element;
        }

        /// <summary>
        /// Self-closing tags never change tokenizer mode. Six names switch it with a false flag and
        /// two with a true flag; the meaning of the flag belongs to HtmlTokenizer.SetRawText.
        /// </summary>
        private void SwitchTokenizerForRawText(Token token, string name)
        {
            if (token.selfClosing)
            {
                return;
            }
            if (JString.Equals(name, baa.bgq.aHQ()) || JString.Equals(name, baa.bgq.hR())
                || JString.Equals(name, baa.bgq.BS()) || JString.Equals(name, baa.bgq.alE())
                || JString.Equals(name, baa.bgq.aqG()) || JString.Equals(name, baa.bgq.aqg()))
            {
                tokenizer.SetRawText(name, false);
                return;
            }
            if (JString.Equals(name, baa.bgq.DA()) || JString.Equals(name, baa.bgq.aHI()))
            {
                tokenizer.SetRawText(name, true);
            }
        }

        /// <summary>
        /// SetAttributeIfAbsent keeps every attribute the target already has, so only new names are
        /// added.
        /// </summary>
        private void MergeAttributes(Element target, Token token)
        {
            for (int index = 0; index < token.AttributeCount(); index++)
            {
                target.SetAttributeIfAbsent(Intern(token.AttributeName(index)), Intern(token.AttributeValue(index)));
            }
        }

        /// <summary>
        /// Also true for every Pd4mlTags.ALL name, which the static constructor adds to knownTags.
        /// </summary>
        private static bool IsKnownTag(string name)
        {
            return knownTags.Contains(name);
        }

        /// <summary>
        /// Closes elements that a new start tag implies should end. A paragraphClosingTags start
        /// first closes an open UZ() in button scope; the one exception is an alJ() start in a
        /// quirks-like document. The name then picks one rule, and most rules return after they
        /// act. Example: a heading start while a heading is the current node pops that heading, so
        /// the new one becomes its sibling.
        /// </summary>
        private void CloseImpliedBeforeStart(string name)
        {
            if (paragraphClosingTags.Contains(name) && InButtonScope(baa.bgq.UZ()))
            {
                if (!JString.Equals(name, baa.bgq.alJ()) || !IsQuirksLike())
                {
                    PopUntil(baa.bgq.UZ());
                }
            }
            if (JString.Equals(name, baa.bgq.aMT()))
            {
                if (InListItemScope(baa.bgq.aMT()))
                {
                    PopUntil(baa.bgq.aMT());
                    return;
                }
            }
            else if (JString.Equals(name, baa.bgq.ajH()) || JString.Equals(name, baa.bgq.ajh()))
            {
                // ajh() is checked before ajH(), and only the first one found in scope is closed.
                if (InScope(baa.bgq.ajh()))
                {
                    PopUntil(baa.bgq.ajh());
                    return;
                }
                if (InScope(baa.bgq.ajH()))
                {
                    PopUntil(baa.bgq.ajH());
                    return;
                }
            }
            else if (JString.Equals(name, baa.bgq.apR()))
            {
                if (JString.Equals(CurrentTagName(), baa.bgq.apR()))
                {
                    Pop();
                    return;
                }
            }
            else if (JString.Equals(name, baa.bgq.apS()))
            {
                if (JString.Equals(CurrentTagName(), baa.bgq.apR()))
                {
                    Pop();
                }
                if (JString.Equals(CurrentTagName(), baa.bgq.apS()))
                {
                    Pop();
                    return;
                }
            }
            else if (JString.Equals(name, baa.bgq.aIa()) || JString.Equals(name, baa.bgq.agr()))
            {
                if (JString.Equals(CurrentTagName(), baa.bgq.aIa()) || JString.Equals(CurrentTagName(), baa.bgq.agr()))
                {
                    PopToAnyOf(baa.bgq.aIa(), baa.bgq.agr());
                    return;
                }
            }
            else
            {
                // Table part starts close back to their nearest peer, but PopToAnyOf stops at
                // alJ(), hO() or hn(), so peers outside the nearest alJ() element are left alone.
                if (JString.Equals(name, baa.bgq.aCN()))
                {
                    PopToAnyOf(baa.bgq.aCN());
                    return;
                }
                if (tableSectionTags.Contains(name))
                {
                    PopToAnyOf(baa.bgq.aMF(), baa.bgq.agR(), baa.bgq.ajO(), baa.bgq.aCN());
                    return;
                }
                if (JString.Equals(name, baa.bgq.Rc()) || JString.Equals(name, baa.bgq.ajS()))
                {
                    PopToAnyOf(baa.bgq.Rc(), baa.bgq.ajS());
                    return;
                }
                if (headingTags.Contains(name))
                {
                    if (headingTags.Contains(CurrentTagName()))
                    {
                        Pop();
                        return;
                    }
                }
                else if (JString.Equals(name, baa.bgq.Ut()))
                {
                    if (InScope(baa.bgq.Ut()))
                    {
                        PopUntil(baa.bgq.Ut());
                        return;
                    }
                }
                else if (JString.Equals(name, baa.bgq.aqd()))
                {
                    if (InScope(baa.bgq.aqd()))
                    {
                        PopUntil(baa.bgq.aqd());
                    }
                }
            }
        }

        /// <summary>
        /// Inserts implied wrapper elements so table rows and cells get proper parents. Example:
        /// starting aIa() directly under an alJ() node clears to row context, then inserts and
        /// pushes an implied aMF() and an implied aCN(), and the cell goes inside aCN(). An aCN()
        /// start under an alJ() node gets only the implied aMF().
        /// </summary>
        private void PrepareTableContext(string name)
        {
            if (JString.Equals(name, baa.bgq.aIa()) || JString.Equals(name, baa.bgq.agr()))
            {
                ClearToRowContext();
                if (!JString.Equals(CurrentTagName(), baa.bgq.aCN()))
                {
                    if (JString.Equals(CurrentTagName(), baa.bgq.alJ()))
                    {
                        InsertImpliedElement(baa.bgq.aMF());
                    }
                    if (tableSectionTags.Contains(CurrentTagName()))
                    {
                        InsertImpliedElement(baa.bgq.aCN());
                        return;
                    }
                }
            }
            else if (JString.Equals(name, baa.bgq.aCN()))
            {
                ClearToTableBodyContext();
                if (JString.Equals(CurrentTagName(), baa.bgq.alJ()))
                {
                    InsertImpliedElement(baa.bgq.aMF());
                    return;
                }
            }
            else if (tableSectionTags.Contains(name) || JString.Equals(name, baa.bgq.Rc()) || JString.Equals(name, baa.bgq.ajS()))
            {
                ClearToTableContext();
            }
        }

        /// <summary>
        /// Pops until the current node is alJ(), aqa() or hO(), or until the stack is empty.
        /// </summary>
        private void ClearToTableContext()
        {
            while (!openElements.IsEmpty())
            {
                string current = CurrentTagName();
                if (JString.Equals(current, baa.bgq.alJ()) || JString.Equals(current, baa.bgq.aqa())
                    || JString.Equals(current, baa.bgq.hO()))
                {
                    return;
                }
                Pop();
            }
        }

        /// <summary>
        /// Like ClearToTableContext, but also stops at tableSectionTags elements.
        /// </summary>
        private void ClearToTableBodyContext()
        {
            while (!openElements.IsEmpty())
            {
                string current = CurrentTagName();
                if (JString.Equals(current, baa.bgq.alJ()) || tableSectionTags.Contains(current)
                    || JString.Equals(current, baa.bgq.aqa()) || JString.Equals(current, baa.bgq.hO()))
                {
                    return;
                }
                Pop();
            }
        }

        /// <summary>
        /// Like ClearToTableBodyContext, but also stops at an aCN() element.
        /// </summary>
        private void ClearToRowContext()
        {
            while (!openElements.IsEmpty())
            {
                string current = CurrentTagName();
                if (JString.Equals(current, baa.bgq.aCN()) || JString.Equals(current, baa.bgq.alJ())
                    || tableSectionTags.Contains(current) || JString.Equals(current, baa.bgq.aqa()) || JString.Equals(current, baa.bgq.hO()))
                {
                    return;
                }
                Pop();
            }
        }

        /// <summary>
        /// Implied elements have no attributes and skip foster parenting; they are appended
        /// straight to the current node and pushed.
        /// </summary>
        private void InsertImpliedElement(string name)
        {
            Element element = new Element(name);
            CurrentNode().AppendChild(element);
            Push(element);
        }

        /// <summary>
        /// Pops the nearest element whose tag is in names, together with everything above it. The
        /// target test runs before the boundary test, so an alJ(), hO() or hn() element is popped
        /// when it is itself a target and otherwise stops the search with nothing popped.
        /// </summary>
        private void PopToAnyOf(params string[] names)
        {
            Set<string> targets = SetOf(names);
            for (int index = openElements.Size() - 1; index >= 0; index--)
            {
                string tagName = openElements.Get(index).GetTagName();
                if (targets.Contains(tagName))
                {
                    while (openElements.Size() > index)
                    {
                        Pop();
                    }
                    return;
                }
                if (JString.Equals(tagName, baa.bgq.alJ()) || JString.Equals(tagName, baa.bgq.hO())
                    || JString.Equals(tagName, baa.bgq.hn()))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// End tags are routed by name with early returns, and the order matters: special cases,
        /// then void tags, table parts, headings, directEndTags, scopedEndTags and the adoption
        /// algorithm for formatting tags. Anything still unhandled falls back to implied end tags
        /// plus CloseOtherEndTag.
        /// </summary>
        private void HandleEndTag(Token token)
        {
            string name = token.name;
            if (JString.Equals(name, baa.bgq.akX()))
            {
                // An akX() end tag is handled as a start tag built by Token.StartTag, carrying
                // none of the end token's attributes.
                HandleStartTag(Token.StartTag(baa.bgq.akX()));
                return;
            }
            // html and body end tags only end the head phase; nothing is popped, so later content
            // still goes into the open elements.
            if (JString.Equals(name, baa.bgq.hO()) || JString.Equals(name, baa.bgq.hn()))
            {
                inHeadPhase = false;
                return;
            }
            if (JString.Equals(name, baa.bgq.hp()))
            {
                if (JString.Equals(CurrentTagName(), baa.bgq.hp()))
                {
                    Pop();
                }
                inHeadPhase = false;
                return;
            }
            // A UZ() end tag with no UZ() in button scope inserts an empty UZ() element in body
            // without pushing it.
            if (JString.Equals(name, baa.bgq.UZ()) && !InButtonScope(baa.bgq.UZ()))
            {
                EnsureBody();
                Element paragraph = new Element(baa.bgq.UZ());
                InsertNode(paragraph);
                return;
            }
            if (voidTags.Contains(name))
            {
                return;
            }
            if (JString.Equals(name, baa.bgq.aIa()) || JString.Equals(name, baa.bgq.agr())
                || JString.Equals(name, baa.bgq.aCN()) || tableSectionTags.Contains(name)
                || JString.Equals(name, baa.bgq.alJ()) || JString.Equals(name, baa.bgq.Rc()))
            {
                // Table part end tags are ignored unless that exact name is in table scope.
                if (!InTableScope(name))
                {
                    return;
                }
                PopUntil(name);
                return;
            }
            if (headingTags.Contains(name))
            {
                // Any heading end tag closes the nearest open heading, whatever its level, as long
                // as one is in scope.
                if (!HeadingInScope())
                {
                    return;
                }
                GenerateImpliedEndTags(name);
                PopUntilAny(headingTags);
                return;
            }
            // directEndTags close through PopUntil with no scope check and no implied end tags.
            if (directEndTags.Contains(name))
            {
                PopUntil(name);
                return;
            }
            if (scopedEndTags.Contains(name))
            {
                if (!InScope(name))
                {
                    return;
                }
                GenerateImpliedEndTags(name);
                PopUntil(name);
                return;
            }
            if (formattingTags.Contains(name) && RunAdoptionAgency(name))
            {
                return;
            }
            GenerateImpliedEndTags(name);
            CloseOtherEndTag(name);
        }

        /// <summary>
        /// Reparents content when a formatting end tag crosses block boundaries, for at most eight
        /// rounds. A round with no match in scope removes the most recent closed entry of that name
        /// after the last marker and stops. With no special element above the match, the match and
        /// everything above it are popped. Otherwise the match is split around the furthest block.
        /// Example: stack [h, b, F, S], with F formatting and S special, gives S appended to b, a
        /// clone F2 holding S's former children inside S, and the stack [h, b, S, F2]. The next
        /// round pops F2.
        /// </summary>
        private bool RunAdoptionAgency(string name)
        {
            for (int attempt = 0; attempt < 8; attempt++)
            {
                int formattingIndex = FindInScope(name, defaultScopeTags);
                if (formattingIndex < 0)
                {
                    for (int index = activeFormatting.Size() - 1; index >= 0; index--)
                    {
                        Element entry = activeFormatting.Get(index);
                        if (IsMarker(entry))
                        {
                            break;
                        }
                        if (JString.Equals(entry.GetTagName(), name) && !openElements.Contains(entry))
                        {
                            activeFormatting.Remove(index);
                            break;
                        }
                    }
                    // Returns true even when nothing was removed, so HandleEndTag treats the end
                    // tag as fully handled.
                    return true;
                }
                Element formatting = openElements.Get(formattingIndex);
                int furthestIndex = -1;
                for (int index = formattingIndex + 1; index < openElements.Size(); index++)
                {
                    // The furthest block is the lowest special element above the formatting
                    // element on the stack.
                    if (specialTags.Contains(openElements.Get(index).GetTagName()))
                    {
                        furthestIndex = index;
                        break;
                    }
                }
                if (furthestIndex < 0)
                {
                    while (openElements.Size() > formattingIndex)
                    {
                        Pop();
                    }
                    activeFormatting.Remove(formatting);
                    return true;
                }
                // A match at the very bottom of the stack has no common ancestor, so the round
                // ends without changes.
                if (formattingIndex == 0)
                {
                    return true;
                }
                Element commonAncestor = openElements.Get(formattingIndex - 1);
                Element furthestBlock = openElements.Get(furthestIndex);
                Node lastNode = furthestBlock;
                int innerCount = 0;
                // Walks the elements between the furthest block and the formatting element from
                // the top down. Non-formatting elements, and every element past the third, are
                // dropped from both lists; the rest are replaced by clones, each wrapping the
                // chain built so far.
                for (int index = furthestIndex - 1; index > formattingIndex; index--)
                {
                    innerCount++;
                    Element current = openElements.Get(index);
                    if (!formattingTags.Contains(current.GetTagName()) || innerCount > 3)
                    {
                        activeFormatting.Remove(current);
                        openElements.Remove(index);
                        furthestIndex--;
                        continue;
                    }
                    Element clone = CloneElement(current);
                    openElements.Set(index, clone);
                    int activeIndex = activeFormatting.IndexOf(current);
                    if (activeIndex >= 0)
                    {
                        activeFormatting.Set(activeIndex, clone);
                    }
                    clone.AppendChild(lastNode);
                    lastNode = clone;
                }
                string ancestorTag = commonAncestor.GetTagName();
                // When the common ancestor is table-like, the rebuilt chain is foster parented in
                // front of the nearest alJ() element instead of being appended.
                if (JString.Equals(ancestorTag, baa.bgq.alJ()) || tableSectionTags.Contains(ancestorTag) || JString.Equals(ancestorTag, baa.bgq.aCN()))
                {
                    lastNode.RemoveFromParent();
                    FosterParent(lastNode);
                }
                else
                {
                    commonAncestor.AppendChild(lastNode);
                }
                // The clone of the formatting element takes all of the furthest block's children
                // in order and becomes its only child. It replaces the original in the active list
                // and on the stack, just above the furthest block.
                Element replacement = CloneElement(formatting);
                while (furthestBlock.HasChildren())
                {
                    replacement.AppendChild(furthestBlock.GetChild(0));
                }
                furthestBlock.AppendChild(replacement);
                int slot = activeFormatting.IndexOf(formatting);
                if (slot >= 0)
                {
                    activeFormatting.Set(slot, replacement);
                }
                openElements.Remove(formattingIndex);
                furthestIndex--;
                openElements.Add(furthestIndex + 1, replacement);
            }
            return true;
        }

        /// <summary>
        /// Copies only the tag name and attributes; the clone starts with no children and no
        /// parent.
        /// </summary>
        private static Element CloneElement(Element source)
        {
            Element clone = new Element(source.GetTagName());
            foreach (Map.Entry<string, string> attribute in source.GetAttributes().EntrySet())
            {
                clone.SetAttribute(attribute.GetKey(), attribute.GetValue());
            }
            return clone;
        }

        /// <summary>
        /// Pops while the current tag is in impliedEndTags, stopping before an element whose tag
        /// equals except so that element remains for the caller to close.
        /// </summary>
        private void GenerateImpliedEndTags(string except)
        {
            while (impliedEndTags.Contains(CurrentTagName()) && !JString.Equals(CurrentTagName(), except))
            {
                Pop();
            }
        }

        /// <summary>
        /// Pops the nearest element named name and all above it. The search stops without popping
        /// at an hO() or hn() element unless that element is the target. Example: closing a name
        /// found only below an open hn() element does nothing. Popping through hp() also ends the
        /// head phase.
        /// </summary>
        private void PopUntil(string name)
        {
            for (int index = openElements.Size() - 1; index >= 0; index--)
            {
                Element element = openElements.Get(index);
                if (JString.Equals(element.GetTagName(), name))
                {
                    while (openElements.Size() > index)
                    {
                        Pop();
                    }
                    if (JString.Equals(name, baa.bgq.hp()))
                    {
                        inHeadPhase = false;
                    }
                    return;
                }
                string tagName = element.GetTagName();
                if (JString.Equals(tagName, baa.bgq.hO()) || JString.Equals(tagName, baa.bgq.hn()))
                {
                    if (!JString.Equals(tagName, name))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same search as PopUntil, but any special element also stops it. The name test comes
        /// first, so a special element closes itself while unknown tags cannot close past a special
        /// one.
        /// </summary>
        private void CloseOtherEndTag(string name)
        {
            for (int index = openElements.Size() - 1; index >= 0; index--)
            {
                string tagName = openElements.Get(index).GetTagName();
                if (JString.Equals(tagName, name))
                {
                    while (openElements.Size() > index)
                    {
                        Pop();
                    }
                    return;
                }
                if (specialTags.Contains(tagName) || JString.Equals(tagName, baa.bgq.hO()) || JString.Equals(tagName, baa.bgq.hn()))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Default scope: the search for name stops at the first defaultScopeTags element above it.
        /// </summary>
        private bool InScope(string name)
        {
            return FindInScope(name, defaultScopeTags) >= 0;
        }

        /// <summary>
        /// Matches any heading, not only the end tag's own name, and stops at the first
        /// defaultScopeTags element.
        /// </summary>
        private bool HeadingInScope()
        {
            for (int index = openElements.Size() - 1; index >= 0; index--)
            {
                string tagName = openElements.Get(index).GetTagName();
                if (headingTags.Contains(tagName))
                {
                    return true;
                }
                if (defaultScopeTags.Contains(tagName))
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// No boundary at all: the nearest element whose tag is in names is popped even through
        /// hO() or hn().
        /// </summary>
        private void PopUntilAny(Set<string> names)
        {
            for (int index = openElements.Size() - 1; index >= 0; index--)
            {
                if (names.Contains(openElements.Get(index).GetTagName()))
                {
                    while (openElements.Size() > index)
                    {
                        Pop();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a new boundary set on each call: the default scope tags plus aKE().
        /// </summary>
        private bool InButtonScope(string name)
        {
            Set<string> boundaries = new HashSet<string>(defaultScopeTags);
            boundaries.Add(baa.bgq.aKE());
            return FindInScope(name, boundaries) >= 0;
        }

        /// <summary>
        /// Default scope tags plus ajG() and ajf() as extra boundaries.
        /// </summary>
        private bool InListItemScope(string name)
        {
            Set<string> boundaries = new HashSet<string>(defaultScopeTags);
            boundaries.Add(baa.bgq.ajG());
            boundaries.Add(baa.bgq.ajf());
            return FindInScope(name, boundaries) >= 0;
        }

        /// <summary>
        /// Only the three tableScopeTags act as boundaries, so ordinary scope boundaries between
        /// the top of the stack and the target do not hide it.
        /// </summary>
        private bool InTableScope(string name)
        {
            return FindInScope(name, tableScopeTags) >= 0;
        }

        /// <summary>
        /// Returns the stack index of the nearest element named name, or -1 when a boundary element
        /// comes first or nothing matches. The name is tested before the boundaries, so a boundary
        /// tag can still be found itself.
        /// </summary>
        private int FindInScope(string name, Set<string> boundaries)
        {
            for (int index = openElements.Size() - 1; index >= 0; index--)
            {
                string tagName = openElements.Get(index).GetTagName();
                if (JString.Equals(tagName, name))
                {
                    return index;
                }
                if (boundaries.Contains(tagName))
                {
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Visitor for ParseFragment that keeps the first element it visits carrying the want
        /// attribute in the shared one-element array; Tail does nothing.
        /// </summary>
        public sealed class Anon_NodeVisitor_1 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
        {
            public readonly Element[] found;
            public readonly string want;

            public Anon_NodeVisitor_1(Element[] found, string want)
            {
                this.found = found;
                this.want = want;
            }

            public void Head(Node node)
            {
                if (found[0] == null && node is Element && ((Element) node).HasAttribute(want))
                {
                    found[0] = (Element) node;
                }
            }

            public void Tail(Node node)
            {
            }
        }
    }
}

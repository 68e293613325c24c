using System.Globalization;
using RallaLix.Engine.Css.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
using CssToken = RallaLix.Engine.Html.Engine.Css.CssToken;
using CssTokenizer = RallaLix.Engine.Html.Engine.Css.CssTokenizer;

namespace RallaLix.Engine.Css;

/// <summary>
/// Reads style sheets and style attributes into rules of this package. The text is split into
/// tokens by the engine's CSS tokenizer. @media blocks and @import rules are kept only for the
/// media this parser serves (all, and screen and print as enabled) at the given width. When a
/// value normalizer is set, each declaration is expanded into its longhands and each value
/// normalized; !important values are kept as parsed, wrapped in CSSImportant. Errors do not stop
/// the parse; they are collected until ResetErrors.
/// </summary>
public class CSSParser
{
    private string[] media;

    private int width;

    private bool debug;

    private URL base_;

    private CSSValueNormalizer normalizer;

    private ArrayList<object> errors = new ArrayList<object>();

    /// <summary>
    /// The ReadStylesheet state. Selector and statement code reads these fields, while the inline
    /// and value readers pass their own token list.
    /// </summary>
    private List<CssToken> tokens;

    private int pos;

    /// <summary>
    /// Serves screen and print at width 0, without debug.
    /// </summary>
    public CSSParser() : this(true, true, 0, false)
    {
    }

    public CSSParser(bool screen, bool print, int width, bool debug)
    {
        // A disabled medium leaves a null slot, so the array always has three entries.
        this.media = new string[] { "all", screen ? "screen" : null, print ? "print" : null };
        this.width = width;
        this.debug = debug;
    }

    public virtual void SetValueNormalizer(CSSValueNormalizer normalizer)
    {
        this.normalizer = normalizer;
    }

    /// <summary>
    /// The base that url() values are given for resolving.
    /// </summary>
    public virtual void SetBase(URL base_)
    {
        this.base_ = base_;
    }

    public virtual Iterator<object> Errors()
    {
        return errors.Iterator();
    }

    public virtual void ResetErrors()
    {
        errors.Clear();
    }

    public virtual CSSStylesheet ReadStylesheet(Reader reader)
    {
        StringBuilder text = new StringBuilder();
        char[] buffer = new char[4096];
        int n;
        // Reads until the reader reports no more characters, 0 or less.
        while ((n = reader.Read(buffer, 0, buffer.Length)) > 0)
        {
            text.Append(new string(buffer, 0, n));
        }
        // The statement loops stop only at an EOF token, so the list must end with one.
        tokens = new CssTokenizer(text.ToString()).Tokenize();
        pos = 0;
        CSSStylesheet sheet = new CSSStylesheet();
        ArrayList<object> statements = ReadStatements(false);
        for (int i = 0; i < statements.Size(); i++)
        {
            sheet.Add(statements.Get(i));
        }
        return sheet;
    }

    /// <summary>
    /// Reads the declarations of a style attribute, which has no selector and no braces.
    /// </summary>
    public virtual InlineRule ReadInlineStyle(string style)
    {
        InlineRule rule = new InlineRule();
        List<CssToken> all = new CssTokenizer(style).Tokenize();
        // The last token, the EOF, is left out of the range.
        ReadDeclarations(rule, all, 0, all.Size() - 1);
        return rule;
    }

    /// <summary>
    /// Reads a value written without a property name; null for empty text.
    /// </summary>
    public virtual CSSValue ParseValue(string text)
    {
        List<CssToken> all = new CssTokenizer(text).Tokenize();
        // Null when the text holds no term, as for empty or all-whitespace text.
        return ReadValue(all, 0, all.Size() - 1, true);
    }

    // ===== Statements =====

    /// <summary>
    /// Reads rules up to the end of input or, inside a block, up to its closing brace, which is
    /// consumed.
    /// </summary>
    private ArrayList<object> ReadStatements(bool nested)
    {
        ArrayList<object> statements = new ArrayList<object>();
        while (true)
        {
            CssToken t = tokens.Get(pos);
            if (t.type == CssToken.Type.EOF)
            {
                return statements;
            }
            // HTML comment markers and stray semicolons between rules are skipped.
            if (t.type == CssToken.Type.WHITESPACE || t.type == CssToken.Type.CDO || t.type == CssToken.Type.CDC || t.type == CssToken.Type.SEMICOLON)
            {
                pos++;
            }
            else if (t.type == CssToken.Type.RBRACE)
            {
                // A stray '}' at the top level is consumed before it is reported, so the loop
                // always moves on.
                pos++;
                if (nested)
                {
                    return statements;
                }
                Error("unexpected '}'");
            }
            else if (t.type == CssToken.Type.AT_KEYWORD)
            {
                pos++;
                // At-rule names are compared lowercased, so @MEDIA acts as @media.
                ReadAtRule(JString.ToLowerCase(t.value, Locale.ROOT), statements);
            }
            else
            {
                ReadSelectorRule(statements);
            }
        }
    }

    private void ReadSelectorRule(ArrayList<object> statements)
    {
        int start = pos;
        // The prelude is [start, end); end is the '{', ';', '}' or EOF that stopped it.
        int end = SkipPrelude();
        if (tokens.Get(pos).type != CssToken.Type.LBRACE)
        {
            Error("rule without a declaration block: " + Text(start, end));
            // A '}' is left for the enclosing block and the end of input for the caller.
            if (tokens.Get(pos).type == CssToken.Type.SEMICOLON)
            {
                // Consuming the ';' lets the next rule start after it.
                pos++;
            }
            return;
        }
        pos++;
        int blockStart = pos;
        // The block is skipped before the selectors are judged, so an unsupported selector drops
        // only its own block and the parse goes on after it.
        int blockEnd = SkipBlock();
        Selector[] selectors = ReadSelectorList(start, end);
        if (selectors == null)
        {
            Error("unsupported selector: " + Text(start, end));
            return;
        }
        SelectorRule rule = new SelectorRule(selectors);
        ReadDeclarations(rule, tokens, blockStart, blockEnd);
        statements.Add(rule);
    }

    private void ReadAtRule(string name, ArrayList<object> statements)
    {
        int start = pos;
        int end = SkipPrelude();
        bool hasBlock = tokens.Get(pos).type == CssToken.Type.LBRACE;
        // The '{' or ';' is consumed here, so SkipBlock and ReadStatements start just inside the
        // block.
        if (hasBlock || tokens.Get(pos).type == CssToken.Type.SEMICOLON)
        {
            pos++;
        }
        string prelude = JString.Trim(Text(start, end));
        if (JString.Equals("media", name) && hasBlock)
        {
            if (MediaQuery.Matches(prelude, media, width, debug))
            {
                MediaRule rule = new MediaRule(MediaSet(prelude));
                // The nested read consumes the block's closing '}'.
                ArrayList<object> inner = ReadStatements(true);
                for (int i = 0; i < inner.Size(); i++)
                {
                    rule.Add(inner.Get(i));
                }
                statements.Add(rule);
            }
            else
            {
                // A block for media that do not match is skipped whole, rules and all.
                SkipBlock();
            }
            return;
        }
        int blockStart = pos;
        // Without a block the range [pos, pos) is empty.
        int blockEnd = hasBlock ? SkipBlock() : pos;
        if (JString.Equals("import", name) && !hasBlock)
        {
            string url = null;
            // i is kept after the loop as the index just past the url. For "@import url(a.css)
            // print" the rest, "print", is the media list.
            int i = start;
            for (; i < end && url == null; i++)
            {
                CssToken t = tokens.Get(i);
                if (t.type == CssToken.Type.URL || t.type == CssToken.Type.STRING)
                {
                    url = t.value;
                }
                else if (t.type == CssToken.Type.FUNCTION && JString.EqualsIgnoreCase("url", t.value))
                {
                    url = FirstString(i + 1, end);
                    // Jumps to the ')' so the loop's increment lands past the function.
                    i = CloseOf(i, end);
                }
            }
            if (url == null)
            {
                Error("@import without a url: " + prelude);
                return;
            }
            string mediaText = JString.Trim(Text(i, end));
            // Media that do not match leave the list null; the rule is still added.
            Set<object> mediaList = null;
            if (JString.Length(mediaText) == 0)
            {
                mediaList = MediaSet("all");
            }
            else if (MediaQuery.Matches(mediaText, media, width, debug))
            {
                mediaList = MediaSet(mediaText);
            }
            statements.Add(new ImportRule(url, mediaList));
        }
        else if (JString.Equals("page", name) && hasBlock)
        {
            string pseudo = null;
            for (int i = start; i + 1 < end; i++)
            {
                if (tokens.Get(i).type == CssToken.Type.COLON && tokens.Get(i + 1).type == CssToken.Type.IDENT)
                {
                    // ":first" gives "@first"; if several are written, the last one wins.
                    pseudo = "@" + JString.ToLowerCase(tokens.Get(i + 1).value, Locale.ROOT);
                }
            }
            PageRule rule = new PageRule(pseudo);
            ReadDeclarations(rule, tokens, blockStart, blockEnd);
            statements.Add(rule);
        }
        else if (JString.Equals("font-face", name) && hasBlock)
        {
            FontFaceRule rule = new FontFaceRule();
            ReadDeclarations(rule, tokens, blockStart, blockEnd);
            statements.Add(rule);
        }
        else if (JString.Equals("namespace", name) && !hasBlock)
        {
            string prefix = null;
            string ns = null;
            for (int i = start; i < end; i++)
            {
                CssToken t = tokens.Get(i);
                // Only an ident seen before any namespace counts as the prefix. "@namespace
                // url(x)" leaves the prefix null.
                if (t.type == CssToken.Type.IDENT && prefix == null && ns == null)
                {
                    prefix = t.value;
                }
                else if (t.type == CssToken.Type.URL || t.type == CssToken.Type.STRING)
                {
                    ns = t.value;
                }
                else if (t.type == CssToken.Type.FUNCTION)
                {
                    ns = FirstString(i + 1, end);
                    i = CloseOf(i, end);
                }
            }
            statements.Add(new NamespaceRule(prefix, ns));
        }
        else if (!JString.Equals("charset", name))
        {
            Error("unsupported rule: @" + name);
        }
    }

    private static Set<object> MediaSet(string mediaText)
    {
        // Order is kept and repeats are dropped: "screen, print" gives screen then print.
        Set<object> set = new LinkedHashSet<object>();
        StringTokenizer st = new StringTokenizer(mediaText, ",");
        while (st.HasMoreTokens())
        {
            set.Add(JString.Trim(st.NextToken()));
        }
        return set;
    }

    // ===== Declarations =====

    /// <summary>
    /// Reads "name: value [!important]" declarations from the tokens in [from, to). Nested blocks,
    /// such as the margin boxes of @page, are skipped.
    /// </summary>
    private void ReadDeclarations(BaseRule rule, List<CssToken> toks, int from, int to)
    {
        int i = from;
        while (i < to)
        {
            // Each piece ends at a ';' at depth 0 or at the '}' that closes a nested block. i =
            // end + 1 then steps past that token.
            int end = i;
            int depth = 0;
            bool block = false;
            while (end < to)
            {
                CssToken.Type? type = toks.Get(end).type;
                if (depth == 0 && type == CssToken.Type.SEMICOLON)
                {
                    break;
                }
                if (Opens(type))
                {
                    depth++;
                    // Parentheses, brackets and functions also raise the depth, so a ';' inside
                    // url(...) does not split a declaration.
                    block |= type == CssToken.Type.LBRACE;
                }
                else if (Closes(type))
                {
                    depth--;
                    if (depth == 0 && type == CssToken.Type.RBRACE)
                    {
                        break;
                    }
                }
                end++;
            }
            // Any piece that held a '{' is dropped whole, as with an @page margin box.
            if (!block)
            {
                ReadDeclaration(rule, toks, i, end);
            }
            i = end + 1;
        }
    }

    private void ReadDeclaration(BaseRule rule, List<CssToken> toks, int from, int to)
    {
        while (from < to && toks.Get(from).type == CssToken.Type.WHITESPACE)
        {
            from++;
        }
        while (to > from && toks.Get(to - 1).type == CssToken.Type.WHITESPACE)
        {
            to--;
        }
        if (from == to)
        {
            return;
        }
        // Whitespace between the name and the colon is allowed.
        int colon = from + 1;
        while (colon < to && toks.Get(colon).type == CssToken.Type.WHITESPACE)
        {
            colon++;
        }
        if (toks.Get(from).type != CssToken.Type.IDENT || colon >= to || toks.Get(colon).type != CssToken.Type.COLON)
        {
            Error("invalid declaration: " + Text(toks, from, to));
            return;
        }
        string name = JString.ToLowerCase(toks.Get(from).value, Locale.ROOT);
        bool important = false;
        int last = to - 1;
        if (toks.Get(last).IsIdent("important"))
        {
            int bang = last - 1;
            while (bang > colon && toks.Get(bang).type == CssToken.Type.WHITESPACE)
            {
                bang--;
            }
            // The '!' must come after the colon. "a: important" without a '!' stays an ordinary
            // value.
            if (bang > colon && toks.Get(bang).IsDelim('!'))
            {
                important = true;
                // The value then ends before the '!', so "!important" is not read as part of it.
                to = bang;
            }
        }
        CSSValue value = ReadValue(toks, colon + 1, to, true);
        if (value == null)
        {
            Error("declaration without a value: " + name);
            return;
        }
        // The wrapping happens before normalization, so Store sees the CSSImportant and keeps it
        // unnormalized.
        Declare(rule, name, important ? new CSSImportant(value) : value);
    }

    private void Declare(BaseRule rule, string name, CSSValue value)
    {
        if (normalizer == null)
        {
            rule.Set(name, value);
            return;
        }
        // Expand may return a map of longhands, a replacement value, or anything else, which keeps
        // the value as parsed.
        object expanded = normalizer.Expand(name, value);
        if (expanded is Map<string, CSSValue>)
        {
            Map<string, CSSValue> map = (Map<string, CSSValue>)expanded;
            Iterator<string> it = map.KeySet().Iterator();
            while (it.HasNext())
            {
                string longhand = it.Next();
                CSSValue v = map.Get(longhand);
                // Longhands mapped to null are not set.
                if (v != null)
                {
                    Store(rule, longhand, v);
                }
            }
        }
        else
        {
            Store(rule, name, expanded is CSSValue ? (CSSValue)expanded : value);
        }
    }

    /// <summary>
    /// An !important value is stored as parsed; its reader normalizes it after unwrapping.
    /// </summary>
    private void Store(BaseRule rule, string name, CSSValue value)
    {
        // Called only when a normalizer is set.
        rule.Set(name, value is CSSImportant ? value : normalizer.Normalize(name, value));
    }

    // ===== Values =====

    /// <summary>
    /// A single term, a space separated CSSValueList, or a comma separated CSSValueList of those.
    /// With pairs set, two terms joined by '/' (12px/1.5, center/cover) make a '/' separated
    /// CSSValueList; otherwise, as inside functions, the '/' is a term of its own.
    /// </summary>
    private CSSValue ReadValue(List<CssToken> toks, int from, int to, bool pairs)
    {
        ArrayList<CSSValue> groups = new ArrayList<CSSValue>();
        ArrayList<CSSValue> terms = new ArrayList<CSSValue>();
        bool slash = false;
        int i = from;
        while (i < to)
        {
            CssToken t = toks.Get(i);
            if (t.type == CssToken.Type.WHITESPACE)
            {
                i++;
            }
            else if (t.type == CssToken.Type.COMMA)
            {
                // An empty group, as in "a,,b", adds a null entry.
                groups.Add(Group(terms));
                terms = new ArrayList<CSSValue>();
                i++;
            }
            else if (pairs && t.IsDelim('/') && !terms.IsEmpty() && !slash)
            {
                slash = true;
                i++;
            }
            else
            {
                i = ReadTerm(toks, i, to, terms);
                if (slash)
                {
                    // The term just read and the one before the '/' become one pair: 12px/1.5
                    // gives (12px, 1.5) with '/' as separator.
                    CSSValue second = terms.Remove(terms.Size() - 1);
                    CSSValue first = terms.Remove(terms.Size() - 1);
                    terms.Add(new CSSValueList('/', new CSSValue[] { first, second }));
                    slash = false;
                }
            }
        }
        if (slash)
        {
            // A trailing '/' with nothing after it is kept as a name.
            terms.Add(CSSName.GetCSSName("/"));
        }
        if (groups.IsEmpty())
        {
            return Group(terms);
        }
        groups.Add(Group(terms));
        return new CSSValueList(',', groups.ToArray(new CSSValue[groups.Size()]));
    }

    private static CSSValue Group(ArrayList<CSSValue> terms)
    {
        // A single term is returned bare, never inside a one-entry list.
        if (terms.Size() == 1)
        {
            return terms.Get(0);
        }
        if (terms.IsEmpty())
        {
            return null;
        }
        return new CSSValueList(' ', terms.ToArray(new CSSValue[terms.Size()]));
    }

    /// <summary>
    /// Reads one term at i, adds it and returns the index after it.
    /// </summary>
    private int ReadTerm(List<CssToken> toks, int i, int to, ArrayList<CSSValue> terms)
    {
        CssToken t = toks.Get(i);
        switch (t.type)
        {
            case CssToken.Type.IDENT:
                terms.Add(CSSName.GetCSSName(t.value));
                break;
            case CssToken.Type.NUMBER:
                double d = Number(t);
                // Whole numbers become int numbers: 2.0 gives 2, while 2.5 keeps its fraction.
                terms.Add(d == (int)d ? new CSSNumber((int)d) : new CSSNumber(d));
                break;
            case CssToken.Type.PERCENTAGE:
                terms.Add(new CSSLength(Number(t), "%"));
                break;
            case CssToken.Type.DIMENSION:
                // The unit is lowercased, so 12PX gives 12 with unit "px".
                terms.Add(new CSSLength(Number(t), JString.ToLowerCase(t.value, Locale.ROOT)));
                break;
            case CssToken.Type.STRING:
                terms.Add(new CSSQuotedString(t.value));
                break;
            case CssToken.Type.URL:
                terms.Add(new CSSURL(base_, t.value));
                break;
            case CssToken.Type.HASH:
                terms.Add(HashColor(t.value));
                break;
            case CssToken.Type.FUNCTION:
                int close = CloseOf(i, to);
                string ident = JString.ToLowerCase(t.value, Locale.ROOT);
                if (JString.Equals("url", ident))
                {
                    // The first string, url or ident inside is the address, or "" when there is
                    // none.
                    terms.Add(new CSSURL(base_, FirstString(i + 1, close, toks)));
                }
                else
                {
                    terms.Add(new CSSFunction(ident, ReadParams(toks, i + 1, close)));
                }
                // Returns past the ')', so the function's contents are not read again as terms.
                return close + 1;
            case CssToken.Type.LBRACKET:
            case CssToken.Type.LPAREN:
            case CssToken.Type.LBRACE:
                int end = CloseOf(i, to);
                // An unclosed group stops at to instead of reading past the range.
                terms.Add(CSSName.GetCSSName(Text(toks, i, System.Math.Min(end + 1, to))));
                return end + 1;
            default:
                // Delimiters and any other tokens become names of their text.
                terms.Add(CSSName.GetCSSName(TokenText(t)));
                break;
        }
        return i + 1;
    }

    /// <summary>
    /// The parameters of a function: with no comma, each term is a parameter of its own, so
    /// calc(1em + 2px) gives three; with commas, each comma separated part is one parameter.
    /// </summary>
    private CSSValue[] ReadParams(List<CssToken> toks, int from, int to)
    {
        CSSValue value = ReadValue(toks, from, to, false);
        if (value == null)
        {
            // An empty call such as foo() gets no parameters rather than a null one.
            return new CSSValue[0];
        }
        if (value is CSSValueList)
        {
            return ((CSSValueList)value).values;
        }
        return new CSSValue[] { value };
    }

    /// <summary>
    /// #rgb and #rrggbb give a CSSRGBColor; #rgba and #rrggbbaa an rgba() function whose alpha is
    /// a fraction; any other hash stays a name.
    /// </summary>
    private static CSSValue HashColor(string hex)
    {
        int len = JString.Length(hex);
        if ((len == 3 || len == 4 || len == 6 || len == 8) && IsHex(hex))
        {
            // Short forms double each digit: "f0a" becomes "ff00aa", and "f0a8" becomes
            // "ff00aa88".
            if (len < 6)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < len; i++)
                {
                    sb.Append(JString.CharAt(hex, i)).Append(JString.CharAt(hex, i));
                }
                hex = sb.ToString();
            }
            int rgb = JInteger.ParseInt(JString.Substring(hex, 0, 6), 16);
            if (JString.Length(hex) == 6)
            {
                return new CSSRGBColor(rgb);
            }
            // The last two digits give the alpha as a fraction of 255: "80" gives 128 / 255, about
            // 0.502.
            int alpha = JInteger.ParseInt(JString.Substring(hex, 6, 8), 16);
            return new CSSFunction("rgba", new CSSValue[] { new CSSNumber((rgb >> 16) & 255), new CSSNumber((rgb >> 8) & 255), new CSSNumber(rgb & 255), new CSSNumber(alpha / 255.0) });
        }
        // The token value has no '#', so it is put back.
        return CSSName.GetCSSName("#" + hex);
    }

    private static bool IsHex(string s)
    {
        for (int i = 0; i < JString.Length(s); i++)
        {
            if (!CssTokenizer.IsHex(JString.CharAt(s, i)))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The tokenizer keeps numbers as floats; they are read back through their shortest text so
    /// that 0.1 stays 0.1.
    /// </summary>
    private static double Number(CssToken t)
    {
        // Widening a float such as 0.1f straight to double would give 0.10000000149011612.
        return double.Parse(t.number.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    // ===== Selectors =====

    /// <summary>
    /// Null when any selector of the list is not supported, which drops the whole rule.
    /// </summary>
    private Selector[] ReadSelectorList(int from, int to)
    {
        ArrayList<Selector> list = new ArrayList<Selector>();
        int start = from;
        // The loop runs to to inclusive, so the last selector is read at i == to. i == to is
        // tested first, so the token at to is never read.
        for (int i = from; i <= to; i++)
        {
            if (i == to || (tokens.Get(i).type == CssToken.Type.COMMA))
            {
                Selector s = ReadComplexSelector(start, i);
                if (s == null)
                {
                    return null;
                }
                list.Add(s);
                start = i + 1;
            }
            else if (Opens(tokens.Get(i).type))
            {
                // Brackets and functions are skipped whole, so the comma in :not(a, b) does not
                // split the list.
                i = CloseOf(i, to);
            }
        }
        return list.ToArray(new Selector[list.Size()]);
    }

    private Selector ReadComplexSelector(int from, int to)
    {
        Selector result = null;
        char combinator = ' ';
        int i = from;
        while (i < to)
        {
            CssToken t = tokens.Get(i);
            if (t.type == CssToken.Type.WHITESPACE)
            {
                i++;
                continue;
            }
            if (t.IsDelim('>') || t.IsDelim('+') || t.IsDelim('~'))
            {
                // Rejects a combinator with nothing before it, or one that directly follows
                // another.
                if (result == null || combinator != ' ')
                {
                    return null;
                }
                combinator = JString.CharAt(t.value, 0);
                i++;
                continue;
            }
            ArrayList<Selector> parts = new ArrayList<Selector>();
            i = ReadCompound(i, to, parts);
            if (i < 0 || parts.IsEmpty())
            {
                return null;
            }
            Selector compound = parts.Size() == 1 ? parts.Get(0) : new AndSelector(parts.ToArray(new Selector[parts.Size()]));
            if (result == null)
            {
                result = compound;
            }
            else if (combinator == '+')
            {
                result = new SiblingSelector(result, compound);
            }
            else if (combinator == '~')
            {
                // A general sibling is not supported.
                return null;
            }
            else
            {
                // '>' makes a child step; plain whitespace makes a descendant step.
                result = new DescendantSelector(result, compound, combinator == '>');
            }
            combinator = ' ';
        }
        // A combinator with no compound after it, as in "a >", rejects the selector.
        return combinator == ' ' ? result : null;
    }

    /// <summary>
    /// Reads the simple selectors of one compound selector; returns the index after it, or -1
    /// when it is not supported.
    /// </summary>
    private int ReadCompound(int i, int to, ArrayList<Selector> parts)
    {
        while (i < to)
        {
            CssToken t = tokens.Get(i);
            if (t.type == CssToken.Type.IDENT || t.IsDelim('*'))
            {
                string prefix = null;
                string name = t.value;
                // "svg|rect" takes svg as the prefix. The '|' must be followed by an ident or '*'.
                if (i + 2 < to && tokens.Get(i + 1).IsDelim('|') && (tokens.Get(i + 2).type == CssToken.Type.IDENT || tokens.Get(i + 2).IsDelim('*')))
                {
                    prefix = name;
                    name = tokens.Get(i + 2).value;
                    i += 2;
                }
                // "*" gives any element, and a prefix given with it is not kept.
                parts.Add(JString.Equals("*", name) ? new AnyElementSelector() : new NamedElementSelector(prefix, null, name));
                i++;
            }
            else if (t.type == CssToken.Type.HASH)
            {
                parts.Add(new AttributeSelector("id", '=', t.value, 65536));
                i++;
            }
            else if (t.IsDelim('.') && i + 1 < to && tokens.Get(i + 1).type == CssToken.Type.IDENT)
            {
                // The class is matched as one word of the class attribute, like [class~=name].
                parts.Add(new AttributeSelector("class", '~', tokens.Get(i + 1).value, 256));
                i += 2;
            }
            else if (t.type == CssToken.Type.LBRACKET)
            {
                int close = CloseOf(i, to);
                Selector s = ReadAttribute(i + 1, close);
                if (s == null)
                {
                    return -1;
                }
                parts.Add(s);
                i = close + 1;
            }
            else if (t.type == CssToken.Type.COLON)
            {
                i = ReadPseudo(i + 1, to, parts);
                if (i < 0)
                {
                    return -1;
                }
            }
            else if (t.type == CssToken.Type.WHITESPACE || t.IsDelim('>') || t.IsDelim('+') || t.IsDelim('~'))
            {
                // Whitespace and combinators end the compound and are left to ReadComplexSelector.
                return i;
            }
            else
            {
                return -1;
            }
        }
        return i;
    }

    private Selector ReadAttribute(int from, int to)
    {
        ArrayList<CssToken> inside = new ArrayList<CssToken>();
        for (int i = from; i < to; i++)
        {
            if (tokens.Get(i).type != CssToken.Type.WHITESPACE)
            {
                inside.Add(tokens.Get(i));
            }
        }
        if (inside.IsEmpty() || inside.Get(0).type != CssToken.Type.IDENT)
        {
            return null;
        }
        string attr = JString.ToLowerCase(inside.Get(0).value, Locale.ROOT);
        if (inside.Size() == 1)
        {
            // [attr] alone is a presence test, with no operator and no value.
            return new AttributeSelector(attr, '\0', null, 256);
        }
        int k = 1;
        char op = '=';
        // An operator written before the '=' is taken from it: [lang|=en] gives '|'.
        if (inside.Get(k).type == CssToken.Type.DELIM && !inside.Get(k).IsDelim('='))
        {
            op = JString.CharAt(inside.Get(k).value, 0);
            k++;
        }
        // The operator must be one of = ~ | ^ $ *, and a value must follow the '='.
        if (k + 1 >= inside.Size() || !inside.Get(k).IsDelim('=') || "=~|^$*".IndexOf(op) < 0)
        {
            return null;
        }
        CssToken value = inside.Get(k + 1);
        if (value.type != CssToken.Type.IDENT && value.type != CssToken.Type.STRING)
        {
            return null;
        }
        // The attribute name is lowercased; the value keeps its case.
        return new AttributeSelector(attr, op, value.value, 256);
    }

    /// <summary>
    /// Reads what follows a colon: a pseudo-class, a functional pseudo-class or, after a second
    /// colon or for the four CSS2 names, a pseudo-element.
    /// </summary>
    private int ReadPseudo(int i, int to, ArrayList<Selector> parts)
    {
        bool element = false;
        if (i < to && tokens.Get(i).type == CssToken.Type.COLON)
        {
            element = true;
            i++;
        }
        if (i >= to)
        {
            return -1;
        }
        CssToken t = tokens.Get(i);
        string name = JString.ToLowerCase(t.value, Locale.ROOT);
        if (t.type == CssToken.Type.IDENT)
        {
            // With a single colon, these four names are still pseudo-elements, as CSS2 wrote them.
            if (element || JString.Equals("before", name) || JString.Equals("after", name) || JString.Equals("first-line", name) || JString.Equals("first-letter", name))
            {
                parts.Add(new PseudoElementSelector(name));
            }
            else
            {
                parts.Add(new PseudoClassSelector(name, null));
            }
            return i + 1;
        }
        // A functional pseudo-element, such as ::foo(x), is rejected.
        if (t.type == CssToken.Type.FUNCTION && !element)
        {
            int close = CloseOf(i, to);
            if (JString.StartsWith(name, "nth-"))
            {
                parts.Add(new PseudoClassSelector(name, ReadNth(i + 1, close)));
            }
            else
            {
                // Other functions take a selector list, as :not(a, b) does. One unsupported
                // selector there rejects the whole compound.
                Selector[] args = ReadSelectorList(i + 1, close);
                if (args == null)
                {
                    return -1;
                }
                parts.Add(new PseudoClassFunctionSelector(name, args));
            }
            return close + 1;
        }
        return -1;
    }

    /// <summary>
    /// Reads an+b (or odd, even) into step and offset; null when it does not parse.
    /// </summary>
    private int?[] ReadNth(int from, int to)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = from; i < to; i++)
        {
            CssToken t = tokens.Get(i);
            if (t.type == CssToken.Type.NUMBER && t.number >= 0 && sb.Length() > 0 && sb.CharAt(sb.Length() - 1) != '+' && sb.CharAt(sb.Length() - 1) != '-')
            {
                // The sign of "+1" in "2n+1" is not kept by the tokenizer.
                sb.Append('+');
            }
            if (t.type != CssToken.Type.WHITESPACE)
            {
                sb.Append(TokenText(t));
            }
        }
        string s = JString.ToLowerCase(sb.ToString(), Locale.ROOT);
        try
        {
            if (JString.Equals("odd", s))
            {
                return new int?[] { 2, 1 };
            }
            if (JString.Equals("even", s))
            {
                return new int?[] { 2, 0 };
            }
            // "2n+1" gives 2, 1; "-n+3" gives -1, 3; "n" gives 1, 0; "5" gives 0, 5.
            int n = JString.IndexOf(s, 'n');
            if (n < 0)
            {
                return new int?[] { 0, ParseSigned(s) };
            }
            string a = JString.Substring(s, 0, n);
            string b = JString.Substring(s, n + 1);
            int step = JString.Length(a) == 0 || JString.Equals("+", a) ? 1 : JString.Equals("-", a) ? -1 : ParseSigned(a);
            return new int?[] { step, JString.Length(b) == 0 ? 0 : ParseSigned(b) };
        }
        catch (NumberFormatException)
        {
            return null;
        }
    }

    private static int ParseSigned(string s)
    {
        // "+1" is read as 1, and "-1" keeps its sign.
        return JInteger.ParseInt(JString.StartsWith(s, "+") ? JString.Substring(s, 1) : s);
    }

    // ===== Tokens =====

    private static bool Opens(CssToken.Type? type)
    {
        // A function token opens a group that its RPAREN closes.
        return type == CssToken.Type.LBRACE || type == CssToken.Type.LPAREN || type == CssToken.Type.LBRACKET || type == CssToken.Type.FUNCTION;
    }

    private static bool Closes(CssToken.Type? type)
    {
        return type == CssToken.Type.RBRACE || type == CssToken.Type.RPAREN || type == CssToken.Type.RBRACKET;
    }

    /// <summary>
    /// Moves to the '{', ';' or end of input that ends a prelude at depth 0 and returns its index.
    /// </summary>
    private int SkipPrelude()
    {
        while (true)
        {
            CssToken.Type? type = tokens.Get(pos).type;
            if (type == CssToken.Type.EOF || type == CssToken.Type.LBRACE || type == CssToken.Type.SEMICOLON)
            {
                return pos;
            }
            // A '}' ends the prelude but is not consumed, so the enclosing block can still close
            // on it.
            if (type == CssToken.Type.RBRACE)
            {
                return pos;
            }
            if (Opens(type))
            {
                // Groups are skipped whole, so a ';' or '{' inside brackets or a function does not
                // end the prelude.
                pos = CloseOf(pos, tokens.Size() - 1);
            }
            pos++;
        }
    }

    /// <summary>
    /// From just after a '{', moves past its '}' and returns the index of that '}' (or of the end
    /// of input).
    /// </summary>
    private int SkipBlock()
    {
        // pos - 1 is the '{' just consumed.
        int close = CloseOf(pos - 1, tokens.Size() - 1);
        // An unclosed block leaves pos on the last token, the EOF, instead of moving past it.
        pos = close < tokens.Size() - 1 ? close + 1 : close;
        return close;
    }

    private int CloseOf(int open, int to)
    {
        return CloseOf(open, to, tokens);
    }

    /// <summary>
    /// The index of the token that closes the bracket, parenthesis, brace or function at open, or
    /// to when it is not closed before.
    /// </summary>
    private static int CloseOf(int open, int to, List<CssToken> toks)
    {
        // Kinds are not matched: any closer balances any opener, so "(]" counts as closed.
        int depth = 0;
        for (int i = open; i < to; i++)
        {
            CssToken.Type? type = toks.Get(i).type;
            if (Opens(type))
            {
                depth++;
            }
            else if (Closes(type))
            {
                depth--;
                if (depth == 0)
                {
                    return i;
                }
            }
        }
        return to;
    }

    private string FirstString(int from, int to)
    {
        return FirstString(from, to, tokens);
    }

    private static string FirstString(int from, int to, List<CssToken> toks)
    {
        for (int i = from; i < to; i++)
        {
            CssToken t = toks.Get(i);
            if (t.type == CssToken.Type.STRING || t.type == CssToken.Type.URL || t.type == CssToken.Type.IDENT)
            {
                return t.value;
            }
        }
        return "";
    }

    private string Text(int from, int to)
    {
        return Text(tokens, from, to);
    }

    private static string Text(List<CssToken> toks, int from, int to)
    {
        StringBuilder sb = new StringBuilder();
        // A range past the end of the list is cut at its end.
        for (int i = from; i < to && i < toks.Size(); i++)
        {
            sb.Append(TokenText(toks.Get(i)));
        }
        return sb.ToString();
    }

    /// <summary>
    /// The token written back as CSS text.
    /// </summary>
    private static string TokenText(CssToken t)
    {
        switch (t.type)
        {
            case CssToken.Type.FUNCTION:
                return t.value + "(";
            case CssToken.Type.AT_KEYWORD:
                return "@" + t.value;
            case CssToken.Type.HASH:
                return "#" + t.value;
            case CssToken.Type.STRING:
                // The value is put in double quotes as it is, without escaping.
                return "\"" + t.value + "\"";
            case CssToken.Type.URL:
                return "url(" + t.value + ")";
            case CssToken.Type.NUMBER:
                return NumberText(t);
            case CssToken.Type.PERCENTAGE:
                return NumberText(t) + "%";
            case CssToken.Type.DIMENSION:
                return NumberText(t) + t.value;
            case CssToken.Type.EOF:
                return "";
            case CssToken.Type.COLON:
                return ":";
            case CssToken.Type.SEMICOLON:
                return ";";
            case CssToken.Type.COMMA:
                return ",";
            case CssToken.Type.LBRACKET:
                return "[";
            case CssToken.Type.RBRACKET:
                return "]";
            case CssToken.Type.LPAREN:
                return "(";
            case CssToken.Type.RPAREN:
                return ")";
            case CssToken.Type.LBRACE:
                return "{";
            case CssToken.Type.RBRACE:
                return "}";
        }
        // Idents, delimiters and whitespace are written as their value.
        return t.value;
    }

    private static string NumberText(CssToken t)
    {
        return t.number.ToString("R", CultureInfo.InvariantCulture);
    }

    private void Error(string message)
    {
        errors.Add(new CSSParsingError(message));
    }
}

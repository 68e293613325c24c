/*
 * Turns CSS selector text, or a run of tokens, into chains of Selector objects. Parse tokenizes
 * the text and starts at token 0. ParseSelectorList reads comma-separated complex selectors, each
 * built by ParseComplexSelector from compounds that ParseCompound reads; ParseCompound hands
 * brackets to ParseAttributeTest and functional pseudo-classes to ParsePseudoArgument. All of
 * these readers share the token list, the cursor pos and the failed flag, and they move forward
 * only through Peek and Advance. Each finished chain is given a packed specificity by Specificity.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css
{
public class SelectorParser
{
    /// <summary>
    /// Sentinel returned by Peek once pos passes the last token, so every loop can test token types
    /// without a bounds check and stops on EOF.
    /// </summary>
    private static readonly CssToken EofToken = new CssToken(CssToken.Type.EOF, baa.bgq.M());

    private readonly RallaLix.Java.Util.List<CssToken> tokens;

    /// <summary>
    /// Cursor into tokens; it only moves forward, through Advance.
    /// </summary>
    private int pos = 0;

    /// <summary>
    /// Set when a class dot has no name or when tokens remain after the list; once set on an
    /// instance, ParseSelectorList returns an empty list.
    /// </summary>
    private bool failed = false;

    /// <summary>
    /// start lets a caller parse a selector that begins partway through a token stream; Position
    /// then reports where parsing stopped.
    /// </summary>
    public SelectorParser(RallaLix.Java.Util.List<CssToken> tokens, int start)
    {
this.tokens = tokens;
pos = start;
    }

    public static RallaLix.Java.Util.List<Selector> Parse(string text)
    {
CssTokenizer tokenizer = new CssTokenizer(text);
return new SelectorParser(tokenizer.Tokenize(), 0).ParseSelectorList();
    }

    public virtual int Position()
    {
return pos;
    }

    private CssToken Peek()
    {
if (pos >= ((RallaLix.Java.Util.Collection<CssToken>)tokens).Size())
{
return EofToken;
}

return (CssToken)tokens.Get(pos);
    }

    private void Advance()
    {
pos++;
    }

    private void SkipWhitespace()
    {
while (this.Peek().type.GetValueOrDefault() == CssToken.Type.WHITESPACE)
{
Advance();
}
    }

    /// <summary>
    /// Tokens that end a selector list inside a style sheet: EOF, the opening brace of a
    /// declaration block, a semicolon or a closing brace. Callers handle commas separately.
    /// </summary>
    private bool AtSelectorEnd()
    {
CssToken t = this.Peek();
return t.type.GetValueOrDefault() == CssToken.Type.EOF || t.type.GetValueOrDefault() == CssToken.Type.LBRACE || t.type.GetValueOrDefault() == CssToken.Type.SEMICOLON || t.type.GetValueOrDefault() == CssToken.Type.RBRACE;
    }

    /// <summary>
    /// Empty items make ParseComplexSelector return null and are dropped, so "a,,b" yields two
    /// selectors. A leftover token before a selector end, or a failed flag raised deeper down,
    /// discards the whole list and returns an empty one.
    /// </summary>
    public virtual RallaLix.Java.Util.List<Selector> ParseSelectorList()
    {
RallaLix.Java.Util.List<Selector> sels = new RallaLix.Java.Util.ArrayList<Selector>();
while (true)
{
SkipWhitespace();
if (AtSelectorEnd())
{
break;
}

Selector sel = ParseComplexSelector();
if (sel != null)
{
((RallaLix.Java.Util.Collection<Selector>)sels).Add(sel);
}

SkipWhitespace();
if (this.Peek().type.GetValueOrDefault() != CssToken.Type.COMMA)
{
break;
}

Advance();
}

if (!AtSelectorEnd())
{
// garbage, bail out
failed = true;
}

// failed may also have been set inside ParseCompound, so partly built selectors are discarded too.
if (failed)
{
return new RallaLix.Java.Util.ArrayList<Selector>(0);
}

return sels;
    }

    /// <summary>
    /// Builds the chain from left to right. Each new compound becomes the head and points back
    /// through next to the compound on its left, so the returned Selector is the rightmost
    /// compound. For "ul &gt; li", li is returned with combinator CHILD and next pointing at ul.
    /// The combinator stored on a compound is the one that preceded it; the leftmost compound gets
    /// none assigned.
    /// </summary>
    private Selector ParseComplexSelector()
    {
Selector first = null;
Selector.Combinator? comb = Selector.Combinator.NONE;
Selector prevForPseudoProp = null;
while (true)
{
SkipLeadingWhitespace();
if (AtSelectorEnd() || this.Peek().type.GetValueOrDefault() == CssToken.Type.COMMA)
{
break;
}

Selector cur = new Selector();
cur.key = new Selector.Compound();
string pseudoProp = this.ParseCompound(cur.key);
if (pseudoProp != null)
{
cur.pseudoElement = pseudoProp;
}

if (prevForPseudoProp != null)
{
cur.combinator = comb;
cur.next = prevForPseudoProp;
// A right-hand compound without its own pseudo-element inherits the one from its left, so the head
// carries any pseudo-element found anywhere in the chain.
if (cur.pseudoElement == null)
{
cur.pseudoElement = prevForPseudoProp.pseudoElement;
}
}

prevForPseudoProp = cur;
first = cur;
// Whitespace alone counts as a descendant combinator only when another compound follows it;
// whitespace before an explicit >, + or ~ is simply absorbed.
bool hadWs = false;
while (this.Peek().type.GetValueOrDefault() == CssToken.Type.WHITESPACE)
{
hadWs = true;
Advance();
}

CssToken next = this.Peek();
if (next.IsDelim('>'))
{
Advance();
comb = Selector.Combinator.CHILD;
}
else
{
if (next.IsDelim('+'))
{
Advance();
comb = Selector.Combinator.ADJACENT;
}
else
{
if (next.IsDelim('~'))
{
Advance();
comb = Selector.Combinator.SIBLING;
}
else
{
if (hadWs && !AtSelectorEnd() && this.Peek().type.GetValueOrDefault() != CssToken.Type.COMMA)
{
comb = Selector.Combinator.DESCENDANT;
}
else
{
// Any other token ends the chain without being consumed; ParseSelectorList decides whether it is a
// valid end.
break;
}
}
}
}
}

if (first != null)
{
// Specificity walks the whole chain from the head, so it must run after the last link is added.
first.specificity = Specificity(first);
}

return first;
    }

    private void SkipLeadingWhitespace()
    {
while (this.Peek().type.GetValueOrDefault() == CssToken.Type.WHITESPACE)
{
Advance();
}
    }

    /// <summary>
    /// Fills c from consecutive simple selectors and returns the last pseudo-element name seen, or
    /// null. elementMatched lets a tag name or * be taken only as the first item; after that, an
    /// IDENT ends the compound. The loop stops at the first token it does not recognise and leaves
    /// that token unconsumed.
    /// </summary>
    private string ParseCompound(Selector.Compound c)
    {
string pseudoProp = null;
bool elementMatched = false;
while (true)
{
CssToken t = this.Peek();
CssToken.Type? tokenType = t.type;
CssToken.Type identType = CssToken.Type.IDENT;
if (tokenType.GetValueOrDefault() == identType && tokenType.HasValue && !elementMatched)
{
// Tag names are lower-cased with an English locale so the result does not depend on the system
// locale, then canonicalised.
c.tag = RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlTags.CanonicalTagName(RallaLix.Java.Lang.JString.ToLowerCase(t.value, RallaLix.Java.Util.Locale.ENGLISH));
Advance();
elementMatched = true;
}
else
{
if (t.IsDelim('*') && !elementMatched)
{
c.tag = baa.bgq.YH();
Advance();
elementMatched = true;
}
else
{
// After a bar delimiter, a following IDENT or * supplies the tag and replaces any tag read before
// it; any other token leaves the tag unchanged.
if (t.IsDelim('|'))
{
Advance();
CssToken t2 = this.Peek();
tokenType = t2.type;
identType = CssToken.Type.IDENT;
if (tokenType.GetValueOrDefault() == identType && tokenType.HasValue)
{
c.tag = RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlTags.CanonicalTagName(RallaLix.Java.Lang.JString.ToLowerCase(t2.value, RallaLix.Java.Util.Locale.ENGLISH));
Advance();
}
else
{
if (t2.IsDelim('*'))
{
c.tag = baa.bgq.YH();
Advance();
}
}

elementMatched = true;
}
else
{
if (t.type.GetValueOrDefault() == CssToken.Type.HASH)
{
c.id = t.value;
Advance();
elementMatched = true;
}
else
{
if (t.IsDelim('.'))
{
Advance();
tokenType = this.Peek().type;
identType = CssToken.Type.IDENT;
if (tokenType.GetValueOrDefault() == identType && tokenType.HasValue)
{
((RallaLix.Java.Util.Collection<string>)c.classes).Add(this.Peek().value);
Advance();
}
else
{
// A dot not followed by a name marks the whole parse as failed.
failed = true;
}

elementMatched = true;
}
else
{
if (t.type.GetValueOrDefault() == CssToken.Type.LBRACKET)
{
Advance();
// The opening bracket is already consumed. ParseAttributeTest consumes through the closing bracket
// and may return null for a bad name.
Selector.AttributeTest attr = ParseAttributeTest();
if (attr != null)
{
((RallaLix.Java.Util.Collection<Selector.AttributeTest>)c.attributes).Add(attr);
}

elementMatched = true;
}
else
{
if (t.type.GetValueOrDefault() == CssToken.Type.COLON)
{
Advance();
// doubleCol forces the following name to be treated as a pseudo-element.
bool doubleCol = false;
if (this.Peek().type.GetValueOrDefault() == CssToken.Type.COLON)
{
doubleCol = true;
Advance();
}

CssToken pt = this.Peek();
string name;
// A FUNCTION token already includes the opening parenthesis, so ParsePseudoArgument starts inside
// it.
if (pt.type.GetValueOrDefault() == CssToken.Type.FUNCTION)
{
name = RallaLix.Java.Lang.JString.ToLowerCase(pt.value, RallaLix.Java.Util.Locale.ENGLISH);
Advance();
Selector.PseudoClass pc = new Selector.PseudoClass(name);
this.ParsePseudoArgument(pc);
((RallaLix.Java.Util.Collection<Selector.PseudoClass>)c.pseudoClasses).Add(pc);
}
else
{
tokenType = pt.type;
identType = CssToken.Type.IDENT;
if (!(tokenType.GetValueOrDefault() == identType && tokenType.HasValue))
{
// A colon followed by neither a name nor a function ends the compound, with the colon or colons
// already consumed.
break;
}

name = RallaLix.Java.Lang.JString.ToLowerCase(pt.value, RallaLix.Java.Util.Locale.ENGLISH);
Advance();
// Names in the fixed list of IsPseudoElementName are treated as pseudo-elements even after a
// single colon.
if (doubleCol || IsPseudoElementName(name))
{
pseudoProp = name;
}
else
{
((RallaLix.Java.Util.Collection<Selector.PseudoClass>)c.pseudoClasses).Add(new Selector.PseudoClass(name));
}
}

elementMatched = true;
}
else
{
break;
}
}
}
}
}
}
}
        }

return pseudoProp;
    }

    private static bool IsPseudoElementName(string name)
    {
return RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aMC()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aME()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aTy()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aTZ()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aTz()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.alV()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.atA()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.ata());
    }

    /// <summary>
    /// Six fixed names take a comma-separated list of selectors, stored in argument. Every other
    /// function has its raw argument text rebuilt into stringArgument, and that text is also passed
    /// to ParseNth to fill a and b, which become 0 and 0 when it does not parse.
    /// </summary>
    private void ParsePseudoArgument(Selector.PseudoClass pc)
    {
string name = pc.name;
if (RallaLix.Java.Lang.JString.Equals(name, baa.bgq.Fh()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.anr()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aTG()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aTh()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aTg()) || RallaLix.Java.Lang.JString.Equals(name, baa.bgq.aTH())) {
    RallaLix.Java.Util.List<Selector> list = new RallaLix.Java.Util.ArrayList<Selector>();
    while (true)
    {
    SkipWhitespace();
    if (this.Peek().type.GetValueOrDefault() == CssToken.Type.RPAREN || this.Peek().type.GetValueOrDefault() == CssToken.Type.EOF)
    {
    break;
    }
    Selector inner = ParseNestedSelector();
    // Empty entries between commas are dropped.
    if (inner != null) {
        ((RallaLix.Java.Util.Collection<Selector>)list).Add(inner);
    }
    SkipWhitespace();
    if (this.Peek().type.GetValueOrDefault() != CssToken.Type.COMMA) {
        break;
    }
    Advance();
    }
    // The closing parenthesis is consumed only when present; at EOF the list ends as read.
    if (this.Peek().type.GetValueOrDefault() == CssToken.Type.RPAREN)
    {
    Advance();
    }
    pc.argument = list;
} else {
    RallaLix.Java.Lang.StringBuilder sb = new RallaLix.Java.Lang.StringBuilder();
    // depth starts at 1 for the parenthesis already opened by the FUNCTION token. Nested
    // parentheses are copied into the text, and only the matching closer, which is consumed but
    // not appended, ends the loop. For example, tokens 2 ( x ) ) take depth to 2, back to 1, then
    // to 0 at the last one.
    int depth = 1;
    while (this.Peek().type.GetValueOrDefault() != CssToken.Type.EOF)
    {
        CssToken ct = this.Peek();
        if (ct.type.GetValueOrDefault() == CssToken.Type.LPAREN) {
            depth++;
        } else if (ct.type.GetValueOrDefault() == CssToken.Type.RPAREN) {
            depth--;
            if (depth == 0) {
                Advance();
                break;
            }
        }
        sb.Append(TokenText(ct));
        Advance();
    }
    pc.stringArgument = RallaLix.Java.Lang.JString.Trim(sb.ToString());
    int[] ab = ParseNth(pc.stringArgument);
    pc.a = ab[0];
    pc.b = ab[1];
}
    }

    /// <summary>
    /// Builds chains the same way as ParseComplexSelector, but ends at a closing parenthesis, comma
    /// or EOF instead of a style-sheet boundary. Each compound keeps only its own pseudo-element
    /// rather than inheriting one.
    /// </summary>
    private Selector ParseNestedSelector()
    {
Selector first = null;
Selector prev = null;
Selector.Combinator? comb = Selector.Combinator.NONE;
while (true)
{
SkipWhitespace();
CssToken t = this.Peek();
if (t.type.GetValueOrDefault() == CssToken.Type.RPAREN || t.type.GetValueOrDefault() == CssToken.Type.COMMA || t.type.GetValueOrDefault() == CssToken.Type.EOF)
{
break;
}

Selector cur = new Selector();
cur.key = new Selector.Compound();
string pseudoProp = this.ParseCompound(cur.key);
cur.pseudoElement = pseudoProp;
if (prev != null)
{
cur.combinator = comb;
cur.next = prev;
}

prev = cur;
first = cur;
bool hadWs = false;
while (this.Peek().type.GetValueOrDefault() == CssToken.Type.WHITESPACE)
{
hadWs = true;
Advance();
}

CssToken next = this.Peek();
if (next.IsDelim('>'))
{
Advance();
comb = Selector.Combinator.CHILD;
}
else
{
if (next.IsDelim('+'))
{
Advance();
comb = Selector.Combinator.ADJACENT;
}
else
{
if (next.IsDelim('~'))
{
Advance();
comb = Selector.Combinator.SIBLING;
}
else
{
if (hadWs && this.Peek().type.GetValueOrDefault() != CssToken.Type.RPAREN && this.Peek().type.GetValueOrDefault() != CssToken.Type.COMMA && this.Peek().type.GetValueOrDefault() != CssToken.Type.EOF)
{
comb = Selector.Combinator.DESCENDANT;
}
else
{
break;
}
}
}
}
}

if (first != null)
{
first.specificity = Specificity(first);
}

return first;
    }

    /// <summary>
    /// Converts a token back to text for a functional pseudo-class argument. Numbers go through
    /// CssValue.Trim, strings are wrapped in a fixed delimiter on each side, and unlisted types
    /// fall back to the token's value.
    /// </summary>
    private static string TokenText(CssToken t)
    {
CssToken.Type? tokenType = t.type;
if (tokenType.HasValue)
{
switch (tokenType.GetValueOrDefault())
{
case CssToken.Type.IDENT:
case CssToken.Type.URL:
{
return t.value;
}
case CssToken.Type.STRING:
{
return baa.bgq.Ci() + t.value + baa.bgq.Ci();
}
case CssToken.Type.NUMBER:
{
return CssValue.Trim(t.number);
}
case CssToken.Type.PERCENTAGE:
{
return CssValue.Trim(t.number) + baa.bgq.Bp();
}
case CssToken.Type.DIMENSION:
{
return CssValue.Trim(t.number) + t.value;
}
case CssToken.Type.FUNCTION:
{
return t.value + baa.bgq.jA();
}
case CssToken.Type.WHITESPACE:
{
return baa.bgq.ba();
}
case CssToken.Type.HASH:
{
return baa.bgq.ev() + t.value;
}
case CssToken.Type.COLON:
{
return baa.bgq.dA();
}
case CssToken.Type.COMMA:
{
return baa.bgq.Cn();
}
case CssToken.Type.LPAREN:
{
return baa.bgq.jA();
}
case CssToken.Type.RPAREN:
{
return baa.bgq.eq();
}
}
}

return t.value;
    }

    /// <summary>
    /// Returns {a, b} for an an+b style argument. After a fixed replacement and lower-casing, two
    /// fixed keywords map directly to {2, 1} and {2, 0}. Without an n, the whole string is b, so 4
    /// gives {0, 4}. With an n, the text before it gives a: empty or one fixed string gives 1,
    /// another fixed string gives -1, and 3n gives {3, 0}. The text after the n gives b, after
    /// dropping one fixed leading prefix.
    /// </summary>
    public static int[] ParseNth(string s)
    {
if (s == null) {
    return new int[] { 0, 0 };
}
string n = RallaLix.Java.Lang.JString.ToLowerCase(RallaLix.Java.Lang.JString.Replace(s, baa.bgq.ba(), baa.bgq.M()), RallaLix.Java.Util.Locale.ENGLISH);
if (RallaLix.Java.Lang.JString.Equals(n, baa.bgq.ew())) {
    return new int[] { 2, 1 };
}
if (RallaLix.Java.Lang.JString.Equals(n, baa.bgq.eX())) {
    return new int[] { 2, 0 };
}
int nIdx = RallaLix.Java.Lang.JString.IndexOf(n, 'n');
try {
    if (nIdx < 0) {
        return new int[] { 0, RallaLix.Java.Lang.JInteger.ParseInt(n) };
    }
    string aPart = RallaLix.Java.Lang.JString.Substring(n, 0, nIdx);
    string bPart = RallaLix.Java.Lang.JString.Substring(n, nIdx + 1);
    int a;
    if (RallaLix.Java.Lang.JString.Length(aPart) == 0 || RallaLix.Java.Lang.JString.Equals(aPart, baa.bgq.eY()))
    {
    a = 1;
    }
    else if (RallaLix.Java.Lang.JString.Equals(aPart, baa.bgq.bX()))
    {
    a = -1;
    }
    else
    {
    a = RallaLix.Java.Lang.JInteger.ParseInt(aPart);
    }

    int b = 0;
    if (RallaLix.Java.Lang.JString.Length(bPart) > 0) {
        if (RallaLix.Java.Lang.JString.StartsWith(bPart, baa.bgq.eY())) {
            bPart = RallaLix.Java.Lang.JString.Substring(bPart, 1);
        }
        b = RallaLix.Java.Lang.JInteger.ParseInt(bPart);
    }
    return new int[] { a, b };
} catch (RallaLix.Java.Lang.NumberFormatException) {
    return new int[] { 0, 0 };
}
    }

    /// <summary>
    /// Called just after an opening bracket. Reads a name, an optional operator, an optional value
    /// and an optional case flag, then consumes up to and including the closing bracket. A name
    /// that is not an IDENT causes the whole bracket to be skipped and null to be returned.
    /// </summary>
    private Selector.AttributeTest ParseAttributeTest()
    {
SkipWhitespace();
CssToken name = this.Peek();
if (name.type.GetValueOrDefault() != CssToken.Type.IDENT)
{
SkipToAttributeEnd();
return null;
}

string lowerName = RallaLix.Java.Lang.JString.ToLowerCase(name.value, RallaLix.Java.Util.Locale.ENGLISH);
Advance();
SkipWhitespace();
Selector.AttributeTest.Op? op;
CssToken t = this.Peek();
if (t.IsDelim('='))
{
op = Selector.AttributeTest.Op.EQUALS;
Advance();
}
else
{
// Two-character operators arrive as a delimiter followed by =. The = is consumed if present, so a
// lone ~ still selects INCLUDES. The default branch covers *.
if (t.IsDelim('~') || t.IsDelim('|') || t.IsDelim('^') || t.IsDelim('$') || t.IsDelim('*'))
{
char c = RallaLix.Java.Lang.JString.CharAt(t.value, 0);
Advance();
if (this.Peek().IsDelim('='))
{
Advance();
}

switch (c)
{
case '~':
{
op = Selector.AttributeTest.Op.INCLUDES;
break;
}

case '|':
{
op = Selector.AttributeTest.Op.DASH_MATCH;
break;
}

case '^':
{
op = Selector.AttributeTest.Op.PREFIX;
break;
}

case '$':
{
op = Selector.AttributeTest.Op.SUFFIX;
break;
}

default:
{
op = Selector.AttributeTest.Op.SUBSTRING;
break;
}
}
}
else
{
if (t.type.GetValueOrDefault() == CssToken.Type.RBRACKET)
{
Advance();
// [name] returns EXISTS with a null value. A name followed by some other token keeps EXISTS but
// still reads a value, which defaults to a fixed string.
return new Selector.AttributeTest(lowerName, Selector.AttributeTest.Op.EXISTS, null, false);
}

op = Selector.AttributeTest.Op.EXISTS;
}
}

SkipWhitespace();
string value = baa.bgq.M();
CssToken vt = this.Peek();
if (vt.type.GetValueOrDefault() == CssToken.Type.STRING || vt.type.GetValueOrDefault() == CssToken.Type.IDENT)
{
value = vt.value;
Advance();
}
else
{
// Numbers are stored as their trimmed text so they compare as strings.
if (vt.type.GetValueOrDefault() == CssToken.Type.NUMBER)
{
value = CssValue.Trim(vt.number);
Advance();
}
}

SkipWhitespace();
bool ci = false;
// A trailing IDENT equal, ignoring case, to a fixed keyword sets the case-insensitive flag.
if (this.Peek().type.GetValueOrDefault() == CssToken.Type.IDENT && RallaLix.Java.Lang.JString.EqualsIgnoreCase(this.Peek().value, baa.bgq.UW()))
{
ci = true;
Advance();
SkipWhitespace();
}

if (this.Peek().type.GetValueOrDefault() == CssToken.Type.RBRACKET)
{
Advance();
}
else
{
// Unexpected tokens before the closer are skipped rather than failing the selector.
SkipToAttributeEnd();
}

return new Selector.AttributeTest(lowerName, op, value, ci);
    }

    /// <summary>
    /// Stops at EOF when no closing bracket exists.
    /// </summary>
    private void SkipToAttributeEnd()
    {
while (this.Peek().type.GetValueOrDefault() != CssToken.Type.EOF && this.Peek().type.GetValueOrDefault() != CssToken.Type.RBRACKET)
{
Advance();
}

if (this.Peek().type.GetValueOrDefault() == CssToken.Type.RBRACKET)
{
Advance();
}
    }

    /// <summary>
    /// Packs (a, b, c) as a*1000000 + b*1000 + c, summed over every compound in the chain. Ids add
    /// to a; classes, attribute tests and ordinary pseudo-classes add to b; a tag other than the
    /// value stored for * adds to c. For example, div#x.y gives 1001001.
    /// </summary>
    public static int Specificity(Selector s)
    {
int a = 0;
int b = 0;
int c = 0;
for (Selector cur = s; cur != null; cur = cur.next)
{
Selector.Compound k = cur.key;
if (k.id != null)
{
a++;
}

b += ((RallaLix.Java.Util.Collection<string>)k.classes).Size();
b += ((RallaLix.Java.Util.Collection<Selector.AttributeTest>)k.attributes).Size();
foreach (Selector.PseudoClass pc in k.pseudoClasses)
{
// These five selector-list pseudo-classes contribute the largest specificity among their inner
// selectors, unpacked back into a, b and c. The name tested in the else-if contributes nothing,
// and any other pseudo-class counts one toward b.
if (RallaLix.Java.Lang.JString.Equals(pc.name, baa.bgq.Fh()) || RallaLix.Java.Lang.JString.Equals(pc.name, baa.bgq.anr()) || RallaLix.Java.Lang.JString.Equals(pc.name, baa.bgq.aTg()) || RallaLix.Java.Lang.JString.Equals(pc.name, baa.bgq.aTH()) || RallaLix.Java.Lang.JString.Equals(pc.name, baa.bgq.aTh())) {
    int maxArg = 0;
    if (pc.argument != null) {
        foreach (Selector inner in pc.argument) {
            maxArg = RallaLix.Java.Lang.JMath.Max(maxArg, Specificity(inner));
        }
    }
    a += maxArg / 1000000;
    b += (maxArg / 1000) % 1000;
    c += maxArg % 1000;
} else if (!RallaLix.Java.Lang.JString.Equals(pc.name, baa.bgq.aTG())) {
    b++;
}
}

if (k.tag != null && !RallaLix.Java.Lang.JString.Equals(k.tag, baa.bgq.YH()))
{
c++;
}
}

// Only the head's pseudo-element is counted, and only once, since ParseComplexSelector copies it
// forward along the chain.
if (s != null && s.pseudoElement != null)
{
c++;
}

return (a * 1000000) + (b * 1000) + c;
    }
}
}

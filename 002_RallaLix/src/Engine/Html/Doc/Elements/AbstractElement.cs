/*
 * Base class for nodes of the HTML document tree. It links each element to its parent, its
 * document and its style, and answers layout questions by reading the style and caching the
 * answers. Font size, line height and font metrics are cached in fields filled on first use.
 * Inherited attribute lookups are cached in small parallel arrays tied to the static style
 * modification count, and many enumerated style queries are packed into the styleFlags bitmask.
 * Child-related members return empty results here, so the tree walks (children flow, placeholder
 * substitution, last-content search, dump) only do real work in subclasses that return children.
 * Style() re-binds the style to the current parent on every call, which is why the queries below
 * read the style through it and not through the field.
 */
namespace RallaLix.Engine.Html.Doc.Elements;

using System;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Util;
using Array = RallaLix.Java.Util.Arrays;
using JString = RallaLix.Java.Lang.JString;
using StringBuilder = System.Text.StringBuilder;

public partial class AbstractElement : Element, HtmlElement
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public const int LAYOUT_NORMAL = 0;

    public const int LAYOUT_PARENT_WIDTH_UNKNOWN = 1;

    public const int LAYOUT_FINALIZE_PARENT_UNKNOWN = 2;

    public const int LAYOUT_HEADER = 3;

    protected internal const short STATIC_POSITION = 0;

    protected internal const short ABSOLUTE_POSITION = 1;

    protected internal const short RELATIVE_POSITION = 2;

    protected internal const short FIXED_POSITION = 3;

    protected internal const short STICKY_POSITION = 4;

    protected internal const short HAS_NON_STATIC_CHILDREN = 5;

    protected internal const int VALUE_NOT_SET = -10000;
    public const string DEFAULT_ALIGN = "left";

    /// <summary>The content of elements that hold none.</summary>
    public static string NIRVANA => slots[0];

    /// <summary>
    /// One of the text pieces ToString puts in front of the tag; its value comes from the slots
    /// array.
    /// </summary>
    private static string NOPARSE_STR => slots[1];

    /// <summary>
    /// Text piece ToString writes between the tag and the style text when the style prints as
    /// non-empty.
    /// </summary>
    private static string NOPARSE_ATTR => slots[2];

    public const string DEFAULT_IMG_ALIGN = "bottom";

    /// <summary>Parent element of this element.</summary>
    private BranchElement parentElement;

    /// <summary>
    /// Keys of the inherited-attribute cache, in step with cachedAttributeValues; only the first
    /// cachedAttributeCount entries are valid.
    /// </summary>
    private string[] cachedAttributeKeys;

    /// <summary>
    /// Values found for the keys at the same index of cachedAttributeKeys; a cached value may
    /// itself be null.
    /// </summary>
    private object[] cachedAttributeValues;

    /// <summary>
    /// Number of live entries in the two cache arrays; it is reset to zero, not cleared, when the
    /// style mod count moves on.
    /// </summary>
    private int cachedAttributeCount;

    /// <summary>StyleModCount of our cached values.</summary>
    /// <remarks>
    /// StyleModCount of our cached values.
    /// Set to a negative number if this doesn't have valid cached values.
    /// </remarks>
    private long cachedModCount;

    /// <summary>Style of this element.</summary>
    protected internal Style style;

    /// <summary>Tag of this element.</summary>
    public HtmlTag tag;

    /// <summary>Document containing this element.</summary>
    /// <remarks>
    /// Document containing this element.
    /// Null for synthetic block elements.
    /// </remarks>
    private Document ownerDocument;

    /// <summary>Font metrics of current document and style of this element.</summary>
    /// <remarks>Font metrics of current document and style of this element.</remarks>
    protected internal CachedFontMetrics fontMetrics;

    /// <summary>
    /// Line-height length from the style, read once by GetLineHeightObj and then reused by
    /// GetLineHeight.
    /// </summary>
    protected internal Length lineHeightObj;

    /// <summary>
    /// Cached font size; any negative value means "not computed yet", and GetFontSize clamps the
    /// result to zero or more, so a computed size stays cached.
    /// </summary>
    protected internal float fontSize = -1f;

    /// <summary>
    /// Cached line height; GetLineHeight recomputes while this is zero or negative, so a line
    /// height that works out to exactly 0 is computed again on every call.
    /// </summary>
    protected internal float lineHeight = -1f;

    /// <summary>Bitmask caching results of style queries that might be costly when they are called.
    ///</summary>
    /// <remarks>
    /// Each query keeps its result in its own range of bits. All bits of a range being zero
    /// means that the query has not been answered yet.
    ///</remarks>
    protected internal int styleFlags = 0;

    public AbstractElement(BranchElement parent, Style style, HtmlTag tag, Document document)
        : base()
    {
        // A negative mod count cannot match the current style mod count, so the first inherited
        // lookup starts from an empty cache.
        cachedModCount = -1;
        parentElement = parent;
        this.tag = tag;
        this.style = style;
        ownerDocument = document;
        // The element joins its parent's children as soon as it is built, so callers must not add
        // it a second time.
        if (parent != null)
        {
            parent.AddChild(this);
        }
    }

    /// <returns>the context</returns>
    public virtual Context GetContext()
    {
        // Elements with no document, such as synthetic blocks, have no context and get null.
        if (ownerDocument != null)
        {
            return ownerDocument.GetContext();
        }
        return null;
    }

    /// <summary>Determines if this element is implicit.</summary>
    /// <returns>always <code>false</code> in this implementation.</returns>
    public virtual bool IsImplicit()
    {
        return false;
    }

    /// <summary>Returns display type from CSS.</summary>
    /// <returns>one of CSS-defined display type constants.</returns>
    /// <seealso cref="RallaLix.Engine.Css.CSSConstants">
    /// </seealso>
    public virtual CSSName GetDisplayType()
    {
        return this.Style().GetDisplayType();
    }

    /// <summary>Reads element concatenated content.</summary>
    /// <returns>this element's content as string.</returns>
    public virtual string GetContent()
    {
        return RallaLix.Engine.Html.Doc.Elements.AbstractElement.NIRVANA;
    }

    /// <returns>estimated number of symbols in all nested non-tag elements.</returns>
    public virtual int GetNestedContentLength()
    {
        return 0;
    }

    /// <returns>this element's document.</returns>
    public virtual Document GetDocument()
    {
        return ownerDocument;
    }

    /// <summary>Return parent element.</summary>
    /// <returns>parent element of this.</returns>
    public virtual BranchElement GetParent()
    {
        return parentElement;
    }

    /// <summary>
    /// Explicit interface members forward to the public virtual methods, so subclass overrides also
    /// apply to calls made through Element or HtmlElement.
    /// </summary>
    BranchElement Element.GetBlock()
    {
        return GetBlock();
    }

    HtmlElement HtmlElement.GetParent()
    {
        return GetParent();
    }

    HtmlElement HtmlElement.GetChildAt(int index)
    {
        return GetChildAt(index);
    }

    public virtual BlockElement GetBlock()
    {
        // A block element is its own block; any other element walks up through its parents until
        // it reaches the nearest block ancestor.
        if (this is BlockElement)
        {
            return (BlockElement) (object) this;
        }
        var block = GetParent();
        while (!(block is BlockElement))
        {
            block = block.GetParent();
        }
        return (BlockElement) (object) block;
    }

    public virtual void SetParent(BranchElement element)
    {
        // Style.Modified() is called before the link to the new parent is set; inherited attribute
        // lookups go through the parent's style, so a new parent can change their results.
        RallaLix.Engine.Html.Doc.Style.Modified();
        parentElement = element;
    }

    /// <returns>attribute with a given name from this element or inherited.</returns>
    public virtual object GetInheritedAttributeObject(string key)
    {
        // With no document or no context, the lookup goes straight to the parent's style and the
        // cache is neither read nor filled.
        if (ownerDocument == null || ownerDocument.GetContext() == null)
        {
            return GetParent().Style().GetAttributeObject(key);
        }
        var styleCount = RallaLix.Engine.Html.Doc.Style.ModCount();
        // The cache is valid only for the style mod count it was filled under; when the count
        // differs, every entry is dropped by setting the count to zero.
        if (cachedModCount != styleCount)
        {
            cachedAttributeCount = 0;
            cachedModCount = styleCount;
        }
        else
        {
            // Linear scan over the cached keys: the reference check catches interned key constants
            // cheaply, and Equals catches equal strings that are different objects.
            for (var i = 0; i < cachedAttributeCount; ++i)
            {
                var testKey = cachedAttributeKeys[i];
                if ((testKey == key || testKey.Equals(key)))
                {
                    return cachedAttributeValues[i];
                }
            }
        }
        var attrValue = GetParent().Style().GetAttributeObject(key);
        // The value is cached only if the mod count did not change during the parent lookup;
        // otherwise it may already be stale and is just returned.
        if ((RallaLix.Engine.Html.Doc.Style.ModCount() == styleCount))
        {
            // The arrays start with 4 slots and double when full, so the capacity grows 4, 8, 16
            // as the number of distinct keys rises.
            if (cachedAttributeKeys == null)
            {
                cachedAttributeKeys = new string[4];
                cachedAttributeValues = new object[4];
            }
            else if (cachedAttributeCount == cachedAttributeKeys.Length)
            {
                cachedAttributeKeys = Array.CopyOf(cachedAttributeKeys, cachedAttributeCount * 2);
                cachedAttributeValues = Array.CopyOf(cachedAttributeValues, cachedAttributeCount * 2);
            }
            cachedAttributeKeys[cachedAttributeCount] = key;
            cachedAttributeValues[cachedAttributeCount] = attrValue;
            ++cachedAttributeCount;
        }
        return attrValue;
    }

    /// <returns>preceding sibling element or null.</returns>
    public virtual Element PreviousSibling()
    {
        // Scans the parent's children from the front, remembering the last one seen; it returns
        // null for the first child, for an element with no parent, or for one its parent does not
        // list.
        var p = GetParent();
        if (p == null)
            return null;
        Element @out = null;
        var children = p.GetChildren();
        var num = children.Size();
        for (var i = 0; i < num; i++)
        {
            var e = children.Get(i);
            if (e == this)
                return @out;
            @out = e;
        }
        return null;
    }

    /// <returns>this element's style properties.</returns>
    public virtual Style Style()
    {
        // The owner is set on every call, so a style shared or moved between parents always
        // resolves inheritance against this element's current parent.
        style.SetOwner(parentElement);
        return style;
    }

    /// <param name="doc"> html document, ie DOM form of html source.</param>
    /// <returns> contents style.</returns>
    public virtual Style GetContentStyle(Document doc)
    {
        // Non-inline elements pass true to the clone; the clone is then handed to the document,
        // which returns the style instance it keeps for that content style.
        var contentStyle = style.CloneForContent(!(this is InlineElement));
        return doc.GetStyleInstance(contentStyle);
    }

    /// <summary>Returns font metrics specific for particular text.</summary>
    /// <remarks>
    /// Returns font metrics specific for particular text. If no specific
    /// font metrics could be obtained, returns default font metrics for this
    /// element style's attributes.
    /// </remarks>
    /// <param name="text">the text font metrics would be measured for.</param>
    /// <returns>compatible font metrics.</returns>
    public virtual CachedFontMetrics GetFontMetrics(string text)
    {
        var defaultMetrics = GetFontMetrics();
        // The default metrics are kept whenever they can render the text, or when there is nothing
        // to measure or no default, so a fallback font is only looked up for text the default font
        // cannot display.
        if (text == null || text.Length == 0 || defaultMetrics == null || defaultMetrics.CanDisplay(text))
        {
            return defaultMetrics;
        }
        var names = Style().GetAttributeValues(RallaLix.Engine.Html.Doc.Style.FONT_FAMILY);
        var fontStyle = Style().GetAttributeValue(RallaLix.Engine.Html.Doc.Style.FONT_STYLE, RallaLix.Engine.Html.Doc.Style.NORMAL);
        var fontWeight = FontCache.ParseFontWeight(Style().GetAttributeValue(RallaLix.Engine.Html.Doc.Style.FONT_WEIGHT, RallaLix.Engine.Html.Doc.Style.NORMAL));
        var fontFlags = 0;
        // Flag 1 marks bold, set only for weights above 500: a weight of 600 sets it, 500 does
        // not. Flag 2 marks italic or oblique.
        if (fontWeight > 500)
        {
            fontFlags |= 1;
        }
        if (fontStyle.Equals(RallaLix.Engine.Html.Doc.Style.ITALIC) || fontStyle.Equals(RallaLix.Engine.Html.Doc.Style.OBLIQUE))
        {
            fontFlags |= 2;
        }
        var fontSize = GetFontSize();
        try
        {
            // Fallback metrics depend on the text and are not stored in fontMetrics; a null result
            // or a forced termination returns the default metrics.
            var fm = ownerDocument.GetFontCache().GetFontMetrics(names, fontFlags, fontWeight, fontSize, text);
            return fm != null ? fm : defaultMetrics;
        }
        catch (ForcedTerminationException)
        {
            return defaultMetrics;
        }
    }

    /// <summary>Returns font metrics specific for this element style attributes.</summary>
    /// <returns>compatible font metrics.</returns>
    public virtual CachedFontMetrics GetFontMetrics()
    {
        // Metrics are computed once per element and cached; if the font cache throws
        // ForcedTerminationException the field stays null and the next call tries again.
        if (fontMetrics == null)
        {
            var names = Style().GetAttributeValues(RallaLix.Engine.Html.Doc.Style.FONT_FAMILY);
            var fontStyle = Style().GetAttributeValue(RallaLix.Engine.Html.Doc.Style.FONT_STYLE, RallaLix.Engine.Html.Doc.Style.NORMAL);
            var fontWeight = FontCache.ParseFontWeight(Style().GetAttributeValue(RallaLix.Engine.Html.Doc.Style.FONT_WEIGHT, RallaLix.Engine.Html.Doc.Style.NORMAL));
            var fontFlags = 0;
            if (fontWeight > 500)
            {
                fontFlags |= 1;
            }
            if (fontStyle.Equals(RallaLix.Engine.Html.Doc.Style.ITALIC) || fontStyle.Equals(RallaLix.Engine.Html.Doc.Style.OBLIQUE))
            {
                fontFlags |= 2;
            }
            var fontSize = GetFontSize();
            try
            {
                fontMetrics = ownerDocument.GetFontCache().GetFontMetrics(names, fontFlags, fontWeight, fontSize, null);
            }
            catch (ForcedTerminationException)
            {
            }
        }
        return fontMetrics;
    }

    public virtual float GetFontSize()
    {
        // Style sizes below zero are clamped to 0, and a stored 0 counts as computed because only
        // negative values trigger a new read.
        if (fontSize < 0f)
        {
            fontSize = System.Math.Max(0f, this.Style().GetFontSize());
        }
        return fontSize;
    }

    public virtual float GetRemBase()
    {
        return GetDocument().GetRemBase();
    }

    public virtual float GetLineHeight()
    {
        if (lineHeight <= 0f)
        {
            // These two calls fill lineHeightObj and fontSize, which the branches below read
            // directly from the fields.
            GetLineHeightObj();
            GetFontSize();
            // With no usable line-height value, the font's maximum ascent plus maximum descent is
            // used; without metrics it falls back to 1.2 times the font size.
            if (lineHeightObj == null || lineHeightObj == Length.UNDEFINED)
            {
                var fm = GetFontMetrics();
                if (fm == null || fm.GetFm() == null)
                {
                    lineHeight = GetFontSize() * 1.2f;
                }
                else
                {
                    var maxAscent = fm.GetFm().GetMaxAscent();
                    var maxDescent = fm.GetFm().GetMaxDescent();
                    lineHeight = maxAscent + maxDescent;
                }
            }
            else if (lineHeightObj == Length.NORMAL)
            {
                // A normal line height is 1.2 times the font size: a 10 point font gives 12.
                lineHeight = 1.2f * fontSize;
            }
            else if (lineHeightObj.IsPercent())
            {
                lineHeight = lineHeightObj.Value() * fontSize;
            }
            else if (lineHeightObj.IsRelative())
            {
                // A relative factor multiplies the font size: 1.5 with a 16 point font gives 24.
                lineHeight = lineHeightObj.Value() * fontSize;
            }
            else
            {
                // Any other length is resolved by the length itself, with 1 passed as the
                // reference value and this element as context.
                lineHeight = lineHeightObj.ComputeValue(1f, this);
            }
            // Negative results are clamped to 0, and a 0 result is recomputed on the next call.
            lineHeight = System.Math.Max(0f, lineHeight);
        }
        return lineHeight;
    }

    public virtual Length GetLineHeightObj()
    {
        if (lineHeightObj == null)
        {
            lineHeightObj = this.Style().GetLineHeightObj();
        }
        return lineHeightObj;
    }

    public virtual Length GetLogicalWidth()
    {
        return this.Style().GetLengthAttributeValue(RallaLix.Engine.Html.Doc.Style.WIDTH);
    }

    public virtual HtmlTag GetTag()
    {
        return tag;
    }

    /// <summary>Element name, for debugging purpoces.</summary>
    /// <returns>name.</returns>
    public virtual string GetName()
    {
        return tag.ToString();
    }

    /// <returns>children, null if the element has no children.</returns>
    public virtual List<Element> GetChildren()
    {
        return null;
    }

    /// <summary>Gets prev child by current child param.</summary>
    /// <param name="element">- current child element</param>
    /// <returns>prev child</returns>
    public virtual Element GetPrevChild(Element element)
    {
        return null;
    }

    public virtual void RemoveEmptyInlineChildElements()
    {
        // Children of the HEAD element are left untouched.
        if (GetTag() == HtmlConstants.HEAD)
        {
            return;
        }
        List<Element> children = GetChildren();
        if (children == null)
        {
            return;
        }
        // The loop runs from the last child to the first, so removing a child does not shift the
        // indices still to be visited.
        for (var index = children.Size() - 1; index >= 0; index--)
        {
            var child = children.Get(index);
            // Only inline children with no children of their own are removed; those with an id or
            // name attribute are kept, since they can still serve as link destinations.
            if (child is InlineElement && child.GetChildCount() < 1 && child.Style().GetHtmlAttribute(CssConstants.ID) == null && child.Style().GetHtmlAttribute(CssConstants.NAME) == null)
            {
                children.Remove(index);
            }
        }
    }

    public virtual List<Element> GetChildrenFlow(List<Element> flow, TargetRenderContext ctx)
    {
        // Callers may pass null to start a new flow list or pass a list to append to; the same
        // list is returned.
        if (flow == null)
        {
            flow = new ArrayList<Element>();
        }
        List<Element> children = GetChildren();
        if (children == null)
        {
            return flow;
        }
        foreach (var child in children)
        {
            // Every child is checked for href, name and id attributes, including inline children
            // that are flattened, so the render context learns all links and destinations in the
            // order they appear.
            CSSValue href = child.Style().GetAttribute(CssConstants.HREF);
            if (href != null && ctx != null)
            {
                ctx.RegisterLink(href.ToString());
            }
            CSSValue dest = child.Style().GetAttribute(CssConstants.NAME);
            if (dest != null && ctx != null)
            {
                ctx.RegisterDestination(dest.ToString());
            }
            CSSValue destId = child.Style().GetAttribute(CssConstants.ID);
            if (destId != null && ctx != null)
            {
                ctx.RegisterDestination(destId.ToString());
            }
            // Inline children that are not absolutely positioned are expanded in place, so their
            // own children join this flow; every other child, absolutely positioned inline ones
            // included, enters the flow as a single item.
            if (child is InlineElement && !child.Style().IsAbsPositioned())
            {
                ((InlineElement) child).GetChildrenFlow(flow, ctx);
            }
            else
            {
                flow.Add(child);
            }
        }
        return flow;
    }

    /// <returns>false for non-leaf element.</returns>
    public virtual bool IsLeaf()
    {
        return false;
    }

    /// <returns>-1 if this node does not exists.</returns>
    public virtual int GetIndex(Element node)
    {
        // Searches from the last child back to the first, comparing by reference; -1 means the
        // node is not a direct child.
        for (var index = GetChildCount() - 1; index >= 0; index--)
        {
            if (GetChildAt(index) == node)
                return index;
        }
        return -1;
    }

    /// <summary>Replaces all page and page-count placeholders inside the children by the real values.
    ///</summary>
    /// <param name="page">the page number</param>
    /// <param name="total">the page count number</param>
    public virtual void SubstitutePlaceholders(string page, string total)
    {
        // Substitution is passed down to each direct child; with no children nothing happens.
        List<Element> children = GetChildren();
        if (children == null)
        {
            return;
        }
        var childrenSize = children.Size();
        for (var i = 0; i < childrenSize; i++)
        {
            Element child = children.Get(i);
            child.SubstitutePlaceholders(page, total);
        }
    }

    public virtual void SubstituteTocPlaceholders(Context ctx, Map<string, string> map)
    {
        // The TOC substitution walks children the same way, passing the same context and map to
        // each child.
        List<Element> children = GetChildren();
        if (children == null)
        {
            return;
        }
        var childrenSize = children.Size();
        for (var i = 0; i < childrenSize; i++)
        {
            Element child = children.Get(i);
            child.SubstituteTocPlaceholders(ctx, map);
        }
    }

    public override string ToString()
    {
        // The tag is followed by the style text only when it prints as non-empty; a "/>" marker is
        // added for an element with no children and a trailing "!" for an implicit one.
        return NOPARSE_STR + (tag) + (style != null && style.ToString().Length > 0 ? NOPARSE_ATTR + style.ToString() + ">" : NIRVANA) + (GetChildCount() == 0 ? "/>" : NIRVANA) + ">" + (IsImplicit() ? "!" : NIRVANA);
    }

    /// <param name="mode"> 1=tagname, 2=pos</param>
    /// <returns> as string</returns>
    public virtual string Dump(int mode)
    {
        // Builds the element's own text and then the dump of each child, closing with an end tag
        // only when children exist; mode is passed on unchanged to each child.
        var buf = new StringBuilder();
        buf.Append(ToString());
        if (GetChildCount() > 0)
        {
            Element prevChild = null;
            for (var i = 0; i < GetChildCount(); i++)
            {
                Element child = GetChildAt(i);
                // A newline goes before each block or page-break child and before the first
                // non-block child after a block, so blocks and inline runs each start on a new
                // line.
                if ((child is BlockElement || child is PageBreakElement) || ((!(child is BlockElement)) && (prevChild is BlockElement)))
                {
                    buf.Append('\n');
                }
                buf.Append(child.Dump(mode));
                // A newline also follows a page break and a block that is the last child.
                if ((child is BlockElement && i == GetChildCount() - 1) || (child is PageBreakElement))
                {
                    buf.Append('\n');
                }
                prevChild = child;
            }
            buf.Append("</").Append(GetTag()).Append(">");
        }
        // A BR element always ends its dump with a newline.
        if (GetTag() == HtmlConstants.BR)
        {
            buf.Append('\n');
        }
        return buf.ToString();
    }

    public virtual ContentElement GetLastContentElementOfBlock()
    {
        Element e = this;
        // An element with children searches its own subtree; a leaf walks up to the nearest block
        // ancestor and searches that block, and returns null if no block ancestor exists.
        if (GetChildCount() > 0)
        {
            return GetLastContentElement();
        }
        while (!(e is BlockElement))
        {
            if (e.GetParent() == null)
            {
                return null;
            }
            e = e.GetParent();
        }
        return ((AbstractElement) e).GetLastContentElement();
    }

    public virtual ContentElement GetLastContentElement()
    {
        // Only branch elements have children to search, so any other element has no last content
        // element of its own.
        if (!(this is BranchElement))
        {
            return null;
        }
        var be = (BranchElement) (object) this;
        var beChildren = be.GetChildren();
        if (beChildren == null)
        {
            return null;
        }
        var childrenNum = beChildren.Size();
        // The parent may remember a range of children [skipRunStart, skipRunEnd) already known to
        // hold no usable content; the range is used only while its end still fits within the
        // current child count.
        var skipRunActive = be.skipRunEnd > 0 && be.skipRunEnd <= childrenNum && be.skipRunStart >= 0;
        var curSkipRunStart = -1;
        var curSkipRunEnd = -1;
        var bestSkipRunStart = -1;
        var bestSkipRunEnd = -1;
        ContentElement result = null;
        var i = childrenNum - 1;
        for (; i >= 0; --i)
        {
            // On reaching the last child of the remembered range, the scan jumps over the whole
            // range: i is set to skipRunStart and the loop decrement moves on to the child before
            // it. The range also joins the current run of invalid children, so it can grow.
            if (skipRunActive && i == be.skipRunEnd - 1)
            {
                if (curSkipRunEnd < 0)
                {
                    curSkipRunEnd = be.skipRunEnd;
                }
                curSkipRunStart = be.skipRunStart;
                i = be.skipRunStart;
                continue;
            }
            Element child = beChildren.Get(i);
            bool childInvalid;
            if (child is ContentElement)
            {
                var childContent = (ContentElement) child;
                // A content child with empty text is skipped; the first child with text, found
                // scanning backwards, is the result.
                childInvalid = childContent.GetContent().Length == 0;
                if (!childInvalid)
                {
                    result = childContent;
                    break;
                }
            }
            else if (child.IsFloat() || child.Style().IsAbsPositioned() || child.GetDisplayType() == CSSName.NONE)
            {
                childInvalid = true;
            }
            else if (child is InlineElement || (child.GetDisplayType() != null && (child.GetDisplayType().ToString().IndexOf(CssConstants.INLINE, StringComparison.Ordinal) >= 0)) || child is FootnoteElement)
            {
                result = ((AbstractElement) child).GetLastContentElement();
                if (result != null)
                {
                    break;
                }
                childInvalid = i < childrenNum - 1;
            }
            else
            {
                // Any other child, such as a block, ends the search; the result stays null if no
                // content was found after it.
                break;
            }
            // Skippable children extend the current run, stored as [curSkipRunStart,
            // curSkipRunEnd); a non-skippable child closes the run and keeps it if it is the
            // longest so far.
            if (childInvalid)
            {
                if (curSkipRunEnd < 0)
                {
                    curSkipRunEnd = i + 1;
                }
                curSkipRunStart = i;
            }
            else if (curSkipRunEnd >= 0)
            {
                if (curSkipRunEnd - curSkipRunStart > bestSkipRunEnd - bestSkipRunStart)
                {
                    bestSkipRunStart = curSkipRunStart;
                    bestSkipRunEnd = curSkipRunEnd;
                }
                curSkipRunStart = -1;
                curSkipRunEnd = -1;
            }
        }
        // A run still open when the loop ends, for example through a break, is compared with the
        // best run as well.
        if (curSkipRunEnd >= 0 && curSkipRunEnd - curSkipRunStart > bestSkipRunEnd - bestSkipRunStart)
        {
            bestSkipRunStart = curSkipRunStart;
            bestSkipRunEnd = curSkipRunEnd;
        }
        if (bestSkipRunEnd > bestSkipRunStart)
        {
            // Only runs of 8 or more children are remembered. Example: with 20 children where 10
            // to 19 are empty text and child 9 has text, the run [10,20) of length 10 is stored;
            // the next call jumps from index 19 straight to child 9.
            if (bestSkipRunEnd - bestSkipRunStart >= 8)
            {
                be.skipRunStart = bestSkipRunStart;
                be.skipRunEnd = bestSkipRunEnd;
            }
        }
        return result;
    }

    /// <summary>Returns true if element has borders specified.</summary>
    /// <returns>true if has.</returns>
    public virtual bool HasBorders()
    {
        return false;
    }

    public virtual BoxLengths GetBorders()
    {
        return BoxLengths.UNDEFINED;
    }

    public virtual bool KeepPhysicalUnits()
    {
        return false;
    }

    public virtual LengthFactory GetLengthFactory()
    {
        return GetDocument().GetLengthFactory();
    }

    /// <param name="o">a Object obtainetd via Style.getAttributeObject method.</param>
    /// <returns>a length from object</returns>
    public virtual Length ObjectToLength(object o, bool keepPhysicalUnits)
    {
        // Boxed integers and doubles become fixed lengths, a Length is returned as is, the AUTO
        // name becomes an auto length, and anything else, null included, becomes a fixed length of
        // 0.
        if (o is int?)
        {
            return GetLengthFactory().Instance(Length.Type.Fixed, ((int) o));
        }
        if (o is double?)
        {
            return GetLengthFactory().Instance(Length.Type.Fixed, (float) ((double) o));
        }
        if (o is Length)
        {
            return (Length) o;
        }
        if (o == CSSName.AUTO)
        {
            return GetLengthFactory().Instance(Length.Type.Auto, 0);
        }
        return GetLengthFactory().Instance(Length.Type.Fixed, 0);
    }

    public virtual bool IsRelPositioned()
    {
        // GetPositioning returns 1 only for relative positioning.
        return GetPositioning() == 1;
    }

    public virtual bool IsAbsPositioned()
    {
        // GetPositioning returns 2 for absolute, fixed and sticky, so all three count as
        // absolutely positioned here.
        return GetPositioning() == 2;
    }

    public virtual int GetPositioning()
    {
        int placing = 0;
        // Bits 10 to 12 of styleFlags cache the answer as the positioning code plus 4, so a stored
        // static element (4) differs from the unset value 0; for example, absolute stores 6 and
        // reads back as 6 - 4 = 2.
        if (((styleFlags >> 10) & 7) == 0)
        {
            // Element position is not yet calculated.
            // static element type is default.
            var pagePosition = this.Style().Get(RallaLix.Engine.Html.Doc.Style.POSITION);
            if (pagePosition == CSSName.RELATIVE)
            {
                placing++;
            }
            else if (pagePosition == CSSName.ABSOLUTE || pagePosition == CSSName.FIXED || pagePosition == CSSName.STICKY)
            {
                placing += 2;
            }
            // Storing value
            styleFlags |= (placing + (8 / 2)) << 10;
        }
        else
        {
            placing = ((styleFlags >> 10) & 7) - (8 / 2);
        }
        return placing;
    }

    public virtual bool IsTBRL()
    {
        var orientation = 0;
        // Bits 23 to 25 store the orientation plus 4, so a stored false (4) differs from the unset
        // 0; the answer is read back from bit 23 alone.
        if (((styleFlags >> 23) & 7) == 0)
        {
            // Element orientation is not yet calculated.
            if (this.Style().IsTBRL())
            {
                orientation++;
            }
            // Storing value
            styleFlags |= (orientation + 4) << 23;
        }
        else
        {
            orientation = (styleFlags >> 23) & 1;
        }
        return orientation > 0;
    }

    public virtual CSSValue PageBreakBeforeObj()
    {
        return this.Style().GetAttribute(RallaLix.Engine.Html.Doc.Style.PAGE_BREAK_BEFORE);
    }

    public virtual CSSValue PageBreakAfterObj()
    {
        return this.Style().GetAttribute(RallaLix.Engine.Html.Doc.Style.PAGE_BREAK_AFTER);
    }

    /// <summary>Returns whether this element has a left or top coordinate and also a right or bottom
    /// coordinate set explicitly.
    ///</summary>
    /// <returns>true if both a left/top and a right/bottom coordinate are set</returns>
    public virtual bool HasBothCoordinates()
    {
        // The check is true when one of left or top and one of right or bottom are not auto: left
        // with bottom gives true, left with top alone gives false.
        var left = this.Style().GetLengthAttributeValue(RallaLix.Engine.Html.Doc.Style.LEFT);
        var top = this.Style().GetLengthAttributeValue(RallaLix.Engine.Html.Doc.Style.TOP);
        var right = this.Style().GetLengthAttributeValue(RallaLix.Engine.Html.Doc.Style.RIGHT);
        var bottom = this.Style().GetLengthAttributeValue(RallaLix.Engine.Html.Doc.Style.BOTTOM);
        return (!left.IsAuto() || !top.IsAuto()) && (!right.IsAuto() || !bottom.IsAuto());
    }

    public virtual bool IsRTL()
    {
        var val = 0;
        // Bits 8 and 9 store the answer plus 2, so both stored answers are non-zero; bit 8 then
        // holds the answer itself.
        if (((styleFlags >> 8) & 3) == 0)
        {
            val = this.Style().IsRTL() ? 1 : 0;
            styleFlags |= (val + 2) << 8;
        }
        else
        {
            val = (styleFlags >> 8) & 1;
        }
        return val != 0;
    }

    public virtual bool HasRtlContent()
    {
        return false;
    }

    public virtual Style.WhiteSpace? WhiteSpace()
    {
        // Bits 13 to 15 hold a code from 1 to 6 for the white-space value; a null style value
        // stores 0, so it is not cached and the style is asked again on the next call.
        if (((styleFlags >> 13) & 7) == 0)
        {
            var val = 0;
            var wSpace = this.Style().WhiteSpace_();
            if (wSpace != null)
            {
                switch (wSpace)
                {
                    case RallaLix.Engine.Html.Doc.Style.WhiteSpace.Normal:
                        val = 1;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.WhiteSpace.Pre:
                        val = 2;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.WhiteSpace.Nowrap:
                        val = 3;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreWrap:
                        val = 4;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreLine:
                        val = 5;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.WhiteSpace.BreakSpaces:
                        val = 6;
                        break;
                }
            }
            styleFlags |= val << 13;
            return wSpace;
        }
        switch ((styleFlags >> 13) & 7)
        {
            case 1:
                return RallaLix.Engine.Html.Doc.Style.WhiteSpace.Normal;
            case 2:
                return RallaLix.Engine.Html.Doc.Style.WhiteSpace.Pre;
            case 3:
                return RallaLix.Engine.Html.Doc.Style.WhiteSpace.Nowrap;
            case 4:
                return RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreWrap;
            case 5:
                return RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreLine;
            case 6:
                return RallaLix.Engine.Html.Doc.Style.WhiteSpace.BreakSpaces;
        }
        return RallaLix.Engine.Html.Doc.Style.WhiteSpace.Normal;
    }

    /// <summary>Gets a TextAlignEnum instance by an un-typedText-align value.</summary>
    /// <returns>a TextAlignEnum instance by an un-typedText-align value.</returns>
    public virtual Style.TextAlign? TextAlign()
    {
        // Bits 16 to 19 hold a code from 1 to 8 for the alignment; as with white-space, a null
        // style value stores nothing and is asked again.
        if (((styleFlags >> 16) & 15) == 0)
        {
            var val = 0;
            var textAlign = this.Style().TextAlign_();
            if (textAlign != null)
            {
                switch (textAlign)
                {
                    case RallaLix.Engine.Html.Doc.Style.TextAlign.Unset:
                        val = 1;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.TextAlign.Start:
                        val = 2;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.TextAlign.End:
                        val = 3;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.TextAlign.Left:
                        val = 4;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.TextAlign.Right:
                        val = 5;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.TextAlign.Center:
                        val = 6;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.TextAlign.Justify:
                        val = 7;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.TextAlign.MatchParent:
                        val = 8;
                        break;
                }
            }
            styleFlags |= val << 16;
            return textAlign;
        }
        switch ((styleFlags >> 16) & 15)
        {
            case 1:
                return RallaLix.Engine.Html.Doc.Style.TextAlign.Unset;
            case 2:
                return RallaLix.Engine.Html.Doc.Style.TextAlign.Start;
            case 3:
                return RallaLix.Engine.Html.Doc.Style.TextAlign.End;
            case 4:
                return RallaLix.Engine.Html.Doc.Style.TextAlign.Left;
            case 5:
                return RallaLix.Engine.Html.Doc.Style.TextAlign.Right;
            case 6:
                return RallaLix.Engine.Html.Doc.Style.TextAlign.Center;
            case 7:
                return RallaLix.Engine.Html.Doc.Style.TextAlign.Justify;
            case 8:
                return RallaLix.Engine.Html.Doc.Style.TextAlign.MatchParent;
        }
        return RallaLix.Engine.Html.Doc.Style.TextAlign.Unset;
    }

    /// <summary>Gets a TextAlignEnum instance by an un-typedText-align value or returns default value param.
    ///</summary>
    /// <param name="def">default value of textAlignEnum</param>
    /// <returns>a TextAlignEnum instance by an un-typedText-align value.</returns>
    public virtual Style.TextAlign? TextAlign(Style.TextAlign? def)
    {
        var textAlign = TextAlign();
        // Only Unset is replaced by the default; a null alignment from the style is returned as
        // null, not as the default.
        return textAlign == RallaLix.Engine.Html.Doc.Style.TextAlign.Unset ? def : textAlign;
    }

    public virtual Style.Floating? GetFloat()
    {
        // Bits 20 to 22 hold a code from 1 to 5 for the float value; a null style value leaves
        // them at 0 and is asked again on the next call.
        if (((styleFlags >> 20) & 7) == 0)
        {
            var val = 0;
            var floating = this.Style().GetFloat();
            if (floating != null)
            {
                switch (floating)
                {
                    case RallaLix.Engine.Html.Doc.Style.Floating.None:
                        val = 1;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.Floating.Left:
                        val = 2;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.Floating.Right:
                        val = 3;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.Floating.InlineStart:
                        val = 4;
                        break;
                    case RallaLix.Engine.Html.Doc.Style.Floating.InlineEnd:
                        val = 5;
                        break;
                }
            }
            styleFlags |= val << 20;
            return floating;
        }
        switch ((styleFlags >> 20) & 7)
        {
            case 1:
                return RallaLix.Engine.Html.Doc.Style.Floating.None;
            case 2:
                return RallaLix.Engine.Html.Doc.Style.Floating.Left;
            case 3:
                return RallaLix.Engine.Html.Doc.Style.Floating.Right;
            case 4:
                return RallaLix.Engine.Html.Doc.Style.Floating.InlineStart;
            case 5:
                return RallaLix.Engine.Html.Doc.Style.Floating.InlineEnd;
        }
        return RallaLix.Engine.Html.Doc.Style.Floating.None;
    }

    public virtual bool IsFloat()
    {
        var @value = GetFloat();
        // Left, right, inline-start and inline-end all count as floating; none and null do not.
        if (@value == RallaLix.Engine.Html.Doc.Style.Floating.Left || @value == RallaLix.Engine.Html.Doc.Style.Floating.Right)
        {
            return true;
        }
        if (@value == RallaLix.Engine.Html.Doc.Style.Floating.InlineStart)
        {
            return true;
        }
        if (@value == RallaLix.Engine.Html.Doc.Style.Floating.InlineEnd)
        {
            return true;
        }
        return false;
    }

    public virtual int GetTextDecorationType()
    {
        // The low 4 bits cache the decoration type plus 8, and the value is read back from the low
        // 3 bits, so only types from 0 to 7 keep their value. Across all queries, styleFlags holds
        // decoration in bits 0-3, text transform in 4-7, RTL in 8-9, positioning in 10-12,
        // white-space in 13-15, alignment in 16-19, float in 20-22, orientation in 23-25 and word
        // breaking in 26-30.
        if ((styleFlags & 15) == 0)
        {
            // Is not set yet. We should calculate it.
            var val = this.Style().GetTextDecorationType();
            // Store it in flags
            styleFlags |= val + 8;
        }
        // Return stored value trimmed to 3 bits.
        return styleFlags & 7;
    }

    public virtual int GetWordBreakType()
    {
        var val = 0;
        // The cached value packs break-all as 1, keep-all as 2, overflow-wrap break-word as 4 and
        // word-wrap break-word as 8, all in bits 26 to 30.
        if (((styleFlags >> 26) & 31) == 0)
        {
            var style = this.Style().WordBreak();
            if (style != null)
            {
                if (JString.EqualsIgnoreCase(RallaLix.Engine.Html.Doc.Style.BREAK_ALL, style))
                {
                    val = 1;
                }
                else if (JString.EqualsIgnoreCase(RallaLix.Engine.Html.Doc.Style.KEEP_ALL, style))
                {
                    val = 2;
                }
            }
            // aka overflow wrap
            var overflowWrap = this.Style().OverflowWrap();
            val |= JString.EqualsIgnoreCase(RallaLix.Engine.Html.Doc.Style.BREAK_WORD, overflowWrap) ? 4 : 0;
            var wordWrap = this.Style().WordWrap();
            val |= JString.EqualsIgnoreCase(RallaLix.Engine.Html.Doc.Style.BREAK_WORD, wordWrap) ? 8 : 0;
            // Addition binds tighter than the shift, so this stores (val + 16) << 26, with 16 as
            // the "computed" marker; break-all together with word-wrap break-word gives val 9,
            // stored as 25, and reading bits 26 to 29 gives back 9.
            styleFlags |= val + 16 << 26;
        }
        else
        {
            val = (styleFlags >> 26) & 15;
        }
        return val;
    }

    public virtual string WordBreak()
    {
        var val = GetWordBreakType();
        // Break-all and keep-all are exclusive in GetWordBreakType, so at most one of these two
        // bits is set.
        if ((val & 1) != 0)
        {
            return RallaLix.Engine.Html.Doc.Style.BREAK_ALL;
        }
        if ((val & 2) != 0)
        {
            return RallaLix.Engine.Html.Doc.Style.KEEP_ALL;
        }
        return RallaLix.Engine.Html.Doc.Style.NORMAL;
    }

    public virtual string OverflowWrap()
    {
        var val = GetWordBreakType();
        if ((val & 4) != 0)
        {
            return RallaLix.Engine.Html.Doc.Style.BREAK_WORD;
        }
        return RallaLix.Engine.Html.Doc.Style.NORMAL;
    }

    public virtual string WordWrap()
    {
        var val = GetWordBreakType();
        if ((val & 8) != 0)
        {
            return RallaLix.Engine.Html.Doc.Style.BREAK_WORD;
        }
        return RallaLix.Engine.Html.Doc.Style.NORMAL;
    }

    public virtual int GetTextTransformType()
    {
        var val = 0;
        if (((styleFlags >> 4) & 15) == 0)
        {
            // Capitalize maps to 1, uppercase to 2 and small-caps to 4, and any other value to 0;
            // the result is stored with the marker 8 in bits 4 to 7, and read back from bits 4 to
            // 6.
            var style = this.Style().TextTransform();
            if (style != null)
            {
                if (JString.EqualsIgnoreCase(RallaLix.Engine.Html.Doc.Style.CAPITALIZE, style))
                {
                    val++;
                }
                else if (JString.EqualsIgnoreCase(RallaLix.Engine.Html.Doc.Style.UPPERCASE, style))
                {
                    val += 2;
                }
                else if (JString.EqualsIgnoreCase(RallaLix.Engine.Html.Doc.Style.SMALLCAPS, style))
                {
                    val += 4;
                }
            }
            styleFlags |= val + 8 << 4;
        }
        else
        {
            val = (styleFlags >> 4) & 7;
        }
        return val;
    }

    public virtual string GetTextTransform()
    {
        // Makes sure bits 4 to 7 are filled before they are decoded back into a style keyword; 0
        // maps to the normal keyword.
        if (((styleFlags >> 4) & 15) == 0)
        {
            // Transforming is not set yet. We should calculate results.
            GetTextTransformType();
        }
        var val = (styleFlags >> 4) & 7;
        if (val > 0)
        {
            if ((val & 1) != 0)
            {
                return RallaLix.Engine.Html.Doc.Style.CAPITALIZE;
            }
            if ((val & 2) != 0)
            {
                return RallaLix.Engine.Html.Doc.Style.UPPERCASE;
            }
            if ((val & 4) != 0)
            {
                return RallaLix.Engine.Html.Doc.Style.SMALLCAPS;
            }
        }
        return RallaLix.Engine.Html.Doc.Style.NORMAL;
    }

    /// <summary>
    /// The base type holds no children: adding does nothing, lookups return null and the count is
    /// 0, which ends every child walk in this class.
    /// </summary>
    public virtual void AddChild(Element child)
    {
    }

    public virtual Element GetChildAt(int index)
    {
        return null;
    }

    public virtual int GetChildCount()
    {
        return 0;
    }

    /// <summary>Should this element process its tags with outline element.</summary>
    /// <returns>whether children tags are manageable by his class.</returns>
    public virtual bool HasChildTags()
    {
        return false;
    }
}

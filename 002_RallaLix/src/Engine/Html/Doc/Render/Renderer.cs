/*
 * Base renderer that wraps one document element and sits in a tree under a box renderer parent. It
 * reads layout-relevant values such as float, clear, sizes, form font, language and title from the
 * element's style. It maps logical float and clear values onto physical sides. Its layout, render,
 * page-break and width hooks return neutral defaults for subclasses to override. Context, length
 * factory and absolute position are found by walking up the parent chain when this renderer cannot
 * supply them.
 */
using System;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Css; using baa;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render
{
    /// <summary>
    /// Several getters tolerate a null element and fall back to a default, but others dereference
    /// it directly, so callers of those need a renderer built with an element.
    /// </summary>
    public class Renderer
    {
        /// <summary>
        /// Phase selector passed to Layout; the base Layout ignores it and returns OK whatever
        /// phase is given.
        /// </summary>
        public enum ReflowPhase
        {
            MinWidth,

            MaxWidth,

            ApplyComputed,

            PreferredWidth,
            Special,

            AlignPercentual,
            Stretch
        }

        /// <summary>
        /// Text size markers passed as extras to the target: note texts are set reduced, a
        /// footnote reference mark special.
        /// </summary>
        public static class Size
        {
            public const string Special = "special";

            public const string Reduced = "reduced";
        }

        /// <summary>
        /// Structure marks passed as list item level; -3 tags a table of contents entry.
        /// </summary>
        public static class XmlMark
        {
            public const int TOC = -3;
        }

        /// <summary>
        /// May be null; methods such as GetTitle, GetFloat and GetContext check for that and return
        /// a neutral value.
        /// </summary>
        protected internal Element element;

        /// <summary>
        /// Assigned through SetParent and followed upward by GetContext, GetLengthFactory and the
        /// absolute position getters.
        /// </summary>
        protected internal BoxRenderer parent;

        public Renderer(Element element)
        {
            this.element = element;
        }

        public override string ToString()
        {
            // Wraps the tag name, or a placeholder when there is no element, between two fixed
            // markers.
            return bgq.ep() + JString.ValueOf((element == null) ? bgq.cn() : element.GetTag()) + bgq.eQ();
        }

        public virtual Element GetElement()
        {
            return element;
        }

        public virtual BoxRenderer GetParent()
        {
            return parent;
        }

        public void SetParent(BoxRenderer parent)
        {
            this.parent = parent;
        }

        public virtual bool IsUseAwt()
        {
            return false;
        }

        /// <summary>
        /// Ignores the flag and returns this so calls can be chained; IsUseAwt stays false in the
        /// base class.
        /// </summary>
        public virtual Renderer SetUseAwt(bool useAwt)
        {
            return this;
        }

        /// <summary>
        /// A null length contributes 0 instead of failing, so optional style lengths can be passed
        /// straight in.
        /// </summary>
        protected internal virtual float ValueForLength(Length value, float contentWidth)
        {
            if (value == null)
            {
                return 0f;
            }

            return value.ComputeValue(contentWidth, element);
        }

        /// <summary>
        /// Without an element the width is UNDEFINED, unlike GetHeightObj, which returns null in
        /// the same case.
        /// </summary>
        public virtual Length GetWidthObj()
        {
            if (element == null)
            {
                return Length.UNDEFINED;
            }

            return element.GetLogicalWidth();
        }

        /// <summary>
        /// Artifact content is never tagged; otherwise the document's tagged flag decides, which
        /// requires a non-null element.
        /// </summary>
        public virtual bool IsTaggedOutput(Context context)
        {
            if (context.InArtifact())
            {
                return false;
            }

            return element.GetDocument().IsTagged();
        }

        /// <summary>
        /// A title is produced only for tagged output: first a style attribute value, and for a
        /// figcaption without one, the element's text content.
        /// </summary>
        public virtual string GetTitle(Context context)
        {
            if (element == null)
            {
                return null;
            }

            if (IsTaggedOutput(context))
            {
                string text = element.Style().GetAttributeValue(bgq.DA (), null);
                if (text == null && element.GetTag() == HtmlConstants.FIGCAPTION)
                {
                    text = element.GetContent();
                }

                return text;
            }

            return null;
        }

        public virtual string GetLang()
        {
            if (element == null)
            {
                return null;
            }

            // Only the element's own attribute is read, not an inherited one, and it is returned
            // only if Context.CountryCodeValid accepts it.
            string ownAttributeValue = element.Style().GetOwnAttributeValue(bgq.HD (), null);
            if (Context.CountryCodeValid(ownAttributeValue))
            {
                return ownAttributeValue;
            }

            return null;
        }

        /// <summary>
        /// Builds a font list for form fields, with the document's form font appended last as a
        /// fallback.
        /// </summary>
        protected internal virtual string GetFormFieldFont()
        {
            string formFont = element.GetDocument().GetFormFont();
            string ownAttributeValue = element.Style().GetOwnAttributeValue(bgq.jH (), null);
            // With no own attribute, or with the keyword matched case-insensitively while a form
            // font exists, the document form font is used unchanged.
            if (ownAttributeValue == null || (formFont != null && JString.EqualsIgnoreCase(bgq.avc (), ownAttributeValue)))
            {
                return formFont;
            }

            string[] attributeValues = element.Style().GetAttributeValues(bgq.jH ());
            if (attributeValues == null || attributeValues.Length == 0)
            {
                return formFont;
            }

            StringBuilder stringBuilder = new StringBuilder();
            String[] array = attributeValues;
            // Blank entries are skipped and the rest are trimmed; for example, values " A ", ""
            // and "B" with form font "F" give A, B, F joined by the separator.
            foreach (string text in array)
            {
                if (text != null && JString.Length(JString.Trim(text)) > 0)
                {
                    stringBuilder.Append((stringBuilder.Length() > 0) ? bgq.Cn() : bgq.M()).Append(JString.Trim(text));
                }
            }

            if (formFont != null)
            {
                stringBuilder.Append((stringBuilder.Length() > 0) ? bgq.Cn() : bgq.M()).Append(formFont);
            }

            // An empty result, meaning no usable values and no form font, becomes null rather than
            // an empty string.
            if (stringBuilder.Length() <= 0)
            {
                return null;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// The min/max width and height getters return whatever length the style holds, without a
        /// fallback for a missing element.
        /// </summary>
        public virtual Length GetMinWidthObj()
        {
            return element.Style().GetLengthAttributeValue(bgq.alB ());
        }

        public virtual Length GetMaxWidthObj()
        {
            return element.Style().GetLengthAttributeValue(bgq.ala ());
        }

        public virtual Length GetMinHeightObj()
        {
            return element.Style().GetLengthAttributeValue(bgq.akt ());
        }

        public virtual Length GetMaxHeightObj()
        {
            return element.Style().GetLengthAttributeValue(bgq.alD ());
        }

        public virtual float GetFontSize()
        {
            return element.GetFontSize();
        }

        public virtual Length GetHeightObj()
        {
            if (element == null)
            {
                return null;
            }

            return element.Style().GetLengthAttributeValue(bgq.jx ());
        }

        public virtual bool IsAutoWidth()
        {
            return false;
        }

        protected internal virtual bool IsInline()
        {
            // Content elements and absolutely positioned elements never count as inline, whatever
            // their display value.
            if (element == null || element is ContentElement || element.IsAbsPositioned())
            {
                return false;
            }

            return IsInlineElement(element.GetDisplayType());
        }

        protected internal static bool IsInlineElement(CSSName displayProperty)
        {
            // A missing display value is treated as inline, along with the four inline display
            // kinds listed.
            if (displayProperty == null || displayProperty == CSSName.INLINE_BLOCK || displayProperty == CSSName.INLINE_TABLE || displayProperty == CSSName.INLINE_FLEX || displayProperty == CSSName.INLINE)
            {
                return true;
            }

            return false;
        }

        public virtual bool IsFloating()
        {
            // Uses GetFloat, so logical inline-start and inline-end floats also count as floating.
            Style.Floating? @float = GetFloat();
            if (@float == Style.Floating.Left || @float == Style.Floating.Right)
            {
                return true;
            }

            return false;
        }

        public virtual bool IsBoxSized()
        {
            if (element.Style().GetOwnAttribute(bgq.aLZ ()) == CSSName.BORDER_BOX)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps logical sides to fixed physical sides: inline-start becomes Left and inline-end
        /// becomes Right; any other value, or no element, gives None.
        /// </summary>
        public virtual Style.Floating? GetFloat()
        {
            if (element == null)
            {
                return Style.Floating.None;
            }

            Style.Floating? @float = element.GetFloat();
            if (@float == Style.Floating.Left || @float == Style.Floating.Right)
            {
                return @float;
            }

            if (@float == Style.Floating.InlineStart)
            {
                return Style.Floating.Left;
            }

            if (@float == Style.Floating.InlineEnd)
            {
                return Style.Floating.Right;
            }

            return Style.Floating.None;
        }

        /// <summary>
        /// Left, right and both pass through, the logical values map as in GetFloat, and anything
        /// else gives null.
        /// </summary>
        public virtual CSSName GetClear()
        {
            if (element == null)
            {
                return null;
            }

            CSSName ownAttribute = element.Style().GetOwnAttribute(bgq.ald ());
            if (ownAttribute == CSSName.LEFT || ownAttribute == CSSName.RIGHT || ownAttribute == CSSName.BOTH)
            {
                return ownAttribute;
            }

            if (ownAttribute == CSSName.INLINE_START)
            {
                return CSSName.LEFT;
            }

            if (ownAttribute == CSSName.INLINE_END)
            {
                return CSSName.RIGHT;
            }

            return null;
        }

        public virtual float GetX()
        {
            return 0f;
        }

        /// <summary>
        /// True only when an element and its document exist and the document has no absolutely
        /// positioned content; a null element yields false.
        /// </summary>
        protected internal bool NoAbsPositioned()
        {
            if (element != null && element.GetDocument() != null && !element.GetDocument().hasAbsPositioned)
            {
                return true;
            }

            return false;
        }

        public virtual int GetAbsPositionedBottomEdge()
        {
            return 0;
        }

        /// <summary>
        /// The default width chain runs GetMaxWidth to GetOuterMinWidth to GetMinWidth to 0, so a
        /// subclass overriding GetMinWidth changes all three results.
        /// </summary>
        public virtual int GetOuterMinWidth(float base_)
        {
            return GetMinWidth(base_);
        }

        public virtual int GetMinWidth(float base_)
        {
            return 0;
        }

        public virtual void ReLayout(float base_)
        {
        }

        public virtual bool UpdateHeights(int h)
        {
            return false;
        }

        public virtual int GetMaxWidth(float base_)
        {
            return GetOuterMinWidth(base_);
        }

        /// <summary>
        /// The position argument is ignored here and the plain minimum width is used.
        /// </summary>
        protected internal virtual int GetMinWidthFrom(int pos, float base_)
        {
            return GetMinWidth(base_);
        }

        /// <summary>
        /// A leaf with nothing to lay out reports success for every phase.
        /// </summary>
        public virtual RStatus Layout(ReflowPhase? phase)
        {
            return RStatus.OK;
        }

        public virtual RStatus Render()
        {
            return RStatus.OK;
        }

        /// <summary>
        /// Adds no page breaks by default and leaves the list untouched.
        /// </summary>
        public virtual RStatus FindAutoPageBreaks(List<RallaLix.Engine.Html.Doc.Render.To.Context.PageBreakRef> pbreaks, int top, int height)
        {
            return RStatus.OK;
        }

        public virtual bool DoesNotPrintToPage()
        {
            return false;
        }

        public virtual bool IsTable()
        {
            return false;
        }

        protected internal virtual bool IsTableCell()
        {
            return false;
        }

        public virtual bool IsBody()
        {
            return false;
        }

        /// <summary>
        /// The mode argument is ignored; only the indent and the tag name, or a placeholder when
        /// there is no element, are written.
        /// </summary>
        public virtual StringBuilder Dump(int mode, int indent)
        {
            StringBuilder stringBuilder = new StringBuilder(GetIndent(indent).ToString());
            stringBuilder.Append(bgq.hS()).Append((element != null) ? element.GetTag() : bgq.avD()).Append(bgq.KW());
            return stringBuilder;
        }

        /// <summary>
        /// Repeats one indent unit indent times; zero or a negative count gives an empty prefix.
        /// </summary>
        protected internal virtual StringBuilder GetIndent(int indent)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < indent; i++)
            {
                stringBuilder.Append(bgq.Zo());
            }

            return stringBuilder;
        }

        public virtual void Cleanup()
        {
        }

        public virtual int GetDecoration()
        {
            // Casts to AbstractElement, so these two methods require the element to be one.
            return ((AbstractElement)element).GetTextDecorationType();
        }

        public virtual bool IsTBRL()
        {
            return ((AbstractElement)element).IsTBRL();
        }

        /// <summary>
        /// Delegates up to the root, where the result is 0; the base class adds no offset of its
        /// own.
        /// </summary>
        public virtual int GetAbsVerticalPosition()
        {
            if (GetParent() != null)
            {
                return GetParent().GetAbsVerticalPosition();
            }

            return 0;
        }

        public virtual int GetAbsHorizontalPosition()
        {
            if (GetParent() != null)
            {
                return GetParent().GetAbsHorizontalPosition();
            }

            return 0;
        }

        public virtual void GetDestinationRenderers(Map<string, Renderer> results)
        {
        }

        /// <summary>
        /// Requires GetContext to return a TargetRenderContext, because the cast fails otherwise.
        /// </summary>
        protected internal virtual void TestForDestinations(Map<string, Renderer> results, Renderer child)
        {
            TargetRenderContext targetRenderContext = (TargetRenderContext)GetContext();
            Element element = child.GetElement();
            if (element == null)
            {
                // A child without an element cannot carry destination attributes and is skipped.
                return;
            }

            // Three style attributes are checked in turn; each one the target context reports as
            // referenced maps its value to the child, and a later match with the same value
            // overwrites the earlier entry.
            RallaLix.Engine.Css.CSSValue attribute = element.Style().GetAttribute(bgq.avd ());
            if (attribute != null && targetRenderContext.DestinationReferenced(attribute.ToString()))
            {
                results.Put(attribute.ToString(), child);
            }

            RallaLix.Engine.Css.CSSValue attribute2 = element.Style().GetAttribute(bgq.jl());
            if (attribute2 != null && targetRenderContext.DestinationReferenced(attribute2.ToString()))
            {
                results.Put(attribute2.ToString(), child);
            }

            attribute2 = element.Style().GetAttribute(bgq.avE ());
            if (attribute2 != null && targetRenderContext.DestinationReferenced(attribute2.ToString()))
            {
                results.Put(attribute2.ToString(), child);
            }
        }

        public virtual CSSName GetDisplayType()
        {
            if (element != null)
            {
                return element.GetDisplayType();
            }

            return null;
        }

        /// <summary>
        /// The element's own context wins; otherwise the parent chain is searched, and null comes
        /// back only when neither yields one.
        /// </summary>
        public virtual Context GetContext()
        {
            if (element != null)
            {
                Context context = element.GetContext();
                if (context != null)
                {
                    return context;
                }
            }

            if (GetParent() != null)
            {
                return GetParent().GetContext();
            }

            return null;
        }

        /// <summary>
        /// Falls back to the parent's factory, so a renderer without an element must have a parent.
        /// </summary>
        public virtual LengthFactory GetLengthFactory()
        {
            if (GetElement() != null)
            {
                return GetElement().GetLengthFactory();
            }

            return GetParent().GetLengthFactory();
        }
    }
}

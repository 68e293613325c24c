/*
 * Leaf element with no children whose box sizes come from its style. Width, height, borders,
 * margins and paddings are each read from the style on first request and kept in a field, so later
 * style changes are not seen. The child accessors report no children, and AddChild ignores its
 * argument. For margins and paddings, the logical inline-start and inline-end values are placed on
 * the horizontal sides by direction, then physical left and right values are applied in a fixed
 * order.
 */
namespace RallaLix.Engine.Html.Doc.Elements
{
    using RallaLix.Engine.Css;
    using RallaLix.Engine.Html.Doc.Util;
    using RallaLix.Java.Util;
    using HtmlTag = RallaLix.Engine.Html.Parser.HtmlTag;

    public class EmptyBlockElement : AbstractElement
    {
        private Length computedWidth;

        private Length computedHeight;

        protected internal BoxLengths paddings;

        private BoxLengths margins;

        /// <summary>
        /// Display value passed in by the subclass; EmbeddedElement, for example, passes
        /// inline-block.
        /// </summary>
        protected internal CSSName display;

        /// <summary>
        /// Cached border widths, filled by GetBorders.
        /// </summary>
        protected internal BoxLengths borders;

        public EmptyBlockElement(BranchElement parent, Style props, HtmlTag tag, CSSName disp, Document document) : base(parent, props, tag, document)
        {
            display = disp;
        }

        public override bool IsLeaf()
        {
            return true;
        }

        public override Element GetChildAt(int index)
        {
            return null;
        }

        public override int GetChildCount()
        {
            return 0;
        }

        public override bool HasChildTags()
        {
            return false;
        }

        /// <summary>
        /// Returns null rather than an empty vector.
        /// </summary>
        public override Vector<Element> GetChildren()
        {
            return null;
        }

        public override void AddChild(Element child)
        {
        }

        /// <summary>
        /// A null result is not cached, so the style is read again on the next call.
        /// </summary>
        public override Length GetLogicalWidth()
        {
            if (computedWidth == null)
            {
                computedWidth = Style().GetLengthAttributeValue(CSSName.WIDTH);
            }

            return computedWidth;
        }

        public virtual Length GetLogicalHeight()
        {
            if (computedHeight == null)
            {
                computedHeight = Style().GetLengthAttributeValue(CSSName.HEIGHT);
            }

            return computedHeight;
        }

        public override string GetContent()
        {
            return "";
        }

        public override bool HasBorders()
        {
            return !GetBorders().Undefined();
        }

        /// <summary>
        /// Each side's border width goes through ObjectToLength with the physical-unit setting, and
        /// the factory receives the widths as left, top, right, bottom.
        /// </summary>
        public override BoxLengths GetBorders()
        {
            if (borders == null)
            {
                var top = ObjectToLength(Style().GetAttributeObject(CSSName.BORDER_TOP_WIDTH), KeepPhysicalUnits());
                var right = ObjectToLength(Style().GetAttributeObject(CSSName.BORDER_RIGHT_WIDTH), KeepPhysicalUnits());
                var bottom = ObjectToLength(Style().GetAttributeObject(CSSName.BORDER_BOTTOM_WIDTH), KeepPhysicalUnits());
                var left = ObjectToLength(Style().GetAttributeObject(CSSName.BORDER_LEFT_WIDTH), KeepPhysicalUnits());
                borders = GetLengthFactory().Instance(left, top, right, bottom);
            }

            return borders;
        }

        /// <summary>
        /// Table cells and rows get BoxLengths.UNDEFINED instead of margins from the style.
        /// </summary>
        public virtual BoxLengths GetMargins()
        {
            if (margins == null)
            {
                if (!(this is TableCellElement) && !(this is TableRowElement))
                {
                    var marginStart = Style().GetAttributeObject(CSSName.MARGIN_INLINE_START);
                    var marginInlineEnd = Style().GetAttributeObject(CSSName.MARGIN_INLINE_END);
                    var marginLeft = Style().GetAttributeObject(CSSName.MARGIN_LEFT);
                    var marginRight = Style().GetAttributeObject(CSSName.MARGIN_RIGHT);
                    Length start = null;
                    Length end = null;
                    // Later assignments win, in this order: margin-inline-end, margin-left,
                    // margin-inline-start, margin-right. So margin-right always decides start when
                    // it is set, while in right-to-left mode margin-inline-start overrides
                    // margin-left in end.
                    if (marginInlineEnd != null)
                    {
                        if (IsRTL())
                        {
                            start = ObjectToLength(marginInlineEnd, KeepPhysicalUnits());
                        }
                        else
                        {
                            end = ObjectToLength(marginInlineEnd, KeepPhysicalUnits());
                        }
                    }

                    if (marginLeft != null)
                    {
                        end = ObjectToLength(marginLeft, KeepPhysicalUnits());
                    }

                    if (marginStart != null)
                    {
                        if (IsRTL())
                        {
                            end = ObjectToLength(marginStart, KeepPhysicalUnits());
                        }
                        else
                        {
                            start = ObjectToLength(marginStart, KeepPhysicalUnits());
                        }
                    }

                    if (marginRight != null)
                    {
                        start = ObjectToLength(marginRight, KeepPhysicalUnits());
                    }

                    // A side with no property still goes through ObjectToLength, with null.
                    if (end == null)
                    {
                        end = ObjectToLength(null, KeepPhysicalUnits());
                    }

                    if (start == null)
                    {
                        start = ObjectToLength(null, KeepPhysicalUnits());
                    }

                    var before = ObjectToLength(Style().GetAttributeObject(CSSName.MARGIN_TOP), KeepPhysicalUnits());
                    var after = ObjectToLength(Style().GetAttributeObject(CSSName.MARGIN_BOTTOM), KeepPhysicalUnits());
                    // end, before, start and after go to the factory's first to fourth arguments,
                    // the positions GetBorders fills with left, top, right and bottom.
                    margins = GetLengthFactory().Instance(end, before, start, after);
                }
                else
                {
                    margins = BoxLengths.UNDEFINED;
                }
            }

            return margins;
        }

        public virtual bool HasPaddings()
        {
            return !GetPaddings().Undefined();
        }

        /// <summary>
        /// Uses the same order of precedence as GetMargins. The local paddingRight carries
        /// padding-left, and in right-to-left mode padding-inline-start, into the first slot;
        /// paddingLeft carries padding-right into the third.
        /// </summary>
        public virtual BoxLengths GetPaddings()
        {
            if (paddings == null)
            {
                Length paddingLeft = null;
                Length paddingRight = null;
                var paddingStart = Style().GetAttributeObject(CSSName.PADDING_INLINE_START);
                var paddingEnd = Style().GetAttributeObject(CSSName.PADDING_INLINE_END);
                var paddingLeft0 = Style().GetAttributeObject(CSSName.PADDING_LEFT);
                var paddingRight0 = Style().GetAttributeObject(CSSName.PADDING_RIGHT);
                if (paddingEnd != null)
                {
                    if (IsRTL())
                    {
                        paddingLeft = ObjectToLength(paddingEnd, KeepPhysicalUnits());
                    }
                    else
                    {
                        paddingRight = ObjectToLength(paddingEnd, KeepPhysicalUnits());
                    }
                }

                if (paddingLeft0 != null)
                {
                    paddingRight = ObjectToLength(paddingLeft0, KeepPhysicalUnits());
                }

                if (paddingStart != null)
                {
                    if (IsRTL())
                    {
                        paddingRight = ObjectToLength(paddingStart, KeepPhysicalUnits());
                    }
                    else
                    {
                        paddingLeft = ObjectToLength(paddingStart, KeepPhysicalUnits());
                    }
                }

                if (paddingRight0 != null)
                {
                    paddingLeft = ObjectToLength(paddingRight0, KeepPhysicalUnits());
                }

                if (paddingRight == null)
                {
                    paddingRight = ObjectToLength(null, KeepPhysicalUnits());
                }

                if (paddingLeft == null)
                {
                    paddingLeft = ObjectToLength(null, KeepPhysicalUnits());
                }

                // Top and bottom default to Length.UNDEFINED when unset, while margins pass no
                // default.
                var paddingTop = ObjectToLength(Style().GetAttributeObject(CSSName.PADDING_TOP, Length.UNDEFINED), KeepPhysicalUnits());
                var paddingBottom = ObjectToLength(Style().GetAttributeObject(CSSName.PADDING_BOTTOM, Length.UNDEFINED), KeepPhysicalUnits());
                paddings = GetLengthFactory().Instance(paddingRight, paddingTop, paddingLeft, paddingBottom);
            }

            return paddings;
        }
    }
}

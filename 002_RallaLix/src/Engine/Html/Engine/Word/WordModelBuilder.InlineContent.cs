/*
 * Turns the fragments of laid-out lines into Word model inline items: text runs, checkbox glyphs,
 * images, sized placeholder images and shapes. EmitLineFragments first asks BuildGradientShapes
 * for one shape per gradient-backed inline box. It then walks the line in logical order, inserting
 * each shape just before the first text run under its box and routing every other fragment by box
 * kind. Inline blocks go, in turn, to TryEmitInlineBlockLine when IsSimpleInlineBlock accepts
 * them, then to a placeholder, a registered shape, a border-box image, and finally FlattenBlock.
 * AddFormControlShape separately builds a positioned text box holding a form field or list-box
 * rows. Builder state such as listMarkerEmitted, insideTable, segmentPages, processedInlineBoxes
 * and lastListId steers these choices.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Word
{
	using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;

    public sealed partial class WordModelBuilder
    {
        /// <summary>Attribute names and values of form inputs.</summary>
        private static class HTML
        {
            /// <summary>Never filled: the members read from here are hidden strings.</summary>
            private static string[] slots;

            public const string ATTR_TYPE = "type";
            public const string ATTR_CHECKED = "checked";
            public const string ATTR_VALUE_TEXT = "text";
            public const string ATTR_VALUE_CHECKBOX = "checkbox";
            /// <summary>
            /// Read by CheckableInputType as the only input type accepted besides checkbox, and by
            /// EmitLineFragments to set the CheckBox's second flag.
            /// </summary>
            internal static string ATTR_VALUE_ON => slots[0];
        }

        // Builds one shape per inline box on the line whose style has a gradient background. The shape covers the
        // box's fragments plus its padding and border and is placed behind the text.
        private Map<InlineBox, WordModel.Shape> BuildGradientShapes(LineBox line)
        {
            // Keyed by reference, so two distinct InlineBox objects that compare equal still each
            // get their own shape.
            Map<InlineBox, WordModel.Shape> shapes = new IdentityHashMap<InlineBox, WordModel.Shape>();
            // An empty map makes EmitLineFragments skip shape insertion entirely, so no gradient
            // shapes are made for list-marker lines, inside tables or for lines without fragments.
            if (listMarkerEmitted || insideTable || tableCellDepth > 0 || ((Collection<InlineFragment>)line.fragments).IsEmpty())
            {
                return shapes;
            }
            // Insertion order is kept, so boxes are later visited in the order their first
            // fragment appears on the line.
            Map<InlineBox, Rectangle2D.Float> boundsByBox = new LinkedHashMap<InlineBox, Rectangle2D.Float>();
            // Only boxes whose first or last fragment lies on this line get their left or right
            // padding and border added, so a box split over several lines gets the left extra only
            // where it starts and the right extra only where it ends.
            Set<InlineBox> startingBoxes = Collections.NewSetFromMap<InlineBox>((Map<InlineBox, bool?>)new IdentityHashMap<InlineBox, bool?>());
            Map<InlineBox, InlineFragment> firstTextFragments = new IdentityHashMap<InlineBox, InlineFragment>();
            Set<InlineBox> endingBoxes = Collections.NewSetFromMap<InlineBox>((Map<InlineBox, bool?>)new IdentityHashMap<InlineBox, bool?>());
            foreach (InlineFragment fragment in line.fragments)
            {
                if (fragment.box is InlineBox && fragment.startsBox)
                {
                    ((Collection<InlineBox>)startingBoxes).Add((InlineBox)fragment.box);
                }
                if (fragment.box is InlineBox && fragment.endsBox)
                {
                    ((Collection<InlineBox>)endingBoxes).Add((InlineBox)fragment.box);
                }
                // Static-position markers are left out so they cannot stretch a box's bounds.
                if (fragment.ancestors != null && !fragment.staticPositionMarker)
                {
                    // Every gradient-backed ancestor collects the fragment's rectangle, so nested
                    // gradient boxes each get their own, possibly overlapping, shape.
                    foreach (InlineBox ancestor in fragment.ancestors)
                    {
                        if (ancestor.style != null && GradientAverageColor(ancestor.style) != null)
                        {
                            Rectangle2D.Float existing = boundsByBox.Get(ancestor);
                            Rectangle2D.Float fragmentBounds = new Rectangle2D.Float(fragment.x, fragment.y, fragment.width, fragment.height);
                            // Remembers the first fragment with non-empty text under this box; it
                            // later sets the shape's relX.
                            if (!firstTextFragments.ContainsKey(ancestor) && fragment.text != null && !JString.IsEmpty(fragment.text))
                            {
                                firstTextFragments.Put(ancestor, fragment);
                            }
                            // The first fragment seeds the bounds and later ones are unioned in
                            // place, e.g. fragments at x=10 width 20 and x=40 width 15 give x=10
                            // width 45.
                            if (existing == null)
                            {
                                boundsByBox.Put(ancestor, fragmentBounds);
                            }
                            else
                            {
                                ((Rectangle2D)existing).Add((Rectangle2D)fragmentBounds);
                            }
                        }
                    }
                }
            }
            foreach (Map.Entry<InlineBox, Rectangle2D.Float> entry in boundsByBox.EntrySet())
            {
                InlineBox box = entry.GetKey();
                Rectangle2D.Float value = entry.GetValue();
                // Example: a starting box with padding.left 4 and border.left 1 gets leftExtra 5,
                // so the area begins 5 units left of its first fragment and is 5 units wider.
                float leftExtra = ((Collection<InlineBox>)startingBoxes).Contains(box) ? (box.padding.left + box.border.left) : 0f;
                float rightExtra = ((Collection<InlineBox>)endingBoxes).Contains(box) ? (box.padding.right + box.border.right) : 0f;
                // Top and bottom padding and border are always added, whether or not the box
                // starts or ends on this line.
                Rectangle2D.Float area = new Rectangle2D.Float(value.x - leftExtra, value.y - box.padding.top - box.border.top, value.width + leftExtra + rightExtra, value.height + box.padding.top + box.padding.bottom + box.border.top + box.border.bottom);
                WordModel.Gradient gradient = GradientOf(box.style, area, area);
                // A null gradient or an empty area yields no shape, and the box is then not added
                // to processedInlineBoxes.
                if (gradient != null && area.width > 0f && area.height > 0f)
                {
                    // The index is clamped to the last segment page, so an area lying past the
                    // final page is placed on it.
                    int pageIndex = JMath.Min(PageIndexAt(area.y), ((Collection<Page>)segmentPages).Size() - 1);
                    Page page = segmentPages.Get(pageIndex);
                    PageSize pageSize = ScaledPageSize(page);
                    WordModel.Shape shape = new WordModel.Shape
                    {
                        gradient = gradient,
                        behind = true,
                        props = new WordModel.RunProps()
                    };
                    shape.x = ToTwips(pageSize.GetMarginLeft() + area.x);
                    // The vertical position is made relative to the page's content top and then
                    // offset by the top margin.
                    shape.y = ToTwips(pageSize.GetMarginTop() + area.y - page.GetContentTop());
                    shape.width = ToTwips(area.width);
                    shape.height = ToTwips(area.height);
                    float radius = 0f;
                    // Only the largest of the four corner radii is used, clamped to half the
                    // shorter side; e.g. a 20 radius on a 30 by 16 area becomes 8.
                    foreach (string corner in new string[] { CSSName.BORDER_TOP_LEFT_RADIUS, CSSName.BORDER_TOP_RIGHT_RADIUS, CSSName.BORDER_BOTTOM_LEFT_RADIUS, CSSName.BORDER_BOTTOM_RIGHT_RADIUS })
                    {
                        radius = JMath.Max(radius, box.style.Length(corner, area.width, 0f));
                    }
                    shape.radius = ToTwips(JMath.Min(radius, JMath.Min(area.width, area.height) / 2f));
                    InlineFragment textFragment = firstTextFragments.Get(box);
                    // Boxes without a text fragment on this line keep the default anchor; since
                    // EmitLineFragments only inserts shapes ahead of text runs, such shapes are
                    // never emitted.
                    if (textFragment != null)
                    {
                        shape.anchor = 2;
                        // Example: area.x 45 with the first text fragment at x 50 gives
                        // ToTwips(-5).
                        shape.relX = ToTwips(area.x - textFragment.x);
                    }
                    shapes.Put(box, shape);
                    ((Collection<InlineBox>)processedInlineBoxes).Add(box);
                }
            }
            return shapes;
        }

        /// <summary>
        /// Appends the items for one line to target; shift is added to every vertical rise so the
        /// whole line can be moved, and paragraph receives bookmarks.
        /// </summary>
        private void EmitLineFragments(LineBox line, BlockBox block, WordModel.Line target, WordModel.Paragraph paragraph, float shift)
        {
            // Shapes are taken out of this map with Remove, so each is added at most once, ahead
            // of the first text run whose ancestors include its box.
            Map<InlineBox, WordModel.Shape> gradientShapes = BuildGradientShapes(line);
            // Absolute baseline of the line; each item's rise is this minus its own baseline (or
            // bottom) plus shift. Example: line.y 100 and baseline 12 give 112; a fragment at y
            // 104 with baseline 10 sits at 114, giving rise -2 + shift.
            float baselineY = line.y + line.baseline;
            foreach (InlineFragment fragment in LogicalOrder(line.fragments))
            {
                // Static-position markers and non-text boxes captured as pictures produce no output.
                if (fragment.staticPositionMarker || (fragment.text == null && fragment.box != null && IsCaptured(fragment.box)))
                {
                    continue;
                }
                if (fragment.text != null)
                {
                    if (JString.IsEmpty(fragment.text))
                    {
                        continue;
                    }
                    // Text without a styled box falls back to the block's style, and a fragment
                    // without a font gets one resolved from that style.
                    RallaLix.Engine.Html.Engine.Css.ComputedStyle computedStyle = (fragment.box != null && fragment.box.style != null) ? fragment.box.style : block.style;
                    RallaLix.Awt.Font font = fragment.font ?? htmlEngine.GetFontResolver().Resolve(computedStyle);
                    float rise = baselineY - (fragment.y + fragment.baseline) + shift;
                    WordModel.RunProps props = BuildRunProps(computedStyle, font, fragment, rise, block);
                    if (!gradientShapes.IsEmpty() && fragment.ancestors != null)
                    {
                        foreach (InlineBox ancestor in fragment.ancestors)
                        {
                            WordModel.Shape shape = gradientShapes.Remove(ancestor);
                            if (shape != null)
                            {
                                ((Collection<WordModel.Inline>)target.items).Add(shape);
                            }
                        }
                    }
                    AppendText(target, FragmentText(fragment), props);
                    // Bookmarks are added only from the fragment that starts its box, so a box
                    // split over lines adds them once.
                    if (fragment.startsBox)
                    {
                        AddBookmarks(fragment, paragraph);
                    }
                }
                else if (fragment.box is ReplacedBox && CheckableInputType((ReplacedBox)fragment.box) != null)
                {
                    ReplacedBox input = (ReplacedBox)fragment.box;
                    // The glyph is sized from the box height and lowered a little more; e.g. a
                    // border height of 12 gives a glyph size of 15 and an extra drop of 1.8.
                    float glyphSize = input.BorderHeight() / 0.8f;
                    float bottom = input.BorderTop() + input.BorderHeight();
                    WordModel.RunProps props = BuildRunProps(block.style, (RallaLix.Awt.Font)null, fragment, baselineY - bottom + shift - glyphSize * 0.12f, block);
                    // The size never goes below 2 even for very small boxes.
                    props.size = JMath.Max(2, ToHalfPoints(glyphSize));
                    // Only the presence of the checked attribute counts, not its value; the two
                    // colour constants pick the checked or unchecked look.
                    bool isChecked = input.element.HasAttribute(HTML.ATTR_CHECKED);
                    props.color = isChecked ? 1733608 : 7763574;
                    // Left and right margins become indents around the item, which keeps
                    // horizontal spacing; the same pattern repeats for every image and shape
                    // below.
                    AppendIndent(target, input.margin.left);
                    ((Collection<WordModel.Inline>)target.items).Add(new WordModel.CheckBox(isChecked, JString.Equals(HTML.ATTR_VALUE_ON, CheckableInputType(input)), props));
                    AppendIndent(target, input.margin.right);
                }
                else if (fragment.box is ReplacedBox)
                {
                    ReplacedBox replacedBox = (ReplacedBox)fragment.box;
                    // Form controls, and every replaced box when listMarkerEmitted is set, get a sized
                    // placeholder here instead of their rendered image.
                    WordModel.Image image = IsFormControl(replacedBox) || listMarkerEmitted ? PlaceholderImage(replacedBox) : InlineImage(replacedBox);
                    // A null image means the fragment produces no output.
                    if (image != null)
                    {
                        // The rise aligns the bottom of the border box with the line baseline.
                        float bottom = fragment.box.BorderTop() + fragment.box.BorderHeight();
                        image.props = BuildRunProps(block.style, (RallaLix.Awt.Font)null, fragment, baselineY - bottom + shift, block);
                        AppendIndent(target, fragment.box.margin.left);
                        ((Collection<WordModel.Inline>)target.items).Add(image);
                        AppendIndent(target, fragment.box.margin.right);
                    }
                }
                else if (fragment.box is BlockBox)
                {
                    BlockBox inlineBlock = (BlockBox)fragment.box;
                    // While listMarkerEmitted is set, inline blocks always become sized
                    // placeholders.
                    if (listMarkerEmitted)
                    {
                        WordModel.Image image = PlaceholderImage(inlineBlock);
                        float bottom = inlineBlock.BorderTop() + inlineBlock.BorderHeight();
                        image.props = BuildRunProps(block.style, (RallaLix.Awt.Font)null, fragment, baselineY - bottom + shift, block);
                        AppendIndent(target, inlineBlock.margin.left);
                        ((Collection<WordModel.Inline>)target.items).Add(image);
                        AppendIndent(target, inlineBlock.margin.right);
                    }
                    else if (!IsBlockLike(inlineBlock) || !TryEmitInlineBlockLine(inlineBlock, target, baselineY + shift))
                    {
                        // Boxes for which Panel returns a value become placeholders instead of
                        // being flattened.
                        if (Panel(inlineBlock) != null)
                        {
                            WordModel.Image image = PlaceholderImage(inlineBlock);
                            float bottom = inlineBlock.BorderTop() + inlineBlock.BorderHeight();
                            image.props = BuildRunProps(block.style, (RallaLix.Awt.Font)null, fragment, baselineY - bottom + shift, block);
                            AppendIndent(target, inlineBlock.margin.left);
                            ((Collection<WordModel.Inline>)target.items).Add(image);
                            AppendIndent(target, inlineBlock.margin.right);
                        }
                        else
                        {
                            if (IsBlockLike(inlineBlock))
                            {
                                // A shape is only built for inline blocks registered in emittedBlockBoxes.
                                WordModel.Shape shape = ((Collection<Box>)emittedBlockBoxes).Contains(inlineBlock) ? InlineShapeOf(inlineBlock) : null;
                                if (shape != null)
                                {
                                    float bottom = inlineBlock.BorderTop() + inlineBlock.BorderHeight();
                                    shape.props = BuildRunProps(block.style, (RallaLix.Awt.Font)null, fragment, baselineY - bottom + shift, block);
                                    if (shape.inlineFallback != null)
                                    {
                                        // The fallback shares the very same props object as the
                                        // shape, so later changes to one affect both.
                                        shape.inlineFallback.props = shape.props;
                                    }
                                    AppendIndent(target, inlineBlock.margin.left);
                                    ((Collection<WordModel.Inline>)target.items).Add(shape);
                                    AppendIndent(target, inlineBlock.margin.right);
                                    // Once a shape or image is emitted, continue skips
                                    // FlattenBlock for this fragment.
                                    continue;
                                }
                                // When no shape is available, the border box is emitted as an
                                // image instead, if BorderBoxImage gives one.
                                WordModel.Image image = BorderBoxImage((Box)inlineBlock);
                                if (image != null)
                                {
                                    float bottom = inlineBlock.BorderTop() + inlineBlock.BorderHeight();
                                    image.props = BuildRunProps(block.style, (RallaLix.Awt.Font)null, fragment, baselineY - bottom + shift, block);
                                    AppendIndent(target, inlineBlock.margin.left);
                                    ((Collection<WordModel.Inline>)target.items).Add(image);
                                    AppendIndent(target, inlineBlock.margin.right);
                                    continue;
                                }
                            }
                            // Last resort, also reached directly by inline blocks that are not
                            // block-like: the block's content is flattened into the line.
                            FlattenBlock(inlineBlock, target, block, baselineY + shift);
                        }
                    }
                }
            }
        }

        // Handles single-line non-table block boxes: paints a flat background, an all-around
        // border and outer padding around the line, and emits the inline children once.
        // Returns false to fall back to the regular paragraph handling.
        private bool TryEmitInlineBlockLine(BlockBox box, WordModel.Line target, float baselineY)
        {
            // Everything below relies on IsSimpleInlineBlock, which guarantees exactly one line
            // and a uniform border.
            if (!IsSimpleInlineBlock(box)) return false;
            RallaLix.Engine.Html.Engine.Css.ComputedStyle computedStyle = box.style;
            // Safe because IsSimpleInlineBlock checked that there is exactly one line.
            LineBox lineBox = box.lines.Get(0);
            WordModel.Border border = null;
            float top = box.border.top;
            bool hasBorder = top > 0f || box.border.left > 0f || box.border.bottom > 0f || box.border.right > 0f;
            if (hasBorder)
            {
                // The top side stands for all four, since IsSimpleInlineBlock already required
                // every side to match it in width, colour and style.
                border = ToWordBorder(computedStyle, CSSName.BORDER_TOP_COLOR, top);
            }
            // -1 means no background; runs only receive a background when it is 0 or more.
            int background = -1;
            if (HasBackgroundColor(computedStyle))
            {
                // The mask keeps the low 24 bits of the RGB value and drops alpha.
                background = computedStyle.Color(CSSName.BGCOLOR).GetRGB() & 0xFFFFFF;
            }
            AppendIndent(target, box.margin.left);
            float lineStart = ContentLeft(lineBox);
            float lineEnd = ContentRight(lineBox);
            // The left padding run also covers any gap between the box edge and the line content;
            // e.g. padding 4, box.x 100 and content starting at 103 give a width of 7.
            AddPaddingRun(target, box.padding.left + JMath.Max(0f, lineStart - box.x), border, background);
            // Fragments are taken in stored order, not through LogicalOrder, and only non-empty
            // text is emitted.
            foreach (InlineFragment fragment in lineBox.fragments)
            {
                if (fragment.text != null && !JString.IsEmpty(fragment.text))
                {
                    RallaLix.Engine.Html.Engine.Css.ComputedStyle fragmentStyle = (fragment.box != null && fragment.box.style != null) ? fragment.box.style : computedStyle;
                    RallaLix.Awt.Font font = fragment.font ?? htmlEngine.GetFontResolver().Resolve(fragmentStyle);
                    // baselineY already carries the caller's shift, so it is not added again here.
                    WordModel.RunProps props = BuildRunProps(fragmentStyle, font, fragment, baselineY - (fragment.y + fragment.baseline), box);
                    props.border = border;
                    if (background >= 0)
                    {
                        props.background = background;
                    }
                    AppendText(target, FragmentText(fragment), props);
                }
            }
            // Mirrors the left side: right padding plus any gap between the line content end and
            // the box's right edge.
            AddPaddingRun(target, box.padding.right + JMath.Max(0f, box.x + box.width - lineEnd), border, background);
            AppendIndent(target, box.margin.right);
            return true;
        }

        // A non-table block with exactly one line, no block or replaced children, no background, no rounded
        // corners, little vertical padding and either a uniform border or none.
        private bool IsSimpleInlineBlock(BlockBox box)
        {
            // Rejects tables, anything but a single line, missing style, a non-identity transform,
            // and top or bottom padding over 3.
            if (box.kind.GetValueOrDefault() == BlockBox.Kind.TABLE || ((Collection<LineBox>)box.lines).Size() != 1 || box.style == null || NonIdentityTransform(box, box.style) != null || box.padding.top > 3f || box.padding.bottom > 3f)
            {
                return false;
            }
            // Block or replaced children cannot be expressed as plain runs, so any such child
            // rejects the box.
            foreach (Box child in box.GetChildren())
            {
                if (child is BlockBox || child is ReplacedBox)
                {
                    return false;
                }
            }
            RallaLix.Engine.Html.Engine.Css.ComputedStyle computedStyle = box.style;
            RallaLix.Engine.Html.Engine.Css.CssValue backgroundImage = computedStyle.Get(CSSName.BACKGROUND_IMAGE);
            RallaLix.Engine.Html.Engine.Css.CssValue backgroundColor = computedStyle.Get(CSSName.BACKGROUND_COLOR);
            // Any background image or background colour that is not none rejects the box.
            if ((backgroundImage != null && !backgroundImage.IsNone()) || (backgroundColor != null && !backgroundColor.IsNone()))
            {
                return false;
            }
            foreach (string corner in new string[] { CSSName.BORDER_TOP_LEFT_RADIUS, CSSName.BORDER_TOP_RIGHT_RADIUS, CSSName.BORDER_BOTTOM_LEFT_RADIUS, CSSName.BORDER_BOTTOM_RIGHT_RADIUS })
            {
                // Corners up to 0.5 still count as square.
                if (computedStyle.Length(corner, box.width, 0f) > 0.5f)
                {
                    return false;
                }
            }
            LineBox lineBox = box.lines.Get(0);
            // The box may be at most 1.5 taller than its line.
            if (box.height > lineBox.height + 1.5f)
            {
                return false;
            }
            foreach (InlineFragment fragment in lineBox.fragments)
            {
                // Each text fragment with a font also limits the height; e.g. a 10 size font
                // allows at most 14.5.
                if (fragment.text != null && !JString.IsEmpty(JString.Trim(fragment.text)) && fragment.font != null && box.height > fragment.font.GetSize2D() * 1.3f + 1.5f)
                {
                    return false;
                }
            }
            WordModel.Border border = null;
            float top = box.border.top;
            if (top > 0f || box.border.left > 0f || box.border.bottom > 0f || box.border.right > 0f)
            {
                // All four border widths must match the top width within 0.1.
                if (JMath.Abs(box.border.left - top) > 0.1f || JMath.Abs(box.border.bottom - top) > 0.1f || JMath.Abs(box.border.right - top) > 0.1f)
                {
                    return false;
                }
                border = ToWordBorder(computedStyle, CSSName.BORDER_TOP_COLOR, top);
                WordModel.Border[] sides = new WordModel.Border[]
                {
                    ToWordBorder(computedStyle, CSSName.BORDER_RIGHT_COLOR, top),
                    ToWordBorder(computedStyle, CSSName.BORDER_BOTTOM_COLOR, top),
                    ToWordBorder(computedStyle, CSSName.BORDER_LEFT_COLOR, top)
                };
                foreach (WordModel.Border side in sides)
                {
                    // Every side must convert to a border with the same colour and style as the
                    // top; a null conversion anywhere rejects the box.
                    if (border == null || side == null || side.color != border.color || !JString.Equals(side.style, (object)border.style))
                    {
                        return false;
                    }
                }
            }
            // Accepted only when there is something to paint: a uniform border, or a value for
            // which HasBackgroundColor(computedStyle) holds.
            return border != null || HasBackgroundColor(computedStyle);
        }

        /// <summary>
        /// Decides whether a replaced box is drawn as a form control; nothing counts as one inside
        /// a table, while outlines are suppressed, or without an element.
        /// </summary>
        private bool IsFormControl(ReplacedBox box)
        {
            if (insideTable || outlineSuppressed || box.element == null)
            {
                return false;
            }
            // Textarea and select count whatever their attributes.
            if (box.element.IsAny(new string[] { CSSName.TEXTAREA, CSSName.SELECT }))
            {
                return true;
            }
            // The type is lower-cased with the English locale so the match does not depend on the
            // culture. The accepted types come from FormControlInputTypes.
            return box.element.Is_(CSSName.INPUT) && ((Collection<string>)FormControlInputTypes).Contains(JString.ToLowerCase(box.element.GetAttribute(HTML.ATTR_TYPE, HTML.ATTR_VALUE_TEXT), Locale.ENGLISH));
        }

        // Collects the form-control replaced boxes nested inside inline boxes.
        private void CollectInlineReplacedBoxes(Box parent, List<ReplacedBox> result)
        {
            // Recursion goes only through InlineBox children; block children are never searched,
            // and boxes already captured are skipped.
            foreach (Box box in parent.GetChildren())
            {
                if (box is ReplacedBox && IsFormControl((ReplacedBox)box) && !IsCaptured(box))
                {
                    ((Collection<ReplacedBox>)result).Add((ReplacedBox)box);
                }
                else if (box is InlineBox)
                {
                    CollectInlineReplacedBoxes(box, result);
                }
            }
        }

        private WordModel.Image PlaceholderImage(Box box)
        {
            // The 1x1 image is created once and its id cached in lastListId. Every later placeholder
            // reuses that id with its own size.
            if (lastListId < 0)
            {
                // If registration fails, the box falls back to its real rendering and lastListId
                // stays negative, so the next call tries again.
                WordModel.Image image = RegisterImage(new BufferedImage(1, 1, BufferedImage.TYPE_INT_ARGB), 1f, 1f);
                if (image == null)
                {
                    return (!(box is ReplacedBox)) ? BorderBoxImage(box) : InlineImage((ReplacedBox)box);
                }
                lastListId = image.id;
            }
            // Width and height are at least 1 even for empty boxes.
            return new WordModel.Image()
            {
                id = lastListId,
                width = JMath.Max(1, ToTwips(box.BorderWidth())),
                height = JMath.Max(1, ToTwips(box.BorderHeight()))
            };
        }

        // Generates a text box for an input, textarea or select, holding either a form text field (with the
        // options of a drop-down) or the visible rows of a list box, anchored at the element's box on its page.
        private void AddFormControlShape(ReplacedBox box, WordModelBuilder.Frame frame)
        {
            // Positions and fills a text box for the control; too small boxes or boxes without a
            // style produce nothing.
            Rectangle2D.Float bounds = box.BorderRect();
            RallaLix.Engine.Html.Engine.Css.ComputedStyle computedStyle = box.style;
            if (bounds.width < 0.5f || bounds.height < 0.5f || computedStyle == null)
            {
                return;
            }
            // Only the page lookup is clamped to the segment pages; the raw pageIndex is what is
            // passed to PlaceInline.
            int pageIndex = PageIndexAt(bounds.y);
            Page page = segmentPages.Get(JMath.Min(pageIndex, ((Collection<Page>)segmentPages).Size() - 1));
            PageSize pageSize = ScaledPageSize(page);
            WordModel.Shape shape = new WordModel.Shape();
            // The widest border side supplies the outline colour and width; on ties the earlier
            // side in the order top, left, bottom, right is kept, since each comparison is strict.
            string colorProperty = CSSName.BORDER_TOP_COLOR;
            float borderWidth = box.border.top;
            if (box.border.left > borderWidth)
            {
                colorProperty = CSSName.BORDER_LEFT_COLOR;
                borderWidth = box.border.left;
            }
            if (box.border.bottom > borderWidth)
            {
                colorProperty = CSSName.BORDER_BOTTOM_COLOR;
                borderWidth = box.border.bottom;
            }
            if (box.border.right > borderWidth)
            {
                colorProperty = CSSName.BORDER_RIGHT_COLOR;
                borderWidth = box.border.right;
            }
            shape.line = ToWordBorder(computedStyle, colorProperty, borderWidth);
            if (HasBackgroundColor(computedStyle))
            {
                shape.fill = computedStyle.Color(CSSName.BGCOLOR).GetRGB() & 0xFFFFFF;
            }
            // The shape is shrunk by half the line width on each side; e.g. a 2 wide border on a
            // 100 wide box gives x + 1 and width 98.
            float halfLine = (shape.line != null) ? (borderWidth / 2f) : 0f;
            shape.x = ToTwips(pageSize.GetMarginLeft() + bounds.x + halfLine);
            // The vertical position includes an extra fixed offset of 3 besides the half line.
            shape.y = ToTwips(pageSize.GetMarginTop() + bounds.y - page.GetContentTop() + halfLine + 3f);
            shape.width = ToTwips(bounds.width - 2f * halfLine);
            shape.height = ToTwips(bounds.height - 2f * halfLine);
            // Each inset is the part of the border not taken by the half line, plus that side's
            // padding.
            shape.insetLeft = ToTwips(JMath.Max(0f, box.border.left - halfLine) + box.padding.left);
            shape.insetTop = ToTwips(JMath.Max(0f, box.border.top - halfLine) + box.padding.top);
            shape.insetRight = ToTwips(JMath.Max(0f, box.border.right - halfLine) + box.padding.right);
            shape.insetBottom = ToTwips(JMath.Max(0f, box.border.bottom - halfLine) + box.padding.bottom);
            bool isTextArea = box.element.Is_(CSSName.TEXTAREA);
            bool isListBox = box.element.Is_(CSSName.SELECT) && box.listRows > 1;
            // Only single-line fields are vertically centred; textareas and list boxes are not.
            shape.middle = !isTextArea && !isListBox;
            RallaLix.Awt.Font resolved = htmlEngine.GetFontResolver().Resolve(computedStyle);
            WordModel.RunProps props = BuildRunProps(computedStyle, resolved, (InlineFragment)null, 0f, (BlockBox)null);
            // Placeholder text gets a fixed colour in place of the style's colour.
            if (box.placeholder)
            {
                props.color = 7697781;
            }
            List<WordModel.Block> blocks = new ArrayList<WordModel.Block>();
            List<SelectOptions.Row> rows;
            // Non-select elements have no rows, so options stays empty and the form-field path is
            // taken.
            if (!box.element.Is_(CSSName.SELECT))
            {
                rows = new ArrayList<SelectOptions.Row>();
            }
            else
            {
                rows = SelectOptions.Rows(box.element);
            }
            List<string> options = new ArrayList<string>();
            // Group labels appear as list-box rows but are left out of the drop-down options.
            foreach (SelectOptions.Row row in rows)
            {
                if (!row.groupLabel)
                {
                    ((Collection<string>)options).Add(row.text);
                }
            }
            float lineHeight = computedStyle.LineHeight();
            if (isListBox)
            {
                float innerHeight = box.BorderHeight() - box.border.top - box.border.bottom - box.padding.top - box.padding.bottom;
                // Example: an inner height of 60 with line height 18 gives 3.33, floored to 3; the
                // 0.01 keeps an exact fit like 54/18 from rounding down to 2. The line height is
                // taken as at least 1.
                int visibleRows = JMath.Max(1, JavaCast.ToInt(JMath.Floor((double)(innerHeight / JMath.Max(1f, lineHeight) + 0.01f))));
                // With several selected rows, the last one wins.
                int selectedIndex = -1;
                for (int i = 0; i < ((Collection<SelectOptions.Row>)rows).Size(); i++)
                {
                    if (rows.Get(i).selected)
                    {
                        selectedIndex = i;
                    }
                }
                // Scrolls so the selected row is the last visible one; e.g. selected row 5, 3
                // visible rows and 10 rows give min(3, 7) = 3. Max(0, ...) covers lists with fewer
                // rows than fit.
                int firstRow = (selectedIndex >= visibleRows) ? JMath.Min(selectedIndex - visibleRows + 1, ((Collection<SelectOptions.Row>)rows).Size() - visibleRows) : 0;
                // Every row from firstRow to the end is emitted, not just visibleRows of them.
                foreach (SelectOptions.Row row in rows.SubList(JMath.Max(0, firstRow), ((Collection<SelectOptions.Row>)rows).Size()))
                {
                    WordModel.Paragraph paragraph = NewParagraph();
                    paragraph.lineHeight = ToTwips(lineHeight);
                    paragraph.lineHeightAtLeast = false;
                    WordModel.Line line = new WordModel.Line();
                    WordModel.RunProps rowProps = props;
                    if (row.groupLabel || row.selected)
                    {
                        // Fresh props are built so bold and background do not leak into the shared
                        // props used by other rows.
                        rowProps = BuildRunProps(computedStyle, resolved, (InlineFragment)null, 0f, (BlockBox)null);
                        rowProps.bold = row.groupLabel;
                        if (row.selected)
                        {
                            rowProps.background = 13553358;
                        }
                    }
                    ((Collection<WordModel.Inline>)line.items).Add(new WordModel.Text(row.text, rowProps));
                    ((Collection<WordModel.Line>)paragraph.lines).Add(line);
                    ((Collection<WordModel.Block>)blocks).Add(paragraph);
                }
            }
            else
            {
                WordModel.Paragraph paragraph = NewParagraph();
                paragraph.lineHeight = ToTwips(lineHeight);
                paragraph.lineHeightAtLeast = false;
                // A missing label becomes a single space.
                WordModel.FormText formText = new WordModel.FormText((box.label == null) ? " " : box.label, props);
                formText.multiLine = isTextArea;
                if (box.element.Is_(CSSName.SELECT) && !((Collection<string>)options).IsEmpty())
                {
                    // Options are set only for a select that has at least one non-label row.
                    formText.options = options;
                }
                WordModel.Line line = new WordModel.Line();
                ((Collection<WordModel.Inline>)line.items).Add(formText);
                ((Collection<WordModel.Line>)paragraph.lines).Add(line);
                ((Collection<WordModel.Block>)blocks).Add(paragraph);
            }
            shape.blocks = blocks;
            shape.props = new WordModel.RunProps();
            PlaceInline((WordModel.Inline)shape, bounds.y, pageIndex, frame);
        }

        /// <summary>
        /// Returns the lower-cased type for checkbox inputs and for the one other type held in
        /// ATTR_VALUE_ON, and null for anything else.
        /// </summary>
        private static string CheckableInputType(ReplacedBox box)
        {
            if (box.element == null || !box.element.Is_(CSSName.INPUT))
            {
                return null;
            }
            string type = JString.ToLowerCase(box.element.GetAttribute(HTML.ATTR_TYPE, HTML.ATTR_VALUE_TEXT), Locale.ENGLISH);
            if (!JString.Equals(type, (object)HTML.ATTR_VALUE_CHECKBOX) && !JString.Equals(type, (object)HTML.ATTR_VALUE_ON))
            {
                return null;
            }
            return type;
        }

        /// <summary>
        /// Emits a width-only spacer run carrying the border and background, so padding shows in
        /// the same frame as the text.
        /// </summary>
        private void AddPaddingRun(WordModel.Line target, float width, WordModel.Border border, int background)
        {
            // Widths under 0.5 add nothing.
            if (width < 0.5f)
            {
                return;
            }
            // One no-break space at size 2 is stretched by letter spacing of ToTwips(width) minus
            // 5, floored at 0.
            WordModel.RunProps props = new WordModel.RunProps
            {
                size = 2,
                letterSpacing = JMath.Max(0, ToTwips(width) - 5),
                border = border,
                background = background
            };
            ((Collection<WordModel.Inline>)target.items).Add(new WordModel.Text(NoBreakSpace, props));
        }
    }
}

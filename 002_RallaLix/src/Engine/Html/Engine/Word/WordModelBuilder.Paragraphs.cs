/*
 * Converts a laid-out block's line boxes into word-model paragraphs. EmitBlockLines cuts the
 * block's lines into runs at vertical gaps or left-edge shifts and hands each run to
 * EmitParagraph. EmitParagraph drops clipped lines, places the paragraph on its page and derives
 * alignment, indents, line height and any pending list marker. It then emits each line, starting a
 * continuation paragraph from ContinueParagraph whenever line height, page or section changes.
 * Shared state threads through frame.cursor, frame.out_, frame.marker, currentPageIndex and
 * currentSection, and lines crossing a page bottom are replaced by per-page vector images.
 */
namespace RallaLix.Engine.Html.Engine.Word
{
    public sealed partial class WordModelBuilder
    {
        /// <summary>
        /// Index runs from 1 to Size inclusive, and each step decides whether a paragraph boundary
        /// falls before lines[index]. The extra step at index == Size always splits, which flushes
        /// the last run. An empty line list never enters the loop and emits nothing. Only the first
        /// run gets isFirst true.
        /// </summary>
        private void EmitBlockLines(RallaLix.Engine.Html.Engine.Layout.BlockBox block, WordModelBuilder.Frame frame)
        {
            Java.Util.List<RallaLix.Engine.Html.Engine.Layout.LineBox> lines = block.lines;
            int start = 0;
            bool first = true;
            for (int index = 1; index <= ((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines).Size(); index++)
            {
                bool split = index == ((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines).Size();
                // A vertical gap ends the paragraph: with the previous bottom at 120, a next line
                // at y 121 splits, but one at 120.4 does not.
                if (!split && lines.Get(index).y > lines.Get(index - 1).Bottom() + 0.5f)
                {
                    split = true;
                }
                else if (!split && this.IsStartAligned(block))
                {
                    float previousLeft = ContentLeft(lines.Get(index - 1));
                    float currentLeft = ContentLeft(lines.Get(index));
                    bool hangingFirst = (index == 1) && ((((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines).Size() == 2) || (Java.Lang.JMath.Abs(ContentLeft(lines.Get(2)) - currentLeft) <= 0.5f));
                    // At later indices, any left-edge shift over 0.5 starts a new paragraph.
                    split = (Java.Lang.JMath.Abs(currentLeft - previousLeft) > 0.5f) && !hangingFirst;
                }
                if (split)
                {
                    // SubList is half-open, so the run covers lines start through index - 1.
                    this.EmitParagraph(block, frame, lines.SubList(start, index), first);
                    first = false;
                    start = index;
                }
            }
        }

        /// <summary>
        /// Uses the same keyword tests as EmitParagraph's alignment choice. It returns false for
        /// the keywords EmitParagraph maps to align 1 or 2. Otherwise it returns true for
        /// left-to-right text, and for right-to-left text only when the keyword equals baa.bgq.mb()
        /// or baa.bgq.aHg(). EmitBlockLines therefore splits on left-edge shifts only for
        /// paragraphs that take align 0 or 3.
        /// </summary>
        private bool IsStartAligned(RallaLix.Engine.Html.Engine.Layout.BlockBox block)
        {
            RallaLix.Engine.Html.Engine.Css.ComputedStyle style = block.style;
            // A block without a style falls back to the keyword from baa.bgq.M().
            string textAlign = style == null ? baa.bgq.M() : style.Keyword(baa.bgq.aHA());
            bool rtl = (style != null) && style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
            if (Java.Lang.JString.Equals(textAlign, baa.bgq.Lf()) || Java.Lang.JString.Equals(textAlign, baa.bgq.Lg()) || (Java.Lang.JString.Equals(textAlign, baa.bgq.KU()) && !rtl) || (Java.Lang.JString.Equals(textAlign, baa.bgq.Ku()) & rtl))
            {
                return false;
            }
            return !rtl || Java.Lang.JString.Equals(textAlign, baa.bgq.mb()) || Java.Lang.JString.Equals(textAlign, baa.bgq.aHg());
        }

        private void EmitParagraph(RallaLix.Engine.Html.Engine.Layout.BlockBox block, WordModelBuilder.Frame frame, Java.Util.List<RallaLix.Engine.Html.Engine.Layout.LineBox> lines, bool isFirst)
        {
            // A lowestBlockTop below float.MaxValue acts as a clip. If no line survives it, the
            // method returns before emitting anything and leaves frame.cursor unchanged.
            if (this.lowestBlockTop < float.MaxValue)
            {
                Java.Util.List<RallaLix.Engine.Html.Engine.Layout.LineBox> visible = new Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.LineBox>(((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines).Size());
                foreach (RallaLix.Engine.Html.Engine.Layout.LineBox candidate in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines)
                {
                    // Only lines whose vertical midpoint lies above lowestBlockTop - 0.5 are kept. For
                    // example, with lowestBlockTop 700, a line at y 690 and height 30 has its midpoint at 705
                    // and is dropped.
                    if ((candidate.y + (candidate.height / 2f)) < (this.lowestBlockTop - 0.5f))
                    {
                        ((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)visible).Add(candidate);
                    }
                }
                if (((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)visible).IsEmpty())
                {
                    return;
                }
                lines = visible;
            }
            WordModel.Paragraph paragraph = this.NewParagraph();
            RallaLix.Engine.Html.Engine.Layout.LineBox firstBox = lines.Get(0);
            // The paragraph is placed on its page from the first line's y before the frame's block
            // list is read.
            this.AdvanceToPage(frame, firstBox.y, (WordModel.Block)paragraph);
            Java.Util.List<WordModel.Block> output = this.FrameBlocks(frame);
            // Space before is the distance from the frame cursor to the first line's top, clamped
            // at 0. With the cursor at 100 and y at 112 it is ToTwips(12), and overlapping lines
            // give 0.
            paragraph.spaceBefore = Java.Lang.JMath.Max(0, this.ToTwips(firstBox.y - frame.cursor));
            // alignedStart is one-shot: the first paragraph that sees it drops its space before
            // and clears the flag.
            if (frame.alignedStart)
            {
                paragraph.spaceBefore = 0;
                frame.alignedStart = false;
            }
            RallaLix.Engine.Html.Engine.Css.ComputedStyle style = block.style;
            string textAlign = style == null ? baa.bgq.M() : style.Keyword(baa.bgq.aHA());
            bool rtl = (style != null) && style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
            paragraph.rtl = rtl;
            // Align codes: 1 for the Lf() keyword; 2 for Lg(), for KU() in left-to-right text and
            // for Ku() in right-to-left text; 3 for aHg(). Any other keyword gives 2 in
            // right-to-left text unless it equals mb(), and 0 otherwise.
            if (Java.Lang.JString.Equals(textAlign, baa.bgq.Lf()))
            {
                paragraph.align = 1;
            }
            else if (Java.Lang.JString.Equals(textAlign, baa.bgq.Lg()) || (Java.Lang.JString.Equals(textAlign, baa.bgq.KU()) && !rtl) || (Java.Lang.JString.Equals(textAlign, baa.bgq.Ku()) & rtl))
            {
                paragraph.align = 2;
            }
            else if (Java.Lang.JString.Equals(textAlign, baa.bgq.aHg()))
            {
                paragraph.align = 3;
            }
            else
            {
                paragraph.align = rtl && !Java.Lang.JString.Equals(textAlign, baa.bgq.mb()) ? 2 : 0;
            }
            // firstLeft is the first line's content left, and restLeft is the minimum over the
            // remaining lines. restLeft stays NaN for a one-line paragraph.
            float firstLeft = float.NaN;
            float restLeft = float.NaN;
            for (int lineIndex = 0; lineIndex < ((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines).Size(); lineIndex++)
            {
                float lineLeft = ContentLeft(lines.Get(lineIndex));
                if (!Java.Lang.JFloat.IsNaN(lineLeft))
                {
                    if (lineIndex == 0)
                    {
                        firstLeft = lineLeft;
                    }
                    else if (Java.Lang.JFloat.IsNaN(restLeft) || (lineLeft < restLeft))
                    {
                        restLeft = lineLeft;
                    }
                }
            }
            // Only align 0 and 3 take their left edge from the lines, while align 1 and 2 keep the
            // block edges and no first-line indent. With firstLeft 60 and restLeft 40, left
            // becomes 40 and firstIndent 20. With firstLeft 30 and restLeft 40, left becomes 30
            // and firstIndent 0. A single line keeps left at block.x, and firstIndent is firstLeft
            // - block.x.
            float left = block.x;
            float right = block.x + block.width;
            float firstIndent = 0f;
            if ((paragraph.align == 0) || (paragraph.align == 3))
            {
                if (!Java.Lang.JFloat.IsNaN(restLeft))
                {
                    left = Java.Lang.JMath.Min(restLeft, Java.Lang.JFloat.IsNaN(firstLeft) ? restLeft : firstLeft);
                    firstIndent = Java.Lang.JFloat.IsNaN(firstLeft) ? 0f : (firstLeft - left);
                    left = restLeft <= firstLeft ? restLeft : left;
                    firstIndent = Java.Lang.JFloat.IsNaN(firstLeft) ? 0f : (firstLeft - left);
                }
                else if (!Java.Lang.JFloat.IsNaN(firstLeft))
                {
                    left = block.x;
                    firstIndent = firstLeft - block.x;
                }
            }
            // Indents are measured in twips from the frame's edges, not the block's.
            paragraph.indentLeft = this.ToTwips(left - frame.left);
            paragraph.indentRight = this.ToTwips(frame.right - right);
            paragraph.firstLine = this.ToTwips(firstIndent);
            // The side or sides the text can move toward are widened by this.ToTwips(24f), so lines do
            // not wrap differently from the laid-out page: the right side for start alignment, the
            // left side for end alignment, and both sides for centred text.
            if (paragraph.align == 0)
            {
                paragraph.indentRight -= this.ToTwips(24f);
            }
            else if (paragraph.align == 2)
            {
                paragraph.indentLeft -= this.ToTwips(24f);
            }
            else if (paragraph.align == 1)
            {
                paragraph.indentLeft -= this.ToTwips(24f);
                paragraph.indentRight -= this.ToTwips(24f);
            }
            {
                // maxRight and minLeft start from the paragraph's edges and widen to the content
                // extent of every line.
                float maxRight = right;
                float minLeft = left;
                foreach (RallaLix.Engine.Html.Engine.Layout.LineBox measured in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines)
                {
                    maxRight = Java.Lang.JMath.Max(maxRight, ContentRight(measured));
                    minLeft = Java.Lang.JMath.Min(minLeft, ContentLeft(measured));
                }
                // When content reaches more than 0.5 past the block's right edge, indentRight is
                // pulled outward, possibly to a negative value, so the text area covers maxRight
                // plus slack.
                if (maxRight > (right + 0.5f))
                {
                    // The slack is the larger of this.ToTwips(24f) and 5% of the measured span. For a
                    // span of 600, that is this.ToTwips(30f) when that beats this.ToTwips(24f). End-aligned
                    // paragraphs get no slack, because their right edge is the anchor.
                    int slack = Java.Lang.JMath.Max(this.ToTwips(24f), this.ToTwips((maxRight - minLeft) * 0.05f));
                    paragraph.indentRight = Java.Lang.JMath.Min(paragraph.indentRight, this.ToTwips(frame.right - maxRight) - (paragraph.align == 2 ? 0 : slack));
                }
                // Align 1 and 2 paragraphs whose lines reach left of their edge get the left
                // indent pulled out with ToTwips(24f) of slack. Align 0 and 3 already took left
                // from the lines.
                if ((minLeft < (left - 0.5f)) && (paragraph.align != 0) && (paragraph.align != 3))
                {
                    paragraph.indentLeft = Java.Lang.JMath.Min(paragraph.indentLeft, this.ToTwips(minLeft - frame.left) - this.ToTwips(24f));
                }
                // A pending marker belongs to the first paragraph emitted in the frame after it is
                // set. It is cleared before being applied, so later paragraphs and continuations
                // do not repeat it.
                WordModelBuilder.ListMarkerPending marker = frame.marker;
                if (marker != null)
                {
                    frame.marker = null;
                    this.ApplyListMarker(paragraph, marker, frame, firstLeft, ContentRight(lines.Get(0)));
                }
                float minHeight = float.MaxValue;
                float maxHeight = 0f;
                foreach (RallaLix.Engine.Html.Engine.Layout.LineBox measured in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines)
                {
                    minHeight = Java.Lang.JMath.Min(minHeight, measured.height);
                    maxHeight = Java.Lang.JMath.Max(maxHeight, measured.height);
                }
                paragraph.lineHeight = this.ToTwips(maxHeight);
                bool hasBorderedInline = HasBorderedAtomicInline(lines);
                // Heights differing by more than 0.75 split the paragraph by height only when no
                // atomic inline has a border and all four paragraph border fields are null.
                // Otherwise at-least spacing uses the smallest height. Heights 20, 20, 30 without
                // borders give an exact ToTwips(20) and a continuation at index 2 with
                // ToTwips(30). Equal heights keep an exact ToTwips(maxHeight), unless a bordered
                // inline forces at-least mode.
                bool splitByHeight = ((maxHeight - minHeight) > 0.75f) && !hasBorderedInline && (paragraph.borderTop == null) && (paragraph.borderBottom == null) && (paragraph.borderLeft == null) && (paragraph.borderRight == null);
                paragraph.lineHeightAtLeast = (!splitByHeight && ((maxHeight - minHeight) > 0.75f)) || hasBorderedInline;
                if (paragraph.lineHeightAtLeast)
                {
                    paragraph.lineHeight = this.ToTwips(minHeight);
                }
                else if (splitByHeight)
                {
                    paragraph.lineHeight = this.ToTwips(lines.Get(0).height);
                }
                float currentHeight = lines.Get(0).height;
                // The line height is kept at a minimum of 1 twip. When every line has a height of
                // 0 or less, at-least mode is switched off as well.
                if (paragraph.lineHeight <= 0)
                {
                    paragraph.lineHeight = 1;
                    if (maxHeight <= 0f)
                    {
                        paragraph.lineHeightAtLeast = false;
                    }
                }
                // Half-point size from the first fragment that has a font, falling back to the
                // block's resolved font and then to 24.
                paragraph.markSize = this.MarkFontSize(block, lines);
                // Only the first run of a block carries the element's bookmark.
                if (isFirst)
                {
                    AddBookmark(block.element, paragraph);
                }
                for (int index = 0; index < ((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines).Size(); index++)
                {
                    RallaLix.Engine.Html.Engine.Layout.LineBox line = lines.Get(index);
                    WordModel.Line wordLine = new WordModel.Line();
                    // A height change starts a new paragraph only when the current one already
                    // holds lines, so no empty paragraph is flushed. currentHeight tracks the
                    // height of the current segment.
                    if (splitByHeight && (index > 0) && (Java.Lang.JMath.Abs(line.height - currentHeight) > 0.75f) && !((Java.Util.Collection<WordModel.Line>)paragraph.lines).IsEmpty())
                    {
                        AddParagraphSplittingBreak(output, paragraph);
                        paragraph = ContinueParagraph(paragraph);
                        paragraph.lineHeight = Java.Lang.JMath.Max(1, this.ToTwips(line.height));
                        currentHeight = line.height;
                    }
                    // In non-body frames with a splitter, a line on a later page flushes the
                    // paragraph and moves the frame to that page. It then re-reads output and
                    // resets the cursor to the page's content top.
                    if ((index > 0) && !frame.body && (frame.splitter != null) && (this.PageIndexAt(line.y) > frame.page))
                    {
                        if (!((Java.Util.Collection<WordModel.Line>)paragraph.lines).IsEmpty())
                        {
                            AddParagraphSplittingBreak(output, paragraph);
                            paragraph = ContinueParagraph(paragraph);
                        }
                        int targetPage = this.PageIndexAt(line.y);
                        MoveToPage(frame, targetPage);
                        output = frame.out_;
                        frame.cursor = segmentPages.Get(targetPage).GetContentTop();
                    }
                    if ((index > 0) && frame.body)
                    {
                        // currentPageIndex is shared across paragraphs, so a page already reached
                        // by an earlier paragraph does not break again here.
                        int pageIndex = this.PageIndexAt(line.y);
                        // In the body, reaching a new page either starts new output or marks the
                        // line with pageBreakBefore. currentPageIndex records the last page handled, so each
                        // page break is emitted only once.
                        if (pageIndex > currentPageIndex)
                        {
                            RallaLix.Engine.Html.Engine.Paged.Page page = segmentPages.Get(pageIndex);
                            if (!this.SameSectionLayout(page) && !((Java.Util.Collection<WordModel.Line>)paragraph.lines).IsEmpty())
                            {
                                AddParagraphSplittingBreak(output, paragraph);
                                this.StartSection(page);
                                output = currentSection.blocks;
                                paragraph = ContinueParagraph(paragraph);
                            }
                            else
                            {
                                wordLine.pageBreakBefore = true;
                            }
                            currentPageIndex = pageIndex;
                            frame.cursor = page.GetContentTop();
                        }
                    }
                    // Lines for which this.CrossesPageBottom(line) holds are emitted as images. The returned
                    // paragraph may be a continuation, so both paragraph and output are taken from
                    // the call.
                    if ((frame.body || (frame.splitter != null)) && !line.IsEmpty() && this.CrossesPageBottom(line))
                    {
                        paragraph = this.EmitRasterizedLine(line, frame, paragraph, wordLine, output);
                        // Body output stays the same list, while other frames may have been moved
                        // to a new page inside EmitRasterizedLine.
                        output = frame.body ? output : frame.out_;
                        continue;
                    }
                    // In exact mode the shift aligns the line's baseline with 0.8 of the paragraph
                    // line height, converted back to pixels. With 15 twips per pixel and a
                    // lineHeight of 300, a baseline of 16 gives (240 - 240) / 15 = 0, and a
                    // baseline of 14 gives (240 - 210) / 15 = 2. At-least mode uses 0.
                    float baselineShift = paragraph.lineHeightAtLeast ? 0f : (((0.8f * paragraph.lineHeight) - (line.baseline * this.effectiveTwipsPerPx)) / this.effectiveTwipsPerPx);
                    this.EmitLineFragments(line, block, wordLine, paragraph, baselineShift);
                    // Condensing runs after the fragments are emitted because it rewrites the
                    // trailing Text runs of wordLine.
                    this.CondenseOverflowingText(line, wordLine, frame);
                    // A line with no items would collapse. A placeholder run sized line.height /
                    // 1.15 keeps its height: a 23-high line gets size this.ToHalfPoints(20f).
                    if (((Java.Util.Collection<WordModel.Inline>)wordLine.items).IsEmpty() && paragraph.lineHeightAtLeast && (line.height > 0.5f))
                    {
                        WordModel.RunProps props = new WordModel.RunProps();
                        props.size = this.ToHalfPoints(line.height / 1.15f);
                        ((Java.Util.Collection<WordModel.Inline>)wordLine.items).Add(new WordModel.Text(baa.bgq.ba(), props));
                    }
                    ((Java.Util.Collection<WordModel.Line>)paragraph.lines).Add(wordLine);
                }
                // The final flush is followed by moving the cursor to the last line's bottom,
                // which the next paragraph uses for its space before.
                AddParagraphSplittingBreak(output, paragraph);
                frame.cursor = lines.Get(((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines).Size() - 1).Bottom();
            }
        }

        /// <summary>
        /// Text running more than 2880 / effectiveTwipsPerPx past the frame's right edge gets negative letter
        /// spacing on its trailing characters, so the line stays on one line.
        /// </summary>
        private void CondenseOverflowingText(RallaLix.Engine.Html.Engine.Layout.LineBox line, WordModel.Line wordLine, WordModelBuilder.Frame frame)
        {
            // The allowed overrun is a fixed 2880 twips converted to pixels beyond frame.right.
            float limit = frame.right + (2880f / this.effectiveTwipsPerPx);
            float overflow = ContentRight(line) - limit;
            if (overflow <= 0f)
            {
                return;
            }
            float textWidth = 0f;
            int charCount = 0;
            foreach (RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)line.fragments)
            {
                if ((fragment.text != null) && !Java.Lang.JString.IsEmpty(fragment.text))
                {
                    textWidth += fragment.width;
                    charCount += Java.Lang.JString.Length(fragment.text);
                }
            }
            if ((charCount == 0) || (textWidth <= 0f))
            {
                return;
            }
            float charWidth = textWidth / charCount;
            // Average character width decides how many trailing characters to squeeze. An overflow
            // of 30 with a text width of 200 over 40 characters gives charWidth 5 and remaining
            // ceil(6) + 1 = 7. Each squeezed character is tightened by 90% of its twip width, with
            // a minimum of 1.
            int remaining = Java.Lang.JavaCast.ToInt(Java.Lang.JMath.Ceil((double)(overflow / charWidth))) + 1;
            int spacing = -Java.Lang.JMath.Max(1, Java.Lang.JMath.Round(this.ToTwips(charWidth) * 0.9f));
            // Items are walked from the end, and non-Text items are skipped. If the Text runs hold
            // fewer characters than remaining, the loop stops at the first item.
            for (int index = ((Java.Util.Collection<WordModel.Inline>)wordLine.items).Size() - 1; (index >= 0) && (remaining > 0); index--)
            {
                if (wordLine.items.Get(index) is WordModel.Text)
                {
                    WordModel.Text run = (WordModel.Text)wordLine.items.Get(index);
                    int count = Java.Lang.JMath.Min(remaining, Java.Lang.JString.Length(run.text));
                    WordModel.RunProps props = run.props == null ? new WordModel.RunProps() : run.props.Copy();
                    props.letterSpacing = spacing;
                    // The last count characters move into a new run with the new spacing.
                    // Inserting at index + 1 keeps text order and does not shift the lower indices
                    // still to be visited.
                    WordModel.Text tail = new WordModel.Text(Java.Lang.JString.Substring(run.text, Java.Lang.JString.Length(run.text) - count), props);
                    if (count == Java.Lang.JString.Length(run.text))
                    {
                        wordLine.items.Set(index, tail);
                    }
                    else
                    {
                        run.text = Java.Lang.JString.Substring(run.text, 0, Java.Lang.JString.Length(run.text) - count);
                        wordLine.items.Add(index + 1, tail);
                    }
                    remaining -= count;
                }
            }
        }

        /// <summary>
        /// Returns the one atomic-inline BlockBox on a single-line block, checked only inside a
        /// table or when outline is suppressed. Static-position markers and whitespace-only text
        /// are ignored. Visible text, a second box, a non-BlockBox, a table, decoration, a painted
        /// background, a non-identity transform or a captured box gives null, and the final box
        /// must also pass IsBlockLike.
        /// </summary>
        private RallaLix.Engine.Html.Engine.Layout.BlockBox FindSoleInlineBlock(RallaLix.Engine.Html.Engine.Layout.BlockBox block)
        {
            if ((((Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)block.lines).Size() != 1) || (!this.insideTable && !this.outlineSuppressed))
            {
                return null;
            }
            RallaLix.Engine.Html.Engine.Layout.BlockBox found = null;
            foreach (RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)block.lines.Get(0).fragments)
            {
                if (!fragment.staticPositionMarker)
                {
                    if (fragment.text != null)
                    {
                        if (Java.Lang.JString.IsEmpty(Java.Lang.JString.Trim(fragment.text)))
                        {
                            continue;
                        }
                        return null;
                    }
                    if ((found != null) || !(fragment.box is RallaLix.Engine.Html.Engine.Layout.BlockBox))
                    {
                        return null;
                    }
                    RallaLix.Engine.Html.Engine.Layout.BlockBox candidate = (RallaLix.Engine.Html.Engine.Layout.BlockBox)fragment.box;
                    if (!candidate.atomicInline || (candidate.kind == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE) || this.IsDecorated(candidate) || NeedsPaintedBackground(candidate) || (NonIdentityTransform(candidate, candidate.style) != null) || this.IsCaptured(candidate))
                    {
                        return null;
                    }
                    found = candidate;
                }
            }
            return (found != null) && IsBlockLike(found) ? found : null;
        }

        /// <summary>
        /// Recursively finds the lowest bottom among the tree's lines whose top lies in [top,
        /// bottom), and never returns less than top. Lines at y 10 with height 20 and at y 50 with
        /// height 30, in range [0, 40), give 30.
        /// </summary>
        private static float MaxLineBottom(RallaLix.Engine.Html.Engine.Layout.Box box, float top, float bottom)
        {
            float result = top;
            if (box is RallaLix.Engine.Html.Engine.Layout.BlockBox)
            {
                foreach (RallaLix.Engine.Html.Engine.Layout.LineBox line in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.LineBox>)((RallaLix.Engine.Html.Engine.Layout.BlockBox)box).lines)
                {
                    if ((line.y >= top) && (line.y < bottom))
                    {
                        result = Java.Lang.JMath.Max(result, line.y + line.height);
                    }
                }
            }
            foreach (RallaLix.Engine.Html.Engine.Layout.Box child in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.Box>)box.GetChildren())
            {
                result = Java.Lang.JMath.Max(result, MaxLineBottom(child, top, bottom));
            }
            return result;
        }

        /// <summary>
        /// Copies formatting so a split paragraph reads as one across the break. firstLine is reset
        /// so only the first piece is indented. Fields not listed, such as spaceBefore, borderTop,
        /// marker and lines, stay as a new Paragraph has them.
        /// </summary>
        private static WordModel.Paragraph ContinueParagraph(WordModel.Paragraph source)
        {
            return new WordModel.Paragraph
            {
                outlineLevel = source.outlineLevel,
                align = source.align,
                rtl = source.rtl,
                indentLeft = source.indentLeft,
                indentRight = source.indentRight,
                firstLine = 0,
                lineHeight = source.lineHeight,
                lineHeightAtLeast = source.lineHeightAtLeast,
                markSize = source.markSize,
                borderLeft = source.borderLeft,
                borderRight = source.borderRight,
                borderBottom = source.borderBottom,
                shading = source.shading,
                tabStop = source.tabStop
            };
        }

        /// <summary>
        /// The line is cut at page content bounds and each slice becomes a frame-wide vector image.
        /// At-least spacing of at most 20 twips lets each line grow to its image. The first slice
        /// goes into the caller's wordLine. Later slices get new lines: in the body they are marked
        /// pageBreakBefore, and elsewhere the paragraph is flushed, continued and moved with the
        /// frame. The paragraph in use at the end is returned.
        /// </summary>
        private WordModel.Paragraph EmitRasterizedLine(RallaLix.Engine.Html.Engine.Layout.LineBox line, WordModelBuilder.Frame frame, WordModel.Paragraph paragraph, WordModel.Line wordLine, Java.Util.List<WordModel.Block> output)
        {
            paragraph.lineHeightAtLeast = true;
            paragraph.lineHeight = Java.Lang.JMath.Min(paragraph.lineHeight, 20);
            paragraph.firstLine = 0;
            paragraph.indentLeft = Java.Lang.JMath.Min(paragraph.indentLeft, 0);
            float left = frame.left;
            float width = Java.Lang.JMath.Max(1f, frame.right - frame.left);
            int pageIndex = this.PageIndexAt(line.y);
            int lastPage = this.PageIndexOfRange(line.y, line.Bottom());
            WordModel.Line current = wordLine;
            bool first = true;
            float imageScale = LineMagnification(line);
            for (; pageIndex <= lastPage; pageIndex++)
            {
                this.CheckTerminated();
                RallaLix.Engine.Html.Engine.Paged.Page page = segmentPages.Get(pageIndex);
                float top = Java.Lang.JMath.Max(line.y, page.GetContentTop());
                float bottom = Java.Lang.JMath.Min(line.Bottom(), page.GetContentBottom());
                // Each slice is the overlap of the line with one page's content area. A line
                // spanning 790 to 830 with a content bottom at 800 yields 790 to 800 on that page
                // and the rest on the next. Overlaps under 0.5 are skipped.
                if ((bottom - top) < 0.5f)
                {
                    continue;
                }
                if (!first)
                {
                    current = new WordModel.Line();
                    if (frame.body)
                    {
                        current.pageBreakBefore = true;
                        currentPageIndex = pageIndex;
                    }
                    else
                    {
                        AddParagraphSplittingBreak(output, paragraph);
                        MoveToPage(frame, pageIndex);
                        output = frame.out_;
                        paragraph = ContinueParagraph(paragraph);
                        paragraph.firstLine = 0;
                    }
                }
                WordModel.Image image = this.VectorImage(left, top, width, bottom - top, imageScale);
                if (image != null)
                {
                    image.props = new WordModel.RunProps();
                    ((Java.Util.Collection<WordModel.Inline>)current.items).Add(image);
                }
                if (!first)
                {
                    ((Java.Util.Collection<WordModel.Line>)paragraph.lines).Add(current);
                }
                else
                {
                    ((Java.Util.Collection<WordModel.Line>)paragraph.lines).Add(current);
                    first = false;
                }
                // The cursor ends at the bottom of the last slice emitted.
                frame.cursor = bottom;
            }
            return paragraph;
        }

        /// <summary>
        /// True when a non-text, non-inline box on any line has a border, unless CheckableInputType(...)
        /// returns non-null for it as a replaced box.
        /// </summary>
        private static bool HasBorderedAtomicInline(Java.Util.List<RallaLix.Engine.Html.Engine.Layout.LineBox> lines)
        {
            foreach (RallaLix.Engine.Html.Engine.Layout.LineBox line in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines)
            {
                foreach (RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)line.fragments)
                {
                    if ((fragment.text == null) && !fragment.staticPositionMarker && (fragment.box != null) && !(fragment.box is RallaLix.Engine.Html.Engine.Layout.InlineBox))
                    {
                        if ((fragment.box.BorderWidth() > 0f) || (fragment.box.BorderHeight() > 0f))
                        {
                            if (!((fragment.box is RallaLix.Engine.Html.Engine.Layout.ReplacedBox) && (CheckableInputType((RallaLix.Engine.Html.Engine.Layout.ReplacedBox)fragment.box) != null)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Leftmost x among fragments that are not static-position markers, counting text unless it
        /// is blank and has no positive width. Blank text with width still counts. A line with no
        /// counted fragment reports line.x.
        /// </summary>
        private static float ContentLeft(RallaLix.Engine.Html.Engine.Layout.LineBox line)
        {
            float left = float.NaN;
            foreach (RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)line.fragments)
            {
                if (!fragment.staticPositionMarker)
                {
                    if ((fragment.text == null) || !Java.Lang.JString.IsEmpty(Java.Lang.JString.Trim(fragment.text)) || !(fragment.width <= 0f))
                    {
                        if (Java.Lang.JFloat.IsNaN(left) || (fragment.x < left))
                        {
                            left = fragment.x;
                        }
                    }
                }
            }
            return !Java.Lang.JFloat.IsNaN(left) ? left : line.x;
        }

        /// <summary>
        /// Unlike ContentLeft, any blank text is ignored regardless of width, so trailing spaces
        /// never extend the right edge. It falls back to line.x.
        /// </summary>
        private static float ContentRight(RallaLix.Engine.Html.Engine.Layout.LineBox line)
        {
            float right = float.NaN;
            foreach (RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)line.fragments)
            {
                if (!fragment.staticPositionMarker)
                {
                    if ((fragment.text == null) || !Java.Lang.JString.IsEmpty(Java.Lang.JString.Trim(fragment.text)))
                    {
                        if (Java.Lang.JFloat.IsNaN(right) || ((fragment.x + fragment.width) > right))
                        {
                            right = fragment.x + fragment.width;
                        }
                    }
                }
            }
            return !Java.Lang.JFloat.IsNaN(right) ? right : line.x;
        }

        private int MarkFontSize(RallaLix.Engine.Html.Engine.Layout.BlockBox block, Java.Util.List<RallaLix.Engine.Html.Engine.Layout.LineBox> lines)
        {
            foreach (RallaLix.Engine.Html.Engine.Layout.LineBox line in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines)
            {
                foreach (RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)line.fragments)
                {
                    if ((object)fragment.font != null)
                    {
                        return this.ToHalfPoints(fragment.font.GetSize2D());
                    }
                }
            }
            Awt.Font font = block.style == null ? null : htmlEngine.GetFontResolver().Resolve(block.style);
            return (object)font != null ? this.ToHalfPoints(font.GetSize2D()) : 24;
        }

        /// <summary>
        /// Builds the marker as text plus a tab sharing its run properties, or as an image plus a
        /// tab. Once listMarkerEmitted is set, image markers use PlaceholderImage instead of
        /// InlineImage. Other markers leave the paragraph unchanged. Then firstLine and a tab stop
        /// are set so the marker sits at its laid-out position and the text starts at the tab.
        /// </summary>
        private void ApplyListMarker(WordModel.Paragraph paragraph, WordModelBuilder.ListMarkerPending pending, WordModelBuilder.Frame frame, float firstLeft, float firstRight)
        {
            RallaLix.Engine.Html.Engine.Layout.Box markerBox = pending.box;
            Java.Util.List<WordModel.Inline> items = new Java.Util.ArrayList<WordModel.Inline>(2);
            if (markerBox is RallaLix.Engine.Html.Engine.Layout.TextBox)
            {
                RallaLix.Engine.Html.Engine.Layout.TextBox textBox = (RallaLix.Engine.Html.Engine.Layout.TextBox)markerBox;
                WordModel.RunProps props = this.BuildRunProps(textBox.style, htmlEngine.GetFontResolver().Resolve(textBox.style), (RallaLix.Engine.Html.Engine.Layout.InlineFragment)null, 0f, (RallaLix.Engine.Html.Engine.Layout.BlockBox)null);
                ((Java.Util.Collection<WordModel.Inline>)items).Add(new WordModel.Text(MarkerText(textBox), props));
                ((Java.Util.Collection<WordModel.Inline>)items).Add(new WordModel.Tab(props));
            }
            else if ((markerBox is RallaLix.Engine.Html.Engine.Layout.ReplacedBox) && ((RallaLix.Engine.Html.Engine.Layout.ReplacedBox)markerBox).HasImage())
            {
                WordModel.Image image = listMarkerEmitted ? PlaceholderImage(markerBox) : this.InlineImage((RallaLix.Engine.Html.Engine.Layout.ReplacedBox)markerBox);
                if (image != null)
                {
                    ((Java.Util.Collection<WordModel.Inline>)items).Add(image);
                    ((Java.Util.Collection<WordModel.Inline>)items).Add(new WordModel.Tab(new WordModel.RunProps()));
                }
            }
            if (((Java.Util.Collection<WordModel.Inline>)items).IsEmpty())
            {
                return;
            }
            paragraph.marker = items;
            if (paragraph.rtl)
            {
                // In right-to-left text the positions mirror against frame.right, comparing the
                // marker's right edge with the first line's right edge.
                float markerRight = markerBox.x + markerBox.width;
                if (markerRight > firstRight)
                {
                    int markerOffset = this.ToTwips(frame.right - markerRight);
                    int tabPosition = this.ToTwips(frame.right - firstRight);
                    paragraph.firstLine = markerOffset - paragraph.indentRight;
                    paragraph.tabStop = tabPosition;
                }
                return;
            }
            // With no usable firstLeft, the text start is recovered from indentLeft converted back
            // to pixels.
            float textStart = Java.Lang.JFloat.IsNaN(firstLeft) ? (frame.left + (paragraph.indentLeft / this.effectiveTwipsPerPx)) : firstLeft;
            if (markerBox.x < textStart)
            {
                int markerOffset = this.ToTwips(markerBox.x - frame.left);
                int tabPosition = this.ToTwips(textStart - frame.left);
                // A marker 20 px and text 40 px right of frame.left, with indentLeft at
                // ToTwips(40), give firstLine ToTwips(20) - ToTwips(40) and a tab stop at
                // ToTwips(40).
                paragraph.firstLine = markerOffset - paragraph.indentLeft;
                paragraph.tabStop = tabPosition;
            }
        }
    }
}

/*
 * Renders one slice of an element's text, the characters from fromPos up to toPos, as an inline
 * item on a row. Layout does no work: the width comes in through the constructor, x is set through
 * SetX, and Render draws the run later. Render pushes nested offset containers on the target
 * context (relative position, sub/superscript shift, horizontal offset, row-baseline offset,
 * baseline). It then draws background, text, decorations and borders, and pops each container in
 * reverse before returning. GetText slices the element content, and SpacesNum, EndsWithASpace and
 * the first/last content-char helpers report on that slice. An id taken from the context is shared
 * by the start and end of a tagged span, then cleared when Render ends.
 */
using System;
using RallaLix.Engine.Html.Doc.Css;
using System.Linq;
using RallaLix;
using RallaLix.Awt;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using static RallaLix.Engine.Html.Doc.Style;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Time;
using RallaLix.Java.Util;
using static RallaLix.Engine.Html.Doc.Render.Renderer;
using static RallaLix.Engine.Html.Doc.Render.To.TargetRenderContext;

namespace RallaLix.Engine.Html.Doc.Render
{
    /// <summary>
    /// A run of text inside one row; both constructors take a width already measured by the caller,
    /// and fromPos/toPos index directly into element.GetContent().
    /// </summary>
    public class StringRenderer : BoxBaseRenderer, InlineItem
    {
        /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
        private static string[] slots;

        /// <summary>
        /// Half-open range [fromPos, toPos) into the element content; equal values mark an empty
        /// run, which DoesNotPrintToPage, GetText, SpacesNum and Render treat as nothing to draw.
        /// </summary>
        public int fromPos = 0, toPos = 0, continueFrom = 0;

        /// <summary>
        /// Horizontal position of the run within its row; Render adds it to the page x offset for
        /// text, decorations, background and borders.
        /// </summary>
        public float x = 0;

        /// <summary>
        /// Cache for GetBaseline, where zero means not computed yet, so a baseline that really is
        /// zero is computed again on every call.
        /// </summary>
        public int baseline = 0;

        /// <summary>
        /// Whether this run ends its row; Render pairs it with its own lastToken argument before
        /// subtracting quota from the decoration end.
        /// </summary>
        public bool lastToken = false;

        public bool lineBreak = false;

        /// <summary>
        /// Id for tagged output, with -1 meaning none assigned; Render sets it back to -1 when it
        /// finishes, so each render takes a fresh id.
        /// </summary>
        protected internal int id = -1;

        /// <summary>
        /// Slack used when Render compares the page y offset against the sub/superscript shift to
        /// decide whether to draw text.
        /// </summary>
        private const float SubSupTolerance = 0.1f;

        /// <summary>DOCX extras of endnote and footnote reference marks.</summary>
        private static string END_SUP => slots[0];

        private static string FOOTNOTE_SUP => slots[1];

        private static string TEXT_ALIGN_EXTRA => slots[2];

        /// <summary>
        /// Mark drawn after justified text that was cut to fit the line; its measured width is
        /// added to the amount that must be cut.
        /// </summary>
        private static string ELIPSIS => slots[3];

        private static string TEXT_DUMP => slots[4];

        private static string TEXT_DUMP_POS => slots[5];

        private static string TEXT_DUMP_WIDTH => slots[6];

        private static string END_CR => slots[7];

        /// <summary>
        /// Text from the last GetText call; SuppressShy clears it after shortening the range, and
        /// GetText assigns it anew whenever content exists.
        /// </summary>
        private string cachedText = null;

        /// <summary>
        /// Constructor for a slice of a wrapped line; it requires a non-null row, whose containing
        /// block supplies availableWidth.
        /// </summary>
        public StringRenderer(Element element, BoxRenderer parent
            , RowRenderer row, int fromPos
            , int toPos, int continueFrom
            , float width, bool lastToken
            , bool lineBreak) : base(element)
        {
            SetParent(parent);
            this.row = row;
            this.fromPos = fromPos;
            this.toPos = toPos;
            this.continueFrom = continueFrom;
            contentWidth = width;
            // availableWidth is later the reference width for resolving CSS left/top in
            // GetRelativeOffset.
            availableWidth = row.ContainingBlock().availableWidth;
            this.lastToken = lastToken;
            this.lineBreak = lineBreak;
            // Parent line height rounded half up by adding 0.5 before truncating: 18.4 gives 18,
            // 18.5 gives 19.
            height = JavaCast.ToInt(element.GetParent().GetLineHeight() + 0.5f);
        }

        /// <summary>
        /// Short constructor: the range stays 0..0 and lastToken is true, so until fromPos/toPos
        /// are changed GetText returns an empty string and Render draws nothing.
        /// </summary>
        public StringRenderer(Element element, BoxRenderer parent
            , RowRenderer row, float width) : base(element)
        {
            SetParent(parent);
            this.row = row;
            contentWidth = width;
            availableWidth = row.ContainingBlock().availableWidth;
            lastToken = true;
            height = JavaCast
                .ToInt(element.GetParent().GetLineHeight() + 0.5f);
        }

        /// <summary>
        /// Returns OK for any phase without changing position or size.
        /// </summary>
        public override RStatus Layout(Renderer.ReflowPhase? phase)
        {
            return RStatus.OK;
        }

        public override float GetX()
        {
            return x;
        }

        /// <summary>
        /// True for an empty range or for text that trims to nothing, such as a slice made only of
        /// spaces.
        /// </summary>
        public override bool DoesNotPrintToPage()
        {
            if (fromPos == toPos)
            {
                return true;
            }
            var s = ToString();
            if (s == null
                || JString.Length(JString.Trim(s)) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Centres a box of font size × 1.2 in the line height and adds the font's own baseline.
        /// Example: line height 20, font size 12 gives lm = (20 − 14.4) / 2 = 2.8, truncated to 2,
        /// so the result is font baseline + 2. Without an element or font metrics it returns 0.
        /// </summary>
        public virtual int GetBaseline(Context context)
        {
            if (element == null || element.GetFontMetrics() == null)
            {
                return 0;
            }
            if (baseline != 0)
            {
                return baseline;
            }
            int lh;
            if (IsFlexibleItem())
            {
                // Bit 0 of the decoration mask is underline; it adds one pixel to the line height,
                // which is also what GetHeight returns for non-flexible runs, so both branches
                // give the same lh.
                var decoration = ((GetDecoration() & (1 << 0)) != 0) ? 1 : 0;
                lh = JavaCast
                    .ToInt(element.GetLineHeight()) + decoration;
            }
            else
            {
                lh = GetHeight();
            }
            var lm = JavaCast.ToInt(
                (lh - element.GetFontSize()
                     * 1.2)
                / 2d);
            baseline = JavaCast
                           .ToInt(element.GetFontMetrics()
                               .GetBaseline(context.UsesAwt()))
                       + lm;
            return baseline;
        }

        /// <summary>
        /// Flexible items keep the height fixed at construction; other runs use the element line
        /// height, plus one pixel when the underline bit is set.
        /// </summary>
        public override int GetHeight()
        {
            if (IsFlexibleItem())
            {
                return height;
            }
            var decoration = ((GetDecoration() & (1 << 0)) != 0) ? 1 : 0;
            return JavaCast.ToInt(element.GetLineHeight()) + decoration;
        }

        /// <summary>
        /// Adds CSS left/top from this element, but only when its parent is not relatively
        /// positioned, and from each relatively positioned inline ancestor up to the first
        /// non-inline one. All values are resolved against referenceWidth. Returns null when
        /// nothing contributed, so Render pushes no container.
        /// </summary>
        private LayoutPoint GetRelativeOffset(float referenceWidth)
        {
            var xOffset = 0f;
            var yOffset = 0f;
            var notEmpty = false;
            if (IsRelPositioned()
                && !element.GetParent().IsRelPositioned())
            {
                xOffset += Length.ComputeIntValue(
                    element.Style().GetLengthAttributeValue(
                        CSSName.LEFT.ToString()),
                    referenceWidth, element);
                yOffset += Length.ComputeIntValue(
                    element.Style().GetLengthAttributeValue(
                        CSSName.TOP.ToString()),
                    referenceWidth, element);
                notEmpty = true;
            }
            // The walk starts at the parent, so a relatively positioned parent contributes here
            // even when the element's own offset was skipped above.
            for (var el = element.GetParent();
                 (el) is InlineElement;
                 el = el.GetParent())
            {
                if (el.IsRelPositioned())
                {
                    xOffset += Length.ComputeIntValue(
                        el.Style()
                            .GetLengthAttributeValue(
                                CSSName.LEFT.ToString()), referenceWidth,
                        el);
                    yOffset += Length.ComputeIntValue(
                        el.Style().GetLengthAttributeValue(
                            CSSName.TOP.ToString()),
                        referenceWidth, el);
                    notEmpty = true;
                }
            }
            if (!notEmpty)
            {
                return null;
            }
            return new LayoutPoint(
                xOffset, yOffset);
        }

        /// <summary>
        /// Draws the run at the current context position. Returns status 1 without drawing when the
        /// baseline would pass the full page height, and OK otherwise. quota is the extra width per
        /// space for justification; limit, when positive, is the x to which the last word of the
        /// last token is right-aligned. Each exit path leaves the context with as many containers
        /// as it had on entry.
        /// </summary>
        public virtual RStatus Render(
            TargetRenderContext ctx, float quota,
            bool lastToken, float limit)
        {
            if (element == null)
            {
                return RStatus.OK;
            }
            // Empty or whitespace-only text returns before any container is entered, so it also
            // gets no background or border.
            var token = GetText(ctx);
            if (token == null
                || JString.Length(JString.Trim(token)) == 0)
            {
                return RStatus.OK;
            }
            // RTL text is reversed character by character, e.g. "abc" becomes "cba", except for an
            // image context whose font cache reports complex-script support.
            if (GetElement().HasRtlContent())
            {
                if (!(ctx is ImageRenderContext)
                    || !GetElement().GetDocument().GetFontCache().SupportComplexScripts())
                {
                    // reverse word for rtl content
                    var l = JString.Length(token);
                    var newToken = new char[l];
                    for (int i = 0; i < l; i++)
                    {
                        newToken[i] = JString.CharAt(token,
                            l - i - 1);
                    }
                    token = JString.NewString(newToken);
                }
            }
            var relOffsetNotEmpty = false;
            // The relative offset is entered first, so the page-overflow test and everything drawn
            // after it see the shifted position.
            var relOffset = GetRelativeOffset(availableWidth);
            if (relOffset != null)
            {
                ctx.EnterContainer(relOffset);
                relOffsetNotEmpty = true;
            }
            // The exits below treat a non-zero result as one extra entered container; the same
            // value bounds the page y offset in the drawing test further down.
            var _subsup = ShiftSubSup(ctx);
            offset = new LayoutPoint(
                HorizontalOffset(), 0);
            ctx.EnterContainer(offset);
            // Moves the run so its baseline meets the row baseline. Example: row baseline 14 and
            // run baseline 10 give yOffset 4.
            var yOffset = row.GetBaseline() - GetBaseline(ctx);

            // Runs at least a page tall skip this test. Example: page height 800, page y 790,
            // yOffset 2, baseline 10 gives 803 > 800, so the containers entered so far are popped
            // and status 1 is returned.
            if (!ctx.IsByPageMarkup()
                && GetOuterHeight() < ctx.GetFullPageHeight()
                && JavaCast.ToInt(
                    ctx.GetOffsetOnPage().Y() + yOffset + baseline
                    + 1) > JavaCast.ToInt(ctx
                    .GetFullPageHeight()))
            {
                var rs = new RStatus(
                    1, ctx, 0);
                ctx.ExitContainer();
                if (relOffsetNotEmpty)
                {
                    ctx.ExitContainer();
                }
                if (_subsup != 0)
                {
                    ctx.ExitContainer();
                }
                return rs;
            }
            // Flexible items are drawn without the row-baseline shift.
            if (IsFlexibleItem())
            {
                yOffset = 0;
            }
            var lineOffset = new LayoutPoint(0, yOffset);
            ctx.EnterContainer(lineOffset);
            var qu = 0f;
            // qu is the total justification width of the slice: for example, 3 spaces with quota
            // 2.5 give 7.5. It stays 0 for DOCX.
            if (quota > 0 && !ctx.IsDocx())
            {
                for (int i = 0, len = JString.Length(token); i < len; i++)
                {
                    if (JString.CharAt(token, i) == ' ')
                    {
                        qu += quota;
                    }
                }
            }
            var xyOffset = new LayoutPoint(x, 0);
            // Background is filled only when the parent has no display type, or for flexible
            // items. contentWidth is widened by qu for the fill and restored right after, so later
            // width reads are unchanged.
            if ((element.GetParent() != null && element.GetParent().GetDisplayType() == null)
                || IsFlexibleItem()
                )
            {
                ctx.EnterContainer(xyOffset);
                contentWidth += qu;
                FillBackground(ctx);
                contentWidth -= qu;
                ctx.ExitContainer();
            }
            // The previous color is kept so it can be restored after drawing; DOCX resets the
            // color instead.
            var cl = element.Style().GetColorAttributeValue(
                CSSName.COLOR, null);
            Color oldcl = null;
            if (cl != null)
            {
                oldcl = ctx.GetColor();
                ctx.SetColor(cl);
            }
            ctx.SetFont(element.GetFontMetrics());
            var va = element.Style().GetOwnAttribute(
                CSSName.VERTICAL_ALIGN);
            if (va != null)
            {
                ctx.SetVAlignment(va.ToString());
            }
            // Text and decorations are drawn for DOCX, when the page y offset reaches the
            // sub/superscript shift minus the tolerance, when the absolute y offset is negative,
            // or in a top-to-bottom right-to-left parent. Otherwise only borders are drawn below.
            if (ctx.IsDocx()
                || ctx
                .GetOffsetOnPage().Y() >= _subsup
                - SubSupTolerance
                || ctx
                    .GetAbsYOffset() < 0
                || GetParent()
                    .IsTBRL())
            {
                float lineWidth;
                // Uses the row's content width, or the container width when there is no row or
                // computing the row width raises ForcedTerminationException.
                if (row != null)
                {
                    try
                    {
                        lineWidth = row.GetContentWidth();
                    }
                    catch (ForcedTerminationException)
                    {
                        lineWidth = ctx.GetContainerWidth();
                    }
                }
                else
                {
                    lineWidth = ctx.GetContainerWidth();
                }
                // After this container is entered, coffOnPage.Y() is the baseline, which
                // DrawString and the decoration lines use as y.
                lineOffset = new LayoutPoint(
                    0, GetBaseline(ctx));
                ctx.EnterContainer(lineOffset);
                var coffOnPage = ctx.GetOffsetOnPage();
                // Right edge of the run on the page; it is replaced below by where drawing
                // actually stops.
                int rightX = JavaCast.ToInt(coffOnPage.X() + x
                                                           + GetWidth());
                // Set when a hyperlink span is opened, so that EndHyperlink rather than EndText
                // closes it.
                var enlargedlinkch = false;
                if (IsTaggedOutput(ctx) || (ctx.IsDocx())
                )
                {
                    var href = element.Style().GetAttribute(
                        CssConstants.HREF);
                    if (ctx.IsDocx())
                    {
                        // In DOCX an endnote or footnote reference becomes one StartText carrying
                        // the note id and a mark string, and the token itself is not drawn. The
                        // five exits that follow pop the baseline, row-baseline and horizontal
                        // containers, then the optional relative and sub/superscript ones.
                        if ((object) GetParent().GetElement().GetTag() == (object) HtmlConstants.ENDNOTEREF
                            || (object) GetParent().GetElement().GetTag() == (object) HtmlConstants.FOOTNOTEREF)
                        {
                            var noteId = GetID(ctx);
                            var nch = HtmlConstants.EMPTY_STRING;
                            if (ctx.IsDocx())
                            {
                                // An endnote id of 0 or more is used as is. Otherwise the footnote
                                // id is stored negated with Special size; for example, footnote id
                                // 3 becomes -3, and a missing one defaults to -1.
                                noteId = GetParent().GetElement().Style()
                                         .GetIntAttributeValue(CSSName.ENDNOTE_ID, -1);
                                if (noteId < 0)
                                {
                                    nch = Renderer.Size.Special;
                                    noteId = -1 * GetParent().GetElement().Style().GetIntAttributeValue(CSSName.FOOTNOTE_ID, 1);
                                }
                            }
                            // The mark is END_SUP for endnote references and FOOTNOTE_SUP
                            // otherwise, followed by TEXT_ALIGN_EXTRA, the alignment and a space
                            // when the element has a text alignment.
                            var endNote = (object) GetParent().GetElement()
                                              .GetTag() == (object) HtmlConstants.ENDNOTEREF
                                ? END_SUP
                                : FOOTNOTE_SUP;
                            var talign = element.TextAlign();
                            endNote = endNote + (talign != null
                                          ? TEXT_ALIGN_EXTRA
                                            + talign
                                            + HtmlConstants.DELIM_WHITESPACE
                                          : HtmlConstants.EMPTY_STRING);
                            ctx.StartText(null, GetOuterWidth(),
                                GetOuterHeight(), noteId,
                                GetLang(), endNote + nch);
                            ctx.ExitContainer();
                            ctx.ExitContainer();
                            ctx.ExitContainer();
                            if (relOffsetNotEmpty)
                            {
                                ctx.ExitContainer();
                            }
                            if (_subsup != 0)
                            {
                                ctx.ExitContainer();
                            }
                            return RStatus.OK;
                        }
                    }
                    // Any href opens a link, except on bookmark elements; a title, when present,
                    // replaces the token as the link text.
                    if (href != null
                        && (object) element.GetTag()
                        != (object) HtmlConstants.BOOKMARK)
                    {
                        var title = GetTitle(ctx);
                        string at = title == null ? token : title;
                        ctx.StartHyperlink(href.ToString(), true,
                            at, GetOuterWidth(), GetOuterHeight(),
                            GetID(ctx), GetLang(), null);
                        enlargedlinkch = true;
                    }
                    else if (!ctx.IsDocx())
                    {
                        // Text whose parent element is an endnote or footnote is tagged with
                        // Reduced size; other text gets null size.
                        var nch = ((object) GetParent().GetElement()
                                       .GetTag() == (object) HtmlConstants.ENDNOTE
                                   || (object) GetParent().GetElement().GetTag() == (object) HtmlConstants.FOOTNOTE)
                                        ? Renderer.Size.Reduced
                                        : null;
                        ctx.StartText(null, GetOuterWidth(),
                            GetOuterHeight(), GetID(ctx),
                            GetLang(), nch);
                    }
                }
                var corrwd = false;
                var wordchcount = 0;
                // Only justified text with an overflow-x other than visible is cut when the run is
                // wider than the line.
                if (GetWidth() > lineWidth)
                {
                    corrwd = JString.Equals(CssConstants.JUSTIFY,
                        element.Style().GetAttributeValue(
                            CSSName.TEXT_ALIGN, null));
                    if (corrwd)
                    {
                        var wd = element.Style().OverflowX();
                        if (wd == EOverflow.OVISIBLE)
                        {
                            corrwd = false;
                        }
                    }
                    if (corrwd)
                    {
                        var dotWidth = element.GetFontMetrics()
                            .GetStringWidth(
                                ELIPSIS,
                                ctx.UsesAwt());
                        var xw = GetWidth() - lineWidth
                                     + dotWidth;
                        var len = JString.Length(token);
                        var sb = new StringBuilder();
                        // Takes characters from the end until their width exceeds xw; wordchcount
                        // is how many to drop.
                        for (var i = len - 1; i >= 0; i--)
                        {
                            sb.Append(
                                JString.CharAt(token, i));
                            if (element.GetFontMetrics()
                                    .GetStringWidth(sb.ToString(),
                                        ctx.UsesAwt()) > xw)
                            {
                                break;
                            }
                        }
                        wordchcount = sb.Length();
                        if (wordchcount == len)
                        {
                            wordchcount--;
                        }
                    }
                }
                if (wordchcount > 0)
                {
                    token = JString.Substring(token, 0,
                        JString.Length(token) - wordchcount);
                }
                // With no quota, or in DOCX, the token is drawn in one call. When characters were
                // dropped, the ellipsis follows one pixel after the width of the cut text.
                if (quota == 0 || ctx.IsDocx())
                {
                    ctx.DrawString(token, JavaCast.ToInt(coffOnPage.X()
                            + x), JavaCast.ToInt(
                            coffOnPage.Y()));
                    if (wordchcount > 0)
                    {
                        rightX = JavaCast.ToInt(coffOnPage.X()
                                                + x + element
                                                    .GetFontMetrics()
                                                    .GetStringWidth(
                                                        token,
                                                        ctx.UsesAwt()));
                        ctx.DrawString(ELIPSIS, rightX + 1,
                            JavaCast.ToInt(coffOnPage
                                .Y()));
                    }
                    else
                    {
                        rightX = JavaCast.ToInt(coffOnPage
                                                    .X()
                                                + x + GetWidth());
                    }
                }
                else
                {
                    // justified
                    var wordStart = HtmlConstants.EMPTY_STRING;
                    // Draws one word per space, then advances by the word width plus one space
                    // plus quota; runs of spaces draw empty words that still advance.
                    var xOffsetWork = x;
                    var lastPart = true;
                    for (var i = 0; i < JString.Length(token); i++)
                    {
                        var c = JString.CharAt(token, i);
                        if (c == ' ')
                        {
                            // A space in the last position ends the loop; the word before it is
                            // still pending and is drawn after the loop.
                            if (i == JString.Length(token) - 1)
                            {
                                break;
                            }
                            ctx.DrawString(wordStart,
                                JavaCast.ToInt(coffOnPage.X()
                                               + xOffsetWork), JavaCast
                                    .ToInt(coffOnPage.Y()));
                            xOffsetWork += (float) (element
                                                        .GetFontMetrics()
                                                        .GetStringWidth(
                                                            wordStart
                                                            + HtmlConstants.DELIM_WHITESPACE,
                                                            ctx.UsesAwt())
                                                    + quota);
                            wordStart = HtmlConstants.EMPTY_STRING;
                            lastPart = false;
                        }
                        else
                        {
                            wordStart += c;
                        }
                    }
                    // For the last token, with a positive limit and at least one space seen, the
                    // final word is placed to end exactly at limit. Example: limit 300 and word
                    // width 40 draw it at 260.
                    if (lastToken && limit > 0
                                 && !lastPart)
                    {
                        var strlen = (element.GetFontMetrics()
                            .GetStringWidth(wordStart,
                                ctx.UsesAwt()));
                        xOffsetWork = limit - strlen;
                        ctx.DrawString(wordStart,
                            JavaCast.ToInt(coffOnPage.X()
                                           + xOffsetWork), JavaCast
                                .ToInt(coffOnPage.Y()));
                        xOffsetWork += strlen;
                    }
                    else
                    {
                        ctx.DrawString(wordStart,
                            JavaCast.ToInt(coffOnPage.X()
                                           + xOffsetWork), JavaCast
                                .ToInt(coffOnPage.Y()));
                        xOffsetWork += (element.GetFontMetrics()
                            .GetStringWidth(wordStart,
                                ctx.UsesAwt()));
                    }
                    rightX = JavaCast.ToInt(coffOnPage.X()
                                            + xOffsetWork);
                }
                // rightX becomes the last pixel drawn. xr drops the quota of a final gap only when
                // both the argument and the field mark this as the last token; for example, rightX
                // 199 and quota 3 give 196.
                rightX--;
                var xr = rightX - ((lastToken && this.lastToken)
                    ? JavaCast
                        .ToInt(quota)
                    : 0);
                // For the last token, a trailing space's width is also kept out of the decoration
                // lines.
                if (lastToken
                    && JString.EndsWith(token,
                        HtmlConstants.DELIM_WHITESPACE))
                {
                    xr = JavaCast
                             .ToInt(xr
                                    - (element.GetFontMetrics()
                                        .GetStringWidth(
                                            HtmlConstants.DELIM_WHITESPACE,
                                            ctx.UsesAwt())));
                }
                var dec = GetDecoration();
                // Any set decoration bit switches the stroke to one pixel wide before the lines
                // are drawn.
                if (dec > 0)
                {
                    ctx.SetStroke(new BasicStroke(
                        1.0f));
                }
                if ((dec & (1 << 0)) != 0)
                {
                    // underline
                    if (coffOnPage.Y() > 2.0f)
                    {
                        var y = JavaCast
                            .ToInt(coffOnPage.Y()
                                   + 2.0f);
                        ctx.DrawLine(
                            JavaCast
                                .ToInt(coffOnPage
                                           .X()
                                       + x), y,
                            xr, y);
                    }
                }
                if ((dec & (1 << 1)) != 0)
                {
                    // line-through
                    var y = JavaCast
                        .ToInt(coffOnPage.Y()
                               - GetFontSize() / 3.0f);
                    ctx.DrawLine(
                        JavaCast
                            .ToInt(coffOnPage.X()
                                   + x), y,
                        xr, y);
                }
                if ((dec & (1 << 2)) != 0)
                {
                    // overline
                    var y = JavaCast
                        .ToInt(coffOnPage
                                   .Y()
                               - GetFontSize()
                               * 5f / 6f
                               - 1.0f);
                    ctx.DrawLine(
                        JavaCast
                            .ToInt(coffOnPage.X()
                                   + x), y,
                        xr, y);
                }
                // Pops the baseline container before the tagged span is closed.
                ctx.ExitContainer();
                if (IsTaggedOutput(ctx)
                    || ctx.IsDocx()
                   )
                {
                    // Closes what was opened above: the hyperlink when one was started, otherwise
                    // the text span outside DOCX. DOCX note references have already returned.
                    if (!ctx.IsDocx()
                        || ((object) GetParent().GetElement()
                                .GetTag() != (object) HtmlConstants.ENDNOTEREF
                            && (object) GetParent().GetElement()
                                   .GetTag() != (object) HtmlConstants.FOOTNOTEREF))
                    {
                        if (enlargedlinkch)
                        {
                            ctx.EndHyperlink(false, GetID(ctx));
                        }
                        else if (!ctx.IsDocx())
                        {
                            ctx.EndText(GetID(ctx));
                        }
                    }
                }
            }
            // DOCX output resets the color to Color.GetColor(0) after each run instead of
            // restoring the previous color.
            if (ctx.IsDocx())
            {
                if (ctx.GetColor() != null && !ctx.GetColor().Equals(Color.GetColor(0)))
                {
                    ctx.SetColor(Color.GetColor(0));
                }
            }
            else if (oldcl != null)
            {
                ctx.SetColor(oldcl);
            }
            // Borders use the same widened width as the background, with the same restore
            // afterwards.
            ctx.EnterContainer(xyOffset);
            contentWidth += qu;
            DrawBorders(ctx);
            contentWidth -= qu;
            ctx.ExitContainer();
            // Pops the row-baseline and horizontal containers, then the relative and
            // sub/superscript ones, the reverse of the order they were entered.
            ctx.ExitContainer();
            ctx.ExitContainer();
            if (relOffsetNotEmpty)
            {
                ctx.ExitContainer();
            }
            if (_subsup != 0)
            {
                ctx.ExitContainer();
            }

            // Clearing the id makes the next render take a new one from the context.
            id = -1;

            return RStatus.OK;
        }

        /// <summary>
        /// Renders with the renderer's own context, zero quota, not as the last token, and no
        /// alignment limit.
        /// </summary>
        public override RStatus Render()
        {
            var ctx = (TargetRenderContext) GetContext();
            return Render(ctx, 0f, false, 0);
        }

        /// <summary>
        /// Returns the slice of content, or null when the element has no content.
        /// </summary>
        public override string ToString()
        {
            return GetText(null);
        }

        /// <summary>
        /// Returns content[fromPos, min(toPos, length)), or an empty string for an empty range.
        /// Example: "hello world" with 6..20 gives "world".
        /// </summary>
        public virtual string GetText(Context context)
        {
            var token = element.GetContent();
            if (token == null)
            {
                return null;
            }
            cachedText = (fromPos == toPos) ? HtmlConstants.EMPTY_STRING : JString
                .Substring(token,
                    fromPos,
                    JString.Length(token) < toPos
                        ? JString.Length
                            (token)
                        : toPos);
            return cachedText;
        }

        /// <summary>
        /// Counts the spaces in the range. For the last item of a line, spaces at its end are not
        /// counted: trailing ones for LTR text and leading ones for RTL text. Example: "a b  " as
        /// the last LTR item gives 3 − 2 = 1. toPos must not exceed the content length here.
        /// </summary>
        public virtual int SpacesNum(bool lastItem)
        {
            if (fromPos == toPos)
            {
                return 0;
            }
            var all = element.GetContent();
            if (all == null)
            {
                return 0;
            }
            var ca = JString.ToCharArray(all);
            var sum = 0;
            for (var i = fromPos; i < toPos; i++)
            {
                if (ca[i] == ' ')
                {
                    sum++;
                }
            }
            if (lastItem)
            {
                if (IsRTL())
                {
                    for (var i = fromPos; i < toPos; i++)
                    {
                        if (ca[i] != ' ')
                        {
                            break;
                        }
                        sum--;
                    }
                }
                else
                {
                    for (var i = toPos - 1; i >= fromPos; i--)
                    {
                        if (ca[i] != ' ')
                        {
                            break;
                        }
                        sum--;
                    }
                }
            }
            return sum;
        }

        /// <summary>
        /// RTL content checks for a leading space instead of a trailing one; null text or an empty
        /// range gives false.
        /// </summary>
        public virtual bool EndsWithASpace()
        {
            var text = ToString();
            if (text == null || fromPos == toPos)
            {
                return false;
            }
            if (element.HasRtlContent())
            {
                return JString
                    .StartsWith(text,
                        HtmlConstants.DELIM_WHITESPACE);
            }
            return JString
                .EndsWith(text,
                    HtmlConstants.DELIM_WHITESPACE);
        }

        /// <summary>
        /// Counts spaces backwards from the end of the element's whole content rather than from
        /// toPos; it returns 0 for an empty range or no content.
        /// </summary>
        public virtual int TrailingSpaces()
        {
            var ts = element.GetContent();
            if (ts == null || fromPos == toPos)
            {
                return 0;
            }
            var sum = 0;
            for (var i = JString.Length(ts) - 1; i >= 0; i--)
            {
                if (JString.CharAt(ts, i) != ' ')
                {
                    break;
                }
                sum++;
            }
            return sum;
        }

        /// <summary>
        /// Returns nothing below mode 5. Otherwise returns one indented line: TEXT_DUMP, the text,
        /// TEXT_DUMP_POS, x, TEXT_DUMP_WIDTH, the content width, then END_CR.
        /// </summary>
        public override StringBuilder Dump(int mode, int indent)
        {
            if (mode < 5)
            {
                return new StringBuilder();
            }
            var padding = GetIndent(indent);
            var text = ToString();
            return (new StringBuilder(padding.ToString())).Append
                    (TEXT_DUMP)
                .Append(text).Append(TEXT_DUMP_POS).Append(x)
                .Append(TEXT_DUMP_WIDTH).Append(contentWidth)
                .Append
                    (END_CR);
        }

        /// <summary>
        /// All four border sides are zero when the parent has a display type; this is the opposite
        /// of the condition under which Render fills the background.
        /// </summary>
        protected internal override int BorderLeft()
        {
            if (element.GetParent().GetDisplayType() != null)
            {
                // we are not in proper block, assuming flex item
                return 0;
            }

            return base.BorderLeft();
        }

        protected internal override int BorderRight()
        {
            if (element.GetParent().GetDisplayType() != null)
            {
                // we are not in proper block, assuming flex item
                return 0;
            }

            return base.BorderRight();
        }

        protected internal override int BorderTop()
        {
            if (element.GetParent().GetDisplayType() != null)
            {
                // we are not in proper block, assuming flex item
                return 0;
            }

            return base.BorderTop();
        }

        protected internal override int BorderBottom()
        {
            if (element.GetParent().GetDisplayType() != null)
            {
                // we are not in proper block, assuming flex item
                return 0;
            }

            return base.BorderBottom();
        }

        public virtual void SetX(float x)
        {
            this.x = x;
        }

        public virtual void AssignToRow(RowRenderer row)
        {
            this.row = row;
        }

        /// <summary>
        /// Returns -1 inside an artifact without using up an id. Otherwise it takes one id from the
        /// context and returns it until Render clears it, so the start and end tags of one render
        /// match.
        /// </summary>
        public virtual int GetID(Context context)
        {
            if (context.InArtifact())
            {
                return -1;
            }
            if (id < 0)
            {
                id = context.GetNewID();
            }
            return id;
        }

        public override bool IsRTL()
        {
            return element.HasRtlContent();
        }

        /// <summary>
        /// False for a null destination or a context that is not a TargetRenderContext.
        /// </summary>
        private bool IsDestinationReferenced(Context context, string destination)
        {
            if (destination == null
                || !(context is TargetRenderContext))
            {
                return false;
            }
            return ((TargetRenderContext) context)
                .DestinationReferenced(
                    destination);
        }

        /// <summary>
        /// An anchor when the renderer name, the id or the internal id attribute names a
        /// destination referenced in the current context, checked in that order.
        /// </summary>
        public override bool IsAnchor()
        {
            var element = GetElement();
            if (element == null)
            {
                return false;
            }
            var value = element.Style()
                .GetAttribute(CSSName.RENDERER_NAME);

            if (value != null
                && IsDestinationReferenced(GetContext(),
                    value.ToString()))
            {
                return true;
            }
            value = element.Style().GetAttribute(CssConstants.ID);
            if (value != null
                && IsDestinationReferenced(GetContext(),
                    value.ToString()))
            {
                return true;
            }
            value = element.Style().GetAttribute(CSSName.INTERNAL_ID);
            return value != null
                   && IsDestinationReferenced(GetContext(), value.ToString());
        }

        /// <summary>
        /// Drops a final soft hyphen (U+00AD) from the range by moving toPos back one and clearing
        /// cachedText. Returns 0 whether or not it changed anything.
        /// </summary>
        public virtual int SuppressShy()
        {
            var text = element.GetContent();
            if (toPos > 0
                && JString.CharAt(text, toPos - 1) == '\u00AD')
            {
                toPos--;
                cachedText = null;
            }
            return 0;
        }

        /// <summary>
        /// Returns a space for empty or all-whitespace text. Otherwise it returns the first
        /// character that is not a soft hyphen, whitespace, digit, bracket, hyphen or punctuation,
        /// or the last character when none qualifies. Example: "(12) Apple" gives 'A'.
        /// </summary>
        public virtual char GetFirstContentChar()
        {
            var text = JString.Trim(ToString());
            if (text == null
                || JString
                    .Equals(HtmlConstants.EMPTY_STRING,
                        text))
            {
                return ' ';
            }
            var ch = JString.CharAt(text, 0);
            for (var i = 0; i < JString.Length(text); i++)
            {
                var c = JString.CharAt(text, i);
                ch = c;
                if (c != '\u00AD'
                    && !JCharacter.IsWhitespace(c)
                    && !JCharacter.IsDigit(c) && c != '('
                    && c != ')' && c != '['
                    && c != ']' && c != '{'
                    && c != '}' && c != '-'
                    && !RallaLix.Engine.Util.Util.IsPunctuation(c))
                {
                    break;
                }
            }
            return ch;
        }

        /// <summary>
        /// Returns U+FFFF for null or empty text, otherwise the final character without trimming,
        /// so a trailing space is returned as it is.
        /// </summary>
        public override char GetLastContentChar()
        {
            var text = ToString();
            if (text == null
                || JString
                    .Equals(HtmlConstants.EMPTY_STRING,
                        text))
            {
                return '\uFFFF';
            }
            return JString
                .CharAt(text, JString.Length(text)
                              - 1);
        }
    } // end class
} // end namespace

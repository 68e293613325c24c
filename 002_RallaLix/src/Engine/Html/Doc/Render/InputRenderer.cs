/*
 * Lays out and paints HTML form input controls (text-like fields, password, signature,
 * submit/reset/button, radio, checkbox and hidden) as leaf inline boxes with no children. Sizing
 * goes through GetMinWidth, GetMaxWidth and LayoutInternal, which derive an intrinsic width from
 * the size attribute and font metrics or from the button label, then pass it to AdjustBoxSizes.
 * Layout results are cached in lastRelayoutBase, keyed on the integer container width, and
 * ForgetLastLayout clears that cache. Render either writes a bracketed text version for RTF
 * targets or draws strings and shapes and registers the control through AddFormElement; hidden
 * inputs register a zero-size field and draw nothing. The row position given through SetX and
 * AssignToRow sets the horizontal and baseline offsets used while rendering.
 */
namespace RallaLix.Engine.Html.Doc.Render
{
    using Color = RallaLix.Engine.Html.Doc.Color;

    using BasicStroke = RallaLix.Awt.BasicStroke;

    using GeneralPath = RallaLix.Awt.GeneralPath;

    using ElementRenderer = RallaLix.Engine.Html.Doc.Elements.InputElement;

    using CachedFontMetrics = RallaLix.Engine.Fonts.CachedFontMetrics;

    using CSSName = RallaLix.Engine.Css.CSSName;

    using CSSValue = RallaLix.Engine.Css.CSSValue;

    using CssConstants = RallaLix.Engine.Html.Doc.Css.CssConstants;

    using ReflowPhase = RallaLix.Engine.Html.Doc.Render.Renderer.ReflowPhase;

    using Element = RallaLix.Engine.Html.Doc.Elements.Element;

    using TextAlign = RallaLix.Engine.Html.Doc.Style.TextAlign;

    using Context = RallaLix.Engine.Html.Doc.Render.To.Context;

    using RStatus = RallaLix.Engine.Html.Doc.Render.To.RStatus;

    using TargetRenderContext = RallaLix.Engine.Html.Doc.Render.To.TargetRenderContext;

    using ImageRenderContext = RallaLix.Engine.Html.Doc.Render.To.ImageRenderContext;

    using BBox = RallaLix.Engine.Html.Doc.Util.BBox;

    using LayoutPoint = RallaLix.Engine.Html.Doc.Util.LayoutPoint;

    using Length = RallaLix.Engine.Html.Doc.Util.Length;

    using JMath = RallaLix.Java.Lang.JMath;

    using StringBuilder = RallaLix.Java.Lang.StringBuilder;

    using JavaCast = RallaLix.Java.Lang.JavaCast;

    using JString = RallaLix.Java.Lang.JString;
    using JThrowable = RallaLix.Java.Lang.JThrowable;

    using HtmlConstants = RallaLix.Engine.Html.Parser.HtmlConstants;

    using CryptographyException = RallaLix.Engine.Pdf.Encryption.CryptographyException;

    using Locale = RallaLix.Java.Util.Locale;

    using RenderingHints = RallaLix.Awt.RenderingHints;
        using System;
        using System.Collections.Generic;
        using System.Linq;
        using System.Text;
    
    /// <summary>
    /// Leaf inline box: AddChild refuses children and GetChildrenNumber reports zero, so every size
    /// comes from the input's own type, attributes and font.
    /// </summary>
    public sealed class InputRenderer : BoxRenderer, InlineItem
    {
        /// <summary>
        /// Character count for text fields when the size attribute is missing or not positive; in
        /// RTF output it also caps the padded width of an empty field.
        /// </summary>
        private const int DefaultSize = 20;

        /// <summary>
        /// Default size for text, password and signature inputs in RTF output; other types default
        /// to -1, which turns off space padding.
        /// </summary>
        private const int DefaultRtfSize = 11;

        /// <summary>
        /// Gray outline for radio and checkbox controls, and the fallback colour for the
        /// single-rectangle text field border.
        /// </summary>
        private static readonly Color FrameColor = new Color(105, 105, 105);

        /// <summary>
        /// Colour of the dot in a checked radio button and the tick in a checked checkbox.
        /// </summary>
        private static readonly Color MarkColor = new Color(0, 0, 0);

        /// <summary>
        /// Horizontal position inside the row, set by SetX; GetX returns it, and Render uses it as
        /// the x shift of the inner container.
        /// </summary>
        private float xOffset;

        /// <summary>
        /// Integer container width of the last full layout; LayoutInternal returns early when the
        /// width is unchanged. The negative constant marks that no layout is cached.
        /// </summary>
        public float lastRelayoutBase;

        public InputRenderer(Element element) : base(element)
        {
            // Starts with the no-cache marker so the first Layout always runs in full.
            lastRelayoutBase = -163840f;
        }

        /// <summary>
        /// Hidden inputs contribute no horizontal padding, border or margin.
        /// </summary>
        public override int HorizontalExtent()
        {
            if (IsHidden())
            {
                return 0;
            }
            return base.HorizontalExtent();
        }

        /// <summary>
        /// Hidden inputs contribute no vertical padding, border or margin.
        /// </summary>
        protected internal override int VerticalExtent()
        {
            if (IsHidden())
            {
                return 0;
            }
            return base.VerticalExtent();
        }

        public override int GetOuterMinWidth(float @base)
        {
            return GetMinWidth(@base) + HorizontalExtent();
        }

        /// <summary>
        /// Takes the largest intrinsic candidate. An absolute CSS width then replaces that result
        /// rather than taking the maximum, and an absolute min-width can only raise it. Example: a
        /// text field measured at 150 with width:100px gives 100; adding min-width:120px gives 120.
        /// </summary>
        public override int GetMinWidth(float @base)
        {
            ElementRenderer input = (ElementRenderer)element;
            if (IsHidden())
            {
                return 0;
            }
            int minWidth = 0;
            if (IsTextInput())
            {
                // Text-like fields measure by the size attribute and font, truncated to int.
                minWidth = JMath.Max(minWidth, JavaCast.ToInt(TextInputWidth(GetContext().UsesAwt())));
            }
            if (input.GetType() == CSSName.SUBMIT)
            {
                // The submit candidate adds the label's width to the horizontal extent.
                minWidth = JMath.Max(minWidth, JavaCast.ToInt(input.GetFontMetrics(ButtonLabel()).GetStringWidth(ButtonLabel(), GetContext().UsesAwt())) + HorizontalExtent());
            }
            // Radio buttons and checkboxes that received no other width fall back to 12.
            if (minWidth == 0)
            {
                if (input.GetType() == CSSName.RADIO || input.GetType() == CSSName.CHECKBOX)
                {
                    minWidth = 12;
                }
            }
            Length lw = GetWidthObj();
            // Only absolute widths apply here; auto, percentage and calculated widths leave the
            // intrinsic value as it is.
            if (!lw.IsAuto() && !lw.IsPercentOrCalculated())
            {
                minWidth = lw.ComputeIntValue(@base, element);
            }
            lw = GetMinWidthObj();
            if (!lw.IsAuto() && !lw.IsPercentOrCalculated())
            {
                minWidth = JMath.Max(minWidth, lw.ComputeIntValue(@base, element));
            }
            // For floats, any non-auto width, including a percentage resolved against base, is
            // taken as a lower bound.
            if (IsFloating())
            {
                lw = GetWidthObj();
                if (!lw.IsAuto())
                {
                    minWidth = JMath.Max(minWidth, lw.ComputeIntValue(@base, element));
                }
            }
            return minWidth;
        }

        public override int GetMaxWidth(float @base)
        {
            if (IsHidden())
            {
                return 0;
            }
            // Text fields do not grow with the available space, so their maximum equals their
            // minimum; other types use the base rule.
            if (IsTextInput())
            {
                return GetMinWidth(@base);
            }
            else
            {
                return base.GetMaxWidth(@base);
            }
        }

        /// <summary>
        /// Runs a Stretch layout against a given container width inside a fresh Context built from
        /// the current one's pd4ml object and the document's user-space height. The finally block
        /// resets the width, copies page breaks back into the original context and reinstalls it on
        /// the document, even if layout throws.
        /// </summary>
        public override void ReLayout(float @base)
        {
            float usf = element.GetDocument().GetUserSpaceHeight();
            Context c = GetContext();
            Context c2 = new Context(c.pd4ml, null, 32767f, usf, true);
            GetElement().GetDocument().SetContext(c2);
            c2.SetNewContainerWidth(@base);
            ReflowPhase reflowPhase = ReflowPhase.Stretch;
            try
            {
                Layout(reflowPhase);
            }
            finally
            {
                c2.ResetNewContainerWidth();
                CopyPageBreaks(c, c2);
                GetElement().GetDocument().SetContext(c);
            }
        }

        public override RStatus Layout(ReflowPhase? phase)
        {
            // The flag is set only while this layout runs; finally clears it even when
            // LayoutInternal throws.
            applyCyclicPercentBase = true;
            try
            {
                return LayoutInternal(phase);
            }
            finally
            {
                applyCyclicPercentBase = false;
            }
        }

        protected internal override void ForgetLastLayout()
        {
            // Restores the no-cache marker so the next Layout recomputes at any width.
            lastRelayoutBase = -163840f;
        }

        private RStatus LayoutInternal(ReflowPhase? phase)
        {
            Context c = GetContext();
            // The width is truncated to int before it is compared, so 200.3 and 200.7 both map to
            // 200 and reuse the cached layout.
            float cw = JavaCast.ToInt(c.GetContainerWidth());
            // Special, ApplyComputed and AlignPercentual passes always recompute, even at the
            // cached width.
            if (cw == lastRelayoutBase && phase.GetValueOrDefault() != ReflowPhase.Special && phase.GetValueOrDefault() != ReflowPhase.ApplyComputed && phase.GetValueOrDefault() != ReflowPhase.AlignPercentual)
            {
                return RStatus.OK;
            }
            ElementRenderer input = (ElementRenderer)element;
            // MinWidth passes do not store the width, so a later real pass at the same width still
            // does a full layout.
            if (phase != ReflowPhase.MinWidth)
            {
                lastRelayoutBase = cw;
            }
            else
            {
                lastRelayoutBase = -163840f;
            }
            // Available width, page height and offset are refreshed on every pass that is not
            // skipped.
            availableWidth = JavaCast.ToInt(c.GetContainerWidth());
            availableHeight = JavaCast.ToInt(c.GetPageHeight());
            offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
            // Hidden inputs collapse to zero width and height and skip AdjustBoxSizes and the
            // page-break check.
            if (IsHidden())
            {
                contentWidth = 0;
                outerWidth = 0;
                height = 0;
                return RStatus.OK;
            }
            if (input.GetType() == CSSName.RADIO || input.GetType() == CSSName.CHECKBOX)
            {
                // Radio and checkbox boxes keep a content width of at least 1.
                contentWidth = JMath.Max(1f, contentWidth);
            }
            float inputWidth = 0;
            float lineHeight = element.GetLineHeight();
            if (IsTextInput())
            {
                inputWidth = TextInputWidth(c.UsesAwt());
                Length elwidth = GetWidthObj();
                // A non-auto CSS width caps the measured text width. Example: measured 300 with
                // width:50% and 400 available gives 200.
                if (!elwidth.IsAuto())
                {
                    float wmax = elwidth.ComputeValue(availableWidth, element);
                    if (inputWidth > wmax)
                    {
                        inputWidth = wmax;
                    }
                }
            }
            string buttonLabel = ButtonLabel();
            if (IsHidden())
            {
                lineHeight = 0;
            }
            else
            {
                // For buttons the label width replaces the measured width. Buttons are not text
                // inputs, so the two never overlap.
                if (buttonLabel != null)
                {
                    inputWidth = input.GetFontMetrics(buttonLabel).GetStringWidth(buttonLabel, c.UsesAwt());
                }
            }
            // Radio buttons and checkboxes fall back to 12 when nothing else gave a width.
            if (inputWidth == 0)
            {
                if (input.GetType() == CSSName.RADIO || input.GetType() == CSSName.CHECKBOX)
                {
                    inputWidth = 12;
                }
            }
            // Passes the intrinsic width and line height to AdjustBoxSizes, then checks the
            // resulting box against page breaks before returning its status.
            RStatus ret = AdjustBoxSizes(c, inputWidth, lineHeight, true);
            CheckForPageBreaks(c);
            return ret;
        }

        /// <summary>
        /// Compares the known TEXT, PASSWORD and SIGNATURE constants by identity first, then
        /// lower-cases the type name with Locale.ROOT and compares strings, so email and url types
        /// also count as text-like.
        /// </summary>
        private bool IsTextInput()
        {
            CSSValue type = ((ElementRenderer)element).GetType();
            if (type == CSSName.TEXT || type == CSSName.PASSWORD || type == CSSName.SIGNATURE)
            {
                return true;
            }
            string t = JString.ToLowerCase(type.ToString(), Locale.ROOT);
            return JString.Equals("text", t) || JString.Equals("email", t) || JString.Equals("password", t) || JString.Equals("signature", t) || JString.Equals("url", t);
        }

        /// <summary>
        /// Width is one reference glyph times the size, plus whatever the font's bounding box width
        /// exceeds that glyph. The bounding box is scaled from 1000-unit glyph space to the font
        /// size. Example: size 20, glyph 6, bbox 1000 at size 12 gives 12, so 6*20 + 6 = 126.
        /// </summary>
        private float TextInputWidth(bool usesAwt)
        {
            int size = element.Style().GetIntAttributeValue("size", DefaultSize);
            // Zero or negative sizes fall back to DefaultSize.
            if (size <= 0)
            {
                size = DefaultSize;
            }
            CachedFontMetrics fm = element.GetFontMetrics();
            float widthAdjustment = JMath.Round(fm.GetBoundingBoxWidth() * fm.size / 1000f);
            // AWT measurement is used only when the context uses AWT, the font is TrueType and
            // fm.tt is null.
            bool useAwt = usesAwt && fm.IsTTF() && fm.tt == null;
            float width = JMath.Round(fm.GetStringWidth("\u06d4", useAwt));
            return width * size + JMath.Max(0, widthAdjustment - width);
        }

        /// <summary>
        /// A borderToPrint below 1 is swapped for -1 while borders are drawn and restored in
        /// finally. Text-like fields try the single-rectangle path first; all other types, and text
        /// fields it declines, get the full DrawBorders.
        /// </summary>
        private void DrawInputBorders(TargetRenderContext ctx)
        {
            float borderToPrint = ctx.borderToPrint;
            if (borderToPrint < 1)
            {
                ctx.borderToPrint = -1;
            }
            try
            {
                if (!IsTextInput() || !PrintBorderRect(ctx))
                {
                    DrawBorders(ctx);
                }
            }
            finally
            {
                ctx.borderToPrint = borderToPrint;
            }
        }

        /// <summary>
        /// Returns false, so the caller draws normal borders, for RTF output, when borderToPrint is
        /// 1 or more, when any side is not solid, or when any side is thinner than 1. Otherwise it
        /// draws one 1-unit outline around the border box and returns true.
        /// </summary>
        private bool PrintBorderRect(TargetRenderContext ctx)
        {
            if (ctx.IsRtf() || ctx.borderToPrint >= 1)
            {
                return false;
            }
            string[] props = new string[] { "border-left-style", "border-right-style", "border-top-style", "border-bottom-style" };
            foreach (string p in props)
            {
                // A missing style counts as none, which fails the solid test.
                if (!JString.EqualsIgnoreCase("solid", element.Style().GetAttributeValue(p, "none")))
                {
                    return false;
                }
            }
            int bordleft = BorderLeft();
            int bordtop = BorderTop();
            int bordright = BorderRight();
            int bordbottom = BorderBottom();
            if (bordleft < 1 || bordtop < 1 || bordright < 1 || bordbottom < 1)
            {
                return false;
            }
            LayoutPoint pt = ctx.GetOffsetOnPage();
            // The page offset is the content origin, so padding and border are subtracted to reach
            // the outer border edge. Example: content at x 100, padding 2, border 3 gives 95.
            int x = JavaCast.ToInt(pt.X()) - PaddingLeft() - bordleft;
            int y = JavaCast.ToInt(pt.Y()) - PaddingTop() - bordtop;
            int width = JavaCast.ToInt(contentWidth) + PaddingLeft() + PaddingRight() + bordleft + bordright;
            int height = this.height + PaddingTop() + PaddingBottom() + bordtop + bordbottom;
            Color saveC = ctx.GetColor();
            Color bg = element.Style().GetOwnColorAttributeValue("background-color", null);
            if (bg != null && bg.alpha > 0)
            {
                // For borders thicker than 1, the band inside the 1-unit outline is painted with
                // the background colour. Example: a top border of 3 fills 2 rows starting at y+1.
                if (bordleft > 1 || bordtop > 1 || bordright > 1 || bordbottom > 1)
                {
                    ctx.SetColor(bg);
                    ctx.FillRect(x + 1, y + 1, width - 2, bordtop - 1);
                    ctx.FillRect(x + 1, y + height - bordbottom, width - 2, bordbottom - 1);
                    ctx.FillRect(x + 1, y + bordtop, bordleft - 1, height - bordtop - bordbottom);
                    ctx.FillRect(x + width - bordright, y + bordtop, bordright - 1, height - bordtop - bordbottom);
                }
            }
            // The outline uses the left border colour for all four sides, with gray as the
            // fallback.
            ctx.SetColor(element.Style().GetColorAttributeValue(CssConstants.BORDER_LEFT_COLOR, FrameColor));
            ctx.SetStroke(new BasicStroke(1));
            // Width and height are reduced by 1 so the far edges of the outline stay inside the
            // box.
            ctx.DrawRect(x, y, width - 1, height - 1);
            // Restores the caller's colour after drawing.
            ctx.SetColor(saveC);
            return true;
        }

        /// <summary>
        /// Returns a label only for reset, submit and button types: the value attribute, or
        /// "Reset", "Submit" or an empty string. Elsewhere a null label means the input is not a
        /// button.
        /// </summary>
        public string ButtonLabel()
        {
            string label = null;
            ElementRenderer input = (ElementRenderer)element;
            if (input.GetType() == CSSName.RESET)
            {
                label = input.Style().GetAttributeValue("value", "Reset");
            }
            if (input.GetType() == CSSName.SUBMIT)
            {
                label = input.Style().GetAttributeValue("value", "Submit");
            }
            if (input.GetType() == CSSName.BUTTON)
            {
                label = input.Style().GetAttributeValue("value", "");
            }
            return label;
        }

        public override bool DoesNotPrintToPage()
        {
            return IsHidden();
        }

        /// <summary>
        /// Renders the input. RTF targets get a text version; hidden inputs get an invisible field;
        /// all other inputs are drawn and then registered as form fields.
        /// </summary>
        public override RStatus Render()
        {
            if (element == null)
            {
                return RStatus.OK;
            }
            ElementRenderer input = (ElementRenderer)element;
            TargetRenderContext ctx = (TargetRenderContext)GetContext();
            CSSName inputType = element.Style().GetOwnAttribute("type");
            string buttonLabel = ButtonLabel();
            Color textColor = element.Style().GetColorAttributeValue("color", Color.GetColor(0));
            string value = element.Style().GetAttributeValue("value", "");
            // The value and the label are both processed for right-to-left text before any branch
            // uses them.
            value = ProcessRtl(value);
            buttonLabel = ProcessRtl(buttonLabel);
            // The RTF branch returns before the hidden check. A hidden input matches no case here,
            // so text stays null and nothing is written.
            if (ctx.IsRtf())
            {
                ctx.RtlMode(GetElement().HasRtlContent(), false);
                string text = null;
                if (input.GetType() == CSSName.TEXT || input.GetType() == CSSName.PASSWORD || input.GetType() == CSSName.SIGNATURE || buttonLabel != null)
                {
                    CSSValue inputTypeString = element.Style().GetAttribute("type");
                    bool textlike = (inputTypeString == CSSName.TEXT || inputTypeString == CSSName.PASSWORD || inputTypeString == CSSName.SIGNATURE);
                    // Here textlike is taken from the style's type attribute, not from
                    // input.GetType().
                    var defaultSize = textlike ? DefaultRtfSize : -1;
                    int size = element.Style().GetIntAttributeValue("size", defaultSize);
                    // The next assigned to make all text input fields the same size
                    if (value == null || JString.Length(value) == 0)
                    {
                        // An empty value becomes one space, and its padded width is capped at
                        // DefaultSize.
                        value = " ";
                        if (size > DefaultSize)
                        {
                            size = DefaultSize;
                        }
                    }
                    text = "[";
                    // Password: one mark per character, then spaces until size+1 characters.
                    // Example: "ab" with size 11 gives 2 marks and 10 spaces.
                    if (input.GetType() == CSSName.PASSWORD)
                    {
                        StringBuilder buf = new StringBuilder(text);
                        int i = 0;
                        for (; i < JString.Length(value); i++)
                        {
                            buf.Append('•');
                        }
                        if (size > 0 && size > i)
                        {
                            for (; i < size + 1; i++)
                            {
                                buf.Append(" ");
                            }
                        }
                        text = buf.ToString();
                    }
                    else if (buttonLabel != null)
                    {
                        text += buttonLabel;
                    }
                    else
                    {
                        // Plain text is padded with spaces to exactly size characters. Example:
                        // "ab" with size 11 gives 9 spaces.
                        if (size > 0 && size > JString.Length(value))
                        {
                            StringBuilder buf2 = new StringBuilder(value);
                            for (int i = JString.Length(value); i < size; i++)
                            {
                                buf2.Append(" ");
                            }
                            value = buf2.ToString();
                        }
                        text += value;
                    }
                    text += "]";
                }
                else if (input.GetType() == CSSName.RADIO)
                {
                    // Radio buttons render as parentheses around a mark or a space; checkboxes
                    // render as brackets around X or a space.
                    text = "(";
                    if (input.IsChecked())
                    {
                        text += "•";
                    }
                    else
                    {
                        text += " ";
                    }
                    text += ")";
                }
                else if (input.GetType() == CSSName.CHECKBOX)
                {
                    text = "[";
                    if (input.IsChecked())
                    {
                        text += "X";
                    }
                    else
                    {
                        text += " ";
                    }
                    text += "]";
                }
                if (text != null)
                {
                    ctx.SetColor(textColor);
                    ctx.SetFont(element.GetFontMetrics());
                    // Drawn at xOffset on the current line, with no vertical shift.
                    ctx.DrawString(text, xOffset, 0);
                }
                return RStatus.OK;
            }
            if (IsHidden())
            {
                // The zero-size box registers the hidden value as a field, with type defaulting to
                // "text". A CryptographyException is printed and then ignored.
                BBox hiddenBox = new BBox(0, 0, 0, 0);
                // hidden form elements are not included in the rendering
                try
                {
                    ctx.AddFormElement(element, 0, hiddenBox, value != null ? value : "", inputType != null ? inputType.ToString() : "text", false, null, false, true, 0, 0, element.GetDocument().GetFormFont(), element.GetFontSize(), element.GetDocument().GetFormFontCharRange(), GetTitle(ctx), GetLang(), null);
                }
                catch (CryptographyException e)
                {
                    JThrowable.PrintStackTrace(e);
                }
                return RStatus.OK;
            }
            // Two nested containers: first the box offset, then xOffset plus a vertical shift that
            // lines this box's baseline up with the row baseline (0 without a row). Both are
            // exited at the end in reverse order.
            ctx.EnterContainer(offset);
            LayoutPoint offInputArea = new LayoutPoint(xOffset, row == null ? 0 : row.baseline - GetBaseline(ctx));
            ctx.EnterContainer(offInputArea);
            bool transformed = ApplyTransform(ctx);
            // Page position of the content origin, used for all drawing, clipping and field
            // rectangles below.
            LayoutPoint ptb = ctx.GetOffsetOnPage();
            Color saveColor = ctx.GetColor();
            CSSName fieldOpt = element.Style().GetOwnAttribute("-java-form-field-options");
            string title = null;
            bool tagged = IsTaggedOutput(ctx);
            // Tagged output wraps the drawing in an artifact carrying the title and outer size.
            if (tagged)
            {
                title = GetTitle(ctx);
                ctx.StartArtifact(title, GetOuterWidth(), GetOuterHeight(), GetLang(), null);
            }
            if (input.GetType() == CSSName.TEXT || input.GetType() == CSSName.PASSWORD || input.GetType() == CSSName.SIGNATURE || buttonLabel != null)
            {
                // Non-button, non-absolute fields wider than the parent's content shrink both
                // stored widths by the excess, and the change stays on this renderer. Example:
                // parent 200, outer 230 gives a delta of 30, so content width 180 becomes 150.
                if (GetParent().contentWidth < GetOuterWidth() && buttonLabel == null && !IsAbsPositioned())
                {
                    // Correct the aligning width
                    float outerDelta = GetOuterWidth() - GetParent().contentWidth;
                    outerWidth = JavaCast.ToInt(outerWidth - outerDelta);
                    contentWidth -= outerDelta;
                }
                FillBackground(ctx);
                ctx.SetColor(textColor);
                string text = buttonLabel != null ? buttonLabel : value;
                int baselineOffset = JavaCast.ToInt(input.GetFontMetrics().GetBaseline(ctx.UsesAwt()));
                // Centres the text vertically: metric baseline plus half of (height minus rounded
                // line height minus 1), using integer division. Example: height 24 and line height
                // 18.4 give (24-18-1)/2 = 2 added to the baseline. GetBaseline uses the same
                // formula.
                baselineOffset = ((this.height - JavaCast.ToInt((input.GetLineHeight() + 0.5f)) - 1) / 2) + baselineOffset;
                if (input.GetType() == CSSName.PASSWORD)
                {
                    // When real form fields are generated the password text is dropped; otherwise
                    // each character becomes an asterisk.
                    if (ctx.GenerateForms())
                    {
                        text = null;
                    }
                    else
                    {
                        StringBuilder buf = new StringBuilder();
                        int i = 0;
                        for (; i < JString.Length(text); i++)
                        {
                            buf.Append("*");
                        }
                        text = buf.ToString();
                    }
                }
                CachedFontMetrics fm = input.GetFontMetrics(text);
                ctx.SetFont(fm);
                ctx.PushGContext();
                // The clip to the content box sits between PushGContext and PopGContext so it does
                // not leak into the border drawing.
                ctx.SetClip(JavaCast.ToInt(ptb.X()), JavaCast.ToInt(ptb.Y()), JavaCast.ToInt(GetWidth()), GetHeight());
                // Static text is drawn when no form fields are generated, and always for button
                // types, because buttons are never registered as fields below.
                if (!ctx.GenerateForms() || input.GetType() == CSSName.SUBMIT || input.GetType() == CSSName.BUTTON || input.GetType() == CSSName.RESET)
                {
                    float dx = 0.0F;
                    // Center shifts the text by half the free width; right alignment or RTL puts
                    // it flush right. Example: width 100 and text 40 give 30 and 60.
                    if (element.TextAlign().GetValueOrDefault() == TextAlign.Center)
                    {
                        dx = (GetWidth() - fm.GetStringWidth(text, ctx.UsesAwt())) / 2;
                    }
                    else if (element.TextAlign().GetValueOrDefault() == TextAlign.Right || element.IsRTL())
                    {
                        dx = GetWidth() - fm.GetStringWidth(text, ctx.UsesAwt());
                    }
                    ctx.DrawString(text, JavaCast.ToInt(ptb.X() + dx), JavaCast.ToInt(ptb.Y()) + baselineOffset);
                }
                ctx.PopGContext();
                DrawInputBorders(ctx);
                if (element.GetTag() != HtmlConstants.BUTTON && buttonLabel == null)
                {
                    // Field rectangle: the padding box inset by 1 on each side.
                    BBox location = new BBox(ptb.X() - PaddingLeft() + 1, ptb.Y() - PaddingTop() + 1, contentWidth + PaddingLeft() + PaddingRight() - 2, height + PaddingTop() + PaddingBottom() - 2);
                    // Alignment code passed to the field: 0 left, 1 center, 2 right or RTL.
                    int alignment = 0;
                    if (element.TextAlign().GetValueOrDefault() == TextAlign.Center)
                    {
                        alignment = 1;
                    }
                    else if (element.TextAlign().GetValueOrDefault() == TextAlign.Right || element.IsRTL())
                    {
                        alignment = 2;
                    }
                    value = ProcessRtl(value);
                    value = BoxBaseRenderer.ProcessRtlWordOrder(value);
                    string ff = GetFormFieldFont();
                    try
                    {
                        // The field kind is 14 for signature, 5 for password and 0 otherwise;
                        // radio uses 3 and checkbox uses 4.
                        ctx.AddFormElement(element, input.GetType() == CSSName.SIGNATURE ? 14 : input.GetType() == CSSName.PASSWORD ? 5 : 0, location, value != null ? value : "", inputType != null ? inputType.ToString() : null, input.IsChecked(), null, false, fieldOpt != null, 0, alignment, ff, element.GetFontSize(), element.GetDocument().GetFormFontCharRange(), title, GetLang(), null);
                    }
                    catch (CryptographyException e)
                    {
                        JThrowable.PrintStackTrace(e);
                    }
                }
            }
            else if (input.GetType() == CSSName.RADIO)
            {
                // Antialiasing is turned on for the circles and restored to its old value
                // afterwards.
                object oldHint = ctx.GetRenderingHint(RenderingHints.KEY_ANTIALIASING);
                ctx.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
                // Diameter is the box height; the stroke is a tenth of it, at least 1. Example:
                // height 15 gives a stroke of 1.5.
                float diameter = height;
                float shift = diameter / 10;
                if (shift < 1)
                {
                    shift = 1;
                }
                ctx.SetStroke(new BasicStroke(shift));
                Color fieldBg = element.Style().GetOwnColorAttributeValue("background-color", new Color(RallaLix.Awt.Color.white));
                if (fieldBg != null && fieldBg.alpha > 0)
                {
                    ctx.SetColor(fieldBg);
                    // The fill is offset by half a stroke so it sits inside the outline.
                    ctx.FillOval(ptb.X() + shift / 2, ptb.Y() + shift / 2, diameter, diameter);
                }
                ctx.SetColor(FrameColor);
                ctx.DrawOval(ptb.X(), ptb.Y(), diameter, diameter);
                // The checked dot is painted only when no form fields are generated.
                if (input.IsChecked() && !ctx.GenerateForms())
                {
                    ctx.SetColor(MarkColor);
                    if (ctx is ImageRenderContext)
                    {
                        int border;
                        // Image output uses a fixed inset chosen by height band. Example: height
                        // 16 gives an inset of 3 and a dot diameter of 16-6+1 = 11; height 40 with
                        // stroke 4 gives 8.
                        if (height < 8)
                        {
                            border = 0;
                        }
                        else if (height < 20)
                        {
                            border = 3;
                        }
                        else if (height < 32)
                        {
                            border = 4;
                        }
                        else
                        {
                            border = JavaCast.ToInt(shift) * 2;
                        }
                        int x = JavaCast.ToInt(ptb.X() + border);
                        int y = JavaCast.ToInt(ptb.Y() + border);
                        float d = diameter - (2 * border) + 1;
                        ctx.FillOval(x, y, d, d);
                    }
                    else
                    {
                        // Other targets inset by two and a half strokes and shrink the diameter by
                        // four strokes. Example: height 20 and stroke 2 give an offset of 5 and a
                        // diameter of 12.
                        float x = ptb.X() + shift / 2 + 2 * shift;
                        float y = ptb.Y() + shift / 2 + 2 * shift;
                        float d = diameter - (4 * shift);
                        ctx.FillOval(x, y, d, d);
                    }
                }
                ctx.SetStroke(new BasicStroke(1));
                ctx.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, oldHint);
                // The field rectangle is 1.4 larger than the circle's diameter.
                BBox radioField = new BBox(ptb.X(), ptb.Y(), diameter + 1.4f, diameter + 1.4f);
                try
                {
                    ctx.AddFormElement(element, 3, radioField, value != null ? value : "", inputType != null ? inputType.ToString() : null, input.IsChecked(), null, false, fieldOpt != null, 0, 0, element.GetDocument().GetFormFont(), element.GetFontSize(), element.GetDocument().GetFormFontCharRange(), title, GetLang(), null);
                }
                catch (CryptographyException e)
                {
                    JThrowable.PrintStackTrace(e);
                }
            }
            else if (input.GetType() == CSSName.CHECKBOX)
            {
                Color fieldBg = element.Style().GetOwnColorAttributeValue("background-color", new Color(RallaLix.Awt.Color.white));
                if (fieldBg != null && fieldBg.alpha > 0)
                {
                    ctx.SetColor(fieldBg);
                    // Checkbox background square offset by height/28; the frame stroke is
                    // height/14.
                    ctx.FillRect(JavaCast.ToInt(ptb.X() + height / 28.0), JavaCast.ToInt(ptb.Y() + height / 28.0), height, height);
                }
                ctx.SetColor(FrameColor);
                ctx.SetStroke(new BasicStroke(height / 14.0f));
                ctx.DrawRect(JavaCast.ToInt(ptb.X()), JavaCast.ToInt(ptb.Y()), height, height);
                if (input.IsChecked() && !ctx.GenerateForms())
                {
                    object oldHint = ctx.GetRenderingHint(RenderingHints.KEY_ANTIALIASING);
                    ctx.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
                    ctx.SetColor(MarkColor);
                    ctx.SetStroke(new BasicStroke(height / 8.0f));
                    ctx.SetPaint(MarkColor);
                    int x = JavaCast.ToInt(ptb.X());
                    int y = JavaCast.ToInt(ptb.Y());
                    // Tick points as fractions of the height, using integer division. Example:
                    // height 12 gives (3,6), (5,8), (9,3).
                    int[] xp = new int[] { height / 4, (height * 5) / 12, (height * 3) / 4 };
                    int[] yp = new int[] { height / 2, (height * 2) / 3, height / 4 };
                    GeneralPath path = new GeneralPath(GeneralPath.WIND_EVEN_ODD, xp.Length);
                    path.MoveTo(x + xp[0], y + yp[0]);
                    for (int i = 1; i < xp.Length; i++)
                    {
                        path.LineTo(x + xp[i], y + yp[i]);
                    }
                    ctx.Draw(path);
                    ctx.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, oldHint);
                    ctx.SetStroke(new BasicStroke(1));
                }
                // The checkbox field rectangle is one unit larger than the drawn square.
                BBox checkbox = new BBox(ptb.X(), ptb.Y(), height + 1, height + 1);
                try
                {
                    ctx.AddFormElement(element, 4, checkbox, value != null ? value : "", inputType != null ? inputType.ToString() : null, input.IsChecked(), null, false, fieldOpt != null, 0, 0, element.GetDocument().GetFormFont(), element.GetFontSize(), element.GetDocument().GetFormFontCharRange(), title, GetLang(), null);
                }
                catch (CryptographyException e)
                {
                    JThrowable.PrintStackTrace(e);
                }
            }
            // Cleanup runs in reverse order of setup: colour, artifact, transform, then both
            // containers.
            ctx.SetColor(saveColor);
            if (tagged)
            {
                ctx.EndArtifact();
            }
            if (transformed)
            {
                ResetTransform(ctx);
            }
            ctx.ExitContainer();
            ctx.ExitContainer();
            return RStatus.OK;
        }

        /// <summary>
        /// Returns the row-relative position from SetX, not the box offset.
        /// </summary>
        public override float GetX()
        {
            return xOffset;
        }

        /// <summary>
        /// Hidden inputs return 0. Radio buttons and checkboxes sit on the bottom of their box.
        /// Text and buttons use the same centred formula as Render, which subtracts this value from
        /// the row baseline.
        /// </summary>
        public int GetBaseline(Context context)
        {
            if (IsHidden())
            {
                return 0;
            }
            ElementRenderer input = (ElementRenderer)element;
            if (input.GetType() == CSSName.RADIO || input.GetType() == CSSName.CHECKBOX)
            {
                return VerticalOffset() + height;
            }
            int baselineOffset = JavaCast.ToInt(input.GetFontMetrics().GetBaseline(context.UsesAwt()));
            baselineOffset = ((this.height - JavaCast.ToInt((input.GetLineHeight() + 0.5f)) - 1) / 2) + baselineOffset;
            return VerticalOffset() + baselineOffset;
        }

        /// <summary>
        /// Content width only; Render uses it for clipping and alignment.
        /// </summary>
        public override float GetWidth()
        {
            return contentWidth;
        }

        public override float GetOuterWidth()
        {
            return outerWidth;
        }

        public override int GetOuterHeight()
        {
            if (IsHidden())
            {
                return 0;
            }
            return base.GetOuterHeight();
        }

        public override Renderer AddChild(Renderer renderer)
        {
            return null;
        }

        public override int GetChildrenNumber()
        {
            return 0;
        }

        /// <summary>
        /// Debug text; modes above 4 add the offset including xOffset, the content width and the
        /// height.
        /// </summary>
        public override StringBuilder Dump(int mode, int indent)
        {
            StringBuilder buf = new StringBuilder(GetIndent(indent).ToString() + "" + "tag:" + (element != null ? (object)element.GetTag() : "null"));
            if (mode > 4)
            {
                buf.Append(" off=").Append(offset.X() + xOffset).Append("/").Append(offset.Y()).Append(" cwidth=").Append(JavaCast.ToInt(contentWidth)).Append(" height=").Append(height).Append(" ");
            }
            else
            {
                buf.Append(" ");
            }
            return buf;
        }

        public void SetX(float x)
        {
            xOffset = x;
        }

        public void AssignToRow(RowRenderer row)
        {
            this.row = row;
        }

        /// <summary>
        /// Returns a space for left-to-right content and a fixed non-space character for
        /// right-to-left content.
        /// </summary>
        public char GetFirstContentChar()
        {
            if (!IsRTL())
            {
                return ' ';
            }
            else
            {
                return '،';
            }
        }

        /// <summary>
        /// An identity check against the HIDDEN type; every zero-size and skip-drawing branch in
        /// this class depends on it.
        /// </summary>
        public bool IsHidden()
        {
            ElementRenderer input = (ElementRenderer)element;
            if (input.GetType() == CSSName.HIDDEN)
            {
                return true;
            }
            return false;
        }
    }
}

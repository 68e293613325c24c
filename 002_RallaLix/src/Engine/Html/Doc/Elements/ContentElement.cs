/*
 * Builds the text runs of the document tree from raw text, splitting them where needed and
 * preparing each one for measuring and drawing. The constructor decides whether the text stays in
 * one element or is split into several. It splits on emoji, on mixed language groups, on
 * characters the font cannot show, and on small-caps case runs, chaining the pieces through
 * prevContent. A run that is kept goes through text-transform, white-space collapsing and, for
 * right-to-left text, bidi reordering. The result is stored in processedContent, which
 * GetFontMetrics uses to pick a font. The placeholder methods later rebuild processedContent from
 * originalContent and clear the measurement arrays.
 */
namespace RallaLix.Engine.Html.Doc.Elements
{
    using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Css;
    using RallaLix.Engine.Fonts;
    using RallaLix.Engine.Html.Doc.Bidi;
    using RallaLix.Engine.Html.Doc.Render.To;
    using RallaLix.Engine.Html.Doc.Util;
    using RallaLix.Engine.Util;
    using RallaLix.Java;
    using RallaLix.Java.Lang;
    using RallaLix.Java.Util;
    using HtmlConstants = RallaLix.Engine.Html.Parser.HtmlConstants;
    using HtmlTag = RallaLix.Engine.Html.Parser.HtmlTag;

    public sealed class ContentElement : LeafElement
    {
        /// <summary>
        /// Marker text that SubstituteTocPlaceholders replaces in originalContent; it is matched
        /// literally.
        /// </summary>
        public const string TOC_NR_PLACEHOLDER = "XxYy84";

        /// <summary>
        /// Text that is measured and drawn. After full construction it holds the transformed,
        /// whitespace-collapsed and, for right-to-left text, reordered string; the substitution
        /// methods rebuild it from originalContent.
        /// </summary>
        private string processedContent;

        /// <summary>
        /// Source for placeholder substitution. It equals processedContent after full construction
        /// and holds the raw text when the element was split or handed to small caps. It is null
        /// when collapsing left nothing, which TrimTrailingWhitespace treats as a dropped element.
        /// </summary>
        public readonly string originalContent;

        /// <summary>
        /// Set only at the end of full construction from the script test of the text; the split
        /// paths leave it false.
        /// </summary>
        private bool rtl;

        /// <summary>
        /// Measurement arrays filled outside this class; both are set to null whenever
        /// processedContent is replaced, so values for the old text are not reused.
        /// </summary>
        public float[] widths;

        public int[] positions;

        /// <summary>
        /// Uses the parent's content style and full processing.
        /// </summary>
        public ContentElement(BranchElement parent, HtmlTag tag, string text, Document document, ContentElement prevContent) : this(parent, tag, null, text, document, prevContent)
        {
        }

        public ContentElement(BranchElement parent, HtmlTag tag, Style style, string text, Document document, ContentElement prevContent) : this(parent, tag, style, text, document, prevContent, false)
        {
        }

        /// <summary>
        /// Each early return below ends construction. The returns that split the text create new
        /// elements under the same parent and pass the last one created as prevContent, so
        /// whitespace handling continues across the pieces.
        /// </summary>
        public ContentElement(BranchElement parent, HtmlTag tag, Style style, string text, Document document, ContentElement prevContent, bool contentPreprocessed) : base(parent, style != null ? style : parent.GetContentStyle(document), tag, document)
        {
            // Text inside an attachment is kept verbatim, with no splitting, transform, whitespace
            // or bidi processing.
            if (parent.GetTag() == HtmlConstants.ATTACHMENT)
            {
                processedContent = text;
                originalContent = text;
                return;
            }

            // A non-null list means the text is split into pieces here; processedContent stays
            // null on this instance.
            List<string> split = FontCache.SplitEmoji(text);
            if (split != null)
            {
                // The parent's last child is removed before the pieces are created.
                parent.RemoveLastChild();
                foreach (var s in split)
                {
                    prevContent = new ContentElement(parent, HtmlConstants.CONTENT, s, document, prevContent);
                }
                originalContent = text;
                return;
            }

            var emojiSequence = FontCache.IsEmojiSequence(text);
            var textIsRtl = FontCache.IsRtlScript(text);
            // Mixed scripts are split per language group unless the whole text is one emoji
            // sequence. The third argument is false only when the enclosing block's style is
            // right-to-left.
            if (!emojiSequence && FontCache.HasMultipleLanguageGroups(text, textIsRtl))
            {
                parent.RemoveLastChild();
                foreach (var s in FontCache.SplitStringByLanguageGroups(text, textIsRtl, !(GetBlock() != null && GetBlock().Style().IsRTL())))
                {
                    prevContent = new ContentElement(parent, HtmlConstants.CONTENT, s.text, document, prevContent);
                }
                originalContent = text;
                return;

            }

            if (document.GetFontCache().HasUnicodeRangesDefined())
            {
                // processedContent must be set before GetFontMetrics runs, because that method
                // passes it to the font cache.
                processedContent = text;
                var fm = GetFontMetrics();

                // When the chosen font cannot show the whole text, the text is cut into runs. A
                // cut falls before every character the font cannot show and before a showable
                // character that follows one, so each unshowable character becomes its own
                // element. For example, with X unshowable, "abXcd" becomes "ab", "X" and "cd". A
                // single character falls through to normal processing.
                if (!fm.CanDisplay(text) && JString.Length(text) > 1)
                {
                    var currentChar = JString.CharAt(text, 0);
                    var current = fm.CanDisplay(currentChar.ToString());
                    var startIndex = 0;
                    parent.RemoveLastChild();
                    for (var i = 1; i < JString.Length(text); ++i)
                    {
                        currentChar = JString.CharAt(text, i);
                        var charCanDisplay = fm.CanDisplay(currentChar.ToString());
                        if (charCanDisplay && !current || !charCanDisplay)
                        {
                            prevContent = new ContentElement(parent, HtmlConstants.CONTENT, JString.Substring(text, startIndex, i), document, prevContent);
                            startIndex = i;
                            current = charCanDisplay;
                        }
                    }

                    new ContentElement(parent, HtmlConstants.CONTENT, JString.Substring(text, startIndex), document, prevContent);
                    originalContent = text;
                    return;
                }
            }

            // The parent's text-transform is applied before small-caps splitting and whitespace
            // handling.
            this.processedContent = ProcessContent(text);

            // Pieces built by ApplySmallCapsStyle pass contentPreprocessed as true, which stops
            // them from being split again.
            if (!contentPreprocessed)
            {
                var letters = ApplySmallCapsStyle();
                // When small caps produced pieces, those pieces carry the text and this instance
                // is not completed.
                if (letters != null && letters.Size() > 0)
                {
                    originalContent = text;
                    return;
                }
            }

            // Leading whitespace is dropped at the start of a run, or when the previous element
            // already ends in whitespace and is not right-to-left, so that only one space
            // separates them. For example, a previous "foo " followed by " bar" keeps "bar".
            bool trimLeadingWhitespaces;
            if (prevContent != null)
            {
                var value = prevContent.GetContent();
                trimLeadingWhitespaces = value != null && JString.Length(value) > 0 && JCharacter.IsWhitespace(JString.CharAt(value, JString.Length(value) - 1)) && !prevContent.HasRtlContent();
            }
            else
            {
                trimLeadingWhitespaces = true;
            }

            this.SupressWhitespaces(trimLeadingWhitespaces);
            // When nothing is left after collapsing, the element is removed and originalContent
            // stays null as a marker.
            if (JString.Length(GetContent()) == 0)
            {
                parent.RemoveLastChild();
                originalContent = null;
                return;
            }

            this.rtl = textIsRtl;
            // Bidi processing runs for right-to-left text or for any text in a right-to-left
            // block, and marks the block as holding such content.
            if (this.rtl || GetBlock().IsRTL())
            {
                GetBlock().SetHasRtlContent(true);
                var bidiText = new BidiText(processedContent, rtl);
                var bidiString = bidiText.GetProcessedText();
                // If a font that shows the input cannot show the bidi output, the text is
                // processed again with the third BidiText argument set to false.
                if (CheckStrageArabicPresentation(processedContent, bidiString))
                {
                    var bidiTextNonShawping = new BidiText(processedContent, rtl, false);
                    bidiString = bidiTextNonShawping.GetProcessedText();
                }

                processedContent = bidiString;
                // Right-to-left text is then stored reversed character by character, so "abc"
                // becomes "cba".
                if (rtl)
                {
                    var l = JString.Length(processedContent);
                    var @out = new char[l];
                    for (var i = 0; i < l; i++)
                    {
                        @out[i] = JString.CharAt(processedContent, l - i - 1);
                    }

                    processedContent = JString.NewString(@out);
                }
            }
            // The four code points tested here are the same four characters that the switch below
            // rewrites.
            var hasArabic = false;
            for (var i = 0; i < JString.Length(processedContent); i++)
            {
                var uc = JString.CharAt(processedContent, i);
                if (uc == 536 || uc == 537 || uc == 538 || uc == 539)
                {
                    hasArabic = true;
                    break;
                }
            }

            // Only when the current font cannot show the text are the comma-below letters replaced
            // with their cedilla forms. fontMetrics is then cleared and fetched again, because the
            // cached metrics were chosen for the old string.
            if (hasArabic && !GetFontMetrics().CanDisplay(processedContent))
            {
                var sb = new StringBuilder();
                for (var i = 0; i < JString.Length(processedContent); i++)
                {
                    var uc = JString.CharAt(processedContent, i);
                    switch (uc)
                    {
                        case 'Ș':
                            sb.Append('Ş');
                            continue;
                        case 'ș':
                            sb.Append('ş');
                            continue;
                        case 'Ț':
                            sb.Append('Ţ');
                            continue;
                        case 'ț':
                            sb.Append('ţ');
                            continue;
                    }

                    sb.Append(uc);
                }

                processedContent = sb.ToString();
                fontMetrics = null;
                GetFontMetrics();
            }

            // After full construction, originalContent equals the final processed text.
            originalContent = processedContent;
        }

        /// <summary>
        /// Returns true only when all of these hold: bidi processing changed the text, the text has
        /// Arabic letters, and a TrueType font found for the same family, weight and style at size
        /// 12 can show the input but not the bidi output. Any exception is logged and yields false.
        /// </summary>
        private bool CheckStrageArabicPresentation(string processedText, string bidiText)
        {
            if (JString.Equals(processedText, bidiText) || !TrueType.HasArabicLetters(processedText))
            {
                return false;
            }

            var fontWeight = FontCache.ParseFontWeight(Style().GetAttributeValue(CSSName.FONT_WEIGHT, "normal"));
            var fontStyle = Style().GetAttributeValue(CSSName.FONT_STYLE, "normal");
            // Same flag bits as GetFontMetrics: 1 for weight above 500, 2 for italic or oblique.
            var styleFlags = (fontWeight > 500 ? 1 : 0) | (JString.Equals(CSSName.ITALIC, fontStyle) || JString.Equals(CssConstants.OBLIQUE, fontStyle)
                                                                                                                                ? 2
                                                                                                                                : 0);
            try
            {
                var metrics = GetDocument().GetFontCache().GetFontMetrics(Style().GetAttributeValues(CSSName.FONT_FAMILY), styleFlags, fontWeight, 12, processedText);
                return metrics != null && metrics.IsTTF() && metrics.CanDisplay(processedText) && !metrics.CanDisplay(bidiText);
            }
            catch (System.Exception e)
            {
                GetDocument().GetFontCache().Log2(1024, "Error: " + JThrowable.GetMessage(e));
                return false;
            }
        }

        /// <summary>
        /// Borders belong to the enclosing element, not to the text run.
        /// </summary>
        public override BoxLengths GetBorders()
        {
            return GetParent().GetBorders();
        }

        /// <summary>
        /// Metrics are looked up once and cached in fontMetrics. The lookup passes
        /// processedContent, so code that changes the text must clear fontMetrics to get metrics
        /// that match it. On an exception the error is logged and the field stays null.
        /// </summary>
        public override CachedFontMetrics GetFontMetrics()
        {
            if (fontMetrics == null)
            {
                var fontFamilies = Style().GetAttributeValues(CSSName.FONT_FAMILY);
                var fontStyle = Style().GetAttributeValue(CSSName.FONT_STYLE, "normal");
                var fontWeight = FontCache.ParseFontWeight(Style().GetAttributeValue(CSSName.FONT_WEIGHT, "normal"));
                var styleFlags = 0;
                // Weight 600 sets bit 1 and weight 500 does not; italic or oblique adds bit 2, so
                // bold italic gives 3.
                if (fontWeight > 500)
                {
                    styleFlags |= 1;
                }

                if (JString.Equals(CSSName.ITALIC, fontStyle) || JString.Equals(CssConstants.OBLIQUE, fontStyle))
                {
                    styleFlags |= 2;
                }

                var fontSize = GetFontSize();
                try
                {
                    fontMetrics = GetDocument().GetFontCache().GetFontMetrics(fontFamilies, styleFlags, fontWeight, fontSize, processedContent);
                }
                catch (System.Exception e)
                {
                    GetDocument().GetFontCache().Log(1024, GetDocument().GetDataCache().errorPolicy, Constants.ErrorPolicy.NORMAL, "Error: " + JThrowable.GetMessage(e));
                }
            }

            return fontMetrics;
        }

        public override string ToString()
        {
            return "ContentElement[content='" + processedContent + "', style='" + Style().ToString();
        }

        /// <summary>
        /// True once any character of processedContent is not whitespace.
        /// </summary>
        public bool HasVisibleContent()
        {
            for (var i = 0; i < JString.Length(processedContent); i++)
            {
                if (!JCharacter.IsWhitespace(JString.CharAt(processedContent, i)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Defaults to black when no color is set, while GetBackgroundColor defaults to null.
        /// </summary>
        public Color GetColor()
        {
            return Style().GetColorAttributeValue(CSSName.COLOR, Color.GetColor("black"));
        }

        public Color GetBackgroundColor()
        {
            return Style().GetColorAttributeValue(CSSName.BACKGROUND_COLOR, null);
        }

        /// <summary>
        /// White-space mode is taken from the parent.
        /// </summary>
        public override Style.WhiteSpace? WhiteSpace()
        {
            return GetParent().WhiteSpace();
        }

        /// <summary>
        /// Decides whether a line may break between c and next. A break is allowed before
        /// whitespace or a soft hyphen. It is also allowed after '-', '/' or '\', unless next is
        /// one of the three no-break spaces listed or a digit. For example, ('a', ' ') gives true,
        /// ('-', '5') false and ('-', 'x') true; a c of '\0' is always false.
        /// </summary>
        public static bool AllowedBreakAfter(char c, char next)
        {
            if (c == '\0')
            {
                return false;
            }

            if (JCharacter.IsWhitespace(next) || next == '\u00ad')
            {
                // allow break after the last char in line followed by whitespace
                // since regular whitespaces are suppressed, we need not wasted whitespace at the ends of lines
                return true;
            }

            if (c == '-' || c == '/' || c == '\\')
            {
                if (next == '\u00a0' || next == '\u202f' || next == '\ufeff' || JCharacter.IsDigit(next))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Static form of whitespace handling that works on a plain string.
        /// </summary>
        public static string SupressWhitespaces(string content, bool pre, bool suppressLeadingWhitespaces)
        {
            if (JString.Length(content) < 1)
            {
                return content;
            }

            // In pre mode each tab becomes one space and leading whitespace is cut only when
            // asked; no collapsing happens.
            if (pre)
            {
                if (JString.IndexOf(content, '\t') >= 0)
                {
                    var sb = new StringBuilder();
                    for (var i = 0; i < JString.Length(content); i++)
                    {
                        var c = JString.CharAt(content, i);
                        if (c == '\t')
                        {
                            sb.Append(' ');
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }

                    content = sb.ToString();
                }

                if (suppressLeadingWhitespaces)
                {
                    var st = 0;
                    for (var i = 0; i < JString.Length(content); i++)
                    {
                        if (!JCharacter.IsWhitespace(JString.CharAt(content, i)))
                        {
                            st = i;
                            break;
                        }
                    }

                    if (st > 0) // there are some whitespace
                    {
                        content = JString.Substring(content, st);
                    }
                }

                return content;
            }

            // Otherwise runs of whitespace, except ideographic space U+3000, collapse to one
            // space. Each word is copied when the whitespace after it is reached, followed by one
            // space. For example, "  a  b " gives " a b ", or "a b " when leading whitespace is
            // suppressed.
            var sb2 = new StringBuilder(JString.Length(content));
            var multiWhitespace = false;

            var en = -1;
            var inword = false;
            for (var i = 0; i < JString.Length(content); i++)
            {
                var c = JString.CharAt(content, i);
                if (c != '\u3000' && JCharacter.IsWhitespace(c))
                {
                    if (JCharacter.IsWhitespace(c))
                    {
                        multiWhitespace = true;
                        if (i == 0)
                        {
                            if (!suppressLeadingWhitespaces)
                            {
                                sb2.Append(' ');
                            }
                        }
                        else
                        {
                            if (inword)
                            {
                                sb2.Append(JString.Substring(content, en, i)).Append(' ');
                            }

                            inword = false;
                        }
                    }
                }
                else
                {
                    if (!inword)
                    {
                        en = i;
                        inword = true;
                    }
                }
            }

            // No word was found, so the text was all whitespace and becomes an empty string or a
            // single space.
            if (en < 0)
            {
                if (suppressLeadingWhitespaces)
                {
                    return "";
                }

                return " ";
            }

            // The text had no whitespace at all, so it is returned as is.
            if (!multiWhitespace)
            {
                return content;
            }

            // A final word has no whitespace after it, so it is copied here.
            if (inword)
            {
                sb2.Append(JString.Substring(content, en));
            }

            return sb2.ToString();
        }

        public override string GetContent()
        {
            return processedContent;
        }

        /// <summary>
        /// Leading and trailing whitespace are not counted, and null content counts as zero.
        /// </summary>
        public override int GetNestedContentLength()
        {
            return processedContent != null ? JString.Length(JString.Trim(processedContent)) : 0;
        }

        /// <summary>
        /// Always starts from originalContent, so it can run again for each page with new numbers.
        /// The measurement arrays are cleared because the text length may change.
        /// </summary>
        public override void SubstitutePlaceholders(string page, string total)
        {
            processedContent = Util.ReplaceString(originalContent, Constants.PAGE_PLACEHOLDER, page);
            processedContent = Util.ReplaceString(processedContent, Constants.TOTAL_PAGES_PLACEHOLDER, total);
            widths = null;
            positions = null;
        }

        /// <summary>
        /// Acts only when the href style attribute is a fragment link; the part after '#' is the
        /// key into map. DOCX output gets a string built from the key and its number, RTF gets one
        /// built from the key alone, and any other output just gets the number.
        /// </summary>
        public override void SubstituteTocPlaceholders(Context ctx, Map<string, string> map)
        {
            var href = Style().GetAttributeValue(CssConstants.HREF, null);
            if (href != null && JString.StartsWith(href, "#"))
            {
                var mark = JString.Substring(href, 1);
                if (ctx.IsDocx())
                {
                    var nr = map.Get(mark);
                    processedContent = Util.ReplaceString(originalContent, TOC_NR_PLACEHOLDER, "\\\\l " + mark + "\" " + nr + " \\\\h");
                }
                else if (ctx.IsRtf())
                {
                    processedContent = Util.ReplaceString(originalContent, TOC_NR_PLACEHOLDER, "\\\\l " + mark + " \\\\h");
                }
                else
                {
                    var nr = map.Get(mark);
                    processedContent = Util.ReplaceString(originalContent, TOC_NR_PLACEHOLDER, nr);
                }

                widths = null;
                positions = null;
            }
        }

        /// <summary>
        /// Splits processedContent into runs of uppercase and non-uppercase characters and
        /// uppercases all of them. Non-uppercase runs get a copy of the style with a 75 percent
        /// font size, and font-variant is unset on both styles. Returns the new pieces, or null
        /// when the text is empty or font-variant is not small-caps. For example, "Hello" gives "H"
        /// at full size and "ELLO" at 75 percent; digits and punctuation count as non-uppercase.
        /// </summary>
        public ArrayList<object> ApplySmallCapsStyle()
        {
            if (JString.Length(processedContent) == 0)
            {
                return null;
            }

            if (!JString.Equals("small-caps", Style().GetAttributeValue(CSSName.FONT_VARIANT, null)))
            {
                return null;
            }

            // The parent's last child is removed before the pieces are created.
            GetParent().RemoveLastChild();
            var first = JString.CharAt(processedContent, 0);
            var up = JCharacter.IsUpperCase(first);
            var buf = "";
            var style = Style().CloneForContent(false);
            style.Unset(CSSName.FONT_VARIANT);
            var styleSmallCaps = style.CloneForContent(false);
            styleSmallCaps.Set(CSSName.FONT_SIZE, Length.Instance(Length.Type.Percent, 0.75));
            ArrayList<object> @out = new ArrayList<object>();
            ContentElement last = null;
            for (var i = 0; i < JString.Length(processedContent); i++)
            {
                first = JString.CharAt(processedContent, i);
                // A case change closes the buffered run, and the pieces are chained through last
                // so each one sees its predecessor.
                if (up != JCharacter.IsUpperCase(first))
                {
                    last = new ContentElement(GetParent(), HtmlConstants.CONTENT, up ? style : styleSmallCaps, buf, GetDocument(), last, true);
                    @out.Add(last);
                    buf = "";
                    up = !up;
                }

                buf += JCharacter.ToUpperCase(first);
            }

            // The final run is flushed after the loop; for non-empty text buf is never empty here.
            last = new ContentElement(GetParent(), HtmlConstants.CONTENT, up ? style : styleSmallCaps, buf, GetDocument(), last, true);
            @out.Add(last);

            return @out;
        }

        /// <summary>
        /// The bits of the parent's text-transform type are checked in order, so only one applies:
        /// 1 uppercase, 2 lowercase, 4 capitalize. Both case conversions use the root locale.
        /// </summary>
        private string ProcessContent(string content)
        {
            var result = content;
            var btt = GetParent().GetTextTransformType();
            if (btt > 0)
            {
                if ((btt & 1) != 0)
                {
                    result = JString.ToUpperCase(content, Locale.ROOT);
                }
                else if ((btt & 2) != 0)
                {
                    result = JString.ToLowerCase(content, Locale.ROOT);
                }
                else if ((btt & 4) != 0)
                {
                    var xb = new StringBuilder();
                    for (var i = 0; i < JString.Length(content); i++)
                    {
                        var ch = JString.CharAt(content, i);
                        // Capitalize uppercases a letter that starts the text or follows a
                        // non-letter, so "o'neil x" becomes "O'Neil X".
                        if (i == 0 || !JCharacter.IsLetter(JString.CharAt(content, i - 1)))
                        {
                            if (JCharacter.IsLetter(ch))
                            {
                                xb.Append(JCharacter.ToUpperCase(ch));
                                continue;
                            }
                        }

                        xb.Append(ch);
                    }

                    result = xb.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Rewrites processedContent according to the white-space mode, and modes with no case here
        /// both compress and wrap. With compress, whitespace after an emitted space or newline is
        /// dropped; with wrap, newlines turn into spaces and are dropped while suppressing. For
        /// example, in normal mode with leading suppression, two spaces, "a", a space, a newline, a
        /// space and "b" give "a b".
        /// </summary>
        private void SupressWhitespaces(bool suppressLeadingWhitespaces)
        {
            // 'suppressLeadingWhitespaces' determine whether the leading whitespaces shall be removed
            // it is required in cases where this content follows after another content element - then
            // leading whitespaces shall be preserved as a single space
            var wrap = true;
            var compress = true;
            switch (WhiteSpace().GetValueOrDefault())
            {
                case RallaLix.Engine.Html.Doc.Style.WhiteSpace.Pre:
                    compress = false;
                    wrap = false;
                    break;
                case RallaLix.Engine.Html.Doc.Style.WhiteSpace.Nowrap:
                    break;
                case RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreWrap:
                    compress = false;
                    wrap = false;
                    suppressLeadingWhitespaces = false;
                    break;
                case RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreLine:
                    wrap = false;
                    suppressLeadingWhitespaces = false;
                    break;
            }

            // Inside a textarea, the first newline seen before any non-whitespace discards
            // everything gathered so far and is itself dropped, and leading whitespace is kept.
            var suppressNLokay = false;
            if (GetParent() is TextareaElement)
            {
                suppressNLokay = true;
                suppressLeadingWhitespaces = false;
            }

            var sb = new StringBuilder();
            var sup = suppressLeadingWhitespaces;
            for (var i = 0; i < JString.Length(processedContent); i++)
            {
                var c = JString.CharAt(processedContent, i);
                if (sup)
                {
                    if (c == '\n')
                    {
                        // suppress NL
                        if (suppressNLokay)
                        {
                            // this is only allowed if we follow start immediately
                            // so clear all
                            suppressNLokay = false;
                            sb.SetLength(0);
                            continue;
                        }

                        if (wrap)
                        {
                            continue;
                        }

                        // With wrapping off, a newline is dropped during suppression only at the
                        // very start; later ones fall through and are kept.
                        if (i == 0)
                        {
                            continue;
                        }
                    }
                    else if (JCharacter.IsWhitespace(c) && c != '\u3000')
                    {
                        continue;
                    }
                }

                if (c == '\n' && suppressNLokay)
                {
                    suppressNLokay = false;
                    sb.SetLength(0);
                }
                else
                {
                    if (JCharacter.IsWhitespace(c) && c != '\u3000')
                    {
                        // Newlines survive as line breaks when wrapping is off, and every other
                        // whitespace character becomes a plain space. For example, in pre-line
                        // mode "a", a space, a newline, a space and "b" give "a", a space, a
                        // newline and "b".
                        if (c == '\n' && !wrap)
                        {
                            c = '\n';
                        }
                        else
                        {
                            c = ' ';
                        }

                        // After any emitted whitespace, further whitespace is dropped only in
                        // compress modes.
                        sup = compress;
                    }
                    else
                    {
                        suppressNLokay = false;
                        sup = false;
                    }

                    sb.Append(c);
                }
            }

            processedContent = sb.ToString();
        }

        /// <summary>
        /// Removes one trailing whitespace character, except in pre and pre-wrap, and except when
        /// follower has a display type and force is false. A dropped element, marked by a null
        /// originalContent, forwards the call to the parent's last content element instead.
        /// </summary>
        public void TrimTrailingWhitespace(Element follower, bool force)
        {
            if (originalContent == null)
            {
                var p = GetParent();
                var last = p.GetLastContentElement();
                if (last != null)
                {
                    last.TrimTrailingWhitespace(follower, force);
                }

                return;
            }

            var whiteSpace = WhiteSpace();
            if (whiteSpace.GetValueOrDefault() != RallaLix.Engine.Html.Doc.Style.WhiteSpace.Pre && whiteSpace.GetValueOrDefault() != RallaLix.Engine.Html.Doc.Style.WhiteSpace.PreWrap)
            {
                if (!force && follower != null && follower.GetDisplayType() != null)
                {
                    return;
                }

                if ((processedContent != null && JString.Length(processedContent) > 0) && JCharacter.IsWhitespace(JString.CharAt(processedContent, JString.Length(processedContent) - 1)))
                {
                    processedContent = JString.Substring(processedContent, 0, JString.Length(processedContent) - 1);
                }
            }
        }

        /// <summary>
        /// Reflects only the script test made during full construction.
        /// </summary>
        public override bool HasRtlContent()
        {
            return rtl;
        }

        /// <exclude/>
        public override string Dump(int mode)
        {
            return GetContent();
        }
    }
}

/*
 * Converts a WordModel.Document into an RTF byte stream. Write renders every section into a
 * separate body buffer first, because rendering runs, borders, shading and shapes adds fonts to
 * fontIds and colours to colorIds as they are met. Only after that does it build the header: the
 * font table, the colour table, an optional heading stylesheet, the info group and the first
 * section's page setup. The body is appended last. Blocks, tables, inline items, shapes and images
 * are emitted by WriteBlock, WriteParagraph, WriteTable and the WriteItem overloads, which call
 * each other recursively. fontIds, colorIds and nextShapeId last for the life of the instance and
 * are not cleared between Write calls.
 */
namespace RallaLix.Engine.Html.Engine.Word
{
    using RallaLix.Java.Io;
    using RallaLix.Java.Lang;
    using RallaLix.Java.Nio.Charset;
    using RallaLix.Java.Util;

    /// <summary>Serializes the Word layout model as RTF. Characters outside ASCII are written as \u escapes.</summary>
    public sealed class RtfWriter
    {
        /// <summary>Compatibility control words.</summary>
        private const string CompatibilityOptions = 
            "\\noxlattoyen\\expshrtn\\noultrlspc\\dntblnsbdb\\nospaceforul\\horzdoc" +
            "\\jexpand\\viewkind1\\viewscale100\\pgbrdrhead\\pgbrdrfoot\\splytwnine\\ftnlytwnine" +
            "\\htmautsp\\nolnhtadjtbl\\useltbaln\\alntblind\\lytcalctblwd\\lyttblrtgr" +
            "\\lnbrkrule\\nobrkwrptbl\\snaptogridincell\\allowfieldendsel\\wrppunct" +
            "\\asianbrkrule\\newtblstyruls\\nogrowautofit\\usenormstyforlist\\noindnmbrts" +
            "\\felnbrelev\\nocxsptable\\indrlsweleven\\noafcnsttbl\\afelev\\utinl\\hwelev" +
            "\\spltpgpar\\notcvasp\\notbrkcnstfrctbl\\notvatxbx\\krnprsnet\\cachedcolbal" +
            "\\nouicompat\\fet0\\nofeaturethrottle1";

        /// <summary>
        /// The layout model being serialized. Sections, fonts and images are all read from it.
        /// </summary>
        private readonly WordModel.Document document;
        /// <summary>
        /// Creation stamp that WriteInfo parses by fixed character positions.
        /// </summary>
        private readonly string created;
        /// <summary>
        /// Maps a font name to its RTF font number. FontIndex numbers new names by the current map
        /// size, and insertion order is kept, so the font table written in Write lists entries in
        /// numeric order.
        /// </summary>
        private readonly Map<string, int?> fontIds = new LinkedHashMap<string, int?>();
        /// <summary>
        /// Maps a 24-bit RGB value to its colour table index. Numbering starts at 1 because Write
        /// emits an empty entry 0 before the registered colours.
        /// </summary>
        private readonly Map<int?, int?> colorIds = new LinkedHashMap<int?, int?>();
        /// <summary>
        /// Counter for the \shpz order and \shplid ids of floating shapes. It grows by one for each
        /// picture or native shape written.
        /// </summary>
        private int nextShapeId = 1;

        /// <summary>
        /// Stores the model and the creation stamp. Nothing is written until Write is called.
        /// </summary>
        public RtfWriter(WordModel.Document doc, string created)
        {
            document = doc;
            this.created = created;
            // Reserves font index 0 under the key "FLAKE", so the \deff0 and \f0 used for check
            // boxes always point at an existing entry. When the key is not in document.fonts, the
            // font table gives it the family Symbol, written like every family but Arial as \froman.
            fontIds.Put("FLAKE", 0);
        }

        /// <summary>
        /// Renders the body, then prepends the header, then writes the whole text as US-ASCII bytes
        /// to out_. The body has to come first so that every font and colour it uses is already
        /// registered when the tables are emitted.
        /// </summary>
        public void Write(OutputStream out_)
        {
            StringBuilder body = new StringBuilder(32768);
            int index = 0;
            while (index < document.sections.Size())
            {
                // Only the last section is flagged, so WriteSection puts \sect between sections
                // but not after the final one.
                WriteSection(body, document.sections.Get(index), index == document.sections.Size() - 1);
                index++;
            }

            StringBuilder rtf = new StringBuilder(body.Length() + 4096);
            // Language handling applies only to accessible documents. Otherwise \deflang is always
            // 1033.
            bool eastAsian = document.accessible && document.lang != null && DocxWriter.IsEastAsian(document.lang);
            // An East Asian language goes into \deflangfe and leaves \deflang at 1033. For
            // example, an accessible document with lang "ja" gives \deflang1033\deflangfe1041,
            // while "de" gives \deflang1031.
            rtf.Append("{\\rtf1\\ansi\\deff0\\deflang").Append(document.accessible && !eastAsian ? Lcid(document.lang) : 1033);
            if (eastAsian)
            {
                rtf.Append("\\deflangfe").Append(Lcid(document.lang));
            }

            rtf.Append('\n');
            rtf.Append("{\\fonttbl");
            // Each registered font produces one table entry, including fonts that were only
            // registered while the body was being rendered.
            foreach (Map.Entry<string, int?> entry in fontIds.EntrySet())
            {
                WordModel.FontInfo font = document.fonts.Get(entry.GetKey());
                // A name with no FontInfo falls back to Symbol for the reserved key and to Arial
                // for any other key.
                string family = font != null ? font.family : 
                        JString.Equals(entry.GetKey(), "FLAKE") ? "Symbol" : "Arial";
                // Only the Arial family is tagged \fswiss. \fprq is 1 for fixed-pitch fonts and 2
                // for everything else.
                rtf.Append("{\\f").Append(entry.GetValue())
                        .Append(JString.Equals(family, "Arial") ? "\\fswiss" : "\\froman")
                        .Append("\\fcharset0\\fprq")
                        .Append(font != null && font.fixedPitch ? 1 : 2);
                if (font != null && font.panose != null)
                {
                    rtf.Append("{\\*\\panose ");
                    int i = 0;
                    while (i < font.panose.Length)
                    {
                        // Masking with 255 maps negative byte values into 0–255, so each panose
                        // byte always gives exactly two hex digits. For example, -1 becomes FF.
                        rtf.Append(string.Format("{0:X2}", font.panose[i] & 255));
                        i++;
                    }

                    rtf.Append('}');
                }

                // The key itself is the font name seen by the reader, escaped like any other text.
                rtf.Append(' ').Append(Escape(entry.GetKey()));
                if (font != null && font.altName != null)
                {
                    rtf.Append("{\\*\\falt ").Append(Escape(font.altName)).Append('}');
                }

                rtf.Append(";}");
            }

            // The leading ";" is colour entry 0, the automatic colour. This is why ColorIndex
            // numbers from 1.
            rtf.Append("}\n{\\colortbl ;");
            foreach (int? color in colorIds.KeySet())
            {
                // Splits a 0xRRGGBB value into its channels. For example, 0x336699 gives
                // \red51\green102\blue153.
                rtf.Append("\\red").Append(color.Value >> 16 & 255).Append("\\green").Append(color.Value >> 8 & 255).Append("\\blue")
                        .Append(color.Value & 255).Append(';');
            }

            rtf.Append("}");
            // The stylesheet is written only when the document is accessible and has headings. It
            // defines \s1 to \s6 with outline levels 0 to 5, which is the pairing WriteParagraph
            // uses for heading paragraphs.
            if (document.accessible && DocxWriter.HasHeadings(document))
            {
                rtf.Append("\n{\\stylesheet");
                int level = 1;
                while (level <= 6)
                {
                    rtf.Append("{\\s").Append(level).Append("\\outlinelevel").Append(level - 1).Append(" heading").Append(level).Append(";}");
                    level++;
                }

                rtf.Append("}");
            }

            rtf.Append("\n{\\*\\generator uk.aldara.pd4ml;}\\viewkind1\\uc1\\pard\\plain");
            WriteInfo(rtf);
            // The first section's page size and margins are also written as the document's
            // starting section values. WriteSection still writes full values for every section,
            // the first included.
            if (!document.sections.IsEmpty())
            {
                WordModel.Section first = document.sections.Get(0);
                rtf.Append("\\pgwsxn").Append(first.pageWidth).Append("\\pghsxn")
                        .Append(first.pageHeight).Append("\\marglsxn").Append(first.marginLeft).Append("\\margrsxn")
                        .Append(first.marginRight).Append("\\margtsxn").Append(first.marginTop).Append("\\margbsxn")
                        .Append(first.marginBottom);
                if (first.landscape)
                {
                    rtf.Append("\\lndscpsxn");
                }
            }

            rtf.Append("\\headery0").Append("\\footery0");
            // A negative pageColor means no page background.
            if (document.pageColor >= 0)
            {
                // Background colours inside shape-style groups are written in BGR order, hence
                // ToBgr.
                rtf.Append("{\\background{\\*\\bgdscheme\\bgscolor").Append(ToBgr(document.pageColor)).Append("}}");
            }

            rtf.Append('\n').Append(body).Append("}");
            // Model text reaches the buffer through Escape, which writes only characters below
            // 128, so US-ASCII encoding is enough here.
            out_.Write(JString.GetBytes(rtf.ToString(), StandardCharsets.US_ASCII));
        }

        /// <summary>Returns the Windows locale ID for a language tag; unknown tags map to 1033.</summary>
        public static int Lcid(string lang)
        {
            if (lang == null)
            {
                return 1033;
            }

            // Underscores become dashes and the tag is lowercased with Locale.ROOT, so "pt_BR" and
            // "PT-br" both become "pt-br". Region-specific tags are matched exactly first.
            string tag = JString.ToLowerCase(JString.Replace(lang, '_', '-'), Locale.ROOT);
            switch (tag)
            {
                case "en-gb":
                    return 2057;
                case "de-at":
                    return 3079;
                case "de-ch":
                    return 2055;
                case "fr-ca":
                    return 3084;
                case "fr-be":
                    return 2060;
                case "fr-ch":
                    return 4108;
                case "pt-br":
                    return 1046;
                case "es-mx":
                    return 2058;
                case "zh-tw":
                    return 1028;
            }

            // With no exact match, only the primary subtag counts. For example, "pt-pt" gives 2070
            // and "en-au" gives 1033. A tag with no dash, or one that starts with a dash, is used
            // whole, and any unknown primary subtag returns 1033.
            int dash = JString.IndexOf(tag, '-');
            string primary = dash > 0 ? JString.Substring(tag, 0, dash) : tag;
            switch (primary)
            {
                case "en":
                    return 1033;
                case "de":
                    return 1031;
                case "fr":
                    return 1036;
                case "es":
                    return 3082;
                case "it":
                    return 1040;
                case "nl":
                    return 1043;
                case "pt":
                    return 2070;
                case "ru":
                    return 1049;
                case "pl":
                    return 1045;
                case "cs":
                    return 1029;
                case "sv":
                    return 1053;
                case "da":
                    return 1030;
                case "fi":
                    return 1035;
                case "nb":
                case "no":
                    return 1044;
                case "ja":
                    return 1041;
                case "zh":
                    return 2052;
                case "ko":
                    return 1042;
                case "ar":
                    return 1025;
                case "he":
                    return 1037;
                case "tr":
                    return 1055;
                case "el":
                    return 1032;
                case "hu":
                    return 1038;
                default:
                    return 1033;
            }
        }

        /// <summary>
        /// Writes the \info group. Text fields are omitted when null or empty, and the time groups
        /// are omitted when the stamp is missing, too short or not numeric.
        /// </summary>
        private void WriteInfo(StringBuilder c)
        {
            c.Append("{\\info");
            WriteInfoField(c, "title", document.title);
            WriteInfoField(c, "subject", document.subject);
            WriteInfoField(c, "author", document.author);
            WriteInfoField(c, "keywords", document.keywords);

            // The stamp is read by position: year from characters 0–3, month 5–6, day 8–9, hour
            // 11–12 and minute 14–15. Characters 4, 7, 10 and 13 are never read, so any separators
            // work there.
            if (created != null && JString.Length(created) >= 16)
            {
                try
                {
                    // The whole string is built before anything is appended. A parse failure
                    // therefore leaves no partial group in the output, and the empty catch just
                    // drops both time groups.
                    string time = "\\createtime\\yr" + JInteger.ParseInt(JString.Substring(created, 0, 4)) + "\\mo" +
                               JInteger.ParseInt(JString.Substring(created, 5, 7)) + "\\dy" +
                               JInteger.ParseInt(JString.Substring(created, 8, 10)) + "\\hr" +
                               JInteger.ParseInt(JString.Substring(created, 11, 13)) + "\\min" +
                               JInteger.ParseInt(JString.Substring(created, 14, 16));
                    // The creation time is also used as the revision time.
                    c.Append("{\\creatim").Append(time).Append("}{\\revtim").Append(time).Append('}');
                }
                catch (NumberFormatException)
                {
                }
            }

            c.Append("}");
        }

        /// <summary>
        /// Writes one escaped {\name value} group, or nothing when the value is null or empty.
        /// </summary>
        private static void WriteInfoField(StringBuilder c, string name, string value)
        {
            if (value != null && JString.Length(value) > 0)
            {
                c.Append("{\\").Append(name).Append(' ').Append(Escape(value)).Append('}');
            }
        }

        /// <summary>
        /// Writes one section: its properties, header and footer groups, its blocks, a closing
        /// paragraph when needed, and \sect unless this is the last section.
        /// </summary>
        private void WriteSection(StringBuilder c, WordModel.Section section, bool last)
        {
            // \sbkpage makes each section start on a new page. The header and footer distances
            // come from the section itself.
            c.Append("\\sectd\\pgwsxn").Append(section.pageWidth).Append("\\pghsxn").Append(section.pageHeight)
                    .Append("\\marglsxn").Append(section.marginLeft).Append("\\margrsxn").Append(section.marginRight)
                    .Append("\\margtsxn").Append(section.marginTop).Append("\\margbsxn").Append(section.marginBottom)
                    .Append("\\headery").Append(section.headerDistance).Append("\\footery")
                    .Append(section.footerDistance).Append("\\sbkpage");
            if (section.landscape)
            {
                c.Append("\\lndscpsxn");
            }

            c.Append('\n');
            // The scan covers all sections. If any section has a header or footer, every section
            // writes the matching group, and a section without its own content gets an empty one.
            bool anyHeader = false;
            bool anyFooter = false;
            List<WordModel.Block> blocks;
            foreach (WordModel.Section other in document.sections)
            {
                anyHeader |= other.header != null;
                anyFooter |= other.footer != null;
            }

            if (section.header != null || anyHeader)
            {
                WriteHeaderFooter(c, "header", section.header);
            }

            if (section.footer != null || anyFooter)
            {
                WriteHeaderFooter(c, "footer", section.footer);
            }
            blocks = section.blocks;
            for (int j = 0; j < blocks.Size(); j++)
            {
                WriteBlock(c, blocks.Get(j), 0);
            }

            // A section must end with a paragraph mark. When it is empty or its last block is a
            // table, a blank filler paragraph with lineHeight 20 is added.
            if (blocks.IsEmpty() || !(blocks.Get(blocks.Size() - 1) is WordModel.Paragraph))
            {
                WordModel.Paragraph filler = new WordModel.Paragraph();
                filler.lineHeight = 20;
                WriteParagraph(c, filler, 0, "\\par");
            }

            if (!last)
            {
                c.Append("\\sect");
            }
        }

        /// <summary>
        /// Writes a {\header …} or {\footer …} group. A null or empty list becomes a single empty
        /// paragraph.
        /// </summary>
        private void WriteHeaderFooter(StringBuilder c, string kind, List<WordModel.Block> blocks)
        {
            c.Append('{').Append('\\').Append(kind).Append(' ');
            if (blocks == null || blocks.IsEmpty())
            {
                c.Append("{\\pard\\par}");
            }
            else
            {
                foreach (WordModel.Block block in blocks)
                {
                    WriteBlock(c, block, 0);
                }

                // Content that ends with a table gets an extra empty paragraph, so the group still
                // ends with a paragraph mark.
                if (!(blocks.Get(blocks.Size() - 1) is WordModel.Paragraph))
                {
                    c.Append("{\\pard\\par}");
                }
            }

            c.Append("}");
        }

        /// <summary>
        /// level is the table nesting depth of the surrounding content. A table is written with
        /// level + 1, so a table in body text is level 1. Block types other than Paragraph and
        /// Table produce no output.
        /// </summary>
        private void WriteBlock(StringBuilder c, WordModel.Block block, int level)
        {
            if (block is WordModel.Paragraph)
            {
                WriteParagraph(c, (WordModel.Paragraph)block, level, "\\par");
                return;
            }

            if (block is WordModel.Table)
            {
                WriteTable(c, (WordModel.Table)block, level + 1);
            }
        }

        /// <summary>
        /// Writes one paragraph inside its own group. end is the word that closes it: \par in
        /// normal flow, \cell or \nestcell for the last paragraph of a table cell.
        /// </summary>
        private void WriteParagraph(StringBuilder c, WordModel.Paragraph paragraph, int level, string end)
        {
            c.Append("{\\pard");
            // Heading styles are used only in accessible mode. A HeadingOf result of -1 means the
            // paragraph is not a heading, and 0 to 5 map to \s1 to \s6.
            int heading = document.accessible ? DocxWriter.HeadingOf(paragraph) : -1;
            if (heading >= 0)
            {
                c.Append("\\s").Append(heading + 1).Append("\\outlinelevel")
                        .Append(heading);
            }

            // A positive level marks the paragraph as table content, with \itap giving the nesting
            // depth.
            if (level > 0)
            {
                c.Append("\\intbl\\itap").Append(level);
            }
            c.Append("\\adjustright");
            if (paragraph.pageBreakBefore)
            {
                c.Append("\\pagebb");
            }

            if (paragraph.rtl)
            {
                c.Append("\\rtlpar");
            }

            c.Append(AlignmentWord(paragraph.align));
            if (paragraph.tabStop >= 0)
            {
                c.Append("\\tx").Append(paragraph.tabStop);
            }

            c.Append("\\sb").Append(JMath.Max(0, paragraph.spaceBefore))
                    .Append("\\sa");
            // A positive \sl means "at least" and a negative one means "exactly", while \slmult0
            // marks the value as a fixed distance rather than a multiple. For example, lineHeight
            // 240 gives \sl240 or \sl-240.
            if (paragraph.lineHeight > 0)
            {
                c.Append("\\sl").Append(paragraph.lineHeightAtLeast ? paragraph.lineHeight : -paragraph.lineHeight)
                        .Append("\\slmult0");
            }

            c.Append("\\li").Append(WordModel.Indent(paragraph.indentLeft)).Append("\\ri")
                    .Append(WordModel.Indent(paragraph.indentRight)).Append("\\fi").Append(paragraph.firstLine);
            // \lin and \rin are the logical start and end indents. For a right-to-left paragraph
            // the start is the right side, so the two physical indents are swapped here.
            if (paragraph.rtl)
            {
                c.Append("\\lin").Append(WordModel.Indent(paragraph.indentRight)).Append("\\rin")
                        .Append(WordModel.Indent(paragraph.indentLeft));
            }

            WriteBorder(c, "\\brdrt", paragraph.borderTop);
            WriteBorder(c, "\\brdrl", paragraph.borderLeft);
            WriteBorder(c, "\\brdrb", paragraph.borderBottom);
            WriteBorder(c, "\\brdrr", paragraph.borderRight);
            // A negative shading means no paragraph background.
            if (paragraph.shading >= 0)
            {
                c.Append("\\cbpat").Append(ColorIndex(paragraph.shading));
            }

            c.Append(' ');
            // Each bookmark becomes a zero-length start and end pair at the start of the
            // paragraph, named through DocxWriter.BookmarkName so links built with the same call
            // match.
            foreach (string bookmark in paragraph.bookmarks)
            {
                string name = Escape(DocxWriter.BookmarkName(bookmark));
                c.Append("{\\*\\bkmkstart ").Append(name).Append("}{\\*\\bkmkend ").Append(name)
                        .Append('}');
            }

            // The list marker is written before the first line.
            if (paragraph.marker != null)
            {
                WriteItem(c, paragraph.marker);
            }

            // Lines after the first are separated by a manual break. A line flagged
            // pageBreakBefore gets \page instead of \line.
            int j = 0;
            while (j < paragraph.lines.Size())
            {
                WordModel.Line line = paragraph.lines.Get(j);
                if (line.pageBreakBefore)
                {
                    c.Append("\\page");
                }
                else if (j > 0)
                {
                    // The \line sits in a group carrying the previous line's last run properties,
                    // so the break character takes that formatting. If the previous line has no
                    // properties, WriteRunProps writes nothing.
                    c.Append('{');
                    WriteRunProps(c, LastProps(paragraph.lines.Get(j - 1)));
                    c.Append("\\line}");
                }

                WriteItem(c, line.items);
                j++;
            }

            // The closing group sets the size of the paragraph mark from markSize before the end
            // word, which is \par, or \cell or \nestcell at the end of a table cell. It then closes
            // itself and the group opened at the start of the paragraph.
            c.Append("{\\fs").Append(paragraph.markSize).Append(end).Append("}}\n");
        }

        /// <summary>
        /// Maps the model alignment code: 1 centred, 2 right, 3 justified, and any other value
        /// left.
        /// </summary>
        private static string AlignmentWord(int align)
        {
            switch (align)
            {
                case 1:
                    return "\\qc";

                case 2:
                    return "\\qr";

                case 3:
                    return "\\qj";

                default:
                    return "\\ql";
            }
        }

        /// <summary>
        /// Scans the line backwards and returns the first non-null run properties, or null when the
        /// line is empty or no item has properties.
        /// </summary>
        private static WordModel.RunProps LastProps(WordModel.Line line)
        {
            int d = line.items.Size() - 1;
            while (d >= 0)
            {
                if (line.items.Get(d).props != null)
                {
                    return line.items.Get(d).props;
                }

                d--;
            }

            return null;
        }

        /// <summary>
        /// Writes a run of inline items. Consecutive items with the same href are grouped into one
        /// HYPERLINK field. For example, for A and B linking to "x" followed by an unlinked C, one
        /// field holds A and B and C is written after it.
        /// </summary>
        private void WriteItem(StringBuilder c, List<WordModel.Inline> items)
        {
            int e = 0;
            while (e < items.Size())
            {
                WordModel.Inline item = items.Get(e);
                string href = item.props == null ? null : item.props.href;
                if (href == null)
                {
                    WriteItem(c, item);
                    e++;
                    continue;
                }

                // The item at e always matches its own href, so h ends past e and the loop always
                // moves forward.
                int h = e;
                while (h < items.Size() && items.Get(h).props != null &&
                       JString.Equals(href, items.Get(h).props.href))
                {
                    h++;
                }

                c.Append("{\\field{\\*\\fldinst{HYPERLINK ");
                // A "#name" link targets a bookmark in the document. The doubled backslash in RTF
                // yields the single backslash of the field's l switch, and the name goes through
                // the same BookmarkName mapping used for bookmarks.
                if (JString.StartsWith(href, "#"))
                {
                    c.Append("\\\\l \"").Append(Escape(DocxWriter.BookmarkName(JString.Substring(href, 1)))).Append('"');
                }
                else
                {
                    // Backslashes in external links are doubled for the field instruction, and
                    // Escape doubles them again for RTF.
                    c.Append('"').Append(Escape(JString.Replace(href, "\\", "\\\\"))).Append('"');
                }

                c.Append("}}{\\fldrslt{");
                for (int i = e; i < h; i++)
                {
                    WriteItem(c, items.Get(i));
                }

                c.Append("}}}");
                e = h;
            }
        }

        /// <summary>
        /// Dispatches one inline item by its runtime type. An item that matches none of the types
        /// produces no output.
        /// </summary>
        private void WriteItem(StringBuilder c, WordModel.Inline item)
        {
            if (item is WordModel.Text)
            {
                c.Append('{');
                WriteRunProps(c, item.props);
                c.Append(' ').Append(Escape(((WordModel.Text)item).text)).Append('}');
                return;
            }

            if (item is WordModel.Field)
            {
                WordModel.Field field = (WordModel.Field)item;
                c.Append("{\\field{\\*\\fldinst{");
                WriteRunProps(c, item.props);
                c.Append(' ').Append(Escape(field.instruction)).Append("}}{\\fldrslt{");
                WriteRunProps(c, item.props);
                c.Append(' ').Append(Escape(field.result)).Append("}}}");
                return;
            }

            if (item is WordModel.FormText)
            {
                // Spaces in form text become non-breaking spaces (\~). The limit of -1 keeps empty
                // pieces, so leading, trailing and repeated spaces are all kept.
                string[] words = JString.Split(((WordModel.FormText)item).text, " ", -1);
                c.Append('{');
                WriteRunProps(c, item.props);
                c.Append(' ');
                int g = 0;
                while (g < words.Length)
                {
                    c.Append(g > 0 ? "\\~" : "").Append(Escape(words[g]));
                    g++;
                }

                c.Append('}');
                return;
            }

            if (item is WordModel.Shape)
            {
                WordModel.Shape shape = (WordModel.Shape)item;
                // An inline shape is written only through its inline fallback, if it has one. The
                // native shape is never emitted for it.
                if (shape.inline)
                {
                    if (shape.inlineFallback != null)
                    {
                        WriteItem(c, (WordModel.Inline)shape.inlineFallback);
                    }
                }
                else
                {
                    // A floating text-box shape, or a shape with a radial gradient, is written as
                    // its fallback when one exists. WriteGradient can only flatten a radial
                    // gradient to one colour. Every other floating shape is written natively.
                    if (shape.fallback != null && shape.blocks != null)
                    {
                        WriteItem(c, shape.fallback);
                    }
                    else if (shape.fallback != null && shape.gradient != null && shape.gradient.radial)
                    {
                        WriteItem(c, shape.fallback);
                    }
                    else
                    {
                        WriteItem(c, shape);
                    }
                }

                return;
            }

            if (item is WordModel.CheckBox)
            {
                WordModel.CheckBox checkBox = (WordModel.CheckBox)item;
                // A checkbox without properties still gets default run properties, so size and
                // position can be read.
                WordModel.RunProps props = checkBox.props != null ? checkBox.props : new WordModel.RunProps();
                // Radio buttons are drawn as a glyph in Times New Roman, copying only size,
                // position and colour from the item's properties.
                if (checkBox.radio)
                {
                    WordModel.RunProps glyphProps = new WordModel.RunProps();
                    glyphProps.font = "Times New Roman";
                    glyphProps.size = props.size;
                    glyphProps.position = props.position;
                    glyphProps.color = props.color;
                    c.Append('{');
                    WriteRunProps(c, glyphProps);
                    c.Append(' ').Append(Escape(checkBox.Glyph())).Append('}');
                }
                else
                {
                    // A plain checkbox becomes a FORMCHECKBOX field. Its size is at least 2.
                    c.Append("{\\field{\\*\\fldinst{");
                    WriteRunProps(c, props);
                    // The result text uses font 0, the entry reserved in the constructor, at size
                    // 40, with 1 for checked and 0 for unchecked.
                    c.Append(" FORMCHECKBOX}\\sz").Append(JMath.Max(2, props.size)).Append("}{\\fldrslt\\f0\\sz40{")
                            .Append(checkBox.checked_ != false ? 1 : 0)
                            .Append("}}}");
                }
                return;
            }

            if (item is WordModel.Tab)
            {
                c.Append('{');
                WriteRunProps(c, item.props);
                c.Append("\\tab}");
                return;
            }

            if (item is WordModel.Image)
            {
                WordModel.Image image = (WordModel.Image)item;
                c.Append('{');
                WriteRunProps(c, item.props);
                c.Append("{\\*\\shppict");
                // Alt text is passed only in accessible mode.
                WriteImage(c, image.id, image.width, image.height, document.accessible ? image.alt : null);
                c.Append("}}");
                return;
            }

            if (item is WordModel.Anchored)
            {
                WriteItem(c, (WordModel.Anchored)item);
            }
        }

        /// <summary>
        /// Writes character formatting for a run. \plain first clears inherited formatting, so
        /// every run fully states its own. Null properties write nothing, and the group keeps
        /// whatever formatting surrounds it.
        /// </summary>
        private void WriteRunProps(StringBuilder c, WordModel.RunProps props)
        {
            if (props == null)
            {
                return;
            }

            // Looking up the font index also registers an unseen font, so it will appear in the
            // font table written after the body.
            int font = FontIndex(props.font);
            c.Append("\\plain\\f").Append(font).Append("\\fs").Append(props.size);
            if (props.bold)
            {
                c.Append("\\b");
            }

            if (props.italic)
            {
                c.Append("\\i");
            }

            c.Append("\\af").Append(font).Append("\\afs").Append(props.size);
            if (props.bold)
            {
                c.Append("\\ab");
            }

            if (props.italic)
            {
                c.Append("\\ai");
            }

            // The same font number is applied to every character-set slot, and the language is
            // always fixed at 1033 here.
            c.Append("\\hich\\f").Append(font).Append("\\dbch\\f").Append(font).Append("\\loch\\f")
                    .Append(font).Append("\\fcs\\f").Append(font).Append("\\lang1033\\langfe1033\\langfenp1033\\f").Append(font);
            if (props.rtl)
            {
                c.Append("\\rtlch");
            }

            if (props.smallCaps)
            {
                c.Append("\\scaps");
            }

            // "super" raises the text, and any other non-null value lowers it.
            if (props.vertAlign != null)
            {
                c.Append(JString.Equals(props.vertAlign, "super") ? "\\up6" : "\\dn6");
            }

            if (props.strike)
            {
                c.Append("\\strike");
            }

            if (props.underline)
            {
                c.Append("\\ul");
            }

            // A color of 0 writes no \cf, so the run uses the default text colour.
            if (props.color != 0)
            {
                c.Append("\\cf").Append(ColorIndex(props.color));
            }

            if (props.border != null)
            {
                WriteBorder(c, "\\chbrdr", props.border);
            }

            if (props.background >= 0)
            {
                c.Append("\\highlight").Append(ColorIndex(props.background));
            }

            if (props.letterSpacing != 0)
            {
                c.Append("\\expnd").Append(props.letterSpacing);
            }

            // The horizontal scale is clamped to 1–600 percent. For example, 750 becomes 600.
            if (props.scale != 100)
            {
                c.Append("\\charscalex").Append(JMath.Max(1, JMath.Min(600, props.scale)));
            }

            if (props.kern)
            {
                c.Append("\\kerning1");
            }

            if (props.position > 0)
            {
                c.Append("\\up").Append(props.position);
                return;
            }
            if (props.position < 0)
            {
                c.Append("\\dn").Append(-props.position);
            }
        }

        /// <summary>
        /// Writes an image with no alt text.
        /// </summary>
        private void WriteImage(StringBuilder c, int id, int width, int height)
        {
            WriteImage(c, id, width, height, null);
        }

        /// <summary>
        /// Writes a picture shape for the stored image with the given id. The image's own pixel
        /// size goes into \picw and \pich, and the requested display size into \picwgoal and
        /// \pichgoal.
        /// </summary>
        private void WriteImage(StringBuilder c, int id, int width, int height, string alt)
        {
            WordModel.ImageData data = document.images.Get(id);
            // Only "image/bmp" is written as a bitmap. "image/jpeg" becomes \jpegblip, and every
            // other MIME type is labelled \pngblip.
            bool bitmap = JString.Equals("image/bmp", data.mime);
            c.Append("{\\shp{\\*\\shpinst\\shpop");
            // Alt text is kept only when it has visible characters after trimming.
            if (alt != null && JString.Length(JString.Trim(alt)) > 0)
            {
                c.Append("{\\sp{\\sn wzDescription}{\\sv ").Append(Escape(alt)).Append("}}");
            }

            // Non-bitmap pictures also get fillBackground and fillType shape properties. Bitmaps
            // go straight to the text group.
            c.Append(bitmap ? "{\\shptxt" : "{\\sp{\\sn fillBackground}{\\sv 0}}{\\sp{\\sn fillType}{\\sv 3}}{\\shptxt")
                    .Append("{\\pict\\defshp")
                    .Append(bitmap ? "\\dibitmap0\\wbmbitspixel24\\wbmplanes1" : JString.Equals("image/jpeg", data.mime) ? "\\jpegblip" : "\\pngblip")
                    .Append("\\picw")
                    .Append(data.pixelWidth).Append("\\pich").Append(data.pixelHeight)
                    .Append("\\picwgoal").Append(width).Append("\\pichgoal").Append(height).Append(" ");
            // The image bytes follow the picture header as hex.
            WriteHex(c, data.bytes);
            c.Append("}}}}");
        }

        /// <summary>
        /// Writes an anchored image as a floating picture frame. Its box is x and y to x + width
        /// and y + height.
        /// </summary>
        private void WriteItem(StringBuilder c, WordModel.Anchored anchored)
        {
            int shapeId = nextShapeId++;
            // \shpwr2 wraps text around the frame and \shpwr3 does not wrap. The shape id drives
            // \shpz, and 1024 plus that id drives \shplid.
            c.Append("{\\shp{\\*\\shpinst\\shpleft").Append(anchored.x).Append("\\shptop")
                    .Append(anchored.y).Append("\\shpright").Append(anchored.x + anchored.width).Append("\\shpbottom")
                    .Append(anchored.y + anchored.height).Append("\\shpfhdr0")
                    .Append(anchored.wrap ? "\\shpwr2" : "\\shpwr3")
                    .Append(anchored.behind ? "\\shpfblwtxt1\\shpz" : "\\shpfblwtxt0\\shpz")
                    .Append(shapeId).Append("\\shplid").Append(1024 + shapeId);
            // Each WriteProperty call adds one {\sp …} entry to the shape instance.
            WriteProperty(c, "shapeType", "75");
            WriteProperty(c, "fFitShapeToText", "0");
            WriteProperty(c, "fLayoutInCell", "1");
            WriteProperty(c, "posh", "1");
            WriteProperty(c, "posrelh", "1");
            WriteProperty(c, "posrelv", "1");
            WriteProperty(c, "fLine", "0");
            if (anchored.behind)
            {
                WriteProperty(c, "fIsBullet", "1");
            }

            if (anchored.wrap)
            {
                // Wrap distances are multiplied by 635, the number of EMUs in a twip. For example,
                // 10 becomes 6350.
                WriteProperty(c, "dxWrapDistLeft", JString.ValueOf(anchored.distLeft * 635));
                WriteProperty(c, "dxWrapDistRight", JString.ValueOf(anchored.distRight * 635));
                WriteProperty(c, "dyWrapDistTop", JString.ValueOf(anchored.distTop * 635));
                WriteProperty(c, "dyWrapDistBottom", JString.ValueOf(anchored.distBottom * 635));
            }

            c.Append("{\\shptxt");
            WriteImage(c, anchored.id, anchored.width, anchored.height);
            c.Append("}}}");
        }

        /// <summary>
        /// Writes a native rectangle, rounded rectangle or text box with fill, outline, shadow,
        /// insets and optional text content.
        /// </summary>
        private void WriteItem(StringBuilder c, WordModel.Shape shape)
        {
            int shapeId = nextShapeId++;
            // Anchor mode 2 uses relX horizontally and writes posrelh 2. Other modes use x and
            // posrelh 1.
            int left = shape.anchor == 2 ? shape.relX : shape.x;
            int top = shape.y;
            int width = shape.width;
            int height = shape.height;
            // The rotation is normalized to 0–360. Near 90 or 270 degrees the box is swapped about
            // its centre. For example, x=100, y=200, width 400, height 100 at 90 degrees gives
            // left 250, top 50, width 100, height 400.
            float angle = (shape.rotation % 360f + 360f) % 360f;
            if ((angle >= 45f && angle < 135f) || (angle >= 225f && angle < 315f))
            {
                left = shape.x + (shape.width - shape.height) / 2;
                top = shape.y + (shape.height - shape.width) / 2;
                width = shape.height;
                height = shape.width;
            }

            c.Append("{\\shp{\\*\\shpinst\\shpleft").Append(left).Append("\\shptop")
                    .Append(top).Append("\\shpright").Append(left + width).Append("\\shpbottom")
                    .Append(top + height).Append("\\shpfhdr0")
                    .Append(shape.behind ? "\\shpfblwtxt1\\shpz" : "\\shpfblwtxt0\\shpz")
                    .Append(shapeId).Append("\\shplid").Append(1024 + shapeId);
            // Text boxes with square corners use shape type 202. Any positive radius uses type 2,
            // the rounded rectangle, and anything else uses type 1, the rectangle.
            WriteProperty(c, "shapeType", shape.blocks != null && shape.radius == 0 ? "202" : shape.radius > 0 ? "2" : "1");
            WriteProperty(c, "fFitShapeToText", "0");
            WriteProperty(c, "fLayoutInCell", "1");
            if (shape.anchor == 2)
            {
                WriteProperty(c, "posrelh", "2");
                WriteProperty(c, "posrelv", "1");
            }
            else
            {
                WriteProperty(c, "posrelh", "1");
                WriteProperty(c, "posrelv", "1");
            }

            if (JMath.Abs(shape.rotation) > 0.01f)
            {
                // Rotation is written in 16.16 fixed point. For example, 30 degrees becomes
                // 1966080. Angles within 0.01 of zero are skipped.
                WriteProperty(c, "rotation", JString.ValueOf(JMath.Round(shape.rotation * 65536f)));
            }

            if (shape.radius > 0)
            {
                // The corner adjust value is the radius scaled against the shorter side in a 21600
                // range and capped at 10800. For example, radius 20 on a 200 by 100 shape gives
                // 4320. Max(1, …) avoids dividing by zero.
                long corner = JMath.Min(10800L, JMath.Round(shape.radius * 21600d / JMath.Max(1, JMath.Min(shape.width, shape.height))));
                WriteProperty(c, "adjustValue", JString.ValueOf(corner));
            }

            // A gradient takes precedence over a solid fill. A negative fill means unfilled.
            if (shape.gradient != null)
            {
                WriteGradient(c, shape.gradient);
            }
            else if (shape.fill >= 0)
            {
                WriteProperty(c, "fFilled", "1");
                WriteProperty(c, "fillColor", JString.ValueOf(ToBgr(shape.fill)));
                if (shape.fillAlpha < 255)
                {
                    // Opacity is alpha scaled to 65536 and rounded. For example, alpha 51 gives
                    // 13107.
                    WriteProperty(c, "fillOpacity", JString.ValueOf(JMath.Round(shape.fillAlpha * 65536 / 255d)));
                }
            }
            else
            {
                WriteProperty(c, "fFilled", "0");
            }

            if (shape.line != null)
            {
                WriteProperty(c, "fLine", "1");
                WriteProperty(c, "lineColor", JString.ValueOf(ToBgr(shape.line.color)));
                // width8 counts eighths of a point. Each unit gives 1587 EMU, so 8 (one point)
                // gives 12696. Styles other than dashed and dotted keep the default line type.
                WriteProperty(c, "lineWidth", JString.ValueOf(shape.line.width8 * 1587));
                if (JString.Equals("dashed", shape.line.style))
                {
                    WriteProperty(c, "lineType", "2");
                }
                else if (JString.Equals("dotted", shape.line.style))
                {
                    WriteProperty(c, "lineType", "1");
                }
            }
            else
            {
                WriteProperty(c, "fLine", "0");
            }

            if (shape.shadowColor >= 0)
            {
                WriteProperty(c, "fShadow", "1");
                WriteProperty(c, "shadowColor", JString.ValueOf(ToBgr(shape.shadowColor)));
                // Shadow offsets go from twips to EMU with the same factor of 635 used for wrap
                // distances and insets.
                WriteProperty(c, "shadowOffsetX", JString.ValueOf(shape.shadowDx * 635));
                WriteProperty(c, "shadowOffsetY", JString.ValueOf(shape.shadowDy * 635));
                if (shape.shadowAlpha < 255)
                {
                    // Integer division truncates here. For example, alpha 128 gives 32896.
                    WriteProperty(c, "shadowOpacity", JString.ValueOf(shape.shadowAlpha * 65536 / 255));
                }
            }

            if (shape.behind)
            {
                WriteProperty(c, "fIsBullet", "1");
            }

            // Text insets go from twips to EMU.
            WriteProperty(c, "dxTextLeft", JString.ValueOf(shape.insetLeft * 635));
            WriteProperty(c, "dyTextTop", JString.ValueOf(shape.insetTop * 635));
            WriteProperty(c, "dxTextRight", JString.ValueOf(shape.insetRight * 635));
            WriteProperty(c, "dyTextBottom", JString.ValueOf(shape.insetBottom * 635));
            if (shape.middle)
            {
                WriteProperty(c, "anchorText", "1");
            }

            // A vertical value of 2 maps to flow 3, 3 maps to 2, and any other non-zero value maps
            // to 1. Zero writes nothing.
            if (shape.vertical != 0)
            {
                WriteProperty(c, "txflTextFlow", shape.vertical == 2 ? "3" : shape.vertical == 3 ? "2" : "1");
            }

            // Text-box content is written at level 0, so a table inside the box is written as a
            // level-1 table.
            if (shape.blocks != null)
            {
                c.Append("{\\shptxt");
                foreach (WordModel.Block block in shape.blocks)
                {
                    WriteBlock(c, block, 0);
                }

                c.Append('}');
            }

            c.Append("}}");
        }

        /// <summary>
        /// Writes gradient fill properties. A radial gradient is flattened to one solid colour. A
        /// linear gradient lists its stops with colours blended onto white and converted to BGR.
        /// </summary>
        private static void WriteGradient(StringBuilder c, WordModel.Gradient gradient)
        {
            int count = gradient.positions.Length;
            // Radial gradients use the span-weighted average colour as a plain fill and stop here.
            if (gradient.radial)
            {
                WriteProperty(c, "fFilled", "1");
                WriteProperty(c, "fillColor", JString.ValueOf(ToBgr(BlendOnWhite(AverageColor(gradient)))));
                return;
            }

            int[] colors = new int[count];
            int g = 0;
            while (g < count)
            {
                colors[g] = ToBgr(BlendOnWhite(gradient.colors[g]));
                g++;
            }

            WriteProperty(c, "fillType", "4");
            WriteProperty(c, "fillColor", JString.ValueOf(colors[0]));
            WriteProperty(c, "fillBackColor", JString.ValueOf(colors[count - 1]));
            if (!gradient.radial)
            {
                // The model angle is turned into the fill angle as 90 minus the angle, normalized
                // to 0–360 and written in 16.16 fixed point. For example, 180 gives 270, which is
                // written as 17694720, and 90 gives 0, which is omitted.
                double angle = ((90d - gradient.angle) % 360d + 360d) % 360d;
                if (JMath.Abs(angle) > 1E-06)
                {
                    WriteProperty(c, "fillAngle", JString.ValueOf(JMath.Round(angle * 65536d)));
                }
            }

            WriteProperty(c, "fillFocus", "50");

            StringBuilder stops = new StringBuilder();
            int written = 0;
            long previous = -1L;
            int n = 0;
            while (n < count)
            {
                // Positions are scaled to 65536 and forced to rise strictly. Any stop that would
                // pass 65536 is dropped. For example, positions 0, 0 and 1 become 0, 1 and 65536.
                long position = JMath.Max(JMath.Round(gradient.positions[n] * 65536d), previous + 1L);
                if (position <= 65536L)
                {
                    previous = position;
                    stops.Append(";(").Append(colors[n]).Append(',').Append(position).Append(')');
                    written++;
                }

                n++;
            }

            // The list is "8;" followed by the number of stops kept and then a "(colour,position)"
            // pair for each, so the count always matches the pairs written.
            WriteProperty(c, "fillColors", "8;" + written + (stops == null ? null : stops.ToString()));
            WriteProperty(c, "fFilled", "1");
        }

        /// <summary>
        /// Averages the stop colours weighted by the spans between them. Each segment adds half its
        /// span to each of its two end colours, and the sums are divided by the total span, channel
        /// by channel, alpha included.
        /// </summary>
        private static int AverageColor(WordModel.Gradient gradient)
        {
            int count = gradient.positions.Length;
            double alpha = 0d;
            double red = 0d;
            double green = 0d;
            double blue = 0d;
            double total = 0d;
            int j = 1;
            while (j < count)
            {
                // For example, black and white at 0 and 1, both opaque, average to 127.5 per
                // channel, which rounds to 128.
                double span = gradient.positions[j] - gradient.positions[j - 1];
                foreach (int color in new int[] { gradient.colors[j - 1], gradient.colors[j] })
                {
                    alpha += span / 2d * (color >>> 24);
                    red += span / 2d * (color >> 16 & 255);
                    green += span / 2d * (color >> 8 & 255);
                    blue += span / 2d * (color & 255);
                }
                total += span;
                j++;
            }

            // With one stop, or when every stop is at the same position, there is no span, so the
            // last colour is returned.
            if (total <= 0d)
            {
                return gradient.colors[count - 1];
            }

            return (int)JMath.Round(alpha / total) << 24 | (int)JMath.Round(red / total) << 16 | (int)JMath.Round(green / total) << 8 | (int)JMath.Round(blue / total);
        }

        /// <summary>
        /// Composites an ARGB colour over white and returns plain RGB with no alpha bits. Fully
        /// opaque colours only lose their alpha byte.
        /// </summary>
        private static int BlendOnWhite(int color)
        {
            int alpha = color >>> 24;
            if (alpha == 255)
            {
                return color & 16777215;
            }

            // For example, 0x80FF0000 keeps red at 255 and lifts green and blue to 127, giving
            // 0xFF7F7F. Alpha 0 gives pure white.
            double opacity = alpha / 255d;
            int red = (int)JMath.Round((color >> 16 & 255) * opacity + 255d * (1d - opacity));
            int green = (int)JMath.Round((color >> 8 & 255) * opacity + 255d * (1d - opacity));
            int blue = (int)JMath.Round((color & 255) * opacity + 255d * (1d - opacity));
            return red << 16 | green << 8 | blue;
        }

        /// <summary>
        /// Appends one shape property as {\sp{\sn name}{\sv value}}. The value is written without
        /// escaping, and every caller passes a number or a list of numbers.
        /// </summary>
        private static void WriteProperty(StringBuilder c, string name, string value)
        {
            c.Append("{\\sp{\\sn ").Append(name).Append("}{\\sv ").Append(value)
                    .Append("}}");
        }

        /// <summary>
        /// Writes bytes as lowercase hex, two digits per byte, with a line break after every 64
        /// bytes.
        /// </summary>
        private static void WriteHex(StringBuilder c, sbyte[] bytes)
        {
            char[] digits = JString.ToCharArray("0123456789abcdef");
            int f = 0;
            while (f < bytes.Length)
            {
                // The shift and the mask of 15 pick each nibble. A negative byte such as -1 still
                // gives "ff".
                c.Append(digits[bytes[f] >> 4 & 15]).Append(digits[bytes[f] & 15]);
                if (f % 64 == 63)
                {
                    c.Append('\n');
                }

                f++;
            }
        }

        private void WriteTable(StringBuilder c, WordModel.Table table, int level)
        {
            // The top-level table ends each cell with \cell, while nested tables use \nestcell.
            string cellEnd = level == 1 ? "\\cell" : "\\nestcell";
            bool firstRow = true;
            foreach (WordModel.Row row in table.rows)
            {
                // The row definition is built once per row. A top-level row writes it before its
                // cells and again before \row. A nested row writes it only in the closing \nestrow
                // group.
                StringBuilder rowDefinition = new StringBuilder(512);
                WriteRowDefinition(rowDefinition, table, row, level);
                if (level == 1)
                {
                    c.Append(rowDefinition).Append('\n');
                }

                foreach (WordModel.Cell cell in row.cells)
                {
                    List<WordModel.Block> blocks = new ArrayList<WordModel.Block>(cell.blocks);
                    // Every cell must end with a paragraph that closes the cell. When a cell is
                    // empty or ends with a table, a filler paragraph with lineHeight 15 is added
                    // to the list built here.
                    if (blocks.IsEmpty() || !(blocks.Get(blocks.Size() - 1) is WordModel.Paragraph))
                    {
                        WordModel.Paragraph filler = new WordModel.Paragraph();
                        filler.lineHeight = 15;
                        blocks.Add(filler);
                    }

                    // A table-level page break is moved onto the first paragraph of each cell in
                    // the first row only, and only when that cell starts with a paragraph.
                    if (firstRow && table.pageBreakBefore && blocks.Get(0) is WordModel.Paragraph)
                    {
                        ((WordModel.Paragraph)blocks.Get(0)).pageBreakBefore = true;
                    }

                    int m = 0;
                    while (m < blocks.Size())
                    {
                        WordModel.Block block = blocks.Get(m);
                        // The last block is always a paragraph because of the filler. It ends with
                        // \cell or \nestcell, while earlier paragraphs end with \par.
                        if (m == blocks.Size() - 1)
                        {
                            WriteParagraph(c, (WordModel.Paragraph)block, level, cellEnd);
                        }
                        else if (block is WordModel.Paragraph)
                        {
                            WriteParagraph(c, (WordModel.Paragraph)block, level, "\\par");
                        }
                        else
                        {
                            // Any block that is not a paragraph is written as a table nested one
                            // level deeper.
                            WriteTable(c, (WordModel.Table)block, level + 1);
                        }
                        m++;
                    }
                }

                if (level == 1)
                {
                    c.Append(rowDefinition).Append("{\\pard\\intbl\\row\\pard}");
                }
                else
                {
                    c.Append("{\\*\\nestrow}{\\nonesttables{\\itap").Append(level).Append(" ").Append(rowDefinition).Append("{\\nestrow}}}{\\pard}");
                }

                firstRow = false;
            }

        }

        /// <summary>
        /// Writes the \trowd definition of one row. Row properties come first, followed by each
        /// cell's merge, alignment, text flow, borders, shading, padding and right edge.
        /// </summary>
        private void WriteRowDefinition(StringBuilder c, WordModel.Table table, WordModel.Row row, int level)
        {
            WordModel.Row first = table.rows.IsEmpty() ? row : table.rows.Get(0);
            // A top-level table is shifted right by the left padding of the first row's first
            // cell. Nested tables, and tables whose first row has no cells, get no shift.
            int padding = level > 1 || first.cells.IsEmpty() ? 0 : first.cells.Get(0).paddingLeft;
            c.Append("{\\trowd\\trql\\trleft").Append(table.indent + padding);
            if (table.rtl)
            {
                c.Append("\\rtlrow");
            }

            c.Append("\\trrh").Append(row.height);
            // Header rows are marked to repeat only in accessible mode.
            if (row.header && document.accessible)
            {
                c.Append("\\trhdr");
            }

            c.Append("\\trgaph0");
            if (table.cellSpacing > 0)
            {
                c.Append("\\trpaddt").Append(table.cellSpacing)
                        .Append("\\trpaddft3\\trpaddb").Append(table.cellSpacing).Append("\\trpaddfb3\\trpaddt")
                        .Append(table.cellSpacing).Append("\\trpaddft3\\trpaddb").Append(table.cellSpacing)
                        .Append("\\trpaddfb3");
            }

            WriteBorder(c, "\\trbrdrt", table.borderTop);
            WriteBorder(c, "\\trbrdrl", table.borderLeft);
            WriteBorder(c, "\\trbrdrb", table.borderBottom);
            WriteBorder(c, "\\trbrdrr", table.borderRight);
            if (table.shading >= 0)
            {
                c.Append("\\trcbpat").Append(ColorIndex(table.shading));
            }

            c.Append("\\cellx").Append(table.indent + padding).Append("}");
            // Cell right edges accumulate from the table indent. For example, indent 100 with
            // widths 2000 and 3000 gives \cellx2100 and \cellx5100.
            int right = table.indent;
            foreach (WordModel.Cell cell in row.cells)
            {
                // vMerge 1 starts a vertical merge and 2 continues it. Other values write nothing.
                if (cell.vMerge == 1)
                {
                    c.Append("\\clvmgf");
                }
                else if (cell.vMerge == 2)
                {
                    c.Append("\\clvmrg");
                }

                if (cell.valign == 1)
                {
                    c.Append("\\clvertalc");
                }
                else if (cell.valign == 2)
                {
                    c.Append("\\clvertalb");
                }
                else
                {
                    c.Append("\\clvertalt");
                }

                if (cell.vertical != 0)
                {
                    c.Append(cell.vertical == 2 ? "\\cltxlrtb" : cell.vertical == 3 ? "\\cltxlrtbv" : "\\cltxtbrl");
                }

                WriteBorder(c, "\\clbrdrt", cell.borderTop);
                WriteBorder(c, "\\clbrdrl", cell.borderLeft);
                WriteBorder(c, "\\clbrdrb", cell.borderBottom);
                WriteBorder(c, "\\clbrdrr", cell.borderRight);
                if (cell.shading >= 0)
                {
                    c.Append("\\clcbpat").Append(ColorIndex(cell.shading));
                }

                c.Append("\\clpadft3\\clpadt").Append(cell.paddingTop).Append("\\clpadfl3\\clpadl")
                        .Append(cell.paddingLeft).Append("\\clpadfb3\\clpadb").Append(cell.paddingBottom)
                        .Append("\\clpadfr3\\clpadr").Append(cell.paddingRight).Append("\\gaph");
                c.Append("\\cellpctf3\\cellpct").Append(cell.width);
                right += cell.width;
                c.Append("\\cellx").Append(right);
            }

        }

        /// <summary>
        /// Writes one border for the given side word, or nothing for a null border.
        /// </summary>
        private void WriteBorder(StringBuilder c, string side, WordModel.Border border)
        {
            if (border == null)
            {
                return;
            }

            // width8 in eighths of a point becomes twips at 2.5 per unit, with a minimum of 1. For
            // example, 4 gives 10.
            int width = JMath.Max(1, JMath.Round(border.width8 * 2.5f));
            c.Append(side);
            // Widths over 75 are drawn as a double border at half the width, capped at 75. For
            // example, width8 40 gives 100 twips, which is written as \brdrdb\brdrw50.
            if (width > 75)
            {
                c.Append("\\brdrdb");
                width = JMath.Min(75, (width + 1) / 2);
            }
            else if (JString.Equals("double", border.style))
            {
                c.Append("\\brdrdb");
            }
            else if (JString.Equals("dashed", border.style))
            {
                c.Append("\\brdrdash");
            }
            else if (JString.Equals("dotted", border.style))
            {
                c.Append("\\brdrdot");
            }
            else
            {
                c.Append("\\brdrs");
            }

            // The space is multiplied by 20, the number of twips in a point, and the colour is
            // registered in the colour table.
            c.Append("\\brdrw").Append(width).Append("\\brdrsp").Append(border.space * 20)
                    .Append("\\brdrcf").Append(ColorIndex(border.color));
        }

        /// <summary>
        /// Returns the font number for a name, adding unseen names with the next number. Because
        /// the reserved entry holds 0, the first other font gets 1.
        /// </summary>
        private int FontIndex(string name)
        {
            int? id = fontIds.Get(name);
            if (id == null)
            {
                id = fontIds.Size();
                fontIds.Put(name, id);
            }

            return id.Value;
        }

        /// <summary>
        /// Returns the colour table index for a colour, adding unseen colours with the next index
        /// starting from 1.
        /// </summary>
        private int ColorIndex(int rgb)
        {
            // The alpha byte is dropped, so 0x80FF0000 and 0xFFFF0000 share one entry.
            rgb &= 16777215;
            int? id = colorIds.Get(rgb);
            if (id == null)
            {
                id = colorIds.Size() + 1;
                colorIds.Put(rgb, id);
            }

            return id.Value;
        }

        /// <summary>
        /// Swaps the red and blue bytes for shape properties that expect BGR. For example, 0x336699
        /// becomes 0x996633, and any alpha byte is dropped.
        /// </summary>
        private static int ToBgr(int rgb)
        {
            return (rgb & 255) << 16 | rgb & 65280 | rgb >> 16 & 255;
        }

        public static string Escape(string s)
        {
            StringBuilder c = new StringBuilder(JString.Length(s) + 8);
            int d = 0;
            while (d < JString.Length(s))
            {
                char ch = JString.CharAt(s, d);
                switch (ch)
                {
                    case '\\':
                        c.Append("\\\\");
                        break;
                    case '{':
                        c.Append("\\{");
                        break;
                    case '}':
                        c.Append("\\}");
                        break;
                    case '\t':
                        c.Append("\\tab ");
                        break;
                    // A no-break space gets its own escape so a reader does not treat it as a
                    // breaking space. The '?' after it is the fallback character that \uc1 skips.
                    case '\u00A0':
                        c.Append("\\u160?");
                        break;
                    default:
                        // Control characters below 32, other than tab, are dropped, including line
                        // breaks.
                        if (ch >= 32)
                        {
                            if (ch < 128)
                            {
                                c.Append(ch);
                            }
                            else
                            {
                                c.Append("\\u").Append((int)(short)ch).Append('?');
                            }
                        }
                        break;
                }
                d++;
            }

            return c.ToString();
        }
    }
}

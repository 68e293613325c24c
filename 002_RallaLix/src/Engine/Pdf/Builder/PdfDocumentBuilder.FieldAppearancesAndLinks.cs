/*
 * Builds PDF content for form fields and links on the current page: appearance streams for radio
 * buttons, checkboxes, buttons and text-like fields, link annotations, and oval and rectangle path
 * operators. CreateAppearanceStream makes each appearance stream with a bounding box of the field
 * size and a font resource. The callers then print operator text into that stream and add it to
 * xref. CreateFieldAppearance uses GetLineMetrics for row spacing and WrapText for text areas.
 * Links and shapes write through currentPage, so they land on whichever page is current at call
 * time.
 */
namespace RallaLix.Engine.Pdf.Builder
{
    using System.IO;
    using RallaLix.Awt;
    using RallaLix.Engine.Fonts;
    using RallaLix.Engine.Html.Doc.Render.To;
    using RallaLix.Engine.Html.Doc.Util;
    using RallaLix.Engine.Pdf.Parser;
    using RallaLix.Engine.Pdf.Parser.Obj;
    using RallaLix.Java.Lang;
    using RallaLix.Java.Net;
    using RallaLix.Java.Nio.Charset;
    using RallaLix.Java.Util;
    using Point = RallaLix.Awt.Point;
    public sealed partial class PdfDocumentBuilder : PdfDoc
    {
        /// <summary>
        /// Returns an appearance stream for a radio button, checkbox, button or reset button, with
        /// apType picking the operator text. Any apType other than 1 or 2 prints the default
        /// baa.bgq.M() string. Any other inputType returns null and creates a stream that is never
        /// added to xref. value, options and disabled are not read here.
        /// </summary>
        public NewStreamObject GetApObject(double width, double height, int inputType, int apType, bool disabled, string value, List<TargetRenderContext.Option> options, CachedFontMetrics formFont)
        {
            NewStreamObject apObject;
            // The stream gets its bounding box and font resource before any branch runs, so every
            // returned object already carries them.
            apObject = CreateAppearanceStream(width, height, formFont);
            if (inputType == FormRadioButton)
            {
                var operators = baa.bgq.M();
                switch (apType)
                {
                    case 1:
                        operators = baa.bgq.Bp();
                        break;
                    case 2:
                        // Numbers are joined with JString.ValueOf, not FormatNumber. For width 18
                        // and height 18 the values are 4, 4, 9 and 9: two copies of width*2/9,
                        // then the box centre width/2 and height/2.
                        operators = baa.bgq.BRI() +
                                    JString.ValueOf(width * 2 / 9) +
                                    baa.bgq.Sw() +
                                    JString.ValueOf(width * 2 / 9) +
                                    baa.bgq.ba() +
                                    JString.ValueOf(width / 2) +
                                    baa.bgq.ba() +
                                    JString.ValueOf(height / 2) +
                                    baa.bgq.BRi();
                        break;
                }
                apObject.Print(operators);
                // The stream is registered in xref only after its content is printed, so the added
                // object is complete.
                xref.Add(apObject);
                return apObject;
            }
            else if (inputType == FormCheckbox)
            {
                var operators = baa.bgq.M();
                switch (apType)
                {
                    case 1:
                        operators = baa.bgq.Bp();
                        break;
                    case 2:
                        // s and t hold three x and y pairs scaled from height alone, so width has
                        // no effect here. For height 20 the stroke value is max(0.5, 2) = 2 and
                        // the points are (5, 10), (6.667, 4) and (15, 16).
                        double[] s = new double[]
                            { height / 4, height * 4 / 12, height * 3 / 4 };
                        double[] t = new double[] { height / 2, height / 5, height * 4 / 5 };
                        // The first number has a floor of 0.5, so a field under 5 units high still
                        // gets a non-zero value.
                        operators = baa.bgq.BRJ() + FormatNumber(JMath.Max(0.5, height / 10)) +
                                    baa.bgq.BRj() + FormatNumber(s[0]) + baa.bgq.ba() + FormatNumber(t[0]) +
                                    baa.bgq.BRK() + FormatNumber(s[1]) +
                                    baa.bgq.ba() + FormatNumber(t[1]) + baa.bgq.BRk() + FormatNumber(s[2]) +
                                    baa.bgq.ba() + FormatNumber(t[2]) + baa.bgq.BRL();
                        break;
                }
                apObject.Print(operators);
                xref.Add(apObject);
                return apObject;
            }
            else if (inputType == FormButton || inputType == FormResetButton)
            {
                var operators = baa.bgq.M();
                switch (apType)
                {
                    case 1:
                        // The full width and height are written, so for a 60 by 20 button the
                        // values are 60 and 20.
                        operators = baa.bgq.BQn() + JString.ValueOf(width) + baa.bgq.ba() + JString.ValueOf(height) + baa.bgq.BQO();
                        break;
                    case 2:
                        // Uses sizes inset by 3 and by 1. For a 60 by 20 button the numbers are
                        // 57, 17 and then 59, 19.
                        operators = baa.bgq.BRl() + JString.ValueOf(width - 3) + baa.bgq.ba() + JString.ValueOf(height - 3) + baa.bgq.BRM() + JString.ValueOf(width - 1) + baa.bgq.ba() + JString.ValueOf(height - 1) + baa.bgq.BRm();
                        break;
                }
                apObject.Print(operators);
                xref.Add(apObject);
                return apObject;
            }
            return null;
        }

        /// <summary>
        /// Makes an unregistered stream object with a type name, a bounding box [0 0 width height]
        /// and a resources dictionary that maps the font alias to a reference. Callers must add the
        /// object to xref themselves.
        /// </summary>
        private NewStreamObject CreateAppearanceStream(double width, double height, CachedFontMetrics fontMetric)
        {
            var obj = new NewStreamObject(xref);
            obj.Set(baa.bgq.pI(), new Name(baa.bgq.SG()));
            Array array = new Array(xref);
            array.Add(new Int(0));
            array.Add(new Int(0));
            array.Add(new Real(width));
            array.Add(new Real(height));
            obj.Set(baa.bgq.Sg(), array);
            DictObject ressources =
                new DictObject(xref);
            DictObject fontDict = new DictObject(xref);
            PdfFontObject font =
                fonts.Get(fontMetric.GetAlias());
            // The fonts cache is keyed by alias. A missing entry is created through GetFontObject.
            if (font == null)
            {
                try
                {
                    font = GetFontObject(fontMetric);
                }
                catch (IOException)
                {
                    // On an IOException the stream is returned without any resources dictionary,
                    // so text drawn with this font has no font entry.
                    return obj;
                }
            }

            fontDict.Set(fontMetric.GetAlias(), new Ref(font.id, xref));
            ressources.Set(baa.bgq.So(), fontDict);
            obj.AddEntry(baa.bgq.SH(), ressources);
            return obj;
        }

        /// <summary>
        /// Renders the visible content of a text, text area, password, combo or list field into a
        /// new appearance stream and adds it to xref. The field box is in appearance units, and
        /// font sizes are scaled by currentPage.scale.
        /// </summary>
        private NewStreamObject CreateFieldAppearance(double width, double height, int
                                          type, string textValue, List<TargetRenderContext.Option>
                                          options, CachedFontMetrics fontMetric, RallaLix.Engine.Html.Doc.Color fontColor, int
                                          align, int firstMarkedItemIndex)
        {
            var obj = CreateAppearanceStream(width, height, fontMetric);
            double margin = 2;
            // For a 10 pt font at scale 1.5 this is 15.
            var fontSize = fontMetric.size * currentPage.scale;
            // Element 0 of the metrics is used as lineHeight and element 1 as textBaselineY. Both
            // are multiples of fontSize, and textBaselineY is also the distance between rows.
            var extremeValues = GetLineMetrics(fontMetric);
            var lineHeight = extremeValues[0] * fontSize;
            var textBaselineY = extremeValues[1] * fontSize;
            var operators = new StringBuilder(baa.bgq.BRN());
            // Fields 2 units or smaller in either direction, and zero font sizes, get only the
            // opening and closing operators, so nothing is drawn inside them.
            if (width > 2 && height > 2 && fontSize > 0)
            {
                operators.Append(baa.bgq.BjH());
                if (type == FormSelectList)
                {
                    // This shape is inset by 2 from the full box, giving width-2 by height-2.
                    operators.Append(baa.bgq.BRn()).Append(FormatNumber(width - 2))
                        .Append(' ').Append(FormatNumber(height - 2))
                        .Append(baa.bgq.BRO());
                }

                List<string> textLines = new ArrayList<string>();
                var markedItem = new
                    ArrayList<bool?>();
                double textStartY;
                if (type == FormSelectList)
                {
                    // List rows start at firstMarkedItemIndex, clamped to 0, so earlier options
                    // are scrolled out. markedItem is filled only here, so highlights appear only
                    // for FormSelectList.
                    for (int j = JMath.Max(0, firstMarkedItemIndex);
                         options != null && j < options.Size(); j++)
                    {
                        textLines.Add(options.Get(j).GetText());
                        markedItem.Add(options.Get(j).IsSelected());
                    }

                    // The first list row sits 1 unit below the top, lowered by textBaselineY and
                    // raised by lineHeight.
                    textStartY = height - 1 - textBaselineY + lineHeight;
                }
                else if (type == FormTextArea)
                {
                    // The wrap width is divided by scale because WrapText measures with unscaled
                    // string widths. For width 100 at scale 2 the limit is (100 - 4) / 2 = 48.
                    textLines = WrapText(textValue, fontMetric, (width - 2 * margin) /
                                                         currentPage.scale);
                    // Text area rows start a margin below the top edge.
                    textStartY = height - margin -
                                 textBaselineY;
                }
                else
                {
                    var toDisplay = textValue;
                    // FormSelectCombo shows the first selected option only. With none selected
                    // nothing is drawn.
                    if (type == FormSelectCombo)
                    {
                        toDisplay = null;
                        for (int j = 0; options != null && j < options.Size(); j++)
                        {
                            if (options.Get(j).IsSelected())
                            {
                                toDisplay = options.Get(j).GetText();
                                break;
                            }
                        }
                    }
                    else if (type == FormPassword && textValue != null)
                    {
                        // Uses the preferred bullet if the font can display it. Otherwise it uses
                        // the fallback from baa.bgq.YH().
                        var bulletChar =
                            fontMetric.CanDisplay(baa.bgq.aKG())
                                ? baa.bgq.aKG()
                                : baa.bgq.YH();
                        var numberBullets = new StringBuilder();
                        // Counts code points, not UTF-16 units, so a character outside the BMP
                        // yields one bullet and not two.
                        for (int j = 0; j <
                                        JString.CodePointCount(textValue, 0, JString.Length(textValue));
                             j++)
                        {
                            numberBullets.Append(bulletChar);
                        }

                        toDisplay = numberBullets.ToString();
                    }

                    if (toDisplay != null)
                    {
                        textLines.Add(toDisplay);
                    }

                    // Centres a single line vertically. For height 20 with the default metrics at
                    // size 10 and scale 1, textStartY = (20 - 11.56) / 2 + 2.07 = 6.29.
                    textStartY = (height - textBaselineY) / 2 + lineHeight;
                }

                // markedItem is empty unless the field is a select list, so this loop only runs
                // for lists. Index j is the row on screen, counted from firstMarkedItemIndex.
                var displaytext = markedItem.Size();
                for (int j = 0; j < displaytext; j++)
                {
                    if (markedItem.Get(j).Value)
                    {
                        // Highlight j spans from height-1-(j+1)*textBaselineY upward by
                        // textBaselineY, with width-2. For height 50 and textBaselineY 11.56, row
                        // 1 covers y 26.88 to 38.44.
                        var highlightOffsetY = height - 1 - j * textBaselineY;
                        operators.Append(baa.bgq.BRo()).Append(FormatNumber(highlightOffsetY - textBaselineY))
                            .Append(' ').Append(
                                FormatNumber(width - 2)).Append(' ').Append(FormatNumber(textBaselineY)).Append(baa.bgq.Bjx());
                    }
                }

                var textBuilder = new StringBuilder();
                for (int j = 0; j < textLines.Size(); j++)
                {
                    var stringToWrite = textLines.Get(j);
                    // Each later row sits textBaselineY lower. For example, rows start at 6.29,
                    // then -5.27, and so on.
                    var offsetY = textStartY - j * textBaselineY;
                    // Once a row's top is below the box bottom, every later row is lower too, so
                    // the loop stops instead of skipping.
                    if (offsetY + fontSize < 0)
                    {
                        break;
                    }

                    // Null and empty lines take no text operator but still take up their row,
                    // because offsetY depends only on j.
                    if (stringToWrite != null && !(JString.IsEmpty(stringToWrite)))
                    {
                        // Characters are registered with the font metrics before the string is
                        // measured and hex-encoded.
                        fontMetric.RegisterChars(stringToWrite);
                        var stringWidth = fontMetric.GetStringWidth(stringToWrite, false) * currentPage.scale;
                        var offsetX = margin;
                        // Align 1 centres and align 2 right-aligns, with a margin of 2. Any other
                        // value is left-aligned at margin 2. For width 100 and a string 40 wide,
                        // centre gives 30 and right gives 58.
                        if (align == 1)
                        {
                            offsetX = (width - stringWidth) / 2;
                        }
                        else if (align == 2)
                        {
                            offsetX = width - margin -
                                      stringWidth;
                        }

                        textBuilder.Append(baa.bgq.BRP()).Append(FormatNumber(offsetX))
                            .Append(' ')
                            .Append(FormatNumber(offsetY)).Append(baa.bgq.BRp()).Append('<')
                            .Append(fontMetric.IsTTF() && fontMetric.tt != null
                                ? fontMetric.tt
                                    .ConvertToHex(stringToWrite)
                                : fontMetric.ConvertToHex(stringToWrite))
                            .Append(baa.bgq.BRQ());
                    }
                }

                // The font, size and colour operators are written only when at least one line
                // produced text, so empty fields carry no font selection.
                if (textBuilder.Length() >
                    0)
                {
                    operators.Append(baa.bgq.BRq()).Append(fontMetric
                            .GetAlias()).Append(' ').Append(FormatNumber(fontSize))
                        .Append(baa.bgq.BRR())
                        .Append(fontColor == null
                            ? baa.bgq.BRb()
                            : FormatNumber(fontColor.r / 255.0) +
                              baa.bgq.ba() + FormatNumber(fontColor.g /
                                                        255.0) + baa.bgq.ba() + FormatNumber(fontColor.b / 255.0) +
                              baa.bgq.aUq())
                        .Append('\n').Append(textBuilder).Append(baa.bgq.sC());
                }

                operators.Append(baa.bgq.Bjh());
            }

            operators.Append(baa.bgq.BpV());
            obj.Print(operators.ToString());
            xref.Add(obj);
            return obj;
        }

        /// <summary>
        /// Returns two factors per unit of font size, used by CreateFieldAppearance as lineHeight
        /// and textBaselineY. They come from TrueType tables when these are usable, and otherwise
        /// from fixed tables chosen by substrings of the font's descriptor entry.
        /// </summary>
        private double[] GetLineMetrics(CachedFontMetrics fontMetric)
        {
            string fontDescriptor = null;
            PdfFontObject font =
                fonts.Get(fontMetric.GetAlias());
            // A resolution of zero or less skips the table path and avoids dividing by zero.
            if (fontMetric.IsTTF() && fontMetric.tt != null &&
                fontMetric.tt.head.resolution > 0)
            {
                var unitsPerEm = fontMetric.tt.head.resolution;
                // The values are rescaled to a 1000-unit em. For unitsPerEm 1000, sTypoDescender
                // -200, yMin -250 and yMax 950, the method returns [0.2, 1.2].
                var typoDescent = fontMetric.tt.os2.sTypoDescender *
                                  1000 / unitsPerEm;
                var glyphBoxBottom = fontMetric.tt.head.yMin *
                                     1000 / unitsPerEm;
                var glyphBoxTop = fontMetric.tt.head.yMax *
                                      1000 / unitsPerEm;
                // A glyph box with no positive height falls through to the descriptor fallbacks.
                if (glyphBoxTop > glyphBoxBottom)
                {
                    return new double[] { -typoDescent / 1000.0, (glyphBoxTop - glyphBoxBottom) / 1000.0 };
                }
            }

            if (font == null || font.Get(baa.bgq.Sp()) ==
                null)
            {
                // With no cached font object or no descriptor entry, the fixed baa.bgq.M() string
                // is searched, which selects the last fallback table unless it contains one of the
                // patterns.
                fontDescriptor = baa.bgq.M();
            }
            else
            {
                fontDescriptor = font.Get(baa.bgq.Sp()).ToString();
            }

            // The bold flag comes from one substring. The italic flag comes from either of two
            // substrings.
            var bold = JString.Contains(fontDescriptor, baa.bgq.aeO());
            var italic = JString.Contains(fontDescriptor, baa.bgq.aeo()) ||
                         JString.Contains(fontDescriptor, baa.bgq.BRr());
            // The first pattern that matches picks its table. For this pattern, italic has no
            // effect.
            if (JString.Contains(fontDescriptor, baa.bgq.BKC()))
            {
                return new double[] { 0.157d, bold ? 1.051d : 1.055d };
            }

            if (JString.Contains(fontDescriptor, baa.bgq.BRS()))
            {
                return new double[]
                    { 0.217d, bold ? italic ? 1.139d : 1.153d : italic ? 1.1d : 1.116d };
            }

            // Default factors when no known pattern matches, for example 0.207 and 1.156 for
            // non-bold fonts.
            return new double[] { 0.207d, bold ? 1.19d : 1.156d };
        }

        /// <summary>
        /// Splits text into rows for a text area by greedy word wrapping. A null text gives an
        /// empty list, so nothing is drawn.
        /// </summary>
        private static List<string> WrapText(string text, CachedFontMetrics fontMetric, double
                                          maxWidth)
        {
            var list = new ArrayList<string>();
            if (text == null)
            {
                return list;
            }

            // Every alX() sequence becomes BY() and every '\r' becomes '\n' before splitting on
            // BY(). Limit -1 keeps trailing empty pieces, so empty paragraphs still become empty
            // rows.
            var parts = JString.Split(JString.Replace(JString.Replace(text,
                baa.bgq.alX(), baa.bgq.BY()), '\r', '\n'), baa.bgq.BY(), -1);
            foreach (string paragraph in parts)
            {
                var currentLine = new StringBuilder();
                // Words are split on ba() with limit -1, so repeated separators give empty words
                // that keep their spacing in the joined line.
                foreach (string word in JString.Split(paragraph, baa.bgq.ba(), -1))
                {
                    string candidate;
                    if (currentLine.Length() != 0)
                    {
                        candidate = currentLine.ToString() + baa.bgq.ba() + word;
                    }
                    else
                    {
                        candidate = word;
                    }

                    // A line is broken only when it already holds a word. A single word wider than
                    // maxWidth stays whole on its own row.
                    if (currentLine.Length() > 0 &&
                        fontMetric.GetStringWidth(candidate, false) > maxWidth)
                    {
                        list.Add(currentLine.ToString());
                        currentLine.SetLength(0);
                        currentLine.Append(word);
                    }
                    else
                    {
                        currentLine.SetLength(0);
                        currentLine.Append(candidate);
                    }
                }

                // Each paragraph adds its last line even when empty, so one input paragraph always
                // gives at least one row.
                list.Add(currentLine.ToString());
            }

            return list;
        }

        /// <summary>
        /// Makes an unregistered dictionary with a single array entry that lists five names, in a
        /// fixed order.
        /// </summary>
        private DictObject CreateProcSetResources()
        {
            var obj = new
                DictObject(xref);
            var procSet = new Array(xref);
            obj.AddEntry(baa.bgq.BRs(), procSet);
            procSet.Add(new Name(baa.bgq.Bc()));
            procSet.Add(new Name(baa.bgq.QO()));
            procSet.Add(new
                Name(baa.bgq.BRT()));
            procSet.Add(new Name(baa.bgq.BRt()));
            procSet.Add(new Name(baa.bgq.BRU()));
            return obj;
        }

        /// <summary>
        /// Adds a link annotation for the given box to the current page's annotation array. A null
        /// label skips the link entirely, and href is resolved against base_ first.
        /// </summary>
        public void AddHyperlink(BBox position, string href, URL base_, string label,
                                 AffineTransform at, bool inArtifact)
        {
            if (label == null)
            {
                return;
            }

            href = LinkTarget.Resolve(base_,
                href);
            var destination = new DictObject(xref);
            xref.Add(destination);
            destination.Set(baa.bgq.pI(), new Name(baa.bgq.Qo()));
            // PDF/A output sets one integer entry to 4. Other output sets a three-integer array [0
            // 0 1] instead.
            if (pdfFormat.IsPdfa())
            {
                destination.Set(baa.bgq.Ei(), new Int(4));
            }
            else
            {
                var border = new
                    Array(xref);
                border.Add(new Int(0));
                border.Add(new Int(0));
                border.Add(new
                    Int(1));
                destination.Set(baa.bgq.qG(), border);
            }

            var c = new Array(xref);
            c.Add(new Int(0));
            c.Add(new Int(0));
            c.Add(new Int(0));
            destination.Set(baa.bgq.Rm(), c);
            Ref dest = null;
            // The internal form is used only when the context reports a local destination and a
            // named object reference exists. Otherwise the link falls back to a URI action.
            if (renderContext.LinkHasLocalDestination(href) &&
                (dest = GetObjectRefForDestinationName(href)) != null)
            {
                var adict = new DictObject(xref);
                adict.Set(baa.bgq.qs(), dest);
                adict.Set(baa.bgq.qp(), new Name(baa.bgq.Zp()));
                destination.Set(baa.bgq.UO(), adict);
            }
            else
            {
                sbyte[] buf = null;
                // The URI is stored as raw ISO-8859-1 bytes.
                buf = JString.GetBytes(href, StandardCharsets.ISO_8859_1);
                var uri = new DictObject(xref);
                uri.Set(baa.bgq.qp(), new Name(baa.bgq.Bjf()));
                uri.Set(baa.bgq.Bjf(), new Str(buf, false));
                destination.Set(baa.bgq.UO(), uri);
            }

            var x = position.x;
            var y = position.y;
            var maxX = position.x + position.width;
            var maxY = position.y + position.height;
            // Without a transform, the rectangle is the box's two corners mapped to physical
            // coordinates.
            if (at.Equals(PdfGraphics2D.NO_TRANSFORM))
            {
                var rect = new Array(xref);
                rect.Add(new Real((float)currentPage.TranslateToPhysicalX(position.x)));
                rect.Add(new
                    Real((float)currentPage.TranslateToPhysicalY(position.y)));
                rect.Add(new Real((float)currentPage.TranslateToPhysicalX(position.x +
                                                                   position.width)));
                rect.Add(new
                    Real((float)currentPage.TranslateToPhysicalY(position.y + position.height)));
                destination.Set(baa.bgq.qc(), rect);
            }
            else
            {
                var topLeft = new Point();
                var topRight = new Point();
                var bottomRight = new
                    Point();
                var bottomLeft = new Point();
                // Corners are truncated to int before transforming, so fractional box edges move
                // towards zero.
                at.Transform(new Point(JavaCast.ToInt(x), JavaCast.ToInt(y)),
                    topLeft);
                at.Transform(new Point(JavaCast.ToInt(maxX),
                        JavaCast.ToInt(y)),
                    topRight);
                at.Transform(new
                    Point(JavaCast
                        .ToInt(maxX), JavaCast.ToInt(maxY)), bottomRight);
                at.Transform(new Point(
                        JavaCast.ToInt(x), JavaCast.ToInt(maxY)),
                    bottomLeft);
                topLeft.x = JavaCast.ToInt(currentPage.TranslateToPhysicalX(topLeft.x));
                topLeft.y = JavaCast.ToInt(currentPage.TranslateToPhysicalY(topLeft.y));
                topRight.x = JavaCast.ToInt(currentPage.TranslateToPhysicalX(topRight.x));
                topRight.y = JavaCast.ToInt(currentPage.TranslateToPhysicalY(topRight.y));
                bottomRight.x = JavaCast.ToInt(currentPage.TranslateToPhysicalX(bottomRight.x));
                bottomRight.y = JavaCast.ToInt(currentPage.TranslateToPhysicalY(bottomRight.y));
                bottomLeft.x = JavaCast.ToInt(currentPage.TranslateToPhysicalX(bottomLeft.x));
                bottomLeft.y = JavaCast.ToInt(currentPage.TranslateToPhysicalY(bottomLeft.y));
                var quad = new
                    Array(xref);
                // Each quad coordinate is clamped to at least 0. The bounding rectangle below is
                // built from the unclamped points.
                quad.Add(new Int(JMath.Max(0, topLeft.x)));
                quad.Add(new Int(JMath.Max(0, topLeft.y)));
                quad.Add(new Int(JMath.Max(0, topRight.x)));
                quad.Add(new Int(JMath.Max(0, topRight.y)));
                quad.Add(new Int(JMath.Max(0, bottomRight.x)));
                quad.Add(new Int(JMath.Max(0,
                    bottomRight.y)));
                quad.Add(new Int(JMath.Max(0, bottomLeft.x)));
                quad.Add(new Int(JMath.Max(0,
                    bottomLeft.y)));
                destination.Set(baa.bgq.Rd(), quad);
                var p = new GeneralPath();
                p.MoveTo(topLeft.x, topLeft.y);
                p.LineTo(topRight.x, topRight.y);
                p.LineTo(bottomRight.x, bottomRight.y);
                p.LineTo(bottomLeft.x,
                    bottomLeft.y);
                p.LineTo(topLeft.x, topLeft.y);
                p.ClosePath();
                // The rectangle is the axis-aligned bounds of the four transformed corners, so a
                // rotated link gets a box that encloses it.
                var rect = p.GetBounds();
                var arrayr = new Array(xref);
                arrayr.Add(new Real(rect.x));
                arrayr.Add(new Real(rect.y));
                arrayr.Add(new Real(rect.x + rect.width));
                arrayr.Add(new Real(rect.y + rect.height));
                destination.Set(baa.bgq.qc(), arrayr);
            }

            // Each annotation takes the counter's current value, and the counter then goes up by
            // one, so every link gets a distinct number.
            destination.AddEntry(baa.bgq.rf(), new Int(pageStructIdCounter++));
            // The list in itemsToMCIDRefs is created on first use and collects every link annotation.
            itemsToMCIDRefs = itemsToMCIDRefs ?? new
                ArrayList<DictObject>();
            itemsToMCIDRefs.Add(destination);
            currentPage.GetAnnotationsArray().Add(
                new Ref(destination.id, xref));
        }

        /// <summary>
        /// Appends four curve segments approximating an ellipse inside the given box, followed by a
        /// fill or stroke operator, to the current page.
        /// </summary>
        public void DrawOval(float x, float y, float width, float height, bool fill,
                             bool adjustPositionToLineWidth)
        {
            // An 8 by 8 oval is shrunk to 4 by 4 and moved by 2, which keeps the same centre. For
            // example, (0, 0) becomes (2, 2), and both centres are (4, 4).
            if (width == 8 && height == 8)
            {
                width = 4;
                height = 4;
                x += 2;
                y += 2;
            }

            // Only outlines are shifted by half of lineWidth. Filled ovals keep their given position.
            if (adjustPositionToLineWidth && !fill)
            {
                x += lineWidth / 2;
                y += lineWidth / 2;
            }

            var radiusx = width /
                          2;
            var radiusy = height / 2;
            // From here on, x and y are the centre of the oval.
            x += radiusx;
            y += radiusy;
            // Control points sit this fraction of the radius away from each axis point. For a
            // radius of 10, ax is about 5.52.
            var ax = 0.5522422f * radiusx;
            var ay = 0.5522422f * radiusy;
            var sb = new StringBuilder();
            // The path starts at (x, y - radiusy) and goes around through the points at +radiusx,
            // +radiusy and -radiusx. It ends back at the start point.
            sb.Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y - radiusy)).Append(baa.bgq.BRK()).Append(FormatNumber(x
            + ax)).Append(' ');
            sb.Append(FormatNumber(y - radiusy)).Append(' ').Append(FormatNumber(x +
                     radiusx)).Append(' ').Append(FormatNumber(y - ay)).Append(' ').Append(FormatNumber(x + radiusx)).Append(' ').Append(FormatNumber(y))
                .Append(baa.bgq.BRu()).Append(FormatNumber(x + radiusx)).Append(' ').Append(FormatNumber(y + ay)).Append(' ');

            sb.Append(FormatNumber(x + ax)).Append(' ').Append(FormatNumber(y + radiusy)).Append(' ').Append(FormatNumber(x)).Append(' ');
            sb.Append(FormatNumber(y + radiusy)).Append(baa.bgq.BRu()).Append(FormatNumber(x - ax)).Append(' ').Append(FormatNumber(y + radiusy))
                .Append(' ');
            sb.Append(FormatNumber(x - radiusx)).Append(' ').Append(FormatNumber(y + ay)).Append(' ').Append(FormatNumber(x - radiusx)).Append(' ');

            sb.Append(FormatNumber(y)).Append(baa.bgq.BRu()).Append(FormatNumber(x - radiusx)).Append(' ').Append(FormatNumber(y - ay)).Append(' ');
            sb.Append(FormatNumber(x - ax)).Append(' ').Append(FormatNumber(y - radiusy)).Append(' ').Append(FormatNumber(x)).Append(' ').Append(FormatNumber(y - 
                                                                                                                       radiusy))
                .Append(baa.bgq.BRu());
            if (fill)
            {
                sb.Append(baa.bgq.BRV());
            }
            else
            {
                sb.Append(baa.bgq.BRv());
            }

            currentPage.Print(sb.ToString());
        }

        /// <summary>
        /// Every number written through this helper uses the shared Util.FormatDouble formatting.
        /// </summary>
        private string FormatNumber(double d)
        {
            return RallaLix.Engine.Util.Util
                .FormatDouble(d);
        }

        public void DrawRectangle(double x, double y, double width, double height, bool
                                                                                       adjustPositionToLineWidth)
        {
            // The corner moves by half of lineWidth in both directions. Width and height are left
            // unchanged.
            if (adjustPositionToLineWidth)
            {
                x += lineWidth / 2;
                y += lineWidth / 2;
            }

            StringBuilder sb = new
                StringBuilder();
            // Writes x, y, width and height separated by ba(), followed by the closing BRW()
            // operator, with no other transform.
            sb.Append(FormatNumber(x)).Append(baa.bgq.ba());
            sb.Append(FormatNumber(y)).Append(baa.bgq.ba());
            sb.Append(FormatNumber(width)).Append(baa.bgq.ba());
            sb.Append(FormatNumber(height)).Append(baa.bgq.BRW());
            currentPage.Print(sb.ToString());
        }
    }
}

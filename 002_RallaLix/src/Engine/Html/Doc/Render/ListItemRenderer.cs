/*
 * Builds and draws the marker of a list item, which is a list-style-image, a numeral string or a
 * drawn bullet shape. Layout stores the resolved image and the numeral text in the image and index
 * fields and gives an otherwise empty item a minimum height. Render reads those fields, together
 * with list-style-type and list-style-position, and places the marker outside the box or inside
 * its first row, mirrored for right-to-left blocks. Render relies on Layout having run first for
 * the marker text and image to exist. RomanNumeral and AlphaNumeral turn an item number into text,
 * and DrawShape draws disc, circle and square markers.
 */
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render
{
    public sealed class ListItemRenderer : BlockRenderer
    {
        private const string DefaultLanguage = "en-US";
        private const string BulletImageDescription = "list bullet image";
        /// <summary>item's location in the list</summary>
        public string index;
        /// <summary>image in the list's bullet</summary>
        public RallaLix.Engine.Cache.Img.CachedImage image;
        /// <summary>
        /// Tagged-output ID of the marker image. It stays -1 until GetID first allocates one.
        /// </summary>
        protected internal int id;

        public ListItemRenderer(Element element) : base(element)
        {
            this.id = -1;
        }

        public override RStatus Layout(Renderer.ReflowPhase? phase)
        {
            // Resolves list-style-image through the document's data cache. A missing image, one
            // reported as not found, or a format exception leaves the image field as it was.
            string imageURI = element == null ? null : element.Style().GetAttributeValue(CSSName.LIST_STYLE_IMAGE, null);
            if (imageURI != null)
            {
                try
                {
                    RallaLix.Engine.Cache.Img.CachedImage image = element.GetDocument().GetDataCache().GetImage(imageURI);
                    if (image != null && !image.NotFound())
                    {
                        this.image = image;
                    }
                }
                catch (ImageFileFormatException)
                {
                }
            }
            CSSValue listStyleType = element == null ? null : element.Style().GetAttribute(CSSName.LIST_STYLE_TYPE);
            // True for the marker types that carry no number (disc, circle, square, none). Only
            // the other types get a numeral index.
            bool b = listStyleType == CSSName.DISC || listStyleType == CSSName.CIRCLE || listStyleType == CSSName.SQUARE || listStyleType == CSSName.NONE;
            if (!b)
            {
                int itemNo;
                // An explicit counter-reset value N makes this item number N-1 counted from zero,
                // so counter-reset 5 gives item number 4 and the decimal text "5". Otherwise the
                // element's position in its list is used, and the cases below treat it as
                // zero-based.
                int CSS_VALUE = element.Style().GetIntAttributeValue(CSSName.COUNTER_RESET, -1);
                if (CSS_VALUE >= 0)
                {
                    itemNo = (short)(CSS_VALUE - 1);
                }
                else
                {
                    itemNo = ((BranchElement)element).GetPositionInList();
                }
                // The numeral text is only built when no image marker was found. With an image,
                // index keeps its earlier value.
                if (this.image == null)
                {
                    if (listStyleType != null)
                    {
                        // Alphabetic numerals take the zero-based number directly (0 gives "a"),
                        // while roman and decimal add one first. So item number 2 gives "c", "iii"
                        // and "3".
                        if (listStyleType == CSSName.LOWER_ALPHA || listStyleType == CSSName.a)
                        {
                            ListItemRenderer.AlphaNumeral alphaNumeral = new ListItemRenderer.AlphaNumeral(itemNo, true);
                            index = alphaNumeral.ToString();
                        }
                        else if (listStyleType == CSSName.UPPER_ALPHA || listStyleType == CSSName.erf)
                        {
                            ListItemRenderer.AlphaNumeral alphaNumeral = new ListItemRenderer.AlphaNumeral(itemNo, false);
                            index = alphaNumeral.ToString();
                        }
                        else if (listStyleType == CSSName.LOWER_ROMAN || listStyleType == CSSName.i)
                        {
                            ListItemRenderer.RomanNumeral romanNumeral = new ListItemRenderer.RomanNumeral(itemNo + 1);
                            index = JString.ToLowerCase(romanNumeral.ToString(), RallaLix.Java.Util.Locale.ROOT);
                        }
                        else if (listStyleType == CSSName.UPPER_ROMAN || listStyleType == CSSName.I)
                        {
                            ListItemRenderer.RomanNumeral romanNumeral = new ListItemRenderer.RomanNumeral(itemNo + 1);
                            index = JString.ToUpperCase(romanNumeral.ToString(), RallaLix.Java.Util.Locale.ROOT);
                        }
                        else if (listStyleType == CSSName.DECIMAL)
                        {
                            index = (itemNo + 1).ToString();
                        }
                        else if (listStyleType == CSSName.NONE)
                        {
                            index = null;
                        }
                    }
                    else
                    {
                        index = (itemNo + 1).ToString();
                    }
                    if (index != null)
                    {
                        // The period goes on the side facing the content: "3." in left-to-right
                        // blocks and ".3" in right-to-left ones.
                        if (element.GetBlock().IsRTL())
                        {
                            index = "." + index;
                        }
                        else
                        {
                            index += ".";
                        }
                    }
                }
            }
            RStatus result = base.Layout(phase);
            // An item with no content height still needs room for its marker if it has no next
            // block child or the next one is also a list item. That room is the image height, a
            // quarter of the font size for bullet types, or the line height for numbered types.
            // SetHeight runs whenever the content height was 0, even when none of these cases
            // applied.
            if (contentHeight == 0 && GetParent() != null)
            {
                BoxRenderer nextBlockChild = GetParent().GetNextBlockChild(this);
                if (nextBlockChild == null || nextBlockChild.Style().GetDisplayType() == CSSName.LIST_ITEM)
                {
                    if (this.image != null)
                    {
                        try
                        {
                            int imageHeight = this.image.GetHeight();
                            contentHeight = JMath.Max(contentHeight, imageHeight);
                        }
                        catch (ImageFileFormatException)
                        {
                        }
                    }
                    else if (b)
                    {
                        contentHeight = JMath.Max(contentHeight, GetFontSize() / 4);
                    }
                    else
                    {
                        contentHeight = JMath.Max(contentHeight, this.Style().GetLineHeight());
                    }
                }
                SetHeight(JavaCast.ToInt((double)contentHeight));
            }
            return result;
        }

        public override RStatus Render()
        {
            TargetRenderContext context = (TargetRenderContext)GetContext();
            // Without an element or a parent element the method fails before changing the context.
            if (element == null || element.GetParent() == null)
            {
                return RStatus.FAILED;
            }
            context.RtlMode(GetElement().HasRtlContent(), false);
            string direction = (IsRTL() || element.IsRTL()) ? "rtl" : null;
            RStatus result;
            float offsetAmount;
            LayoutPoint offset;
            bool isRTL;
            CSSValue lst;
            CSSValue liss;
            bool isNone;
            // Tagged output opens two list items: one with 0 here and one with -2 after the page
            // check. The end of the method closes both, while the early return below closes only
            // the first.
            if (IsTaggedOutput(context))
            {
                CSSValue listStyleType = element.Style().GetAttribute(CSSName.LIST_STYLE_TYPE);
                bool isListStyleTypeNone = (listStyleType == CSSName.DISC || listStyleType == CSSName.CIRCLE || listStyleType == CSSName.SQUARE || listStyleType == CSSName.NONE);
                context.StartListItem(0, !isListStyleTypeNone, null, 0, GetTitle(context), contentWidth, contentHeight, null, GetLang(), direction, false);
            }
            result = base.Render();
            // Marker coordinates are relative to this container, so every return after this point
            // must call ExitContainer.
            context.EnterContainer(this.offset);
            offsetAmount = 0;
            if (rows != null && !rows.IsEmpty())
            {
                offsetAmount = rows.Get(0).pos.Y();
            }
            // Outside by-page markup, the marker is skipped when the first row would start past
            // the page. For example, with a y offset of 790, a first row at 15 and a page height
            // of 800, 790 + 15 + 1 > 800, so nothing is drawn.
            if (!context.IsByPageMarkup() && (context.GetYOffsetOnPage() + offsetAmount + 1) > context.GetPageHeight())
            {
                if (IsTaggedOutput(context))
                {
                    context.EndListItem(null, false);
                }
                context.ExitContainer();
                return RStatus.OK;
            }
            offset = context.GetOffsetOnPage();
            isRTL = element.GetBlock().IsRTL();
            lst = element.Style().GetAttribute(CSSName.LIST_STYLE_TYPE);
            liss = element.Style().GetAttribute(CSSName.LIST_STYLE_POSITION);
            // Despite its name, isNone is true for every type without a numeral (disc, circle,
            // square, none). Those types go to DrawShape, and numbered types are drawn as text.
            isNone = lst == CSSName.DISC || lst == CSSName.CIRCLE || lst == CSSName.SQUARE || lst == CSSName.NONE;
            if (IsTaggedOutput(context))
            {
                context.StartListItem(-2, !isNone, null, 0, GetTitle(context), contentWidth, contentHeight, null, GetLang(), direction, false);
            }
            if (image != null)
            {
                // An outside image taller than the font size is scaled down to that height,
                // keeping its aspect ratio. A 40x20 image with font size 16 has ratio 0.5 and is
                // drawn 32x16. It sits 6 pixels past the left border and padding, or past the
                // right edge in a right-to-left block, and is centred vertically in the line
                // height.
                if (liss != CSSName.INSIDE)
                {
                    try
                    {
                        int widthValue = image.GetWidth();
                        int heightValue = image.GetHeight();
                        float ratio = 1;
                        // A zero width keeps the ratio at 1, which avoids dividing by zero.
                        if (widthValue > 0)
                        {
                            ratio = (float)heightValue / (float)widthValue;
                        }
                        if (heightValue > element.GetFontSize())
                        {
                            heightValue = JavaCast.ToInt((double)element.GetFontSize());
                            widthValue = JavaCast.ToInt((double)(heightValue / ratio));
                        }
                        int imageX = isRTL ? JavaCast.ToInt((double)((offset.X() + GetWidth() + 6 + BorderRight() + PaddingRight()))) : JavaCast.ToInt((double)((offset.X() - 6 - BorderLeft() - PaddingLeft() - widthValue)));
                        int imageY = JavaCast.ToInt((double)((offset.Y() + ((element.GetLineHeight() - heightValue) / 2))));
                        if (image != null)
                        {
                            context.DrawImage(image, imageX, imageY, widthValue, heightValue, GetID(context), null, null, "None", null, IsTaggedOutput(context));
                        }
                    }
                    catch (ImageFileFormatException)
                    {
                    }
                }
            }
            else
            {
                int strID = -1;
                // In tagged output the text or shape marker is wrapped in its own text element
                // with a fresh ID, which EndText closes below.
                if (IsTaggedOutput(context))
                {
                    strID = context.GetNewID();
                    context.StartText(null, GetOuterWidth(), GetOuterHeight(), strID, GetLang(), direction);
                }
                if (!isNone)
                {
                    // An outside numeral takes the baseline plus the first row's offset as its y.
                    // Its x is chosen so the text's right edge stays 7 pixels plus left border and
                    // padding before the box, whatever the text's width. In right-to-left blocks
                    // it starts that far past the right edge.
                    if (index != null && liss != CSSName.INSIDE)
                    {
                        int stringY = JavaCast.ToInt((double)element.GetFontMetrics().GetBaseline(context.UsesAwt()));
                        stringY = JavaCast.ToInt((double)(stringY + offsetAmount));
                        int stringWidth = JavaCast.ToInt((double)element.GetFontMetrics().GetStringWidth(index, context.UsesAwt()));
                        int w = 7 + BorderLeft() + PaddingLeft();
                        context.SetFont(element.GetFontMetrics());
                        context.DrawString(index, isRTL ? offset.X() + GetWidth() + w : offset.X() - w - stringWidth, offset.Y() + stringY);
                    }
                }
                else if (liss != CSSName.INSIDE)
                {
                    DrawShape(context, liss, offset, 0, lst);
                }
                if (IsTaggedOutput(context))
                {
                    context.EndText(strID);
                }
            }
            // Inside markers are drawn in the first non-empty row, shifted by where that row's
            // first item starts.
            if (liss == CSSName.INSIDE)
            {
                float firstItemPos = 0;
                RowRenderer row = GetFirstNotEmptyRow();
                if (row != null)
                {
                    firstItemPos = row.GetFirstItemPos();
                }
                if (image != null)
                {
                    try
                    {
                        int widthValue = image.GetWidth();
                        int heightValue = image.GetHeight();
                        float ratio = 1;
                        if (widthValue > 0)
                        {
                            ratio = (float)heightValue / (float)widthValue;
                        }
                        if (heightValue > element.GetFontSize())
                        {
                            heightValue = JavaCast.ToInt((double)element.GetFontSize());
                            widthValue = JavaCast.ToInt((double)(heightValue / ratio));
                        }
                        // The INDENT attribute (0 when unset) shifts an inside image. In
                        // left-to-right blocks it is added to the first item's position. In
                        // right-to-left blocks the image is placed back from the right edge by 1
                        // pixel, the left border and padding, its width and the indent.
                        int itemPosition = element.Style().GetIntAttributeValue(CSSName.INDENT, 0);
                        int imageX = isRTL ? JavaCast.ToInt((double)((offset.X() + GetWidth() - 1 - BorderLeft() - PaddingLeft() - widthValue - itemPosition))) : JavaCast.ToInt((double)((offset.X() + itemPosition + firstItemPos)));
                        int imageY = JavaCast.ToInt((double)(offset.Y() + ((element.GetLineHeight() - heightValue) / 2)));
                        if (image != null)
                        {
                            context.DrawImage(image, imageX, imageY, widthValue, heightValue, GetID(context), null, null, "None", null, IsTaggedOutput(context));
                        }
                    }
                    catch (ImageFileFormatException)
                    {
                    }
                }
                else if (isNone)
                {
                    DrawShape(context, liss, offset, firstItemPos, lst);
                }
                else if (index != null)
                {
                    int stringY = JavaCast.ToInt((double)element.GetFontMetrics().GetBaseline(context.UsesAwt()));
                    stringY = JavaCast.ToInt((double)(stringY + offsetAmount));
                    // index is null for an unrecognised type, so nothing is drawn then. With list-style-type none, isNone
                    // is true, so this branch is only reached for numbered types.
                    int stringWidth = JavaCast.ToInt((double)element.GetFontMetrics().GetStringWidth(index, context.UsesAwt()));
                    int w = 7 + BorderLeft() + PaddingLeft();
                    context.SetFont(element.GetFontMetrics());
                    // Same placement as the outside numeral, except that left-to-right blocks add
                    // firstItemPos. The right-to-left position is unchanged.
                    context.DrawString(index, isRTL ? offset.X() + GetWidth() + w : offset.X() - w - stringWidth + firstItemPos, offset.Y() + stringY);
                }
            }
            // This call pairs with EnterContainer above. In tagged output the two EndListItem
            // calls close both items opened earlier.
            context.ExitContainer();
            if ((IsTaggedOutput(context)))
            {
                context.EndListItem(null, false);
                context.EndListItem(null, false);
            }
            return result;
        }

        public override int GetBaseline(Context context)
        {
            return 0;
        }

        /// <summary>
        /// Draws a disc, circle or square marker, and draws nothing for a type that maps to a
        /// negative shape. The stroke is set to 1 pixel for drawing, and the previous width is
        /// restored afterwards. Antialiasing is switched on only for the round shapes and then set
        /// back to its old hint.
        /// </summary>
        private void DrawShape(TargetRenderContext context, CSSValue position, LayoutPoint offset, float xArgument, CSSValue type)
        {
            int itemPosition = element == null ? 0 : element.Style().GetIntAttributeValue(CSSName.INDENT, 0);
            int shapeType = GetShapeType(type);
            bool isRTL = (element != null && element.GetBlock().IsRTL());
            if (shapeType >= 0)
            {
                // The shape's top is two fifths of the line height (9 without an element) plus the
                // first row's offset. Its size is a quarter of the font size.
                float fullQuad = element != null ? element.GetLineHeight() * 2 / 5 : 9;
                if (rows != null && !rows.IsEmpty())
                {
                    RowRenderer row = rows.Get(0);
                    fullQuad += row.pos.Y();
                }
                int size = JavaCast.ToInt((double)(GetFontSize() / 4));
                int x;
                // Worked example, outside and left to right: offset x 100, left border 1, padding
                // 2 and font size 16 give size 4 and x = 100 - 10 - 1 - 2 - 4 = 83. The shape
                // therefore ends 10 pixels plus border and padding before the box. Inside shapes
                // sit size plus indent in from the left edge, or the mirrored distance from the
                // right edge.
                if (isRTL)
                {
                    if (position == CSSName.INSIDE)
                    {
                        x = JavaCast.ToInt((double)(offset.X() + GetWidth() - size - itemPosition));
                    }
                    else
                    {
                        x = JavaCast.ToInt((double)(offset.X() + GetWidth() + 10 + BorderRight() + PaddingRight()));
                    }
                }
                else
                {
                    if (position == CSSName.INSIDE)
                    {
                        x = JavaCast.ToInt((double)(offset.X() + size + itemPosition));
                    }
                    else
                    {
                        x = JavaCast.ToInt((double)(offset.X() - 10 - BorderLeft() - PaddingLeft() - size));
                    }
                }

                int y = 0;
                x = JavaCast.ToInt((double)(x + xArgument));
                if (position == CSSName.INSIDE)
                {
                    // Inside shapes are moved 3 pixels further down.
                    y = y + 3;
                }
                float lw = context.GetStrokeWidth();
                context.SetStroke(new Awt.BasicStroke(1.0f));
                if (shapeType == 0)
                {
                    object oldHint = context.GetRenderingHint(Awt.RenderingHints.KEY_ANTIALIASING);
                    context.SetRenderingHint(Awt.RenderingHints.KEY_ANTIALIASING, Awt.RenderingHints.VALUE_ANTIALIAS_ON);
                    context.FillOval(x, JavaCast.ToInt((double)(offset.Y() + fullQuad + y)), size, size);
                    context.SetRenderingHint(Awt.RenderingHints.KEY_ANTIALIASING, oldHint);
                }
                else if (shapeType == 1)
                {
                    object oldHint = context.GetRenderingHint(Awt.RenderingHints.KEY_ANTIALIASING);
                    context.SetRenderingHint(Awt.RenderingHints.KEY_ANTIALIASING, Awt.RenderingHints.VALUE_ANTIALIAS_ON);
                    context.DrawOval(x, JavaCast.ToInt((double)(offset.Y() + fullQuad + y)), size, size);
                    context.SetRenderingHint(Awt.RenderingHints.KEY_ANTIALIASING, oldHint);
                }
                else
                {
                    // The square, and any shape number above 1, is a filled rectangle one pixel
                    // larger than the round shapes.
                    size++;
                    context.FillRect(x, JavaCast.ToInt((double)(offset.Y() + fullQuad + y)), size, size);
                }
                context.SetStroke(new Awt.BasicStroke(lw));
            }
        }

        /// <summary>
        /// Maps an explicit type to 0 (disc), 1 (circle) or 2 (square), and maps none or any other
        /// type to -1. With no type, the shape follows nesting depth. Walking up from the parent
        /// renderer's element through an unbroken chain of LI, OL and UL elements, each OL or UL
        /// adds one. One list gives 0, two give 1, and three or more give 2 or more, which
        /// DrawShape draws as squares.
        /// </summary>
        private int GetShapeType(CSSValue listStyleType)
        {
            int shape = -1;
            if (listStyleType != null)
            {
                if (listStyleType == CSSName.DISC)
                {
                    shape = 0;
                }
                else if (listStyleType == CSSName.CIRCLE)
                {
                    shape = 1;
                }
                else if (listStyleType == CSSName.SQUARE)
                {
                    shape = 2;
                }
                else if (listStyleType == CSSName.NONE)
                {
                }
            }
            else
            {
                for (Element e = GetParent().element; e != null; e = e.GetParent())
                {
                    HtmlTag tag = e.GetTag();
                    if (tag != HtmlConstants.LI && tag != HtmlConstants.OL && tag != HtmlConstants.UL)
                    {
                        break;
                    }
                    if (tag == HtmlConstants.UL || tag == HtmlConstants.OL)
                    {
                        shape++;
                    }
                }
            }
            return shape;
        }

        /// <summary>
        /// With mode bit 8 set, writes a marker line before the base dump. The line holds "(" first
        /// for inside markers, then "image", the numeral (outside only) or "*", "o" or "#" for
        /// disc, circle and square, and "(" last for outside markers. Other modes return the base
        /// dump unchanged.
        /// </summary>
        public override StringBuilder Dump(int mode, int indent)
        {
            CSSValue liss = element == null ? null : element.Style().GetAttribute(CSSName.LIST_STYLE_POSITION);
            CSSValue lst = element == null ? null : element.Style().GetAttribute(CSSName.LIST_STYLE_TYPE);
            bool isNone = lst == CSSName.DISC || lst == CSSName.CIRCLE || lst == CSSName.SQUARE || lst == CSSName.NONE;
            if ((mode & 8) != 0)
            {
                StringBuilder buff = new StringBuilder(GetIndent(indent).ToString());
                if (liss == CSSName.INSIDE)
                {
                    buff.Append('(');
                }
                if (image != null)
                {
                    buff.Append("image");
                }
                else if (!isNone)
                {
                    if (index != null && liss != CSSName.INSIDE)
                    {
                        buff.Append(index);
                    }
                }
                else
                {
                    int shapeType = GetShapeType(lst);
                    if (shapeType == 0)
                    {
                        buff.Append('*');
                    }
                    else if (shapeType == 1)
                    {
                        buff.Append('o');
                    }
                    else if (shapeType > 1)
                    {
                        buff.Append('#');
                    }
                }
                if (liss == CSSName.OUTSIDE)
                {
                    buff.Append('(');
                }
                buff.Append('\n');
                buff.Append(base.Dump(mode, indent));
                return buff;
            }
            return base.Dump(mode, indent);
        }

        protected internal override bool IsListItem()
        {
            return true;
        }
        /// <summary>
        /// Inside an artifact this returns -1 without allocating. Otherwise it allocates one ID
        /// from the context on the first call and returns that same ID on later calls.
        /// </summary>
        public int GetID(Context context)
        {
            if (context.InArtifact())
            {
                return -1;
            }
            if (this.id < 0)
            {
                this.id = context.GetNewID();
            }
            return this.id;
        }

        /// <summary>
        /// Converts a number to lowercase roman numerals by greedy subtraction over the value
        /// table, largest first. 1994 takes m, cm, xc and iv, giving "mcmxciv". Values outside 1 to
        /// 3999 come back as plain decimal digits, and callers change the case.
        /// </summary>
        public sealed class RomanNumeral
        {
            internal readonly int Arabic;

            public RomanNumeral(int arabic)
            {
                this.Arabic = arabic;
            }

            public override string ToString()
            {
                if (this.Arabic < 1 || this.Arabic > 3999)
                {
                    return JString.ValueOf(this.Arabic);
                }
                StringBuilder sb = new StringBuilder();
                int num = this.Arabic;
                for (int i = 0; i < Values.Length; i++)
                {
                    while (num >= Values[i])
                    {
                        sb.Append(Numerals[i]);
                        num -= Values[i];
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// Values and Numerals are parallel arrays. They must stay in the same order, largest
            /// value first, for the greedy loop to work.
            /// </summary>
            internal static int[] Values = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };

            internal static string[] Numerals = new string[] { "m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i" };
        }
        /// <summary>
        /// Turns a zero-based number into letters. 0 to 25 give "a" to "z", 26 gives "aa", 701
        /// gives "zz" and 702 gives "aaa". Numbers below 0 or above 17576 fall back to the decimal
        /// digits of the number plus one, which matches decimal list numbering. Letters are built
        /// in lowercase and uppercased with the root locale when Lower is false.
        /// </summary>
        public sealed class AlphaNumeral
        {
            internal readonly int Arabic;

            internal readonly bool Lower;

            internal const int AlphabetSize = 26;

            public AlphaNumeral(int arabic, bool lower)
            {
                this.Arabic = arabic;
                this.Lower = lower;
            }

            public override string ToString()
            {
                if (this.Arabic < 0 || this.Arabic > 17576)
                {
                    return JString.ValueOf(this.Arabic + 1);
                }
                string StringBuilded = "";
                if (this.Arabic < 26)
                {
                    StringBuilded += (char)(97 + this.Arabic);
                }
                else if (this.Arabic < 702)
                {
                    // Two letters: 27 gives 27 % 26 = 1 and 27 / 26 - 1 = 0, so "ab".
                    int num = this.Arabic % 26;
                    int num2 = this.Arabic / 26 - 1;
                    StringBuilded += (char)(97 + num2);
                    StringBuilded += (char)(97 + num);
                }
                else
                {
                    // Three letters: 702 gives a last letter of 702 % 26 = 0, a middle of (702 /
                    // 26 - 1) % 26 = 0 and a first of (702 - 26) / 676 - 1 = 0, so "aaa".
                    int num = this.Arabic % 26;
                    int num3 = this.Arabic / 26 - 1;
                    int num4 = num3 % 26;
                    int num5 = (this.Arabic - 26) / 676 - 1;
                    StringBuilded += (char)(97 + num5);
                    StringBuilded += (char)(97 + num4);
                    StringBuilded += (char)(97 + num);
                }
                if (!this.Lower)
                {
                    StringBuilded = JString.ToUpperCase(StringBuilded, RallaLix.Java.Util.Locale.ROOT);
                }
                return StringBuilded;
            }
        }
    }
}

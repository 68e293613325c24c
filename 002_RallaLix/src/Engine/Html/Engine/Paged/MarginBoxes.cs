/*
 * Paints the CSS page-margin boxes of one page by laying out each box's text as a tiny temporary
 * document, using the document's own engine. Paint asks PlaceBoxes for geometry. The corner, row
 * and column helpers call Create to resolve each box's style and text, measure the boxes through
 * LayoutBox, and split the space with Share and Position. Render then lays each placed box out at
 * its final size, and Paint draws the result translated into the page margin. All layout goes
 * through RenderIsolated, which briefly swaps the shared body's children and style and then
 * restores them. Results are memoized in two string-keyed caches that live as long as the
 * instance.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Engine;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Paged
{
    /// <summary>
    /// Paints CSS margin boxes (@top-left, @top-center, @top-right, @bottom-left, @bottom-center,
    /// @bottom-right, @left-top, ..., @right-bottom) into the page margin area, using the
    /// standard corner-box sizing.
    /// </summary>
    /// <remarks>
    /// <para>Each box's content is laid out as an independent block of text on an otherwise empty
    /// document body and rendered through the document's own engine. Supported declarations are
    /// <c>content</c>, <c>text-align</c>, <c>vertical-align</c> (top/middle/bottom) and the inherited
    /// text properties. The <c>counter()</c>/<c>counters()</c> values with the <c>page</c> or
    /// <c>pages</c> counter and string concatenation are supported.</para>
    /// </remarks>
    public sealed class MarginBoxes
    {
        /// <summary>
        /// Geometry of one box in page coordinates (origin at the page's top-left corner); Create
        /// fills style and text, and Position fills the rest.
        /// </summary>
        public sealed class Placed
        {
            public float x;
            public float y;
            public float width;
            public float height;
            public string textAlign;
            public string verticalAlign;
            public Map<string, CssValue> style;
            public string text;
        }

        /// <summary>
        /// The order of names is positional: index 0 is the first box, index 1 the middle one and
        /// index 2 the last, as PlaceRow and PlaceColumn read them.
        /// </summary>
        private static readonly string[] TopBoxes = new string[] { "top-left", "top-center", "top-right" };

        private static readonly string[] BottomBoxes = new string[] { "bottom-left", "bottom-center", "bottom-right" };

        private static readonly string[] LeftBoxes = new string[] { "left-top", "left-middle", "left-bottom" };

        private static readonly string[] RightBoxes = new string[] { "right-top", "right-middle", "right-bottom" };

        /// <summary>
        /// A pair of zero sizes standing for an absent box in Share; it is only read, never
        /// written, so one shared array serves all calls.
        /// </summary>
        private static readonly float[] NoSize = new float[2];

        private readonly HtmlEngine engine;

        private readonly Document document;

        private readonly Element body;

        /// <summary>
        /// Keyed on the full generated style plus the text; null render results are stored too, and
        /// because Render checks ContainsKey, a failed layout is not retried.
        /// </summary>
        private readonly Map<string, RenderedDocument> renderCache;

        /// <summary>
        /// Holds [max, min] pairs under keys prefixed "M" (width measurement) or "H" (height
        /// measurement, including the width); the cached arrays are returned directly to callers.
        /// </summary>
        private readonly Map<string, float[]> sizeCache;

        /// <summary>
        /// Appended after any existing body style, so these later declarations override it;
        /// removing the body's margin, border, padding and background keeps measured boxes from
        /// being offset or decorated.
        /// </summary>
        private const string ResetStyle = "margin:0;border:0 none;padding:0;background:none;" + "font-family:inherit;font-size:inherit;font-weight:inherit;font-style:inherit;" + "font-variant:inherit;line-height:inherit;color:inherit;letter-spacing:inherit;" + "word-spacing:inherit;text-transform:inherit;text-indent:inherit;white-space:inherit;" + "direction:inherit;";

        /// <summary>Creates a margin box painter bound to the document's own rendering engine.</summary>
        public MarginBoxes(HtmlEngine engine, Document doc)
        {
            renderCache = new HashMap<string, RenderedDocument>();
            sizeCache = new HashMap<string, float[]>();
            this.engine = engine;
            document = doc;
            // A document without a body leaves this null, and Paint then does nothing.
            body = doc.GetBody();
        }

        /// <summary>Paints the page's margin boxes onto <paramref name="g"/>.</summary>
        public void Paint(Graphics2D g, PageRules.Context context, PageSize box, int page, int pages, TargetRenderContext tagger)
        {
            if (body == null || context.marginBoxes.IsEmpty())
            {
                return;
            }

            Java.Util.List<MarginBoxes.Placed> flow = PlaceBoxes(context, box, page, pages);
            foreach (Placed place in flow)
            {
                // Boxes under one pixel in either direction are skipped; for example, a zero top
                // margin gives the whole top row a height of 0.
                if (place.width < 1 || place.height < 1)
                {
                    continue;
                }
                // too small
                RenderedDocument content = Render(place);
                // Render gives null when the engine produced no document for this box.
                if (content == null)
                {
                    continue;
                }
                if (tagger != null)
                {
                    // Each box is wrapped as a pagination artifact for tagged output; the matching
                    // EndArtifact sits in the finally block, so the pair stays balanced even if
                    // painting throws.
                    tagger.StartArtifact(null, place.width, place.height, null, "PAGINATION");
                }
                // The transform is saved so the translation for this box does not carry over to
                // the next box or back to the caller.
                AffineTransform originalTransform = g.GetTransform();
                try
                {
                    g.Translate(place.x, place.y);
                    // The paint area uses the larger of the slot height and the rendered height,
                    // so content taller than its slot is still given room.
                    content.Paint(g, new Rectangle2D.Float(0, 0, place.width, JMath.Max(place.height, content.GetHeight())), false);
                }
                finally
                {
                    g.SetTransform(originalTransform);
                    if (tagger != null)
                    {
                        tagger.EndArtifact();
                    }
                }
            }
        }

        // Lays out the placed margin boxes for the page

        private Java.Util.List<MarginBoxes.Placed> PlaceBoxes(PageRules.Context context, PageSize size, int page, int pages)
        {
            Java.Util.List<MarginBoxes.Placed> placed = new ArrayList<MarginBoxes.Placed>();
            // The four margins come from the same PageSize, so each box lies in the margin area
            // between the page edge and the content area.
            float width = size.GetWidth();
            float height = size.GetHeight();
            float top = size.GetMarginTop();
            float right = size.GetMarginRight();
            float bottom = size.GetMarginBottom();
            float left = size.GetMarginLeft();
            // corners
            this.PlaceCorner(placed, context, "top-left-corner", 0f, 0f, left, top, "right", page, pages);
            // Right-hand corners start at width - right. The default text alignment points toward
            // the page content: right for left corners, left for right corners.
            this.PlaceCorner(placed, context, "top-right-corner", width - right, 0f, right, top, "left", page, pages);
            this.PlaceCorner(placed, context, "bottom-left-corner", 0f, height - bottom, left, bottom, "right", page, pages);
            this.PlaceCorner(placed, context, "bottom-right-corner", width - right, height - bottom, right, bottom, "left", page, pages);
            // Rows span the page width minus both side margins, and columns span the height minus
            // the top and bottom margins, so they fit between the corners. The boxes are added
            // corners first, then rows, then columns, and Paint draws them in that order.
            this.PlaceRow(placed, context, TopBoxes, left, 0f, width - left - right, top, page, pages);
            this.PlaceRow(placed, context, BottomBoxes, left, height - bottom, width - left - right, bottom, page, pages);
            PlaceColumn(placed, context, LeftBoxes, 0f, top, left, height - top - bottom, page, pages);
            PlaceColumn(placed, context, RightBoxes, width - right, top, right, height - top - bottom, page, pages);
            return placed;
        }

        private void PlaceCorner(Java.Util.List<MarginBoxes.Placed> boxes, PageRules.Context context, string name, float x, float y, float width, float height, string textAlign, int page, int pages)
        {
            MarginBoxes.Placed box = Create(context, name, page, pages);
            if (box == null)
            {
                return;
            }
            Position(box, x, y, width, height, textAlign, "middle");
            // default - vertical middle
            boxes.Add(box);
        }

        // Each box gets at least the minimum of its content, the boxes of each line or column
        // share the available space in proportion to their content if they overflow, and the
        // middle box is centered

        private void PlaceRow(Java.Util.List<MarginBoxes.Placed> boxes, PageRules.Context context, string[] names, float x, float y, float width, float height, int page, int pages)
        {
            MarginBoxes.Placed first = Create(context, names[0], page, pages);
            MarginBoxes.Placed middle = Create(context, names[1], page, pages);
            MarginBoxes.Placed last = Create(context, names[2], page, pages);
            // With a middle box, the sides are treated as one box twice the size of the larger
            // side so the middle can stay centered. Example: middle [200,50], first [80,40], last
            // [120,30] and width 400 give sides [240,80]; Share returns 50 + 270*150/310 ≈ 180.6
            // for the middle, and each side gets about 109.7.
            if (middle != null)
            {
                float[] middleSize = this.MeasureWidth(middle, height);
                float[] firstSize = first != null ? this.MeasureWidth(first, height) : NoSize;
                float[] lastSize = last != null ? this.MeasureWidth(last, height) : NoSize;
                float[] sides = new float[] { 2 * JMath.Max(firstSize[0], lastSize[0]), 2 * JMath.Max(firstSize[1], lastSize[1]) };
                float middleWidth = Share(middleSize, sides, width)[0];
                // Both sides get the same width whatever their own content, which keeps the middle
                // box centered.
                float sideWidth = (width - middleWidth) / 2;
                Position(middle, x + sideWidth, y, middleWidth, height, "center", "middle");
                boxes.Add(middle);
                if (first != null)
                {
                    Position(first, x, y, sideWidth, height, "left", "middle");
                    boxes.Add(first);
                }
                if (last != null)
                {
                    Position(last, x + width - sideWidth, y, sideWidth, height, "right", "middle");
                    boxes.Add(last);
                }
                return;
            }
            // Without a middle box, the first and last boxes share the width directly, and a
            // missing one counts as NoSize. Example: first [300,100] alone in 400 gives it all 400
            // and the missing last box 0.
            float[] shared = Share(first != null ? this.MeasureWidth(first, height) : NoSize, last != null ? this.MeasureWidth(last, height) : NoSize, width);
            if (first != null)
            {
                Position(first, x, y, shared[0], height, "left", "middle");
                boxes.Add(first);
            }
            if (last != null)
            {
                // The last box is anchored to the row's right edge, so it ends exactly at x +
                // width.
                Position(last, x + width - shared[1], y, shared[1], height, "right", "middle");
                boxes.Add(last);
            }
        }

        private void PlaceColumn(Java.Util.List<MarginBoxes.Placed> boxes, PageRules.Context context, string[] names, float x, float y, float width, float height, int page, int pages)
        {
            MarginBoxes.Placed first = Create(context, names[0], page, pages);
            MarginBoxes.Placed middle = Create(context, names[1], page, pages);
            MarginBoxes.Placed last = Create(context, names[2], page, pages);
            // Same scheme as PlaceRow along the vertical axis. Heights are measured at the
            // column's fixed width, and MeasureHeight gives equal max and min, so Share sees no
            // flexible range.
            if (middle != null)
            {
                float[] middleSize = MeasureHeight(middle, width);
                float[] firstSize = first != null ? MeasureHeight(first, width) : NoSize;
                float[] lastSize = last != null ? MeasureHeight(last, width) : NoSize;
                float[] sides = new float[] { 2 * JMath.Max(firstSize[0], lastSize[0]), 2 * JMath.Max(firstSize[1], lastSize[1]) };
                float middleHeight = Share(middleSize, sides, height)[0];
                float sideHeight = (height - middleHeight) / 2;
                Position(middle, x, y + sideHeight, width, middleHeight, "center", "middle");
                boxes.Add(middle);
                if (first != null)
                {
                    // In columns the first box aligns to the top and the last to the bottom; text
                    // stays centered horizontally unless the style says otherwise.
                    Position(first, x, y, width, sideHeight, "center", "top");
                    boxes.Add(first);
                }
                if (last != null)
                {
                    Position(last, x, y + height - sideHeight, width, sideHeight, "center", "bottom");
                    boxes.Add(last);
                }
                return;
            }
            float[] shared = Share(first != null ? MeasureHeight(first, width) : NoSize, last != null ? MeasureHeight(last, width) : NoSize, height);
            if (first != null)
            {
                Position(first, x, y, width, shared[0], "center", "top");
                boxes.Add(first);
            }
            if (last != null)
            {
                Position(last, x, y + height - shared[1], width, shared[1], "center", "bottom");
                boxes.Add(last);
            }
        }

        /// <summary>Shares <c>space</c> between two boxes from their [max-content, min-content] sizes.</summary>
        public static float[] Share(float[] a, float[] b, float space)
        {
            // Both arrays are [max-content, min-content]. sumA is the total ideal size and sumB
            // the total minimum, and each branch below returns sizes for a and b in that order.
            float sumA = a[0] + b[0];
            float sumB = a[1] + b[1];
            if (sumA <= 0)
            {
                // No ideal content at all (for instance both NoSize) splits the space evenly.
                return new float[] { space / 2, space / 2 };
            }
            if (sumA <= space)
            {
                // extra space, grow in proportion
                return new float[] { space * a[0] / sumA, space * b[0] / sumA };
            }
            if (sumB < space)
            {
                // wider than min, but not the full ideal size - go between
                float dr = (a[0] - a[1]) + (b[0] - b[1]);
                float f = space - sumB;
                if (!(dr <= 0))
                {
                    return new float[] { a[1] + f * (a[0] - a[1]) / dr, b[1] + f * (b[0] - b[1]) / dr };
                }
                // Neither box can grow (max equals min), so each gets its minimum and the rest of
                // the space is left unused.
                return new float[] { a[1], b[1] };
            }
            // Even the minimums do not fit: sizes are scaled in proportion to the minimums so that
            // they sum to exactly space.
            if (!(sumB <= 0))
            {
                return new float[] { space * a[1] / sumB, space * b[1] / sumB };
            }
            return new float[] { space / 2, space / 2 };
        }

        /// <summary>
        /// Explicit text-align and vertical-align declarations in the box's style win over the
        /// defaults passed in by the caller.
        /// </summary>
        private static void Position(Placed box, float x, float y, float width, float height, string textAlign, string verticalAlign)
        {
            box.x = x;
            box.y = y;
            box.width = width;
            box.height = height;
            CssValue align = box.style.Get("text-align");
            // The declared text-align text is used as written, without checking it against known
            // keywords.
            box.textAlign = align != null ? align.CssText() : textAlign;
            CssValue vertical = box.style.Get("vertical-align");
            string value = vertical != null ? JString.ToLowerCase(vertical.CssText(), Locale.ENGLISH) : verticalAlign;
            // Only top, bottom and middle are accepted after lower-casing; any other
            // vertical-align value falls back to the caller's default.
            box.verticalAlign = JString.Equals(value, "top") || JString.Equals(value, "bottom") || JString.Equals(value, "middle") ? value : verticalAlign;
        }

        /// <summary>
        /// Returns null when the page has no rule for this box name or its content yields nothing.
        /// An absent box then takes no space in Share.
        /// </summary>
        private static MarginBoxes.Placed Create(PageRules.Context context, string name, int page, int pages)
        {
            Map<string, CssValue> style = context.marginBoxes.Get(name);
            if (style == null)
            {
                return null;
            }
            string text = Content(style.Get("content"), page, pages);
            if (text == null)
            {
                return null;
            }
            // no generated box
            return new Placed { style = style, text = text };
        }

        /// <summary>The strings produced by a CSS <c>content</c> value: strings, <c>counter()</c>, <c>counters()</c> and keywords. <code>null</code> if there is nothing to display.</summary>
        public static string Content(CssValue v, int page, int pages)
        {
            if (v == null)
            {
                return null;
            }
            // no declaration
            Java.Util.List<CssValue> items = v is CssValue.ValueList ? ((CssValue.ValueList)v).items : Collections.SingletonList(v);
            StringBuilder s = new StringBuilder();
            bool produced = false;
            foreach (CssValue item in items)
            {
                if (item is CssValue.Str)
                {
                    s.Append(((CssValue.Str)item).value);
                    produced = true;
                }
                else if (item is CssValue.Function)
                {
                    CssValue.Function f = (CssValue.Function)item;
                    string fn = JString.ToLowerCase(f.name, Locale.ENGLISH);
                    if ((JString.Equals(fn, "counter") || JString.Equals(fn, "counters")) && !f.args.IsEmpty())
                    {
                        string counter = JString.Trim(f.args.Get(0).CssText());
                        // Any counter other than page or pages resolves to 0, which FormatCounter
                        // prints as "0" whatever the style.
                        int value = JString.Equals(counter, "page") ? page : JString.Equals(counter, "pages") ? pages : 0;
                        string style = "decimal";
                        // The style is taken from the last keyword among the remaining arguments;
                        // decimal is used when there is none.
                        for (int i = 1; i < f.args.Size(); i++)
                        {
                            CssValue arg = f.args.Get(i);
                            if (arg is CssValue.Keyword)
                            {
                                style = ((CssValue.Keyword)arg).Lower();
                            }
                        }
                        s.Append(FormatCounter(value, style));
                        produced = true;
                    }
                }
                else if (item is CssValue.Keyword)
                {
                    string kw = ((CssValue.Keyword)item).Lower();
                    // none or normal anywhere in the list cancels the whole box, and any text
                    // already gathered is discarded.
                    if (JString.Equals(kw, "none") || JString.Equals(kw, "normal"))
                    {
                        return null;
                    }
                }
            }
            return produced ? s.ToString() : null;
        }

        private static string FormatCounter(int value, string style)
        {
            // Decimal style and values of zero or below are printed as plain digits.
            if (JString.Equals(style, "decimal") || value <= 0)
            {
                return JString.ValueOf(value);
            }
            if (JString.Equals(style, "none"))
            {
                return "";
            }
            string s = ListMarker.Text(style, value);
            if (s == null || JString.Length(s) == 0)
            {
                return JString.ValueOf(value);
            }
            // A trailing period in the marker text is removed, so the counter prints without a
            // list-marker suffix.
            return JString.EndsWith(s, ".") ? JString.Substring(s, 0, JString.Length(s) - 1) : s;
        }

        private float[] MeasureWidth(Placed box, float height)
        {
            // The key leaves out the height and the properties StyleKey skips, so boxes that
            // differ only in alignment share one measurement.
            string k = "M" + StyleKey(box) + "\u0000" + box.text;
            float[] size = sizeCache.Get(k);
            if (size == null)
            {
                // {max-content, min-content}
                size = new float[] { LayoutWidth(box, 100000f), LayoutWidth(box, 1f) };
                sizeCache.Put(k, size);
            }
            return size;
        }

        private float[] MeasureHeight(Placed box, float width)
        {
            // Height depends on the width the text wraps at, so the width is part of this key.
            string k = "H" + JString.ValueOf(width) + "\u0000" + StyleKey(box) + "\u0000" + box.text;
            float[] size = sizeCache.Get(k);
            if (size == null)
            {
                string key = "S" + JString.ValueOf(width) + "px;" + StyleKey(box);
                Box found = LayoutBox(key, box.text, width);
                float h = found == null ? 0 : found.MarginHeight();
                // Both entries hold the same height, so in Share the box has no room between its
                // minimum and ideal sizes.
                size = new float[] { h, h };
                sizeCache.Put(k, size);
            }
            return size;
        }

        private float LayoutWidth(Placed box, float width)
        {
            Box found = LayoutBox(StyleKey(box), box.text, width);
            // The div's margin width is used, and 0 when its box is not found in the layout.
            return found != null ? found.MarginWidth() : 0;
        }

        private Box LayoutBox(string style, string text, float width)
        {
            Element element = CreateElement(style, text);
            RenderedDocument r = this.RenderIsolated(element, width, 100f);
            // The element is laid out as the body's only child, then its box is found by element
            // identity in the resulting tree.
            return r == null ? null : FindBox(r.GetRootBox(), element, 0);
        }

        private static Box FindBox(Box box, Element element, int depth)
        {
            // A depth-first search that gives up below 64 levels and returns the first box whose
            // element matches.
            if (box == null || depth > 64)
            {
                return null;
            }
            // defensive check
            if (box.element == element)
            {
                return box;
            }
            foreach (Box child in box.GetChildren())
            {
                Box r = FindBox(child, element, depth + 1);
                if (r != null)
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// The result serves both as a cache key and as the inline style of the generated element,
        /// with declarations in the map's iteration order.
        /// </summary>
        private static string StyleKey(Placed box)
        {
            StringBuilder s = new StringBuilder();
            foreach (var entry in box.style.EntrySet())
            {
                string key = entry.GetKey();
                // content, the alignment properties and the sizing, margin, padding and border
                // declarations are left out, so they never reach the generated element; alignment
                // and size are written separately by Render.
                if (JString.Equals(key, "content") || JString.Equals(key, "vertical-align") || JString.Equals(key, "text-align") || JString.Equals(key, "width") || JString.Equals(key, "height") || JString.Equals(key, "margin") || JString.Equals(key, "padding") || JString.Equals(key, "border"))
                {
                    continue;
                }
                s.Append(key).Append(':').Append(entry.GetValue().CssText()).Append(';');
            }
            return s.ToString();
        }

        private RenderedDocument Render(Placed box)
        {
            string p = StyleKey(box);
            // Top or bottom alignment pins the absolutely positioned div to that edge; middle adds
            // no offset.
            string p2 = JString.Equals(box.verticalAlign, "top") ? "top:0;" : JString.Equals(box.verticalAlign, "bottom") ? "bottom:0;" : "";
            // The width is fixed to the slot and max-height caps the height. text-align comes
            // before the StyleKey declarations, which never include text-align.
            string baseStyle = "position:absolute;" + p2 + "left:0;width:" + JString.ValueOf(box.width) + "px;max-height:" + JString.ValueOf(box.height) + "px;text-align:" + box.textAlign + ";" + p;
            // The NUL character separates the style from the text so the two parts of the key
            // cannot run together.
            string key = baseStyle + "\u0000" + box.text;
            if (renderCache.ContainsKey(key))
            {
                return renderCache.Get(key);
            }
            RenderedDocument r = this.RenderIsolated(CreateElement(baseStyle, box.text), box.width, box.height);
            renderCache.Put(key, r);
            return r;
        }

        private static Element CreateElement(string style, string text)
        {
            // The text goes in as a text node inside an inline-block span, and the outer div
            // carries the style whose box is measured and painted.
            Element b = new Element("div");
            b.SetAttribute("style", style);
            Element inner = new Element("span");
            inner.SetAttribute("style", "display:inline-block");
            inner.AppendChild(new TextNode(text));
            b.AppendChild(inner);
            return b;
        }

        private RenderedDocument RenderIsolated(Element content, float width, float height)
        {
            // The current children are copied before the body is cleared, so they can be put back
            // in their original order.
            Java.Util.List<Node> children = new ArrayList<Node>(body.GetChildNodes());
            string previousStyle = body.GetAttribute("style");
            try
            {
                // When the body already has a style, a ";" keeps the two declaration lists apart,
                // and ResetStyle comes last so it overrides the earlier declarations.
                body.SetAttribute("style", (previousStyle == null ? "" : previousStyle + ";") + ResetStyle);
                body.RemoveAllChildren();
                body.AppendChild(content);
                // The whole document is rendered with the body temporarily holding only this
                // content, so its normal content is not part of this layout.
                return engine.Render(document, width, height);
            }
            finally
            {
                // The finally block restores the body exactly, even if rendering throws: it
                // removes the style attribute if there was none before, or puts the old value
                // back, and then restores the original children.
                if (previousStyle == null)
                {
                    body.RemoveAttribute("style");
                }
                else
                {
                    body.SetAttribute("style", previousStyle);
                }
                body.RemoveAllChildren();
                body.AppendChildren(children);
            }
        }
    }
}

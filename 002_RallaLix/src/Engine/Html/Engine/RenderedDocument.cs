/*
 * Wraps a laid-out box tree together with its source document and layout context, and answers
 * questions about the rendering. It reports the natural page size, the canvas and page background,
 * painting to a Graphics2D or image, hit testing, link and element lookup, per-element geometry
 * and style, and a text dump. Most queries walk the box tree recursively from the root box and
 * stop past depth 200. Element-to-box lookups go through an identity map that is built on first
 * use. ReleaseAbove prunes subtrees lying above a y position, and ForgetBox keeps that map, the
 * painter and the per-box resume index in step with the pruning.
 */
using RallaLix.Awt;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Engine.Html.Engine.Pd4ml;

namespace RallaLix.Engine.Html.Engine;

public class RenderedDocument
{
    private readonly Document document;
    private readonly BlockBox rootBox;
    private readonly LayoutContext context;
    private readonly Painter painter;
    private readonly float viewportWidth;
    private readonly float viewportHeight;
    /// <summary>
    /// Filled on the first GetPd4mlExtensions call and reused afterwards.
    /// </summary>
    private Pd4mlExtensions? extensions;
    /// <summary>
    /// Stays null until BoxIndex first builds it; while it is null, ForgetBox skips index upkeep.
    /// </summary>
    private Map<Element, List<Box>>? boxIndex;
    /// <summary>
    /// For each box, holds the child index where ReleaseAbove resumes its scan; a missing entry
    /// means start at 0. Identity keys compare boxes by reference.
    /// </summary>
    private readonly Map<Box, int?> releaseStart = new IdentityHashMap<Box, int?>();

    public RenderedDocument(Document document, BlockBox root, LayoutContext ctx, float viewportWidth, float viewportHeight)
    {
        this.document = document;
        rootBox = root;
        context = ctx;
        painter = new Painter(ctx);
        this.viewportWidth = viewportWidth;
        this.viewportHeight = viewportHeight;
    }

    public virtual Document GetDocument()             => document;
    public virtual BlockBox GetRootBox()             => rootBox;
    public virtual Painter GetPainter()             => painter;
    public virtual string GetTitle()             => document.GetTitle();

    /// <summary>
    /// Because ??= is used, a null result from Collect is not cached and is recomputed on the next
    /// call.
    /// </summary>
    public virtual Pd4mlExtensions GetPd4mlExtensions() => extensions ??= Pd4mlExtensions.Collect(document);

    /// <summary>
    /// Takes the largest of three values. Example: viewport 800, root border width 780 plus 20 of
    /// margin gives 800, content reaching x 950 gives 950, so the width is 950.
    /// </summary>
    public virtual float GetWidth()
        => JMath.Max(JMath.Max(viewportWidth, rootBox.BorderWidth() + rootBox.margin.Horizontal()), ContentWidth());

    public virtual float GetViewportWidth() => viewportWidth;
    /// <summary>
    /// Unlike the width, this does not take the viewport height into account.
    /// </summary>
    public virtual float GetHeight() => JMath.Max(ContentHeight(), rootBox.BorderHeight() + rootBox.margin.Vertical());

    // ---- natural-size measurement ------------------------------------------

    private float ContentHeight()
        => ContentHeight(rootBox, 0);

    /// <summary>
    /// Returns the furthest y reached by the box, its line boxes and its descendants. Children
    /// whose style passes the Is_ check are left out together with their subtrees, while children
    /// without a style are always measured.
    /// </summary>
    private static float ContentHeight(Box box, int depth)
    {
        // TransformedBottom returns negative infinity when no transform applies, so the
        // transformed extent only wins when it reaches further.
        float m = JMath.Max(box.MarginTop() + box.MarginHeight(), TransformedBottom(box));
        // Past depth 200, or on a box for which ClipsOverflow is true, only the box's own extent
        // counts and its descendants are not visited.
        if (depth > 200 || ClipsOverflow(box))
            return m;
        List<Box> chs = box.GetChildren();
        for (int i = 0; i < chs.Size(); i++)
        {
            Box c = chs.Get(i);
            if (c.style == null || !c.style.Is_(baa.bgq.aaP(), baa.bgq.aap()))
                m = JMath.Max(m, ContentHeight(c, depth + 1));
        }
        // Line boxes are kept apart from the children list, so their bottoms are checked
        // separately.
        if (box is BlockBox bb)
            for (int i = 0; i < bb.lines.Size(); i++)
                m = JMath.Max(m, bb.lines.Get(i).Bottom());
        return m;
    }

    /// <summary>
    /// Maps the border rect through the box's transform and takes the max y of the resulting
    /// bounds. Example: a transform doubling y about the origin maps a rect spanning y 10 to 60 to
    /// a max y of 120.
    /// </summary>
    private static float TransformedBottom(Box box)
    {
        ComputedStyle? cs = box.style;
        if (cs == null) return float.NegativeInfinity;
        AffineTransform? t = Painter.TransformOf(box, cs);
        if (t == null) return float.NegativeInfinity;
        return (float)((RectangularShape)t.CreateTransformedShape(box.BorderRect()).GetBounds2D()).GetMaxY();
    }

    /// <summary>
    /// Same as TransformedBottom but takes the max x.
    /// </summary>
    private static float TransformedRight(Box box)
    {
        ComputedStyle? cs = box.style;
        if (cs == null) return float.NegativeInfinity;
        AffineTransform? t = Painter.TransformOf(box, cs);
        if (t == null) return float.NegativeInfinity;
        return (float)((RectangularShape)t.CreateTransformedShape(box.BorderRect()).GetBounds2D()).GetMaxX();
    }

    /// <summary>
    /// True when either of the two style checks fails, so descendants are measured only when both
    /// IsAny checks pass; a box without a style never clips.
    /// </summary>
    private static bool ClipsOverflow(Box box)
    {
        ComputedStyle? cs = box.style;
        if (cs == null) return false;
        return !cs.IsAny(baa.bgq.aaQ(), baa.bgq.aaq()) || !cs.IsAny(baa.bgq.aaR(), baa.bgq.aaq());
    }

    private float ContentWidth() => ContentWidth(rootBox, 0);

    /// <summary>
    /// Mirrors ContentHeight on the horizontal axis; a line box contributes its x plus its width.
    /// </summary>
    private static float ContentWidth(Box box, int depth)
    {
        float m = JMath.Max(box.MarginLeft() + box.MarginWidth(), TransformedRight(box));
        if (depth > 200 || ClipsOverflow(box))
            return m;
        List<Box> chs = box.GetChildren();
        for (int i = 0; i < chs.Size(); i++)
        {
            Box c = chs.Get(i);
            if (c.style == null || !c.style.Is_(baa.bgq.aaP(), baa.bgq.aap()))
                m = JMath.Max(m, ContentWidth(c, depth + 1));
        }
        if (box is BlockBox bb)
            for (int i = 0; i < bb.lines.Size(); i++)
                m = JMath.Max(m, bb.lines.Get(i).x + bb.lines.Get(i).width);
        return m;
    }

    // ---- canvas colour ------------------------------------------------------

    public virtual Color GetCanvasColor()
    {
        // The root element's colour is tried before the body's. A colour with zero alpha counts as
        // absent. Example: a transparent root and a red body give red, and if neither has a
        // visible colour the result is white.
        Element? root = document.GetDocumentElement();
        Element? body = document.GetBody();
        Color? c = ColorOf(root);
        if (c != null && c.GetAlpha() > 0) return c;
        c = ColorOf(body);
        if (c != null && c.GetAlpha() > 0) return c;
        return Color.WHITE;
    }

    /// <summary>
    /// Same fallback as GetCanvasColor but with the order reversed, body first and then root.
    /// </summary>
    public virtual Color GetPageBackgroundColor()
    {
        Element? body = document.GetBody();
        Color? c = ColorOf(body);
        if (c != null && c.GetAlpha() > 0) return c;
        Element? root = document.GetDocumentElement();
        c = ColorOf(root);
        if (c != null && c.GetAlpha() > 0) return c;
        return Color.WHITE;
    }

    /// <summary>
    /// When the body has a visible colour but no layers, this returns null without consulting the
    /// root. The root's layers are used only when the body has neither layers nor a visible colour.
    /// </summary>
    public virtual ComputedStyle? GetPageBackgroundLayers()
    {
        Box? bodyBox = document.GetBody() == null ? null : FindBoxFor(rootBox, document.GetBody()!, 0);
        if (bodyBox != null && bodyBox.style != null)
        {
            Color? c = bodyBox.style.Color(baa.bgq.aar());
            bool hasLayers = BackgroundPainter.HasLayers(bodyBox.style);
            if (hasLayers || (c != null && c.GetAlpha() > 0))
                return hasLayers ? bodyBox.style : null;
        }
        Box? docBox = document.GetDocumentElement() == null ? null : FindBoxFor(rootBox, document.GetDocumentElement()!, 0);
        if (docBox != null && BackgroundPainter.HasLayers(docBox.style))
            return docBox.style;
        return null;
    }

    /// <summary>
    /// Uses the first box found for the element. Returns null when the element, its box or the
    /// box's style is missing, and Color itself may also return null.
    /// </summary>
    private Color? ColorOf(Element? e)
    {
        if (e == null) return null;
        Box? b = FindBoxFor(rootBox, e, 0);
        if (b == null || b.style == null) return null;
        return b.style.Color(baa.bgq.aar());
    }

    /// <summary>
    /// Depth-first pre-order search comparing elements by reference. It returns the first matching
    /// box, so any later boxes of the same element are ignored, and it gives null for boxes deeper
    /// than 200 levels.
    /// </summary>
    private static Box? FindBoxFor(Box box, Element e, int depth)
    {
        if (depth > 200) return null;
        if (box.element == e) return box;
        List<Box> chs = box.GetChildren();
        for (int i = 0; i < chs.Size(); i++)
        {
            Box? r = FindBoxFor(chs.Get(i), e, depth + 1);
            if (r != null) return r;
        }
        return null;
    }

    // ---- painting -----------------------------------------------------------

    public virtual void Paint(Graphics2D g) => Paint(g, null);
    public virtual void Paint(Graphics2D g, Rectangle2D? clip) => Paint(g, clip, paintCanvas: true);
    /// <summary>
    /// With paintCanvas, the canvas colour is filled over the clip, or over the whole rounded
    /// document size, before the tree is painted. Without it, no fill happens and the root and body
    /// boxes are passed to the painter's overload instead.
    /// </summary>
    public virtual void Paint(Graphics2D g, Rectangle2D? clip, bool paintCanvas)
    {
        if (paintCanvas)
        {
            Color bg = GetCanvasColor();
            if (bg.GetAlpha() > 0)
            {
                g.SetColor(bg);
                if (clip != null) g.Fill(clip);
                else g.FillRect(0, 0, JMath.Round(GetWidth()), JMath.Round(GetHeight()));
            }
            painter.Paint(g, rootBox, clip);
        }
        else
        {
            painter.Paint(g, rootBox, clip, CanvasBoxes());
        }
    }

    /// <summary>
    /// Builds an identity-based set holding at most two boxes: the first box found for the document
    /// element and the first found for the body.
    /// </summary>
    private Set<Box> CanvasBoxes()
    {
        Set<Box> set = Collections.NewSetFromMap(new IdentityHashMap<Box, bool?>(2));
        Box? docBox = FindBoxFor(rootBox, document.GetDocumentElement()!, 0);
        if (docBox != null) set.Add(docBox);
        Box? bodyBox = FindBoxFor(rootBox, document.GetBody()!, 0);
        if (bodyBox != null) set.Add(bodyBox);
        return set;
    }

    // ---- image export ------------------------------------------------------

    public virtual BufferedImage ToImage()
        => ToImage(JMath.Round(GetWidth()), JMath.Round(GetHeight()), 1f);

    /// <summary>
    /// The image measures width times scale by height times scale pixels, with at least 1 in each
    /// direction. Painting still uses the unscaled clip because the graphics are scaled. Example:
    /// 800 by 600 at scale 1.5 gives a 1200 by 900 image clipped to 0,0,800,600.
    /// </summary>
    public virtual BufferedImage ToImage(int width, int height, float scale)
    {
        int w = JMath.Max(1, JMath.Round(width * scale));
        int h = JMath.Max(1, JMath.Round(height * scale));
        // The product is computed as a long so that oversized areas are caught. Example: 50000 by
        // 50000 is 2.5e9, which exceeds int.MaxValue and throws.
        long pixels = (long)w * h;
        if (pixels > int.MaxValue)
            throw new IllegalArgumentException(baa.bgq.aaS() + w + baa.bgq.BQ() + h + baa.bgq.eo() + pixels + baa.bgq.aas() + int.MaxValue + baa.bgq.aaT());
        BufferedImage image = new BufferedImage(w, h, BufferedImage.TYPE_INT_ARGB);
        Graphics2D g2 = image.CreateGraphics();
        try
        {
            // Scaling is applied before painting so that document coordinates land on image
            // pixels.
            if (scale != 1f) g2.Scale(scale, scale);
            Paint(g2, new Rectangle2D.Float(0, 0, width, height));
        }
        finally
        {
            // Dispose runs in finally, so the graphics are released even when painting throws.
            g2.Dispose();
        }
        return image;
    }

    // ---- hit testing / links -----------------------------------------------

    public virtual Box? HitTest(float x, float y) => HitTestBox(rootBox, x, y, 0);

    /// <summary>
    /// Children are tried last to first, so among overlapping siblings the later one wins. After
    /// that, text fragments of the box's own lines are tested with inclusive edges, and finally the
    /// border rect. Boxes without an element are never returned from the rect test.
    /// </summary>
    private static Box? HitTestBox(Box box, float x, float y, int depth)
    {
        if (depth > 200) return null;
        List<Box> chs = box.GetChildren();
        for (int i = chs.Size() - 1; i >= 0; i--)
        {
            Box? r = HitTestBox(chs.Get(i), x, y, depth + 1);
            if (r != null) return r;
        }
        if (box is BlockBox blockBox)
        {
            for (int i = 0; i < blockBox.lines.Size(); i++)
            {
                LineBox line = blockBox.lines.Get(i);
                for (int j = 0; j < line.fragments.Size(); j++)
                {
                    InlineFragment f = line.fragments.Get(j);
                    if (f.text != null && x >= f.x && x <= f.x + f.width && y >= f.y && y <= f.y + f.height)
                        return f.box;
                }
            }
        }
        Rectangle2D rect = box.BorderRect();
        if (box.element != null && rect.Contains(x, y)) return box;
        return null;
    }

    /// <summary>
    /// Climbs from the hit box through its parents to the first element that passes the Is_ check
    /// and has the attribute, then resolves that attribute's value through the layout context.
    /// </summary>
    public virtual string? LinkAt(float x, float y)
    {
        for (Box? box = HitTest(x, y); box != null; box = box.parent)
        {
            if (box.element != null && box.element.Is_(baa.bgq.Ut()) && box.element.HasAttribute(baa.bgq.jr()))
                return context.ResolveUri(box.element.GetAttribute(baa.bgq.jr()));
        }
        return null;
    }

    /// <summary>
    /// Returns the nearest element on the path from the hit box up to the root.
    /// </summary>
    public virtual Element? ElementAt(float x, float y)
    {
        for (Box? box = HitTest(x, y); box != null; box = box.parent)
            if (box.element != null) return box.element;
        return null;
    }

    // ---- element geometry ----------------------------------------------------

    public virtual List<Rectangle2D.Float> BoxesOf(Element e)
    {
        // Gives one border rect per indexed box, in tree order, or an empty list when the element
        // has no boxes.
        List<Box> boxes = BoxIndex().Get(e);
        List<Rectangle2D.Float> out1 = new ArrayList<Rectangle2D.Float>(boxes == null ? 0 : boxes.Size());
        if (boxes != null)
            for (int i = 0; i < boxes.Size(); i++)
                out1.Add(boxes.Get(i).BorderRect());
        return out1;
    }

    /// <summary>
    /// An inline box contributes one rect per line on which it has fragments; when it has none, or
    /// for other boxes, the border rect is used.
    /// </summary>
    public virtual List<Rectangle2D.Float> ClientRectsOf(Element e)
    {
        List<Box> boxes = BoxIndex().Get(e);
        List<Rectangle2D.Float> out1 = new ArrayList<Rectangle2D.Float>(boxes == null ? 0 : boxes.Size());
        if (boxes == null) return out1;
        for (int i = 0; i < boxes.Size(); i++)
        {
            Box b = boxes.Get(i);
            if (b is InlineBox ib)
            {
                List<Rectangle2D.Float> frs = FragmentRectsOf(ib);
                if (!frs.IsEmpty())
                {
                    out1.AddAll(frs);
                    continue;
                }
            }
            out1.Add(b.BorderRect());
        }
        return out1;
    }

    /// <summary>
    /// Finds the nearest BlockBox ancestor, then on each of its lines unites the fragments that
    /// belong to ib directly or through their ancestors list. Example: fragments (10,0,20,16) and
    /// (40,0,30,16) on one line merge into (10,0,60,16).
    /// </summary>
    private static List<Rectangle2D.Float> FragmentRectsOf(InlineBox ib)
    {
        List<Rectangle2D.Float> out1 = new ArrayList<Rectangle2D.Float>();
        Box? blockBox = ib.parent;
        while (blockBox != null && !(blockBox is BlockBox)) blockBox = blockBox.parent;
        if (blockBox == null) return out1;
        foreach (LineBox line in ((BlockBox)blockBox).lines)
        {
            Rectangle2D.Float? acc = null;
            for (int i = 0; i < line.fragments.Size(); i++)
            {
                InlineFragment f = line.fragments.Get(i);
                if (f.box == ib || (f.ancestors != null && f.ancestors.Contains(ib)))
                {
                    Rectangle2D.Float r = new Rectangle2D.Float(f.x, f.y, f.width, f.height);
                    if (acc == null) acc = r;
                    else acc.Add(r);
                }
            }
            if (acc != null) out1.Add(acc);
        }
        return out1;
    }

    /// <summary>
    /// Built once; after that, only ForgetBox keeps it in step with the tree.
    /// </summary>
    private Map<Element, List<Box>> BoxIndex()
    {
        if (boxIndex == null)
        {
            Map<Element, List<Box>> m = new IdentityHashMap<Element, List<Box>>();
            IndexBoxes(rootBox, m, 0);
            boxIndex = m;
        }
        return boxIndex;
    }

    /// <summary>
    /// Pre-order traversal keeps each element's list in tree order, which is why ContentRectOf and
    /// StyleOf take entry 0. Boxes deeper than 200 levels are not indexed.
    /// </summary>
    private static void IndexBoxes(Box box, Map<Element, List<Box>> m, int depth)
    {
        if (depth > 200) return;
        if (box.element != null)
        {
            List<Box>? list = m.Get(box.element);
            if (list == null) m.Put(box.element, list = new ArrayList<Box>(1));
            list.Add(box);
        }
        List<Box> chs = box.GetChildren();
        for (int i = 0; i < chs.Size(); i++)
            IndexBoxes(chs.Get(i), m, depth + 1);
    }

    // ---- releasing boxes above a position ----------------------------------

    public virtual void ReleaseAbove(float y) => ReleaseAbove(rootBox, y, 0);

    /// <summary>
    /// Resumes at the saved index and releases each non-empty child whose e[3] is below y. It stops
    /// at the first kept child that is empty or whose e[1] is at least y. Other kept children are
    /// recursed into, except BlockBoxes of kinds other than BLOCK, LIST_ITEM, FLEX or GRID.
    /// Example: with child e[3] values 50, 90 and 150 and y at 100, the first two are released and
    /// index 2 is saved.
    /// </summary>
    private void ReleaseAbove(Box box, float y, int depth)
    {
        if (depth > 200) return;
        List<Box> chs = box.GetChildren();
        int start = releaseStart.Get(box) is int v ? v : 0;

        int firstKeep = -1;
        for (; start < chs.Size(); start++)
        {
            Box c = chs.Get(start);
            float[] e = painter.ExtentOf(c);
            // An extent whose minimum exceeds its maximum on either axis is treated as empty and
            // is never released.
            bool empty = e[0] > e[2] || e[1] > e[3];
            if (!empty && e[3] < y)
                ReleaseSubtree(c);
            else
            {
                if (firstKeep < 0) firstKeep = start;
                if (empty || e[1] >= y) break;
                if (!(c is BlockBox bb && bb.kind != BlockBox.Kind.BLOCK && bb.kind != BlockBox.Kind.LIST_ITEM && bb.kind != BlockBox.Kind.FLEX && bb.kind != BlockBox.Kind.GRID))
                    ReleaseAbove(c, y, depth + 1);
            }
        }
        // When no child is kept, start equals the child count, so later calls skip all of this
        // box's children.
        releaseStart.Put(box, firstKeep < 0 ? start : firstKeep);
    }

    /// <summary>
    /// Keeps the box itself but empties its children and line boxes; a leaf with no lines is left
    /// untouched. Descendants are forgotten before the list is cleared so the painter and index
    /// drop them too.
    /// </summary>
    private void ReleaseSubtree(Box box)
    {
        if (box.GetChildren().IsEmpty() && (!(box is BlockBox bbx) || bbx.lines.IsEmpty()))
            return;
        List<Box> chs = box.GetChildren();
        for (int i = 0; i < chs.Size(); i++)
            ForgetBox(chs.Get(i));
        chs.Clear();
        if (box is BlockBox b)
        {
            b.lines.Clear();
            if (b.legend != null) ForgetBox(b.legend);
        }
        releaseStart.Remove(box);
    }

    /// <summary>
    /// Recursive without a depth limit. It removes the box from the painter, the resume map and the
    /// index, and deletes an element's key once its list empties, so BoxesOf then returns an empty
    /// list.
    /// </summary>
    private void ForgetBox(Box box)
    {
        painter.Forget(box);
        releaseStart.Remove(box);
        if (boxIndex != null && box.element != null)
        {
            List<Box>? l = boxIndex.Get(box.element);
            if (l != null)
            {
                l.Remove(box);
                if (l.IsEmpty()) boxIndex.Remove(box.element);
            }
        }
        List<Box> chs = box.GetChildren();
        for (int i = 0; i < chs.Size(); i++)
            ForgetBox(chs.Get(i));
        if (box is BlockBox b2 && b2.legend != null) ForgetBox(b2.legend);
    }

    /// <summary>
    /// Uses the first box of the element in tree order and returns null when there is none.
    /// </summary>
    public virtual Rectangle2D.Float? ContentRectOf(Element e)
    {
        List<Box>? l = BoxIndex().Get(e);
        if (l != null && !l.IsEmpty()) return l.Get(0).ContentRect();
        return null;
    }

    public virtual ComputedStyle? StyleOf(Element e)
    {
        List<Box>? l = BoxIndex().Get(e);
        Box? b = l == null || l.IsEmpty() ? null : l.Get(0);
        return b != null ? b.style : null;
    }

    // ---- diagnostics -------------------------------------------------------

    public virtual string DumpBoxTree()
    {
        StringBuilder sb = new StringBuilder();
        DumpBox(rootBox, 0, sb);
        return sb.ToString();
    }

    /// <summary>
    /// Writes one indented line per box with its type name, tag, text (cut to 30 characters after
    /// replacement) and geometry. The English locale keeps the number format independent of the
    /// system. A block's line boxes are printed one level deeper, before its children.
    /// </summary>
    private static void DumpBox(Box box, int indent, StringBuilder sb)
    {
        for (int i = 0; i < indent; i++) sb.Append(baa.bgq.Zo());
        sb.Append(JClass.GetSimpleName(JObject.GetType(box)));
        if (box.element != null) sb.Append(' ').Append('<').Append(box.element.GetTagName()).Append('>');
        if (box is TextBox tb)
        {
            string t = JString.Replace(tb.text, baa.bgq.BY(), baa.bgq.hU());
            sb.Append(baa.bgq.aat()).Append(t.Length > 30 ? t.Substring(0, 30) + baa.bgq.eP() : t).Append('\'');
        }
        sb.Append(JString.Format(Locale.ENGLISH, baa.bgq.aaU(), box.x, box.y, box.width, box.height));
        sb.Append('\n');
        if (box is BlockBox bb)
        {
            for (int i = 0; i < bb.lines.Size(); i++)
            {
                for (int j = 0; j < indent + 1; j++) sb.Append(baa.bgq.Zo());
                sb.Append(bb.lines.Get(i)).Append('\n');
            }
        }
        List<Box> chs = box.GetChildren();
        for (int i = 0; i < chs.Size(); i++)
            DumpBox(chs.Get(i), indent + 1, sb);
    }
}

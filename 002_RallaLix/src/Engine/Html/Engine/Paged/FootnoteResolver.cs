namespace RallaLix.Engine.Html.Engine.Paged;

using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

using pc_Document = Dom.Document;
using pc_Element = Dom.Element;
using pc_HtmlEngine = HtmlEngine;
using pc_Node = Dom.Node;
using pc_NodeVisitor = Dom.NodeVisitor;
using pc_Pd4mlExtensions = Pd4ml.Pd4mlExtensions;
using pc_TextNode = Dom.TextNode;

/// <summary>
/// Assigns footnotes to pages. A page takes the next notes in order while their reference anchors lie
/// on the page above the cutoff, the growing note band stays within a third of the page content height,
/// and the body above each anchor still fits beside the band. Notes anchored before the page top are
/// taken as they are; an empty band always takes its first note so pagination progresses.
/// Note bodies are measured by rendering them alone in the document body.
/// </summary>
public class FootnoteResolver
{
    private static class Strings
    {
        public const string EMPTY = "";
        public const string SEMICOLON = ";";
    }

    /// <summary>The attribute and declarations set while a note renders alone.</summary>
    private static class StyleAttributes
    {
        /// <summary>Never filled: the members read from here are hidden strings.</summary>
        private static string[] slots;

        public const string STYLE = "style";
        internal static string STYLE_ => slots[0];
        public const string WIDTH = "width";
        internal static string NEUTRAL_BODY_WIDTH_SUFFIX => slots[1];
    }

    /// <summary>The page number and page count placeholders.</summary>
    private static class KnownVariables
    {
        /// <summary>Never filled: the members read from here are hidden strings.</summary>
        private static string[] slots;

        internal static string PAGE_NUMBER_KEY => slots[0];
        internal static string PAGE_COUNT_KEY => slots[1];
    }

    /// <summary>
    /// Notes are consumed strictly in list order through cursor, so the list must be in reference
    /// order for the anchor checks to stop at the right place.
    /// </summary>
    private readonly RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note> noteList;

    private readonly float[] refBoxTop;

    private readonly float[] refLayoutTop;

    private readonly pc_Element caption;

    private readonly pc_HtmlEngine htmlEngine;

    private readonly pc_Document document;

    private readonly pc_Element body;

    /// <summary>
    /// Heights are cached per note regardless of contentWidth, so a later call with a different
    /// width reuses the first measured height.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note, float?> noteHeights = new RallaLix.Java.Util.HashMap<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note, float?>(4);

    private float? cachedCaptionHeight;

    /// <summary>
    /// Shared by ForPage and DrainOverflow; every call resumes where the previous one stopped, and
    /// notes are never revisited.
    /// </summary>
    private int cursor = 0;

    public FootnoteResolver(RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note> notes, pc_Element captionElement, RenderedDocument bodyRendering, pc_HtmlEngine engine, pc_Document doc)
    {
        noteList = notes;
        caption = captionElement;
        htmlEngine = engine;
        document = doc;
        body = doc.GetBody();
        refBoxTop = new float[notes.Size()];
        refLayoutTop = new float[notes.Size()];
        for (int id = 0; id < notes.Size(); id++)
        {
            pc_Element refEl = notes.Get(id).refElement;
            var refBoxes = bodyRendering.BoxesOf(refEl);
            // The first box is used, so a reference split across lines is placed by its first
            // fragment.
            refBoxTop[id] = refBoxes.IsEmpty() ? float.MaxValue : refBoxes.Get(0).y;
            refLayoutTop[id] = LayoutTopOf(refEl, bodyRendering);
        }
    }

    /// <summary>Layout top of the note's anchor: closest ancestor's box top, else MaxValue.</summary>
    private static float LayoutTopOf(pc_Element el, RenderedDocument br)
    {
        var p = el.GetParent();
        // The walk stops after 50 ancestors and then treats the anchor as unplaced.
        for (int g = 0; p != null && g < 50; p = p.GetParent(), g++)
        {
            if (p is Element)
            {
                var bs = br.BoxesOf((pc_Element)p);
                if (!bs.IsEmpty())
                    return bs.Get(0).y;
            }
        }
        return float.MaxValue;
    }

    /// <param name="pageTop">top (px, document coordinates) of the page being laid out</param>
    /// <param name="maxContentHeight">full page content height, px</param>
    /// <param name="contentWidth">page content width, px</param>
    public virtual FootnoteResolver.Result ForPage(float pageTop, float maxContentHeight, float contentWidth)
    {
        return ForPage(pageTop, pageTop + maxContentHeight, maxContentHeight, contentWidth);
    }

    /// <param name="pageTop">top (px, document coordinates) of the page being laid out</param>
    /// <param name="refCutoff">absolute document-coordinate cutoff; notes anchored at or below it stay
    /// for a later page</param>
    /// <param name="maxContentHeight">full page content height, px</param>
    /// <param name="contentWidth">page content width, px</param>
    public virtual FootnoteResolver.Result ForPage(float pageTop, float refCutoff, float maxContentHeight,
            float contentWidth)
    {
        var selected = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note>(0);
        float bandH = 0f;
        float budget = maxContentHeight;
        // the note band may use at most a third of the page content height
        float noteCap = maxContentHeight / 3f;
        while (cursor < noteList.Size())
        {
            RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note note = noteList.Get(cursor);
            // the lower of the reference box top and its ancestor's layout top decides
            float anchor = JMath.Max(refBoxTop[cursor], refLayoutTop[cursor]);
            // The half-pixel tolerance keeps an anchor sitting exactly on the page top from
            // counting as a carried-over note.
            if (anchor < pageTop - 0.5f)
            {
                // anchored before this page's top: taken without counting its height
                selected.Add(note);
                cursor++;
                continue;
            }
            // The budget shrinks as notes are added, so each later anchor must sit higher on the
            // page for the body above it to still fit beside the band.
            float budgetH = RallaLix.Java.Lang.JMath.Min(pageTop + budget, refCutoff) ;
            if (anchor >= budgetH - 0.01f)
                break; // anchor lies past the remaining budget; the note waits for a later page
            float nH = HeightOf(note, contentWidth);
            // The caption is counted once, with the first note of the band; bandH therefore
            // already includes it.
            float inlineH = bandH <= 0f ? CaptionHeight(contentWidth) : 0f;
            float candBand = bandH + nH + inlineH;
            float afterBudget = maxContentHeight - candBand;
            // This re-checks the anchor against the budget as it would be after adding this note,
            // because the note's own height pushes the body limit up.
            float notBudgetH = JMath.Min(pageTop + afterBudget, refCutoff);
            bool anchorIsFiller = anchor >= notBudgetH - 0.01f;
            bool bandOverflow = candBand > noteCap + 0.01f;
            // The non-short-circuit | has no side effects here; either condition alone rejects the
            // note.
            if (anchorIsFiller | bandOverflow)
            {
                // An empty band takes its first note even when it is too tall or displaces its
                // anchor, so pagination always advances.
                if (!selected.IsEmpty())
                    break;
            }
            selected.Add(note);
            bandH = candBand;
            budget = afterBudget;
            cursor++;
        }
        return new FootnoteResolver.Result(selected, bandH);
    }

    public virtual bool HasRemaining()
    {
        return cursor < noteList.Size();
    }

    /// <summary>Takes the remaining notes for an overflow page, within a third of the page content height; always takes at least one.</summary>
    public virtual FootnoteResolver.Result DrainOverflow(float maxContentHeight, float contentWidth)
    {
        var selected = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note>(0);
        float bandH = 0f;
        float noteBandCap = maxContentHeight / 3f;
        while (cursor < noteList.Size())
        {
            RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note note = noteList.Get(cursor);
            float nH = HeightOf(note, contentWidth);
            float inlineH = selected.IsEmpty() ? CaptionHeight(contentWidth) : 0f;
            float candBand = bandH + nH + inlineH;
            // The two-thirds of the page left for body text does not apply on an overflow page,
            // but the third-of-page cap still does; the full-height check only matters if that cap
            // is ever raised.
            if (candBand > noteBandCap + 0.01f || candBand > maxContentHeight + 0.01f)
            {
                if (!selected.IsEmpty())
                    break;
            }
            selected.Add(note);
            bandH = candBand;
            cursor++;
        }
        return new FootnoteResolver.Result(selected, bandH);
    }

    /// <summary>Rendered height of a note body at the page content width.</summary>
    public virtual float HeightOf(RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note note, float contentWidth)
    {
        float? cached = noteHeights.Get(note);
        if (cached.HasValue)
        {
            return (float)cached.Value;
        }
        // Template variables are given empty page values here, so the measured height is that of
        // the note without page numbers.
        float h = Render(note.element, Strings.EMPTY, Strings.EMPTY, contentWidth).GetHeight();
        noteHeights.Put(note, h);
        return h;
    }

    /// <summary>Rendered height of the footnote-decl caption block (0 without one).</summary>
    public virtual float CaptionHeight(float contentWidth)
    {
        if (caption == null)
        {
            return 0f;
        }
        if (cachedCaptionHeight.HasValue)
        {
            return (float)cachedCaptionHeight.Value;
        }
        var doc = Render(caption, Strings.EMPTY, Strings.EMPTY, contentWidth);
        cachedCaptionHeight = doc.GetHeight();
        return (float)cachedCaptionHeight.Value;
    }

    public virtual pc_Element GetCaptionElement()
    {
        return caption;
    }

    /// <summary>
    /// Renders an element as a lone child of the body (throwaway cascade target so relative CSS
    /// resolves against the real body), applies page/total template variables, then restores the
    /// element and its DOM position.
    /// </summary>
    public virtual RenderedDocument Render(pc_Element e, string page, string total, float width)
    {
        var parent = e.GetParent();
        // The child list is copied before the element is moved, so idx still refers to the
        // original position.
        var siblings = parent == null ? null : new RallaLix.Java.Util.ArrayList<pc_Node>(parent.GetChildNodes());
        int idx = siblings == null ? -1 : siblings.IndexOf(e);
        // The body's children are saved before they are removed, so the document can be rebuilt
        // afterwards.
        var bodyChildren = new RallaLix.Java.Util.ArrayList<pc_Node>(body.GetChildNodes());
        string savedStyle = e.GetAttribute(StyleAttributes.STYLE);
        RallaLix.Java.Util.Map<pc_TextNode, string> texts = new RallaLix.Java.Util.IdentityHashMap<pc_TextNode, string>();
        RallaLix.Java.Util.Map<pc_Element, RallaLix.Java.Util.Map<string, string>> attrs = new RallaLix.Java.Util.IdentityHashMap<pc_Element, RallaLix.Java.Util.Map<string, string>>();
        // The snapshot is taken before any style or template change, so Restore can undo the text
        // and attribute edits made by TemplateVariables.Apply.
        Snapshot(e, texts, attrs);
        string bodyStyle = body.GetAttribute(StyleAttributes.STYLE);
        try
        {
            body.SetAttribute(StyleAttributes.STYLE, NeutralBodyStyle(bodyStyle));
            e.SetAttribute(StyleAttributes.STYLE, StyleAttributes.STYLE_ + (savedStyle == null ? Strings.EMPTY : savedStyle));
            var vars = new RallaLix.Java.Util.HashMap<string, string>(2);
            vars.Put(KnownVariables.PAGE_NUMBER_KEY, page);
            vars.Put(KnownVariables.PAGE_COUNT_KEY, total);
            TemplateVariables.Apply(e, vars, false);
            body.RemoveAllChildren();
            body.AppendChild(e);
            // The height argument is clamped to at least 1 so a zero width still gives a valid
            // render size.
            return htmlEngine.Render(document, width, JMath.Max(1f, width));
        }
        finally
        {
            // A body that had no style attribute gets it removed again rather than left with an
            // empty value.
            if (bodyStyle == null)
            {
                body.RemoveAttribute(StyleAttributes.STYLE);
            }
            else
            {
                body.SetAttribute(StyleAttributes.STYLE, bodyStyle);
            }
            body.RemoveAllChildren();
            // If e was itself a direct body child it is dropped from the saved list, so it is not
            // appended twice; the parent insertion below puts it back at its old index.
            bodyChildren.Remove(e);
            body.AppendChildren(bodyChildren);
            if (parent != null && idx >= 0)
            {
                // The index is clamped because the parent may now have fewer children than when
                // idx was taken, for example when the parent is the body and e was removed from
                // the saved list.
                parent.InsertChild(JMath.Min(idx, parent.GetChildCount()), e);
            }
            if (savedStyle == null)
            {
                e.RemoveAttribute(StyleAttributes.STYLE);
            }
            else
            {
                e.SetAttribute(StyleAttributes.STYLE, savedStyle);
            }
            // Restore runs last so it overwrites any attributes changed on e or its descendants
            // during the render, including the style that was set back just above.
            Restore(texts, attrs);
        }
    }

    /// <summary>Body style used while rendering a footnote: the body's own inline style, then the neutral body width declaration.</summary>
    public static string NeutralBodyStyle(string bodyStyle)
    {
        // A preceding body style is closed with a semicolon so the appended width declaration
        // parses as a separate declaration.
        return (bodyStyle == null ? Strings.EMPTY : bodyStyle + Strings.SEMICOLON) + StyleAttributes.WIDTH + StyleAttributes.NEUTRAL_BODY_WIDTH_SUFFIX;
    }

    private static void Snapshot(pc_Node root, RallaLix.Java.Util.Map<pc_TextNode, string> texts, RallaLix.Java.Util.Map<pc_Element, RallaLix.Java.Util.Map<string, string>> attrs)
    {
        root.Traverse(new FootnoteResolver.Anon_NodeVisitor_1(texts, attrs));
    }

    private static void Restore(RallaLix.Java.Util.Map<pc_TextNode, string> texts, RallaLix.Java.Util.Map<pc_Element, RallaLix.Java.Util.Map<string, string>> attrs)
    {
        foreach (var te in texts.EntrySet())
        {
            te.GetKey().SetData(te.GetValue());
        }
        foreach (var ae in attrs.EntrySet())
        {
            pc_Element el = ae.GetKey();
            RallaLix.Java.Util.Map<string, string> orig = ae.GetValue();
            // The names are copied before any removal so the attribute map is not changed while it
            // is being iterated.
            var curNames = new RallaLix.Java.Util.ArrayList<string>(el.GetAttributes().KeySet());
            for (int i = 0; i < curNames.Size(); i++)
            {
                string name = curNames.Get(i);
                if (!orig.ContainsKey(name))
                {
                    el.RemoveAttribute(name);
                }
            }
            // Original values are written back after the extra attributes are removed, so values
            // that were changed are restored as well.
            foreach (var oe in orig.EntrySet())
            {
                el.SetAttribute(oe.GetKey(), oe.GetValue());
            }
        }
    }

    /// <summary>Per-page resolution result of a footnotes band.</summary>
    public class Result
    {
        /// <summary>notes in document/id order</summary>
        internal readonly RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note> notes;

        /// <summary>total footnote-zone height at the content width</summary>
        internal readonly float height;

        public Result(RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note> notes, float height)
        {
            this.notes = notes;
            this.height = height;
        }

        public virtual RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note> GetNotes()
        {
            return this.notes;
        }

        public virtual float GetHeight()
        {
            return height;
        }
    }

    public sealed class Anon_NodeVisitor_1 : pc_NodeVisitor
    {
        public Anon_NodeVisitor_1(RallaLix.Java.Util.Map<pc_TextNode, string> texts, RallaLix.Java.Util.Map<pc_Element, RallaLix.Java.Util.Map<string, string>> attrs)
        {
            this.texts = texts;
            this.attrs = attrs;
        }

        public readonly RallaLix.Java.Util.Map<pc_TextNode, string> texts;

        public readonly RallaLix.Java.Util.Map<pc_Element, RallaLix.Java.Util.Map<string, string>> attrs;

        public void Head(pc_Node node)
        {
            if (node is Dom.TextNode)
            {
                // Text is recorded by node identity, so equal text in different nodes is kept
                // apart.
                pc_TextNode t = (pc_TextNode)(object)node;
                this.texts.Put(t, t.GetData());
                return;
            }
            if (node is Dom.Element)
            {
                pc_Element el = (pc_Element)(object)node;
                // The attribute map is copied, because the live map changes during rendering.
                RallaLix.Java.Util.Map<string, string> ca = new RallaLix.Java.Util.HashMap<string, string>(el.GetAttributes());
                this.attrs.Put(el, ca);
            }
        }

        public void Tail(pc_Node node)
        {
        }
    }
}

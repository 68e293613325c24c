/*
 * Paints a laid-out box tree onto a Graphics2D. The painting can be limited to a vertical band
 * (paintClip), and it can also emit document structure through a TargetRenderContext. Paint sets
 * the per-pass state and calls PaintBox. PaintBox culls by cached extents, opens a structure tag,
 * applies opacity, transform and overflow clip, and paints shadows, backgrounds, borders and
 * replaced content. It then descends through PaintContents into layered children, inline lines and
 * text fragments. Stacking-context boxes gather positioned descendants in positionedQueue and
 * paint them last, sorted by z-index. Extents and child layers stay cached by box identity until
 * the root changes or Forget is called.
 */
namespace RallaLix.Engine.Html.Engine.Paint
{
/// <summary>
/// Fields such as paintClip, suppressedBackgrounds, positionedQueue and deferredItems are rewritten
/// during a pass and read by the recursive helpers, so calls on one instance must not overlap. The
/// configuration setters (resolvers, tagger, forms flag, text suppression, suppressed border) are
/// read during painting, so they apply to the next pass.
/// </summary>
public class Painter {
    /// <summary>
    /// Supplies images, fonts, the text measurer and the class-rule resolver. It also supplies the
    /// useBrowserAccurateBevelColors flag, which is passed to every BorderPainter.Paint call in
    /// this class.
    /// </summary>
    private readonly RallaLix.Engine.Html.Engine.Layout.LayoutContext context;
    /// <summary>
    /// Created in the constructor with two callbacks: one resolves URIs through the layout context
    /// and one draws SVG images through RenderSvg. It is shared by the whole-box, band, per-cell
    /// row and inline background painting.
    /// </summary>
    private readonly BackgroundPainter backgroundPainter;
    /// <summary>
    /// The band being painted in the current pass, or null to paint everything. Most code uses only
    /// its y range (ClipToBand, IsBandVisible, column rules, line and glyph culling), while
    /// IntersectsClip also tests x. It stays set after Paint returns.
    /// </summary>
    private RallaLix.Awt.Rectangle2D paintClip;
    private const float FullOpacity = 1f;
    private const float ImageClipSlack = 100000f;
    /// <summary>
    /// Boxes whose own background is skipped in this pass; their shadows, borders and outline are
    /// still painted. It is set from the Paint argument and reset to null in Paint's finally block.
    /// </summary>
    private RallaLix.Java.Util.Set<RallaLix.Engine.Html.Engine.Layout.Box> suppressedBackgrounds;
    /// <summary>
    /// The single box whose border is skipped, in both the full and the sliced paths of PaintBox.
    /// It persists across passes until SetSuppressBorderFor changes it.
    /// </summary>
    private RallaLix.Engine.Html.Engine.Layout.Box suppressedBorderBox;
    /// <summary>
    /// Maps each box, by reference, to {minX, minY, maxX, maxY} covering the box and all its
    /// descendants. An empty extent is stored as {MaxValue, MaxValue, MinValue, MinValue}, so a min
    /// greater than its max marks it.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<RallaLix.Engine.Html.Engine.Layout.Box, float[]> extentCache;
    /// <summary>
    /// Maps each box to its four child lists in the order inFlow, floats, positioned, negative, as
    /// built by ChildLayers.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<RallaLix.Engine.Html.Engine.Layout.Box, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>[]> layerCache;
    /// <summary>
    /// Root of the last Paint call; painting a different root clears all three caches.
    /// </summary>
    private RallaLix.Engine.Html.Engine.Layout.Box cachedRoot;
    /// <summary>
    /// When set, fragments with an ancestor element matching baa.bgq.aIN() have their text replaced
    /// by the page it returns, and CanMerge refuses to merge them.
    /// </summary>
    private RallaLix.Engine.Html.Engine.Paged.TocResolver tocResolver;
    /// <summary>
    /// When set, fragments with an ancestor matching baa.bgq.aiI() have their text replaced by
    /// TextFor whenever it returns non-null.
    /// </summary>
    private RallaLix.Engine.Html.Engine.Paged.PageNumberResolver pageNumberResolver;
    /// <summary>
    /// A non-null value turns on structure output. That means tags around tables, lists and
    /// paragraphs, artifacts around decorations, text and link spans, and figures. It also turns
    /// off the deferral of flex and grid items.
    /// </summary>
    private RallaLix.Engine.Html.Doc.Render.To.TargetRenderContext tagContext;
    /// <summary>
    /// When true, several form controls skip drawing their state or text: the checked marks of the
    /// two checkable input types, drop-downs, list boxes, the multiline control, and inputs other
    /// than the three centred types.
    /// </summary>
    private bool formsGenerated;
    /// <summary>
    /// Boxes to paint after the current stacking context's normal content; each PaintBox that
    /// starts a context installs a fresh list. While it is null, QueueOrPaint paints positioned
    /// children immediately.
    /// </summary>
    private RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> positionedQueue;
    /// <summary>
    /// Flex and grid in-flow children held back until the current stacking context finishes its
    /// normal content. A context installs null here when tagging is on, which makes PaintChildren
    /// paint such children in place.
    /// </summary>
    private RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> deferredItems;
    private const float CullMargin = 2000f;
    /// <summary>
    /// Keyed by the child-list instance taken from layerCache. Each entry holds the prefix-maximum
    /// bottoms and suffix-minimum tops that PaintInFlow's binary search uses.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>, float[][]> extentIndexCache;
    private const float MinBandHeight = 0.5f;
    private const float EdgeSlack = 2f;
    /// <summary>
    /// Read by PaintFragment and PaintMarker; see SetTextSuppressed.
    /// </summary>
    private bool textSuppressed;
    /// <summary>
    /// Pass null to stop suppressing; only one box can be suppressed at a time.
    /// </summary>
    public virtual void SetSuppressBorderFor(RallaLix.Engine.Html.Engine.Layout.Box box) {
        suppressedBorderBox = box;
    }
    /// <summary>
    /// Paints only the part of the border inside band. paintTop and paintBottom choose whether the
    /// top and bottom edges are drawn, the same way PaintBox does for partly visible boxes.
    /// </summary>
    public virtual void PaintBorderBand(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Awt.Rectangle2D.Float band, bool paintTop, bool paintBottom) {
        BorderPainter.Paint(g, box, band, paintTop, paintBottom, context.useBrowserAccurateBevelColors);
    }
    /// <summary>
    /// Identity maps key entries by reference, so two distinct boxes never share a cached extent or
    /// layer set even if they compare equal.
    /// </summary>
    public Painter(RallaLix.Engine.Html.Engine.Layout.LayoutContext ctx) {
        extentCache = new RallaLix.Java.Util.IdentityHashMap<RallaLix.Engine.Html.Engine.Layout.Box, float[]>();
        layerCache = new RallaLix.Java.Util.IdentityHashMap<RallaLix.Engine.Html.Engine.Layout.Box, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>[]>();
        extentIndexCache = new RallaLix.Java.Util.IdentityHashMap<RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>, float[][]>();
        context = ctx;
        // The URI resolver forwards to ctx.ResolveUri. The SVG drawer renders through RenderSvg
        // with a null style, which falls back to a default font.
        backgroundPainter = new BackgroundPainter(ctx.images, new Painter.Anon_UriResolver_1(this, ctx));
        backgroundPainter.SetSvgDrawer(new Painter.Anon_SvgDrawer_2(this));
    }
    public virtual void SetTocResolver(RallaLix.Engine.Html.Engine.Paged.TocResolver resolver) {
        tocResolver = resolver;
    }
    public virtual void SetPageNumberResolver(RallaLix.Engine.Html.Engine.Paged.PageNumberResolver resolver) {
        pageNumberResolver = resolver;
    }
    public virtual void SetTagger(RallaLix.Engine.Html.Doc.Render.To.TargetRenderContext tagger) {
        tagContext = tagger;
    }
    public virtual void SetGenerateForms(bool generateForms) {
        formsGenerated = generateForms;
    }
    public virtual RallaLix.Engine.Html.Doc.Render.To.TargetRenderContext GetTagger() {
        return tagContext;
    }
    /// <summary>
    /// Turns on antialiasing, text antialiasing, fractional metrics, quality rendering, pure stroke
    /// control and bilinear interpolation. Paint and PaintBackgroundLayers call it first, so their
    /// output does not depend on the caller's hints.
    /// </summary>
    public static void ApplyHints(RallaLix.Awt.Graphics2D g) {
        g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_ANTIALIASING, (object)RallaLix.Awt.RenderingHints.VALUE_ANTIALIAS_ON);
        g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, (object)RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
        g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_FRACTIONALMETRICS, (object)RallaLix.Awt.RenderingHints.VALUE_FRACTIONALMETRICS_ON);
        g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_RENDERING, (object)RallaLix.Awt.RenderingHints.VALUE_RENDER_QUALITY);
        g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_STROKE_CONTROL, (object)RallaLix.Awt.RenderingHints.VALUE_STROKE_PURE);
        g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_INTERPOLATION, (object)RallaLix.Awt.RenderingHints.VALUE_INTERPOLATION_BILINEAR);
    }
    /// <summary>
    /// Same as the four-argument Paint with no backgrounds suppressed.
    /// </summary>
    public virtual void Paint(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box root, RallaLix.Awt.Rectangle2D clip) {
        this.Paint(g, root, clip, (RallaLix.Java.Util.Set<RallaLix.Engine.Html.Engine.Layout.Box>)null);
    }
    /// <summary>
    /// Paints the background layers of style s into area without any box. Hints are applied first;
    /// paintClip and the caches are neither read nor changed.
    /// </summary>
    public virtual void PaintBackgroundLayers(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Css.ComputedStyle s, RallaLix.Awt.Rectangle2D.Float area) {
        ApplyHints(g);
        backgroundPainter.PaintLayers(g, s, area);
    }
    /// <summary>
    /// Entry point for one pass over root. clip may be null to paint the whole tree. Otherwise only
    /// boxes whose inflated extent meets the clip are visited, and boxes crossing its edges are
    /// painted as horizontal slices.
    /// </summary>
    public virtual void Paint(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box root, RallaLix.Awt.Rectangle2D clip, RallaLix.Java.Util.Set<RallaLix.Engine.Html.Engine.Layout.Box> suppressBackgroundFor) {
        paintClip = clip;
        // Caches are reused while the same root is painted again, for example band after band with
        // different clips. If layout under that root changes, stale entries remain unless Forget
        // is called for the affected boxes.
        if ((object)root != (object)cachedRoot) {
            extentCache.Clear();
            layerCache.Clear();
            extentIndexCache.Clear();
            // cachedRoot is compared by reference, so a rebuilt tree with a new root object clears
            // everything.
            cachedRoot = root;
        }
        suppressedBackgrounds = suppressBackgroundFor;
        ApplyHints(g);
        try {
            // The finally block resets suppressedBackgrounds even if painting throws, so a later
            // pass does not inherit the set; paintClip is left as it is.
            this.PaintBox(g, root);
        } finally {
            suppressedBackgrounds = null;
        }
    }
    /// <summary>
    /// Paints one box and its subtree in this order: cull, open structure tag, opacity and
    /// transform, shadows, background and borders (whole or as a band slice), overflow clip,
    /// replaced content, child content, deferred flex/grid items, queued positioned boxes, close
    /// tag, restore graphics state. Graphics state changed here is restored at the end, or on the
    /// early return for an empty clipped padding box.
    /// </summary>
    private void PaintBox(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box) {
        if (box == null) {
            return;
        }
        RallaLix.Engine.Html.Engine.Css.ComputedStyle style = box.style;
        // A box with no margin height but with children can still have visible descendants outside
        // its own rectangle, so it is never culled here. ComputeExtent gives such boxes an extent
        // made only from their contents.
        bool collapsedWithChildren = box.MarginRect().height <= 0f && !((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)box.GetChildren()).IsEmpty();
        if ((object)paintClip != null && !collapsedWithChildren && !this.IntersectsClip(box)) {
            return;
        }
        // When style.Is_ returns true for the two baa.bgq values, painting of the box and its
        // whole subtree stops here, before any tag or state change.
        if (style != null && style.Is_(baa.bgq.jb(), baa.bgq.jB())) {
            return;
        }
        RallaLix.Awt.Rectangle2D.Float borderRect = box.BorderRect();
        // The band is the border rect cut to the clip's y range, or null when less than 0.5 of it
        // is visible. Without a clip it is the whole border rect.
        RallaLix.Awt.Rectangle2D.Float band = (object)paintClip == null ? borderRect : this.ClipToBand(borderRect);
        bool paintTop, paintBottom, partial;
        System.Nullable<Painter.TagKind> tagKind;
        bool closeTag;
        RallaLix.Awt.Composite savedComposite;
        RallaLix.Awt.AffineTransform savedTransform;
        RallaLix.Awt.Shape savedClip;
        bool compositeChanged, transformChanged, clipChanged;
        float opacity;
        RallaLix.Awt.AffineTransform transform;
        bool visible, checkable;
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> outerQueue, outerDeferred;
        bool newContext;
        // Table cells are snapped. If the clip covers the whole content area (within 0.01), the
        // full border rect is used and the cell is painted unsliced. If the clip ends at or above
        // the content top, or starts at or below the content bottom, the band becomes null.
        // Example: a cell at y 100, height 50 with borders of 2 has content 102–148; clip 90–160
        // gives the full rect, and clip 0–102 gives null.
        if ((object)band != null && (object)paintClip != null && box is RallaLix.Engine.Html.Engine.Layout.BlockBox && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL) {
            float contentTop = borderRect.y + box.border.top;
            float contentBottom = borderRect.y + borderRect.height - box.border.bottom;
            double clipMinY = ((RallaLix.Awt.RectangularShape)paintClip).GetMinY();
            double clipMaxY = ((RallaLix.Awt.RectangularShape)paintClip).GetMaxY();
            if (contentBottom > contentTop) {
                if (clipMinY <= contentTop + 0.01f && clipMaxY >= contentBottom - 0.01f) {
                    band = borderRect;
                } else if (clipMaxY <= contentTop + 0.01f || clipMinY >= contentBottom - 0.01f) {
                    band = null;
                }
            }
        }
        // paintTop is true when the band starts within 2 units of the border top: border y 100
        // with band y 101.5 gives true, band y 103 gives false. paintBottom works the same way for
        // the bottom edge. Both are false when there is no clip or no band.
        paintTop = (object)band != null && (object)paintClip != null && band.y <= borderRect.y + 2f;
        paintBottom = (object)band != null && (object)paintClip != null && band.y + band.height >= borderRect.y + borderRect.height - 2f;
        // partial selects the sliced path. A box lying fully inside the band takes the full path,
        // and so does every box when there is no clip.
        partial = (object)band != null && (object)paintClip != null && (!paintTop || !paintBottom);
        // TagKindOf returns a value only for BlockBox, which makes the cast in StartTag valid.
        tagKind = tagContext != null ? TagKindOf(box) : default(System.Nullable<Painter.TagKind>);
        // A structure tag opens only in the band that contains the box's top and closes only in
        // the band that contains its bottom, so a box sliced across several passes is tagged once.
        // With no clip both flags are false, so no structure tag is emitted for the box.
        bool openTag = tagKind.HasValue & paintTop;
        closeTag = tagKind.HasValue & paintBottom;
        if (openTag) {
            this.StartTag((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box, tagKind);
        }
        savedComposite = null;
        savedTransform = null;
        savedClip = null;
        compositeChanged = false;
        transformChanged = false;
        clipChanged = false;
        // Opacity below 1 replaces the composite with an AlphaComposite carrying that opacity;
        // RestoreState puts the previous composite back.
        opacity = style == null ? 1f : style.Opacity();
        if (opacity < 1f) {
            savedComposite = g.GetComposite();
            g.SetComposite((RallaLix.Awt.Composite)RallaLix.Awt.AlphaComposite.GetInstance(3, opacity));
            compositeChanged = true;
        }
        // TransformOf builds the transform around the box's transform origin. It is applied on top
        // of the current transform and undone in RestoreState.
        transform = style == null ? null : TransformOf(box, style);
        if ((object)transform != null) {
            savedTransform = g.GetTransform();
            g.Transform(transform);
            transformChanged = true;
        }
        visible = style == null || style.IsVisible();
        // Checkable inputs skip their own background and border because PaintInput draws their
        // complete look.
        checkable = IsCheckable(box);
        if (visible && (object)band != null) {
            // Sliced path: background and border are limited to the band, with top and bottom
            // edges drawn only where the band reaches them. Shadows and the outline are not drawn
            // for slices.
            if (partial) {
                if ((object)suppressedBackgrounds == null || !((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)suppressedBackgrounds).Contains((object)box)) {
                    // Background and decoration painting is wrapped in artifacts so that the
                    // structure output marks it as non-content. The artifact size is the band here
                    // and the whole border rect in the full path.
                    bool tagBackground = tagContext != null && HasBackground(style) && !checkable;
                    if (tagBackground) {
                        tagContext.StartArtifact(null, band.width, band.height, null, null);
                    }
                    if (!checkable) {
                        this.PaintBackgroundBand(g, box, band);
                    }
                    if (tagBackground) {
                        tagContext.EndArtifact();
                    }
                }
                bool tagDecorations = tagContext != null && HasDecorations(box, style);
                if (tagDecorations) {
                    tagContext.StartArtifact(null, borderRect.width, borderRect.height, null, null);
                }
                if (!checkable) {
                    // suppressedBorderBox hides only the border; cell segments and column rules
                    // are still drawn.
                    if ((object)box != (object)suppressedBorderBox) {
                        BorderPainter.Paint(g, box, band, paintTop, paintBottom, context.useBrowserAccurateBevelColors);
                    }
                }
                // Cell segments and column rules are drawn even for checkable inputs and for the
                // suppressed border box.
                BorderPainter.PaintCellSegments(g, box, band);
                this.PaintColumnRules(g, box);
                if (tagDecorations) {
                    tagContext.EndArtifact();
                }
            } else {
                // Full path: shadows, background, border, cell segments, column rules and outline,
                // in that order.
                float savedY = box.y;
                float savedHeight = box.height;
                bool captionAdjusted = false;
                // Tables with captions are temporarily shrunk so decorations cover only the table
                // grid. Example: y 0 and height 200, with 30 of captions above and 20 below, give
                // y 30 and height 150 while painting; the values are restored after the outline.
                if ((object)box is RallaLix.Engine.Html.Engine.Layout.BlockBox && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE) {
                    float captionsAbove = CaptionHeight((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box, true);
                    float captionsBelow = CaptionHeight((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box, false);
                    if (captionsAbove > 0f || captionsBelow > 0f) {
                        box.y += captionsAbove;
                        box.height -= captionsAbove + captionsBelow;
                        captionAdjusted = true;
                    }
                }
                bool tagDecorations = tagContext != null && HasDecorations(box, style);
                if (tagDecorations) {
                    tagContext.StartArtifact(null, borderRect.width, borderRect.height, null, null);
                }
                // Shadows come first, beneath the background.
                BackgroundPainter.PaintShadows(g, box);
                if (tagDecorations) {
                    tagContext.EndArtifact();
                }
                // Boxes in suppressedBackgrounds skip only this step; their shadows, border and
                // outline are still painted.
                if ((object)suppressedBackgrounds == null || !((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)suppressedBackgrounds).Contains((object)box)) {
                    bool tagBackground = tagContext != null && HasBackground(style) && !checkable;
                    if (tagBackground) {
                        tagContext.StartArtifact(null, borderRect.width, borderRect.height, null, null);
                    }
                    // PaintRowBackgroundPerCell returns true when it has already painted a table
                    // row's background cell by cell. Otherwise the box background is painted
                    // normally.
                    if (!checkable && !this.PaintRowBackgroundPerCell(g, box)) {
                        backgroundPainter.Paint(g, box);
                    }
                    if (tagBackground) {
                        tagContext.EndArtifact();
                    }
                }
                if (tagDecorations) {
                    tagContext.StartArtifact(null, borderRect.width, borderRect.height, null, null);
                }
                if (!checkable && (object)box != (object)suppressedBorderBox) {
                    BorderPainter.Paint(g, box, context.useBrowserAccurateBevelColors);
                }
                BorderPainter.PaintCellSegments(g, box);
                this.PaintColumnRules(g, box);
                // The outline is painted last, over borders and column rules.
                BorderPainter.PaintOutline(g, box);
                if (tagDecorations) {
                    tagContext.EndArtifact();
                }
                if (captionAdjusted) {
                    box.y = savedY;
                    box.height = savedHeight;
                }
            }
        }
        // An overflow clip on either axis clips children and replaced content to the padding box,
        // with rounded corners when the style has radii.
        if (style != null && ClipsOverflow(style)) {
            RallaLix.Awt.Rectangle2D.Float paddingRect = box.PaddingRect();
            // With an empty padding box nothing inside can show. The tag is closed and state
            // restored without painting replaced content, children or positioned descendants.
            if (paddingRect.width <= 0f || paddingRect.height <= 0f) {
                if (closeTag) {
                    this.EndTag(tagKind);
                }
                // false is passed for clipChanged because the clip has not been touched yet at
                // this point.
                RestoreState(g, savedClip, savedTransform, savedComposite, false, transformChanged, compositeChanged);
                return;
            }
            // Corner radii are computed for the border box and then inset by the border widths,
            // giving the curve of the padding edge.
            Corners corners = Corners.Of(style, box.BorderWidth(), box.BorderHeight()).Inset(box.border.top, box.border.right, box.border.bottom, box.border.left);
            // The clip is read after any box transform, so it is in the same coordinate space that
            // RestoreState sees when it puts the clip back before resetting the transform.
            savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
            // RestoreState resets the transform whenever the clip changed, so the transform is
            // captured here when TransformOf did not already save it.
            if ((object)savedTransform == null) {
                savedTransform = g.GetTransform();
            }
            if (corners.IsZero()) {
                g.Clip((RallaLix.Awt.Shape)paddingRect);
            } else {
                g.Clip((RallaLix.Awt.Shape)corners.Path(paddingRect));
            }
            clipChanged = true;
        }
        // Replaced content is painted after the box's own decorations and inside the overflow
        // clip. It is skipped when the box is hidden or no band is visible.
        if ((object)box is RallaLix.Engine.Html.Engine.Layout.ReplacedBox & visible && (object)band != null) {
            this.PaintReplaced(g, (RallaLix.Engine.Html.Engine.Layout.ReplacedBox)(object)box);
        }
        // The enclosing context's lists are saved here and restored in finally, so each stacking
        // context collects into its own lists.
        outerQueue = positionedQueue;
        outerDeferred = deferredItems;
        // A new stacking context starts at a box without a parent, or at one that is positioned,
        // has opacity below 1, has a transform, or clips overflow.
        newContext = box.parent == null || style != null && (style.IsPositioned() || style.Opacity() < 1f || (object)TransformOf(box, style) != null || ClipsOverflow(style));
        if (newContext) {
            positionedQueue = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0);
            // With tagging on, flex and grid items are painted in place rather than deferred, so
            // tags are emitted in the order children are visited.
            deferredItems = tagContext == null ? new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0) : null;
        }
        try {
            this.PaintContents(g, box, visible, band);
            // Inside its own context, the box paints deferred flex/grid items after normal
            // content, then positioned boxes in z-index order.
            if (newContext) {
                this.PaintDeferredItems(g);
                RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> queue = positionedQueue;
                SortByZIndex(queue);
                // Size is read on every iteration, so boxes appended to this same list while
                // queued boxes are painted are painted too, after the sorted ones and without
                // re-sorting. These are children of queued boxes that do not start their own
                // context.
                for (int index = 0; index < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)queue).Size(); index++) {
                    this.PaintBox(g, queue.Get(index));
                }
            }
        } finally {
            positionedQueue = outerQueue;
            deferredItems = outerDeferred;
        }
        // The tag is closed after all descendants, including queued positioned boxes, so they fall
        // inside it.
        if (closeTag) {
            this.EndTag(tagKind);
        }
        RestoreState(g, savedClip, savedTransform, savedComposite, clipChanged, transformChanged, compositeChanged);
    }
    /// <summary>
    /// Restores in the order clip, transform, composite. The clip goes first while the box
    /// transform is still active, matching the space it was read in. The transform is reset when
    /// either flag is set because the clip branch in PaintBox also captures savedTransform.
    /// </summary>
    private static void RestoreState(RallaLix.Awt.Graphics2D g, RallaLix.Awt.Shape savedClip, RallaLix.Awt.AffineTransform savedTransform, RallaLix.Awt.Composite savedComposite, bool clipChanged, bool transformChanged, bool compositeChanged) {
        if (clipChanged) {
            ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
        }
        if (transformChanged | clipChanged) {
            g.SetTransform(savedTransform);
        }
        if (compositeChanged) {
            g.SetComposite(savedComposite);
        }
    }
    /// <summary>
    /// Paints each deferred item with a fresh deferredItems list. Before moving to the next item it
    /// recursively drains anything that item deferred, so nested flex or grid items follow their
    /// parent item. The original list is reinstated at the end.
    /// </summary>
    private void PaintDeferredItems(RallaLix.Awt.Graphics2D g) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> items = deferredItems;
        if ((object)items == null) {
            return;
        }
        for (int index = 0; index < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)items).Size(); index++) {
            // Each item gets a new list before it is painted, so what it defers is kept apart from
            // the list being iterated.
            deferredItems = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0);
            this.PaintBox(g, items.Get(index));
            this.PaintDeferredItems(g);
        }
        deferredItems = items;
    }
    /// <summary>
    /// Positioned children go to the enclosing context's queue when one exists; otherwise they are
    /// painted at once in the given order.
    /// </summary>
    private void QueueOrPaint(RallaLix.Awt.Graphics2D g, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> boxes) {
        if (((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)boxes).IsEmpty()) {
            return;
        }
        if ((object)positionedQueue != null) {
            ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)positionedQueue).AddAll((System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.Box>)boxes);
            return;
        }
        for (int index = 0; index < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)boxes).Size(); index++) {
            this.PaintBox(g, boxes.Get(index));
        }
    }
    /// <summary>
    /// For blocks, the list marker is painted first and then the block content; tagged list items
    /// wrap that content in a list-item body. Non-block boxes go straight to PaintChildren.
    /// </summary>
    private void PaintContents(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box, bool visible, RallaLix.Awt.Rectangle2D.Float band) {
        if ((object)box is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
            RallaLix.Engine.Html.Engine.Layout.BlockBox block = (RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box;
            bool taggedListItem = tagContext != null && TagKindOf((RallaLix.Engine.Html.Engine.Layout.Box)block).GetValueOrDefault() == Painter.TagKind.LIST_ITEM;
            // The marker is skipped for hidden blocks and when no band of the box is visible.
            if (block.marker != null & visible && (object)band != null) {
                if (taggedListItem) {
                    this.PaintTaggedMarker(g, block);
                } else {
                    this.PaintMarker(g, block);
                }
            }
            if (taggedListItem) {
                RallaLix.Awt.Rectangle2D.Float rect = block.BorderRect();
                // The body uses -1 here and the marker uses -2 in PaintTaggedMarker, giving them
                // separate list-item kinds. StartTag uses the same pair for TERM and DEFINITION.
                tagContext.StartListItem(-1, false, null, 0, null, rect.width, rect.height, default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), LanguageOf(block.element), null, false);
            }
            try {
                this.PaintBlockContent(g, block);
            } finally {
                // EndListItem runs in finally, so the tag opened above is closed even if painting
                // throws.
                if (taggedListItem) {
                    tagContext.EndListItem(default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), false);
                }
            }
        } else {
            this.PaintChildren(g, box);
        }
    }
    /// <summary>
    /// Wraps the marker in its own list item and a text span with a new ID. Both are ended in
    /// finally, so the tag stack stays balanced.
    /// </summary>
    private void PaintTaggedMarker(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block) {
        RallaLix.Engine.Html.Engine.Layout.Box marker = block.marker;
        string language = LanguageOf(block.element);
        tagContext.StartListItem(-2, false, null, 0, null, marker.width, marker.height, default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), language, null, false);
        // The ID is fetched once and passed to both StartText and EndText, so both calls refer to
        // the same span.
        int id = tagContext.GetNewID();
        tagContext.StartText(null, marker.width, marker.height, id, language, null);
        try {
            this.PaintMarker(g, block);
        } finally {
            tagContext.EndText(id);
            tagContext.EndListItem(default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), false);
        }
    }
    /// <summary>
    /// A legend is painted before the rest of the block. Blocks with vertical glyph runs paint
    /// children and then the glyphs. Blocks without line boxes paint children only, since
    /// PaintLines has nothing to iterate. Blocks with lines use the layered order of
    /// PaintBlockLayers.
    /// </summary>
    private void PaintBlockContent(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block) {
        if (block.legend != null) {
            this.PaintBox(g, (RallaLix.Engine.Html.Engine.Layout.Box)block.legend);
        }
        if ((object)block.verticalGlyphs != null) {
            this.PaintChildren(g, (RallaLix.Engine.Html.Engine.Layout.Box)block);
            PaintVerticalGlyphs(g, block);
            return;
        }
        if (((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)block.lines).IsEmpty()) {
            this.PaintChildren(g, (RallaLix.Engine.Html.Engine.Layout.Box)block);
            this.PaintLines(g, block);
            return;
        }
        this.PaintBlockLayers(g, block);
    }
    /// <summary>
    /// Tests the box's whole extent, grown by 2000 on every side, against the clip, so boxes near
    /// the band are still visited. Example: extent y 5000–5100 becomes 3000–7100, which misses a
    /// clip of 0–1000, so the box is culled.
    /// </summary>
    private bool IntersectsClip(RallaLix.Engine.Html.Engine.Layout.Box box) {
        float[] extent = this.ComputeExtent(box);
        float margin = 2000f;
        return ((RallaLix.Awt.RectangularShape)paintClip).Intersects((double)(extent[0] - margin), (double)(extent[1] - margin), (double)(extent[2] - extent[0] + 2f * margin), (double)(extent[3] - extent[1] + 2f * margin));
    }
    /// <summary>
    /// Paints boxes in list order. For more than 32 boxes under a clip, it first narrows the range
    /// by binary search. Example: 100 children, each 100 high, stacked from y 0, with clip
    /// 10000–11000. The window is 8000–13000; maxBottoms first exceeds 8000 at index 80 and minTops
    /// is last below 13000 at index 99, so indices 80–99 are painted.
    /// </summary>
    private void PaintInFlow(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box parent, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> boxes) {
        int start = 0;
        int end = ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)boxes).Size();
        if ((object)paintClip != null && end > 32) {
            float[][] index = this.ExtentIndex(parent, boxes);
            float[] maxBottoms = index[0];
            float[] minTops = index[1];
            // The window extends 2000 above and below the clip, matching the margin in
            // IntersectsClip.
            float top = (float)((RallaLix.Awt.RectangularShape)paintClip).GetMinY() - 2000f;
            float bottom = (float)((RallaLix.Awt.RectangularShape)paintClip).GetMaxY() + 2000f;
            int low = 0;
            int high = end - 1;
            // If no child reaches below the window top, start stays at end and nothing is painted.
            start = end;
            int last;
            while (low <= high) {
                // + binds tighter than >>>, so this is the unsigned halving of low + high.
                int mid = low + high >>> 1;
                if (maxBottoms[mid] > top) {
                    start = mid;
                    high = mid - 1;
                } else {
                    low = mid + 1;
                }
            }
            low = 0;
            high = end - 1;
            // If no child starts above the window bottom, last stays -1 and end becomes 0.
            last = -1;
            while (low <= high) {
                int mid = low + high >>> 1;
                if (minTops[mid] < bottom) {
                    last = mid;
                    low = mid + 1;
                } else {
                    high = mid - 1;
                }
            }
            end = last + 1;
        }
        for (int i = start; i < end; i++) {
            this.PaintBox(g, boxes.Get(i));
        }
    }
    /// <summary>
    /// Builds running bounds so binary search works on unsorted children. maxBottoms[i] is the
    /// greatest bottom among children 0..i and minTops[i] the least top among i..end, so both
    /// arrays are monotonic. The result is cached per list and reused only while the list size is
    /// unchanged.
    /// </summary>
    private float[][] ExtentIndex(RallaLix.Engine.Html.Engine.Layout.Box parent, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> boxes) {
        float[][] index = extentIndexCache.Get((object)boxes);
        // A list that has grown or shrunk since it was indexed is reindexed; a list changed at the
        // same size reuses the old index.
        if (index != null && index[0].Length == ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)boxes).Size()) {
            return index;
        }
        int count = ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)boxes).Size();
        float[] maxBottoms = new float[count];
        float[] minTops = new float[count];
        float[] bottoms = new float[count];
        float[] tops = new float[count];
        float running;
        for (int i = 0; i < count; i++) {
            RallaLix.Engine.Html.Engine.Layout.Box child = boxes.Get(i);
            float[] extent = this.ComputeExtent(child);
            // Empty extents get top MaxValue and bottom MinValue, so they never move the running
            // max or min.
            if (extent[0] > extent[2] || extent[1] > extent[3]) {
                tops[i] = float.MaxValue;
                bottoms[i] = float.MinValue;
            } else {
                tops[i] = extent[1];
                bottoms[i] = extent[3];
            }
        }
        running = float.MinValue;
        for (int i = 0; i < count; i++) {
            running = RallaLix.Java.Lang.JMath.Max(running, bottoms[i]);
            maxBottoms[i] = running;
        }
        running = float.MaxValue;
        for (int i = count - 1; i >= 0; i--) {
            running = RallaLix.Java.Lang.JMath.Min(running, tops[i]);
            minTops[i] = running;
        }
        index = new float[][]{maxBottoms, minTops};
        extentIndexCache.Put(boxes, index);
        return index;
    }
    /// <summary>
    /// Returns the cached array itself, so changing it would change the cache.
    /// </summary>
    public virtual float[] ExtentOf(RallaLix.Engine.Html.Engine.Layout.Box box) {
        return this.ComputeExtent(box);
    }
    /// <summary>
    /// Removes only this box's extent and layer entries and the extent indexes of its layer lists.
    /// Cached values for its ancestors and descendants stay.
    /// </summary>
    public virtual void Forget(RallaLix.Engine.Html.Engine.Layout.Box box) {
        extentCache.Remove((object)box);
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>[] layers = layerCache.Remove((object)box);
        if (layers != null) {
            for (int i = 0; i < layers.Length; i++) {
                extentIndexCache.Remove((object)layers[i]);
            }
        }
    }
    /// <summary>
    /// Computes the union of the margin rect, the block's line boxes and all children's extents,
    /// once per box, and caches it. Text boxes, and childless zero-size boxes without lines, get
    /// the empty extent.
    /// </summary>
    private float[] ComputeExtent(RallaLix.Engine.Html.Engine.Layout.Box box) {
        float[] cached = extentCache.Get((object)box);
        if (cached != null) {
            return cached;
        }
        RallaLix.Awt.Rectangle2D.Float margin;
        float[] extent;
        bool collapsedWithChildren;
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> children;
        if (box is RallaLix.Engine.Html.Engine.Layout.TextBox) {
            // Text boxes are painted through their block's lines, so they add nothing to extents.
            float[] empty = new float[]{float.MaxValue, float.MaxValue, float.MinValue, float.MinValue};
            extentCache.Put(box, empty);
            return empty;
        }
        margin = box.MarginRect();
        // The zero-size test needs both width and height at or below 0, so a box 100 wide and 0
        // high still contributes a flat rectangle.
        if (margin.width <= 0f && margin.height <= 0f && ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)box.GetChildren()).IsEmpty()) {
            if (!(box is RallaLix.Engine.Html.Engine.Layout.BlockBox) || ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).lines).IsEmpty()) {
                float[] empty = new float[]{float.MaxValue, float.MaxValue, float.MinValue, float.MinValue};
                extentCache.Put(box, empty);
                return empty;
            }
        }
        // Array order is minX, minY, maxX, maxY.
        extent = new float[]{margin.x, margin.y, margin.x + margin.width, margin.y + margin.height};
        collapsedWithChildren = margin.height <= 0f && !((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)box.GetChildren()).IsEmpty();
        // A zero-height box with children starts from the empty extent, so its own rect does not
        // stretch the union; its extent then comes only from lines and children.
        if (collapsedWithChildren) {
            extent[0] = extent[1] = float.MaxValue;
            extent[2] = extent[3] = float.MinValue;
        }
        if (box is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.LineBox> lines = ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).lines;
            for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)lines).Size(); i++) {
                RallaLix.Engine.Html.Engine.Layout.LineBox line = lines.Get(i);
                extent[0] = RallaLix.Java.Lang.JMath.Min(extent[0], line.x);
                extent[1] = RallaLix.Java.Lang.JMath.Min(extent[1], line.y);
                extent[2] = RallaLix.Java.Lang.JMath.Max(extent[2], line.x + line.width);
                extent[3] = RallaLix.Java.Lang.JMath.Max(extent[3], line.y + line.height);
            }
        }
        children = box.GetChildren();
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)children).Size(); i++) {
            float[] childExtent = this.ComputeExtent(children.Get(i));
            // Children with an empty extent, marked by minX above maxX, are left out of the union.
            if (!(childExtent[0] > childExtent[2])) {
                extent[0] = RallaLix.Java.Lang.JMath.Min(extent[0], childExtent[0]);
                extent[1] = RallaLix.Java.Lang.JMath.Min(extent[1], childExtent[1]);
                extent[2] = RallaLix.Java.Lang.JMath.Max(extent[2], childExtent[2]);
                extent[3] = RallaLix.Java.Lang.JMath.Max(extent[3], childExtent[3]);
            }
        }
        // If nothing was added, a box that was not collapsed falls back to its own margin rect; a
        // collapsed one keeps and caches the empty extent.
        if (extent[0] > extent[2] && !collapsedWithChildren) {
            extent = new float[]{margin.x, margin.y, margin.x + margin.width, margin.y + margin.height};
        }
        extentCache.Put(box, extent);
        return extent;
    }
    /// <summary>
    /// Maps a block to its structure role. Table parts, captions and list items are matched by
    /// layout kind, then other blocks by element tag name. Non-blocks, blocks without an element
    /// and unmatched names return no value.
    /// </summary>
    private static System.Nullable<Painter.TagKind> TagKindOf(RallaLix.Engine.Html.Engine.Layout.Box box) {
        if (!((object)box is RallaLix.Engine.Html.Engine.Layout.BlockBox)) {
            return default(System.Nullable<Painter.TagKind>);
        }
        string tagName;
        System.Nullable<RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind> kind = ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).kind;
        // A kind outside the listed cases falls through to the tag-name checks.
        if (kind.HasValue) {
            switch (kind.GetValueOrDefault()) {
            case RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE:
                return new System.Nullable<Painter.TagKind>(Painter.TagKind.TABLE);
            case RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP:
                return new System.Nullable<Painter.TagKind>(Painter.TagKind.TABLE_SECTION);
            case RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW:
                return new System.Nullable<Painter.TagKind>(Painter.TagKind.TR);
            case RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL:
                return new System.Nullable<Painter.TagKind>(Painter.TagKind.CELL);
            case RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CAPTION:
                return new System.Nullable<Painter.TagKind>(Painter.TagKind.PARA);
            case RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.LIST_ITEM:
                return new System.Nullable<Painter.TagKind>(Painter.TagKind.LIST_ITEM);
            }
        }
        if (box.element == null) {
            return default(System.Nullable<Painter.TagKind>);
        }
        tagName = box.element.GetTagName();
        // Three tag names map to LIST, one to TERM and one to DEFINITION. Names accepted by
        // IsParagraphTag map to PARA.
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajf()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajG()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajg())) {
            return new System.Nullable<Painter.TagKind>(Painter.TagKind.LIST);
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajH())) {
            return new System.Nullable<Painter.TagKind>(Painter.TagKind.TERM);
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajh())) {
            return new System.Nullable<Painter.TagKind>(Painter.TagKind.DEFINITION);
        }
        if (!IsParagraphTag(tagName)) {
            return default(System.Nullable<Painter.TagKind>);
        }
        return new System.Nullable<Painter.TagKind>(Painter.TagKind.PARA);
    }
    /// <summary>
    /// Matches the tag name against a fixed set of sixteen names.
    /// </summary>
    private static bool IsParagraphTag(string tagName) {
        return RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.UZ()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.cs()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajI()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aji()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajJ()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.Rc()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ug()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajj()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajK()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajk()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajL()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajl()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajM()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajm()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajN()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajn());
    }
    /// <summary>
    /// Returns the element's attribute baa.bgq.HD() only when Context.CountryCodeValid accepts it.
    /// Otherwise, and for a null element, it returns null.
    /// </summary>
    private static string LanguageOf(RallaLix.Engine.Html.Engine.Dom.Element element) {
        if (element == null) {
            return null;
        }
        string language = element.GetAttribute(baa.bgq.HD());
        if (!RallaLix.Engine.Html.Doc.Render.To.Context.CountryCodeValid(language)) {
            return null;
        }
        return language;
    }
    /// <summary>
    /// Opens the structure tag for tagKind with the block's border size and language. The switch
    /// returns after each kind except PARA, which breaks out to StartParagraph. Each case must
    /// match a close in EndTag.
    /// </summary>
    private void StartTag(RallaLix.Engine.Html.Engine.Layout.BlockBox block, System.Nullable<Painter.TagKind> tagKind) {
        string language = LanguageOf(block.element);
        float width = block.BorderRect().width;
        float height = block.BorderRect().height;
        // Without an element, the tag name used is baa.bgq.M(), which StartParagraph then
        // receives.
        string tagName = block.element == null ? baa.bgq.M() : block.element.GetTagName();
        if (tagKind.HasValue) {
            Painter.TagKind kind = tagKind.GetValueOrDefault();
            switch (kind) {
            default:
                return;
            case Painter.TagKind.TABLE:
                tagContext.StartTable(null, true, width, height, 0, 0, 0, 0, null, language, null);
                return;
            case Painter.TagKind.TABLE_SECTION:
                // The section tag is THead or TFoot for two specific tag names and TBody for any
                // other.
                System.Nullable<RallaLix.Engine.Html.Doc.Render.To.Context.StructTag> section = new System.Nullable<RallaLix.Engine.Html.Doc.Render.To.Context.StructTag>(RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.agR()) ? RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.THead : RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajO()) ? RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.TFoot : RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.TBody);
                tagContext.StartTableSection(section, null, width, height, language, null);
                return;
            case Painter.TagKind.TR:
                tagContext.StartRow(null, null, false, false, false, null, width, height, language, null);
                return;
            case Painter.TagKind.CELL:
                // Cells whose tag name equals baa.bgq.agr() become TH and all others TD.
                // CellAttributes supplies the spans and, for header cells, the scope suffix.
                System.Nullable<RallaLix.Engine.Html.Doc.Render.To.Context.StructTag> cell = new System.Nullable<RallaLix.Engine.Html.Doc.Render.To.Context.StructTag>(RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.agr()) ? RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.TH : RallaLix.Engine.Html.Doc.Render.To.Context.StructTag.TD);
                tagContext.StartCell(cell, false, 0f, (string)null, width, height, language, CellAttributes(block));
                return;
            case Painter.TagKind.LIST:
                // The list style passed is a fixed value for one tag name; otherwise it is the
                // keyword read from the block style, or null when there is no style.
                tagContext.StartList(false, 0, 0, (string)null, width, height, language, RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.ajg()) ? baa.bgq.jB() : block.style == null ? null : block.style.Keyword(baa.bgq.ajo()));
                return;
            case Painter.TagKind.TERM:
                // TERM and DEFINITION open two nested list items: an outer one of kind 0 and an
                // inner one (-2 for TERM, -1 for DEFINITION). EndTag closes them with two
                // EndListItem calls.
                tagContext.StartListItem(0, false, null, 0, null, width, height, default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), language, null, false);
                tagContext.StartListItem(-2, false, null, 0, null, width, height, default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), language, null, false);
                return;
            case Painter.TagKind.DEFINITION:
                tagContext.StartListItem(0, false, null, 0, null, width, height, default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), language, null, false);
                tagContext.StartListItem(-1, false, null, 0, null, width, height, default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), language, null, false);
                return;
            case Painter.TagKind.LIST_ITEM:
                tagContext.StartListItem(0, false, null, 0, null, width, height, default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), language, null, false);
                return;
            case Painter.TagKind.PARA:
                break;
            }
            tagContext.StartParagraph(false, 0, 0, 0, 0, 0f, (RallaLix.Engine.Html.Doc.Color)null, (string)null, width, height, language, tagName, false);
        }
    }
    /// <summary>
    /// Closes what StartTag opened for the same kind, using two EndListItem calls for TERM and
    /// DEFINITION.
    /// </summary>
    private void EndTag(System.Nullable<Painter.TagKind> tagKind) {
        if (tagKind.HasValue) {
            switch (tagKind.GetValueOrDefault()) {
            default:
                return;
            case Painter.TagKind.TABLE:
                tagContext.EndTable();
                return;
            case Painter.TagKind.TABLE_SECTION:
                tagContext.EndTableSection();
                return;
            case Painter.TagKind.TR:
                tagContext.EndRow();
                return;
            case Painter.TagKind.CELL:
                tagContext.EndCell(false);
                return;
            case Painter.TagKind.LIST:
                tagContext.EndList(false);
                return;
            case Painter.TagKind.LIST_ITEM:
                tagContext.EndListItem(default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), false);
                return;
            case Painter.TagKind.TERM:
            case Painter.TagKind.DEFINITION:
                tagContext.EndListItem(default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), false);
                tagContext.EndListItem(default(System.Nullable<RallaLix.Engine.Html.Doc.Style.TextAlign>), false);
                return;
            case Painter.TagKind.PARA:
                break;
            }
            tagContext.EndParagraph();
        }
    }
    /// <summary>
    /// Builds the cell attribute string: two span counts, each read from an attribute and clamped
    /// to at least 1, joined by baa.bgq.dA(). Header cells add a scope suffix. An explicit scope
    /// picks the suffix directly; otherwise it depends on the enclosing section, whether the row
    /// has any non-header cells, and whether this cell is the row's first child.
    /// </summary>
    private static string CellAttributes(RallaLix.Engine.Html.Engine.Layout.BlockBox block) {
        RallaLix.Engine.Html.Engine.Dom.Element element = block.element;
        if (element == null) {
            return null;
        }
        string spans = RallaLix.Java.Lang.JMath.Max(1, IntAttribute(element, baa.bgq.ajP())).ToString() + baa.bgq.dA() + RallaLix.Java.Lang.JMath.Max(1, IntAttribute(element, baa.bgq.ajp())).ToString();
        if (!element.Is_(baa.bgq.agr())) {
            return spans;
        }
        string scope = element.GetAttribute(baa.bgq.aIr());
        // The scope is trimmed and lowercased with Locale.ROOT, so matching does not depend on the
        // current locale. A missing scope is replaced by baa.bgq.M() before matching.
        scope = scope == null ? baa.bgq.M() : RallaLix.Java.Lang.JString.ToLowerCase(RallaLix.Java.Lang.JString.Trim(scope), RallaLix.Java.Util.Locale.ROOT);
        if (RallaLix.Java.Lang.JString.Equals(scope, (object)baa.bgq.ajQ()) || RallaLix.Java.Lang.JString.Equals(scope, (object)baa.bgq.ajq())) {
            return spans + baa.bgq.ajR();
        }
        if (RallaLix.Java.Lang.JString.Equals(scope, (object)baa.bgq.ajr()) || RallaLix.Java.Lang.JString.Equals(scope, (object)baa.bgq.ajS())) {
            return spans + baa.bgq.ajs();
        }
        // A header with no parent row takes the ajs suffix.
        RallaLix.Engine.Html.Engine.Dom.Element row = element.GetParentElement();
        if (row == null) {
            return spans + baa.bgq.ajs();
        }
        RallaLix.Engine.Html.Engine.Dom.Element section = row.GetParentElement();
        // Headers in a section whose element matches baa.bgq.agR() take the ajs suffix; StartTag
        // maps that same name to THead.
        if (section != null && section.Is_(baa.bgq.agR())) {
            return spans + baa.bgq.ajs();
        }
        // A row with no child matching baa.bgq.aIa() counts as all headers and gives the ajs
        // suffix. In other rows only the row's first child element gets ajR. Example: in a row of
        // one header followed by two other cells, that header gets ajR.
        bool onlyHeaders = true;
        foreach (RallaLix.Engine.Html.Engine.Dom.Element sibling in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Dom.Element>)row.GetChildElements()) {
            if (sibling.Is_(baa.bgq.aIa())) {
                onlyHeaders = false;
                break;
            }
        }
        if (onlyHeaders) {
            return spans + baa.bgq.ajs();
        }
        return spans + ((object)row.GetFirstChildElement() == (object)element ? baa.bgq.ajR() : baa.bgq.ajs());
    }
    /// <summary>
    /// Returns 1 for a missing or unparsable attribute, and the caller's Max(1, ...) also turns 0
    /// or negative values into 1. Example: " 3 " gives 3, "abc" gives 1, and "0" gives 0, which the
    /// caller makes 1.
    /// </summary>
    private static int IntAttribute(RallaLix.Engine.Html.Engine.Dom.Element element, string name) {
        try {
            string value = element.GetAttribute(name);
            return value == null ? 1 : RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Trim(value));
        } catch (RallaLix.Java.Lang.NumberFormatException) {
            return 1;
        }
    }
    /// <summary>
    /// Returns the first ancestor in fragment.ancestors whose tag name equals baa.bgq.Ut() and
    /// whose attribute baa.bgq.jr() is non-empty. Ancestors with that tag but no such attribute are
    /// skipped.
    /// </summary>
    private static RallaLix.Engine.Html.Engine.Dom.Element LinkOf(RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment) {
        if ((object)fragment.ancestors == null) {
            return null;
        }
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)fragment.ancestors).Size(); i++) {
            RallaLix.Engine.Html.Engine.Layout.InlineBox ancestor = fragment.ancestors.Get(i);
            if (ancestor.element != null && RallaLix.Java.Lang.JString.Equals(ancestor.element.GetTagName(), (object)baa.bgq.Ut())) {
                string href = ancestor.element.GetAttribute(baa.bgq.jr());
                if (href != null && RallaLix.Java.Lang.JString.Length(href) > 0) {
                    return ancestor.element;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Cuts rect to the clip's y range, keeping its x and width. Example: rect y 100, height 300
    /// with clip 200–250 gives y 200, height 50. A clip of 399.7–500 leaves 0.3, so null is
    /// returned.
    /// </summary>
    private RallaLix.Awt.Rectangle2D.Float ClipToBand(RallaLix.Awt.Rectangle2D.Float rect) {
        double top = RallaLix.Java.Lang.JMath.Max((double)rect.y, ((RallaLix.Awt.RectangularShape)paintClip).GetMinY());
        double bottom = RallaLix.Java.Lang.JMath.Min((double)(rect.y + rect.height), ((RallaLix.Awt.RectangularShape)paintClip).GetMaxY());
        if (bottom - top < 0.5) {
            return null;
        }
        return new RallaLix.Awt.Rectangle2D.Float(rect.x, (float)top, rect.width, (float)(bottom - top));
    }
    /// <summary>
    /// True when the box or any ancestor is floating.
    /// </summary>
    private static bool IsInFloat(RallaLix.Engine.Html.Engine.Layout.Box box) {
        for (RallaLix.Engine.Html.Engine.Layout.Box current = box; current != null; current = current.parent) {
            if (current.IsFloating()) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Paints the rules stored in columnRules, each cut to the band. The colour defaults to black,
    /// and fully transparent rules are skipped. Paint and stroke are restored afterwards.
    /// </summary>
    private void PaintColumnRules(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box) {
        if (!((object)box is RallaLix.Engine.Html.Engine.Layout.BlockBox) || (object)((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).columnRules == null) {
            return;
        }
        RallaLix.Engine.Html.Engine.Layout.BlockBox block = (RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box;
        RallaLix.Awt.Color color = (object)block.columnRuleColor != null ? block.columnRuleColor : RallaLix.Awt.Color.BLACK;
        if (color.GetAlpha() == 0) {
            return;
        }
        // Without a stored rule style, baa.bgq.qU() is used. It is drawn solid unless it matches
        // one of the special styles below.
        string ruleStyle = block.columnRuleStyle == null ? baa.bgq.qU() : block.columnRuleStyle;
        RallaLix.Awt.Paint savedPaint = g.GetPaint();
        RallaLix.Awt.Stroke savedStroke = g.GetStroke();
        ((RallaLix.Awt.Graphics)g).SetColor(color);
        foreach (RallaLix.Awt.Rectangle2D.Float rule in (System.Collections.Generic.IEnumerable<RallaLix.Awt.Rectangle2D.Float>)block.columnRules) {
            RallaLix.Awt.Rectangle2D.Float visibleRule = rule;
            // Without a clip each rule is drawn whole; with one, rules that miss the band are
            // skipped.
            if ((object)paintClip != null) {
                double top = RallaLix.Java.Lang.JMath.Max((double)rule.y, ((RallaLix.Awt.RectangularShape)paintClip).GetMinY());
                double bottom = RallaLix.Java.Lang.JMath.Min((double)(rule.y + rule.height), ((RallaLix.Awt.RectangularShape)paintClip).GetMaxY());
                if (bottom <= top) {
                    continue;
                }
                visibleRule = new RallaLix.Awt.Rectangle2D.Float(rule.x, (float)top, rule.width, (float)(bottom - top));
            }
            // Two styles are drawn as a line through the rule's centre, with dashes of one or
            // three times the rule width. Example: width 2 gives 2-on 2-off or 6-on 6-off dashes
            // centred at x + 1.
            if (RallaLix.Java.Lang.JString.Equals(ruleStyle, (object)baa.bgq.aDt()) || RallaLix.Java.Lang.JString.Equals(ruleStyle, (object)baa.bgq.aDu())) {
                float width = visibleRule.width;
                float[] dashes = RallaLix.Java.Lang.JString.Equals(ruleStyle, (object)baa.bgq.aDt()) ? new float[]{width, width} : new float[]{3f * width, 3f * width};
                g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(width, 0, 0, 10f, dashes, 0f));
                float centerX = visibleRule.x + width / 2f;
                g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Line2D.Float(centerX, visibleRule.y, centerX, visibleRule.y + visibleRule.height));
            } else if (RallaLix.Java.Lang.JString.Equals(ruleStyle, (object)baa.bgq.agM()) && visibleRule.width >= 3f) {
                float third = visibleRule.width / 3f;
                g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle2D.Float(visibleRule.x, visibleRule.y, third, visibleRule.height));
                g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle2D.Float(visibleRule.x + 2f * third, visibleRule.y, third, visibleRule.height));
            } else {
                g.Fill((RallaLix.Awt.Shape)visibleRule);
            }
        }
        g.SetPaint(savedPaint);
        g.SetStroke(savedStroke);
    }
    /// <summary>
    /// Uses the same 0.5 minimum overlap as ClipToBand; returns true when there is no clip.
    /// </summary>
    private bool IsBandVisible(float top, float bottom) {
        if ((object)paintClip == null) {
            return true;
        }
        double visibleTop = RallaLix.Java.Lang.JMath.Max((double)top, ((RallaLix.Awt.RectangularShape)paintClip).GetMinY());
        return RallaLix.Java.Lang.JMath.Min((double)bottom, ((RallaLix.Awt.RectangularShape)paintClip).GetMaxY()) - visibleTop >= 0.5;
    }
    /// <summary>
    /// Paints a table row's background once per cell by moving the row's geometry onto each cell's
    /// border rect, so the background appears only where cells are. Example: row x 0, width 300 and
    /// a cell at x 100, width 80 give row x 100, width 80 for that paint. Geometry is restored in
    /// finally. Returns false for non-rows, rows without a background, or rows with no eligible
    /// cells, so the caller paints normally.
    /// </summary>
    private bool PaintRowBackgroundPerCell(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box row) {
        if (!((object)row is RallaLix.Engine.Html.Engine.Layout.BlockBox) || ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)row).kind.GetValueOrDefault() != RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW || !HasBackground(row.style)) {
            return false;
        }
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> cells = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>();
        RallaLix.Awt.Rectangle2D.Float rowRect;
        float savedX, savedY, savedWidth, savedHeight;
        foreach (RallaLix.Engine.Html.Engine.Layout.Box child in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.Box>)row.GetChildren()) {
            if (child is RallaLix.Engine.Html.Engine.Layout.BlockBox && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)child).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL) {
                // Cells whose style matches the same pair PaintBox uses to skip a subtree are left
                // out.
                if (child.style == null || !child.style.Is_(baa.bgq.jb(), baa.bgq.jB())) {
                    ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)cells).Add(child);
                }
            }
        }
        if (((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)cells).IsEmpty()) {
            return false;
        }
        rowRect = row.BorderRect();
        savedX = row.x;
        savedY = row.y;
        savedWidth = row.width;
        savedHeight = row.height;
        try {
            foreach (RallaLix.Engine.Html.Engine.Layout.Box cell in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.Box>)cells) {
                RallaLix.Awt.Rectangle2D.Float cellRect = cell.BorderRect();
                row.x = savedX + (cellRect.x - rowRect.x);
                row.y = savedY + (cellRect.y - rowRect.y);
                row.width = savedWidth + (cellRect.width - rowRect.width);
                row.height = savedHeight + (cellRect.height - rowRect.height);
                backgroundPainter.Paint(g, row);
            }
        } finally {
            row.x = savedX;
            row.y = savedY;
            row.width = savedWidth;
            row.height = savedHeight;
        }
        return true;
    }
    /// <summary>
    /// Boxes without a style paint no band background.
    /// </summary>
    private void PaintBackgroundBand(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Awt.Rectangle2D.Float band) {
        if (box.style == null) {
            return;
        }
        backgroundPainter.Paint(g, box, band);
    }
    /// <summary>
    /// True when the style has any visible border side, a table or cell with one particular style
    /// pair, an outline, a box shadow or a column rule. It only decides whether decorations are
    /// wrapped in artifacts.
    /// </summary>
    private static bool HasDecorations(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
        if (style == null) {
            return false;
        }
        string outlineStyle;
        RallaLix.Engine.Html.Engine.Css.CssValue shadow;
        string columnRuleStyle;
        foreach (string side in new string[]{baa.bgq.Mm(), baa.bgq.Lg(), baa.bgq.Mn(), baa.bgq.mb()}) {
            // Each side's style and width property names are built as prefix + side + suffix. A
            // side counts when its style is set, is neither of two excluded keywords, and its
            // width is above 0.
            string borderStyle = style.Keyword(baa.bgq.aho() + side + baa.bgq.ahP());
            if (!RallaLix.Java.Lang.JString.IsEmpty(borderStyle) && !RallaLix.Java.Lang.JString.Equals(borderStyle, (object)baa.bgq.jB()) && !RallaLix.Java.Lang.JString.Equals(borderStyle, (object)baa.bgq.KM()) && style.Length(baa.bgq.aho() + side + baa.bgq.ajT(), 0f, 0f) > 0f) {
                return true;
            }
        }
        if (box is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
            System.Nullable<RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind> kind = ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).kind;
            if (kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE || kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL) {
                if (style.Is_(baa.bgq.ahS(), baa.bgq.ahs())) {
                    return true;
                }
            }
        }
        outlineStyle = style.Keyword(baa.bgq.aJp());
        if (!RallaLix.Java.Lang.JString.IsEmpty(outlineStyle) && !RallaLix.Java.Lang.JString.Equals(outlineStyle, (object)baa.bgq.jB()) && style.Length(baa.bgq.aJQ(), 0f, 0f) > 0f) {
            return true;
        }
        shadow = style.Get(baa.bgq.aHE());
        if (shadow != null && !shadow.IsNone()) {
            return true;
        }
        columnRuleStyle = style.Keyword(baa.bgq.ajt());
        return !RallaLix.Java.Lang.JString.IsEmpty(columnRuleStyle) && !RallaLix.Java.Lang.JString.Equals(columnRuleStyle, (object)baa.bgq.jB()) && !RallaLix.Java.Lang.JString.Equals(columnRuleStyle, (object)baa.bgq.KM());
    }
    /// <summary>
    /// True when the background colour is not fully transparent, or when a background image value
    /// is present and not none.
    /// </summary>
    private static bool HasBackground(RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
        if (style == null) {
            return false;
        }
        if (style.Color(baa.bgq.aar()).GetAlpha() > 0) {
            return true;
        }
        RallaLix.Engine.Html.Engine.Css.CssValue image = style.Get(baa.bgq.aHa());
        return image != null && !image.IsNone();
    }
    /// <summary>
    /// Sums the margin heights of caption children on one side. Captions matching the style pair
    /// baa.bgq.ajU()/Mn() count when above is false, and all others count when above is true.
    /// Example: captions of 20 (not matching) and 30 (matching) give 20 above and 30 below.
    /// </summary>
    private static float CaptionHeight(RallaLix.Engine.Html.Engine.Layout.BlockBox table, bool above) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> children = table.GetChildren();
        float height = 0f;
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)children).Size(); i++) {
            RallaLix.Engine.Html.Engine.Layout.Box child = children.Get(i);
            if (child is RallaLix.Engine.Html.Engine.Layout.BlockBox && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)child).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CAPTION) {
                if ((child.style != null && child.style.Is_(baa.bgq.ajU(), baa.bgq.Mn())) != above) {
                    height += child.MarginRect().height;
                }
            }
        }
        return height;
    }
    /// <summary>
    /// True when either overflow axis keyword is one of the four values accepted by
    /// IsClippingValue.
    /// </summary>
    private static bool ClipsOverflow(RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
        string overflowX = style.Keyword(baa.bgq.aaQ());
        string overflowY = style.Keyword(baa.bgq.aaR());
        return IsClippingValue(overflowX) || IsClippingValue(overflowY);
    }
    private static bool IsClippingValue(string value) {
        return RallaLix.Java.Lang.JString.Equals(value, (object)baa.bgq.KM()) || RallaLix.Java.Lang.JString.Equals(value, (object)baa.bgq.aju()) || RallaLix.Java.Lang.JString.Equals(value, (object)baa.bgq.mf()) || RallaLix.Java.Lang.JString.Equals(value, (object)baa.bgq.ajV());
    }
    /// <summary>
    /// Paint order for blocks with lines: negative z-index children, floats, inline backgrounds and
    /// borders, in-flow children, line text, then positioned children (queued or painted). Inline
    /// backgrounds therefore sit under in-flow blocks, and text sits above them.
    /// </summary>
    private void PaintBlockLayers(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>[] layers = ChildLayers((RallaLix.Engine.Html.Engine.Layout.Box)block);
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> inFlow = layers[0];
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> floats = layers[1];
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> positioned = layers[2];
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> negative = layers[3];
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)negative).Size(); i++) {
            this.PaintBox(g, negative.Get(i));
        }
        this.PaintInFlow(g, (RallaLix.Engine.Html.Engine.Layout.Box)block, floats);
        this.PaintLines(g, block, true, false);
        this.PaintInFlow(g, (RallaLix.Engine.Html.Engine.Layout.Box)block, inFlow);
        this.PaintLines(g, block, false, true);
        this.QueueOrPaint(g, positioned);
    }
    /// <summary>
    /// Paint order for boxes without line boxes: negative z-index children, in-flow children
    /// (deferred for flex and grid when deferral is on), floats, then positioned children.
    /// </summary>
    private void PaintChildren(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>[] layers = ChildLayers(box);
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> inFlow = layers[0];
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> floats = layers[1];
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> positioned = layers[2];
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> negative = layers[3];
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)negative).Size(); i++) {
            this.PaintBox(g, negative.Get(i));
        }
        if ((object)deferredItems != null && IsFlexOrGrid(box)) {
            ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)deferredItems).AddAll((System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Layout.Box>)inFlow);
        } else {
            this.PaintInFlow(g, box, inFlow);
        }
        this.PaintInFlow(g, box, floats);
        this.QueueOrPaint(g, positioned);
    }
    /// <summary>
    /// Splits children into the four layers once per box and caches them. Flex and grid in-flow
    /// children are sorted by order value, and the negative and positioned layers are sorted by
    /// z-index.
    /// </summary>
    private RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>[] ChildLayers(RallaLix.Engine.Html.Engine.Layout.Box box) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>[] layers = layerCache.Get((object)box);
        if ((object)layers != null) {
            return layers;
        }
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> inFlow = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)box.GetChildren()).Size());
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> floats = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0);
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> positioned = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0);
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> negative = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0);
        this.SplitChildren(box, inFlow, floats, positioned, negative);
        if ((object)box is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
            if (((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.GRID || ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.FLEX) {
                RallaLix.Java.Util.Collections.Sort<RallaLix.Engine.Html.Engine.Layout.Box>(inFlow, (RallaLix.Java.Util.Comparator<RallaLix.Engine.Html.Engine.Layout.Box>)new Painter.Anon_Comparator_3(this));
            }
        }
        SortByZIndex(negative);
        SortByZIndex(positioned);
        layers = new RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box>[]{inFlow, floats, positioned, negative};
        layerCache.Put(box, layers);
        return layers;
    }
    private static bool IsFlexOrGrid(RallaLix.Engine.Html.Engine.Layout.Box box) {
        return (object)box is RallaLix.Engine.Html.Engine.Layout.BlockBox && (((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.GRID || ((RallaLix.Engine.Html.Engine.Layout.BlockBox)(object)box).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.FLEX);
    }
    /// <summary>
    /// Rounds a numeric order value; any other value, or no style, gives 0.
    /// </summary>
    private static int OrderOf(RallaLix.Engine.Html.Engine.Layout.Box box) {
        RallaLix.Engine.Html.Engine.Css.CssValue order = box.style != null ? box.style.Get(baa.bgq.ajv()) : null;
        if (!((object)order is RallaLix.Engine.Html.Engine.Css.CssValue.Num)) {
            return 0;
        }
        return RallaLix.Java.Lang.JMath.Round(((RallaLix.Engine.Html.Engine.Css.CssValue.Num)(object)order).value);
    }
    /// <summary>
    /// Distributes children into layers. Text boxes are skipped because lines paint them, and
    /// inline boxes are flattened so their children join the same lists. A positioned child, or a
    /// child with an explicit z-index inside a flex or grid box, goes to negative when that z-index
    /// is below 0 and to positioned otherwise. The remaining children go to floats or inFlow.
    /// </summary>
    private void SplitChildren(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> inFlow, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> floats, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> positioned, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> negative) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> children = box.GetChildren();
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)children).Size(); i++) {
            RallaLix.Engine.Html.Engine.Layout.Box child = children.Get(i);
            if (!((object)child is RallaLix.Engine.Html.Engine.Layout.TextBox)) {
                if ((object)child is RallaLix.Engine.Html.Engine.Layout.InlineBox) {
                    this.SplitChildren(child, inFlow, floats, positioned, negative);
                } else {
                    if (child.style != null) {
                        // Inside the recursion, box is the inline being flattened, so the flex or
                        // grid test applies to it rather than to the outer parent.
                        if (child.style.IsPositioned() || IsFlexOrGrid(box) && !child.style.HasAutoZIndex()) {
                            if (!child.style.HasAutoZIndex() && child.style.ZIndex() < 0) {
                                ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)negative).Add(child);
                                continue;
                            }
                            ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)positioned).Add(child);
                            continue;
                        }
                    }
                    if (child.IsFloating()) {
                        ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)floats).Add(child);
                    } else {
                        ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)inFlow).Add(child);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sorts by z-index, treating auto or a missing style as 0, and breaks ties by original
    /// position, so source order is kept among equal z-indexes. Example: A z 2, B auto, C z -1, D z
    /// 2 sorts to C, B, A, D.
    /// </summary>
    private static void SortByZIndex(RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> boxes) {
        if (((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)boxes).Size() < 2) {
            return;
        }
        RallaLix.Java.Util.Map<RallaLix.Engine.Html.Engine.Layout.Box, System.Nullable<int>> order = new RallaLix.Java.Util.IdentityHashMap<RallaLix.Engine.Html.Engine.Layout.Box, System.Nullable<int>>();
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.Box>)boxes).Size(); i++) {
            order.Put(boxes.Get(i), RallaLix.Java.Lang.JInteger.ValueOf(i));
        }
        RallaLix.Java.Util.Collections.Sort<RallaLix.Engine.Html.Engine.Layout.Box>(boxes, (RallaLix.Java.Util.Comparator<RallaLix.Engine.Html.Engine.Layout.Box>)new Painter.Anon_Comparator_4(order));
    }
    /// <summary>
    /// Builds the box transform about its origin: translate to the origin, apply each recognised
    /// function left to right, then translate back. Returns null when the value is absent, none, or
    /// has no recognised function. Example: a border rect 0,0,100,50 with an origin resolving to
    /// its centre turns about 50,25.
    /// </summary>
    public static RallaLix.Awt.AffineTransform TransformOf(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Engine.Html.Engine.Css.ComputedStyle s) {
        RallaLix.Engine.Html.Engine.Css.CssValue value = s.Get(baa.bgq.jS());
        if (value == null || value.IsNone()) {
            return null;
        }
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> functions = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.CssValue>(2);
        // A value list contributes each of its items as a function; a single value is taken as the
        // only one.
        if ((object)value is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList) {
            ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)functions).AddAll((System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Css.CssValue>)((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)(object)value).items);
        } else {
            ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)functions).Add(value);
        }
        RallaLix.Awt.Rectangle2D.Float rect = box.BorderRect();
        float originX = rect.x + OriginOffset(s.Get(baa.bgq.ajW()), rect.width);
        float originY = rect.y + OriginOffset(s.Get(baa.bgq.ajw()), rect.height);
        RallaLix.Awt.AffineTransform transform = new RallaLix.Awt.AffineTransform();
        transform.Translate((double)originX, (double)originY);
        bool applied = false;
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)functions).Size(); i++) {
            if ((object)functions.Get(i) is RallaLix.Engine.Html.Engine.Css.CssValue.Function) {
                RallaLix.Engine.Html.Engine.Css.CssValue.Function function = (RallaLix.Engine.Html.Engine.Css.CssValue.Function)(object)functions.Get(i);
                applied |= ApplyTransformFunction(transform, function, rect);
            }
        }
        if (!applied) {
            return null;
        }
        transform.Translate((double)(-originX), (double)(-originY));
        return transform;
    }
    /// <summary>
    /// Keywords baa.bgq.mb() and Mm() give 0, Lg() and Mn() give the full size, and any other
    /// keyword gives half. Non-keywords are resolved against size, with half as the default.
    /// </summary>
    private static float OriginOffset(RallaLix.Engine.Html.Engine.Css.CssValue value, float size) {
        if ((object)value is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword) {
            string keyword = ((RallaLix.Engine.Html.Engine.Css.CssValue.Keyword)(object)value).Lower();
            if (RallaLix.Java.Lang.JString.Equals(keyword, (object)baa.bgq.mb()) || RallaLix.Java.Lang.JString.Equals(keyword, (object)baa.bgq.Mm())) {
                return 0f;
            }
            if (RallaLix.Java.Lang.JString.Equals(keyword, (object)baa.bgq.Lg()) || RallaLix.Java.Lang.JString.Equals(keyword, (object)baa.bgq.Mn())) {
                return size;
            }
            return size / 2f;
        }
        return RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(value, size, size / 2f);
    }
    /// <summary>
    /// Appends one transform function to transform and reports whether it was recognised. x lengths
    /// resolve against the box width and y lengths against its height. Unknown names, and the
    /// matrix name with fewer than six arguments, return false and leave transform unchanged.
    /// </summary>
    private static bool ApplyTransformFunction(RallaLix.Awt.AffineTransform transform, RallaLix.Engine.Html.Engine.Css.CssValue.Function function, RallaLix.Awt.Rectangle2D.Float rect) {
        string name = function.name;
        float x = LengthArg(function, 0, rect.width);
        float y = LengthArg(function, 1, rect.height);
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.ajX())) {
            // With one argument the y move is 0, even though y was resolved.
            transform.Translate(x, (double)(function.ArgCount() > 1 ? y : 0f));
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.ajx())) {
            transform.Translate((double)x, 0d);
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.ajY())) {
            // The single argument is resolved against the height, and the move is applied on the y
            // axis.
            transform.Translate(0d, (double)LengthArg(function, 0, rect.height));
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.aIU())) {
            float scaleX = NumberArg(function, 0, 1f);
            // A single scale argument scales both axes equally; missing or non-numeric arguments
            // default to 1.
            float scaleY = function.ArgCount() > 1 ? NumberArg(function, 1, 1f) : scaleX;
            transform.Scale((double)scaleX, (double)scaleY);
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.ajy())) {
            transform.Scale((double)NumberArg(function, 0, 1f), 1d);
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.ajZ())) {
            transform.Scale(1d, (double)NumberArg(function, 0, 1f));
            return true;
        }
        // Two names both rotate by the first angle, converted from degrees to radians.
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.aIX()) || RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.ajz())) {
            transform.Rotate(RallaLix.Java.Lang.JMath.ToRadians((double)AngleArg(function, 0)));
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.aKA())) {
            double shearX = RallaLix.Java.Lang.JMath.Tan(RallaLix.Java.Lang.JMath.ToRadians((double)AngleArg(function, 0)));
            // Shear factors are the tangents of the angles, and without a second argument the y
            // shear is 0. Example: 45 degrees gives an x shear of 1.
            double shearY = function.ArgCount() > 1 ? RallaLix.Java.Lang.JMath.Tan(RallaLix.Java.Lang.JMath.ToRadians((double)AngleArg(function, 1))) : 0d;
            transform.Shear(shearX, shearY);
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.aKa())) {
            transform.Shear(RallaLix.Java.Lang.JMath.Tan(RallaLix.Java.Lang.JMath.ToRadians((double)AngleArg(function, 0))), 0d);
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.aKB())) {
            transform.Shear(0d, RallaLix.Java.Lang.JMath.Tan(RallaLix.Java.Lang.JMath.ToRadians((double)AngleArg(function, 0))));
            return true;
        }
        if (RallaLix.Java.Lang.JString.Equals(name, (object)baa.bgq.aKb()) && function.ArgCount() >= 6) {
            // The six numbers are the matrix entries in AffineTransform constructor order. Each
            // non-numeric argument falls back to its identity-matrix value.
            transform.Concatenate(new RallaLix.Awt.AffineTransform(NumberArg(function, 0, 1f), NumberArg(function, 1, 0f), NumberArg(function, 2, 0f), NumberArg(function, 3, 1f), NumberArg(function, 4, 0f), NumberArg(function, 5, 0f)));
            return true;
        }
        return false;
    }
    /// <summary>
    /// A missing argument counts as 0; otherwise it is resolved against reference with 0 as
    /// default.
    /// </summary>
    private static float LengthArg(RallaLix.Engine.Html.Engine.Css.CssValue.Function function, int index, float reference) {
        RallaLix.Engine.Html.Engine.Css.CssValue arg = function.Arg(index);
        if (arg == null) {
            return 0f;
        }
        return RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(arg, reference, 0f);
    }
    /// <summary>
    /// Numbers are used as they are, plain lengths by their value, and percentages divided by 100
    /// (50% gives 0.5). Other values give fallback.
    /// </summary>
    private static float NumberArg(RallaLix.Engine.Html.Engine.Css.CssValue.Function function, int index, float fallback) {
        RallaLix.Engine.Html.Engine.Css.CssValue arg = function.Arg(index);
        if ((object)arg is RallaLix.Engine.Html.Engine.Css.CssValue.Num) {
            return ((RallaLix.Engine.Html.Engine.Css.CssValue.Num)(object)arg).value;
        }
        if ((object)arg is RallaLix.Engine.Html.Engine.Css.CssValue.Length) {
            RallaLix.Engine.Html.Engine.Css.CssValue.Length length = (RallaLix.Engine.Html.Engine.Css.CssValue.Length)(object)arg;
            if (!length.IsPercentage()) {
                return length.value;
            }
            return length.value / 100f;
        }
        return fallback;
    }
    /// <summary>
    /// Angle units are converted to degrees, while other lengths and plain numbers are taken as
    /// degrees already. Anything else gives 0.
    /// </summary>
    private static float AngleArg(RallaLix.Engine.Html.Engine.Css.CssValue.Function function, int index) {
        RallaLix.Engine.Html.Engine.Css.CssValue arg = function.Arg(index);
        if ((object)arg is RallaLix.Engine.Html.Engine.Css.CssValue.Length) {
            RallaLix.Engine.Html.Engine.Css.CssValue.Length length = (RallaLix.Engine.Html.Engine.Css.CssValue.Length)(object)arg;
            if (UnitMembers.IsAngle(length.unit)) {
                return UnitMembers.ToDegrees(length.unit, length.value);
            }
            return length.value;
        }
        if ((object)arg is RallaLix.Engine.Html.Engine.Css.CssValue.Num) {
            return ((RallaLix.Engine.Html.Engine.Css.CssValue.Num)(object)arg).value;
        }
        return 0f;
    }
    /// <summary>
    /// Paints both the inline backgrounds and the text of every visible line.
    /// </summary>
    private void PaintLines(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block) {
        this.PaintLines(g, block, true, true);
    }
    /// <summary>
    /// Paints line backgrounds, text or both for the lines visible in the band, testing visibility
    /// with line positions shifted by the block's relOffsetY.
    /// </summary>
    private void PaintLines(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block, bool backgrounds, bool text) {
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.LineBox>)block.lines).Size(); i++) {
            RallaLix.Engine.Html.Engine.Layout.LineBox line = block.lines.Get(i);
            // relOffsetY is subtracted only for the visibility test; fragments are still drawn at
            // their own coordinates.
            float top = line.y - block.relOffsetY;
            float bottom = line.Bottom() - block.relOffsetY;
            if (this.IsBandVisible(top, bottom)) {
                if ((object)paintClip != null && bottom - top <= ((RallaLix.Awt.RectangularShape)paintClip).GetHeight() && IsInFloat((RallaLix.Engine.Html.Engine.Layout.Box)block)) {
                    double middle = (top + bottom) / 2d;
                    if (middle < ((RallaLix.Awt.RectangularShape)paintClip).GetMinY() || middle >= ((RallaLix.Awt.RectangularShape)paintClip).GetMaxY()) {
                        continue;
                    }
                }
                if (backgrounds) {
                    this.PaintInlineBackgrounds(g, line);
                }
                if (text) {
                    // Without tagging, all fragments of the line are painted at once; with
                    // tagging, runs are wrapped in text or link spans.
                    if (tagContext == null) {
                        this.PaintFragments(g, block, line, 0, ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)line.fragments).Size());
                    } else {
                        this.PaintTaggedLine(g, block, line);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Groups consecutive text fragments that share the same link element, or have none, into one
    /// span. Fragments without text are stepped over without ending a run. The span width runs from
    /// the first fragment's x to the right edge of the last text fragment, and its height is the
    /// first fragment's baseline plus 1.
    /// </summary>
    private void PaintTaggedLine(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block, RallaLix.Engine.Html.Engine.Layout.LineBox line) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.InlineFragment> fragments = line.fragments;
        int start = 0;
        while (start < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)fragments).Size()) {
            RallaLix.Engine.Html.Engine.Layout.InlineFragment first = fragments.Get(start);
            if (first.text == null) {
                start++;
            } else {
                RallaLix.Engine.Html.Engine.Dom.Element link = LinkOf(first);
                float right = first.x + first.width;
                int end = start + 1;
                string language;
                float width;
                int id;
                while (end < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)fragments).Size()) {
                    RallaLix.Engine.Html.Engine.Layout.InlineFragment next = fragments.Get(end);
                    if (next.text == null) {
                        end++;
                    } else {
                        // A change of link element ends the run; links are compared by reference.
                        if ((object)LinkOf(next) != (object)link) {
                            break;
                        }
                        right = next.x + next.width;
                        end++;
                    }
                }
                // The language comes from the first fragment's box element, so the whole run takes
                // that box's language.
                language = first.box == null ? null : LanguageOf(first.box.element);
                width = right - first.x;
                // A fresh ID per run ties the start call to its matching end call.
                id = tagContext.GetNewID();
                try {
                    if (link != null) {
                        string href = link.GetAttribute(baa.bgq.jr());
                        string title = link.GetAttribute(baa.bgq.DA());
                        tagContext.StartHyperlink(href, true, title == null ? baa.bgq.M() : title, width, first.baseline + 1f, id, language, null);
                    } else {
                        tagContext.StartText(null, width, first.baseline + 1f, id, language, null);
                    }
                } catch (System.IO.IOException) {
                }
                // PaintFragments receives the whole run range and skips fragments without text
                // itself.
                this.PaintFragments(g, block, line, start, end);
                if (link != null) {
                    tagContext.EndHyperlink(true, id);
                } else {
                    tagContext.EndText(id);
                }
                start = end;
            }
        }
    }
    /// <summary>
    /// Draws a vertical run glyph by glyph. Glyphs with an atom are skipped, and the rest are drawn
    /// only when their midpoint lies in the band. Each glyph sets its font and colour and is drawn
    /// in one of four modes; the transform is restored after it.
    /// </summary>
    private void PaintVerticalGlyphs(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.VerticalGlyph> glyphs = block.verticalGlyphs;
        for (int index = 0; index < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.VerticalGlyph>)glyphs).Size(); index++) {
            RallaLix.Engine.Html.Engine.Layout.VerticalGlyph glyph = glyphs.Get(index);
            if (glyph.atom == null) {
                float top = glyph.y - block.relOffsetY;
                float bottom = top + glyph.advance;
                if (this.IsBandVisible(top, bottom)) {
                    float middle = (top + bottom) / 2f;
                    if ((object)paintClip == null || !(middle < ((RallaLix.Awt.RectangularShape)paintClip).GetMinY()) && !(middle >= ((RallaLix.Awt.RectangularShape)paintClip).GetMaxY())) {
                        RallaLix.Awt.Font font = glyph.font;
                        float ascent = context.measurer.Ascent(font);
                        float descent = context.measurer.Descent(font);
                        float textWidth = context.measurer.StringWidth(font, glyph.ch, glyph.rtl);
                        ((RallaLix.Awt.Graphics)g).SetFont(font);
                        ((RallaLix.Awt.Graphics)g).SetColor(glyph.color);
                        RallaLix.Awt.AffineTransform savedTransform = g.GetTransform();
                        // Combined glyphs are centred in the cell and squeezed horizontally to at
                        // most the font size. Example: font size 16 and text width 24 give a
                        // squeeze of 16/24.
                        if (glyph.combined) {
                            float fontSize = font.GetSize2D();
                            float squeeze = textWidth > fontSize ? fontSize / textWidth : 1f;
                            float centerX = glyph.x + glyph.cellWidth / 2f;
                            float baselineY = glyph.y + (glyph.advance + ascent - descent) / 2f;
                            g.Translate((double)centerX, (double)baselineY);
                            g.Scale((double)squeeze, 1d);
                            DrawText(g, glyph.ch, -textWidth / 2f, 0f, false);
                        } else if (glyph.rotated) {
                            float centerX = glyph.x + glyph.cellWidth / 2f;
                            float centerY = glyph.y + glyph.advance / 2f;
                            g.Translate((double)centerX, (double)centerY);
                            g.Rotate(glyph.counterClockwise ? -1.5707963267948966 : 1.5707963267948966);
                            // A kerning font is derived only for non-PDF output, when the measurer
                            // kerns, for text longer than one character, and for fonts that are
                            // not FeatureFont.
                            if (!((object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D) && context.measurer.IsKerning() && RallaLix.Java.Lang.JString.Length(glyph.ch) > 1 && !((object)font is RallaLix.Engine.Fonts.FeatureFont)) {
                                ((RallaLix.Awt.Graphics)g).SetFont(font.DeriveFont<int>(RallaLix.Java.Util.Collections.SingletonMap<RallaLix.Awt.TextAttribute, int>(RallaLix.Awt.TextAttribute.KERNING, RallaLix.Awt.TextAttribute.KERNING_ON)));
                            }
                            DrawText(g, glyph.ch, -textWidth / 2f, (ascent - descent) / 2f, glyph.rtl);
                        } else if (glyph.verticalGlyph >= 0) {
                            RallaLix.Awt.GlyphVector vector = font.CreateGlyphVector(g.GetFontRenderContext(), new int[]{glyph.verticalGlyph});
                            float glyphAdvance = (float)vector.GetGlyphMetrics(0).GetAdvanceX();
                            float drawX = glyph.x + (glyph.cellWidth - glyphAdvance) / 2f;
                            // An origin of 0 or more gives the baseline directly. Otherwise the
                            // glyph is centred: advance 16, ascent 12 and descent 4 give a
                            // baseline at y + 12.
                            float drawY = glyph.origin >= 0f ? glyph.y + glyph.origin : glyph.y + (glyph.advance + ascent - descent) / 2f;
                            if ((object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D) {
                                ((RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D)(object)g).DrawGlyph(glyph.ch, glyph.verticalGlyph, drawX, drawY);
                            } else {
                                g.DrawGlyphVector(vector, drawX, drawY);
                            }
                        } else {
                            // Upright text is centred in the cell by its measured width.
                            float drawX = glyph.x + (glyph.cellWidth - textWidth) / 2f;
                            float drawY = glyph.origin >= 0f ? glyph.y + glyph.origin : glyph.y + (glyph.advance + ascent - descent) / 2f;
                            g.DrawString(glyph.ch, drawX, drawY);
                        }
                        g.SetTransform(savedTransform);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Paints the backgrounds and borders of inline boxes on one line. Each inline box with
    /// fragments here, directly or as an ancestor, is painted once. Its span is the horizontal
    /// range of those fragments, and its height is its font's ascent plus descent around the first
    /// fragment's baseline. The box geometry is changed temporarily and restored in finally.
    /// </summary>
    private void PaintInlineBackgrounds(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.LineBox line) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.InlineBox> inlines = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.InlineBox>(2);
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)line.fragments).Size(); i++) {
            RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment = line.fragments.Get(i);
            if ((object)fragment.ancestors != null) {
                for (int j = 0; j < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)fragment.ancestors).Size(); j++) {
                    RallaLix.Engine.Html.Engine.Layout.InlineBox ancestor = fragment.ancestors.Get(j);
                    // Boxes are gathered in first-seen order, and a fragment's listed ancestors
                    // come before its own box.
                    if (!ContainsBox(inlines, ancestor)) {
                        ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)inlines).Add(ancestor);
                    }
                }
                if ((object)fragment.box is RallaLix.Engine.Html.Engine.Layout.InlineBox && !ContainsBox(inlines, (RallaLix.Engine.Html.Engine.Layout.InlineBox)(object)fragment.box)) {
                    ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)inlines).Add((RallaLix.Engine.Html.Engine.Layout.InlineBox)(object)fragment.box);
                }
            }
        }
        for (int index = 0; index < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)inlines).Size(); index++) {
            RallaLix.Engine.Html.Engine.Layout.InlineBox inline = inlines.Get(index);
            float left = float.MaxValue;
            float right = float.MinValue;
            float baselineY = line.y + line.baseline;
            bool starts = false;
            bool ends = false;
            RallaLix.Engine.Html.Engine.Css.ComputedStyle style;
            RallaLix.Awt.Font font;
            float ascent, descent, top, height;
            RallaLix.Engine.Html.Engine.Layout.Edges savedBorder, savedPadding;
            float savedX, savedY, savedWidth, savedHeight;
            for (int k = 0; k < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineFragment>)line.fragments).Size(); k++) {
                RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment = line.fragments.Get(k);
                if ((object)fragment.box == (object)inline ? true : (object)fragment.ancestors != null && ContainsBox(fragment.ancestors, inline)) {
                    if ((object)fragment.box == (object)inline) {
                        starts |= fragment.startsBox;
                        ends |= fragment.endsBox;
                    }
                    // left above right means no fragment has been seen yet, so the first match
                    // sets the baseline.
                    if (left > right) {
                        baselineY = fragment.y + fragment.baseline;
                    }
                    left = RallaLix.Java.Lang.JMath.Min(left, fragment.x);
                    right = RallaLix.Java.Lang.JMath.Max(right, fragment.x + fragment.width);
                }
            }
            if (!(left > right)) {
                style = inline.style;
                font = context.fonts.Resolve(style);
                ascent = context.measurer.Ascent(font);
                descent = context.measurer.Descent(font);
                // The painted height is the font's ascent plus descent, not the line height.
                top = baselineY - ascent;
                height = ascent + descent;
                savedBorder = inline.border;
                savedPadding = inline.padding;
                savedX = inline.x;
                savedY = inline.y;
                savedWidth = inline.width;
                savedHeight = inline.height;
                // Unless either style test with baa.bgq.aKc() holds, or the box both starts and
                // ends on this line, border and padding are zeroed where the box continues on
                // another line. That is its start side when it does not start here and its end
                // side when it does not end here, with the two side names swapped for
                // right-to-left text.
                if (!(style.Is_(baa.bgq.aKC(), baa.bgq.aKc()) || style.Is_(baa.bgq.aKD(), baa.bgq.aKc())) && !(starts & ends)) {
                    bool rtl = style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
                    // The edges are copied, so the box's own Edges objects are not altered.
                    RallaLix.Engine.Html.Engine.Layout.Edges border = savedBorder.Copy();
                    RallaLix.Engine.Html.Engine.Layout.Edges padding = savedPadding.Copy();
                    if (!starts) {
                        border.Set(rtl ? baa.bgq.Lg() : baa.bgq.mb(), 0f);
                        padding.Set(rtl ? baa.bgq.Lg() : baa.bgq.mb(), 0f);
                    }
                    if (!ends) {
                        border.Set(rtl ? baa.bgq.mb() : baa.bgq.Lg(), 0f);
                        padding.Set(rtl ? baa.bgq.mb() : baa.bgq.Lg(), 0f);
                    }
                    inline.border = border;
                    inline.padding = padding;
                }
                try {
                    // The content box is placed so that the border box starts at left. Example:
                    // span 10–110 with padding 4 and border 1 on each side gives x 15 and width
                    // 90.
                    inline.x = left + inline.padding.left + inline.border.left;
                    inline.y = top;
                    inline.width = RallaLix.Java.Lang.JMath.Max(0f, right - left - inline.padding.Horizontal() - inline.border.Horizontal());
                    inline.height = height;
                    // Hidden inline boxes still set the span but paint nothing.
                    if (style.IsVisible()) {
                        backgroundPainter.Paint(g, (RallaLix.Engine.Html.Engine.Layout.Box)inline);
                        BorderPainter.Paint(g, (RallaLix.Engine.Html.Engine.Layout.Box)inline, context.useBrowserAccurateBevelColors);
                    }
                } finally {
                    inline.border = savedBorder;
                    inline.padding = savedPadding;
                    inline.x = savedX;
                    inline.y = savedY;
                    inline.width = savedWidth;
                    inline.height = savedHeight;
                }
            }
        }
    }
    /// <summary>
    /// Compares by reference, so a box equal to another by value is still counted separately.
    /// </summary>
    private static bool ContainsBox(RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.InlineBox> boxes, RallaLix.Engine.Html.Engine.Layout.InlineBox box) {
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)boxes).Size(); i++) {
            if ((object)boxes.Get(i) == (object)box) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Paints fragments from to to-1. For PdfGraphics2D, adjacent mergeable fragments are drawn as
    /// one string when they share box, font instance, bidi level, y and baseline, touch within
    /// 0.01, and the measured joined width matches the summed widths within 0.05. Example: "Hel" at
    /// x 0, width 20 and "lo" at 20, width 12 merge if "Hello" measures 31.95–32.05.
    /// </summary>
    private void PaintFragments(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block, RallaLix.Engine.Html.Engine.Layout.LineBox line, int from, int to) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.InlineFragment> fragments = line.fragments;
        bool pdf = (object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D;
        int index = from;
        while (index < to) {
            RallaLix.Engine.Html.Engine.Layout.InlineFragment first = fragments.Get(index);
            if (first.text == null) {
                index++;
            } else if (!pdf || !this.CanMerge(block, first)) {
                this.PaintFragment(g, block, line, first);
                index++;
            } else {
                RallaLix.Java.Lang.StringBuilder text = new RallaLix.Java.Lang.StringBuilder(first.text);
                float right = first.x + first.width;
                RallaLix.Engine.Html.Engine.Layout.InlineFragment last = first;
                int next = index + 1;
                RallaLix.Awt.Font font = null;
                for (; next < to; next++) {
                    RallaLix.Engine.Html.Engine.Layout.InlineFragment candidate = fragments.Get(next);
                    // Each candidate is compared with the first fragment for the shared fields and
                    // with the running right edge for position.
                    if (candidate.text == null || (object)candidate.box != (object)first.box || (object)candidate.font != (object)first.font || candidate.bidiLevel != first.bidiLevel || RallaLix.Java.Lang.JMath.Abs(candidate.y - first.y) > 0.01f || RallaLix.Java.Lang.JMath.Abs(candidate.baseline - first.baseline) > 0.01f || RallaLix.Java.Lang.JMath.Abs(candidate.x - right) > 0.01f || !this.CanMerge(block, candidate)) {
                        break;
                    }
                    float mergedWidth;
                    if ((object)font == null) {
                        RallaLix.Engine.Html.Engine.Css.ComputedStyle style = first.box != null && first.box.style != null ? first.box.style : block.style;
                        // The font for the width check is resolved once per run, from the first
                        // fragment's font, else its style, else the block style.
                        font = (object)first.font != null ? first.font : context.fonts.Resolve(style);
                    }
                    mergedWidth = context.measurer.StringWidth(font, ((object)text).ToString() + candidate.text);
                    // Stops merging when the joined text would measure differently from the
                    // separate pieces, which would shift later glyphs.
                    if (RallaLix.Java.Lang.JMath.Abs(first.x + mergedWidth - (right + candidate.width)) > 0.05f) {
                        break;
                    }
                    text.Append(candidate.text);
                    right += candidate.width;
                    last = candidate;
                }
                // A run of one fragment is painted as the original. Longer runs use a new fragment
                // that copies the first fragment's fields, taking startsBox from the first and
                // endsBox from the last.
                if ((object)last == (object)first) {
                    this.PaintFragment(g, block, line, first);
                } else {
                    RallaLix.Engine.Html.Engine.Layout.InlineFragment merged = new RallaLix.Engine.Html.Engine.Layout.InlineFragment();
                    merged.box = first.box;
                    merged.text = ((object)text).ToString();
                    merged.x = first.x;
                    merged.y = first.y;
                    merged.width = right - first.x;
                    merged.height = first.height;
                    merged.baseline = first.baseline;
                    merged.bidiLevel = first.bidiLevel;
                    merged.font = first.font;
                    merged.ancestors = first.ancestors;
                    merged.startsBox = first.startsBox;
                    merged.endsBox = last.endsBox;
                    this.PaintFragment(g, block, line, merged);
                }
                index = next;
            }
        }
    }
    /// <summary>
    /// Refuses fragments that need per-fragment handling. These are right-to-left bidi levels,
    /// justification, static position markers, nonzero letter spacing, text shadows, and contents
    /// or page-number ancestors whose text gets replaced. It also refuses fonts that cannot show
    /// all the characters when the font set keeps missing ones apart.
    /// </summary>
    private bool CanMerge(RallaLix.Engine.Html.Engine.Layout.BlockBox block, RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment) {
        if ((fragment.bidiLevel & 1) != 0 || fragment.justification != 0f || fragment.staticPositionMarker) {
            return false;
        }
        RallaLix.Engine.Html.Engine.Css.ComputedStyle style = fragment.box != null && fragment.box.style != null ? fragment.box.style : block.style;
        // This is the same property PaintFragment reads as letterSpacing, and baa.bgq.aKd() below
        // is the shadow property it reads.
        if (style.Length(baa.bgq.aHr(), 0f, 0f) != 0f) {
            return false;
        }
        RallaLix.Engine.Html.Engine.Css.CssValue shadow = style.Get(baa.bgq.aKd());
        if (shadow != null && !shadow.IsNone()) {
            return false;
        }
        if (tocResolver != null && FindAncestor(fragment, baa.bgq.aIN()) != null) {
            return false;
        }
        if (pageNumberResolver != null && FindAncestor(fragment, baa.bgq.aiI()) != null) {
            return false;
        }
        if ((object)fragment.font != null && fragment.text != null && !context.fonts.CanDisplayAll(fragment.font, fragment.text) && context.fonts.KeepsMissingApart(fragment.font)) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// When true, PaintFragment and text markers in PaintMarker draw nothing, except fragments
    /// inside a form control as found by InFormControl.
    /// </summary>
    public virtual void SetTextSuppressed(bool suppressed) {
        textSuppressed = suppressed;
    }
    public virtual bool IsTextSuppressed() {
        return textSuppressed;
    }
    /// <summary>
    /// True when the box or an ancestor has one of four tag names. Tag baa.bgq.aaL() is the one
    /// PaintReplacedContent routes to PaintInput.
    /// </summary>
    public static bool InFormControl(RallaLix.Engine.Html.Engine.Layout.Box b) {
        for (; b != null; b = b.parent) {
            if (b.element != null) {
                string tagName = b.element.GetTagName();
                if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aKE()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aHi()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aHI()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aaL())) {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Draws one text fragment. It first replaces the text for contents or page-number ancestors,
    /// then paints shadows, the text itself (character by character when letter spacing is set) and
    /// decorations.
    /// </summary>
    private void PaintFragment(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block, RallaLix.Engine.Html.Engine.Layout.LineBox line, RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment) {
        if (textSuppressed) {
            // Under suppression, text is kept only inside form controls; the block stands in when
            // the fragment has no box.
            if (!InFormControl(fragment.box != null ? fragment.box : block)) {
                return;
            }
        }
        RallaLix.Engine.Html.Engine.Css.ComputedStyle style = fragment.box != null && fragment.box.style != null ? fragment.box.style : block.style;
        if (!style.IsVisible()) {
            return;
        }
        string text = fragment.text;
        if (text == null || RallaLix.Java.Lang.JString.Length(text) == 0) {
            return;
        }
        // The fragment's own font wins; otherwise the style's font is resolved.
        RallaLix.Awt.Font font = (object)fragment.font != null ? fragment.font : context.fonts.Resolve(style);
        float x = fragment.x;
        float baselineY;
        RallaLix.Awt.Color color;
        bool rtl;
        RallaLix.Engine.Html.Engine.Css.CssValue shadow;
        float letterSpacing;
        if (tocResolver != null) {
            RallaLix.Engine.Html.Engine.Layout.Box tocEntry = FindAncestor(fragment, baa.bgq.aIN());
            if (tocEntry != null) {
                // An unresolved page draws nothing. A resolved page is right-aligned to the
                // fragment's end: fragment x 300, width 40 and page text width 12 give x 328.
                string page = tocEntry.element == null ? null : tocResolver.PageFor(tocEntry.element.GetAttribute(baa.bgq.aIf()));
                if (page == null) {
                    return;
                }
                text = page;
                x = fragment.x + fragment.width - context.measurer.StringWidth(font, text);
            }
        }
        if (pageNumberResolver != null) {
            RallaLix.Engine.Html.Engine.Layout.Box pageNumber = FindAncestor(fragment, baa.bgq.aiI());
            if (pageNumber != null && pageNumber.element != null) {
                string resolved = pageNumberResolver.TextFor(pageNumber.element);
                // Page-number text keeps the fragment's original x.
                if (resolved != null) {
                    text = resolved;
                }
            }
        }
        baselineY = fragment.y + fragment.baseline;
        ((RallaLix.Awt.Graphics)g).SetFont(font);
        color = style.Color(baa.bgq.qf());
        rtl = (fragment.bidiLevel & 1) != 0;
        shadow = style.Get(baa.bgq.aKd());
        if (shadow != null && !shadow.IsNone()) {
            // Shadows are drawn before the text colour is set, since PaintTextShadows leaves its
            // own colour on g.
            this.PaintTextShadows(g, shadow, style, text, x, baselineY, font, rtl);
        }
        ((RallaLix.Awt.Graphics)g).SetColor(color);
        letterSpacing = style.Length(baa.bgq.aHr(), 0f, 0f);
        // With letter spacing, each character is drawn separately and the pen advances by its
        // measured width plus the spacing; the shaping path in DrawText is not used.
        if (letterSpacing != 0f) {
            float penX = x;
            for (int i = 0; i < RallaLix.Java.Lang.JString.Length(text); i++) {
                string ch = RallaLix.Java.Lang.JString.Substring(text, i, i + 1);
                g.DrawString(ch, penX, baselineY);
                penX += context.measurer.StringWidth(font, ch) + letterSpacing;
            }
        } else {
            DrawText(g, text, x, baselineY, rtl);
        }
        // Decorations use the fragment's own x and width, not the width of replaced text.
        this.PaintTextDecorations(g, fragment, style, baselineY, font, block);
    }
    /// <summary>
    /// Draws text at x, y with the current font. Left-to-right text in a FeatureFont is shaped:
    /// PdfGraphics2D draws the shaped run, and other targets get a positioned glyph vector.
    /// Right-to-left PDF text goes through the PDF rtl overload. Other non-PDF text tries colour
    /// fonts, then draws the visible text split at fallback spaces. Remaining PDF text uses
    /// DrawString.
    /// </summary>
    private static void DrawText(RallaLix.Awt.Graphics2D g, string text, float x, float y, bool rtl) {
        if (!rtl && (object)((RallaLix.Awt.Graphics)g).GetFont() is RallaLix.Engine.Fonts.FeatureFont) {
            RallaLix.Engine.Fonts.FeatureFont font = (RallaLix.Engine.Fonts.FeatureFont)(object)((RallaLix.Awt.Graphics)g).GetFont();
            string visible = RallaLix.Engine.Html.Engine.Layout.TextMeasurer.WithoutInvisible(text);
            RallaLix.Engine.Fonts.FeatureFont.Run run = font.Shape(visible);
            if (run != null) {
                if ((object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D) {
                    ((RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D)(object)g).DrawGlyphs(visible, run, x, y);
                    return;
                }
                // Negative glyph codes are dropped, but their advances still move the pen.
                // Example: glyphs 5, -1, 7 with advances 10, 3, 8 give codes 5 and 7 at positions
                // 0 and 13, and an end position of 21.
                int count = 0;
                int[] glyphCodes;
                float[] positions;
                float advance;
                RallaLix.Awt.GlyphVector vector;
                foreach (int glyph in run.glyphs) {
                    count += glyph >= 0 ? 1 : 0;
                }
                glyphCodes = new int[count];
                positions = new float[count];
                advance = 0f;
                int target = 0;
                for (int i = 0; i < run.glyphs.Length; i++) {
                    if (run.glyphs[i] >= 0) {
                        glyphCodes[target] = run.glyphs[i];
                        positions[target++] = advance;
                    }
                    advance += run.advances[i];
                }
                vector = font.CreateGlyphVector(g.GetFontRenderContext(), glyphCodes);
                for (int i = 0; i < count; i++) {
                    vector.SetGlyphPosition(i, (RallaLix.Awt.Point2D)new RallaLix.Awt.Point2D.Float(positions[i], 0f));
                }
                // Index count sets the position after the last glyph, which is the total advance
                // of the run.
                vector.SetGlyphPosition(count, (RallaLix.Awt.Point2D)new RallaLix.Awt.Point2D.Float(advance, 0f));
                g.DrawGlyphVector(vector, x, y);
                return;
            }
        }
        if (rtl && (object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D) {
            ((RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D)(object)g).DrawString(text, x, y, true);
            return;
        }
        if (!((object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D)) {
            if (RallaLix.Engine.Fonts.ColorFonts.Paint(g, text, x, y, rtl)) {
                return;
            }
            // Invisible characters are removed before drawing; if nothing is left, nothing is
            // drawn.
            text = RallaLix.Engine.Html.Engine.Layout.TextMeasurer.WithoutInvisible(text);
            if (RallaLix.Java.Lang.JString.IsEmpty(text)) {
                return;
            }
            DrawSplitAtFallbackSpaces(g, text, x, y);
            return;
        }
        g.DrawString(text, x, y);
    }
    /// <summary>
    /// Draws text in runs separated by characters the font treats as fallback spaces. Instead of
    /// drawing a space glyph, the pen advances by each run's bounds width plus the fallback space
    /// width. Text with no such character is drawn in one call. Example: "ab", a fallback space,
    /// then "cd" draws "ab" at x and "cd" after the width of "ab" plus the space.
    /// </summary>
    private static void DrawSplitAtFallbackSpaces(RallaLix.Awt.Graphics2D g, string text, float x, float y) {
        RallaLix.Awt.Font font = ((RallaLix.Awt.Graphics)g).GetFont();
        int runStart = 0;
        float penX = x;
        for (int i = 0; i < RallaLix.Java.Lang.JString.Length(text); i++) {
            char ch = RallaLix.Java.Lang.JString.CharAt(text, i);
            if (RallaLix.Engine.Html.Engine.Layout.TextMeasurer.IsFallbackSpace(font, ch)) {
                if (i > runStart) {
                    string run = RallaLix.Java.Lang.JString.Substring(text, runStart, i);
                    g.DrawString(run, penX, y);
                    penX += (float)((RallaLix.Awt.RectangularShape)font.GetStringBounds(run, g.GetFontRenderContext())).GetWidth();
                }
                penX += RallaLix.Engine.Html.Engine.Layout.TextMeasurer.FallbackSpaceWidth(font, ch);
                runStart = i + 1;
            }
        }
        if (runStart == 0) {
            g.DrawString(text, x, y);
            return;
        }
        if (runStart < RallaLix.Java.Lang.JString.Length(text)) {
            g.DrawString(RallaLix.Java.Lang.JString.Substring(text, runStart), penX, y);
        }
    }
    /// <summary>
    /// Returns the replacement text PaintFragment would draw. That is the resolved page,
    /// baa.bgq.M() when a contents entry has no page, the page-number text (which may be null), or
    /// null when no resolver applies.
    /// </summary>
    public virtual string ResolvedText(RallaLix.Engine.Html.Engine.Layout.InlineFragment f) {
        if (tocResolver != null) {
            RallaLix.Engine.Html.Engine.Layout.Box tocEntry = FindAncestor(f, baa.bgq.aIN());
            if (tocEntry != null) {
                string page = tocEntry.element == null ? null : tocResolver.PageFor(tocEntry.element.GetAttribute(baa.bgq.aIf()));
                if (page != null) {
                    return page;
                }
                return baa.bgq.M();
            }
        }
        if (pageNumberResolver != null) {
            RallaLix.Engine.Html.Engine.Layout.Box pageNumber = FindAncestor(f, baa.bgq.aiI());
            if (pageNumber != null && pageNumber.element != null) {
                return pageNumberResolver.TextFor(pageNumber.element);
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the first ancestor in list order whose element matches tagName, or null when the
    /// fragment has no ancestors list.
    /// </summary>
    private static RallaLix.Engine.Html.Engine.Layout.Box FindAncestor(RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment, string tagName) {
        if ((object)fragment.ancestors == null) {
            return null;
        }
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)fragment.ancestors).Size(); i++) {
            RallaLix.Engine.Html.Engine.Layout.InlineBox ancestor = fragment.ancestors.Get(i);
            if (ancestor.element != null && ancestor.element.Is_(tagName)) {
                return ancestor;
            }
        }
        return null;
    }
    /// <summary>
    /// Paints text shadows under the text. A comma-separated list is split into shadows painted
    /// last to first, so the first listed ends on top. In each shadow the first two lengths or
    /// numbers are the x and y offsets, and further ones are counted but unused. A missing colour
    /// defaults to the text colour. Example: "2px 3px 4px" offsets the copy by 2 and 3.
    /// </summary>
    private void PaintTextShadows(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Css.CssValue shadowValue, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, string text, float x, float y, RallaLix.Awt.Font font, bool rtl) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> shadows = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.CssValue>(1);
        if ((object)shadowValue is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList && ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)(object)shadowValue).separator == ',') {
            ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)shadows).AddAll((System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Css.CssValue>)((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)(object)shadowValue).items);
        } else {
            ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)shadows).Add(shadowValue);
        }
        for (int index = ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)shadows).Size() - 1; index >= 0; index--) {
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> parts = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.CssValue>(3);
            RallaLix.Engine.Html.Engine.Css.CssValue shadow = shadows.Get(index);
            if ((object)shadow is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList) {
                ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)parts).AddAll((System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Css.CssValue>)((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)(object)shadow).items);
            } else {
                ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)parts).Add(shadow);
            }
            float offsetX = 0f;
            float offsetY = 0f;
            int lengthCount = 0;
            RallaLix.Awt.Color color = null;
            for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.CssValue>)parts).Size(); i++) {
                RallaLix.Engine.Html.Engine.Css.CssValue part = parts.Get(i);
                if ((object)part is RallaLix.Engine.Html.Engine.Css.CssValue.Color) {
                    color = ((RallaLix.Engine.Html.Engine.Css.CssValue.Color)(object)part).Awt();
                } else if ((object)part is RallaLix.Engine.Html.Engine.Css.CssValue.Length || (object)part is RallaLix.Engine.Html.Engine.Css.CssValue.Num) {
                    float length = RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(part, 0f, 0f);
                    if (lengthCount == 0) {
                        offsetX = length;
                    } else if (lengthCount == 1) {
                        offsetY = length;
                    }
                    lengthCount++;
                }
            }
            if ((object)color == null) {
                color = style.Color(baa.bgq.qf());
            }
            ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(color.GetRed(), color.GetGreen(), color.GetBlue(), RallaLix.Java.Lang.JMath.Min(255, color.GetAlpha())));
            DrawText(g, text, x + offsetX, y + offsetY, rtl);
        }
    }
    /// <summary>
    /// Draws underline, overline and line-through across the fragment's width. The styles
    /// considered are the fragment's own style, and the ancestor styles from the last decoration
    /// boundary onward (searched from the end of the list). The block style is added when there is
    /// no boundary. The last style in that order that sets a line decides the colour; the line
    /// style comes only from styles setting underline.
    /// </summary>
    private void PaintTextDecorations(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.InlineFragment fragment, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, float baselineY, RallaLix.Awt.Font font, RallaLix.Engine.Html.Engine.Layout.BlockBox block) {
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.ComputedStyle> styles = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.ComputedStyle>(3);
        ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.ComputedStyle>)styles).Add(style);
        int boundary = -1;
        bool underline, overline, lineThrough;
        RallaLix.Awt.Color color;
        string lineStyle;
        float thickness, startX, endX;
        if ((object)fragment.ancestors != null) {
            for (int i = ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)fragment.ancestors).Size() - 1; i >= 0; i--) {
                RallaLix.Engine.Html.Engine.Layout.InlineBox ancestor = fragment.ancestors.Get(i);
                if (ancestor.element != null && IsDecorationBoundary(ancestor.element)) {
                    boundary = i;
                    break;
                }
            }
            for (int i = RallaLix.Java.Lang.JMath.Max(0, boundary); i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.InlineBox>)fragment.ancestors).Size(); i++) {
                ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.ComputedStyle>)styles).Add(fragment.ancestors.Get(i).style);
            }
        }
        if (boundary < 0) {
            ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.ComputedStyle>)styles).Add(block.style);
        }
        underline = false;
        overline = false;
        lineThrough = false;
        color = style.Color(baa.bgq.qf());
        lineStyle = baa.bgq.qU();
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Css.ComputedStyle>)styles).Size(); i++) {
            RallaLix.Engine.Html.Engine.Css.ComputedStyle current = styles.Get(i);
            if (current != null) {
                RallaLix.Engine.Html.Engine.Css.CssValue decoration = current.Get(baa.bgq.ahf());
                // The decoration text is lowercased with Locale.ENGLISH and searched by substring,
                // so one value can turn on several lines.
                string decorationText = decoration == null ? baa.bgq.M() : RallaLix.Java.Lang.JString.ToLowerCase(decoration.CssText(), RallaLix.Java.Util.Locale.ENGLISH);
                if (RallaLix.Java.Lang.JString.Contains(decorationText, baa.bgq.QU())) {
                    underline = true;
                    color = DecorationColor(current);
                    lineStyle = current.Keyword(baa.bgq.aKe());
                }
                if (RallaLix.Java.Lang.JString.Contains(decorationText, baa.bgq.aKF())) {
                    overline = true;
                    color = DecorationColor(current);
                }
                if (RallaLix.Java.Lang.JString.Contains(decorationText, baa.bgq.ahG())) {
                    lineThrough = true;
                    color = DecorationColor(current);
                }
            }
        }
        if (!underline && !overline && !lineThrough) {
            return;
        }
        // Thickness is the font size divided by 14, at least 1: size 28 gives 2 and size 10 gives
        // 1.
        thickness = RallaLix.Java.Lang.JMath.Max(1f, style.GetFontSize() / 14f);
        ((RallaLix.Awt.Graphics)g).SetColor(color);
        g.SetStroke((RallaLix.Awt.Stroke)BorderPainter.Stroke(RallaLix.Java.Lang.JString.IsEmpty(lineStyle) ? baa.bgq.qU() : lineStyle, thickness));
        startX = fragment.x;
        endX = fragment.x + fragment.width;
        if (underline) {
            // The underline sits below the baseline by 40% of the descent, at least 1.5. The
            // overline sits at the ascent and the line-through at half the x-height.
            float lineY = baselineY + RallaLix.Java.Lang.JMath.Max(1.5f, context.measurer.Descent(font) * 0.4f);
            g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Line2D.Float(startX, lineY, endX, lineY));
        }
        if (overline) {
            float lineY = baselineY - context.measurer.Ascent(font);
            g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Line2D.Float(startX, lineY, endX, lineY));
        }
        if (lineThrough) {
            float lineY = baselineY - context.measurer.XHeight(font) / 2f;
            g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Line2D.Float(startX, lineY, endX, lineY));
        }
        // The stroke is reset to a plain 1-wide BasicStroke afterwards.
        g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(1f));
    }
    /// <summary>
    /// Uses the decoration colour property unless it is fully transparent, in which case the text
    /// colour is used.
    /// </summary>
    private static RallaLix.Awt.Color DecorationColor(RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
        RallaLix.Awt.Color color = style.Color(baa.bgq.aKf());
        if (color.GetAlpha() == 0) {
            return style.Color(baa.bgq.qf());
        }
        return color;
    }
    /// <summary>
    /// Elements with any of eight tag names mark where PaintTextDecorations starts collecting
    /// ancestor styles.
    /// </summary>
    private static bool IsDecorationBoundary(RallaLix.Engine.Html.Engine.Dom.Element element) {
        return element.IsAny(new string[]{baa.bgq.agv(), baa.bgq.agW(), baa.bgq.aIb(), baa.bgq.aIC(), baa.bgq.agw(), baa.bgq.agX(), baa.bgq.aIc(), baa.bgq.aID()});
    }
    /// <summary>
    /// Text markers draw a vector bullet when PaintBulletShape recognises the text, and otherwise
    /// draw the text at the marker's top plus ascent. Image markers are drawn at the marker's
    /// rounded position and size. Other marker types draw nothing.
    /// </summary>
    private void PaintMarker(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block) {
        RallaLix.Engine.Html.Engine.Layout.Box marker = block.marker;
        if (textSuppressed && (object)marker is RallaLix.Engine.Html.Engine.Layout.TextBox) {
            return;
        }
        if ((object)marker is RallaLix.Engine.Html.Engine.Layout.TextBox) {
            RallaLix.Engine.Html.Engine.Layout.TextBox textMarker = (RallaLix.Engine.Html.Engine.Layout.TextBox)(object)marker;
            RallaLix.Engine.Html.Engine.Css.ComputedStyle style = textMarker.style;
            RallaLix.Awt.Font font = context.fonts.Resolve(style);
            ((RallaLix.Awt.Graphics)g).SetFont(font);
            ((RallaLix.Awt.Graphics)g).SetColor(style.Color(baa.bgq.qf()));
            if (this.PaintBulletShape(g, block, textMarker, font)) {
                return;
            }
            g.DrawString(textMarker.text, marker.x, marker.y + context.measurer.Ascent(font));
            return;
        }
        if ((object)marker is RallaLix.Engine.Html.Engine.Layout.ReplacedBox) {
            RallaLix.Engine.Html.Engine.Layout.ReplacedBox imageMarker = (RallaLix.Engine.Html.Engine.Layout.ReplacedBox)(object)marker;
            if ((object)imageMarker.Image() != null) {
                ((RallaLix.Awt.Graphics)g).DrawImage(imageMarker.Image(), RallaLix.Java.Lang.JMath.Round(marker.x), RallaLix.Java.Lang.JMath.Round(marker.y), RallaLix.Java.Lang.JMath.Round(marker.width), RallaLix.Java.Lang.JMath.Round(marker.height), (RallaLix.Awt.ImageObserver)null);
            }
        }
    }
    /// <summary>
    /// Draws five known bullet texts as shapes. Triangles have sides of 0.55 times the font size
    /// (16 when there is no style), so font 20 gives 11. The open form points down and the closed
    /// form points right. Discs, circles and squares are (2/3 ascent + 1)/2 across, so ascent 15
    /// gives 5.5.
    /// </summary>
    private bool PaintBulletShape(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.BlockBox block, RallaLix.Engine.Html.Engine.Layout.TextBox marker, RallaLix.Awt.Font font) {
        string text = marker.text;
        bool disc = RallaLix.Java.Lang.JString.Equals(baa.bgq.aKG(), (object)text);
        bool circle = RallaLix.Java.Lang.JString.Equals(baa.bgq.aKg(), (object)text);
        bool square = RallaLix.Java.Lang.JString.Equals(baa.bgq.aKH(), (object)text);
        bool closedTriangle = RallaLix.Java.Lang.JString.Equals(baa.bgq.aKh(), (object)text);
        bool openTriangle = RallaLix.Java.Lang.JString.Equals(baa.bgq.aKI(), (object)text);
        float ascent, size, top;
        bool rtl;
        float left;
        if (closedTriangle | openTriangle) {
            float side = (marker.style != null ? marker.style.GetFontSize() : 16f) * 0.55f;
            float baselineY = marker.y + context.measurer.Ascent(font);
            float x = marker.x;
            RallaLix.Awt.Path2D.Float path = new RallaLix.Awt.Path2D.Float();
            if (openTriangle) {
                float triangleTop = baselineY - side * 0.85f;
                path.MoveTo(x, triangleTop);
                path.LineTo(x + side, triangleTop);
                path.LineTo(x + side / 2f, triangleTop + side * 0.85f);
            } else {
                float triangleTop = baselineY - side;
                path.MoveTo(x, triangleTop);
                path.LineTo(x + side * 0.85f, triangleTop + side / 2f);
                path.LineTo(x, triangleTop + side);
            }
            ((RallaLix.Awt.Path2D)path).ClosePath();
            g.Fill((RallaLix.Awt.Shape)path);
            return true;
        }
        if (!disc && !circle && !square) {
            return false;
        }
        ascent = context.measurer.Ascent(font);
        size = (ascent * 2f / 3f + 1f) / 2f;
        top = marker.y + ascent - ascent / 2f;
        rtl = block.style != null && block.style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
        // Inside markers are centred in the marker box. Otherwise the shape sits 7 plus its size
        // outside the block: to the right for right-to-left text, to the left otherwise. Example:
        // block x 40 and size 5.5 give left 22.
        if (block.markerForcedInside ? true : block.style != null && block.style.Is_(baa.bgq.aKi(), baa.bgq.aKJ())) {
            left = marker.x + (marker.width - size) / 2f;
        } else if (rtl) {
            left = block.x + block.width + size + 7f;
        } else {
            left = block.x - 2f * size - 7f;
        }
        if (disc) {
            g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.Ellipse2D.Float(left, top, size, size));
        } else if (circle) {
            // The ring's stroke is at least 1 and is 1/8 of the size, inset by half its width so
            // the ring stays within the bullet square.
            float strokeWidth = RallaLix.Java.Lang.JMath.Max(1f, size / 8f);
            RallaLix.Awt.Stroke savedStroke = g.GetStroke();
            g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(strokeWidth));
            g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Ellipse2D.Float(left + strokeWidth / 2f, top + strokeWidth / 2f, size - strokeWidth, size - strokeWidth));
            g.SetStroke(savedStroke);
        } else {
            g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle2D.Float(left, top, size, size));
        }
        return true;
    }
    /// <summary>
    /// Rounded corners clip the content of replaced boxes that have no element or one of six tag
    /// names. The radii come from the border box, inset by border plus padding, and are applied to
    /// the content rect. The clip is restored in finally.
    /// </summary>
    private void PaintReplaced(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box) {
        RallaLix.Awt.Shape roundedClip = null;
        RallaLix.Awt.Shape savedClip;
        if (box.style != null) {
            if (box.element == null || box.element.IsAny(new string[]{baa.bgq.aak(), baa.bgq.jY(), baa.bgq.aKj(), baa.bgq.aKK(), baa.bgq.aKk(), baa.bgq.aKL()})) {
                RallaLix.Awt.Rectangle2D.Float borderRect = box.BorderRect();
                Corners corners = Corners.Of(box.style, borderRect.width, borderRect.height);
                if (!corners.IsZero()) {
                    roundedClip = corners.Inset(box.border.top + box.padding.top, box.border.right + box.padding.right, box.border.bottom + box.padding.bottom, box.border.left + box.padding.left).Path(box.ContentRect());
                }
            }
        }
        if ((object)roundedClip == null) {
            this.PaintReplacedContent(g, box);
            return;
        }
        savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
        g.Clip(roundedClip);
        try {
            this.PaintReplacedContent(g, box);
        } finally {
            ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
        }
    }
    /// <summary>
    /// Chooses how to draw replaced content. The options are a custom tag, an image, PaintInput, a
    /// list box or drop-down, a wrapped label with resize grip, a centred label, PaintProgress,
    /// inline SVG, a broken-image outline, or a filled placeholder with a label.
    /// </summary>
    private void PaintReplacedContent(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box) {
        RallaLix.Engine.Html.Engine.Dom.Element element = box.element;
        string tagName = element == null ? baa.bgq.M() : element.GetTagName();
        RallaLix.Awt.Rectangle2D.Float content = box.ContentRect();
        if (box.customTagInstance != null) {
            this.PaintCustomTag(g, box, content);
            return;
        }
        if (box.HasImage()) {
            // A structure figure tag is emitted only for images whose tag name equals
            // baa.bgq.aak(). The alt text is attribute ahg, with DA as the fallback.
            bool tagFigure = tagContext != null && RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aak());
            int id = -1;
            if (tagFigure) {
                id = tagContext.GetNewID();
                string alt = element.GetAttribute(baa.bgq.ahg(), element.GetAttribute(baa.bgq.DA()));
                tagContext.StartFigureTag(id, null, alt, LanguageOf(element), content.width, content.height);
            }
            // For tag baa.bgq.aIo() the image is stretched into a content rect aligned with the
            // pixel-snapped border. Other images follow object fitting.
            if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aIo())) {
                RallaLix.Awt.Rectangle2D.Float snapped = this.SnapToBorder(g, (RallaLix.Engine.Html.Engine.Layout.Box)box, content);
                this.DrawScaledImage(g, box.Image(), snapped);
            } else {
                this.PaintImage(g, box, content);
            }
            if (tagFigure) {
                tagContext.EndFigureTag();
            }
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aaL())) {
            PaintInput(g, box, content);
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aHi())) {
            // More than one visible row draws a list box; otherwise a drop-down is drawn.
            if (box.listRows > 1) {
                this.PaintListBox(g, box, content);
                return;
            }
            this.PaintDropDown(g, box, content);
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aHI())) {
            // This control draws its text top-aligned with wrapping, plus a resize grip, unless
            // forms are generated.
            if (!formsGenerated) {
                this.PaintLabel(g, box, content, false, true);
                this.PaintResizeGrip(g, content);
            }
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aKE())) {
            this.PaintLabel(g, box, content, true);
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aKl()) || RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aKM())) {
            PaintProgress(g, box, content);
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.jY())) {
            bool tagFigure = tagContext != null;
            if (tagFigure) {
                tagContext.StartFigureTag(tagContext.GetNewID(), null, SvgAlt(element), LanguageOf(element), content.width, content.height);
            }
            try {
                this.PaintInlineSvg(g, box, content);
            } finally {
                if (tagFigure) {
                    tagContext.EndFigureTag();
                }
            }
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(tagName, (object)baa.bgq.aak())) {
            // Elements of this tag without image data draw only an outline, and only when marked
            // broken.
            if (box.broken) {
                this.PaintBrokenImage(g, box, content);
            }
            return;
        }
        // Other replaced elements larger than 2 by 2 get a filled, outlined placeholder labelled
        // with box.label or, failing that, the tag name.
        if (content.width > 2f && content.height > 2f) {
            ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(16053492));
            g.Fill((RallaLix.Awt.Shape)content);
            ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(13421772));
            g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(1f));
            g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle2D.Float(content.x + 0.5f, content.y + 0.5f, content.width - 1f, content.height - 1f));
            string label = box.label != null && RallaLix.Java.Lang.JString.Length(box.label) > 0 ? box.label : tagName;
            this.PaintCenteredLabel(g, label, content, box.style);
        }
    }
    /// <summary>
    /// Custom tags that support tagging also receive the tag context and language. Both kinds
    /// receive the content rect, with its size passed twice.
    /// </summary>
    private void PaintCustomTag(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        try {
            CustomTag tag = box.customTagInstance;
            if ((object)tag is TaggedCustomTagPaint) {
                ((TaggedCustomTagPaint)(object)tag).PaintTagged(content.x, content.y, content.width, content.height, content.width, content.height, g, tagContext, LanguageOf(box.element));
            } else {
                tag.Paint(content.x, content.y, content.width, content.height, content.width, content.height, g);
            }
        } catch (System.Exception) {
        }
    }
    /// <summary>
    /// Adds CSS class rules to inline SVG source. When a resolver exists and the text contains
    /// baa.bgq.aII(), class names are taken from group 1 of each classAttributePattern match, split
    /// by baa.bgq.kC(), and collected in order without duplicates. The resolver's CSS, wrapped in
    /// two baa.bgq strings, is inserted right after the first tag found by baa.bgq.ahH(). Nothing
    /// is inserted when the CSS is empty, the tag is missing, or the tag ends with a slash.
    /// </summary>
    private string InjectClassRules(string svg) {
        if (context.resolver == null || RallaLix.Java.Lang.JString.IndexOf(svg, baa.bgq.aII()) < 0) {
            return svg;
        }
        RallaLix.Java.Util.Set<string> classNames = new RallaLix.Java.Util.LinkedHashSet<string>();
        RallaLix.Java.Util.Regex.Matcher matcher = classAttributePattern.Matcher(svg);
        string css;
        int rootStart, rootEnd;
        while (matcher.Find()) {
            foreach (string className in RallaLix.Java.Lang.JString.Split(RallaLix.Java.Lang.JString.Trim(matcher.Group(1)), baa.bgq.kC())) {
                if (RallaLix.Java.Lang.JString.Length(className) > 0) {
                    ((RallaLix.Java.Util.Collection<string>)classNames).Add(className);
                }
            }
        }
        css = ((RallaLix.Java.Util.Collection<string>)classNames).IsEmpty() ? baa.bgq.M() : context.resolver.ClassRulesCss(classNames);
        rootStart = RallaLix.Java.Lang.JString.IndexOf(svg, baa.bgq.ahH());
        rootEnd = rootStart < 0 ? -1 : RallaLix.Java.Lang.JString.IndexOf(svg, '>', rootStart);
        if (RallaLix.Java.Lang.JString.IsEmpty(css) || rootEnd < 0 || RallaLix.Java.Lang.JString.CharAt(svg, rootEnd - 1) == '/') {
            return svg;
        }
        return RallaLix.Java.Lang.JString.Substring(svg, 0, rootEnd + 1) + baa.bgq.aKm() + css + baa.bgq.aKN() + RallaLix.Java.Lang.JString.Substring(svg, rootEnd + 1);
    }
    /// <summary>
    /// Picks accessible text for an SVG, trying in turn attribute aKn, then DA, then the first
    /// title match in the text content after two replacements. Each candidate is trimmed, and
    /// baa.bgq.Ss() is returned when all are blank.
    /// </summary>
    public static string SvgAlt(RallaLix.Engine.Html.Engine.Dom.Element e) {
        string alt = e == null ? null : e.GetAttribute(baa.bgq.aKn());
        if (alt == null || RallaLix.Java.Lang.JString.IsEmpty(RallaLix.Java.Lang.JString.Trim(alt))) {
            alt = e == null ? null : e.GetAttribute(baa.bgq.DA());
        }
        if (alt == null || RallaLix.Java.Lang.JString.IsEmpty(RallaLix.Java.Lang.JString.Trim(alt))) {
            if (e != null) {
                RallaLix.Java.Util.Regex.Matcher matcher = svgTitlePattern.Matcher(e.GetTextContent());
                if (matcher.Find()) {
                    alt = RallaLix.Java.Lang.JString.ReplaceAll(RallaLix.Java.Lang.JString.ReplaceAll(matcher.Group(1), baa.bgq.aKO(), baa.bgq.M()), baa.bgq.kC(), baa.bgq.ba());
                }
            }
        }
        if (alt != null && !RallaLix.Java.Lang.JString.IsEmpty(RallaLix.Java.Lang.JString.Trim(alt))) {
            return RallaLix.Java.Lang.JString.Trim(alt);
        }
        return baa.bgq.Ss();
    }
    /// <summary>
    /// Draws inline SVG source into the content rect. Nothing is drawn for an empty rect, a missing
    /// element or blank source. The source is normalised and given class rules, the font is set
    /// from the box style with a fallback, and output is clipped to the content. Transform, clip
    /// and font are restored in finally.
    /// </summary>
    private void PaintInlineSvg(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        if (content.width <= 0f || content.height <= 0f || box.element == null) {
            return;
        }
        string svg = box.element.GetTextContent();
        if (svg == null || RallaLix.Java.Lang.JString.Length(RallaLix.Java.Lang.JString.Trim(svg)) == 0) {
            return;
        }
        svg = SvgSource.Normalize(svg);
        svg = this.InjectClassRules(svg);
        RallaLix.Awt.AffineTransform savedTransform = g.GetTransform();
        // A zero-determinant transform, such as a zero scale, stops rendering here.
        if (savedTransform.GetDeterminant() == 0d) {
            return;
        }
        RallaLix.Awt.Shape savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
        RallaLix.Awt.Font savedFont = ((RallaLix.Awt.Graphics)g).GetFont();
        try {
            ((RallaLix.Awt.Graphics)g).SetFont(context.fonts.Resolve(box.style));
        } catch (RallaLix.Java.Lang.RuntimeException) {
        }
        // If resolving the style font throws or leaves no font, a 16-point font from baa.bgq.Nd()
        // is used.
        if ((object)((RallaLix.Awt.Graphics)g).GetFont() == null) {
            ((RallaLix.Awt.Graphics)g).SetFont(context.fonts.Font(baa.bgq.Nd(), 0, 16f));
        }
        g.Clip((RallaLix.Awt.Shape)content);
        try {
            RallaLix.Engine.Svg.Parser.SVGParser.Render(svg, RallaLix.Java.Lang.JMath.Round(content.x), RallaLix.Java.Lang.JMath.Round(content.y), content.width, content.height, RallaLix.Java.Lang.JMath.Round(content.width), RallaLix.Java.Lang.JMath.Round(content.height), g, this.CreateSvgParser());
            return;
        } catch (System.Exception) {
            return;
        } finally {
            g.SetTransform(savedTransform);
            ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
            if ((object)savedFont != null) {
                ((RallaLix.Awt.Graphics)g).SetFont(savedFont);
            }
        }
    }
    /// <summary>
    /// For a bordered box with square corners, aligns the content with the pixel-snapped border
    /// rect by keeping the original insets. Example: a border rect at x 10.3 snapped to 10 moves
    /// the content left by 0.3. Boxes without border, with an empty border rect, or with rounded
    /// corners keep their content rect.
    /// </summary>
    private RallaLix.Awt.Rectangle2D.Float SnapToBorder(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Awt.Rectangle2D.Float content) {
        RallaLix.Engine.Html.Engine.Layout.Edges border = box.border;
        if (border.top <= 0f && border.right <= 0f && border.bottom <= 0f && border.left <= 0f) {
            return content;
        }
        RallaLix.Awt.Rectangle2D.Float borderRect = box.BorderRect();
        if (borderRect.width <= 0f || borderRect.height <= 0f) {
            return content;
        }
        if (!Corners.Of(box.style, borderRect.width, borderRect.height).IsZero()) {
            return content;
        }
        float insetLeft = content.x - borderRect.x;
        float insetTop = content.y - borderRect.y;
        float insetRight = borderRect.x + borderRect.width - (content.x + content.width);
        float insetBottom = borderRect.y + borderRect.height - (content.y + content.height);
        RallaLix.Awt.Rectangle2D.Float snapped = BorderPainter.SnapToPixelGrid(g, borderRect);
        return new RallaLix.Awt.Rectangle2D.Float(snapped.x + insetLeft, snapped.y + insetTop, snapped.width - insetLeft - insetRight, snapped.height - insetTop - insetBottom);
    }
    /// <summary>
    /// Scales the image to fill target with an affine transform, independently per axis: a 200×100
    /// image drawn into 100×100 uses 0.5 and 1. Nothing is drawn for empty targets or images
    /// without a known size.
    /// </summary>
    private void DrawScaledImage(RallaLix.Awt.Graphics2D g, RallaLix.Awt.Image image, RallaLix.Awt.Rectangle2D.Float target) {
        if (target.width <= 0f || target.height <= 0f) {
            return;
        }
        float imageWidth = image.GetWidth((RallaLix.Awt.ImageObserver)null);
        float imageHeight = image.GetHeight((RallaLix.Awt.ImageObserver)null);
        if (imageWidth <= 0f || imageHeight <= 0f) {
            return;
        }
        RallaLix.Awt.AffineTransform transform = new RallaLix.Awt.AffineTransform(target.width / imageWidth, 0f, 0f, target.height / imageHeight, target.x, target.y);
        g.DrawImage(image, transform, (RallaLix.Awt.ImageObserver)null);
        if ((object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D) {
            try {
                g.Transform(transform.CreateInverse());
            } catch (RallaLix.Awt.NoninvertibleTransformException) {
            }
        }
    }
    /// <summary>
    /// Images that extend above or below the band are drawn through a clip. The clip covers the
    /// band's y range and reaches 100000 beyond the content on both sides horizontally. PDF output
    /// pushes and pops its graphics context, and other targets draw on a disposable copy, so the
    /// caller's clip is unchanged.
    /// </summary>
    private void PaintImage(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        if (!this.NeedsBandClip(box, content)) {
            this.PaintFittedImage(g, box, content, box.style);
            return;
        }
        RallaLix.Awt.Rectangle2D.Double bandClip = new RallaLix.Awt.Rectangle2D.Double((double)(content.x - 100000f), ((RallaLix.Awt.RectangularShape)paintClip).GetMinY(), (double)(content.width + 200000f), ((RallaLix.Awt.RectangularShape)paintClip).GetHeight());
        if ((object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D) {
            RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D pdf = (RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D)(object)g;
            pdf.PushGContext();
            try {
                pdf.Clip((RallaLix.Awt.Shape)bandClip);
                this.PaintFittedImage((RallaLix.Awt.Graphics2D)pdf, box, content, box.style);
            } finally {
                pdf.PopGContext();
            }
        } else {
            RallaLix.Awt.Graphics2D copy = (RallaLix.Awt.Graphics2D)(object)((RallaLix.Awt.Graphics)g).Create();
            try {
                copy.Clip((RallaLix.Awt.Shape)bandClip);
                this.PaintFittedImage(copy, box, content, box.style);
            } finally {
                ((RallaLix.Awt.Graphics)copy).Dispose();
            }
        }
    }
    /// <summary>
    /// Band clipping applies only when there is a clip, the content sticks out of it by more than 1
    /// above or below, and no ancestor has a transform. The band rectangle is built from
    /// untransformed paintClip y values.
    /// </summary>
    private bool NeedsBandClip(RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        if ((object)paintClip == null || content.y >= ((RallaLix.Awt.RectangularShape)paintClip).GetMinY() - 1d && content.y + content.height <= ((RallaLix.Awt.RectangularShape)paintClip).GetMaxY() + 1d) {
            return false;
        }
        for (RallaLix.Engine.Html.Engine.Layout.Box current = box; current != null; current = current.parent) {
            if (current.style != null && (object)TransformOf(current, current.style) != null) {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Places the image by the fit keyword, which defaults to baa.bgq.Jv(). Two keywords scale
    /// uniformly to fit inside and centre, one of them never enlarging. One scales to cover and
    /// clips to the content, one uses natural size centred and clipped, and others stretch to the
    /// content rect. Example: image 400×400 in content 200×100 fits inside as 100×100 offset 50 in
    /// x; cover gives 200×200 offset -50 in y.
    /// </summary>
    private void PaintFittedImage(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
        if (content.width <= 0f || content.height <= 0f) {
            return;
        }
        float imageWidth = box.intrinsicWidth;
        float imageHeight = box.intrinsicHeight;
        string fit;
        float width, height, x, y;
        // The intrinsic size is preferred; when it is unknown the loaded image's size is used, and
        // nothing is drawn without an image.
        if (!(imageWidth > 0f) || !(imageHeight > 0f)) {
            RallaLix.Awt.Image image = box.Image();
            if ((object)image == null) {
                return;
            }
            imageWidth = image.GetWidth((RallaLix.Awt.ImageObserver)null);
            imageHeight = image.GetHeight((RallaLix.Awt.ImageObserver)null);
        }
        fit = style == null ? baa.bgq.Jv() : style.Keyword(baa.bgq.aKo());
        width = content.width;
        height = content.height;
        x = content.x;
        y = content.y;
        if (RallaLix.Java.Lang.JString.Equals(fit, (object)baa.bgq.aJK()) || RallaLix.Java.Lang.JString.Equals(fit, (object)baa.bgq.aKP())) {
            float scale = RallaLix.Java.Lang.JMath.Min(content.width / imageWidth, content.height / imageHeight);
            if (RallaLix.Java.Lang.JString.Equals(fit, (object)baa.bgq.aKP())) {
                scale = RallaLix.Java.Lang.JMath.Min(scale, 1f);
            }
            width = imageWidth * scale;
            height = imageHeight * scale;
            x = content.x + (content.width - width) / 2f;
            y = content.y + (content.height - height) / 2f;
        } else {
            if (RallaLix.Java.Lang.JString.Equals(fit, (object)baa.bgq.aJj())) {
                float scale = RallaLix.Java.Lang.JMath.Max(content.width / imageWidth, content.height / imageHeight);
                width = imageWidth * scale;
                height = imageHeight * scale;
                x = content.x + (content.width - width) / 2f;
                y = content.y + (content.height - height) / 2f;
                RallaLix.Awt.Shape savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
                g.Clip((RallaLix.Awt.Shape)content);
                this.DrawReplacedImage(g, box, RallaLix.Java.Lang.JMath.Round(x), RallaLix.Java.Lang.JMath.Round(y), RallaLix.Java.Lang.JMath.Round(width), RallaLix.Java.Lang.JMath.Round(height));
                ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
                return;
            }
            if (RallaLix.Java.Lang.JString.Equals(fit, (object)baa.bgq.jB())) {
                width = imageWidth;
                height = imageHeight;
                x = content.x + (content.width - width) / 2f;
                y = content.y + (content.height - height) / 2f;
                RallaLix.Awt.Shape savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
                g.Clip((RallaLix.Awt.Shape)content);
                this.DrawReplacedImage(g, box, RallaLix.Java.Lang.JMath.Round(x), RallaLix.Java.Lang.JMath.Round(y), RallaLix.Java.Lang.JMath.Round(width), RallaLix.Java.Lang.JMath.Round(height));
                ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
                return;
            }
        }
        this.DrawReplacedImage(g, box, RallaLix.Java.Lang.JMath.Round(x), RallaLix.Java.Lang.JMath.Round(y), RallaLix.Java.Lang.JMath.Round(width), RallaLix.Java.Lang.JMath.Round(height));
    }
    /// <summary>
    /// PDF output first tries embedding the original image by URI at its intrinsic size. Otherwise
    /// the decoded image is drawn if present.
    /// </summary>
    private void DrawReplacedImage(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, int x, int y, int width, int height) {
        if ((object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D && box.imageUri != null && box.intrinsicWidth > 0f && box.intrinsicHeight > 0f && ((RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D)(object)g).DrawOriginalImage(box.imageUri, box.imageOrientation, x, y, width, height, RallaLix.Java.Lang.JMath.Round(box.intrinsicWidth), RallaLix.Java.Lang.JMath.Round(box.intrinsicHeight))) {
            return;
        }
        RallaLix.Awt.Image image = box.Image();
        if ((object)image != null) {
            this.DrawImageAt(g, image, x, y, width, height);
        }
    }
    /// <summary>
    /// For PDF output and a BufferedImage whose source URI the image cache knows, the original
    /// image is embedded. Otherwise the image is drawn scaled into the rect.
    /// </summary>
    private void DrawImageAt(RallaLix.Awt.Graphics2D g, RallaLix.Awt.Image image, int x, int y, int width, int height) {
        if ((object)g is RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D && (object)image is RallaLix.Awt.BufferedImage && context.images != null) {
            RallaLix.Awt.BufferedImage buffered = (RallaLix.Awt.BufferedImage)(object)image;
            string sourceUri = context.images.SourceUri(buffered);
            if (sourceUri != null && ((RallaLix.Engine.Html.Doc.Render.To.PdfGraphics2D)(object)g).DrawOriginalImage(sourceUri, context.images.SourceOrientation(buffered), x, y, width, height, buffered.GetWidth(), buffered.GetHeight())) {
                return;
            }
        }
        ((RallaLix.Awt.Graphics)g).DrawImage(image, x, y, width, height, (RallaLix.Awt.ImageObserver)null);
    }
    /// <summary>
    /// Outlines content of at least 2 by 2, with a half-unit inset so the 1-wide stroke stays
    /// inside the content.
    /// </summary>
    private void PaintBrokenImage(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        if (content.width < 2f || content.height < 2f) {
            return;
        }
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(12303291));
        g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(1f));
        g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle2D.Float(content.x + 0.5f, content.y + 0.5f, content.width - 1f, content.height - 1f));
    }
    /// <summary>
    /// True for elements with tag baa.bgq.aaL() whose type attribute, lowercased and defaulting to
    /// baa.bgq.KF(), is one of the two values PaintInput draws as a square or round mark.
    /// </summary>
    private static bool IsCheckable(RallaLix.Engine.Html.Engine.Layout.Box box) {
        if (!((object)box is RallaLix.Engine.Html.Engine.Layout.ReplacedBox)) {
            return false;
        }
        RallaLix.Engine.Html.Engine.Dom.Element element = ((RallaLix.Engine.Html.Engine.Layout.ReplacedBox)(object)box).element;
        if (element == null || !RallaLix.Java.Lang.JString.Equals(baa.bgq.aaL(), (object)element.GetTagName())) {
            return false;
        }
        string type = RallaLix.Java.Lang.JString.ToLowerCase(element.GetAttribute(baa.bgq.aal(), baa.bgq.KF()), RallaLix.Java.Util.Locale.ENGLISH);
        return RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.aHJ()) || RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.aHh());
    }
    /// <summary>
    /// Returns the largest square centred in rect: 30×20 gives a 20 square offset 5 in x.
    /// </summary>
    private static RallaLix.Awt.Rectangle2D.Float CenteredSquare(RallaLix.Awt.Rectangle2D.Float rect) {
        float side = RallaLix.Java.Lang.JMath.Min(rect.width, rect.height);
        return new RallaLix.Awt.Rectangle2D.Float(rect.x + (rect.width - side) / 2f, rect.y + (rect.height - side) / 2f, side, side);
    }
    /// <summary>
    /// Draws an input according to its lowercased type. Two types draw a square or round box, with
    /// a checked mark when attribute aHH is present and forms are not generated. File, range and
    /// colour types go to PaintFileInput, PaintRange and PaintColorSwatch. The rest draw the label,
    /// centred for three types; the non-centred ones are skipped when forms are generated.
    /// </summary>
    private void PaintInput(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        RallaLix.Engine.Html.Engine.Dom.Element element = box.element;
        string type = RallaLix.Java.Lang.JString.ToLowerCase(element.GetAttribute(baa.bgq.aal(), baa.bgq.KF()), RallaLix.Java.Util.Locale.ENGLISH);
        bool centered;
        if (RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.aHJ())) {
            RallaLix.Awt.Rectangle2D.Float square = CenteredSquare(box.BorderRect());
            ((RallaLix.Awt.Graphics)g).SetColor(RallaLix.Awt.Color.WHITE);
            g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.RoundRectangle2D.Float(square.x, square.y, square.width, square.height, 4f, 4f));
            ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(7763574));
            g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(1f));
            g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.RoundRectangle2D.Float(square.x + 0.5f, square.y + 0.5f, square.width - 1f, square.height - 1f, 4f, 4f));
            if (element.HasAttribute(baa.bgq.aHH()) && !formsGenerated) {
                RallaLix.Awt.Rectangle2D.Float inner = new RallaLix.Awt.Rectangle2D.Float(square.x + 1f, square.y + 1f, square.width - 2f, square.height - 2f);
                ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(1733608));
                g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.RoundRectangle2D.Float(square.x, square.y, square.width, square.height, 4f, 4f));
                ((RallaLix.Awt.Graphics)g).SetColor(RallaLix.Awt.Color.WHITE);
                // The tick stroke scales with the box: an inner height of 12 gives max(1.4, 12/7),
                // about 1.71.
                g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(RallaLix.Java.Lang.JMath.Max(1.4f, inner.height / 7f)));
                float x = inner.x;
                float y = inner.y;
                float w = inner.width;
                float h = inner.height;
                g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Line2D.Float(x + w * 0.22f, y + h * 0.52f, x + w * 0.42f, y + h * 0.74f));
                g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Line2D.Float(x + w * 0.42f, y + h * 0.74f, x + w * 0.78f, y + h * 0.28f));
            }
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.aHh())) {
            RallaLix.Awt.Rectangle2D.Float square = CenteredSquare(box.BorderRect());
            ((RallaLix.Awt.Graphics)g).SetColor(RallaLix.Awt.Color.WHITE);
            g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.Ellipse2D.Float(square.x, square.y, square.width, square.height));
            ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(7763574));
            g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(1f));
            g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Ellipse2D.Float(square.x + 0.5f, square.y + 0.5f, square.width - 1f, square.height - 1f));
            if (element.HasAttribute(baa.bgq.aHH()) && !formsGenerated) {
                // The filled dot is inset by 28% of the square on each side.
                float inset = square.width * 0.28f;
                ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(1733608));
                g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.Ellipse2D.Float(square.x + inset, square.y + inset, square.width - 2f * inset, square.height - 2f * inset));
            }
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.Rh())) {
            this.PaintFileInput(g, box, content);
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.aKp())) {
            this.PaintRange(g, element, content);
            return;
        }
        if (RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.qf())) {
            this.PaintColorSwatch(g, element, content);
            return;
        }
        centered = RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.aKQ()) || RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.aKE()) || RallaLix.Java.Lang.JString.Equals(type, (object)baa.bgq.aIW());
        if (formsGenerated && !centered) {
            return;
        }
        this.PaintLabel(g, box, content, centered);
    }
    /// <summary>
    /// Draws a slider. min, max and value default to 0, 100 and the midpoint of min and max. The
    /// fraction is clamped to 0–1 and is 0 when max is not above min. The track is inset by half
    /// the thumb on each side, so the thumb centre runs along it. Example: content 116×20 gives a
    /// 16 thumb and a track 100 wide, 6.4 high; value 25 fills 28.2 and centres the thumb 25 along
    /// the track.
    /// </summary>
    private void PaintRange(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Awt.Rectangle2D.Float content) {
        float min = FloatAttribute(element, baa.bgq.aKq(), 0f);
        float max = FloatAttribute(element, baa.bgq.aKR(), 100f);
        float value = FloatAttribute(element, baa.bgq.hF(), (min + max) / 2f);
        float fraction = max > min ? RallaLix.Java.Lang.JMath.Max(0f, RallaLix.Java.Lang.JMath.Min(1f, (value - min) / (max - min))) : 0f;
        float thumb = RallaLix.Java.Lang.JMath.Min(content.height, 16f);
        float trackHeight = RallaLix.Java.Lang.JMath.Max(2f, thumb * 0.4f);
        float centerY = content.y + content.height / 2f;
        float trackX = content.x + thumb / 2f;
        float trackWidth = RallaLix.Java.Lang.JMath.Max(0f, content.width - thumb);
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(239, 239, 239));
        g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.RoundRectangle2D.Float(trackX, centerY - trackHeight / 2f, trackWidth, trackHeight, trackHeight, trackHeight));
        float filled = trackWidth * fraction;
        if (filled > 0f) {
            ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(0, 117, 255));
            g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.RoundRectangle2D.Float(trackX, centerY - trackHeight / 2f, RallaLix.Java.Lang.JMath.Min(trackWidth, filled + trackHeight / 2f), trackHeight, trackHeight, trackHeight));
        }
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(178, 178, 178));
        g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.RoundRectangle2D.Float(trackX + 0.5f, centerY - trackHeight / 2f + 0.5f, RallaLix.Java.Lang.JMath.Max(0f, trackWidth - 1f), RallaLix.Java.Lang.JMath.Max(0f, trackHeight - 1f), trackHeight, trackHeight));
        float thumbX = trackX + trackWidth * fraction - thumb / 2f;
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(0, 117, 255));
        g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.Ellipse2D.Float(thumbX, centerY - thumb / 2f, thumb, thumb));
    }
    /// <summary>
    /// The value attribute is decoded as a colour, with baa.bgq.aKr() used when it is empty; an
    /// unparsable value shows black. The swatch is inset 3 inside a framed background.
    /// </summary>
    private void PaintColorSwatch(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Awt.Rectangle2D.Float content) {
        RallaLix.Awt.Color color;
        float inset;
        RallaLix.Awt.Rectangle2D.Float swatch;
        try {
            string value = element.GetAttribute(baa.bgq.hF());
            color = RallaLix.Awt.Color.Decode(value == null || RallaLix.Java.Lang.JString.Length(value) == 0 ? baa.bgq.aKr() : value);
        } catch (RallaLix.Java.Lang.NumberFormatException) {
            color = RallaLix.Awt.Color.BLACK;
        }
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(236, 236, 236));
        g.Fill((RallaLix.Awt.Shape)content);
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(118, 118, 118));
        g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(1f));
        g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle2D.Float(content.x + 0.5f, content.y + 0.5f, content.width - 1f, content.height - 1f));
        inset = 3f;
        swatch = new RallaLix.Awt.Rectangle2D.Float(content.x + inset, content.y + inset, RallaLix.Java.Lang.JMath.Max(0f, content.width - 2f * inset), RallaLix.Java.Lang.JMath.Max(0f, content.height - 2f * inset));
        ((RallaLix.Awt.Graphics)g).SetColor(color);
        g.Fill((RallaLix.Awt.Shape)swatch);
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(0, 0, 0, 60));
        g.Draw((RallaLix.Awt.Shape)swatch);
    }
    /// <summary>
    /// Draws a static file picker. The button is as wide as its text plus 14 and as high as the
    /// font plus 6 (at most the content height), vertically centred. The status text starts 8 after
    /// the button.
    /// </summary>
    private void PaintFileInput(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        RallaLix.Engine.Html.Engine.Css.ComputedStyle style = box.style;
        RallaLix.Awt.Font font = context.fonts.Resolve(style);
        string buttonText = baa.bgq.aKS();
        string statusText = baa.bgq.aKs();
        float buttonWidth = context.measurer.StringWidth(font, buttonText) + 14f;
        float buttonHeight = RallaLix.Java.Lang.JMath.Min(content.height, context.measurer.Ascent(font) + context.measurer.Descent(font) + 6f);
        float buttonY = content.y + (content.height - buttonHeight) / 2f;
        RallaLix.Awt.Rectangle2D.Float button = new RallaLix.Awt.Rectangle2D.Float(content.x, buttonY, buttonWidth, buttonHeight);
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(15724527));
        g.Fill((RallaLix.Awt.Shape)button);
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(7763574));
        g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(1f));
        g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle2D.Float(button.x + 0.5f, button.y + 0.5f, button.width - 1f, button.height - 1f));
        ((RallaLix.Awt.Graphics)g).SetFont(font);
        float baselineY = buttonY + (buttonHeight + context.measurer.Ascent(font) - context.measurer.Descent(font)) / 2f;
        ((RallaLix.Awt.Graphics)g).SetColor(style.Color(baa.bgq.qf()));
        g.DrawString(buttonText, content.x + 7f, baselineY);
        g.DrawString(statusText, content.x + buttonWidth + 8f, baselineY);
    }
    /// <summary>
    /// Draws three diagonal strokes at 3, 6 and 9 from the bottom-right corner, inset 2, and only
    /// when the content is at least 12 by 12.
    /// </summary>
    private void PaintResizeGrip(RallaLix.Awt.Graphics2D g, RallaLix.Awt.Rectangle2D.Float content) {
        if (content.width < 12f || content.height < 12f) {
            return;
        }
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(10066329));
        g.SetStroke((RallaLix.Awt.Stroke)new RallaLix.Awt.BasicStroke(1f));
        float right = content.x + content.width - 2f;
        float bottom = content.y + content.height - 2f;
        for (int i = 0; i < 3; i++) {
            float offset = 3 + i * 3;
            g.Draw((RallaLix.Awt.Shape)new RallaLix.Awt.Line2D.Float(right - offset, bottom, right, bottom - offset));
        }
    }
    /// <summary>
    /// Draws the label and a downward triangle near the right edge. Example: height 20 gives an
    /// arrow 8 wide, centred 8 from the right, 4 high, starting 2 above the middle.
    /// </summary>
    private void PaintDropDown(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        if (formsGenerated) {
            return;
        }
        this.PaintLabel(g, box, content, false);
        float arrow = RallaLix.Java.Lang.JMath.Min(8f, content.height / 2f);
        float centerX = content.x + content.width - arrow;
        float top = content.y + content.height / 2f - arrow / 4f;
        ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(4473924));
        RallaLix.Awt.Path2D.Float path = new RallaLix.Awt.Path2D.Float();
        path.MoveTo(centerX - arrow / 2f, top);
        path.LineTo(centerX + arrow / 2f, top);
        path.LineTo(centerX, top + arrow / 2f);
        ((RallaLix.Awt.Path2D)path).ClosePath();
        g.Fill((RallaLix.Awt.Shape)path);
    }
    /// <summary>
    /// Draws a list box's rows clipped to the content. If the rows overflow, it scrolls so the last
    /// selected row is fully visible. Example: 10 rows of 20 in a 100-high box with row 7 last
    /// selected give selectedBottom 160 and scroll 60. Selected rows get a fill; group labels are
    /// bold and indented 2, options indented 14.
    /// </summary>
    private void PaintListBox(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        if (box.element == null) {
            return;
        }
        if (formsGenerated) {
            return;
        }
        RallaLix.Engine.Html.Engine.Css.ComputedStyle style = box.style;
        RallaLix.Awt.Font font = context.fonts.Resolve(style);
        RallaLix.Awt.Font boldFont = font.DeriveFont(1);
        float lineHeight = style.LineHeight();
        float ascent = context.measurer.Ascent(font);
        RallaLix.Awt.Shape savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
        g.Clip((RallaLix.Awt.Shape)content);
        RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.SelectOptions.Row> rows = RallaLix.Engine.Html.Engine.Layout.SelectOptions.Rows(box.element);
        float totalHeight = ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.SelectOptions.Row>)rows).Size() * lineHeight;
        float scroll = 0f;
        float rowY;
        // Scrolling is considered only when the rows are taller than the content.
        if (totalHeight > content.height) {
            int lastSelected = -1;
            for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.SelectOptions.Row>)rows).Size(); i++) {
                if (rows.Get(i).selected) {
                    lastSelected = i;
                }
            }
            if (lastSelected >= 0) {
                float selectedBottom = (lastSelected + 1) * lineHeight;
                if (selectedBottom > content.height) {
                    scroll = RallaLix.Java.Lang.JMath.Min(selectedBottom - content.height, totalHeight - content.height);
                }
            }
        }
        rowY = content.y - scroll;
        for (int i = 0; i < ((RallaLix.Java.Util.Collection<RallaLix.Engine.Html.Engine.Layout.SelectOptions.Row>)rows).Size(); i++) {
            RallaLix.Engine.Html.Engine.Layout.SelectOptions.Row row = rows.Get(i);
            if (row.selected) {
                ((RallaLix.Awt.Graphics)g).SetColor(new RallaLix.Awt.Color(13553358));
                g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle2D.Float(content.x, rowY, content.width, lineHeight));
            }
            ((RallaLix.Awt.Graphics)g).SetFont(row.groupLabel ? boldFont : font);
            ((RallaLix.Awt.Graphics)g).SetColor(style.Color(baa.bgq.qf()));
            float textX = content.x + (row.groupLabel ? 2f : 14f);
            g.DrawString(row.text, textX, rowY + ascent);
            rowY += lineHeight;
        }
        ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
    }
    /// <summary>
    /// Draws a progress or meter bar with fully rounded ends. A progress element without a value
    /// draws a fixed stub 17.5% wide, starting 20% in. Meter fractions use min, max and value,
    /// while progress uses value divided by max. Example: value 0.3, max 1 and width 200 give a bar
    /// 60 wide.
    /// </summary>
    private void PaintProgress(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content) {
        bool meter = box.element != null && box.element.Is_(baa.bgq.aKM());
        float radius = content.height;
        bool indeterminate = !meter && box.element != null && !box.element.HasAttribute(baa.bgq.hF());
        float fraction;
        RallaLix.Awt.Color color;
        float barWidth;
        if (indeterminate) {
            fraction = -1f;
        } else if (meter) {
            float min = FloatAttribute(box.element, baa.bgq.aKq(), 0f);
            float max = FloatAttribute(box.element, baa.bgq.aKR(), 1f);
            float value = FloatAttribute(box.element, baa.bgq.hF(), min);
            fraction = max > min ? RallaLix.Java.Lang.JMath.Max(0f, RallaLix.Java.Lang.JMath.Min(1f, (value - min) / (max - min))) : 0f;
        } else {
            float value = FloatAttribute(box.element, baa.bgq.hF(), 0f);
            float max = FloatAttribute(box.element, baa.bgq.aKR(), 1f);
            fraction = max > 0f ? RallaLix.Java.Lang.JMath.Max(0f, RallaLix.Java.Lang.JMath.Min(1f, value / max)) : 0f;
        }
        color = meter ? MeterColor(box.element) : new RallaLix.Awt.Color(0, 117, 255);
        ((RallaLix.Awt.Graphics)g).SetColor(color);
        if (indeterminate) {
            float width = content.width * 0.175f;
            float x = content.x + content.width * 0.2f;
            g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.RoundRectangle2D.Float(x, content.y, width, content.height, radius, radius));
            return;
        }
        if (fraction <= 0f) {
            return;
        }
        // The bar is at least as wide as it is high: height 10 with fraction 0.02 of 200 gives 10
        // rather than 4.
        barWidth = RallaLix.Java.Lang.JMath.Max(content.height, content.width * fraction);
        g.Fill((RallaLix.Awt.Shape)new RallaLix.Awt.RoundRectangle2D.Float(content.x, content.y, RallaLix.Java.Lang.JMath.Min(barWidth, content.width), content.height, radius, radius));
    }
    /// <summary>
    /// Chooses one of three colours for a meter. value, low and optimum are clamped into min..max,
    /// and high is clamped up to max and at least low. Optimum defaults to the midpoint. Level 0
    /// means the value is in the optimum's region, 1 the neighbouring region, 2 the far one.
    /// Example: with low 0.3, high 0.7 and optimum 0.9, value 0.8 gives level 0, 0.5 level 1, 0.2
    /// level 2.
    /// </summary>
    public static RallaLix.Awt.Color MeterColor(RallaLix.Engine.Html.Engine.Dom.Element e) {
        float min = FloatAttribute(e, baa.bgq.aKq(), 0f);
        float max = RallaLix.Java.Lang.JMath.Max(min, FloatAttribute(e, baa.bgq.aKR(), 1f));
        float value = RallaLix.Java.Lang.JMath.Max(min, RallaLix.Java.Lang.JMath.Min(max, FloatAttribute(e, baa.bgq.hF(), min)));
        float low = RallaLix.Java.Lang.JMath.Max(min, RallaLix.Java.Lang.JMath.Min(max, FloatAttribute(e, baa.bgq.aKT(), min)));
        float high = RallaLix.Java.Lang.JMath.Max(low, RallaLix.Java.Lang.JMath.Min(max, FloatAttribute(e, baa.bgq.aKt(), max)));
        float optimum = RallaLix.Java.Lang.JMath.Max(min, RallaLix.Java.Lang.JMath.Min(max, FloatAttribute(e, baa.bgq.aKU(), (min + max) / 2f)));
        int level;
        if (optimum < low) {
            level = value < low ? 0 : value <= high ? 1 : 2;
        } else if (optimum > high) {
            level = value > high ? 0 : value >= low ? 1 : 2;
        } else {
            level = value >= low && value <= high ? 0 : 1;
        }
        switch (level) {
        case 1:
            return new RallaLix.Awt.Color(255, 185, 0);
        case 0:
            return new RallaLix.Awt.Color(16, 124, 16);
        }
        return new RallaLix.Awt.Color(216, 59, 1);
    }
    /// <summary>
    /// A null element, or a missing, empty or unparsable attribute, gives fallback; values are
    /// trimmed before parsing.
    /// </summary>
    private static float FloatAttribute(RallaLix.Engine.Html.Engine.Dom.Element element, string name, float fallback) {
        if (element == null) {
            return fallback;
        }
        try {
            string value = element.GetAttribute(name);
            return value == null || RallaLix.Java.Lang.JString.Length(value) == 0 ? fallback : RallaLix.Java.Lang.JFloat.ParseFloat(RallaLix.Java.Lang.JString.Trim(value));
        } catch (RallaLix.Java.Lang.NumberFormatException) {
            return fallback;
        }
    }
    private void PaintLabel(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content, bool centered) {
        this.PaintLabel(g, box, content, centered, false);
    }
    /// <summary>
    /// Draws box.label clipped to the content, in a fixed colour when it is a placeholder.
    /// Single-line text is vertically centred: y 0, height 20, ascent 12, descent 4 give baseline
    /// 14. Text with line breaks, or multiline mode, is split into paragraphs, wrapped to the
    /// content width in multiline mode, and drawn from the top until one line past the bottom.
    /// Centring uses the whole label's width.
    /// </summary>
    private void PaintLabel(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Awt.Rectangle2D.Float content, bool centered, bool multiline) {
        string label = box.label;
        if (label == null || RallaLix.Java.Lang.JString.Length(label) == 0) {
            return;
        }
        RallaLix.Engine.Html.Engine.Css.ComputedStyle style = box.style;
        RallaLix.Awt.Font font = context.fonts.Resolve(style);
        ((RallaLix.Awt.Graphics)g).SetFont(font);
        ((RallaLix.Awt.Graphics)g).SetColor(box.placeholder ? new RallaLix.Awt.Color(118, 118, 118) : style.Color(baa.bgq.qf()));
        RallaLix.Awt.Shape savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
        g.Clip((RallaLix.Awt.Shape)content);
        float ascent = context.measurer.Ascent(font);
        float descent = context.measurer.Descent(font);
        float baselineY = multiline ? content.y + ascent : content.y + (content.height + ascent - descent) / 2f;
        float x = content.x;
        if (centered) {
            x = content.x + (content.width - this.FallbackWidth(font, label)) / 2f;
        }
        if (RallaLix.Java.Lang.JString.IndexOf(label, '\n') >= 0 | multiline) {
            // The -1 limit keeps trailing empty pieces, so trailing line breaks still produce
            // lines.
            string[] paragraphs = RallaLix.Java.Lang.JString.Split(label, baa.bgq.BY(), -1);
            RallaLix.Java.Util.List<string> lines = new RallaLix.Java.Util.ArrayList<string>(paragraphs.Length);
            float lineHeight, lineY;
            foreach (string paragraph in paragraphs) {
                if (multiline && content.width > 0f) {
                    this.WrapInto(lines, paragraph, font, content.width);
                } else {
                    ((RallaLix.Java.Util.Collection<string>)lines).Add(paragraph);
                }
            }
            lineHeight = style.LineHeight();
            lineY = content.y + ascent;
            // The loop stops once a baseline is more than one line height below the content
            // bottom.
            for (int i = 0; i < ((RallaLix.Java.Util.Collection<string>)lines).Size() && lineY < content.y + content.height + lineHeight; lineY += lineHeight, i++) {
                this.DrawWithFallbackFonts(g, lines.Get(i), x, lineY, font);
            }
        } else {
            this.DrawWithFallbackFonts(g, label, x, baselineY, font);
        }
        ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
    }
    /// <summary>
    /// Splits text into runs of code points that share the same fallback font. Each run is drawn
    /// with that font and the pen advances by its measured width; the original font is restored at
    /// the end.
    /// </summary>
    private void DrawWithFallbackFonts(RallaLix.Awt.Graphics2D g, string text, float x, float y, RallaLix.Awt.Font font) {
        int start = 0;
        int length = RallaLix.Java.Lang.JString.Length(text);
        RallaLix.Awt.Font runFont;
        int end;
        for (; start < length; start = end) {
            runFont = context.fonts.FallbackFor(font, RallaLix.Java.Lang.JString.CodePointAt(text, start));
            end = start + RallaLix.Java.Lang.JCharacter.CharCount(RallaLix.Java.Lang.JString.CodePointAt(text, start));
            // Equals on the fallback font decides where a run ends, so equal fonts from separate
            // lookups still join.
            for (; end < length && ((object)context.fonts.FallbackFor(font, RallaLix.Java.Lang.JString.CodePointAt(text, end))).Equals((object)runFont); end += RallaLix.Java.Lang.JCharacter.CharCount(RallaLix.Java.Lang.JString.CodePointAt(text, end))) {
            }
            string run = RallaLix.Java.Lang.JString.Substring(text, start, end);
            ((RallaLix.Awt.Graphics)g).SetFont(runFont);
            g.DrawString(run, x, y);
            x += context.measurer.StringWidth(runFont, run);
        }
        ((RallaLix.Awt.Graphics)g).SetFont(font);
    }
    /// <summary>
    /// Sums widths code point by code point, each measured in its own fallback font. PaintLabel
    /// uses this to centre labels drawn by DrawWithFallbackFonts.
    /// </summary>
    private float FallbackWidth(RallaLix.Awt.Font font, string text) {
        float width = 0f;
        int index = 0;
        int length = RallaLix.Java.Lang.JString.Length(text);
        while (index < length) {
            int codePoint = RallaLix.Java.Lang.JString.CodePointAt(text, index);
            int charCount = RallaLix.Java.Lang.JCharacter.CharCount(codePoint);
            width += context.measurer.StringWidth(context.fonts.FallbackFor(font, codePoint), RallaLix.Java.Lang.JString.Substring(text, index, index + charCount));
            index += charCount;
        }
        return width;
    }
    /// <summary>
    /// Greedy word wrap: words joined with baa.bgq.ba() stay on a line while it fits maxWidth. A
    /// word too wide on its own is cut into the longest fitting prefixes of at least one character,
    /// and the remainder starts the next line. An empty paragraph adds baa.bgq.M() as its only
    /// line; otherwise the line being built is added at the end.
    /// </summary>
    private void WrapInto(RallaLix.Java.Util.List<string> lines, string paragraph, RallaLix.Awt.Font font, float maxWidth) {
        if (RallaLix.Java.Lang.JString.Length(paragraph) == 0) {
            ((RallaLix.Java.Util.Collection<string>)lines).Add(baa.bgq.M());
            return;
        }
        string[] words = RallaLix.Java.Lang.JString.Split(paragraph, baa.bgq.ba(), -1);
        RallaLix.Java.Lang.StringBuilder current = new RallaLix.Java.Lang.StringBuilder();
        foreach (string word in words) {
            string candidate;
            if (current.Length() != 0) {
                candidate = ((object)current).ToString() + baa.bgq.ba() + word;
            } else {
                candidate = word;
            }
            if (context.measurer.StringWidth(font, candidate) <= maxWidth) {
                current = new RallaLix.Java.Lang.StringBuilder(candidate);
            } else {
                if (current.Length() > 0) {
                    ((RallaLix.Java.Util.Collection<string>)lines).Add(((object)current).ToString());
                    current = new RallaLix.Java.Lang.StringBuilder();
                }
                string rest = word;
                // Cutting continues while the remainder is longer than one character and wider
                // than maxWidth, so a single over-wide character stays on its own line.
                while (RallaLix.Java.Lang.JString.Length(rest) > 1 && context.measurer.StringWidth(font, rest) > maxWidth) {
                    int fit = 1;
                    for (; fit < RallaLix.Java.Lang.JString.Length(rest) && context.measurer.StringWidth(font, RallaLix.Java.Lang.JString.Substring(rest, 0, fit + 1)) <= maxWidth; fit++) {
                    }
                    ((RallaLix.Java.Util.Collection<string>)lines).Add(RallaLix.Java.Lang.JString.Substring(rest, 0, fit));
                    rest = RallaLix.Java.Lang.JString.Substring(rest, fit);
                }
                current = new RallaLix.Java.Lang.StringBuilder(rest);
            }
        }
        ((RallaLix.Java.Util.Collection<string>)lines).Add(((object)current).ToString());
    }
    /// <summary>
    /// Renders SVG source into area for BackgroundPainter, using the font from style or a 16-point
    /// baa.bgq.Nd() font. Transform, clip and font are restored in finally.
    /// </summary>
    private void RenderSvg(RallaLix.Awt.Graphics2D g, string svg, RallaLix.Awt.Rectangle2D.Float area, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
        if (area.width <= 0f || area.height <= 0f) {
            return;
        }
        RallaLix.Awt.AffineTransform savedTransform = g.GetTransform();
        RallaLix.Awt.Shape savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
        RallaLix.Awt.Font savedFont = ((RallaLix.Awt.Graphics)g).GetFont();
        ((RallaLix.Awt.Graphics)g).SetFont(style != null ? context.fonts.Resolve(style) : context.fonts.Font(baa.bgq.Nd(), 0, 16f));
        g.Clip((RallaLix.Awt.Shape)area);
        try {
            RallaLix.Engine.Svg.Parser.SVGParser.Render(svg, RallaLix.Java.Lang.JMath.Round(area.x), RallaLix.Java.Lang.JMath.Round(area.y), area.width, area.height, RallaLix.Java.Lang.JMath.Round(area.width), RallaLix.Java.Lang.JMath.Round(area.height), g, this.CreateSvgParser());
            return;
        } catch (System.Exception) {
            return;
        } finally {
            g.SetTransform(savedTransform);
            ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
            if ((object)savedFont != null) {
                ((RallaLix.Awt.Graphics)g).SetFont(savedFont);
            }
        }
    }
    /// <summary>
    /// Each render gets a new parser whose fonts come from context.fonts.
    /// </summary>
    private RallaLix.Engine.Svg.Parser.SVGParser CreateSvgParser() {
        RallaLix.Engine.Svg.Parser.SVGParser parser = new RallaLix.Engine.Svg.Parser.SVGParser();
        parser.SetFontFactory(new Painter.Anon_FontFactory_5(this));
        return parser;
    }
    /// <summary>
    /// Centres text in area both ways and clips to it. Without a style, a 12-point baa.bgq.aHM()
    /// font and DARK_GRAY are used.
    /// </summary>
    private void PaintCenteredLabel(RallaLix.Awt.Graphics2D g, string text, RallaLix.Awt.Rectangle2D.Float area, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
        if (text == null || RallaLix.Java.Lang.JString.Length(text) == 0) {
            return;
        }
        RallaLix.Awt.Font font = style == null ? context.fonts.Font(baa.bgq.aHM(), 0, 12f) : context.fonts.Resolve(style);
        ((RallaLix.Awt.Graphics)g).SetFont(font);
        ((RallaLix.Awt.Graphics)g).SetColor(style == null ? RallaLix.Awt.Color.DARK_GRAY : style.Color(baa.bgq.qf()));
        RallaLix.Awt.Shape savedClip = ((RallaLix.Awt.Graphics)g).GetClip();
        g.Clip((RallaLix.Awt.Shape)area);
        float width = context.measurer.StringWidth(font, text);
        float ascent = context.measurer.Ascent(font);
        float descent = context.measurer.Descent(font);
        g.DrawString(text, area.x + (area.width - width) / 2f, area.y + (area.height + ascent - descent) / 2f);
        ((RallaLix.Awt.Graphics)g).SetClip(savedClip);
    }
    /// <summary>
    /// Group 1 of each match holds the class list that InjectClassRules splits.
    /// </summary>
    private static readonly RallaLix.Java.Util.Regex.Pattern classAttributePattern = RallaLix.Java.Util.Regex.Pattern.Compile(baa.bgq.aKu());
    /// <summary>
    /// Group 1 of the first match supplies the title text in SvgAlt.
    /// </summary>
    private static readonly RallaLix.Java.Util.Regex.Pattern svgTitlePattern = RallaLix.Java.Util.Regex.Pattern.Compile(baa.bgq.aKV(), 32);
    /// <summary>
    /// Passes URI resolution from BackgroundPainter to the layout context.
    /// </summary>
    public sealed class Anon_UriResolver_1 : BackgroundPainter.UriResolver {
        public readonly Painter outer__;
        public readonly RallaLix.Engine.Html.Engine.Layout.LayoutContext ctx;
        public Anon_UriResolver_1(Painter outer__, RallaLix.Engine.Html.Engine.Layout.LayoutContext ctx) {
            this.outer__ = outer__;
            this.ctx = ctx;
        }
        public string Resolve(string href) {
            return ctx.ResolveUri(href);
        }
    }
    /// <summary>
    /// Lets BackgroundPainter draw SVG images through RenderSvg with no style.
    /// </summary>
    public sealed class Anon_SvgDrawer_2 : BackgroundPainter.SvgDrawer {
        public readonly Painter outer__;
        public Anon_SvgDrawer_2(Painter outer__) {
            this.outer__ = outer__;
        }
        public void Draw(RallaLix.Awt.Graphics2D g, string svg, float x, float y, float w, float h) {
            outer__.RenderSvg(g, svg, new RallaLix.Awt.Rectangle2D.Float(x, y, w, h), (RallaLix.Engine.Html.Engine.Css.ComputedStyle)null);
        }
    }
    /// <summary>
    /// Orders flex and grid items by ascending OrderOf.
    /// </summary>
    public sealed class Anon_Comparator_3 : RallaLix.Java.Util.Comparator<RallaLix.Engine.Html.Engine.Layout.Box> {
        public readonly Painter outer__;
        public Anon_Comparator_3(Painter outer__) {
            this.outer__ = outer__;
        }
        public int Compare(RallaLix.Engine.Html.Engine.Layout.Box a, RallaLix.Engine.Html.Engine.Layout.Box b) {
            return RallaLix.Java.Lang.JInteger.Compare(Painter.OrderOf(a), Painter.OrderOf(b));
        }
    }
    /// <summary>
    /// Comparator for SortByZIndex; order maps each box to its original index in the list.
    /// </summary>
    public sealed class Anon_Comparator_4 : RallaLix.Java.Util.Comparator<RallaLix.Engine.Html.Engine.Layout.Box> {
        public readonly RallaLix.Java.Util.Map<RallaLix.Engine.Html.Engine.Layout.Box, System.Nullable<int>> order;
        public Anon_Comparator_4(RallaLix.Java.Util.Map<RallaLix.Engine.Html.Engine.Layout.Box, System.Nullable<int>> order) {
            this.order = order;
        }
        public int Compare(RallaLix.Engine.Html.Engine.Layout.Box a, RallaLix.Engine.Html.Engine.Layout.Box b) {
            int zA = a.style == null || a.style.HasAutoZIndex() ? 0 : a.style.ZIndex();
            int zB = b.style == null || b.style.HasAutoZIndex() ? 0 : b.style.ZIndex();
            if (zA != zB) {
                // Comparing instead of subtracting keeps extreme z-index values from overflowing;
                // the index difference below stays small because both are list positions.
                if (zA >= zB) {
                    return 1;
                }
                return -1;
            }
            return RallaLix.Java.Lang.JNumber.IntValue((object)order.Get((object)a)) - RallaLix.Java.Lang.JNumber.IntValue((object)order.Get((object)b));
        }
    }
    /// <summary>
    /// Creates fonts for the SVG parser through the layout context's font set.
    /// </summary>
    public sealed class Anon_FontFactory_5 : RallaLix.Engine.Svg.Parser.SVGParser.FontFactory {
        public readonly Painter outer__;
        public Anon_FontFactory_5(Painter outer__) {
            this.outer__ = outer__;
        }
        public RallaLix.Awt.Font Create(string family, int style, float size) {
            return outer__.context.fonts.Font(family, style, size);
        }
    }
    /// <summary>
    /// Structure roles chosen by TagKindOf, then opened by StartTag and closed by EndTag.
    /// </summary>
    public enum TagKind : int {
        TABLE = 0,
        TABLE_SECTION = 1,
        TR = 2,
        CELL = 3,
        LIST = 4,
        LIST_ITEM = 5,
        PARA = 6,
        TERM = 7,
        DEFINITION = 8,
    }
}
}

/*
 * Draws laid-out document pages into one raster image per page through a Graphics2D, and leaves
 * links, bookmarks, forms and attachments as no-ops. StartNewPage must run first: it allocates the
 * image, fills the content area white, and records two base transforms and a content clip. The
 * paint-mode methods and the watermark method later switch between these transforms and clips.
 * Every drawing call returns early while the context is idle or before any graphics exist. Rounded
 * borders are built as RoundRect paths, which read the outer context's current stroke width.
 */
using RallaLix.Awt;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Fonts;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Engine.Paint;
using Image = RallaLix.Awt.Image;
using Rectangle = RallaLix.Awt.Rectangle;
using Stroke = RallaLix.Awt.Stroke;
using NetURL = RallaLix.Java.Net.URL;

namespace RallaLix.Engine.Html.Doc.Render.To {
public class ImageRenderContext : TargetRenderContext {

    // ====== Inner class ================================================================
    public class RoundRect : Path2D.Float {

        public readonly ImageRenderContext outer__;

        /// <summary>
        /// Builds the full closed outline clockwise from the point r1[0] right of the top-left
        /// corner. For example, with x=0, width=100 and r1[1]=10, the top edge ends at x=90 and
        /// then curves down to y+r2[1].
        /// </summary>
        public RoundRect(ImageRenderContext outer__, float x, float y, float width, float height, int[] r1, int[] r2) {
            this.outer__ = outer__;
            MoveTo(x + r1[0], y);
            LineTo(x + width - r1[1], y);
            QuadTo(x + width, y, x + width, y + r2[1]);
            LineTo(x + width, y + height - r2[2]);
            QuadTo(x + width, y + height, x + width - r1[2], y + height);
            LineTo(x + r1[3], y + height);
            QuadTo(x, y + height, x, y + height - (float)r2[3]);
            LineTo(x, y + r2[0]);
            QuadTo(x, y, x + r1[0], y);
            ClosePath();
        }

        /// <summary>
        /// Builds either the whole outline or one border side with its adjoining corners. i picks
        /// the start point and which segments to emit. Codes 1 and 3 give the top and bottom edges
        /// with both corners. Code 2 gives the right edge alone, and 4 the left edge alone. 200/201
        /// are top-right corner, right edge and optionally the bottom-right corner; 210 is right
        /// edge plus bottom-right corner; 400/401/410 mirror these on the left side. Code 5 is the
        /// closed full outline.
        /// </summary>
        public RoundRect(ImageRenderContext outer__, double x, double y, double width, double height, double correctionX, double correctionY, int i, int[] r1, int[] r2, double bt, double bb, bool doubleBorderMode) {
            this.outer__ = outer__;
            // A negative correctionX shifts both x and y by half the current stroke width, as
            // DrawCustomRect requests with -1. Positive corrections then add on top of that.
            if (correctionX < 0) {
                x += (float)outer__.strokeWidth / 2;
                y += (float)outer__.strokeWidth / 2;
            }

            if (correctionX > 0) {
                x += correctionX;
            }
            if (correctionY > 0) {
                y += correctionY;
            }

            // The default start is the top-left corner's end on the top edge. Each case moves it
            // to where the selected segment begins, using that corner's radius.
            double sx = x + r1[0], sy = y;
            switch (i) {
                case 1:
                    sx = x;
                    sy = y + r2[0];
                    break;
                case 2:
                case 210:
                    sx = x + width;
                    sy = y + r2[1];
                    break;
                case 200:
                case 201:
                    sx = x + width - r1[1];
                    sy = y;
                    break;
                case 3:
                    sx = x + width;
                    sy = y + height - r2[2];
                    break;
                case 4:
                case 410:
                    sx = x;
                    sy = y + height - r2[3];
                    break;
                case 400:
                case 401:
                    sx = x + r1[3];
                    sy = y + height;
                    break;
                case 5:
                    sx = x;
                    sy = y + r2[0];
                    break;
                default:
                    break;
            }

            // In single-border mode, side segments are pulled in by half the adjoining border
            // widths plus half the stroke. For example, i=2 with bt=4, bb=2 and stroke 2 moves the
            // start down by 3 and shortens height by 2 and then by 1.5. Height changes here affect
            // only the points emitted after the start point.
            if (!doubleBorderMode) {
                if (i == 4 || i == 401) {
                    sy -= bb / 2 + outer__.strokeWidth / 2;
                }
                if (i == 2 || i == 210) {
                    sy += bt / 2 + outer__.strokeWidth / 2;
                    height -= outer__.strokeWidth;
                }
                if (i == 2 || i == 201) {
                    height -= (bb + 1) / 2;
                }
            }

            MoveTo(sx, sy);
            if (i == 5 || i == 1) {
                QuadTo(x, y, x + r1[0], y);
            }
            if (i == 5 || i == 1) {
                LineTo(x + width - r1[1], y);
            }
            if (i == 5 || i == 1 || i == 201 || i == 200) {
                QuadTo(x + width, y, x + width, y + r2[1]);
            }
            if (i == 5 || i == 2 || (i >= 200 && i < 400)) {
                LineTo(x + width, y + height - r2[2]);
            }
            if (i == 5 || i == 3 || i == 200 || i == 210) {
                QuadTo(x + width, y + height, x + width - r1[2], y + height);
            }
            if (i == 5 || i == 3) {
                LineTo(x + r1[3], y + height);
            }
            if (i == 5 || i == 3 || i == 400 || i == 401) {
                QuadTo(x, y + height, x, y + height - (float)r2[3]);
            }
            // Left-edge segments end at the top-left corner's start. For codes 4 and 410 in
            // single-border mode, they stop iii units lower: with bt=3 and stroke 2,
            // iii=(int)2.5=2.
            if (i == 5 || i == 4 || i >= 400) {
                int iii = 0;

                if (!doubleBorderMode) {
                    if (i == 4 || i == 410) {
                        iii = (int)((bt + outer__.strokeWidth) / 2);
                    }
                }

                LineTo(x, y + r2[0] + iii);
            }

            if (i == 410 || i == 400) {
                QuadTo(x, y, x + r1[0], y);
            }

            // Only the full outline is closed. Single-side segments stay open, so drawing them
            // strokes just that side.
            if (i == 5) {
                ClosePath();
            }
        }
    }


    // ====== Data members ===========================================================
    public int type;

    /// <summary>
    /// Replaced by a new image on every non-idle StartNewPage. Callers must read it before the next
    /// page starts.
    /// </summary>
    public BufferedImage image;

    /// <summary>
    /// Graphics of the current page image. It stays null until the first non-idle StartNewPage, and
    /// every drawing method checks it.
    /// </summary>
    protected internal Graphics2D g;

    /// <summary>
    /// Copy of the last color set through SetColor, returned as a further copy by GetColor.
    /// </summary>
    private Color color;
    /// <summary>
    /// Created on the first SetOpacity. It holds the composites to restore, one per SetOpacity,
    /// popped by ResetOpacity.
    /// </summary>
    private Stack<Composite> compositeStack = null;
    /// <summary>
    /// dottedMode, dashedMode and lastStrokeWidth cache the last stroke style SetDottedDashed
    /// applied, so repeated identical calls are skipped.
    /// </summary>
    private bool dashedMode = false;
    private bool dottedMode = false;
    private float lastStrokeWidth;
    /// <summary>
    /// When true, page geometry is still computed but no image is allocated and nothing is drawn.
    /// </summary>
    private bool idle_ = false;
    /// <summary>
    /// Transform captured before the margin translation, used for page background, markup and
    /// watermark drawing.
    /// </summary>
    private AffineTransform startMarkupModeMatrix;
    /// <summary>
    /// Transform after translating to the content origin below the header. EndCurrentPaintMode
    /// restores it.
    /// </summary>
    private AffineTransform startPageMatrix;
    /// <summary>
    /// Content-area rectangle in translated coordinates. Every rectangular SetClip is intersected
    /// with it.
    /// </summary>
    public Rectangle pageClip;
    private Map<object, object> hints;
    private bool hyphenateType1;

    // ====== Constructors / Initializers / Destructors ==============================
    public ImageRenderContext(PD4ML pd4ml, TargetRenderer targetRenderer, float containerWidth, float containerHeight,
            int type, Map<object, object> hints, bool idle, Constants.ErrorPolicy? policy,
            Vector<StatusMessage> statusMessages)
    : base(pd4ml, targetRenderer, containerWidth, containerHeight, policy, statusMessages)
    {
        this.type = type;
        idle_ = idle;
        // Kept as a separate map built from the given hints and applied to each new page's
        // graphics.
        this.hints = hints == null ? null : new HashMap<object, object>(hints);
    }


    // ====== Methods ================================================================
    public virtual void SetIdle(bool idle) {
        idle_ = idle;
    }

    /// <summary>
    /// Recomputes page size, margins, scale and usable height as a real page start would, without
    /// drawing. Page format and margins come from the context's own targetRenderer, and
    /// IOExceptions from the base call are ignored.
    /// </summary>
    public override void SimulateNewPage(int pageNum, PageSize newFormat, TargetRenderer renderer, float scale, int topY,
                int pHeight, float headerHeight, float footerHeight, float footnotesHeight) {
        try {
            base.StartNewPage(pageNum, newFormat, targetRenderer, scale, topY, pHeight, headerHeight, footerHeight, footnotesHeight);
        } catch (System.IO.IOException) {
        }

        this.pageSize   = targetRenderer.GetPageFormat(pageNum, this.GetMaxPageNum());
        this.pageMargin = targetRenderer.GetPageMargins(pageNum, this.GetMaxPageNum());
        this.scale      = scale;
        // Usable content height in pixels. For a height of 842, 36/36 margins, scale 1, and a 20
        // header and 20 footer: (int)(770*1.35+0.5)=1040, minus 40 gives 1000.
        this.fullHeight = (int)(((this.pageSize.height - this.pageMargin.top - this.pageMargin.bottom) * scale * 1.35f) + 0.5f) - headerHeight - footerHeight - footnotesHeight;
    }

    public override void StartNewPage(int pageNum, PageSize newFormat, TargetRenderer targetRenderer, float scale, int topY,
                int pHeight, float headerHeight, float footerHeight, float footnotesHeight) {

        try {
            base.StartNewPage(pageNum, newFormat, targetRenderer, scale, topY, pHeight, headerHeight, footerHeight, footnotesHeight);
        } catch (System.IO.IOException) {
        }

        this.scale = scale;

        // Whole-page pixel dimensions, rounded by adding 0.5 before truncating.
        int width   = (int)((this.pageSize.width  * scale * 1.35f) + 0.5f);
        int pheigth = (int)((this.pageSize.height * scale * 1.35f) + 0.5f);
        this.fullHeight = (int)(((this.pageSize.height - this.pageMargin.top - this.pageMargin.bottom) * scale * 1.35f) + 0.5f) - headerHeight - footerHeight - footnotesHeight;

        // An idle context keeps the geometry just computed for layout but skips allocating the
        // image.
        if (idle_) {
            return;
        }

        image = new BufferedImage(width, pheigth, this.type);
        g = image.CreateGraphics();
        if (hints != null) {
            g.SetRenderingHints(hints);
        }
        g.SetColor(RallaLix.Awt.Color.WHITE);
        // Only the content box between the margins and below the header is painted white. The
        // drawing color is then reset to black for content.
        g.FillRect((int)((pageMargin.left              * scale * 1.35f) + 0.5f),
                   (int)((pageMargin.top               * scale * 1.35f) + 0.5f + (float)headerHeight),
                   (int)(((pageSize.width - pageMargin.left - pageMargin.right) * scale * 1.35f) + 0.5f),
                   (int)fullHeight
                );
        g.SetColor(RallaLix.Awt.Color.BLACK);

        // Saved before translating, so markup and watermark modes can return to page coordinates
        // that include the margins.
        startMarkupModeMatrix = g.GetTransform();
        g.Translate((int)((pageMargin.left * scale * 1.35f) + 0.5f), (int)((pageMargin.top * scale * 1.35f) + 0.5f + (float)headerHeight));
        pageClip = new Rectangle(0,0,
                (int)(((pageSize.width - pageMargin.left - pageMargin.right) * scale * 1.35f) + 0.5f),
                (int)fullHeight);
        // The clip is set before capturing startPageMatrix, so later modes can restore both.
        SetClip(pageClip);
        startPageMatrix = g.GetTransform();
    }

    public override void AdjustPageScaleParams() {
    }

    /// <summary>
    /// Paints a custom tag with an identity transform. The tag's position is converted to absolute
    /// pixels by adding the page translation and truncating to whole pixels. The previous clip,
    /// transform and paint are restored afterwards.
    /// </summary>
    public override void RunHandler(RallaLix.Engine.Html.Doc.Util.LayoutRect pos, CustomTag handler, float width, float height) {
        if (idle_ || g == null) {
            return;
        }

        this.PushGContext();
        g.SetTransform(new AffineTransform());
        handler.Paint(
            (float)(int)(pos.X()     + startPageMatrix.GetTranslateX()),
            (float)(int)(pos.Y()     + startPageMatrix.GetTranslateY()),
            width,
            height,
            pos.Width(),
            pos.Height(),
            this.g
        );
        this.PopGContext();

    }

    /// <summary>
    /// Switches to margin-inclusive coordinates for page backgrounds but leaves the current clip in
    /// place.
    /// </summary>
    public override void StartPageBackgroundMode() {
        if (idle_ || g == null) {
            return;
        }

        this.SetPageMarkupMode(true);
        g.SetTransform(startMarkupModeMatrix);
    }

    public override void StartWatermarkMode(float availableHeight) {
       this.StartPageMarkupMode(availableHeight);
    }

    /// <summary>
    /// Origin moves to the top-left margin corner without the header offset. The clip covers the
    /// full area between margins, so headers and footers can be drawn.
    /// </summary>
    public override void StartPageMarkupMode(float availableHeight) {
        if (idle_ || g == null) {
            return;
        }

        g.SetTransform(startMarkupModeMatrix);
        g.Translate((int)((pageMargin.left * scale * 1.35f) + 0.5f), (int)((pageMargin.top * scale * 1.35f) + 0.5f));
        Rectangle clip = new Rectangle(0,
            0,
            (int)(((pageSize.width - pageMargin.left - pageMargin.right) * scale * 1.35f) + 0.5f),
            (int)(((pageSize.height - pageMargin.top - pageMargin.bottom) * scale * 1.35f) + 0.5f));
        this.SetClip(clip);
        this.SetPageMarkupMode(true);
    }

    /// <summary>
    /// Returns to content coordinates and the content clip after a background, markup or watermark
    /// mode.
    /// </summary>
    public override void EndCurrentPaintMode() {
        if (idle_ || g == null) {
            return;
        }

        g.SetTransform(startPageMatrix);
        this.SetPageMarkupMode(false);
        Rectangle clip = new Rectangle(0,0,
            (int)(((pageSize.width - pageMargin.left - pageMargin.right) * scale * 1.35f) + 0.5f),
            (int)fullHeight);
        this.SetClip(clip);
    }

    public override bool GenerateForms() {
        return false;
    }

    /// <summary>
    /// Installs a linear gradient between the gradient's two points for one rectangle fill, then
    /// restores the previous paint.
    /// </summary>
    public override void FillRect(Gradient gradient, double x, double y, double w, double h) {
        if (idle_ || g == null) {
            return;
        }

        Color c1 = gradient.color1;
        Color c2 = gradient.color2;
        Point p1 = gradient.point1;
        Point p2 = gradient.point2;
        GradientPaint gp = new GradientPaint(p1.x, p1.y, c1.ToAWTColor(), p2.x, p2.y, c2.ToAWTColor());
        RallaLix.Awt.Paint savedPaint = g.GetPaint ();
        g.SetPaint(gp);
        this.FillRect(x, y, w, h);
        g.SetPaint(savedPaint);
    }

    public override void FillRect(CachedImage tile, double x, double y, double w, double h, double shiftX, double shiftY, int id) {
    }

    /// <summary>
    /// Returns black when idle or when no color has been set. Otherwise it returns a copy, so
    /// callers cannot change the stored color.
    /// </summary>
    public override Color GetColor() {
        if (idle_ || color == null) {
            return new Color(0, 0, 0);
        }
        return new Color(color);
    }

    /// <summary>
    /// Null colors are ignored, leaving the current color unchanged.
    /// </summary>
    public override void SetColor(Color color) {
        if (idle_ || g == null || color == null) {
            return;
        }
        this.color = new Color(color);
        g.SetColor(color.ToAWTColor());
    }

    public override void SetClip(double x, double y, double width, double height) {
        if (idle_ || g == null) {
            return;
        }
        // Coordinates are truncated to ints, and the clip can never extend outside the content
        // area.
        Rectangle r = new Rectangle((int)x, (int)y, (int)width, (int)height);
        r = pageClip.Intersection(r);
        g.SetClip(r);
    }

    public override void SetClip(RallaLix.Awt.Shape shape) {
        if (idle_ || g == null) {
            return;
        }
        g.SetClip(shape);
    }


    /// <summary>
    /// Removes the clip completely rather than restoring pageClip.
    /// </summary>
    public override void ResetClip() {
        if (idle_ || g == null) {
            return;
        }
        g.SetClip(null);
    }

    public override object GetRenderingHint(RenderingHints.Key key) {
        if (idle_ || g == null) {
            return null;
        }
        return g.GetRenderingHint(key);
    }

    public override void SetRenderingHint(RenderingHints.Key key, object value) {
        if (idle_ || g == null) {
            return;
        }
        g.SetRenderingHint(key, value);
    }

    public override void SetPaint(Color color) {
        if (idle_ || g == null) {
            return;
        }
        g.SetPaint(color.ToAWTColor());
    }

    /// <summary>
    /// Only a BasicStroke's width is recorded. The recorded width feeds DrawRect offsets, RoundRect
    /// adjustments and the patterns built by SetDottedDashed.
    /// </summary>
    public override void SetStroke(Stroke stroke) {
        if (idle_ || g == null) {
            return;
        }
        if (stroke is BasicStroke) {
            strokeWidth = ((BasicStroke)stroke).GetLineWidth();
        }
        g.SetStroke(stroke);
    }

    /// <summary>
    /// Each call pushes the current composite, or a full-opacity one if there is none, so it must
    /// be paired with ResetOpacity. Negative opacity is treated as fully opaque.
    /// </summary>
    public override void SetOpacity(float opacity) {
        if (idle_ || g == null) {
            return;
        }
        if (compositeStack == null) {
            compositeStack = new Stack<Composite>();
        }

        int alphastyle = 3;
        Composite oldcomposite = g.GetComposite();
        if (oldcomposite == null) {
            oldcomposite = AlphaComposite.GetInstance(alphastyle, 1);
        }
        if (opacity < 0) {
            opacity = 1;
        }
        compositeStack.Push(oldcomposite);
        AlphaComposite ac = AlphaComposite.GetInstance(alphastyle, opacity);
        g.SetComposite(ac);
    }

    /// <summary>
    /// Pops the composite saved by the matching SetOpacity, so nested opacity levels unwind in
    /// reverse order.
    /// </summary>
    public override void ResetOpacity() {
        if (idle_ || g == null) {
            return;
        }
        g.SetComposite(compositeStack.Pop());
    }

    public override void DrawLine (double x1, double y1, double x2, double y2) {
        if (idle_ || g == null) {
            return;
        }
        g.DrawLine((int)x1, (int)y1, (int)x2, (int)y2);
    }

    public override void Draw(RallaLix.Awt.Shape path) {
        if (idle_ || g == null) {
            return;
        }
        g.Draw(path);
    }

    public override void DrawRect(double x, double y, double width, double height) {
        if (idle_ || g == null) {
            return;
        }
        // Shifts the rectangle by half the stroke width before truncating: with stroke 2, x=10
        // becomes 11.
        x += (float)strokeWidth / 2.0;
        y += (float)strokeWidth / 2.0;
        g.DrawRect((int)x, (int)y, (int)width, (int)height);
    }

    public override void DrawOval (float x, float y, float width, float height) {
        if (idle_ || g == null) {
            return;
        }
        g.DrawOval ((int)x, (int)y, (int)width, (int)height);
    }

    public override void FillPolygon(int[] xpoints,int[] ypoints,int i) {
        if (idle_ || g == null) {
            return;
        }
        g.FillPolygon(xpoints, ypoints, i);
    }

    public override void DrawCustomRect(
            double x, double y, double width, double height,
            int[] r1, int[] r2, bool doubleBorder) {
        if (idle_ || g == null) {
            return;
        }

        // The -1 corrections trigger the half-stroke shift, and code 5 draws the full closed
        // outline.
        g.Draw(new RoundRect(this, x, y, width, height, -1, -1, 5, r1, r2, 0, 0, doubleBorder));
    }

    public override void ClipCustomRec(
            double x, double y, double width, double height, int[] r1, int[] r2) {
        if (idle_ || g == null) {
            return;
        }

        // Clip and fill use zero corrections, so their outline is not shifted the way a drawn
        // border is.
        g.Clip(new RoundRect(this, x, y, width, height, 0, 0, 5, r1, r2, 0, 0, false));
    }

    public override void FillCustomRec(
            double x, double y, double width, double height,
            int[] r1, int[] r2) {
        if (idle_ || g == null) {
            return;
        }

        g.Fill(new RoundRect(this, x, y, width, height, 0, 0, 5, r1, r2, 0, 0, false));
    }

    public override void DrawCurvedLine(
            double x, double y, double width, double height, int i,
            double correctionX, double correctionY, int[] r1, int[] r2,
            double bt, double bb, bool doubleBorder) {
        if (idle_ || g == null) {
            return;
        }

        g.Draw(new RoundRect(this, x, y, width, height, correctionX, correctionY,
            i, r1, r2, bt, bb, doubleBorder));

    }

    public override void FillRect(double x, double y, double width, double height) {
        if (idle_ || g == null) {
            return;
        }
        g.FillRect((int)x, (int)y, (int)width, (int)height);
    }

    public override void FillGradient(RallaLix.Awt.Shape shape, CssGradient gradient) {
        if (idle_ || g == null) {
            return;
        }

        RallaLix.Awt.Paint p = g.GetPaint();
        g.SetPaint(gradient);
        g.Fill(shape);
        g.SetPaint(p);
    }

    public override void FillOval (float x, float y, float width, float height) {
        if (idle_ || g == null) {
            return;
        }
        g.FillOval ((int)x, (int)y, (int)width, (int)height);
    }

    /// <summary>
    /// Remembers whether the font is Type 1, so drawn strings get their hyphen substitution.
    /// </summary>
    public override void SetFont (CachedFontMetrics font){
        if (idle_ || g == null || font == null) {
            return;
        }
        g.SetFont(font.DeriveFont());
        hyphenateType1 = font is CachedType1FontMetrics;
    }

    private string HyphenFixIfNeeded(string str) {
        if (!hyphenateType1 || str == null) { return str; }
        return CachedType1FontMetrics.WithHyphenMinus(str);
    }

    /// <summary>
    /// ColorFonts gets the first chance to paint the string. When it reports true, the plain text
    /// is not drawn as well.
    /// </summary>
    public override void DrawString (string str, int x, int y){
        if (idle_ || g == null) {
            return;
        }
        if (ColorFonts.Paint(g, str, x, y, false)) {
            return;
        }
        g.DrawString(HyphenFixIfNeeded(str), (float)x, (float)y);
    }

    public override void DrawString (string str, float x, float y){
        if (idle_ || g == null) {
            return;
        }
        if (ColorFonts.Paint(g, str, x, y, false)) {
            return;
        }
        g.DrawString(HyphenFixIfNeeded(str), x, y);
    }

    /// <summary>
    /// A 180-degree rotation or a mirror is applied to pixels. The image is copied into an RGB
    /// buffer and flipped with nearest-neighbour sampling: scale(-1,-1) plus translate(-w,-h) maps
    /// pixel (0,0) to (w,h). Other rotations turn the graphics around a pivot and draw with width
    /// and height swapped, then turn back. Images that fail to load or are cancelled are skipped
    /// silently.
    /// </summary>
    public override void DrawImage(CachedImage img, double x, double y, double scaledWidth, double scaledHeight,
            int id, string title, string alt, string lang, string extras, bool taggedOutput) {
        if (idle_ || g == null) {
            return;
        }

        try {
            Image image = img.GetAwtImage(false);

            if (img.Rotation() == 180) {
                BufferedImage tmp = new BufferedImage(image.GetWidth(null), image.GetHeight(null), BufferedImage.TYPE_INT_RGB);
                Graphics tmpGr = tmp.GetGraphics();
                tmpGr.DrawImage(image, 0, 0, null);
                tmpGr.Dispose();
                AffineTransform at = AffineTransform.GetScaleInstance(-1, -1);
                at.Translate(-image.GetWidth(null), -image.GetHeight(null));
                AffineTransformOp atop = new AffineTransformOp(at, AffineTransformOp.TYPE_NEAREST_NEIGHBOR);
                image = atop.Filter(tmp, null);
            }

            if (img.IsMirrored()) {
                BufferedImage tmp = new BufferedImage(image.GetWidth(null), image.GetHeight(null), BufferedImage.TYPE_INT_RGB);
                Graphics tmpGr = tmp.GetGraphics();
                tmpGr.DrawImage(image, 0, 0, null);
                tmpGr.Dispose();
                AffineTransform at = AffineTransform.GetScaleInstance(-1, 1);
                at.Translate(-image.GetWidth(null), 0);
                AffineTransformOp atop = new AffineTransformOp(at, AffineTransformOp.TYPE_NEAREST_NEIGHBOR);
                image = atop.Filter(tmp, null);
            }
            if (img.IsRotated()) {
                // For a 100x50 target rotated by 90, the pivot is (x+25, y+50). The image is drawn
                // at (x-25, y-25) with size 50x100, then the opposite rotation restores the
                // transform.
                g.Rotate(Java.Lang.JMath.ToRadians(img.Rotation()), x + scaledHeight/2d, y + scaledWidth/2d);
                if (img.Rotation() > 0) {
                    g.DrawImage(image, (int)(x - (scaledWidth/2f - scaledHeight/2f)), (int)(y - (scaledWidth/2f - scaledHeight/2f)),
                            (int)scaledHeight, (int)scaledWidth, null);
                } else if (img.Rotation() < 0) {
                    g.DrawImage(image, (int)(x + (scaledWidth/2f - scaledHeight/2f)), (int)(y + (scaledWidth/2f - scaledHeight/2f)),
                            (int)scaledHeight, (int)scaledWidth, null);
                }
                g.Rotate(Java.Lang.JMath.ToRadians(-img.Rotation()), x + scaledHeight/2d, y + scaledWidth/2d);
            } else {
                g.DrawImage(image, (int)x, (int)y, (int)scaledWidth, (int)scaledHeight, null);
            }
        } catch(ForcedTerminationException) {
        } catch(ImageFileFormatException) {
        }
    }

    public override void AddBookmark(int level, string label, string destinationID, Renderer originator) {
    }

    public override void AddDestination(float y, string destinationID) {
    }

    public override void AddAnnotation(RallaLix.Engine.Html.Doc.Util.BBox position, string description) {
    }

    public override void AddHyperlink (RallaLix.Engine.Html.Doc.Util.BBox position, string href, NetURL base_, string label) {
    }

    public override void AddJavaScriptAction(string type, string code) {
    }

    public override void EmbedAttachment(RallaLix.Engine.Html.Doc.Util.BBox position, RallaLix.Engine.Cache.CachedItem item, string name, string description) {
    }

    /**
     Applies a transformation matrix to the rendering target.
     @param matrix The transformation matrix to apply
     */
    public override void ApplyMatrix (AffineTransform matrix) {
        if (idle_ || g == null) {
            return;
        }
        // The matrix is concatenated onto the current transform rather than replacing it, so
        // callers restore the previous one with PopGContext.
        g.Transform(matrix);
    }

    /**
     Saves the current graphical context on a stack.
     */
    public override void PushGContext() {
        if (idle_ || g == null) {
            return;
        }
        // Only clip, transform and paint are saved. Color, stroke, composite and font are not
        // restored by PopGContext.
        gStates.Push (new GraphicsState (g.GetClip(), g.GetTransform(), g.GetPaint()));
    }

    /**
     Removes the last graphical context from the stack and
     applies it as the current context. If no
     graphical context is on the stack does nothing.
     @see #pushGContext
     */
    public override void PopGContext() {
        if (idle_ || g == null) {
            return;
        }
        if (!gStates.IsEmpty()) {
            gStates.Pop().Apply(g);
        }
    }

    public override void AddFormElement (RallaLix.Engine.Html.Doc.Elements.Element element, int type, RallaLix.Engine.Html.Doc.Util.BBox position, string value,
                string name, bool checked_, List<TargetRenderContext.Option> options, bool multiselect,
                bool readOnly, int size, int align, string formFont, float fontSize, string formFontCharRange,
                string title, string lang, string extras) {
    }

    public override void ApplyWatermarkToCurrentPage(string watermarkID, bool rotated, string alt) {
    }

    /// <summary>
    /// Only screen watermarks are drawn. The clip is set to the whole page, and the transform is
    /// then replaced by one built from identity: translate to (x,y), rotate by the angle, and scale
    /// by watermarkScale/1.35. It always returns null.
    /// </summary>
    public override string StartWatermarkOutput(float x, float y, PageSize pageSize, float watermarkScale,
            float opacity, float wmscale, float angle, bool print, bool screen) {
        if (idle_ || g == null || !screen) {
            return null;
        }
        pageTopY = 0;
        g.SetTransform(startMarkupModeMatrix);
        Rectangle clip = new Rectangle(0, 0,
            (int)(((pageSize.width) * scale * 1.35f) + 0.5f),
            (int)(((pageSize.height) * scale * 1.35f) + 0.5f));
        SetClip(clip);


        AffineTransform wmTransform = new AffineTransform();
        wmTransform.Translate(x, y);
        wmTransform.Rotate(Java.Lang.JMath.ToRadians(angle));
        wmTransform.Scale((watermarkScale / 1.35f), (watermarkScale / 1.35f));

        g.SetTransform(wmTransform);

        return null;
    }

    public override void EndWatermarkOutput(){
    }

    /// <summary>
    /// Rebuilds the stroke only when the dotted flag, dashed flag or stroke width changed. Dotted
    /// lines use round caps, 0.6-long dashes and gaps of twice the width. Dashed lines use dash
    /// equal to width and gap of 2.5 times width, so width 2 gives {2,5}. Neither gives a solid
    /// square-capped line.
    /// </summary>
    public override void SetDottedDashed(bool dotted, bool dashed) {
        if (idle_ || g == null
                || (dotted == dottedMode && dashed == dashedMode && strokeWidth == this.lastStrokeWidth)) {
            return;
        }

        this.dottedMode = dotted;
        this.dashedMode = dashed;
        this.lastStrokeWidth = this.strokeWidth;
        float[] pattern = null;
        float dashPhase = 0;
        int capType = BasicStroke.CAP_SQUARE;
        int joinType = BasicStroke.JOIN_MITER;

        if(dotted || dashed) {
            if(dotted) {
                capType = BasicStroke.CAP_ROUND;
                pattern = new float[]{0.6f, this.strokeWidth*2};
            } else {
                pattern = new float[]{this.strokeWidth, this.strokeWidth*2.5f}; //no dash length and space specified, so using 100% and 250% of width
            }
        }

        g.SetStroke(new BasicStroke(this.strokeWidth, capType, joinType, 10, pattern, dashPhase));
    }

    public override void RtlMode(bool enable, bool paragraph) {
    }
}
} // Namespace

/*
 * Adapts the Graphics2D drawing calls to a PdfRenderContext. Shape, text and image calls and state
 * changes go to that context, while this class keeps its own copy of the transform, clip, colour
 * and font so it can answer the getters and undo state later. Transforms are tracked as a stack of
 * saved level transforms in gStates plus the current level's globalTransform, and every change is
 * sent to the context in the same call so the two stay in step. Clips are stored already mapped
 * into device space and are intersected with the clip saved for the current level. Create pushes a
 * new level on the shared context and Dispose pops it, so each Create needs a matching Dispose.
 * Text calls resolve the font through FontCache on every draw, and colour alphas are scaled by the
 * SRC_OVER composite alpha before they reach the context.
 */
using System;
using System.IO;
using RallaLix.Awt;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Text;
using RallaLix.Java.Util;
using Rectangle = RallaLix.Awt.Rectangle;

namespace RallaLix.Engine.Html.Doc.Render.To
{
    /// <summary>
    /// Instances made by Create share the same context and fontCache; every field below is kept
    /// separately by each instance.
    /// </summary>
    public class PdfGraphics2D : Graphics2D
    {
        /// <summary>
        /// Every draw call and state change is forwarded here, and this object may be shared with
        /// child graphics from Create.
        /// </summary>
        public PdfRenderContext context;

        /// <summary>
        /// Resolves font metrics for every text draw, and its fileCache holds the images that the
        /// DrawImage overloads and DrawOriginalImage draw.
        /// </summary>
        public FontCache fontCache;

        /// <summary>
        /// Set by SetFont(Font); while it is non-null it wins over the faces, style and size triple
        /// in SetFontFromCache and GetFontMetrics.
        /// </summary>
        private Font font;

        /// <summary>
        /// The faces, style and size below are used only while font is null.
        /// </summary>
        private string[] fontFaces;

        private int fontStyle;

        private float fontSize;

        /// <summary>
        /// Width and height are only read by Create, which passes them on to the child.
        /// </summary>
        private readonly float width;

        private readonly float height;

        /// <summary>
        /// Transform applied since the current level was pushed; it is identity right after
        /// PushGContext.
        /// </summary>
        private AffineTransform globalTransform;

        /// <summary>
        /// One entry per pushed level, holding the globalTransform in force when that level was
        /// pushed; GetTransform concatenates these before globalTransform.
        /// </summary>
        protected internal Stack<TargetRenderContext.GraphicsState> gStates = new Stack<TargetRenderContext.GraphicsState
            >();

        /// <summary>
        /// Current clip in device space, mapped through the full transform when AddClip ran; null
        /// means no clip.
        /// </summary>
        private Shape clip;

        /// <summary>
        /// Clip saved at each PushGContext; the top entry is the parent clip that new clips are
        /// intersected with and that ResetClip returns to.
        /// </summary>
        private readonly Stack<Shape> clips = new Stack<Shape>();

        /// <summary>
        /// Pending CssGradient from SetPaint; while set, Fill paints with it, and SetColor clears
        /// it.
        /// </summary>
        private CssGradient gradient;

        private Composite composite;

        /// <summary>
        /// Composite alpha in 0..1 from SetComposite; FixAlphaComposite scales every colour alpha
        /// by it.
        /// </summary>
        private float compositeAlpha = 1.0f;

        /// <summary>
        /// Last colour given to SetColor, before composite scaling, so SetComposite can reissue it
        /// and GetColor can return it.
        /// </summary>
        private RallaLix.Awt.Color color;
        /// <summary>
        /// Maps the shape into device space and intersects it with the parent level's clip, not the
        /// current clip. Example: parent clip x 0..100, level translated by 50, rectangle x 0..100
        /// gives device 50..150, and the result is 50..100. With no saved clip the mapped shape is
        /// used as is.
        /// </summary>
        private void AddClip(Shape shape)
        {
            Shape tshape = GetTransform().CreateTransformedShape(shape);
            Shape currentClip = clips.IsEmpty() ? null : clips.Peek();
            if (currentClip != null)
            {
                Area newClip = new Area(currentClip);
                newClip.Intersect(new Area(tshape));
                tshape = newClip;
            }
            clip = tshape;
        }

        /// <summary>
        /// Starts at identity with no clip and empty stacks; Create is the path that also pushes a
        /// level on the context.
        /// </summary>
        public PdfGraphics2D(PdfRenderContext context, FontCache fontCache, float width, float height)
        {
            this.context = context;
            this.fontCache = fontCache;
            this.width = width;
            this.height = height;
            globalTransform = new AffineTransform();
        }

        /// <summary>
        /// Identity matrix in flat order m00, m10, m01, m11, m02, m12; Transform compares against
        /// it to skip sending no-op matrices.
        /// </summary>
        public static readonly AffineTransform NO_TRANSFORM = new AffineTransform(new double[] { 1, 0, 0, 1, 0, 0 });

        /// <summary>
        /// Each key must be a RenderingHints.Key, or the cast fails.
        /// </summary>
        public override void AddRenderingHints(Map<object, object> hints)
        {
            foreach (Map.Entry<object, object> entry in hints.EntrySet())
            {
                context.SetRenderingHint((RenderingHints.Key)entry.GetKey(), entry.GetValue());
            }
        }

        /// <summary>
        /// Returns to the level's saved clip first, so s is intersected with the parent clip and
        /// not with the current one; a null s leaves only the parent clip.
        /// </summary>
        public override void Clip(Shape s)
        {
            try
            {
                ResetClip();
            }
            catch (IOException)
            {
            }

            if (s != null)
            {
                context.SetClip(s);
                AddClip(s);
            }
        }

        public override void Draw(Shape s)
        {
            context.Draw(s);
        }

        /// <summary>
        /// Draws text as filled outlines through Fill, so glyphs take the current colour or pending
        /// gradient instead of going through the context's text calls.
        /// </summary>
        public override void DrawGlyphVector(GlyphVector gv, float x, float y)
        {
            int numGlyphs = gv.GetNumGlyphs();
            for (int i = 0; i < numGlyphs; i++)
            {
                Shape s = gv.GetGlyphOutline(i, x, y);
                Fill(s);
            }
        }

        /// <summary>
        /// The font is resolved for this string on every call, so a SetFont change takes effect at
        /// the next draw; an IOException drops the text without notice.
        /// </summary>
        public override void DrawString(string str, int x, int y)
        {
            try
            {
                SetFontFromCache(str);
                context.DrawString(str, x, y);
            }
            catch (IOException)
            {
            }
        }

        public override void DrawString(string str, float x, float y)
        {
            try
            {
                SetFontFromCache(str);
                context.DrawString(str, x, y);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Same font resolution as the other overloads, with the right-to-left flag passed to the
        /// context.
        /// </summary>
        public virtual void DrawString(string str, float x, float y, bool rtl)
        {
            try
            {
                SetFontFromCache(str);
                context.DrawString(str, x, y, rtl);
            }
            catch (IOException)
            {
            }
        }

        public virtual void DrawGlyph(string str, int glyphCode, float x, float y)
        {
            try
            {
                SetFontFromCache(str);
                context.DrawGlyph(str, glyphCode, x, y);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Passes the run's glyph, start, end and unit arrays unchanged; the string also drives
        /// font resolution.
        /// </summary>
        public virtual void DrawGlyphs(string str, FeatureFont.Run run, float x, float y)
        {
            try
            {
                SetFontFromCache(str);
                context.DrawGlyphs(str, run.glyphs, run.starts, run.ends, run.units, x, y);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Only the iterator's text is used; its attributes are not applied, and the current font
        /// is used instead.
        /// </summary>
        public override void DrawString(AttributedCharacterIterator iterator, int x, int y)
        {
            string str = iterator.ToString();
            try
            {
                SetFontFromCache(str);
                context.DrawString(iterator.ToString(), x, y);
            }
            catch (IOException)
            {
            }
        }

        public override void DrawString(AttributedCharacterIterator iterator, float x, float y)
        {
            string str = iterator.ToString();
            try
            {
                SetFontFromCache(str);
                context.DrawString(str, x, y);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// With a gradient, the opacity passed is the composite alpha on a 0..255 scale: an alpha
        /// of 0.4 gives 102. Without one, the context's current colour fills the shape.
        /// </summary>
        public override void Fill(Shape s)
        {
            if (gradient != null && context != null)
            {
                context.FillGradient(s, gradient, FixAlphaComposite(255));
            }
            else
            {
                context.Fill(s);
            }
        }

        public virtual void FillRing(Rectangle2D outer, Rectangle2D inner)
        {
            context.FillRing(outer, inner);
        }

        public override RallaLix.Awt.Color GetBackground()
        {
            return context.GetBackground().ToAWTColor();
        }

        /// <summary>
        /// Reports SrcOver when none was set, without storing it.
        /// </summary>
        public override Composite GetComposite()
        {
            if (composite == null)
            {
                Composite defaultCom = AlphaComposite.SrcOver;
                return defaultCom;
            }
            return composite;
        }

        /// <summary>
        /// Scales a 0..255 alpha by compositeAlpha and rounds it: 200 at 0.5 gives 100. At 1 the
        /// value is returned unchanged.
        /// </summary>
        private int FixAlphaComposite(int a)
        {
            if (!(compositeAlpha >= 1.0f))
            {
                return JMath.Round(a * compositeAlpha);
            }
            return a;
        }

        public override GraphicsConfiguration GetDeviceConfiguration()
        {
            return null;
        }

        /// <summary>
        /// Identity transform, anti-aliased, without fractional metrics.
        /// </summary>
        public override FontRenderContext GetFontRenderContext()
        {
            return new FontRenderContext(new AffineTransform(), true, false);
        }

        /// <summary>
        /// The context colour carries the scaled alpha that SetColor sent, unlike GetColor, which
        /// returns the unscaled colour.
        /// </summary>
        public override Paint GetPaint()
        {
            if (gradient != null)
            {
                return gradient;
            }
            return context.GetColor().ToAWTColor();
        }

        public override object GetRenderingHint(RenderingHints.Key hintKey)
        {
            return context.GetRenderingHint(hintKey);
        }

        /// <summary>
        /// Always returns an empty set and does not read back the hints given to the context.
        /// </summary>
        public override RenderingHints GetRenderingHints()
        {
            return new RenderingHints(new HashMap<RenderingHints.Key, object>());
        }

        /// <summary>
        /// Only the stroke width is read back, so other BasicStroke settings are not reflected.
        /// </summary>
        public override Stroke GetStroke()
        {
            return new BasicStroke(context.GetStrokeWidth());
        }

        /// <summary>
        /// Concatenates each saved level in the stack's Get order, then the current level. With one
        /// saved translate(10,0) and a current scale(2), the point (1,0) maps to (2,0) and then to
        /// (12,0). On an exception the partly built matrix is returned.
        /// </summary>
        public override AffineTransform GetTransform()
        {
            AffineTransform at = new AffineTransform();
            try
            {
                for (int i = 0; i < gStates.Size(); i++)
                {
                    at.Concatenate(gStates.Get(i).transform);
                }
                at.Concatenate(globalTransform);
            }
            catch (Exception)
            {
            }
            return at;
        }

        public override bool Hit(Rectangle rect, Shape s, bool onStroke)
        {
            return false;
        }

        /// <summary>
        /// Opaque colours are sent without an alpha component.
        /// </summary>
        public override void SetBackground(RallaLix.Awt.Color color)
        {
            if (color.GetAlpha() == 255)
            {
                context.SetBackground(new Color(color.GetRed(), color.GetGreen(), color.GetBlue()));
            }
            else
            {
                context.SetBackground(new Color(color.GetRed(), color.GetGreen(), color.GetBlue(), color.GetAlpha()));
            }
        }

        /// <summary>
        /// Only SRC_OVER AlphaComposite contributes an alpha, clamped to [0,1]; any other composite
        /// counts as 1. The alpha was baked into the output colour at SetColor time, so that colour
        /// is reissued when the alpha changes, keeping a pending gradient.
        /// </summary>
        public override void SetComposite(Composite comp)
        {
            composite = comp;
            // Example: an alpha of 0.4 under SRC_OVER gives a later colour alpha of 255 reissued
            // as 102. A value above 1 becomes 1.
            float newAlpha = (comp is AlphaComposite && ((AlphaComposite)comp).GetRule() == AlphaComposite.SRC_OVER) ? JMath.Max(0f, JMath.Min(1f, ((AlphaComposite)comp).GetAlpha())) : 1f;
            if (newAlpha != compositeAlpha)
            {
                compositeAlpha = newAlpha;
                if (color != null)
                {
                    // SetColor clears gradient, so the pending one is saved around the call and
                    // restored.
                    CssGradient pending = gradient;
                    SetColor(color);
                    gradient = pending;
                }
            }
        }

        /// <summary>
        /// A CssGradient is only stored, and the context is untouched until Fill. A null paint
        /// resets the context's opacity, a colour is sent with its scaled alpha, and other paint
        /// types are ignored.
        /// </summary>
        public override void SetPaint(Paint paint)
        {
            gradient = paint is CssGradient ? (CssGradient)paint : null;
            if (gradient != null)
            {
                return;
            }
            try
            {
                if (paint == null)
                {
                    context.ResetOpacity();
                }
                else
                {
                    if (paint is RallaLix.Awt.Color)
                    {
                        RallaLix.Awt.Color c = ((RallaLix.Awt.Color)paint);
                        context.SetPaint(new Color(c.GetRed(), c.GetGreen(), c.GetBlue(), FixAlphaComposite(c.GetAlpha())));
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        public override void SetRenderingHint(RenderingHints.Key hintKey, object hintValue)
        {
            context.SetRenderingHint(hintKey, hintValue);
        }

        public override void SetRenderingHints(Map<object, object> hints)
        {
            foreach (Map.Entry<object, object> entry in hints.EntrySet())
            {
                context.SetRenderingHint((RenderingHints.Key)entry.GetKey(), entry.GetValue());
            }
        }

        /// <summary>
        /// Only these two stroke types are forwarded; any other leaves the previous stroke in
        /// place.
        /// </summary>
        public override void SetStroke(Stroke s)
        {
            if (s is BasicStroke || s is TextStroke)
            {
                context.SetStroke(s);
            }
        }

        /// <summary>
        /// Saves the current globalTransform and clip and starts the new level at identity, so
        /// GetTransform is unchanged while later changes are tracked for this level. The context
        /// pushes its own state in step.
        /// </summary>
        public virtual void PushGContext()
        {
            context.PushGContext();
            gStates.Push(new TargetRenderContext.GraphicsState(null, (AffineTransform)globalTransform.Clone(), null));
            clips.Push(clip);
            globalTransform = new AffineTransform();
        }

        /// <summary>
        /// On an empty stack the transform goes back to identity, but the context is still popped,
        /// so pushes and pops must stay balanced.
        /// </summary>
        public virtual void PopGContext()
        {
            if (!gStates.IsEmpty())
            {
                TargetRenderContext.GraphicsState gState = gStates.Pop();
                globalTransform = gState.transform;
                clip = clips.IsEmpty() ? null : clips.Pop();
            }
            else
            {
                globalTransform = new AffineTransform();
            }
            context.PopGContext();
        }

        /// <summary>
        /// Undoes the accumulated transform on the output before applying Tx, so Tx replaces it
        /// instead of composing with it.
        /// </summary>
        public override void SetTransform(AffineTransform Tx)
        {
            ResetTransform();
            Transform(Tx);
        }

        /// <summary>
        /// Standard rotation in flat matrix order; a positive theta turns +x toward +y.
        /// </summary>
        public override void Rotate(double theta)
        {
            double[] matrix = new double[] { JMath.Cos(theta), JMath.Sin(theta), -JMath.Sin(theta), JMath.Cos(theta), 0, 0 };
            Transform(new AffineTransform(matrix));
        }

        /// <summary>
        /// Rotates about (x,y): it moves the origin there, rotates, then moves back.
        /// </summary>
        public override void Rotate(double theta, double x, double y)
        {
            Translate(x, y);
            Rotate(theta);
            Translate(-x, -y);
        }

        public override void Scale(double sx, double sy)
        {
            double[] matrix = new double[] { sx, 0, 0, sy, 0, 0 };
            Transform(new AffineTransform(matrix));
        }

        /// <summary>
        /// shx goes into m01, so x gains shx·y; shy goes into m10, so y gains shy·x.
        /// </summary>
        public override void Shear(double shx, double shy)
        {
            double[] matrix = new double[] { 1, shy, shx, 1, 0, 0 };
            Transform(new AffineTransform(matrix));
        }

        /// <summary>
        /// A null or identity Tx is skipped. Concatenate applies Tx to coordinates before the
        /// existing transform, and the same matrix goes to the context so both stay equal.
        /// </summary>
        public override void Transform(AffineTransform Tx)
        {
            if (Tx == null || Tx.Equals(NO_TRANSFORM))
            {
                return;
            }
            globalTransform.Concatenate(Tx);
            context.ApplyMatrix(Tx);
        }

        public override void Translate(int x, int y)
        {
            Translate(x, (double)y);
        }

        public override void Translate(double tx, double ty)
        {
            Transform(new AffineTransform(new double[] { 1, 0, 0, 1, tx, ty }));
        }

        /// <summary>
        /// Paints the rectangle in the background colour, then restores the previous drawing
        /// colour.
        /// </summary>
        public override void ClearRect(int x, int y, int width, int height)
        {
            try
            {
                Color color = context.GetColor();
                context.SetColor(context.GetBackground());
                context.FillRect(x, y, width, height);
                context.SetColor(color);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Behaves like Clip with a rectangle: it returns to the parent clip, then intersects with
        /// it.
        /// </summary>
        public override void ClipRect(int x, int y, int width, int height)
        {
            try
            {
                ResetClip();
            }
            catch (IOException)
            {
            }
            context.SetClip(x, y, width, height);
            AddClip(new Rectangle(x, y, width, height));
        }

        public override void CopyArea(int x, int y, int width, int height, int dx, int dy)
        {
        }

        /// <summary>
        /// The child starts at identity, so this graphics' user-space clip is valid in the child's
        /// space. PushGContext saves it as the child's parent clip and pushes the shared context,
        /// which the child's Dispose pops.
        /// </summary>
        public override Graphics Create()
        {
            PdfGraphics2D g = new PdfGraphics2D(context, fontCache, width, height);
            g.clip = GetClip();
            g.PushGContext();
            return g;
        }

        ~PdfGraphics2D()
        {
        }


        /// <summary>
        /// Drops this level's clip and undoes all transforms on the output, then pops the level
        /// that Create pushed, so the shared output is back in the parent's state.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                ResetClip();
            }
            catch (IOException)
            {
            }
            SetTransform(new AffineTransform());
            if (!gStates.IsEmpty())
            {
                PopGContext();
            }
        }

        /// <summary>
        /// Draws a cached image as is only when every check passes. A false result means nothing
        /// was drawn.
        /// </summary>
        public virtual bool DrawOriginalImage(string uri, int orientation, int x, int y, int w, int h, int dw, int
             dh)
        {
            if (uri == null || fontCache == null || fontCache.fileCache == null || dw <= 0 || dh <= 0 || w <= 0 || h <= 
                0)
            {
                return false;
            }
            try
            {
                CachedImage ci = fontCache.fileCache.GetImage(uri);
                if (ci == null || !ci.embeddable)
                {
                    return false;
                }
                int iw = ci.GetOrigWidth();
                int ih = ci.GetOrigHeight();
                // EXIF orientations 5 to 8 swap width and height.
                bool rotated = orientation >= 5;
                int ew = rotated ? ih : iw;
                int eh = rotated ? iw : ih;
                // Example: an original of 3000×2000 with orientation 6 must be requested as
                // 2000×3000.
                if (ew != dw || eh != dh)
                {
                    return false;
                }
                CachedImage.ExifRotation? rot = ci.GetRotation();
                // The enum's ordinal 0 maps to orientation 1; a missing rotation counts as 1.
                int imgOrientation = rot == null ? 1 : (JEnum.Ordinal(rot.Value) + 1);
                // Orientation values below 1 are treated as 1.
                int wanted = JMath.Max(1, orientation);
                if (imgOrientation != wanted)
                {
                    return false;
                }
                context.DrawImage(ci, x, y, w, h, -1, null, null, null, null, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #region DrawImage overloads
        /// <summary>
        /// The image is drawn at the origin at its cached size, after xform is applied through
        /// Transform.
        /// </summary>
        public override bool DrawImage(Image img, AffineTransform xform, ImageObserver obs)
        {
            Transform(xform);
            // The cache key is the string of the image's hash code, so the same image object maps
            // to the same entry.
            CachedImage ci = fontCache.fileCache.CacheImage(img, JObject.HashCodeOf((object)img).ToString());
            try
            {
                context.DrawImage(ci, 0, 0, ci.GetWidth(), ci.GetHeight(), -1, null, null, null, null, false);
            }
            catch (IOException)
            {
            }
            return true;
        }

        public override void DrawImage(BufferedImage img, BufferedImageOp op, int x, int y)
        {
            CachedImage ci = fontCache.fileCache.CacheImage(img, JObject.HashCodeOf((object)img).ToString());
            try
            {
                // Drawn at the cached image's own size at (x,y).
                context.DrawImage(ci, x, y, ci.GetWidth(), ci.GetHeight(), -1, null, null, null, null, false);
            }
            catch (IOException)
            {
            }
        }

        public override void DrawRenderableImage(RenderableImage img, AffineTransform xform)
        {
        }

        public override void DrawRenderedImage(RenderedImage img, AffineTransform xform)
        {
        }

        public override bool DrawImage(Image img, int x, int y, ImageObserver observer)
        {
            CachedImage ci = fontCache.fileCache.CacheImage(img, JObject.HashCodeOf((object)img).ToString());
            try
            {
                context.DrawImage(ci, x, y, ci.GetWidth(), ci.GetHeight(), -1, null, null, null, null, false);
            }
            catch (IOException)
            {
            }
            return true;
        }

        /// <summary>
        /// Fills the destination area with bgcolor before drawing, then restores the current colour.
        /// The fill covers the cached image size.
        /// </summary>
        public override bool DrawImage(Image img, int x, int y, RallaLix.Awt.Color bgcolor, ImageObserver observer)
        {
            CachedImage ci = fontCache.fileCache.CacheImage(img, JObject.HashCodeOf((object)img).ToString());
            Color color = context.GetColor();
            context.SetColor(new Color(bgcolor.GetRed(), bgcolor.GetGreen(), bgcolor.GetBlue(), bgcolor.GetAlpha()));
            try
            {
                context.FillRect(x, y, ci.GetWidth(), ci.GetHeight());
                context.SetColor(color);
                context.DrawImage(ci, x, y, ci.GetWidth(), ci.GetHeight(), -1, null, null, null, null, false);
            }
            catch (IOException)
            {
            }
            return true;
        }

        /// <summary>
        /// Scaled to the given width and height; an IOException is printed and the call still
        /// returns true.
        /// </summary>
        public override bool DrawImage(Image img, int x, int y, int width, int height, ImageObserver observer)
        {
            CachedImage ci = fontCache.fileCache.CacheImage(img, JObject.HashCodeOf((object)img).ToString());
            try
            {
                context.DrawImage(ci, x, y, width, height, -1, null, null, null, null, false);
            }
            catch (IOException e)
            {
                JThrowable.PrintStackTrace(e);
            }
            return true;
        }

        /// <summary>
        /// The destination rectangle is filled with bgcolor and the current colour restored before
        /// the image is drawn over it.
        /// </summary>
        public override bool DrawImage(Image img, int x, int y, int width, int height, RallaLix.Awt.Color bgcolor, ImageObserver
             observer)
        {
            CachedImage ci = fontCache.fileCache.CacheImage(img, JObject.HashCodeOf((object)img).ToString());
            Color color = context.GetColor();
            context.SetColor(new Color(bgcolor.GetRed(), bgcolor.GetGreen(), bgcolor.GetBlue(), bgcolor.GetAlpha()));
            context.FillRect(x, y, width, height);
            context.SetColor(color);
            try
            {
                context.DrawImage(ci, x, y, width, height, -1, null, null, null, null, false);
            }
            catch (IOException e)
            {
                JThrowable.PrintStackTrace(e);
            }
            return true;
        }

        public override bool DrawImage(Image img, int dx1, int dy1, int dx2, int dy2, int sx1, int sy1, int sx2, int
             sy2, ImageObserver observer)
        {
            CachedImage ci = fontCache.fileCache.CacheImage(img, JObject.HashCodeOf((object)img).ToString());
            try
            {
                // Destination size comes from the corners: dx1 10 and dx2 110 give width 100.
                context.DrawImage(ci, dx1, dy1, dx2 - dx1, dy2 - dy1, -1, null, null, null, null, false);
            }
            catch (IOException e)
            {
                JThrowable.PrintStackTrace(e);
            }
            return true;
        }

        public override bool DrawImage(Image img, int dx1, int dy1, int dx2, int dy2, int sx1, int sy1, int sx2, int
             sy2, RallaLix.Awt.Color bgcolor, ImageObserver observer)
        {
            CachedImage ci = fontCache.fileCache.CacheImage(img, JObject.HashCodeOf((object)img).ToString());
            Color color = context.GetColor();
            context.SetColor(new Color(bgcolor.GetRed(), bgcolor.GetGreen(), bgcolor.GetBlue(), bgcolor.GetAlpha()));
            // The background fill covers the same destination corners as the image.
            context.FillRect(dx1, dy1, dx2 - dx1, dy2 - dy1);
            context.SetColor(color);
            try
            {
                context.DrawImage(ci, dx1, dy1, dx2 - dx1, dy2 - dy1, -1, null, null, null, null, false);
            }
            catch (IOException e)
            {
                JThrowable.PrintStackTrace(e);
            }
            return true;
        }

        #endregion

        #region Geometry / fill methods

        public override void DrawLine(int x1, int y1, int x2, int y2)
        {
            context.DrawLine(x1, y1, x2, y2);
        }

        public override void DrawOval(int x, int y, int width, int height)
        {
            context.DrawOval(x, y, width, height);
        }

        public override void DrawPolygon(int[] xPoints, int[] yPoints, int nPoints)
        {
            context.DrawPolygon(xPoints, yPoints, nPoints);
        }

        public override void DrawPolyline(int[] xPoints, int[] yPoints, int nPoints)
        {
            context.DrawPolyline(xPoints, yPoints, nPoints);
        }

        /// <summary>
        /// The same arc width and height are given to all four corners.
        /// </summary>
        public override void DrawRoundRect(int x, int y, int width, int height, int arcWidth, int arcHeight)
        {
            int[] arcW = new int[] { arcWidth, arcWidth, arcWidth, arcWidth };
            int[] arcH = new int[] { arcHeight, arcHeight, arcHeight, arcHeight };
            context.DrawCustomRect(x, y, width, height, arcW, arcH, false);
        }

        public override void DrawArc(int x, int y, int width, int height, int startAngle, int arcAngle)
        {
        }

        public override void FillArc(int x, int y, int width, int height, int startAngle, int arcAngle)
        {
        }

        public override void FillOval(int x, int y, int width, int height)
        {
            context.FillOval(x, y, width, height);
        }

        public override void FillPolygon(int[] xPoints, int[] yPoints, int nPoints)
        {
            context.FillPolygon(xPoints, yPoints, nPoints);
        }

        public override void FillRect(int x, int y, int width, int height)
        {
            context.FillRect(x, y, width, height);
        }

        /// <summary>
        /// The same arc width and height are given to all four corners.
        /// </summary>
        public override void FillRoundRect(int x, int y, int width, int height, int arcWidth, int arcHeight)
        {
            int[] arcW = new int[] { arcWidth, arcWidth, arcWidth, arcWidth };
            int[] arcH = new int[] { arcHeight, arcHeight, arcHeight, arcHeight };
            context.FillCustomRec(x, y, width, height, arcW, arcH);
        }

        /// <summary>
        /// Maps the stored device-space clip back into the current user space; returns null when
        /// there is no clip or the transform cannot be inverted, for example after a zero scale.
        /// </summary>
        public override Shape GetClip()
        {
            if (clip == null)
            {
                return null;
            }
            try
            {
                return GetTransform().CreateInverse().CreateTransformedShape(clip);
            }
            catch (NoninvertibleTransformException)
            {
                return null;
            }
        }

        /// <summary>
        /// Integer bounds of the user-space clip, or null when there is none.
        /// </summary>
        public override Rectangle GetClipBounds()
        {
            Shape clip = GetClip();
            if (clip != null)
            {
                return clip.GetBounds();
            }
            return null;
        }

        /// <summary>
        /// Returns the unscaled colour from SetColor, or the context's colour if SetColor was never
        /// called.
        /// </summary>
        public override RallaLix.Awt.Color GetColor()
        {
            if (color == null)
            {
                return context.GetColor().ToAWTColor();
            }
            return color;
        }

        #endregion

        #region Font and text methods

        /// <summary>
        /// Only stored; it reaches the context at the next text draw.
        /// </summary>
        public override void SetFont(Font font)
        {
            this.font = font;
        }

        /// <summary>
        /// These values take effect only while no Font is set.
        /// </summary>
        public virtual void SetFont(string[] fontFaces, int style, float size)
        {
            this.fontFaces = fontFaces;
            fontStyle = style;
            fontSize = size;
        }

        public override Font GetFont()
        {
            return font;
        }

        /// <summary>
        /// Picks metrics in order: the cache's layout face for the Font, then the Font's own name,
        /// style and integer size, then the face list triple with empty sample text.
        /// </summary>
        private void SetFontFromCache(string s)
        {
            try
            {
                // The layout face path keeps the weight and the fractional size.
                FontCache.LayoutFace lf = font == null ? null : fontCache.LayoutFace_(font);
                if (lf != null)
                {
                    CachedFontMetrics fm = fontCache.GetFontMetrics(new string[] { lf.face }, lf.style, lf.weight, font.GetSize2D
                        (), s);
                    context.SetFont(fm);
                }
                else
                {
                    if (font != null)
                    {
                        string[] descriptedFonts = new string[] { font.GetFontName() };
                        CachedFontMetrics fm = fontCache.GetFontMetrics(descriptedFonts, font.GetStyle(), font.GetSize(), s);
                        context.SetFont(fm);
                    }
                    else
                    {
                        CachedFontMetrics fm = fontCache.GetFontMetrics(fontFaces, fontStyle, fontSize, "");
                        fm.GetFm();
                        context.SetFont(fm);
                    }
                }
            }
            catch (ForcedTerminationException)
            {
            }
        }

        public override FontMetrics GetFontMetrics(Font f)
        {
            return Toolkit.GetDefaultToolkit().GetFontMetrics(f);
        }

        /// <summary>
        /// A set Font is measured by the toolkit, otherwise by the cache; an IOException gives
        /// null.
        /// </summary>
        public override FontMetrics GetFontMetrics()
        {
            if (this.font != null)
            {
                return GetFontMetrics(this.font);
            }
            try
            {
                return fontCache.GetFontMetrics(fontFaces, fontStyle, fontSize, "").GetFm();
            }
            catch (IOException)
            {
            }
            return null;
        }

        #endregion

        #region Clip, transform, and color management

        /// <summary>
        /// Drops every clip set on this level and returns to the level's saved clip, keeping the
        /// transform.
        /// </summary>
        public virtual void ResetClip()
        {
            AffineTransform g = (AffineTransform)globalTransform.Clone();
            try
            {
                AffineTransform gi = globalTransform.CreateInverse();
                // Takes this level's transform off the output first, and puts it back after the
                // context is reset.
                Transform(gi);
            }
            catch (Exception e)
            {
                JThrowable.PrintStackTrace(e);
            }

            // Popping and pushing the document context discards the clip state set since the last
            // push.
            context.doc.PopContext();
            context.doc.PushContext();
            clip = clips.IsEmpty() ? null : clips.Peek();
            // globalTransform ends equal to its entry value: G times G inverse is identity, and
            // identity times G is G.
            Transform(g);
            // Reissues the context's colour so the fresh output state carries it again.
            context.SetColor(context.GetColor());
        }

        /// <summary>
        /// Undoes the current level, then each saved level from the highest index down, on the
        /// output. The gStates entries stay, and an inverse that fails stops the loop before
        /// globalTransform is reset.
        /// </summary>
        public virtual void ResetTransform()
        {
            try
            {
                // Concatenating the inverse also brings globalTransform itself to identity.
                Transform(globalTransform.CreateInverse());
                for (int i = gStates.Size() - 1; i >= 0; i--)
                {
                    AffineTransform at = gStates.Get(i).transform.CreateInverse();
                    Transform(at);
                }
                globalTransform = new AffineTransform();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns to the parent clip, then intersects with it; a null clip leaves only the parent
        /// clip.
        /// </summary>
        public override void SetClip(Shape clip)
        {
            try
            {
                ResetClip();
            }
            catch (IOException)
            {
            }
            if (clip != null)
            {
                context.SetClip(clip);
                AddClip(clip);
            }
        }

        public override void SetClip(int x, int y, int width, int height)
        {
            try
            {
                ResetClip();
            }
            catch (IOException)
            {
            }
            context.SetClip(x, y, width, height);
            AddClip(new Rectangle(x, y, width, height));
        }

        /// <summary>
        /// Clears any pending gradient and keeps the unscaled colour. Example: alpha 255 at a
        /// composite alpha of 0.6 is sent as 153; at 1 it is sent as an opaque RGB colour.
        /// </summary>
        public override void SetColor(RallaLix.Awt.Color c)
        {
            gradient = null;
            color = c;
            try
            {
                int alpha = FixAlphaComposite(c.GetAlpha());
                if (alpha == 255)
                {
                    context.SetColor(new Color(c.GetRed(), c.GetGreen(), c.GetBlue()));
                }
                else
                {
                    context.SetColor(new Color(c.GetRed(), c.GetGreen(), c.GetBlue(), alpha));
                }
            }
            catch (IOException)
            {
            }
        }

        public override void SetPaintMode()
        {
        }

        public override void SetXORMode(RallaLix.Awt.Color c1)
        {
        }

        #endregion
    }
}

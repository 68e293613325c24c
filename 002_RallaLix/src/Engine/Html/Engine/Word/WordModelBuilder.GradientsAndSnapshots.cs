/*
 * Converts parts of the layout tree into Word model pieces: gradient backgrounds become
 * pixel-model gradients, the first box-shadow layer fills shape shadow fields, and painted boxes
 * become PNG images. The Snapshot methods paint a box through renderedDocument's painter onto an
 * ARGB pocket sized by RenderMagnification. They pass the pocket to RegisterImage, which hashes
 * the pixels with PixelHash, encodes new ones with EncodePng, appends them to document.images and
 * records their ids in elementListIds. AnchorImage places an image on a page, and AddPageOverlay
 * files inlines per page. EmitBlockContent sends a block's captured boxes, form controls and
 * nested blocks to their handlers before emitting its lines.
 */
using System.Runtime.CompilerServices;

namespace RallaLix.Engine.Html.Engine.Word
{
	using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;

    /// <summary>Turns the library's layout tree into a <see cref="WordModel"/> for Word conversion.</summary>
    public sealed partial class WordModelBuilder
    {
        /// <summary>Reads a CSS image (CssGradient.of accepts a left-to-right, centre linear gradient or a centre circle geometry) as a pixel-model gradient.</summary>
        /// <remarks>
        /// Reads a CSS image (CssGradient.of accepts a left-to-right, centre linear gradient or a centre circle geometry) as a pixel-model gradient.
        /// Only a single non-none background image layer is taken; conic gradients and off-centre or distorted radial ones are left out.
        /// </remarks>
        public static WordModel.Gradient GradientOf(RallaLix.Engine.Html.Engine.Css.ComputedStyle s, RallaLix.Awt.Rectangle2D.Float shape, RallaLix.Awt.Rectangle2D.Float origin)
        {
            // background-image may be one value or a comma list of layers. For a list, exactly one
            // layer may be non-none, and that layer becomes v. Two or more non-none layers return
            // null, and a list holding only none layers leaves v null.
            RallaLix.Engine.Html.Engine.Css.CssValue v = s.Get(RallaLix.Engine.Html.Doc.Css.CssConstants.BACKGROUND_IMAGE);
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList layers && layers.separator == ',')
            {
                RallaLix.Engine.Html.Engine.Css.CssValue firstNonNone = null;
                foreach (RallaLix.Engine.Html.Engine.Css.CssValue item in layers.items)
                {
                    if (!item.IsNone())
                    {
                        if (firstNonNone != null)
                        {
                            return null;
                        }
                        firstNonNone = item;
                    }
                }
                v = firstNonNone;
            }
            // Only gradient values go on; any other image returns null.
            if (!RallaLix.Engine.Html.Engine.Paint.CssGradient.IsGradient(v))
            {
                return null;
            }
            RallaLix.Engine.Html.Engine.Css.CssValue size = s.Get(RallaLix.Engine.Html.Doc.Css.CssConstants.BACKGROUND_SIZE);
            // A background-size other than absent, auto or the literal text background returns
            // null, because the mapping below spreads the gradient over the whole shape.
            if (size != null && !size.IsAuto() && !RallaLix.Java.Lang.JString.Equals("background", RallaLix.Java.Lang.JString.Trim(size.CssText())))
            {
                return null;
            }
            // The gradient's geometry is resolved against origin, while every position below is
            // measured against shape.
            RallaLix.Engine.Html.Engine.Paint.CssGradient g = RallaLix.Engine.Html.Engine.Paint.CssGradient.Of((RallaLix.Engine.Html.Engine.Css.CssValue.Function)v, origin, s);
            // A null result, a conic gradient, or a shape with zero or negative width or height
            // returns null.
            if (g == null || g.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Paint.CssGradient.Kind.CONIC || shape.width <= 0f || shape.height <= 0f)
            {
                return null;
            }
            WordModel.Gradient w = new WordModel.Gradient();
            // bcx and bcy are the centre of shape; only the linear case uses them, to measure
            // where the gradient line starts.
            double bcx = shape.x + shape.width / 2.0;
            double bcy = shape.y + shape.height / 2.0;
            // s0 and span map a gradient parameter t to a fraction of the shape as fraction = s0 +
            // span * t. Both the visible t range and every stop position below come from this
            // mapping.
            double s0;
            double span;
            if (g.kind == RallaLix.Engine.Html.Engine.Paint.CssGradient.Kind.LINEAR)
            {
                double dx = g.x1 - g.x0;
                double dy = g.y1 - g.y0;
                // Start and end points less than 1e-6 apart give no direction, so null is
                // returned.
                double dl = RallaLix.Java.Lang.JMath.Hypot(dx, dy);
                if (dl < 1.0e-6)
                {
                    return null;
                }
                double ux = dx / dl;
                double uy = dy / dl;
                // The angle is in degrees from the x axis toward the y axis, shifted into [0,
                // 360). For example, direction (0, 1) gives 90 and direction (-1, 0) gives 180.
                w.angle = (RallaLix.Java.Lang.JMath.ToDegrees(System.Math.Atan2(uy, ux)) + 360.0) % 360.0;
                // axis is the shape's length projected on the gradient direction, so fractions 0
                // and 1 fall on the shape's outer edges along that direction. Example: a 200 by
                // 100 shape at (0, 0) with a line from (0, 50) to (200, 50) gives ux 1, uy 0 and
                // axis 200. Then s0 = (0 - 100) / 200 + 0.5 = 0 and span = 200 / 200 = 1.
                double axis = System.Math.Abs(shape.width * ux) + System.Math.Abs(shape.height * uy);
                s0 = ((g.x0 - bcx) * ux + (g.y0 - bcy) * uy) / axis + 0.5;
                span = dl / axis;
            }
            else
            {
                w.radial = true;
                // The centre is stored as a fraction of the shape. With the check below, a
                // gradient is kept only when its centre lies within 0.02 of the middle and rx / ry
                // divided by the shape's width / height falls between 0.9 and 1.1.
                w.centerX = (g.cx - shape.x) / shape.width;
                w.centerY = (g.cy - shape.y) / shape.height;
                double ratio = g.rx / g.ry / ((double)shape.width / (double)shape.height);
                if (System.Math.Abs(w.centerX - 0.5) > 0.02 || System.Math.Abs(w.centerY - 0.5) > 0.02 || ratio < 0.9 || ratio > 1.1)
                {
                    return null;
                }
                double farthestX = System.Math.Max(g.cx - shape.x, shape.x + shape.width - g.cx);
                double farthestY = System.Math.Max(g.cy - shape.y, shape.y + shape.height - g.cy);
                // extent is the distance from the centre to the farthest corner, with the vertical
                // part scaled into horizontal units. Example: a 100 by 100 shape centred at (50,
                // 50) with rx 50 gives extent about 70.71 and span about 0.707.
                double extent = RallaLix.Java.Lang.JMath.Hypot(farthestX, farthestY * shape.width / shape.height);
                s0 = 0.0;
                span = g.rx / extent;
            }
            // A span this close to zero would make the divisions below explode, so null is
            // returned.
            if (System.Math.Abs(span) < 1.0e-9)
            {
                return null;
            }
            // from and to are the t values that land on fractions 0 and 1, taken in ascending
            // order even when span is negative. In the radial example above they are 0 and about
            // 1.414.
            double lo0 = (0.0 - s0) / span;
            double hi0 = (1.0 - s0) / span;
            double from = System.Math.Min(lo0, hi0);
            double to = System.Math.Max(lo0, hi0);
            if (w.radial)
            {
                // For radial gradients, t values below zero are dropped from the range.
                from = System.Math.Max(0.0, from);
            }
            // grid holds candidate stops as {t, colour int as double}. Any int fits exactly in a
            // double, and it is turned back into an int further down.
            System.Collections.Generic.IList<double[]> grid = new System.Collections.Generic.List<double[]>();
            int count = g.t.Length;
            if (g.repeating)
            {
                // A repeating gradient copies the pattern between its first and last stop once
                // every period. A period of 1e-6 or less returns null, and so does a range [from,
                // to] expected to need more than 120 stops.
                double period = g.t[count - 1] - g.t[0];
                if (period <= 1.0e-6 || (to - from) / period * count > 120.0)
                {
                    return null;
                }
                // k starts one period before the copy that contains from, so the left end of the
                // range is covered, and runs until a copy starts past to. Example: stops at 0 and
                // 0.25 with from 0 and to 1.414 give period 0.25 and k from -1 up to 5.
                for (long k = RallaLix.Java.Lang.JavaCast.ToLong(System.Math.Floor((from - g.t[0]) / period)) - 1; g.t[0] + k * period <= to; k++)
                {
                    for (int i = 0; i < count; i++)
                    {
                        grid.Add(new double[] { g.t[i] + k * period, g.colors[i].GetRGB() });
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    grid.Add(new double[] { g.t[i], g.colors[i].GetRGB() });
                }
            }
            System.Collections.Generic.IList<double[]> stops = new System.Collections.Generic.List<double[]>();
            // A successful result begins with the colour sampled at from and ends with the colour
            // sampled at to. Grid stops are kept only when strictly inside that range, so neither
            // end is duplicated.
            stops.Add(new double[] { from, g.ColorAt(from).GetRGB() });
            foreach (double[] stop in grid)
            {
                if (stop[0] > from && stop[0] < to)
                {
                    stops.Add(stop);
                }
            }
            stops.Add(new double[] { to, g.ColorAt(to).GetRGB() });
            // The same 120-stop cap also applies to non-repeating gradients.
            if (stops.Count > 120)
            {
                return null;
            }
            // Translucent stops are composited over an opaque background colour; otherwise they keep their alpha.
            RallaLix.Awt.Color bgGradient = s.Color(RallaLix.Engine.Html.Doc.Css.CssConstants.BACKGROUND_COLOR);
            bool opaqueBg = bgGradient != null && bgGradient.GetAlpha() == 255;
            int total = stops.Count;
            w.positions = new double[total];
            w.colors = new int[total];
            for (int i = 0; i < total; i++)
            {
                // With a negative span the stops run backwards across the shape, so they are read
                // in reverse to keep positions ascending.
                double[] stop = stops[span > 0.0 ? i : total - 1 - i];
                // Each position is s0 + span * t clamped to [0, 1]; the two end stops land on 0
                // and 1, give or take rounding.
                w.positions[i] = System.Math.Max(0.0, System.Math.Min(1.0, s0 + span * stop[0]));
                // The colour was stored as the double of a signed int, and casting through long
                // back to int restores the same bits.
                int c = (int)RallaLix.Java.Lang.JavaCast.ToLong(stop[1]);
                w.colors[i] = opaqueBg ? CompositeOver(c, bgGradient) : c;
            }
            return w;
        }

        /// <summary>Composites an ARGB colour source-over onto an opaque background colour.</summary>
        private static int CompositeOver(int argb, RallaLix.Awt.Color background)
        {
            // Alpha is the top byte, read with an unsigned shift so that a negative int still
            // yields a value from 0 to 255.
            int alphaByte = unchecked((int)(((int)(((uint)argb) >> 24))));
            if (alphaByte == 255)
            {
                return argb;
            }
            // Each channel is c * a + bg * (1 - a), rounded. Example: 0x80FF0000 over white gives
            // alpha 128/255, red 255, and green and blue 127, so the result is 0xFFFF7F7F.
            double alpha = alphaByte / 255.0;
            int red = (int)RallaLix.Java.Lang.JMath.Round((((int)(((uint)argb) >> 16 & 0xFF)) * alpha) + (background.GetRed() * (1.0 - alpha)));
            int green = (int)RallaLix.Java.Lang.JMath.Round((((int)(((uint)argb) >> 8 & 0xFF)) * alpha) + (background.GetGreen() * (1.0 - alpha)));
            int blue = (int)RallaLix.Java.Lang.JMath.Round((((int)(argb & 255)) * alpha) + (background.GetBlue() * (1.0 - alpha)));
            // The result is always fully opaque; the background's own alpha is never read.
            return unchecked((int)(0xFF000000)) | ((red & 255) << 16) | ((green & 255) << 8) | (blue & 255);
        }

        /// <summary>Takes box-shadow's first layer for Word's drop shadow; inset shadows and further layers are left out.</summary>
        private void ApplyBoxShadow(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, WordModel.Shape shape)
        {
            RallaLix.Engine.Html.Engine.Css.CssValue shadow = style.Get(RallaLix.Engine.Html.Doc.Css.CssConstants.BOX_SHADOW);
            if (shadow == null || shadow.IsNone())
            {
                return;
            }
            // Only the first comma-separated layer is read; a value that is not a comma list is
            // used as the layer itself.
            RallaLix.Engine.Html.Engine.Css.CssValue firstLayer = shadow;
            if (shadow is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList && ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)shadow).separator == ',')
            {
                firstLayer = ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)shadow).items.Get(0);
            }
            // The layer's items become words; a layer that is not a list becomes a one-item list.
            System.Collections.Generic.List<RallaLix.Engine.Html.Engine.Css.CssValue> words = new System.Collections.Generic.List<RallaLix.Engine.Html.Engine.Css.CssValue>(4);
            if (firstLayer is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)
            {
                words.AddRange(((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)firstLayer).items);
            }
            else
            {
                words.Add(firstLayer);
            }
            RallaLix.Awt.Color color = null;
            System.Collections.Generic.IList<double> lengths = new System.Collections.Generic.List<double>(4);
            foreach (RallaLix.Engine.Html.Engine.Css.CssValue word in words)
            {
                // The colour can come from a colour value or a named-colour keyword, and when
                // several appear the last one wins.
                if (word is RallaLix.Engine.Html.Engine.Css.CssValue.Color colorValue)
                {
                    color = colorValue.Awt();
                }
                else if (word is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword keyword)
                {
                    string name = keyword.Lower();
                    if (name == "inset")
                    {
                        // Inner shadows aren't part of the Word model: bailing out beats drawing a shadow that isn't there.
                        return;
                    }
                    System.Nullable<int> named = RallaLix.Engine.Html.Engine.Css.CssColors.ByName(name);
                    if (named != null)
                    {
                        color = new RallaLix.Awt.Color(named.Value, true);
                    }
                }
                else if (word is RallaLix.Engine.Html.Engine.Css.CssValue.Length || word is RallaLix.Engine.Html.Engine.Css.CssValue.Num)
                {
                    // Lengths and plain numbers are resolved with both reference arguments set to
                    // 0 and kept in the order they appear.
                    lengths.Add(RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(word, 0f, 0f));
                }
            }
            // With fewer than two lengths the shape's shadow fields are left untouched, because
            // both offsets are needed.
            if (lengths.Count < 2)
            {
                return;
            }
            if (color == null)
            {
                color = style.Color(RallaLix.Engine.Html.Doc.Css.CssConstants.COLOR);
            }
            // Shadow colour falls back to mid grey when neither the value nor the text colour gives
            // one; only the RGB bits are kept here, alpha goes to shadowAlpha.
            shape.shadowColor = color == null ? unchecked((int)(0x808080)) : (color.GetRGB() & unchecked((int)(0xFFFFFF)));
            shape.shadowAlpha = color == null ? 255 : color.GetAlpha();
            // Lengths map by position: the first is the x offset, the second the y offset, the
            // third the blur and the fourth the spread. A missing blur or spread becomes 0, and
            // any further lengths are ignored.
            shape.shadowDx = this.ToTwips((float)lengths[0]);
            shape.shadowDy = this.ToTwips((float)lengths[1]);
            shape.shadowBlur = lengths.Count <= 2 ? 0 : this.ToTwips((float)lengths[2]);
            shape.shadowSpread = lengths.Count <= 3 ? 0 : this.ToTwips((float)lengths[3]);
        }

        /// <summary>Files an inline under its page, creating the page's list on first use.</summary>
        private void AddPageOverlay(RallaLix.Engine.Html.Engine.Paged.Page page, WordModel.Inline inline)
        {
            // pageOverlayItems maps each page to its inlines, kept in the order they were added.
            RallaLix.Java.Util.List<WordModel.Inline> overlays = pageOverlayItems.Get(page);
            if (overlays == null)
            {
                overlays = new RallaLix.Java.Util.ArrayList<WordModel.Inline>();
                pageOverlayItems.Put(page, overlays);
            }
            overlays.Add(inline);
        }

        /// <summary>Anchors an image at its paint extent; x is taken from the page's left margin, y from its top margin less the content top.</summary>
        private WordModel.Anchored AnchorImage(WordModel.Image image, RallaLix.Awt.Rectangle2D paintExt, RallaLix.Engine.Html.Engine.Paged.Page page)
        {
            // Offsets are converted to twips using the scaled page size. The page's content top is
            // subtracted so that y is measured within this page.
            RallaLix.Engine.Html.Engine.Paged.PageSize pageSize = this.ScaledPageSize(page);
            return new WordModel.Anchored()
            {
                id = image.id,
                width = image.width,
                height = image.height,
                x = this.ToTwips(pageSize.GetMarginLeft() + (float)paintExt.GetX()),
                y = this.ToTwips(pageSize.GetMarginTop() + (float)paintExt.GetY() - page.GetContentTop()),
                wrap = false,
                props = new WordModel.RunProps()
            };
        }

        /// <summary>Paints a box over the union of its border box and the given extent, then crops the picture to that extent.</summary>
        private WordModel.Image SnapshotCropped(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Awt.Rectangle2D extent)
        {
            // Painting the union lets the whole box render even when extent cuts through it; the
            // crop below then keeps only extent.
            RallaLix.Awt.Rectangle2D paintBounds = extent.CreateUnion(box.BorderRect());
            // RenderMagnification gives pixels per layout unit, and a negative value makes this
            // method return null.
            float scale = RenderMagnification(paintBounds.GetWidth(), paintBounds.GetHeight());
            if (scale < 0f)
            {
                return null;
            }
            // The pocket is the union's size times scale, rounded, with at least one pixel each
            // way. Its alpha channel leaves unpainted areas transparent.
            RallaLix.Awt.BufferedImage pocket = new RallaLix.Awt.BufferedImage(System.Math.Max(1, (int)RallaLix.Java.Lang.JMath.Round(paintBounds.GetWidth() * scale)), System.Math.Max(1, (int)RallaLix.Java.Lang.JMath.Round(paintBounds.GetHeight() * scale)), RallaLix.Awt.BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D graphics = pocket.CreateGraphics();
            try
            {
                graphics.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_ANTIALIAS_ON);
                graphics.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
                graphics.Scale(scale, scale);
                // Scale first, then translate, so the top-left of paintBounds lands on pixel (0, 0).
                graphics.Translate(-paintBounds.GetX(), -paintBounds.GetY());
                this.renderedDocument.GetPainter().Paint(graphics, box, paintBounds);
            }
            catch (RallaLix.Java.Lang.RuntimeException)
            {
                // A runtime failure while painting yields null rather than a partial picture, and
                // the finally block still disposes the graphics.
                return null;
            }
            finally
            {
                graphics.Dispose();
            }
            // The crop offset is extent's distance from the union's corner, in pixels. Example: a
            // union at (0, 0), an extent at (10, 20) and scale 2 give cropX 20 and cropY 40.
            int cropX = (int)RallaLix.Java.Lang.JMath.Round((extent.GetX() - paintBounds.GetX()) * scale);
            int cropY = (int)RallaLix.Java.Lang.JMath.Round((extent.GetY() - paintBounds.GetY()) * scale);
            // Crop width and height are capped by what remains of the pocket past the offset, with
            // a floor of 1.
            int cropWidth = System.Math.Max(1, System.Math.Min(pocket.GetWidth() - cropX, (int)RallaLix.Java.Lang.JMath.Round(extent.GetWidth() * scale)));
            int cropHeight = System.Math.Max(1, System.Math.Min(pocket.GetHeight() - cropY, (int)RallaLix.Java.Lang.JMath.Round(extent.GetHeight() * scale)));
            // The image is registered at extent's size, not the union's, so the picture is drawn
            // at the size of the cropped area.
            return this.RegisterImage(pocket.GetSubimage(cropX, cropY, cropWidth, cropHeight), (float)extent.GetWidth(), (float)extent.GetHeight());
        }

        /// <summary>Snapshots one box, clipped to the given extent.</summary>
        private WordModel.Image SnapshotClipped(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Awt.Rectangle2D extent)
        {
            float x = (float)extent.GetX();
            float y = (float)extent.GetY();
            float w = (float)extent.GetWidth();
            float h = (float)extent.GetHeight();
            // This follows the same steps as SnapshotCropped, but the pocket covers only extent
            // and extent is also the paint area handed to the painter.
            float scale = RenderMagnification(w, h);
            if (scale < 0f)
            {
                return null;
            }
            RallaLix.Awt.BufferedImage pocket = new RallaLix.Awt.BufferedImage(System.Math.Max(1, RallaLix.Java.Lang.JMath.Round(w * scale)), System.Math.Max(1, RallaLix.Java.Lang.JMath.Round(h * scale)), RallaLix.Awt.BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D graphics = pocket.CreateGraphics();
            try
            {
                graphics.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_ANTIALIAS_ON);
                graphics.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
                graphics.Scale(scale, scale);
                graphics.Translate(-x, -y);
                this.renderedDocument.GetPainter().Paint(graphics, box, new RallaLix.Awt.Rectangle2D.Float(x, y, w, h));
            }
            catch (RallaLix.Java.Lang.RuntimeException)
            {
                return null;
            }
            finally
            {
                graphics.Dispose();
            }
            // The whole pocket is registered, at extent's width and height.
            return this.RegisterImage(pocket, w, h);
        }

        /// <summary>Snapshots a box under the given transform, painting its border box together with everything it reaches out to, on a pocket of the given extent.</summary>
        private WordModel.Image SnapshotTransformed(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Awt.AffineTransform transform, RallaLix.Awt.Rectangle2D extent)
        {
            // The pocket's size comes only from extent. The paint area below is in the box's own
            // untransformed coordinates and reaches the pocket only through transform.
            float scale = RenderMagnification(extent.GetWidth(), extent.GetHeight());
            if (scale < 0f)
            {
                return null;
            }
            RallaLix.Awt.BufferedImage pocket = new RallaLix.Awt.BufferedImage(System.Math.Max(1, (int)RallaLix.Java.Lang.JMath.Round(extent.GetWidth() * scale)), System.Math.Max(1, (int)RallaLix.Java.Lang.JMath.Round(extent.GetHeight() * scale)), RallaLix.Awt.BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D graphics = pocket.CreateGraphics();
            try
            {
                graphics.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_ANTIALIAS_ON);
                graphics.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
                graphics.Scale(scale, scale);
                graphics.Translate(-extent.GetX(), -extent.GetY());
                // The box's own transform is applied after the offset, so extent is in transformed
                // (page) coordinates.
                graphics.Transform(transform);
                RallaLix.Awt.Rectangle2D paintArea = box.BorderRect();
                // ExtentOf returns reach as left, top, right, bottom. It is merged in only when it
                // is non-null with positive width and height, so painting that reaches past the
                // border box is kept.
                float[] reach = this.renderedDocument.GetPainter().ExtentOf(box);
                if (reach != null && reach[2] > reach[0] && reach[3] > reach[1])
                {
                    paintArea = paintArea.CreateUnion(new RallaLix.Awt.Rectangle2D.Float(reach[0], reach[1], reach[2] - reach[0], reach[3] - reach[1]));
                }
                this.renderedDocument.GetPainter().Paint(graphics, box, paintArea);
            }
            catch (RallaLix.Java.Lang.RuntimeException)
            {
                return null;
            }
            finally
            {
                graphics.Dispose();
            }
            // The image is registered at extent's size, matching the pocket's area before scaling.
            return this.RegisterImage(pocket, (float)extent.GetWidth(), (float)extent.GetHeight());
        }

        /// <summary>PNG-encodes one BufferedImage.</summary>
        public static sbyte[] EncodePng(RallaLix.Awt.BufferedImage bi)
        {
            // The first writer found for the png format name is used.
            RallaLix.Awt.ImageWriter writer = RallaLix.Awt.ImageIO.GetImageWritersByFormatName("png").Next();
            RallaLix.Java.Io.ByteArrayOutputStream bos = new RallaLix.Java.Io.ByteArrayOutputStream();
            try
            {
                // Closing the image stream at the end of the using block flushes it into bos
                // before ToByteArray reads the bytes. The writer is disposed in finally, even when
                // Write throws.
                using (RallaLix.Awt.ImageOutputStream ios = new RallaLix.Awt.MemoryCacheImageOutputStream(bos))
                {
                    writer.SetOutput(ios);
                    writer.Write(bi);
                }
            }
            finally
            {
                writer.Dispose();
            }
            return bos.ToByteArray();
        }

        /// <summary>Encodes a painted image as PNG and registers it in the store, reusing it if an identical pixel grid was registered before.</summary>
        private WordModel.Image RegisterImage(RallaLix.Awt.BufferedImage image, float drawnWidth, float drawnHeight)
        {
            // Images are keyed by PixelHash in elementListIds. An image whose hash is already
            // present reuses that id without being encoded, so snapshots with the same hash share
            // one entry in document.images.
            long hash = PixelHash(image);
            System.Nullable<int> id = elementListIds.Get(hash);
            if (id == null)
            {
                WordModel.ImageData data = new WordModel.ImageData();
                data.pixelWidth = image.GetWidth();
                data.pixelHeight = image.GetHeight();
                try
                {
                    // The PNG bytes pass through a second buffer before being stored. An
                    // IOException returns null and leaves both document.images and elementListIds
                    // unchanged.
                    RallaLix.Java.Io.ByteArrayOutputStream buffer = new RallaLix.Java.Io.ByteArrayOutputStream();
                    buffer.Write(WordModelBuilder.EncodePng(image));
                    data.bytes = buffer.ToByteArray();
                    data.mime = "image/png";
                }
                catch (System.IO.IOException)
                {
                    return null;
                }
                // The new id is the store's current size, so ids match positions in images; elementListIds is
                // updated only after the add succeeds.
                id = this.document.images.Size();
                this.document.images.Add(data);
                elementListIds.Put(hash, id);
            }
            // The returned image carries the store id plus the drawn size in twips, at least 1
            // each way, so shared pixels can still be drawn at different sizes.
            return new WordModel.Image()
            {
                id = id.Value,
                width = System.Math.Max(1, this.ToTwips(drawnWidth)),
                height = System.Math.Max(1, this.ToTwips(drawnHeight))
            };
        }

        /// <summary>Hashes width, height and the painted pixels so identical pixel grids share one store entry.</summary>
        private static long PixelHash(RallaLix.Awt.BufferedImage image)
        {
            int width = image.GetWidth();
            int height = image.GetHeight();
            // The seed puts the width in the high half and the height in the low half, so the same
            // pixel sequence in a 2 by 3 grid and a 3 by 2 grid starts from different seeds. With
            // height 0 the seed is returned as it is.
            long acc = 1125899906842597L ^ ((long)width << 32 | (uint)height);
            int[] rgb = new int[width];
            for (int y = 0; y < height; y++)
            {
                // Pixels are read one row at a time into a buffer of the row's width that is
                // reused for every row.
                image.GetRGB(0, y, width, 1, rgb, 0, width);
                for (int x = 0; x < width; x++)
                {
                    // Each pixel is folded in as acc * 31 + pixel. After each row, acc is XORed
                    // with itself shifted right by 29 without sign extension.
                    acc = 31L * acc + rgb[x];
                }
                acc ^= acc >>> 29;
            }
            return acc;
        }

        /// <summary>True when a block paints a background (colour or gradient) or a border; table cells and the root never count, and asides and blockquotes only with a border.</summary>
        private bool IsDecorated(RallaLix.Engine.Html.Engine.Layout.BlockBox block)
        {
            // Table cells, the root box and blocks without a style are never decorated; this is
            // checked before anything else.
            if (block.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL || block.rootBox || block.style == null)
            {
                return false;
            }
            if (block.element != null)
            {
                // Aside and blockquote elements count only when some border side is positive;
                // their background colour and gradient are never looked at.
                if (block.element.Is_(RallaLix.Engine.Html.Parser.NAMES.ASIDE) || block.element.Is_(RallaLix.Engine.Html.Parser.NAMES.BLOCKQUOTE))
                {
                    return block.border.top > 0f || block.border.right > 0f || block.border.bottom > 0f || block.border.left > 0f;
                }
            }
            // Any other block counts when it has a background colour with non-zero alpha, a
            // gradient from which at least one colour was read, or any positive border side.
            return (HasBackgroundColor(block.style) || GradientAverageColor(block.style) != null || block.border.top > 0f || block.border.right > 0f || block.border.bottom > 0f || block.border.left > 0f);
        }

        /// <summary>
        /// A background colour counts only when it is present and its alpha is above 0, so a fully
        /// transparent colour is treated as no colour.
        /// </summary>
        private static bool HasBackgroundColor(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            RallaLix.Awt.Color color = style.Color(RallaLix.Engine.Html.Doc.Css.CssConstants.BACKGROUND_COLOR);
            return color != null && color.GetAlpha() > 0;
        }

        /// <summary>Solid color of a CSS gradient background, averaged over the colors written in it.</summary>
        /// <remarks>
        /// Solid color of a CSS gradient background, averaged over the colors written in it.
        /// Word fills a shape with one color.
        /// </remarks>
        private static RallaLix.Awt.Color GradientAverageColor(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            RallaLix.Engine.Html.Engine.Css.CssValue value = style == null ? null : style.Get(RallaLix.Engine.Html.Doc.Css.CssConstants.BACKGROUND_IMAGE);
            if (value == null || value.IsNone())
            {
                return null;
            }
            // The value's text is scanned instead of its structure, and only when that text
            // contains the word gradient.
            string text = value.ToString();
            if (!text.Contains("gradient"))
            {
                return null;
            }
            // Each match supplies either a hex colour in group 1 or three decimal channels in
            // groups 2 to 4, and adds one colour to the running sums.
            RallaLix.Java.Util.Regex.Matcher matcher = WordModelBuilder.GradientColorPattern.Matcher(text);
            int red = 0;
            int green = 0;
            int blue = 0;
            int count = 0;
            while (matcher.Find())
            {
                if (matcher.Group(1) != null)
                {
                    string hex = matcher.Group(1);
                    if (hex.Length == 3)
                    {
                        // A three-digit hex colour has each digit doubled, so f80 becomes ff8800.
                        hex = string.Empty + hex[0] + hex[0] + hex[1] + hex[1] + hex[2] + hex[2];
                    }
                    int rgb = RallaLix.Java.Lang.JInteger.ParseInt(hex, 16);
                    red += (rgb >> 16) & 0xFF;
                    green += (rgb >> 8) & 0xFF;
                    blue += rgb & 0xFF;
                }
                else
                {
                    red += RallaLix.Java.Lang.JInteger.ParseInt(matcher.Group(2));
                    green += RallaLix.Java.Lang.JInteger.ParseInt(matcher.Group(3));
                    blue += RallaLix.Java.Lang.JInteger.ParseInt(matcher.Group(4));
                }
                count++;
            }
            // When no colour was matched, the gradient gives no average and null is returned.
            if (count == 0)
            {
                return null;
            }
            // Integer division truncates, each channel is capped at 255, and the result is opaque.
            // Example: ff0000 and 0000ff average to (127, 0, 127).
            return new RallaLix.Awt.Color(System.Math.Min(255, red / count), System.Math.Min(255, green / count), System.Math.Min(255, blue / count));
        }

        /// <summary>Emits a block's content: the boxes found in its lines, its replaced boxes and nested blocks, then the lines themselves.</summary>
        private void EmitBlockContent(RallaLix.Engine.Html.Engine.Layout.BlockBox block, WordModelBuilder.Frame frame)
        {
            // A block without lines emits nothing here, not even its captured boxes or nested
            // blocks.
            if (block.lines.IsEmpty())
            {
                return;
            }
            // When listMarkerEmitted is set only the lines are emitted, skipping boxes, replaced content and
            // nested blocks.
            if (listMarkerEmitted)
            {
                this.EmitBlockLines(block, frame);
                return;
            }
            // When FindSoleInlineBlock returns a block, that block replaces the normal path, and
            // none of the collecting below runs for the outer block.
            RallaLix.Engine.Html.Engine.Layout.BlockBox table = this.FindSoleInlineBlock(block);
            if (table != null)
            {
                // A table with lines is emitted as a block; one without lines goes through Visit with
                // no pending list marker.
                if (!table.lines.IsEmpty())
                {
                    this.EmitBlockContent(table, frame);
                    return;
                }
                this.Visit(table, frame, (WordModelBuilder.ListMarkerPending)null);
                return;
            }
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> inlineBoxes = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0);
            // Boxes gathered by CollectCapturedChildren are each handed to CaptureAsPicture before
            // any of the block's lines are emitted.
            this.CollectCapturedChildren(block, inlineBoxes);
            foreach (RallaLix.Engine.Html.Engine.Layout.Box captured in inlineBoxes)
            {
                this.CaptureAsPicture(captured, frame);
            }
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.ReplacedBox> replacedBoxes = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.ReplacedBox>(0);
            // Inline replaced boxes go to AddFormControlShape, also ahead of the lines.
            this.CollectInlineReplacedBoxes(block, replacedBoxes);
            foreach (RallaLix.Engine.Html.Engine.Layout.ReplacedBox replaced in replacedBoxes)
            {
                this.AddFormControlShape(replaced, frame);
            }
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.BlockBox> nested = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.BlockBox>(0);
            // Spans fills nested with the blocks to be checked in the loop below.
            this.Spans(block, nested);
            foreach (RallaLix.Engine.Html.Engine.Layout.BlockBox nestedBlock in nested)
            {
                // A nested block with a text-box plan is emitted as a text box; otherwise it is
                // added to emittedBlockBoxes only if every condition holds.
                WordModelBuilder.TextBoxPlan plan = this.Panel(nestedBlock);
                if (plan != null)
                {
                    this.ReferenceTextBox(nestedBlock, plan, frame);
                }
                else if (IsBlockLike(nestedBlock) && !IsInsideTableCell(nestedBlock) && NonIdentityTransform(nestedBlock, nestedBlock.style) == null && !nestedBlock.lines.IsEmpty() && this.AffineUprightOnly(nestedBlock, (RallaLix.Awt.AffineTransform)null) && this.IsSoleGatheredBlock(nestedBlock))
                {
                    emittedBlockBoxes.Add(nestedBlock);
                }
            }
            // The block's own lines come last, after every picture, form shape and text box
            // reference made above.
            this.EmitBlockLines(block, frame);
        }
    }
}

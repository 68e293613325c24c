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
            if (!RallaLix.Engine.Html.Engine.Paint.CssGradient.IsGradient(v))
            {
                return null;
            }
            RallaLix.Engine.Html.Engine.Css.CssValue size = s.Get(RallaLix.Engine.Html.Doc.Css.CssConstants.BACKGROUND_SIZE);
            if (size != null && !size.IsAuto() && !RallaLix.Java.Lang.JString.Equals("background", RallaLix.Java.Lang.JString.Trim(size.CssText())))
            {
                return null;
            }
            RallaLix.Engine.Html.Engine.Paint.CssGradient g = RallaLix.Engine.Html.Engine.Paint.CssGradient.Of((RallaLix.Engine.Html.Engine.Css.CssValue.Function)v, origin, s);
            if (g == null || g.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Paint.CssGradient.Kind.CONIC || shape.width <= 0f || shape.height <= 0f)
            {
                return null;
            }
            WordModel.Gradient w = new WordModel.Gradient();
            double bcx = shape.x + shape.width / 2.0;
            double bcy = shape.y + shape.height / 2.0;
            double s0;
            double span;
            if (g.kind == RallaLix.Engine.Html.Engine.Paint.CssGradient.Kind.LINEAR)
            {
                double dx = g.x1 - g.x0;
                double dy = g.y1 - g.y0;
                double dl = RallaLix.Java.Lang.JMath.Hypot(dx, dy);
                if (dl < 1.0e-6)
                {
                    return null;
                }
                double ux = dx / dl;
                double uy = dy / dl;
                // Word's gradient angle is kept in [0, 360): a gradient running straight up (ux 0,
                // uy -1) gives atan2 of -90 degrees, stored as 270.
                w.angle = (RallaLix.Java.Lang.JMath.ToDegrees(System.Math.Atan2(uy, ux)) + 360.0) % 360.0;
                // Length of the box's projection on the gradient direction; for a 200x100 box at 0
                // degrees it is 200, at 90 degrees 100, so positions are fractions of the box
                // along the axis.
                double axis = System.Math.Abs(shape.width * ux) + System.Math.Abs(shape.height * uy);
                // Where the CSS start point falls on that axis as a fraction, with the box centre
                // at 0.5; a start point at the left edge of a 200-wide box gives (-100)/200 + 0.5
                // = 0.
                s0 = ((g.x0 - bcx) * ux + (g.y0 - bcy) * uy) / axis + 0.5;
                // One unit of CSS stop offset covers this fraction of the box; a gradient line of
                // 100 on a 200-wide box gives 0.5.
                span = dl / axis;
            }
            else
            {
                w.radial = true;
                w.centerX = (g.cx - shape.x) / shape.width;
                w.centerY = (g.cy - shape.y) / shape.height;
                // Compares the ellipse's aspect with the box's, since Word's radial fill follows
                // the box shape; a 100x50 ellipse in a 200x100 box gives ratio 1.
                double ratio = g.rx / g.ry / ((double)shape.width / (double)shape.height);
                // Only a centred gradient (within 2% of the middle) whose ellipse matches the box
                // within 10% maps onto Word's fill; anything else returns null.
                if (System.Math.Abs(w.centerX - 0.5) > 0.02 || System.Math.Abs(w.centerY - 0.5) > 0.02 || ratio < 0.9 || ratio > 1.1)
                {
                    return null;
                }
                double farthestX = System.Math.Max(g.cx - shape.x, shape.x + shape.width - g.cx);
                double farthestY = System.Math.Max(g.cy - shape.y, shape.y + shape.height - g.cy);
                // Distance to the farthest corner, with y scaled into x units so the ellipse
                // counts as a circle; Word's radial fill reaches 1 at that corner.
                double extent = RallaLix.Java.Lang.JMath.Hypot(farthestX, farthestY * shape.width / shape.height);
                s0 = 0.0;
                span = g.rx / extent;
            }
            // A zero span would divide by zero below.
            if (System.Math.Abs(span) < 1.0e-9)
            {
                return null;
            }
            // Inverts position = s0 + span * t to find which CSS offsets land on the box edges 0
            // and 1; for s0 0 and span 0.5 that is t from 0 to 2.
            double lo0 = (0.0 - s0) / span;
            double hi0 = (1.0 - s0) / span;
            double from = System.Math.Min(lo0, hi0);
            double to = System.Math.Max(lo0, hi0);
            // A radial offset below zero lies inside the centre and cannot be shown, so the range
            // starts no lower than 0.
            if (w.radial)
            {
                from = System.Math.Max(0.0, from);
            }
            System.Collections.Generic.IList<double[]> grid = new System.Collections.Generic.List<double[]>();
            int count = g.t.Length;
            if (g.repeating)
            {
                double period = g.t[count - 1] - g.t[0];
                // Caps how many repeated stops can come out, so a short period over a wide box
                // gives up instead of producing thousands of stops; a zero period would loop
                // forever.
                if (period <= 1.0e-6 || (to - from) / period * count > 120.0)
                {
                    return null;
                }
                // Starts one period before the first copy that reaches from, so the stop just
                // below from is present and colours near the edge come out right.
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
            // The box edges always get exact end stops sampled from the gradient, so any stop
            // outside the box is dropped and the colour at the edge is still correct.
            stops.Add(new double[] { from, g.ColorAt(from).GetRGB() });
            foreach (double[] stop in grid)
            {
                if (stop[0] > from && stop[0] < to)
                {
                    stops.Add(stop);
                }
            }
            stops.Add(new double[] { to, g.ColorAt(to).GetRGB() });
            // Same limit as for repeating gradients, so Word never gets more than 120 stops.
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
                // A negative span reverses the order, so the positions written to Word always
                // increase.
                double[] stop = stops[span > 0.0 ? i : total - 1 - i];
                // Clamped to [0, 1] to absorb rounding just outside the box.
                w.positions[i] = System.Math.Max(0.0, System.Math.Min(1.0, s0 + span * stop[0]));
                int c = (int)RallaLix.Java.Lang.JavaCast.ToLong(stop[1]);
                w.colors[i] = opaqueBg ? A(c, bgGradient) : c;
            }
            return w;
        }

        /// <summary>Composites an ARGB colour source-over onto an opaque background colour.</summary>
        private static int A(int argb, RallaLix.Awt.Color background)
        {
            // Unsigned shift, so the alpha byte reads 0..255 even when the sign bit is set.
            int k = unchecked((int)(((int)(((uint)argb) >> 24))));
            if (k == 255)
            {
                return argb;
            }
            double alpha = k / 255.0;
            // Standard source-over per channel; half-transparent pure red (alpha 128) over white
            // gives red 255 and green and blue round(255 * 127/255) = 127.
            int r = (int)RallaLix.Java.Lang.JMath.Round((((int)(((uint)argb) >> 16 & 0xFF)) * alpha) + (background.GetRed() * (1.0 - alpha)));
            int gr = (int)RallaLix.Java.Lang.JMath.Round((((int)(((uint)argb) >> 8 & 0xFF)) * alpha) + (background.GetGreen() * (1.0 - alpha)));
            int b = (int)RallaLix.Java.Lang.JMath.Round((((int)(argb & 255)) * alpha) + (background.GetBlue() * (1.0 - alpha)));
            // The result is always fully opaque.
            return unchecked((int)(0xFF000000)) | ((r & 255) << 16) | ((gr & 255) << 8) | (b & 255);
        }

        /// <summary>Takes box-shadow's first layer for Word's drop shadow; inset shadows and further layers are left out.</summary>
        private void A(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, WordModel.Shape shape)
        {
            RallaLix.Engine.Html.Engine.Css.CssValue bs = style.Get(RallaLix.Engine.Html.Doc.Css.CssConstants.BOX_SHADOW);
            if (bs == null || bs.IsNone())
            {
                return;
            }
            RallaLix.Engine.Html.Engine.Css.CssValue x = bs;
            // A comma list holds several shadow layers; only the first is used.
            if (bs is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList && ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)bs).separator == ',')
            {
                x = ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)bs).items.Get(0);
            }
            System.Collections.Generic.List<RallaLix.Engine.Html.Engine.Css.CssValue> words = new System.Collections.Generic.List<RallaLix.Engine.Html.Engine.Css.CssValue>(4);
            if (x is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)
            {
                words.AddRange(((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)x).items);
            }
            else
            {
                words.Add(x);
            }
            RallaLix.Awt.Color c = null;
            System.Collections.Generic.IList<double> lengths = new System.Collections.Generic.List<double>(4);
            foreach (RallaLix.Engine.Html.Engine.Css.CssValue wv in words)
            {
                if (wv is RallaLix.Engine.Html.Engine.Css.CssValue.Color cv)
                {
                    c = cv.Awt();
                }
                else if (wv is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword kw)
                {
                    string name = kw.Lower();
                    if (name == "inset")
                    {
                        // Inner shadows aren't part of the Word model: bailing out beats drawing a shadow that isn't there.
                        return;
                    }
                    System.Nullable<int> named = RallaLix.Engine.Html.Engine.Css.CssColors.ByName(name);
                    if (named != null)
                    {
                        c = new RallaLix.Awt.Color(named.Value, true);
                    }
                }
                else if (wv is RallaLix.Engine.Html.Engine.Css.CssValue.Length || wv is RallaLix.Engine.Html.Engine.Css.CssValue.Num)
                {
                    // Offsets, blur and spread resolve with no percentage base; their order is dx,
                    // dy, blur, spread.
                    lengths.Add(RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(wv, 0f, 0f));
                }
            }
            // Without both offsets the value is not a usable shadow, so nothing is set.
            if (lengths.Count < 2)
            {
                return;
            }
            if (c == null)
            {
                c = style.Color(RallaLix.Engine.Html.Doc.Css.CssConstants.CARET_COLOR);
            }
            // Shadow colour falls back to mid grey when neither the value nor caret-color gives
            // one; only the RGB bits are kept here, alpha goes to shadowAlpha.
            shape.shadowColor = c == null ? unchecked((int)(0x808080)) : (c.GetRGB() & unchecked((int)(0xFFFFFF)));
            shape.shadowAlpha = c == null ? 255 : c.GetAlpha();
            shape.shadowDx = this.ToTwips((float)lengths[0]);
            shape.shadowDy = this.ToTwips((float)lengths[1]);
            // Blur and spread default to 0 when absent.
            shape.shadowBlur = lengths.Count <= 2 ? 0 : this.ToTwips((float)lengths[2]);
            shape.shadowSpread = lengths.Count <= 3 ? 0 : this.ToTwips((float)lengths[3]);
        }

        /// <summary>Files an inline under its page, creating the page's list on first use.</summary>
        private void A(RallaLix.Engine.Html.Engine.Paged.Page page, WordModel.Inline inline)
        {
            RallaLix.Java.Util.List<WordModel.Inline> col = pageOverlayItems.Get(page);
            if (col == null)
            {
                col = new RallaLix.Java.Util.ArrayList<WordModel.Inline>();
                pageOverlayItems.Put(page, col);
            }
            col.Add(inline);
        }

        /// <summary>Anchors an image at its paint extent; x is taken from the page's left margin, y from its top margin less the content top.</summary>
        private WordModel.Anchored A(WordModel.Image img, RallaLix.Awt.Rectangle2D paintExt, RallaLix.Engine.Html.Engine.Paged.Page page)
        {
            RallaLix.Engine.Html.Engine.Paged.PageSize ps = this.ScaledPageSize(page);
            return new WordModel.Anchored()
            {
                id = img.id,
                width = img.width,
                height = img.height,
                x = this.ToTwips(ps.GetMarginLeft() + (float)paintExt.GetX()),
                y = this.ToTwips(ps.GetMarginTop() + (float)paintExt.GetY() - page.GetContentTop()),
                wrap = false,
                props = new WordModel.RunProps()
            };
        }

        /// <summary>Paints a box over the union of its border box and the given extent, then crops the picture to that extent.</summary>
        private WordModel.Image A(RallaLix.Engine.Html.Engine.Layout.Box b, RallaLix.Awt.Rectangle2D pe)
        {
            // Painting the union keeps content outside the extent, such as borders or overflow,
            // from clipping the paint; the crop below brings the picture back to the extent.
            RallaLix.Awt.Rectangle2D cb = pe.CreateUnion(b.BorderRect());
            // A negative scale means the picture can't be made at this size, and no image is
            // produced.
            float sc = RenderMagnification(cb.GetWidth(), cb.GetHeight());
            if (sc < 0f)
            {
                return null;
            }
            // At least one pixel on each side, so an empty extent still yields a valid image.
            RallaLix.Awt.BufferedImage pocket = new RallaLix.Awt.BufferedImage(System.Math.Max(1, (int)RallaLix.Java.Lang.JMath.Round(cb.GetWidth() * sc)), System.Math.Max(1, (int)RallaLix.Java.Lang.JMath.Round(cb.GetHeight() * sc)), RallaLix.Awt.BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D g = pocket.CreateGraphics();
            try
            {
                g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_ANTIALIAS_ON);
                g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
                g.Scale(sc, sc);
                // Scale first, then translate, so cb's top-left lands on pixel (0, 0).
                g.Translate(-cb.GetX(), -cb.GetY());
                this.renderedDocument.GetPainter().Paint(g, b, cb);
            }
            catch (RallaLix.Java.Lang.RuntimeException)
            {
                return null;
            }
            finally
            {
                g.Dispose();
            }
            // Offset of the extent within the painted union, in pixels.
            int ax = (int)RallaLix.Java.Lang.JMath.Round((pe.GetX() - cb.GetX()) * sc);
            int ay = (int)RallaLix.Java.Lang.JMath.Round((pe.GetY() - cb.GetY()) * sc);
            // Clamped so the subimage stays inside the pocket even when rounding pushes it past
            // the edge, and never below one pixel.
            int aw = System.Math.Max(1, System.Math.Min(pocket.GetWidth() - ax, (int)RallaLix.Java.Lang.JMath.Round(pe.GetWidth() * sc)));
            int ah = System.Math.Max(1, System.Math.Min(pocket.GetHeight() - ay, (int)RallaLix.Java.Lang.JMath.Round(pe.GetHeight() * sc)));
            return this.A(pocket.GetSubimage(ax, ay, aw, ah), (float)pe.GetWidth(), (float)pe.GetHeight());
        }

        /// <summary>Snapshots one box, clipped to the given extent.</summary>
        private WordModel.Image a(RallaLix.Engine.Html.Engine.Layout.Box b, RallaLix.Awt.Rectangle2D pe)
        {
            float x = (float)pe.GetX();
            float y = (float)pe.GetY();
            float w = (float)pe.GetWidth();
            float h = (float)pe.GetHeight();
            float sc = RenderMagnification((double)w, (double)h);
            if (sc < 0f)
            {
                return null;
            }
            RallaLix.Awt.BufferedImage pocket = new RallaLix.Awt.BufferedImage(System.Math.Max(1, RallaLix.Java.Lang.JMath.Round(w * sc)), System.Math.Max(1, RallaLix.Java.Lang.JMath.Round(h * sc)), RallaLix.Awt.BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D g = pocket.CreateGraphics();
            try
            {
                g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_ANTIALIAS_ON);
                g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
                g.Scale(sc, sc);
                g.Translate(-x, -y);
                this.renderedDocument.GetPainter().Paint(g, b, new RallaLix.Awt.Rectangle2D.Float(x, y, w, h));
            }
            catch (RallaLix.Java.Lang.RuntimeException)
            {
                return null;
            }
            finally
            {
                g.Dispose();
            }
            return this.A(pocket, w, h);
        }

        /// <summary>Snapshots a box under the given transform, painting its border box together with everything it reaches out to, on a pocket of the given extent.</summary>
        private WordModel.Image A(RallaLix.Engine.Html.Engine.Layout.Box b, RallaLix.Awt.AffineTransform xf, RallaLix.Awt.Rectangle2D ext)
        {
            float sc = RenderMagnification(ext.GetWidth(), ext.GetHeight());
            if (sc < 0f)
            {
                return null;
            }
            RallaLix.Awt.BufferedImage pocket = new RallaLix.Awt.BufferedImage(System.Math.Max(1, (int)RallaLix.Java.Lang.JMath.Round(ext.GetWidth() * sc)), System.Math.Max(1, (int)RallaLix.Java.Lang.JMath.Round(ext.GetHeight() * sc)), RallaLix.Awt.BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D g = pocket.CreateGraphics();
            try
            {
                g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_ANTIALIAS_ON);
                g.SetRenderingHint(RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
                g.Scale(sc, sc);
                g.Translate(-ext.GetX(), -ext.GetY());
                // The box's own transform is applied after the offset, so ext is in transformed
                // (page) coordinates.
                g.Transform(xf);
                RallaLix.Awt.Rectangle2D cl = b.BorderRect();
                float[] reach = this.renderedDocument.GetPainter().ExtentOf(b);
                // The painter's reach is used only if it is a non-empty rectangle given as x0, y0,
                // x1, y1.
                if (reach != null && reach[2] > reach[0] && reach[3] > reach[1])
                {
                    cl = cl.CreateUnion(new RallaLix.Awt.Rectangle2D.Float(reach[0], reach[1], reach[2] - reach[0], reach[3] - reach[1]));
                }
                this.renderedDocument.GetPainter().Paint(g, b, cl);
            }
            catch (RallaLix.Java.Lang.RuntimeException)
            {
                return null;
            }
            finally
            {
                g.Dispose();
            }
            return this.A(pocket, (float)ext.GetWidth(), (float)ext.GetHeight());
        }

        /// <summary>PNG-encodes one BufferedImage.</summary>
        public static sbyte[] EncodePng(RallaLix.Awt.BufferedImage bi)
        {
            // Takes the first PNG writer available.
            RallaLix.Awt.ImageWriter writer = RallaLix.Awt.ImageIO.GetImageWritersByFormatName("png").Next();
            RallaLix.Java.Io.ByteArrayOutputStream bos = new RallaLix.Java.Io.ByteArrayOutputStream();
            try
            {
                using (RallaLix.Awt.ImageOutputStream ios = new RallaLix.Awt.MemoryCacheImageOutputStream(bos))
                {
                    writer.SetOutput(ios);
                    writer.Write(bi);
                }
            }
            finally
            {
                // The writer is disposed even when writing throws.
                writer.Dispose();
            }
            return bos.ToByteArray();
        }

        /// <summary>Encodes a painted image as PNG and registers it in the store, reusing it if an identical pixel grid was registered before.</summary>
        private WordModel.Image A(RallaLix.Awt.BufferedImage image, float drawnWidth, float drawnHeight)
        {
            // Content hash, so repeated paints of identical pixels share one stored image.
            long h = a(image);
            System.Nullable<int> id = elementListIds.Get(h);
            if (id == null)
            {
                WordModel.ImageData data = new WordModel.ImageData();
                data.pixelWidth = image.GetWidth();
                data.pixelHeight = image.GetHeight();
                try
                {
                    RallaLix.Java.Io.ByteArrayOutputStream b = new RallaLix.Java.Io.ByteArrayOutputStream();
                    b.Write(WordModelBuilder.EncodePng(image));
                    data.bytes = b.ToByteArray();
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
                elementListIds.Put(h, id);
            }
            return new WordModel.Image()
            {
                id = id.Value,
                width = System.Math.Max(1, this.ToTwips(drawnWidth)),
                height = System.Math.Max(1, this.ToTwips(drawnHeight))
            };
        }

        /// <summary>Hashes width, height and the painted pixels so identical pixel grids share one store entry.</summary>
        private static long a(RallaLix.Awt.BufferedImage image)
        {
            int w = image.GetWidth();
            int h = image.GetHeight();
            // Width and height are mixed into the seed, so a 2x8 and an 8x2 image with the same
            // pixels hash differently.
            long acc = 1125899906842597L ^ ((long)w << 32 | (uint)h);
            // One row buffer reused for every scanline.
            int[] rgb = new int[w];
            for (int y = 0; y < h; y++)
            {
                image.GetRGB(0, y, w, 1, rgb, 0, w);
                for (int x = 0; x < w; x++)
                {
                    acc = 31L * acc + rgb[x];
                }
                // Each row's hash is folded to spread high bits before the next row.
                acc ^= acc >>> 29;
            }
            return acc;
        }

        /// <summary>True when a block paints a background (colour or gradient) or a border; table cells and the root never count, and asides and blockquotes only with a border.</summary>
        private bool C(RallaLix.Engine.Html.Engine.Layout.BlockBox block)
        {
            // A null style counts as no decoration.
            if (block.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL || block.rootBox || block.style == null)
            {
                return false;
            }
            if (block.element != null)
            {
                // Asides and blockquotes with only a background don't count as decorated.
                if (block.element.Is_(RallaLix.Engine.Html.Parser.NAMES.ASIDE) || block.element.Is_(RallaLix.Engine.Html.Parser.NAMES.BLOCKQUOTE))
                {
                    return block.border.top > 0f || block.border.right > 0f || block.border.bottom > 0f || block.border.left > 0f;
                }
            }
            return (A(block.style) || a(block.style) != null || block.border.top > 0f || block.border.right > 0f || block.border.bottom > 0f || block.border.left > 0f);
        }

        private static bool A(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            RallaLix.Awt.Color c = style.Color(RallaLix.Engine.Html.Doc.Css.CssConstants.BACKGROUND_COLOR);
            // A fully transparent background counts as none.
            return c != null && c.GetAlpha() > 0;
        }

        /// <summary>Solid color of a CSS gradient background, averaged over the colors written in it.</summary>
        /// <remarks>
        /// Solid color of a CSS gradient background, averaged over the colors written in it.
        /// Word fills a shape with one color.
        /// </remarks>
        private static RallaLix.Awt.Color a(RallaLix.Engine.Html.Engine.Css.ComputedStyle style)
        {
            RallaLix.Engine.Html.Engine.Css.CssValue v = style == null ? null : style.Get(RallaLix.Engine.Html.Doc.Css.CssConstants.BACKGROUND_IMAGE);
            if (v == null || v.IsNone())
            {
                return null;
            }
            string txt = v.ToString();
            // Only values whose text names a gradient are averaged.
            if (!txt.Contains("gradient"))
            {
                return null;
            }
            RallaLix.Java.Util.Regex.Matcher m = WordModelBuilder.dhx.Matcher(txt);
            int r = 0;
            int gr = 0;
            int b = 0;
            int n = 0;
            while (m.Find())
            {
                if (m.Group(1) != null)
                {
                    string hex = m.Group(1);
                    // Short hex is widened by doubling each digit, so 3-digit and 6-digit forms
                    // add up the same way.
                    if (hex.Length == 3)
                    {
                        hex = string.Empty + hex[0] + hex[0] + hex[1] + hex[1] + hex[2] + hex[2];
                    }
                    int rgb = RallaLix.Java.Lang.JInteger.ParseInt(hex, 16);
                    r += (rgb >> 16) & 0xFF;
                    gr += (rgb >> 8) & 0xFF;
                    b += rgb & 0xFF;
                }
                else
                {
                    r += RallaLix.Java.Lang.JInteger.ParseInt(m.Group(2));
                    gr += RallaLix.Java.Lang.JInteger.ParseInt(m.Group(3));
                    b += RallaLix.Java.Lang.JInteger.ParseInt(m.Group(4));
                }
                n++;
            }
            // No colour could be read from the text, so no solid colour.
            if (n == 0)
            {
                return null;
            }
            // The average is a plain mean of channel values; alpha in the text is not read, so the
            // result is always opaque.
            return new RallaLix.Awt.Color(System.Math.Min(255, r / n), System.Math.Min(255, gr / n), System.Math.Min(255, b / n));
        }

        /// <summary>Emits a block's content: the boxes found in its lines, its replaced boxes and nested blocks, then the lines themselves.</summary>
        private void B(RallaLix.Engine.Html.Engine.Layout.BlockBox block, WordModelBuilder.Frame frame)
        {
            // A block without lines has nothing to emit here.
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
            RallaLix.Engine.Html.Engine.Layout.BlockBox table = this.FindSoleInlineBlock(block);
            if (table != null)
            {
                // A table with lines is emitted as a block; one without lines goes through A with
                // no pending list marker.
                if (!table.lines.IsEmpty())
                {
                    this.B(table, frame);
                    return;
                }
                this.Visit(table, frame, (WordModelBuilder.ListMarkerPending)null);
                return;
            }
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> inlineBoxes = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0);
            this.CollectCapturedChildren(block, inlineBoxes);
            foreach (RallaLix.Engine.Html.Engine.Layout.Box inl in inlineBoxes)
            {
                this.CaptureAsPicture(inl, frame);
            }
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.ReplacedBox> repls = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.ReplacedBox>(0);
            this.CollectInlineReplacedBoxes(block, repls);
            foreach (RallaLix.Engine.Html.Engine.Layout.ReplacedBox ir in repls)
            {
                this.AddFormControlShape(ir, frame);
            }
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.BlockBox> nested = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.BlockBox>(0);
            this.Spans(block, nested);
            foreach (RallaLix.Engine.Html.Engine.Layout.BlockBox nb in nested)
            {
                // A nested block with a text-box plan is emitted as a text box; otherwise it is
                // added to emittedBlockBoxes only if every condition holds.
                WordModelBuilder.TextBoxPlan plan = this.Panel(nb);
                if (plan != null)
                {
                    this.ReferenceTextBox(nb, plan, frame);
                }
                else if (IsBlockLike(nb) && !IsInsideTableCell(nb) && NonIdentityTransform(nb, nb.style) == null && !nb.lines.IsEmpty() && this.AffineUprightOnly(nb, (RallaLix.Awt.AffineTransform)null) && this.IsSoleGatheredBlock(nb))
                {
                    emittedBlockBoxes.Add(nb);
                }
            }
            // The lines come last, after the boxes, replaced content and nested blocks found in
            // them.
            this.EmitBlockLines(block, frame);
        }
    }
}

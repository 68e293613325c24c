/*
 * Paints CSS-style box backgrounds and box shadows onto a Graphics2D. Paint works out the painted
 * area of a layout box, snaps or rounds it, can cut it to a horizontal band, fills the background
 * color and then draws each image layer from last to first inside a clip. PaintLayers does only
 * the image part, for any rectangle. Each layer is either a gradient, tiled by PaintGradientTile,
 * or a URL that goes through the UriResolver and is looked up in the ImageStore, then drawn as a
 * bitmap or through the optional SvgDrawer. LayerValue picks each layer's size, position and
 * repeat values, and shared static helpers resolve them, while PaintShadows works on its own
 * without the stored image state.
 */
using System;
using System.Collections.Generic;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Paint
{
    public class BackgroundPainter
    {
        /// <summary>
        /// Gives decoded bitmaps and, for SVG resources, their text, both looked up by the resolved
        /// URL string. Inside Paint and PaintLayers a local list named images hides this field.
        /// </summary>
        private readonly ImageStore images;

        /// <summary>
        /// Turns the raw URL of a layer into the key passed to images.Get and images.SvgText.
        /// </summary>
        private readonly BackgroundPainter.UriResolver resolver;

        /// <summary>
        /// Optional and can be set after construction; while it is null, SVG text is never
        /// requested and every image layer is drawn from its bitmap.
        /// </summary>
        private BackgroundPainter.SvgDrawer svgDrawer;

        /// <summary>
        /// Takes effect for layers painted after the call; passing null switches back to drawing
        /// bitmaps only.
        /// </summary>
        public virtual void SetSvgDrawer(BackgroundPainter.SvgDrawer drawer)
        {
            svgDrawer = drawer;
        }

        public BackgroundPainter(ImageStore images, BackgroundPainter.UriResolver resolver)
        {
            this.images = images;
            this.resolver = resolver;
        }

        /// <summary>
        /// Paints the whole background with no band limit.
        /// </summary>
        public virtual void Paint(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box)
        {
            Paint(g, box, null);
        }

        /// <summary>
        /// band, when given, limits painting to the vertical range it covers; only its y and height
        /// are used, and the horizontal extent stays that of the background area. Nothing is drawn
        /// for a box without style or with an empty border rectangle.
        /// </summary>
        public virtual void Paint(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Awt.Rectangle2D.Float band)
        {
            RallaLix.Engine.Html.Engine.Css.ComputedStyle style = box.style;
            if (style == null)
            {
                return;
            }
            RallaLix.Awt.Rectangle2D.Float border = box.BorderRect();
            if (border.width <= 0 || border.height <= 0)
            {
                return;
            }
            // The keyword read here picks, through AreaFor, which box rectangle the background
            // covers.
            string clip = style.Keyword(baa.bgq.aJF());
            RallaLix.Awt.Rectangle2D.Float bgArea = AreaFor(box, clip);
            // clipArea keeps the area as AreaFor returned it, while bgArea is reassigned below to
            // snapped rectangles; it later bounds imgArea.
            RallaLix.Awt.Rectangle2D clipArea = AreaFor(box, clip);
            Corners corners = Corners.Of(style, border.width, border.height);
            // A rounded table cell matched by IsTableCellEmpty paints over its padding rectangle,
            // with both edges rounded to whole pixels. It gets radii computed for that smaller
            // size, and clip switches to the value that later keeps those radii from being inset
            // by the border widths.
            if (!corners.IsZero() && IsTableCellEmpty(box))
            {
                RallaLix.Awt.Rectangle2D.Float area = box.PaddingRect();
                float pl = JMath.Round(area.x);
                float pt = JMath.Round(area.y);
                bgArea = new RallaLix.Awt.Rectangle2D.Float(pl, pt, JMath.Round(area.x + area.width) - pl, JMath.Round(area.y + area.height) - pt);
                corners = Corners.Of(style, bgArea.width, bgArea.height);
                clip = baa.bgq.aJf();
            }
            if (corners.IsZero())
            {
                // Snap to whole pixels.
                float sx = JMath.Round(bgArea.x);
                float sy = JMath.Round(bgArea.y);
                // Both edges are rounded and the width is taken as their difference, so x 10.4
                // with width 20.3 gives x 10 and width round(30.7) - 10 = 21, not round(20.3) =
                // 20.
                bgArea = new RallaLix.Awt.Rectangle2D.Float(sx, sy, JMath.Round(bgArea.x + bgArea.width) - sx, JMath.Round(bgArea.y + bgArea.height) - sy);
            }
            RallaLix.Awt.Shape bgShape;
            if (corners.IsZero())
            {
                bgShape = bgArea;
            }
            else
            {
                // With rounded corners the radii are used as computed when clip equals that value;
                // for any other clip they shrink by the border width on each side, matching an
                // area inside the border.
                Corners cc = JString.Equals(baa.bgq.aJf(), clip) ? corners : corners.Inset(box.border.top, box.border.right, box.border.bottom, box.border.left);
                bgShape = cc.Path(bgArea);
            }
            RallaLix.Awt.Rectangle2D bandClip = null;
            // The background is cut to the rows that bgArea and band share; if they do not
            // overlap, neither color nor images are painted. Example: bgArea y 0 height 100 with
            // band y 80 height 50 gives slice y 80 height 20.
            if (band != null)
            {
                float top = JMath.Max(bgArea.y, band.y);
                float bottom = JMath.Min(bgArea.y + bgArea.height, band.y + band.height);
                if (bottom <= top)
                {
                    return;
                }
                RallaLix.Awt.Rectangle2D.Float slice = new RallaLix.Awt.Rectangle2D.Float(bgArea.x, top, bgArea.width, bottom - top);
                // A plain rectangle equals bgArea, so the slice itself is the intersection; a
                // rounded path needs a real Area intersection to keep its curves.
                if (bgShape is RallaLix.Awt.Rectangle2D)
                {
                    bgShape = slice;
                }
                else
                {
                    RallaLix.Awt.Area area = new RallaLix.Awt.Area(bgShape);
                    area.Intersect(new RallaLix.Awt.Area(slice));
                    bgShape = area;
                }
                // Kept so PaintLayer and PaintGradientTile can skip tiles that lie wholly outside
                // the band.
                bandClip = slice;
            }
            RallaLix.Awt.Color color = style.Color(baa.bgq.aar());
            // A fully transparent color is not filled, but the image layers are still painted.
            if (color.GetAlpha() > 0)
            {
                g.SetColor(color);
                g.Fill(bgShape);
            }
            // This local list hides the images field; it holds the non-none layers of the image
            // value, in declaration order.
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> images = Layers(style.Get(baa.bgq.aHa()));
            if (images.IsEmpty())
            {
                return;
            }
            // Layers are positioned and sized relative to origin, which a second keyword may set
            // to a different box rectangle than the painted area.
            RallaLix.Awt.Rectangle2D.Float origin = AreaFor(box, style.Keyword(baa.bgq.aJG()));
            // The previous clip is saved and restored after the loop, so the clip to bgShape
            // affects only the layers.
            RallaLix.Awt.Shape oldClip = g.GetClip();
            g.Clip(bgShape);
            // imgArea is the bounding box of the painted shape cut to clipArea. Tiling ranges are
            // computed from it, so a band slice shrinks the tiling range too.
            RallaLix.Awt.Rectangle2D imgArea = ((RallaLix.Awt.Rectangle2D)bgShape.GetBounds2D()).CreateIntersection(clipArea);
            // Going from the last layer to the first draws the first declared layer last, on top
            // of the others. i is also the layer index used to pick each layer's size, position
            // and repeat values.
            for (int i = images.Size() - 1; i >= 0; i--)
            {
                PaintLayer(g, box, style, images.Get(i), i, origin, bandClip, imgArea);
            }
            g.SetClip(oldClip);
        }

        /// <summary>
        /// Paints only the image layers of s into area, which serves as positioning area, clip and
        /// tiling range at once; no color, rounding, band or box is involved. Returns without
        /// touching the clip when there are no layers or the area is empty.
        /// </summary>
        public virtual void PaintLayers(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Css.ComputedStyle s, RallaLix.Awt.Rectangle2D.Float area)
        {
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> images = Layers(s.Get(baa.bgq.aHa()));
            if (images.IsEmpty() || area.width <= 0 || area.height <= 0)
            {
                return;
            }
            RallaLix.Awt.Shape oldClip = g.GetClip();
            g.Clip(area);
            for (int i = images.Size() - 1; i >= 0; i--)
            {
                PaintLayer(g, null, s, images.Get(i), i, area, null, area);
            }
            g.SetClip(oldClip);
        }

        /// <summary>
        /// Lets callers check for image layers before painting; gives false for a null style.
        /// </summary>
        public static bool HasLayers(RallaLix.Engine.Html.Engine.Css.ComputedStyle s)
        {
            return s != null && !Layers(s.Get(baa.bgq.aHa())).IsEmpty();
        }

        private static bool IsTableCellEmpty(RallaLix.Engine.Html.Engine.Layout.Box b)
        {
            // True only for a BlockBox whose kind is TABLE_CELL and whose style matches the pair
            // of values passed to Is_. A null kind is compared as the enum's zero value.
            return b is RallaLix.Engine.Html.Engine.Layout.BlockBox && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)b).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL && b.style.Is_(baa.bgq.ahS(), baa.bgq.ahs());
        }

        /// <summary>
        /// Splits a comma-separated list into its layers and drops none entries; any other
        /// non-null, non-none value is a single layer. A null or none value yields an empty list,
        /// which callers treat as no images.
        /// </summary>
        private static RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> Layers(RallaLix.Engine.Html.Engine.Css.CssValue v)
        {
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> res = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.CssValue>(1);
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList && ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)v).separator == ',')
            {
                foreach (RallaLix.Engine.Html.Engine.Css.CssValue item in ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)v).items)
                {
                    if (!item.IsNone())
                    {
                        res.Add(item);
                    }
                }
            }
            else
            {
                if (v != null && !v.IsNone())
                {
                    res.Add(v);
                }
            }
            return res;
        }

        /// <summary>
        /// Picks the entry of a comma list for a layer index, cycling when the list is shorter than
        /// the layer count: with two items, layer 2 gets item 0 and layer 3 gets item 1. An empty
        /// list gives null, and a value that is not a list, null included, applies unchanged to
        /// every layer.
        /// </summary>
        public static RallaLix.Engine.Html.Engine.Css.CssValue LayerValue(RallaLix.Engine.Html.Engine.Css.CssValue v, int layer)
        {
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList && ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)v).separator == ',')
            {
                RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> items = ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)v).items;
                return items.IsEmpty() ? null : items.Get(layer % items.Size());
            }
            return v;
        }

        /// <summary>
        /// Returns {repeat along x, repeat along y}. Each list item's text is compared trimmed and
        /// lower-cased with the English locale, so case and padding do not matter. No value at all
        /// means repeat on both axes.
        /// </summary>
        private static bool[] RepeatFlags(RallaLix.Engine.Html.Engine.Css.CssValue v)
        {
            RallaLix.Java.Util.List<string> parts = new RallaLix.Java.Util.ArrayList<string>(2);
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)
            {
                foreach (RallaLix.Engine.Html.Engine.Css.CssValue part in ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)v).items)
                {
                    parts.Add(JString.Trim(JString.ToLowerCase(part.CssText(), RallaLix.Java.Util.Locale.ENGLISH)));
                }
            }
            else
            {
                if (v != null)
                {
                    parts.Add(JString.Trim(JString.ToLowerCase(v.CssText(), RallaLix.Java.Util.Locale.ENGLISH)));
                }
            }
            if (parts.IsEmpty())
            {
                return new bool[] { true, true };
            }
            string first = parts.Get(0);
            // A single word either selects one axis or, unless it equals the value from aJh, turns
            // repeating on for both axes; any word not recognised here therefore repeats both
            // ways.
            if (parts.Size() == 1)
            {
                if (JString.Equals(first, baa.bgq.aJg()))
                {
                    return new bool[] { true, false };
                }
                if (JString.Equals(first, baa.bgq.aJH()))
                {
                    return new bool[] { false, true };
                }
                bool both = !JString.Equals(first, baa.bgq.aJh());
                return new bool[] { both, both };
            }
            // With two or more words only the first two count, and each axis repeats unless its
            // word equals the value from aJh.
            return new bool[] { !JString.Equals(first, baa.bgq.aJh()), !JString.Equals(parts.Get(1), baa.bgq.aJh()) };
        }

        /// <summary>
        /// Resolves a size for gradient tiles, which have no intrinsic size. A missing value or any
        /// single keyword gives the whole positioning area, and auto on one axis gives that axis'
        /// full extent. Example: a single 50% on a 200 by 80 area yields 100 by 80.
        /// </summary>
        private static float[] ResolveSize(RallaLix.Engine.Html.Engine.Css.CssValue v, RallaLix.Awt.Rectangle2D.Float positioningArea)
        {
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> parts = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.CssValue>(2);
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)
            {
                parts.AddAll(((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)v).items);
            }
            else
            {
                if (v != null && !(v is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword))
                {
                    parts.Add(v);
                }
            }
            if (parts.IsEmpty())
            {
                return new float[] { positioningArea.width, positioningArea.height };
            }
            RallaLix.Engine.Html.Engine.Css.CssValue w = parts.Get(0);
            RallaLix.Engine.Html.Engine.Css.CssValue h = parts.Size() > 1 ? parts.Get(1) : RallaLix.Engine.Html.Engine.Css.CssValue.AUTO;
            float rw = (w.IsAuto()) ? positioningArea.width : ResolveLengthOrPercent(w, positioningArea.width);
            float rh = (h.IsAuto()) ? positioningArea.height : ResolveLengthOrPercent(h, positioningArea.height);
            return new float[] { rw, rh };
        }

        /// <summary>
        /// Tiles a gradient layer over imgArea using the size, position and repeat values picked
        /// for this layer from s. Each tile gets its own CssGradient built for that tile's
        /// rectangle, so repeated tiles restart the gradient.
        /// </summary>
        private void PaintGradientTile(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Css.ComputedStyle s, RallaLix.Engine.Html.Engine.Css.CssValue.Function gradient, int layer, RallaLix.Awt.Rectangle2D.Float area, RallaLix.Awt.Rectangle2D imgArea, RallaLix.Awt.Rectangle2D bandClip)
        {
            float[] tileSize = ResolveSize(LayerValue(s.Get(baa.bgq.aHD()), layer), area);
            float tw = tileSize[0];
            float th = tileSize[1];
            if (tw <= 0 || th <= 0)
            {
                return;
            }
            // Position is resolved against the free space the tile leaves, so a percentage lines
            // up the same point of tile and area: area width 200, tile 50 and 50% give px 75,
            // which centres the tile.
            float px = ResolveLengthOrPercent(LayerValue(s.Get(baa.bgq.aJI()), layer), area.width - tw);
            float py = ResolveLengthOrPercent(LayerValue(s.Get(baa.bgq.aJi()), layer), area.height - th);
            float originX = area.x + px;
            float originY = area.y + py;
            bool[] rep = RepeatFlags(LayerValue(s.Get(baa.bgq.aJJ()), layer));
            // A repeat on an axis where the tile already spans the area (within 0.01, for float
            // error) is dropped; that axis is instead painted below as one tile stretched over
            // imgArea.
            bool honourX = rep[0] && tw >= area.width - 0.01f;
            bool honourY = rep[1] && th >= area.height - 0.01f;
            if (honourX)
            {
                rep[0] = false;
            }
            if (honourY)
            {
                rep[1] = false;
            }
            // Repeating axes start at or before imgArea's near edge, stepping back from the origin
            // in whole tiles, and end at its far edge; an axis that does not repeat covers exactly
            // one tile at the origin.
            float firstX = rep[0] ? originX - (float)JMath.Ceil((originX - imgArea.GetMinX()) / tw) * tw : originX;
            float firstY = rep[1] ? originY - (float)JMath.Ceil((originY - imgArea.GetMinY()) / th) * th : originY;
            float endX = rep[0] ? (float)imgArea.GetMaxX() : firstX + tw;
            float endY = rep[1] ? (float)imgArea.GetMaxY() : firstY + th;
            RallaLix.Awt.Paint oldPaint = g.GetPaint();
            // Caps a layer at 20000 tiles, which bounds the work when tiles are tiny next to the
            // area.
            int guard = 0;
            for (float ty = firstY; ty < endY && guard < 20000; ty += th)
            {
                for (float tx = firstX; tx < endX && guard < 20000; tx += tw)
                {
                    guard++;
                    RallaLix.Awt.Rectangle2D.Float tile = new RallaLix.Awt.Rectangle2D.Float(tx, ty, tw, th);
                    // Tiles outside the band or outside imgArea are skipped without building a
                    // gradient.
                    if (!(bandClip != null) || bandClip.Intersects(tile))
                    {
                        if (imgArea.Intersects(tile))
                        {
                            RallaLix.Engine.Html.Engine.Paint.CssGradient gp = RallaLix.Engine.Html.Engine.Paint.CssGradient.Of(gradient, tile, s);
                            // If CssGradient.Of cannot build a gradient, the whole layer ends, not
                            // just this tile, after the paint is restored.
                            if (gp == null)
                            {
                                g.SetPaint(oldPaint);
                                return;
                            }
                            RallaLix.Awt.Rectangle2D.Float fill = tile;
                            // On a stretched axis the fill runs from imgArea's edge across its
                            // full extent, while the gradient keeps the geometry of the tile it
                            // was built for.
                            if (honourX || honourY)
                            {
                                float fx = honourX ? (float)imgArea.GetMinX() : tile.x;
                                float fy = honourY ? (float)imgArea.GetMinY() : tile.y;
                                fill = new RallaLix.Awt.Rectangle2D.Float(fx, fy, honourX ? (float)imgArea.GetWidth() : tile.width, honourY ? (float)imgArea.GetHeight() : tile.height);
                            }
                            g.SetPaint(gp);
                            g.Fill(fill);
                        }
                    }
                }
            }
            // Each tile replaced the paint, so restoring it hands g back as the caller set it.
            g.SetPaint(oldPaint);
        }

        /// <summary>
        /// Draws one image layer. Gradients go to PaintGradientTile; otherwise the URL comes from a
        /// Url value or from the last Url item of a list, is resolved, and is drawn from the
        /// ImageStore. A missing or empty URL, or an image the store does not return, draws
        /// nothing.
        /// </summary>
        private void PaintLayer(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Engine.Html.Engine.Css.ComputedStyle s, RallaLix.Engine.Html.Engine.Css.CssValue value, int layer, RallaLix.Awt.Rectangle2D.Float area, RallaLix.Awt.Rectangle2D bandClip, RallaLix.Awt.Rectangle2D imgArea)
        {
            if (RallaLix.Engine.Html.Engine.Paint.CssGradient.IsGradient(value))
            {
                PaintGradientTile(g, s, (RallaLix.Engine.Html.Engine.Css.CssValue.Function)value, layer, area, imgArea, bandClip);
                return;
            }
            string url = null;
            if (value is RallaLix.Engine.Html.Engine.Css.CssValue.Url)
            {
                url = ((RallaLix.Engine.Html.Engine.Css.CssValue.Url)value).url;
            }
            else
            {
                if (value is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)
                {
                    // The loop does not stop at the first match, so the last Url in the list wins.
                    foreach (RallaLix.Engine.Html.Engine.Css.CssValue item in ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)value).items)
                    {
                        if (item is RallaLix.Engine.Html.Engine.Css.CssValue.Url)
                        {
                            url = ((RallaLix.Engine.Html.Engine.Css.CssValue.Url)item).url;
                        }
                    }
                }
            }
            if (url == null || JString.Length(url) == 0)
            {
                return;
            }
            string resolved = resolver.Resolve(url);
            RallaLix.Awt.BufferedImage img = images.Get(resolved);
            if (img == null)
            {
                return;
            }
            // SVG text is fetched only when a drawer exists; if the store has none for this key,
            // the bitmap is used.
            string svg = svgDrawer == null ? null : images.SvgText(resolved);
            // The bitmap's pixel size is the intrinsic size passed to TileSize, even when the
            // layer is drawn from SVG.
            float iw = img.GetWidth();
            float ih = img.GetHeight();
            float[] ts = TileSize(LayerValue(s.Get(baa.bgq.aHD()), layer), area, iw, ih);
            float tw = ts[0];
            float th = ts[1];
            if (tw <= 0 || th <= 0)
            {
                return;
            }
            float px = ResolveLengthOrPercent(LayerValue(s.Get(baa.bgq.aJI()), layer), area.width - tw);
            float py = ResolveLengthOrPercent(LayerValue(s.Get(baa.bgq.aJi()), layer), area.height - th);
            float originX = area.x + px;
            float originY = area.y + py;
            bool[] rep = RepeatFlags(LayerValue(s.Get(baa.bgq.aJJ()), layer));
            // Unlike gradients, image tiles always repeat when asked, even if one tile already
            // covers the area.
            bool honourX = rep[0];
            bool honourY = rep[1];
            // With repeat on, tiling starts at or before imgArea's left edge. Example: imgArea minX
            // 0, originX 25, tw 10 gives ceil(2.5)=3, so the first tile is at -5.
            float firstX = honourX ? originX - (float)JMath.Ceil((originX - imgArea.GetMinX()) / tw) * tw : originX;
            float firstY = honourY ? originY - (float)JMath.Ceil((originY - imgArea.GetMinY()) / th) * th : originY;
            // On an axis that does not repeat, the end bound and the extra 1 in the loop condition
            // only make the loop run once; the break below stops it after the first tile.
            float endX = honourX ? (float)imgArea.GetMaxX() : firstX + 1f;
            float endY = honourY ? (float)imgArea.GetMaxY() : firstY + 1f;
            int guard = 0;
            for (float ty = firstY; ty < endY + (!honourY ? 1 : 0) && guard < 20000; ty += th)
            {
                for (float tx = firstX; tx < endX + (!honourX ? 1 : 0) && guard < 20000; tx += tw)
                {
                    // Only the band is tested here; tiles outside imgArea are still drawn but are
                    // cut by the clip the caller set.
                    if (!(bandClip != null) || bandClip.Intersects(tx, ty, tw, th))
                    {
                        if (svg != null)
                        {
                            svgDrawer.Draw(g, svg, tx, ty, tw, th);
                        }
                        else
                        {
                            // Bitmaps are drawn at a rounded integer position and size, whereas
                            // the SVG drawer gets the float values unchanged.
                            g.DrawImage(img, JMath.Round(tx), JMath.Round(ty), JMath.Round(tw), JMath.Round(th), null);
                        }
                    }
                    // The guard counts every tile visited, drawn or skipped for the band, with the
                    // same 20000 cap as gradients.
                    guard++;
                    if (!honourX)
                    {
                        break;
                    }
                }
                if (!honourY)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Resolves a length against ref_: percentages scale it, calc values resolve against it,
        /// and other values go to ComputedStyle.Resolve with ref_ and 0. Example: 25% of 80 is 20.
        /// </summary>
        private static float ResolveLengthOrPercent(RallaLix.Engine.Html.Engine.Css.CssValue v, float ref_)
        {
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.Length && ((RallaLix.Engine.Html.Engine.Css.CssValue.Length)v).IsPercentage())
            {
                return ((RallaLix.Engine.Html.Engine.Css.CssValue.Length)v).value / 100f * ref_;
            }
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.Calc)
            {
                return ((RallaLix.Engine.Html.Engine.Css.CssValue.Calc)v).Resolve(ref_);
            }
            // Keywords map to parts of ref_: the value from Lf gives half, those from Lg and Mn
            // give all of it, and any other keyword gives 0.
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword)
            {
                string kw = ((RallaLix.Engine.Html.Engine.Css.CssValue.Keyword)v).Lower();
                if (JString.Equals(kw, baa.bgq.Lf()))
                {
                    return ref_ / 2f;
                }
                if (JString.Equals(kw, baa.bgq.Lg()) || JString.Equals(kw, baa.bgq.Mn()))
                {
                    return ref_;
                }
                return 0f;
            }
            return ComputedStyle.Resolve(v, ref_, 0f);
        }

        /// <summary>
        /// Works out an image tile size from the layer's size value, the positioning area and the
        /// image's intrinsic size.
        /// </summary>
        private static float[] TileSize(RallaLix.Engine.Html.Engine.Css.CssValue size, RallaLix.Awt.Rectangle2D.Float area, float intrinsicW, float intrinsicH)
        {
            // A zero intrinsic height falls back to a 1:1 ratio.
            float ratio = intrinsicH > 0 ? intrinsicW / intrinsicH : 1f;
            if (size is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword)
            {
                string kw = ((RallaLix.Engine.Html.Engine.Css.CssValue.Keyword)size).Lower();
                // This keyword scales by the larger factor, so the tile covers the area on both
                // axes; the next keyword uses the smaller factor, so the tile fits inside.
                // Example: a 50 by 50 image in a 200 by 100 area scales by 4 to 200 by 200, or by
                // 2 to 100 by 100.
                if (JString.Equals(kw, baa.bgq.aJj()))
                {
                    float scale = JMath.Max(area.width / intrinsicW, area.height / intrinsicH);
                    return new float[] { intrinsicW * scale, intrinsicH * scale };
                }
                if (JString.Equals(kw, baa.bgq.aJK()))
                {
                    float scale = JMath.Min(area.width / intrinsicW, area.height / intrinsicH);
                    return new float[] { intrinsicW * scale, intrinsicH * scale };
                }
                // Any other keyword keeps the intrinsic size.
                return new float[] { intrinsicW, intrinsicH };
            }
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> parts = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.CssValue>(2);
            if (size is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)
            {
                parts.AddAll(((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)size).items);
            }
            else
            {
                if (size != null)
                {
                    parts.Add(size);
                }
            }
            if (parts.IsEmpty())
            {
                return new float[] { intrinsicW, intrinsicH };
            }
            RallaLix.Engine.Html.Engine.Css.CssValue w = parts.Get(0);
            RallaLix.Engine.Html.Engine.Css.CssValue h = parts.Size() > 1 ? parts.Get(1) : RallaLix.Engine.Html.Engine.Css.CssValue.AUTO;
            // -1 marks auto, and a length that resolves to a negative value is treated the same
            // way.
            float tw = w.IsAuto() ? -1f : ResolveLengthOrPercent(w, area.width);
            float th = h.IsAuto() ? -1f : ResolveLengthOrPercent(h, area.height);
            if (tw < 0f && th < 0f)
            {
                return new float[] { intrinsicW, intrinsicH };
            }
            // With one axis given, the other follows the image's aspect ratio: a 40 by 20 image
            // (ratio 2) with width 100 gets height 50.
            if (tw < 0f)
            {
                tw = th * ratio;
            }
            if (th < 0f)
            {
                th = ratio > 0f ? tw / ratio : intrinsicH;
            }
            return new float[] { tw, th };
        }

        /// <summary>
        /// Paints an inward shadow as stacked rings inside the border shape. Each step fills the
        /// clipped border area minus an inner shape that is shifted by dx, dy and shrunk by spread
        /// plus a share of blur.
        /// </summary>
        private static void PaintInsetShadow(RallaLix.Awt.Graphics2D g, RallaLix.Awt.Rectangle2D.Float border, Corners corners, RallaLix.Awt.Color color, float dx, float dy, float blur, float spread)
        {
            RallaLix.Awt.Shape clip;
            if (!corners.IsZero())
            {
                RallaLix.Awt.Shape rc = corners.Path(border);
                clip = rc;
            }
            else
            {
                RallaLix.Awt.Shape sr = border;
                clip = sr;
            }
            RallaLix.Awt.Shape oldClip = g.GetClip();
            g.Clip(clip);
            // Blur is approximated with 3 to 10 steps, about one per 2 units of blur: blur 8 gives
            // 4 steps and blur 2 gives 3. Without blur one step is used.
            int steps = blur > 0f ? JMath.Min(10, JMath.Max(3, JMath.Round(blur / 2f))) : 1;
            for (int i = steps; i >= 1; i--)
            {
                // Step i insets by spread + blur * i / steps, so the first, largest i leaves the
                // smallest hole and the widest ring. The translucent rings overlap and build up
                // toward the border.
                float spd = spread + blur * i / steps;
                float ox = border.x + dx + spd;
                float oy = border.y + dy + spd;
                float ow = border.width - 2f * spd;
                float oh = border.height - 2f * spd;
                // Each blurred ring gets half the color's alpha divided by the step count: alpha
                // 255 with 4 steps gives round(31.875) = 32. Without blur the full alpha is used.
                int alpha = JMath.Round(color.GetAlpha() * (blur > 0f ? 0.5f / steps : 1f));
                if (alpha > 0)
                {
                    RallaLix.Awt.Area shape = new RallaLix.Awt.Area(clip);
                    // When the inset leaves nothing inside, the ring is the whole border shape.
                    if (ow > 0f && oh > 0f)
                    {
                        RallaLix.Awt.Shape rshape;
                        if (!corners.IsZero())
                        {
                            RallaLix.Awt.Shape rc = corners.Path(ox, oy, ow, oh);
                            rshape = rc;
                        }
                        else
                        {
                            RallaLix.Awt.Shape sr = new RallaLix.Awt.Rectangle2D.Float(ox, oy, ow, oh);
                            rshape = sr;
                        }
                        RallaLix.Awt.Shape rot = rshape;
                        shape.Subtract(new RallaLix.Awt.Area(rot));
                    }
                    g.SetColor(new RallaLix.Awt.Color(color.GetRed(), color.GetGreen(), color.GetBlue(), JMath.Min(255, alpha)));
                    g.Fill(shape);
                }
            }
            g.SetClip(oldClip);
        }

        /// <summary>
        /// Maps a box-area keyword to the matching rectangle of the box; any keyword other than the
        /// two tested gives the border rectangle.
        /// </summary>
        public static RallaLix.Awt.Rectangle2D.Float AreaFor(RallaLix.Engine.Html.Engine.Layout.Box box, string keyword)
        {
            if (JString.Equals(keyword, baa.bgq.aJk()))
            {
                return box.ContentRect();
            }
            if (JString.Equals(keyword, baa.bgq.aJL()))
            {
                return box.PaddingRect();
            }
            return box.BorderRect();
        }

        /// <summary>
        /// Paints every box shadow listed in the style, walking the list from last to first so the
        /// first declared shadow ends up on top. All shadows share one set of corner radii computed
        /// for the border rectangle.
        /// </summary>
        public static void PaintShadows(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Layout.Box box)
        {
            RallaLix.Engine.Html.Engine.Css.ComputedStyle s = box.style;
            if (s == null)
            {
                return;
            }
            RallaLix.Engine.Html.Engine.Css.CssValue v = s.Get(baa.bgq.aHE());
            if (v == null || v.IsNone())
            {
                return;
            }
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> shadows = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.CssValue>(1);
            // Only a comma list splits into several shadows; a space-separated value is one shadow
            // made of several parts.
            if (v is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList && ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)v).separator == ',')
            {
                shadows.AddAll(((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)v).items);
            }
            else
            {
                shadows.Add(v);
            }
            RallaLix.Awt.Rectangle2D.Float border = box.BorderRect();
            Corners corners = Corners.Of(s, border.width, border.height);
            for (int i = shadows.Size() - 1; i >= 0; i--)
            {
                PaintShadow(g, shadows.Get(i), border, corners, s);
            }
        }

        /// <summary>
        /// Parses one shadow from its parts in any order. Color values or color names set the
        /// color, the keyword from qV marks it inset, and lengths or numbers are collected in order
        /// as x offset, y offset, blur and spread.
        /// </summary>
        private static void PaintShadow(RallaLix.Awt.Graphics2D g, RallaLix.Engine.Html.Engine.Css.CssValue shadow, RallaLix.Awt.Rectangle2D.Float border, Corners corners, RallaLix.Engine.Html.Engine.Css.ComputedStyle s)
        {
            RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> parts = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Css.CssValue>(4);
            if (shadow is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)
            {
                parts.AddAll(((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)shadow).items);
            }
            else
            {
                parts.Add(shadow);
            }
            RallaLix.Awt.Color color = null;
            bool inset = false;
            RallaLix.Java.Util.List<float?> lengths = new RallaLix.Java.Util.ArrayList<float?>(4);
            for (int i = 0; i < parts.Size(); i++)
            {
                RallaLix.Engine.Html.Engine.Css.CssValue part = parts.Get(i);
                if (part is RallaLix.Engine.Html.Engine.Css.CssValue.Color)
                {
                    color = ((RallaLix.Engine.Html.Engine.Css.CssValue.Color)part).Awt();
                }
                else
                {
                    if (part is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword)
                    {
                        string kw = ((RallaLix.Engine.Html.Engine.Css.CssValue.Keyword)part).Lower();
                        if (JString.Equals(kw, baa.bgq.qV()))
                        {
                            inset = true;
                        }
                        else
                        {
                            int? named = RallaLix.Engine.Html.Engine.Css.CssColors.ByName(kw);
                            if (named != null)
                            {
                                color = new RallaLix.Awt.Color((int)named, true);
                            }
                        }
                    }
                    else
                    {
                        if (part is RallaLix.Engine.Html.Engine.Css.CssValue.Length || part is RallaLix.Engine.Html.Engine.Css.CssValue.Num)
                        {
                            // Each length is resolved with reference 0 and default 0.
                            lengths.Add(JFloat.ValueOf(RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(part, 0f, 0f)));
                        }
                    }
                }
            }
            // Fewer than two lengths means there are no offsets, so nothing is drawn.
            if (lengths.Size() < 2)
            {
                return;
            }
            float dx = JNumber.FloatValue(lengths.Get(0));
            float dy = JNumber.FloatValue(lengths.Get(1));
            float blur = lengths.Size() > 2 ? JNumber.FloatValue(lengths.Get(2)) : 0f;
            float spread = lengths.Size() > 3 ? JNumber.FloatValue(lengths.Get(3)) : 0f;
            // Without a color in the shadow, the style color looked up with the value from qf is
            // used.
            if (color == null)
            {
                color = s.Color(baa.bgq.qf());
            }
            if (inset)
            {
                PaintInsetShadow(g, border, corners, color, dx, dy, blur, spread);
                return;
            }
            // Outer blur uses 3 to 12 steps, about one per 2 units of blur, each with 0.55 of the
            // alpha divided by the step count.
            int steps = blur > 0f ? JMath.Min(12, JMath.Max(3, JMath.Round(blur / 2f))) : 1;
            for (int i_1 = steps; i_1 >= 1; i_1--)
            {
                // Each step grows the offset shape by sp on every side. The largest step is drawn
                // first and the smaller ones stack over it, building density toward the box.
                // Example: blur 10 gives 5 steps growing by spread + 10, 8, 6, 4 and 2.
                float sp = spread + blur * i_1 / steps;
                int alpha = JMath.Round(color.GetAlpha() * (blur > 0f ? 0.55f / steps : 1f));
                if (alpha > 0)
                {
                    g.SetColor(new RallaLix.Awt.Color(color.GetRed(), color.GetGreen(), color.GetBlue(), JMath.Min(255, alpha)));
                    float ox = border.x + dx - sp;
                    float oy = border.y + dy - sp;
                    float ow = border.width + 2f * sp;
                    float oh = border.height + 2f * sp;
                    if (corners.IsZero())
                    {
                        g.Fill(new RallaLix.Awt.Rectangle2D.Float(ox, oy, ow, oh));
                    }
                    else
                    {
                        // Rounded shadows reuse the border's radii at every size.
                        RallaLix.Awt.Path2D.Float path = corners.Path(ox, oy, ow, oh);
                        g.Fill(path);
                    }
                }
            }
        }

        /// <summary>
        /// Draws SVG text into the given rectangle of g; used for image layers when a drawer is
        /// set.
        /// </summary>
        public interface SvgDrawer
        {
            void Draw(RallaLix.Awt.Graphics2D g, string svg, float x, float y, float w, float h);
        }

        /// <summary>
        /// Maps a layer's href to the key used with the ImageStore.
        /// </summary>
        public interface UriResolver
        {
            string Resolve(string href);
        }
    }
}

/*
 * Implements the Graphics2D drawing API over a SkiaSharp canvas that wraps the target
 * BufferedImage's bitmap, keeping AWT-style state (transform, device-space clip, colour and paint,
 * composite, stroke, font, hints) in fields. Each fill, stroke or text call picks one of three
 * routes. A direct route rasterizes a coverage mask and blends it into the bitmap bytes through
 * CompositeMask or FillPathDirect and BlendCoverage. A Skia route draws through DrawOnCanvas with
 * clip and matrix applied inside a Save/Restore pair. A slow route samples a PaintContext into a
 * temporary bitmap. The direct routes flush the canvas before touching bytes so Skia's queued work
 * lands first. Create copies the state onto a new canvas over the same image, and Dispose releases
 * the canvas, after which draw calls leave the image untouched.
 */
#pragma warning disable CS1591,CS0108,CS0162,CS0219,CS0414,CS1717,CS1720,CS1723,CS3021,CS8981,CA1416
using global::System;
using global::App.Rendering;
using global::System.Collections;
using global::Adapters;
using global::SkiaSharp;
namespace SkiaBridge
{
	/// <summary>
	/// The route choice depends on the bitmap's colour and alpha type, the composite rule, the
	/// antialias hints and whether the paint is a plain Color, so changing any of these can move a
	/// call between the direct, Skia and PaintContext routes.
	/// </summary>
	internal sealed class SkiaGraphics2D : global::RallaLix.Awt.Graphics2D
	{
		/// <summary>
		/// Intersects a mask placed at (maskX, maskY) with the bounds [left, right) × [top, bottom)
		/// and returns the trimmed mask with its new origin and size, or a null mask when nothing
		/// overlaps.
		/// </summary>
		private static (byte[], int, int, int, int) ClipMask(byte[] mask, int maskX, int maskY, int maskWidth, int maskHeight, int left, int top, int right, int bottom) {
			// Example: a 4×3 mask at (10,10) with bounds left 12, top 0, right 100, bottom 11
			// gives x0 12, y0 10, x1 14, y1 11, so a 2×1 result.
			var x0 = global::System.Math.Max(maskX, left); var y0 = global::System.Math.Max(maskY, top); var x1 = global::System.Math.Min(maskX + maskWidth, right); var y1 = global::System.Math.Min(maskY + maskHeight, bottom);
			// Touching or disjoint rectangles produce a null mask, which callers take as nothing
			// to draw.
			if (x1 <= x0 || y1 <= y0) {
				return (null, 0, 0, 0, 0);
			}
			// When the mask already lies inside the bounds the same array is returned without a
			// copy, so callers must not edit it in place.
			if (x0 == maskX && y0 == maskY && x1 == maskX + maskWidth && y1 == maskY + maskHeight) {
				return (mask, maskX, maskY, maskWidth, maskHeight);
			}
			var width = x1 - x0;
			var height = y1 - y0;
			var clipped = new byte[width * height];
			for (var row = 0; row < height; row++) {
				// Copies one row: it starts at the source row (y0 - maskY + row) and the column
				// offset x0 - maskX. In the example above it copies 2 bytes from offset 2 of row
				// 0.
				global::System.Array.Copy(mask, (y0 - maskY + row) * maskWidth + (x0 - maskX), clipped, row * width, width);
			}
			return (clipped, x0, y0, width, height);
		}
		/// <summary>
		/// Converts to 16.16 fixed point, truncating toward zero; 1.5 becomes 98304 and -0.25
		/// becomes -16384.
		/// </summary>
		internal static long ToFixed(double value) {
			return (long) (value * 65536d);
		}
		/// <summary>
		/// Lookup table indexed by alpha * 256 + value, filled once by CreateUnpremultiplyTable and
		/// read by Unpremultiply.
		/// </summary>
		private static readonly byte[] UnpremultiplyTable = CreateUnpremultiplyTable();
		/// <summary>
		/// The drawing target. The canvas draws into its bitmap, and the direct routes write that
		/// bitmap's pixel span themselves.
		/// </summary>
		private readonly RallaLix.Awt.BufferedImage image;
		private SKCanvas canvas;
		/// <summary>
		/// The clip in device space, already mapped through the transform that was current when it
		/// was set. Null means no clip. The instance owns the path and disposes it when it is
		/// replaced.
		/// </summary>
		private SKPath clipPath;
		/// <summary>
		/// The user-to-device transform, changed in place by Translate, Rotate, Scale, Shear and
		/// Transform. The getter and setter copy it, so callers never share this instance.
		/// </summary>
		private RallaLix.Awt.AffineTransform transform = new RallaLix.Awt.AffineTransform();
		/// <summary>
		/// The solid colour whose RGB and alpha the direct blend routes read; SetColor updates it
		/// together with paint.
		/// </summary>
		private RallaLix.Awt.Color color = RallaLix.Awt.Color.white;
		/// <summary>
		/// The current paint. Only when it is a Color do fills and strokes use the direct or Skia
		/// routes; any other paint goes through a PaintContext.
		/// </summary>
		private RallaLix.Awt.Paint paint = RallaLix.Awt.Color.white;
		private RallaLix.Awt.Color background = RallaLix.Awt.Color.black;
		private RallaLix.Awt.Stroke stroke = new RallaLix.Awt.BasicStroke();
		/// <summary>
		/// Null until GetFont creates a default 12-point font on first use.
		/// </summary>
		private RallaLix.Awt.Font font;
		private RallaLix.Awt.Composite composite = RallaLix.Awt.AlphaComposite.SrcOver;
		/// <summary>
		/// Starts as an empty hint map, so the antialias checks below see no hints and report false
		/// until hints are set.
		/// </summary>
		private RallaLix.Awt.RenderingHints hints = new RallaLix.Awt.RenderingHints((global::RallaLix.Java.Util.Map<object, object>)null);
		public SkiaGraphics2D(RallaLix.Awt.BufferedImage target)
		{
			image = target;
			// Every instance, including copies made by Create, gets its own canvas over the
			// image's shared bitmap.
			canvas = new SKCanvas(target.GetBitmap());
		}
		/// <summary>
		/// Copy constructor for Create. The transform, clip path and hint map are duplicated so
		/// later changes in either instance do not reach the other. Colour, paint, stroke, font and
		/// composite are shared by reference.
		/// </summary>
		private SkiaGraphics2D(SkiaGraphics2D other): this(other.image)
		{
			transform = new RallaLix.Awt.AffineTransform(other.transform);
			clipPath = (object)other.clipPath == null ? null : new SKPath(other.clipPath);
			color = other.color;
			paint = other.paint;
			background = other.background;
			stroke = other.stroke;
			font = other.font;
			composite = other.composite;
			hints = (global::RallaLix.Awt.RenderingHints)other.hints.Clone();
		}
		public override global::RallaLix.Awt.Graphics Create()
		{
			return new SkiaGraphics2D(this);
		}
		public override void Dispose()
		{
			// The null check makes a second Dispose a no-op. NotifyPixelsChanged runs after the
			// flush so Skia sees the final pixels.
			if ((object)canvas != null) {
				canvas.Flush();
				((SKNativeObject)canvas).Dispose();
				canvas = null;
				image.GetBitmap().NotifyPixelsChanged();
			}
		}
		private bool HasHint(global::RallaLix.Awt.RenderingHints.Key key, object value)
		{
			// Hints compare by object.Equals, so a missing key never matches any value.
			return object.Equals(hints.Get(key), value);
		}
		private bool IsAntialiasOn()
		{
			return HasHint(global::RallaLix.Awt.RenderingHints.KEY_ANTIALIASING, global::RallaLix.Awt.RenderingHints.VALUE_ANTIALIAS_ON);
		}
		private bool IsTextAntialiasOn()
		{
			// Text antialiasing is on when it is set ON explicitly, or when it is unset or DEFAULT
			// and general antialiasing is ON. An explicit OFF disables it whatever
			// KEY_ANTIALIASING says.
			return HasHint(global::RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, global::RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_ON) || (hints.Get(global::RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING) == null || HasHint(global::RallaLix.Awt.RenderingHints.KEY_TEXT_ANTIALIASING, global::RallaLix.Awt.RenderingHints.VALUE_TEXT_ANTIALIAS_DEFAULT)) && IsAntialiasOn();
		}
		private bool IsStrokePure()
		{
			// Only an explicit PURE value counts. Without it, Fill and Draw may snap shapes to the
			// pixel grid through NormalizeShape.
			return HasHint(global::RallaLix.Awt.RenderingHints.KEY_STROKE_CONTROL, global::RallaLix.Awt.RenderingHints.VALUE_STROKE_PURE);
		}
		public override void SetRenderingHint(global::RallaLix.Awt.RenderingHints.Key hintKey, object hintValue)
		{
			hints.Put(hintKey, hintValue);
		}
		public override object GetRenderingHint(global::RallaLix.Awt.RenderingHints.Key hintKey)
		{
			return hints.Get(hintKey);
		}
		public override void SetRenderingHints(global::RallaLix.Java.Util.Map<object, object> map)
		{
			// Replaces the whole hint set, unlike AddRenderingHints, which merges into the current
			// map.
			hints = new RallaLix.Awt.RenderingHints(map);
		}
		public override void AddRenderingHints(global::RallaLix.Java.Util.Map<object, object> map)
		{
			hints.PutAll(map);
		}
		public override global::RallaLix.Awt.RenderingHints GetRenderingHints()
		{
			// Returns a clone so callers cannot change this instance's hints through the result.
			return (RallaLix.Awt.RenderingHints)hints.Clone();
		}
		public override global::RallaLix.Awt.FontRenderContext GetFontRenderContext()
		{
			var deviceTransform = new RallaLix.Awt.AffineTransform(transform);
			// Keeps only the scale and shear parts of the transform and zeroes the translation,
			// since glyph metrics depend on the linear part only.
			deviceTransform.SetTransform(deviceTransform.GetScaleX(), deviceTransform.GetShearY(), deviceTransform.GetShearX(), deviceTransform.GetScaleY(), 0, 0);
			return new RallaLix.Awt.FontRenderContext(deviceTransform, IsTextAntialiasOn(), HasHint(RallaLix.Awt.RenderingHints.KEY_FRACTIONALMETRICS, RallaLix.Awt.RenderingHints.VALUE_FRACTIONALMETRICS_ON));
		}
		public override global::RallaLix.Awt.Color GetColor()
		{
			return color;
		}
		public override void SetColor(global::RallaLix.Awt.Color c)
		{
			// A null colour is ignored. Setting a colour also makes it the paint, so the
			// colour-only routes apply afterwards.
			if (c != null) {
				color = c;
				paint = c;
			}
		}
		public override global::RallaLix.Awt.Paint GetPaint()
		{
			return paint;
		}
		public override void SetPaint(global::RallaLix.Awt.Paint p)
		{
			// A Color goes through SetColor. Any other non-null paint replaces paint but leaves
			// color as it was, and null is ignored.
			var newColor = p as RallaLix.Awt.Color;
			if (newColor != null) {
				SetColor(newColor);
			}
			else if (p != null) {
				paint = p;
			}
		}
		public override void SetPaintMode()
		{
			// Restores plain SrcOver compositing at full alpha.
			composite = RallaLix.Awt.AlphaComposite.SrcOver;
		}
		public override void SetXORMode(global::RallaLix.Awt.Color c1)
		{
			// XOR painting is not supported on this canvas and always throws.
			throw new global::System.NotSupportedException(global::ja.Messages.Jh());
		}
		public override global::RallaLix.Awt.Composite GetComposite()
		{
			return composite;
		}
		public override void SetComposite(global::RallaLix.Awt.Composite comp)
		{
			// A null composite is rejected with an ArgumentException and the old composite stays
			// in place.
			composite = comp ?? throw new global::System.ArgumentException(global::ja.Messages.JI());
		}
		public override global::RallaLix.Awt.Color GetBackground()
		{
			return background;
		}
		public override void SetBackground(global::RallaLix.Awt.Color c)
		{
			// Stored as given. ClearRect uses it as the paint for the cleared area.
			background = c;
		}
		public override global::RallaLix.Awt.Stroke GetStroke()
		{
			return stroke;
		}
		public override void SetStroke(global::RallaLix.Awt.Stroke s)
		{
			// A null stroke is rejected with an ArgumentException and the old stroke stays in
			// place.
			stroke = s ?? throw new global::System.ArgumentException(global::ja.Messages.Ji());
		}
		public override global::RallaLix.Awt.Font GetFont()
		{
			// Creates and keeps a 12-point font with style 0 the first time it is asked for, so
			// later calls return the same object.
			return font ?? (font = new RallaLix.Awt.Font(global::ja.Messages.JJ(), 0, 12));
		}
		public override void SetFont(global::RallaLix.Awt.Font f)
		{
			// A null font is ignored.
			if (f != null) {
				font = f;
			}
		}
		public override global::RallaLix.Awt.FontMetrics GetFontMetrics(global::RallaLix.Awt.Font f)
		{
			// The metrics use the current transform and text hints through GetFontRenderContext,
			// not only the font passed in.
			return new global::App.Rendering.GlyphFontMetrics(f, GetFontRenderContext());
		}
		public override global::RallaLix.Awt.GraphicsConfiguration GetDeviceConfiguration()
		{
			// No device configuration is available for this image-backed context.
			return null;
		}
		public override global::RallaLix.Awt.AffineTransform GetTransform()
		{
			return new RallaLix.Awt.AffineTransform(transform);
		}
		public override void SetTransform(global::RallaLix.Awt.AffineTransform tx)
		{
			transform = new RallaLix.Awt.AffineTransform(tx);
		}
		public override void Transform(global::RallaLix.Awt.AffineTransform tx)
		{
			// Changes the transform in place. The stored clip is in device space, so later
			// transform changes do not move it.
			transform.Concatenate(tx);
		}
		public override void Translate(int x, int y)
		{
			transform.Translate(x, y);
		}
		public override void Translate(double tx, double ty)
		{
			transform.Translate(tx, ty);
		}
		public override void Rotate(double theta)
		{
			transform.Rotate(theta);
		}
		public override void Rotate(double theta, double x, double y)
		{
			transform.Rotate(theta, x, y);
		}
		public override void Scale(double sx, double sy)
		{
			transform.Scale(sx, sy);
		}
		public override void Shear(double shx, double shy)
		{
			transform.Shear(shx, shy);
		}
		/// <summary>
		/// Maps the device-space clip back to user space through the inverse of the current
		/// transform. Returns null when there is no clip or the transform cannot be inverted.
		/// </summary>
		public override global::RallaLix.Awt.Shape GetClip()
		{
			if ((object)clipPath == null) {
				return null;
			}
			RallaLix.Awt.AffineTransform inverse;
			try {
				inverse = transform.CreateInverse();
			}
			catch (global::RallaLix.Awt.NoninvertibleTransformException) {
				return null;
			}
			// Without shear, an axis-aligned device rectangle maps back to an axis-aligned
			// rectangle, so its bounds are returned as a rectangle instead of a general path.
			if (clipPath.IsRect && transform.GetShearX() == 0 && transform.GetShearY() == 0) {
				var clipBounds = clipPath.Bounds;
				return inverse.CreateTransformedShape(new RallaLix.Awt.Rectangle2D.Float(clipBounds.Left, clipBounds.Top, clipBounds.Width, clipBounds.Height)).GetBounds2D();
			}
			return global::Adapters.PathConverter.ToPath2D(clipPath).CreateTransformedShape(inverse);
		}
		public override global::RallaLix.Awt.Rectangle GetClipBounds()
		{
			// Null when there is no clip or GetClip cannot invert the transform.
			return GetClip()?.GetBounds();
		}
		public override void SetClip(global::RallaLix.Awt.Shape clip)
		{
			((SKNativeObject)clipPath)?.Dispose();
			// The old path is disposed before the new one is built. The shape is converted with
			// the current transform, so the clip stays fixed in device space from now on.
			clipPath = clip == null ? null : global::Adapters.PathConverter.ToSkPath(clip, transform);
		}
		public override void SetClip(int x, int y, int width, int height)
		{
			// An int rectangle in user space, converted like any other clip shape.
			SetClip((RallaLix.Awt.Shape)new RallaLix.Awt.Rectangle(x, y, width, height));
		}
		public override void Clip(global::RallaLix.Awt.Shape s)
		{
			// A null shape clears the clip instead of intersecting with it.
			if (s == null) {
				SetClip((RallaLix.Awt.Shape)null);
				return;
			}
			// The new shape is brought into device space with the current transform so it can be
			// combined with the stored clip.
			var newClip = global::Adapters.PathConverter.ToSkPath(s, transform);
			// With no current clip, the new shape becomes the clip as it is.
			if ((object)clipPath == null) {
				clipPath = newClip;
				return;
			}
			// intersection
			var intersection = clipPath.Op(newClip, SKPathOp.Intersect) ?? new SKPath();
			((SKNativeObject)clipPath).Dispose();
			((SKNativeObject)newClip).Dispose();
			// The intersection replaces the clip after both inputs are disposed. If the path
			// operation fails, the empty path takes over and clips out everything.
			clipPath = intersection;
		}
		public override void ClipRect(int x, int y, int width, int height)
		{
			// Intersects the current clip with an int rectangle given in user space.
			Clip(new RallaLix.Awt.Rectangle(x, y, width, height));
		}
		public override bool Hit(global::RallaLix.Awt.Rectangle rect, global::RallaLix.Awt.Shape s, bool onStroke)
		{
			// With onStroke set, the stroked outline is tested instead of the shape's interior.
			var testShape = onStroke ? stroke.CreateStrokedShape(s) : s;
			// The test happens in device space: the shape is transformed and rect is taken as
			// device pixels. The clip is not taken into account.
			return transform.CreateTransformedShape(testShape).Intersects(rect.x, rect.y, rect.width, rect.height);
		}
		/// <summary>
		/// Builds a fill paint that carries only the composite. The blend mode comes from the
		/// AlphaComposite rule and the alpha from its extra alpha, on a white colour. ApplyPaint
		/// later puts in the real colour. A composite that is not an AlphaComposite keeps SrcOver
		/// at full alpha.
		/// </summary>
		global::SkiaSharp.SKPaint CreatePaint(bool antialias)
		{
			var skPaint = new SKPaint {IsAntialias = antialias, Style = SKPaintStyle.Fill};
			var compositeAlpha = 1f;
			if (composite is RallaLix.Awt.AlphaComposite alphaComposite) {
				compositeAlpha = alphaComposite.GetAlpha();
				skPaint.BlendMode = alphaComposite.GetRule() switch {
					RallaLix.Awt.AlphaComposite.CLEAR => SKBlendMode.Clear,
					RallaLix.Awt.AlphaComposite.SRC => SKBlendMode.Src,
					RallaLix.Awt.AlphaComposite.DST => SKBlendMode.Dst,
					RallaLix.Awt.AlphaComposite.DST_OVER => SKBlendMode.DstOver,
					RallaLix.Awt.AlphaComposite.SRC_IN => SKBlendMode.SrcIn,
					RallaLix.Awt.AlphaComposite.DST_IN => SKBlendMode.DstIn,
					RallaLix.Awt.AlphaComposite.SRC_OUT => SKBlendMode.SrcOut,
					RallaLix.Awt.AlphaComposite.DST_OUT => SKBlendMode.DstOut,
					RallaLix.Awt.AlphaComposite.SRC_ATOP => SKBlendMode.SrcATop,
					RallaLix.Awt.AlphaComposite.DST_ATOP => SKBlendMode.DstATop,
					RallaLix.Awt.AlphaComposite.XOR => SKBlendMode.Xor,
					_ => SKBlendMode.SrcOver,
				};
			}
			// Rounds the composite alpha to 0–255. An extra alpha of 0.5 gives 128 on both
			// branches, one computed in float and the other in double.
			var alpha = antialias ? (int) (compositeAlpha * 255f + 0.5f) : (int) (compositeAlpha * 255d + 0.5);
			skPaint.Color = new SKColor(255, 255, 255, (byte) alpha);
			return skPaint;
		}
		static global::SkiaSharp.SKColor ToSkColor(global::RallaLix.Awt.Color awtColor)
		{
			// Each AWT component is cast straight to a byte, keeping straight (non-premultiplied)
			// alpha.
			return new SKColor((byte) awtColor.GetRed(), (byte) awtColor.GetGreen(), (byte) awtColor.GetBlue(), (byte) awtColor.GetAlpha());
		}
		/// <summary>
		/// Runs a draw callback with the clip and, unless useTransform is false, the current
		/// transform applied. Save and Restore in finally keep the clip and matrix from piling up
		/// across calls. After Dispose it returns without drawing.
		/// </summary>
		void DrawOnCanvas(global::System.Action<global::SkiaSharp.SKCanvas> draw, bool useTransform = true)
		{
			if ((object)canvas == null) {
				return;
			}
			canvas.Save();
			try {
				if ((object)clipPath != null) {
					// The clip is applied first, while the matrix is still the identity left by
					// the last Restore, so the device-space path is used as it is, without
					// antialiasing.
					canvas.ClipPath(clipPath, SKClipOperation.Intersect, false);
				}
				if (useTransform) {
					var matrix = global::Adapters.PathConverter.ToSkMatrix(transform);
					// SetMatrix replaces the canvas matrix instead of concatenating, so the
					// callback draws in user coordinates under exactly the current transform.
					canvas.SetMatrix(matrix);
				}
				draw(canvas);
			} finally {
				canvas.Restore();
			}
		}
		public override void Fill(global::RallaLix.Awt.Shape s)
		{
			// The shape is snapped to the pixel grid only when both the PURE stroke hint and
			// antialiasing are off.
			FillShape(s == null || IsStrokePure() || IsAntialiasOn() ? s : NormalizeShape(s), IsAntialiasOn(), false);
		}
		/// <summary>
		/// Fills a user-space shape by the first route that applies. A solid colour with
		/// antialiasing uses the direct coverage mask. Another solid-colour fill uses
		/// FillPathDirect when the result is translucent, and a Skia path otherwise. Any other
		/// paint is sampled through FillWithPaintContext. skipMaskPath lets text callers skip the
		/// first route.
		/// </summary>
		void FillShape(RallaLix.Awt.Shape shape, bool antialias, bool skipMaskPath = false)
		{
			var maskSource = new ShapeMaskSource {shape = shape, owner = this};
			// A null shape draws nothing.
			if (maskSource.shape == null) {
				return;
			}
			// The direct mask route needs a solid colour paint, antialiasing and a bitmap layout
			// that GetDirectAlpha accepts.
			if (paint is RallaLix.Awt.Color && antialias && !skipMaskPath) {
				if (GetDirectAlpha() is int alpha) {
					// A rectangle is rasterized as four transformed corners, which also covers
					// rotated rectangles. An empty rectangle draws nothing.
					if (maskSource.shape is RallaLix.Awt.Rectangle2D rect) {
						if (!rect.IsEmpty()) {
							var rectSource = new RectMaskSource {
								corners = TransformRect(rect.GetX(), rect.GetY(), rect.GetX() + rect.GetWidth(), rect.GetY() + rect.GetHeight())
							};
							CompositeMask(alpha, new PixelWriter(rectSource.GetMask));
						}
					} else {
						CompositeMask(alpha, new PixelWriter(maskSource.GetMask));
					}
					// Returning here also covers the empty-rectangle case, so such a fill never
					// falls through to the other routes.
					return;
				}
			}
			if (paint is RallaLix.Awt.Color) {
				// The path stays in user space, with a null transform, because the canvas matrix
				// or FillPathDirect applies the transform later.
				var state = new PathPaintState {path = global::Adapters.PathConverter.ToSkPath(maskSource.shape, (RallaLix.Awt.AffineTransform)null)};
				try {
					// A translucent result on an unpremultiplied BGRA bitmap is blended by hand.
					// Opaque fills and other bitmap layouts go through the Skia paint below.
					if (GetDirectFillAlpha(antialias) is int fillAlpha) {
						FillPathDirect(state.path, antialias, fillAlpha);
						return;
					}
					state.paint = CreatePaint(antialias);
					try {
						ApplyPaint(state.paint);
						DrawOnCanvas(state.DrawTo);
						return;
					} finally {
						((IDisposable)state.paint)?.Dispose();
					}
				} finally {
					((IDisposable)state.path)?.Dispose();
				}
			}
			// Slow path: per-pixel sampling via PaintContext fill.
			FillWithPaintContext(maskSource.shape, antialias);
		}
		// The alpha to use when composing directly into the bitmap, or
		// null if the general Skia paint path must be used instead.
		int? GetDirectFillAlpha(bool antialias)
		{
			// Applies only while the canvas is alive and the bitmap is unpremultiplied BGRA, which
			// is the layout BlendCoverage writes.
			var target = image.GetBitmap();
			if ((object)canvas == null || target.ColorType != SKColorType.Bgra8888 || target.AlphaType != SKAlphaType.Unpremul) {
				return null;
			}
			var compositeAlpha = 1f;
			if (composite is RallaLix.Awt.AlphaComposite alphaComposite) {
				// Any composite rule other than SrcOver needs Skia's blend modes, so it returns
				// null.
				if (alphaComposite.GetRule() != RallaLix.Awt.AlphaComposite.SRC_OVER) {
					return null;
				}
				compositeAlpha = alphaComposite.GetAlpha();
			}
			var colorAlpha = color.GetAlpha();
			// A fully opaque colour at full composite alpha returns null so the Skia route draws
			// it.
			if (colorAlpha == 255 && compositeAlpha >= 1f) {
				return null;
			}
			// Example with colour alpha 128 and composite alpha 0.5: the antialiased branch gives
			// (int)(64 + 0.5) = 64, and the other gives MulDiv255(128, 128) = 64.
			return antialias ? (int) (colorAlpha * compositeAlpha + 0.5f) : MulDiv255((int) (compositeAlpha * 255d + 0.5), colorAlpha);
		}
		int? GetDirectAlpha()
		{
			var target = image.GetBitmap();
			// Unlike GetDirectFillAlpha, this accepts any BGRA bitmap that is not premultiplied,
			// opaque ones included, and it does not refuse opaque colours, so full-alpha
			// antialiased fills also take the mask route.
			if ((object)canvas == null || target.ColorType != SKColorType.Bgra8888 || target.AlphaType == SKAlphaType.Premul) {
				return null;
			}
			var compositeAlpha = 1f;
			if (composite is RallaLix.Awt.AlphaComposite alphaComposite) {
				if (alphaComposite.GetRule() != RallaLix.Awt.AlphaComposite.SRC_OVER) {
					return null;
				}
				compositeAlpha = alphaComposite.GetAlpha();
			}
			// Colour alpha times composite alpha, rounded. For example 255 at 1.0 gives 255, and
			// 200 at 0.5 gives 100.
			return new int?((int) (color.GetAlpha() * compositeAlpha + 0.5f));
		}
		// Transforms the corners of a user-space rectangle (x0,y0 -> x1,y1) by the CTM
		// and returns the four corners in device space.
		double[] TransformRect(double x0, double y0, double x1, double y1)
		{
			// Corners run (x0,y0), (x1,y0), (x1,y1), (x0,y1), so consecutive pairs trace the
			// rectangle's outline, and they are transformed in place.
			var corners = new double[] {x0, y0, x1, y0, x1, y1, x0, y1};
			transform.Transform(corners, 0, corners, 0, 4);
			return corners;
		}
		// Device-space quads of a stroked line or rectangle: the outer outline and, for
		// rectangles wide enough, the inner quad of the hole.
		(double[] outer, double[] inner)? GetStrokeQuads(RallaLix.Awt.Shape shape, RallaLix.Awt.BasicStroke basicStroke)
		{
			// Dashed strokes are not quads, so null sends the caller to the general outliner.
			if (basicStroke.GetDashArray() != null) {
				return null;
			}
			// The stroke extends half the line width to each side of the geometry.
			var halfWidth = basicStroke.GetLineWidth() / 2d;
			if (shape is RallaLix.Awt.Line2D line && basicStroke.GetEndCap() != RallaLix.Awt.BasicStroke.CAP_ROUND) {
				// a straight line with butt or square caps is a quad, which stays exact only
				// when the transform is a rotation or reflection with uniform scale
				var scaleX = transform.GetScaleX();
				var shearY = transform.GetShearY();
				var shearX = transform.GetShearX();
				var scaleY = transform.GetScaleY();
				// True when the transform's linear part is a uniform scale with rotation, or with
				// a reflection. Only then does a perpendicular offset in user space stay
				// perpendicular in device space.
				var similarity = scaleX == scaleY && shearX == -shearY || scaleX == -scaleY && shearX == shearY;
				var dx = line.GetX2() - line.GetX1();
				var dy = line.GetY2() - line.GetY1();
				var length = global::System.Math.Sqrt(dx * dx + dy * dy);
				// A zero-length line has no direction to build a normal from, so it is left to the
				// general outliner.
				if (!similarity || length == 0) {
					return null;
				}
				var unitX = dx / length;
				var unitY = dy / length;
				// The unit direction turned 90 degrees and scaled to half the width. A horizontal
				// line from (0,0) to (10,0) with width 2 gives normal (0,1).
				var normalX = -unitY * halfWidth;
				var normalY = unitX * halfWidth;
				// square cap extends past the line ends
				var capExtent = basicStroke.GetEndCap() == RallaLix.Awt.BasicStroke.CAP_SQUARE ? halfWidth : 0;
				var startX = line.GetX1() - unitX * capExtent;
				var startY = line.GetY1() - unitY * capExtent;
				var endX = line.GetX2() + unitX * capExtent;
				var endY = line.GetY2() + unitY * capExtent;
				// corners in user space: start+n, end+n, end-n, start-n
				var corners = new double[] {startX + normalX, startY + normalY, endX + normalX, endY + normalY, endX - normalX, endY - normalY, startX - normalX, startY - normalY};
				transform.Transform(corners, 0, corners, 0, 4);
				return (corners, null);
			}
			// A miter limit of at least √2 keeps the 90-degree corners of a rectangle mitred
			// instead of bevelled, so the outline stays an exact rectangle. Negative sizes are
			// excluded.
			if (shape is RallaLix.Awt.Rectangle2D rect && basicStroke.GetLineJoin() == RallaLix.Awt.BasicStroke.JOIN_MITER && basicStroke.GetMiterLimit() >= global::System.Math.Sqrt(2d) && rect.GetWidth() >= 0d && rect.GetHeight() >= 0d) {
				var left = rect.GetX();
				var top = rect.GetY();
				var right = left + rect.GetWidth();
				var bottom = top + rect.GetHeight();
				var outer = TransformRect(left - halfWidth, top - halfWidth, right + halfWidth, bottom + halfWidth);
				// The hole exists only when both sides are wider than the full stroke width;
				// otherwise inner is null and the outline is solid.
				var inner = rect.GetWidth() > 2 * halfWidth && rect.GetHeight() > 2 * halfWidth ? TransformRect(left + halfWidth, top + halfWidth, right - halfWidth, bottom - halfWidth) : null;
				return (outer, inner);
			}
			return null;
		}
		// Rasterizes the device-space shape described by the mask generator, which receives
		// the clipped device bounds, and composites its AA coverage into the device bitmap.
		void CompositeMask(int alpha, PixelWriter writer)
		{
			// The first clip step limits the area to the bitmap itself.
			var target = image.GetBitmap();
			var bounds = new SKRectI(0, 0, target.Width, target.Height);
			bool rectangularClip = true;
			if ((object)clipPath != null) {
				// The clip's bounds are rounded outward with Floor before they shrink the area
				// handed to the mask writer.
				bounds.Intersect(SKRectI.Floor(clipPath.Bounds));
				// a rectangular clip is covered by the bounds, any other clip needs a per-pixel test
				rectangularClip = clipPath.IsRect;
			}
			// An empty area or zero alpha draws nothing, and the writer is not called.
			if (bounds.IsEmpty || alpha == 0) {
				return;
			}
			// The writer gets the clipped device bounds and returns a mask trimmed to them with
			// its origin and size.
			var (mask, maskX, maskY, maskWidth, maskHeight) = writer(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
			if (mask == null) {
				return;
			}
			if (!rectangularClip) {
				// A cached glyph mask can arrive as the original array through ClipMask, so it is
				// copied before pixels outside the clip are zeroed.
				mask = (byte[]) mask.Clone();
				for (var row = 0; row < maskHeight; row++) {
					for (var column = 0; column < maskWidth; column++) {
						// Each non-zero pixel is kept only if its centre lies inside the clip
						// path; this is a hard test with no partial coverage at the clip edge.
						if (mask[row * maskWidth + column] != 0 && !clipPath.Contains(maskX + column + 0.5f, maskY + row + 0.5f)) {
							mask[row * maskWidth + column] = 0;
						}
					}
				}
			}
			// Skia must finish queued drawing before the bytes are changed directly.
			canvas.Flush();
			BlendCoverage(mask, maskWidth, new SKRectI(maskX, maskY, maskX + maskWidth, maskY + maskHeight), alpha);
		}
		static int MulDiv255(int value, int factor)
		{
			// Rounded division of a product by 255: 255×255 gives 255, 128×128 gives 64 and 0
			// times anything gives 0.
			return (value * factor + 127) / 255;
		}
		static int Unpremultiply(int value, int alpha)
		{
			// Values at or above alpha saturate to 255, and smaller ones come from the table.
			// Callers only pass alphas from 1 to 254.
			return value < alpha ? UnpremultiplyTable[alpha * 256 + value] : 255;
		}
		static byte[] CreateUnpremultiplyTable()
		{
			var table = new byte[65536];
			for (var alpha = 1; alpha < 256; alpha++) {
				// scale is 255·2²⁴/alpha, rounded, so each entry below is round(value·255/alpha)
				// in integer arithmetic.
				var scale = ((255L << 24) + alpha / 2) / alpha;
				for (var value = 0; value < alpha; value++) {
					// Example with alpha 128 and value 64: scale is 33423360, and (2²³ +
					// 64·33423360) >> 24 = 128, which matches 127.5 rounded up. The row for alpha
					// 0 stays all zero.
					table[alpha * 256 + value] = (byte) (global::System.Math.Min(255L, (1L << 23) + value * scale >> 24));
				}
			}
			return table;
		}
		/// <summary>
		/// Rasterizes the transformed path into an 8-bit coverage mask with Skia, then blends it
		/// into the bitmap by hand with the given alpha.
		/// </summary>
		private void FillPathDirect(SKPath path, bool antialias, int alpha)
		{
			var target = image.GetBitmap();
			using (var devicePath = new SKPath(path)) {
				var matrix = global::Adapters.PathConverter.ToSkMatrix(transform);
				devicePath.Transform(matrix);
				// The bounds are rounded to whole pixels and grown by one pixel on each side so
				// that antialiased edge pixels fall inside the mask.
				var bounds = SKRectI.Ceiling(devicePath.Bounds);
				bounds.Inflate(1, 1);
				if ((object)clipPath != null) {
					// do not rasterize huge outlines that almost miss the pixmap
					bounds.Intersect(SKRectI.Ceiling(clipPath.Bounds));
				}
				// The mask never extends past the bitmap, so BlendCoverage stays inside the pixel
				// span.
				bounds.Intersect(new SKRectI(0, 0, target.Width, target.Height));
				// An empty area or zero alpha allocates nothing and draws nothing.
				if (bounds.IsEmpty || alpha == 0) {
					return;
				}
				var mask = new SKBitmap(new SKImageInfo(bounds.Width, bounds.Height, SKColorType.Alpha8, SKAlphaType.Premul));
				try {
					mask.Erase(SKColors.Transparent);
					using (var maskCanvas = new SKCanvas(mask)) {
						// Moves the mask origin to the bounds' top-left so device coordinates line
						// up. The device-space clip below then trims coverage for clips of any
						// shape.
						maskCanvas.Translate(-bounds.Left, -bounds.Top);
						if ((object)clipPath != null) {
							maskCanvas.ClipPath(clipPath, SKClipOperation.Intersect, false);
						}
						using (var maskPaint = new SKPaint {IsAntialias = antialias, Style = SKPaintStyle.Fill, Color = SKColors.White}) {
							maskCanvas.DrawPath(devicePath, maskPaint);
						}
					}
					// Skia's queued drawing on the main canvas has to land before BlendCoverage
					// reads and writes the bytes.
					canvas.Flush();
					global::System.ReadOnlySpan<byte> maskPixels = mask.GetPixelSpan();
					var coverage = new global::System.Byte[bounds.Width * bounds.Height];
					// strip any padding at the end of the rows
					for (var row = 0; row < bounds.Height; row++) {
						// Rows in the mask may be padded, so each row is copied into a tightly
						// packed buffer whose stride is bounds.Width.
						maskPixels.Slice(row * mask.RowBytes, bounds.Width).CopyTo(coverage.AsSpan(row * bounds.Width));
					}
					BlendCoverage(coverage, bounds.Width, bounds, alpha);
				} finally {
					((IDisposable)mask)?.Dispose();
				}
			}
		}
		/// <summary>
		/// Source-over blends color, scaled by per-pixel coverage and by alpha, into the
		/// unpremultiplied BGRA bitmap over rect. Coverage rows are stride bytes apart, and
		/// coverage index 0 is rect's top-left pixel.
		/// </summary>
		private void BlendCoverage(byte[] coverage, int stride, SKRectI rect, int alpha)
		{
			var target = image.GetBitmap();
			// On an opaque bitmap the destination alpha is taken as 255 and the stored alpha is
			// always written as 255.
			var opaque = target.AlphaType == SKAlphaType.Opaque;
			global::System.Span<byte> pixels = target.GetPixelSpan();
			var rowBytes = target.RowBytes;
			// source colour components
			var red = color.GetRed();
			var green = color.GetGreen();
			var blue = color.GetBlue();
			// the opaque BGRA pixel on little endian platforms (created once, tight loop below)
			var solidPixel = (global::System.UInt32) (blue | green << 8 | red << 16 | 255 << 24);
			for (var row = 0; row < rect.Height; row++) {
				// The 32-bit view of the row is built only when alpha is 255, the only case that
				// takes the run fill. It covers pixels 0 to rect.Right - 1 of that row.
				global::System.Span<global::System.UInt32> rowPixels = (alpha != 255) ? default : global::System.Runtime.InteropServices.MemoryMarshal.Cast<global::System.Byte, global::System.UInt32>(pixels.Slice((rect.Top + row) * rowBytes, rect.Right * 4));
				for (var column = 0; column < rect.Width; column++) {
					int cover = coverage[row * stride + column];
					if (cover == 0) {
						continue;
					}
					if (cover == 255 && alpha == 255) {
						// bulk fill of a contiguous run of fully covered pixels with a constant color
						var runEnd = column + 1;
						// Extends the run while the next pixels are also fully covered.
						for (; runEnd < rect.Width && coverage[row * stride + runEnd] == 255; runEnd++) {
						}
						rowPixels.Slice(rect.Left + column, runEnd - column).Fill(solidPixel);
						// + 1 for the loop incrementor
						column = runEnd - 1;
						continue;
					}
					// Coverage scales the alpha, so with cover 128 and alpha 255 the source alpha
					// is 128.
					var sourceAlpha = cover == 255 ? alpha : MulDiv255(cover, alpha);
					var offset = (rect.Top + row) * rowBytes + (rect.Left + column) * 4;
					var destinationAlpha = opaque ? 255 : (int) pixels[offset + 3];
					// The share of the destination that shows through. With destination alpha 255
					// and source alpha 128 this is 127, and the result alpha is 255.
					var remaining = MulDiv255(255 - sourceAlpha, destinationAlpha);
					var resultAlpha = sourceAlpha + remaining;
					// Both terms are premultiplied: the source colour times its effective alpha,
					// plus the stored straight destination colour times the share that remains.
					var resultRed = ((cover == 255) ? MulDiv255(sourceAlpha, red) : MulDiv255(cover, MulDiv255(alpha, red))) + MulDiv255(remaining, (int) pixels[offset + 2]);
					var resultGreen = ((cover == 255) ? MulDiv255(sourceAlpha, green) : MulDiv255(cover, MulDiv255(alpha, green))) + MulDiv255(remaining, (int) pixels[offset + 1]);
					var resultBlue = ((cover == 255) ? MulDiv255(sourceAlpha, blue) : MulDiv255(cover, MulDiv255(alpha, blue))) + MulDiv255(remaining, (int) pixels[offset]);
					// At alpha 255 premultiplied and straight values are equal, and at 0 every
					// channel is 0, so only partial alphas need converting back.
					if (resultAlpha > 0 && resultAlpha < 255) {
						// undo the premultiplication to store it in a non-premultiplied target
						resultRed = Unpremultiply(resultRed, resultAlpha);
						resultGreen = Unpremultiply(resultGreen, resultAlpha);
						resultBlue = Unpremultiply(resultBlue, resultAlpha);
					}
					// Rounding in the sums can pass 255 by a little, so each channel is clamped
					// before the byte store.
					pixels[offset] = (byte) global::System.Math.Min(255, resultBlue);
					pixels[offset + 1] = (byte) global::System.Math.Min(255, resultGreen);
					pixels[offset + 2] = (byte) global::System.Math.Min(255, resultRed);
					pixels[offset + 3] = (opaque ? (byte) 255 : (byte) resultAlpha);
				}
			}
			// Lets Skia know the bitmap bytes were changed outside its drawing calls.
			target.NotifyPixelsChanged();
		}
		void ApplyPaint(SKPaint skPaint)
		{
			// The alpha that CreatePaint put on the paint, which is the composite's extra alpha.
			var paintAlpha = skPaint.Color.Alpha;
			if (paint is RallaLix.Awt.Color awtColor) {
				var skColor = ToSkColor(awtColor);
				// Multiplies the colour's alpha by the composite alpha with rounding: 200 and 128
				// give 100.
				skPaint.Color = skColor.WithAlpha((byte) ((skColor.Alpha * paintAlpha + 127) / 255));
				// An opaque bitmap cannot store partial alpha, so with a Src blend any non-zero
				// alpha is raised to 255.
				if (skPaint.BlendMode == SKBlendMode.Src && image.GetBitmap().AlphaType == SKAlphaType.Opaque) {
					// an opaque target cannot keep partial alpha
					if (skPaint.Color.Alpha != 0) {
						skPaint.Color = skPaint.Color.WithAlpha(255);
					}
				}
			} else if (paint is RallaLix.Awt.GradientPaint gradient) {
				skPaint.Shader = SKShader.CreateLinearGradient(new SKPoint((float) gradient.GetPoint1().GetX(), (float) gradient.GetPoint1().GetY()), new SKPoint((float) gradient.GetPoint2().GetX(), (float) gradient.GetPoint2().GetY()), new [] { ToSkColor(gradient.GetColor1()), ToSkColor(gradient.GetColor2()) }, null, gradient.IsCyclic() ? SKShaderTileMode.Mirror : SKShaderTileMode.Clamp);
			}
		}
		/// <summary>
		/// Fallback for paints that are not a plain colour. It samples the paint over the shape's
		/// device bounds into a temporary bitmap, then draws that bitmap clipped to the shape.
		/// </summary>
		void FillWithPaintContext(RallaLix.Awt.Shape shape, bool antialias)
		{
			// Here clipPath holds the shape itself in device space, not the graphics clip.
			var state = new ClipBitmapState {
				antialias = antialias, clipPath = global::Adapters.PathConverter.ToSkPath(shape, transform)
			};
			try {
				// coordinates of a huge shape could overflow the bitmap allocation
				var shapeBounds = state.clipPath.Bounds;
				// Rounds the device bounds outward to whole pixels.
				var deviceBounds = new SKRectI((int) global::System.Math.Floor((double) shapeBounds.Left), (int) global::System.Math.Floor((double) shapeBounds.Top), (int) global::System.Math.Ceiling((double) shapeBounds.Right), (int) global::System.Math.Ceiling((double) shapeBounds.Bottom));
				// Limits the sampled area to the image, so an off-screen or huge shape does not
				// allocate a large raster.
				deviceBounds.Intersect(new SKRectI(0, 0, image.GetWidth(), image.GetHeight()));
				// A shape entirely off the image draws nothing.
				if (deviceBounds.IsEmpty) {
					return;
				}
				state.bounds = new RallaLix.Awt.Rectangle(deviceBounds.Left, deviceBounds.Top, deviceBounds.Width, deviceBounds.Height);
				// The context gets device bounds, user-space bounds, a copy of the transform and a
				// copy of the hints, so it cannot change this instance's state.
				var context = paint.CreateContext(RallaLix.Awt.ColorModel.GetRGBdefault(), state.bounds, shape.GetBounds2D(), new RallaLix.Awt.AffineTransform(transform), GetRenderingHints());
				try {
					var raster = context.GetRaster(state.bounds.x, state.bounds.y, state.bounds.width, state.bounds.height);
					var colorModel = context.GetColorModel();
					var width = state.bounds.width;
					var height = state.bounds.height;
					// Reads no more than the raster holds, in case it is smaller than the
					// requested area.
					var data = (int[]) raster.GetDataElements(0, 0, global::System.Math.Min(width, raster.GetWidth()), global::System.Math.Min(height, raster.GetHeight()), null);
					state.bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
					try {
						global::System.Span<byte> pixels = state.bitmap.GetPixelSpan();
						// dataWidth is the row stride of the data array, which can differ from the
						// bitmap width.
						var dataWidth = global::System.Math.Min(width, raster.GetWidth());
						// unpremultiplied BGRA from the colour space converted int pixel values
						for (var row = 0; row < global::System.Math.Min(height, raster.GetHeight()); row++) {
							for (var column = 0; column < dataWidth; column++) {
								// The colour model turns each raster element into a packed ARGB
								// int, and its bytes are stored in B, G, R, A order to match
								// Bgra8888.
								var argb = colorModel.GetRGB(data[row * dataWidth + column]);
								var offset = ((row * width + column) * 4);
								pixels[offset] = (byte) argb;
								pixels[offset + 1] = (byte) (argb >> 8);
								pixels[offset + 2] = (byte) (argb >> 16);
								pixels[offset + 3] = (byte) (argb >> 24);
							}
						}
						state.bitmap.NotifyPixelsChanged();
						// The paint carries the composite's blend mode and alpha, while the
						// colours come from the sampled bitmap.
						state.paint = CreatePaint(state.antialias);
						try {
							// No transform is applied because the bitmap is already in device
							// pixels. DrawTo clips to the shape, with antialiasing as requested,
							// inside the graphics clip set by DrawOnCanvas.
							DrawOnCanvas(state.DrawTo, false);
						} finally {
							((IDisposable)state.paint)?.Dispose();
						}
					} finally {
						((IDisposable)state.bitmap)?.Dispose();
					}
				} finally {
					context.Dispose();
				}
			} finally {
				((IDisposable)state.clipPath)?.Dispose();
			}
		}
		/// <summary>
		/// Strokes a shape. It uses a direct coverage mask when antialiasing with a solid colour on
		/// a suitable bitmap, Skia's own stroker for other solid-colour BasicStroke cases, and
		/// otherwise fills the stroke's outline.
		/// </summary>
		public override void Draw(global::RallaLix.Awt.Shape s)
		{
			// A null shape draws nothing.
			if (s == null) {
				return;
			}
			// Without the PURE hint the geometry is snapped before stroking.
			if (!IsStrokePure()) {
				s = NormalizeShape(s);
			}
			if (stroke is RallaLix.Awt.BasicStroke basicStroke && paint is RallaLix.Awt.Color && IsAntialiasOn()) {
				if (GetDirectAlpha() is int alpha) {
					var maskSource = new StrokeMaskSource();
					// Plain lines and rectangles under the PURE hint become one or two exact
					// quads. Other shapes are outlined into device space instead.
					if (IsStrokePure() && GetStrokeQuads(s, basicStroke) is {} quads) {
						maskSource.outline = quads;
						CompositeMask(alpha, new PixelWriter(maskSource.GetOutlineMask));
						return;
					}
					// The outline is produced in device space because the transform is passed in,
					// which is why GetShapeMask rasterizes it with no further transform.
					maskSource.shape = global::Adapters.StrokeOutliner.Outline(s, basicStroke, transform);
					CompositeMask(alpha, new PixelWriter(maskSource.GetShapeMask));
					return;
				}
			}
			if (stroke is RallaLix.Awt.BasicStroke pathStroke && paint is RallaLix.Awt.Color) {
				// The path stays in user space and the canvas matrix applies the transform, so the
				// stroke width scales with it.
				var state = new StrokePathState {path = global::Adapters.PathConverter.ToSkPath(s, (RallaLix.Awt.AffineTransform)null)};
				try {
					state.paint = pathStroke.CreatePaint();
					try {
						using (var basePaint = CreatePaint(IsAntialiasOn())) {
							// Width, caps and joins come from the stroke's paint. Antialiasing,
							// blend mode and composite alpha come from CreatePaint, and then
							// ApplyPaint puts in the colour.
							state.paint.IsAntialias = basePaint.IsAntialias;
							state.paint.BlendMode = basePaint.BlendMode;
							state.paint.Color = basePaint.Color;
							ApplyPaint(state.paint);
							DrawOnCanvas(state.DrawTo);
							return;
						}
					} finally {
						((IDisposable)state.paint)?.Dispose();
					}
				} finally {
					((IDisposable)state.path)?.Dispose();
				}
			}
			// A non-BasicStroke stroke or a non-colour paint fills the stroke's outline shape
			// through the normal fill routes.
			FillShape(stroke.CreateStrokedShape(s), IsAntialiasOn(), false);
		}
		/// <summary>
		/// Snaps a shape to the device pixel grid. It walks the path in device space, moves each
		/// segment's end point to a snapped position, shifts the control points to follow, and maps
		/// the result back through the inverse transform.
		/// </summary>
		private RallaLix.Awt.Shape NormalizeShape(RallaLix.Awt.Shape shape)
		{
			SnapState state;
			RallaLix.Awt.AffineTransform inverse;
			try {
				// A transform that cannot be inverted leaves the shape unchanged.
				inverse = transform.CreateInverse();
			} catch (global::RallaLix.Awt.NoninvertibleTransformException) {
				return shape;
			}
			// With antialiasing on, points snap to pixel centres; otherwise they snap to
			// quarter-pixel positions. See SnapCoordinate.
			state.Snap = IsAntialiasOn();
			var normalized = new RallaLix.Awt.Path2D.Double();
			var iterator = shape.GetPathIterator(transform);
			normalized.SetWindingRule(iterator.GetWindingRule());
			var coords = new global::System.Double[6];
			var lastDx = 0d;
			var lastDy = 0d;
			var moveDx = 0d;
			var moveDy = 0d;
			while (!iterator.IsDone()) {
				var segment = iterator.CurrentSegment(coords);
				if (segment == RallaLix.Awt.PathIterator.SEG_CLOSE) {
					// The closing segment returns to the subpath's start, so the next segment
					// starts from the shift that was applied to the move point.
					lastDx = moveDx;
					lastDy = moveDy;
				}
				else {
					// Index of the segment's end point: a cubic has 3 points, so index 4; a line
					// or move has 1, so index 0.
					var index = (global::RallaLix.Awt.PathSegments.PointCount(segment) - 1) * 2;
					var dx = SnapCoordinate(coords[index], ref state) - coords[index];
					var dy = SnapCoordinate(coords[index + 1], ref state) - coords[index + 1];
					coords[index] += dx;
					coords[index + 1] += dy;
					switch (segment) {
						case RallaLix.Awt.PathIterator.SEG_MOVETO: {
							moveDx = dx;
							moveDy = dy;
							break;
						}
						case RallaLix.Awt.PathIterator.SEG_QUADTO: {
							// A quadratic's control point moves by the average of the shifts of
							// its two end points.
							coords[0] += (lastDx + dx) / 2d;
							coords[1] += (lastDy + dy) / 2d;
							break;
						}
						case RallaLix.Awt.PathIterator.SEG_CUBICTO: {
							// A cubic's first control point follows the start point's shift and
							// the second follows the end point's shift, which keeps the tangent
							// directions.
							coords[0] += lastDx;
							coords[1] += lastDy;
							coords[2] += dx;
							coords[3] += dy;
							break;
						}
					}
					lastDx = dx;
					lastDy = dy;
				}
				switch (segment) {
					case RallaLix.Awt.PathIterator.SEG_MOVETO: {
						normalized.MoveTo(coords[0], coords[1]);
						break;
					}
					case RallaLix.Awt.PathIterator.SEG_LINETO: {
						normalized.LineTo(coords[0], coords[1]);
						break;
					}
					case RallaLix.Awt.PathIterator.SEG_QUADTO: {
						normalized.QuadTo(coords[0], coords[1], coords[2], coords[3]);
						break;
					}
					case RallaLix.Awt.PathIterator.SEG_CUBICTO: {
						normalized.CurveTo(coords[0], coords[1], coords[2], coords[3], coords[4], coords[5]);
						break;
					}
					case RallaLix.Awt.PathIterator.SEG_CLOSE: {
						normalized.ClosePath();
						break;
					}
				}
				iterator.Next();
			}
			// The snapped device path is mapped back to user space, so the shape is drawn under
			// the unchanged transform.
			return normalized.CreateTransformedShape(inverse);
		}
		/// <summary>
		/// With snapping on, 3.7 gives floor(3.7) + 0.5 = 3.5. Otherwise 3.7 gives floor(3.95) +
		/// 0.25 = 3.25, and 3.8 gives 4.25.
		/// </summary>
		private static double SnapCoordinate(double value, ref SnapState state)
		{
			if (!state.Snap) {
				return global::System.Math.Floor(value + 0.25) + 0.25;
			}
			return global::System.Math.Floor(value) + 0.5;
		}
		public override void DrawLine(int x1, int y1, int x2, int y2)
		{
			// Integer end points are passed on as a float line, so stroke and snapping rules apply
			// as for any shape.
			Draw(new RallaLix.Awt.Line2D.Float((float) x1, (float) y1, (float) x2, (float) y2));
		}
		public override void FillRect(int x, int y, int width, int height)
		{
			// Fills through Fill, so the hints, clip and transform all apply.
			Fill(new RallaLix.Awt.Rectangle(x, y, width, height));
		}
		public override void DrawRect(int x, int y, int width, int height)
		{
			// A negative width or height draws nothing.
			if (width >= 0 && height >= 0) {
				Draw(new RallaLix.Awt.Rectangle(x, y, width, height));
			}
		}
		public override void ClearRect(int x, int y, int width, int height)
		{
			// Fills the rectangle with the background using the Src rule, which replaces pixels
			// instead of blending, then restores the caller's composite and paint.
			var savedComposite = composite;
			var savedPaint = paint;
			composite = RallaLix.Awt.AlphaComposite.Src;
			paint = background;
			Fill(new RallaLix.Awt.Rectangle(x, y, width, height));
			composite = savedComposite;
			paint = savedPaint;
		}
		public override void DrawRoundRect(int x, int y, int width, int height, int arcWidth, int arcHeight)
		{
			// The arc sizes are passed through as the rounded rectangle's corner width and height.
			Draw(new RallaLix.Awt.RoundRectangle2D.Float((float) x, (float) y, (float) width, (float) height, (float) arcWidth, (float) arcHeight));
		}
		public override void FillRoundRect(int x, int y, int width, int height, int arcWidth, int arcHeight)
		{
			Fill(new RallaLix.Awt.RoundRectangle2D.Float((float) x, (float) y, (float) width, (float) height, (float) arcWidth, (float) arcHeight));
		}
		public override void DrawOval(int x, int y, int width, int height)
		{
			Draw(new RallaLix.Awt.Ellipse2D.Float((float) x, (float) y, (float) width, (float) height));
		}
		public override void FillOval(int x, int y, int width, int height)
		{
			Fill(new RallaLix.Awt.Ellipse2D.Float((float) x, (float) y, (float) width, (float) height));
		}
		public override void DrawArc(int x, int y, int width, int height, int startAngle, int arcAngle)
		{
			// Open arcs are stroked along the curve only.
			Draw(new RallaLix.Awt.Arc2D.Double((double) x, (double) y, (double) width, (double) height, (double) startAngle, (double) arcAngle, RallaLix.Awt.Arc2D.OPEN));
		}
		public override void FillArc(int x, int y, int width, int height, int startAngle, int arcAngle)
		{
			// Filled arcs use the pie form, which closes through the ellipse's centre.
			Fill(new RallaLix.Awt.Arc2D.Double((double) x, (double) y, (double) width, (double) height, (double) startAngle, (double) arcAngle, RallaLix.Awt.Arc2D.PIE));
		}
		/// <summary>
		/// Builds a path from the first count points with even-odd winding. A count of 0 or less
		/// gives an empty path, and close decides whether the last point joins back to the first.
		/// </summary>
		static RallaLix.Awt.Path2D.Float CreatePolygon(int[] xPoints, int[] yPoints, int count, bool close)
		{
			var polygon = new RallaLix.Awt.Path2D.Float(RallaLix.Awt.Path2D.WIND_EVEN_ODD);
			if (count > 0) {
				polygon.MoveTo(xPoints[0], yPoints[0]);
				for (var index = 1; index < count; index++) {
					polygon.LineTo(xPoints[index], yPoints[index]);
				}
				if (close) {
					polygon.ClosePath();
				}
			}
			return polygon;
		}
		public override void DrawPolyline(int[] xPoints, int[] yPoints, int nPoints)
		{
			// Left open, so no segment joins the last point to the first.
			Draw(CreatePolygon(xPoints, yPoints, nPoints, false));
		}
		public override void DrawPolygon(int[] xPoints, int[] yPoints, int nPoints)
		{
			Draw(CreatePolygon(xPoints, yPoints, nPoints, true));
		}
		public override void FillPolygon(int[] xPoints, int[] yPoints, int nPoints)
		{
			Fill(CreatePolygon(xPoints, yPoints, nPoints, true));
		}
		/// <summary>
		/// Copies the image region at (x, y) and draws it offset by (dx, dy). The drawing goes
		/// through the current transform and clip like any other drawing.
		/// </summary>
		public override void CopyArea(int x, int y, int width, int height, int dx, int dy)
		{
			var state = new CopyAreaState();
			state.sourceX = x;
			state.deltaX = dx;
			state.sourceY = y;
			state.deltaY = dy;
			state.image = image.GetSubimage(state.sourceX, state.sourceY, width, height);
			DrawOnCanvas(state.DrawCopy);
		}
		public override void DrawString(string str, int x, int y)
		{
			DrawString(str, (float) x, (float) y);
		}
		/// <summary>
		/// Null or empty text draws nothing. The glyphs are laid out with the current font and
		/// render context, then drawn by DrawGlyphVector.
		/// </summary>
		public override void DrawString(string str, float x, float y)
		{
			if (string.IsNullOrEmpty(str)) {
				return;
			}
			var currentFont = GetFont();
			var context = GetFontRenderContext();
			global::RallaLix.Awt.GlyphVector glyphs;
			// Layout attributes or combining marks need full layout; the direction comes from the
			// text's own characters.
			if (currentFont.HasLayoutAttributes() || global::Adapters.TextShaper.HasCombiningMarks(str)) {
				var chars = str.ToCharArray();
				glyphs = currentFont.LayoutGlyphVector(context, chars, 0, chars.Length, global::Adapters.TextShaper.IsRightToLeftText(str) ? RallaLix.Awt.Font.LAYOUT_RIGHT_TO_LEFT : RallaLix.Awt.Font.LAYOUT_LEFT_TO_RIGHT);
			}
			else {
				glyphs = currentFont.CreateGlyphVector(context, str);
			}
			DrawGlyphVector(glyphs, x, y);
		}
		public override void DrawString(global::RallaLix.Java.Text.AttributedCharacterIterator iterator, int x, int y)
		{
			// Attributed text is not supported and always throws.
			throw new global::System.NotSupportedException(global::ja.Messages.Jj());
		}
		public override void DrawString(global::RallaLix.Java.Text.AttributedCharacterIterator iterator, float x, float y)
		{
			// Attributed text is not supported and always throws.
			throw new global::System.NotSupportedException(global::ja.Messages.Jj());
		}
		public override void DrawGlyphVector(RallaLix.Awt.GlyphVector g, float x, float y)
		{
			// Approximate the perceived font size from the area scale of the transform.
			var deviceSize = g.GetFont().GetSize2D() * global::System.Math.Sqrt(global::System.Math.Abs(transform.GetDeterminant()));
			RallaLix.Awt.AffineTransform inverse = null;
			// the inverse CTM is needed only for the small text fast path; a failure to invert it means
			// that the transformed glyphs will be drawn normally, like the other primitives
			if (deviceSize <= 100d) {
				try {
					inverse = transform.CreateInverse();
				}
				catch (global::System.Exception) {
					inverse = null;
				}
			}
			if (inverse == null) {
				// Reached for large text, with skipMaskPath false, or for small text under a
				// transform that cannot be inverted, with skipMaskPath true.
				FillShape(g.GetOutline(x, y), IsTextAntialiasOn(), (deviceSize <= 100d));
				return;
			}
			GlyphCacheKey cacheKey = null;
			// The glyph cache is used only with text antialiasing, a solid colour and a bitmap
			// that GetDirectAlpha accepts.
			if (IsTextAntialiasOn() && paint is RallaLix.Awt.Color) {
				if (GetDirectAlpha() is int glyphAlpha) {
					cacheKey = CreateGlyphCacheKey(g.GetFont(), glyphAlpha);
				}
			}
			var outlines = new RallaLix.Awt.GeneralPath();
			for (var index = 0; index < g.GetNumGlyphs(); index++) {
				var position = g.GetGlyphPosition(index);
				var glyphX = x + position.GetX();
				var glyphY = y + position.GetY();
				// snap to the pixel grid, so that glyph outlines are displayed at the same pixel as the
				// hinted bitmaps, instead of being offset by a fraction of a pixel
				var devicePoint = transform.Transform((RallaLix.Awt.Point2D) new RallaLix.Awt.Point2D.Double(glyphX, glyphY), (RallaLix.Awt.Point2D) null);
				// Each glyph origin is rounded to the nearest whole device pixel; 10.5 becomes 11
				// and 10.4 becomes 10.
				var deviceX = (int) global::System.Math.Floor(devicePoint.GetX() + 0.5);
				var deviceY = (int) global::System.Math.Floor(devicePoint.GetY() + 0.5);
				var glyphCode = g.GetGlyphCode(index);
				// Glyphs drawn from the cache are skipped below. Glyph code 0xFFFF, or a cache
				// miss, falls back to the outline.
				if (cacheKey != null && glyphCode != 0xFFFF && DrawCachedGlyph(cacheKey, glyphCode, deviceX, deviceY)) {
					continue;
				}
				// draw the glyph with the original outline transform, but at the snapped position,
				// to preserve the exact outline shape
				var snapped = inverse.Transform((RallaLix.Awt.Point2D) new RallaLix.Awt.Point2D.Double(deviceX, deviceY), (RallaLix.Awt.Point2D) null);
				outlines.Append(g.GetGlyphOutline(index, x + (float) (snapped.GetX() - glyphX), y + (float) (snapped.GetY() - glyphY)), false);
			}
			// All glyphs that were not cached are filled in one call. skipMaskPath sends them to
			// the Skia or PaintContext routes.
			FillShape(outlines, IsTextAntialiasOn(), true);
		}
		/// <summary>
		/// Builds the key for cached glyph masks, or returns null when the font has no native
		/// tables, or has no CFF data while fractional metrics are off.
		/// </summary>
		GlyphCacheKey CreateGlyphCacheKey(RallaLix.Awt.Font glyphFont, int glyphColor)
		{
			var typeface = glyphFont.nativeFont?.Tables();
			var noFractionalMetrics = !HasHint(RallaLix.Awt.RenderingHints.KEY_FRACTIONALMETRICS, RallaLix.Awt.RenderingHints.VALUE_FRACTIONALMETRICS_ON);
			if (typeface == null || noFractionalMetrics && !typeface.HasCffData()) {
				return null;
			}
			var scaleX = transform.GetScaleX();
			var shearY = transform.GetShearY();
			var shearX = transform.GetShearX();
			var scaleY = transform.GetScaleY();
			// The length of the transform's y column, which scales the font size. A transform that
			// flattens it to zero cannot be cached.
			var axisLength = global::System.Math.Sqrt(shearX * shearX + scaleY * scaleY);
			if (axisLength == 0) {
				return null;
			}
			// The device font size in 64ths of a pixel: 12 points with scaleY 2 gives 1536.
			var size = (long) (glyphFont.GetSize2D() * axisLength * 64d);
			// The matrix is divided by the axis length and stored as 16.16 fixed point with both
			// shear terms negated. The synthetic bold and italic flags fill the key's next two
			// fields, and the direct alpha goes in the last one.
			return new GlyphCacheKey(typeface, size, ToFixed(scaleX / axisLength), ToFixed(-shearX / axisLength), ToFixed(-shearY / axisLength), ToFixed(scaleY / axisLength), glyphFont.IsSyntheticBold(), glyphFont.IsSyntheticItalic(), noFractionalMetrics, glyphColor);
		}
		/// <summary>
		/// Draws one glyph from the cached mask at device position (x, y). Returns false only when
		/// no mask exists and the typeface has no glyph for the code, so the caller draws the
		/// outline instead.
		/// </summary>
		bool DrawCachedGlyph(GlyphCacheKey key, int glyph, int x, int y)
		{
			var source = new GlyphMaskSource();
			source.maskData = global::Adapters.GlyphMaskRasterizer.RasterizeCached(key.Typeface(), glyph, key.Size(), key.ScaleX(), key.ShearX(), key.ShearY(), key.ScaleY(), key.UseHinting(), key.UseSubpixel(), key.UseFractionalMetrics(), x, y, out source.originX, out source.originY, out source.maskWidth, out source.maskHeight);
			if (source.maskData == null) {
				// With no mask but an existing glyph, nothing needs drawing and the glyph counts
				// as handled.
				return key.Typeface().GetGlyph(glyph, key.Size()) != null;
			}
			// The stored alpha is blended with the current colour's RGB, so the key does not need
			// to hold the RGB values.
			CompositeMask(key.GlyphColor(), new PixelWriter(source.GetClipRegion));
			return true;
		}
		SKSamplingOptions GetSamplingOptions()
		{
			// Bicubic maps to a Mitchell cubic filter and bilinear to linear filtering without
			// mipmaps; any other value, or none, gives nearest neighbour.
			var interpolation = hints.Get(RallaLix.Awt.RenderingHints.KEY_INTERPOLATION);
			if (object.Equals(interpolation, RallaLix.Awt.RenderingHints.VALUE_INTERPOLATION_BICUBIC)) {
				return new SKSamplingOptions(SKCubicResampler.Mitchell);
			}
			if (object.Equals(interpolation, RallaLix.Awt.RenderingHints.VALUE_INTERPOLATION_BILINEAR)) {
				return new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None);
			}
			return new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
		}
		void DrawBufferedImage(RallaLix.Awt.BufferedImage bufferedImage, SKRect sourceRect, SKRect targetRect, RallaLix.Awt.Color fillColor)
		{
			// The field names are swapped relative to the parameters, but DrawTo passes them in
			// Skia's source-then-destination order, so sourceRect is still read from the image and
			// targetRect is still drawn to.
			var state = new ImageDrawState {destination = sourceRect, source = targetRect};
			if (bufferedImage == null) {
				return;
			}
			// A background colour first fills the target area under the current transform and
			// clip, with the paint and colour swapped in and put back afterwards.
			if (fillColor != null) {
				var savedPaint = paint;
				var savedColor = color;
				paint = fillColor;
				color = fillColor;
				Fill(new RallaLix.Awt.Rectangle2D.Float(state.source.Left, state.source.Top, state.source.Width, state.source.Height));
				paint = savedPaint;
				color = savedColor;
			}
			// Without antialiasing, the paint carries only the composite's blend mode and alpha
			// for the image.
			state.paint = CreatePaint(false);
			try {
				state.image = SKImage.FromBitmap(bufferedImage.GetBitmap());
				try {
					state.sampling = GetSamplingOptions();
					// Drawn under the current transform and clip, with sampling chosen by the
					// interpolation hint.
					DrawOnCanvas(state.DrawTo);
				} finally {
					((IDisposable)state.image)?.Dispose();
				}
			} finally {
				((IDisposable)state.paint)?.Dispose();
			}
		}
		static global::RallaLix.Awt.BufferedImage AsBufferedImage(global::RallaLix.Awt.Image img)
		{
			// Only BufferedImage sources can be drawn; other images give null and the callers
			// below skip them.
			return img as RallaLix.Awt.BufferedImage;
		}
		public override bool DrawImage(global::RallaLix.Awt.Image img, int x, int y, global::RallaLix.Awt.ImageObserver observer)
		{
			if (AsBufferedImage(img) is {} buffered) {
				// Draws the whole image at its natural size with its top-left corner at (x, y).
				DrawBufferedImage(buffered, new SKRect(0, 0, buffered.GetWidth(), buffered.GetHeight()), new SKRect(x, y, x + buffered.GetWidth(), y + buffered.GetHeight()), null);
			}
			// Reports the image as fully drawn in every case, even when it was skipped.
			return true;
		}
		public override bool DrawImage(global::RallaLix.Awt.Image img, int x, int y, int width, int height, global::RallaLix.Awt.ImageObserver observer)
		{
			if (AsBufferedImage(img) is {} buffered) {
				// Stretches the whole image to the given width and height.
				DrawBufferedImage(buffered, new SKRect(0, 0, buffered.GetWidth(), buffered.GetHeight()), new SKRect(x, y, x + width, y + height), null);
			}
			return true;
		}
		public override bool DrawImage(global::RallaLix.Awt.Image img, int x, int y, global::RallaLix.Awt.Color bgcolor, global::RallaLix.Awt.ImageObserver observer)
		{
			if (AsBufferedImage(img) is {} buffered) {
				// Same as the natural-size overload, with the background colour filled first.
				DrawBufferedImage(buffered, new SKRect(0, 0, buffered.GetWidth(), buffered.GetHeight()), new SKRect(x, y, x + buffered.GetWidth(), y + buffered.GetHeight()), bgcolor);
			}
			return true;
		}
		public override bool DrawImage(global::RallaLix.Awt.Image img, int x, int y, int width, int height, global::RallaLix.Awt.Color bgcolor, global::RallaLix.Awt.ImageObserver observer)
		{
			if (AsBufferedImage(img) is {} buffered) {
				// Stretches the whole image to the given size after filling the background colour.
				DrawBufferedImage(buffered, new SKRect(0, 0, buffered.GetWidth(), buffered.GetHeight()), new SKRect(x, y, x + width, y + height), bgcolor);
			}
			return true;
		}
		public override bool DrawImage(global::RallaLix.Awt.Image img, int dx1, int dy1, int dx2, int dy2, int sx1, int sy1, int sx2, int sy2, global::RallaLix.Awt.ImageObserver observer)
		{
			// Same as the overload below with no background colour.
			return DrawImage(img, dx1, dy1, dx2, dy2, sx1, sy1, sx2, sy2, (RallaLix.Awt.Color) null, observer);
		}
		public override bool DrawImage(global::RallaLix.Awt.Image img, int dx1, int dy1, int dx2, int dy2, int sx1, int sy1, int sx2, int sy2, global::RallaLix.Awt.Color bgcolor, global::RallaLix.Awt.ImageObserver observer)
		{
			if (AsBufferedImage(img) is {} buffered) {
				// Corner pairs become Skia rectangles for source and destination, so the image
				// region (sx1, sy1)–(sx2, sy2) is drawn into (dx1, dy1)–(dx2, dy2).
				DrawBufferedImage(buffered, new SKRect(sx1, sy1, sx2, sy2), new SKRect(dx1, dy1, dx2, dy2), bgcolor);
			}
			return true;
		}
		public override bool DrawImage(global::RallaLix.Awt.Image img, global::RallaLix.Awt.AffineTransform xform, global::RallaLix.Awt.ImageObserver obs)
		{
			if (AsBufferedImage(img) is not {} buffered) {
				return true;
			}
			// The transform is swapped for a copy combined with xform and restored in finally, so
			// even a failed draw leaves the caller's transform unchanged.
			var savedTransform = transform;
			transform = new RallaLix.Awt.AffineTransform(transform);
			if (xform != null) {
				transform.Concatenate(xform);
			}
			try {
				// Draws the image at the origin at natural size; placement comes entirely from the
				// combined transform.
				DrawBufferedImage(buffered, new SKRect(0, 0, buffered.GetWidth(), buffered.GetHeight()), new SKRect(0, 0, buffered.GetWidth(), buffered.GetHeight()), null);
			} finally {
				transform = savedTransform;
			}
			return true;
		}
		public override void DrawImage(global::RallaLix.Awt.BufferedImage img, global::RallaLix.Awt.BufferedImageOp op, int x, int y)
		{
			// Without an op the image is drawn as it is. Otherwise the filter creates a new
			// destination, since null is passed.
			var filtered = op == null ? img : op.Filter(img, null);
			DrawImage((RallaLix.Awt.Image) filtered, x, y, (RallaLix.Awt.ImageObserver) null);
		}
		public override void DrawRenderedImage(global::RallaLix.Awt.RenderedImage img, global::RallaLix.Awt.AffineTransform xform)
		{
			// Images that are not BufferedImage are ignored.
			if (img is RallaLix.Awt.BufferedImage buffered) {
				DrawImage((RallaLix.Awt.Image) buffered, xform, (RallaLix.Awt.ImageObserver) null);
			}
		}
		public override void DrawRenderableImage(global::RallaLix.Awt.RenderableImage img, global::RallaLix.Awt.AffineTransform xform)
		{
			// Renderable images are not supported and always throw.
			throw new global::System.NotSupportedException(global::ja.Messages.JK());
		}
		/// <summary>
		/// Receives the clipped device bounds and returns a coverage mask with its x, y, width and
		/// height. A null mask means nothing to draw.
		/// </summary>
		private delegate (byte[], int, int, int, int) PixelWriter(int left, int top, int right, int bottom);
		/// <summary>
		/// Value-equality key for cached glyph masks. Equals and GetHashCode use all ten fields and
		/// the exact runtime type, so two keys built from the same font and transform compare
		/// equal.
		/// </summary>
		private sealed class GlyphCacheKey : global::System.IEquatable<GlyphCacheKey> {
			private global::Adapters.CffFont typeface;
			private long size;
			private long scaleX;
			private long shearX;
			private long shearY;
			private long scaleY;
			private bool useHinting;
			private bool useSubpixel;
			private bool useFractionalMetrics;
			private int glyphColor;
			public GlyphCacheKey(global::Adapters.CffFont typeface, long size, long scaleX, long shearX, long shearY, long scaleY, bool useHinting, bool useSubpixel, bool useFractionalMetrics, int glyphColor) {
				this.typeface = typeface;
				this.size = size;
				this.scaleX = scaleX;
				this.shearX = shearX;
				this.shearY = shearY;
				this.scaleY = scaleY;
				this.useHinting = useHinting;
				this.useSubpixel = useSubpixel;
				this.useFractionalMetrics = useFractionalMetrics;
				this.glyphColor = glyphColor;
			}
			/// <summary>
			/// Part of equality, so only keys of exactly this type can be equal.
			/// </summary>
			private global::System.Type EqualityContract => typeof(GlyphCacheKey);
			public global::Adapters.CffFont Typeface() {
				return typeface;
			}
			public void SetTypeface(global::Adapters.CffFont value) {
				typeface = value;
			}
			public long Size() {
				return size;
			}
			public void SetSize(long value) {
				size = value;
			}
			public long ScaleX() {
				return scaleX;
			}
			public void SetScaleX(long value) {
				scaleX = value;
			}
			public long ShearX() {
				return shearX;
			}
			public void SetShearX(long value) {
				shearX = value;
			}
			public long ShearY() {
				return shearY;
			}
			public void SetShearY(long value) {
				shearY = value;
			}
			public long ScaleY() {
				return scaleY;
			}
			public void SetScaleY(long value) {
				scaleY = value;
			}
			public bool UseHinting() {
				return useHinting;
			}
			public void SetUseHinting(bool value) {
				useHinting = value;
			}
			public bool UseSubpixel() {
				return useSubpixel;
			}
			public void SetUseSubpixel(bool value) {
				useSubpixel = value;
			}
			public bool UseFractionalMetrics() {
				return useFractionalMetrics;
			}
			public void SetUseFractionalMetrics(bool value) {
				useFractionalMetrics = value;
			}
			public int GlyphColor() {
				return glyphColor;
			}
			public void SetGlyphColor(int value) {
				glyphColor = value;
			}
			/// <summary>
			/// Produces the key's type text followed by the field list from PrintMembers, inside
			/// braces.
			/// </summary>
			public override string ToString() {
				var builder = new global::System.Text.StringBuilder();
				builder.Append(global::ja.Messages.Jo());
				builder.Append(global::ja.Messages.JP());
				builder.Append((PrintMembers(builder) ? " " : ""));
				builder.Append("}");
				return builder.ToString();
			}
			bool PrintMembers(global::System.Text.StringBuilder builder) {
				// Throws before the stack runs out if member formatting recurses too deeply.
				global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
				builder.Append(global::ja.Messages.Jp());
				builder.Append((object) this.Typeface());
				builder.Append(global::ja.Messages.JQ());
				builder.Append(this.Size().ToString());
				builder.Append(global::ja.Messages.Jq());
				builder.Append(this.ScaleX().ToString());
				builder.Append(global::ja.Messages.JR());
				builder.Append(this.ShearX().ToString());
				builder.Append(global::ja.Messages.Jr());
				builder.Append(this.ShearY().ToString());
				builder.Append(global::ja.Messages.JS());
				builder.Append(this.ScaleY().ToString());
				builder.Append(global::ja.Messages.Js());
				builder.Append(this.UseHinting().ToString());
				builder.Append(global::ja.Messages.JT());
				builder.Append(this.UseSubpixel().ToString());
				builder.Append(global::ja.Messages.Jt());
				builder.Append(this.UseFractionalMetrics().ToString());
				builder.Append(global::ja.Messages.JU());
				builder.Append(this.GlyphColor().ToString());
				return true;
			}
			public static bool operator !=(GlyphCacheKey left, GlyphCacheKey right) {
				return !(left == right);
			}
			public static bool operator ==(GlyphCacheKey left, GlyphCacheKey right) {
				// Same reference, including both null, is equal. Otherwise it defers to Equals,
				// which is false when right is null.
				return (object) left == (object) right || ((object) left != null && left.Equals(right));
			}
			public override int GetHashCode() {
				// Folds each field's hash into the running value with the multiplier -1521134295,
				// in field order.
				return (((((((((global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Adapters.CffFont>.Default.GetHashCode(this.typeface)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(this.size)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(this.scaleX)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(this.shearX)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(this.shearY)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(this.scaleY)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.useHinting)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.useSubpixel)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.useFractionalMetrics)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this.glyphColor);
			}
			public override bool Equals(object obj) {
				// An object of any other type is cast to null and compares unequal.
				return Equals(obj as GlyphCacheKey);
			}
			public bool Equals(GlyphCacheKey other) {
				return (object) this == (object) other || ((object) other != null && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<global::Adapters.CffFont>.Default.Equals(this.typeface, other.typeface) && global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(this.size, other.size) && global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(this.scaleX, other.scaleX) && global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(this.shearX, other.shearX) && global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(this.shearY, other.shearY) && global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(this.scaleY, other.scaleY) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.useHinting, other.useHinting) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.useSubpixel, other.useSubpixel) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.useFractionalMetrics, other.useFractionalMetrics) && global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(this.glyphColor, other.glyphColor));
			}
			public GlyphCacheKey Clone() {
				// Copies every field into a new key; the typeface reference is shared, not copied.
				return new GlyphCacheKey(this);
			}
			private GlyphCacheKey(GlyphCacheKey original) {
				typeface = original.typeface;
				size = original.size;
				scaleX = original.scaleX;
				shearX = original.shearX;
				shearY = original.shearY;
				scaleY = original.scaleY;
				useHinting = original.useHinting;
				useSubpixel = original.useSubpixel;
				useFractionalMetrics = original.useFractionalMetrics;
				glyphColor = original.glyphColor;
			}
			/// <summary>
			/// Allows a key to be deconstructed into its ten values in constructor order.
			/// </summary>
			public void Deconstruct(out global::Adapters.CffFont typeface, out long size, out long scaleX, out long shearX, out long shearY, out long scaleY, out bool useHinting, out bool useSubpixel, out bool useFractionalMetrics, out int glyphColor) {
				typeface = this.Typeface();
				size = this.Size();
				scaleX = this.ScaleX();
				shearX = this.ShearX();
				shearY = this.ShearY();
				scaleY = this.ScaleY();
				useHinting = this.UseHinting();
				useSubpixel = this.UseSubpixel();
				useFractionalMetrics = this.UseFractionalMetrics();
				glyphColor = this.GlyphColor();
			}
		}
		/// <summary>
		/// Holds one rasterized glyph mask and its device origin for CompositeMask.
		/// </summary>
		private sealed class GlyphMaskSource {
			public global::System.Byte[] maskData;
			public global::System.Int32 originX;
			public global::System.Int32 originY;
			public global::System.Int32 maskWidth;
			public global::System.Int32 maskHeight;
			public GlyphMaskSource() {
			}
			internal (global::System.Byte[], global::System.Int32, global::System.Int32, global::System.Int32, global::System.Int32) GetClipRegion(global::System.Int32 left, global::System.Int32 top, global::System.Int32 right, global::System.Int32 bottom) {
				// May return maskData itself when the glyph lies inside the bounds, which is why
				// CompositeMask copies before editing.
				return SkiaGraphics2D.ClipMask(maskData, originX, originY, maskWidth, maskHeight, left, top, right, bottom);
			}
		}
		/// <summary>
		/// Carries the image, rectangles, sampling and paint into the draw callback used by
		/// DrawOnCanvas.
		/// </summary>
		private sealed class ImageDrawState {
			public SKImage image;
			public SKRect destination;
			public SKRect source;
			public SKSamplingOptions sampling;
			public SKPaint paint;
			public ImageDrawState() {
			}
			internal void DrawTo(SKCanvas target) {
				// Skia takes the source rectangle before the destination, so the field named
				// destination is read from the image.
				target.DrawImage(image, destination, source, sampling, paint);
			}
		}
		/// <summary>
		/// Rasterizes a user-space shape through the owner's transform as it is when the mask is
		/// requested.
		/// </summary>
		private sealed class ShapeMaskSource {
			public global::RallaLix.Awt.Shape shape;
			public SkiaGraphics2D owner;
			public ShapeMaskSource() {
			}
			internal (global::System.Byte[], global::System.Int32, global::System.Int32, global::System.Int32, global::System.Int32) GetMask(global::System.Int32 left, global::System.Int32 top, global::System.Int32 right, global::System.Int32 bottom) {
				int x, y, width, height;
				// The rasterizer writes the mask's origin and size through the out values, which
				// are returned with the mask.
				return (global::Adapters.Rasterizer.RasterizeShape(shape, owner.transform, left, top, right, bottom, out x, out y, out width, out height), x, y, width, height);
			}
		}
		/// <summary>
		/// Rasterizes a device-space quad; the second argument is null, so the quad has no hole.
		/// </summary>
		private sealed class RectMaskSource {
			public global::System.Double[] corners;
			public RectMaskSource() {
			}
			internal (global::System.Byte[], global::System.Int32, global::System.Int32, global::System.Int32, global::System.Int32) GetMask(global::System.Int32 left, global::System.Int32 top, global::System.Int32 right, global::System.Int32 bottom) {
				int x, y, width, height;
				// The corners are already in device space, so no transform is passed.
				return (global::Adapters.Rasterizer.RasterizeQuad(corners, null, left, top, right, bottom, out x, out y, out width, out height), x, y, width, height);
			}
		}
		/// <summary>
		/// Draws a user-space path with a prepared fill paint under the matrix that DrawOnCanvas
		/// has set.
		/// </summary>
		private sealed class PathPaintState {
			public SKPath path;
			public SKPaint paint;
			public PathPaintState() {
			}
			internal void DrawTo(SKCanvas target) {
				target.DrawPath(path, paint);
			}
		}
		/// <summary>
		/// Carries the device-space shape outline, the sampled paint bitmap and its placement for
		/// the PaintContext route.
		/// </summary>
		private sealed class ClipBitmapState {
			public SKPath clipPath;
			public bool antialias;
			public global::RallaLix.Awt.Rectangle bounds;
			public global::SkiaSharp.SKBitmap bitmap;
			public global::SkiaSharp.SKPaint paint;
			public ClipBitmapState() {
			}
			internal void DrawTo(SKCanvas target) {
				// The shape's outline clips the bitmap, so only pixels inside the shape are
				// written.
				target.ClipPath(clipPath, SKClipOperation.Intersect, antialias);
				// The bitmap was sampled starting at bounds' top-left, so it is drawn at that
				// device position.
				target.DrawBitmap(bitmap, bounds.x, bounds.y, paint);
			}
		}
		/// <summary>
		/// Holds either one or two stroke quads or a device-space stroke outline, whichever the
		/// Draw call picked.
		/// </summary>
		private sealed class StrokeMaskSource {
			public (global::System.Double[], global::System.Double[]) outline;
			public global::RallaLix.Awt.Shape shape;
			public StrokeMaskSource() {
			}
			internal (global::System.Byte[], global::System.Int32, global::System.Int32, global::System.Int32, global::System.Int32) GetOutlineMask(global::System.Int32 left, global::System.Int32 top, global::System.Int32 right, global::System.Int32 bottom) {
				int x, y, width, height;
				// The second quad, when present, is the hole inside a stroked rectangle.
				return (global::Adapters.Rasterizer.RasterizeQuad(outline.Item1, outline.Item2, left, top, right, bottom, out x, out y, out width, out height), x, y, width, height);
			}
			internal (global::System.Byte[], global::System.Int32, global::System.Int32, global::System.Int32, global::System.Int32) GetShapeMask(global::System.Int32 left, global::System.Int32 top, global::System.Int32 right, global::System.Int32 bottom) {
				int x, y, width, height;
				// The outline is already in device space, so no transform is applied here.
				return (global::Adapters.Rasterizer.RasterizeShape(shape, (RallaLix.Awt.AffineTransform) null, left, top, right, bottom, out x, out y, out width, out height), x, y, width, height);
			}
		}
		/// <summary>
		/// Draws a user-space path with a stroke paint under the matrix that DrawOnCanvas has set.
		/// </summary>
		private sealed class StrokePathState {
			public SKPath path;
			public global::SkiaSharp.SKPaint paint;
			public StrokePathState() {
			}
			internal void DrawTo(SKCanvas target) {
				target.DrawPath(path, paint);
			}
		}
		/// <summary>
		/// Carries the copied subimage and the original position plus offset into the draw callback
		/// used by CopyArea.
		/// </summary>
		private sealed class CopyAreaState {
			public RallaLix.Awt.BufferedImage image;
			public int sourceX;
			public int deltaX;
			public int sourceY;
			public int deltaY;
			public CopyAreaState() {
			}
			internal void DrawCopy(SKCanvas target) {
				// The copy lands at the source position plus the offset, drawn without a paint.
				target.DrawBitmap(image.GetBitmap(), sourceX + deltaX, sourceY + deltaY, (SKPaint) null);
			}
		}
		/// <summary>
		/// Carries the snapping mode into SnapCoordinate by reference.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
		private struct SnapState {
			public bool Snap;
		}
	}
}

/*
 * Paints CSS borders, table-cell border segments and outlines onto a Graphics2D, with extra
 * handling when the target is a PdfGraphics2D. The main Paint overload first drops empty cases. It
 * then tries a stroked rounded frame, a filled rounded ring, a single PDF ring fill, and finally
 * per-side painting through PaintSide, which builds mitred trapezoids or plain rectangles via
 * SideShape. Bevel styles get their light and dark shades from Lighten, Darken and
 * BlendedThinBevel. Right and bottom sides that carry cell segments on a BlockBox are skipped here
 * and must be drawn separately with PaintCellSegments.
 */
using System;
using RallaLix;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Awt;
using RallaLix.Engine.Html.Doc.Render.To;
namespace RallaLix.Engine.Html.Engine.Paint
{
	public sealed class BorderPainter
	{
		/// <summary>
		/// Tag name compared with box.Tag() to detect fieldsets, which get special PDF line-width
		/// handling in Paint.
		/// </summary>
		private static class TAG
		{
			public const string FIELDSET = "fieldset";
		}

		/// <summary>
		/// Not instantiable; every member is static.
		/// </summary>
		private BorderPainter()
		{
		}

		public static void Paint(Graphics2D g, Box box)
		{
			Paint(g, box, false);
		}

		public static void Paint(Graphics2D g, Box box, bool browserAccurateBevelColors)
		{
			Paint(g, box, null, true, true, browserAccurateBevelColors);
		}

		/// <summary>
		/// A non-null band replaces the border rect and forces square corners. A false paintTop or
		/// paintBottom zeroes that side's width, so it is neither painted nor counted in corner
		/// joins.
		/// </summary>
		public static void Paint(Graphics2D g, Box box, Rectangle2D.Float band, bool paintTop, bool paintBottom)
		{
			Paint(g, box, band, paintTop, paintBottom, false);
		}

		public static void Paint(Graphics2D g, Box box, Rectangle2D.Float band, bool paintTop, bool paintBottom, bool browserAccurateBevelColors)
		{
			ComputedStyle s = box.style;
			// Without a computed style there is nothing to read widths or colors from, so nothing
			// is painted.
			if (s == null)
			{
				return;
			}
			Rectangle2D.Float r = band != null ? band : box.BorderRect();
			if (r.width <= 0f || r.height <= 0f)
			{
				return;
			}
			// Sides that are not to be painted get width zero, so every later branch treats them
			// as absent.
			float bt = (paintTop ? box.border.top : 0f);
			float br = box.border.right;
			float bb = (paintBottom ? box.border.bottom : 0f);
			float bl = box.border.left;
			if (bt <= 0f && br <= 0f && bb <= 0f && bl <= 0f)
			{
				return;
			}
			// A non-negative miter value overrides the border width as the corner-join span; a
			// negative value means unset. mt is 0 whenever the top is not painted.
			float mt = (paintTop ? (box.miterTop >= 0f ? box.miterTop : box.border.top) : 0f);
			float ml = (box.miterLeft >= 0f ? box.miterLeft : bl);
			Corners corners = (band != null ? new Corners() : Corners.Of(s, r.width, r.height));
			// Default-styled list items always use square corners, even if radii are set.
			if (IsDefaultStyledFormControl(box))
			{
				corners = new Corners();
			}
			// True when style keyword and color match on all sides and all four painted widths are
			// equal; any style keyword qualifies.
			bool uniformSolidBlock = IsUniformBorder(s) && bt == br && br == bb && bb == bl;
			float[] legendGap = LegendGap(box, r);
			// Only square-cornered borders are snapped to the pixel grid; rounded paths keep
			// fractional geometry.
			if (corners.IsZero())
			{
				r = SnapToPixelGrid(g, r);
			}
			// The stroke is centred on a path inset by half the width, so it covers exactly the
			// border band. Example: r.x = 10 and bt = 4 give a path at x = 12, and the stroke
			// spans 10 to 14.
			if (!corners.IsZero() && uniformSolidBlock && legendGap == null)
			{
				string bStyleLocal = s.Keyword(BLOCK.BSTYLE);
				Color bColorLocal = s.Color(BLOCK.BCOLOR);
				Path2D.Float frameLocal = corners.Path(r.x + bt / 2f, r.y + bt / 2f, r.width - bt, r.height - bt);
				g.SetColor(bColorLocal);
				g.SetStroke(Stroke(bStyleLocal, bt));
				g.Draw(frameLocal);
				return;
			}
			// Reached only when style and color are uniform solid but widths differ, since equal
			// widths returned above. The ring is the outer rounded area minus the inner area,
			// whose radii shrink by each side's width. If the inner box is empty, the whole shape
			// is filled.
			if (!corners.IsZero() && legendGap == null && IsUniformBorder(s) && JString.Equals(BLOCK.SOLID, s.Keyword(BLOCK.BSTYLE)) && bt > 0f && br > 0f && bb > 0f && bl > 0f)
			{
				Area borderLocal = new Area(corners.Path(r));
				Rectangle2D.Float innerLocal = new Rectangle2D.Float(r.x + bl, r.y + bt, r.width - bl - br, r.height - bt - bb);
				if (innerLocal.width > 0f && innerLocal.height > 0f)
				{
					borderLocal.Subtract(new Area(corners.Inset(bt, br, bb, bl).Path(innerLocal)));
				}
				g.SetColor(s.Color(BLOCK.BCOLOR));
				g.Fill(borderLocal);
				return;
			}
			// formControl selects full-length rectangles per side instead of mitred trapezoids.
			bool formControl = IsDefaultStyledFormControl(box);
			// For square-cornered fieldsets on PDF, the context's adjust-position-to-line-width
			// flag is turned off while painting. The finally block restores it, including after an
			// early return.
			PdfRenderContext ctx = corners.IsZero() && JString.Equals(TAG.FIELDSET, box.Tag()) && g is PdfGraphics2D pdfGraphics ? pdfGraphics.context : null;
			bool savedRound = ctx != null && ctx.IsAdjustPositionToLineWidth();
			if (ctx != null)
			{
				ctx.SetAdjustPositionToLineWidth(false);
			}
			try
			{
				if (legendGap == null && corners.IsZero() && g is PdfGraphics2D && TryFillSolidRing((PdfGraphics2D)g, box, s, r, bt, br, bb, bl, mt, ml, formControl))
				{
					return;
				}
				if (legendGap != null)
				{
					PaintTopAroundLegend(g, s, r, bt, br, bb, bl, mt, ml, formControl, legendGap[0], legendGap[1], browserAccurateBevelColors);
				}
				else
				{
					PaintSide(g, s, BLOCK.MTOP, r, bt, br, bb, bl, mt, ml, formControl, browserAccurateBevelColors);
				}
				// Sides with cell segments are left to PaintCellSegments so they are not painted
				// twice.
				if (!HasCellSegments(box, false))
				{
					PaintSide(g, s, BLOCK.MRIGHT, r, bt, br, bb, bl, mt, ml, formControl, browserAccurateBevelColors);
				}
				if (!HasCellSegments(box, true))
				{
					PaintSide(g, s, BLOCK.MBOTTOM, r, bt, br, bb, bl, mt, ml, formControl, browserAccurateBevelColors);
				}
				PaintSide(g, s, BLOCK.MLEFT, r, bt, br, bb, bl, mt, ml, formControl, browserAccurateBevelColors);
			}
			finally
			{
				if (ctx != null)
				{
					ctx.SetAdjustPositionToLineWidth(savedRound);
				}
			}
		}

		/// <summary>
		/// Zero-sized inner rectangle, so FillRing fills the whole outer rectangle.
		/// </summary>
		private static readonly Rectangle2D.Float EmptyRect = new Rectangle2D.Float();

		/// <summary>
		/// Amount added to or subtracted from a color's brightest channel in Lighten and Darken.
		/// </summary>
		private const float BevelShift = 84.15f;

		/// <summary>
		/// Gray level returned by Lighten for pure black, where the peak-based scaling has no
		/// channel to scale.
		/// </summary>
		private const int LightBevelOfBlack = 168;

		private const int DarkBevelOfBlack = 84;

		/// <summary>
		/// Fixed shades returned by Lighten and Darken when browser-accurate bevel colors are not
		/// requested.
		/// </summary>
		private static readonly Color DefaultLight = new Color(15526360);

		private static readonly Color DefaultDark = new Color(11315353);

		/// <summary>
		/// Returns true when the border needs no further painting, false to fall back to per-side
		/// painting. It fills one ring only when all four sides have positive span and are solid
		/// with the same fully opaque color. Top and left use miter spans for the inner edge.
		/// Example: rect (0,0,100,50) with spans 2,3,2,3 gives inner (3,2,94,46).
		/// </summary>
		private static bool TryFillSolidRing(PdfGraphics2D pdf, Box box, ComputedStyle style, Rectangle2D.Float rect, float top, float right, float bottom, float left, float miterTop, float miterLeft, bool formControl)
		{
			if (HasCellSegments(box, false) || HasCellSegments(box, true))
			{
				return false;
			}
			string[] tags = { BLOCK.MTOP, BLOCK.MRIGHT, BLOCK.MBOTTOM, BLOCK.MLEFT };
			float[] widths = { top, right, bottom, left };
			float[] fillSpans = { miterTop, right, bottom, miterLeft };
			Color uniform = null;
			float[] ext = new float[4];
			for (int sideIdx = 0; sideIdx < 4; sideIdx++)
			{
				bool hasSolid = false;
				if (widths[sideIdx] > 0f)
				{
					string side = tags[sideIdx];
					string sideStyle = style.Keyword(BLOCK.B + side + BLOCK.STYLE);
					if (JString.Equals(sideStyle, BLOCK.SOLID))
					{
						Color c2 = style.Color(BLOCK.B + side + BLOCK.COLOR);
						// Fully transparent solid sides count as empty; partly transparent ones
						// force the per-side path.
						if (c2.GetAlpha() == 255)
						{
							if (uniform != null && !uniform.Equals(c2))
							{
								return false;
							}
							uniform = c2;
							hasSolid = true;
						}
						else if (c2.GetAlpha() != 0)
						{
							return false;
						}
					}
					else if (!JString.Equals(sideStyle, BLOCK.NONE) && !JString.Equals(sideStyle, BLOCK.HIDDEN) && !JString.IsEmpty(sideStyle))
					{
						return false;
					}
				}
				if (hasSolid)
				{
					ext[sideIdx] = fillSpans[sideIdx];
				}
				else if (!formControl && fillSpans[sideIdx] > 0f)
				{
					return false;
				}
			}
			// No opaque solid side at all: nothing visible to paint, reported as handled.
			if (uniform == null)
			{
				return true;
			}
			for (int eIdx = 0; eIdx < 4; eIdx++)
			{
				if (ext[eIdx] <= 0f)
				{
					return false;
				}
			}
			float iLeft = rect.x + ext[3];
			float iTop = rect.y + ext[0];
			float iWidth = rect.width - ext[3] - ext[1];
			float iHeight = rect.height - ext[0] - ext[2];
			pdf.SetColor(uniform);
			pdf.FillRing(rect, new Rectangle2D.Float(iLeft, iTop, iWidth, iHeight));
			return true;
		}

		/// <summary>
		/// On PDF, rectangles go through FillRing with an empty inner rectangle; other shapes and
		/// targets use a plain Fill.
		/// </summary>
		private static void FillShape(Graphics2D g, Shape shape)
		{
			if (g is PdfGraphics2D && shape is Rectangle2D)
			{
				((PdfGraphics2D)g).FillRing((Rectangle2D)shape, EmptyRect);
				return;
			}
			g.Fill(shape);
		}

		private static bool HasCellSegments(Box box, bool bottom)
		{
			if (!(box is BlockBox))
			{
				return false;
			}
			BlockBox bb = (BlockBox)box;
			// The bottom flag chooses bottomBorderSegments, otherwise rightBorderSegments.
			List<BorderSegment> segs = (bottom ? bb.bottomBorderSegments : bb.rightBorderSegments);
			return segs != null && !segs.IsEmpty();
		}

		public static void PaintCellSegments(Graphics2D g, Box box)
		{
			PaintCellSegments(g, box, null);
		}

		/// <summary>
		/// Bottom segments are drawn before right ones, so right segments land on top where they
		/// overlap. With a band, drawing is clipped to it and the previous clip is restored
		/// afterwards.
		/// </summary>
		public static void PaintCellSegments(Graphics2D g, Box box, Rectangle2D.Float band)
		{
			if (!(box is BlockBox))
			{
				return;
			}
			BlockBox cell = (BlockBox)box;
			if (band == null)
			{
				PaintSegments(g, cell.bottomBorderSegments, cell.style, BLOCK.MBOTTOM);
				PaintSegments(g, cell.rightBorderSegments, cell.style, BLOCK.MRIGHT);
				return;
			}
			Shape oldClip = g.GetClip();
			g.Clip(band);
			PaintSegments(g, cell.bottomBorderSegments, cell.style, BLOCK.MBOTTOM);
			PaintSegments(g, cell.rightBorderSegments, cell.style, BLOCK.MRIGHT);
			g.SetClip(oldClip);
		}

		/// <summary>
		/// Transparent, none and hidden segments are skipped. A thin default inset or outset
		/// segment (shorter side at most 1.01) becomes one flat average of light and dark shades.
		/// Dashed and dotted segments are stroked along their long centre line, with the shorter
		/// side as stroke width. Every other style is a plain filled rectangle.
		/// </summary>
		private static void PaintSegments(Graphics2D g, List<BorderSegment> segments, ComputedStyle style, string side)
		{
			if (segments == null)
			{
				return;
			}
			for (int a = 0; a < segments.Size(); a++)
			{
				BorderSegment s = segments.Get(a);
				if (s.color.GetAlpha() == 0 || JString.Equals(s.style, BLOCK.NONE) || JString.Equals(s.style, BLOCK.HIDDEN))
				{
					continue;
				}
				g.SetColor(s.color);
				if (JString.Equals(s.style, BLOCK.INSET) || JString.Equals(s.style, BLOCK.OUTSET))
				{
					if (style != null && JMath.Min(s.rect.width, s.rect.height) <= 1.01f && style.Is_(BLOCK.BSTYLE_ORIGIN, BLOCK.DEFAULT))
					{
						bool dim = HasCustomBorderColor(style, side);
						Color lg = Lighten(s.color, dim);
						Color dg = Darken(s.color, dim);
						g.SetColor(new Color((lg.GetRed() + dg.GetRed()) / 2, (lg.GetGreen() + dg.GetGreen()) / 2, (lg.GetBlue() + dg.GetBlue()) / 2, s.color.GetAlpha()));
						g.Fill(SnapToPixelGrid(g, s.rect));
						continue;
					}
				}
				if (JString.Equals(s.style, BLOCK.DASHED) || JString.Equals(s.style, BLOCK.DOTTED))
				{
					g.SetStroke(Stroke(s.style, JMath.Min(s.rect.width, s.rect.height)));
					if (s.rect.width >= s.rect.height)
					{
						float my = s.rect.y + s.rect.height / 2f;
						g.Draw(new Line2D.Float(s.rect.x, my, s.rect.x + s.rect.width, my));
					}
					else
					{
						float mx = s.rect.x + s.rect.width / 2f;
						g.Draw(new Line2D.Float(mx, s.rect.y, mx, s.rect.y + s.rect.height));
					}
					continue;
				}
				g.Fill(s.rect);
			}
		}

		/// <summary>
		/// Returns the horizontal span where the legend's margin box overlaps the border rect, or
		/// null if there is no legend or no overlap. Example: rect x 0 and width 200, legend
		/// MarginLeft 20 and MarginWidth 60 give [20, 80].
		/// </summary>
		private static float[] LegendGap(Box box, Rectangle2D.Float rect)
		{
			if (!(box is BlockBox))
			{
				return null;
			}
			Box leg = ((BlockBox)box).legend;
			if (leg == null)
			{
				return null;
			}
			float gl = JMath.Max(rect.x, leg.MarginLeft());
			float gr = JMath.Min(rect.x + rect.width, leg.MarginLeft() + leg.MarginWidth());
			if (gr <= gl)
			{
				return null;
			}
			return new float[] { gl, gr };
		}

		/// <summary>
		/// Paints the whole top side twice, clipped once to the part left of the gap and once to
		/// the part right of it. Each clip reaches one unit past the outer end and above and below
		/// the band, and the saved clip is restored after each pass. Other sides are left to the
		/// caller.
		/// </summary>
		private static void PaintTopAroundLegend(Graphics2D g, ComputedStyle style, Rectangle2D.Float rect, float top, float right, float bottom, float left, float miterTop, float miterLeft, bool formControl, float gapLeft, float gapRight, bool browserAccurateBevelColors)
		{
			if (top <= 0f)
			{
				return;
			}
			Shape save = g.GetClip();
			float topY = rect.y - 1f;
			float clipH = top + 2f;
			if (gapLeft > rect.x)
			{
				g.Clip(new Rectangle2D.Float(rect.x - 1f, topY, gapLeft - (rect.x - 1f), clipH));
				PaintSide(g, style, BLOCK.MTOP, rect, top, right, bottom, left, miterTop, miterLeft, formControl, browserAccurateBevelColors);
				g.SetClip(save);
			}
			float rightEdge = rect.x + rect.width;
			if (gapRight < rightEdge)
			{
				g.Clip(new Rectangle2D.Float(gapRight, topY, rightEdge - gapRight + 1f, clipH));
				PaintSide(g, style, BLOCK.MTOP, rect, top, right, bottom, left, miterTop, miterLeft, formControl, browserAccurateBevelColors);
				g.SetClip(save);
			}
		}

		/// <summary>
		/// Uses device-pixel snapping when the transform allows it, otherwise rounds user-space
		/// edges. Fallback example: x 10.4 and width 5.3 round the edges to 10 and 16, giving width
		/// 6.
		/// </summary>
		public static Rectangle2D.Float SnapToPixelGrid(Graphics2D g, Rectangle2D.Float r)
		{
			Rectangle2D.Float hr = SnapToDevicePixels(g, r);
			if (hr != null)
			{
				return hr;
			}
			float left = JMath.Round(r.x);
			float top = JMath.Round(r.y);
			return new Rectangle2D.Float(left, top, JMath.Round(r.x + r.width) - left, JMath.Round(r.y + r.height) - top);
		}

		/// <summary>
		/// Rounds each edge in device space and maps it back through the inverse scale and
		/// translation. Example: scale 2 and x 10.3 give device 20.6, rounded to 21, which maps
		/// back to 10.5. Returns null for sheared or zero-scale transforms.
		/// </summary>
		private static Rectangle2D.Float SnapToDevicePixels(Graphics2D g, Rectangle2D.Float rect)
		{
			AffineTransform t = g.GetTransform();
			if (t.GetShearX() != 0d || t.GetShearY() != 0d)
			{
				return null;
			}
			double sx = t.GetScaleX();
			double sy = t.GetScaleY();
			if (sx == 0d || sy == 0d)
			{
				return null;
			}
			double tx = t.GetTranslateX();
			double ty = t.GetTranslateY();
			double lp = JMath.Round(rect.x * sx + tx);
			double tp = JMath.Round(rect.y * sy + ty);
			double rp = JMath.Round((rect.x + rect.width) * sx + tx);
			double bp = JMath.Round((rect.y + rect.height) * sy + ty);
			float left = (float)((lp - tx) / sx);
			float top = (float)((tp - ty) / sy);
			float right = (float)((rp - tx) / sx);
			float bottom = (float)((bp - ty) / sy);
			return new Rectangle2D.Float(left, top, right - left, bottom - top);
		}

		private static bool IsDefaultStyledFormControl(Box box)
		{
			if (!(box is BlockBox))
			{
				return false;
			}
			// Only list items whose border style origin is the default count; every other kind
			// returns false.
			BlockBox.Kind? k = ((BlockBox)box).kind;
			if (k != null)
			{
				switch (k)
				{
				case BlockBox.Kind.LIST_ITEM:
					return box.style != null && box.style.Is_(BLOCK.BSTYLE_ORIGIN, BLOCK.DEFAULT);
				}
			}
			return false;
		}

		/// <summary>
		/// Compares the shorthand border style and color with each of the four side properties.
		/// </summary>
		private static bool IsUniformBorder(ComputedStyle style)
		{
			string s = style.Keyword(BLOCK.BSTYLE);
			return JString.Equals(s, style.Keyword(BLOCK.BTSTYLE)) && JString.Equals(s, style.Keyword(BLOCK.BLSTYLE)) && JString.Equals(s, style.Keyword(BLOCK.BBSTYLE)) && JString.Equals(s, style.Keyword(BLOCK.B + BLOCK.MRIGHT + BLOCK.STYLE)) && style.Color(BLOCK.BCOLOR).Equals(style.Color(BLOCK.BTCOLOR)) && style.Color(BLOCK.BCOLOR).Equals(style.Color(BLOCK.BLCOLOR)) && style.Color(BLOCK.BCOLOR).Equals(style.Color(BLOCK.BBCOLOR)) && style.Color(BLOCK.BCOLOR).Equals(style.Color(BLOCK.B + BLOCK.MRIGHT + BLOCK.COLOR));
		}

		/// <summary>
		/// Checks the side's style in this order: solid, double, thin default bevel,
		/// inset/outset/groove/ridge, then anything else. Anything else is drawn as dotted if the
		/// keyword is dotted, otherwise as dashed. Top and left receive miter spans; right and
		/// bottom receive plain widths.
		/// </summary>
		private static void PaintSide(Graphics2D g, ComputedStyle style, string side, Rectangle2D.Float rect, float top, float right, float bottom, float left, float miterTop, float miterLeft, bool formControl, bool browserAccurateBevelColors)
		{
			float w;
			if (JString.Equals(side, BLOCK.MTOP))
			{
				w = top;
			}
			else if (JString.Equals(side, BLOCK.MRIGHT))
			{
				w = right;
			}
			else if (JString.Equals(side, BLOCK.MBOTTOM))
			{
				w = bottom;
			}
			else
			{
				w = left;
			}
			if (w <= 0f)
			{
				return;
			}
			string st = style.Keyword(BLOCK.B + side + BLOCK.STYLE);
			if (JString.Equals(st, BLOCK.NONE) || JString.Equals(st, BLOCK.HIDDEN) || JString.IsEmpty(st))
			{
				return;
			}
			Color col = style.Color(BLOCK.B + side + BLOCK.COLOR);
			if (col.GetAlpha() == 0)
			{
				return;
			}
			if (JString.Equals(st, BLOCK.SOLID))
			{
				g.SetColor(col);
				FillShape(g, SideShape(side, rect, miterTop, right, bottom, miterLeft, 0f, -1f, formControl));
				return;
			}
			if (JString.Equals(st, BLOCK.DOUBLE))
			{
				// Outer and inner thirds are filled and the middle third is left empty. Example: w
				// = 6 fills depths 0 to 2 and 4 to 6.
				float third = w / 3f;
				g.SetColor(col);
				FillShape(g, SideShape(side, rect, miterTop, right, bottom, miterLeft, 0f, third, formControl));
				FillShape(g, SideShape(side, rect, miterTop, right, bottom, miterLeft, 2f * third, third, formControl));
				return;
			}
			Color blend = BlendedThinBevel(style, side, w, browserAccurateBevelColors);
			if (blend != null)
			{
				g.SetColor(blend);
				FillShape(g, SideShape(side, rect, miterTop, right, bottom, miterLeft, 0f, -1f, formControl));
				return;
			}
			if (JString.Equals(st, BLOCK.INSET) || JString.Equals(st, BLOCK.OUTSET) || JString.Equals(st, BLOCK.GROOVE) || JString.Equals(st, BLOCK.RIDGE))
			{
				// Exact shades are computed from the color when browser-accurate colors are
				// requested or the color is custom; otherwise fixed defaults are used.
				bool dim = HasCustomBorderColor(style, side);
				Color lg = Lighten(col, browserAccurateBevelColors || dim);
				Color dg = Darken(col, browserAccurateBevelColors || dim);
				// Each half takes a shade. Outset is light on top/left and dark on bottom/right,
				// and inset is the reverse. Groove and ridge (the final else) split the side into
				// outer and inner halves with opposite shades.
				bool topLeft = JString.Equals(side, BLOCK.MTOP) || JString.Equals(side, BLOCK.MLEFT);
				Color hi0;
				Color hi1;
				if (JString.Equals(st, BLOCK.OUTSET))
				{
					hi0 = (topLeft ? lg : dg);
					hi1 = hi0;
				}
				else if (JString.Equals(st, BLOCK.GROOVE))
				{
					hi0 = (topLeft ? dg : lg);
					hi1 = (topLeft ? lg : dg);
				}
				else if (JString.Equals(st, BLOCK.INSET))
				{
					hi0 = (topLeft ? dg : lg);
					hi1 = hi0;
				}
				else
				{
					hi0 = (topLeft ? lg : dg);
					hi1 = (topLeft ? dg : lg);
				}
				float half = w / 2f;
				g.SetColor(hi0);
				FillShape(g, SideShape(side, rect, miterTop, right, bottom, miterLeft, 0f, half, formControl));
				g.SetColor(hi1);
				FillShape(g, SideShape(side, rect, miterTop, right, bottom, miterLeft, half, half, formControl));
				return;
			}
			g.SetColor(col);
			PaintDottedOrDashed(g, side, rect, w, JString.Equals(st, BLOCK.DOTTED));
		}

		/// <summary>
		/// stratum is the near edge of the band across the side. Thin dotted lines (under 1.5) use
		/// a dash stroke with equal dash and gap along the centre. Thick dotted lines fill circles
		/// of diameter width from one end to the other. Dashed lines fill rectangles, spreading
		/// leftover length evenly between them.
		/// </summary>
		private static void PaintDottedOrDashed(Graphics2D g, string side, Rectangle2D.Float rect, float width, bool dotted)
		{
			int cross = (JString.Equals(side, BLOCK.MTOP) || JString.Equals(side, BLOCK.MBOTTOM)) ? 1 : 0;
			float span = (cross > 0) ? rect.width : rect.height;
			float min = (cross > 0) ? rect.x : rect.y;
			float stratum;
			if (JString.Equals(side, BLOCK.MTOP))
			{
				stratum = rect.y;
			}
			else if (JString.Equals(side, BLOCK.MBOTTOM))
			{
				stratum = rect.y + rect.height - width;
			}
			else if (JString.Equals(side, BLOCK.MLEFT))
			{
				stratum = rect.x;
			}
			else
			{
				stratum = rect.x + rect.width - width;
			}
			if (span <= 0f)
			{
				return;
			}
			if (dotted && width < 1.5f)
			{
				Stroke oldBorder = g.GetStroke();
				g.SetStroke(new BasicStroke(width, BasicStroke.CAP_BUTT, BasicStroke.JOIN_MITER, 10f, new float[] { width, width }, 0f));
				float mid = stratum + width / 2f;
				if (cross > 0)
				{
					g.Draw(new Line2D.Float(min, mid, min + span, mid));
				}
				else
				{
					g.Draw(new Line2D.Float(mid, min, mid, min + span));
				}
				g.SetStroke(oldBorder);
			}
			else if (dotted)
			{
				// Example: span 100 and width 4 give steps round(96 / 8) = 12 and pitch 8, so 13
				// dots start at 0, 8, ..., 96. A span shorter than two widths yields one dot.
				int steps = JMath.Max(1, JMath.Round((span - width) / (2f * width)));
				float pitch = (span - width) / steps;
				if (span < 2f * width)
				{
					steps = 0;
				}
				for (int n = 0; n <= steps; n++)
				{
					float start = min + n * pitch;
					Shape cell = cross > 0 ? new Ellipse2D.Float(start, stratum, width, width) : new Ellipse2D.Float(stratum, start, width, width);
					g.Fill(cell);
				}
			}
			else
			{
				float dashLen = JMath.Max(3f, 3f * width);
				float gap = JMath.Max(2f, 2f * width);
				// At least two dashes, so segs - 1 never divides by zero. Example: span 100 and
				// width 2 give dash 6, gap 4 and segs round(104 / 10) = 10; the spacing is 40 / 9
				// ≈ 4.44, and the last dash ends at 100.
				int segs = JMath.Max(2, JMath.Round((span + gap) / (dashLen + gap)));
				float spaceBetween = (span - segs * dashLen) / (segs - 1);
				while (segs > 2 && spaceBetween < gap / 2f)
				{
					segs--;
					spaceBetween = (span - segs * dashLen) / (segs - 1);
				}
				// If the spacing falls below one unit, the side is drawn as a single solid bar.
				if (spaceBetween < 1f)
				{
					FillDash(g, cross > 0, min, stratum, span, width);
					return;
				}
				for (int n = 0; n < segs; n++)
				{
					FillDash(g, cross > 0, min + n * (dashLen + spaceBetween), stratum, dashLen, width);
				}
			}
		}

		/// <summary>
		/// When horizontal, along is x and across is y; otherwise the two are swapped.
		/// </summary>
		private static void FillDash(Graphics2D g, bool horizontal, float along, float across, float length, float thickness)
		{
			if (horizontal)
			{
				g.Fill(new Rectangle2D.Float(along, across, length, thickness));
			}
			else
			{
				g.Fill(new Rectangle2D.Float(across, along, thickness, length));
			}
		}

		/// <summary>
		/// False when the side color is not an explicit color value, or when its RGB (alpha masked
		/// off) equals either of the two listed values.
		/// </summary>
		private static bool HasCustomBorderColor(ComputedStyle style, string side)
		{
			CssValue v = style.Get(BLOCK.B + side + BLOCK.COLOR);
			if (!(v is CssValue.Color))
			{
				return false;
			}
			int rgb = ((CssValue.Color)v).Awt().GetRGB() & 0xFFFFFF;
			return rgb != 0x808080 && rgb != 0xC0C0C0;
		}

		/// <summary>
		/// offset is the distance of the band from the outer edge; depth is its thickness, with a
		/// negative depth meaning the side's full width.
		/// </summary>
		private static Shape SideShape(string side, Rectangle2D.Float rect, float top, float right, float bottom, float left, float offset, float depth, bool rectangular)
		{
			if (rectangular)
			{
				return SideRect(side, rect, top, right, bottom, left, offset, depth);
			}
			return SideTrapezoid(side, rect, top, right, bottom, left, offset, depth);
		}

		/// <summary>
		/// Top and bottom bands span the full width and left and right the full height, so corner
		/// squares are covered by two sides and the later paint wins.
		/// </summary>
		private static Rectangle2D.Float SideRect(string side, Rectangle2D.Float rect, float top, float right, float bottom, float left, float offset, float depth)
		{
			float x0 = rect.x;
			float y0 = rect.y;
			float x1 = rect.x + rect.width;
			float y1 = rect.y + rect.height;
			if (JString.Equals(side, BLOCK.MTOP))
			{
				float d = depth < 0f ? top : depth;
				return new Rectangle2D.Float(x0, y0 + offset, rect.width, d);
			}
			if (JString.Equals(side, BLOCK.MBOTTOM))
			{
				float d = depth < 0f ? bottom : depth;
				return new Rectangle2D.Float(x0, y1 - offset - d, rect.width, d);
			}
			if (JString.Equals(side, BLOCK.MLEFT))
			{
				float d = depth < 0f ? left : depth;
				return new Rectangle2D.Float(x0 + offset, y0, d, rect.height);
			}
			float depth2 = depth < 0f ? right : depth;
			return new Rectangle2D.Float(x1 - offset - depth2, y0, depth2, rect.height);
		}

		/// <summary>
		/// Each corner follows the diagonal from outer to inner corner, so at a fraction f of this
		/// side's width the adjacent side is inset by its width times f. Example: top with top = 4,
		/// left = 2, offset 0 and depth 2 gives outerSlope 0 and innerSlope 0.5, so the inner edge
		/// starts at x0 + 1. A zero width uses fixed slopes to avoid dividing by zero.
		/// </summary>
		private static GeneralPath SideTrapezoid(string side, Rectangle2D.Float rect, float top, float right, float bottom, float left, float offset, float depth)
		{
			float x0 = rect.x;
			float y0 = rect.y;
			float x1 = rect.x + rect.width;
			float y1 = rect.y + rect.height;
			GeneralPath band = new GeneralPath();
			if (JString.Equals(side, BLOCK.MTOP))
			{
				float d = depth < 0f ? top : depth;
				float oy = y0 + offset;
				float iy = oy + d;
				float innerSlope = top > 0f ? (offset + d) / top : 1f;
				float outerSlope = top > 0f ? offset / top : 0f;
				band.MoveTo(x0 + left * outerSlope, oy);
				band.LineTo(x1 - right * outerSlope, oy);
				band.LineTo(x1 - right * innerSlope, iy);
				band.LineTo(x0 + left * innerSlope, iy);
			}
			else if (JString.Equals(side, BLOCK.MBOTTOM))
			{
				float d = depth < 0f ? bottom : depth;
				float oy = y1 - offset;
				float iy = oy - d;
				float innerSlope = bottom > 0f ? (offset + d) / bottom : 1f;
				float outerSlope = bottom > 0f ? offset / bottom : 0f;
				band.MoveTo(x0 + left * outerSlope, oy);
				band.LineTo(x1 - right * outerSlope, oy);
				band.LineTo(x1 - right * innerSlope, iy);
				band.LineTo(x0 + left * innerSlope, iy);
			}
			else if (JString.Equals(side, BLOCK.MLEFT))
			{
				float d = depth < 0f ? left : depth;
				float ox = x0 + offset;
				float ix = ox + d;
				float innerSlope = left > 0f ? (offset + d) / left : 1f;
				float outerSlope = left > 0f ? offset / left : 0f;
				band.MoveTo(ox, y0 + top * outerSlope);
				band.LineTo(ox, y1 - bottom * outerSlope);
				band.LineTo(ix, y1 - bottom * innerSlope);
				band.LineTo(ix, y0 + top * innerSlope);
			}
			else
			{
				float depth3 = depth < 0f ? right : depth;
				float ox2 = x1 - offset;
				float ix2 = ox2 - depth3;
				float innerSlope2 = right > 0f ? (offset + depth3) / right : 1f;
				float outerSlope2 = right > 0f ? offset / right : 0f;
				band.MoveTo(ox2, y0 + top * outerSlope2);
				band.LineTo(ox2, y1 - bottom * outerSlope2);
				band.LineTo(ix2, y1 - bottom * innerSlope2);
				band.LineTo(ix2, y0 + top * innerSlope2);
			}
			band.ClosePath();
			return band;
		}

		/// <summary>
		/// Width is at least 0.5. Dashed uses a 3:2 dash-to-gap ratio with butt caps. Dotted uses
		/// near-zero dashes with round caps, so each renders as a dot of diameter sw spaced 2sw
		/// apart. Other styles get a plain solid stroke.
		/// </summary>
		public static BasicStroke Stroke(string style, float width)
		{
			float sw = JMath.Max(0.5f, width);
			if (JString.Equals(style, BLOCK.DASHED))
			{
				return new BasicStroke(sw, BasicStroke.CAP_BUTT, BasicStroke.JOIN_MITER, 10f, new float[] { sw * 3f, sw * 2f }, 0f);
			}
			if (JString.Equals(style, BLOCK.DOTTED))
			{
				return new BasicStroke(sw, BasicStroke.CAP_ROUND, BasicStroke.JOIN_ROUND, 10f, new float[] { 0.1f, sw * 2f }, 0f);
			}
			return new BasicStroke(sw);
		}

		/// <summary>
		/// Only inset or outset at width 1.01 or less with default style origin qualifies. The
		/// result is the channel-wise average of the light and dark shades, keeping the side
		/// color's alpha. Otherwise it returns null so PaintSide goes on to other styles.
		/// </summary>
		public static Color BlendedThinBevel(ComputedStyle s, string side, float widthPx, bool browserAccurateBevelColors)
		{
			string kw = s.Keyword(BLOCK.B + side + BLOCK.STYLE);
			if (!JString.Equals(kw, BLOCK.INSET) && !JString.Equals(kw, BLOCK.OUTSET) || widthPx > 1.01f || !s.Is_(BLOCK.BSTYLE_ORIGIN, BLOCK.DEFAULT))
			{
				return null;
			}
			Color c = s.Color(BLOCK.B + side + BLOCK.COLOR);
			bool dim = browserAccurateBevelColors || HasCustomBorderColor(s, side);
			Color lg = Lighten(c, dim);
			Color dg = Darken(c, dim);
			return new Color((lg.GetRed() + dg.GetRed()) / 2, (lg.GetGreen() + dg.GetGreen()) / 2, (lg.GetBlue() + dg.GetBlue()) / 2, c.GetAlpha());
		}

		public static Color Lighten(Color c)
		{
			return Lighten(c, false);
		}

		/// <summary>
		/// Scales all channels by one factor so the brightest rises by BevelShift, capped at 255,
		/// keeping alpha. Example: (100, 50, 0) gives factor 1.8415 and (184, 92, 0). Pure black
		/// returns the fixed light gray.
		/// </summary>
		public static Color Lighten(Color c, bool browserAccurateBevelColors)
		{
			if (!browserAccurateBevelColors)
			{
				return DefaultLight;
			}
			int r0 = c.GetRed();
			int g0 = c.GetGreen();
			int b0 = c.GetBlue();
			int peak = JMath.Max(r0, JMath.Max(g0, b0));
			if (peak == 0)
			{
				return new Color(LightBevelOfBlack, LightBevelOfBlack, LightBevelOfBlack, c.GetAlpha());
			}
			float factor = JMath.Min(255f, peak + BevelShift) / peak;
			return new Color(Scale(r0, factor), Scale(g0, factor), Scale(b0, factor), c.GetAlpha());
		}

		public static Color Darken(Color c)
		{
			return Darken(c, false);
		}

		/// <summary>
		/// Scales all channels so the brightest drops by BevelShift; a peak of 84 or less becomes
		/// black. Example: (100, 50, 0) gives factor 0.1585 and (16, 8, 0). Pure black returns the
		/// fixed dark gray.
		/// </summary>
		public static Color Darken(Color c, bool browserAccurateBevelColors)
		{
			if (!browserAccurateBevelColors)
			{
				return DefaultDark;
			}
			int r0 = c.GetRed();
			int g0 = c.GetGreen();
			int b0 = c.GetBlue();
			int peak = JMath.Max(r0, JMath.Max(g0, b0));
			if (peak == 0)
			{
				return new Color(DarkBevelOfBlack, DarkBevelOfBlack, DarkBevelOfBlack, c.GetAlpha());
			}
			float factor = JMath.Max(0f, peak - BevelShift) / peak;
			return new Color(Scale(r0, factor), Scale(g0, factor), Scale(b0, factor), c.GetAlpha());
		}

		/// <summary>
		/// Rounds and clamps the scaled channel to 0..255.
		/// </summary>
		private static int Scale(int channel, float factor)
		{
			return JMath.Max(0, JMath.Min(255, JMath.Round(channel * factor)));
		}

		/// <summary>
		/// Width comes from outline-width: keyword thin is 1, thick is 5 and any other keyword is
		/// 3, while lengths resolve with negatives clamped to 0. The rect grows by the offset plus
		/// half the width because the stroke is centred. Example: border x 10, offset 2 and width 4
		/// give ox 6, so the stroke covers 4 to 8. Auto is drawn solid.
		/// </summary>
		public static void PaintOutline(Graphics2D g, Box box)
		{
			ComputedStyle s = box.style;
			if (s == null)
			{
				return;
			}
			string ostyle = s.Keyword(BLOCK.OSTYLE);
			if (JString.IsEmpty(ostyle) || JString.Equals(ostyle, BLOCK.NONE))
			{
				return;
			}
			// This initial value is always replaced by one of the two branches below.
			float ow = BlockLayout.BorderWidthOf(s, BLOCK.MTOP);
			CssValue ow0 = s.Get(BLOCK.OWIDTH);
			if (ow0 is CssValue.Keyword)
			{
				string kw = ((CssValue.Keyword)ow0).Lower();
				ow = (JString.Equals(kw, BLOCK.THIN) ? 1 : (JString.Equals(kw, BLOCK.THICK) ? 5 : 3));
			}
			else
			{
				ow = JMath.Max(0f, ComputedStyle.Resolve(ow0, 0f, 3f));
			}
			if (ow <= 0f)
			{
				return;
			}
			float off = s.Length(BLOCK.OOFFSET, 0f, 0f);
			Rectangle2D.Float r = box.BorderRect();
			float ox = r.x - off - ow / 2f;
			float oy = r.y - off - ow / 2f;
			float ow2 = r.width + 2f * off + ow;
			float oh = r.height + 2f * off + ow;
			g.SetColor(s.Color(BLOCK.OCOLOR));
			string outlineStyle = JString.Equals(ostyle, BLOCK.AUTO) ? BLOCK.SOLID : ostyle;
			g.SetStroke(Stroke(outlineStyle, ow));
			// Radii are taken at the border-rect size and applied unchanged to the enlarged
			// outline rectangle.
			Corners outerCorners = Corners.Of(s, r.width, r.height);
			if (outerCorners.IsZero())
			{
				g.Draw(new Rectangle2D.Float(ox, oy, ow2, oh));
				return;
			}
			g.Draw(outerCorners.Path(ox, oy, ow2, oh));
		}
	}
}

/*
 * Turns the vertical-text blocks and images of a laid-out document into WordModel shapes,
 * paragraphs and image entries. EmitBlockImage and EmitVerticalCell group a block's glyphs into
 * columns, and ColumnParagraphs turns each column into one paragraph. Blocks that yield no shape
 * are snapshotted as images instead. InlineImage either renders a box's region through
 * VectorImage, which paints the layout at a magnification chosen by RenderMagnification, or embeds
 * source bytes from ReadImageData. An image id is the index of its data in document.images, taken
 * as the list size just before the add, and objectIds and transparentImageId cache ids so that
 * repeated sources share one entry.
 */
namespace RallaLix.Engine.Html.Engine.Word
{
	using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;

	using RallaLix.Awt;
	using RallaLix.Engine.Html.Engine.Css;
	using RallaLix.Engine.Html.Engine.Layout;
	using RallaLix.Engine.Html.Engine.Paged;
	using RallaLix.Java.Io;
	using RallaLix.Java.Lang;
	using RallaLix.Java.Util;

	/// <summary>Builds a WordModel from the layout tree of a laid-out document.</summary>
	public sealed partial class WordModelBuilder
	{
		// ---- vertical content ----------------------------------------
		/// <summary>
		/// Emits a block as an image in a paragraph of its own at the block's
		/// position; a block of vertical glyphs is also anchored as a shape.
		/// </summary>
		private void EmitBlockImage(BlockBox block, WordModelBuilder.Frame frame)
		{
			// Layout-coordinate rectangle of the block, used only when the block is snapshotted
			// rather than turned into a shape.
			Rectangle2D bounds = new Rectangle2D.Float(block.x, block.y, block.width, block.height);

			// A shape is only tried outside tables and when outline output is not suppressed;
			// VerticalShape returns null when no glyph columns form, which sends the block to the
			// snapshot branch.
			WordModel.Shape shape = insideTable || outlineSuppressed ? null : VerticalShape(block);
			WordModel.Image image;
			if (shape != null)
			{
				// With a shape, the paragraph below still holds an image of the block's size,
				// while the shape itself is placed on the page containing block.y; Max(1, …) keeps
				// a zero-size block at a positive twip size.
				image = PlaceholderImage(block);
				image.width = JMath.Max(1, this.ToTwips(block.width));
				image.height = JMath.Max(1, this.ToTwips(block.height));
				this.PlaceInline(shape, block.y, this.PageIndexAt(block.y), frame);
			}
			else
			{
				image = this.SnapshotClipped(block, bounds);
			}

			// A null placeholder or snapshot emits nothing and leaves frame.cursor unchanged, so
			// the next element's spaceBefore also spans this block's gap.
			if (image == null)
			{
				return;
			}

			WordModel.Paragraph paragraph = this.NewParagraph();
			this.AdvanceToPage(frame, block.y, paragraph);
			List<WordModel.Block> blocks = this.FrameBlocks(frame);
			// Gap from the frame cursor to the block top, for example cursor 100 and block.y 130
			// give ToTwips(30), with overlaps clamped to 0; a frame that has just aligned to a
			// start takes no gap, and the flag is then cleared so only this first emission skips
			// it.
			paragraph.spaceBefore = frame.alignedStart ? 0 : JMath.Max(0, this.ToTwips(block.y - frame.cursor));
			frame.alignedStart = false;
			paragraph.indentLeft = this.ToTwips(block.x - frame.left);
			// Right indent is the space left to frame.right, reduced by ToTwips(24f), so it can
			// become negative.
			paragraph.indentRight = this.ToTwips(frame.right - block.x - block.width) - this.ToTwips(24f);
			// An at-least line height keeps the line no shorter than the image.
			paragraph.lineHeight = this.ToTwips(block.height);
			paragraph.lineHeightAtLeast = true;
			WordModel.Line line = new WordModel.Line();
			image.props = new WordModel.RunProps();
			line.items.Add(image);
			paragraph.lines.Add(line);
			AddParagraphSplittingBreak(blocks, paragraph);
			// The cursor moves to the block bottom, so the next spaceBefore is measured from here.
			frame.cursor = block.y + block.height;
		}

		/// <summary>
		/// Emits the vertical glyphs of a block as a vertical-text shape, each
		/// column of glyphs becoming its own paragraph.
		/// </summary>
		private WordModel.Shape VerticalShape(BlockBox block)
		{
			List<VerticalGlyph> glyphs = block.verticalGlyphs;
			bool rightToLeft = WritingMode.IsVerticalRL(block.style);

			// Glyphs grouped into columns by their x position, counting the
			// upright ones.
			TreeMap<float?, List<VerticalGlyph>> columns = new TreeMap<float?, List<VerticalGlyph>>();
			int upright = 0;
			foreach (VerticalGlyph glyph in glyphs)
			{
				float? column = default(float?);
				foreach (float? key in columns.KeySet())
				{
					// A glyph joins the first existing key within 0.5 of its x, otherwise it
					// starts a new column keyed by its own x. For example, with key 10.0, a glyph
					// at 10.3 joins it and one at 10.6 opens a new column.
					if (JMath.Abs((float) key.Value - glyph.x) < 0.5f)
					{
						column = key;
						break;
					}
				}

				if (!column.HasValue)
				{
					column = glyph.x;
					columns.Put(column, new ArrayList<VerticalGlyph>());
				}

				columns.Get(column).Add(glyph);
				if (!glyph.rotated)
				{
					upright++;
				}
			}

			// No glyphs means no columns, and the null result makes EmitBlockImage snapshot the
			// block.
			if (columns.IsEmpty())
			{
				return null;
			}

			// The TreeMap keeps keys ascending, so vertical-rl reads columns from the largest x
			// down and other modes read them from the smallest x up.
			List<float?> order = rightToLeft ? new ArrayList<float?>(columns.DescendingKeySet()) : new ArrayList<float?>(columns.KeySet());
			int pageIndex = this.PageIndexAt(block.y);
			// The page index is clamped to the last segment page, so a block beyond the pages is
			// positioned against the last one.
			Page page = segmentPages.Get(JMath.Min(pageIndex, segmentPages.Size() - 1));
			PageSize pageSize = ScaledPageSize(page);
			// vertical is 3 for sideways-lr, otherwise 2 when more than half the glyphs are
			// upright (7 of 12 gives 14 > 12, so 2) and 1 otherwise (6 of 12). x and y are
			// page-relative: margin plus block position, with the page's content top removed from
			// y.
			WordModel.Shape shape = new WordModel.Shape()
			{
				vertical = WritingMode.IsSidewaysLR(block.style) ? 3 : (upright * 2 > glyphs.Size() ? 2 : 1),
				x = this.ToTwips(pageSize.GetMarginLeft() + block.x),
				y = this.ToTwips(pageSize.GetMarginTop() + block.y - page.GetContentTop()),
				width = this.ToTwips(block.width),
				height = this.ToTwips(block.height),
				blocks = new ArrayList<WordModel.Block>()
			};

			shape.blocks.AddAll(this.ColumnParagraphs(block, columns, order, rightToLeft, block.y));
			shape.props = new WordModel.RunProps();
			return shape;
		}

		/// <summary>
		/// Emits the per-column paragraphs of vertically stacked glyphs, columns
		/// taken in the given order (right to left when vertical-rl).
		/// </summary>
		private List<WordModel.Block> ColumnParagraphs(BlockBox block, TreeMap<float?, List<VerticalGlyph>> columns, List<float?> order, bool rightToLeft, float top)
		{
			List<WordModel.Block> blocks = new ArrayList<WordModel.Block>();
			// edge is the near side of the previous column, starting at the block's start edge
			// (its right edge for vertical-rl). Each paragraph's spaceBefore is the gap from edge
			// to this column: with block.x 0, width 100, right to left, a column at 70 with width
			// 20 gives 100 - 90 = 10, and edge becomes 70.
			float edge = rightToLeft ? block.x + block.width : block.x;
			bool sideways = WritingMode.IsSidewaysLR(block.style);
			foreach (float? column in order)
			{
				List<VerticalGlyph> glyphs = columns.Get(column);
				bool allLogical = true;
				float minY = float.MaxValue;
				float maxY = float.MinValue;
				foreach (VerticalGlyph glyph in glyphs)
				{
					// The comparator is told to use logical order only if every glyph in the
					// column has a non-negative logical index. The sort reorders the list held in
					// the map.
					allLogical &= glyph.logical >= 0;
					minY = JMath.Min(minY, glyph.y);
					maxY = JMath.Max(maxY, glyph.y + glyph.advance);
				}

				bool logicalOrder = allLogical;
				Collections.Sort<VerticalGlyph>(glyphs, new Anon_Comparator_7(this, logicalOrder));
				float columnWidth = 0f;
				foreach (VerticalGlyph glyph in glyphs)
				{
					columnWidth = JMath.Max(columnWidth, glyph.cellWidth);
				}

				WordModel.Paragraph paragraph = this.NewParagraph();
				// The widest glyph cell sets an exact line height of at least 1 twip.
				paragraph.lineHeight = JMath.Max(1, this.ToTwips(columnWidth));
				paragraph.lineHeightAtLeast = false;
				paragraph.spaceBefore = JMath.Max(0, this.ToTwips(rightToLeft ? edge - ((float) column.Value + columnWidth) : (float) column.Value - edge));
				// Outside sideways mode, PhysicalAlignment 2 aligns the paragraph with align 2 and
				// a right indent equal to the space below the lowest glyph end. For example, top
				// 50, height 200 and maxY 220 give ToTwips(30).
				if (!sideways && VerticalTextLayout.PhysicalAlignment(block.style) == 2)
				{
					paragraph.align = 2;
					paragraph.indentRight = JMath.Max(0, this.ToTwips(top + block.height - maxY));
				}
				else
				{
					// Otherwise the left indent is the space above the first glyph (minY - top),
					// or for sideways the space below the last glyph, clamped to 0.
					paragraph.indentLeft = JMath.Max(0, this.ToTwips(sideways ? top + block.height - maxY : minY - top));
					paragraph.indentRight = -this.ToTwips(24f);
				}

				// Moves edge past this column so the next gap is measured from its far side.
				edge = rightToLeft ? (float) column.Value : (float) column.Value + columnWidth;

				// Runs are split at any change of font or colour.
				WordModel.Line line = new WordModel.Line();
				StringBuilder text = new StringBuilder();
				VerticalGlyph runGlyph = null;
				foreach (VerticalGlyph glyph in glyphs)
				{
					// Only glyphs without an atom add characters; others are left out of the
					// line's text.
					if (glyph.atom == null)
					{
						if (runGlyph != null)
						{
							// For example, glyphs A and B in font F followed by C in font G give
							// runs "AB" (props of A) and "C" (props of C).
							if (!((object) glyph.font).Equals((object) runGlyph.font) || !NullSafeEquals(glyph.color, runGlyph.color))
							{
								line.items.Add(new WordModel.Text(text.ToString(), this.GlyphProps(block, runGlyph)));
								text.SetLength(0);
								runGlyph = null;
							}
						}

						if (runGlyph == null)
						{
							runGlyph = glyph;
						}

						text.Append(glyph.ch);
					}
				}

				// Flushes the last run. A column whose glyphs all have atoms still becomes a
				// paragraph with an empty line.
				if (runGlyph != null)
				{
					line.items.Add(new WordModel.Text(text.ToString(), this.GlyphProps(block, runGlyph)));
				}

				paragraph.lines.Add(line);
				blocks.Add(paragraph);
			}

			return blocks;
		}

		/// <summary>
		/// Same x-tolerance grouping as VerticalShape; the upright count comes back through the
		/// one-element array because the method already returns the map.
		/// </summary>
		private static TreeMap<float?, List<VerticalGlyph>> GroupColumns(BlockBox block, int[] upright)
		{
			TreeMap<float?, List<VerticalGlyph>> columns = new TreeMap<float?, List<VerticalGlyph>>();
			foreach (VerticalGlyph glyph in block.verticalGlyphs)
			{
				float? column = default(float?);
				foreach (float? key in columns.KeySet())
				{
					if (JMath.Abs((float) key.Value - glyph.x) < 0.5f)
					{
						column = key;
						break;
					}
				}

				if (!column.HasValue)
				{
					column = glyph.x;
					columns.Put(column, new ArrayList<VerticalGlyph>());
				}

				columns.Get(column).Add(glyph);
				if (!glyph.rotated)
				{
					upright[0]++;
				}
			}

			return columns;
		}

		/// <summary>Emits a run of vertical glyphs inside a table cell; the cell's vertical mode renders the columns, right to left when vertical-rl.</summary>
		private bool EmitVerticalCell(BlockBox block, WordModel.Cell cell)
		{
			// Returns false and leaves the cell untouched when there are no glyphs or outline
			// output is suppressed.
			if (block.verticalGlyphs == null || block.verticalGlyphs.IsEmpty() || outlineSuppressed)
			{
				return false;
			}

			bool rightToLeft = WritingMode.IsVerticalRL(block.style);
			int[] upright = new int[] {0};
			TreeMap<float?, List<VerticalGlyph>> columns = GroupColumns(block, upright);
			if (columns.IsEmpty())
			{
				return false;
			}

			List<float?> order = rightToLeft ? new ArrayList<float?>(columns.DescendingKeySet()) : new ArrayList<float?>(columns.KeySet());
			cell.vertical = WritingMode.IsSidewaysLR(block.style) ? 3 : (upright[0] * 2 > block.verticalGlyphs.Size() ? 2 : 1);
			// Indents are measured from padding.top above block.y rather than from block.y itself.
			cell.blocks.AddAll(this.ColumnParagraphs(block, columns, order, rightToLeft, block.y - block.padding.top));
			return true;
		}

		/// <summary>Run properties of a vertical glyph, with the glyph's own colour.</summary>
		private WordModel.RunProps GlyphProps(BlockBox block, VerticalGlyph glyph)
		{
			// Run properties come from the block style and the glyph's font, then the colour is
			// replaced by the glyph's own, with 0 when RgbOrDefault has none.
			WordModel.RunProps props = this.BuildRunProps(block.style, glyph.font, null, 0f, null);
			props.color = RgbOrDefault(glyph.color, 0);
			return props;
		}

		private static bool NullSafeEquals(object first, object second)
		{
			// Both null compares equal; a null first value against a non-null second compares
			// unequal.
			if (first != null)
			{
				return first.Equals(second);
			}

			return second == null;
		}

		// ---- images ---------------------------------------------------
		/// <summary>
		/// Emits an inline image. An image with a border, background or outline
		/// is rendered as a vector image of its box; other images embed their
		/// image data, once per source.
		/// </summary>
		private WordModel.Image InlineImage(ReplacedBox box)
		{
			object source;
			int? id;
			WordModel.Image image;
			// A decorated image is rendered as a picture of its border box so that border,
			// background and outline appear; if rendering yields null, it falls through to
			// embedding the source.
			if (box.HasImage() && HasDecoration(box))
			{
				WordModel.Image rendered = BorderBoxImage(box);
				if (rendered != null)
				{
					// Alt text is taken only for accessible output; an attribute that is present
					// but blank marks the image decorative, and a missing one leaves alt null and
					// decorative false.
					if (box.element != null && accessibleOutput)
					{
						rendered.alt = box.element.GetAttribute(baa.bgq.ahg());
						rendered.decorative = rendered.alt != null && JString.IsEmpty(JString.Trim(rendered.alt));
					}

					return rendered;
				}
			}

			if (!box.HasImage())
			{
				WordModel.Image rendered = BorderBoxImage(box);
				// For an element matching baa.bgq.jY(), its text content is attached as SVG to the
				// rendered image's data; this is skipped for the shared transparent entry so that
				// entry's data is not changed.
				if (rendered != null && rendered.id != transparentImageId && box.element != null && box.element.Is_(baa.bgq.jY()))
				{
					document.images.Get(rendered.id).svg = SvgSource(box.element.GetTextContent());
				}

				return rendered;
			}

			// The deduplication key is the URI when there is one, otherwise the image object, so
			// repeated uses of one source read its data once and share an id.
			source = box.imageUri != null ? (object) box.imageUri : (object) box.Image();
			id = objectIds.Get(source);
			if (!id.HasValue)
			{
				WordModel.ImageData data = this.ReadImageData(box);
				if (data == null)
				{
					return null;
				}

				// The id is the list size before the add, i.e. the index the data lands at.
				id = document.images.Size();
				document.images.Add(data);
				objectIds.Put(source, id);
			}

			image = new WordModel.Image();
			image.id = id.Value;
			image.width = JMath.Max(1, this.ToTwips(box.width));
			image.height = JMath.Max(1, this.ToTwips(box.height));

			if (box.element != null && accessibleOutput)
			{
				image.alt = box.element.GetAttribute(baa.bgq.ahg());
				image.decorative = image.alt != null && JString.IsEmpty(JString.Trim(image.alt));
			}

			return image;
		}

		private static bool HasDecoration(ReplacedBox box)
		{
			ComputedStyle style = box.style;
			if (style == null)
			{
				return false;
			}

			// A box counts as decorated when any border side is positive, its background has
			// non-zero alpha, or its outline style or width is set and not none.
			if (box.border.top > 0f || box.border.right > 0f || box.border.bottom > 0f || box.border.left > 0f)
			{
				return true;
			}

			Color background = style.Color(baa.bgq.aar());
			CssValue outlineStyle = style.Get(baa.bgq.aHa());
			CssValue outlineWidth = style.Get(baa.bgq.aHE());
			return (background != null && background.GetAlpha() > 0) || (outlineStyle != null && !outlineStyle.IsNone()) || (outlineWidth != null && !outlineWidth.IsNone());
		}

		private static float RenderMagnification(double width, double height)
		{
			return RenderMagnification(width, height, 3f);
		}

		/// <summary>
		/// Render magnification for a rectangle of the given size, at most the
		/// requested one and capped by pixel area and side length, or -1 when
		/// the size is invalid or the magnification would be too small.
		/// </summary>
		private static float RenderMagnification(double width, double height, float requested)
		{
			// A zero, negative, NaN (the comparison fails) or infinite side gives -1.
			if (!(width > 0d) || !(height > 0d) || JDouble.IsInfinite(width) || JDouble.IsInfinite(height))
			{
				return -1f;
			}

			float scale = requested;
			// Divides by 1.5 until the pixel area fits 1.6e7 or the scale reaches 1. For example,
			// 4000×3000 at 3 goes 3 → 2 → 1.333 → 0.889, where the area is 9.5e6.
			while (width * scale * height * scale > 1.6e7 && scale > 1f)
			{
				scale /= 1.5f;
			}

			if (width * scale * height * scale > 1.6e7)
			{
				// If scale 1 still exceeds the area cap, the exact root is used. For example,
				// 10000×10000 stops the loop at 0.889 with 7.9e7 pixels and gets sqrt(1.6e7 / 1e8)
				// = 0.4.
				scale = (float) JMath.Sqrt(1.6e7 / (width * height));
			}

			// Caps each rendered side at 16384 pixels.
			scale = (float) JMath.Min(scale, JMath.Min(16384d / width, 16384d / height));

			// Rounding the sides up can cross the area cap above by a sliver.
			if (JMath.Max(1d, width * scale) * JMath.Max(1d, height * scale) > 1.6e7)
			{
				scale = ((float) (1.6e7 / JMath.Max(width, height))) / ((float) JMath.Max(1d, JMath.Min(width, height) * scale));
			}

			// Scales below 1/16 are rejected with -1.
			return scale < 0.0625f ? -1f : scale;
		}

		/// <summary>Vector image of a box's border rectangle.</summary>
		private WordModel.Image BorderBoxImage(Box box)
		{
			return VectorImage(box.BorderLeft(), box.BorderTop(), box.BorderWidth(), box.BorderHeight());
		}

		/// <summary>Vector image of a rectangle of the document at the default magnification.</summary>
		private WordModel.Image VectorImage(float left, float top, float width, float height)
		{
			return VectorImage(left, top, width, height, 3f);
		}

		/// <summary>
		/// Magnification for rendering a line: 3 unless the line holds only
		/// images, then the largest ratio of intrinsic to laid-out image width,
		/// kept between 1 and 3.
		/// </summary>
		private static float LineMagnification(LineBox line)
		{
			float ratio = 0f;
			bool hasImage = false;
			for (int i = 0; i < line.fragments.Size(); i++)
			{
				InlineFragment fragment = line.fragments.Get(i);
				if (fragment.IsText())
				{
					// Text counts only if something other than whitespace or no-break spaces
					// remains.
					if (fragment.text != null && !JString.IsEmpty(JString.Trim(JString.Replace(fragment.text, '\u00A0', ' '))))
					{
						return 3f;
					}
				}
				else if (fragment.box is ReplacedBox replaced && replaced.HasImage() && fragment.box.width > 0f)
				{
					int intrinsicWidth = JMath.Round(replaced.intrinsicWidth);
					if (intrinsicWidth <= 0)
					{
						return 3f;
					}

					// For example, intrinsic width 600 laid out at 200 gives ratio 3, while 150 at
					// 200 gives 0.75, which the final clamp raises to 1.
					ratio = JMath.Max(ratio, intrinsicWidth / fragment.box.width);
					hasImage = true;
				}
				else if (fragment.width > 0f && fragment.height > 0f)
				{
					// Any other fragment with area forces 3, as does a line with no images.
					return 3f;
				}
			}

			return hasImage ? JMath.Min(3f, JMath.Max(1f, ratio)) : 3f;
		}

		/// <summary>
		/// Vector image of a rectangle, rendered from this document's layout at
		/// up to the given magnification.
		/// </summary>
		private WordModel.Image VectorImage(float left, float top, float width, float height, float magnification)
		{
			// Rectangles under one unit on either side give no image.
			if (width < 1f || height < 1f)
			{
				return null;
			}

			float scale = RenderMagnification((double) width, (double) height, magnification);
			if (scale < 0f)
			{
				return null;
			}

			// Canvas sides are the scaled sides rounded, at least one pixel.
			BufferedImage canvas = new BufferedImage(JMath.Max(1, JMath.Round(width * scale)), JMath.Max(1, JMath.Round(height * scale)), BufferedImage.TYPE_INT_ARGB);
			Graphics2D graphics = canvas.CreateGraphics();
			try
			{
				graphics.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
				graphics.SetRenderingHint(RenderingHints.KEY_TEXT_ANTIALIASING, RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
				graphics.SetRenderingHint(RenderingHints.KEY_RENDERING, RenderingHints.VALUE_RENDER_QUALITY);
				// Scaling then translating maps document point (left, top) to the canvas origin,
				// so only the requested rectangle lands on the canvas.
				graphics.Scale(scale, scale);
				graphics.Translate(-left, -top);

				renderedDocument.Paint(graphics, new Rectangle2D.Float(left, top, width, height), false);
			}
			catch (RuntimeException)
			{
				// A paint failure gives no image; the finally block disposes the graphics on both
				// paths.
				return null;
			}
			finally
			{
				graphics.Dispose();
			}

			// An area that painted nothing reuses the shared transparent entry instead of adding a
			// new PNG.
			if (IsFullyTransparent(canvas))
			{
				return new WordModel.Image()
				{
					id = TransparentImageId(),
					width = JMath.Max(1, this.ToTwips(width)),
					height = JMath.Max(1, this.ToTwips(height))
				};
			}

			WordModel.ImageData data = new WordModel.ImageData();
			data.pixelWidth = canvas.GetWidth();
			data.pixelHeight = canvas.GetHeight();
			try
			{
				ByteArrayOutputStream output = new ByteArrayOutputStream();
				output.Write(EncodePng(canvas));
				data.bytes = output.ToByteArray();
				data.mime = baa.bgq.aHe();
			}
			catch (System.IO.IOException)
			{
				return null;
			}

			// Vector images are not deduplicated: each call appends a new entry.
			WordModel.Image image = new WordModel.Image() {id = document.images.Size()};
			document.images.Add(data);

			image.width = JMath.Max(1, this.ToTwips(width));
			image.height = JMath.Max(1, this.ToTwips(height));
			return image;
		}

		/// <summary>The shared fully transparent 1×1 PNG of a vector image that painted nothing.</summary>
		private int TransparentImageId()
		{
			// Created once and cached in transparentImageId; if encoding fails, the entry is still
			// registered with empty bytes.
			if (!transparentImageId.HasValue)
			{
				WordModel.ImageData data = new WordModel.ImageData();
				data.pixelWidth = 1;
				data.pixelHeight = 1;
				try
				{
					data.bytes = EncodePng(new BufferedImage(1, 1, BufferedImage.TYPE_INT_ARGB));
				}
				catch (System.IO.IOException)
				{
					data.bytes = new sbyte[0];
				}

				data.mime = baa.bgq.aHe();
				transparentImageId = document.images.Size();
				document.images.Add(data);
			}

			return transparentImageId.Value;
		}

		/// <summary>Whether every pixel painted is fully transparent.</summary>
		private static bool IsFullyTransparent(BufferedImage image)
		{
			DataBuffer buffer = image.GetRaster().GetDataBuffer();
			// Buffers other than int ARGB are treated as painted.
			if (!(buffer is DataBufferInt) || image.GetType() != BufferedImage.TYPE_INT_ARGB)
			{
				return false;
			}

			foreach (int pixel in ((DataBufferInt) buffer).GetData())
			{
				// The top 8 bits of an ARGB pixel are its alpha; any non-zero alpha means
				// something was painted.
				if (((pixel >> 24) & 0xff) != 0)
				{
					return false;
				}
			}

			return true;
		}

		private WordModel.ImageData ReadImageData(ReplacedBox box)
		{
			WordModel.ImageData data = new WordModel.ImageData();

			// An image file of a recognised type keeps its original bytes.
			RallaLix.Awt.Image image;
			BufferedImage raster;
			// The file's own bytes are kept only with a URI, an orientation of at most 1, a
			// positive intrinsic size and a MIME type that ImageMimeType recognises; pixel size is
			// then the intrinsic size rounded.
			if (box.imageUri != null && box.imageOrientation <= 1 && box.intrinsicWidth > 0f && box.intrinsicHeight > 0f)
			{
				sbyte[] bytes = ReadResource(box.imageUri);
				string mime = bytes == null ? null : ImageMimeType(bytes);
				if (mime != null)
				{
					data.pixelWidth = JMath.Round(box.intrinsicWidth);
					data.pixelHeight = JMath.Round(box.intrinsicHeight);
					data.bytes = bytes;
					data.mime = mime;
					return data;
				}
			}

			image = box.Image();
			if (image is BufferedImage)
			{
				BufferedImage buffered = (BufferedImage) image;
				data.pixelWidth = buffered.GetWidth();
				data.pixelHeight = buffered.GetHeight();
				string uri = htmlEngine.GetImageStore().SourceUri(buffered);
				// Bytes the image store links to this decoded image are reused under the same
				// orientation condition. Unrecognised bytes are read as text into svg, and control
				// still falls through, so the data carries both that SVG and a PNG of the raster.
				if (uri != null && htmlEngine.GetImageStore().SourceOrientation(buffered) <= 1)
				{
					sbyte[] bytes = ReadResource(uri);
					string mime = bytes == null ? null : ImageMimeType(bytes);
					if (mime != null)
					{
						data.bytes = bytes;
						data.mime = mime;
						return data;
					}

					if (bytes != null)
					{
						try
						{
							data.svg = SvgSource(JString.NewString(bytes, baa.bgq.ax()));
						}
						catch (UnsupportedEncodingException)
						{
							data.svg = null;
						}
					}
				}
			}

			// The PNG path overwrites the pixel size with the raster's; an image that cannot be
			// converted gives no data.
			raster = ToBufferedImage(image);
			if (raster == null)
			{
				return null;
			}

			data.pixelWidth = raster.GetWidth();
			data.pixelHeight = raster.GetHeight();
			try
			{
				ByteArrayOutputStream output = new ByteArrayOutputStream();
				output.Write(EncodePng(raster));
				data.bytes = output.ToByteArray();
				data.mime = baa.bgq.aHe();
				return data;
			}
			catch (System.IO.IOException)
			{
				return null;
			}
		}

		/// <summary>Bytes of an image file resource, or null when it cannot be read.</summary>
		private sbyte[] ReadResource(string uri)
		{
			try
			{
				// The using block closes the stream. A null stream or any exception while opening
				// or reading gives null.
				using (InputStream input = htmlEngine.GetResourceLoader().Open(uri))
				{
					if (input == null)
					{
						return null;
					}

					ByteArrayOutputStream output = new ByteArrayOutputStream();
					sbyte[] buffer = new sbyte[8192];
					int count;
					// Copies in 8192-byte chunks until Read returns zero or less.
					while ((count = input.Read(buffer)) > 0)
					{
						output.Write(buffer, 0, count);
					}

					return output.ToByteArray();
				}
			}
			catch (System.Exception)
			{
				return null;
			}
		}
	}
}

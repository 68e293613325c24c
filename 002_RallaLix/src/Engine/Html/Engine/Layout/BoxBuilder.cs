/*
 * Turns a parsed DOM document into a tree of layout boxes. Build resolves the root style, creates
 * the root block, then walks the DOM through BuildChildren. For each child, BuildChildren resolves
 * its style, picks a box type in CreateBox, fills replaced boxes with labels and intrinsic sizes
 * in SetupReplaced, and adds pseudo-element boxes with generated content. Each block is normalized
 * after its own children exist, so the tree is regrouped bottom-up: table parts get anonymous
 * table, row-group, row and cell wrappers, flex and grid children become items, and mixed inline
 * and block children are split into anonymous blocks. Finishing passes add list markers,
 * column-set wrappers and first-letter and first-line adjustments, and image and background URLs
 * are prefetched along the way when the context's loader allows it.
 */
using RallaLix.Engine.Html.Engine.Css;

namespace RallaLix.Engine.Html.Engine.Layout
{
public class BoxBuilder {
	private readonly RallaLix.Engine.Html.Engine.Css.StyleResolver styleResolver;
	private readonly LayoutContext context;
	/// <summary>
	/// Computed once in the constructor and checked before every prefetch call, so those paths can
	/// use context.loader without a null check.
	/// </summary>
	private readonly bool prefetchEnabled;
	private const string ChooseFileLabel = "Choose File";
	private const string NoFileChosenLabel = "No file chosen";
	/// <summary>
	/// Nesting level for generated quote keywords. It lives on the instance, so it carries across
	/// every pseudo-element of a build and across later Build calls on the same builder.
	/// </summary>
	private int quoteDepth;

	public BoxBuilder(RallaLix.Engine.Html.Engine.Css.StyleResolver resolver, LayoutContext ctx) {
		styleResolver = resolver;
		context = ctx;
		prefetchEnabled = ctx.loader != null && ctx.loader.CanPrefetch();
	}

	/// <summary>
	/// Requests each URL found in the style's baa.bgq.aHa() value: a single Url, Urls directly
	/// inside a list, or Urls one list deeper. Deeper nesting and non-Url items are ignored, and a
	/// null or none value requests nothing.
	/// </summary>
	private void PrefetchBackgroundImages(RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		RallaLix.Engine.Html.Engine.Css.CssValue background = style.Get(baa.bgq.aHa());
		if (background == null || background.IsNone()) {
			return;
		}

		if (background is RallaLix.Engine.Html.Engine.Css.CssValue.Url) {
			this.PrefetchUrl((RallaLix.Engine.Html.Engine.Css.CssValue.Url)background);
			return;
		}

		if (background is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList) {
			foreach (RallaLix.Engine.Html.Engine.Css.CssValue item in ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)background).items) {
				if (item is RallaLix.Engine.Html.Engine.Css.CssValue.Url) {
					this.PrefetchUrl((RallaLix.Engine.Html.Engine.Css.CssValue.Url)item);
				} else if (item is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList) {
					foreach (RallaLix.Engine.Html.Engine.Css.CssValue inner in ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)item).items) {
						if (inner is RallaLix.Engine.Html.Engine.Css.CssValue.Url) {
							this.PrefetchUrl((RallaLix.Engine.Html.Engine.Css.CssValue.Url)inner);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Walks child elements depth-first and stops below depth 512. For elements whose tag matches
	/// aak(), a source is prefetched only when the src attribute is missing or empty, using the
	/// source that ImageSource picks. Matching elements are not descended into, and other elements
	/// are entered only when they have children.
	/// </summary>
	private void PrefetchImages(RallaLix.Engine.Html.Engine.Dom.Element element, int depth) {
		if (depth > 512) {
			return;
		}

		foreach (RallaLix.Engine.Html.Engine.Dom.Element child in element.GetChildElements()) {
			if (RallaLix.Java.Lang.JString.Equals(child.GetTagName(), baa.bgq.aak())) {
				string src = child.GetAttribute(baa.bgq.aAZ());
				if (src == null || RallaLix.Java.Lang.JString.Length(src) == 0) {
					string picked = this.ImageSource(child);
					if (picked != null && RallaLix.Java.Lang.JString.Length(picked) > 0) {
						context.loader.Prefetch(context.ResolveUri(picked));
					}
				}
			} else if (child.HasChildren()) {
				this.PrefetchImages(child, depth + 1);
			}
		}
	}

	/// <summary>
	/// Skips null or empty URLs and those starting with baa.bgq.NK(). Any other URL is resolved
	/// against the context before it is requested.
	/// </summary>
	private void PrefetchUrl(RallaLix.Engine.Html.Engine.Css.CssValue.Url value) {
		if (value.url != null && RallaLix.Java.Lang.JString.Length(value.url) > 0 && !RallaLix.Java.Lang.JString.StartsWith(value.url, baa.bgq.NK())) {
			context.loader.Prefetch(context.ResolveUri(value.url));
		}
	}

	/// <summary>
	/// Produces the root block box. A document without a root element yields a BlockBox with no
	/// element whose fresh style holds only the jb() keyword.
	/// </summary>
	public virtual RallaLix.Engine.Html.Engine.Layout.BlockBox Build(RallaLix.Engine.Html.Engine.Dom.Document doc) {
		RallaLix.Engine.Html.Engine.Dom.Element root = doc.GetDocumentElement();
		if (root == null) {
			RallaLix.Engine.Html.Engine.Css.ComputedStyle emptyStyle = new RallaLix.Engine.Html.Engine.Css.ComputedStyle(null, null);
			emptyStyle.Put(baa.bgq.jb(), RallaLix.Engine.Html.Engine.Css.CssValue.Keyword_(baa.bgq.ali()));
			return new BlockBox(emptyStyle, null);
		}

		if (prefetchEnabled) {
			this.PrefetchImages(root, 0);
		}

		// The root style is resolved twice. The first pass gives the root font size, which is
		// stored on that style and on the resolver; the second pass recomputes the style so values
		// relative to the root font size use it.
		RallaLix.Engine.Html.Engine.Css.ComputedStyle style = styleResolver.StyleFor(root, null);
		style.SetRootFontSizePx(style.GetFontSize());
		styleResolver.SetRootFontSize(style.GetFontSize());
		style = styleResolver.StyleFor(root, null);
		// CreateBox may return an InlineBox, a ReplacedBox or null (for the jB() display). In each
		// of those cases a plain BlockBox is made from the root style instead, so Build never
		// returns null.
		RallaLix.Engine.Html.Engine.Layout.Box rootBox = this.CreateBox(root, style, null);
		RallaLix.Engine.Html.Engine.Layout.BlockBox result;
		if (rootBox is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
			result = (RallaLix.Engine.Html.Engine.Layout.BlockBox)rootBox;
		} else {
			result = new RallaLix.Engine.Html.Engine.Layout.BlockBox(style, root);
		}

		// The kind is forced to BLOCK whatever the root's display gave, so a root styled as flex,
		// grid or table is treated as a plain block at this level.
		result.kind = RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.BLOCK;
		// Children must exist before Normalize, because normalization regroups exactly the boxes
		// BuildChildren added.
		this.BuildChildren(root, style, result);
		Normalize(result);
		return result;
	}

	/// <summary>
	/// Chooses the box type from the effective display: null for jB(), a ReplacedBox for replaced
	/// elements, an InlineBox for alj(), and otherwise a BlockBox whose kind comes from KindFor.
	/// Child boxes are not added here; BuildChildren does that afterwards.
	/// </summary>
	private RallaLix.Engine.Html.Engine.Layout.Box CreateBox(RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, RallaLix.Engine.Html.Engine.Layout.Box parent) {
		string display = this.EffectiveDisplay(style);
		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.jB())) {
			return null;
		}

		// Backgrounds are prefetched only for elements that will get a box, since the jB() display
		// has already returned.
		if (prefetchEnabled) {
			this.PrefetchBackgroundImages(style);
		}

		string tag = element.GetTagName();
		// Replaced elements are detected before display is examined, so they always get a
		// ReplacedBox; display only decides whether it is atomic inline (any non-block display) or
		// block-level.
		if (this.IsReplaced(element)) {
			RallaLix.Engine.Html.Engine.Layout.ReplacedBox replaced = new RallaLix.Engine.Html.Engine.Layout.ReplacedBox(style, element);
			replaced.atomicInline = !IsBlockDisplay(display);
			this.SetupReplaced(replaced, element, style);
			return replaced;
		}

		// Elements with the akX() tag become an InlineBox with forcedBreak set, which FirstTextBox
		// treats as the end of the first line.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.akX())) {
			return new InlineBox(style, element){forcedBreak = true};
		}

		// For the alJ() tag, an alj() display becomes alK(), and a display that EffectiveDisplay
		// blockified from alj() to ali() becomes alJ(). KindFor maps both results to TABLE, so
		// such elements keep a table kind instead of becoming a plain inline or block.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.alJ()) && RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alj())) {
			display = baa.bgq.alK();
		} else if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.alJ()) && RallaLix.Java.Lang.JString.Equals(display, baa.bgq.ali()) && RallaLix.Java.Lang.JString.Equals(baa.bgq.alj(), style.Display())) {
			display = baa.bgq.alJ();
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alj())) {
			return new InlineBox(style, element);
		}

		// atomicInline is set when the display starts with alk(); IsBlockLevel then treats the
		// block as inline-level, so Normalize keeps it inside inline runs.
		return new BlockBox(style, element){kind = KindFor(display), atomicInline = RallaLix.Java.Lang.JString.StartsWith(display, baa.bgq.alk())};
	}

	/// <summary>
	/// Maps a display value to a block kind. Values are checked in pairs that give the same kind,
	/// for example alL() and all() both give FLEX. Anything unmatched gives BLOCK, so the shown
	/// code never returns null.
	/// </summary>
	public static RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind? KindFor(string display) {
		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alL()) || RallaLix.Java.Lang.JString.Equals(display, baa.bgq.all())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.FLEX;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alM()) || RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alm())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.GRID;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alJ()) || RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alK())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alN()) || RallaLix.Java.Lang.JString.Equals(display, baa.bgq.aln()) || RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alO())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alo())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alP())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alp())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CAPTION;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alQ())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_COLUMN;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alq())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_COLUMN_GROUP;
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.alR())) {
			return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.LIST_ITEM;
		}

		return RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.BLOCK;
	}

	/// <summary>
	/// True for the listed block-level values and any value starting with alS(). CreateBox uses it
	/// to make replaced boxes non-atomic, and AddPseudoElement uses it to choose a BlockBox.
	/// </summary>
	public static bool IsBlockDisplay(string d) {
		return RallaLix.Java.Lang.JString.Equals(d, baa.bgq.ali()) || RallaLix.Java.Lang.JString.Equals(d, baa.bgq.alr()) || RallaLix.Java.Lang.JString.Equals(d, baa.bgq.alR()) || RallaLix.Java.Lang.JString.Equals(d, baa.bgq.alL()) || RallaLix.Java.Lang.JString.Equals(d, baa.bgq.alM()) || RallaLix.Java.Lang.JString.Equals(d, baa.bgq.alJ()) || RallaLix.Java.Lang.JString.StartsWith(d, baa.bgq.alS());
	}

	/// <summary>
	/// Returns the display used for box creation. An empty value counts as alj(), and the jB()
	/// value is returned unchanged so callers can skip the element. Floated or absolutely
	/// positioned elements are blockified, so a floated alj() element is treated as ali().
	/// </summary>
	private string EffectiveDisplay(RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		string display = style.Display();
		if (RallaLix.Java.Lang.JString.IsEmpty(display)) {
			display = baa.bgq.alj();
		}

		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.jB())) {
			return display;
		}

		if (style.IsFloating() || style.IsAbsolutelyPositioned()) {
			return BlockifyDisplay(display);
		}

		return display;
	}

	/// <summary>
	/// Converts an inline-level display to a block-level one. For all(), alm() and alK() the result
	/// falls in the same KindFor kind as the input, so only the inline level changes. The alj(),
	/// als() and pT() values and any alS() prefix become ali(); unlisted values pass through
	/// unchanged.
	/// </summary>
	public static string BlockifyDisplay(string d) {
		if (RallaLix.Java.Lang.JString.Equals(d, baa.bgq.alj()) || RallaLix.Java.Lang.JString.Equals(d, baa.bgq.als()) || RallaLix.Java.Lang.JString.Equals(d, baa.bgq.pT())) {
			return baa.bgq.ali();
		}

		if (RallaLix.Java.Lang.JString.Equals(d, baa.bgq.all())) {
			return baa.bgq.alL();
		}

		if (RallaLix.Java.Lang.JString.Equals(d, baa.bgq.alm())) {
			return baa.bgq.alM();
		}

		if (RallaLix.Java.Lang.JString.Equals(d, baa.bgq.alK())) {
			return baa.bgq.alJ();
		}

		if (RallaLix.Java.Lang.JString.StartsWith(d, baa.bgq.alS())) {
			return baa.bgq.ali();
		}

		return d;
	}

	/// <summary>
	/// Returns one bullet per unit of the given length, so a length of 5 gives five bullets and 0
	/// gives an empty string.
	/// </summary>
	private static string MaskText(int length) {
		RallaLix.Java.Lang.StringBuilder masked = new RallaLix.Java.Lang.StringBuilder(length);
		for (int index = 0; index < length; index++) {
			masked.Append('•');
		}

		return masked.ToString();
	}

	/// <summary>
	/// Returns 0 for null or empty text without resolving a font; otherwise measures the text with
	/// the font the context resolves for the style.
	/// </summary>
	private float MeasureText(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, string text) {
		if (text == null || RallaLix.Java.Lang.JString.Length(text) == 0) {
			return 0f;
		}

		return context.measurer.StringWidth(context.fonts.Resolve(style), text);
	}

	/// <summary>
	/// Width of a control sized in characters. Each character adds half the font size, rounded, and
	/// a base of 2.667 font sizes, rounded, is added less one character. With font size 16 and size
	/// 20: charWidth 8 and baseWidth 43, giving 20 * 8 + 35 = 195. A negative size counts as 0,
	/// which gives 35.
	/// </summary>
	private static float InputWidthForSize(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, int size) {
		float fontSize = style.GetFontSize();
		float charWidth = RallaLix.Java.Lang.JMath.Round(0.5f * fontSize);
		float baseWidth = RallaLix.Java.Lang.JMath.Round(2.667f * fontSize);
		return RallaLix.Java.Lang.JMath.Max(0, size) * charWidth + (baseWidth - charWidth);
	}

	/// <summary>
	/// Width from a column count: cols * 0.55 * fontSize rounded up, plus 15 unless the aaR()
	/// keyword is one of the two values checked. With cols 20 and font size 16: ceil(176) = 176,
	/// plus 15 gives 191. A negative count is treated as 0.
	/// </summary>
	private static float TextAreaWidthForCols(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, int cols) {
		float fontSize = style.GetFontSize();
		string overflowMode = style.Keyword(baa.bgq.aaR());
		float scrollbar = RallaLix.Java.Lang.JString.Equals(baa.bgq.KM(), overflowMode) || RallaLix.Java.Lang.JString.Equals(baa.bgq.ajV(), overflowMode) ? 0f : 15f;
		return (float)RallaLix.Java.Lang.JMath.Ceil(RallaLix.Java.Lang.JMath.Max(0, cols) * 0.55f * fontSize) + scrollbar;
	}

	/// <summary>
	/// An element is replaced when its tag is in ReplacedTags or registered as a custom tag, with
	/// two attribute-based exceptions. The aaL() tag is not replaced when its lowercased aal()
	/// attribute (default KF()) equals KM(). The aKk() tag is not replaced when its trimmed alT()
	/// attribute is empty and it has fallback content.
	/// </summary>
	private bool IsReplaced(RallaLix.Engine.Html.Engine.Dom.Element element) {
		string tag = element.GetTagName();
		if (!ReplacedTags.Contains(tag) && !this.IsCustomTag(tag)) {
			return false;
		}

		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aaL())) {
			return !RallaLix.Java.Lang.JString.Equals(RallaLix.Java.Lang.JString.ToLowerCase(element.GetAttribute(baa.bgq.aal(), baa.bgq.KF()), RallaLix.Java.Util.Locale.ENGLISH), baa.bgq.KM());
		}

		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aKk()) && RallaLix.Java.Lang.JString.IsEmpty(RallaLix.Java.Lang.JString.Trim(element.GetAttribute(baa.bgq.alT(), baa.bgq.M()))) && HasFallbackContent(element)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// True when the element has any child element whose tag is not alt(), or any text child that
	/// is not blank after trimming.
	/// </summary>
	private static bool HasFallbackContent(RallaLix.Engine.Html.Engine.Dom.Element element) {
		foreach (RallaLix.Engine.Html.Engine.Dom.Node child in element.GetChildNodes()) {
			if (child is RallaLix.Engine.Html.Engine.Dom.Element) {
				if (RallaLix.Java.Lang.JString.Equals(baa.bgq.alt(), ((RallaLix.Engine.Html.Engine.Dom.Element)child).GetTagName())) {
					continue;
				}

				return true;
			}

			if (child is RallaLix.Engine.Html.Engine.Dom.TextNode && RallaLix.Java.Lang.JString.Length(RallaLix.Java.Lang.JString.Trim(((RallaLix.Engine.Html.Engine.Dom.TextNode)child).GetData())) > 0) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Custom tags come from the context's registry; when there is no registry, no tag counts as
	/// custom.
	/// </summary>
	private bool IsCustomTag(string tag) {
		return context.customTags != null && context.customTags.ContainsKey(tag);
	}

	/// <summary>
	/// Fills a ReplacedBox with its label, image and intrinsic size according to tag and
	/// attributes. Each branch returns when it is done, so only one rule applies. Custom tags are
	/// checked first, so a registered name takes precedence over the built-in handling of the same
	/// tag.
	/// </summary>
	private void SetupReplaced(RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		string tag = element.GetTagName();
		if (this.IsCustomTag(tag)) {
			this.SetupCustomTag(box, element, tag, style);
			return;
		}

		// A source from ImageSource that loads sets the size from the image; the ratio is width /
		// height, or 0 when the height is 0.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aak())) {
			string source = this.ImageSource(element);
			if (source != null && RallaLix.Java.Lang.JString.Length(source) > 0 && this.LoadImage(box, context.ResolveUri(source))) {
				box.intrinsicRatio = box.intrinsicHeight > 0f ? box.intrinsicWidth / box.intrinsicHeight : 0f;
			}

			// Without an image (no source, or loading failed) the box is marked broken, its label
			// is reset to M(), and its size comes from the jX() and jx() attributes, each
			// defaulting to 0.
			if (!box.HasImage()) {
				box.label = baa.bgq.M();
				box.intrinsicWidth = DimensionAttribute(element, baa.bgq.jX(), 0f);
				box.intrinsicHeight = DimensionAttribute(element, baa.bgq.jx(), 0f);
				box.broken = true;
				return;
			}

			// A loaded image takes its label from the ahg() attribute, with M() as the default.
			box.label = element.GetAttribute(baa.bgq.ahg(), baa.bgq.M());
			return;
		}

		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aaL())) {
			// The type is the lowercased aal() attribute (default KF()); the label starts from the
			// hF() attribute.
			string type = RallaLix.Java.Lang.JString.ToLowerCase(element.GetAttribute(baa.bgq.aal(), baa.bgq.KF()), RallaLix.Java.Util.Locale.ENGLISH);
			box.label = element.GetAttribute(baa.bgq.hF(), baa.bgq.M());
			// Two types fall back to fixed default labels when hF() is empty. Any other type with
			// an empty label shows the alV() attribute and is flagged as a placeholder. This runs
			// before the type-specific sizing, so later branches may reset the label again.
			if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aKQ()) && RallaLix.Java.Lang.JString.Length(box.label) == 0) {
				box.label = baa.bgq.alU();
			} else if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aIW()) && RallaLix.Java.Lang.JString.Length(box.label) == 0) {
				box.label = baa.bgq.alu();
			} else if (RallaLix.Java.Lang.JString.Length(box.label) == 0) {
				box.label = element.GetAttribute(baa.bgq.alV(), baa.bgq.M());
				box.placeholder = RallaLix.Java.Lang.JString.Length(box.label) > 0;
			}

			// These fixed sizes, and those in the next two branches, ignore the font and the
			// label; the next two branches also reset the label to M().
			if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aHJ()) || RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aHh())) {
				box.intrinsicWidth = 13f;
				box.intrinsicHeight = 13f;
				return;
			}

			if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aKp())) {
				box.label = baa.bgq.M();
				box.intrinsicWidth = 129f;
				box.intrinsicHeight = 16f;
				return;
			}

			if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.qf())) {
				box.label = baa.bgq.M();
				box.intrinsicWidth = 44f;
				box.intrinsicHeight = 23f;
				return;
			}

			// The gB() type acts like an image. Its src attribute is loaded to set size and ratio;
			// if that fails, the box is marked broken and sized from the jX() and jx() attributes,
			// each defaulting to 0.
			if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.gB())) {
				box.label = baa.bgq.M();
				string src = element.GetAttribute(baa.bgq.aAZ(), baa.bgq.M());
				if (RallaLix.Java.Lang.JString.Length(src) > 0 && this.LoadImage(box, context.ResolveUri(src))) {
					box.intrinsicRatio = box.intrinsicHeight > 0f ? box.intrinsicWidth / box.intrinsicHeight : 0f;
					return;
				}

				box.intrinsicWidth = DimensionAttribute(element, baa.bgq.jX(), 0f);
				box.intrinsicHeight = DimensionAttribute(element, baa.bgq.jx(), 0f);
				box.broken = true;
				return;
			}

			// These three types are as wide as their label text and one line high, so an empty
			// label gives width 0.
			if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aKQ()) || RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aIW()) || RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aKE())) {
				box.intrinsicWidth = this.MeasureText(style, box.label);
				box.intrinsicHeight = style.LineHeight();
				return;
			}

			// The Rh() type shows the aKS() text. Its width adds the measured widths of aKS() and
			// aKs() to a fixed padding of 14 and 8, and its height is one line plus 4.
			if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.Rh())) {
				box.label = baa.bgq.aKS();
				box.intrinsicWidth = this.MeasureText(style, baa.bgq.aKS()) + 14f + this.MeasureText(style, baa.bgq.aKs()) + 8f;
				box.intrinsicHeight = style.LineHeight() + 4f;
				return;
			}

			// All remaining types are sized from the RL() attribute. When it is absent, the
			// default string alv() is parsed instead, and any unparsable value gives 20.
			int size = 20;
			try {
				size = RallaLix.Java.Lang.JInteger.ParseInt(element.GetAttribute(baa.bgq.RL(), baa.bgq.alv()));
			} catch (RallaLix.Java.Lang.NumberFormatException) {
				size = 20;
			}

			// For the ahW() type, the label is replaced by the same number of bullets, so the box
			// holds only the mask.
			if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.ahW()) && RallaLix.Java.Lang.JString.Length(box.label) > 0) {
				box.label = MaskText(RallaLix.Java.Lang.JString.Length(box.label));
			}

			box.intrinsicWidth = InputWidthForSize(style, size);
			box.intrinsicHeight = style.LineHeight();
			return;
		}

		// The aHI() tag: cols defaults to 20 and rows to 2, both capped at 10000. The height is
		// rows times the rounded line height, so 2 rows at line height 18.4 give 36.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aHI())) {
			int cols = RallaLix.Java.Lang.JMath.Min(10000, IntAttribute(element, baa.bgq.alW(), 20));
			int rows = RallaLix.Java.Lang.JMath.Min(10000, IntAttribute(element, baa.bgq.alw(), 2));
			box.intrinsicWidth = TextAreaWidthForCols(style, cols);
			box.intrinsicHeight = rows * RallaLix.Java.Lang.JMath.Round(style.LineHeight());
			// The label is the element's text content with one leading prefix removed: two
			// characters when it starts with alX(), otherwise one character when it starts with
			// BY(). Empty text falls back to the alV() attribute, which is flagged as a
			// placeholder.
			string text = element.GetTextContent();
			if (RallaLix.Java.Lang.JString.StartsWith(text, baa.bgq.alX())) {
				text = RallaLix.Java.Lang.JString.Substring(text, 2);
			} else if (RallaLix.Java.Lang.JString.StartsWith(text, baa.bgq.BY())) {
				text = RallaLix.Java.Lang.JString.Substring(text, 1);
			}

			box.label = text;
			if (RallaLix.Java.Lang.JString.Length(box.label) == 0) {
				box.label = element.GetAttribute(baa.bgq.alV(), baa.bgq.M());
				box.placeholder = RallaLix.Java.Lang.JString.Length(box.label) > 0;
			}

			return;
		}

		// The aHi() tag is measured through SelectOptions. More than one visible row gives a list
		// box; otherwise the box is a single-line control showing one option.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aHi())) {
			int visibleRows = SelectOptions.VisibleRows(element);
			RallaLix.Java.Util.List<SelectOptions.Row> optionRows = SelectOptions.Rows(element);
			float arrowWidth;
			string selectedText;
			bool hasSelected;
			float widestText;
			// List-box width is the widest row text, plus 14 for rows that are not group labels,
			// and never less than 40. The height is one line per visible row plus 2, and no label
			// is set.
			if (visibleRows > 1) {
				box.listRows = visibleRows;
				float widestRow = 0f;
				foreach (SelectOptions.Row row in optionRows) {
					widestRow = RallaLix.Java.Lang.JMath.Max(widestRow, this.MeasureText(style, row.text) + (row.groupLabel ? 0 : 14));
				}

				box.intrinsicWidth = RallaLix.Java.Lang.JMath.Max(widestRow, 40f);
				box.intrinsicHeight = visibleRows * style.LineHeight() + 2f;
				return;
			}

			arrowWidth = 16f;
			selectedText = baa.bgq.M();
			hasSelected = false;
			widestText = 0f;
			// Group labels are skipped for both width and label. A selected option always takes
			// the label; before one is found, an option also takes it while the current text has
			// length 0. Options A, B (selected), C end with label B, because C is ignored once
			// hasSelected is true.
			foreach (SelectOptions.Row option in optionRows) {
				if (!option.groupLabel) {
					widestText = RallaLix.Java.Lang.JMath.Max(widestText, this.MeasureText(style, option.text));
					if (!hasSelected) {
						if (option.selected || RallaLix.Java.Lang.JString.Length(selectedText) == 0) {
							selectedText = option.text;
							hasSelected = option.selected;
						}
					}
				}
			}

			box.label = selectedText;
			// Width adds a fixed 16 to the widest option text; height is one line plus 2.
			box.intrinsicWidth = widestText + arrowWidth;
			box.intrinsicHeight = style.LineHeight() + 2f;
			return;
		}

		// The jY() tag defaults to 300 by 150, and a four-part ajD() attribute split on ajd()
		// gives a ratio of its third part over its fourth. Parts that fail to parse, or a fourth
		// part that is not positive, leave the ratio at 0 and keep the attribute sizes.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.jY())) {
			string widthAttr = element.GetAttribute(baa.bgq.jX());
			string heightAttr = element.GetAttribute(baa.bgq.jx());
			bool hasWidth = widthAttr != null && RallaLix.Java.Lang.JString.Length(widthAttr) > 0;
			bool hasHeight = heightAttr != null && RallaLix.Java.Lang.JString.Length(heightAttr) > 0;
			box.intrinsicWidth = DimensionAttribute(element, baa.bgq.jX(), 300f);
			box.intrinsicHeight = DimensionAttribute(element, baa.bgq.jx(), 150f);
			string viewBox = element.GetAttribute(baa.bgq.ajD());
			bool hasViewBox = viewBox != null && RallaLix.Java.Lang.JString.Length(viewBox) > 0;
			float ratio = 0f;
			if (hasViewBox) {
				string[] parts = RallaLix.Java.Lang.JString.Split(RallaLix.Java.Lang.JString.Trim(viewBox), baa.bgq.ajd());
				if (parts.Length == 4) {
					try {
						float viewWidth = RallaLix.Java.Lang.JFloat.ParseFloat(parts[2]);
						float viewHeight = RallaLix.Java.Lang.JFloat.ParseFloat(parts[3]);
						if (viewHeight > 0f) {
							ratio = viewWidth / viewHeight;
							box.intrinsicRatio = ratio;
						}
					} catch (RallaLix.Java.Lang.NumberFormatException) {
						ratio = 0f;
					}
				}
			}

			// With a ratio, the missing dimension is derived from the given one. Third and fourth
			// parts of 100 and 50 give ratio 2. Width 200 alone then gives height 100, height 60
			// alone gives width 120, and neither gives 300 by 150 with ratioOnly set. When both
			// attributes are present, nothing changes.
			if (ratio > 0f) {
				if (!hasWidth & hasHeight) {
					box.intrinsicWidth = box.intrinsicHeight * ratio;
					return;
				}

				if (hasWidth && !hasHeight) {
					box.intrinsicHeight = box.intrinsicWidth / ratio;
					return;
				}

				if (!hasWidth) {
					box.intrinsicHeight = box.intrinsicWidth / ratio;
					box.ratioOnly = true;
				}
			}

			return;
		}

		// The aIo() tag is sized and given an icon by SetupEmbedded.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aIo())) {
			this.SetupEmbedded(box, element);
			return;
		}

		// These two tags get a fixed 160 by 16. alx() defaults to 300 by 54, and every other
		// replaced tag defaults to 300 by 150, all taken from the jX() and jx() attributes when
		// they parse.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aKl()) || RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aKM())) {
			box.intrinsicWidth = 160f;
			box.intrinsicHeight = 16f;
			return;
		}

		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.alx())) {
			box.intrinsicWidth = DimensionAttribute(element, baa.bgq.jX(), 300f);
			box.intrinsicHeight = DimensionAttribute(element, baa.bgq.jx(), 54f);
			return;
		}

		box.intrinsicWidth = DimensionAttribute(element, baa.bgq.jX(), 300f);
		box.intrinsicHeight = DimensionAttribute(element, baa.bgq.jx(), 150f);
		// Three tags take their label from the DA() attribute, with M() as the default.
		if (RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aKk()) || RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.aKL()) || RallaLix.Java.Lang.JString.Equals(tag, baa.bgq.alE())) {
			box.label = element.GetAttribute(baa.bgq.DA(), baa.bgq.M());
		}
	}

	/// <summary>
	/// Asks the registered factory for an instance built from the element's text content (M() when
	/// null) and the shared font cache. Instances that accept a CSS font size receive it, and the
	/// box is sized for the viewport width truncated to int. Any exception gives a 0 by 0 box. If
	/// GetWidth or GetHeight throws, the instance stays attached, because it is stored before those
	/// calls.
	/// </summary>
	private void SetupCustomTag(RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Engine.Html.Engine.Dom.Element element, string tag, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		CustomTag factory = context.customTags.Get(tag);
		string content = element.GetTextContent();
		if (content == null) {
			content = baa.bgq.M();
		}

		int viewport = RallaLix.Java.Lang.JavaCast.ToInt(context.viewportWidth);
		try {
			CustomTag instance = factory.GetInstance(content, context.customTagFontCache);
			if (instance is RallaLix.Engine.Html.Engine.Paint.CssFontSizeAware) {
				((RallaLix.Engine.Html.Engine.Paint.CssFontSizeAware)instance).SetCssFontSizePx(style.GetFontSize());
			}

			box.customTagInstance = instance;
			box.intrinsicWidth = instance.GetWidth(viewport);
			box.intrinsicHeight = instance.GetHeight(viewport);
		} catch (System.Exception) {
			box.intrinsicWidth = 0f;
			box.intrinsicHeight = 0f;
		}
	}

	/// <summary>
	/// Sizes the box by its trimmed, lowercased aal() attribute. Three type patterns get a 0 by 0
	/// box and no icon. The aIz(), aiA() and aia() types each get their own size and bundled icon,
	/// and every other type shares a 40 by 40 default icon.
	/// </summary>
	private void SetupEmbedded(RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, RallaLix.Engine.Html.Engine.Dom.Element element) {
		string type = RallaLix.Java.Lang.JString.ToLowerCase(RallaLix.Java.Lang.JString.Trim(element.GetAttribute(baa.bgq.aal(), baa.bgq.M())), RallaLix.Java.Util.Locale.ENGLISH);
		if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aIp()) || RallaLix.Java.Lang.JString.StartsWith(type, baa.bgq.aIQ()) || RallaLix.Java.Lang.JString.StartsWith(type, baa.bgq.aIq())) {
			box.intrinsicWidth = 0f;
			box.intrinsicHeight = 0f;
			return;
		}

		string icon;
		if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aIz())) {
			box.intrinsicWidth = 40f;
			box.intrinsicHeight = 40f;
			icon = baa.bgq.alY();
		} else if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aiA())) {
			box.intrinsicWidth = 20f;
			box.intrinsicHeight = 44f;
			icon = baa.bgq.aly();
		} else if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aia())) {
			box.intrinsicWidth = 30f;
			box.intrinsicHeight = 40f;
			icon = baa.bgq.alZ();
		} else {
			box.intrinsicWidth = 40f;
			box.intrinsicHeight = 40f;
			icon = baa.bgq.alz();
		}

		// Only the aiA() type lets positive integer jX() and jx() attributes replace its default
		// 20 by 44.
		if (RallaLix.Java.Lang.JString.Equals(type, baa.bgq.aiA())) {
			box.intrinsicWidth = PositiveIntAttribute(element, baa.bgq.jX(), box.intrinsicWidth);
			box.intrinsicHeight = PositiveIntAttribute(element, baa.bgq.jx(), box.intrinsicHeight);
		}

		// The icon is null when the resource is missing or cannot be read; SetImage receives it
		// unchanged.
		box.SetImage(LoadIcon(icon));
	}

	/// <summary>
	/// Parses the trimmed attribute as an int and keeps it only when it is above 0. Zero, negative
	/// or unparsable values give the fallback, so 0 gives the fallback and 64 gives 64.
	/// </summary>
	private static float PositiveIntAttribute(RallaLix.Engine.Html.Engine.Dom.Element element, string name, float fallback) {
		try {
			int value = RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Trim(element.GetAttribute(name, baa.bgq.M())));
			return value > 0 ? value : fallback;
		} catch (RallaLix.Java.Lang.NumberFormatException) {
			return fallback;
		}
	}

	/// <summary>
	/// Loads a resource relative to BoxBuilder and caches the decoded image in the static
	/// IconCache, which all builders share. A missing or undecodable resource is not cached, so
	/// each later call tries again; an IOException also gives null.
	/// </summary>
	private static RallaLix.Awt.BufferedImage LoadIcon(string resource) {
		RallaLix.Awt.BufferedImage cached = IconCache.Get(resource);
		if (cached != null) {
			return cached;
		}

		try {
			using (RallaLix.Java.Io.InputStream stream = RallaLix.Java.Lang.JClass.GetResourceAsStream(typeof(RallaLix.Engine.Html.Engine.Layout.BoxBuilder), resource)) {
				if (stream == null) {
					return null;
				}

				RallaLix.Awt.BufferedImage image = RallaLix.Awt.ImageIO.Read(stream);
				if (image != null) {
					IconCache.Put(resource, image);
				}

				return image;
			}
		} catch (System.IO.IOException) {
			return null;
		}
	}

	/// <summary>
	/// Picks the source URL. A non-empty src attribute wins. Otherwise, when the parent matches
	/// aMA(), the parent's aMa() children are tried in document order, including any that come
	/// after this element. A child qualifies when it has no Df() media attribute, the context has
	/// no resolver, or its media query matches; it then supplies its aMB() pick or else its src.
	/// Failing that, the element's own aMB() attribute decides, which may give null.
	/// </summary>
	private string ImageSource(RallaLix.Engine.Html.Engine.Dom.Element element) {
		string src = element.GetAttribute(baa.bgq.aAZ());
		if (src != null && RallaLix.Java.Lang.JString.Length(src) > 0) {
			return src;
		}

		RallaLix.Engine.Html.Engine.Dom.Element parent = element.GetParentElement();
		if (parent != null && parent.Is_(baa.bgq.aMA())) {
			foreach (RallaLix.Engine.Html.Engine.Dom.Element sibling in parent.GetChildElements()) {
				if (sibling.Is_(baa.bgq.aMa())) {
					string media = sibling.GetAttribute(baa.bgq.Df());
					if (media == null || RallaLix.Java.Lang.JString.Length(media) <= 0 || context.resolver == null || RallaLix.Engine.Html.Engine.Css.MediaQuery.Parse(media).Matches(context.resolver.GetMediaContext())) {
						string candidate = PickSrcset(sibling.GetAttribute(baa.bgq.aMB()));
						if (candidate == null) {
							candidate = sibling.GetAttribute(baa.bgq.aAZ());
						}

						if (candidate != null && RallaLix.Java.Lang.JString.Length(candidate) > 0) {
							return candidate;
						}
					}
				}
			}
		}
		return PickSrcset(element.GetAttribute(baa.bgq.aMB()));
	}

	/// <summary>
	/// Chooses one URL from a candidate list split on aMb(); each entry is a URL followed by
	/// whitespace and a descriptor. Descriptors ending in ub() are compared as widths against the
	/// viewport width, and those ending in BQ() as densities by distance from 1. Priority: the
	/// smallest width at or above the viewport, then the widest width, then the density closest to
	/// 1, then the first URL. Null or blank input gives null.
	/// </summary>
	public virtual string PickSrcset(string srcset) {
		if (srcset == null || RallaLix.Java.Lang.JString.Length(RallaLix.Java.Lang.JString.Trim(srcset)) == 0) {
			return null;
		}

		string[] candidates = RallaLix.Java.Lang.JString.Split(srcset, baa.bgq.aMb());
		string first = null;
		string bestFit = null;
		float bestFitWidth = float.MaxValue;
		string widest = null;
		float widestWidth = -1f;
		string closestDensity = null;
		float closestDensityDelta = float.MaxValue;
		for (int index = 0; index < candidates.Length; index++) {
			string entry = RallaLix.Java.Lang.JString.Trim(candidates[index]);
			if (RallaLix.Java.Lang.JString.Length(entry) != 0) {
				string url = entry;
				string descriptor = baa.bgq.M();
				// The URL ends at the first space or tab, whichever comes first. An entry without
				// either is used whole as the URL, with descriptor M().
				int space = RallaLix.Java.Lang.JString.IndexOf(entry, ' ');
				int tab = RallaLix.Java.Lang.JString.IndexOf(entry, '\t');
				if (tab >= 0) {
					if (space < 0 || tab < space) {
						space = tab;
					}
				}

				if (space > 0) {
					url = RallaLix.Java.Lang.JString.Substring(entry, 0, space);
					descriptor = RallaLix.Java.Lang.JString.Trim(RallaLix.Java.Lang.JString.Substring(entry, space + 1));
				}

				if (first == null) {
					first = url;
				}

				if (RallaLix.Java.Lang.JString.EndsWith(descriptor, baa.bgq.ub())) {
					// The descriptor is parsed without its last character. An entry whose number
					// fails to parse is dropped from the width choice, but it can still be the
					// first URL.
					try {
						float width = RallaLix.Java.Lang.JFloat.ParseFloat(RallaLix.Java.Lang.JString.Substring(descriptor, 0, RallaLix.Java.Lang.JString.Length(descriptor) - 1));
						if (width > widestWidth) {
							widestWidth = width;
							widest = url;
						}

						// With viewport 800 and widths 480, 1024 and 2048, 1024 is the smallest at
						// or above 800 and wins. With viewport 3000 none fits, so the widest,
						// 2048, is used.
						if (width >= context.viewportWidth && width < bestFitWidth) {
							bestFitWidth = width;
							bestFit = url;
						}
					} catch (RallaLix.Java.Lang.NumberFormatException) {
					}
				} else if (RallaLix.Java.Lang.JString.EndsWith(descriptor, baa.bgq.BQ())) {
					try {
						// Densities 2 and 1.5 give deltas 1 and 0.5, so 1.5 wins. Ties keep the
						// earlier entry because the comparison is strict.
						float delta = RallaLix.Java.Lang.JMath.Abs(RallaLix.Java.Lang.JFloat.ParseFloat(RallaLix.Java.Lang.JString.Substring(descriptor, 0, RallaLix.Java.Lang.JString.Length(descriptor) - 1)) - 1f);
						if (delta < closestDensityDelta) {
							closestDensityDelta = delta;
							closestDensity = url;
						}
					} catch (RallaLix.Java.Lang.NumberFormatException) {
					}
				}
			}
		}
		if (bestFit != null) {
			return bestFit;
		}

		if (widest != null) {
			return widest;
		}

		if (closestDensity != null) {
			return closestDensity;
		}

		return first;
	}

	/// <summary>
	/// Tries the image store's Dimensions first: width, height and orientation, with the box given
	/// only the store and URI and no decoded image. Otherwise it decodes through Get and reads size
	/// and orientation from the image, with orientation at least 1. Returns false when both fail,
	/// leaving the box unchanged.
	/// </summary>
	private bool LoadImage(RallaLix.Engine.Html.Engine.Layout.ReplacedBox box, string uri) {
		int[] dimensions = context.images.Dimensions(uri);
		if (dimensions != null) {
			box.SetImage(null, context.images, uri);
			box.imageOrientation = dimensions[2];
			box.intrinsicWidth = dimensions[0];
			box.intrinsicHeight = dimensions[1];
			return true;
		}

		RallaLix.Awt.BufferedImage image = context.images.Get(uri);
		if (image == null) {
			return false;
		}

		box.SetImage(image, context.images, uri);
		box.imageOrientation = RallaLix.Java.Lang.JMath.Max(1, context.images.SourceOrientation(image));
		box.intrinsicWidth = image.GetWidth();
		box.intrinsicHeight = image.GetHeight();
		return true;
	}

	/// <summary>
	/// An absent attribute defaults to the fallback's string form, so it parses back to the
	/// fallback. Present but unparsable values throw and also give the fallback.
	/// </summary>
	private static int IntAttribute(RallaLix.Engine.Html.Engine.Dom.Element element, string name, int fallback) {
		try {
			return RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Trim(element.GetAttribute(name, RallaLix.Java.Lang.JString.ValueOf(fallback))));
		} catch (RallaLix.Java.Lang.NumberFormatException) {
			return fallback;
		}
	}

	/// <summary>
	/// Parses a float after replacing every BF() with M() and trimming. Absent, empty or unparsable
	/// values give the fallback, and negative numbers are returned as parsed.
	/// </summary>
	private static float DimensionAttribute(RallaLix.Engine.Html.Engine.Dom.Element element, string name, float fallback) {
		try {
			string value = element.GetAttribute(name);
			if (value == null || RallaLix.Java.Lang.JString.Length(value) == 0) {
				return fallback;
			}

			return RallaLix.Java.Lang.JFloat.ParseFloat(RallaLix.Java.Lang.JString.Trim(RallaLix.Java.Lang.JString.Replace(value, baa.bgq.BF(), baa.bgq.M())));
		} catch (RallaLix.Java.Lang.NumberFormatException) {
			return fallback;
		}
	}

	/// <summary>
	/// Appends the boxes for an element's content to parent in DOM order, between the boxes for the
	/// aMC() and aME() pseudo-elements. Each child element is styled against this element's style,
	/// created by CreateBox and, unless it is replaced, built recursively. Every block is therefore
	/// finished and normalized before its ancestors run Normalize.
	/// </summary>
	private void BuildChildren(RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, RallaLix.Engine.Html.Engine.Layout.Box parent) {
		this.AddPseudoElement(element, style, parent, baa.bgq.aMC());
		bool summaryOnly;
		RallaLix.Engine.Html.Engine.Dom.Element summary;
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Dom.Node> nodes;
		// An aMc() element without an aMD() child gets a new aMD() element holding aMd() text,
		// inserted as its first child. This changes the DOM itself, so a later build of the same
		// document finds it and inserts nothing.
		if (RallaLix.Java.Lang.JString.Equals(element.GetTagName(), baa.bgq.aMc()) && FindSummary(element) == null) {
			RallaLix.Engine.Html.Engine.Dom.Element defaultSummary = new RallaLix.Engine.Html.Engine.Dom.Element(baa.bgq.aMD());
			defaultSummary.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(baa.bgq.aMd()));
			element.InsertChild(0, defaultSummary);
		}

		// Without the qm() attribute only the summary child is built, and every text node of this
		// element is skipped.
		summaryOnly = RallaLix.Java.Lang.JString.Equals(element.GetTagName(), baa.bgq.aMc()) && !element.HasAttribute(baa.bgq.qm());
		summary = null;
		if (summaryOnly) {
			summary = FindSummary(element);
		}

		nodes = element.GetChildNodes();
		for (int index = 0; index < nodes.Size(); index++) {
			RallaLix.Engine.Html.Engine.Dom.Node node = nodes.Get(index);
			if (node is RallaLix.Engine.Html.Engine.Dom.TextNode) {
				if (!summaryOnly) {
					string data = ((RallaLix.Engine.Html.Engine.Dom.TextNode)node).GetData();
					// Empty text nodes are skipped. Whitespace-only text still becomes a TextBox,
					// and normalization may drop it later.
					if (RallaLix.Java.Lang.JString.Length(data) != 0) {
						this.AddText(parent, style, element, data, (RallaLix.Engine.Html.Engine.Dom.TextNode)node);
					}
				}
			} else if (node is RallaLix.Engine.Html.Engine.Dom.Element) {
				RallaLix.Engine.Html.Engine.Dom.Element child = (RallaLix.Engine.Html.Engine.Dom.Element)node;
				if (!summaryOnly || child == summary) {
					RallaLix.Engine.Html.Engine.Css.ComputedStyle childStyle = styleResolver.StyleFor(child, style);
					string childDisplay = this.EffectiveDisplay(childStyle);
					// Children whose display is jB() produce nothing, and neither do children that
					// IsFormInTable rejects.
					if (!RallaLix.Java.Lang.JString.Equals(childDisplay, baa.bgq.jB()) && !IsFormInTable(element, child, childDisplay)) {
						// With the pT() display the child gets no box of its own. Its content,
						// including its pseudo-elements, is built straight into parent using the
						// child's style.
						if (RallaLix.Java.Lang.JString.Equals(childDisplay, baa.bgq.pT())) {
							this.BuildChildren(child, childStyle, parent);
						} else {
							RallaLix.Engine.Html.Engine.Layout.Box childBox = this.CreateBox(child, childStyle, parent);
							if (childBox != null) {
								parent.AddChild(childBox);
								// Replaced boxes keep no child boxes; their DOM children are never
								// built.
								if (!(childBox is RallaLix.Engine.Html.Engine.Layout.ReplacedBox)) {
									this.BuildChildren(child, childStyle, childBox);
								}

								// Details blocks are wrapped after their children exist so
								// WrapDetailsContent can find the summary box among them.
								if (childBox is RallaLix.Engine.Html.Engine.Layout.BlockBox && RallaLix.Java.Lang.JString.Equals(child.GetTagName(), baa.bgq.aMc())) {
									this.WrapDetailsContent((RallaLix.Engine.Html.Engine.Layout.BlockBox)childBox);
								}

								// Normalize runs first because WrapColumnSpanners and
								// ApplyFirstLine read the inlineChildren flag that Normalize sets.
								// The marker, first-letter and first-line passes then work on the
								// regrouped children.
								if (childBox is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
									Normalize((RallaLix.Engine.Html.Engine.Layout.BlockBox)childBox);
									this.WrapColumnSpanners((RallaLix.Engine.Html.Engine.Layout.BlockBox)childBox);
									this.CreateMarker((RallaLix.Engine.Html.Engine.Layout.BlockBox)childBox, childStyle);
									this.ApplyFirstLetter((RallaLix.Engine.Html.Engine.Layout.BlockBox)childBox, child);
									this.ApplyFirstLine((RallaLix.Engine.Html.Engine.Layout.BlockBox)childBox, child, childStyle);
								}

								// The first block child with the agy() tag inside an agZ() element
								// moves from parent's children into its legend field; later ones
								// stay ordinary children. This happens after the child is
								// normalized and before parent itself is normalized.
								if (parent is RallaLix.Engine.Html.Engine.Layout.BlockBox && childBox is RallaLix.Engine.Html.Engine.Layout.BlockBox && RallaLix.Java.Lang.JString.Equals(element.GetTagName(), baa.bgq.agZ()) && RallaLix.Java.Lang.JString.Equals(child.GetTagName(), baa.bgq.agy()) && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)parent).legend == null) {
									RallaLix.Engine.Html.Engine.Layout.BlockBox fieldset = (RallaLix.Engine.Html.Engine.Layout.BlockBox)parent;
									fieldset.legend = (RallaLix.Engine.Html.Engine.Layout.BlockBox)childBox;
									fieldset.children.Remove(childBox);
								}
							}
						}
					}
				}
			}
		}

		this.AddPseudoElement(element, style, parent, baa.bgq.aME());
	}

	/// <summary>
	/// True for an aMe() child directly inside one of five tags, unless the child's display starts
	/// with alJ(). Such children and all their descendants are left out of the box tree, though
	/// they stay in the DOM.
	/// </summary>
	private static bool IsFormInTable(RallaLix.Engine.Html.Engine.Dom.Element parent, RallaLix.Engine.Html.Engine.Dom.Element child, string display) {
		if (!RallaLix.Java.Lang.JString.Equals(child.GetTagName(), baa.bgq.aMe()) || parent == null) {
			return false;
		}

		string parentTag = parent.GetTagName();
		if (!RallaLix.Java.Lang.JString.Equals(parentTag, baa.bgq.alJ()) && !RallaLix.Java.Lang.JString.Equals(parentTag, baa.bgq.aMF()) && !RallaLix.Java.Lang.JString.Equals(parentTag, baa.bgq.agR()) && !RallaLix.Java.Lang.JString.Equals(parentTag, baa.bgq.ajO()) && !RallaLix.Java.Lang.JString.Equals(parentTag, baa.bgq.aCN())) {
			return false;
		}

		return !RallaLix.Java.Lang.JString.StartsWith(display, baa.bgq.alJ());
	}

	/// <summary>
	/// For a multi-column block whose children are block-level, keeps each spanner as a direct
	/// child and moves every run of other children into an anonymous column-set block. That block
	/// copies ColumnProperties from the box. [a, S, b, c] with spanner S becomes [set(a), S, set(b,
	/// c)] and sets spannerContainer; with no spanner nothing changes.
	/// </summary>
	private void WrapColumnSpanners(RallaLix.Engine.Html.Engine.Layout.BlockBox box) {
		if (box.inlineChildren || !MultiColumnLayout.IsMulticol(box)) {
			return;
		}

		bool hasSpanner = false;
		foreach (RallaLix.Engine.Html.Engine.Layout.Box child in box.GetChildren()) {
			hasSpanner |= IsColumnSpanner(child);
		}

		if (!hasSpanner) {
			return;
		}

		RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box> children = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(box.GetChildren());
		box.GetChildren().Clear();
		RallaLix.Engine.Html.Engine.Layout.BlockBox columnSet = null;
		foreach (RallaLix.Engine.Html.Engine.Layout.Box child in children) {
			if (IsColumnSpanner(child)) {
				box.AddChild(child);
				columnSet = null;
			} else {
				if (columnSet == null) {
					RallaLix.Engine.Html.Engine.Css.ComputedStyle columnStyle = RallaLix.Engine.Html.Engine.Css.ComputedStyle.Anonymous(box.style);
					foreach (string property in ColumnProperties) {
						columnStyle.Put(property, box.style.Get(property));
					}

					columnSet = new BlockBox(columnStyle, null);
					columnSet.anonymous = true;
					columnSet.columnSet = true;
					box.AddChild(columnSet);
				}

				columnSet.AddChild(child);
			}
		}

		box.spannerContainer = true;
	}

	/// <summary>
	/// A spanner is an in-flow, block-level BlockBox whose aMf() keyword equals aHW(); floating and
	/// absolutely positioned boxes never span.
	/// </summary>
	private static bool IsColumnSpanner(RallaLix.Engine.Html.Engine.Layout.Box box) {
		return box is RallaLix.Engine.Html.Engine.Layout.BlockBox && !box.IsAbsolute() && !box.IsFloating() && box.IsBlockLevel() && box.style != null && RallaLix.Java.Lang.JString.Equals(baa.bgq.aHW(), box.style.Keyword(baa.bgq.aMf()));
	}

	/// <summary>
	/// Applies only to grid or flex details boxes. Everything except the first summary box
	/// belonging to this element and out-of-flow boxes moves into one anonymous block appended
	/// last, so [summary, p, abs, div] becomes [summary, abs, content(p, div)]. If nothing would
	/// move, the children are left unchanged.
	/// </summary>
	private void WrapDetailsContent(RallaLix.Engine.Html.Engine.Layout.BlockBox box) {
		if (box.kind.GetValueOrDefault() != RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.GRID && box.kind.GetValueOrDefault() != RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.FLEX) {
			return;
		}

		RallaLix.Engine.Html.Engine.Layout.BlockBox content = new RallaLix.Engine.Html.Engine.Layout.BlockBox(RallaLix.Engine.Html.Engine.Css.ComputedStyle.Anonymous(box.style), null);
		content.anonymous = true;
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> kept = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>();
		bool summaryFound = false;
		foreach (RallaLix.Engine.Html.Engine.Layout.Box child in box.GetChildren()) {
			bool isSummary = !summaryFound && child.element != null && RallaLix.Java.Lang.JString.Equals(child.element.GetTagName(), baa.bgq.aMD()) && child.element.GetParentElement() == box.element;
			if (isSummary || child.outOfFlow) {
				summaryFound |= isSummary;
				kept.Add(child);
			} else {
				content.AddChild(child);
			}
		}

		if (content.GetChildren().IsEmpty()) {
			return;
		}

		box.GetChildren().Clear();
		foreach (RallaLix.Engine.Html.Engine.Layout.Box child in kept) {
			box.AddChild(child);
		}

		box.AddChild(content);
		Normalize(content);
	}

	/// <summary>
	/// Returns the first direct child element with the aMD() tag, or null; deeper descendants are
	/// not searched.
	/// </summary>
	private static RallaLix.Engine.Html.Engine.Dom.Element FindSummary(RallaLix.Engine.Html.Engine.Dom.Element element) {
		for (int index = 0; index < element.GetChildCount(); index++) {
			RallaLix.Engine.Html.Engine.Dom.Node child = element.GetChild(index);
			if (child is RallaLix.Engine.Html.Engine.Dom.Element && RallaLix.Java.Lang.JString.Equals(((RallaLix.Engine.Html.Engine.Dom.Element)child).GetTagName(), baa.bgq.aMD())) {
				return (RallaLix.Engine.Html.Engine.Dom.Element)child;
			}
		}

		return null;
	}

	/// <summary>
	/// Splits the first in-flow text of a block container into leading whitespace, a letter box
	/// styled by the first-letter style, and the rest. The letter part is any punctuation, one
	/// letter or digit, then any trailing punctuation. Text with no letter or digit after its
	/// leading punctuation is left alone, as is a block whose resolver returns no first-letter
	/// style.
	/// </summary>
	private void ApplyFirstLetter(RallaLix.Engine.Html.Engine.Layout.BlockBox box, RallaLix.Engine.Html.Engine.Dom.Element element) {
		if (!IsBlockContainer(box)) {
			return;
		}

		RallaLix.Engine.Html.Engine.Layout.TextBox first = FirstTextBox(box);
		// Blocks are finished bottom-up, so a nested block may already have split this text into
		// an inline letter box; skipping it stops an ancestor from splitting it again.
		if (first == null || first.parent is RallaLix.Engine.Html.Engine.Layout.InlineBox && ((RallaLix.Engine.Html.Engine.Layout.InlineBox)first.parent).firstLetter) {
			return;
		}

		RallaLix.Engine.Html.Engine.Css.ComputedStyle letterStyle = styleResolver.FirstLetterStyleFor(element, first.style);
		if (letterStyle == null) {
			return;
		}

		string text = first.text;
		int start = 0;
		// Whitespace is skipped one char at a time, while punctuation and the letter advance by
		// code point, so a letter outside the basic plane is taken whole.
		for (; start < RallaLix.Java.Lang.JString.Length(text) && RallaLix.Java.Lang.JCharacter.IsWhitespace(RallaLix.Java.Lang.JString.CharAt(text, start)); start++) {
		}

		int end = start;
		for (; end < RallaLix.Java.Lang.JString.Length(text) && IsPunctuation(RallaLix.Java.Lang.JString.CodePointAt(text, end)); end += RallaLix.Java.Lang.JCharacter.CharCount(RallaLix.Java.Lang.JString.CodePointAt(text, end))) {
		}

		if (end >= RallaLix.Java.Lang.JString.Length(text) || !RallaLix.Java.Lang.JCharacter.IsLetterOrDigit(RallaLix.Java.Lang.JString.CodePointAt(text, end))) {
			return;
		}

		end += RallaLix.Java.Lang.JCharacter.CharCount(RallaLix.Java.Lang.JString.CodePointAt(text, end));
		for (; end < RallaLix.Java.Lang.JString.Length(text) && IsPunctuation(RallaLix.Java.Lang.JString.CodePointAt(text, end)); end += RallaLix.Java.Lang.JCharacter.CharCount(RallaLix.Java.Lang.JString.CodePointAt(text, end))) {
		}

		RallaLix.Engine.Html.Engine.Layout.Box parent = first.parent;
		int position = parent.GetChildren().IndexOf(first);
		RallaLix.Engine.Html.Engine.Layout.Box letterBox;
		int insertAt;
		// A floating first-letter style gets a normalized block holding the letter. Otherwise the
		// letter goes in an inline marked firstLetter, which the check above relies on.
		if (letterStyle.IsFloating()) {
			RallaLix.Engine.Html.Engine.Layout.BlockBox floatBox = new RallaLix.Engine.Html.Engine.Layout.BlockBox(letterStyle, element);
			floatBox.kind = RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.BLOCK;
			floatBox.AddChild(new RallaLix.Engine.Html.Engine.Layout.TextBox(letterStyle, element, RallaLix.Java.Lang.JString.Substring(text, start, end)));
			Normalize(floatBox);
			letterBox = floatBox;
		} else {
			RallaLix.Engine.Html.Engine.Layout.InlineBox inlineBox = new RallaLix.Engine.Html.Engine.Layout.InlineBox(letterStyle, element){firstLetter = true};
			inlineBox.AddChild(new RallaLix.Engine.Html.Engine.Layout.TextBox(letterStyle, element, RallaLix.Java.Lang.JString.Substring(text, start, end)));
			letterBox = inlineBox;
		}

		letterBox.anonymous = true;
		// The original text box is replaced in place. '  Hello' gives start 2 and end 3, so the
		// parent gets '  ', the letter box with 'H', then 'ello'; both plain pieces keep the
		// original source node.
		parent.GetChildren().Remove(position);
		insertAt = position;
		if (start > 0) {
			RallaLix.Engine.Html.Engine.Layout.TextBox leading = new RallaLix.Engine.Html.Engine.Layout.TextBox(first.style, first.element, RallaLix.Java.Lang.JString.Substring(text, 0, start));
			leading.source = first.source;
			parent.AddChild(insertAt++, leading);
		}

		parent.AddChild(insertAt++, letterBox);
		if (end < RallaLix.Java.Lang.JString.Length(text)) {
			RallaLix.Engine.Html.Engine.Layout.TextBox rest = new RallaLix.Engine.Html.Engine.Layout.TextBox(first.style, first.element, RallaLix.Java.Lang.JString.Substring(text, end));
			rest.source = first.source;
			parent.AddChild(insertAt, rest);
		}
	}

	/// <summary>
	/// Finds the block holding the first line. It records that line's height when the aMG() value
	/// of the first-line style is a different object from the element's own. Only a negative
	/// firstLineHeight is replaced, so a value set when a nested block was finished stays.
	/// </summary>
	private void ApplyFirstLine(RallaLix.Engine.Html.Engine.Layout.BlockBox box, RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		if (!IsBlockContainer(box)) {
			return;
		}

		RallaLix.Engine.Html.Engine.Layout.BlockBox lineBlock = FirstLineBlock(box);
		if (lineBlock == null || lineBlock.firstLineHeight >= 0f) {
			return;
		}

		RallaLix.Engine.Html.Engine.Css.ComputedStyle lineStyle = styleResolver.FirstLineStyleFor(element, style);
		if (lineStyle != null && lineStyle.Get(baa.bgq.aMG()) != style.Get(baa.bgq.aMG())) {
			lineBlock.firstLineHeight = lineStyle.LineHeight();
		}
	}

	/// <summary>
	/// Follows the first in-flow child downward until it reaches a block with inline children.
	/// Returns null when that child is not a non-atomic block container. Anonymous blocks without
	/// in-flow content are passed over.
	/// </summary>
	private static RallaLix.Engine.Html.Engine.Layout.BlockBox FirstLineBlock(RallaLix.Engine.Html.Engine.Layout.BlockBox box) {
		if (box.inlineChildren) {
			return box;
		}

		foreach (RallaLix.Engine.Html.Engine.Layout.Box child in box.GetChildren()) {
			if (!child.IsAbsolute() && !child.IsFloating()) {
				if (!(child is RallaLix.Engine.Html.Engine.Layout.BlockBox) || ((RallaLix.Engine.Html.Engine.Layout.BlockBox)child).atomicInline || !IsBlockContainer((RallaLix.Engine.Html.Engine.Layout.BlockBox)child)) {
					return null;
				}

				if (!child.anonymous || HasInFlowContent(child)) {
					return FirstLineBlock((RallaLix.Engine.Html.Engine.Layout.BlockBox)child);
				}
			}
		}

		return null;
	}

	/// <summary>
	/// BLOCK, LIST_ITEM and TABLE_CELL count. The HasValue check keeps a null kind, whose
	/// GetValueOrDefault is the enum's zero value, from matching BLOCK.
	/// </summary>
	private static bool IsBlockContainer(RallaLix.Engine.Html.Engine.Layout.BlockBox box) {
		RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind? kind = box.kind;
		RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind block = RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.BLOCK;
		return kind.GetValueOrDefault() == block & kind.HasValue || box.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.LIST_ITEM || box.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL;
	}

	/// <summary>
	/// Accepts five character categories from JCharacter.GetType; ApplyFirstLetter uses it to take
	/// punctuation around the first letter.
	/// </summary>
	private static bool IsPunctuation(int codePoint) {
		int type = RallaLix.Java.Lang.JCharacter.GetType(codePoint);
		return type == 21 || type == 22 || type == 29 || type == 30 || type == 24;
	}

	/// <summary>
	/// Finds the first in-flow text that is not blank, looking inside inlines and non-atomic block
	/// containers. Gives null as soon as something else comes first: a forced break, an inline with
	/// content but no text, an atomic or non-container box, or a block without text. Anonymous
	/// blocks with no in-flow content are the exception and are passed over.
	/// </summary>
	private static RallaLix.Engine.Html.Engine.Layout.TextBox FirstTextBox(RallaLix.Engine.Html.Engine.Layout.Box box) {
		foreach (RallaLix.Engine.Html.Engine.Layout.Box child in box.GetChildren()) {
			if (!child.IsAbsolute() && !child.IsFloating()) {
				if (child is RallaLix.Engine.Html.Engine.Layout.TextBox) {
					string text = ((RallaLix.Engine.Html.Engine.Layout.TextBox)child).text;
					if (text == null || RallaLix.Java.Lang.JString.Length(RallaLix.Java.Lang.JString.Trim(text)) <= 0) {
						continue;
					}

					return (RallaLix.Engine.Html.Engine.Layout.TextBox)child;
				}

				if (child is RallaLix.Engine.Html.Engine.Layout.InlineBox) {
					if (((RallaLix.Engine.Html.Engine.Layout.InlineBox)child).forcedBreak) {
						return null;
					}

					RallaLix.Engine.Html.Engine.Layout.TextBox nested = FirstTextBox(child);
					if (nested != null) {
						return nested;
					}

					if (!HasInFlowContent(child)) {
						continue;
					}

					return null;
				}

				if (child is RallaLix.Engine.Html.Engine.Layout.BlockBox && !((RallaLix.Engine.Html.Engine.Layout.BlockBox)child).atomicInline && IsBlockContainer((RallaLix.Engine.Html.Engine.Layout.BlockBox)child)) {
					RallaLix.Engine.Html.Engine.Layout.TextBox inBlock = FirstTextBox(child);
					if (inBlock == null && child.anonymous && !HasInFlowContent(child)) {
						continue;
					}

					return inBlock;
				}

				return null;
			}
		}

		return null;
	}

	/// <summary>
	/// True when any child that is neither floating nor absolute is non-blank text, a box other
	/// than text or inline, or an inline that itself has such content. Whitespace-only text and
	/// empty inlines do not count.
	/// </summary>
	private static bool HasInFlowContent(RallaLix.Engine.Html.Engine.Layout.Box box) {
		foreach (RallaLix.Engine.Html.Engine.Layout.Box child in box.GetChildren()) {
			if (!child.IsFloating() && !child.IsAbsolute()) {
				if (child is RallaLix.Engine.Html.Engine.Layout.TextBox) {
					if (((RallaLix.Engine.Html.Engine.Layout.TextBox)child).text == null || RallaLix.Java.Lang.JString.Length(RallaLix.Java.Lang.JString.Trim(((RallaLix.Engine.Html.Engine.Layout.TextBox)child).text)) <= 0) {
						continue;
					}

					return true;
				}

				if (!(child is RallaLix.Engine.Html.Engine.Layout.InlineBox)) {
					return true;
				}

				if (child is RallaLix.Engine.Html.Engine.Layout.InlineBox && HasInFlowContent(child)) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Builds the box for one pseudo-element when the resolver returns a style for it and its
	/// display is not jB(). Block displays give a BlockBox, displays starting with alk() an atomic
	/// inline BlockBox, and all others an InlineBox; each is marked anonymous and filled from the
	/// akA() property.
	/// </summary>
	private void AddPseudoElement(RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, RallaLix.Engine.Html.Engine.Layout.Box parent, string pseudo) {
		RallaLix.Engine.Html.Engine.Css.ComputedStyle pseudoStyle = styleResolver.PseudoStyleFor(element, style, pseudo);
		if (pseudoStyle == null) {
			return;
		}

		string display = this.EffectiveDisplay(pseudoStyle);
		if (RallaLix.Java.Lang.JString.Equals(display, baa.bgq.jB())) {
			return;
		}

		RallaLix.Engine.Html.Engine.Layout.Box pseudoBox;
		if (IsBlockDisplay(display)) {
			pseudoBox = new BlockBox(pseudoStyle, element){kind = KindFor(display)};
		} else if (RallaLix.Java.Lang.JString.StartsWith(display, baa.bgq.alk())) {
			pseudoBox = new BlockBox(pseudoStyle, element){atomicInline = true, kind = KindFor(display)};
		} else {
			pseudoBox = new InlineBox(pseudoStyle, element);
		}

		pseudoBox.anonymous = true;
		this.AddGeneratedContent(pseudoBox, pseudoStyle.Get(baa.bgq.akA()), element, pseudoStyle);
		if (RallaLix.Java.Lang.JString.Equals(pseudo, baa.bgq.aMC())) {
			// The "before" pseudo-box goes first among the element's own children. BuildChildren
			// adds it before any child, so appending keeps it after earlier siblings in the parent.
			parent.AddChild(pseudoBox);
		} else {
			parent.AddChild(pseudoBox);
		}

		// Block pseudo-boxes are normalized right away, as BuildChildren does for element blocks,
		// so their content is grouped before the parent's Normalize sees them.
		if (pseudoBox is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
			Normalize((RallaLix.Engine.Html.Engine.Layout.BlockBox)pseudoBox);
		}
	}

	/// <summary>
	/// Text pieces collect in one buffer and are flushed as a single TextBox, so adjacent strings
	/// and attribute values become one box. Strings a and b around an image URL give a text box for
	/// a, the image box, then a text box for b.
	/// </summary>
	private void AddGeneratedContent(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Engine.Html.Engine.Css.CssValue content, RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		RallaLix.Java.Lang.StringBuilder buffer = new RallaLix.Java.Lang.StringBuilder();
		this.AppendContent(box, content, element, style, buffer);
		this.FlushText(box, style, element, buffer);
	}

	/// <summary>
	/// A URL item first flushes the buffered text so the image box lands in order; an image that
	/// fails to load adds nothing. Lists recurse, and every other value goes to AppendContentValue.
	/// </summary>
	private void AppendContent(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Engine.Html.Engine.Css.CssValue value, RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, RallaLix.Java.Lang.StringBuilder buffer) {
		if (value == null) {
			return;
		}

		if (value is RallaLix.Engine.Html.Engine.Css.CssValue.Url) {
			this.FlushText(box, style, element, buffer);
			string uri = context.ResolveUri(((RallaLix.Engine.Html.Engine.Css.CssValue.Url)value).url);
			RallaLix.Awt.BufferedImage image = context.images.Get(uri);
			if (image != null) {
				RallaLix.Engine.Html.Engine.Layout.ReplacedBox imageBox = new RallaLix.Engine.Html.Engine.Layout.ReplacedBox(RallaLix.Engine.Html.Engine.Css.ComputedStyle.Anonymous(style), element);
				imageBox.atomicInline = true;
				imageBox.anonymous = true;
				imageBox.SetImage(image, context.images, uri);
				imageBox.intrinsicWidth = image.GetWidth();
				imageBox.intrinsicHeight = image.GetHeight();
				imageBox.intrinsicRatio = imageBox.intrinsicHeight > 0f ? imageBox.intrinsicWidth / (float)imageBox.intrinsicHeight : 0f;
				box.AddChild(imageBox);
			}

			return;
		}

		if (value is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList) {
			foreach (RallaLix.Engine.Html.Engine.Css.CssValue item in ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)value).items) {
				this.AppendContent(box, item, element, style, buffer);
			}

			return;
		}

		this.AppendContentValue(value, element, buffer, style);
	}

	/// <summary>
	/// Turns buffered text into boxes through AddText with no source node, then empties the buffer;
	/// an empty buffer does nothing.
	/// </summary>
	private void FlushText(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Java.Lang.StringBuilder buffer) {
		if (buffer.Length() > 0) {
			this.AddText(box, style, element, buffer.ToString(), null);
			buffer.SetLength(0);
		}
	}

	/// <summary>
	/// Adds text as one TextBox, or as several when small capitals from the aMg() keyword must be
	/// synthesized because the font lacks the matching features. Runs that need synthesis are
	/// uppercased and drawn at 0.7 of the font size, so 20 becomes 14; other runs keep the style
	/// unchanged.
	/// </summary>
	private void AddText(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, RallaLix.Engine.Html.Engine.Dom.Element element, string text, RallaLix.Engine.Html.Engine.Dom.TextNode source) {
		string variant = style.Keyword(baa.bgq.aMg());
		bool synthesizeLower = false;
		bool synthesizeUpper = false;
		// The akc() and aMH() keywords and an empty value mean no synthesis. Each other variant
		// sets synthesizeLower (for lowercase letters) and synthesizeUpper (for uppercase ones),
		// each only when the font reports none of the features that would cover that case.
		if (!RallaLix.Java.Lang.JString.Equals(variant, baa.bgq.akc()) && !RallaLix.Java.Lang.JString.IsEmpty(variant) && !RallaLix.Java.Lang.JString.Equals(variant, baa.bgq.aMH())) {
			RallaLix.Awt.Font font = context.fonts.Resolve(style);
			RallaLix.Engine.Fonts.FeatureFont featureFont = font is RallaLix.Engine.Fonts.FeatureFont ? (RallaLix.Engine.Fonts.FeatureFont)font : null;
			bool hasSmallCaps = featureFont != null && featureFont.HasFeature(baa.bgq.ahC());
			bool hasCapsToSmall = featureFont != null && featureFont.HasFeature(baa.bgq.ahD());
			bool hasPetiteCaps = featureFont != null && featureFont.HasFeature(baa.bgq.ahc());
			bool hasCapsToPetite = featureFont != null && featureFont.HasFeature(baa.bgq.ahd());
			if (RallaLix.Java.Lang.JString.Equals(variant, baa.bgq.aMh())) {
				synthesizeLower = !hasSmallCaps;
			} else if (RallaLix.Java.Lang.JString.Equals(variant, baa.bgq.aMI())) {
				synthesizeLower = !hasSmallCaps;
				synthesizeUpper = !hasCapsToSmall;
			} else if (RallaLix.Java.Lang.JString.Equals(variant, baa.bgq.aMi())) {
				synthesizeLower = !hasPetiteCaps && !hasSmallCaps;
			} else if (RallaLix.Java.Lang.JString.Equals(variant, baa.bgq.aMJ())) {
				synthesizeLower = !hasPetiteCaps && !hasSmallCaps;
				synthesizeUpper = !hasCapsToPetite && !hasCapsToSmall;
			} else if (RallaLix.Java.Lang.JString.Equals(variant, baa.bgq.aMj())) {
				synthesizeUpper = (featureFont == null || !featureFont.HasFeature(baa.bgq.aMK())) && !hasCapsToSmall;
			}
		}

		// When the aMk() transform is aML(), lowercase synthesis stays only if uppercase synthesis
		// is also on. An aMl() value of jB() turns both off.
		if (style.Is_(baa.bgq.aMk(), baa.bgq.aML()) && !synthesizeUpper) {
			synthesizeLower = false;
		}

		if (style.Is_(baa.bgq.aMl(), baa.bgq.jB())) {
			synthesizeLower = false;
			synthesizeUpper = false;
		}

		if (!synthesizeLower && !synthesizeUpper) {
			RallaLix.Engine.Html.Engine.Layout.TextBox plain = new RallaLix.Engine.Html.Engine.Layout.TextBox(style, element, text);
			plain.source = source;
			box.AddChild(plain);
			return;
		}

		// With the aMM() transform every cased letter is handled as lowercase, and with aML() none
		// is, because the transform decides the case that is drawn.
		bool upperTransform = style.Is_(baa.bgq.aMk(), baa.bgq.aMM());
		bool lowerTransform = style.Is_(baa.bgq.aMk(), baa.bgq.aML());
		RallaLix.Engine.Html.Engine.Css.ComputedStyle smallStyle = null;
		int runStart = 0;
		bool runSmall = false;
		int position = 0;
		// The loop runs one step past the end with codePoint -1 to flush the last run. With only
		// synthesizeLower, 'Ab' gives a plain box 'A' and a small box 'B'. Uncased characters such
		// as spaces are never small, so they end a small run.
		while (position <= RallaLix.Java.Lang.JString.Length(text)) {
			int codePoint = position < RallaLix.Java.Lang.JString.Length(text) ? RallaLix.Java.Lang.JString.CodePointAt(text, position) : -1;
			bool cased = codePoint >= 0 && !(RallaLix.Java.Lang.JCharacter.ToUpperCase(codePoint) == RallaLix.Java.Lang.JCharacter.ToLowerCase(codePoint));
			bool lower = cased && !lowerTransform && (upperTransform || RallaLix.Java.Lang.JCharacter.IsLowerCase(codePoint));
			bool small = cased && (lower ? synthesizeLower : synthesizeUpper);
			if (position > runStart) {
				if (codePoint < 0 || small != runSmall) {
					string run = RallaLix.Java.Lang.JString.Substring(text, runStart, position);
					RallaLix.Engine.Html.Engine.Layout.TextBox runBox;
					if (runSmall) {
						if (smallStyle == null) {
							// The small style is built once per call. It sets the variant to akc()
							// and the transform to jB(), so the uppercased run is not altered
							// again.
							smallStyle = style.Copy(style.GetParentStyle());
							smallStyle.SetFontSizePx(style.GetFontSize() * 0.7f);
							smallStyle.Put(baa.bgq.aMg(), RallaLix.Engine.Html.Engine.Css.CssValue.Keyword_(baa.bgq.akc()));
							smallStyle.Put(baa.bgq.aMk(), RallaLix.Engine.Html.Engine.Css.CssValue.Keyword_(baa.bgq.jB()));
						}

						runBox = new RallaLix.Engine.Html.Engine.Layout.TextBox(smallStyle, element, RallaLix.Java.Lang.JString.ToUpperCase(run, RallaLix.Java.Util.Locale.ROOT));
					} else {
						runBox = new RallaLix.Engine.Html.Engine.Layout.TextBox(style, element, run);
					}

					runBox.source = source;
					box.AddChild(runBox);
					runStart = position;
				}
			}

			if (codePoint < 0) {
				break;
			}

			if (position == runStart) {
				runSmall = small;
			}

			position += RallaLix.Java.Lang.JCharacter.CharCount(codePoint);
		}
	}

	/// <summary>
	/// Picks the quote for a nesting depth from the aMm() list: pair min(depth, pairs - 1), with
	/// the open quote at the even index and the close quote at the odd one. Four items at depth 3
	/// when closing use index 2 * 1 + 1 = 3. A jB() keyword gives M(). Without a usable list, one
	/// fixed pair serves depth 0 and another serves deeper levels.
	/// </summary>
	private static string QuoteString(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, int depth, bool open) {
		RallaLix.Engine.Html.Engine.Css.CssValue quotes = style == null ? null : style.Get(baa.bgq.aMm());
		if (quotes != null && quotes.IsKeyword(baa.bgq.jB())) {
			return baa.bgq.M();
		}

		if (quotes is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList) {
			RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Css.CssValue> items = ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)quotes).items;
			int pairs = items.Size() / 2;
			if (pairs > 0) {
				RallaLix.Engine.Html.Engine.Css.CssValue quote = items.Get(2 * RallaLix.Java.Lang.JMath.Min(depth, pairs - 1) + (!open ? 1 : 0));
				if (quote is RallaLix.Engine.Html.Engine.Css.CssValue.Str) {
					return ((RallaLix.Engine.Html.Engine.Css.CssValue.Str)quote).value;
				}
			}
		}

		if (depth == 0) {
			if (!open) {
				return baa.bgq.aMN();
			}

			return baa.bgq.aMn();
		}

		if (!open) {
			return baa.bgq.aMO();
		}

		return baa.bgq.aMo();
	}

	/// <summary>
	/// Appends text for one content value: strings after entity decoding, nested lists in order,
	/// the aMP() function with at least one argument as the named attribute's value (nothing when
	/// absent), and keywords that adjust quoteDepth. Any other value adds nothing.
	/// </summary>
	private void AppendContentValue(RallaLix.Engine.Html.Engine.Css.CssValue value, RallaLix.Engine.Html.Engine.Dom.Element element, RallaLix.Java.Lang.StringBuilder buffer, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		if (value == null) {
			return;
		}

		if (value is RallaLix.Engine.Html.Engine.Css.CssValue.Str) {
			buffer.Append(RallaLix.Engine.Html.Engine.Html.Entities.Decode(((RallaLix.Engine.Html.Engine.Css.CssValue.Str)value).value, true));
			return;
		}

		if (value is RallaLix.Engine.Html.Engine.Css.CssValue.ValueList) {
			foreach (RallaLix.Engine.Html.Engine.Css.CssValue item in ((RallaLix.Engine.Html.Engine.Css.CssValue.ValueList)value).items) {
				this.AppendContentValue(item, element, buffer, style);
			}

			return;
		}

		if (value is RallaLix.Engine.Html.Engine.Css.CssValue.Function) {
			RallaLix.Engine.Html.Engine.Css.CssValue.Function function = (RallaLix.Engine.Html.Engine.Css.CssValue.Function)value;
			if (RallaLix.Java.Lang.JString.Equals(function.name, baa.bgq.aMP()) && function.ArgCount() > 0) {
				// The attribute name is the argument's CSS text with every Ci() replaced by M(),
				// then trimmed.
				string attributeName = RallaLix.Java.Lang.JString.Trim(RallaLix.Java.Lang.JString.Replace(function.Arg(0).CssText(), baa.bgq.Ci(), baa.bgq.M()));
				string attributeValue = element.GetAttribute(attributeName);
				if (attributeValue != null) {
					buffer.Append(attributeValue);
				}
			}

			return;
		}

		if (value is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword) {
			string keyword = ((RallaLix.Engine.Html.Engine.Css.CssValue.Keyword)value).Lower();
			// An opening quote is appended at the current depth, then the depth is incremented. A
			// closing quote decrements first and appends only when depth was above 0, so an
			// unmatched close adds nothing. Open, open, close, close use depths 0, 1, 1, 0.
			if (RallaLix.Java.Lang.JString.Equals(keyword, baa.bgq.aMp())) {
				buffer.Append(QuoteString(style, quoteDepth, true));
				quoteDepth++;
				return;
			}

			if (RallaLix.Java.Lang.JString.Equals(keyword, baa.bgq.aMQ())) {
				if (quoteDepth > 0) {
					quoteDepth--;
					buffer.Append(QuoteString(style, quoteDepth, false));
				}
			} else {
				// These two keywords change the depth without output, and the decrement never goes
				// below 0.
				if (RallaLix.Java.Lang.JString.Equals(keyword, baa.bgq.aMq())) {
					quoteDepth++;
					return;
				}

				if (RallaLix.Java.Lang.JString.Equals(keyword, baa.bgq.aMR())) {
					quoteDepth = RallaLix.Java.Lang.JMath.Max(0, quoteDepth - 1);
				}
			}
		}
	}

	/// <summary>
	/// Gives a LIST_ITEM block a marker stored in box.marker rather than among its children. An
	/// aMS() image that loads wins. Otherwise ListMarker.Text, given the ajo() list type (default
	/// aMr()) and the item's ordinal, yields a text marker; null text means no marker.
	/// </summary>
	private void CreateMarker(RallaLix.Engine.Html.Engine.Layout.BlockBox box, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		if (box.kind.GetValueOrDefault() != RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.LIST_ITEM) {
			return;
		}

		string listType = style.Keyword(baa.bgq.ajo());
		if (RallaLix.Java.Lang.JString.IsEmpty(listType)) {
			listType = baa.bgq.aMr();
		}

		int ordinal = this.ListItemOrdinal(box.element);
		string markerText = RallaLix.Engine.Html.Engine.Layout.ListMarker.Text(listType, ordinal);
		// When the aHf() property is aHG(), a trailing l() suffix moves to the front, so a number
		// followed by the suffix becomes the suffix followed by the number.
		if (markerText != null && RallaLix.Java.Lang.JString.EndsWith(markerText, baa.bgq.l()) && style.Is_(baa.bgq.aHf(), baa.bgq.aHG())) {
			markerText = baa.bgq.l() + RallaLix.Java.Lang.JString.Substring(markerText, 0, RallaLix.Java.Lang.JString.Length(markerText) - 1);
		}

		RallaLix.Engine.Html.Engine.Css.CssValue markerImage = style.Get(baa.bgq.aMS());
		if (markerImage is RallaLix.Engine.Html.Engine.Css.CssValue.Url) {
			RallaLix.Engine.Html.Engine.Layout.ReplacedBox imageMarker = new RallaLix.Engine.Html.Engine.Layout.ReplacedBox(style, box.element);
			string uri = context.ResolveUri(((RallaLix.Engine.Html.Engine.Css.CssValue.Url)markerImage).url);
			RallaLix.Awt.BufferedImage image = context.images.Get(uri);
			if (image != null) {
				imageMarker.SetImage(image, context.images, uri);
				imageMarker.intrinsicWidth = image.GetWidth();
				imageMarker.intrinsicHeight = image.GetHeight();
				imageMarker.anonymous = true;
				box.marker = imageMarker;
				return;
			}
		}

		if (markerText == null) {
			return;
		}

		RallaLix.Engine.Html.Engine.Layout.TextBox textMarker = new RallaLix.Engine.Html.Engine.Layout.TextBox(style, box.element, markerText);
		textMarker.anonymous = true;
		box.marker = textMarker;
	}

	/// <summary>
	/// Computes the item's number; an item with no element is 1. Inside an ajG() list, the start
	/// comes from the Ku() attribute (default lO(), and 1 when unparsable); other parents start at
	/// 1. When an ajG() list has the aMs() attribute, numbering counts down from the number of
	/// aMT() children and ignores start and values, so the second of three gets 3 - 2 + 1 = 2.
	/// </summary>
	private int ListItemOrdinal(RallaLix.Engine.Html.Engine.Dom.Element item) {
		if (item == null) {
			return 1;
		}

		RallaLix.Engine.Html.Engine.Dom.Element list = item.GetParentElement();
		int start = 1;
		if (list != null && list.Is_(baa.bgq.ajG())) {
			try {
				start = RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Trim(list.GetAttribute(baa.bgq.Ku(), baa.bgq.lO())));
			} catch (RallaLix.Java.Lang.NumberFormatException) {
				start = 1;
			}

			if (list.HasAttribute(baa.bgq.aMs())) {
				int count = 0;
				foreach (RallaLix.Engine.Html.Engine.Dom.Element child in list.GetChildElements()) {
					if (child.Is_(baa.bgq.aMT())) {
						count++;
					}
				}

				int position = 0;
				foreach (RallaLix.Engine.Html.Engine.Dom.Element child in list.GetChildElements()) {
					if (child.Is_(baa.bgq.aMT())) {
						position++;
						if (child == item) {
							return count - position + 1;
						}
					}
				}
			}
		}

		// Otherwise the count walks earlier aMT() siblings, and a parsable hF() value on a sibling
		// resets the counter before it advances. With start 5, a plain item followed by one with
		// value 10 leaves 11 for the next item. The item's own hF() value wins when it parses.
		int ordinal = start;
		if (list == null) {
			return ordinal;
		}

		foreach (RallaLix.Engine.Html.Engine.Dom.Element sibling in list.GetChildElements()) {
			if (sibling == item) {
				break;
			}

			if (sibling.Is_(baa.bgq.aMT())) {
				string value = sibling.GetAttribute(baa.bgq.hF());
				if (value != null && RallaLix.Java.Lang.JString.Length(value) > 0) {
					try {
						ordinal = RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Trim(value));
					} catch (RallaLix.Java.Lang.NumberFormatException) {
					}
				}

				ordinal++;
			}
		}

		string own = item.GetAttribute(baa.bgq.hF());
		if (own != null && RallaLix.Java.Lang.JString.Length(own) > 0) {
			try {
				return RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Trim(own));
			} catch (RallaLix.Java.Lang.NumberFormatException) {
				return ordinal;
			}
		} else {
			return ordinal;
		}
	}

	/// <summary>
	/// Regroups a block's children in place by kind. Table, row-group and row boxes go to their
	/// table routines. Other blocks first wrap stray table parts; flex and grid containers then
	/// turn their children into items. All remaining blocks split inlines around nested blocks,
	/// then either set inlineChildren or wrap each inline run in an anonymous block, so [text, div,
	/// whitespace] becomes [anonymous(text), div] and the whitespace is dropped.
	/// </summary>
	public virtual void Normalize(RallaLix.Engine.Html.Engine.Layout.BlockBox box) {
		if (box.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE) {
			this.NormalizeTable(box);
			return;
		}

		if (box.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP) {
			this.NormalizeRowGroup(box);
			return;
		}

		if (box.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW) {
			this.NormalizeRow(box);
			return;
		}

		WrapOrphanTableParts(box);
		if (box.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.FLEX || box.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.GRID) {
			NormalizeFlexItems(box);
			return;
		}

		this.SplitInlineBlocks(box);
		bool hasBlock = false;
		for (int index = 0; index < box.children.Size(); index++) {
			if (IsBlockLevel(box.children.Get(index))) {
				hasBlock = true;
				break;
			}
		}

		// With no block-level child the children stay as they are and the box lays them out as
		// lines of inline content.
		if (!hasBlock) {
			box.inlineChildren = true;
			return;
		}

		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> result = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(box.children.Size());
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> pending = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(4);
		for (int index = 0; index < box.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = box.children.Get(index);
			if (IsBlockLevel(child)) {
				this.FlushAnonymousBlock(box, pending, result);
				result.Add(child);
			} else {
				pending.Add(child);
			}
		}

		this.FlushAnonymousBlock(box, pending, result);
		box.children.Clear();
		for (int index = 0; index < result.Size(); index++) {
			box.AddChild(result.Get(index));
		}

		box.inlineChildren = false;
	}

	/// <summary>
	/// Block-level means in flow, not floating or absolute, and a BlockBox or ReplacedBox that is
	/// not atomicInline; inlines and text never count.
	/// </summary>
	private static bool IsBlockLevel(RallaLix.Engine.Html.Engine.Layout.Box box) {
		if (box.outOfFlow) {
			return false;
		}

		if (box is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
			RallaLix.Engine.Html.Engine.Layout.BlockBox block = (RallaLix.Engine.Html.Engine.Layout.BlockBox)box;
			if (block.atomicInline) {
				return false;
			}

			if (block.IsFloating() || block.IsAbsolute()) {
				return false;
			}

			return true;
		}

		if (box is RallaLix.Engine.Html.Engine.Layout.ReplacedBox) {
			if (box.IsFloating() || box.IsAbsolute()) {
				return false;
			}

			return !((RallaLix.Engine.Html.Engine.Layout.ReplacedBox)box).atomicInline;
		}

		return false;
	}

	/// <summary>
	/// Rebuilds the child list only when some in-flow inline child holds a block-level descendant;
	/// SplitInline then lifts those blocks up to this level.
	/// </summary>
	private void SplitInlineBlocks(RallaLix.Engine.Html.Engine.Layout.BlockBox box) {
		bool needsSplit = false;
		for (int index = 0; index < box.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = box.children.Get(index);
			if (child is RallaLix.Engine.Html.Engine.Layout.InlineBox && !child.IsAbsolute() && !child.IsFloating() && ContainsBlockLevel(child)) {
				needsSplit = true;
				break;
			}
		}

		if (!needsSplit) {
			return;
		}

		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> result = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(box.children.Size());
		for (int index = 0; index < box.children.Size(); index++) {
			this.SplitInline(box.children.Get(index), result);
		}

		box.children.Clear();
		for (int index = 0; index < result.Size(); index++) {
			box.AddChild(result.Get(index));
		}
	}

	/// <summary>
	/// Splits an inline around its block-level descendants. Inline pieces before and after each
	/// block become new InlineBox fragments with the same style and element, and the block is
	/// output between them, so inline(a, div, b) becomes inline(a), div, inline(b). Nested inlines
	/// are split first, and blank fragments are dropped.
	/// </summary>
	private void SplitInline(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> output) {
		if (box is RallaLix.Engine.Html.Engine.Layout.InlineBox && !box.IsAbsolute() && !box.IsFloating() && ContainsBlockLevel(box)) {
			RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> children = box.GetChildren();
			RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> pending = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(4);
			for (int index = 0; index < children.Size(); index++) {
				RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> parts = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(2);
				this.SplitInline(children.Get(index), parts);
				for (int part = 0; part < parts.Size(); part++) {
					RallaLix.Engine.Html.Engine.Layout.Box piece = parts.Get(part);
					if (IsBlockLevel(piece)) {
						FlushInlineRun((RallaLix.Engine.Html.Engine.Layout.InlineBox)box, pending, output);
						// The lifted block takes InheritedInlineProperties from the inline it
						// leaves, except properties it sets itself; values are found through
						// FindOwnValue, so ones the inline inherits are copied too.
						InheritFromInline(piece, box.style);
						output.Add(piece);
					} else {
						pending.Add(piece);
					}
				}
			}

			FlushInlineRun((RallaLix.Engine.Html.Engine.Layout.InlineBox)box, pending, output);
		} else {
			output.Add(box);
		}
	}

	/// <summary>
	/// Emits the pending pieces as one InlineBox fragment that copies the inline's style and
	/// element, unless every piece is whitespace-only text, in which case they are discarded.
	/// </summary>
	private static void FlushInlineRun(RallaLix.Engine.Html.Engine.Layout.InlineBox inline, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> pending, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> output) {
		if (pending.IsEmpty()) {
			return;
		}

		if (IsBlankRun(pending)) {
			pending.Clear();
			return;
		}

		RallaLix.Engine.Html.Engine.Layout.InlineBox fragment = new RallaLix.Engine.Html.Engine.Layout.InlineBox(inline.style, inline.element);
		for (int index = 0; index < pending.Size(); index++) {
			fragment.AddChild(pending.Get(index));
		}

		output.Add(fragment);
		pending.Clear();
	}

	/// <summary>
	/// True only when every box is text that trims to empty.
	/// </summary>
	private static bool IsBlankRun(RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> boxes) {
		for (int index = 0; index < boxes.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box item = boxes.Get(index);
			if (!(item is RallaLix.Engine.Html.Engine.Layout.TextBox) || RallaLix.Java.Lang.JString.Length(RallaLix.Java.Lang.JString.Trim(((RallaLix.Engine.Html.Engine.Layout.TextBox)item).text)) > 0) {
				return false;
			}
		}

		return true;
	}

	private static void InheritFromInline(RallaLix.Engine.Html.Engine.Layout.Box box, RallaLix.Engine.Html.Engine.Css.ComputedStyle style) {
		if (box.style == null || style == null) {
			return;
		}

		foreach (string property in InheritedInlineProperties) {
			if (!box.style.HasOwn(property)) {
				RallaLix.Engine.Html.Engine.Css.CssValue value = FindOwnValue(style, property);
				if (value != null) {
					box.style.Put(property, value);
				}
			}
		}
	}

	/// <summary>
	/// Walks from the style up through its parent styles and returns the first own value set for
	/// the property, or null.
	/// </summary>
	private static RallaLix.Engine.Html.Engine.Css.CssValue FindOwnValue(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, string property) {
		for (; style != null; style = style.GetParentStyle()) {
			RallaLix.Engine.Html.Engine.Css.CssValue value = style.OwnValues().Get(property);
			if (value != null) {
				return value;
			}
		}

		return null;
	}

	/// <summary>
	/// Recurses only into InlineBox children, since a block-level child already answers true and
	/// other boxes are not searched.
	/// </summary>
	private static bool ContainsBlockLevel(RallaLix.Engine.Html.Engine.Layout.Box box) {
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> children = box.GetChildren();
		for (int index = 0; index < children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = children.Get(index);
			if (IsBlockLevel(child)) {
				return true;
			}

			if (child is RallaLix.Engine.Html.Engine.Layout.InlineBox && ContainsBlockLevel(child)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Wraps a pending inline run in an anonymous block that has inlineChildren set and the box's
	/// anonymous style. A run that IsCollapsibleWhitespaceRun accepts is dropped instead.
	/// </summary>
	private void FlushAnonymousBlock(RallaLix.Engine.Html.Engine.Layout.BlockBox box, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> pending, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> output) {
		if (pending.IsEmpty()) {
			return;
		}

		if (IsCollapsibleWhitespaceRun(pending)) {
			pending.Clear();
			return;
		}

		RallaLix.Engine.Html.Engine.Layout.BlockBox anonymousBlock = new RallaLix.Engine.Html.Engine.Layout.BlockBox(RallaLix.Engine.Html.Engine.Css.ComputedStyle.Anonymous(box.style), null);
		anonymousBlock.anonymous = true;
		anonymousBlock.inlineChildren = true;
		for (int index = 0; index < pending.Size(); index++) {
			anonymousBlock.AddChild(pending.Get(index));
		}

		output.Add(anonymousBlock);
		pending.Clear();
	}

	/// <summary>
	/// True when every item is a TextBox made only of the five whitespace codes checked below and
	/// none has a style matched by the IsAny test on aMt(), since such text keeps its whitespace.
	/// Any item that is not text makes the run non-collapsible.
	/// </summary>
	private static bool IsCollapsibleWhitespaceRun(RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> boxes) {
		for (int index = 0; index < boxes.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box item = boxes.Get(index);
			if (!(item is RallaLix.Engine.Html.Engine.Layout.TextBox)) {
				return false;
			}

			RallaLix.Engine.Html.Engine.Layout.TextBox textBox = (RallaLix.Engine.Html.Engine.Layout.TextBox)item;
			if (textBox.style != null && textBox.style.IsAny(baa.bgq.aMt(), baa.bgq.aMU(), baa.bgq.aMu(), baa.bgq.aMV())) {
				return false;
			}

			for (int position = 0; position < RallaLix.Java.Lang.JString.Length(textBox.text); position++) {
				char ch = RallaLix.Java.Lang.JString.CharAt(textBox.text, position);
				if (ch != ' ' && ch != '\t' && ch != '\n' && ch != '\r' && ch != 12) {
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Keeps row groups, captions, column groups and columns as direct children and gathers each
	/// run of other non-whitespace children into a new anonymous row group; whitespace-only text is
	/// dropped. [caption, row, row, group] becomes [caption, anonymous group(row, row), group].
	/// </summary>
	private void NormalizeTable(RallaLix.Engine.Html.Engine.Layout.BlockBox table) {
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> result = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(table.children.Size());
		RallaLix.Engine.Html.Engine.Layout.BlockBox rowGroup = null;
		for (int index = 0; index < table.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = table.children.Get(index);
			RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind? kind = KindOf(child);
			if (kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP || kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CAPTION || kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_COLUMN_GROUP || kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_COLUMN) {
				rowGroup = null;
				result.Add(child);
				if (kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP) {
					this.NormalizeRowGroup((RallaLix.Engine.Html.Engine.Layout.BlockBox)child);
				}
			} else if (!IsWhitespaceText(child)) {
				if (rowGroup == null) {
					rowGroup = this.CreateAnonymous(table, RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP);
					result.Add(rowGroup);
				}

				rowGroup.AddChild(child);
			}
		}

		table.children.Clear();
		for (int index = 0; index < result.Size(); index++) {
			table.AddChild(result.Get(index));
		}

		// Every row group, new or existing, is normalized here. Existing ones were already
		// normalized in the first loop, so NormalizeRowGroup must give the same result when run on
		// its own output.
		for (int index = 0; index < table.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = table.children.Get(index);
			if (child is RallaLix.Engine.Html.Engine.Layout.BlockBox && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)child).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP) {
				this.NormalizeRowGroup((RallaLix.Engine.Html.Engine.Layout.BlockBox)child);
			}
		}
	}

	/// <summary>
	/// Applies the same scheme one level down: rows stay, other non-whitespace children are
	/// gathered into anonymous rows, and every row is normalized; existing rows are normalized once
	/// in each loop.
	/// </summary>
	private void NormalizeRowGroup(RallaLix.Engine.Html.Engine.Layout.BlockBox group) {
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> result = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(group.children.Size());
		RallaLix.Engine.Html.Engine.Layout.BlockBox row = null;
		for (int index = 0; index < group.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = group.children.Get(index);
			if (KindOf(child).GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW) {
				row = null;
				result.Add(child);
				this.NormalizeRow((RallaLix.Engine.Html.Engine.Layout.BlockBox)child);
			} else if (!IsWhitespaceText(child)) {
				if (row == null) {
					row = this.CreateAnonymous(group, RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW);
					result.Add(row);
				}

				row.AddChild(child);
			}
		}

		group.children.Clear();
		for (int index = 0; index < result.Size(); index++) {
			group.AddChild(result.Get(index));
		}

		for (int index = 0; index < group.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = group.children.Get(index);
			if (KindOf(child).GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW) {
				this.NormalizeRow((RallaLix.Engine.Html.Engine.Layout.BlockBox)child);
			}
		}
	}

	/// <summary>
	/// Wraps the non-cell children of a row in anonymous cells and sets each block child's colSpan
	/// and rowSpan from attributes. Anonymous cells get 1 and 1 because they have no element.
	/// </summary>
	private void NormalizeRow(RallaLix.Engine.Html.Engine.Layout.BlockBox row) {
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> result = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(row.children.Size());
		RallaLix.Engine.Html.Engine.Layout.BlockBox cell = null;
		bool hasCells = false;
		for (int index = 0; index < row.children.Size(); index++) {
			hasCells |= KindOf(row.children.Get(index)).GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL;
		}

		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> detached = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(0);
		for (int index = 0; index < row.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = row.children.Get(index);
			if (KindOf(child).GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL) {
				cell = null;
				for (int position = detached.Size() - 1; position >= 0; position--) {
					((RallaLix.Engine.Html.Engine.Layout.BlockBox)child).AddChild(0, detached.Get(position));
				}

				detached.Clear();
				result.Add(child);
			} else if (!IsWhitespaceText(child)) {
				// When the row has real cells, children whose element matches aIR() and arrive
				// while no anonymous cell is open are held back. They are then prepended, in
				// order, to the next real cell, and any left over are appended to the last cell.
				// [x, cell A] with a matching x becomes [A(x, ...)].
				if (hasCells && cell == null && child.element != null && child.element.Is_(baa.bgq.aIR())) {
					detached.Add(child);
				} else {
					if (cell == null) {
						cell = this.CreateAnonymous(row, RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL);
						result.Add(cell);
					}

					cell.AddChild(child);
				}
			}
		}

		if (!detached.IsEmpty()) {
			for (int position = result.Size() - 1; position >= 0; position--) {
				if (KindOf(result.Get(position)).GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL) {
					foreach (RallaLix.Engine.Html.Engine.Layout.Box moved in detached) {
						((RallaLix.Engine.Html.Engine.Layout.BlockBox)result.Get(position)).AddChild(moved);
					}

					break;
				}
			}
		}

		row.children.Clear();
		for (int index = 0; index < result.Size(); index++) {
			row.AddChild(result.Get(index));
		}

		for (int index = 0; index < row.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = row.children.Get(index);
			// Only anonymous cells are normalized here; cells created for elements were already
			// normalized in BuildChildren.
			if (child is RallaLix.Engine.Html.Engine.Layout.BlockBox && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)child).anonymous && ((RallaLix.Engine.Html.Engine.Layout.BlockBox)child).kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL) {
				Normalize((RallaLix.Engine.Html.Engine.Layout.BlockBox)child);
			}

			if (child is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
				RallaLix.Engine.Html.Engine.Layout.BlockBox cellBox = (RallaLix.Engine.Html.Engine.Layout.BlockBox)child;
				cellBox.colSpan = SpanAttribute(cellBox.element, baa.bgq.ajP());
				cellBox.rowSpan = SpanAttribute(cellBox.element, baa.bgq.ajp());
			}
		}
	}

	/// <summary>
	/// Parses the trimmed attribute (default lO()) and caps it at 1000. The lower bound is 0 for
	/// the ajp() name and 1 for any other, so 0 stays 0 for ajp() but becomes 1 otherwise, and 5000
	/// becomes 1000. Unparsable values and a null element give 1.
	/// </summary>
	private static int SpanAttribute(RallaLix.Engine.Html.Engine.Dom.Element element, string name) {
		if (element == null) {
			return 1;
		}

		try {
			int span = RallaLix.Java.Lang.JInteger.ParseInt(RallaLix.Java.Lang.JString.Trim(element.GetAttribute(name, baa.bgq.lO())));
			return RallaLix.Java.Lang.JMath.Max(!RallaLix.Java.Lang.JString.Equals(name, baa.bgq.ajp()) ? 1 : 0, RallaLix.Java.Lang.JMath.Min(1000, span));
		} catch (RallaLix.Java.Lang.NumberFormatException) {
			return 1;
		}
	}

	/// <summary>
	/// Turns every child of a flex or grid container into an item. Absolutely positioned boxes stay
	/// as they are, whitespace-only text is dropped, each run of other text becomes one anonymous
	/// block, and all remaining boxes go through ToFlexItem. The container never has inline
	/// children afterwards.
	/// </summary>
	private void NormalizeFlexItems(RallaLix.Engine.Html.Engine.Layout.BlockBox container) {
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> result = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(container.children.Size());
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> pendingText = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(2);
		for (int index = 0; index < container.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = container.children.Get(index);
			if (child.IsAbsolute()) {
				result.Add(child);
			} else if (child is RallaLix.Engine.Html.Engine.Layout.TextBox) {
				if (!IsWhitespaceText(child)) {
					pendingText.Add(child);
				}
			} else {
				this.FlushFlexText(container, pendingText, result);
				result.Add(this.ToFlexItem(container, child));
			}
		}

		this.FlushFlexText(container, pendingText, result);
		container.children.Clear();
		for (int index = 0; index < result.Size(); index++) {
			container.AddChild(result.Get(index));
		}

		container.inlineChildren = false;
	}

	/// <summary>
	/// Blocks lose atomicInline; table cell, row and row-group kinds become BLOCK and are
	/// normalized again. Replaced boxes lose atomicInline. An inline is replaced by a normalized
	/// BlockBox with its style and element that holds its children, and anything else is wrapped in
	/// an anonymous block with inline children.
	/// </summary>
	private RallaLix.Engine.Html.Engine.Layout.Box ToFlexItem(RallaLix.Engine.Html.Engine.Layout.BlockBox container, RallaLix.Engine.Html.Engine.Layout.Box child) {
		if (child is RallaLix.Engine.Html.Engine.Layout.BlockBox) {
			RallaLix.Engine.Html.Engine.Layout.BlockBox block = (RallaLix.Engine.Html.Engine.Layout.BlockBox)child;
			block.atomicInline = false;
			if (block.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL || block.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW || block.kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP) {
				block.kind = RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.BLOCK;
				Normalize(block);
			}

			return block;
		}

		if (child is RallaLix.Engine.Html.Engine.Layout.ReplacedBox) {
			((RallaLix.Engine.Html.Engine.Layout.ReplacedBox)child).atomicInline = false;
			return child;
		}

		if (child is RallaLix.Engine.Html.Engine.Layout.InlineBox) {
			RallaLix.Engine.Html.Engine.Layout.BlockBox wrapper = new RallaLix.Engine.Html.Engine.Layout.BlockBox(child.style, child.element);
			wrapper.kind = RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.BLOCK;
			RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> children = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(child.GetChildren());
			for (int index = 0; index < children.Size(); index++) {
				wrapper.AddChild(children.Get(index));
			}

			Normalize(wrapper);
			return wrapper;
		}

		RallaLix.Engine.Html.Engine.Layout.BlockBox wrapperBlock = this.CreateAnonymous(container, RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.BLOCK);
		wrapperBlock.inlineChildren = true;
		wrapperBlock.AddChild(child);
		return wrapperBlock;
	}

	/// <summary>
	/// Gathers pending text into one anonymous BLOCK item with inline children; a run that
	/// IsCollapsibleWhitespaceRun accepts is dropped.
	/// </summary>
	private void FlushFlexText(RallaLix.Engine.Html.Engine.Layout.BlockBox container, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> pending, RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> output) {
		if (pending.IsEmpty()) {
			return;
		}

		if (IsCollapsibleWhitespaceRun(pending)) {
			pending.Clear();
			return;
		}

		RallaLix.Engine.Html.Engine.Layout.BlockBox item = this.CreateAnonymous(container, RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.BLOCK);
		item.inlineChildren = true;
		for (int index = 0; index < pending.Size(); index++) {
			item.AddChild(pending.Get(index));
		}

		output.Add(item);
		pending.Clear();
	}

	/// <summary>
	/// Null for anything that is not a BlockBox, otherwise the block's own kind.
	/// </summary>
	private static RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind? KindOf(RallaLix.Engine.Html.Engine.Layout.Box box) {
		if (!(box is RallaLix.Engine.Html.Engine.Layout.BlockBox)) {
			return default(RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind?);
		}

		return ((RallaLix.Engine.Html.Engine.Layout.BlockBox)box).kind;
	}

	/// <summary>
	/// Row groups, rows and cells count; captions and columns do not, so they are never wrapped
	/// into an anonymous table.
	/// </summary>
	private static bool IsTablePart(RallaLix.Engine.Html.Engine.Layout.Box box) {
		RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind? kind = KindOf(box);
		return kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW_GROUP || kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_ROW || kind.GetValueOrDefault() == RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL;
	}

	/// <summary>
	/// Collects each run of table parts outside a table into an anonymous TABLE and normalizes it.
	/// Whitespace text between parts of one run is dropped, while whitespace after a run stays in
	/// the box. [cell, space, cell, p] becomes [table(cell, cell), p], and [cell, space, p] becomes
	/// [table(cell), space, p].
	/// </summary>
	private void WrapOrphanTableParts(RallaLix.Engine.Html.Engine.Layout.BlockBox box) {
		bool hasTablePart = false;
		// The loop stops at the first table part found; with none, the child list is left
		// untouched.
		for (int index = 0; index < box.children.Size() && !hasTablePart; hasTablePart = IsTablePart(box.children.Get(index)), index++) {
		}

		if (!hasTablePart) {
			return;
		}

		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> result = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(box.children.Size());
		RallaLix.Engine.Html.Engine.Layout.BlockBox table = null;
		RallaLix.Java.Util.List<RallaLix.Engine.Html.Engine.Layout.Box> whitespace = new RallaLix.Java.Util.ArrayList<RallaLix.Engine.Html.Engine.Layout.Box>(2);
		for (int index = 0; index < box.children.Size(); index++) {
			RallaLix.Engine.Html.Engine.Layout.Box child = box.children.Get(index);
			if (IsTablePart(child)) {
				if (table == null) {
					result.AddAll(whitespace);
					table = this.CreateAnonymous(box, RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE);
					result.Add(table);
				}

				whitespace.Clear();
				table.AddChild(child);
			} else if (table != null && IsWhitespaceText(child)) {
				whitespace.Add(child);
			} else {
				if (table != null) {
					this.NormalizeTable(table);
					table = null;
				}

				result.AddAll(whitespace);
				whitespace.Clear();
				result.Add(child);
			}
		}

		if (table != null) {
			this.NormalizeTable(table);
		}

		result.AddAll(whitespace);
		box.children.Clear();
		for (int index = 0; index < result.Size(); index++) {
			box.AddChild(result.Get(index));
		}
	}

	/// <summary>
	/// True for a TextBox whose text holds only the five checked codes, which includes empty text;
	/// boxes that are not text never count.
	/// </summary>
	private static bool IsWhitespaceText(RallaLix.Engine.Html.Engine.Layout.Box box) {
		if (!(box is RallaLix.Engine.Html.Engine.Layout.TextBox)) {
			return false;
		}

		string text = ((RallaLix.Engine.Html.Engine.Layout.TextBox)box).text;
		for (int index = 0; index < RallaLix.Java.Lang.JString.Length(text); index++) {
			char ch = RallaLix.Java.Lang.JString.CharAt(text, index);
			if (ch != ' ' && ch != '\t' && ch != '\n' && ch != '\r' && ch != 12) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Anonymous boxes have no element and an anonymous style derived from the parent's style.
	/// </summary>
	private RallaLix.Engine.Html.Engine.Layout.BlockBox CreateAnonymous(RallaLix.Engine.Html.Engine.Layout.BlockBox parent, RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind? kind) {
		return new BlockBox(RallaLix.Engine.Html.Engine.Css.ComputedStyle.Anonymous(parent.style), null){anonymous = true, kind = kind};
	}

	/// <summary>
	/// Tags that begin as replaced, subject to the attribute exceptions in IsReplaced.
	/// </summary>
	private static readonly RallaLix.Java.Util.Set<string> ReplacedTags = new RallaLix.Java.Util.HashSet<string>(RallaLix.Java.Util.Arrays.AsList(new string[]{baa.bgq.aak(), baa.bgq.aKK(), baa.bgq.aKj(), baa.bgq.aKL(), baa.bgq.aKk(), baa.bgq.alE(), baa.bgq.jY(), baa.bgq.aaL(), baa.bgq.aHI(), baa.bgq.aHi(), baa.bgq.aKl(), baa.bgq.aKM(), baa.bgq.alx(), baa.bgq.aIo()}));
	/// <summary>
	/// Static and concurrent, so decoded icons are shared by every builder and across threads.
	/// </summary>
	private static readonly RallaLix.Java.Util.Map<string, RallaLix.Awt.BufferedImage> IconCache = new RallaLix.Java.Util.Concurrent.ConcurrentHashMap<string, RallaLix.Awt.BufferedImage>(4);
	/// <summary>
	/// Properties copied onto each anonymous column-set block in WrapColumnSpanners.
	/// </summary>
	private static readonly string[] ColumnProperties = new string[]{baa.bgq.aMv(), baa.bgq.aMW(), baa.bgq.aMw(), baa.bgq.aMX(), baa.bgq.ajt(), baa.bgq.aMx(), baa.bgq.aMY()};
	/// <summary>
	/// Properties that a block lifted out of an inline may take from that inline in
	/// InheritFromInline.
	/// </summary>
	private static readonly string[] InheritedInlineProperties = new string[]{baa.bgq.ahf(), baa.bgq.aKf(), baa.bgq.aKe()};
}
}

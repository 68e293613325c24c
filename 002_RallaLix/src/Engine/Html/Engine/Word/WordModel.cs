/*
 * Defines an in-memory tree of mutable data classes for a word-processing document, with little
 * behavior beyond a few helpers. A Document owns Sections plus document-wide image and font
 * tables. Each Section holds Blocks, which are either Paragraphs or Tables, and a Table nests
 * Rows, then Cells, then Blocks again. A Paragraph holds Lines of Inline items such as Text, Tab,
 * Field, form controls, Image, Anchored and Shape, and each Inline carries its own RunProps.
 * Callers build the tree by filling public fields and adding to the lists directly.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Word
{
	/// <summary>
	/// Serves only as a container for the nested model types and constants; the private constructor
	/// keeps WordModel itself from being instantiated.
	/// </summary>
	public sealed class WordModel
	{
		/// <summary>
		/// Values for Paragraph.align; a new Paragraph starts at LEFT.
		/// </summary>
		public const int LEFT = 0;

		public const int CENTER = 1;

		public const int RIGHT = 2;

		public const int JUSTIFY = 3;

		/// <summary>
		/// Largest indent magnitude accepted by Indent, in the unit its twips parameter names.
		/// </summary>
		public const int MAX_INDENT = 31680;

		public sealed class FontInfo
		{
			public FontInfo()
			{
				family = "Times New Roman";
				// Four slots, all null at first; the array reference is readonly, but its elements
				// can still be replaced.
				embedded = new sbyte[][] { null, null, null, null };
			}

			public string family;

			public bool fixedPitch;

			public sbyte[] panose;

			public string altName;

			public readonly sbyte[][] embedded;

			public string charset;

			public int[] signature;
		}

		public sealed class Document
		{
			public Document()
			{
				sections = new ArrayList<WordModel.Section>();
				// Starts at -1, the same starting value used for shading, background and fill
				// elsewhere in the model, while RunProps.color starts at 0.
				pageColor = -1;
				images = new ArrayList<WordModel.ImageData>();
				// A LinkedHashMap keeps fonts in insertion order, so iteration returns them in the
				// order they were added; putting the same name again replaces the earlier entry.
				fonts = new LinkedHashMap<string, WordModel.FontInfo>();
			}

			public readonly RallaLix.Java.Util.List<WordModel.Section> sections;

			public string title;

			public string author;

			public string subject;

			public string keywords;

			public bool accessible;

			public string lang;

			public int pageColor;

			public readonly RallaLix.Java.Util.List<WordModel.ImageData> images;

			public readonly RallaLix.Java.Util.Map<string, WordModel.FontInfo> fonts;
		}

		public sealed class Section
		{
			public Section()
			{
				blocks = new ArrayList<WordModel.Block>();
			}

			public int pageWidth;

			public int pageHeight;

			public int marginTop;

			public int marginRight;

			public int marginBottom;

			public int marginLeft;

			public bool landscape;

			/// <summary>
			/// Always created empty, whereas header and footer stay null until a caller assigns
			/// lists, so code reading them must handle null.
			/// </summary>
			public readonly RallaLix.Java.Util.List<WordModel.Block> blocks;

			public RallaLix.Java.Util.List<WordModel.Block> header;

			public int headerDistance;

			public RallaLix.Java.Util.List<WordModel.Block> footer;

			public int footerDistance;
		}

		public abstract class Block
		{
			protected Block()
			{
			}

			public bool pageBreakBefore;
		}

		public sealed class Paragraph : WordModel.Block
		{
			public Paragraph()
			{
				align = LEFT;
				markSize = 2;
				// outlineLevel, shading and tabStop start at -1 rather than the default 0.
				outlineLevel = -1;
				shading = -1;
				// Capacities 0 and 2 are only initial sizes; both lists grow as items are added.
				bookmarks = new ArrayList<string>(0);
				lines = new ArrayList<WordModel.Line>(2);
				tabStop = -1;
			}

			public int align;

			public bool rtl;

			public int indentLeft;

			public int indentRight;

			public int firstLine;

			public int spaceBefore;

			public int lineHeight;

			public bool lineHeightAtLeast;

			public int markSize;

			public int outlineLevel;

			public WordModel.Border borderTop;

			public WordModel.Border borderRight;

			public WordModel.Border borderBottom;

			public WordModel.Border borderLeft;

			public int shading;

			public readonly RallaLix.Java.Util.List<string> bookmarks;

			public readonly RallaLix.Java.Util.List<WordModel.Line> lines;

			/// <summary>
			/// Left null by the constructor, unlike bookmarks and lines, so readers must check it
			/// before use.
			/// </summary>
			public RallaLix.Java.Util.List<WordModel.Inline> marker;

			public int tabStop;
		}

		public sealed class Line
		{
			public Line()
			{
				items = new ArrayList<WordModel.Inline>(4);
			}

			public readonly RallaLix.Java.Util.List<WordModel.Inline> items;

			public bool pageBreakBefore;
		}

		public abstract class Inline
		{
			protected Inline()
			{
			}

			public WordModel.RunProps props;
		}

		public sealed class RunProps
		{
			public RunProps()
			{
				font = "Times New Roman";
				size = 24;
				scale = 100;
				color = unchecked((int)(0x00000000));
				// color starts at 0 and background at -1; SameAs compares both, so a copy that
				// changes either no longer matches its source.
				background = -1;
			}

			/// <summary>
			/// Builds a new RunProps and copies all 23 fields, the same set SameAs compares, so a
			/// fresh copy is SameAs its source. The copy is shallow: border is shared by reference,
			/// so changing fields on that Border object affects both instances.
			/// </summary>
			public WordModel.RunProps Copy()
			{
				WordModel.RunProps copy = new WordModel.RunProps();
				copy.font = font;
				copy.size = size;
				copy.scale = scale;
				copy.bold = bold;
				copy.italic = italic;
				copy.underline = underline;
				copy.strike = strike;
				copy.color = color;
				copy.background = background;
				copy.position = position;
				copy.kern = kern;
				copy.letterSpacing = letterSpacing;
				copy.smallCaps = smallCaps;
				copy.lowercase = lowercase;
				copy.vertAlign = vertAlign;
				copy.ligatures = ligatures;
				copy.numForm = numForm;
				copy.numSpacing = numSpacing;
				copy.styleSet = styleSet;
				copy.contextualAlternates = contextualAlternates;
				copy.rtl = rtl;
				copy.href = href;
				copy.border = border;

				return copy;
			}

			public string font;

			public int size;

			public int scale;

			public bool bold;

			public bool italic;

			public bool underline;

			public bool strike;

			public int color;

			public int background;

			public int position;

			public bool kern;

			public int letterSpacing;

			public bool smallCaps;

			public bool lowercase;

			public string vertAlign;

			public string ligatures;

			public string numForm;

			public string numSpacing;

			public int styleSet;

			public bool contextualAlternates;

			public bool rtl;

			public string href;

			public WordModel.Border border;

			/// <summary>
			/// Any field added to RunProps must be added both here and in Copy to keep the two in
			/// step.
			/// </summary>
			public bool SameAs(WordModel.RunProps o)
			{
				// Field-by-field equality, with strings compared through NullSafeEquals so that two
				// nulls match. Border is compared by reference, so equal but separate Border objects
				// do not count as the same.
				return o != null && NullSafeEquals(font, o.font) && size == o.size && scale == o.scale && bold == o.bold && italic == o.italic && underline == o.underline && strike == o.strike && color == o.color && background == o.background && position == o.position && letterSpacing == o.letterSpacing && smallCaps == o.smallCaps && kern == o.kern && rtl == o.rtl && NullSafeEquals(href, o.href) && border == o.border && lowercase == o.lowercase && NullSafeEquals(vertAlign, o.vertAlign) && NullSafeEquals(ligatures, o.ligatures) && NullSafeEquals(numForm, o.numForm) && NullSafeEquals(numSpacing, o.numSpacing) && styleSet == o.styleSet && contextualAlternates == o.contextualAlternates;
			}

			/// <summary>
			/// Returns true when both are null; otherwise it calls Equals on first, so a non-null
			/// first with a null second gives false, and strings match by content.
			/// </summary>
			internal static bool NullSafeEquals(object first, object second)
			{
				return first != null ? first.Equals(second) : second == null;
			}
		}

		public sealed class Text : WordModel.Inline
		{
			public Text(string text, WordModel.RunProps props)
			{
				this.text = text;
				this.props = props;
			}

			public string text;
		}

		public sealed class Shape : WordModel.Inline
		{
			public Shape()
			{
				fill = -1;
				// fillAlpha and shadowAlpha start at 0xff (255), while fill, shadowColor and
				// picture start at -1.
				fillAlpha = unchecked((int)(0xff));
				// The default anchor is ANCHOR_PAGE, one of the three ANCHOR_ values declared near
				// the end of WordModel.
				anchor = WordModel.ANCHOR_PAGE;
				shadowColor = -1;
				shadowAlpha = unchecked((int)(0xff));
				picture = -1;
			}

			public int x;

			public int y;

			public int width;

			public int height;

			public float rotation;

			public int radius;

			public int fill;

			public int fillAlpha;

			public int anchor;

			public int relX;

			public int relY;

			public WordModel.Gradient gradient;

			public WordModel.Border line;

			public int shadowColor;

			public int shadowDx;

			public int shadowDy;

			public int shadowBlur;

			public int shadowAlpha;

			public int shadowSpread;

			public bool behind;

			public int insetLeft;

			public int insetTop;

			public int insetRight;

			public int insetBottom;

			public bool middle;

			public int vertical;

			public bool inline;

			public int picture;

			public WordModel.Image inlineFallback;

			public RallaLix.Java.Util.List<WordModel.Block> blocks;

			public WordModel.Anchored fallback;
		}

		public sealed class Gradient
		{
			public Gradient()
			{
				centerX = 0.5;
				// centerX and centerY start at 0.5; positions and colors are left null until
				// assigned.
				centerY = 0.5;
			}

			public bool radial;

			public double angle;

			public double centerX;

			public double centerY;

			public double[] positions;

			public int[] colors;
		}

		public sealed class FormText : WordModel.Inline
		{
			public FormText(string text, WordModel.RunProps props)
			{
				this.text = text;
				this.props = props;
			}

			public string text;

			public bool multiLine;

			public RallaLix.Java.Util.List<string> options;
		}

		public sealed class CheckBox : WordModel.Inline
		{
			public const string FONT = "Segoe UI Symbol";

			public CheckBox(bool checked_, bool radio, WordModel.RunProps props)
			{
				this.checked_ = checked_;
				this.radio = radio;
				this.props = props;
			}

			/// <summary>
			/// Turns Code into a one-character string; all four codes are below 0x10000, so the
			/// char cast loses nothing.
			/// </summary>
			public string Glyph()
			{
				return JString.ValueOf((char)Code());
			}

			/// <summary>
			/// Picks one of four code points, by radio first and then by checked_. For example,
			/// radio true with checked_ false gives 0x25cb, and radio false with checked_ true
			/// gives 0x2611.
			/// </summary>
			public int Code()
			{
				return radio ? (checked_ ? unchecked((int)(0x25c9)) : unchecked((int)(0x25cb))) : (checked_ ? unchecked((int)(0x2611)) : unchecked((int)(0x2610)));
			}

			public bool checked_;

			public bool radio;
		}

		public sealed class Field : WordModel.Inline
		{
			public Field(string instruction, string result, WordModel.RunProps props)
			{
				this.instruction = instruction;
				this.result = result;
				this.props = props;
			}

			public string instruction;

			public string result;
		}

		public sealed class Tab : WordModel.Inline
		{
			public Tab(WordModel.RunProps props)
			{
				this.props = props;
			}
		}

		public sealed class Image : WordModel.Inline
		{
			public Image()
			{
			}

			public int id;

			public int width;

			public int height;

			public string alt;

			public bool decorative;
		}

		public sealed class Anchored : WordModel.Inline
		{
			public Anchored()
			{
			}

			public int id;

			public int x;

			public int y;

			public int width;

			public int height;

			public bool wrap;

			public bool behind;

			public int distTop;

			public int distRight;

			public int distBottom;

			public int distLeft;
		}

		public sealed class ImageData
		{
			public ImageData()
			{
			}

			public sbyte[] bytes;

			public string mime;

			public sbyte[] svg;

			public int pixelWidth;

			public int pixelHeight;
		}

		public sealed class Table : WordModel.Block
		{
			public Table()
			{
				// Elements are nullable ints, so a column entry may be null.
				columns = new ArrayList<int?>();
				rows = new ArrayList<WordModel.Row>();
				shading = -1;
			}

			public int indent;

			public int cellSpacing;

			public readonly RallaLix.Java.Util.List<int?> columns;

			public readonly RallaLix.Java.Util.List<WordModel.Row> rows;

			public WordModel.Border borderTop;

			public WordModel.Border borderRight;

			public WordModel.Border borderBottom;

			public WordModel.Border borderLeft;

			public int shading;

			public bool rtl;
		}

		public sealed class Row
		{
			public Row()
			{
				cells = new ArrayList<WordModel.Cell>();
			}

			public int height;

			public bool exact;

			public int exactHeight;

			public bool header;

			public readonly RallaLix.Java.Util.List<WordModel.Cell> cells;
		}

		public sealed class Cell
		{
			public Cell()
			{
				// A new Cell spans one grid column, is not vertically merged, aligns to the top
				// and has shading -1.
				gridSpan = 1;
				vMerge = VMERGE_NONE;
				shading = -1;
				valign = VALIGN_TOP;
				blocks = new ArrayList<WordModel.Block>();
			}

			public int gridSpan;

			public int vMerge;

			public int width;

			public int paddingTop;

			public int paddingRight;

			public int paddingBottom;

			public int paddingLeft;

			public WordModel.Border borderTop;

			public WordModel.Border borderRight;

			public WordModel.Border borderBottom;

			public WordModel.Border borderLeft;

			public int shading;

			public int valign;

			public int vertical;

			public readonly RallaLix.Java.Util.List<WordModel.Block> blocks;
		}

		public sealed class Border
		{
			public Border(string style, int width8, int color)
			{
				this.style = "single";
				this.style = style;
				this.width8 = width8;
				this.color = color;
			}

			public string style;

			public int width8;

			public int color;

			public int space;
		}

		/// <summary>
		/// Values for Shape.anchor.
		/// </summary>
		public const int ANCHOR_PAGE = 0;

		public const int ANCHOR_CELL = 1;

		public const int ANCHOR_TEXT = 2;

		/// <summary>
		/// Values for Cell.vMerge; VMERGE_NONE is the Cell default.
		/// </summary>
		public const int VMERGE_NONE = 0;

		public const int VMERGE_RESTART = 1;

		public const int VMERGE_CONTINUE = 2;

		/// <summary>
		/// Values for Cell.valign; VALIGN_TOP is the Cell default.
		/// </summary>
		public const int VALIGN_TOP = 0;

		public const int VALIGN_CENTER = 1;

		public const int VALIGN_BOTTOM = 2;

		private WordModel()
		{
		}

		/// <summary>
		/// Clamps twips into the range -31680 to 31680. Indent(40000) gives 31680, Indent(-50000)
		/// gives -31680, and Indent(500) returns 500 unchanged.
		/// </summary>
		public static int Indent(int twips)
		{
			return JMath.Max(-MAX_INDENT, JMath.Min(MAX_INDENT, twips));
		}
	}
}

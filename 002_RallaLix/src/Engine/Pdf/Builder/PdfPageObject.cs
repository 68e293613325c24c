/*
 * Builds one PDF page dictionary and writes drawing commands into that page's content stream. The
 * main constructor fills in the page type, a MediaBox, an empty Contents array, StructParents, and
 * a Resources dictionary holding Font and ProcSet. AddContent then attaches the NewStreamObject
 * that Print and WriteCode write to, so it must run before either of them. The geometry fields
 * (margins, scale, header, footer and footnote heights, column offset and width) are shared by the
 * clip path, CTM and coordinate translation methods, which map scaled, downward-growing layout
 * coordinates to physical page coordinates. The image, font, pattern, gradient, annotation and
 * attachment methods create any missing sub-dictionaries through GetResourcesDict and
 * GetAnnotationsArray. Write adds a Group or colorspace entry and prepends the clip and scaling
 * prefix before the base class serializes the page.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Builder
{

	using RallaLix.Engine.Cache.Img;
	using Mime = RallaLix.Engine.Cache.Util.Mime;
	using Point = RallaLix.Engine.Html.Doc.Render.To.Point;
	using Constants = RallaLix.Engine.Pdf.Constants;
	using Dict = RallaLix.Engine.Pdf.Parser.Obj.Dict;
	using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;
	using InvalidPdfFileFormatException = RallaLix.Engine.Pdf.Parser.InvalidPdfFileFormatException;
	using Bool = RallaLix.Engine.Pdf.Parser.Obj.Bool;
	using CountingStream = RallaLix.Engine.Pdf.Parser.CountingStream;
	using DictObject = RallaLix.Engine.Pdf.Parser.Obj.DictObject;
	using Id = RallaLix.Engine.Pdf.Parser.Obj.Id;
	using Int = RallaLix.Engine.Pdf.Parser.Obj.Int;
	using Name = RallaLix.Engine.Pdf.Parser.Obj.Name;
	using NewStreamObject = RallaLix.Engine.Pdf.Parser.Obj.NewStreamObject;
	using StreamObject = RallaLix.Engine.Pdf.Parser.Obj.StreamObject;
	using Obj = RallaLix.Engine.Pdf.Parser.Obj.Obj;
	using PdfObject = RallaLix.Engine.Pdf.Parser.Obj.PdfObject;
	using Real = RallaLix.Engine.Pdf.Parser.Obj.Real;
	using Ref = RallaLix.Engine.Pdf.Parser.Obj.Ref;
	using Str = RallaLix.Engine.Pdf.Parser.Obj.Str;
	using Objects = RallaLix.Engine.Pdf.Parser.Objects;
	using PdfDoc = RallaLix.Engine.Pdf.Parser.PdfDoc;
	using BBox = RallaLix.Engine.Html.Doc.Util.BBox;
	using Color = RallaLix.Engine.Html.Doc.Color;
	using Gradient = RallaLix.Engine.Html.Doc.Render.To.Gradient;
	using RallaLix.Java.Io;
	using RallaLix.Java.Nio.Charset;
	using RallaLix.Java.Util;

	public class PdfPageObject : DictObject
	{
		/// <summary>
		/// Only WriteCode sets this to true. WriteStreamPrefix does nothing while it is false, so
		/// text written only through Print gets no prefix.
		/// </summary>
		protected internal bool dirty = false;
		public float width;
		public float height;
		public PdfDoc main;
		public DictObject resources;
		public DictObject fonts;
		public DictObject images;
		public Array procSet;
		/// <summary>
		/// Set by AddContent. Print, WriteCode and WriteStreamPrefix all dereference it, so they
		/// need AddContent to have run first.
		/// </summary>
		public NewStreamObject stream;
		public int structID;
		protected internal PageMargins margins;
		protected internal float scale;
		protected internal bool rotated;
		/// <summary>
		/// The main constructor stores this already multiplied by scale; ReserveHeaderSpace stores
		/// its argument as given.
		/// </summary>
		protected internal float headerHeight;
		protected internal float footerHeight;
		protected internal float footnotesHeight;
		protected internal float columnOffset;
		/// <summary>
		/// A value of -1, set by every constructor, means no column; SetClipPath treats any value
		/// &gt;= 0 as an active column.
		/// </summary>
		protected internal float columnWidth;
		protected internal bool pageMarkupMode = false;
		public bool transparencyGroup = false;

		public PdfPageObject(Objects xref, PageSize pageSize, PageMargins pageMargins, bool rotated, float scale, float headerHeight, float footerHeight, float footnotesHeight, int structID, PdfDoc main) : base(xref)
		{
			columnWidth = -1;
			width = pageSize.width;
			height = pageSize.height;

			margins = pageMargins;
			this.scale = scale;
			this.rotated = rotated;
			this.structID = structID;
			// Header, footer and footnote heights are kept in physical units, so later sums with
			// margins and height need no further scaling.
			this.headerHeight = headerHeight * scale;
			this.footerHeight = footerHeight * scale;
			this.footnotesHeight = footnotesHeight * scale;
			this.main = main;

			AddEntry(Pdf_Constants.TYPE, new Name(Pdf_Constants.PAGE));

			Array mediabox = new Array(xref);
			mediabox.Add(new Int(0));
			mediabox.Add(new Int(0));
			// The MediaBox holds integers, so a fractional page size is cut by JavaCast.ToInt,
			// while the width and height fields keep the float values.
			mediabox.Add(new Int(JavaCast.ToInt(width)));
			mediabox.Add(new Int(JavaCast.ToInt(height)));
			AddEntry(Pdf_Constants.MEDIABOX, mediabox);

			AddEntry(Pdf_Constants.CONTENTS, new Array(xref));
			AddEntry(Pdf_Constants.STRUCTPARENTS, new Int(structID));

			resources = new DictObject(xref);
			AddEntry(Pdf_Constants.RESOURCES, resources);

			fonts = new DictObject(xref);
			resources.AddEntry(Pdf_Constants.FONT, fonts);

			procSet = new Array(xref);
			resources.AddEntry(Pdf_Constants.PROCSET, procSet);

			procSet.Add(new Name(Pdf_Constants.PDF));
			procSet.Add(new Name(Pdf_Constants.TEXT));
			procSet.Add(new Name(Pdf_Constants.IMAGE_B));
			procSet.Add(new Name(Pdf_Constants.IMAGE_C));
			procSet.Add(new Name(Pdf_Constants.IMAGE_I));

		}

		/// <summary>
		/// Wraps an existing page dictionary by sharing its entries map. The geometry fields stay
		/// at their defaults and main stays null, so this page's Write skips the colorspace step.
		/// </summary>
		public PdfPageObject(DictObject dict) : base(dict.xref)
		{
			columnWidth = -1;
			this.entries = dict.entries;
		}

		public PdfPageObject(Objects xref) : base(xref)
		{
			columnWidth = -1;
		}

		public virtual void AddContent(NewStreamObject obj)
		{
			((Array) Get(Pdf_Constants.CONTENTS)).Add(new Ref(obj.id, xref));
			stream = obj;
		}

		/// <summary>
		/// Starts page markup mode: allows to draw background/border
		/// in out-of-media area (otherwise not visible).
		/// </summary>
		public virtual void StartPageMarkupMode(bool bgmode, bool rotated)
		{
			// The flag must be set before SetClipPath and ModifyCTM, because both drop the header,
			// footer and column offsets while it is on.
			pageMarkupMode = true;
			PushPaintContext();
			if (!bgmode)
			{
				SetClipPath();
			}
			else
			{
				Print(Pdf_Constants.XYW);
			}
			// When the document is in watermark output mode, the rotation is suppressed no matter
			// what the caller passed.
			ModifyCTM(bgmode, main.watermarkOutputMode ? false : rotated);
		}
		/// <summary>
		/// Ends page markup mode.
		/// </summary>
		public virtual void PopPaintContext()
		{
			// Clears the markup flag so that later clip paths and coordinate translations take the
			// header, footer and column into account again.
			pageMarkupMode = false;
			Print(Pdf_Constants.XYw);
		}

		public virtual void PushPaintContext()
		{
			Print(Pdf_Constants.XYx);
		}
		public virtual void SetClipPath()
		{
			// In markup mode the clip covers the whole margin box. Otherwise the header, and the
			// footer plus footnotes, are cut off.
			float header = pageMarkupMode ? 0 : headerHeight;
			float footer = pageMarkupMode ? 0 : footerHeight + footnotesHeight;

			// draw inside margins
			bool hasColumn = !pageMarkupMode && columnWidth >= 0;
			// Example: width 595, height 842, all margins 36, header 20, footer 10, no footnotes,
			// no column gives the operands 36 46 523 740, followed by XYRE.
			StringBuilder sb = new StringBuilder();
			sb.Append(hasColumn ? margins.left + columnOffset : margins.left).Append(Pdf_Constants.SPACE);
			sb.Append(margins.bottom + footer).Append(Pdf_Constants.SPACE);
			// With a column, the clip is offset by columnOffset and as wide as columnWidth,
			// instead of spanning the full width between the margins.
			sb.Append(hasColumn ? columnWidth : width - margins.left - margins.right).Append(Pdf_Constants.SPACE);
			sb.Append(height - margins.top - margins.bottom - footer - header).Append(Pdf_Constants.XYRE);
			Print(sb.ToString());
		}

		public virtual void SetScale(float scale)
		{
			this.scale = scale;
		}
		public virtual void SetColumn(float offset, float width, float footnotesHeight)
		{
			columnOffset = offset;
			columnWidth = width;
			// The footnote height is scaled by whatever scale is current at this call, so calling
			// SetScale beforehand changes the result.
			this.footnotesHeight = footnotesHeight * scale;
		}
		/// <summary>
		/// Modifies the current transformation matrix (CTM).
		/// </summary>
		public virtual void ModifyCTM(bool fullframe)
		{
			ModifyCTM(fullframe, false);
		}

		/// <summary>
		/// Modify the CTM for rotated output.
		/// </summary>
		public virtual void ModifyCTM(bool fullframe, bool rotated)
		{
			StringBuilder sb = new StringBuilder();
			// For rotated output, a first matrix with translation (width - height, height) is
			// emitted ahead of the scaling matrix.
			if (rotated)
			{
				// W-H H
				sb.Append(Pdf_Constants.XYp).Append(width - height).Append(Pdf_Constants.SPACE).Append(height).Append(Pdf_Constants.XYCM);
			}
			// x y
			float pageXIndent = fullframe || margins == null ? 0 : margins.left + (pageMarkupMode ? 0 : columnOffset);
			float pageYIndent = fullframe || margins == null ? 0 : margins.top;
			// scale -scale
			sb.Append(RallaLix.Engine.Util.Util.FormatDouble(scale)).Append(Pdf_Constants.ZERO_ZERO).Append(RallaLix.Engine.Util.Util.FormatDouble(-scale)).Append(Pdf_Constants.SPACE);
			// x y
			sb.Append(pageXIndent).Append(Pdf_Constants.SPACE).Append(height - pageYIndent - (pageMarkupMode ? 0 : headerHeight));
			sb.Append(Pdf_Constants.XYCM);
			sb.Append(Pdf_Constants.XYq);
			Print(sb.ToString());
		}

		/// <summary>
		/// Modifies the current transformation matrix (CTM).
		/// </summary>
		public virtual void ApplyMatrix(double[] matrix)
		{
			StringBuilder sb = new StringBuilder();
			// Expects at least six entries and emits them in order as the operands of one XYCM;
			// any extra entries are ignored.
			sb.Append(RallaLix.Engine.Util.Util.FormatDouble(matrix[0])).Append(Pdf_Constants.SPACE).Append(RallaLix.Engine.Util.Util.FormatDouble(matrix[1])).Append(Pdf_Constants.SPACE).Append(RallaLix.Engine.Util.Util.FormatDouble(matrix[2])).Append(Pdf_Constants.SPACE).Append(RallaLix.Engine.Util.Util.FormatDouble(matrix[3])).Append(Pdf_Constants.SPACE).Append(RallaLix.Engine.Util.Util.FormatDouble(matrix[4])).Append(Pdf_Constants.SPACE).Append(RallaLix.Engine.Util.Util.FormatDouble(matrix[5])).Append(Pdf_Constants.XYCM);
			Print(sb.ToString());
		}

		/// <summary>
		/// Get the current transformation matrix (CTM).
		/// </summary>
		public Array GetMatrix()
		{
			// Returns [scale 0 0 -scale x y] built from the same margins as TranslateToPhysicalX
			// and TranslateToPhysicalY. The y term here always subtracts headerHeight, even in
			// markup mode.
			Array matrix = new Array(xref);
			matrix.Add(new Real(scale));
			matrix.Add(new Int(0));
			matrix.Add(new Int(0));
			matrix.Add(new Real(-scale));
			matrix.Add(new Real(margins.left + (pageMarkupMode ? 0 : columnOffset)));
			matrix.Add(new Real(height - margins.top - headerHeight));
			return matrix;
		}
		public virtual double TranslateToPhysicalY(double y)
		{
			// Example: height 842, top margin 36, header 20 (already scaled), scale 0.75, y = 100
			// gives 842 - 36 - 20 - 75 = 711.
			return height - margins.top - (pageMarkupMode ? 0 : headerHeight) - y * scale;
		}
		public virtual double TranslateToPhysicalX(double x)
		{
			// Example: left margin 36, column offset 0, scale 0.75, x = 100 gives 36 + 75 = 111.
			return margins.left + (pageMarkupMode ? 0 : columnOffset) + x * scale;
		}
		/// <returns> Page content stream without compression.
		/// </returns>
		public virtual string GetContent()
		{
			StringBuilder sb = new StringBuilder();
			PdfObject obj = Get(Pdf_Constants.CONTENTS);
			try
			{
				// Contents may be a single reference or an array of references. Both branches
				// append the same byte sources, decoded as Latin-1.
				if (obj is Ref)
				{
					Obj o = xref.FetchIfRef(obj);
					// A NewStreamObject that has both readyBytes and bytes contributes both of
					// them, with readyBytes first.
					if (o.GetType() == 14 && ((NewStreamObject) o).readyBytes != null)
					{
						sb.Append(JString.NewString(((NewStreamObject) o).readyBytes, Pdf_Constants.LATIN_1));
					}
					if (o.GetType() == 11 && ((StreamObject) o).stream != null)
					{
						sb.Append(JString.NewString(((StreamObject) o).stream.GetBytes(), Pdf_Constants.LATIN_1));
					}
					if (o.GetType() == 14 && ((NewStreamObject) o).bytes != null)
					{
						sb.Append(JString.NewString(((NewStreamObject) o).bytes, Pdf_Constants.LATIN_1));
					}
				}
				else
				{ // it was an array
					Array array = (Array) obj;
					if (array == null)
					{
						// A page with no Contents entry yields an empty string.
						return Pdf_Constants.EMPTY;
					}
					for (int i = 0; i < array.Size(); i++)
					{
						Obj o = xref.FetchIfRef(array.Get(i));

						if (o.GetType() == 14 && ((NewStreamObject) o).readyBytes != null)
						{
							sb.Append(JString.NewString(((NewStreamObject) o).readyBytes, Pdf_Constants.LATIN_1));
						}
						if (o.GetType() == 11 && ((StreamObject) o).stream != null)
						{
							sb.Append(JString.NewString(((StreamObject) o).stream.GetBytes(), Pdf_Constants.LATIN_1));
						}
						if (o.GetType() == 14 && ((NewStreamObject) o).bytes != null)
						{
							sb.Append(JString.NewString(((NewStreamObject) o).bytes, Pdf_Constants.LATIN_1));
						}
					}
				}
			}
			catch (UnsupportedEncodingException)
			{
			}
			return sb.ToString();
		}

		public virtual void AddImage(ImageObject obj, Id objId, string imageId)
		{
			// The returned dictionary is used without a null check, so the Resources entry must be
			// absent, a direct dictionary, or a reference that resolves.
			DictObject resourcesDict = GetResourcesDict();
			// resources must exist

			DictObject images = (DictObject) resourcesDict.Get(Pdf_Constants.XOBJECT);
			if (images == null)
			{
				images = new DictObject(xref);
				resourcesDict.Set(Pdf_Constants.XOBJECT, images);
			}
			// Maps the caller's imageId to a reference to objId; the obj argument itself is not
			// used.
			images.Set(imageId, new Ref(objId, xref));
		}

		public virtual void AddWatermark(WatermarkObject watermark)
		{
			Array ann = GetAnnotationsArray();
			// must exist

			ann.Add(new Ref(watermark.id, xref));

			Array watermarkAnns = watermark.GetAnnotationsArray();
			if (watermarkAnns != null)
			{
				ann.AddAll(watermarkAnns);
			}

			// Makes Write attach a transparency Group dictionary to this page.
			transparencyGroup = true;
		}

		public virtual void AddAnnotation(BBox position, string description)
		{
			Array ann = GetAnnotationsArray();
			// must exist

			DictObject object_ = new DictObject(xref);
			object_.Set(Pdf_Constants.SUBTYPE, new Name(Pdf_Constants.LINK));
			// A null or empty description leaves out the Contents entry.
			if (!string.ReferenceEquals(description, null) && JString.Length(description) != 0)
			{
				object_.Set(Pdf_Constants.CONTENTS, new Str(description));
			}
			Array rect = new Array(xref);
			// Because y is flipped, the second corner's physical y comes out lower than the first.
			// Example: y = 100 with height 40 at scale 0.75 gives 711 and then 681.
			rect.Add(new Real((float) TranslateToPhysicalX(position.x)));
			rect.Add(new Real((float) TranslateToPhysicalY(position.y)));
			rect.Add(new Real((float) TranslateToPhysicalX(position.x + position.width)));
			rect.Add(new Real((float) TranslateToPhysicalY(position.y + position.height)));
			object_.Set(Pdf_Constants.RECT, rect);
			object_.Set(Pdf_Constants.F, new Int(288));

			// The link dictionary is stored inline in the Annots array and is not added to xref,
			// unlike the attachment annotation.
			ann.Add(object_);
		}

		public virtual DictObject AddAttachment(string name, string desc, BBox position, sbyte[] bytes)
		{
			if (bytes == null)
			{
				// A null payload is only logged. The method then returns null and changes nothing
				// on the page.
				main.Log(8, main.fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.NORMAL, "Attachment file had null content: " + name + " with description: " + desc);
				return null;
			}
			Array ann = GetAnnotationsArray();
			// must exist!

			// create stream
			NewStreamObject str = new NewStreamObject(xref);
			// Each new object is added to xref before it is filled, so the Ref objects built later
			// can use its id.
			xref.Add(str);
			str.Set(Pdf_Constants.TYPE, new Name(Pdf_Constants.EMBEDDED_FILE));
			str.Set(Pdf_Constants.SUBTYPE, new Name(Mime.GetMimeFromPath(name)));
			str.Set(Pdf_Constants.PARAMS_SZ, new Int(bytes.Length));
			// PARAMS_SZ records the raw length of the payload that is printed into the stream.
			str.Print(bytes);

			// create Filespec
			DictObject fileSpec = new DictObject(xref);
			xref.Add(fileSpec);
			fileSpec.Set(Pdf_Constants.TYPE, new Name(Pdf_Constants.FILESPEC));
			fileSpec.Set(Pdf_Constants.EFF, new Name(Pdf_Constants.EMBEDDED));
			fileSpec.Set(Pdf_Constants.UF, new Str(name));
			fileSpec.Set(Pdf_Constants.F, new Str(name));
			DictObject ef = new DictObject(xref);
			ef.Set(Pdf_Constants.F, new Ref(str.id, xref));
			ef.Set(Pdf_Constants.UF, new Ref(str.id, xref));
			fileSpec.Set(Pdf_Constants.EF, ef);

			// resources
			Array bbox = new Array(xref);
			bbox.Add(new Int(0));
			bbox.Add(new Int(0));
			// Without a position, the appearance form gets a zero-size BBox.
			bbox.Add(new Real(position == null ? 0 : (float) position.width));
			bbox.Add(new Real(position == null ? 0 : (float) position.height));
			NewStreamObject resources = new NewStreamObject(xref);
			xref.Add(resources);
			resources.Set(Pdf_Constants.TYPE, new Name(Pdf_Constants.XOBJECT));
			resources.Set(Pdf_Constants.SUBTYPE, new Name(Pdf_Constants.FORM));
			resources.Set(Pdf_Constants.BBOX, bbox);
			Array procSet = new Array(xref);
			procSet.Add(new Name(Pdf_Constants.PDF));
			DictObject resourcesDict = new DictObject(xref);
			resourcesDict.Set(Pdf_Constants.PROCSET, procSet);
			resources.Set(Pdf_Constants.RESOURCES, resourcesDict);
			resources.Print(Pdf_Constants.XYn);

			// create annotation
			DictObject object_ = new DictObject(xref);
			xref.Add(object_);
			object_.Set(Pdf_Constants.SUBTYPE, new Name(Pdf_Constants.FILEATTACH));
			if (!string.ReferenceEquals(desc, null) && JString.Length(desc) != 0)
			{
				object_.Set(Pdf_Constants.CONTENTS, new Str(desc));
				object_.Set(Pdf_Constants.NAME, new Name(Pdf_Constants.GRAPH));
			}
			// The F entry is set only for PDF/A output.
			if (main.pdfFormat.IsPdfa())
			{
				object_.Set(Pdf_Constants.F, new Int(4));
			}
			// The Rect and the appearance stream are attached only when a position is given.
			// Without one, the annotation has no Rect.
			if (position != null)
			{
				Array rect = new Array(xref);
				rect.Add(new Real((float) TranslateToPhysicalX(position.x)));
				rect.Add(new Real((float) TranslateToPhysicalY(position.y)));
				rect.Add(new Real((float) TranslateToPhysicalX(position.x + position.width)));
				rect.Add(new Real((float) TranslateToPhysicalY(position.y + position.height)));
				object_.Set(Pdf_Constants.RECT, rect);
				DictObject ap = new DictObject(xref);
				ap.Set(Pdf_Constants.N, new Ref(resources.id, xref));
				object_.Set(Pdf_Constants.AP, ap);
			}
			object_.Set(Pdf_Constants.FS, new Ref(fileSpec.id, xref));
			ann.Add(new Ref(object_.id, xref));
			// Returns the Filespec so the caller can register it elsewhere. The page keeps only
			// the annotation reference.
			return fileSpec;
		}

		public virtual void AddGradientObject(string gradId, Gradient gradient, double x, double y, double width, double height)
		{
			// resources must exist
			DictObject resourcesDict = GetResourcesDict();
			DictObject gradients = (DictObject) resourcesDict.Get(Pdf_Constants.PATTERN);
			if (gradients == null)
			{
				gradients = new DictObject(xref);
				resourcesDict.Set(Pdf_Constants.PATTERN, gradients);
			}
			// Only color1, color2, point1 and point2 are read from the gradient. The x, y, width
			// and height arguments are not used.
			Color c1 = gradient.color1;
			Color c2 = gradient.color2;
			Point p1 = gradient.point1;
			Point p2 = gradient.point2;
			DictObject func1;
			Array domain1 = new Array(xref);
			domain1.Add(new Int(0));
			domain1.Add(new Int(1));
			func1 = new DictObject(xref);
			func1.Set(Pdf_Constants.DOMAIN, domain1);
			Array c01 = new Array(xref);
			// Channels go from 0–255 to 0–1; for example, 255 becomes 1.0 and 128 becomes about
			// 0.502.
			c01.Add(new Real(c1.r / 255f));
			c01.Add(new Real(c1.g / 255f));
			c01.Add(new Real(c1.b / 255f));
			func1.Set(Pdf_Constants.RANGE, c01);
			Array c11 = new Array(xref);
			c11.Add(new Real(c2.r / 255f));
			c11.Add(new Real(c2.g / 255f));
			c11.Add(new Real(c2.b / 255f));
			func1.Set(Pdf_Constants.C1, c11);
			func1.Set(Pdf_Constants.FUNCTION_TYPE, new Int(2));
			func1.Set(Pdf_Constants.N, new Real(2.8f));

			DictObject func2;
			Array domain2 = new Array(xref);
			domain2.Add(new Int(0));
			domain2.Add(new Int(1));
			func2 = new DictObject(xref);
			func2.Set(Pdf_Constants.DOMAIN, domain2);
			Array c02 = new Array(xref);
			c02.Add(new Real(0.929f));
			c02.Add(new Real(0.357f));
			c02.Add(new Real(1f));
			func2.Set(Pdf_Constants.RANGE, c02);
			Array c12 = new Array(xref);
			c12.Add(new Real(0.941f));
			c12.Add(new Real(0.4f));
			c12.Add(new Real(1f));
			func2.Set(Pdf_Constants.C1, c12);
			func2.Set(Pdf_Constants.FUNCTION_TYPE, new Int(2));
			func2.Set(Pdf_Constants.N, new Real(1.374f));

			// func1 and func2 are joined by a FunctionType 3 dictionary, with Bounds [1] and
			// Encode [1 0 0 1] over the domain 0 to 1.
			DictObject funcs;
			Array domain = new Array(xref);
			domain.Add(new Int(0));
			domain.Add(new Int(1));
			funcs = new DictObject(xref);
			funcs.Set(Pdf_Constants.DOMAIN, domain);
			Array function = new Array(xref);
			function.Add(func1);
			function.Add(func2);
			funcs.Set(Pdf_Constants.FUNCTIONS, function);
			Array bounds = new Array(xref);
			bounds.Add(new Real(1f));
			funcs.Set(Pdf_Constants.BOUNDS, bounds);
			Array encode = new Array(xref);
			encode.Add(new Int(1));
			encode.Add(new Int(0));
			encode.Add(new Int(0));
			encode.Add(new Int(1));
			funcs.Set(Pdf_Constants.ENCODE, encode);
			funcs.Set(Pdf_Constants.FUNCTION_TYPE, new Int(3));

			DictObject shading;
			shading = new DictObject(xref);
			shading.Set(Pdf_Constants.SHTYPE, new Int(3));
			shading.Set(Pdf_Constants.COLORSPACE, new Name(Pdf_Constants.D_RGB));
			shading.Set(Pdf_Constants.FUNCS, funcs);
			// Coords lists p1, the distance from p1 to p2, p1 again, and 0. Both entries are
			// centered on p1.
			Array coords = new Array(xref);
			coords.Add(new Real((float) p1.x));
			coords.Add(new Real((float) p1.y));
			coords.Add(new Real((float) p2.Distance(p1)));
			coords.Add(new Real((float) p1.x));
			coords.Add(new Real((float) p1.y));
			coords.Add(new Real(0));
			shading.Set(Pdf_Constants.COORDS, coords);

			Array extend = new Array(xref);
			extend.Add(new Bool(true));
			extend.Add(new Bool(true));
			shading.Set(Pdf_Constants.EXTEND, extend);

			DictObject pattern = new DictObject(xref);
			pattern.Set(Pdf_Constants.TYPE, new Name(Pdf_Constants.PATTERN));
			pattern.Set(Pdf_Constants.PTYPE, new Int(2));
			pattern.Set(Pdf_Constants.SHADING, shading);

			// The pattern matrix comes from GetMatrix, so the shading uses the same scaled,
			// flipped space as the page content.
			Array matrix1 = GetMatrix();
			pattern.Set(Pdf_Constants.MATRIX, matrix1);
			// The pattern is added to xref as its own object, and the Pattern resource under
			// gradId refers to it by reference.
			xref.Add(pattern);
			gradients.Set(gradId, new Ref(pattern.id, xref));
		}

		public virtual string AddPatternObject(string patId, PdfImageObject pio, double x, double y, double shiftX, double shiftY)
		{
			NewStreamObject newStreamObject = new NewStreamObject(xref);
			xref.Add(newStreamObject);
			int w = 0;
			int h = 0;
			// If there is no image, or its size cannot be read, w and h stay 0, which gives a zero
			// BBox and zero steps.
			if (pio != null)
			{
				try
				{
					w = pio.img.GetWidth();
					h = pio.img.GetHeight();
				}
				catch (ImageFileFormatException)
				{

				}
			}
			StringBuilder sb = new StringBuilder();
			// The tile content scales the image by its pixel size times scale and then paints it
			// through its alias. With no image, the alias part is empty.
			sb.Append(Pdf_Constants.XYx).Append(RallaLix.Engine.Util.Util.FormatDouble(w * scale)).Append(Pdf_Constants.ZERO_ZERO).Append(RallaLix.Engine.Util.Util.FormatDouble(h * scale)).Append(Pdf_Constants.SPACE).Append(0).Append(Pdf_Constants.SPACE).Append(0).Append(Pdf_Constants.XYCM).Append(Pdf_Constants.XYISlash).Append(pio == null ? Pdf_Constants.EMPTY : pio.alias).Append(Pdf_Constants.XYDo);
			newStreamObject.Print(sb.ToString());
			newStreamObject.Set(Pdf_Constants.PTYPE, new Int(1));
			newStreamObject.Set(Pdf_Constants.PTYPE_PATTERN, new Int(1));
			newStreamObject.Set(Pdf_Constants.PAINT_TYPE, new Int(1));
			Array matrix = new Array(xref);
			matrix.Add(new Real(1));
			matrix.Add(new Int(0));
			matrix.Add(new Int(0));
			matrix.Add(new Real(1));
			// The pattern is anchored at the translated physical position of (x + shiftX, y +
			// shiftY), with no extra scaling in the matrix.
			matrix.Add(new Real((float) TranslateToPhysicalX(x + shiftX)));
			matrix.Add(new Real((float) TranslateToPhysicalY(y + shiftY)));
			newStreamObject.Set(Pdf_Constants.MATRIX, matrix);
			if (pio != null)
			{
				DictObject resources = new DictObject(xref);
				newStreamObject.Set(Pdf_Constants.RESOURCES, resources);
				DictObject xObject = new DictObject(xref);
				resources.Set(Pdf_Constants.XOBJECT, xObject);
				xObject.Set(pio.alias, new Ref(pio.id, xref));
				if (pio.maskObject != null)
				{
					// A mask image is listed next to the main image so that the tile's resources
					// can resolve both names.
					xObject.Set(pio.maskObject.alias, new Ref(pio.maskObject.id, xref));
				}
				if (main != null && main.pdfFormat.RequiresColorspace())
				{
					DictObject colorspaceStruct = main.CreateColorspaceStruct(xref);
					resources.AddEntry(Pdf_Constants.COLORSPACE, colorspaceStruct);
				}
			}
			Array bbox = new Array(xref);
			bbox.Add(new Int(0));
			bbox.Add(new Int(0));
			bbox.Add(new Int(w));
			bbox.Add(new Int(h));
			newStreamObject.Set(Pdf_Constants.BBOX, bbox);
			// Example: a 100x50 image at scale 0.75 gives XStep 75 and YStep 37.5, against a BBox
			// of 0 0 100 50.
			newStreamObject.Set(Pdf_Constants.XSTEP, new Real(w * scale));
			newStreamObject.Set(Pdf_Constants.YSTEP, new Real(h * scale));
			DictObject resourcesDict = GetResourcesDict();
			// resources must exist
			DictObject patterns = (DictObject) resourcesDict.Get(Pdf_Constants.PATTERN);
			if (patterns == null)
			{
				patterns = new DictObject(xref);
				resourcesDict.Set(Pdf_Constants.PATTERN, patterns);
			}
			patterns.Set(patId, new Ref(newStreamObject.id, xref));
			// Returns the same patId it was given, after registering the pattern under that name
			// on this page.
			return patId;
		}
		public virtual void AddFont(PdfFontObject font)
		{
			DictObject resourcesDict = GetResourcesDict();
			// resources must exist
			DictObject fontDict = (DictObject) resourcesDict.Get(Pdf_Constants.FONT);
			if (fontDict == null)
			{
				fontDict = new DictObject(xref);
				resourcesDict.Set(Pdf_Constants.FONT, fontDict);
			}
			// A font is registered only if its alias is not yet present, so the first font
			// registered under an alias is the one kept.
			if ((Ref) fontDict.Get(font.GetAlias()) == null)
			{
				fontDict.Set(font.GetAlias(), new Ref(font.id, xref));
			}
		}

		public virtual DictObject GetResourcesDict()
		{
			DictObject resourcesDict = null;
			PdfObject o1 = Get(Pdf_Constants.RESOURCES);
			// A missing Resources entry is created as a direct dictionary. A page built from an
			// existing dictionary can therefore gain one on its first use.
			if (o1 == null)
			{
				resourcesDict = new DictObject(xref);
				Set(Pdf_Constants.RESOURCES, resourcesDict);
			}
			else if (o1.GetType() == 2)
			{
				try
				{
					resourcesDict = (DictObject) xref.FetchIfRef(o1);
				}
				catch (InvalidPdfFileFormatException e)
				{
					// If a reference cannot be resolved, the stack trace is printed and null is
					// returned. Callers that assume resources exist would then fail.
					JThrowable.PrintStackTrace(e);
				}
				catch (System.IO.IOException e)
				{
					JThrowable.PrintStackTrace(e);
				}
			}
			else if (o1.GetType() == 10)
			{
				resourcesDict = (DictObject) o1;
			}
			// Any entry type other than codes 2 and 10 also makes this return null.
			return resourcesDict;
		}

		public virtual Array GetAnnotationsArray()
		{
			Array ann = null;
			PdfObject o2 = Get(Pdf_Constants.ANNOTATIONS);
			if (o2 == null)
			{
				ann = new Array(xref);
				Set(Pdf_Constants.ANNOTATIONS, ann);
			}
			else if (o2.GetType() == 2)
			{
				try
				{
					// Unlike GetResourcesDict, this catches only InvalidPdfFileFormatException.
					ann = (Array) xref.FetchIfRef(o2);
				}
				catch (InvalidPdfFileFormatException e)
				{
					JThrowable.PrintStackTrace(e);
				}
			}
			else if (o2.GetType() == 9)
			{
				ann = (Array) o2;
			}
			return ann;
		}

		public virtual DictObject GetXObjectsArray()
		{
			// Works like GetResourcesDict, one level down: a missing XObject dictionary is
			// created, a reference is fetched, and a direct dictionary is returned as is.
			DictObject resourcesDict = GetResourcesDict();
			DictObject XObjectsDict = null;
			PdfObject obj = resourcesDict.Get(Pdf_Constants.XOBJECT);
			if (obj == null)
			{
				XObjectsDict = new DictObject(xref);
				resourcesDict.Set(Pdf_Constants.XOBJECT, XObjectsDict);
			}
			else if (obj.GetType() == 2)
			{
				try
				{
					XObjectsDict = (DictObject) xref.FetchIfRef(obj);
				}
				catch (InvalidPdfFileFormatException e)
				{
					JThrowable.PrintStackTrace(e);
				}
			}
			else if (obj.GetType() == 10)
			{
				XObjectsDict = (DictObject) obj;
			}
			return XObjectsDict;
		}

		/// <summary>
		/// Collects the values of the XObject, Pattern and Font dictionaries into one list, so the
		/// result holds fonts and patterns as well as images.
		/// </summary>
		public virtual Collection<Obj> GetImages()
		{
			ArrayList<Obj> list = new ArrayList<Obj>();
			try
			{
				DictObject resources = GetResourcesDict();
				if (resources != null)
				{
					// A missing sub-entry is expected to come back as null from FetchIfRef and is
					// skipped.
					DictObject xobjects = (DictObject) xref.FetchIfRef(resources.Get(Pdf_Constants.XOBJECT));
					if (xobjects != null)
					{
						list.AddAll(xobjects.Values());
					}
					DictObject gradients = (DictObject) xref.FetchIfRef(resources.Get(Pdf_Constants.PATTERN));
					if (gradients != null)
					{
						list.AddAll(gradients.Values());
					}
					DictObject fonts = (DictObject) xref.FetchIfRef(resources.Get(Pdf_Constants.FONT));
					if (fonts != null)
					{
						list.AddAll(fonts.Values());
					}
				}
			}
			catch (InvalidPdfFileFormatException e)
			{
				JThrowable.PrintStackTrace(e);
			}
			return list;
		}

		public virtual void UpdateImageRefs(HashSet<RallaLix.Engine.Pdf.Parser.Obj.Obj> mainRefs, HashMap<RallaLix.Engine.Pdf.Parser.Obj.Id, RallaLix.Engine.Pdf.Parser.Obj.Ref> map)
		{
			// Walks the same three resource dictionaries that GetImages reads.
			string[] keys = new string[] {Pdf_Constants.XOBJECT, Pdf_Constants.PATTERN, Pdf_Constants.FONT};
			DictObject resources = GetResourcesDict();
			if (resources != null)
			{
				for (int i = 0; i < keys.Length; i++)
				{
					PdfObject obj = resources.Get(keys[i]);
					DictObject ximages = (DictObject) xref.FetchIfRef(obj);
					if (ximages != null)
					{

						for (RallaLix.Java.Util.Iterator<string> it = ximages.entries.KeySet().Iterator(); it.HasNext();)
						{
							string key = it.Next();
							Obj val = ximages.Get(key);
							if (val is Ref)
							{
								Ref ref_ = (Ref) val;
								Ref refToImages = map.Get(ref_.refid);
								// Entries whose refid is already in map are skipped. Otherwise the
								// referenced dictionary is compared with each Ref in mainRefs.
								if (refToImages == null)
								{
									Dict dict = (Dict) xref.FetchIfRef(ref_);
									for (RallaLix.Java.Util.Iterator<RallaLix.Engine.Pdf.Parser.Obj.Obj> it2 = mainRefs.Iterator(); it2.HasNext();)
									{
										val = it2.Next();
										if (val is Ref)
										{
											refToImages = (Ref) val;
											// The first dictionary in mainRefs that is equal wins,
											// and its Ref is stored under this entry's refid. If
											// none match, no mapping is added.
											if (((Dict) refToImages.xref.FetchIfRef(refToImages)).Equals(dict))
											{
												map.Put(ref_.refid, refToImages);
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public virtual void WriteCode(string commands)
		{
			// Null or empty input is ignored and does not mark the page dirty.
			if (string.ReferenceEquals(commands, null) || JString.Length(commands) == 0)
			{
				return;
			}

			this.dirty = true;

			sbyte[] ba = JString.GetBytes(commands, StandardCharsets.ISO_8859_1);
			// The first write takes over the encoded array. Later writes copy the old and new
			// bytes into a fresh array; for example, 10 existing bytes plus 5 new ones give 15.
			if (stream.bytes == null || stream.bytes.Length == 0)
			{
				stream.bytes = ba;
				return;
			}

			sbyte[] total = new sbyte[stream.bytes.Length + ba.Length];
			JSystem.Arraycopy(stream.bytes, 0, total, 0, stream.bytes.Length);
			JSystem.Arraycopy(ba, 0, total, stream.bytes.Length, ba.Length);
			stream.bytes = total;
		}

		public virtual void Print(string string_)
		{
			stream.Print(string_);
		}

		/// <summary>
		/// Writes the 'prefix' bytes of this page (must be called before it is saved). Along with the prefix, it writes
		/// the scaling matrix and makes page margins into the clipping path.
		/// </summary>
		public virtual void WriteStreamPrefix()
		{
			// Runs only after WriteCode has written something, and at most once per stream, as
			// tracked by prefixWritten.
			if (!dirty)
			{
				return;
			}
			try
			{
				NewStreamObject stream = this.stream;
				if (stream.prefixWritten)
				{
					return;
				}
				StringBuilder sb = new StringBuilder();
				// set clip path equal to margins
				sb.Append(margins.left).Append(Pdf_Constants.SPACE);
				sb.Append(margins.bottom + footerHeight).Append(Pdf_Constants.SPACE);
				sb.Append(width - margins.left - margins.right).Append(Pdf_Constants.SPACE);
				sb.Append(height - margins.top - margins.bottom - footerHeight - headerHeight).Append(Pdf_Constants.XYRE);

				sb.Append(Pdf_Constants.XYWnq);

				// put the recalculation matrix
				sb.Append(scale).Append(Pdf_Constants.ZERO_ZERO).Append(-scale).Append(Pdf_Constants.SPACE).Append(margins.left).Append(Pdf_Constants.SPACE).Append(height - margins.top - headerHeight).Append(Pdf_Constants.XYCM);
				sbyte[] bytes = JString.GetBytes(sb.ToString(), StandardCharsets.ISO_8859_1);
				// The prefix goes in front of the existing content, so the commands already
				// written are drawn after the clip and the matrix.
				sbyte[] newser = new sbyte[bytes.Length + stream.bytes.Length];
				JSystem.Arraycopy(bytes, 0, newser, 0, bytes.Length);
				JSystem.Arraycopy(stream.bytes, 0, newser, bytes.Length, stream.bytes.Length);
				stream.bytes = newser;
				stream.prefixWritten = true;
			}
			catch (System.Exception exc)
			{
				// Any failure here is printed and swallowed, so the page is still written without
				// the prefix.
				JThrowable.PrintStackTrace(exc);
			}
		}

		public virtual void ReserveHeaderSpace(float space)
		{
			// Replaces the header height directly, with no scaling, and affects every clip and
			// translation computed afterwards.
			headerHeight = space;
		}

		public virtual void ReserveFooterSpace(float space)
		{
			footerHeight = space;
		}

		public override void Write(CountingStream out_, PdfDoc doc, HashMap<int?, long?> objects, int num, int gen)
		{
			// add default group dictionary so that Acrobat won't fail
			if (main == null && doc != null && (doc.pdfFormat == null || doc.pdfFormat.AllowsTransparency()) || transparencyGroup)
			{
				DictObject group = new DictObject(xref);
				group.AddEntry(Pdf_Constants.TYPE, new Name(Pdf_Constants.GROUP));
				group.AddEntry(Pdf_Constants.STYPE, new Name(Pdf_Constants.TRANSPARENCY));
				group.AddEntry(Pdf_Constants.CS, new Name(Pdf_Constants.D_RGB));
				AddEntry(Pdf_Constants.GROUP, group);
			}
			// When the format forbids transparency, a colorspace structure from main is added to
			// this page's resources.
			if (main != null && main.pdfFormat != null && !main.pdfFormat.AllowsTransparency())
			{
				DictObject colorspaceStruct = main.CreateColorspaceStruct(xref);
				GetResourcesDict().AddEntry(Pdf_Constants.COLORSPACE, colorspaceStruct);
			}
			// The prefix must be written before base.Write, so that the serialized stream contains
			// it.
			WriteStreamPrefix();
			base.Write(out_, doc, objects, num, gen);
		}
	}
}

/*
 * Renders an attachment element as an inline box, or as invisible embedded data. The constructor
 * reads the subtype attribute and picks one of three setups: a default box size and icon, a
 * zero-size layer with its own width and height, or a zero-size XMP or XFDF data item with an
 * embedded file name. Layout resolves width and height from the style lengths against the
 * container. It returns a wider RStatus when the box does not fit and the context may stretch.
 * Render then either validates and embeds the data text, or draws the icon on the row and embeds
 * the cached item in a box. Render needs AssignToRow and SetX to have run first, because it reads
 * row.baseline and x.
 */
using System;
using System.IO;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Xml.Parsers;
using Constants = RallaLix.Constants;

namespace RallaLix.Engine.Html.Doc.Render;

using static RallaLix.Engine.Html.Doc.Util.PdOperators;

public sealed class AttachmentRenderer : BoxRenderer, InlineItem
{
	private const string ResourcePrefix = "java:resources/";

	/// <summary>
	/// Horizontal position inside the row, set by SetX; Render adds it to the row offset, and Dump
	/// adds it to offset.X().
	/// </summary>
	private float x;

	/// <summary>
	/// Stays null when the subtype has no icon or when loading the image throws
	/// ImageFileFormatException.
	/// </summary>
	private CachedImage icon;

	/// <summary>
	/// -1 means no explicit layer size; the layer subtype sets it from the w attribute when that is
	/// zero or more, and Layout then skips width resolution.
	/// </summary>
	private float layerWidth;

	private float layerHeight;

	/// <summary>
	/// Set for subtypes starting with the XMP tag; Layout then reserves no space, and Render embeds
	/// the source text instead of drawing.
	/// </summary>
	private bool isXmpData;

	private bool isXfdfData;

	/// <summary>
	/// File name passed to EmbedAttachment for XMP and XFDF data; the constructor picks it from the
	/// subtype's suffix.
	/// </summary>
	private string embeddedFileName;

	/// <summary>
	/// Overrides the default size only with positive w and h attributes, since -1 marks a missing
	/// attribute; for example w="0" keeps the default width.
	/// </summary>
	private void ApplySizeAttributes(Element source)
	{
		int w = source.Style().GetIntAttributeValue(AttachmentTags.attrW, -1);
		int h = source.Style().GetIntAttributeValue(AttachmentTags.attrH, -1);
		if (w > 0)
		{
			SetWidth(w);
		}
		if (h > 0)
		{
			SetHeight(h);
		}
	}

	public AttachmentRenderer(Element element)
		: base(element)
	{
		embeddedFileName = PdOperators.PCode;
		string subtype = element.Style().GetAttributeValue(AttachmentTags.attrSubtype, null);
		layerWidth = (float)-1;
		layerHeight = (float)-1;
		string iconName = null;
		// A missing subtype gets the same 40 by 40 box and icon as the graph subtype and as any
		// unknown subtype.
		if (subtype == null || JString.EqualsIgnoreCase(subtype, AttachmentTags.subTypeGraph))
		{
			SetWidth(40);
			SetHeight(40);
			iconName = baa.bgq.PG();
		}
		else if (JString.EqualsIgnoreCase(subtype, AttachmentTags.subTypeAttachment))
		{
			SetWidth(40);
			SetHeight(40);
			iconName = baa.bgq.PB();
		}
		else if (JString.EqualsIgnoreCase(subtype, AttachmentTags.subTypeThumbnail))
		{
			SetWidth(20);
			SetHeight(44);
			iconName = baa.bgq.PH();
			ApplySizeAttributes(element);
		}
		else if (JString.EqualsIgnoreCase(subtype, AttachmentTags.subTypeLink))
		{
			SetWidth(30);
			SetHeight(40);
			iconName = baa.bgq.PC();
		}
		else if (JString.EqualsIgnoreCase(subtype, AttachmentTags.subTypeLayer))
		{
			// Unlike ApplySizeAttributes, zero is accepted here; the box itself is zero by zero,
			// so it takes no room in the line.
			int w = element.Style().GetIntAttributeValue(AttachmentTags.attrW, -1);
			if (w >= 0)
			{
				layerWidth = w;
			}
			int h = element.Style().GetIntAttributeValue(AttachmentTags.attrH, -1);
			if (h >= 0)
			{
				layerHeight = h;
			}
			SetWidth(0);
			SetHeight(0);
		}
		else if (JString.StartsWith(subtype, AttachmentTags.subTypeXmp))
		{
			// Only the suffix changes the embedded file name; an unknown suffix on a longer
			// subtype is logged and keeps the default name.
			if (JString.EndsWith(subtype, PdOperators.CXml))
			{
				embeddedFileName = PdOperators.PCode;
			}
			else if (JString.EndsWith(subtype, PdOperators.CFods))
			{
				embeddedFileName = baa.bgq.PD();
			}
			else if (JString.EndsWith(subtype, PdOperators.CXfd))
			{
				embeddedFileName = baa.bgq.PE();
			}
			else if (JString.EndsWith(subtype, AttachmentTags.suffixJson))
			{
				embeddedFileName = AttachmentTags.fileNameMachineJson;
			}
			else if (!JString.Equals(subtype, AttachmentTags.subTypeXmp))
			{
				element.GetDocument().GetFontCache().Log(16, GetContext().errorPolicy, Constants.ErrorPolicy.NORMAL, "(subtype=\"" + subtype);
			}
			SetWidth(0);
			SetHeight(0);
			iconName = null;
			isXmpData = true;
		}
		else if (JString.StartsWith(subtype, AttachmentTags.subTypeXfdf))
		{
			if (JString.EndsWith(subtype, PdOperators.CXml))
			{
				embeddedFileName = PdOperators.PCode;
			}
			else if (JString.EndsWith(subtype, AttachmentTags.suffixXfdf))
			{
				embeddedFileName = AttachmentTags.fileNameXfdfXfdf;
			}
			else if (JString.EndsWith(subtype, AttachmentTags.suffixJson))
			{
				embeddedFileName = AttachmentTags.fileNameMachineJson;
			}
			else if (!JString.Equals(subtype, AttachmentTags.subTypeXfdf))
			{
				element.GetDocument().GetFontCache().Log(16, GetContext().errorPolicy, Constants.ErrorPolicy.NORMAL, "(subtype=\"" + subtype);
			}
			SetWidth(0);
			SetHeight(0);
			iconName = null;
			isXfdfData = true;
		}
		else
		{
			SetWidth(40);
			SetHeight(40);
			iconName = baa.bgq.PG();
		}
		// A failed icon load is swallowed, so the box is still laid out and the attachment
		// embedded, just without an icon.
		if (iconName != null)
		{
			try
			{
				icon = element.GetDocument().GetDataCache().GetImage(iconName);
			}
			catch (ImageFileFormatException)
			{
			}
		}
	}

	public override float GetX()
	{
		return x;
	}

	public override int GetOuterMinWidth(float @base)
	{
		return GetMinWidth(@base) + HorizontalExtent();
	}

	public override int GetMinWidth(float @base)
	{
		// Uses the current content width truncated to int, whatever the base.
		return JavaCast.ToInt(contentWidth);
	}

	/// <summary>
	/// Parses the bytes with a DOM builder only to check that they are well-formed; the result is
	/// discarded. Each parser error is rethrown as an IOException that keeps the original as its
	/// cause.
	/// </summary>
	public void ValidateXML(sbyte[] xml)
	{
		try
		{
			DocumentBuilderFactory.NewInstance().NewDocumentBuilder().Parse(new RallaLix.Java.Io.ByteArrayInputStream(xml));
		}
		catch (ParserConfigurationException configurationError)
		{
			throw new IOException((isXfdfData ? baa.bgq.Ez() : baa.bgq.Zz()) + AttachmentTags.sampleModifiedXfdf, configurationError);
		}
		catch (Org.Xml.Sax.SAXException parseError)
		{
			throw new IOException((isXfdfData ? baa.bgq.Ez() : baa.bgq.Zz()) + AttachmentTags.sampleModifiedXfdf, parseError);
		}
		catch (IOException readError)
		{
			throw new IOException((isXfdfData ? baa.bgq.Ez() : baa.bgq.Zz()) + AttachmentTags.sampleModifiedXfdf, readError);
		}
	}

	public override RStatus Layout(Renderer.ReflowPhase? phase)
	{
		// Data subtypes have zero size and need no page-break check.
		if (isXmpData || isXfdfData)
		{
			return RStatus.OK;
		}
		Context context = GetContext();
		availableWidth = JavaCast.ToInt(context.GetContainerWidth());
		offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
		float maxWidth = (float)-1;
		if (layerWidth < (float)0)
		{
			// Starts from the current content width, then sets contentWidth to the room left after
			// the horizontal extent, e.g. container 200 with extent 10 gives 190.
			float width = contentWidth;
			int extent = HorizontalExtent();
			contentWidth = JMath.Max(0, availableWidth - extent);
			Length length = GetWidthObj();
			float minWidth;
			if (!length.IsAuto())
			{
				float specifiedWidth = length.ComputeValue((float)availableWidth, element);
				// A width wider than the room is kept only when the context cannot stretch;
				// otherwise the required outer width is returned, e.g. 250 plus extent 10 gives
				// RStatus(260).
				if (specifiedWidth > contentWidth)
				{
					if (context.cannotStretch)
					{
						width = specifiedWidth;
					}
					else
					{
						return new RStatus(specifiedWidth + extent);
					}
				}
				else if (specifiedWidth > (float)0)
				{
					// A zero or negative specified width keeps the starting width.
					width = specifiedWidth;
				}
				if (IsFloating())
				{
					maxWidth = specifiedWidth;
				}
			}
			// max-width clamps first and min-width is applied last, so min wins: width 120, max
			// 100, min 110 ends at 110.
			length = GetMaxWidthObj();
			if (!length.IsAuto())
			{
				maxWidth = length.ComputeValue((float)availableWidth, element);
				if (maxWidth > (float)0 && width > maxWidth)
				{
					width = maxWidth;
				}
			}
			minWidth = (float)-1;
			length = GetMinWidthObj();
			if (!length.IsAuto())
			{
				minWidth = length.ComputeValue((float)availableWidth, element);
				if (minWidth > (float)0)
				{
					if (minWidth > contentWidth)
					{
						if (context.cannotStretch)
						{
							width = minWidth;
						}
						else
						{
							return new RStatus(minWidth + extent);
						}
					}
					if (width < minWidth)
					{
						width = minWidth;
					}
				}
			}
			contentWidth = width;
			// The content width is truncated before the extent is added.
			outerWidth = JavaCast.ToInt(contentWidth) + extent;
		}
		if (layerHeight < (float)0)
		{
			float newHeight = GetHeight();
			float maxHeight = (float)-1;
			Length heightLength = GetHeightObj();
			float minHeight;
			if (!heightLength.IsAuto())
			{
				// Percentages for height are resolved against availableWidth, the same base as
				// width.
				float specifiedHeight = heightLength.ComputeValue((float)availableWidth, element);
				if (specifiedHeight > (float)0)
				{
					newHeight = specifiedHeight;
					if (IsFloating())
					{
						maxHeight = specifiedHeight;
					}
				}
			}
			heightLength = GetMaxHeightObj();
			if (!heightLength.IsAuto())
			{
				maxHeight = heightLength.ComputeValue((float)availableWidth, element);
				if (maxHeight > (float)0 && newHeight > maxHeight)
				{
					newHeight = maxHeight;
				}
			}
			minHeight = (float)-1;
			heightLength = GetMinHeightObj();
			if (!heightLength.IsAuto())
			{
				minHeight = heightLength.ComputeValue((float)availableWidth, element);
				if (minHeight > (float)0 && minHeight > newHeight)
				{
					newHeight = minHeight;
				}
			}
			// Same order as width: the specified height, then the max clamp, then the min floor.
			height = JavaCast.ToInt(newHeight);
		}
		// Also catches a layer box whose outerWidth was not recomputed here.
		if (outerWidth > availableWidth && !context.cannotStretch)
		{
			return new RStatus(outerWidth);
		}
		CheckForPageBreaks(context);
		return RStatus.OK;
	}

	public override RStatus Render()
	{
		TargetRenderContext context = (TargetRenderContext)GetContext();
		// The content attribute takes precedence over the element text.
		string source = element.Style().GetAttributeValue(PdOperators.AContent, null);
		if (source == null)
		{
			source = element.GetContent();
		}
		// Returns without output when there is no source, or when the source lacks the checked
		// prefix and the runtime property matches; only a missing source is logged.
		if (source == null || !JString.StartsWith(source, baa.bgq.NK()) && JString.EqualsIgnoreCase(baa.bgq.CF(), element.GetDocument().GetRuntimeProperty(baa.bgq.W())))
		{
			if (source == null)
			{
				element.GetDocument().GetFontCache().Log(16, context.errorPolicy, Constants.ErrorPolicy.NORMAL, "WR0013");
			}
			return RStatus.OK;
		}
		if (isXmpData || isXfdfData)
		{
			string dataName = element.Style().GetAttributeValue(PdOperators.AName, AttachmentTags.sampleXfdfXfdf);
			string dataMimeType = element.Style().GetAttributeValue(PdOperators.AMimetype, isXmpData ? AttachmentTags.machineReadableMimeTypeXfdf : AttachmentTags.mimeTypeXfdfXfdf);
			// The text is validated as UTF-8 XML before embedding, so malformed data throws
			// IOException and nothing is embedded.
			ValidateXML(JString.GetBytes(source, Charset.ForName(PdOperators.CUtf8)));
			context.EmbedAttachment(isXmpData ? AttachmentTags.subTypeXmp : AttachmentTags.subTypeXfdf, embeddedFileName, dataName, dataMimeType, source);
			return RStatus.OK;
		}
		context.EnterContainer(offset);
		// GetBaseline returns the outer height, so the box bottom sits on the row baseline:
		// baseline 30 and height 44 give y = -14.
		LayoutPoint rowOffset = new LayoutPoint(x, row.baseline - GetBaseline(context));
		context.EnterContainer(rowOffset);
		// This page position is shared by the icon and the annotation box.
		LayoutPoint position = context.GetOffsetOnPage();
		FillBackground(context);
		if (icon != null)
		{
			context.DrawImage(icon, JavaCast.ToInt(position.X()), JavaCast.ToInt(position.Y()), JavaCast.ToInt(GetWidth()), GetHeight(), -1, null, GetTitle(context), GetLang(), null, IsTaggedOutput(context));
		}
		BBox box = null;
		// A layer box starts at the position and extends upward by layerHeight, because the layer
		// itself has no height.
		if (layerWidth < (float)0 && layerHeight < (float)0)
		{
			box = new BBox(position.X(), position.Y(), contentWidth, height);
		}
		else
		{
			box = new BBox(position.X(), position.Y() - layerHeight, layerWidth, layerHeight);
		}
		string name = element.Style().GetAttributeValue(PdOperators.AName, null);
		string mimeType = element.Style().GetAttributeValue(PdOperators.AMimetype, null);
		CachedItem item = element.GetDocument().GetDataCache().GetItem(source);
		if (name == null)
		{
			// Without a name attribute, the text after the last '/' or '\' is used unless the
			// separator is among the last two characters: "dir/a.pdf" gives "a.pdf", but "dir/a"
			// stays "dir/a".
			int slash = JMath.Max(source.LastIndexOf('/'), source.LastIndexOf('\\'));
			name = source;
			if (slash >= 0 && slash < JString.Length(source) - 2)
			{
				name = JString.Substring(source, slash + 1);
			}
		}
		if (mimeType == null)
		{
			// With no mimetype attribute, the name string is passed in its place.
			mimeType = name;
		}
		if (item != null)
		{
			context.EmbedAttachment(box, item, name, mimeType);
		}
		else
		{
			// A source missing from the data cache is logged, and the borders are still drawn.
			element.GetDocument().GetFontCache().Log(16, context.errorPolicy, Constants.ErrorPolicy.NORMAL, "WR0008");
		}
		DrawBorders(context);
		// The two exits match the two EnterContainer calls and restore the outer offset.
		context.ExitContainer();
		context.ExitContainer();
		return RStatus.OK;
	}

	public int GetBaseline(Context context)
	{
		// Equal to the outer height, which puts the whole box above the row baseline.
		return GetOuterHeight();
	}

	public override float GetWidth()
	{
		return contentWidth;
	}

	public override float GetOuterWidth()
	{
		return outerWidth;
	}

	/// <summary>
	/// Overridden of {@link BoxRenderer#addChild}.
	/// </summary>
	/// <remarks>
	/// Overridden of
	/// <see cref="BoxRenderer.AddChild"/>
	/// .
	/// Attachment renderer cannot have children, therefore this method does
	/// nothing and returns null value.
	/// </remarks>
	/// <param name="renderer">an object to become a child.</param>
	/// <returns>always returns null.</returns>
	public override Renderer AddChild(Renderer renderer)
	{
		return null;
	}

	/// <summary>
	/// Overridden of <code>Renderer</code> method to build diagnostic dump.
	/// </summary>
	/// <remarks>
	/// Overridden of <code>Renderer</code> method to build diagnostic dump.
	/// Attachment renderer cannot have children, therefore this method returns zero.
	/// </remarks>
	/// <returns>always returns zero.</returns>
	public override int GetChildrenNumber()
	{
		return 0;
	}

	/// <summary>
	/// Overridden of <code>Renderer</code> method to build diagnostic dump.
	/// If mode is greater then 4 the dump also holds the attachment renderer state,
	/// otherwise it holds only the element tag.
	/// </summary>
	/// <param name="mode">value greater than 4 specifies detailed dump with state.</param>
	/// <param name="indent">the level in hierarchy of renderers to draw indents in dump.</param>
	/// <returns>
	/// a <code>StringBuilder</code> containing dump of the renderer hierarchy
	/// </returns>
	public override StringBuilder Dump(int mode, int indent)
	{
		StringBuilder dump = new StringBuilder(GetIndent(indent).ToString());
		StringBuilder head = dump.Append("Attachment@");
		object tag;
		if (element != null)
		{
			tag = element.GetTag();
		}
		else
		{
			tag = "null";
		}
		head.Append(tag);
		// Only modes above 4 add state: data subtypes print a fixed tag, and other subtypes print
		// position and size.
		if (mode > 4)
		{
			if (isXmpData || isXfdfData)
			{
				dump.Append(" offset ").Append(AttachmentTags.dataXfdf);
			}
			else
			{
				dump.Append(" offset ").Append(offset.X() + x).Append(baa.bgq.Ba()).Append(offset.Y()).Append(" size ").Append(JavaCast.ToInt(contentWidth)).Append(baa.bgq.BQ()).Append(height).Append(AttachmentTags.data);
			}
		}
		else
		{
			dump.Append(string.Empty);
		}
		return dump;
	}

	/// <summary>
	/// Set during row layout; Render and Dump read it.
	/// </summary>
	public void SetX(float x)
	{
		this.x = x;
	}

	/// <summary>
	/// Render reads row.baseline, so the row must be assigned before Render.
	/// </summary>
	public void AssignToRow(RowRenderer row)
	{
		this.row = row;
	}

	/// <summary>
	/// The box has no text, so a space is reported as its first character.
	/// </summary>
	public char GetFirstContentChar()
	{
		return ' ';
	}
}

/*
 * Scans a parsed DOM document for directive elements and records each one as a typed object, in
 * the order the traversals report them. Collect first moves page-break markers out of bookmarks.
 * It then runs three passes that rewrite the tree: notes get indices, numbers, reference markers
 * and destinations; headings get ids and an empty toc element is filled with generated entries;
 * page-number references get fallback text. A final traversal hands every element, generated ones
 * included, to CollectDirective, which dispatches on the tag name. The note results are also
 * stored as a NoteSet in the document's user data, where NotesOf reads them back.
 */
using System;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Java.Util.Collections;

namespace RallaLix.Engine.Html.Engine.Pd4ml
{
	/// <summary>
	/// The result of scanning an HTML document for PD4ML extensions.
	/// </summary>
	/// <remarks>
	/// The result of scanning an HTML document for PD4ML extensions. The typed lists established
	/// here reference the directive elements. Elements are kept in document order.
	/// </remarks>
	public class Pd4mlExtensions
	{
		/// <summary>Tag, attribute and class names of the PD4ML directives and of the elements generated for them.</summary>
		private static class XhtmlTags
		{
			/// <summary>Never filled: the members read from here are hidden strings.</summary>
			private static string[] slots;

			/// <summary>
			/// The public constants take their values from Pd4mlTags, so tag comparisons here use
			/// the same strings that class defines.
			/// </summary>
			public const string PD4ML_ATTACHMENT = Pd4mlTags.ATTACHMENT;
			public const string PD4ML_BOOKMARK = Pd4mlTags.BOOKMARK;
			/// <summary>
			/// The slots-backed members are properties evaluated on every access, not compile-time
			/// constants, so they cannot appear in const declarations or switch case labels.
			/// </summary>
			internal static string PD4ML__BOOKMARK => slots[0];
			public const string PD4ML_PAGE_BREAK = Pd4mlTags.PAGE_BREAK;
			public const string PD4ML_FOOTNOTE = Pd4mlTags.FOOTNOTE;
			internal static string PD4ML_FOOTNOTE_COLLECTION => slots[1];
			internal static string DT => slots[2];
			internal static string PD4ML_FOOTNOTE_REF => slots[3];
			public const string PD4ML_ENDNOTE = Pd4mlTags.ENDNOTE;
			internal static string PD4ML_ENDNOTE_COLLECTION => slots[4];
			internal static string DD => slots[5];
			internal static string PD4ML_ENDNOTE_REF => slots[6];
			public const string PD4ML_FOOTER = Pd4mlTags.PAGE_FOOTER;
			public const string PD4ML_HEADER = Pd4mlTags.PAGE_HEADER;
			public const string PD4ML_BACKGROUND = Pd4mlTags.PAGE_BACKGROUND;
			public const string PD4ML_WATERMARK = Pd4mlTags.WATERMARK;
			public const string PD4ML_TABLEOFCONTENTS = Pd4mlTags.TOC;
			public const string PD4ML_INCLUDE = Pd4mlTags.INCLUDE;
			public const string PD4ML_PAGE_NUMBER = Pd4mlTags.PAGE_NUMBER;
			internal static string PD4ML_PAGENR => slots[7];
			internal static string PD4ML_SPACER => slots[8];
			internal static string PD4ML_NOTOOLTIP => slots[9];
			internal static string PD4ML_NEXT_PAGE => slots[10];
			/// <summary>
			/// The plain literals are ordinary HTML tag and attribute names, used both to read
			/// authored elements and to build generated ones.
			/// </summary>
			public const string A = "a";
			public const string SPAN = "span";
			public const string H1 = "h1";
			public const string H2 = "h2";
			public const string H3 = "h3";
			public const string H4 = "h4";
			public const string H5 = "h5";
			public const string H6 = "h6";
			public const string ID = "id";
			public const string NAME = "name";
			public const string HREF = "href";
			internal static string HREF_PREFIX => slots[11];
			public const string SRC = "src";
			public const string STYLE = "style";
			internal static string LEVEL => slots[12];
			public const string WIDTH = "width";
			public const string HEIGHT = "height";
			public const string LEFT = "left";
			public const string TOP = "top";
			public const string ANGLE = "angle";
			public const string SCALE = "scale";
			public const string MEDIA = "media";
			public const string SCOPE = "scope";
			public const string ICON = "icon";
			public const string DESCRIPTION = "description";
			public const string DYNVALUE = "dynvalue";
			public const string DYNBLOCK = "dynblock";
			internal static string PG_CORR => slots[13];
			public const string DIGITS = "digits";
			public const string NOPAGENR = "nopagenr";
			internal static string PAGENUMBER => slots[14];
			public const string FORMAT = "format";
			public const string NEXT = "next";
			public const string ODD = "odd";
			public const string EVEN = "even";
			internal static string PAGE_COUNTER => slots[15];
			internal static string HTML_WIDTH => slots[16];
			internal static string IF_SPACE_BELOW_LESS_THAN => slots[17];
			internal static string DATA_INDEX => slots[18];
			internal static string DATA_NUMBER => slots[19];
			internal static string DATA_NOREF => slots[20];
			internal static string DATA_ITEMS => slots[21];
			internal static string DATA_OF => slots[22];
			internal static string DATA_INJECTED => slots[23];
			internal static string TOCDESTPREFIX => slots[24];
			internal static string TOCVALUE => slots[25];
			internal static string TOCNULLVALUE => slots[26];
			internal static string TOCGENERATED => slots[27];
			internal static string TOCVALUELEVEL => slots[28];
			internal static string TOCVALUENPN => slots[29];
			internal static string TOCVALUEPAGENR => slots[30];
		}

		/// <summary>
		/// Each directive list is filled either by CollectDirective during the final traversal or
		/// by one of the preparatory passes, and grows in the order elements are met.
		/// </summary>
		private readonly List<Pd4mlExtensions.Attachment> attachments;

		private readonly List<Pd4mlExtensions.Bookmark> bookmarks;

		private readonly List<Pd4mlExtensions.PageBreak> pageBreaks;

		/// <summary>
		/// The footnotes and endnotes lists are filled only by CollectNotes. CollectDirective
		/// deliberately skips note tags.
		/// </summary>
		private readonly List<Pd4mlExtensions.Note> footnotes;

		private readonly List<Pd4mlExtensions.Note> endnotes;

		/// <summary>
		/// Each caption is the last matching collection element CollectNotes found, already
		/// detached from the tree. It stays null when the document has none.
		/// </summary>
		private RallaLix.Engine.Html.Engine.Dom.Element footnoteCaption;

		private RallaLix.Engine.Html.Engine.Dom.Element endnoteCaption;

		private readonly List<Pd4mlExtensions.PageArea> pageAreas;

		private readonly List<Pd4mlExtensions.Watermark> watermarks;

		private readonly List<Pd4mlExtensions.Toc> tocs;

		/// <summary>
		/// Filled by CollectToc with one entry per h1–h6 heading. Size, IsEmpty and ToString do not
		/// count this list.
		/// </summary>
		private readonly List<Pd4mlExtensions.TocHeading> tocHeadings;

		private readonly List<Pd4mlExtensions.Include> includes;

		/// <summary>
		/// Filled by CollectPageNumbers. Like tocHeadings, it is left out of Size, IsEmpty and
		/// ToString.
		/// </summary>
		private readonly List<Pd4mlExtensions.PageNumberRef> pageNumbers;

		/// <summary>
		/// Key under which CollectNotes stores the NoteSet in the document's user data. NotesOf
		/// reads it back with the same key.
		/// </summary>
		private const string DATA_KEY = "pd4ml.notes";

		/// <summary>
		/// Base for every recorded directive. Each creation path in this class assigns element to
		/// the element the directive was read from.
		/// </summary>
		public abstract class Directive
		{
			public RallaLix.Engine.Html.Engine.Dom.Element element;

			public virtual string Attribute(string name)
			{
				// Yields null when no element is assigned, otherwise whatever the element reports
				// for that attribute name.
				return element != null ? element.GetAttribute(name) : null;
			}

			public virtual string Attribute(string name, string fallback)
			{
				// An empty attribute counts as missing. For example, width="" with fallback "10"
				// yields "10".
				string value = Attribute(name);
				return value != null && JString.Length(value) > 0 ? value : fallback;
			}
		}

		/// <summary>&lt;pd4ml:attachment&gt; — embedded or page-area file.</summary>
		public class Attachment : Pd4mlExtensions.Directive
		{
			public enum Icon
			{
				GRAPH,
				PUSHPIN,
				PAPERCLIP,
				TAG
			}

			public string description = JString.EmptyString;

			public string src = JString.EmptyString;

			/// <summary>
			/// Unlike description and src, name stays null when the attribute is absent or empty,
			/// because CollectDirective passes it through NullIfEmpty.
			/// </summary>
			public string name;

			/// <summary>
			/// The type is nullable, but CollectDirective always assigns the result of ParseIcon,
			/// which falls back to TAG and never returns null.
			/// </summary>
			public Pd4mlExtensions.Attachment.Icon? icon = Pd4mlExtensions.Attachment.Icon.TAG;

			/// <summary>
			/// Set when the trimmed icon attribute equals "area", ignoring case. Only then are
			/// areaWidth and areaHeight parsed.
			/// </summary>
			public bool area;

			/// <summary>
			/// -1 means the size was not given, could not be parsed, or the attachment is not an
			/// area.
			/// </summary>
			public float areaWidth = -1;

			public float areaHeight = -1;

			/// <summary>
			/// True when the lower-cased icon value starts with "z:" or "xdp:". In that case an
			/// empty src is not replaced by the element's text content.
			/// </summary>
			public bool documentLevelXml;

			public override string ToString()
			{
				// For area attachments the label "area" is printed in place of the icon name.
				return "Attachment[src=" + this.src + ", icon=" + (this.area ? "area" : this.icon.ToString()) + "]";
			}
		}

		/// <summary>&lt;pd4ml:bookmark&gt; — outline entry.</summary>
		public class Bookmark : Pd4mlExtensions.Directive
		{
			public string name = JString.EmptyString;

			public string href = JString.EmptyString;

			public override string ToString()
			{
				return "Bookmark[name=" + this.name + ", href=" + this.href + "]";
			}
		}

		/// <summary>
		/// &lt;pd4ml:page-break&gt; — optionally conditional. The page format fields describe the start
		/// of a new page.
		/// </summary>
		public class PageBreak : Pd4mlExtensions.Directive
		{
			/// <summary>
			/// -1 means the break is unconditional. ParsePageBreak reads the threshold from an
			/// attribute first and from the style attribute second.
			/// </summary>
			public float ifSpaceBelowLessThan = -1;

			/// <summary>
			/// htmlWidth stays -1 unless a number is given. The value "reset" sets htmlWidthReset
			/// instead.
			/// </summary>
			public float htmlWidth = -1;

			public bool htmlWidthReset;

			/// <summary>
			/// When the format attribute is "reset", this flag is set and rotate, orientation and
			/// the page size keep their defaults.
			/// </summary>
			public bool resetPageFormat;

			public bool rotate;

			/// <summary>
			/// Holds "portrait" or "landscape" in lower case, or null when the format names
			/// neither.
			/// </summary>
			public string orientation;

			/// <summary>
			/// pageWidth and pageHeight are in points (see ParsePageSize). They stay -1 when no
			/// usable size token is given.
			/// </summary>
			public float pageWidth = -1;

			public float pageHeight = -1;

			/// <summary>
			/// Only "odd" or "even" are kept here; any other value of the next attribute leaves
			/// this null.
			/// </summary>
			public string next;

			/// <summary>
			/// -1 when the counter attribute is absent or not an integer.
			/// </summary>
			public int pageCounter = -1;

			public override string ToString()
			{
				return "PageBreak[next=" + (this.next == null ? JString.EmptyString : (", next=" + this.next)) + (this.
					pageCounter >= 0 ? ", counter=" + this.pageCounter : JString.EmptyString) + "]";
			}
		}

		/// <summary>A &lt;pd4ml:footnote&gt; or &lt;pd4ml:endnote&gt; occurrence.</summary>
		public class Note : Pd4mlExtensions.Directive
		{
			/// <summary>
			/// The reference marker CreateNote builds. It is created even for a target without a
			/// parent, but in that case it is never inserted into the tree.
			/// </summary>
			public RallaLix.Engine.Html.Engine.Dom.Element refElement;

			/// <summary>
			/// The number text shown in the marker and the destination. It is empty for noref
			/// notes, and an explicit number is kept exactly as written.
			/// </summary>
			public string nr = JString.EmptyString;

			public bool noref;

			/// <summary>
			/// Zero-based creation order within its own kind, since footnotes and endnotes use
			/// separate counters. The same value is written to the target's DATA_INDEX attribute.
			/// </summary>
			public int index;

			public override string ToString()
			{
				return noref ? "Note[noref]" : "Note[nr=" + this.nr + "]";
			}
		}

		/// <summary>&lt;pd4ml:header&gt; / &lt;pd4ml:footer&gt; / &lt;pd4ml:background&gt;.</summary>
		public class PageArea : Pd4mlExtensions.Directive
		{
			/// <summary>
			/// Nullable, but CollectDirective always sets it from the tag. A null kind would print
			/// as a background in ToString.
			/// </summary>
			public Pd4mlExtensions.PageArea.Kind? kind;

			/// <summary>
			/// scope, height and width are null when the attribute is missing or empty. style
			/// defaults to an empty string.
			/// </summary>
			public string scope;

			public string height;

			public string width;

			public string style = JString.EmptyString;

			/// <summary>
			/// True when the element carries the DATA_INJECTED attribute, whatever its value.
			/// </summary>
			public bool injected;

			public enum Kind
			{
				HEADER,
				FOOTER,
				BACKGROUND
			}

			public override string ToString()
			{
				return (this.kind == Pd4mlExtensions.PageArea.Kind.HEADER ? "PageHeader[scope=" : (this.kind == Pd4mlExtensions.PageArea
					.Kind.FOOTER ? "PageFooter[scope=" : "PageBackground[scope=")) + (this.scope == null ? JString.EmptyString
					 : this.scope) + "]";
			}
		}

		/// <summary>
		/// &lt;pd4ml:watermark&gt;.
		/// </summary>
		/// <remarks>
		/// &lt;pd4ml:watermark&gt;. The style attribute is looked up case-insensitively
		/// and unknown entries are ignored.
		/// </remarks>
		public class Watermark : Pd4mlExtensions.Directive
		{
			public string scope;

			/// <summary>
			/// ParseWatermark fills these from the style attribute. left, top and angle fall back
			/// to 0, scale and opacity to 1, and percentages arrive as fractions, e.g. "50%"
			/// becomes 0.5.
			/// </summary>
			public float left;

			public float top;

			public float angle;

			public float scale = 1;

			public float opacity = 1;

			public string media = JString.EmptyString;

			/// <summary>Whether this watermark applies to the print ("print") or screen ("screen") media.
			/// 	</summary>
			/// <remarks>
			/// Whether this watermark applies to the print ("print") or screen ("screen") media.
			/// Missing or unknown media is treated as applying to both.
			/// </remarks>
			public virtual bool AppliesTo(bool print)
			{
				// Tracing the rules: media "Print, Screen" applies to both outputs; "tv" names
				// neither, so it also applies to both; "print" with print=false yields false.
				if (media == null || JString.Length(media) == 0)
				{
					return true;
				}
				// Lower-casing with an English locale keeps the substring checks independent of
				// the default culture.
				string value = JString.ToLowerCase(media, Locale.ENGLISH);
				bool forPrint = JString.Contains(value, "print");
				bool forScreen = JString.Contains(value, "screen");
				if (!forPrint && !forScreen)
				{
					return true;
				}
				return print ? forPrint : forScreen;
			}

			public override string ToString()
			{
				return "Watermark[scope=" + (this.scope == null ? JString.EmptyString : this.scope) + "]";
			}
		}

		/// <summary>&lt;pd4ml:toc&gt; — the table-of-contents insertion point.</summary>
		public class Toc : Pd4mlExtensions.Directive
		{
			/// <summary>
			/// Read from the PG_CORR attribute. It is 0 when the attribute is missing or not an
			/// integer.
			/// </summary>
			public int pncorr;

			public override string ToString()
			{
				return "Toc[corr=" + this.pncorr + "]";
			}
		}

		/// <summary>An h1–h6 heading that carries a destination for the table of contents.</summary>
		public class TocHeading : Pd4mlExtensions.Directive
		{
			/// <summary>
			/// The digit in the heading's tag name, e.g. "h3" gives 3.
			/// </summary>
			public int level;

			public string caption = JString.EmptyString;

			/// <summary>
			/// Either the heading's own id, or an id CollectToc generated and wrote back onto the
			/// heading.
			/// </summary>
			public string destId = JString.EmptyString;

			/// <summary>
			/// True when the heading's DATA_ITEMS attribute equals NOPAGENR, ignoring case. This
			/// drops the page number for this single entry.
			/// </summary>
			public bool noPageNumber;

			public override string ToString()
			{
				return "TocHeading[level=" + this.level + ", destId=" + this.destId + "]";
			}
		}

		/// <summary>&lt;pd4ml:include&gt; — a document place holder.</summary>
		public class Include : Pd4mlExtensions.Directive
		{
			public string src = JString.EmptyString;

			public string dynvalue = JString.EmptyString;

			public string dynblock = JString.EmptyString;

			public override string ToString()
			{
				// When src is empty, dynvalue and dynblock are printed concatenated.
				return "Include[src=" + (JString.Length(this.src) > 0 ? this.src : this.dynvalue + this.dynblock)
					 + "]";
			}
		}

		/// <summary>&lt;pd4ml:pagenr&gt; — a forward reference to a page number.</summary>
		public class PageNumberRef : Pd4mlExtensions.Directive
		{
			/// <summary>
			/// Taken from DATA_OF. It is null when that attribute is missing or empty, which
			/// ToString prints as "this".
			/// </summary>
			public string of;

			public override string ToString()
			{
				return "PageNumberRef[of=" + (this.of == null ? "this" : ("of=" + this.of)) + "]";
			}
		}

		/// <summary>
		/// The footnote and endnote occurrences and their captions, as established by
		/// <see cref="Pd4mlExtensions.Collect(Dom.Document)">Collect(Dom.Document)</see>
		/// .
		/// </summary>
		public sealed class NoteSet
		{
			public readonly List<Pd4mlExtensions.Note> footnotes;

			public readonly List<Pd4mlExtensions.Note> endnotes;

			/// <summary>
			/// The captions may be null when the document had no collection element of that kind.
			/// </summary>
			public readonly RallaLix.Engine.Html.Engine.Dom.Element footnoteCaption;

			public readonly RallaLix.Engine.Html.Engine.Dom.Element endnoteCaption;

			public NoteSet(List<Pd4mlExtensions.Note> footnotes, List<Pd4mlExtensions.Note> endnotes
				, RallaLix.Engine.Html.Engine.Dom.Element footnoteCaption, RallaLix.Engine.Html.Engine.Dom.Element endnoteCaption
				)
			{
				// The constructor wraps new ArrayList instances built from the passed lists with
				// UnmodifiableList, so the set exposes no add or remove through its fields.
				this.footnotes = UnmodifiableList(new ArrayList<Pd4mlExtensions.Note>(footnotes));
				this.endnotes = UnmodifiableList(new ArrayList<Pd4mlExtensions.Note>(endnotes));
				this.footnoteCaption = footnoteCaption;
				this.endnoteCaption = endnoteCaption;
			}
		}

		/// <summary>
		/// Records page-break elements whose direct parent element is a bookmark. It only collects
		/// them, so MoveStrayMarkers can move them after Traverse has finished rather than during
		/// the walk.
		/// </summary>
		public sealed class Anon_NodeVisitor_1 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
		{
			public readonly List<RallaLix.Engine.Html.Engine.Dom.Element> strayMarkers;

			public Anon_NodeVisitor_1(List<RallaLix.Engine.Html.Engine.Dom.Element> strayMarkers)
			{
				this.strayMarkers = strayMarkers;
			}

			public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
				// The parent test uses PD4ML_BOOKMARK, the Pd4mlTags value.
				if (!(node is RallaLix.Engine.Html.Engine.Dom.Element) || !((RallaLix.Engine.Html.Engine.Dom.Element)node).Is_(
					XhtmlTags.PD4ML_PAGE_BREAK))
				{
					return;
				}
				RallaLix.Engine.Html.Engine.Dom.Element parent = ((RallaLix.Engine.Html.Engine.Dom.Element)node).GetParentElement();
				if (parent != null && parent.Is_(XhtmlTags.PD4ML_BOOKMARK))
				{
					strayMarkers.Add((RallaLix.Engine.Html.Engine.Dom.Element)node);
				}
			}

			public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
			}
		}

		/// <summary>
		/// Feeds every element, and only elements, to CollectDirective. Text and other node types
		/// are ignored.
		/// </summary>
		public sealed class Anon_NodeVisitor_2 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
		{
			public readonly Pd4mlExtensions ext;

			public Anon_NodeVisitor_2(Pd4mlExtensions ext)
			{
				this.ext = ext;
			}

			public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
				if (node is RallaLix.Engine.Html.Engine.Dom.Element)
				{
					ext.CollectDirective((RallaLix.Engine.Html.Engine.Dom.Element)node);
				}
			}

			public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
			}
		}

		/// <summary>
		/// Gathers note targets and the collection elements. The one-element arrays act as
		/// out-cells, letting the visitor hand single results back to CollectNotes.
		/// </summary>
		public sealed class Anon_NodeVisitor_3 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
		{
			public readonly Pd4mlExtensions outer__;

			public readonly List<RallaLix.Engine.Html.Engine.Dom.Element> footnoteTargets;

			public readonly List<RallaLix.Engine.Html.Engine.Dom.Element> endnoteTargets;

			public readonly RallaLix.Engine.Html.Engine.Dom.Element[] lastFootnoteCaption;

			public readonly RallaLix.Engine.Html.Engine.Dom.Element[] lastEndnoteCaption;

			public Anon_NodeVisitor_3(Pd4mlExtensions outer__, List<RallaLix.Engine.Html.Engine.Dom.Element> footnoteTargets
				, List<RallaLix.Engine.Html.Engine.Dom.Element> endnoteTargets, RallaLix.Engine.Html.Engine.Dom.Element[]
				 lastFootnoteCaption, RallaLix.Engine.Html.Engine.Dom.Element[] lastEndnoteCaption)
			{
				this.outer__ = outer__;
				this.footnoteTargets = footnoteTargets;
				this.endnoteTargets = endnoteTargets;
				this.lastFootnoteCaption = lastFootnoteCaption;
				this.lastEndnoteCaption = lastEndnoteCaption;
			}

			public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
				if (!(node is RallaLix.Engine.Html.Engine.Dom.Element))
				{
					return;
				}
				RallaLix.Engine.Html.Engine.Dom.Element element = (RallaLix.Engine.Html.Engine.Dom.Element)node;
				if (element.Is_(XhtmlTags.PD4ML_FOOTNOTE))
				{
					// Targets that already carry DATA_INDEX were numbered by an earlier
					// CollectNotes run on the same document, because CreateNote sets that
					// attribute. Skipping them keeps them from being numbered twice.
					if (!element.HasAttribute(XhtmlTags.DATA_INDEX))
					{
						footnoteTargets.Add(element);
					}
				}
				else
				{
					if (element.Is_(XhtmlTags.PD4ML_ENDNOTE))
					{
						if (!element.HasAttribute(XhtmlTags.DATA_INDEX))
						{
							endnoteTargets.Add(element);
						}
					}
					else
					{
						if (element.Is_(XhtmlTags.PD4ML_FOOTNOTE_COLLECTION))
						{
							// Each later collection element overwrites the cell, so the last one
							// in traversal order wins. Earlier ones are neither recorded nor
							// removed.
							lastFootnoteCaption[0] = element;
						}
						else
						{
							if (element.Is_(XhtmlTags.PD4ML_ENDNOTE_COLLECTION))
							{
								lastEndnoteCaption[0] = element;
							}
						}
					}
				}
			}

			public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
			}
		}

		/// <summary>
		/// Gathers every h1–h6 heading and the first toc element. Headings return early, so a
		/// heading is never taken as the toc.
		/// </summary>
		public sealed class Anon_NodeVisitor_4 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
		{
			public readonly Pd4mlExtensions outer__;

			public readonly List<RallaLix.Engine.Html.Engine.Dom.Element> headingTargets;

			public readonly RallaLix.Engine.Html.Engine.Dom.Element[] tocElement;

			public Anon_NodeVisitor_4(Pd4mlExtensions outer__, List<RallaLix.Engine.Html.Engine.Dom.Element> headingTargets
				, RallaLix.Engine.Html.Engine.Dom.Element[] tocElement)
			{
				this.outer__ = outer__;
				this.headingTargets = headingTargets;
				this.tocElement = tocElement;
			}

			public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
				if (!(node is RallaLix.Engine.Html.Engine.Dom.Element))
				{
					return;
				}
				RallaLix.Engine.Html.Engine.Dom.Element element = (RallaLix.Engine.Html.Engine.Dom.Element)node;
				if (element.IsAny(new string[] { XhtmlTags.H1, XhtmlTags.H2, XhtmlTags.H3, XhtmlTags.H4, XhtmlTags.H5
					, XhtmlTags.H6 }))
				{
					headingTargets.Add(element);
					return;
				}
				// Only the first toc element is kept for filling. Later ones are still recorded in
				// tocs by CollectDirective but stay unfilled.
				if (tocElement[0] == null && element.Is_(XhtmlTags.PD4ML_TABLEOFCONTENTS))
				{
					tocElement[0] = element;
				}
			}

			public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
			}
		}

		/// <summary>
		/// Gathers the PD4ML_PAGE_NUMBER elements for CollectPageNumbers, which changes them only
		/// after the traversal has finished.
		/// </summary>
		public sealed class Anon_NodeVisitor_5 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
		{
			public readonly Pd4mlExtensions outer__;

			public readonly List<RallaLix.Engine.Html.Engine.Dom.Element> targets;

			public Anon_NodeVisitor_5(Pd4mlExtensions outer__, List<RallaLix.Engine.Html.Engine.Dom.Element> targets)
			{
				this.outer__ = outer__;
				this.targets = targets;
			}

			public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
				if (node is RallaLix.Engine.Html.Engine.Dom.Element && ((RallaLix.Engine.Html.Engine.Dom.Element)node).Is_(
					XhtmlTags.PD4ML_PAGE_NUMBER))
				{
					targets.Add((RallaLix.Engine.Html.Engine.Dom.Element)node);
				}
			}

			public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
			}
		}

		/// <summary>
		/// Every list starts empty with capacity 0, and both captions start null.
		/// </summary>
		public Pd4mlExtensions()
		{
			attachments = new ArrayList<Pd4mlExtensions.Attachment>(0);
			bookmarks = new ArrayList<Pd4mlExtensions.Bookmark>(0);
			pageBreaks = new ArrayList<Pd4mlExtensions.PageBreak>(0);
			footnotes = new ArrayList<Pd4mlExtensions.Note>(0);
			endnotes = new ArrayList<Pd4mlExtensions.Note>(0);
			pageAreas = new ArrayList<Pd4mlExtensions.PageArea>(0);
			watermarks = new ArrayList<Pd4mlExtensions.Watermark>(0);
			tocs = new ArrayList<Pd4mlExtensions.Toc>(0);
			tocHeadings = new ArrayList<Pd4mlExtensions.TocHeading>(0);
			includes = new ArrayList<Pd4mlExtensions.Include>(0);
			pageNumbers = new ArrayList<Pd4mlExtensions.PageNumberRef>(0);
		}

		/// <summary>
		/// The getters return the internal lists wrapped by UnmodifiableList rather than copies.
		/// </summary>
		public virtual List<Pd4mlExtensions.Attachment> GetAttachments()
		{
			return UnmodifiableList(attachments);
		}

		public virtual List<Pd4mlExtensions.Bookmark> GetBookmarks()
		{
			return UnmodifiableList(bookmarks);
		}

		public virtual List<Pd4mlExtensions.PageBreak> GetPageBreaks()
		{
			return UnmodifiableList(pageBreaks);
		}

		public virtual List<Pd4mlExtensions.Note> GetFootnotes()
		{
			return UnmodifiableList(footnotes);
		}

		public virtual List<Pd4mlExtensions.Note> GetEndnotes()
		{
			return UnmodifiableList(endnotes);
		}

		public virtual RallaLix.Engine.Html.Engine.Dom.Element GetFootnoteCaption()
		{
			return footnoteCaption;
		}

		public virtual RallaLix.Engine.Html.Engine.Dom.Element GetEndnoteCaption()
		{
			return endnoteCaption;
		}

		public virtual List<Pd4mlExtensions.PageArea> GetPageAreas()
		{
			return UnmodifiableList(pageAreas);
		}

		/// <summary>
		/// The header, footer and background getters each filter pageAreas by one kind through the
		/// private overload.
		/// </summary>
		public virtual List<Pd4mlExtensions.PageArea> GetPageHeaders()
		{
			return GetPageAreas(Pd4mlExtensions.PageArea.Kind.HEADER);
		}

		public virtual List<Pd4mlExtensions.PageArea> GetPageFooters()
		{
			return GetPageAreas(Pd4mlExtensions.PageArea.Kind.FOOTER);
		}

		public virtual List<Pd4mlExtensions.PageArea> GetPageBackgrounds()
		{
			return GetPageAreas(Pd4mlExtensions.PageArea.Kind.BACKGROUND);
		}

		private List<Pd4mlExtensions.PageArea> GetPageAreas(Pd4mlExtensions.PageArea.Kind? 
			kind)
		{
			// Unlike the other getters, this builds a fresh, modifiable list holding the matching
			// areas in their recorded order.
			List<Pd4mlExtensions.PageArea> result = new ArrayList<Pd4mlExtensions.PageArea>(1
				);
			for (int i = 0; i < pageAreas.Size(); i++)
			{
				if (pageAreas.Get(i).kind == kind)
				{
					result.Add(pageAreas.Get(i));
				}
			}
			return result;
		}

		public virtual List<Pd4mlExtensions.Watermark> GetWatermarks()
		{
			return UnmodifiableList(watermarks);
		}

		public virtual List<Pd4mlExtensions.Toc> GetTableOfContents()
		{
			return UnmodifiableList(tocs);
		}

		public virtual List<Pd4mlExtensions.TocHeading> GetTocHeadings()
		{
			return UnmodifiableList(tocHeadings);
		}

		public virtual List<Pd4mlExtensions.Include> GetIncludes()
		{
			return UnmodifiableList(includes);
		}

		public virtual List<Pd4mlExtensions.PageNumberRef> GetPageNumbers()
		{
			return UnmodifiableList(pageNumbers);
		}

		/// <summary>
		/// Only nine lists are checked. A document containing only headings or page-number
		/// references reports IsEmpty true, and Size leaves those entries out as well.
		/// </summary>
		public virtual bool IsEmpty()
		{
			return attachments.IsEmpty() && bookmarks.IsEmpty() && pageBreaks.IsEmpty() && footnotes.IsEmpty() && endnotes.IsEmpty(
				) && pageAreas.IsEmpty() && watermarks.IsEmpty() && tocs.IsEmpty() && includes.IsEmpty();
		}

		public virtual int Size()
		{
			return attachments.Size() + bookmarks.Size() + pageBreaks.Size() + footnotes.Size() + endnotes.Size() + pageAreas.Size()
				 + watermarks.Size() + tocs.Size() + includes.Size();
		}

		/// <summary>
		/// Moves page-break markers that sit directly inside a bookmark into the following
		/// matching sibling or, failing that, the preceding one.
		/// </summary>
		private static void MoveStrayMarkers(RallaLix.Engine.Html.Engine.Dom.Document doc)
		{
			// Without a body, nothing is moved. Each preparatory pass has the same guard.
			if (doc.GetBody() == null)
			{
				return;
			}
			List<RallaLix.Engine.Html.Engine.Dom.Element> strayMarkers = new ArrayList<RallaLix.Engine.Html.Engine.Dom.Element
				>(4);
			doc.Traverse(new Anon_NodeVisitor_1(strayMarkers));
			for (int i = 0; i < strayMarkers.Size(); i++)
			{
				RallaLix.Engine.Html.Engine.Dom.Element marker = strayMarkers.Get(i);
				// The marker becomes the first child of the nearest following sibling that is a
				// NOTOOLTIP or NEXT_PAGE element. For example, bookmark children [page-break,
				// span, notooltip] move the page-break to index 0 of the notooltip.
				RallaLix.Engine.Html.Engine.Dom.Element next = marker.GetNextElementSibling();
				while (next != null && !next.Is_(XhtmlTags.PD4ML_NOTOOLTIP) && !next.Is_(XhtmlTags
					.PD4ML_NEXT_PAGE))
				{
					next = next.GetNextElementSibling();
				}
				if (next != null)
				{
					next.InsertChild(0, marker);
					continue;
				}
				// Failing that, the nearest such sibling before the marker is searched and the
				// marker is appended as its last child. If neither exists, the marker stays where
				// it is.
				RallaLix.Engine.Html.Engine.Dom.Element previous = marker.GetPreviousElementSibling
					();
				while (previous != null && !previous.Is_(XhtmlTags.PD4ML_NOTOOLTIP) && !previous
					.Is_(XhtmlTags.PD4ML_NEXT_PAGE))
				{
					previous = previous.GetPreviousElementSibling();
				}
				if (previous != null)
				{
					previous.AppendChild(marker);
				}
			}
		}

		/// <summary>Collects all PD4ML directives of the given document.</summary>
		public static Pd4mlExtensions Collect(RallaLix.Engine.Html.Engine.Dom.Document doc
			)
		{
			// A null document yields an empty result instead of an exception.
			Pd4mlExtensions result = new Pd4mlExtensions();
			if (doc == null)
			{
				return result;
			}
			// All tree rewriting happens before the final traversal, so CollectDirective records
			// the rewritten structure, including the elements the passes generate. The passes
			// themselves must stay in this order.
			MoveStrayMarkers(doc);
			// footnote and endnote references are established first
			result.CollectNotes(doc);
			// toc headings next
			result.CollectToc(doc);
			// page numbers last
			result.CollectPageNumbers(doc);
			// This last traversal dispatches every element, including moved markers, generated toc
			// bookmarks and reference markers, to CollectDirective.
			doc.Traverse(new Anon_NodeVisitor_2(result));
			return result;
		}

		/// <summary>
		/// Locates the &lt;pd4ml:footnote&gt;/&lt;pd4ml:endnote&gt; targets and their caption
		/// elements of the scanned document, removes the captions and the endnote targets from the
		/// content and stores the
		/// <see cref="NoteSet">NoteSet</see>
		/// .
		/// </summary>
		private void CollectNotes(RallaLix.Engine.Html.Engine.Dom.Document doc)
		{
			if (doc.GetBody() == null)
			{
				return;
			}
			// Targets are gathered first and modified afterwards, so CreateNote's insertions never
			// happen while Traverse is walking the tree.
			List<RallaLix.Engine.Html.Engine.Dom.Element> footnoteTargets = new ArrayList<RallaLix.Engine.Html.Engine.Dom.Element
				>();
			List<RallaLix.Engine.Html.Engine.Dom.Element> endnoteTargets = new ArrayList<RallaLix.Engine.Html.Engine.Dom.Element
				>();
			RallaLix.Engine.Html.Engine.Dom.Element[] lastFootnoteCaption = new RallaLix.Engine.Html.Engine.Dom.Element
				[1];
			RallaLix.Engine.Html.Engine.Dom.Element[] lastEndnoteCaption = new RallaLix.Engine.Html.Engine.Dom.Element
				[1];
			doc.Traverse(new Anon_NodeVisitor_3(this, footnoteTargets, endnoteTargets, lastFootnoteCaption
				, lastEndnoteCaption));
			if (lastFootnoteCaption[0] != null)
			{
				// The captions are detached before the notes are built, so the final traversal no
				// longer meets them.
				lastFootnoteCaption[0].RemoveFromParent();
				footnoteCaption = lastFootnoteCaption[0];
			}
			if (lastEndnoteCaption[0] != null)
			{
				lastEndnoteCaption[0].RemoveFromParent();
				endnoteCaption = lastEndnoteCaption[0];
			}
			// Each kind gets its own pair of one-element cells: the running display number and the
			// index counter. Footnotes and endnotes therefore each start at number 1 and index 0.
			int[] noNumber = new int[1];
			int[] footnoteCounter = new int[1];
			for (int i = 0; i < footnoteTargets.Size(); i++)
			{
				footnotes.Add(CreateNote(footnoteTargets.Get(i), XhtmlTags.PD4ML_FOOTNOTE, noNumber, footnoteCounter
					, XhtmlTags.DT, XhtmlTags.PD4ML_FOOTNOTE_REF));
			}
			int[] noNumber2 = new int[1];
			int[] endnoteCounter = new int[1];
			for (int i = 0; i < endnoteTargets.Size(); i++)
			{
				endnotes.Add(CreateNote(endnoteTargets.Get(i), XhtmlTags.PD4ML_ENDNOTE, noNumber2, endnoteCounter
					, XhtmlTags.DD, XhtmlTags.PD4ML_ENDNOTE_REF));
			}
			// endnote targets are removed from the tree
			for (int i_1 = 0; i_1 < endnoteTargets.Size(); i_1++)
			{
				endnoteTargets.Get(i_1).RemoveFromParent();
			}
			// Nothing is stored when no notes or captions were found. In that case any user data
			// already under DATA_KEY is left untouched.
			if (!footnotes.IsEmpty() || !endnotes.IsEmpty() || footnoteCaption != null || endnoteCaption != null)
			{
				doc.SetUserData(DATA_KEY, new Pd4mlExtensions.NoteSet(footnotes, endnotes, footnoteCaption, endnoteCaption));
			}
		}

		/// <summary>The note set stored by a previous <see cref="Collect(Dom.Document)">Collect(Dom.Document)</see>, or <c>null</c>.</summary>
		public static Pd4mlExtensions.NoteSet NotesOf(RallaLix.Engine.Html.Engine.Dom.Document
			 doc)
		{
			// Returns null for a null document, a missing entry, or an entry of another type.
			object data = doc == null ? null : doc.GetUserData(DATA_KEY);
			return data is Pd4mlExtensions.NoteSet ? (Pd4mlExtensions.NoteSet)data : null;
		}

		/// <summary>
		/// Builds the note from its target (taking the number from the target's number attribute
		/// or from the running counter) and places the reference marker where the directive was
		/// written.
		/// </summary>
		private static Pd4mlExtensions.Note CreateNote(RallaLix.Engine.Html.Engine.Dom.Element
			 target, string natureTag, int[] lastNoNumber, int[] counter, string referenceTag
			, string destinationTag)
		{
			// The parent is captured before any change to the tree. A null parent means the target
			// is detached, and no marker is inserted.
			RallaLix.Engine.Html.Engine.Dom.Node directiveParent = target.GetParent();
			Pd4mlExtensions.Note note = new Pd4mlExtensions.Note();
			note.element = target;
			// creation order
			note.index = counter[0]++;
			target.SetAttribute(XhtmlTags.DATA_INDEX, JString.ValueOf(note.index));
			string numberAttribute = target.GetAttribute(XhtmlTags.DATA_NUMBER);
			if (numberAttribute != null && JString.Length(numberAttribute) > 0)
			{
				try
				{
					// A valid explicit number resets the running count. For targets numbered
					// [none, "5", none], this yields 1, 5, 6. An unparsable value leaves the count
					// unchanged but is still shown as written.
					lastNoNumber[0] = JInteger.ParseInt(JString.Trim(numberAttribute));
				}
				catch (NumberFormatException)
				{
				}
			}
			// A noref note neither consumes nor advances the running number, although an explicit
			// number on it still resets the count.
			note.noref = target.HasAttribute(XhtmlTags.DATA_NOREF);
			string nr;
			if (note.noref)
			{
				nr = JString.EmptyString;
			}
			else
			{
				if (numberAttribute != null && JString.Length(numberAttribute) > 0)
				{
					nr = numberAttribute;
				}
				else
				{
					nr = JString.ValueOf(++lastNoNumber[0]);
					// The generated number is written back to DATA_NUMBER on the target.
					target.SetAttribute(XhtmlTags.DATA_NUMBER, nr);
				}
			}
			note.nr = nr;
			// write the reference marker into the content
			RallaLix.Engine.Html.Engine.Dom.Element referenceElement = new RallaLix.Engine.Html.Engine.Dom.Element
				(referenceTag);
			if (directiveParent != null)
			{
				// The href joins HREF_PREFIX with the same natureTag + "N" + nr text that becomes
				// the destination's id below.
				referenceElement.SetAttribute(XhtmlTags.HREF, XhtmlTags.HREF_PREFIX + natureTag 
					+ "N" + nr);
				referenceElement.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(nr));
				// Inserting at the target's sibling index places the marker immediately before the
				// target.
				directiveParent.InsertChild(target.GetSiblingIndex(), referenceElement);
			}
			note.refElement = referenceElement;
			// destination of the reference
			RallaLix.Engine.Html.Engine.Dom.Element destination = new RallaLix.Engine.Html.Engine.Dom.Element
				(destinationTag);
			destination.SetAttribute(XhtmlTags.ID, natureTag + "N" + nr);
			destination.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(nr));
			// The destination becomes the target's first child, so the note content begins with
			// its number.
			target.InsertChild(0, destination);
			return note;
		}

		/// <summary>
		/// Registers the h1–h6 headings with their destinations and fills an empty
		/// &lt;pd4ml:toc&gt; with one bookmark entry per heading.
		/// </summary>
		private void CollectToc(RallaLix.Engine.Html.Engine.Dom.Document doc)
		{
			if (doc.GetBody() == null)
			{
				return;
			}
			List<RallaLix.Engine.Html.Engine.Dom.Element> headingTargets = new ArrayList<RallaLix.Engine.Html.Engine.Dom.Element
				>();
			RallaLix.Engine.Html.Engine.Dom.Element[] tocElement = new RallaLix.Engine.Html.Engine.Dom.Element
				[1];
			doc.Traverse(new Anon_NodeVisitor_4(this, headingTargets, tocElement));
			// Only generated ids consume the counter. Headings [h1 id="a", h2, h2] get "a", then
			// TOCDESTPREFIX + 0, then TOCDESTPREFIX + 1.
			int destCounter = 0;
			for (int i = 0; i < headingTargets.Size(); i++)
			{
				RallaLix.Engine.Html.Engine.Dom.Element heading = headingTargets.Get(i);
				Pd4mlExtensions.TocHeading entry = new Pd4mlExtensions.TocHeading();
				entry.element = heading;
				// The second character of the tag name minus '0' gives the level. This works
				// because only h1–h6 were collected.
				entry.level = JString.CharAt(heading.GetTagName(), 1) - '0';
				entry.caption = JString.Trim(heading.GetTextContent());
				entry.noPageNumber = JString.EqualsIgnoreCase(XhtmlTags.NOPAGENR, heading.GetAttribute
					(XhtmlTags.DATA_ITEMS));
				string dest = heading.GetId();
				if (dest == null || JString.Length(dest) == 0)
				{
					dest = XhtmlTags.TOCDESTPREFIX + destCounter++;
					heading.SetAttribute(XhtmlTags.ID, dest);
				}
				entry.destId = dest;
				tocHeadings.Add(entry);
			}
			// The toc is left alone when none was found, when it already has children (authored
			// content is kept), or when there are no headings.
			if (tocElement[0] == null || tocElement[0].HasChildren() || tocHeadings.IsEmpty())
			{
				return;
			}
			RallaLix.Engine.Html.Engine.Dom.Element toc = tocElement[0];
			// digits defaults to 3, and values below 1 act as 1. For example, digits="5" gives the
			// placeholder "#####".
			int digits = ParseInt(toc.GetAttribute(XhtmlTags.DIGITS), 3);
			bool noArabicNumber = toc.HasAttribute(XhtmlTags.NOPAGENR);
			// placeholder text of the page numbers
			StringBuilder arabic = new StringBuilder(JMath.Max(1, digits));
			for (int d = 0; d < JMath.Max(1, digits); d++)
			{
				arabic.Append('#');
			}
			// table of contents: one bookmark per entry
			for (int i_1 = 0; i_1 < tocHeadings.Size(); i_1++)
			{
				Pd4mlExtensions.TocHeading entry = tocHeadings.Get(i_1);
				// The toc-wide NOPAGENR attribute suppresses the page number for all entries; an
				// entry's own noPageNumber suppresses it for that entry only.
				bool nopagenr = noArabicNumber || entry.noPageNumber;
				// title bookmark
				RallaLix.Engine.Html.Engine.Dom.Element bookmark = new RallaLix.Engine.Html.Engine.Dom.Element
					(XhtmlTags.PD4ML_BOOKMARK);
				// Each entry is built as bookmark > notooltip > span > a, holding the caption plus
				// a spacer. When page numbers are shown, a second notooltip > span > a > pagenr
				// branch follows.
				bookmark.SetAttribute(XhtmlTags.LEVEL, XhtmlTags.TOCDESTPREFIX + entry.level + XhtmlTags
					.TOCVALUELEVEL);
				RallaLix.Engine.Html.Engine.Dom.Element notooltip = new RallaLix.Engine.Html.Engine.Dom.Element
					(XhtmlTags.PD4ML_NOTOOLTIP);
				notooltip.SetAttribute(XhtmlTags.LEVEL, nopagenr ? XhtmlTags.TOCNULLVALUE : XhtmlTags
					.TOCVALUE);
				RallaLix.Engine.Html.Engine.Dom.Element span = new RallaLix.Engine.Html.Engine.Dom.Element
					(XhtmlTags.SPAN);
				span.SetAttribute(XhtmlTags.LEVEL, XhtmlTags.TOCVALUE);
				span.SetAttribute(XhtmlTags.HREF, XhtmlTags.HREF_PREFIX + entry.destId);
				RallaLix.Engine.Html.Engine.Dom.Element aref = new RallaLix.Engine.Html.Engine.Dom.Element
					(XhtmlTags.A);
				aref.SetAttribute(XhtmlTags.LEVEL, XhtmlTags.TOCDESTPREFIX + entry.level + XhtmlTags
					.TOCVALUENPN);
				aref.SetAttribute(XhtmlTags.HREF, XhtmlTags.HREF_PREFIX + entry.destId);
				aref.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(entry.caption));
				if (!nopagenr)
				{
					aref.AppendChild(new RallaLix.Engine.Html.Engine.Dom.Element(XhtmlTags.PD4ML_SPACER
						));
				}
				span.AppendChild(aref);
				notooltip.AppendChild(span);
				bookmark.AppendChild(notooltip);
				// page number
				if (!nopagenr)
				{
					RallaLix.Engine.Html.Engine.Dom.Element notooltip2 = new RallaLix.Engine.Html.Engine.Dom.Element
						(XhtmlTags.PD4ML_NOTOOLTIP);
					notooltip2.SetAttribute(XhtmlTags.LEVEL, XhtmlTags.TOCGENERATED);
					RallaLix.Engine.Html.Engine.Dom.Element span2 = new RallaLix.Engine.Html.Engine.Dom.Element
						(XhtmlTags.SPAN);
					span2.SetAttribute(XhtmlTags.LEVEL, XhtmlTags.TOCVALUE);
					span2.SetAttribute(XhtmlTags.HREF, XhtmlTags.HREF_PREFIX + entry.destId);
					RallaLix.Engine.Html.Engine.Dom.Element aref2 = new RallaLix.Engine.Html.Engine.Dom.Element
						(XhtmlTags.A);
					aref2.SetAttribute(XhtmlTags.LEVEL, XhtmlTags.TOCDESTPREFIX + entry.level + XhtmlTags
						.TOCVALUEPAGENR);
					aref2.SetAttribute(XhtmlTags.HREF, XhtmlTags.HREF_PREFIX + entry.destId);
					RallaLix.Engine.Html.Engine.Dom.Element pagenr = new RallaLix.Engine.Html.Engine.Dom.Element
						(XhtmlTags.PD4ML_PAGENR);
					// The pagenr's "N" attribute carries the heading's destination id, tying the
					// placeholder to that heading.
					pagenr.SetAttribute("N", entry.destId);
					pagenr.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(arabic.ToString()
						));
					aref2.AppendChild(pagenr);
					span2.AppendChild(aref2);
					notooltip2.AppendChild(span2);
					bookmark.AppendChild(notooltip2);
				}
				toc.AppendChild(bookmark);
			}
		}

		/// <summary>
		/// Locates the &lt;pd4ml:pagenr&gt; references, gives them a text so a broken reference
		/// still shows something, and registers them.
		/// </summary>
		private void CollectPageNumbers(RallaLix.Engine.Html.Engine.Dom.Document doc)
		{
			if (doc.GetBody() == null)
			{
				return;
			}
			List<RallaLix.Engine.Html.Engine.Dom.Element> targets = new ArrayList<RallaLix.Engine.Html.Engine.Dom.Element
				>();
			doc.Traverse(new Anon_NodeVisitor_5(this, targets));
			for (int i = 0; i < targets.Size(); i++)
			{
				RallaLix.Engine.Html.Engine.Dom.Element pagenr = targets.Get(i);
				// Only empty references receive the PAGENUMBER text. Authored content inside the
				// element is kept.
				if (!pagenr.HasChildren())
				{
					pagenr.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(XhtmlTags.PAGENUMBER
						));
				}
				Pd4mlExtensions.PageNumberRef reference = new Pd4mlExtensions.PageNumberRef();
				reference.element = pagenr;
				reference.of = NullIfEmpty(pagenr.GetAttribute(XhtmlTags.DATA_OF));
				pageNumbers.Add(reference);
			}
		}

		private void CollectDirective(RallaLix.Engine.Html.Engine.Dom.Element c)
		{
			string tag = c.GetTagName();
			// Elements whose tag Pd4mlTags.IsPd4mlTag rejects return at once, before any
			// comparison below.
			if (!Pd4mlTags.IsPd4mlTag(tag))
			{
				return;
			}
			if (JString.Equals(tag, XhtmlTags.PD4ML_ATTACHMENT))
			{
				Pd4mlExtensions.Attachment item = new Pd4mlExtensions.Attachment();
				item.element = c;
				item.description = c.GetAttribute(XhtmlTags.DESCRIPTION, JString.EmptyString);
				item.src = c.GetAttribute(XhtmlTags.SRC, JString.EmptyString);
				item.name = NullIfEmpty(c.GetAttribute(XhtmlTags.NAME));
				// The icon value is trimmed. A lower-cased copy drives the area and
				// documentLevelXml checks, while ParseIcon receives the trimmed original.
				string iconValue = JString.Trim(c.GetAttribute(XhtmlTags.ICON, JString.EmptyString
					));
				string iconLower = JString.ToLowerCase(iconValue, Locale.ENGLISH);
				item.area = JString.Equals(iconLower, "area");
				item.documentLevelXml = JString.StartsWith(iconLower, "z:") || JString.StartsWith
					(iconLower, "xdp:");
				item.icon = ParseIcon(iconValue);
				// without src the text content is the source
				if (JString.Length(item.src) == 0 && !item.documentLevelXml)
				{
					string content = c.GetTextContent();
					item.src = content == null ? JString.EmptyString : JString.Trim(content);
				}
				if (item.area)
				{
					// ParsePixels turns "120px" into 120 and anything unparsable into -1.
					item.areaWidth = ParsePixels(c.GetAttribute(XhtmlTags.WIDTH), -1);
					item.areaHeight = ParsePixels(c.GetAttribute(XhtmlTags.HEIGHT), -1);
				}
				attachments.Add(item);
			}
			else
			{
				// Bookmarks are matched against PD4ML__BOOKMARK, the slots-backed name, not the
				// PD4ML_BOOKMARK constant.
				if (JString.Equals(tag, XhtmlTags.PD4ML__BOOKMARK))
				{
					Pd4mlExtensions.Bookmark item = new Pd4mlExtensions.Bookmark();
					item.element = c;
					item.name = c.GetAttribute(XhtmlTags.NAME, JString.EmptyString);
					item.href = c.GetAttribute(XhtmlTags.HREF, JString.EmptyString);
					bookmarks.Add(item);
				}
				else
				{
					if (JString.Equals(tag, XhtmlTags.PD4ML_PAGE_BREAK))
					{
						pageBreaks.Add(ParsePageBreak(c));
					}
					else
					{
						// The note tags and the tags CreateNote generates (DT, DD and the
						// reference tags) are skipped here, because CollectNotes already recorded
						// the notes.
						if (JString.Equals(tag, XhtmlTags.PD4ML_FOOTNOTE) || JString.Equals(tag, XhtmlTags
							.PD4ML_ENDNOTE) || JString.Equals(tag, XhtmlTags.DT) || JString.Equals(tag, XhtmlTags
							.PD4ML_FOOTNOTE_REF) || JString.Equals(tag, XhtmlTags.DD) || JString.Equals(tag, XhtmlTags
							.PD4ML_ENDNOTE_REF))
						{
							// the notes are handled by CollectNotes(Dom.Document)
						}
						else
						{
							if (JString.Equals(tag, XhtmlTags.PD4ML_FOOTNOTE_COLLECTION) || JString.Equals(tag
								, XhtmlTags.PD4ML_ENDNOTE_COLLECTION))
							{
								// the captions are handled by CollectNotes(Dom.Document)
							}
							else
							{
								if (JString.Equals(tag, XhtmlTags.PD4ML_HEADER) || JString.Equals(tag, XhtmlTags
									.PD4ML_FOOTER) || JString.Equals(tag, XhtmlTags.PD4ML_BACKGROUND))
								{
									Pd4mlExtensions.PageArea item = new Pd4mlExtensions.PageArea();
									item.element = c;
									// HEADER and FOOTER are tested explicitly. Every other tag
									// that reaches this branch can only be the background tag.
									item.kind = JString.Equals(tag, XhtmlTags.PD4ML_HEADER) ? Pd4mlExtensions.PageArea.Kind.HEADER
										 : (JString.Equals(tag, XhtmlTags.PD4ML_FOOTER) ? Pd4mlExtensions.PageArea.Kind.FOOTER : Pd4mlExtensions.PageArea.
										Kind.BACKGROUND);
									item.scope = NullIfEmpty(c.GetAttribute(XhtmlTags.SCOPE));
									item.height = NullIfEmpty(c.GetAttribute(XhtmlTags.HEIGHT));
									item.width = NullIfEmpty(c.GetAttribute(XhtmlTags.WIDTH));
									item.style = c.GetAttribute(XhtmlTags.STYLE, JString.EmptyString);
									item.injected = c.HasAttribute(XhtmlTags.DATA_INJECTED);
									pageAreas.Add(item);
								}
								else
								{
									if (JString.Equals(tag, XhtmlTags.PD4ML_WATERMARK))
									{
										watermarks.Add(ParseWatermark(c));
									}
									else
									{
										if (JString.Equals(tag, XhtmlTags.PD4ML_TABLEOFCONTENTS))
										{
											Pd4mlExtensions.Toc item = new Pd4mlExtensions.Toc();
											item.element = c;
											// The page-number correction defaults to 0 when the
											// attribute is missing or not an integer.
											item.pncorr = ParseInt(c.GetAttribute(XhtmlTags.PG_CORR), 0);
											tocs.Add(item);
										}
										else
										{
											// Recognised directive tags that match none of these
											// branches are not recorded.
											if (JString.Equals(tag, XhtmlTags.PD4ML_INCLUDE))
											{
												Pd4mlExtensions.Include item = new Pd4mlExtensions.Include();
												item.element = c;
												item.src = c.GetAttribute(XhtmlTags.SRC, JString.EmptyString);
												item.dynvalue = c.GetAttribute(XhtmlTags.DYNVALUE, JString.EmptyString);
												item.dynblock = c.GetAttribute(XhtmlTags.DYNBLOCK, JString.EmptyString);
												includes.Add(item);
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

		/// <summary>
		/// Parses a &lt;pd4ml:page-break&gt; element.
		/// </summary>
		/// <remarks>
		/// Parses a &lt;pd4ml:page-break&gt; element. Unknown entries and malformed numbers are
		/// ignored so that malformed author markup does not abort the rendering process.
		/// </remarks>
		public static Pd4mlExtensions.PageBreak ParseBreak(RallaLix.Engine.Html.Engine.Dom.Element
			 e)
		{
			// A public entry point to the same parsing used for page breaks during Collect.
			return ParsePageBreak(e);
		}

		/// <summary>
		/// Parses a &lt;pd4ml:watermark&gt; element: every style item is optional and unknown entries
		/// are ignored.
		/// </summary>
		/// <remarks>
		/// Parses a &lt;pd4ml:watermark&gt; element: every style item is optional and unknown entries
		/// are ignored.
		/// </remarks>
		private static Pd4mlExtensions.Watermark ParseWatermark(RallaLix.Engine.Html.Engine.Dom.Element
			 c)
		{
			Pd4mlExtensions.Watermark item = new Pd4mlExtensions.Watermark() { element = c, scope
				 = NullIfEmpty(c.GetAttribute(XhtmlTags.SCOPE)) };
			// Style keys are lower-cased by ParseStyleMap, so "Left" and "left" match. For
			// example, "Left: 10px; opacity: 50%" gives left 10 and opacity 0.5, with the other
			// fields at their defaults.
			Map<string, string> style = ParseStyleMap(c.GetAttribute(XhtmlTags.STYLE));
			item.left = ParseFloat(style.Get(XhtmlTags.LEFT), 0);
			item.top = ParseFloat(style.Get(XhtmlTags.TOP), 0);
			item.angle = ParseFloat(style.Get(XhtmlTags.ANGLE), 0);
			item.scale = ParseFloat(style.Get(XhtmlTags.SCALE), 1);
			item.opacity = ParseFloat(style.Get("opacity"), 1);
			string media = style.Get(XhtmlTags.MEDIA);
			item.media = media == null ? JString.EmptyString : media;
			return item;
		}

		/// <returns>the style string as a map with lower case keys; an empty map for null.</returns>
		private static Map<string, string> ParseStyleMap(string style)
		{
			Map<string, string> result = new LinkedHashMap<string, string>(4);
			if (style == null)
			{
				return result;
			}
			// Entries are split on ";" and each one at its first ":", so "a:b:c" gives key "a" and
			// value "b:c".
			string[] pairs = JString.Split(style, ";");
			for (int i = 0; i < pairs.Length; i++)
			{
				int separator = JString.IndexOf(pairs[i], ':');
				// Entries without a colon, or whose colon comes first, are skipped.
				if (separator <= 0)
				{
					continue;
				}
				string key = JString.ToLowerCase(JString.Trim(JString.Substring(pairs[i], 0, separator
					)), Locale.ENGLISH);
				string value = JString.Trim(JString.Substring(pairs[i], separator + 1));
				if (JString.Length(key) > 0)
				{
					// Values keep their case. A repeated key overwrites the earlier value, and the
					// map keeps first-insertion order.
					result.Put(key, value);
				}
			}
			return result;
		}

		/// <summary>Parses a float value, optionally suffixed with "%", "px" or "pt"; percentages are returned in fractions.
		/// 	</summary>
		/// <remarks>Parses a float value, optionally suffixed with "%", "px" or "pt"; percentages are returned in fractions.
		/// 	</remarks>
		private static float ParseFloat(string value, float fallback)
		{
			if (value == null)
			{
				return fallback;
			}
			string trimmed = JString.Trim(value);
			// Only one suffix is removed, with "%" tested first and then "px" and "pt". "12pt"
			// yields 12 with no unit conversion.
			bool percent = JString.EndsWith(trimmed, "%");
			if (percent)
			{
				trimmed = JString.Trim(JString.Substring(trimmed, 0, JString.Length(trimmed) - 1)
					);
			}
			else
			{
				if (JString.EndsWith(trimmed, "px"))
				{
					trimmed = JString.Trim(JString.Substring(trimmed, 0, JString.Length(trimmed) - 2
						));
				}
				else
				{
					if (JString.EndsWith(trimmed, "pt"))
					{
						trimmed = JString.Trim(JString.Substring(trimmed, 0, JString.Length(trimmed) - 2)
							);
					}
				}
			}
			try
			{
				float result = JFloat.ParseFloat(trimmed);
				// A percentage is divided by 100, so "50%" yields 0.5.
				return percent ? result / 100 : result;
			}
			catch (NumberFormatException)
			{
				return fallback;
			}
		}

		/// <summary>Parses a &lt;pd4ml:page-break&gt; element, optionally conditional on one of its style attributes.
		/// 	</summary>
		/// <remarks>Parses a &lt;pd4ml:page-break&gt; element, optionally conditional on one of its style attributes.
		/// 	</remarks>
		private static Pd4mlExtensions.PageBreak ParsePageBreak(RallaLix.Engine.Html.Engine.Dom.Element
			 c)
		{
			Pd4mlExtensions.PageBreak item = new Pd4mlExtensions.PageBreak();
			item.element = c;
			item.ifSpaceBelowLessThan = ParsePixels(c.GetAttribute(XhtmlTags.IF_SPACE_BELOW_LESS_THAN
				), -1);
			// The style is consulted only when the attribute result is negative. That covers a
			// missing or unparsable attribute and also an explicit negative value.
			if (item.ifSpaceBelowLessThan < 0)
			{
				Map<string, string> style = ParseStyleMap(c.GetAttribute(XhtmlTags.STYLE));
				item.ifSpaceBelowLessThan = ParseFloat(style.Get(XhtmlTags.IF_SPACE_BELOW_LESS_THAN
					), -1);
			}
			string htmlWidth = c.GetAttribute(XhtmlTags.HTML_WIDTH);
			if (htmlWidth != null && JString.Length(htmlWidth) > 0)
			{
				// "reset" is matched ignoring case and surrounding whitespace. Any other value is
				// parsed as pixels, leaving -1 on failure.
				if (JString.EqualsIgnoreCase(JString.Trim(htmlWidth), "reset"))
				{
					item.htmlWidthReset = true;
				}
				else
				{
					item.htmlWidth = ParsePixels(htmlWidth, -1);
				}
			}
			string format = c.GetAttribute(XhtmlTags.FORMAT);
			if (format != null && JString.Length(format) > 0)
			{
				string lower = JString.ToLowerCase(JString.Trim(format), Locale.ENGLISH);
				if (JString.Equals(lower, "reset"))
				{
					item.resetPageFormat = true;
				}
				else
				{
					string[] parts = JString.Split(lower, ",");
					// Only the first two comma-separated tokens are read. "a4, landscape" sets a
					// size and an orientation, and a third token is ignored. A later size token
					// overwrites an earlier one.
					for (int k = 0; k < JMath.Min(2, parts.Length); k++)
					{
						string part = JString.Trim(parts[k]);
						if (JString.Equals(part, "rotate"))
						{
							item.rotate = true;
						}
						else
						{
							if (JString.Equals(part, "portrait") || JString.Equals(part, "landscape"))
							{
								item.orientation = part;
							}
							else
							{
								float[] size = ParsePageSize(part);
								if (size != null)
								{
									item.pageWidth = size[0];
									item.pageHeight = size[1];
								}
							}
						}
					}
				}
			}
			string next = c.GetAttribute(XhtmlTags.NEXT);
			if (next != null && JString.Length(next) > 0)
			{
				string nextValue = JString.ToLowerCase(JString.Trim(next), Locale.ENGLISH);
				// Only "odd" and "even", compared in lower case, are stored.
				if (JString.Equals(nextValue, XhtmlTags.ODD) || JString.Equals(nextValue, XhtmlTags
					.EVEN))
				{
					item.next = nextValue;
				}
			}
			item.pageCounter = ParseInt(c.GetAttribute(XhtmlTags.PAGE_COUNTER), -1);
			return item;
		}

		/// <summary>
		/// Parses a page format token like <c>595x842</c> or <c>A4</c>.
		/// </summary>
		/// <remarks>
		/// Parses a page format token like <c>595x842</c> or <c>A4</c>.
		/// </remarks>
		private static float[] ParsePageSize(string value)
		{
			// The WxH form is tried only when an "x" follows the first character, the token does
			// not end in px, pt or %, and it is not a named format (a name may itself contain an
			// x).
			if ((JString.IndexOf(value, 'x') > 0 && !JString.EndsWith(value, "px") && !JString
				.EndsWith(value, "pt") && !JString.EndsWith(value, "%")) && !IsSizeFormatName(value
				))
			{
				int xIndex = JString.IndexOf(value, 'x');
				try
				{
					float width = JFloat.ParseFloat(JString.Trim(JString.Substring(value, 0, xIndex))
						);
					float height = JFloat.ParseFloat(JString.Trim(JString.Substring(value, xIndex + 
						1)));
					// Both dimensions must be positive. "595x842" yields [595, 842], while "0x842"
					// yields null.
					return width > 0 && height > 0 ? new float[] { width, height } : null;
				}
				catch (NumberFormatException)
				{
					return null;
				}
			}
			RallaLix.Engine.Html.Engine.Paged.PageSize size = RallaLix.Engine.Html.Engine.Paged.PageSize
				.Parse(value);
			if (size == null)
			{
				return null;
			}
			// sizes are given in pixels at 96 DPI, the rest of the API works in points
			float pixel2Point = 0.75f;
			return new float[] { size.GetWidth() * pixel2Point, size.GetHeight() * pixel2Point
				 };
		}

		private static bool IsSizeFormatName(string value)
		{
			return RallaLix.Engine.Html.Engine.Paged.PageSize.IsNamedFormat(value);
		}

		private static Pd4mlExtensions.Attachment.Icon? ParseIcon(string value)
		{
			// A null value is treated as empty, and the comparisons are case-insensitive, so
			// "PaperClip" matches.
			string lower = value == null ? JString.EmptyString : JString.ToLowerCase(JString.Trim
				(value), Locale.ENGLISH);
			if (JString.Equals(lower, "graph"))
			{
				return Pd4mlExtensions.Attachment.Icon.GRAPH;
			}
			if (JString.Equals(lower, "paperclip"))
			{
				return Pd4mlExtensions.Attachment.Icon.PAPERCLIP;
			}
			if (JString.Equals(lower, "pushpin"))
			{
				return Pd4mlExtensions.Attachment.Icon.PUSHPIN;
			}
			// empty and unknown values are "Tag"
			return Pd4mlExtensions.Attachment.Icon.TAG;
		}

		private static string NullIfEmpty(string value)
		{
			return value == null || JString.Length(value) == 0 ? null : value;
		}

		private static float ParsePixels(string value, float fallback)
		{
			if (value == null)
			{
				return fallback;
			}
			try
			{
				// Every "px" occurrence is removed, not only a trailing one. " 12px " yields 12,
				// and a value that still fails to parse returns the fallback.
				return JFloat.ParseFloat(JString.Replace(JString.Trim(value), "px", JString.EmptyString
					));
			}
			catch (NumberFormatException)
			{
				return fallback;
			}
		}

		private static int ParseInt(string value, int fallback)
		{
			if (value == null)
			{
				return fallback;
			}
			try
			{
				// Surrounding whitespace is trimmed, so " 4 " yields 4. A missing or malformed
				// value returns the fallback.
				return JInteger.ParseInt(JString.Trim(value));
			}
			catch (NumberFormatException)
			{
				return fallback;
			}
		}

		public override string ToString()
		{
			// The counts cover the same nine lists as Size. pageAreas is printed under the label
			// "headertextareas".
			return "Pd4mlExtensions[attachments=" + attachments.Size() + ", bookmarks=" + bookmarks.Size() 
				+ ", pagebreaks=" + pageBreaks.Size() + ", footnotes=" + footnotes.Size() + ", endnotes=" + endnotes
				.Size() + ", headertextareas=" + pageAreas.Size() + ", watermarks=" + watermarks.Size() + ", toc="
				 + tocs.Size() + ", includes=" + includes.Size() + "]";
		}
	}
}

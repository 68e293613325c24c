using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Paged
{
    /// <summary>Paged rendering page containing a PageSize describing the size of the page, as well as start and end pixel offset in the body.</summary>
    /// <remarks>The <c>start</c> variable is inclusive, the <c>end</c> variable is exclusive.</remarks>
    public class Page
    {
        /// <summary>
        /// Position in the page list, separate from the displayed number.
        /// </summary>
        private readonly int index;

        private readonly int number;

        private readonly float contentTop;

        private readonly float contentBottom;

        private readonly PageSize size;

        private readonly bool blank;

        private readonly int segment;

        /// <summary>
        /// Never null; SetFootnotes also maps null to an empty list.
        /// </summary>
        private Java.Util.List<Pd4mlExtensions.Note> footnotes = Collections.EmptyList<Pd4mlExtensions.Note>();

        private float footnotesHeight;

        private float endnoteSliceTop;

        private float endnoteSliceHeight;

        private float repeatedHeaderTop;

        private float repeatedHeaderHeight;

        private float physicalContentWidth;

        /// <summary>
        /// Empty, not null, means unnamed; SetPageName keeps that rule.
        /// </summary>
        private string pageName = "";

        private PageSize pageBox;

        /// <summary>
        /// -1 marks a page outside multicolumn layout.
        /// </summary>
        private int column = -1;

        /// <summary>
        /// Segment defaults to 0.
        /// </summary>
        public Page(int index, int number, float contentTop, float contentBottom, PageSize size, bool blank) : this(index, number, contentTop, contentBottom, size, blank, 0)
        {
        }

        public Page(int index, int number, float contentTop, float contentBottom, PageSize size, bool blank, int segment)
        {
            this.index = index;
            this.number = number;
            this.contentTop = contentTop;
            this.contentBottom = contentBottom;
            this.size = size;
            this.blank = blank;
            this.segment = segment;
        }

        public virtual int GetSegmentIndex()
        {
            return segment;
        }

        /// <returns>Zero-based index of this page in the <c>RootBox.getPages()</c> list. This number is independent on page numbering set via @page rules.</returns>
        public virtual int GetIndex()
        {
            return this.index;
        }

        /// <returns>Number of this page from 1. If there is no @page rule it returns <c>index + 1</c>.</returns>
        public virtual int GetNumber()
        {
            return number;
        }

        /// <returns>The page name assigned by a @page rule (e.g. <c>@page landscape</c>) or the empty string if the page is not named</returns>
        public virtual string GetPageName()
        {
            return pageName;
        }

        /// <summary>Sets the page name, <code>null</code> or an empty string means unnamed.</summary>
        public virtual void SetPageName(string pageName)
        {
            this.pageName = pageName == null ? "" : pageName;
        }

        /// <summary>The page box (the size and the margins) of this page.</summary>
        /// <remarks>It equals to <c>getSize()</c> unless the @page rule has assigned another or the page is of different page size selected by page-name</remarks>
        public virtual PageSize GetPageBox()
        {
            // Falls back to the size given at construction until a page box is set.
            if (pageBox == null)
            {
                return size;
            }
            return pageBox;
        }

        public virtual void SetPageBox(PageSize pageBox)
        {
            this.pageBox = pageBox;
        }

        /// <returns>The column this page belongs to, or -1 if the page is not a part of multicolumn layout</returns>
        public virtual int GetColumn()
        {
            return column;
        }

        public virtual void SetColumn(int column)
        {
            this.column = column;
        }

        /// <returns>The pixel position of the top edge of this page within the root box (i.e. in document coordinates).</returns>
        public virtual float GetContentTop()
        {
            return contentTop;
        }

        /// <returns>The pixel position of the bottom edge of this page within the root box (i.e. in document coordinates).</returns>
        public virtual float GetContentBottom()
        {
            return contentBottom;
        }

        /// <returns>The height of the content of this page, i.e. <c>getContentBottom() - getContentTop()</c>.</returns>
        public virtual float GetContentHeight()
        {
            // Clamped so reversed bounds give 0, never a negative height.
            return JMath.Max(0f, contentBottom - contentTop);
        }

        /// <returns>The page size of this page.</returns>
        public virtual PageSize GetSize()
        {
            return size;
        }

        /// <returns>True if this page does not contain any part of the document.</returns>
        public virtual bool IsBlank()
        {
            return blank;
        }

        /// <summary>Sets the footnotes placed at the bottom of this page.</summary>
        public virtual void SetFootnotes(Java.Util.List<Pd4mlExtensions.Note> footnotes, float footnotesHeight)
        {
            this.footnotes = footnotes == null ? Collections.EmptyList<Pd4mlExtensions.Note>() : footnotes;
            this.footnotesHeight = footnotesHeight;
        }

        public virtual Java.Util.List<Pd4mlExtensions.Note> GetFootnotes()
        {
            return footnotes;
        }

        /// <returns>The vertical space the footnotes take at the bottom of this page.</returns>
        public virtual float GetFootnotesHeight()
        {
            return footnotesHeight;
        }

        /// <summary>Sets the vertical range of the endnote stream (in document coordinates) drawn on this page.</summary>
        public virtual void SetEndnoteSlice(float top, float height)
        {
            endnoteSliceTop = top;
            endnoteSliceHeight = height;
        }

        /// <returns>The top edge of the endnote stream drawn on this page.</returns>
        public virtual float GetEndnoteSliceTop()
        {
            return endnoteSliceTop;
        }

        /// <returns>The height of the endnote stream slice drawn on this page.</returns>
        public virtual float GetEndnoteSliceHeight()
        {
            return endnoteSliceHeight;
        }

        /// <summary>Sets the vertical range of the table header repeated at the top of this page (0 if none).</summary>
        public virtual void SetRepeatedHeader(float top, float height)
        {
            repeatedHeaderTop = top;
            repeatedHeaderHeight = height;
        }

        /// <returns>The top edge of the table header repeated on this page.</returns>
        public virtual float GetRepeatedHeaderTop()
        {
            return repeatedHeaderTop;
        }

        /// <returns>The height of the table header repeated on this page.</returns>
        public virtual float GetRepeatedHeaderHeight()
        {
            return repeatedHeaderHeight;
        }

        /// <summary>Sets the content width of a multicolumn physical page (0 for a regular page, that uses the page box).</summary>
        public virtual void SetPhysicalContentWidth(float physicalContentWidth)
        {
            this.physicalContentWidth = physicalContentWidth;
        }

        /// <returns>The content width of this page - the width of a physical page in multicolumn layout, the page box width otherwise.</returns>
        public virtual float GetPhysicalContentWidth()
        {
            // A value of zero, negative or NaN means not set, so the page box content width is
            // used.
            if (!(physicalContentWidth > 0f))
            {
                return GetPageBox().GetContentWidth();
            }
            return physicalContentWidth;
        }

        /// <returns>The page width in pixels.</returns>
        public virtual int GetPixelWidth()
        {
            // Rounded and clamped to at least 1, so a zero-width size still gives a usable raster
            // width.
            return JMath.Max(1, JMath.Round(size.GetWidth()));
        }

        /// <returns>The page height in pixels.</returns>
        public virtual int GetPixelHeight()
        {
            // Same rounding and minimum of 1 as the width.
            return JMath.Max(1, JMath.Round(size.GetHeight()));
        }

        public override string ToString()
        {
            return "Page " + number + " [" + JString.ValueOf(contentTop) + ", " + JString.ValueOf(contentBottom) + "] " + size + (blank ? " blank" : "");
        }
    }
}

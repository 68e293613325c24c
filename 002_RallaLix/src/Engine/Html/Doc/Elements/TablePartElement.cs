/*
 * Base for table parts that adds an implicit flag fixed at construction and a lookup of the
 * nearest enclosing table.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public class TablePartElement : BlockElement
    {
        /// <summary>
        /// Set only by the constructor and reported by IsImplicit.
        /// </summary>
        private bool isImplicit;

        protected internal TablePartElement(BranchElement parent, Style props,
                                            HtmlTag tag, CSSName disp,
                                            Document document, bool implicit_)
            : base(parent, props, tag, disp, document)
        {
            isImplicit = implicit_;
        }

        /// <summary>
        /// Starts at the parent rather than this element and walks all the way up. It returns null
        /// when no ancestor is a TableElement, since casting null yields null.
        /// </summary>
        protected internal TableElement FindParentTable()
        {
            HtmlElement node = GetParent();
            while (node != null && !(node is TableElement))
            {
                node = node.GetParent();
            }
            return (TableElement)node;
        }

        public override bool IsImplicit()
        {
            return isImplicit;
        }
    }
}

/*
 * A block element for table captions that passes its display value through; TableElement finds it
 * by this type.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
namespace RallaLix.Engine.Html.Doc.Elements
{
    public class TableCaptionElement : BlockElement
    {
        public TableCaptionElement(BranchElement parent, Style props, HtmlTag tag, CSSName disp, 
            Document document) : base(parent, props, tag, disp, document)
        {

        }
    }
}

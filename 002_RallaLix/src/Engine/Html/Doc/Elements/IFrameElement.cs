/*
 * A block element whose Dump ignores the mode and returns only ToString, so its dump lists no
 * children.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
namespace RallaLix.Engine.Html.Doc.Elements
{
    public class IFrameElement : BlockElement
    {
        public IFrameElement(BranchElement parent, Style props, HtmlTag tag, CSSName disp, Document document)
            : base(parent, props, tag, disp, document)
        {
        }

        public override string Dump(int mode)
        {
            return ToString();
        }
    }
}

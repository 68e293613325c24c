/*
 * A column table part whose span is read once in the constructor, with a default of 1 when the
 * attribute is absent. SetSpan raises any value below 1 to 1.
 */
using baa;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public sealed class TableColElement : TablePartElement
    {
        private int span;

        public TableColElement(BranchElement parent, Style props, HtmlTag tag, CSSName disp, Document
             document, bool implicit_) : base(parent, props, tag, disp, document, implicit_)
        {
            span = this.Style().GetIntAttributeValue(bgq.aPN(), 1);
        }

        public int Span()
        {
            return span;
        }

        public void SetSpan(int n)
        {
            span = JMath.Max(1, n);
        }
    }
}

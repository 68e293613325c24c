/*
 * An element that has no children. It reports itself as a leaf, answers every child query with
 * null, zero or false, ignores AddChild, and returns a fixed string as its content.
 */
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine;
using baa;
namespace RallaLix.Engine.Html.Doc.Elements
{
    public class LeafElement : AbstractElement
    {
        public LeafElement(BranchElement parent, Style props, HtmlTag tag, Document document)
            : base(parent, props, tag, document)
        {
        }

        public override bool IsLeaf()
        {
            return true;
        }

        /// <summary>
        /// Returns null for any index, even a negative one, rather than throwing.
        /// </summary>
        public override Element GetChildAt(int index)
        {
            return null;
        }

        public override int GetChildCount()
        {
            return 0;
        }

        public override bool HasChildTags()
        {
            return false;
        }

        /// <summary>
        /// Returns null, not an empty vector, so a caller that iterates the result needs a null
        /// check first.
        /// </summary>
        public override Vector<Element> GetChildren()
        {
            return null;
        }

        public override void AddChild(Element child)
        {
            // nothing
        }

        public override string GetContent()
        {
            return bgq.M();
        }
    }
}

/*
 * Checks width arithmetic in the HTML layout renderers using a stub block whose width, min-width
 * and style are fixed, so each result depends only on the numbers passed in.
 */
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Util;
using Xunit;

namespace RallaLix.Tests
{
    public class RenderTests
    {
        /// <summary>
        /// Style whose only override reports an UNDEFINED flex-basis.
        /// </summary>
        private sealed class AutoBasisStyle : Style
        {
            public override Length FlexBasis() => Length.UNDEFINED;
        }

        // A block without element whose width, min-width and style are given directly.
        private sealed class SizedBlock : BlockRenderer
        {
            private readonly Length w, minW;
            public SizedBlock(Length width, Length minWidth) : base(null) { w = width; minW = minWidth; }
            public override Length GetWidthObj() => w;
            public override Length GetMinWidthObj() => minW;
            public override bool IsBoxSized() => false;
            public override Style Style() => new AutoBasisStyle();
            public override bool IsTBRL() => false;
            public override bool IsBody() => false;
            public override bool HasCyclicPercentMinWidth() => false;
        }

        [Fact]
        public void PercentBaseOfABlockRowUndoesTheItemPercentOnce()
        {
            var row = new BlockRowRenderer(null, new LayoutRect(0, 0, 400, 20), false, 0);
            row.item = new SizedBlock(Length.Instance(Length.Type.Percent, 0.5), Length.UNDEFINED);
            row.contentWidth = 200;
            // Item width is 50% and content width is 200, so dividing once by 0.5 gives the base
            // 400; contentWidth itself must stay 200.
            Assert.Equal(400f, row.ComputePercentualBase());
            Assert.Equal(200f, row.contentWidth);
        }

        [Fact]
        public void FlexChildMinWidthIsALowerBoundForItsWidth()
        {
            var flexRow = new FlexRowRenderer(null, new LayoutRect(0, 0, 600, 20), false, 0);
            var child = new SizedBlock(Length.Instance(Length.Type.Fixed, 200), Length.Instance(Length.Type.Fixed, 50));
            // Fixed width 200 is above the 50 minimum, so the minimum leaves it at 200.
            Assert.Equal(200f, flexRow.GetChildWidth(child, 10, 300, 600));
        }

        [Fact]
        public void SmallMinWidthOfAnAutoWidthBlockIsNotTheWholeBase()
        {
            var block = new SizedBlock(Length.UNDEFINED, Length.Instance(Length.Type.Fixed, 50));
            // With auto width, the fixed 50 minimum is returned as is rather than the 800 base.
            Assert.Equal(50, block.GetMinWidth(800));
        }
    }
}

using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using Xunit;

namespace RallaLix.Tests
{
    public class LengthTests
    {
        [Fact]
        public void PercentResolvesAgainstTheBaseAndRoundsHalfAwayFromZero()
        {
            Assert.Equal(100, Length.Instance(Length.Type.Percent, 0.5).ComputeIntValue(200f, 16f, 16f));
            Assert.Equal(-3, Length.Instance(Length.Type.Fixed, -2.5).ComputeIntValue(0f, 16f, 16f));
        }

        [Fact]
        public void EmUsesTheFontSizeTruncatedToWholeUnits()
        {
            Assert.Equal(19.5f, Length.Instance(Length.Type.Relative, 1.5).ComputeValue(0f, 13.6f, 16f));
        }

        [Fact]
        public void MissingLengthCountsAsZero()
        {
            Assert.Equal(0, Length.ComputeIntValue(null, 100f, 16f, 16f));
            Assert.Equal(0f, Length.UNDEFINED.ComputeValue(100f, 16f, 16f));
        }

        [Fact]
        public void LetterPageIsInPointsAndLowerGreekSkipsFinalSigma()
        {
            Assert.Equal(new[] { 612f, 792f }, PageRules.Size(new CssValue.Keyword("letter"), 595f, 842f));
            Assert.Equal("\u03c1.", ListMarker.Text("lower-greek", 17));
            Assert.Equal("\u03c3.", ListMarker.Text("lower-greek", 18));
            Assert.Equal("\u03c9.", ListMarker.Text("lower-greek", 24));
        }

        [Fact]
        public void ListMarkersForZeroAndNegativesArePlainDecimal()
        {
            Assert.Equal("-3.", ListMarker.Text("decimal-leading-zero", -3));
            Assert.Equal("0.", ListMarker.Text("lower-alpha", 0));
            Assert.Equal("-3.", ListMarker.Text("lower-alpha", -3));
        }
    }
}

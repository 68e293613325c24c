using System.Reflection;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using Xunit;

namespace RallaLix.Tests
{
    public class HtmlEngineTests
    {
        [Theory]
        [InlineData("flex")]
        [InlineData("grid")]
        public void BodyFlexOrGridIsBlockified(string display)
        {
            // Compute and BlockifyBodyFlex are not public, so reflection reaches them.
            // BlockifyBodyFlex is invoked with a null target, so it has to stay static for this
            // test to run.
            var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            var matched = new RallaLix.Java.Util.ArrayList<StyleResolver.Matched>();
            matched.Add(new StyleResolver.Matched { property = "display", value = CssValue.Keyword_(display), level = 2 });
            var element = new Element("body");
            var cs = (ComputedStyle)typeof(StyleResolver).GetMethod("Compute", flags).Invoke(new StyleResolver(), new object[] { element, null, matched });
            typeof(StyleResolver).GetMethod("BlockifyBodyFlex", flags).Invoke(null, new object[] { element, cs });
            // Both flex and grid on body must become block.
            Assert.Equal("block", cs.Keyword("display"));
        }
    }
}

using System.Reflection;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Html;
using RallaLix.Engine.Html.Parser;
using Xunit;

namespace RallaLix.Tests
{
    public class CssCascadeAndDomTests
    {
        [Fact]
        public void EntitiesDecodeNamedAndNumericReferences()
        {
            // This covers escape, markup and non-ASCII named references. &nbsp; must yield U+00A0,
            // not a plain space.
            Assert.Equal("a&b<\u00a0\u00d7\u2209", Entities.Decode("a&amp;b&lt;&nbsp;&times;&notin;", false));
            Assert.Equal("\u015e", Entities.Decode("&Scedil;", false));
        }

        [Fact]
        public void AttributeLeavesANamePrefixFollowedByALetterUndecoded()
        {
            // With the attribute flag set, a known name followed by a letter stays literal, so URL
            // query strings like &paragraph survive.
            Assert.Equal("?a=1&paragraph=2", Entities.Decode("?a=1&paragraph=2", true));
        }

        [Fact]
        public void MimeSniffTakesTheWebPageFromTheContentType()
        {
            // "text/html" in the Subject must not count; only the Content-Type header decides.
            var mail = (sbyte[])(object)System.Text.Encoding.ASCII.GetBytes("Content-Type: text/plain\r\nSubject: about text/html\r\n\r\nHi");
            // A multipart/related body whose type parameter is text/html counts as a web page.
            var page = (sbyte[])(object)System.Text.Encoding.ASCII.GetBytes("Content-Type: multipart/related; type=\"text/html\"; boundary=\"b1\"\r\nSubject: My page\r\n\r\n--b1");
            Assert.Equal(MimeDocument.MESSAGE, MimeDocument.Sniff(mail, mail.Length));
            Assert.Equal(MimeDocument.WEB_PAGE, MimeDocument.Sniff(page, page.Length));
        }

        [Fact]
        public void MediaFeaturesReadOrientationAndResolution()
        {
            // A 600 by 600 page counts as portrait, since its width does not exceed its height.
            Assert.True(MediaQuery.Parse("(orientation: portrait)").Matches(MediaContext.Print(600, 600)));
            var ctx = MediaContext.Print(600, 800);
            // The default print context is 96 dpi, so 1dppx and 96dpi both match it.
            Assert.True(MediaQuery.Parse("(min-resolution: 1dppx)").Matches(ctx));
            Assert.True(MediaQuery.Parse("(resolution: 96dpi)").Matches(ctx));
            // At 192 dpi the pixel ratio is 2. A unitless min-resolution does not match, while
            // min-device-pixel-ratio 2 does.
            ctx.dpi = 192f;
            Assert.False(MediaQuery.Parse("(min-resolution: 2)").Matches(ctx));
            Assert.True(MediaQuery.Parse("(min-device-pixel-ratio: 2)").Matches(ctx));
        }

        [Fact]
        public void SvgTypeSelectorMatchesTheNameAsWritten()
        {
            var engine = new RallaLix.Engine.Css.CascadeEngine();
            engine.Add(new RallaLix.Engine.Css.CSSParser().ReadStylesheet(new RallaLix.Java.Io.StringReader("clipPath{opacity:0}")), null);
            // SVG element names are case-sensitive, so clipPath must match the selector without
            // being lower-cased.
            engine.PushElement("http://www.w3.org/2000/svg", "clipPath", new RallaLix.Engine.Css.Util.SMap(), 0);
            Assert.NotNull(engine.GetCascadeResult().GetProperties().GetPropertySet().Get("opacity"));
        }

        /// <summary>
        /// This calls the resolver's non-public Compute and ResolveStartAlign through reflection,
        /// so renaming either one breaks these tests only at run time. Declarations come in
        /// property and value pairs; an odd count reads past the array.
        /// </summary>
        static ComputedStyle Style(ComputedStyle parent, string tag, params string[] declarations)
        {
            var matched = new RallaLix.Java.Util.ArrayList<StyleResolver.Matched>();
            for (int i = 0; i < declarations.Length; i += 2)
                matched.Add(new StyleResolver.Matched { property = declarations[i], value = CssValue.Keyword_(declarations[i + 1]), level = 2, order = i });
            var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            var cs = (ComputedStyle)typeof(StyleResolver).GetMethod("Compute", flags).Invoke(new StyleResolver(), new object[] { new Element(tag), parent, matched });
            typeof(StyleResolver).GetMethod("ResolveStartAlign", flags).Invoke(null, new object[] { parent, cs });
            return cs;
        }

        [Fact]
        public void TextAlignStartFollowsTheElementsOwnDirection()
        {
            var html = Style(null, "html", "direction", "ltr", "text-align", "start");
            // On an ltr element, start resolves to left.
            Assert.Equal("left", html.Keyword("text-align"));
            Assert.Equal("left", Style(html, "body", "text-align", "start").Keyword("text-align"));
            // The div sets no direction, so the p's own rtl decides and start becomes right.
            var div = Style(html, "div");
            Assert.Equal("right", Style(div, "p", "direction", "rtl", "text-align", "start").Keyword("text-align"));
        }

        [Fact]
        public void PdfColourStringWritesEveryChannel()
        {
            Assert.Equal("0 0 0 rg", new RallaLix.Engine.Html.Doc.Color(0, 0, 0).ToPdfString());
            // Each channel is divided by 255 and rounded to three decimals. For example, 128/255 =
            // 0.50196 gives 0.502, and whole values print without decimals.
            Assert.Equal("1 0.502 0 rg", new RallaLix.Engine.Html.Doc.Color(255, 128, 0).ToPdfString());
        }

        [Fact]
        public void RadiansAndGradsComeBackInDegrees()
        {
            // π/2 rad and 100 grad are both a quarter turn, which is 90 degrees.
            Assert.Equal(90.0, RallaLix.Engine.Html.Doc.Css.CssRuntime.ToLength(new RallaLix.Engine.Css.CSSLength(System.Math.PI / 2, "rad"), 0, false).Value(), 3);
            Assert.Equal(90.0, RallaLix.Engine.Html.Doc.Css.CssRuntime.ToLength(new RallaLix.Engine.Css.CSSLength(100, "grad"), 0, false).Value(), 3);
        }

        [Fact]
        public void BorderColorAttributeTakesTheColourFromANestedList()
        {
            var runtime = new RallaLix.Engine.Html.Doc.Css.CssRuntime(null, 0, 600, 1, false, true, true, false);
            // This is a comma list whose second item is a space list holding the colour, one level
            // deeper than a plain value.
            var value = new RallaLix.Engine.Css.CSSValueList(',', new RallaLix.Engine.Css.CSSValue[] { new RallaLix.Engine.Css.CSSLength(1, "px"),
                new RallaLix.Engine.Css.CSSValueList(' ', new RallaLix.Engine.Css.CSSValue[] { new RallaLix.Engine.Css.CSSLength(2, "px"), new RallaLix.Engine.Css.CSSRGBColor(0xFF0000) }) });
            // Running on a task with a timeout makes a hanging expansion fail the test instead of
            // blocking the whole run.
            var expand = System.Threading.Tasks.Task.Run(() => runtime.ExpandProperty(RallaLix.Engine.Html.Doc.Css.CssConstants.BORDERCOLOR, value));
            Assert.True(expand.Wait(10000));
            Assert.NotNull(((RallaLix.Java.Util.Map<string, RallaLix.Engine.Css.CSSValue>)expand.Result).Get(RallaLix.Engine.Html.Doc.Css.CssConstants.BORDER_TOP_COLOR));
        }

        [Fact]
        public void TagLookupReturnsTheSharedInstance()
        {
            // A known tag returns its shared constant instance.
            Assert.Same(HtmlConstants.P, HtmlConstants.GetTagForName("p", null));
            // An unknown name creates a tag once. Later lookups, even with null as the second
            // argument, return that same object.
            HtmlTag made = HtmlConstants.GetTagForName("x-unknown-e2", HtmlConstants.SELECT);
            Assert.Same(made, HtmlConstants.GetTagForName("x-unknown-e2", null));
        }

        [Fact]
        public void InsertBeforeAndReplaceChildKeepTheOrder()
        {
            RallaLix.Engine.Dom.Document doc = RallaLix.Engine.Dom.Document.Of(new RallaLix.Engine.Html.Engine.Dom.Document(""));
            RallaLix.Engine.Dom.Element root = doc.CreateElement("div");
            RallaLix.Engine.Dom.Element a = doc.CreateElement("a");
            RallaLix.Engine.Dom.Element b = doc.CreateElement("b");
            RallaLix.Engine.Dom.Element c = doc.CreateElement("i");
            root.AppendChild(a);
            root.AppendChild(b);
            root.AppendChild(c);
            // Inserting a node that is already a child moves it, leaving the order b, a, i.
            root.InsertBefore(a, c);
            Assert.Equal(b, root.GetFirstChild());
            Assert.Equal(a, root.GetChildNodes().Get(1));
            // Replacing b with c takes c out of its old place. Two children remain, and b is left
            // detached.
            root.ReplaceChild(c, b);
            Assert.Equal(2, root.GetChildNodes().Size());
            Assert.Equal(c, root.GetFirstChild());
            Assert.Null(b.GetParentNode());
        }
    }
}

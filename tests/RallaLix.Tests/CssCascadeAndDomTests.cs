using RallaLix.Engine.Html.Doc.Util;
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
            Assert.Equal("a&b<\u00a0\u00d7\u2209", Entities.Decode("a&amp;b&lt;&nbsp;&times;&notin;", false));
            Assert.Equal("\u015e", Entities.Decode("&Scedil;", false));
        }

        [Fact]
        public void AttributeLeavesANamePrefixFollowedByALetterUndecoded()
        {
            Assert.Equal("?a=1&paragraph=2", Entities.Decode("?a=1&paragraph=2", true));
        }

        [Fact]
        public void MimeSniffTakesTheWebPageFromTheContentType()
        {
            var mail = (sbyte[])(object)System.Text.Encoding.ASCII.GetBytes("Content-Type: text/plain\r\nSubject: about text/html\r\n\r\nHi");
            var page = (sbyte[])(object)System.Text.Encoding.ASCII.GetBytes("Content-Type: multipart/related; type=\"text/html\"; boundary=\"b1\"\r\nSubject: My page\r\n\r\n--b1");
            Assert.Equal(MimeDocument.MESSAGE, MimeDocument.Sniff(mail, mail.Length));
            Assert.Equal(MimeDocument.WEB_PAGE, MimeDocument.Sniff(page, page.Length));
        }

        [Fact]
        public void TagLookupReturnsTheSharedInstance()
        {
            Assert.Same(HtmlConstants.P, HtmlConstants.GetTagForName("p", null));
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
            root.InsertBefore(a, c);
            Assert.Equal(b, root.GetFirstChild());
            Assert.Equal(a, root.GetChildNodes().Get(1));
            root.ReplaceChild(c, b);
            Assert.Equal(2, root.GetChildNodes().Size());
            Assert.Equal(c, root.GetFirstChild());
            Assert.Null(b.GetParentNode());
        }
    }
}

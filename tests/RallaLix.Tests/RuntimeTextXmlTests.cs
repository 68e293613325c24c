using System.Collections.Generic;
using System.Text;
using RallaLix.Java.Io;
using RallaLix.Java.Math;
using RallaLix.Java.Xml.Parsers;
using RallaLix.Org.Xml.Sax;
using RallaLix.Org.Xml.Sax.Helpers;
using Xunit;
using Bidi = RallaLix.Java.Text.Bidi;
using Date = RallaLix.Java.Util.Date;
using Pattern = RallaLix.Java.Util.Regex.Pattern;
using DecimalFormat = RallaLix.Java.Text.DecimalFormat;
using SimpleDateFormat = RallaLix.Java.Text.SimpleDateFormat;
using TimeZone = RallaLix.Java.Util.TimeZone;

namespace RallaLix.Tests
{
    public class RuntimeTextXmlTests
    {
        [Fact]
        public void BidiResolvesMixedRunsAndReordersThem()
        {
            // Positions are a, b and space at 0-2, Hebrew at 3-4, a space at 5 and digits at 6-7,
            // with levels 0 0 0 1 1 1 2 2. The space between R and a number becomes R, and the
            // digits rise two levels in an even paragraph, giving three runs.
            var bidi = new Bidi("ab \u05d0\u05d1 12", Bidi.DIRECTION_LEFT_TO_RIGHT);
            Assert.True(bidi.IsMixed());
            Assert.Equal(0, bidi.GetBaseLevel());
            Assert.Equal(3, bidi.GetRunCount());
            Assert.Equal(1, bidi.GetLevelAt(3));
            Assert.Equal(0, bidi.GetLevelAt(2));
            Assert.Equal(2, bidi.GetLevelAt(7));

            var items = new object[] { "a", "b", "c", "d" };
            // Reordering starts at the highest level: level 2 reverses only d, then level 1 and up
            // reverses b c d, giving a d c b.
            Bidi.ReorderVisually(new sbyte[] { 0, 1, 1, 2 }, 0, items, 0, 4);
            Assert.Equal(new object[] { "a", "d", "c", "b" }, items);
        }

        [Fact]
        public void BidiTakesTheDefaultDirectionFromTheFirstStrongCharacter()
        {
            var bidi = new Bidi("\u05d0 (a)", Bidi.DIRECTION_DEFAULT_LEFT_TO_RIGHT);
            // The default direction applies only when no strong character appears, and here the
            // leading Hebrew letter makes the base right-to-left.
            Assert.False(bidi.BaseIsLeftToRight());
            // The brackets hold only L, and the text before them is R, so they take the paragraph's R.
            Assert.Equal(1, bidi.GetLevelAt(2));
            // 'a' is L at the odd level 1, so it rises to 2.
            Assert.Equal(2, bidi.GetLevelAt(3));
            Assert.Equal(1, bidi.GetLevelAt(4));
        }

        [Fact]
        public void BidiKeepsDigitsAfterArabicAndIsolatedTextInTheirOwnRuns()
        {
            // Digits after an Arabic letter are Arabic numbers: level 2 in a left-to-right paragraph.
            var arabic = new Bidi("\u0628 12", Bidi.DIRECTION_LEFT_TO_RIGHT);
            // The space sits between two right-to-left types, so it takes level 1.
            Assert.Equal(new[] { 1, 1, 2, 2 }, new[] { arabic.GetLevelAt(0), arabic.GetLevelAt(1), arabic.GetLevelAt(2), arabic.GetLevelAt(3) });

            // A right-to-left isolate does not let the Hebrew inside it reach the text around it.
            var isolate = new Bidi("a \u2067\u05d0\u2069 1", Bidi.DIRECTION_LEFT_TO_RIGHT);
            Assert.Equal(1, isolate.GetLevelAt(3));
            // The digit looks past the isolate to 'a', so it resolves as L and stays at 0.
            Assert.Equal(0, isolate.GetLevelAt(6));
        }

        [Fact]
        public void BigDecimalSetScaleRoundsByMode()
        {
            // 1.005 is an exact half: HALF_UP goes up to 1.01, while HALF_EVEN keeps the even
            // 1.00. BigDecimal holds 1.005 exactly, unlike a double.
            Assert.Equal("1.01", new BigDecimal("1.005").SetScale(2, RoundingMode.HALF_UP).ToPlainString());
            Assert.Equal("1.00", new BigDecimal("1.005").SetScale(2, RoundingMode.HALF_EVEN).ToPlainString());
            // CEILING rounds toward positive infinity and FLOOR toward negative infinity, whatever
            // the sign.
            Assert.Equal("-1.00", new BigDecimal("-1.005").SetScale(2, RoundingMode.CEILING).ToPlainString());
            Assert.Equal("-1.01", new BigDecimal("-1.001").SetScale(2, RoundingMode.FLOOR).ToPlainString());
        }

        [Fact]
        public void NumberAndDateFormatsKeepQuotesAndMilliseconds()
        {
            Assert.Equal("\u00a45", new DecimalFormat("\u00a4#0").Format(5));
            // Two quotes give one literal quote, both outside quoted text and inside it ('a''b'
            // gives a'b).
            Assert.Equal("5' x", new DecimalFormat("#0'' x").Format(5));
            Assert.Equal("a'b5", new DecimalFormat("'a''b'#0").Format(5));

            var twoDigits = new SimpleDateFormat("ss.SS");
            twoDigits.SetTimeZone(TimeZone.GetTimeZone("UTC"));
            // The count of S letters is a minimum width: 120 ms keeps three digits with SS, and 50
            // ms stays 50 with S.
            Assert.Equal("00.120", twoDigits.Format(new Date(120)));
            var oneDigit = new SimpleDateFormat("ss.S");
            oneDigit.SetTimeZone(TimeZone.GetTimeZone("UTC"));
            Assert.Equal("00.50", oneDigit.Format(new Date(50)));
        }

        [Fact]
        public void PatternQuotesTextAndNegatesUpperCaseShorthands()
        {
            // Quote keeps the dots and slashes literal, so .* is the only wildcard. LookingAt
            // needs a match from the start only.
            var wildcard = Pattern.Compile(Pattern.Quote("http://") + ".*" + Pattern.Quote(".example.com/"));
            Assert.True(wildcard.Matcher("http://cdn.example.com/a.png").LookingAt());
            Assert.True(Pattern.Compile("\\Qa.b\\E").Matcher("a.b").Matches());
            // Upper-case \D negates \d, so letters match and digits do not.
            Assert.True(Pattern.Compile("\\D+").Matcher("abc").Matches());
            Assert.False(Pattern.Compile("\\D+").Matcher("123").Matches());
        }

        private sealed class Collector : DefaultHandler
        {
            /// <summary>
            /// Events hold start tags as "&lt;name attr=value", end tags as "/name" and text as it
            /// is, with no quotes.
            /// </summary>
            public readonly List<string> Events = new List<string>();
            public override void StartElement(string uri, string localName, string qName, Attributes atts)
            {
                var e = new StringBuilder("<" + qName);
                for (int i = 0; i < atts.GetLength(); i++) e.Append(' ').Append(atts.GetQName(i)).Append('=').Append(atts.GetValue(i));
                Events.Add(e.ToString());
            }
            public override void EndElement(string uri, string localName, string qName) => Events.Add("/" + qName);
            public override void Characters(char[] ch, int start, int length) => Events.Add(new string(ch, start, length));
        }

        [Fact]
        public void SaxParserReportsElementsAttributesAndText()
        {
            var handler = new Collector();
            var xml = (sbyte[])(object)Encoding.UTF8.GetBytes("<a x=\"1\"><b/>t</a>");
            SAXParserFactory.NewInstance().NewSAXParser().Parse(new ByteArrayInputStream(xml), handler);
            // The empty element <b/> still reports both a start and an end.
            Assert.Equal(new[] { "<a x=1", "<b", "/b", "t", "/a" }, handler.Events);
        }

        [Fact]
        public void SaxParserReportsDtdAttributeDefaultsInBothNamespaceModes()
        {
            var xml = (sbyte[])(object)Encoding.UTF8.GetBytes("<!DOCTYPE r [<!ATTLIST r d CDATA 'dflt'>]><r c='1'/>");
            foreach (bool aware in new[] { false, true })
            {
                // A fresh factory and handler for each mode keep the runs from sharing state.
                var factory = SAXParserFactory.NewInstance();
                factory.SetNamespaceAware(aware);
                var handler = new Collector();
                factory.NewSAXParser().Parse(new ByteArrayInputStream(xml), handler);
                // The default d from the ATTLIST follows the given c, in both modes.
                Assert.Equal(new[] { "<r c=1 d=dflt", "/r" }, handler.Events);
            }
        }

        [Fact]
        public void SaxParserHandsMalformedXmlToTheFatalErrorHandler()
        {
            var xml = (sbyte[])(object)Encoding.UTF8.GetBytes("<a><b></a>");
            // <b> is never closed, and DefaultHandler's fatal error handler throws the parse
            // exception.
            Assert.Throws<SAXParseException>(() =>
                SAXParserFactory.NewInstance().NewSAXParser().Parse(new ByteArrayInputStream(xml), new DefaultHandler()));
        }

        [Fact]
        public void DocumentBuilderParsesIntoW3cNodes()
        {
            var xml = (sbyte[])(object)Encoding.UTF8.GetBytes("<root a=\"v\"><item/><item/></root>");
            var doc = DocumentBuilderFactory.NewInstance().NewDocumentBuilder().Parse(new ByteArrayInputStream(xml));
            var root = doc.GetDocumentElement();
            Assert.Equal("v", root.GetAttribute("a"));
            // Both empty item elements are counted.
            Assert.Equal(2, root.GetElementsByTagName("item").GetLength());
        }
    }
}

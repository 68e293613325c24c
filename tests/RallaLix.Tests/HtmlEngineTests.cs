/*
 * Checks style computation, media queries and RTF writing in the HTML engine using small
 * hand-built inputs. Private steps of StyleResolver, WordModelBuilder and RtfWriter are reached by
 * reflection. A list of matched declarations goes to Compute, and the resulting ComputedStyle is
 * passed on to the step under test. The RTF checks wrap one inline in a paragraph or a table and
 * search the output for fragments.
 */
using System.Reflection;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Word;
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
            // NonPublic with both Instance and Static, so one set of flags finds the instance
            // Compute and the static BlockifyBodyFlex.
            var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            var matched = new RallaLix.Java.Util.ArrayList<StyleResolver.Matched>();
            matched.Add(new StyleResolver.Matched { property = "display", value = CssValue.Keyword_(display), level = 2 });
            var element = new Element("body");
            // Computes the body's style with no parent style and the single display declaration.
            var cs = (ComputedStyle)typeof(StyleResolver).GetMethod("Compute", flags).Invoke(new StyleResolver(), new object[] { element, null, matched });
            typeof(StyleResolver).GetMethod("BlockifyBodyFlex", flags).Invoke(null, new object[] { element, cs });
            // After blockifying, flex or grid on body reads as block.
            Assert.Equal("block", cs.Keyword("display"));
        }

        [Fact]
        public void DeviceAspectRatioWithAValueMatchesThatRatioOnly()
        {
            // 800 × 600 reduces to 4:3, so only the 4/3 query matches.
            Assert.True(MediaQuery.Parse("(device-aspect-ratio: 4/3)").Matches(MediaContext.Print(800, 600)));
            Assert.False(MediaQuery.Parse("(device-aspect-ratio: 1/1)").Matches(MediaContext.Print(800, 600)));
        }

        [Fact]
        public void BoxShadowWithoutColourTakesTheTextColour()
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            var matched = new RallaLix.Java.Util.ArrayList<StyleResolver.Matched>();
            // Text colour 0xFF0000FF; order 1 places the box-shadow declaration after it.
            matched.Add(new StyleResolver.Matched { property = "color", value = CssValue.Color_(unchecked((int)0xFF0000FF)), level = 2 });
            var offsets = new RallaLix.Java.Util.ArrayList<CssValue>();
            offsets.Add(new CssValue.Num(2f));
            offsets.Add(new CssValue.Num(3f));
            // The box-shadow value holds two lengths and no colour.
            matched.Add(new StyleResolver.Matched { property = "box-shadow", value = new CssValue.ValueList(offsets, ' '), level = 2, order = 1 });
            var cs = (ComputedStyle)typeof(StyleResolver).GetMethod("Compute", flags).Invoke(new StyleResolver(), new object[] { new Element("div"), null, matched });
            var shape = new RallaLix.Engine.Html.Engine.Word.WordModel.Shape();
            var builder = new RallaLix.Engine.Html.Engine.Word.WordModelBuilder(null, null, 0.75f);
            typeof(RallaLix.Engine.Html.Engine.Word.WordModelBuilder).GetMethod("ApplyBoxShadow", flags).Invoke(builder, new object[] { cs, shape });
            // The shadow takes the low 24 bits of the text colour, 0x0000FF, without the top byte.
            Assert.Equal(0x0000FF, shape.shadowColor);
        }

        // RTF output of one block, written through the writer's own block step: Write itself stops
        // at the standard charsets, whose names come from the hidden string table.
        private static string Rtf(WordModel.Block block, WordModel.Document document = null)
        {
            // Without a document an empty one is used; the picture check passes its own because
            // the image is looked up there.
            var rtf = new RallaLix.Java.Lang.StringBuilder();
            typeof(RtfWriter).GetMethod("WriteBlock", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new RtfWriter(document ?? new WordModel.Document(), null), new object[] { rtf, block, 0 });
            return rtf.ToString();
        }

        private static WordModel.Paragraph RtfParagraph(WordModel.Inline item)
        {
            // Wraps one inline as the only item of the only line of a new paragraph.
            var line = new WordModel.Line();
            line.items.Add(item);
            var paragraph = new WordModel.Paragraph();
            paragraph.lines.Add(line);
            return paragraph;
        }

        [Fact]
        public void RtfTableCellParagraphIsMarkedInTableAndEndsTheCell()
        {
            var cell = new WordModel.Cell();
            cell.blocks.Add(RtfParagraph(new WordModel.Text("A", new WordModel.RunProps())));
            var row = new WordModel.Row();
            row.cells.Add(cell);
            var table = new WordModel.Table();
            table.rows.Add(row);
            string rtf = Rtf(table);
            // \intbl marks the paragraph as inside a table, and \itap1 gives nesting level 1.
            Assert.Contains("{\\pard\\intbl\\itap1\\adjustright", rtf);
            Assert.Contains("\\cell}}", rtf);
        }

        [Fact]
        public void RtfFormTextKeepsItsLeadingDigitAndSpaces()
        {
            // After \f1 the space only ends the control word, so "1" stays text; the space inside
            // "1 b" becomes \~.
            Assert.Contains("\\f1 1\\~b}", Rtf(RtfParagraph(new WordModel.FormText("1 b", new WordModel.RunProps()))));
        }

        [Fact]
        public void RtfCheckBoxFieldHasItsResult()
        {
            Assert.Contains("{\\fldrslt\\f0\\sz40{1}}}", Rtf(RtfParagraph(new WordModel.CheckBox(true, false, new WordModel.RunProps()))));
        }

        [Fact]
        public void RtfPngPictureIsLabelledAsPng()
        {
            var document = new WordModel.Document();
            document.images.Add(new WordModel.ImageData { bytes = new sbyte[] { 1 }, mime = "image/png", pixelWidth = 1, pixelHeight = 1 });
            // Image id 0 indexes the document's image list; the png mime gives \pngblip and pixel
            // width 1 gives \picw1.
            Assert.Contains("{\\pict\\defshp\\pngblip\\picw1", Rtf(RtfParagraph(new WordModel.Image { id = 0, width = 15, height = 15 }), document));
        }

        [Fact]
        public void RtfRoundedShapeWritesCornerAsAdjustValue()
        {
            var shape = new WordModel.Shape { width = 80, height = 80, radius = 10 };
            // 2700 equals 21600 × 10 / 80, the 10-unit radius against the 80-unit side.
            Assert.Contains("{\\sp{\\sn adjustValue}{\\sv 2700}}", Rtf(RtfParagraph(shape)));
        }
    }
}

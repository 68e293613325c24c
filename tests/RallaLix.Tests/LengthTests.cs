using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using System.Reflection;
using Xunit;

namespace RallaLix.Tests
{
    public class LengthTests
    {
        [Fact]
        public void PercentResolvesAgainstTheBaseAndRoundsHalfAwayFromZero()
        {
            // 50% of 200 is 100. A fixed -2.5 rounds away from zero to -3, where rounding half up
            // would give -2.
            Assert.Equal(100, Length.Instance(Length.Type.Percent, 0.5).ComputeIntValue(200f, 16f, 16f));
            Assert.Equal(-3, Length.Instance(Length.Type.Fixed, -2.5).ComputeIntValue(0f, 16f, 16f));
        }

        [Fact]
        public void EmUsesTheFontSizeTruncatedToWholeUnits()
        {
            // The 13.6 font size truncates to 13, so 1.5em is 19.5 rather than 20.4.
            Assert.Equal(19.5f, Length.Instance(Length.Type.Relative, 1.5).ComputeValue(0f, 13.6f, 16f));
        }

        [Fact]
        public void MissingLengthCountsAsZero()
        {
            // A null length and UNDEFINED both resolve to 0.
            Assert.Equal(0, Length.ComputeIntValue(null, 100f, 16f, 16f));
            Assert.Equal(0f, Length.UNDEFINED.ComputeValue(100f, 16f, 16f));
        }

        [Fact]
        public void LetterPageIsInPointsAndLowerGreekSkipsFinalSigma()
        {
            // Letter is 8.5 × 11 in, which at 72 pt per inch is 612 × 792. The 595 × 842 arguments
            // are not used for it.
            Assert.Equal(new[] { 612f, 792f }, PageRules.Size(new CssValue.Keyword("letter"), 595f, 842f));
            // The 17th lowercase Greek letter is ρ. The 18th is σ because final sigma (U+03C2) is
            // skipped, which also makes the 24th ω.
            Assert.Equal("\u03c1.", ListMarker.Text("lower-greek", 17));
            Assert.Equal("\u03c3.", ListMarker.Text("lower-greek", 18));
            Assert.Equal("\u03c9.", ListMarker.Text("lower-greek", 24));
        }

        [Fact]
        public void ListMarkersForZeroAndNegativesArePlainDecimal()
        {
            // Zero and negative numbers fall back to plain decimal, with no leading zero and no
            // letters.
            Assert.Equal("-3.", ListMarker.Text("decimal-leading-zero", -3));
            Assert.Equal("0.", ListMarker.Text("lower-alpha", 0));
            Assert.Equal("-3.", ListMarker.Text("lower-alpha", -3));
        }

        /// <summary>
        /// The image is 100 × 50, so width is twice the used height: a cap of 400 leaves 50 → 100,
        /// a cap of 25 → 50, a minimum of 100 → 200, and a height of 300 → 600.
        /// </summary>
        [Theory]
        [InlineData("max-height", 400f, null, 0f, 100f)] // a max-height above the image only caps
        [InlineData("max-height", 25f, null, 0f, 50f)]
        [InlineData("min-height", 100f, null, 0f, 200f)] // a min-height raises the height
        [InlineData("height", 300f, "max-height", 400f, 600f)]
        public void ImageWidthFollowsHeightLimitsThroughItsRatio(string name, float px, string other, float otherPx, float width)
        {
            var style = new ComputedStyle(null, null);
            style.Put(name, CssValue.Px(px));
            if (other != null) style.Put(other, CssValue.Px(otherPx));
            var image = new ReplacedBox(style, null) { intrinsicWidth = 100f, intrinsicHeight = 50f };
            // ReplacedWidth is private and static, so reflection reaches it.
            var method = typeof(Intrinsic).GetMethod("ReplacedWidth", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(width, (float)method.Invoke(null, new object[] { image, style }));
        }

        [Fact]
        public void PagedColumnsPlaceAnAtomTallerThanTheLastPage()
        {
            var box = new BlockBox(new ComputedStyle(null, null), null);
            var atoms = new RallaLix.Java.Util.ArrayList<MultiColumnLayout.Atom>();
            // The atoms are 450, 450 and 300 high. The last one is taller than the final 200 in
            // the heights array, yet it must still be placed.
            foreach (var (top, bottom) in new[] { (0f, 450f), (450f, 900f), (900f, 1200f) })
            {
                var child = new BlockBox(new ComputedStyle(null, null), null) { y = top };
                box.AddChild(child);
                atoms.Add(new MultiColumnLayout.Atom { top = top, bottom = bottom, box = child });
            }
            var method = typeof(MultiColumnLayout).GetMethod("LayoutResolved", BindingFlags.NonPublic | BindingFlags.Instance);
            // Running the layout on a task lets a placement that keeps retrying fail the test
            // instead of hanging it.
            var run = System.Threading.Tasks.Task.Run(() => method.Invoke(new MultiColumnLayout(null, null),
                new object[] { box, box.style, atoms, 0f, new[] { 500f, 200f }, 2, 100f, 10f, 1, 1, false }));
            Assert.True(run.Wait(5000), "layout did not finish");
            // The third atom starts the second page at 500 and ends 300 later, at 800.
            Assert.Equal(800f, (float)run.Result);
            Assert.Equal(500f, box.children.Get(2).y); // top of the second page, first column
        }

        [Fact]
        public void WoffTableWithHugeDeclaredLengthInflatesToItsRealSize()
        {
            var packed = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(packed, System.IO.Compression.CompressionLevel.Optimal, true)) z.Write(new byte[] { 1, 2, 3, 4 });
            var woff = new System.Collections.Generic.List<byte>();
            void U32(int v) { woff.Add((byte)(v >> 24)); woff.Add((byte)(v >> 16)); woff.Add((byte)(v >> 8)); woff.Add((byte)v); }
            // The WOFF header is 44 bytes, and the table directory entry follows the padding.
            U32(0x774F4646); U32(0x00010000); U32(0); U32(1 << 16); // signature, flavor, length, one table
            while (woff.Count < 44) woff.Add(0);
            // The declared original length is int.MaxValue, but the data inflates to only 4 bytes.
            // The output must take the real inflated size.
            U32(0x74657374); U32(64); U32((int)packed.Length); U32(int.MaxValue); U32(0); // tag, offset, lengths, checksum
            woff.AddRange(packed.ToArray());

            sbyte[] sfnt = WoffDecoder.ToSfnt((sbyte[])(object)woff.ToArray());
            // The sfnt header is 12 bytes. In the single 16-byte table record, the length field
            // ends at byte 15, and the table data starts at 12 + 16 = 28.
            Assert.Equal(4, sfnt[12 + 15]); // recorded table length
            Assert.Equal(new sbyte[] { 1, 2, 3, 4 }, sfnt[28..32]);
        }
    }
}

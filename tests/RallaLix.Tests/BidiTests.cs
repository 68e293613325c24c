using RallaLix.Engine.Html.Doc.Bidi;
using RallaLix.Icu.Text;
using Xunit;

namespace RallaLix.Tests
{
    public class BidiTests
    {
        [Fact]
        public void ArabicLettersTakeTheirContextualFormsAndLamAlefJoins()
        {
            // The input is beh, lam, alef. Lam and alef merge into one ligature, so three letters
            // shape down to two characters.
            char[] text = "\u0628\u0644\u0627".ToCharArray();
            int length = ArabicLigaturizer.Arabic_shape(text, 0, text.Length, text, 0, text.Length, 0);
            Assert.Equal(2, length);
            Assert.Equal('\uFE91', text[0]);
            Assert.Equal('\uFEFC', text[1]);
        }

        [Fact]
        public void RightJoiningLetterBreaksTheJoinToTheNextLetter()
        {
            // Dal joins only to its right, so the beh after it cannot join back and takes its
            // isolated form.
            char[] text = "\u062F\u0628".ToCharArray();
            int length = ArabicLigaturizer.Arabic_shape(text, 0, text.Length, text, 0, text.Length, 0);
            Assert.Equal(2, length);
            Assert.Equal('\uFEA9', text[0]);
            Assert.Equal('\uFE8F', text[1]);
        }

        [Fact]
        public void HebrewRunIsReversedInsideLeftToRightText()
        {
            // The Hebrew run is reversed for display while the Latin prefix keeps its order.
            Assert.Equal("abc \u05D2\u05D1\u05D0", new BidiText("abc \u05D0\u05D1\u05D2", false).GetProcessedText());
        }

        [Fact]
        public void BracketsAroundRightToLeftTextStayMirroredInVisualOrder()
        {
            Assert.Equal("(\u05D0\u05D1)", new BidiText("(\u05D1\u05D0)", true).GetProcessedText());
        }

        [Fact]
        public void LevelsAfterAnEmbeddingComeFromTheExplicitLevels()
        {
            var bidi = new Bidi();
            // The paragraph level is 0. The LRE at index 1 opens level 2, where the Hebrew letter
            // rises to 3. The spaces and digits after the closing PDF fall back to level 0.
            bidi.SetPara("\u05D0\u202A\u05D1\u202C 1 2", 0, null);
            Assert.Equal(new sbyte[] { 1, 3, 0, 0, 0, 0 }, new[] { bidi.GetLevelAt(0), bidi.GetLevelAt(2),
                bidi.GetLevelAt(4), bidi.GetLevelAt(5), bidi.GetLevelAt(6), bidi.GetLevelAt(7) });
        }
    }
}

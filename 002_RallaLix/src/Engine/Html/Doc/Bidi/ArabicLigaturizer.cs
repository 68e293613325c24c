namespace RallaLix.Engine.Html.Doc.Bidi
{
    /// <summary>
    /// Arabic contextual shaping: letters are replaced by their isolated, final, initial or medial
    /// presentation forms, and lam followed by alef becomes one ligature. Digits are converted only
    /// when an option asks for it.
    /// </summary>
    public static class ArabicLigaturizer
    {
        /// <summary>European digits become Arabic-Indic digits.</summary>
        public const int DIGITS_EN2AN = 0x20;

        /// <summary>Arabic-Indic digits become European digits.</summary>
        public const int DIGITS_AN2EN = 0x40;

        private const char TATWEEL = '\u0640';

        private const char LAM = '\u0644';

        /// <summary>
        /// Base letter, its first (isolated) presentation form and the number of forms: 1 isolated
        /// only, 2 isolated and final (joins to the right only), 4 isolated, final, initial and
        /// medial.
        /// </summary>
        private static readonly int[][] FORMS =
        {
            new[] { 0x0621, 0xFE80, 1 }, new[] { 0x0622, 0xFE81, 2 }, new[] { 0x0623, 0xFE83, 2 },
            new[] { 0x0624, 0xFE85, 2 }, new[] { 0x0625, 0xFE87, 2 }, new[] { 0x0626, 0xFE89, 4 },
            new[] { 0x0627, 0xFE8D, 2 }, new[] { 0x0628, 0xFE8F, 4 }, new[] { 0x0629, 0xFE93, 2 },
            new[] { 0x062A, 0xFE95, 4 }, new[] { 0x062B, 0xFE99, 4 }, new[] { 0x062C, 0xFE9D, 4 },
            new[] { 0x062D, 0xFEA1, 4 }, new[] { 0x062E, 0xFEA5, 4 }, new[] { 0x062F, 0xFEA9, 2 },
            new[] { 0x0630, 0xFEAB, 2 }, new[] { 0x0631, 0xFEAD, 2 }, new[] { 0x0632, 0xFEAF, 2 },
            new[] { 0x0633, 0xFEB1, 4 }, new[] { 0x0634, 0xFEB5, 4 }, new[] { 0x0635, 0xFEB9, 4 },
            new[] { 0x0636, 0xFEBD, 4 }, new[] { 0x0637, 0xFEC1, 4 }, new[] { 0x0638, 0xFEC5, 4 },
            new[] { 0x0639, 0xFEC9, 4 }, new[] { 0x063A, 0xFECD, 4 }, new[] { 0x0641, 0xFED1, 4 },
            new[] { 0x0642, 0xFED5, 4 }, new[] { 0x0643, 0xFED9, 4 }, new[] { 0x0644, 0xFEDD, 4 },
            new[] { 0x0645, 0xFEE1, 4 }, new[] { 0x0646, 0xFEE5, 4 }, new[] { 0x0647, 0xFEE9, 4 },
            new[] { 0x0648, 0xFEED, 2 }, new[] { 0x0649, 0xFEEF, 2 }, new[] { 0x064A, 0xFEF1, 4 },
            new[] { 0x067E, 0xFB56, 4 }, new[] { 0x0686, 0xFB7A, 4 }, new[] { 0x0698, 0xFB8A, 2 },
            new[] { 0x06A9, 0xFB8E, 4 }, new[] { 0x06AF, 0xFB92, 4 }, new[] { 0x06CC, 0xFBFC, 4 }
        };

        /// <summary>Alef variants and the isolated form of their ligature with lam.</summary>
        private static readonly int[][] LAM_ALEF =
        {
            new[] { 0x0622, 0xFEF5 }, new[] { 0x0623, 0xFEF7 }, new[] { 0x0625, 0xFEF9 }, new[] { 0x0627, 0xFEFB }
        };

        private static int[] FormsOf(char c)
        {
            foreach (int[] forms in FORMS)
            {
                if (forms[0] == c)
                {
                    return forms;
                }
            }

            return null;
        }

        /// <summary>Harakat and the superscript alef do not affect joining.</summary>
        private static bool IsTransparent(char c)
        {
            return (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
        }

        /// <summary>True when the letter joins to the letter after it.</summary>
        private static bool JoinsForward(char c)
        {
            int[] forms = FormsOf(c);
            return c == TATWEEL || (forms != null && forms[2] == 4);
        }

        /// <summary>True when the letter joins to the letter before it.</summary>
        private static bool JoinsBackward(char c)
        {
            int[] forms = FormsOf(c);
            return c == TATWEEL || (forms != null && forms[2] >= 2);
        }

        private static int LamAlef(char c)
        {
            foreach (int[] pair in LAM_ALEF)
            {
                if (pair[0] == c)
                {
                    return pair[1];
                }
            }

            return 0;
        }

        /// <summary>
        /// Index of the next non-transparent character after i, or end when there is none.
        /// </summary>
        private static int NextLetter(char[] src, int i, int end)
        {
            int j = i + 1;
            while (j < end && IsTransparent(src[j]))
            {
                j++;
            }

            return j;
        }

        /// <summary>
        /// Shapes src[srcStart, srcStart + srcLength) into dest from destStart and returns the
        /// number of characters written, which is smaller than the input when ligatures were
        /// formed. src and dest may be the same array when destStart is not past srcStart.
        /// </summary>
        public static int Arabic_shape(char[] src, int srcStart, int srcLength, char[] dest, int destStart, int destLength, int options)
        {
            int end = srcStart + srcLength;
            int d = destStart;
            // The previous letter is kept here because in-place output may already overwrite it.
            char prev = '\0';
            for (int i = srcStart; i < end && d - destStart < destLength; i++)
            {
                char c = src[i];
                if (IsTransparent(c))
                {
                    dest[d++] = c;
                    continue;
                }

                bool prevJoins = prev != '\0' && JoinsForward(prev);
                int next = NextLetter(src, i, end);
                char nextChar = next < end ? src[next] : '\0';
                if (c == LAM && next == i + 1 && LamAlef(nextChar) != 0)
                {
                    // The ligature joins only to the right, like alef.
                    dest[d++] = (char)(LamAlef(nextChar) + (prevJoins ? 1 : 0));
                    prev = nextChar;
                    i++;
                    continue;
                }

                int[] forms = FormsOf(c);
                if (forms == null)
                {
                    dest[d++] = c;
                    prev = c == TATWEEL ? c : '\0';
                    continue;
                }

                bool nextJoins = forms[2] == 4 && nextChar != '\0' && JoinsBackward(nextChar);
                int form;
                if (forms[2] == 1)
                {
                    form = 0;
                }
                else if (forms[2] == 2)
                {
                    form = prevJoins ? 1 : 0;
                }
                else if (prevJoins)
                {
                    form = nextJoins ? 3 : 1;
                }
                else
                {
                    form = nextJoins ? 2 : 0;
                }

                dest[d++] = (char)(forms[1] + form);
                prev = c;
            }

            return d - destStart;
        }

        /// <summary>
        /// Converts digits in text[offset, offset + length) as the digit options ask; with no
        /// digit option the text is left alone.
        /// </summary>
        public static void ProcessNumbers(char[] text, int offset, int length, int options)
        {
            int end = offset + length;
            for (int i = offset; i < end; i++)
            {
                char c = text[i];
                if ((options & DIGITS_EN2AN) != 0 && c >= '0' && c <= '9')
                {
                    text[i] = (char)(c - '0' + '\u0660');
                }
                else if ((options & DIGITS_AN2EN) != 0 && c >= '\u0660' && c <= '\u0669')
                {
                    text[i] = (char)(c - '\u0660' + '0');
                }
            }
        }
    }
}

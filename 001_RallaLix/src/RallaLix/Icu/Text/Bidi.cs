using RallaLix.Icu.Impl;
using RallaLix.Icu.Lang;

namespace RallaLix.Icu.Text;

/// <summary>
/// ICU4J <c>Bidi</c> analog: the Unicode Bidirectional Algorithm (UAX #9) with isolates and
/// paired brackets, resolving one embedding level per UTF-16 unit. Text is split into paragraphs at
/// paragraph separators (CR LF counts as one), and each paragraph is resolved on its own.
/// </summary>
public sealed class Bidi
{
    public const sbyte LEVEL_DEFAULT_LTR = 0x7e;
    public const sbyte LEVEL_DEFAULT_RTL = 0x7f;
    public const sbyte MAX_EXPLICIT_LEVEL = 125;
    /// <summary>Bit of an embedding level that asks for a directional override.</summary>
    private const int LEVEL_OVERRIDE = 0x80;

    public const sbyte LTR = 0;
    public const sbyte RTL = 1;
    public const sbyte MIXED = 2;

    private const int L = UCharacter.LEFT_TO_RIGHT;
    private const int R = UCharacter.RIGHT_TO_LEFT;
    private const int EN = UCharacter.EUROPEAN_NUMBER;
    private const int ES = UCharacter.EUROPEAN_NUMBER_SEPARATOR;
    private const int ET = UCharacter.EUROPEAN_NUMBER_TERMINATOR;
    private const int AN = UCharacter.ARABIC_NUMBER;
    private const int CS = UCharacter.COMMON_NUMBER_SEPARATOR;
    private const int B = UCharacter.BLOCK_SEPARATOR;
    private const int S = UCharacter.SEGMENT_SEPARATOR;
    private const int WS = UCharacter.WHITE_SPACE_NEUTRAL;
    private const int ON = UCharacter.OTHER_NEUTRAL;
    private const int LRE = UCharacter.LEFT_TO_RIGHT_EMBEDDING;
    private const int LRO = UCharacter.LEFT_TO_RIGHT_OVERRIDE;
    private const int AL = UCharacter.RIGHT_TO_LEFT_ARABIC;
    private const int RLE = UCharacter.RIGHT_TO_LEFT_EMBEDDING;
    private const int RLO = UCharacter.RIGHT_TO_LEFT_OVERRIDE;
    private const int PDF = UCharacter.POP_DIRECTIONAL_FORMAT;
    private const int NSM = UCharacter.DIR_NON_SPACING_MARK;
    private const int BN = UCharacter.BOUNDARY_NEUTRAL;
    private const int FSI = UCharacter.FIRST_STRONG_ISOLATE;
    private const int LRI = UCharacter.LEFT_TO_RIGHT_ISOLATE;
    private const int RLI = UCharacter.RIGHT_TO_LEFT_ISOLATE;
    private const int PDI = UCharacter.POP_DIRECTIONAL_ISOLATE;

    /// <summary>UAX #9 BD16 keeps at most this many open brackets.</summary>
    private const int MAX_BRACKET_DEPTH = 63;

    private int length;
    /// <summary>The level of the first paragraph.</summary>
    private sbyte paraLevel;
    private sbyte[] levels = [];
    /// <summary>The paragraph level that each unit belongs to.</summary>
    private sbyte[] paraLevels = [];
    /// <summary>Bidi classes from the character data, before any rule changes them.</summary>
    private int[] initialTypes = [];
    private sbyte direction;

    public Bidi() { }

    public void SetPara(string text, sbyte paraLevel, sbyte[] embeddingLevels)
        => SetPara(text.ToCharArray(), paraLevel, embeddingLevels);

    /// <summary>
    /// paraLevel is 0 or 1, or LEVEL_DEFAULT_LTR / LEVEL_DEFAULT_RTL to take each paragraph's
    /// direction from its first strong character. With embeddingLevels, those levels replace the
    /// explicit embedding codes; a level with the override bit forces L or R.
    /// </summary>
    public void SetPara(char[] text, sbyte paraLevel, sbyte[] embeddingLevels)
    {
        length = text.Length;
        levels = new sbyte[length];
        paraLevels = new sbyte[length];
        initialTypes = new int[length];
        for (int i = 0; i < length;)
        {
            int cp = UCharacter.CodePointAt(text, i);
            int type = UBiDiProps.INSTANCE.GetType(cp);
            // Both units of a surrogate pair take the class of the code point.
            int n = cp >= 0x10000 ? 2 : 1;
            for (int k = 0; k < n && i < length; k++) initialTypes[i++] = type;
        }
        int[] types = (int[])initialTypes.Clone();

        int start = 0;
        bool first = true;
        for (int i = 0; i < length; i++)
        {
            if (initialTypes[i] == B && !(text[i] == '\r' && i + 1 < length && text[i + 1] == '\n'))
            {
                ResolveParagraph(text, types, start, i + 1, paraLevel, embeddingLevels, first);
                first = false;
                start = i + 1;
            }
        }
        if (start < length || first) ResolveParagraph(text, types, start, length, paraLevel, embeddingLevels, first);
        direction = ComputeDirection(levels, this.paraLevel);
    }

    /// <summary>
    /// A Bidi object for the line [start, limit), with whitespace at the line's end reset to the
    /// paragraph level (UAX #9 L1).
    /// </summary>
    public Bidi SetLine(int start, int limit)
    {
        var line = new Bidi
        {
            length = limit - start,
            paraLevel = limit > start ? paraLevels[start] : paraLevel,
            levels = levels[start..limit],
            paraLevels = paraLevels[start..limit],
            initialTypes = initialTypes[start..limit]
        };
        for (int j = line.length - 1; j >= 0 && IsTrailingWhitespace(line.initialTypes[j]); j--)
            line.levels[j] = line.paraLevels[j];
        line.direction = ComputeDirection(line.levels, line.paraLevel);
        return line;
    }

    /// <summary>LTR or RTL when every level has that parity, otherwise MIXED.</summary>
    public sbyte GetDirection() => direction;

    public sbyte GetParaLevel() => paraLevel;

    public int GetLength() => length;

    public sbyte GetLevelAt(int charIndex) => levels[charIndex];

    /// <summary>The maximal run of one level that holds the given position.</summary>
    public BidiRun GetLogicalRun(int logicalPosition)
    {
        sbyte level = levels[logicalPosition];
        int start = logicalPosition;
        while (start > 0 && levels[start - 1] == level) start--;
        int limit = logicalPosition + 1;
        while (limit < length && levels[limit] == level) limit++;
        return new BidiRun(start, limit, level);
    }

    /// <summary>
    /// Puts count objects in visual order by their levels (UAX #9 L2): from the highest level down
    /// to the lowest odd one, every run at that level or above is reversed.
    /// </summary>
    public static void ReorderVisually(sbyte[] levels, int levelStart, object[] objects, int objectStart, int count)
    {
        int max = 0;
        int minOdd = int.MaxValue;
        for (int i = 0; i < count; i++)
        {
            int level = levels[levelStart + i];
            if (level > max) max = level;
            if ((level & 1) != 0 && level < minOdd) minOdd = level;
        }
        for (int level = max; level >= minOdd; level--)
        {
            for (int i = 0; i < count; i++)
            {
                if (levels[levelStart + i] < level) continue;
                int end = i;
                while (end < count && levels[levelStart + end] >= level) end++;
                System.Array.Reverse(objects, objectStart + i, end - i);
                i = end;
            }
        }
    }

    private static sbyte ComputeDirection(sbyte[] levels, sbyte paraLevel)
    {
        if (levels.Length == 0) return (sbyte)(paraLevel & 1);
        int parity = levels[0] & 1;
        foreach (sbyte level in levels)
            if ((level & 1) != parity) return MIXED;
        return (sbyte)parity;
    }

    private static bool IsIsolateInitiator(int t) => t == LRI || t == RLI || t == FSI;

    /// <summary>Characters that X9 takes out of the resolution.</summary>
    private static bool IsRemoved(int t) => t == RLE || t == LRE || t == RLO || t == LRO || t == PDF || t == BN;

    private static bool IsTrailingWhitespace(int t) => t == WS || IsIsolateInitiator(t) || t == PDI || IsRemoved(t);

    /// <summary>Neutrals and isolate marks, which N1 and N2 resolve.</summary>
    private static bool IsNeutral(int t) => t == B || t == S || t == WS || t == ON || IsIsolateInitiator(t) || t == PDI;

    /// <summary>L, or R for R, EN and AN (numbers count as R in N0 to N2); -1 otherwise.</summary>
    private static int StrongDirection(int t) => t == L ? L : t == R || t == EN || t == AN ? R : -1;

    /// <summary>
    /// 0 or 1 for the first strong character in [from, to), skipping isolates (UAX #9 P2); -1 if
    /// there is none.
    /// </summary>
    private int FirstStrong(int from, int to)
    {
        int depth = 0;
        for (int i = from; i < to; i++)
        {
            int t = initialTypes[i];
            if (IsIsolateInitiator(t)) depth++;
            else if (t == PDI) { if (depth > 0) depth--; }
            else if (depth == 0 && t == L) return 0;
            else if (depth == 0 && (t == R || t == AL)) return 1;
        }
        return -1;
    }

    /// <summary>
    /// The matching PDI of each isolate initiator in [start, end) (UAX #9 BD9), or -1.
    /// </summary>
    private int[] MatchIsolates(int start, int end)
    {
        var match = new int[end - start];
        var open = new System.Collections.Generic.Stack<int>();
        for (int i = start; i < end; i++)
        {
            match[i - start] = -1;
            int t = initialTypes[i];
            if (IsIsolateInitiator(t)) open.Push(i);
            else if (t == PDI && open.Count > 0) match[open.Pop() - start] = i;
        }
        return match;
    }

    private void ResolveParagraph(char[] text, int[] types, int start, int end, sbyte requested, sbyte[] embeddingLevels, bool first)
    {
        sbyte level = requested;
        if (requested >= LEVEL_DEFAULT_LTR)
        {
            int strong = FirstStrong(start, end);
            level = (sbyte)(strong >= 0 ? strong : requested == LEVEL_DEFAULT_RTL ? 1 : 0);
        }
        if (first) paraLevel = level;
        for (int i = start; i < end; i++) paraLevels[i] = level;

        int[] match = MatchIsolates(start, end);
        if (embeddingLevels == null) ResolveExplicit(types, start, end, level, match);
        else
        {
            for (int i = start; i < end; i++)
            {
                int e = embeddingLevels[i] & 0xff;
                int explicitLevel = System.Math.Max(e & ~LEVEL_OVERRIDE, level);
                levels[i] = (sbyte)explicitLevel;
                if ((e & LEVEL_OVERRIDE) != 0 && !IsRemoved(types[i]) && types[i] != B)
                    types[i] = (explicitLevel & 1) != 0 ? R : L;
                if (types[i] == B) levels[i] = level;
            }
        }

        ResolveSequences(text, types, start, end, level, match);

        // Characters removed by X9 take the level of the character before them.
        for (int i = start; i < end; i++)
            if (IsRemoved(initialTypes[i])) levels[i] = i > start ? levels[i - 1] : level;

        // L1: separators, and whitespace before them or at the paragraph's end, take the paragraph
        // level.
        for (int i = start; i < end; i++)
        {
            int t = initialTypes[i];
            if (t != S && t != B) continue;
            levels[i] = level;
            for (int j = i - 1; j >= start && IsTrailingWhitespace(initialTypes[j]); j--) levels[j] = level;
        }
        for (int j = end - 1; j >= start && IsTrailingWhitespace(initialTypes[j]); j--) levels[j] = level;
    }

    /// <summary>
    /// UAX #9 X1 to X8: embedding levels from the explicit codes, with a stack of at most
    /// MAX_EXPLICIT_LEVEL levels; codes that would overflow it are counted and ignored.
    /// </summary>
    private void ResolveExplicit(int[] types, int start, int end, sbyte paraLevel, int[] match)
    {
        var stackLevel = new int[MAX_EXPLICIT_LEVEL + 2];
        var stackOverride = new int[MAX_EXPLICIT_LEVEL + 2];
        var stackIsolate = new bool[MAX_EXPLICIT_LEVEL + 2];
        stackLevel[0] = paraLevel;
        stackOverride[0] = -1;
        int sp = 1;
        int overflowIsolates = 0, overflowEmbeddings = 0, validIsolates = 0;

        for (int i = start; i < end; i++)
        {
            int t = types[i];
            int current = stackLevel[sp - 1];
            switch (t)
            {
                case RLE:
                case LRE:
                case RLO:
                case LRO:
                {
                    levels[i] = (sbyte)current;
                    int next = t == RLE || t == RLO ? (current + 1) | 1 : (current + 2) & ~1;
                    if (next <= MAX_EXPLICIT_LEVEL && overflowIsolates == 0 && overflowEmbeddings == 0)
                    {
                        stackLevel[sp] = next;
                        stackOverride[sp] = t == RLO ? R : t == LRO ? L : -1;
                        stackIsolate[sp++] = false;
                    }
                    else if (overflowIsolates == 0) overflowEmbeddings++;
                    break;
                }
                case RLI:
                case LRI:
                case FSI:
                {
                    levels[i] = (sbyte)current;
                    if (stackOverride[sp - 1] >= 0) types[i] = stackOverride[sp - 1];
                    int pdi = match[i - start];
                    bool rtl = t == RLI || (t == FSI && FirstStrong(i + 1, pdi >= 0 ? pdi : end) == 1);
                    int next = rtl ? (current + 1) | 1 : (current + 2) & ~1;
                    if (next <= MAX_EXPLICIT_LEVEL && overflowIsolates == 0 && overflowEmbeddings == 0)
                    {
                        validIsolates++;
                        stackLevel[sp] = next;
                        stackOverride[sp] = -1;
                        stackIsolate[sp++] = true;
                    }
                    else overflowIsolates++;
                    break;
                }
                case PDI:
                    if (overflowIsolates > 0) overflowIsolates--;
                    else if (validIsolates > 0)
                    {
                        overflowEmbeddings = 0;
                        while (!stackIsolate[sp - 1]) sp--;
                        sp--;
                        validIsolates--;
                    }
                    levels[i] = (sbyte)stackLevel[sp - 1];
                    if (stackOverride[sp - 1] >= 0) types[i] = stackOverride[sp - 1];
                    break;
                case PDF:
                    if (overflowIsolates > 0) { }
                    else if (overflowEmbeddings > 0) overflowEmbeddings--;
                    else if (!stackIsolate[sp - 1] && sp >= 2) sp--;
                    levels[i] = (sbyte)current;
                    break;
                case B:
                    levels[i] = paraLevel;
                    break;
                case BN:
                    levels[i] = (sbyte)current;
                    break;
                default:
                    levels[i] = (sbyte)current;
                    if (stackOverride[sp - 1] >= 0) types[i] = stackOverride[sp - 1];
                    break;
            }
        }
    }

    /// <summary>
    /// UAX #9 X10: splits [start, end) into isolating run sequences and resolves each one.
    /// </summary>
    private void ResolveSequences(char[] text, int[] types, int start, int end, sbyte paraLevel, int[] match)
    {
        var kept = new System.Collections.Generic.List<int>();
        for (int i = start; i < end; i++)
            if (!IsRemoved(initialTypes[i])) kept.Add(i);
        if (kept.Count == 0) return;

        // Level runs as [first, limit) ranges of kept.
        var runStarts = new System.Collections.Generic.List<int>();
        var runOfFirstChar = new System.Collections.Generic.Dictionary<int, int>();
        for (int k = 0; k < kept.Count; k++)
        {
            if (k == 0 || levels[kept[k]] != levels[kept[k - 1]])
            {
                runOfFirstChar[kept[k]] = runStarts.Count;
                runStarts.Add(k);
            }
        }
        int runCount = runStarts.Count;
        int RunLimit(int r) => r + 1 < runCount ? runStarts[r + 1] : kept.Count;

        // A run that ends with an isolate initiator continues with the run its matching PDI starts.
        var next = new int[runCount];
        var continued = new bool[runCount];
        for (int r = 0; r < runCount; r++)
        {
            next[r] = -1;
            int last = kept[RunLimit(r) - 1];
            if (!IsIsolateInitiator(initialTypes[last])) continue;
            int pdi = match[last - start];
            if (pdi >= 0 && runOfFirstChar.TryGetValue(pdi, out int pdiRun))
            {
                next[r] = pdiRun;
                continued[pdiRun] = true;
            }
        }

        var sequence = new System.Collections.Generic.List<int>();
        sbyte[] explicitLevels = (sbyte[])levels.Clone();
        for (int r = 0; r < runCount; r++)
        {
            if (continued[r]) continue;
            sequence.Clear();
            int firstK = runStarts[r];
            int lastK = 0;
            for (int run = r; run >= 0; run = next[run])
            {
                for (int k = runStarts[run]; k < RunLimit(run); k++) sequence.Add(kept[k]);
                lastK = RunLimit(run) - 1;
            }
            int level = levels[sequence[0]];
            int before = firstK > 0 ? explicitLevels[kept[firstK - 1]] : paraLevel;
            int lastChar = sequence[sequence.Count - 1];
            int after = IsIsolateInitiator(initialTypes[lastChar]) || lastK + 1 >= kept.Count
                ? paraLevel
                : explicitLevels[kept[lastK + 1]];
            int sos = (System.Math.Max(before, level) & 1) != 0 ? R : L;
            int eos = (System.Math.Max(after, level) & 1) != 0 ? R : L;
            ResolveSequence(text, types, sequence, level, sos, eos);
        }
    }

    /// <summary>
    /// UAX #9 W1 to W7, N0 to N2 and I1 to I2 over one isolating run sequence.
    /// </summary>
    private void ResolveSequence(char[] text, int[] types, System.Collections.Generic.List<int> pos, int level, int sos, int eos)
    {
        int n = pos.Count;
        var t = new int[n];
        for (int k = 0; k < n; k++) t[k] = types[pos[k]];
        int embedding = (level & 1) != 0 ? R : L;

        // W1: a mark takes the type before it, or ON after an isolate mark.
        for (int k = 0; k < n; k++)
            if (t[k] == NSM)
                t[k] = k == 0 ? sos : IsIsolateInitiator(t[k - 1]) || t[k - 1] == PDI ? ON : t[k - 1];

        // W2 and W3: EN after AL becomes AN, then AL becomes R.
        int lastStrong = sos;
        for (int k = 0; k < n; k++)
        {
            if (t[k] == L || t[k] == R || t[k] == AL) lastStrong = t[k];
            else if (t[k] == EN && lastStrong == AL) t[k] = AN;
        }
        for (int k = 0; k < n; k++)
            if (t[k] == AL) t[k] = R;

        // W4: one separator between two numbers of one kind joins them.
        for (int k = 1; k < n - 1; k++)
        {
            if (t[k] == ES && t[k - 1] == EN && t[k + 1] == EN) t[k] = EN;
            else if (t[k] == CS && t[k - 1] == EN && t[k + 1] == EN) t[k] = EN;
            else if (t[k] == CS && t[k - 1] == AN && t[k + 1] == AN) t[k] = AN;
        }

        // W5: terminators next to EN become EN.
        for (int k = 0; k < n; k++)
        {
            if (t[k] != ET) continue;
            int e = k;
            while (e < n && t[e] == ET) e++;
            if ((k > 0 && t[k - 1] == EN) || (e < n && t[e] == EN))
                for (int j = k; j < e; j++) t[j] = EN;
            k = e - 1;
        }

        // W6 and W7: other separators and terminators become ON; EN after L becomes L.
        for (int k = 0; k < n; k++)
            if (t[k] == ES || t[k] == ET || t[k] == CS) t[k] = ON;
        lastStrong = sos;
        for (int k = 0; k < n; k++)
        {
            if (t[k] == L || t[k] == R) lastStrong = t[k];
            else if (t[k] == EN && lastStrong == L) t[k] = L;
        }

        ResolveBrackets(text, pos, t, sos, embedding);

        // N1 and N2: neutrals between two strong types of one direction take it; the rest take the
        // embedding direction.
        for (int k = 0; k < n; k++)
        {
            if (!IsNeutral(t[k])) continue;
            int e = k;
            while (e < n && IsNeutral(t[e])) e++;
            int leading = k == 0 ? sos : StrongDirection(t[k - 1]);
            int trailing = e == n ? eos : StrongDirection(t[e]);
            int resolved = leading == trailing ? leading : embedding;
            for (int j = k; j < e; j++) t[j] = resolved;
            k = e - 1;
        }

        // I1 and I2.
        for (int k = 0; k < n; k++)
        {
            int p = pos[k];
            if ((levels[p] & 1) == 0)
            {
                if (t[k] == R) levels[p] += 1;
                else if (t[k] == AN || t[k] == EN) levels[p] += 2;
            }
            else if (t[k] == L || t[k] == EN || t[k] == AN) levels[p] += 1;
        }
    }

    /// <summary>
    /// UAX #9 N0: a bracket pair takes the embedding direction when it holds a strong type of that
    /// direction, else the opposite one when both its content and the context before it have it.
    /// </summary>
    private void ResolveBrackets(char[] text, System.Collections.Generic.List<int> pos, int[] t, int sos, int embedding)
    {
        int n = pos.Count;
        var pairs = new System.Collections.Generic.List<(int Open, int Close)>();
        var openers = new System.Collections.Generic.List<(int Closing, int At)>();
        for (int k = 0; k < n; k++)
        {
            if (t[k] != ON) continue;
            int c = text[pos[k]];
            int bracketType = UCharacter.GetIntPropertyValue(c, 0x1015);
            if (bracketType == UCharacter.BidiPairedBracketType.OPEN)
            {
                // BD16: past the stack limit, no further pairs are looked for.
                if (openers.Count == MAX_BRACKET_DEPTH) break;
                openers.Add((CanonicalBracket(UCharacter.GetBidiPairedBracket(c)), k));
            }
            else if (bracketType == UCharacter.BidiPairedBracketType.CLOSE)
            {
                int closing = CanonicalBracket(c);
                for (int s = openers.Count - 1; s >= 0; s--)
                {
                    if (openers[s].Closing != closing) continue;
                    pairs.Add((openers[s].At, k));
                    openers.RemoveRange(s, openers.Count - s);
                    break;
                }
            }
        }
        pairs.Sort((a, b) => a.Open.CompareTo(b.Open));

        int opposite = embedding == L ? R : L;
        foreach (var (open, close) in pairs)
        {
            bool foundEmbedding = false, foundOpposite = false;
            for (int k = open + 1; k < close; k++)
            {
                int strong = StrongDirection(t[k]);
                if (strong == embedding) { foundEmbedding = true; break; }
                if (strong == opposite) foundOpposite = true;
            }
            int resolved;
            if (foundEmbedding) resolved = embedding;
            else if (foundOpposite)
            {
                int before = sos;
                for (int k = open - 1; k >= 0; k--)
                {
                    int strong = StrongDirection(t[k]);
                    if (strong >= 0) { before = strong; break; }
                }
                resolved = before == opposite ? opposite : embedding;
            }
            else continue;

            SetBracket(pos, t, open, resolved);
            SetBracket(pos, t, close, resolved);
        }
    }

    /// <summary>Sets a bracket's type, and that of the marks that followed it in the text.</summary>
    private void SetBracket(System.Collections.Generic.List<int> pos, int[] t, int k, int type)
    {
        t[k] = type;
        for (int j = k + 1; j < pos.Count && initialTypes[pos[j]] == NSM; j++) t[j] = type;
    }

    /// <summary>U+2329 and U+232A pair with their canonical equivalents U+3008 and U+3009.</summary>
    private static int CanonicalBracket(int c) => c == 0x2329 ? 0x3008 : c == 0x232A ? 0x3009 : c;
}

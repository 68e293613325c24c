using RallaLix.Icu.Lang;
using RallaLix.Icu.Text;
using RallaLix.Java.Lang;
using ICU_Bidi = RallaLix.Icu.Text.Bidi;
using ja;

namespace RallaLix.Java.Text;

/// <summary>
/// Shim for <c>java.text.Bidi</c> backed by ICU's <c>Bidi</c>.
/// </summary>
public sealed class Bidi
{
    /// <summary>Direction constant: left-to-right.</summary>
    public const int DIRECTION_LEFT_TO_RIGHT = 0;
    /// <summary>Direction constant: right-to-left.</summary>
    public const int DIRECTION_RIGHT_TO_LEFT = 1;
    /// <summary>Direction constant: auto, default left-to-right.</summary>
    public const int DIRECTION_DEFAULT_LEFT_TO_RIGHT = -2;
    /// <summary>Direction constant: auto, default right-to-left.</summary>
    public const int DIRECTION_DEFAULT_RIGHT_TO_LEFT = -1;

    private readonly ICU_Bidi _bidi;
    // Lazily computed flattened list of (logicalStart, logicalLimit, level) per logical run
    private List<(int Start, int Limit, int Level)> _runs;

    /// <summary>Constructs a Bidi object for the given styled paragraph text.</summary>
    public Bidi(string paragraph, int flags)
    {
        // A null paragraph throws IllegalArgumentException instead of a NullReferenceException.
        if (paragraph == null) throw new IllegalArgumentException("paragraph is null");
        _bidi = new ICU_Bidi();
        _bidi.SetPara(paragraph, _flags(flags), null);
    }

    /// <summary>Constructs a Bidi object for the given styled paragraph.</summary>
    public Bidi(char[] text, int textStart, sbyte[] embeddings, int embStart, int paragraphLength, int flags)
    {
        if (text == null) throw new IllegalArgumentException("text is null");
        // Bounds are written as length minus start, so start plus length can never overflow int.
        // Embeddings are checked only when supplied.
        if (paragraphLength < 0 || textStart < 0 || paragraphLength > text.Length - textStart ||
            (embeddings != null && (embStart < 0 || paragraphLength > embeddings.Length - embStart)))
            throw new IllegalArgumentException(Messages.ai());

        // The slice is copied so ICU sees just the paragraph, starting at index 0.
        char[] para = new char[paragraphLength];
        Array.Copy(text, textStart, para, 0, paragraphLength);

        sbyte[] levels = null;
        if (embeddings != null)
        {
            levels = new sbyte[paragraphLength];
            for (int i = 0; i < paragraphLength; i++)
            {
                sbyte e = embeddings[embStart + i];
                // A negative value means an override at level |e|, which is marked with the high
                // bit. Example: -3 becomes 3|128 = 131, stored as sbyte -125. Zero and positive
                // values pass through unchanged.
                levels[i] = e < 0 ? (sbyte)((-e) | 128) : e;
            }
        }

        _bidi = new ICU_Bidi();
        _bidi.SetPara(para, _flags(flags), levels);
    }

    /// <summary>Internal constructor from an already-prepared <see cref="ICU_Bidi"/>.</summary>
    private Bidi(ICU_Bidi bidi) { _bidi = bidi; }

    /// <summary>
    /// Only the three named values are matched. Any other flag, including
    /// DIRECTION_DEFAULT_LEFT_TO_RIGHT, maps to 126.
    /// </summary>
    private static sbyte _flags(int flags) => flags switch
    {
        DIRECTION_LEFT_TO_RIGHT      => (sbyte)0,
        DIRECTION_RIGHT_TO_LEFT      => (sbyte)1,
        DIRECTION_DEFAULT_RIGHT_TO_LEFT => (sbyte)127,
        _                            => (sbyte)126
    };

    /// <summary>Create a Bidi object representing a line or line-fragment of the paragraph.</summary>
    public Bidi CreateLineBidi(int lineStart, int lineLimit)
    {
        // An empty line (lineStart == lineLimit) is allowed.
        if (lineStart < 0 || lineLimit < 0 || lineStart > lineLimit || lineLimit > GetLength())
            throw new IllegalArgumentException("lineStart:" + lineStart + " lineLimit:" + lineLimit);
        // The line object gets its own empty run cache.
        return new Bidi(_bidi.SetLine(lineStart, lineLimit));
    }

    /// <summary>Tests if the text contained in this Bidi object is "mixed" (mixed LTR and RTL).</summary>
    public bool IsMixed() => !IsLeftToRight() && !IsRightToLeft();

    /// <summary>Tests if the text is all left-to-right.</summary>
    public bool IsLeftToRight() => _bidi.GetDirection() == 0 && (_bidi.GetParaLevel() & 1) == 0;

    /// <summary>Tests if the text is all right-to-left.</summary>
    public bool IsRightToLeft() => _bidi.GetDirection() == 1 && (_bidi.GetParaLevel() & 1) == 1;

    /// <summary>Returns the length of the text (line) analysed.</summary>
    public int GetLength() => _bidi.GetLength();

    /// <summary>Returns true if the base direction is left-to-right.</summary>
    public bool BaseIsLeftToRight() => (_bidi.GetParaLevel() & 1) == 0;

    /// <summary>Returns the base embedding level (0 = LTR, 1 = RTL).</summary>
    public int GetBaseLevel() => _bidi.GetParaLevel();

    /// <summary>Returns the level of the character at the given offset.</summary>
    public int GetLevelAt(int offset)
        => (offset >= 0 && offset < GetLength()) ? _bidi.GetLevelAt(offset) : GetBaseLevel();

    /// <summary>Builds the run list from ICU, caching it for repeated access.</summary>
    private List<(int Start, int Limit, int Level)> _ensureRuns()
    {
        // Runs are built once per instance and never rebuilt.
        if (_runs == null)
        {
            _runs = new List<(int, int, int)>();
            int logIdx = 0;
            while (logIdx < GetLength())
            {
                // Each logical run is fetched from its start, and jumping to its limit visits
                // every run once in logical order. Example: levels 0,0,0,1,1,1 give (0,3,0) and
                // (3,6,1). Empty text gives no runs.
                BidiRun r = _bidi.GetLogicalRun(logIdx);
                _runs.Add((r.GetStart(), r.GetLimit(), r.GetEmbeddingLevel()));
                logIdx = r.GetLimit();
            }
        }
        return _runs;
    }

    /// <summary>Returns the number of level runs.</summary>
    public int GetRunCount() => _ensureRuns().Count;

    /// <summary>Returns the level of a given run.</summary>
    public int GetRunLevel(int run) => (run >= 0 && run < _ensureRuns().Count) ? _ensureRuns()[run].Level : GetBaseLevel();

    /// <summary>Returns the start of the logical range of text stored in a given run.</summary>
    public int GetRunStart(int run) => (run >= 0 && run < _ensureRuns().Count) ? _ensureRuns()[run].Start : GetLength();

    /// <summary>Returns the limit of the logical range of text stored in a given run.</summary>
    public int GetRunLimit(int run) => (run >= 0 && run < _ensureRuns().Count) ? _ensureRuns()[run].Limit : GetLength();

    /// <summary>Checks if the input text requires bidirectional reordering.</summary>
    public static bool RequiresBidi(char[] text, int start, int limit)
    {
        // start == limit is allowed and returns false.
        if (start < 0 || start > limit || limit > text.Length)
            throw new IllegalArgumentException("start: " + start + " limit: " + limit);
        int i = start;
        while (i < limit)
        {
            int cp = JCharacter.CodePointAt(text, i);
            // Advances two chars for a supplementary code point (a surrogate pair), otherwise one.
            i += cp >= 0x10000 ? 2 : 1;
            // Stops at the first character whose direction is in the set below. Left-to-right
            // embeddings and overrides alone never require bidi.
            if (_isBidiRequired(UCharacter.GetDirection(cp))) return true;
        }
        return false;
    }

    private static bool _isBidiRequired(int dir) => dir switch
    {
        UCharacter.RIGHT_TO_LEFT             => true,
        UCharacter.ARABIC_NUMBER             => true,
        UCharacter.RIGHT_TO_LEFT_ARABIC      => true,
        UCharacter.RIGHT_TO_LEFT_EMBEDDING   => true,
        UCharacter.RIGHT_TO_LEFT_OVERRIDE    => true,
        _                                    => false
    };

    /// <summary>Reorders the objects in the array based on their visual positions.</summary>
    public static void ReorderVisually(sbyte[] levels, int levelStart, object[] objects, int objectStart, int count)
    {
        // Uses the same subtraction form, so index plus count cannot overflow.
        if (count < 0 || levelStart < 0 || objectStart < 0 ||
            levelStart > levels.Length - count || objectStart > objects.Length - count)
            throw new IllegalArgumentException("count:" + count + Messages.al());
        ICU_Bidi.ReorderVisually(levels, levelStart, objects, objectStart, count);
    }

    /// <inheritdoc/>
    public override string ToString()
        => GetType().FullName + "[direction:" + _bidi.GetDirection() +
           " baseLevel:" + GetBaseLevel() + " length:" + GetLength() +
           " runs:" + GetRunCount() + "]";
}

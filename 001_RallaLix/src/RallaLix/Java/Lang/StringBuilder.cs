using ja;

namespace RallaLix.Java.Lang;

/// <summary>Java-compatible <c>StringBuilder</c> wrapper around <see cref="System.Text.StringBuilder" />.</summary>
public class StringBuilder
{
    /// <summary>
    /// Every member delegates to this buffer, so Length, indexing and Capacity always reflect its
    /// state directly.
    /// </summary>
    private readonly System.Text.StringBuilder sb;
    /// <summary>
    /// One mebibyte of characters; buffers up to this length are searched as a single string,
    /// longer ones in windows of this stride.
    /// </summary>
    private const int SegmentSize = 1048576;

    /// <summary>Initializes a new instance of the <see cref="StringBuilder" /> class.</summary>
    public StringBuilder() { sb = new System.Text.StringBuilder(16); }
    /// <summary>Initializes a new instance of the <see cref="StringBuilder" /> class.</summary>
    public StringBuilder(int capacity) { sb = new System.Text.StringBuilder(System.Math.Max(0, capacity)); }
    /// <summary>Initializes a new instance of the <see cref="StringBuilder" /> class.</summary>
    public StringBuilder(string str) { sb = new System.Text.StringBuilder(str); }
    /// <summary>Initializes a new instance of the <see cref="StringBuilder" /> class.</summary>
    public StringBuilder(object seq) { sb = new System.Text.StringBuilder(JObject.ToString(seq)); }

    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(string s) { sb.Append(s ?? Messages.aW()); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(StringBuilder s) { sb.Append(s == null ? Messages.aW() : s.ToString()); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(char c) { sb.Append(c); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(int i) { sb.Append(i.ToString(System.Globalization.CultureInfo.InvariantCulture)); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(long l) { sb.Append(l.ToString(System.Globalization.CultureInfo.InvariantCulture)); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(float f) { sb.Append(JavaFormat.Float(f)); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(double d) { sb.Append(JavaFormat.Double(d)); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(bool b) { sb.Append(b ? Messages.Bm() : Messages.BM()); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(char[] str) { sb.Append(str); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(char[] str, int offset, int len) { sb.Append(str, offset, len); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(string s, int start, int end) { sb.Append(s ?? Messages.aW(), start, end - start); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder Append(object o) { sb.Append(JString.ValueOf(o)); return this; }
    /// <summary>Appends the specified value to this object and returns this builder.</summary>
    public StringBuilder AppendCodePoint(int codePoint) { sb.Append(JCharacter.ToChars(codePoint)); return this; }

    /// <summary>Returns the length (character count).</summary>
    public int Length() { return sb.Length; }
    /// <summary>Returns whether the object is empty.</summary>
    public bool IsEmpty() { return sb.Length == 0; }
    /// <summary>Returns the capacity.</summary>
    public int Capacity() { return sb.Capacity; }
    /// <summary>Handles EnsureCapacity.</summary>
    public void EnsureCapacity(int minimumCapacity) { sb.EnsureCapacity(minimumCapacity); }
    /// <summary>Handles TrimToSize.</summary>
    public void TrimToSize() { }
    /// <summary>Returns the character at the specified index.</summary>
    public char CharAt(int index)
    {
        // Bounds are checked here so an out-of-range index raises IndexOutOfRangeException with
        // the index and length in the message.
        if (index < 0 || index >= sb.Length) { throw new System.IndexOutOfRangeException(Messages.CZ() + index + Messages.cu() + sb.Length); }
        return sb[index];
    }
    /// <summary>Returns the code point at the specified index, including surrogate pairs.</summary>
    public int CodePointAt(int index)
    {
        char ch = CharAt(index);
        // A high surrogate at the last index, or one not followed by a low surrogate, is returned
        // alone as its char value.
        return char.IsHighSurrogate(ch) && index + 1 < sb.Length && char.IsLowSurrogate(sb[index + 1])
            ? char.ConvertToUtf32(ch, sb[index + 1]) : ch;
    }
    /// <summary>Sets the character at the specified index.</summary>
    public void SetCharAt(int index, char ch)
    {
        if (index < 0 || index >= sb.Length) { throw new System.IndexOutOfRangeException(Messages.CZ() + index + Messages.cu() + sb.Length); }
        sb[index] = ch;
    }
    /// <summary>Sets the content length, truncating or padding with <c>'\0'</c> up to the requested size.</summary>
    public void SetLength(int newLength)
    {
        // Only negative lengths are rejected; growing pads with '\0', so SetLength(5) on "ab"
        // yields "ab" plus three NULs.
        if (newLength < 0) { throw new System.IndexOutOfRangeException(Messages.cV() + newLength); }
        if (newLength < sb.Length) { sb.Length = newLength; }
        else { sb.Append('\0', newLength - sb.Length); }
    }

    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, string s) { sb.Insert(offset, s ?? Messages.aW()); return this; }
    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, char c) { sb.Insert(offset, c); return this; }
    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, int i) { sb.Insert(offset, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); return this; }
    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, long l) { sb.Insert(offset, l.ToString(System.Globalization.CultureInfo.InvariantCulture)); return this; }
    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, float f) { sb.Insert(offset, JavaFormat.Float(f)); return this; }
    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, double d) { sb.Insert(offset, JavaFormat.Double(d)); return this; }
    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, bool b) { sb.Insert(offset, b ? Messages.Bm() : Messages.BM()); return this; }
    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, char[] str) { sb.Insert(offset, str); return this; }
    /// <summary>Inserts the value at the specified position and returns this builder.</summary>
    public StringBuilder Insert(int offset, object o) { sb.Insert(offset, JString.ValueOf(o)); return this; }
    /// <summary>Deletes content in the range and returns this builder.</summary>
    public StringBuilder Delete(int start, int end)
    {
        // Like Java, an end beyond the length is clamped, so Delete(2, 100) on "abcdef" leaves
        // "ab".
        if (end > sb.Length) { end = sb.Length; }
        // The start check runs after clamping, so start equal to the length is accepted and
        // deletes nothing.
        if (start < 0 || start > end) { throw new System.IndexOutOfRangeException(Messages.cv() + start + Messages.ca() + end + Messages.Cz() + sb.Length); }
        sb.Remove(start, end - start);
        return this;
    }
    /// <summary>Deletes the character at the specified index and returns this builder.</summary>
    public StringBuilder DeleteCharAt(int index)
    {
        if (index < 0 || index >= sb.Length) { throw new System.IndexOutOfRangeException(Messages.CZ() + index + Messages.cu() + sb.Length); }
        sb.Remove(index, 1);
        return this;
    }
    /// <summary>Replaces content in the range with the specified string and returns this builder.</summary>
    public StringBuilder Replace(int start, int end, string str)
    {
        // End is clamped to the length as in Delete; start is not checked here, so out-of-range
        // starts fail inside Remove.
        if (end > sb.Length) { end = sb.Length; }
        // Remove runs before Insert so the new text lands where the removed range began.
        sb.Remove(start, end - start).Insert(start, str);
        return this;
    }
    /// <summary>Reverses the object in place, preserving surrogate pairs.</summary>
    public StringBuilder Reverse()
    {
        // The current text is copied out first because the buffer is cleared and refilled in
        // reverse order.
        string cur = sb.ToString();
        sb.Clear();
        for (int i = cur.Length - 1; i >= 0; i--)
        {
            char ch = cur[i];
            // A low surrogate preceded by a high one is emitted as the pair in original order, so
            // supplementary characters survive reversal.
            if (char.IsLowSurrogate(ch) && i > 0 && char.IsHighSurrogate(cur[i - 1]))
            {
                sb.Append(cur[i - 1]).Append(ch);
                // Skips the high surrogate that was just appended with its partner.
                i--;
            }
            else { sb.Append(ch); }
        }
        return this;
    }

    /// <summary>Returns the first index of the substring, or <c>-1</c>.</summary>
    public int IndexOf(string str) { return IndexOf(str, 0); }

    /// <summary>
    /// Returns the first index of the substring at or after <paramref name="fromIndex" />, or <c>-1</c>.
    /// An empty substring yields <c>max(fromIndex, 0)</c> clamped to the length.
    /// </summary>
    public int IndexOf(string str, int fromIndex)
    {
        int len = sb.Length;
        // Large buffers are searched in overlapping ordinal segments instead of being materialised whole.
        if (len <= SegmentSize)
        {
            // Small buffers defer to JString so the Java semantics for negative and oversized
            // fromIndex apply unchanged.
            return JString.IndexOf(sb.ToString(), str, fromIndex);
        }
        // Negative start positions are treated as zero.
        int from = System.Math.Max(fromIndex, 0);
        if (str.Length == 0)
        {
            // An empty needle matches at the start position clamped to the length, mirroring the
            // small-buffer path.
            return System.Math.Min(from, len);
        }
        // The loop stops once fewer characters remain than the needle needs, so no window is
        // shorter than the needle.
        for (int pos = from; pos + str.Length <= len; pos += SegmentSize)
        {
            // Each window extends str.Length - 1 characters past the stride, so a match straddling
            // a boundary is still found; with a 3-char needle a window is SegmentSize + 2 long.
            int take = System.Math.Min(len - pos, SegmentSize + str.Length - 1);
            // Ordinal comparison keeps the search culture-independent, matching Java's
            // char-by-char equality.
            int idx = sb.ToString(pos, take).IndexOf(str, System.StringComparison.Ordinal);
            if (idx >= 0)
            {
                // Window-relative hits are converted back to buffer positions; windows are scanned
                // in order, so the first hit is the lowest index.
                return pos + idx;
            }
        }
        return -1;
    }
    /// <summary>Returns the last index of the substring, or <c>-1</c>.</summary>
    public int LastIndexOf(string str) { return JString.LastIndexOf(sb.ToString(), str); }
    /// <summary>Returns the last index of the substring, or <c>-1</c>.</summary>
    public int LastIndexOf(string str, int fromIndex) { return JString.LastIndexOf(sb.ToString(), str, fromIndex); }

    /// <summary>Returns the substring, with Java bounds behavior.</summary>
    public string Substring(int start) { return Substring(start, sb.Length); }
    /// <summary>Returns the substring, with Java bounds behavior.</summary>
    public string Substring(int start, int end)
    {
        // Invalid ranges are handed to JString so they fail the same way a Java substring would.
        if (start < 0 || end > sb.Length || start > end) { return JString.Substring(sb.ToString(), start, end); }
        return sb.ToString(start, end - start);
    }
    /// <summary>Returns the subsequence.</summary>
    public string SubSequence(int start, int end) { return Substring(start, end); }
    /// <summary>Copies characters to the destination array.</summary>
    public void GetChars(int srcBegin, int srcEnd, char[] dst, int dstBegin) { sb.CopyTo(srcBegin, dst, dstBegin, srcEnd - srcBegin); }
    /// <summary>Compares with another character sequence by code point ordering.</summary>
    public int CompareTo(StringBuilder other) { return JString.CompareTo(ToString(), other.ToString()); }
    /// <summary>Returns the built string.</summary>
    public override string ToString() { return sb.ToString(); }
}

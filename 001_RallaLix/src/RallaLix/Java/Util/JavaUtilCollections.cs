/*
 * Supplies Java-style BitSet, Optional and Date types. BitSet keeps its bits in a BitArray that
 * writes grow on demand, while reads past the end report false. Optional pairs a value with a
 * presence flag, so a present value is told apart from absence. Date holds epoch milliseconds, and
 * it compares, tests equality and hashes by that count.
 */
using System;
using System.Collections;

namespace RallaLix.Java.Util;

// ---------------------------------------------------------------------------
// Port BitSet
// ---------------------------------------------------------------------------

public class BitSet : ICloneable
{
    private System.Collections.BitArray bits;

    public BitSet() : this(64) { }

    /// <summary>
    /// The array length is at least 1, so zero or a negative nbits still gives a one-bit array.
    /// </summary>
    public BitSet(int nbits) { this.bits = new System.Collections.BitArray(System.Math.Max(1, nbits)); }

    /// <summary>
    /// Growth goes to the larger of i + 1 and double the length: from 64, Set(70) grows to 128 and
    /// Set(300) to 301. BitArray keeps existing bits and clears the new ones.
    /// </summary>
    private void Grow(int i) { if (i >= bits.Length) bits.Length = System.Math.Max(i + 1, bits.Length * 2); }

    /// <summary>
    /// Indexes beyond the capacity read as false. A negative index passes the bound check and
    /// reaches BitArray's indexer, which throws.
    /// </summary>
    public bool Get(int index) { return index < bits.Length && bits[index]; }

    public void Set(int index) { Grow(index); bits[index] = true; }

    public void Set(int index, bool value) { Grow(index); bits[index] = value; }

    /// <summary>
    /// toIndex is exclusive, so fromIndex &gt;= toIndex sets nothing.
    /// </summary>
    public void Set(int fromIndex, int toIndex) { for (int i = fromIndex; i < toIndex; i++) Set(i); }

    /// <summary>
    /// Clearing beyond the capacity does nothing and never grows the array.
    /// </summary>
    public void Clear(int index) { if (index < bits.Length) bits[index] = false; }

    public void Clear() { bits.SetAll(false); }

    public int NextSetBit(int fromIndex)
    {
        // Returns -1 when no set bit is found from fromIndex on.
        for (int i = System.Math.Max(0, fromIndex); i < bits.Length; i++) if (bits[i]) return i;
        return -1;
    }

    public int NextClearBit(int fromIndex)
    {
        // When every bit from fromIndex to the end is set, the result is bits.Length, since bits
        // past the capacity count as clear; with 64 bits all set the result is 64.
        int i = System.Math.Max(0, fromIndex);
        while (i < bits.Length && bits[i]) i++;
        return i;
    }

    public int Cardinality() { int n = 0; foreach (bool b in bits) n += b ? 1 : 0; return n; }

    /// <summary>
    /// Returns the highest set bit plus one, not the capacity: with only bit 5 set, the result is
    /// 6.
    /// </summary>
    public int Length() { for (int i = bits.Length - 1; i >= 0; i--) if (bits[i]) return i + 1; return 0; }

    public bool IsEmpty() { return Length() == 0; }

    /// <summary>
    /// The 64-bit array made by new BitSet() is replaced at once by a copy of this one's bits, so
    /// the clone keeps the same capacity.
    /// </summary>
    public object Clone() { BitSet c = new BitSet(); c.bits = (System.Collections.BitArray) bits.Clone(); return c; }
}

// ---------------------------------------------------------------------------
// Port Optional<T>
// ---------------------------------------------------------------------------

public sealed class Optional<T>
{
    private readonly T value;
    private readonly bool present;

    private Optional(T value, bool present) { this.value = value; this.present = present; }

    public static Optional<T> Of(T value)
    {
        T v = value;
        // A null value is rejected here; OfNullable is the form that maps null to empty.
        if (v == null) throw new System.NullReferenceException();
        return new Optional<T>(v, true);
    }

    // Returns an Optional holding value, or empty if value is null.
    public static Optional<T> OfNullable(T value) { return new Optional<T>(value, value != null); }

    /// <summary>
    /// An empty Optional holds default(T), which Get never returns because of its presence check.
    /// </summary>
    public static Optional<T> Empty() { return new Optional<T>(default(T), false); }

    public bool IsPresent() { return present; }

    public T Get()
    {
        if (!present) throw new NoSuchElementException("Optional.Get called on empty optional");
        return value;
    }

    // Returns the value if present, otherwise other.
    public T OrElse(T other) { return present ? value : other; }
}

// ---------------------------------------------------------------------------
// Port Date
// ---------------------------------------------------------------------------

// A java.util.Date backed by epoch milliseconds.
public class Date
{
    private long m;

    // Creates a Date at the current time.
    public Date() : this(RallaLix.Java.Lang.JSystem.CurrentTimeMillis()) { }

    public Date(long date) { m = date; }

    // Returns the time since the Epoch in milliseconds.
    public long GetTime() { return m; }

    public bool Before(Date when) { return m < when.GetTime(); }

    /// <summary>
    /// Orders by milliseconds; a null other throws.
    /// </summary>
    public int CompareTo(Date other) { return m.CompareTo(other.GetTime()); }

    public bool After(Date when) { return m > when.GetTime(); }

    public void SetTime(long t) { m = t; }

    internal DateTimeOffset ToDateTimeOffset() { return DateTimeOffset.FromUnixTimeMilliseconds(m); }

    public override bool Equals(object obj)
    {
        Date o = obj as Date;
        // Only another Date with the same millisecond count is equal; any other type, or null, is
        // not.
        return o != null && o.m == m;
    }

    public override int GetHashCode() { return RallaLix.Java.Lang.JLong.HashCode(m); }
}

/*
 * Keeps bytes in an sbyte array and tracks a window onto it through the position, limit, capacity
 * and mark inherited from Buffer. Every buffer index is turned into an array index by adding
 * offset. Relative reads go through Ix(count), which checks room before limit and advances
 * position; absolute accesses use Ix(index, count), which checks against limit and leaves position
 * alone. Multi-byte values are assembled and split by GetLong and PutLong in the byte order held
 * in bigEndian. Slice, Duplicate and AsReadOnlyBuffer return new buffers over the same array, so
 * writes through one are seen through the others.
 */
using System;
using ja;

namespace RallaLix.Java.Nio
{
    /// <summary>
    /// Java ByteBuffer using sbyte arrays.
    /// </summary>
    public class ByteBuffer : Buffer
    {
        /// <summary>
        /// The backing array. It is shared with slices, duplicates and read-only views, and it is
        /// the caller's own array when the buffer comes from Wrap.
        /// </summary>
        private readonly sbyte[] hb;
        /// <summary>
        /// Array index of buffer index 0. It is nonzero only for slices, where it equals the
        /// parent's offset plus the parent's position at the time of slicing.
        /// </summary>
        private readonly int offset;
        /// <summary>
        /// Byte order for GetLong and PutLong. It starts big-endian and changes only through
        /// Order(ByteOrder).
        /// </summary>
        private bool bigEndian = true;
        private readonly bool readOnly;
        /// <summary>
        /// Only reported by IsDirect; AllocateDirect backs the buffer with an ordinary managed
        /// array just like Allocate.
        /// </summary>
        private readonly bool direct;

        private ByteBuffer(sbyte[] aHb, int aOffset, int capacity, int aLimit, int position, bool aReadOnly, bool aDirect)
            : base(capacity, aLimit, position)
        {
            this.hb = aHb;
            this.offset = aOffset;
            this.readOnly = aReadOnly;
            this.direct = aDirect;
        }

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(new sbyte[capacity], 0, capacity, capacity, 0, false, false);
        }

        public static ByteBuffer AllocateDirect(int capacity)
        {
            return new ByteBuffer(new sbyte[capacity], 0, capacity, capacity, 0, false, true);
        }

        public static ByteBuffer Wrap(sbyte[] array)
        {
            return Wrap(array, 0, array.Length);
        }

        /// <summary>
        /// The window covers [off, off + length) of the whole array, while capacity stays
        /// array.Length and offset stays 0. For a 10-byte array with off 2 and length 5, position
        /// is 2, limit 7 and capacity 10. The test off &gt; array.Length - length is written so
        /// that off + length cannot overflow.
        /// </summary>
        public static ByteBuffer Wrap(sbyte[] array, int off, int length)
        {
            if (off < 0 || length < 0 || off > array.Length - length) throw new IndexOutOfRangeException();
            return new ByteBuffer(array, 0, array.Length, off + length, off, false, false);
        }

        public override bool IsReadOnly() => this.readOnly;
        public override bool IsDirect() => this.direct;
        /// <summary>
        /// A read-only view reports no accessible array, and Array and ArrayOffset throw for it, so
        /// its bytes cannot be reached for writing through the backing array.
        /// </summary>
        public override bool HasArray() => !this.readOnly;

        public sbyte[] Array()
        {
            if (this.readOnly) throw new ReadOnlyBufferException();
            return this.hb;
        }

        public int ArrayOffset()
        {
            if (this.readOnly) throw new ReadOnlyBufferException();
            return this.offset;
        }

        public ByteOrder Order()
        {
            return bigEndian ? ByteOrder.BIG_ENDIAN : ByteOrder.LITTLE_ENDIAN;
        }

        /// <summary>
        /// Any order other than ByteOrder.BIG_ENDIAN selects little-endian. Returns this so calls
        /// can be chained.
        /// </summary>
        public ByteBuffer Order(ByteOrder bo)
        {
            this.bigEndian = (bo == ByteOrder.BIG_ENDIAN);
            return this;
        }

        /// <summary>
        /// Starts at the current position, with capacity and limit equal to the bytes remaining.
        /// With offset 0, position 3 and limit 8, the slice gets offset 3 and capacity 5. It keeps
        /// the read-only and direct flags, but bigEndian is not copied, so the slice starts
        /// big-endian.
        /// </summary>
        public ByteBuffer Slice()
        {
            return new ByteBuffer(this.hb, this.offset + position, Remaining(), Remaining(), 0, this.readOnly, this.direct);
        }

        /// <summary>
        /// Copies position, limit, mark and byte order, so the copy starts identical and then moves
        /// on its own over the shared bytes.
        /// </summary>
        public ByteBuffer Duplicate()
        {
            return new ByteBuffer(this.hb, this.offset, capacity, limit, position, this.readOnly, this.direct)
            {
                mark = mark,
                bigEndian = this.bigEndian
            };
        }

        public ByteBuffer AsReadOnlyBuffer()
        {
            return new ByteBuffer(this.hb, this.offset, capacity, limit, position, true, this.direct)
            {
                mark = mark,
                bigEndian = this.bigEndian
            };
        }

        /// <summary>
        /// Reserves nextIndex bytes at the current position for a relative access. It throws
        /// BufferUnderflowException if too few bytes lie before limit; otherwise it advances
        /// position and returns the array index of the old position. With position 4, limit 10 and
        /// nextIndex 4 it returns offset + 4 and leaves position at 8.
        /// </summary>
        private int Ix(int nextIndex)
        {
            if (limit - position < nextIndex) throw new BufferUnderflowException();
            int p = position;
            position += nextIndex;
            return offset + p;
        }

        /// <summary>
        /// Bounds check for an absolute access of nextIndex bytes at index. The comparison
        /// nextIndex &gt; limit - index avoids computing index + nextIndex, which could overflow.
        /// Position is not moved.
        /// </summary>
        private int Ix(int index, int nextIndex)
        {
            if (index < 0 || nextIndex > limit - index) throw new IndexOutOfRangeException();
            return offset + index;
        }

        private void CheckReadOnly()
        {
            if (this.readOnly) throw new ReadOnlyBufferException();
        }

        public sbyte Get() => this.hb[Ix(1)];
        public sbyte Get(int index) => this.hb[Ix(index, 1)];

        public ByteBuffer Get(sbyte[] dst)
        {
            return Get(dst, 0, dst.Length);
        }

        /// <summary>
        /// Copies length bytes into dst starting at off, and Ix advances position by length.
        /// </summary>
        public ByteBuffer Get(sbyte[] dst, int off, int length)
        {
            if (length > Remaining()) throw new BufferUnderflowException();
            System.Array.Copy(this.hb, Ix(length), dst, off, length);
            return this;
        }

        /// <summary>
        /// This single-byte relative write checks for room itself instead of calling Ix, so a full
        /// buffer throws BufferOverflowException.
        /// </summary>
        public ByteBuffer Put(sbyte b)
        {
            CheckReadOnly();
            if (position >= limit) throw new BufferOverflowException();
            this.hb[offset + position++] = b;
            return this;
        }

        public ByteBuffer Put(int index, sbyte b)
        {
            CheckReadOnly();
            this.hb[Ix(index, 1)] = b;
            return this;
        }

        public ByteBuffer Put(sbyte[] src)
        {
            return Put(src, 0, src.Length);
        }

        public ByteBuffer Put(sbyte[] src, int off, int length)
        {
            CheckReadOnly();
            if (length > Remaining()) throw new BufferOverflowException();
            System.Array.Copy(src, off, this.hb, offset + position, length);
            position += length;
            return this;
        }

        /// <summary>
        /// Copies all of src's remaining bytes and advances both positions by that count. Passing
        /// the buffer itself is rejected. A different buffer over the same array still works,
        /// because Array.Copy handles overlapping ranges.
        /// </summary>
        public ByteBuffer Put(ByteBuffer src)
        {
            if (src == this) throw new Java.Lang.IllegalArgumentException(Messages.Ia());
            int n = src.Remaining();
            CheckReadOnly();
            if (n > Remaining()) throw new BufferOverflowException();
            System.Array.Copy(src.hb, src.offset + src.position, this.hb, offset + position, n);
            src.position += n;
            position += n;
            return this;
        }

        /// <summary>
        /// Moves the unread bytes to the start of the window, ready for more writes. With position
        /// 3 and limit 8, the 5 bytes at 3..7 move to 0..4, position becomes 5, limit becomes
        /// capacity and the mark is discarded.
        /// </summary>
        public ByteBuffer Compact()
        {
            CheckReadOnly();
            int n = Remaining();
            System.Array.Copy(this.hb, offset + position, this.hb, offset, n);
            position = n;
            limit = capacity;
            mark = -1;
            return this;
        }

        /// <summary>
        /// Assembles size bytes starting at array index pos into a long, most significant byte
        /// first. Each byte is masked with 0xff so that a negative sbyte does not sign-extend into
        /// the higher bits. For the bytes 0x12, 0x34, big-endian reads them in order to give
        /// 0x1234, while little-endian reads index 1 first to give 0x3412.
        /// </summary>
        private long GetLong(int pos, int size)
        {
            long x = 0;
            for (int i = 0; i < size; i++)
            {
                int b = hb[pos + (bigEndian ? i : size - 1 - i)] & 0xff;
                x = (x << 8) | b;
            }
            return x;
        }

        /// <summary>
        /// Writes the low size bytes of val at array index pos. Byte i takes the bits at shift
        /// 8*(size-1-i) for big-endian and 8*i for little-endian, so 0x1234 with size 2 in
        /// big-endian stores 0x12 and then 0x34.
        /// </summary>
        private void PutLong(int pos, int size, long val)
        {
            CheckReadOnly();
            for (int i = 0; i < size; i++)
            {
                int shift = 8 * (bigEndian ? size - 1 - i : i);
                hb[pos + i] = (sbyte)(val >> shift);
            }
        }

        /// <summary>
        /// The casts keep only the low 16, 32 or 64 bits of the assembled value, so a stored 0xFFFF
        /// reads back as short -1.
        /// </summary>
        public short GetShort() => (short)GetLong(Ix(2), 2);
        public short GetShort(int index) => (short)GetLong(Ix(index, 2), 2);
        public char GetChar() => (char)GetLong(Ix(2), 2);
        public char GetChar(int index) => (char)GetLong(Ix(index, 2), 2);
        public int GetInt() => (int)GetLong(Ix(4), 4);
        public int GetInt(int index) => (int)GetLong(Ix(index, 4), 4);
        public long GetLong() => GetLong(Ix(8), 8);
        public long GetLong(int index) => GetLong(Ix(index, 8), 8);

        /// <summary>
        /// Reads the bits as an int or long in the current byte order, then reinterprets them bit
        /// for bit as IEEE 754 values.
        /// </summary>
        public float GetFloat() => BitConverter.Int32BitsToSingle(GetInt());
        public float GetFloat(int index) => BitConverter.Int32BitsToSingle(GetInt(index));
        public double GetDouble() => BitConverter.Int64BitsToDouble(GetLong());
        public double GetDouble(int index) => BitConverter.Int64BitsToDouble(GetLong(index));

        public ByteBuffer PutShort(short v)
        {
            PutLong(Ix(2), 2, v);
            return this;
        }
        public ByteBuffer PutShort(int index, short v)
        {
            PutLong(Ix(index, 2), 2, v);
            return this;
        }
        public ByteBuffer PutChar(char v)
        {
            PutLong(Ix(2), 2, v);
            return this;
        }
        public ByteBuffer PutInt(int v)
        {
            PutLong(Ix(4), 4, v);
            return this;
        }
        public ByteBuffer PutInt(int index, int v)
        {
            PutLong(Ix(index, 4), 4, v);
            return this;
        }
        public ByteBuffer PutLong(long v)
        {
            PutLong(Ix(8), 8, v);
            return this;
        }
        /// <summary>
        /// Writes the raw IEEE 754 bits through the integer path, so the byte order applies in the
        /// same way.
        /// </summary>
        public ByteBuffer PutFloat(float v) => PutInt(BitConverter.SingleToInt32Bits(v));
        public ByteBuffer PutDouble(double v) => PutLong(BitConverter.DoubleToInt64Bits(v));

        /// <summary>
        /// Compares only the remaining bytes of each buffer, element by element. Byte order and
        /// read-only state play no part, and two buffers at different positions can still be equal.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o is not ByteBuffer that) return false;
            if (that.Remaining() != this.Remaining()) return false;
            for (int i = 0; i < Remaining(); i++)
            {
                if (this.hb[offset + position + i] != that.hb[that.offset + that.position + i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes the remaining bytes from last to first with h = 31*h + byte, using the signed
        /// byte values. Because it depends on position and limit, the hash changes whenever the
        /// buffer is read or written relatively.
        /// </summary>
        public override int GetHashCode()
        {
            int h = 1;
            for (int i = limit - 1; i >= position; i--)
            {
                h = 31 * h + hb[offset + i];
            }
            return h;
        }

        public override string ToString()
        {
            return Messages.IB() + position + Messages.Ib() + limit + Messages.IC() + capacity + Messages.aO();
        }
    }
}

using RallaLix.Java.Lang;

namespace RallaLix.Engine.Cache.Img
{
    /// <summary>Reads a byte array from any position, like a file opened for random access.</summary>
    public class RandomAccessArray
    {
        private readonly sbyte[] data;

        private long pointer;

        public RandomAccessArray(sbyte[] data)
        {
            this.data = data;
        }

        public virtual long Length()
        {
            return data.Length;
        }

        public virtual void Seek(long pos)
        {
            pointer = pos;
        }

        /// <returns>the next byte, 0 to 255</returns>
        /// <exception cref="System.IO.EndOfStreamException">at the end of the data</exception>
        public virtual int Read()
        {
            if (pointer < 0 || pointer >= data.Length)
            {
                throw new System.IO.EndOfStreamException();
            }
            return data[pointer++] & 0xFF;
        }

        /// <exception cref="System.IO.EndOfStreamException">when fewer than b.Length bytes are left</exception>
        public virtual void ReadFully(sbyte[] b)
        {
            if (pointer < 0 || pointer + b.Length > data.Length)
            {
                throw new System.IO.EndOfStreamException();
            }
            JSystem.Arraycopy(data, (int)pointer, b, 0, b.Length);
            pointer += b.Length;
        }
    }
}

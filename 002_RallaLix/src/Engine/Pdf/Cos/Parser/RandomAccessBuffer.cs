using System;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Parser
{
    /// <summary>
    /// This is an in-memory buffer for a pdf file. 
    /// </summary>
    public sealed class RandomAccessBuffer
    {
		/// <summary>
		/// The buffer wraps the caller's array without copying it, so changes to that array show
		/// through here, and GetData hands back the same instance.
		/// </summary>
		private readonly sbyte[] array;
		private int position;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">the data to add to this buffer.</param>
        public RandomAccessBuffer(sbyte[] data) 
        {
            array = data;
        }

        /// @return The number of bytes that can be read from this buffer through this interface.
        public int Length() 
        {
            return array.Length;
        }

        /// <summary>
        /// See java.io.RandomAccessFile#getFilePointer()
        /// </summary>
        /// <returns>
        /// the current location in the stream.
        /// </returns>
        public int Position() 
        {
            return position;
        }

        /// <summary>
        /// See java.io.RandomAccessFile#seek(long)
        /// </summary>
        /// <param name="newPosition">newPosition
        /// @throws IndexOutOfBoundsException If the specified position is not within in the available length.
        /// </param>
        public void  Seek(long newPosition)
        {
            // Seeking to exactly Length is allowed and leaves the buffer at EOF, so a following
            // Read returns -1 instead of throwing.
            if (newPosition < 0 || newPosition > array.Length)
            {
                throw new IndexOutOfRangeException("new position out of the range, was:" + newPosition + " should be 0<x<" + array.Length);
            }
            position = (int) newPosition;
        }

        /// <summary>
        /// Check if the end of the random access object has been reached.
        /// </summary>
        /// <returns>
        /// true if the buffer has been consumed.
        /// </returns>
        public bool IsEOF() 
        {
            return position >= array.Length;
        }

        /// <summary>
        /// See java.io.RandomAccessFile#read()
        /// </summary>
        /// <returns>
        /// The next byte of data, or -1 if the end of the stream is reached.
        /// </returns>
        public int Read() 
        {
            if (IsEOF())
            {
                return -1;
            }
            // Masking with 0xff turns the signed byte into 0..255, which keeps -1 free to mean end
            // of data.
            return (array[position++] & 0xff);
        }

        /// <summary>
        /// Works like Read but does not advance the position.
        /// </summary>
        public int Peek() 
        {
            if (IsEOF())
            {
                return -1;
            }
            return (array[position] & 0xff);
        }

        /// <summary>
        /// Peek at the value at the offset.
        /// </summary>
        /// <param name="offset">
        /// the amount to add to the current position.
        /// </param>
        /// <returns>
        /// The byte that is at the current position plus the offset.
        /// </returns>
        public int Peek(int offset) 
        {
			int newPos = position + offset;
            // An offset that lands outside the array, in either direction, gives -1 rather than
            // throwing.
            if (newPos < 0 || newPos >= array.Length)
            {
                return -1;
            }
            return (array[newPos] & 0xff);
        }

        /// <summary>
        /// See java.io.PushbackInputStream#unread()
        /// Note: if position already at the start, does nothing (doesn't throwing exception).
        /// </summary>
        public void Unread() 
        {
			if (position > 0)
            {
                // in contrast to java.io.PushbackInputStream#unread(),
                // we don't throw an exception
                position--;
            }
        }

        public sbyte[] ReadFully(int count) 
        {
			// Asking for more than remains returns a shorter array and never throws, so callers
			// must check the returned length.
			int length = JMath.Min(count, array.Length - position);
            sbyte[] b = new sbyte[length];
            JSystem.Arraycopy(array, position, b, 0, length);
            position += length;
			return b;
        }

        /// <summary>
        /// @return Everything from the buffer.
        /// </summary>
        public sbyte[] GetData() 
        {
            return array;
        }

        /// <summary>
        /// LastIndexOf(byte[]) behaves like String.lastIndexOf(String), see Java specification.
        /// </summary>
        /// <param name="pattern">pattern
        /// </param>
        /// <returns>index
        /// </returns>
        public int LastIndexOf(sbyte[] pattern, int searchFromEnd) 
        {
			// Only the last searchFromEnd bytes are scanned; for example, with Length 100,
			// searchFromEnd 10 and a 3-byte pattern, i runs from 97 down to 90.
			for (int n = JMath.Max(0, array.Length - searchFromEnd), i = array.Length - pattern.Length; i >= n; --i)
            {
                for (int j = 0; ; ++j)
                {
                    if (j == pattern.Length)
                    {
                        return i;
                    }
                    if (array[i + j] != pattern[j])
                    {
                        break;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// IndexOf(byte[]) behaves like String.indexOf(String, int), see Java specification.
        /// </summary>
        /// <param name="pattern">pattern
        /// </param>
        /// <param name="from">start
        /// </param>
        /// <returns>index
        /// </returns>
        public int IndexOf(sbyte[] pattern, int from) 
        {
			// A negative start is clamped to 0, and a pattern longer than the array makes the loop
			// run zero times and return -1.
			for (int i = JMath.Max(0, from); i <= array.Length - pattern.Length; ++i)
            {
                for (int j = 0; ; ++j)
                {
                    if (j == pattern.Length)
                    {
                        return i;
                    }
                    if (array[i + j] != pattern[j])
                    {
                        break;
                    }
                }
            }
            return -1;
        }
    }
}

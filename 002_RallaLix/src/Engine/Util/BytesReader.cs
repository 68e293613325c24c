using RallaLix.Java.Lang;
using RallaLix.Java.Io;
namespace RallaLix.Engine.Util
{
	/// <summary>Functions to read data from a byte data buffer</summary>
	public class BytesReader
	{
		public const string CP1252 = "Cp1252";

		private sbyte[] data;

		private int pointer;

		public BytesReader(sbyte[] data)
		{
			pointer = 0;
			this.data = data;
		}

		/// <returns>a string object from the byte buffer</returns>
		public virtual string ReadString(int n)
		{
			if (n <= 0)
			{
				return null;
			}
			// Only an unknown encoding is caught here. An n that runs past the end of data still
			// throws from the copy.
			try
			{
				sbyte[] tmp = new sbyte[n];
				JSystem.Arraycopy(data, pointer, tmp, 0, n);
				// The pointer moves only after the copy succeeds, so a failed copy leaves the
				// position unchanged.
				pointer += n;
				return JString.NewString(tmp, CP1252);
			}
			catch (UnsupportedEncodingException e)
			{
				JThrowable.PrintStackTrace(e);
			}
			return null;
		}

		/// <returns>a string object from the byte buffer</returns>
		/// <exception cref="System.IO.IOException">System.IO.IOException</exception>
		public virtual string ReadUnicodeString(int length)
		{
			StringBuilder rv = new StringBuilder();
			// An odd byte length drops its last byte, so 5 reads two chars (4 bytes).
			length /= 2;
			// length in bytes -> so length in unicode words
			for (int i = 0; i < length; i++)
			{
				char c = ReadChar();
				// If the character was converted from a NUL,
				// then we've probably hit the end of the
				// data early.
				if (c != 0)
				{
					// NUL chars are skipped but still consume two bytes, so the pointer always
					// advances length/2*2.
					rv.Append(c);
				}
			}
			return rv.ToString();
		}

		/// <returns>a character object from the byte buffer</returns>
		/// <exception cref="System.IO.IOException">System.IO.IOException</exception>
		public virtual char ReadChar()
		{
			int ch1 = 255 & data[pointer++];
			int ch2 = 255 & data[pointer++];
			// After masking with 255 each byte is 0 to 255, so this test never fires; the end of
			// data shows up as an index exception instead.
			if ((ch1 | ch2) < 0)
			{
				throw new System.IO.IOException();
			}
			return (char)((ch1 << 8) + ch2);
		}

		/// <returns>an integer from the buffer</returns>
		/// <exception cref="System.IO.IOException">System.IO.IOException</exception>
		public virtual int ReadInt()
		{
			int ch1 = 255 & data[pointer++];
			int ch2 = 255 & data[pointer++];
			int ch3 = 255 & data[pointer++];
			int ch4 = 255 & data[pointer++];
			if ((ch1 | ch2 | ch3 | ch4) < 0)
			{
				throw new System.IO.IOException();
			}
			// Big-endian order: 0x80,0,0,1 gives the negative value int.MinValue + 1.
			return ((ch1 << 24) + (ch2 << 16) + (ch3 << 8) + ch4);
		}

		/// <returns>an unsigned integer from the buffer</returns>
		/// <exception cref="System.IO.IOException">System.IO.IOException</exception>
		public virtual long ReadUnsignedInt()
		{
			int ch1 = 255 & data[pointer++];
			int ch2 = 255 & data[pointer++];
			int ch3 = 255 & data[pointer++];
			int ch4 = 255 & data[pointer++];
			if ((ch1 | ch2 | ch3 | ch4) < 0)
			{
				throw new System.IO.IOException();
			}
			// Widening the top byte to long keeps the value positive: 0xFF,0xFF,0xFF,0xFF gives
			// 4294967295, not -1.
			return (((long)ch1 << 24) + (ch2 << 16) + (ch3 << 8) + ch4);
		}

		/// <param name="i">an integer to write to the buffer</param>
		public virtual void WriteInt(int i)
		{
			// This overwrites the four bytes just read, so it must follow a four-byte read such as
			// ReadInt; the pointer ends where it began.
			pointer -= 4;
			data[pointer++] = unchecked((sbyte)(255 & (i >> 24)));
			data[pointer++] = unchecked((sbyte)(255 & (i >> 16)));
			data[pointer++] = unchecked((sbyte)(255 & (i >> 8)));
			data[pointer++] = unchecked((sbyte)(255 & i));
		}

		/// <returns>an unsigned short value from the buffer</returns>
		/// <exception cref="System.IO.IOException">System.IO.IOException</exception>
		public virtual int ReadUnsignedShort()
		{
			int ch1 = 255 & data[pointer++];
			int ch2 = 255 & data[pointer++];
			if ((ch1 | ch2) < 0)
			{
				throw new System.IO.IOException();
			}
			return ((ch1 << 8) + ch2);
		}

		/// <returns>a short value from the buffer</returns>
		/// <exception cref="System.IO.IOException">System.IO.IOException</exception>
		public virtual short ReadShort()
		{
			int ch1 = 255 & data[pointer++];
			int ch2 = 255 & data[pointer++];
			if ((ch1 | ch2) < 0)
			{
				throw new System.IO.IOException();
			}
			// The cast wraps values of 0x8000 and above to negatives: 0xFF,0xFE gives -2.
			return (short)((ch1 << 8) + ch2);
		}

		/// <returns>a short value from the buffer. Most significant byte stored first</returns>
		public virtual int ReadShortBigEndian()
		{
			// C# evaluates operands left to right, so the first byte read is the high byte.
			return ((((data[pointer++] & 0x0ff) << 8) | (data[pointer++] & 0x0ff)));
		}

		/// <returns>a short value from the buffer. Least significant byte stored first</returns>
		public virtual int ReadShortLittleEndian()
		{
			return ((data[pointer++] & 0x0ff) | ((data[pointer++] & 0x0ff) << 8));
		}

		/// <returns>an unsigned byte from the buffer</returns>
		/// <exception cref="System.IO.IOException">System.IO.IOException</exception>
		public virtual int ReadUnsignedByte()
		{
			// This is the only read that checks bounds and reports the end as an IOException.
			if (pointer >= data.Length)
			{
				throw new System.IO.IOException("Read past end of buffer");
			}
			return 255 & data[pointer++];
		}

		/// <param name="b">the byte buffer to read the data into</param>
		public virtual void ReadFully(sbyte[] b)
		{
			int n = b.Length;
			JSystem.Arraycopy(data, pointer, b, 0, n);
			pointer += n;
		}

		/// <param name="off">offset at which the copying should start</param>
		/// <param name="len">number of bytes that should be copied</param>
		public virtual void ReadFully(sbyte[] b, int off, int len)
		{
			JSystem.Arraycopy(data, pointer, b, off, len);
			pointer += len;
		}

		/// <param name="n">number of bytes to be skipped</param>
		public virtual void SkipBytes(int n)
		{
			// Zero or negative counts are ignored, so this never moves backwards; use Seek for
			// that.
			if (n > 0)
			{
				pointer += n;
			}
		}

		/// <param name="n">buffer position at which the reading should be continued</param>
		public virtual void Seek(int n)
		{
			// Negative positions are ignored. Positions past the end are accepted and fail on the
			// next read.
			if (n >= 0)
			{
				pointer = n;
			}
		}

		public virtual void Close()
		{
			// This only rewinds the position and keeps the buffer, so the reader can still be used
			// afterwards.
			pointer = 0;
		}

		/// <returns>current position in the buffer</returns>
		public virtual int GetPointer()
		{
			return pointer;
		}

		/// <summary>Read a two-byte big-endian value from an arbitrary position in the byte array.</summary>
		/// <remarks>
		/// Read a two-byte big-endian value from an arbitrary position in the byte array.  Useful for
		/// manipulating the xref table without repositioning the file pointer.
		/// </remarks>
		public virtual int GetShortBigEndian(int offs)
		{
			return ((((data[offs] & 0x0ff) << 8) | (data[offs + 1] & 0x0ff)));
		}

		/// <summary>Read a two-byte little-endian value from an arbitrary position in the byte array.</summary>
		/// <remarks>
		/// Read a two-byte little-endian value from an arbitrary position in the byte array.  Useful for
		/// manipulating the xref table without repositioning the file pointer.
		/// </remarks>
		public virtual int GetShortLittleEndian(int offs)
		{
			return ((data[offs] & 0x0ff) | ((data[offs + 1] & 0x0ff) << 8));
		}

		/// <summary>
		/// Equals function: takes two parameters a buffer and a byte array
		/// checks to see if the byte array matches a pattern in the buffer at the
		/// stated offset - effectively matching a string in a buffer byte or reverse xref
		/// pattern matching and the buffer needs to be padded if the pattern goes beyond the
		/// edge of the buffer itself
		/// </summary>
		public virtual bool Equals(int offs1, sbyte[] a2, int offs2, int num)
		{
			// A num of 0 or less matches trivially. The offsets are not checked, so an overrun
			// throws rather than returning false.
			while (num-- > 0)
			{
				if (data[offs1++] != a2[offs2++])
				{
					return false;
				}
			}
			return true;
		}
	}
}

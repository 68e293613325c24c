using RallaLix.Java.Util;

namespace RallaLix.Engine.Cache.Img
{
    /// <summary>Reads the tags of one image file directory (IFD) of a TIFF file.</summary>
    public class TiffParser
    {
        private const int TYPE_BYTE = 1;
        private const int TYPE_SHORT = 3;
        private const int TYPE_LONG = 4;

        private readonly RandomAccessArray stream;

        private readonly bool littleEndian;

        /// <summary>Per tag: its type, value count and the position of its values.</summary>
        private readonly HashMap<int?, long[]> fields = new HashMap<int?, long[]>();

        /// <param name="directory">the number of the directory to read, 0 for the first</param>
        /// <exception cref="System.IO.IOException">if the data is no TIFF or the directory is missing</exception>
        public TiffParser(RandomAccessArray stream, int directory)
        {
            this.stream = stream;
            stream.Seek(0);
            int b1 = stream.Read();
            int b2 = stream.Read();
            if (b1 == 'I' && b2 == 'I')
            {
                littleEndian = true;
            }
            else if (!(b1 == 'M' && b2 == 'M'))
            {
                throw new System.IO.IOException("Not a TIFF file");
            }
            if (ReadShort() != 42)
            {
                throw new System.IO.IOException("Not a TIFF file");
            }
            long ifd = ReadLong();
            for (int i = 0; i < directory; i++)
            {
                stream.Seek(ifd);
                stream.Seek(ifd + 2 + 12L * ReadShort());
                ifd = ReadLong();
            }
            if (ifd == 0)
            {
                throw new System.IO.IOException("TIFF directory " + directory + " not found");
            }
            stream.Seek(ifd);
            int count = ReadShort();
            for (int i = 0; i < count; i++)
            {
                long entry = ifd + 2 + 12L * i;
                stream.Seek(entry);
                int tag = ReadShort();
                int type = ReadShort();
                long values = ReadLong();
                long size = values * TypeSize(type);
                // values of up to four bytes stand in the entry itself
                long pos = size <= 4 ? entry + 8 : ReadLongAt(entry + 8);
                fields.Put(tag, new long[] { type, values, pos });
            }
        }

        public virtual bool IsTagPresent(int tag)
        {
            return fields.ContainsKey(tag);
        }

        /// <returns>the first value of the tag</returns>
        /// <exception cref="System.IO.IOException">if the tag is missing or holds no numbers</exception>
        public virtual long GetFieldAsLong(int tag)
        {
            long[] values = GetValues(tag);
            if (values == null || values.Length == 0)
            {
                throw new System.IO.IOException("TIFF tag " + tag + " missing");
            }
            return values[0];
        }

        /// <returns>the SHORT or LONG values of the tag, or null if it is missing</returns>
        public static long[] GetArrayLongShort(TiffParser tp, int tag)
        {
            return tp.GetValues(tag);
        }

        private long[] GetValues(int tag)
        {
            long[] field = fields.Get(tag);
            if (field == null)
            {
                return null;
            }
            int type = (int)field[0];
            if (type != TYPE_BYTE && type != TYPE_SHORT && type != TYPE_LONG)
            {
                return null;
            }
            long[] values = new long[(int)field[1]];
            stream.Seek(field[2]);
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = type == TYPE_BYTE ? stream.Read() : type == TYPE_SHORT ? ReadShort() : ReadLong();
            }
            return values;
        }

        private static int TypeSize(int type)
        {
            switch (type)
            {
                case 3:
                case 8:
                    return 2;
                case 4:
                case 9:
                case 11:
                case 13:
                    return 4;
                case 5:
                case 10:
                case 12:
                    return 8;
                default:
                    return 1;
            }
        }

        private int ReadShort()
        {
            int b1 = stream.Read();
            int b2 = stream.Read();
            return littleEndian ? b2 << 8 | b1 : b1 << 8 | b2;
        }

        private long ReadLong()
        {
            long s1 = ReadShort();
            long s2 = ReadShort();
            return littleEndian ? s2 << 16 | s1 : s1 << 16 | s2;
        }

        private long ReadLongAt(long pos)
        {
            stream.Seek(pos);
            return ReadLong();
        }
    }
}

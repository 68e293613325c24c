using RallaLix.Java.Lang;

namespace RallaLix.Engine.Cache.Img
{
    /// <summary>
    /// Reads what the PDF writer needs to embed a JPEG as it is: the size and number of color
    /// components from the frame header, the EXIF orientation and the Adobe marker.
    /// </summary>
    public class JpegParser
    {
        /// <summary>The pixel size from the frame header.</summary>
        public int scaledWidth;

        public int scaledHeight;

        public int colorComponents;

        /// <summary>The EXIF orientation less one: 0 for "as is" up to 7; 0 without EXIF data.</summary>
        public int exifOrientation;

        /// <summary>Set when the data holds no frame header or cannot be read.</summary>
        public bool failed;

        /// <summary>Whether an Adobe (APP14) marker was found.</summary>
        private bool adobe;

        public JpegParser(sbyte[] data, CachedImage image)
        {
            failed = true;
            try
            {
                Parse(data);
            }
            catch (System.IndexOutOfRangeException)
            {
                failed = true;
            }
            if (failed)
            {
                image.Log2(16, "JPEG frame header not found");
            }
        }

        /// <returns>whether the components are stored inverted, as Adobe CMYK JPEGs are</returns>
        public virtual bool IsInvert()
        {
            return adobe && colorComponents == 4;
        }

        public virtual string GetColorspaceName()
        {
            switch (colorComponents)
            {
                case 1:
                    return StringConstants.ColorSpace_DeviceGray;
                case 3:
                    return StringConstants.ColorSpace_DeviceRGB;
                case 4:
                    return "DeviceCMYK";
                default:
                    return null;
            }
        }

        private void Parse(sbyte[] data)
        {
            if (data.Length < 4 || (data[0] & 0xFF) != 0xFF || (data[1] & 0xFF) != 0xD8)
            {
                return;
            }
            int pos = 2;
            while (pos + 4 <= data.Length)
            {
                if ((data[pos] & 0xFF) != 0xFF)
                {
                    return;
                }
                int marker = data[pos + 1] & 0xFF;
                if (marker == 0xFF)
                {
                    // fill byte
                    pos++;
                    continue;
                }
                pos += 2;
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    continue;
                }
                if (marker == 0xD9 || marker == 0xDA)
                {
                    // end of image or start of scan: the headers are over
                    return;
                }
                int length = U16(data, pos, false);
                int segment = pos + 2;
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    scaledHeight = U16(data, segment + 1, false);
                    scaledWidth = U16(data, segment + 3, false);
                    colorComponents = data[segment + 5] & 0xFF;
                    failed = scaledWidth <= 0 || scaledHeight <= 0;
                }
                else if (marker == 0xE1 && length >= 16 && IsTag(data, segment, "Exif"))
                {
                    ReadExifOrientation(data, segment + 6, segment + length - 2);
                }
                else if (marker == 0xEE && length >= 7 && IsTag(data, segment, "Adobe"))
                {
                    adobe = true;
                }
                pos += length;
            }
        }

        /// <summary>Reads tag 0x112 of the first directory of the TIFF data at tiff.</summary>
        private void ReadExifOrientation(sbyte[] data, int tiff, int end)
        {
            bool little = (data[tiff] & 0xFF) == 'I';
            int ifd = tiff + (int)U32(data, tiff + 4, little);
            if (ifd + 2 > end)
            {
                return;
            }
            int count = U16(data, ifd, little);
            for (int i = 0; i < count; i++)
            {
                int entry = ifd + 2 + 12 * i;
                if (entry + 12 > end)
                {
                    return;
                }
                if (U16(data, entry, little) == 0x112)
                {
                    int orientation = U16(data, entry + 8, little);
                    if (orientation >= 1 && orientation <= 8)
                    {
                        exifOrientation = orientation - 1;
                    }
                    return;
                }
            }
        }

        private static bool IsTag(sbyte[] data, int pos, string tag)
        {
            for (int i = 0; i < JString.Length(tag); i++)
            {
                if (data[pos + i] != JString.CharAt(tag, i))
                {
                    return false;
                }
            }
            return true;
        }

        private static int U16(sbyte[] data, int pos, bool little)
        {
            int b1 = data[pos] & 0xFF;
            int b2 = data[pos + 1] & 0xFF;
            return little ? b2 << 8 | b1 : b1 << 8 | b2;
        }

        private static long U32(sbyte[] data, int pos, bool little)
        {
            long s1 = U16(data, pos, little);
            long s2 = U16(data, pos + 2, little);
            return little ? s2 << 16 | s1 : s1 << 16 | s2;
        }
    }
}

/*
 * Turns a WOFF or WOFF2 byte array into a plain sfnt font. Convert tries the format the caller
 * names first and falls back to the other converter if the first one rejects the input. IsSfnt
 * separately checks whether bytes already begin with one of four accepted sfnt signatures.
 */
using System;
using RallaLix.Engine.Fonts.Woff2;

namespace RallaLix.Engine.Fonts
{
    /// <summary>
    /// Converts WOFF/WOFF2 to SFNT (null if unknown).
    /// </summary>
    public class FontConverter
    {
        public static bool IsSfnt(sbyte[] data)
        {
            if (data == null || data.Length < 12)
            {
                return false;
            }


            // Reads the first four bytes as a big-endian integer. Masking each with 0xff undoes
            // sbyte sign extension, so bytes above 0x7f don't fill the high bits with ones.
            int sig = ((data[0] & 0xff) << 24) | ((data[1] & 0xff) << 16) | ((data[2] & 0xff) << 8) | (data[3] & 0xff);

            return sig == 0x00010000 || sig == 0x4F54544F || sig == 0x74727565 || sig == 0x74746366;
        }

        public static sbyte[] Convert(sbyte[] input, bool woff2)
        {
            if (woff2)
            {
                try
                {
                    return Woff2Converter.Convert(input);
                }
                catch (InvalidWoff2Exception)
                {
                    // Only InvalidWoff2Exception leads here; any other exception from the
                    // converter reaches the caller. A null result means both converters rejected
                    // the input.
                    try
                    {
                        return WoffConverter.Convert(input);
                    }
                    catch (InvalidWoffException)
                    {
                        return null;
                    }
                }
            }
            else
            {
                try
                {
                    return WoffConverter.Convert(input);
                }
                catch (InvalidWoffException)
                {
                    try
                    {
                        return Woff2Converter.Convert(input);
                    }
                    catch (InvalidWoff2Exception)
                    {
                        return null;
                    }
                }
            }
        }
    }
}

/*
 * Maps a stream filter name to a new decoder instance by comparing names as strings. Flate,
 * ASCIIHex and ASCII85 accept both the full and the abbreviated form, while Brotli matches only
 * its full name. IsSupported asks Get and tests for null, so the two always agree on which names
 * are known.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Filter
{
	public sealed class FilterFactory
    {
        /// <summary>
        /// The private constructor keeps the class static-only.
        /// </summary>
        private FilterFactory()
        {
        }

        /// @return false if filter not supported
        public static bool IsSupported(COSName filterName)
        {
            // only some filters are supported
            return Get(filterName) != null;
        }

        /// <summary>
        /// Returns the filter with the given name.
        /// </summary>
        /// <param name="filterName">The filter's name.
        /// </param>
        /// <returns>The appropriate filter.
        /// </returns>
        public static Filter Get(COSName filterName)
        {
            // A null name yields null without throwing, the same as an unrecognized name.
            if (filterName == null)
            {
                return null;
            }
            string name = filterName.GetName();
            if (JString.Equals(COSName.FLATE_DECODE.GetName(), name) ||
                JString.Equals(COSName.FLATE_DECODE_ABBREVIATION.GetName(), name))
            {
                // Each call returns a fresh filter object, so callers share no decoder state.
                return new FlateDecodeFilter();
            }
            else if (JString.Equals(COSName.BROTLI_DECODE.GetName(), name))
            {
                return new BrotliDecodeFilter();
            }
            else if (JString.Equals(COSName.ASCII_HEX_DECODE.GetName(), name) ||
                JString.Equals(COSName.ASCII_HEX_DECODE_ABBREVIATION.GetName(), name))
            {
                return new ASCIIHexDecodeFilter();
            }
            else if (JString.Equals(COSName.ASCII85_DECODE.GetName(), name) ||
                JString.Equals(COSName.ASCII85_DECODE_ABBREVIATION.GetName(), name))
            {
                return new ASCII85DecodeFilter();
            }
            else
            {
                return null;
            }
        }
    }
}

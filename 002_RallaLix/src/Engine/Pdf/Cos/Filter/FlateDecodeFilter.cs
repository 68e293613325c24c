/*
 * Inflates Flate-compressed data, then reverses a PNG or TIFF predictor when the Predictor
 * parameter is above 1, using Colors, BitsPerComponent and Columns with defaults of 1, 8 and 1.
 * Inflation tolerates damaged input by returning whatever output was produced before an error.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util.Zip;

namespace RallaLix.Engine.Pdf.Cos.Filter
{
    /// <summary>
    /// This is the flate decode filter.
    /// </summary>
    public class FlateDecodeFilter : Filter
    {
        public virtual sbyte[] Decode(sbyte[] encoded, COSDictionary parameters, COSDictionary streamDict)
        {
            sbyte[] uncompressed = this.DoInflate(encoded);
            int predictor = parameters.GetInt(COSName.PREDICTOR, 1);
            if (predictor <= 1)
            {
                return uncompressed;
            }
            else
            {
                int colors = parameters.GetInt(COSName.COLORS, 1);
                int bitsPerComponent = parameters.GetInt(COSName.BITS_PER_COMPONENT, 8);
                int columns = parameters.GetInt(COSName.COLUMNS, 1);
                return Predictor.Decode(uncompressed, predictor, colors, bitsPerComponent, columns);
            }
        }

        private sbyte[] DoInflate(sbyte[] compressed)
        {
            Inflater inflater = new Inflater();
            inflater.SetInput(compressed);
            // the stream is usually compressed about 1:3. if this isn't sufficient,
            // we'll resize using a ByteArrayOutputStream
            ByteArrayOutputStream byteArrayOutputStream = new ByteArrayOutputStream(
                    JMath.Max(64, compressed.Length * 3));
            sbyte[] buffer = new sbyte[8192];
            try
            {
                // The loop runs until the inflater reports the end of the compressed data. Without
                // the zero-count check below, truncated input would keep the loop spinning with no
                // progress.
                while (!inflater.Finished())
                {
                    int count = inflater.Inflate(buffer);
                    // skip Adobe Flash and broken PDFs with too many bytes
                    if (count == 0 && (inflater.NeedsInput() || inflater.NeedsDictionary()))
                    {
                        break;
                    }
                    byteArrayOutputStream.Write(buffer, 0, count);
                }
            }
            catch (DataFormatException e)
            {
                // if we got some data, use it despite the exception
                if (byteArrayOutputStream.Size() == 0)
                {
                    throw new System.IO.IOException("Flate", e);
                }
            }
            finally
            {
                // The inflater's resources are released on every path, including the rethrow.
                inflater.End();
            }
            return byteArrayOutputStream.ToByteArray();
        }
    }
}

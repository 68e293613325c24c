/*
 * Brotli-decompresses stream data. When the Predictor parameter exceeds 1, it then undoes the row
 * prediction using Colors, BitsPerComponent and Columns, which default to 1, 8 and 1.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Filter
{
	/// <summary>
	/// This is the Brotli decode filter.
	/// </summary>
	public class BrotliDecodeFilter : Filter
	{
		public virtual sbyte[] Decode(sbyte[] encoded, COSDictionary parameters, COSDictionary streamDict)
		{
			sbyte[] uncompressed = Decompress(encoded);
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

		public static sbyte[] Decompress(sbyte[] encoded) //throws IOException
		{
			// The buffer starts at four times the input size, with a minimum of 64 bytes, and the
			// output stream grows if more is needed.
			ByteArrayOutputStream result = new ByteArrayOutputStream(
				JMath.Max(64, encoded.Length * 4));
			sbyte[] buf = new sbyte[8192];
			RallaLix.Engine.Fonts.Woff2.Brotli.BrotliInputStream in_ = new RallaLix.Engine.Fonts.Woff2.Brotli.BrotliInputStream(
				new ByteArrayInputStream(encoded));
			try
			{
				int n;
				// Copies output in 8192-byte chunks until Read returns zero or a negative count.
				while ((n = in_.Read(buf, 0, buf.Length)) > 0)
				{
					result.Write(buf, 0, n);
				}
			}
			catch (RuntimeException ex)
			{
				// Runtime decoding errors are rethrown as IOException, and the finally block
				// closes the input stream on both paths.
				throw new System.IO.IOException("Brotli decoding error", ex);
			}
			finally
			{
				in_.Close();
			}
            return result.ToByteArray();
        }
    }
}

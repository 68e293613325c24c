/*
 * Encodes a rendered image, or every page a renderer holds, into a byte array. The names "png" and
 * "png8" take a PNG path that writes one image without metadata, and every other format goes to
 * TIFF. The TIFF path flattens each page to an opaque RGB type and writes it with LZW or with no
 * compression. Stream metadata and resolution tags are added only in multipage mode. Small helpers
 * build TIFFField node trees, which are merged into the writer's default metadata.
 */
#nullable disable
using RallaLix.Awt;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Util
{
	public class ImageProcessor
	{
		private const string TiffImageMetadataFormat = "javax_imageio_tiff_image_1.0";

		private const string TiffStreamMetadataFormat = "javax_imageio_tiff_stream_1.0";

		private const int TiffResolution = 200;

		public static sbyte[] EncodeImage(ImageTargetRenderer renderer, string format, bool compressedTIFF, bool
			 multipage, BufferedImage bimage)
		{
			// Only these two names select PNG output; any other format string, not just a TIFF
			// name, is encoded as TIFF below.
			if (JString.Equals("png", format) || JString.Equals("png8", format))
			{
				ImageWriter writer = ImageIO.GetImageWritersBySuffix("png").Next(
					);
				ImageWriteParam param = writer.GetDefaultWriteParam();
				ByteArrayOutputStream baos = new ByteArrayOutputStream();
				ImageOutputStream ios = ImageIO.CreateImageOutputStream(baos);
				writer.SetOutput(ios);
				IIOImage im = new IIOImage(bimage, (System.Collections.IList)
					null, (IIOMetadata)null);
				writer.Write((IIOMetadata)null, im, param);
				writer.Dispose();
				ios.Close();
				return baos.ToByteArray();
			}
			else
			{
				if (multipage)
				{
					// Multipage output takes all pages from the renderer's images collection and
					// ignores bimage; the cast assumes that collection is a List<BufferedImage>.
					return Encode((List<BufferedImage>)renderer.images, compressedTIFF, true);
				}
				else
				{
					// A single page is wrapped in a one-element list with metadata off, so neither
					// stream metadata nor resolution tags are added.
					return Encode(Collections.SingletonList(bimage), compressedTIFF, false);
				}
			}
		}

		private static sbyte[] Encode(List<BufferedImage> imageList, bool compressedTIFF,
			 bool metadata)
		{
			Iterator<ImageWriter> writers = ImageIO.GetImageWritersByFormatName
				("tiff");
			// When no TIFF writer is installed, this fails with an IOException naming the
			// runtime's java.version property rather than returning empty bytes.
			if (!writers.HasNext())
			{
				throw new System.IO.IOException("ImageIO.getImageWritersByFormatName(\"tiff\") not found! ("
					 + JSystem.GetProperty("java.version") + ")");
			}
			ImageWriter writer = writers.Next();
			ImageWriteParam param = writer.GetDefaultWriteParam();
			if (compressedTIFF)
			{
				param.SetCompressionMode(ImageWriteParam.MODE_EXPLICIT);
				param.SetCompressionType("LZW");
			}
			else
			{
				param.SetCompressionMode(ImageWriteParam.MODE_DISABLED);
			}
			ByteArrayOutputStream baos = new ByteArrayOutputStream();
			ImageOutputStream ios = ImageIO.CreateImageOutputStream(baos);
			try
			{
				writer.SetOutput(ios);
				// Stream metadata exists only when the metadata flag is set, and it can still be
				// null if the writer's defaults are not in the native TIFF stream format.
				IIOMetadata streamMetadata = metadata ? CreateTiffStreamMetadata(writer, param) : 
					null;
				// Two or more images go through a write sequence, one TIFF page each; a list of
				// zero or one image takes the single-write path, which reads element 0.
				if (imageList.Size() > 1)
				{
					writer.PrepareWriteSequence(streamMetadata);
					foreach (BufferedImage image in imageList)
					{
						// Each page is flattened first, because its image metadata is built from
						// the converted image's type, not the source's.
						BufferedImage newImage = ConvertToSupportedType(image);
						writer.WriteToSequence(new IIOImage(newImage, (System.Collections.IList
							)null, CreateTiffImageMetadata(writer, newImage, param, metadata)), param);
					}
					writer.EndWriteSequence();
				}
				else
				{
					BufferedImage newImage = ConvertToSupportedType(imageList.Get(0));
					writer.Write(streamMetadata, new IIOImage(newImage, (System.Collections.IList
						)null, CreateTiffImageMetadata(writer, newImage, param, metadata)), param);
				}
			}
			finally
			{
				// Clean up
				writer.Dispose();
				// The writer is disposed and the stream closed even if writing throws; the bytes
				// are read from baos only after this succeeds.
				ios.Close();
			}
			return baos.ToByteArray();
		}

		// Remove transparency, if any
		private static BufferedImage ConvertToSupportedType(BufferedImage source)
		{
			if (source.GetType() == BufferedImage.TYPE_INT_RGB || source.GetType() == BufferedImage
				.TYPE_3BYTE_BGR)
			{
				return source;
			}
			// 'white background' might be the best
			BufferedImage ret = new BufferedImage(source.GetWidth(), source.GetHeight(), BufferedImage
				.TYPE_INT_RGB);
			// Drawing with Color.WHITE as the background colour fills transparent pixels with
			// white on the new opaque TYPE_INT_RGB image.
			Graphics2D g2d = ret.CreateGraphics();
			try
			{
				g2d.DrawImage(source, 0, 0, Color.WHITE, null);
			}
			finally
			{
				g2d.Dispose();
			}
			return ret;
		}

		// Based on code sample at http://download.oracle.com/javase/6/docs/api/javax/imageio/metadata/doc-files/tiff_metadata.html
		// Adds stream-level TIFF metadata
		private static IIOMetadata CreateTiffStreamMetadata(ImageWriter writer
			, ImageWriteParam param)
		{
			IIOMetadata streamMetadata = writer.GetDefaultStreamMetadata(param);
			// Returning null here makes the caller write without stream metadata, when the writer
			// offers no default or uses a format other than the native TIFF stream one.
			if (streamMetadata == null || !JString.Equals("javax_imageio_tiff_stream_1.0", streamMetadata
				.GetNativeMetadataFormatName()))
			{
				return null;
			}
			IIOMetadataNode header = new IIOMetadataNode("TIFFIFD");
			header.SetAttribute("value", "com.sun.media.imageio.plugins.tiff.ExifGPSTIFFTagSet");
			IIOMetadataNode mainIFD = new IIOMetadataNode("javax_imageio_tiff_stream_1.0");
			mainIFD.AppendChild(header);
			try
			{
				// An invalid tree makes the method return null instead of the metadata.
				streamMetadata.MergeTree("javax_imageio_tiff_stream_1.0", mainIFD);
			}
			catch (IIOInvalidTreeException)
			{
				// Shouldn't happen, because we just created it with the right format
				return null;
			}
			return streamMetadata;
		}

		// Based on code sample at http://download.oracle.com/javase/6/docs/api/javax/imageio/metadata/doc-files/tiff_metadata.html
		// Adds image-level TIFF metadata (XResolution, YResolution, ResolutionUnit)
		private static IIOMetadata CreateTiffImageMetadata(ImageWriter writer
			, BufferedImage image, ImageWriteParam param, bool addSpecificMetadata)
		{
			IIOMetadata metadata = writer.GetDefaultImageMetadata(new ImageTypeSpecifier(image
				), param);
			// The default metadata is returned unchanged when specific metadata is not wanted, is
			// missing, or is not in the native TIFF image format.
			if (!addSpecificMetadata || metadata == null || !JString.Equals("javax_imageio_tiff_image_1.0"
				, metadata.GetNativeMetadataFormatName()))
			{
				return metadata;
			}
			IIOMetadataNode mainIFD = new IIOMetadataNode("javax_imageio_tiff_image_1.0");
			// Tags 282 and 283 both get 200/1, and tag 296 gets 2, the TIFF unit for inches, so
			// pages are marked as 200 per inch.
			mainIFD.AppendChild(CreateRationalField(282, "YResolution", TiffResolution));
			mainIFD.AppendChild(CreateRationalField(283, "XResolution", TiffResolution));
			mainIFD.AppendChild(CreateField(296, "ResolutionUnit", 2));
			IIOMetadataNode node = new IIOMetadataNode("javax_imageio_tiff_image_1.0");
			node.AppendChild(mainIFD);
			try
			{
				// Unlike the stream case, a merge failure is ignored and the default metadata is
				// still returned.
				metadata.MergeTree("javax_imageio_tiff_image_1.0", node);
			}
			catch (IIOInvalidTreeException)
			{
			}
			// Shouldn't happen, because we just created it with the right format; maybe on some other less advanced image writer implementations the metadata keywords are not available
			return metadata;
		}

		private static IIOMetadataNode CreateRationalField(int tag, string
			 name, int value)
		{
			IIOMetadataNode rationalNode = new IIOMetadataNode("TIFFRationals");
			IIOMetadataNode rationalField = new IIOMetadataNode("TIFFRational");
			// The rational is written as the text "value/1"; for 200 this gives "200/1".
			rationalField.SetAttribute("value", value.ToString() + "/" + 1);
			rationalNode.AppendChild(rationalField);
			return CreateNamedField(tag, name, rationalNode);
		}

		private static IIOMetadataNode CreateField(int tag, string
			 name, int value)
		{
			IIOMetadataNode shortNode = new IIOMetadataNode("TIFFShorts");
			IIOMetadataNode shortField = new IIOMetadataNode("TIFFShort");
			shortField.SetAttribute("value", JInteger.ToString(value));
			shortNode.AppendChild(shortField);
			return CreateNamedField(tag, name, shortNode);
		}

		private static IIOMetadataNode CreateNamedField(int tag, string
			 name, IIOMetadataNode contents)
		{
			IIOMetadataNode field = new IIOMetadataNode("TIFFField");
			field.SetAttribute("number", JInteger.ToString(tag));
			field.SetAttribute("name", name);
			field.AppendChild(contents);
			return field;
		}
	}
}

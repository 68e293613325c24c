/*
 * Produces the mask image that accompanies a parent PdfImageObject. The constructor copies the
 * parent's dimensions and chooses either an 8-bit layout for translucent images or a 1-bit layout
 * with a decode array of [1, 0]. Write grabs the parent's pixels again, builds the mask bytes with
 * ExtractMask, and hands them to PdfImageObject.Write. If there is no mask, it writes a 1x1 mask
 * with the single byte 0xFF instead.
 */
using RallaLix.Awt;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using System;
using System.IO;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;
using Objects = RallaLix.Engine.Pdf.Parser.Objects;

namespace RallaLix.Engine.Pdf.Builder
{
	/// <summary>
	/// Represents an extracted and embedded PDF transparency mask image (f.ex. from GIF).
	/// </summary>
	public sealed class PdfImageMaskObject:PdfImageObject
	{
		public PdfImageObject parent;

		public bool pdfa;
		
		public PdfImageMaskObject(Objects xref, PdfImageObject parent, bool pdfa):base(xref)
		{
			this.parent = parent;
			this.pdfa = pdfa;
			// If the dimensions cannot be read, width and height stay unset here; Write sets them
			// before writing.
			try
			{
				int height = parent.img.GetOrigHeight();
				int width = parent.img.GetOrigWidth();
				Set(baa.bgq.ST(), new Int(width));
				Set(baa.bgq.St(), new Int(height));
			}
			catch (ImageFileFormatException)
			{
			}
			
			Set(baa.bgq.pI(), new Name(baa.bgq.Ss()));
			Set(baa.bgq.Rl(), new Name(baa.bgq.Sf()));
			// Translucent parents get 8 bits per component, one alpha byte per pixel; all others
			// get 1 bit per pixel.
			if (parent.img.translucent)
			{
				Set(baa.bgq.SV(), new Int(8));
				Set(baa.bgq.SU(), new Name(baa.bgq.aAK()));
				return ;
			}
			
			Set(baa.bgq.SV(), new Int(1));
			Set(baa.bgq.BVl(), new Bool(true));
			
			Array decode = new Array(xref);
			decode.Add(new Int(1));
			decode.Add(new Int(0));
			Set(baa.bgq.aAX(), decode);
		}

		public override void Write(CountingStream out_, PdfDoc doc, HashMap<int?, long?> objects, int num, int gen)
		{
			int height = parent.img.GetOrigHeight();
			int width = parent.img.GetOrigWidth();
			PixelGrabber pg = null;
			try
			{
				// On IOException, Fail is called and pg stays null, which leads to the 1x1
				// fallback below.
				pg = PdfImageObject.GrabPixels(parent.img.GetAwtImage(doc.pdfFormat.IsPdfa1()));
			}
			catch (IOException ex)
			{
				Fail();
				JThrowable.PrintStackTrace(ex);
			}
			
			bool transparent = parent.img.transparent;
			bool translucent = parent.img.translucent;
			// With pdfa set, translucency is treated as plain transparency, so ExtractMask
			// produces 1-bit data.
			if (pdfa & translucent)
			{
				translucent = false;
				transparent = true;
			}
			
			try
			{
				sbyte[] mask = pg == null ? null : ExtractMask(pg, transparent, translucent);
				// mask is null when the image has no transparency, the pixel grab failed, or every
				// pixel is opaque.
				if (mask == null)
				{
					Set(baa.bgq.ST(), new Int(1));
					Set(baa.bgq.St(), new Int(1));
					bytes = new sbyte[1];
					bytes[0] = unchecked((sbyte) 0xFF);
					compress = false;
				}
				else
				{
					Set(baa.bgq.ST(), new Int(width));
					Set(baa.bgq.St(), new Int(height));
					bytes = mask;
				}
				
				// Data shorter than 57 bytes is written uncompressed.
				if (bytes.Length < 57)
				{
					compress = false;
				}
			}
			catch (IOException ex)
			{
				Fail();
				JThrowable.PrintStackTrace(ex);
			}
			
			base.Write(out_, doc, objects, num, gen);
		}
		
		public static sbyte[] ExtractMask(PixelGrabber pg, bool transparent, bool translucent)
		{
			// Neither flag gives null. transparent takes precedence over translucent. Translucent
			// output is the top byte of each pixel, so 0x80FF0000 gives 0x80.
			if (!transparent && !translucent)
			{
				return null;
			}
			
			if (transparent)
			{
				return ExtractMask(pg);
			}
			
			int count = pg.GetHeight() * pg.GetWidth();
			int[] pixels = (int[]) pg.GetPixels();
			ByteArrayOutputStream output = new ByteArrayOutputStream();
			
			if (translucent)
			{
				for (int i = 0; i < count; i++)
				{
					int alpha = (int) (((uint) pixels[i] >> 24) & 0xff);
					output.Write(alpha);
				}
			}
			
			return output.ToByteArray();
		}
		
		public static sbyte[] ExtractMask(PixelGrabber pg)
		{
			// Packs one bit per pixel, most significant bit first: alpha 0 gives 0 and any other
			// alpha gives 1. Each row starts a new byte, so output is height * ceil(width / 8)
			// bytes. Returns null when no pixel has alpha 0.
			ByteArrayOutputStream output = new ByteArrayOutputStream();
			int count = pg.GetHeight() * pg.GetWidth();
			int[] pixels = (int[]) pg.GetPixels();
			bool allOpaque = true;
			sbyte current = 0;
			int width = pg.GetWidth();
			int index = 0;
			int column = 0;
			int shift = 0;
			while (index < count)
			{
				// when reaching width of image, skip to next byte
				if (column % width == 0)
				{
					column = 0;
				}
				
				// column counts positions within a row; resetting it at each multiple of width
				// restarts the bit position at 7.
				bool transparentPixel = (((uint) pixels[index] >> 24) == 0);
				sbyte bit = (sbyte) (transparentPixel?1:0);
				if (transparentPixel)
				{
					allOpaque = false;
					bit = (sbyte) 0;
				}
				else
				{
					bit = (sbyte) 1; // AnyOpaque so use 1
				}
				// create 01010101
				shift = 7 - column % 8;
				// For width 10, columns 8 and 9 land in bits 7 and 6 of the row's second byte.
				current |= (sbyte) ((bit << shift) & 0xff);
				// append byte
				if (shift == 0 || column % width == width - 1)
				{
					// Flushes when the byte is full or the row ends, so a partial byte at the end
					// of a row is padded with zero bits.
					output.Write(current);
					current = (sbyte) 0;
				}
				
				index++;
				column++;
			}
			
			if (allOpaque)
			{
				return null;
			}
			
			return output.ToByteArray();
		}
	}
}

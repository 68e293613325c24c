/*
 * Parses a PNG held in a signed byte array as soon as the object is constructed. Parse walks the
 * chunks in file order and fills the public fields. It concatenates the IDAT data into body, keeps
 * the palette and any ICC profile, and sets unsupportedType when a chunk or IHDR value is outside
 * what it handles. GetHeader then assembles, once and cached, a header text from StringConstants
 * pieces, the IHDR values and the body length, and appends the colorspace bytes built at the end
 * of Parse. Clean releases the body afterwards.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Io;
using RallaLix.Java.Util.Zip;
using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Cache.Img
{
	public sealed class PngParser
	{
		/// <exception cref="RallaLix.Engine.Cache.Img.ImageFileFormatException"></exception>
		public PngParser(sbyte[] is_, string fileName, short debug, CachedImage image)
		{
			pos = 0;
			headerLength = -1;
			hasCHRM = true;
			this.data = is_;
			this.fileName = fileName;
			this.debug = debug;
			this.image = image;
			// Parsing happens here, so width, height, colorType and the flags are final when the
			// constructor returns, and a malformed file surfaces as ImageFileFormatException from
			// the constructor.
			Parse();
			this.data = null;
		}

		private sbyte[] data;

		private int pos;

		public int width;

		public int height;

		public int colorType;

		public int bitDepth;

		public RallaLix.Awt.ICC_Profile icc_profile;

		public bool unsupportedType;

		private int headerLength;

		private sbyte[] colorspaceHeader;

		public sbyte[] colorspaceBytes;

		/// <exception cref="RallaLix.Engine.Cache.Img.ImageFileFormatException"></exception>
		private void Parse()
		{
			// ReadByte advances pos, so each leading byte must match SIGNATURE in turn; the first
			// mismatch rejects the file.
			for (int index = 0; index < SIGNATURE.Length; index++)
			{
				if (SIGNATURE[index] != ReadByte())
				{
					throw new ImageFileFormatException("Broken PNG file signature");
				}
			}
			ByteArrayOutputStream imageData = new ByteArrayOutputStream();
			pos = 8;
			bool done = false;
			while (!done)
			{
				// Each chunk is a 4-byte big-endian length, a 4-letter type, the data and a 4-byte
				// CRC that is skipped after the chain below. For example, with data.Length 100 and
				// pos 16 after the type, any length from 0 to 84 is accepted.
				int length = ReadInt();
				string chunkType = ReadChunkType();
				if (length < 0 || length > data.Length - pos)
				{
					throw new ImageFileFormatException("Corrupted PNG file");
				}
				// The IHDR checks run as a chain: once one reason sets unsupportedType, the later
				// checks are skipped. For example, bitDepth 16 logs only the bit-depth message.
				if (StringConstants.IHDR.Equals(chunkType))
				{
					width = ReadInt();
					height = ReadInt();
					bitDepth = ReadByte();
					colorType = ReadByte();
					int compressionMethod = ReadByte();
					int filterMethod = ReadByte();
					int interlaceMethod = ReadByte();
					if (bitDepth > 8)
					{
						if (debug > 0)
						{
							// The file name is cut to at most 200 characters in the log text.
							image.Log2(16, "Cannot do deflate for the file " + fileName.Substring(0, JMath.Min(fileName.Length, 200)) + " having png's bit depth > 8");
						}
						unsupportedType = true;
					}
					if (unsupportedType == false && colorType > 3)
					{
						if (debug > 0)
						{
							image.Log2(16, "Cannot do deflate for the file " + fileName.Substring(0, JMath.Min(fileName.Length, 200)) + " having png's color type > 3");
						}
						unsupportedType = true;
					}
					if (unsupportedType == false && interlaceMethod > 0)
					{
						if (debug > 0)
						{
							image.Log2(16, "Cannot do deflate for the file " + fileName.Substring(0, JMath.Min(fileName.Length, 200)) + " having png's interlace type != 0");
						}
						unsupportedType = true;
					}
				}
				else
				{
					if (StringConstants.IDAT.Equals(chunkType))
					{
						// IDAT payloads are appended in file order and stay compressed; body is
						// their plain concatenation.
						imageData.Write(data, pos, length);
						pos += length;
					}
					else
					{
						// The length is decremented once per byte consumed up to and including the
						// name's zero terminator, then once more for the method byte. For length
						// 20 and name "ab" plus its terminator, 16 bytes of compressed profile
						// remain.
						if (StringConstants.iCCP.Equals(chunkType))
						{
							// profile name
							do
							{
								length -= 1;
							}
							while (ReadByte() != 0);
							// and compression method
							pos++;
							length -= 1;
							if (length < 0)
							{
								throw new ImageFileFormatException("Corrupted PNG file");
							}
							sbyte[] compressedProfile = new sbyte[length];
							JSystem.Arraycopy(data, pos, compressedProfile, 0, length);
							pos = pos + length;
							sbyte[] profile;
							// In strict mode Deflate returns null when decompression throws, and
							// any RuntimeException from GetInstance leaves icc_profile null.
							profile = Deflate(compressedProfile, true);
							compressedProfile = null;
							try
							{
								icc_profile = RallaLix.Awt.ICC_Profile.GetInstance(profile);
							}
							catch (RuntimeException)
							{
								icc_profile = null;
							}
						}
						else
						{
							if (StringConstants.PLTE.Equals(chunkType))
							{
								// The palette is kept only for colorType 3; for other types the
								// chunk is skipped.
								if (colorType == 3)
								{
									colorspaceBytes = new sbyte[length];
									JSystem.Arraycopy(data, pos, colorspaceBytes, 0, length);
								}
								pos = pos + length;
							}
							else
							{
								if (StringConstants.tRNS.Equals(chunkType))
								{
									if (debug > 0)
									{
										image.Log2(16, "The PNG file " + fileName + " contains transparency info, have to skip");
									}
									pos += length;
									unsupportedType = true;
								}
								else
								{
									// A gAMA chunk's data is skipped, the chromaticities are set
									// to fixed defaults and the image is marked unsupported.
									if (StringConstants.gAMA.Equals(chunkType))
									{
										pos += length;
										whiteX = 0.3127F;
										whiteY = 0.329F;
										redX = 0.64F;
										redY = 0.33F;
										this.greenX = 0.3F;
										this.greenY = 0.6F;
										this.blueX = 0.15F;
										this.blueY = 0.06F;
										hasCHRM = true;
										unsupportedType = true;
									}
									else
									{
										if (StringConstants.cHRM.Equals(chunkType))
										{
											// The eight values are scaled by 100000 as PNG stores
											// them, e.g. 31270 becomes 0.3127. These reads consume
											// the chunk data, so pos is not advanced by length.
											// hasCHRM is cleared if any value is near zero.
											whiteX = ReadInt() / 100000.0F;
											whiteY = ReadInt() / 100000.0F;
											redX = ReadInt() / 100000.0F;
											redY = ReadInt() / 100000.0F;
											this.greenX = ReadInt() / 100000.0F;
											this.greenY = ReadInt() / 100000.0F;
											this.blueX = ReadInt() / 100000.0F;
											this.blueY = ReadInt() / 100000.0F;
											hasCHRM = JMath.Abs(whiteX) >= 0.0001f && JMath.Abs(whiteY) >= 0.0001f && JMath.Abs(redX) >= 0.0001f && JMath.Abs(redY) >= 0.0001f && JMath.Abs(this.greenX) >= 0.0001f && JMath.Abs(this.greenY) >= 0.0001f && JMath.Abs(this.blueX) >= 0.0001f && JMath.Abs(this.blueY) >= 0.0001f;
										}
										else
										{
											if (StringConstants.bKGD.Equals(chunkType))
											{
												pos += length;
											}
											else
											{
												if (StringConstants.sRGB.Equals(chunkType))
												{
													// The constructor starts hasCHRM as true, so the
													// defaults are applied only after a cHRM chunk has
													// cleared it and the single byte read here is
													// nonzero.
													if (ReadByte() != 0 && !hasCHRM)
													{
														// default values
														whiteX = 0.3127F;
														whiteY = 0.329F;
														redX = 0.64F;
														redY = 0.33F;
														this.greenX = 0.3F;
														this.greenY = 0.6F;
														this.blueX = 0.15F;
														this.blueY = 0.06F;
														hasCHRM = true;
													}
												}
												else
												{
													// IEND stops the loop, but its CRC is still skipped
													// below.
													if (StringConstants.IEND.Equals(chunkType))
													{
														done = true;
													}
													else
													{
														// Any other chunk is logged at level 256 and its
														// data skipped.
														if (debug > 0)
														{
															image.Log2(256, "PngParser: unsupported block met: " + chunkType);
														}
														pos += length;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// skip CRC
				pos += 4;
			}
			// The colorspace bytes are built only for a supported image, and GetHeader appends
			// them.
			if (unsupportedType == false && colorspaceHeader == null)
			{
				colorspaceHeader = JString.GetBytes(StringConstants.XObject_Image_ColorSpace + GetColorspaceName(), StandardCharsets.ISO_8859_1);
			}
			// bodyLength is kept separately so that Clean can drop body while the header keeps its
			// length value.
			body = imageData.ToByteArray();
			bodyLength = body.Length;
			imageData = null;
			data = null;
		}

		private sbyte[] body;

		private int bodyLength;

		public sbyte[] GetImageBody()
		{
			return body;
		}

		public int GetHeight()
		{
			return height;
		}

		public int GetWidth()
		{
			return width;
		}

		private sbyte[] header;

		/// <summary>
		/// The result is cached after the first call. colorspaceHeader is set only when Parse left
		/// unsupportedType false. headerLength starts at -1, so after the build it equals the text
		/// part's byte count minus one.
		/// </summary>
		public sbyte[] GetHeader()
		{
			if (header != null)
			{
				return header;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("<<");
			sb.Append(StringConstants.XObject_Subtype_Image);
			sb.Append(StringConstants.XObject_ColorSpace);
			sb.Append(StringConstants.XObject_BitsPerComponent).Append(bitDepth).Append(StringConstants.XObject_Column);
			sb.Append(StringConstants.XObject_Length).Append(bodyLength).Append(StringConstants.XObject_Column);
			sb.Append(StringConstants.XObject_Height).Append(height).Append(StringConstants.XObject_Column);
			sb.Append(StringConstants.XObject_Width).Append(width).Append(StringConstants.XObject_Column);
			sb.Append(StringConstants.XObject_Filter_FlateDecode);
			sb.Append(StringConstants.XObject_DecodeParms_Predictor_15).Append(bitDepth).Append(StringConstants.XObject_Column);
			sb.Append(StringConstants.XObject_DecodeParms_Colors);
			sb.Append(StringConstants.XObject_DecodeParms_Columns).Append(width).Append(StringConstants.XObject_Column);
			sb.Append(StringConstants.XObject_DecodeParms_Colors_End).Append(GetColors()).Append(StringConstants.XObject_Column);
			sb.Append(StringConstants.XObject_DecodeParms_Params_End);
			sbyte[] headerStart;
			headerStart = JString.GetBytes(sb.ToString(), StandardCharsets.ISO_8859_1);
			header = new sbyte[headerStart.Length + colorspaceHeader.Length];
			JSystem.Arraycopy(headerStart, 0, header, 0, headerStart.Length);
			headerLength += headerStart.Length;
			JSystem.Arraycopy(colorspaceHeader, 0, header, headerStart.Length, colorspaceHeader.Length);
			return header;
		}

		// parse int
		private int ReadInt()
		{
			// Big-endian: masking with 255 turns each signed byte into 0 to 255 before shifting,
			// so bytes 0, 0, 1, 0 give 256.
			return (int)((255 & ReadByte()) << 24) + ((255 & ReadByte()) << 16) + ((255 & ReadByte()) << 8) + (255 & ReadByte());
		}

		// get a byte from the data
		private sbyte ReadByte()
		{
			// Reading past the end becomes a format error instead of an index exception.
			if (pos < 0 || pos >= data.Length)
			{
				throw new ImageFileFormatException("Corrupted PNG file");
			}
			return data[pos++];
		}

		// get string of chars from the data
		private string ReadChunkType()
		{
			char[] chars = { (char)ReadByte(), (char)ReadByte(), (char)ReadByte(), (char)ReadByte() };
			// check if the string is consisted of valid chars
			for (int index = 0; index < 4; index++)
			{
				// Each of the four characters must be an ASCII letter, so "IHDR" passes and "IH1R"
				// throws.
				if (chars[index] < 'a' || chars[index] > 'z')
				{
					if (chars[index] < 'A' || chars[index] > 'Z')
					{
						throw new ImageFileFormatException("Broken PNG file, has broken chunk type name");
					}
				}
			}
			return JString.NewString(chars);
		}

		public string GetColorspaceName()
		{
			// Color types 2 and 3 map to the RGB name and 0 to gray. Any other type yields null.
			switch (colorType)
			{
				case 2:
				case 3:
					{
						return StringConstants.ColorSpace_DeviceRGB;
					}

				case 0:
					{
						return StringConstants.ColorSpace_DeviceGray;
					}
			}
			return null;
		}

		public int GetColors()
		{
			// Palette images (3) count one component per pixel, like gray (0); RGB (2) counts
			// three. Other types give -1.
			switch (colorType)
			{
				case 2:
					{
						return 3;
					}

				case 0:
				case 3:
					{
						return 1;
					}
			}
			return -1;
		}

		/// <summary>
		/// Decompresses in_ through InflaterInputStream. Strict mode reads through a 4092-byte
		/// buffer and returns null on any exception. Otherwise a 1-byte buffer is used, and on an
		/// exception the bytes decompressed so far are returned, so truncated input yields partial
		/// output.
		/// </summary>
		public static sbyte[] Deflate(sbyte[] in_, bool strict)
		{
			InflaterInputStream inflater;
			inflater = new InflaterInputStream(new ByteArrayInputStream(in_));
			ByteArrayOutputStream output = new ByteArrayOutputStream();
			sbyte[] buffer = new sbyte[strict ? 4092 : 1];
			try
			{
				int j;
				while ((j = inflater.Read(buffer)) >= 0)
				{
					output.Write(buffer, 0, j);
				}
				inflater.Close();
				output.Close();
				return output.ToByteArray();
			}
			catch (System.Exception)
			{
				if (strict)
				{
					return null;
				}
				else
				{
					return output.ToByteArray();
				}
			}
		}

		/// <summary>
		/// Only body is released; bodyLength and any cached header remain usable.
		/// </summary>
		public void Clean()
		{
			body = null;
		}

		public static readonly sbyte[] SIGNATURE = new sbyte[] { -119, 80, 78, 71, 13, 10, 26, 10 };

		private string fileName;

		private short debug;

		private CachedImage image;

		private float whiteX;

		private float whiteY;

		private float redX;

		private float redY;

		private float greenX;

		private float greenY;

		private float blueX;

		private float blueY;

		public bool hasCHRM;
	}
}

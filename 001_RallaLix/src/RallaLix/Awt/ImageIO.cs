/*
 * Reads and writes images through byte arrays. Every Read overload first buffers the whole input,
 * then calls DecodeImage, which sends TIFF data to TiffDecoder and everything else to a SkiaSharp
 * codec that decodes into BGRA pixels. The BufferedImage type code is chosen by parsing PNG, GIF
 * or JPEG headers, falling back to the codec's alpha and gray flags. Write sends TIFF to
 * TiffWriter and PNG, JPEG and WebP to Skia encoding, and returns false for other names. The
 * smaller types are simple holders: ImageReader keeps the bytes of an ImageInputStream and reads
 * dimensions lazily, while writer lookup only filters by format name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Adapters;
using RallaLix.Java.Io;
using RallaLix.Java.Util;
using RallaLix.Imaging;
using SkiaSharp;

namespace RallaLix.Awt;

public static class ImageIO
{
    public static BufferedImage? Read(InputStream input)
    {
        if (input == null)
            throw new ArgumentException("input == null!");

        // The null check must come before AsStream, which would otherwise be called on a null
        // reference.
        return Read(input.AsStream());
    }

    public static BufferedImage? Read(RallaLix.Java.Io.File input) => Read(new FileInfo(input.GetPath()));

    public static bool Write(RenderedImage? im, string formatName, OutputStream output) =>
        Write(im, formatName, output.AsStream());

    public static bool Write(RenderedImage? im, string formatName, RallaLix.Java.Io.File output) =>
        Write(im, formatName, new FileInfo(output.GetPath()));

    // ── Read ─────────────────────────────────────────────────────────────────

    public static BufferedImage? Read(Stream input)
    {
        // The whole stream is copied into memory because decoding needs a byte array; the input
        // stream is not closed here.
        using var ms = new MemoryStream();
        input.CopyTo(ms);
        return DecodeImage(ms.ToArray());
    }

    public static BufferedImage? Read(FileInfo input) => DecodeImage(System.IO.File.ReadAllBytes(input.FullName));

    public static BufferedImage? Read(ImageInputStream input) => DecodeImage(input.GetData());

    internal static BufferedImage? DecodeImage(byte[]? data)
    {
        // Null or empty data yields null rather than an exception, which Read callers see as "no
        // image".
        if (data == null || data.Length == 0) return null;

        // TIFF is tested before Skia so that TIFF files never reach SKCodec.
        if (TiffDecoder.IsTiffHeader(data))
        {
            return TiffDecoder.DecodeImage(data);
        }

        using var codec = SKCodec.Create(new MemoryStream(data));
        // A null codec means Skia does not recognise the data, and the result is null.
        if (codec == null) return null;

        SKImageInfo info = codec.Info;
        bool hasAlpha = info.AlphaType != SKAlphaType.Opaque;
        bool isGray = info.ColorType == SKColorType.Gray8;

        // The type taken from the file header wins; only when DetectBitDepth returns null are the
        // codec's alpha and gray flags used. The pixel layout below is BGRA in either case.
        int type = DetectBitDepth(data)
            ?? (hasAlpha ? BufferedImage.TYPE_4BYTE_ABGR
                         : isGray ? BufferedImage.TYPE_BYTE_GRAY
                                  : BufferedImage.TYPE_3BYTE_BGR);

        // Always decode into Bgra8888 so pixel data is byte-for-byte BGRA.
        var dest = new SKImageInfo(info.Width, info.Height, SKColorType.Bgra8888,
            hasAlpha ? SKAlphaType.Unpremul : SKAlphaType.Opaque);
        var bitmap = new SKBitmap(dest);
        // IncompleteInput is accepted, so a truncated file still gives an image whose undecoded
        // rows hold whatever the bitmap started with.
        SKCodecResult result = codec.GetPixels(dest, bitmap.GetPixels());
        if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
        {
            // The bitmap is disposed on failure; the codec is released by its using declaration.
            bitmap.Dispose();
            return null;
        }

        // For GIFs with a transparent colour index: fully transparent pixels take the key colour.
        if (hasAlpha && codec.EncodedFormat == SKEncodedImageFormat.Gif)
        {
            // Only GIFs the codec reports as having alpha are scanned for a transparent index.
            int? trnsPx = ExtractGifTransparentColor(data);
            if (trnsPx != null)
            {
                int key = trnsPx.Value;
                Span<byte> px = bitmap.GetPixelSpan();
                // Steps one BGRA pixel (4 bytes) at a time; alpha is at offset 3 and stays 0 while
                // only the colour bytes change.
                for (int i = 0; i < px.Length; i += 4)
                    if (px[i + 3] == 0)
                    {
                        // The packed key is r<<16|g<<8|b, so its low byte goes to blue at offset
                        // 0. For example, 0xFF8000 writes B=0x00, G=0x80, R=0xFF.
                        px[i + 0] = (byte)key;
                        px[i + 1] = (byte)(key >> 8);
                        px[i + 2] = (byte)(key >> 16);
                    }
            }
        }

        return new BufferedImage(bitmap, type, grayscale: isGray);
    }

    internal static int? DetectBitDepth(byte[] data)
    {
        // Needing more than 29 bytes ensures the IHDR fields at offsets 24 (bit depth) and 25
        // (colour type) exist: 8 signature bytes, plus 4 length and 4 type bytes, plus 8 bytes of
        // width and height.
        if (data.Length > 29 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
        {
            int bitDepth = data[24];
            int colorType = data[25];
            bool hasTrns = false;

            // Chunks are walked from just past the signature; each occupies 4 length + 4 type +
            // data + 4 CRC bytes, hence the step of 12 + chunkLen.
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int chunkLen = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                string chunkType = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (chunkType == "tRNS") hasTrns = true;
                // The scan stops at IDAT or IEND because PNG places tRNS before image data. A
                // length with its top bit set turns negative in the int and also stops the scan.
                if (chunkType == "IDAT" || chunkType == "IEND" || chunkLen < 0) break;
                pos += 12 + chunkLen;
            }

            // The colour type picks the result. Gray gives binary below 8 bits, byte gray at 8 and
            // ushort gray at 16, or custom when tRNS exists. RGB at 8 bits gives 3-byte BGR, or
            // 4-byte ABGR with tRNS. Palette gives binary below 8 bits, else indexed. RGBA at 8
            // bits gives 4-byte ABGR. Everything else, including gray+alpha (type 4) and 16-bit
            // colour, gives custom.
            return colorType switch
            {
                0 => bitDepth < 8
                    ? (hasTrns ? BufferedImage.TYPE_CUSTOM : BufferedImage.TYPE_BYTE_BINARY)
                    : (hasTrns ? BufferedImage.TYPE_CUSTOM : (bitDepth == 8 ? BufferedImage.TYPE_BYTE_GRAY : BufferedImage.TYPE_USHORT_GRAY)),
                2 => bitDepth == 8 ? (hasTrns ? BufferedImage.TYPE_4BYTE_ABGR : BufferedImage.TYPE_3BYTE_BGR) : BufferedImage.TYPE_CUSTOM,
                3 => bitDepth < 8 ? BufferedImage.TYPE_BYTE_BINARY : BufferedImage.TYPE_BYTE_INDEXED,
                6 => bitDepth == 8 ? BufferedImage.TYPE_4BYTE_ABGR : BufferedImage.TYPE_CUSTOM,
                _ => BufferedImage.TYPE_CUSTOM
            };
        }

        if (data.Length > 13 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
        {
            // Byte 10 is the logical screen descriptor's packed field: bit 0x80 flags a global
            // colour table and the low 3 bits n give n+1 bits per colour. Without a global table
            // the count starts at 8.
            int colorBits = (data[10] & 0x80) != 0 ? (data[10] & 0x07) + 1 : 8;
            // The table holds 2^(n+1) RGB triples, that is 3*(2<<n) bytes; for example n=7 gives
            // 768 bytes after the 13-byte header.
            int pos = 13 + ((data[10] & 0x80) != 0 ? 3 * (2 << (data[10] & 0x07)) : 0);
            // Skips extension blocks (0x21): the introducer and label, then length-prefixed
            // sub-blocks up to the zero terminator.
            while (pos < data.Length && data[pos] == 0x21 && pos + 1 < data.Length)
            {
                pos += 2;
                while (pos < data.Length && data[pos] != 0x00) pos += data[pos] + 1;
                pos++;
            }
            // At an image descriptor (0x2C), byte 9 is its packed field, and a local colour table
            // overrides the global bit count.
            if (pos + 9 < data.Length && data[pos] == 0x2C && (data[pos + 9] & 0x80) != 0)
                colorBits = (data[pos + 9] & 0x07) + 1;
            // Four bits or fewer (16 colours or fewer) maps to binary, anything larger to indexed.
            return colorBits <= 4 ? BufferedImage.TYPE_BYTE_BINARY : BufferedImage.TYPE_BYTE_INDEXED;
        }

        if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
        {
            int pos = 2;
            // Walks JPEG segments from just after SOI; each segment is 0xFF, a marker byte and a
            // big-endian length that counts itself, so the next segment starts 2 + segmentLen
            // further on. Anything other than 0xFF at pos ends the walk.
            while (pos + 9 < data.Length && data[pos] == 0xFF)
            {
                int marker = data[pos + 1];
                int segmentLen = (data[pos + 2] << 8) | data[pos + 3];
                // C0–CF are start-of-frame markers except C4, C8 and CC, which are excluded here.
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    // In a frame header, offset 9 is the component count (after 2 marker, 2
                    // length, 1 precision, 2 height and 2 width bytes): 3 means colour, 1 means
                    // gray, and any other count, such as 4, means custom.
                    return data[pos + 9] switch
                    {
                        3 => BufferedImage.TYPE_3BYTE_BGR,
                        1 => BufferedImage.TYPE_BYTE_GRAY,
                        _ => BufferedImage.TYPE_CUSTOM
                    };
                }
                pos += 2 + segmentLen;
            }
        }

        // Null tells DecodeImage to fall back to the codec's flags.
        return null;
    }

    /// <summary>GIF transparent color key of the first frame (r&lt;&lt;16|g&lt;&lt;8|b), or null.</summary>
    private static int? ExtractGifTransparentColor(byte[] data)
    {
        if (data.Length < 13) return null;

        byte[]? gct = null;
        int pos = 13;
        if ((data[10] & 0x80) != 0)
        {
            // Same table size as in DetectBitDepth; the copy is clamped to the bytes present so
            // truncated files do not throw.
            int gctSize = 3 * (2 << (data[10] & 0x07));
            gct = data.AsSpan(13, Math.Min(gctSize, data.Length - 13)).ToArray();
            pos += gctSize;
        }

        int tIdx = -1;
        // Walks blocks until the first image descriptor; a later graphic control extension before
        // it overwrites an earlier one's index.
        while (pos < data.Length)
        {
            if (data[pos] == 0x21 && pos + 1 < data.Length)
            {
                // In a graphic control extension (label F9), byte 3 is the packed field whose bit
                // 0 flags transparency, and byte 6 is the transparent colour index.
                if (data[pos + 1] == 0xF9 && pos + 6 < data.Length && (data[pos + 3] & 0x01) != 0)
                    tIdx = data[pos + 6];
                pos += 2;
                while (pos < data.Length && data[pos] != 0x00) pos += data[pos] + 1;
                pos++;
            }
            else if (data[pos] == 0x2C && pos + 9 < data.Length && (data[pos + 9] & 0x80) != 0)
            {
                // A local colour table begins right after the 10-byte image descriptor and
                // replaces the global table for the lookup.
                int lctSize = 3 * (2 << (data[pos + 9] & 0x07));
                gct = data.AsSpan(pos + 10, Math.Min(lctSize, data.Length - pos - 10)).ToArray();
                break;
            }
            else break;
        }

        // Needs a flagged index and a table holding its whole triple; for example, index 2 reads
        // table bytes 6, 7 and 8.
        if (tIdx < 0 || gct == null || 3 * tIdx + 2 >= gct.Length) return null;
        return gct[3 * tIdx] << 16 | gct[3 * tIdx + 1] << 8 | gct[3 * tIdx + 2];
    }

    /// <summary>Detects the image format from the file magic bytes.</summary>
    internal static string? DetectFormatName(byte[]? data)
    {
        if (data == null || data.Length < 4) return null;
        if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') return "png";
        if (data[0] == 0xFF && data[1] == 0xD8) return "jpeg";
        if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F') return "gif";
        if (data[0] == 'B' && data[1] == 'M') return "bmp";
        // TIFF is II with 42 at byte 2 (little-endian) or MM with 42 at byte 3 (big-endian).
        if ((data[0] == 'I' && data[1] == 'I' && data[2] == 0x2A) ||
            (data[0] == 'M' && data[1] == 'M' && data[3] == 0x2A)) return "tif";
        // Only RIFF plus the first two letters at offset 8 are compared.
        if (data.Length >= 12 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' &&
            data[8] == 'W' && data[9] == 'E') return "webp";
        return null;
    }

    // ── Write ────────────────────────────────────────────────────────────────

    public static bool Write(RenderedImage? im, string formatName, Stream output)
    {
        // Format names are matched case-insensitively; GIF and BMP, though detected on read, fall
        // to the false result here.
        var fmt = formatName.ToLowerInvariant();
        if (fmt is "tiff" or "tif")
        {
            // The image is cast to BufferedImage, so another RenderedImage type throws
            // InvalidCastException.
            TiffWriter.Write(output, [(BufferedImage)im!], false, false, 0);
            return true;
        }
        var skFmt = fmt switch
        {
            "png"         => (SKEncodedImageFormat?)SKEncodedImageFormat.Png,
            "jpg" or "jpeg" => SKEncodedImageFormat.Jpeg,
            "webp"        => SKEncodedImageFormat.Webp,
            _             => null
        };
        if (skFmt == null) return false;
        // JPEG is encoded at quality 75 and the other Skia formats at 100.
        EncodeImage((BufferedImage)im!, skFmt.Value, skFmt == SKEncodedImageFormat.Jpeg ? 75 : 100, output);
        return true;
    }

    public static bool Write(RenderedImage? im, string formatName, FileInfo output)
    {
        // The file is created, or truncated, before the format name is examined.
        using var fs = System.IO.File.Create(output.FullName);
        return Write(im, formatName, fs);
    }


    internal static void EncodeImage(BufferedImage image, SKEncodedImageFormat fmt, int quality, Stream output)
    {
        var bitmap = image.GetBitmap();
        if (fmt == SKEncodedImageFormat.Jpeg && bitmap.AlphaType != SKAlphaType.Opaque)
        {
            // Copy before making immutable — original bitmap may be the image's backing store.
            bitmap = bitmap.Copy();
            bitmap.SetImmutable();
        }
        using var skImage = SKImage.FromBitmap(bitmap);
        using var encoded = skImage.Encode(fmt, quality);
        encoded.SaveTo(output);

        // If we copied the bitmap above, dispose the copy
        if (bitmap != image.GetBitmap()) bitmap.Dispose();
    }

    // ── Stream / Iterator helpers ────────────────────────────────────────────

    public static ImageInputStream? CreateImageInputStream(object input)
    {
        // Streams and files are read fully into memory; an existing ImageInputStream is returned
        // as is, and any other type gives null.
        return input switch
        {
            byte[] bytes   => new ImageInputStream(bytes),
            Stream   stream => new ImageInputStream(ReadAll(stream)),
            FileInfo fi    => new ImageInputStream(System.IO.File.ReadAllBytes(fi.FullName)),
            ImageInputStream iis => iis,
            _              => null
        };
    }

    private static byte[] ReadAll(Stream s)
    {
        using var ms = new MemoryStream();
        s.CopyTo(ms);
        return ms.ToArray();
    }

    public static ImageOutputStream? CreateImageOutputStream(object output)
    {
        // Only the file-based cases own their stream, so closing the wrapper disposes those files
        // but only flushes caller-supplied streams.
        return output switch
        {
            Stream          s  => new ImageOutputStream(s),
            OutputStream    os => new ImageOutputStream(os.AsStream()),
            FileInfo        fi => new ImageOutputStream(System.IO.File.Create(fi.FullName), ownsStream: true),
            RallaLix.Java.Io.File f => new ImageOutputStream(System.IO.File.Create(f.GetPath()), ownsStream: true),
            _                 => null
        };
    }

    public static Iterator<ImageReader> GetImageReaders(object input)
    {
        // Only an ImageInputStream or byte array supplies bytes; any other input leaves null and
        // therefore an empty iterator.
        var bytes = input is ImageInputStream iis ? iis.GetData() : input as byte[];
        var fmt = DetectFormatName(bytes);
        var list = new System.Collections.Generic.List<ImageReader>();
        // The reader gets just the format name; the caller must still call SetInput before
        // reading.
        if (fmt != null) list.Add(new ImageReader(fmt));
        return new ArrayList<ImageReader>(list).Iterator();
    }

    public static Iterator<ImageWriter> GetImageWritersByFormatName(string formatName)
    {
        var fmt = formatName.ToLowerInvariant();
        var list = new System.Collections.Generic.List<ImageWriter>();
        // Only these names yield a writer; WebP, though accepted by Write, returns an empty
        // iterator here.
        if (fmt is "png" or "jpeg" or "jpg" or "tiff" or "tif")
            list.Add(new ImageWriter(fmt));
        return new ArrayList<ImageWriter>(list).Iterator();
    }

    public static Iterator<ImageWriter> GetImageWritersBySuffix(string fileSuffix) =>
        GetImageWritersByFormatName(fileSuffix);

    public static Iterator<ImageWriter> GetImageWritersByMIMEType(string mimeType) =>
        GetImageWritersByFormatName(mimeType[(mimeType.IndexOf('/') + 1)..]);
}

public class ImageInputStream : IDisposable
{
    private readonly byte[] bytes;
    internal byte[] GetData() => bytes;

    /// <summary>
    /// The array is stored as given, without a copy.
    /// </summary>
    internal ImageInputStream(byte[] data) => bytes = data;

    /// <summary>
    /// Holds no resources, so closing does nothing.
    /// </summary>
    public void Close() { }
    public void Dispose() => Close();
}

public class ImageOutputStream : IDisposable
{
    private readonly Stream baseStream;
    /// <summary>
    /// Set only for streams this wrapper created itself, such as files opened by
    /// CreateImageOutputStream.
    /// </summary>
    private readonly bool disposeStream;
    private bool streamDisposed;
    internal Stream GetStream() => baseStream;

    internal ImageOutputStream(Stream stream, bool ownsStream = false)
    {
        baseStream = stream;
        disposeStream = ownsStream;
    }

    public void Flush() => GetStream().Flush();
    public virtual void Close()
    {
        // Flushes until an owned stream has been disposed, and disposes only an owned stream.
        if (streamDisposed) return;
        GetStream().Flush();
        if (disposeStream) { GetStream().Dispose(); streamDisposed = true; }
    }
    public void Dispose() => Close();
}

public class MemoryCacheImageOutputStream : ImageOutputStream
{
    public MemoryCacheImageOutputStream(OutputStream stream) : base(stream.AsStream()) { }
    public MemoryCacheImageOutputStream(Stream stream) : base(stream) { }
}

public class ImageReader
{
    private readonly string formatName;
    private byte[]? data;
    /// <summary>
    /// -1 marks dimensions not yet read; EnsureDims fills both on first use.
    /// </summary>
    private int width = -1, height = -1;

    internal ImageReader(string fmt) => formatName = fmt;

    public string? GetFormatName() => formatName;

    public void SetInput(object? input) => SetInput(input, false, false);
    public void SetInput(object? input, bool seekForwardOnly) => SetInput(input, seekForwardOnly, false);
    public void SetInput(object? input, bool seekForwardOnly, bool ignoreMetadata)
    {
        // Accepts an ImageInputStream or a byte array; any other input leaves data null. The
        // dimension cache is reset so the next size query reads the new data.
        data = (input as ImageInputStream)?.GetData() ?? input as byte[];
        width = height = -1;
    }

    private void EnsureDims()
    {
        if (width >= 0) return;

        // TIFF sizes come from TiffDecoder; other formats open a Skia codec only to read its
        // header info.
        if (TiffDecoder.IsTiffHeader(data))
        {
            var size = TiffDecoder.GetImageSize(data)
                ?? throw new System.IO.IOException("Could not decode image");
            (width, height) = size;
            return;
        }

        using var codec = data == null ? null : SKCodec.Create(new MemoryStream(data));
        if (codec == null) throw new System.IO.IOException("Could not decode image");
        width  = codec.Info.Width;
        height = codec.Info.Height;
    }

    /// <summary>
    /// The image index is not consulted; every query refers to the single image the data holds.
    /// </summary>
    public int GetWidth(int imageIndex) { EnsureDims(); return width; }
    public int GetHeight(int imageIndex) { EnsureDims(); return height; }
    public int GetNumImages(bool allowSearch) => 1;

    /// <summary>
    /// Decodes the whole data again on each call, and throws instead of returning null when
    /// decoding fails.
    /// </summary>
    public BufferedImage? Read(int imageIndex) =>
        ImageIO.DecodeImage(data) ?? throw new System.IO.IOException("Could not decode image");

    public void Dispose() { data = null; }
}

public class ImageWriteParam
{
    public const int MODE_DISABLED = 0;
    public const int MODE_DEFAULT  = 1;
    public const int MODE_EXPLICIT = 2;
    public const int MODE_COPY_FROM_METADATA = 3;

    private string? compressionType;
    /// <summary>
    /// Defaults to copying from metadata with quality 0.75 until set otherwise.
    /// </summary>
    private int compressionMode = MODE_COPY_FROM_METADATA;
    private float compressionQuality = 0.75f;

    public bool CanWriteCompressed() => true;

    public void SetCompressionMode(int mode) => compressionMode = mode;
    public int GetCompressionMode() => compressionMode;

    public void SetCompressionType(string? type) => compressionType = type;
    public string? GetCompressionType() => compressionType;

    public void SetCompressionQuality(float quality) => compressionQuality = quality;
    public float GetCompressionQuality() => compressionQuality;
}

public class IIOMetadata
{
    private readonly string nativeFormatName;
    private readonly System.Collections.Generic.List<IIOMetadataNode> roots = new();

    public IIOMetadata(string nativeFormat) => nativeFormatName = nativeFormat;

    public string GetNativeMetadataFormatName() => nativeFormatName;
    public bool IsReadOnly() => false;

    public void MergeTree(string formatName, IIOMetadataNode root)
    {
        // The name must equal the native format name exactly; accepted trees are appended, not
        // merged together.
        if (formatName != nativeFormatName)
            throw new ArgumentException("Unsupported metadata format: " + formatName);
        roots.Add(root);
    }

    internal IIOMetadataNode? FindNode(string target) =>
        roots.Select(n => n.FindByName(target)).FirstOrDefault(n => n != null);
}

public class IIOInvalidTreeException : System.IO.IOException
{
    public IIOInvalidTreeException(string message, object? offendingNode) : base(message) { }
}

public class IIOMetadataNode
{
    private readonly string name;
    private readonly Dictionary<string, string?> attributes = new();
    private readonly System.Collections.Generic.List<IIOMetadataNode> children = new();

    public IIOMetadataNode() { }
    /// <summary>
    /// The parameterless constructor leaves the name null.
    /// </summary>
    public IIOMetadataNode(string nodeName) => name = nodeName;

    public string GetNodeName() => name;

    public void SetAttribute(string attr, string? value) => attributes[attr] = value;

    /// <summary>
    /// A missing attribute reads as an empty string, not null.
    /// </summary>
    public string? GetAttribute(string attr) => attributes.TryGetValue(attr, out var v) ? v : "";

    public IIOMetadataNode AppendChild(IIOMetadataNode child)
    {
        children.Add(child);
        return child;
    }

    public IReadOnlyList<IIOMetadataNode> Children => children;

    /// <summary>
    /// Depth-first pre-order search matching either the node name or a "name" attribute.
    /// </summary>
    internal IIOMetadataNode? FindByName(string target)
    {
        if (name == target) return this;
        if (attributes.TryGetValue("name", out var n) && n == target) return this;
        return children.Select(ch => ch.FindByName(target)).FirstOrDefault(ch => ch != null);
    }
}

public class ImageTypeSpecifier
{
    public ImageTypeSpecifier(RenderedImage image) => Image = image;
    public RenderedImage Image { get; }

    public static ImageTypeSpecifier CreateFromRenderedImage(RenderedImage image) => new(image);
}

public class IIOImage
{
    /// <summary>
    /// The thumbnails argument is not kept.
    /// </summary>
    public IIOImage(RenderedImage? image, System.Collections.IList? thumbnails, IIOMetadata? metadata)
    {
        renderedImage = image;
        imageMetadata = metadata;
    }

    /// <summary>
    /// Forwards null to the IList constructor, so thumbnails passed as object are dropped as well.
    /// </summary>
    public IIOImage(RenderedImage? image, object? thumbnails, IIOMetadata? metadata) : this(image, null, metadata) { }

    private readonly RenderedImage? renderedImage;
    private readonly IIOMetadata? imageMetadata;

    public RenderedImage? GetRenderedImage() => renderedImage;
    public IIOMetadata? GetMetadata() => imageMetadata;
}

/*
 * Recognizes TIFF data, reads its dimensions, and decodes it into a BufferedImage backed by a
 * BGRA8888 SKBitmap. Every entry point opens the bytes through an in-memory LibTiff client stream
 * and reads tags with GetIntField, which falls back to LibTiff's defaulted value and then to a
 * supplied default. DecodeImage decodes chunky, non-JPEG 1-bit or 8-bit gray, 8-bit gray+alpha,
 * palette and 8-bit RGB/RGBA by unpacking raw samples itself. Every other layout, and tiled images
 * below 8 bits per sample, goes through LibTiff's RGBA reader. The static constructor installs a
 * handler that discards all LibTiff warnings and errors for the whole process, so failures surface
 * only as null results.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using BitMiracle.LibTiff.Classic;
using RallaLix.Awt;

namespace Adapters;

/// <summary>
/// TIFF画像を <see cref="BufferedImage"/> に読み込む.
/// </summary>
internal static class TiffDecoder
{
    /* LibTiff の警告・エラー出力を抑止するためエラーハンドラを設定する。*/
    static TiffDecoder() => Tiff.SetErrorHandler(new SilentErrorHandler());

    # region IsTiffHeader / GetImageSize
    /// <summary>
    /// 先頭バイトが TIFF (BigTIFF を含む) のヘッダか判定する.
    /// </summary>
    public static bool IsTiffHeader(byte[] data)
    {
        // Inputs of 8 bytes or fewer are rejected. Otherwise the byte-order mark and the version
        // value in the first four bytes decide, accepting the classic and the BigTIFF value in
        // either byte order.
        if (data is null || data.Length <= 8)
        {
            return false;
        }

        // II*\0 (リトルエンディアン) または MM\0* (ビッグエンディアン)
        return (data[0] == 'I' && data[1] == 'I' && (data[2] == 42 || data[2] == 43) && data[3] == 0)
               || (data[0] == 'M' && data[1] == 'M' && data[2] == 0 && (data[3] == 42 || data[3] == 43));
    }

    /// <summary>メモリストリーム上に TIFF 入力を開く。</summary>
    private static Tiff? Open(byte[] data)
        => Tiff.ClientOpen("in-memory", "r", new MemoryStream(data, false), new TiffStream());

    /// <summary>
    /// TIFF の幅 (<c>IMAGEWIDTH</c> 256) と高さ (<c>IMAGELENGTH</c> 257) を取得する.
    /// </summary>
    /// <param name="data">対象TIFFデータ.</param>
    /// <returns>画像サイズ (width, height)。開けない場合は <see langword="null"/>.</returns>
    public static (int Width, int Height)? GetImageSize(byte[] data)
    {
        // ClientOpen yields null when the header or first directory cannot be read.
        using var tif = Open(data);
        if (tif is null)
        {
            return null;
        }

        // A missing width or height yields 0, so a readable file without these tags gives (0, 0)
        // rather than null.
        int w = GetIntField(tif, TiffTag.IMAGEWIDTH, 0);
        int height = GetIntField(tif, TiffTag.IMAGELENGTH, 0);
        return (w, height);
    }

    private static int GetIntField(Tiff tif, TiffTag tag, int defaultValue)
    {
        // The explicitly stored value wins; otherwise LibTiff's defaulted value is used. Only the
        // first element of the returned field array is taken.
        var fields = tif.GetField(tag) ?? tif.GetFieldDefaulted(tag);
        return fields is { Length: > 0 } ? fields[0].ToInt() : defaultValue;
    }
    # endregion IsTiffHeader / GetImageSize

    /// <summary>
    /// TIFF バイナリデータを読み込み <see cref="BufferedImage"/> を返す.
    /// </summary>
    /// <param name="data">TIFF バイナリデータ.</param>
    /// <returns>読み込み成功時の画像。不正データ時などは <see langword="null"/>.</returns>
    public static BufferedImage? DecodeImage(byte[] data)
    {
        using var tif = Open(data);
        if (tif is null)
        {
            return null;
        }

        int width = GetIntField(tif, TiffTag.IMAGEWIDTH, 0);
        int height = GetIntField(tif, TiffTag.IMAGELENGTH, 0);
        if (width <= 0 || height <= 0)
        {
            return null;
        }

        // When a tag is missing, these casts give Compression.NONE, PlanarConfig.CONTIG and, for
        // photometric, the enum member whose value is 0.
        int bitsPerSample = GetIntField(tif, TiffTag.BITSPERSAMPLE, 1);
        int samplesPerPixel = GetIntField(tif, TiffTag.SAMPLESPERPIXEL, 1);
        var photometric = (Photometric)GetIntField(tif, TiffTag.PHOTOMETRIC, 0);
        var compression = (Compression)GetIntField(tif, TiffTag.COMPRESSION, 1);
        var planar = (PlanarConfig)GetIntField(tif, TiffTag.PLANARCONFIG, 1);

        bool hasAlpha = false;
        bool isAssociatedAlpha = false;
        // LibTiff returns EXTRASAMPLES as a count followed by the type array, so element 1 holds
        // the sample types. Only the first extra sample is examined.
        var extraSample = tif.GetField(TiffTag.EXTRASAMPLES);
        if (extraSample is { Length: > 1 })
        {
            var shorts = extraSample[1].ToShortArray();
            if (shorts is { Length: > 0 })
            {
                // ASSOCIATED, UNASSOCIATED
                hasAlpha = shorts[0] == 1 || shorts[0] == 2;
                // ASSOCIATED
                isAssociatedAlpha = shorts[0] == 1;
            }
        }

        bool isGray = photometric is Photometric.MINISWHITE or Photometric.MINISBLACK;

        // 生データを直接展開できる構成か (チャンキー配置かつ JPEG 圧縮以外).
        bool rawLayout = planar == PlanarConfig.CONTIG
            && compression is not (Compression.OJPEG or Compression.JPEG);
        if (rawLayout)
        {
            // This lists exactly the layouts the raw unpacker handles. Any other bit depth or
            // sample count falls back to the RGBA reader.
            rawLayout =
                (isGray && bitsPerSample == 1 && samplesPerPixel == 1)
                || (isGray && bitsPerSample == 8 && (samplesPerPixel == 1 || samplesPerPixel == 2))
                || (photometric == Photometric.PALETTE && samplesPerPixel == 1
                    && bitsPerSample is 1 or 2 or 4 or 8)
                || (photometric == Photometric.RGB && bitsPerSample == 8
                    && (samplesPerPixel == 3 || samplesPerPixel == 4));
        }

        // Tiles are copied in whole bytes per pixel, which would be 0 for 1-, 2- or 4-bit samples,
        // so tiled images below 8 bits per sample take the RGBA path.
        SKBitmap? bitmap = rawLayout && (!tif.IsTiled() || bitsPerSample >= 8)
            ? ReadSampleIntoSKBitmap(tif, width, height, bitsPerSample, samplesPerPixel, photometric, hasAlpha, isAssociatedAlpha)
            : ReadSampleIntoSKBitmap(tif, width, height, hasAlpha);
        if (bitmap is null)
        {
            return null;
        }

        // 1-bit gray and palettes below 8 bits share kind 12, single-sample 8-bit gray uses 10,
        // 8-bit palettes use 13, and everything else uses 0.
        int colorModelKind;
        if (isGray && bitsPerSample == 1)
        {
            colorModelKind = 12;
        }
        else if (isGray && bitsPerSample == 8 && samplesPerPixel == 1)
        {
            colorModelKind = 10;
        }
        else if (photometric == Photometric.PALETTE)
        {
            colorModelKind = bitsPerSample < 8 ? 12 : 13;
        }
        else
        {
            colorModelKind = 0;
        }

        return new BufferedImage(bitmap, colorModelKind, isGray && !hasAlpha);
    }

    /// <summary>
    /// <see cref="Tiff"/> の <c>ReadRGBAImageOriented</c> で読み込み,
    /// <see cref="SKBitmap"/> (BGRA8888) に変換する.
    /// </summary>
    private static SKBitmap? ReadSampleIntoSKBitmap(
        Tiff tif, int width, int height, bool hasAlpha)
    {
        // The BGRA bitmap needs 4 bytes per pixel, so the pixel count must fit within a quarter of
        // the maximum array length.
        if ((long)width * height > Array.MaxLength / 4)
        {
            return null;
        }

        var abgr = new int[width * height];
        bool ok = tif.ReadRGBAImageOriented(width, height, abgr, Orientation.TOPLEFT);
        if (!ok)
        {
            return null;
        }

        var pixmap = new SKBitmap(new SKImageInfo(
            width, height, SKColorType.Bgra8888,
            hasAlpha ? SKAlphaType.Premul : SKAlphaType.Opaque));
        var span = pixmap.GetPixelSpan();
        // Each packed value holds R in bits 0–7, G in 8–15, B in 16–23 and A in 24–31. For
        // example, 0xFF102030 becomes bytes B=0x10, G=0x20, R=0x30, A=0xFF.
        for (int i = 0; i < abgr.Length; i++)
        {
            int v = abgr[i];
            span[i * 4] = (byte)(v >> 16);
            span[i * 4 + 1] = (byte)(v >> 8);
            span[i * 4 + 2] = (byte)v;
            span[i * 4 + 3] = hasAlpha ? (byte)(v >> 24) : (byte)0xff;
        }

        return pixmap;
    }

    /// <summary>
    /// 白黒・グレースケール・パレット・RGB のチャンキー配置の生データを
    /// タイルまたはスキャンライン単位で読み込み, <see cref="SKBitmap"/> (BGRA8888) に変換する.
    /// </summary>
    private static SKBitmap? ReadSampleIntoSKBitmap(
        Tiff tif, int width, int height, int bitsPerSample, int samplesPerPixel,
        Photometric photometric, bool hasAlpha, bool isAssociatedAlpha)
    {
        // Row size rounds packed bits up to whole bytes; for example, 10 pixels at 1 bit and 1
        // sample give (10+7)/8 = 2 bytes.
        long rowBytes = (((long)width * samplesPerPixel * bitsPerSample) + 7) / 8;
        if (rowBytes * height > Array.MaxLength || (long)width * height > Array.MaxLength / 4)
        {
            return null;
        }

        int bytesPerRow = (int)rowBytes;
        var raw = new byte[bytesPerRow * height];

        if (tif.IsTiled())
        {
            int tileWidth = GetIntField(tif, TiffTag.TILEWIDTH, 0);
            int tileHeight = GetIntField(tif, TiffTag.TILELENGTH, 0);
            // Despite the name, this is bytes per pixel. The check ensures a full tile at that
            // pixel size fits in LibTiff's tile buffer.
            int tileRowBytes = bitsPerSample * samplesPerPixel / 8;
            int tileSize = tif.TileSize();
            if (tileWidth <= 0 || tileHeight <= 0
                || (long)tileWidth * tileHeight * tileRowBytes > tileSize)
            {
                return null;
            }

            var tileBuf = new byte[tileSize];

            for (int y = 0; y < height; y += tileHeight)
            {
                for (int x = 0; x < width; x += tileWidth)
                {
                    int read = tif.ReadTile(tileBuf, 0, x, y, 0, 0);
                    if (read < 0)
                    {
                        return null;
                    }

                    // Tiles are always stored at full tile width, so the source row offset uses
                    // tileWidth. The copy is clipped at the image edges; for example, a width of
                    // 100 with 64-wide tiles copies 36 pixels from the second column of tiles.
                    for (int r = 0; r < tileHeight && y + r < height; r++)
                    {
                        int copyLen = Math.Min(tileWidth, width - x) * tileRowBytes;
                        System.Buffer.BlockCopy(
                            tileBuf, r * tileWidth * tileRowBytes,
                            raw, (y + r) * bytesPerRow + x * tileRowBytes,
                            copyLen);
                    }
                }
            }
        }
        else
        {
            // スキャンラインを1行ずつ読み込みバッファに詰める.
            var scratch = new byte[Math.Max(tif.ScanlineSize(), bytesPerRow)];
            for (int row = 0; row < height; row++)
            {
                if (!tif.ReadScanline(scratch, row))
                {
                    return null;
                }

                System.Buffer.BlockCopy(scratch, 0, raw, row * bytesPerRow, bytesPerRow);
            }
        }

        // パレット画像ならカラーマップを 8bit に変換する.
        int[][]? colorMap = null;
        if (photometric == Photometric.PALETTE)
        {
            var fields = tif.GetField(TiffTag.COLORMAP);
            if (fields is not { Length: >= 3 })
            {
                return null;
            }

            // Colormap entries are 16-bit values read as signed shorts. Masking with 0xffff
            // restores the unsigned value before scaling to 0..255; for example, 65535 becomes 255
            // and 32768 becomes 127.
            colorMap = [.. new short[][]
            {
                    fields[0].ToShortArray(), fields[1].ToShortArray(), fields[2].ToShortArray(),
            }.Select(static map => map.Select(static s => (s & 0xffff) * 255 / 65535).ToArray())];
        }

        var pixmap = new SKBitmap(new SKImageInfo(
            width, height, SKColorType.Bgra8888,
            hasAlpha ? SKAlphaType.Unpremul : SKAlphaType.Opaque));
        var span = pixmap.GetPixelSpan();
        for (int row = 0; row < height; row++)
        {
            int rowStart = row * bytesPerRow;
            for (int col = 0; col < width; col++)
            {
                int r, g, b;
                int alpha = 0xff;
                if (colorMap is not null)
                {
                    // ピクセルのパレットインデックスを取り出す
                    int sampleIndex = col * bitsPerSample;
                    // Indices are packed most-significant bits first. For example, at 4 bits,
                    // column 3 starts at bit 12, so it is the low nibble of byte 1 (shift 8−4−4 =
                    // 0).
                    int index = (raw[rowStart + sampleIndex / 8] >> (8 - bitsPerSample - sampleIndex % 8))
                                & ((1 << bitsPerSample) - 1);
                    // An index beyond the colormap length reads as entry 0.
                    if (index >= colorMap[0].Length)
                    {
                        // 範囲外のインデックスは 0 として扱う
                        index = 0;
                    }

                    r = colorMap[0][index];
                    g = colorMap[1][index];
                    b = colorMap[2][index];
                }
                else if (bitsPerSample == 1)
                {
                    // MINISWHITE ではビットを反転して白黒を決める
                    int bit = (raw[rowStart + col / 8] >> (7 - col % 8)) & 1;
                    if ((bit != 0) ^ (photometric == Photometric.MINISWHITE))
                    {
                        r = 0xff;
                        g = 0xff;
                        b = 0xff;
                    }
                    else
                    {
                        r = 0;
                        g = 0;
                        b = 0;
                    }
                }
                else if (samplesPerPixel <= 2)
                {
                    // グレースケール (+ アルファ)
                    int v = raw[rowStart + (col * samplesPerPixel)];
                    byte gray = (byte)(photometric == Photometric.MINISWHITE ? 255 - v : v);
                    r = g = b = gray;
                    if (samplesPerPixel == 2)
                    {
                        // An alpha sample read here only reaches the bitmap when hasAlpha is set;
                        // otherwise 0xff is written.
                        alpha = raw[rowStart + (col * 2) + 1];
                    }
                }
                else
                {
                    // RGB (+ アルファ)
                    int p = rowStart + (col * samplesPerPixel);
                    r = unchecked((byte)raw[p]);
                    g = unchecked((byte)raw[p + 1]);
                    b = unchecked((byte)raw[p + 2]);
                    if (samplesPerPixel == 4)
                    {
                        alpha = raw[p + 3];
                    }
                }

                // Associated alpha is un-premultiplied with rounding to match the Unpremul bitmap,
                // and the result is clamped to 255. Alpha values of 0 and 255 are skipped to avoid
                // dividing by zero and a no-op. For example, r=64 with a=128 gives (16320+64)/128
                // = 128.
                if (isAssociatedAlpha && 0 < alpha && alpha < 0xff)
                {
                    r = Math.Min(0xff, ((r * 0xff) + (alpha / 2)) / alpha);
                    g = Math.Min(0xff, ((g * 0xff) + (alpha / 2)) / alpha);
                    b = Math.Min(0xff, ((b * 0xff) + (alpha / 2)) / alpha);
                }

                // Bytes are written in B, G, R, A order to match Bgra8888.
                int index4 = ((row * width) + col) * 4;
                span[index4] = unchecked((byte)b);
                span[index4 + 1] = unchecked((byte)g);
                span[index4 + 2] = unchecked((byte)r);
                span[index4 + 3] = hasAlpha ? unchecked((byte)alpha) : unchecked((byte)0xff);
            }
        }

        return pixmap;
    }

    /// <summary>
    /// LibTiff の警告・エラーをすべて無視するハンドラ.
    /// </summary>
    private sealed class SilentErrorHandler : TiffErrorHandler
    {
        public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
        {
        }

        public override void WarningHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
        {
        }

        public override void ErrorHandler(Tiff tif, string method, string format, params object[] args)
        {
        }

        public override void ErrorHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
        {
        }
    }
}

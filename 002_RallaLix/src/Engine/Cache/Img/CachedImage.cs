/*
 * Holds one image, either bytes from a FileCache item or an already built Image, and reports its
 * format, size, orientation, colour space and alpha state. For cache items, ParseImageFormat reads
 * the leading bytes and picks a format parser, which fills imgWidth and imgHeight and may keep a
 * PNG or JPEG parser for later queries. GIF and plain PNG are decoded once so their alpha can be
 * scanned, then the pixels are dropped. Pixels are decoded on demand by GetAwtImage through
 * DecodeContent and released by Flush. The size getters swap axes when the JPEG orientation
 * implies a quarter turn.
 */
using System;
using System.IO;
using System.Threading;
using RallaLix.Awt;
using RallaLix.Engine.Css.Util;
using RallaLix.Engine.Plugins;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using IOException = System.IO.IOException;
using Exception = System.Exception;

namespace RallaLix.Engine.Cache.Img {
public sealed class CachedImage : Base {
    /// <summary>
    /// Builds from cache bytes: ParseImageFormat sets type, sizes and parsers, and the flags are
    /// derived from them afterwards. A TIFF, or a JPEG with one colour component, counts as
    /// grayscale. Grayscale forces deviceGray over any parser colourspace, and deviceRGB is the
    /// default when no parser gives a name. Example: a JPEG whose parser reports colorComponents 1
    /// ends with colorspace deviceGray and embeddable true.
    /// </summary>
    public CachedImage(FileCache cache, CachedItem item) : base(cache.GetLogLevel()) {
        // -1 means no preset size.
        presetWidth = -1;
        presetHeight = -1;
        this.cache = cache;
        // This assignment matters because the oversize check returns UNKNOWN while leaving the
        // field as GIF or PNG; this line overwrites it.
        type = ParseImageFormat(item);
        // Only JPEG, PNGE and TIFF are marked embeddable.
        embeddable = type.GetValueOrDefault() == ImageType.JPEG || type == ImageType.PNGE || type == ImageType.TIFF;
        this.item = item;
        grayscale = (type.GetValueOrDefault() == ImageType.TIFF) || (jpegParser != null && jpegParser.colorComponents == 1);
        invert = jpegParser != null && type == ImageType.JPEG ? jpegParser.IsInvert() : false;
        if (pngeParser != null && type == ImageType.PNGE)
            colorspace = pngeParser.GetColorspaceName();
        else if (jpegParser != null && type == ImageType.JPEG)
            colorspace = jpegParser.GetColorspaceName();
        if (grayscale)
            colorspace = deviceGray;
        else if (colorspace == null)
            colorspace = deviceRGB;
        // created marks an instance that can reparse its cache item; the lazy reparse in GetBytes
        // and in the PNG metadata getters checks it.
        created = true;
    }

    /// <summary>
    /// Wraps an existing Image with a preset size that the width and height getters report instead
    /// of the pixel size. Example: a 100x50 image preset to 200x100 reports 200 and 100.
    /// </summary>
    public CachedImage(Image img, string id, int width, int height) : this(img, id) {
        presetWidth = width;
        presetHeight = height;
    }

    /// <summary>
    /// Wraps an existing Image with no cache item. GetUri falls back to id, the byte getters return
    /// null, Flush keeps the pixels, and no reparse happens because created stays false.
    /// </summary>
    public CachedImage(Image img, string id) {
        presetWidth = -1;
        presetHeight = -1;
        this.img = img;
        MyID = id;
        imgWidth = img.GetWidth(null);
        imgHeight = img.GetHeight(null);
        embeddable = false;
        // Only a BufferedImage of one of the four alpha-carrying types listed is flagged
        // translucent; AnalyzeImage is not run on this path.
        if (img is BufferedImage) {
            type = CachedImage.ImageType.BUFFERED;
            BufferedImage b = (BufferedImage)this.img;
            if (b.GetType() == BufferedImage.TYPE_INT_ARGB || b.GetType() == BufferedImage.TYPE_4BYTE_ABGR
                || b.GetType() == BufferedImage.TYPE_INT_ARGB_PRE || b.GetType() == BufferedImage.TYPE_4BYTE_ABGR_PRE)
                translucent = true;
        }
        else
            type = CachedImage.ImageType.UNKNOWN;
        created = false;
    }

    /// <summary>
    /// Drops the pixels and both parsers. Afterwards the PNGE metadata getters rebuild the PNG
    /// parser from the item on demand when created is true.
    /// </summary>
    public void Clean() {
        if (this.img != null)
            this.img.Flush();
        this.img = null;
        this.pngeParser = null;
        this.jpegParser = null;
    }

    /// <summary>
    /// True whenever there is no cache item, so wrapped images always count as not found.
    /// </summary>
    public bool NotFound() {
        return item == null || !item.Exists(cache);
    }

    public CachedImage.ImageType? GetType() {
        return type;
    }

    /// <summary>
    /// imgWidth -1 means the size is unknown. A decode through GetAwtImage is tried, which stores
    /// the size for the BMP and NOTESBMP loaders, and Flush frees the pixels at once. A forced
    /// termination is swallowed. Example: a 640x480 JPEG whose orientation maps to ROT_90CW returns
    /// 480.
    /// </summary>
    public int GetWidth() {
        if (imgWidth == -1) {
            try {
                GetAwtImage(false);
                Flush();
            }
            catch (ForcedTerminationException) {
            }
        }
        if (presetWidth > 0)
            return !IsRotated() ? presetWidth : presetHeight;
        else
            return !IsRotated() ? imgWidth : imgHeight;
    }

    /// <summary>
    /// Height counterpart of GetWidth, swapped with width when IsRotated is true. The unknown-size
    /// test also looks at imgWidth.
    /// </summary>
    public int GetHeight() {
        if (imgWidth == -1) {
            try {
                GetAwtImage(false);
                Flush();
            }
            catch (ForcedTerminationException) {
            }
        }
        if (presetWidth > 0)
            return !IsRotated() ? presetHeight : presetWidth;
        else
            return !IsRotated() ? imgHeight : imgWidth;
    }

    /// <summary>to retrieve original image width with no scaling and/or no rotation based on the meta-data from the image format parser</summary>
    /// <returns>width</returns>
    public int GetOrigWidth() {
        // Same lazy decode-and-flush as GetWidth, but presets and orientation are ignored.
        if (imgWidth == -1) {
            try {
                GetAwtImage(false);
                Flush();
            }
            catch (ForcedTerminationException) {
            }
        }
        return imgWidth;
    }

    /// <summary>to retrieve original image height no scaling and/or no rotation based on the meta-data from the image format parser</summary>
    /// <returns>height</returns>
    public int GetOrigHeight() {
        if (imgWidth == -1) {
            try {
                GetAwtImage(false);
                Flush();
            }
            catch (ForcedTerminationException) {
            }
        }
        return imgHeight;
    }

    /// <returns>image file name or uri</returns>
    public string GetUri() {
        // Wrapped images have no item, so the id given at construction is reported.
        return item == null ? MyID : item.uri;
    }

    /// <summary>
    /// Decodes from the cache item's bytes only when no pixels are held. Callers such as the size
    /// getters call Flush afterwards to release them.
    /// </summary>
    public Image GetAwtImage(bool suppressTransparency) {
        if (img == null)
            DecodeContent(item, item.GetBytes(cache), suppressTransparency);
        return img;
    }

    public CachedItem GetCachedItem() {
        return item;
    }

    public bool IsEmbeddable() {
        return embeddable;
    }

    public bool IsGrayscale() {
        return grayscale;
    }

    /// <summary>to retrieve original image bytes - image is in its original (parsed from) format</summary>
    public sbyte[] GetBytesRaw() {
        if (item == null)
            return null;
        return item.GetBytes(cache);
    }

    /// <summary>
    /// For PNGE, returns the parser's image body instead of the file bytes, then drops the parser
    /// so a later call reparses the item when created is true. A failed reparse is logged and
    /// returns null. Other types, or a PNGE still without a parser, return the raw cached bytes.
    /// </summary>
    public sbyte[] GetBytes() {
        if (item == null)
            return null;
        if (type.GetValueOrDefault() == ImageType.PNGE && pngeParser == null && created)
            try {
                ParseImageFormat(item);
            }
            catch (IOException) {
                Log(16, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, PD4Constants.MSG_IMAGE_PARSING_FAIL + item.uri);
                return null;
            }
        if (type.GetValueOrDefault() == ImageType.PNGE && pngeParser != null) {
            sbyte[] bytes = pngeParser.GetImageBody();
            pngeParser = null;
            return bytes;
        }
        return item.GetBytes(cache);
    }

    /// <summary>
    /// Reads the first two bytes to pick a format parser, which sets imgWidth and imgHeight and may
    /// store a parser. Sizes start at -1 so they stay unknown when no parser fills them. The type
    /// field is set as well as returned. IO errors while reading are ignored and keep whatever type
    /// had been reached.
    /// </summary>
    private CachedImage.ImageType? ParseImageFormat(CachedItem item) {
        imgWidth = -1;
        imgHeight = -1;
        sbyte[] img_bytes = item.GetBytes(cache);
        if (img_bytes == null)
            return CachedImage.ImageType.UNKNOWN;
        BytesReader reader = new BytesReader(img_bytes);
        // identify the file type and parse properties
        Log(128, cache.errorPolicy, null, "parseImageFormat: " + img_bytes.Length);
        type = CachedImage.ImageType.UNKNOWN;
        // Fewer than two bytes cannot hold a signature, so the type stays UNKNOWN.
        if (img_bytes.Length < 2)
            return type;
        try {
            int byte1 = reader.ReadUnsignedByte();
            int byte2 = reader.ReadUnsignedByte();
            // The first two bytes only select the GIF path; ParseGIF confirms the version
            // signature.
            if (byte1 == 'G' && byte2 == 'I') {
                if (ParseGIF(reader))
                    type = CachedImage.ImageType.GIF;
            }
            else if (byte1 == 137 && byte2 == 'P') {
                // ParsePNGE itself decides between PNGE, PNG and UNKNOWN.
                type = ParsePNGE(img_bytes, item.GetName());
            }
            else if ((byte1 == 'I' && byte2 == 'I') || (byte1 == 'M' && byte2 == 'M')) {
                if (ParseTIFF(img_bytes))
                    type = CachedImage.ImageType.TIFF;
            }
            else if (byte1 == 'B' && byte2 == 'M') {
                if (BmpParser.CheckBMP(img_bytes, this))
                    type = CachedImage.ImageType.BMP;
            }
            else if (byte1 == 149 && byte2 == 0) // Notes improvised format
             {
                if (NotesBmpParser.CheckBMP(img_bytes, this))
                    type = CachedImage.ImageType.NOTESBMP;
            }
            else if (byte1 == 255 && byte2 == 216) // jpeg? JFIF?
             {
                // Starts with the JPEG start-of-image marker; the type is set only if the parser
                // did not fail.
                if (ParseJPEG(img_bytes))
                    type = CachedImage.ImageType.JPEG;
            }
            else if (JCharacter.IsWhitespace((char)byte1) || byte1 == '<' || byte1 == 239) {
                // SVG magic number - UTF-8 - no BOM, with BOM and Latin-1
                int start = 0;
                if ((255 & img_bytes[0]) == 239 && (255 & img_bytes[1]) == 187 && (255 & img_bytes[2]) == 191)
                    // skip UTF-8 BOM if present
                    start = 3;
                // Scans to the first non-whitespace byte. Only a '<' there leads to an SVG
                // preparse; anything else leaves UNKNOWN, and the loop stops either way.
                for (int i = start; i < img_bytes.Length; i++) {
                    if (!JCharacter.IsWhitespace((char)img_bytes[i])) {
                        // skip initial whitespace
                        if (img_bytes[i] == '<') // an essential < start tag character
                         {
                            // discover SVG file
                            SVGParser svgParser = PD4MLSvgCustomTag.CreateSvgParser();
                            try {
                                // Preparses the bytes after any BOM with a 400 by 400 size passed
                                // in. A parse failure returns UNKNOWN at once.
                                svgParser.Preparse(new ByteArrayInputStream(img_bytes, start, (img_bytes.Length - start)), 400, 400);
                                type = CachedImage.ImageType.SVG;
                            }
                            catch (SVGParseException) {
                                return CachedImage.ImageType.UNKNOWN;
                            }
                        }
                        break;
                    }
                }
            }
        }
        catch (IOException) {
            // do not complain for that
             }
        if ((type == CachedImage.ImageType.GIF || type == CachedImage.ImageType.PNG)) {
            // Rejects images above 100,000,000 pixels before decoding, and the long product avoids
            // int overflow. Example: 12000x9000 gives 108,000,000 and returns UNKNOWN, while
            // 10000x10000 sits exactly at the limit and passes.
            if (imgWidth > 0 && imgHeight > 0 && (long)imgWidth * imgHeight > 100000000L) {
                // 100
                // MPix
                // limit
                Log(16, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, "oversized image: " + imgWidth + "x" + imgHeight);
                return CachedImage.ImageType.UNKNOWN;
            }
        }
        // One decode sets the transparent and translucent flags, then the pixels are released so
        // nothing stays held.
        if ((type == CachedImage.ImageType.GIF || type == CachedImage.ImageType.PNG)) {
            // read properties only for GIFs and PNGs
            DecodeContent(item, img_bytes, false);
            if (img != null) {
                AnalyzeImage();
                img.Flush();
                img = null;
            }
        }
        return type;
    }

    /// <exception cref="System.IO.IOException"/>
    private void DecodeContent(CachedItem item, sbyte[] img_bytes, bool suppressTransparency) {
        // Picks a decoder by type. The two BMP loaders handle their own formats. The platform
        // ImageIcon handles every other type except UNKNOWN, TIFF and SVG, which are not decoded
        // here. A failed decode downgrades type to UNKNOWN, and only the BMP loaders store the
        // decoded size.
        if (type == CachedImage.ImageType.NOTESBMP) {
            ByteArrayInputStream stream = new ByteArrayInputStream(img_bytes);
            img = NotesBmpParser.Loadbitmap(stream, item.GetName(), this);
            if (img == null)
                type = CachedImage.ImageType.UNKNOWN;
            else {
                imgHeight = img.GetHeight(null);
                imgWidth = img.GetWidth(null);
            }
        }
        else if (type == CachedImage.ImageType.BMP) {
            ByteArrayInputStream stream = new ByteArrayInputStream(img_bytes);
            img = BmpParser.Loadbitmap(stream, item.GetName(), this);
            if (img == null)
                type = CachedImage.ImageType.UNKNOWN;
            else {
                imgHeight = img.GetHeight(null);
                imgWidth = img.GetWidth(null);
            }
        }
        else if (type.GetValueOrDefault() != CachedImage.ImageType.UNKNOWN && type != ImageType.TIFF
            && type != ImageType.SVG)
        {
            StderrRedirector SR = null;
            try {
                // Captures what the decoder writes to standard error on this thread, so it can be
                // logged against the image uri.
                SR = StderrRedirector.Redirect(JThread.CurrentThread());
                img = new ImageIcon(img_bytes).GetImage();
                // A negative width or height means the decoder could not load the bytes, so the
                // result is discarded.
                if (img == null || img.GetHeight(null) < 0 || img.GetWidth(null) < 0) {
                    type = CachedImage.ImageType.UNKNOWN;
                    img = null;
                }
                string output = StderrRedirector.Finish(SR);
                if (JString.Length(output) > 0)
                    Log(8, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, item.uri + ": " + output);
                // otherwise, consume any errors
                     }
            catch (IllegalArgumentException) {
                // Ends the redirection started above on the failure path too.
                if (SR != null)
                    StderrRedirector.Finish(SR);
                type = CachedImage.ImageType.UNKNOWN;
            }
        }
        // Flattening happens only when it is asked for and when AnalyzeImage or the BufferedImage
        // type flagged alpha. The image is drawn onto a white, opaque RGB canvas of the stored
        // size.
        if (img != null & suppressTransparency) {
            if (translucent || transparent) {
                // draw transparent parts on a white background
                BufferedImage bufimg = new BufferedImage(imgWidth, imgHeight, BufferedImage.TYPE_INT_RGB);
                Graphics g2 = ((Image)bufimg).GetGraphics();
                g2.SetColor(Color.WHITE);
                g2.FillRect(0, 0, imgWidth, imgHeight);
                g2.DrawImage(img, 0, 0, null);
                g2.Dispose();
                img = bufimg;
            }
        }
    }

    /// <summary>
    /// Releases decoded pixels. For wrapped images with no cache item the Image reference is kept,
    /// since there are no bytes to decode it from again.
    /// </summary>
    public void Flush() {
        if (img != null) {
            img.Flush();
            if (item != null)
                img = null;
        }
    }

    /// <summary>enums alpha states for all pixels</summary>
    private void AnalyzeImage() {
        // Grabs every pixel in default ARGB form; -1 for width and height takes the full image.
        PixelGrabber pixels = new PixelGrabber(img, 0, 0, -1, -1, true);
        try {
            pixels.GrabPixels();
        }
        catch (ThreadInterruptedException) {
            // An interruption is turned into an IOException.
            throw new IOException("Interrupted waiting for pixels!");
        }
        int size = pixels.GetHeight() * pixels.GetWidth();
        int[] arrPixels = (int[])pixels.GetPixels();
        if (arrPixels == null)
            return;
        // analyze all pixels alpha state
        int transpPixels = 0;
        int translucentPixels = 0;
        for (int i = 0; i < size; i++) {
            // Alpha is the top byte of each ARGB int. A value of 0 counts as transparent, 255 as
            // opaque, and anything between as translucent. Example: 0x80FFFFFF gives 128, which is
            // a translucent pixel.
            int alpha = 255 & (arrPixels[i] >> 24);
            if (alpha == 0)
                transpPixels++;
            else if (alpha != 255)
                translucentPixels++;
        }
        // engage the flags
        if (translucentPixels > 0) {
            // Translucency wins: transparent is set only when no pixel is partly transparent, and
            // neither flag is cleared here.
            translucent = true;
        }
        else if (transpPixels > 0) {
            transparent = true;
        }
    }

    /// <exception cref="IOException"/>
    private bool ParseGIF(BytesReader reader) {
        // The two signature arrays are compared at offset 2, after the two bytes already consumed
        // by ParseImageFormat.
        sbyte[] _GIF89 = {(sbyte)0x46, (sbyte)0x38, (sbyte)0x39, (sbyte)0x61};
        sbyte[] _GIF87 = {(sbyte)0x46, (sbyte)0x38, (sbyte)0x37, (sbyte)0x61};
        if (!(reader.Equals(2, _GIF89, 0, 4) || (reader.Equals(2, _GIF87, 0, 4))))
            return (false);
        // Width and height are read little-endian at offsets 6 and 8.
        imgWidth = reader.GetShortLittleEndian(6);
        imgHeight = reader.GetShortLittleEndian(8);
        return true;
    }

    /// <summary>
    /// Accepts only single-strip TIFFs with compression 3 or 4 and without the tile tag. Every
    /// rejection returns false, and thrown errors are logged first.
    /// </summary>
    private bool ParseTIFF(sbyte[] img_bytes) {
        try {
            TiffParser tp;
            RandomAccessArray stream = new RandomAccessArray(img_bytes);
            tp = new TiffParser(stream, 0);
            if (tp.IsTagPresent(322))
                throw new IllegalArgumentException("Tile-encoded TIFFs are not supported");
            int compression = (int)tp.GetFieldAsLong(259);
            if (compression != 3 && compression != 4)
                return false;
            imgHeight = (int)tp.GetFieldAsLong(257);
            imgWidth = (int)tp.GetFieldAsLong(256);
            // Rows per strip default to the full height, and values outside 1 to height are
            // clamped to it, so only a single-strip image can continue.
            int rows = imgHeight;
            if (tp.IsTagPresent(278))
                rows = (int)tp.GetFieldAsLong(278);
            if (rows <= 0 || rows > imgHeight)
                rows = imgHeight;
            long[] offs = TiffParser.GetArrayLongShort(tp, 273);
            long[] size = TiffParser.GetArrayLongShort(tp, 279);
            // A missing byte count, or a single one that is zero or runs past the end, is replaced
            // by everything from the first offset to the end, but only for single-strip images.
            // Example: offset 200 in a 5000-byte file gives a size of 4800.
            if (size == null || (size.Length == 1 && (size[0] == 0 || size[0] + offs[0] > stream.Length()))) {
                if (imgHeight == rows)
                    size = new long[] {(stream.Length() - (int)offs[0])};
            }
            // The strip is read fully, so an offset or size that does not fit throws, is logged,
            // and rejects the image.
            if (size != null && rows == imgHeight) {
                sbyte[] imgp = new sbyte[(int)size[0]];
                stream.Seek(offs[0]);
                stream.ReadFully(imgp);
            }
            else
                return false;
        }
        catch (Exception e) {
            Log(16, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, JThrowable.GetMessage(e));
            return false;
        }
        return true;
    }

    /// <exception cref="IOException"/>
    private bool ParseJPEG(sbyte[] img_bytes) {
        // use a custom, lightweight JPEG parser
        jpegParser = new JpegParser(img_bytes, this);
        // The parser's scaled dimensions become the stored size. The parser is kept for the
        // orientation, colour and inversion queries.
        imgWidth = jpegParser.scaledWidth;
        imgHeight = jpegParser.scaledHeight;
        return !jpegParser.failed;
    }

    private CachedImage.ImageType? ParsePNGE(sbyte[] img_bytes, string name) {
        try {
            // Any parser failure gives UNKNOWN. A PNG the parser marks unsupported becomes PNG,
            // which DecodeContent decodes and AnalyzeImage scans. Supported ones stay PNGE and are
            // read through the parser.
            pngeParser = new PngParser(img_bytes, name, debugLevel, this);
            imgHeight = pngeParser.GetHeight();
            imgWidth = pngeParser.GetWidth();
            return ((!pngeParser.unsupportedType) ? CachedImage.ImageType.PNGE : CachedImage.ImageType.PNG);
        }
        catch (Exception) {
            pngeParser = null;
            return CachedImage.ImageType.UNKNOWN;
        }
    }

    /// <summary>
    /// For PNGE only, a parser dropped by GetBytes or Clean is rebuilt from the cache item when
    /// created is true. Other types and failed reparses give null.
    /// </summary>
    public ICC_Profile GetICCprofile() {
        if (type == CachedImage.ImageType.PNGE) {
            if (pngeParser == null && created)
                try {
                    ParseImageFormat(item);
                }
                catch (IOException) {
                    Log(16, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, PD4Constants.MSG_IMAGE_PARSING_FAIL + item.uri);
                    return null;
                }
            return pngeParser != null ? pngeParser.icc_profile : null;
        }
        else
            return null;
    }

    /// <summary>
    /// Uses the same lazy reparse as GetICCprofile. It returns 8 for non-PNGE types, for failed
    /// reparses and when the parser is missing.
    /// </summary>
    public int GetBitDepth() {
        if (type == CachedImage.ImageType.PNGE) {
            if (pngeParser == null && created)
                try {
                    ParseImageFormat(item);
                }
                catch (IOException) {
                    Log(16, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, PD4Constants.MSG_IMAGE_PARSING_FAIL + item.uri);
                    return 8;
                }
            return pngeParser != null ? pngeParser.bitDepth : 8;
        }
        else
            return 8;
    }

    /// <summary>
    /// Returns 0 in each fallback case.
    /// </summary>
    public int GetColors() {
        if (type == CachedImage.ImageType.PNGE) {
            if (pngeParser == null && created)
                try {
                    ParseImageFormat(item);
                }
                catch (IOException) {
                    Log(16, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, PD4Constants.MSG_IMAGE_PARSING_FAIL + item.uri);
                    return 0;
                }
            return pngeParser != null ? pngeParser.GetColors() : 0;
        }
        else
            return 0;
    }

    public bool IsInvert() {
        return invert;
    }

    public string GetColorspaceName() {
        return colorspace;
    }

    /// <summary>
    /// Returns raw colourspace bytes from the PNG parser, using the same lazy reparse; the result
    /// is null outside PNGE.
    /// </summary>
    public sbyte[] GetColorspaceBytes() {
        if (type == CachedImage.ImageType.PNGE) {
            if (pngeParser == null && created)
                try {
                    ParseImageFormat(item);
                }
                catch (IOException) {
                    Log(16, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, PD4Constants.MSG_IMAGE_PARSING_FAIL + item.uri);
                    return null;
                }
            return pngeParser != null ? pngeParser.colorspaceBytes : null;
        }
        else
            return null;
    }

    /// <summary>
    /// Maps the JPEG parser's orientation code 0 to 7 onto the enum in declaration order. Non-JPEG
    /// images, a missing parser and codes outside that range give ASIS. Example: code 5 gives
    /// ROT_90CCW.
    /// </summary>
    public CachedImage.ExifRotation? GetRotation() {
        if (type == CachedImage.ImageType.JPEG && jpegParser != null)
            switch (jpegParser.exifOrientation) {
                case 0: {
                        return CachedImage.ExifRotation.ASIS;
                    }

                case 1: {
                        return CachedImage.ExifRotation.FLIP_H;
                    }

                case 2: {
                        return CachedImage.ExifRotation.FLIP_HV;
                    }

                case 3: {
                        return CachedImage.ExifRotation.FLIP_V;
                    }

                case 4: {
                        return CachedImage.ExifRotation.FLIP_90CCW;
                    }

                case 5: {
                        return CachedImage.ExifRotation.ROT_90CCW;
                    }

                case 6: {
                        return CachedImage.ExifRotation.FLIP_90CW;
                    }

                case 7: {
                        return CachedImage.ExifRotation.ROT_90CW;
                    }
            }
        return CachedImage.ExifRotation.ASIS;
    }

    /// <summary>returns degrees rotation of this image</summary>
    public int Rotation() {
        // ROT_90CCW and FLIP_90CW give positive degrees, and the other two quarter turns give
        // negative ones. Example: code 7 maps to ROT_90CW and returns -90.
        CachedImage.ExifRotation? exifRot = GetRotation();
        if (exifRot.HasValue)
            switch (exifRot.GetValueOrDefault()) {
                case CachedImage.ExifRotation.ASIS:
                case CachedImage.ExifRotation.FLIP_H:
                        {
                            return 0;
                        }

                case CachedImage.ExifRotation.FLIP_HV:
                case CachedImage.ExifRotation.FLIP_V:
                        {
                            return 180;
                        }

                case CachedImage.ExifRotation.FLIP_90CCW:
                case CachedImage.ExifRotation.ROT_90CW:
                        {
                            return -90;
                        }

                case CachedImage.ExifRotation.ROT_90CCW:
                case CachedImage.ExifRotation.FLIP_90CW:
                        {
                            return 90;
                        }
            }
        return 0;
    }

    /// <returns>true if image dimensions are to be flipped</returns>
    public bool IsRotated() {
        // A quarter-turn orientation makes GetWidth and GetHeight swap axes. Example: code 4,
        // FLIP_90CCW, returns true.
        CachedImage.ExifRotation? exifRot = GetRotation();
        if (exifRot.HasValue)
            switch (exifRot.GetValueOrDefault()) {
                case CachedImage.ExifRotation.ASIS:
                case CachedImage.ExifRotation.FLIP_H:
                case CachedImage.ExifRotation.FLIP_HV:
                case CachedImage.ExifRotation.FLIP_V:
                        {
                            return false;
                        }

                case CachedImage.ExifRotation.FLIP_90CCW:
                case CachedImage.ExifRotation.ROT_90CCW:
                case CachedImage.ExifRotation.FLIP_90CW:
                case CachedImage.ExifRotation.ROT_90CW:
                        {
                            return true;
                        }
            }
        return false;
    }

    /// <returns>true if image needs flipping</returns>
    public bool IsMirrored() {
        // FLIP_HV is not counted as mirrored, matching its treatment as a plain 180 turn in
        // Rotation.
        CachedImage.ExifRotation? exifRot = GetRotation();
        if (exifRot.HasValue)
            switch (exifRot.GetValueOrDefault()) {
                case CachedImage.ExifRotation.ASIS:
                case CachedImage.ExifRotation.FLIP_HV:
                case CachedImage.ExifRotation.ROT_90CCW:
                case CachedImage.ExifRotation.ROT_90CW:
                        {
                            return false;
                        }

                case CachedImage.ExifRotation.FLIP_H:
                case CachedImage.ExifRotation.FLIP_V:
                case CachedImage.ExifRotation.FLIP_90CCW:
                case CachedImage.ExifRotation.FLIP_90CW:
                        {
                            return true;
                        }
            }
        return false;
    }

    /// <summary>
    /// Null for images wrapped from an Image; otherwise it is the source of bytes for decoding and
    /// reparsing.
    /// </summary>
    private CachedItem item;

    public FileCache cache;

    /// <summary>
    /// Holds decoded pixels for cached items only between a decode and the next Flush or Clean.
    /// </summary>
    private Image img;

    /// <summary>
    /// Kept after parsing for the PNGE metadata getters; GetBytes and Clean drop it.
    /// </summary>
    private PngParser pngeParser;

    /// <summary>
    /// Set only for JPEG input and kept until Clean; grayscale, inversion and orientation are read
    /// from it.
    /// </summary>
    public JpegParser jpegParser;

    /// <summary>
    /// Nullable, but every constructor assigns it; DecodeContent may downgrade it to UNKNOWN.
    /// </summary>
    public CachedImage.ImageType? type;

    public bool embeddable;

    /// <summary>some pixels are transparent</summary>
    public bool transparent;

    /// <summary>some pixels are semi-transparent</summary>
    public bool translucent;

    public bool invert;

    /// <summary>grayscale color space</summary>
    public bool grayscale;

    public string colorspace;

    private const string deviceGray = StringConstants.ColorSpace_DeviceGray;

    private const string deviceRGB = StringConstants.ColorSpace_DeviceRGB;

    /// <summary>
    /// PNGE is a PNG the PNG parser supports, and PNG is one it marks unsupported, which is decoded
    /// through the platform instead. BUFFERED is a wrapped BufferedImage.
    /// </summary>
    public enum ImageType {
        PNGE,
        PNG,
        JPEG,
        GIF,
        BMP,
        NOTESBMP,
        SVG,
        TIFF,
        UNKNOWN,
        BUFFERED
    }

    /// <summary>
    /// Order matters: GetRotation maps orientation codes 0 to 7 onto these members by position.
    /// </summary>
    public enum ExifRotation {
        ASIS,
        FLIP_H,
        FLIP_HV,
        FLIP_V,
        FLIP_90CCW,
        ROT_90CCW,
        FLIP_90CW,
        ROT_90CW
    }

    /// <summary>
    /// Stays -1 until a parser or a BMP loader sets it; ParseImageFormat resets both sizes.
    /// </summary>
    private int imgWidth;

    private int imgHeight;

    private string MyID;

    /// <summary>
    /// True only for the cache-item constructor; it gates lazy reparsing.
    /// </summary>
    private bool created;

    /// <summary>
    /// -1 when unset; presetHeight is read only when presetWidth is above zero.
    /// </summary>
    private int presetWidth;

    private int presetHeight;
}
}

/*
 * Caches decoded images by URI for painting. Get looks first in a bounded access-order map, then
 * in soft references kept for every stored image, then in a per-URI failure flag; only after all
 * three does it read the bytes through the resource loader. It decodes them natively, turning
 * JPEGs upright from their Exif orientation, or else rasterizes them as SVG. Every success passes
 * through Store, which keeps an approximate byte total and evicts the least recently used entries,
 * while a failure is flagged so later calls skip it. Dimensions measures images from their header
 * alone and keeps its own per-URI cache.
 */
using RallaLix.Awt;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Ref;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;
using IOException = System.IO.IOException;
using InputStream = RallaLix.Java.Io.InputStream;

namespace RallaLix.Engine.Html.Engine.Paint
{
    /// <summary>An in-memory LRU image cache backed by a ResourceLoader.</summary>
    public class ImageStore
    {
        private readonly ResourceLoader resourceLoader;

        /// <summary>access-order LRU: key -> decoded image</summary>
        private readonly LinkedHashMap<string, BufferedImage> lru;

        /// <summary>Soft references to every decoded image, surviving eviction from the LRU.</summary>
        private readonly Map<string, SoftReference<BufferedImage>> evictedSoft;
        /// <summary>
        /// Running sum of ApproxBytes over the images now in lru, kept in step by Store and reset
        /// by Clear.
        /// </summary>
        private long currentBytes;
        /// <summary>
        /// Budget in ApproxBytes units (width times height), so the 32,000,000 default fits about
        /// 32 images of 1000x1000.
        /// </summary>
        private long maxBytes;

        /// <summary>decode status per URI: TRUE = known bad/unreadable</summary>
        private readonly Map<string, bool?> status;

        /// <summary>URI -> raw SVG markup</summary>
        private readonly Map<string, string> svgText;
        /// <summary>
        /// Entry-count limit enforced by Store alongside maxBytes; whichever limit is exceeded
        /// triggers eviction.
        /// </summary>
        private int maxEntries;
        /// <summary>
        /// First IOException raised while writing a load warning to the file cache, held until
        /// TakePendingError hands it out once.
        /// </summary>
        private IOException pendingIOError;

        /// <summary>the SVG font factory used when rasterizing SVG images</summary>
        private RallaLix.Engine.Svg.Parser.SVGParser.FontFactory svgFonts;

        /// <summary>
        /// Source info of natively decoded images: image -> [sourceUri, orientation].
        /// Weak keys avoid holding images past their lifetime.
        /// </summary>
        private readonly Map<BufferedImage, object[]> source;
        /// <summary>
        /// URI -&gt; {width, height, orientation} as measured by Dimensions, with width and height
        /// already swapped for orientations 5 to 8.
        /// </summary>
        private readonly Map<string, int[]> dimensions;

        public ImageStore(ResourceLoader loader)
        {
            this.resourceLoader = loader;
            // The third argument true selects access order, so every Get or Put moves a key to the
            // end and iteration starts at the least recently used entry, which Store's eviction
            // loop relies on.
            this.lru = new LinkedHashMap<string, BufferedImage>(16, 0.75f, true);
            this.evictedSoft = new HashMap<string, SoftReference<BufferedImage>>(16);
            this.maxBytes = 32L * 1000 * 1000; // 32 MB default
            this.status = new HashMap<string, bool?>(4);
            this.svgText = new HashMap<string, string>(4);
            this.maxEntries = 256;
            this.source = new WeakHashMap<BufferedImage, object[]>(16);
            this.dimensions = new HashMap<string, int[]>(16);
        }

        public virtual void SetSvgFonts(SVGParser.FontFactory fonts)
        {
            this.svgFonts = fonts;
        }

        public virtual void SetMaxEntries(int n)
        {
            this.maxEntries = n;
        }

        /// <summary>
        /// Resets the LRU, its byte total, the soft references, failure flags and source info, so
        /// previously bad URIs are tried again; cached SVG markup and measured dimensions are kept.
        /// </summary>
        public virtual void Clear()
        {
            lru.Clear();
            evictedSoft.Clear();
            currentBytes = 0;
            status.Clear();
            source.Clear();
        }

        public virtual string SourceUri(BufferedImage img)
        {
            object[] b = source.Get(img);
            return b == null ? null : (string)b[0];
        }

        /// <summary>
        /// Returns the Exif orientation (1 to 8) recorded when the image was natively decoded, or 1
        /// when nothing is recorded, for example for SVG rasters or images added through Put.
        /// </summary>
        public virtual int SourceOrientation(BufferedImage img)
        {
            object[] b = source.Get(img);
            return b == null ? 1 : JNumber.IntValue((int?)b[1]);
        }

        public virtual int[] Dimensions(string uri)
        {
            // A URI already flagged as undecodable by Get is not measured again; this method
            // itself never sets that flag, so its own failures are retried on every call.
            if (uri == null || JString.Length(uri) == 0 || JNumber.Equals(JBoolean.TRUE, status.Get(uri)))
            {
                return null;
            }
            int[] b = dimensions.Get(uri);
            if (b != null)
            {
                return b;
            }
            sbyte[] data;
            try
            {
                InputStream input = resourceLoader.Open(uri);
                try
                {
                    // The whole resource is read into memory, since both the image reader and the
                    // Exif scan need the raw bytes.
                    data = ReadStream(input);
                }
                catch (System.Exception t)
                {
                    data = null;
                }
                finally
                {
                    if (input != null)
                    {
                        try
                        {
                            input.Close();
                        }
                        catch (System.Exception ignored)
                        {
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                return null;
            }
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                RallaLix.Awt.ImageInputStream stream = ImageIO.CreateImageInputStream(new ByteArrayInputStream(data));
                try
                {
                    // Only the first reader offered for the format is tried.
                    Iterator<ImageReader> readers = ImageIO.GetImageReaders(stream);
                    if (!readers.HasNext())
                    {
                        return null;
                    }
                    ImageReader reader = readers.Next();
                    try
                    {
                        reader.SetInput(stream, true, true);
                        // Sizes come from image index 0 via the reader, without decoding the
                        // pixels.
                        int w = reader.GetWidth(0);
                        int h = reader.GetHeight(0);
                        if (w <= 0 || h <= 0)
                        {
                            return null;
                        }
                        int orientation = 1;
                        try
                        {
                            orientation = ExifOrientation(data);
                        }
                        catch (System.Exception ignore)
                        {
                            orientation = 1;
                        }
                        // Any value outside the Exif range 1 to 8 is treated as "no transform".
                        if (orientation < 1 || orientation > 8)
                        {
                            orientation = 1;
                        }
                        // Orientations 5 to 8 involve a quarter turn, so the displayed size swaps
                        // axes: a 400x300 JPEG with orientation 6 yields {300, 400, 6}.
                        b = (orientation >= 5) ? new int[] { h, w, orientation } : new int[] { w, h, orientation };
                        dimensions.Put(uri, b);
                        return b;
                    }
                    finally
                    {
                        reader.Dispose();
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        try
                        {
                            stream.Close();
                        }
                        catch (System.Exception ignored)
                        {
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the decoded image for a URI, or null if it is empty, unreadable or undecodable;
        /// a null result for a fetched URI is remembered and not retried until Clear.
        /// </summary>
        public virtual BufferedImage Get(string uri)
        {
            if (uri == null || JString.Length(uri) == 0)
            {
                return null;
            }
            BufferedImage inLru = lru.Get(uri);
            if (inLru != null)
            {
                return inLru;
            }
            SoftReference<BufferedImage> sr = evictedSoft.Get(uri);
            BufferedImage cached = (sr != null) ? sr.Get() : null;
            if (cached != null)
            {
                // Re-storing an image recovered from its soft reference promotes it back into the
                // LRU and its byte total, which may in turn evict other entries.
                Store(uri, cached);
                return cached;
            }
            // Checked after both caches, so a known-bad URI costs one map lookup and never reaches
            // the resource loader.
            if (JNumber.Equals(JBoolean.TRUE, status.Get(uri)))
            {
                return null; // known bad / unreadable
            }
            sbyte[] data = null;
            try
            {
                InputStream input = resourceLoader.Open(uri);
                try
                {
                    data = ReadStream(input);
                }
                catch (System.Exception t)
                {
                    data = null;
                    // Read failures are logged and fall through to the null path below, where the
                    // URI is flagged bad.
                    LogWarning(uri, t);
                }
                finally
                {
                    if (input != null)
                    {
                        try
                        {
                            input.Close();
                        }
                        catch (System.Exception ignored)
                        {
                        }
                    }
                }
            }
            catch (System.Exception t)
            {
                data = null;
                LogWarning(uri, t);
            }
            BufferedImage img = null;
            // Stays 0 on the SVG path, which is how the source map below is limited to natively
            // decoded images.
            int orientation = 0; // > 0 once natively decoded
            if (data != null)
            {
                try
                {
                    img = ImageIO.Read(new ByteArrayInputStream(data));
                }
                catch (System.Exception e)
                {
                    img = null;
                }
                if (img != null)
                {
                    orientation = 1;
                    try
                    {
                        int o = ExifOrientation(data);
                        // Orientation 1 is already upright, so only values above 1 cost a
                        // transformed copy.
                        if (o > 1)
                        {
                            img = ApplyOrientation(img, o);
                            orientation = o;
                        }
                    }
                    catch (System.Exception ignore)
                    {
                        orientation = 1;
                    }
                }
                // Any bytes the native decoders reject, including non-SVG data, are tried as SVG.
                if (img == null)
                {
                    img = RasterizeSvg(data, svgFonts);
                    if (img != null)
                    {
                        try
                        {
                            // Markup is kept only when rasterization produced an image, including
                            // the transparent fallback, so SvgText returns null for native images.
                            svgText.Put(uri, SvgSource.Normalize(JString.NewString(data, "UTF-8")));
                        }
                        catch (System.Exception ignore)
                        {
                        }
                    }
                }
            }
            if (img == null)
            {
                status.Put(uri, JBoolean.TRUE); // do not retry
                return null;
            }
            Store(uri, img);
            if (orientation > 0)
            {
                source.Put(img, new object[] { uri, JInteger.ValueOf(orientation) });
            }
            return img;
        }

        public virtual string SvgText(string uri)
        {
            return (uri == null) ? null : svgText.Get(uri);
        }

        /// <summary>
        /// Inserts or replaces an image, updates the byte total and the soft reference, then evicts
        /// from the least recently used end until both limits hold.
        /// </summary>
        private void Store(string uri, BufferedImage img)
        {
            BufferedImage old = lru.Put(uri, img);
            if (old != null)
            {
                currentBytes -= ApproxBytes(old);
            }
            currentBytes += ApproxBytes(img);
            evictedSoft.Put(uri, new SoftReference<BufferedImage>(img));
            // evict LRU entries until within limits
            Iterator<Map.Entry<string, BufferedImage>> it = lru.EntrySet().Iterator();
            // lru.Size() > 1 keeps at least the new entry, so a single image larger than maxBytes
            // still stays cached; with maxEntries 256, storing a 257th key evicts exactly the
            // eldest one.
            while ((currentBytes > maxBytes || lru.Size() > maxEntries) && lru.Size() > 1 && it.HasNext())
            {
                Map.Entry<string, BufferedImage> eldest = it.Next();
                // The new entry sits last in access order, so it is reached only after every older
                // entry has been considered.
                if (eldest.GetValue() != img) // never evict the entry just added
                {
                    currentBytes -= ApproxBytes(eldest.GetValue());
                    it.Remove(); // still reachable through evictedSoft
                }
            }
        }

        private static long ApproxBytes(BufferedImage img)
        {
            // Ignores colour depth: a 200x100 image counts as 20,000.
            return (long)img.GetWidth() * img.GetHeight(); // 1 byte-ish per pixel, coarse
        }

        public virtual IOException TakePendingError()
        {
            IOException t = pendingIOError;
            pendingIOError = null;
            return t;
        }

        /// <summary>
        /// Warnings are written only when the loader is backed by a file cache; with any other
        /// loader failures stay silent.
        /// </summary>
        private void LogWarning(string uri, System.Exception cause)
        {
            if (!(resourceLoader is FileCacheResourceLoader))
            {
                return;
            }
            FileCache fileCache = ((FileCacheResourceLoader)resourceLoader).GetFileCache();
            try
            {
                fileCache.Log(Constants.FileCacheMessageType.RESOURCE_LOAD, Constants.ErrorPolicy.NORMAL, "Could not load image from " + uri + ", cause: " + JThrowable.GetMessage(cause) + ". Remote resources cannot be loaded automatically, consider changing the resource loading policy.");
            }
            catch (IOException ex)
            {
                // Only the first logging failure is kept; later ones are dropped until
                // TakePendingError clears the slot.
                if (pendingIOError == null)
                {
                    pendingIOError = ex;
                }
            }
        }

        private static sbyte[] ReadStream(InputStream input)
        {
            ByteArrayOutputStream output = new ByteArrayOutputStream(8192);
            sbyte[] buffer = new sbyte[8192];
            int count;
            // Reads in 8 KB chunks until Read reports end of stream with a negative count.
            while ((count = input.Read(buffer)) >= 0)
            {
                output.Write(buffer, 0, count);
            }
            return output.ToByteArray();
        }

        /// <summary>
        /// Walks JPEG marker segments from the start-of-image marker (0xFF 0xD8) to find an APP1
        /// Exif block, returning 1 for non-JPEG data or when no orientation is found.
        /// </summary>
        private static int ExifOrientation(sbyte[] data)
        {
            if (data.Length < 4 || (data[0] & 255) != 255 || (data[1] & 255) != 216)
            {
                return 1;
            }
            int i = 2;
            while (i + 4 <= data.Length)
            {
                if ((data[i] & 255) != 255)
                {
                    break;
                }
                int marker = data[i + 1] & 255;
                // A run of 0xFF fill bytes is skipped one byte at a time.
                if (marker == 255)
                {
                    i++;
                    continue;
                }
                // Markers without a length field (SOI, TEM and RST0 to RST7) are just two bytes
                // long.
                if (marker == 216 || marker == 1 || (marker >= 208 && marker <= 215))
                {
                    i += 2;
                    continue;
                }
                // Start-of-scan or end-of-image ends the header area, so the scan stops there.
                if (marker == 218 || marker == 217 || i + 4 > data.Length)
                {
                    break;
                }
                // The big-endian segment length counts its own two bytes but not the marker, so
                // the next marker is at i + 2 + length: a segment at 2 with length 16 leads to 20.
                int length = ((data[i + 2] & 255) << 8) | (data[i + 3] & 255);
                if (marker == 225 && length >= 8)
                {
                    int p = i + 4;
                    // APP1 (marker 225) must start with the six-byte Exif identifier, after which
                    // the TIFF header begins.
                    if (p + 6 <= data.Length && data[p] == 69 && data[p + 1] == 120 && data[p + 2] == 105 && data[p + 3] == 102 && data[p + 4] == 0 && data[p + 5] == 0)
                    {
                        int? o = TiffOrientation(data, p + 6);
                        if (o.HasValue)
                        {
                            return o.Value;
                        }
                    }
                }
                // A length below 2 cannot be valid and would stall or reverse the walk.
                if (length < 2)
                {
                    break;
                }
                i += 2 + length;
            }
            return 1;
        }

        /// <summary>
        /// Reads the TIFF header at offset tiff and searches the first IFD for tag 274
        /// (Orientation), returning its value or null when absent or out of range.
        /// </summary>
        private static int? TiffOrientation(sbyte[] data, int tiff)
        {
            if (tiff + 8 > data.Length)
            {
                return null;
            }
            bool le;
            // Byte-order mark "II" means little-endian and "MM" big-endian; the same flag drives
            // every later U16 and I32 read.
            if (data[tiff] == 73 && data[tiff + 1] == 73)
            {
                le = true;
            }
            else if (data[tiff] == 77 && data[tiff + 1] == 77)
            {
                le = false;
            }
            else
            {
                return null;
            }
            int ifd = I32(data, tiff + 4, le);
            // The IFD offset is relative to the TIFF header start, not to the file.
            int at = tiff + ifd;
            if (at < 0 || at + 2 > data.Length)
            {
                return null;
            }
            int entries = U16(data, at, le);
            for (int k = 0; k < entries; k++)
            {
                // Each IFD entry is 12 bytes: tag, type, count, then the value field at +8, where
                // a short Orientation value sits in the first two bytes.
                int e = at + 2 + k * 12;
                if (e + 12 > data.Length)
                {
                    break;
                }
                if (U16(data, e, le) == 274)
                {
                    int value = U16(data, e + 8, le);
                    if (value < 1 || value > 8)
                    {
                        return null;
                    }
                    return JInteger.ValueOf(value);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads an unsigned 16-bit value: bytes 0x01 0x02 give 513 little-endian and 258
        /// big-endian.
        /// </summary>
        private static int U16(sbyte[] data, int p, bool le)
        {
            int b0 = data[p] & 255, b1 = data[p + 1] & 255;
            return le ? (b1 << 8 | b0) : (b0 << 8 | b1);
        }

        /// <summary>
        /// Reads a 32-bit value whose top byte can make the result negative, which
        /// TiffOrientation's at &lt; 0 check catches.
        /// </summary>
        private static int I32(sbyte[] data, int p, bool le)
        {
            int b0 = data[p] & 255, b1 = data[p + 1] & 255, b2 = data[p + 2] & 255, b3 = data[p + 3] & 255;
            return le ? (b0 | (b1 << 8) | (b2 << 16) | (b3 << 24)) : (b3 | (b2 << 8) | (b1 << 16) | (b0 << 24));
        }

        /// <summary>
        /// Returns a transformed copy matching Exif orientation 2 to 8; 1 and unknown values return
        /// the input unchanged.
        /// </summary>
        private static BufferedImage ApplyOrientation(BufferedImage img, int orientation)
        {
            switch (orientation)
            {
                case 2: return FlipH(img);
                case 3: return FlipV(FlipH(img));
                case 4: return FlipV(img);
                case 5: return FlipH(Rotate(img, true));
                case 6: return Rotate(img, true);
                case 7: return FlipH(Rotate(img, false));
                case 8: return Rotate(img, false);
                default: return img;
            }
        }

        /// <summary>
        /// Drawing at x = w with width -w mirrors left to right; output is always TYPE_INT_ARGB,
        /// whatever the source type.
        /// </summary>
        private static BufferedImage FlipH(BufferedImage img)
        {
            int w = img.GetWidth();
            int h = img.GetHeight();
            BufferedImage dst = new BufferedImage(w, h, BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D g = dst.CreateGraphics();
            g.DrawImage(img, w, 0, -w, h, null);
            g.Dispose();
            return dst;
        }

        private static BufferedImage FlipV(BufferedImage img)
        {
            int w = img.GetWidth();
            int h = img.GetHeight();
            BufferedImage dst = new BufferedImage(w, h, BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D g = dst.CreateGraphics();
            g.DrawImage(img, 0, h, w, -h, null);
            g.Dispose();
            return dst;
        }

        private static BufferedImage Rotate(BufferedImage img, bool cw)
        {
            int w = img.GetWidth();
            int h = img.GetHeight();
            // The destination is h wide and w high, so a 4x2 image becomes 2x4.
            BufferedImage dst = new BufferedImage(h, w, BufferedImage.TYPE_INT_ARGB);
            RallaLix.Awt.Graphics2D g = dst.CreateGraphics();
            if (cw) {
                // Translating by h then turning +90 degrees maps source (x, y) to (h - y, x), so
                // the source's top-left corner lands at the top-right.
                g.Translate(h, 0);
                g.Rotate(System.Math.PI / 2.0);
            } else {
                // Translating by w then turning -90 degrees maps source (x, y) to (y, w - x), so
                // the source's top-left corner lands at the bottom-left.
                g.Translate(0, w);
                g.Rotate(-System.Math.PI / 2.0);
            }
            g.DrawImage(img, 0, 0, null);
            g.Dispose();
            return dst;
        }

        /// <summary>
        /// Rasterizes data that could not be decoded natively as an SVG document, using the
        /// document's own size, else a default raster size.
        /// </summary>
        private static BufferedImage RasterizeSvg(sbyte[] data, SVGParser.FontFactory fonts)
        {
            try
            {
                string svg = SvgSource.Normalize(JString.NewString(data, "UTF-8"));
                SVGParser pre = new SVGParser();
                int defW = 300, defH = 300;
                try
                {
                    // A preparse pass only reads the intrinsic size; any failure here leaves the
                    // 300x300 default in place.
                    pre.Preparse(new ByteArrayInputStream(JString.GetBytes(svg, "UTF-8")), 300, 300);
                    if (pre.width >= 2f)
                    {
                        defW = JMath.Round(pre.width);
                    }
                    if (pre.height >= 2f)
                    {
                        defH = JMath.Round(pre.height);
                    }
                    else
                    {
                        // Without a usable height the raster is square: width 120 and no height
                        // give 120x120.
                        defH = defW;
                    }
                } 
                catch (System.Exception ignore)
                {
                }
                // Rendered at scale 1 into the size found above; a null picture or any exception
                // falls back to a transparent image of the declared size.
                BufferedImage img = RallaLix.Engine.Svg.Parser.SVGParser.Parse(svg, defW, defH, 1f, fonts).GetPicture();
                return (img != null) ? img : BlankSvgIntrinsic(data);
            }
            catch (System.Exception e)
            {
                return BlankSvgIntrinsic(data);
            }
        }

        /// <summary>
        /// Fallback for a natively unrenderable SVG (for example a backdrop-filter SVG tile):
        /// a fully transparent image of the document's intrinsic size, never an opaque placeholder.
        /// </summary>
        private static BufferedImage BlankSvgIntrinsic(sbyte[] data)
        {
            string head;
            try
            {
                // Only the first 4096 bytes are examined, enough to reach the root start tag in
                // typical documents.
                head = JString.NewString(data, 0, JMath.Min(data.Length, 4096), "UTF-8");
            } catch (System.Exception e)
            {
                return null;
            }
            Matcher m = SVG_ROOT.Matcher(head);
            if (!m.Find())
            {
                return null;
            }
            Matcher attr = SVG_DIM_ATTR.Matcher(m.Group());
            float? w = null, h = null, vw = null, vh = null;
            while (attr.Find())
            {
                string name = JString.ToLowerCase(attr.Group(1), RallaLix.Java.Util.Locale.ENGLISH);
                float? value = ParseSvgLength(attr.Group(2));
                if (JString.Equals(name, "width"))
                {
                    w = value;
                }
                else if (JString.Equals(name, "height"))
                {
                    h = value;
                }
                else if (JString.Equals(name, "viewbox"))
                {
                    string[] p = JString.Split(JString.Trim(attr.Group(2)), "[\\s,]+");
                    if (p.Length == 4)
                    {
                        vw = ParseSvgLength(p[2]);
                        vh = ParseSvgLength(p[3]);
                    }
                }
            }
            // Explicit width and height win over the viewBox: viewBox="0 0 24 24" with no width or
            // height gives 24x24, while width="48" with that viewBox gives 48x24.
            if (w == null)
            {
                w = vw;
            }
            if (h == null)
            {
                h = vh;
            }
            // Null means no usable size was found, so Get flags the URI as bad.
            if (w == null || h == null || w.Value <= 0 || h.Value <= 0)
            {
                return null;
            }
            // Rounds each side and clamps it to at least 1 pixel, so a 0.3-wide document still
            // yields a 1-pixel image.
            return new BufferedImage(JMath.Max(1, JMath.Round(w.Value)), JMath.Max(1, JMath.Round(h.Value)), BufferedImage.TYPE_INT_ARGB);
        }


        /// <summary>
        /// Parses an SVG length into px, returning null for percentages or units unavailable
        /// in image context, so the caller falls back to the other dimension or the viewBox aspect.
        /// </summary>
        private static float? ParseSvgLength(string v)
        {
            if (v == null)
            {
                return null;
            }

            v = JString.Trim(v);
            if (JString.EndsWith(v, "%"))
            {
                // percentage: relative to a base dimension unknown here
                return null;
            }

            // Takes the leading number only: "12px" gives 12, "  .5" gives 0.5 and "auto" gives
            // null.
            Matcher m = SVG_NUMBER.Matcher(v);
            if (!m.Find())
            {
                return null;
            }

            try
            {
                return JFloat.ParseFloat(m.Group());
            } catch (NumberFormatException e)
            {
                return null;
            }
        }

        /// <summary>Whether a decoded image for a URI is currently held in the LRU.</summary>
        public virtual bool IsLoaded(string uri)
        {
            // Only the LRU is checked, so an image still reachable only through its soft reference
            // counts as not loaded.
            return lru.ContainsKey(uri);
        }

        /// <summary>Puts a decoded image directly into the cache.</summary>
        public virtual void Put(string uri, BufferedImage image)
        {
            // Goes through Store, so the byte budget and eviction apply, but no source or
            // orientation info is recorded.
            Store(uri, image);
        }

        public static int WidthOf(RallaLix.Awt.Image img)
        {
            // A null image measures 0; a null observer is passed to the size query.
            return img != null ? img.GetWidth(null) : 0;
        }

        public static int HeightOf(RallaLix.Awt.Image img)
        {
            return img != null ? img.GetHeight(null) : 0;
        }

        /// <summary>The &lt;svg&gt; root element start tag.</summary>
        private static readonly Pattern SVG_ROOT = Pattern.Compile("<svg\\b[^>]*", Pattern.CASE_INSENSITIVE);
        /// <summary>Top-level size attributes of the root element, ignoring attributes inside nested elements.</summary>
        private static readonly Pattern SVG_DIM_ATTR = Pattern.Compile("(width|height|viewBox)\\s*=\\s*['\"]([^'\"]+)['\"]", Pattern.CASE_INSENSITIVE);
        /// <summary>
        /// Matches an optionally signed decimal such as "-3", "4." or ".25", without exponents.
        /// </summary>
        private static readonly Pattern SVG_NUMBER = Pattern.Compile("[-+]?(\\d+(\\.\\d*)?|\\.\\d+)");
    }
}

/*
 * Turns a CachedImage into a PDF image stream object. The constructor fills the dictionary from
 * the image's size, bit depth, type-specific filter settings and colour data, and adds a linked
 * mask object when the image is translucent or transparent and pdfa is false. Write fills the
 * inherited bytes just before output: the image's own bytes when it is embeddable, otherwise RGB
 * triples grabbed from its AWT image. If grabbing fails, Fail rewrites the dictionary as a small
 * placeholder. After that the image is flushed and the base class writes the stream.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using RallaLix.Awt;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Util;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;
using Objects = RallaLix.Engine.Pdf.Parser.Objects;

namespace RallaLix.Engine.Pdf.Builder
{
    public class PdfImageObject : NewStreamObject, ImageObject
    {
        /// <summary>
        /// Identifier passed in as id; it is read and replaced only through GetAlias and SetAlias.
        /// </summary>
        protected internal string @alias;

        public CachedImage img;

        /// <summary>
        /// Stays null unless the constructor created a mask, which happens only for translucent or
        /// transparent images when pdfa is false.
        /// </summary>
        public PdfImageMaskObject maskObject;

        public PdfImageObject(Objects xref)
            : base(xref)
        {
        }

        public PdfImageObject(Objects xref, string id, CachedImage img, bool pdfa)
            : base(xref)
        {
            @alias = id;
            this.img = img;
            int height = img.GetOrigHeight();
            int width = img.GetOrigWidth();
            Set(baa.bgq.ST(), new Int(width));
            Set(baa.bgq.St(), new Int(height));
            Set(baa.bgq.pI(), new Name(baa.bgq.Ss()));
            Set(baa.bgq.Rl(), new Name(baa.bgq.Sf()));
            Set(baa.bgq.SV(), new Int(img.GetBitDepth()));
            if (img.type == CachedImage.ImageType.JPEG)
            {
                Set(baa.bgq.Sb(), new Name(baa.bgq.Sv()));
                // JPEG bytes get a filter name entry and the inherited compress flag is cleared
                // for them.
                compress = false;
            }
            if (img.type == CachedImage.ImageType.PNGE)
            {
                // Decode parameters for PNGE data: colour count, bit depth, the constant 15 and
                // the row width in pixels.
                DictObject decodeParms = new DictObject(xref);
                decodeParms.Set(baa.bgq.BKQ(), new Int(img.GetColors()));
                decodeParms.Set(baa.bgq.SV(), new Int(img.GetBitDepth()));
                decodeParms.Set(baa.bgq.BKP(), new Int(15));
                decodeParms.Set(baa.bgq.BKq(), new Int(width));
                Set(baa.bgq.tS(), decodeParms);
                Set(baa.bgq.Sb(), new Name(baa.bgq.tt()));
                compress = false;
            }
            ICC_Profile icc = img.GetICCprofile();
            // The ICC profile is used only when its component count equals the image's colour
            // components; otherwise the indexed or named colour space below is used.
            if (icc != null && icc.GetNumComponents() == img.GetColors())
            {
                var profile = new ColorProfile(xref, icc);
                xref.Add(profile);
                var array = new Array(xref);
                array.Add(new Name(baa.bgq.BuM()));
                array.Add(new Ref(profile.id, xref));
                Set(baa.bgq.SU(), array);
            }
            else
            {
                if (img.GetColorspaceBytes() != null)
                {
                    var array = new Array(xref);
                    array.Add(new Name(baa.bgq.Bum()));
                    array.Add(new Name(img.GetColorspaceName()));
                    // The palette holds three bytes per entry, so the highest index is length / 3
                    // - 1; 768 palette bytes give 255.
                    array.Add(new Int(img.GetColorspaceBytes().Length / 3 - 1));
                    array.Add(new Str(img.GetColorspaceBytes(), false));
                    Set(baa.bgq.SU(), array);
                    Set(baa.bgq.Sb(), new Name(baa.bgq.tt()));
                }
                else
                {
                    string colorSpace = img.GetColorspaceName();
                    // With no colour space name on the image, a fixed default name is used.
                    Set(baa.bgq.SU(), colorSpace == null ? new Name(baa.bgq.Su()) : new Name(colorSpace));
                    if (img.IsInvert())
                    {
                        // Inverted images get four reversed 1,0 pairs, one per component for up to
                        // four components.
                        var array = new Array(xref);
                        array.Add(new Int(1));
                        array.Add(new Int(0));
                        array.Add(new Int(1));
                        array.Add(new Int(0));
                        array.Add(new Int(1));
                        array.Add(new Int(0));
                        array.Add(new Int(1));
                        array.Add(new Int(0));
                        Set(baa.bgq.aAX(), array);
                    }
                }
            }
            if (!pdfa)
            {
                if (img.translucent || img.transparent)
                {
                    maskObject = new PdfImageMaskObject(xref, this, pdfa);
                    xref.Add(maskObject);
                    // Translucency wins: the mask reference goes under one key for translucent
                    // images and under a different key for images that are only transparent.
                    if (img.translucent)
                    {
                        Set(baa.bgq.BrF(), new Ref(maskObject.id, xref));
                    }
                    else
                    {
                        Set(baa.bgq.BrE(), new Ref(maskObject.id, xref));
                    }
                }
            }
        }

        /// <summary>
        /// The stream content is taken from the image only now, at write time. img.Flush runs once
        /// that is done, whether or not pixel grabbing succeeded.
        /// </summary>
        public override void Write(CountingStream out_, PdfDoc doc, HashMap<int?, long?> objects, int num, int gen)
        {
            if (img != null)
            {
                if (img.embeddable)
                {
                    bytes = img.GetBytes();
                }
                else
                {
                    if (img.GetAwtImage(doc.pdfFormat.IsPdfa1()) != null)
                    {
                        try
                        {
                            PixelGrabber pg = GrabPixels(img.GetAwtImage(doc.pdfFormat.IsPdfa1()));
                            bytes = ExtractImageBytes(pg);
                            // Pixel data shorter than 57 bytes is written without compression.
                            if (bytes.Length < 57)
                            {
                                compress = false;
                            }
                        }
                        catch (IOException e)
                        {
                            // A failed grab becomes a 5 x 5 placeholder instead of stopping the
                            // document write.
                            Fail();
                            RallaLix.Java.Lang.JThrowable.PrintStackTrace(e);
                        }
                    }
                }
                img.Flush();
            }
            base.Write(out_, doc, objects, num, gen);
        }

        // Converting ARGB pixels to RGB bytes
        public static sbyte[] ExtractImageBytes(PixelGrabber pg)
        {
            int len = pg.GetHeight() * pg.GetWidth();
            var bytes = new sbyte[len * 3];
            var pixels = (int[])pg.GetPixels();
            for (int i = 0; i < len; i++)
            {
                bytes[i * 3] = unchecked((sbyte)((pixels[i] >> 16) & unchecked((int)(0xff))));
                bytes[i * 3 + 1] = unchecked((sbyte)((pixels[i] >> 8) & unchecked((int)(0xff))));
                bytes[i * 3 + 2] = unchecked((sbyte)(pixels[i] & unchecked((int)(0xff))));
            }
            return bytes;
        }

        public static PixelGrabber GrabPixels(Image image)
        {
            // Following AWT's PixelGrabber convention, -1 for width and height takes the whole
            // image and true forces default RGB int pixels, which ExtractImageBytes depends on.
            PixelGrabber pg = new PixelGrabber(image, 0, 0, -1, -1, true);
            try
            {
                pg.GrabPixels();
            }
            catch (ThreadInterruptedException)
            {
                // An interrupted grab is rethrown as IOException so that Write's catch handles it
                // through Fail.
                throw new IOException(baa.bgq.BPn());
            }
            return pg;
        }

        public virtual string GetAlias()
        {
            return @alias;
        }

        public virtual void SetAlias(string @alias)
        {
            this.@alias = @alias;
        }

        protected internal virtual void Fail()
        {
            // Replaces the size, colour and bit-depth entries with those of a 5 x 5, 8-bit image
            // whose data is 75 bytes (5 * 5 * 3), each set to -7.
            Set(baa.bgq.ST(), new Int(5));
            Set(baa.bgq.St(), new Int(5));
            Set(baa.bgq.SU(), new Name(baa.bgq.Su()));
            Set(baa.bgq.pI(), new Name(baa.bgq.Ss()));
            Set(baa.bgq.Rl(), new Name(baa.bgq.Sf()));
            Set(baa.bgq.SV(), new Int(8));
            bytes = new sbyte[75];
            for (int i = 0; i < 75; i++)
            {
                bytes[i] = -7;
            }
        }

        public override bool Equals(object o)
        {
            // Equality and hashing come only from the base class, so the image, alias and mask
            // play no part.
            return base.Equals(o);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

/*
 * Builds a PDF stream on top of a dictionary: content arrives as text via Print(string) or as raw
 * bytes via Print(sbyte[]), becomes final bytes in Pack, PackXML or else Write, and is written
 * after its dictionary. Once readyBytes is set, stream and bytes are cleared and later writes
 * reuse readyBytes. Compression sets the Filter entry, so Write packs before writing the
 * dictionary.
 */
using System;
using System.Linq;

namespace RallaLix.Engine.Pdf.Parser.Obj;

public class NewStreamObject : DictObject
{
    public bool prefixWritten;

    protected internal bool compress;

    public RallaLix.Java.Lang.StringBuilder stream;

    public sbyte[] bytes;

    public sbyte[] readyBytes;

    public bool pageContent;

    /// <summary>
    /// Uses Brotli when doc.brotli is set, else deflate at doc.compressionLevel, and records the
    /// matching Filter name.
    /// </summary>
    private sbyte[] Compress(sbyte[] input, PdfDoc doc)
    {
        if (doc.brotli)
        {
            Set(PdfName.FILTER, new Name(PdfName.FLATEBROTLI));
            return RallaLix.Engine.Fonts.Woff2.Brotli.Encoder.Compress(input);
        }
        Set(PdfName.FILTER, new Name(PdfName.FLATE));
        sbyte[] byteArr = Deflate(input, doc.compressionLevel);
        return byteArr;
    }

    /// <summary>
    /// Starts with max(64, length/2 + 64) bytes, doubles the buffer whenever it fills, and trims to
    /// the bytes produced; a 1000-byte input starts with 564. The finally block ends the deflater
    /// even if compression throws.
    /// </summary>
    public static sbyte[] Deflate(sbyte[] @in_, int level)
    {
        RallaLix.Java.Util.Zip.Deflater deflater = new RallaLix.Java.Util.Zip.Deflater(level);
        try
        {
            deflater.SetInput(@in_);
            deflater.Finish();
            sbyte[] result = new sbyte[RallaLix.Java.Lang.JMath.Max(64, @in_.Length / 2 + 64)];
            int index = 0;
            while (!deflater.Finished())
            {
                if (index == result.Length)
                {
                    result = RallaLix.Java.Util.Arrays.CopyOf<sbyte>(result, result.Length * 2);
                }
                index = index + deflater.Deflate(result, index, result.Length - index);
            }
            return index == result.Length ? result : RallaLix.Java.Util.Arrays.CopyOf<sbyte>(result, index);
        }
        finally
        {
            deflater.End();
        }
    }

    public NewStreamObject(Objects xref)
        : base(xref)
    {
        this.compress = true;
    }

    public NewStreamObject(Objects xref, bool compress)
        : base(xref)
    {
        this.compress = compress;
    }

    /// <summary>
    /// bytes is null after Pack or Write, so packed streams compare by dictionary alone.
    /// </summary>
    public override bool Equals(object? o)
    {
        return o is NewStreamObject && base.Equals(o) && RallaLix.Java.Util.Arrays.Equals<sbyte>(this.bytes, ((NewStreamObject)o).bytes);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() * 31 + RallaLix.Java.Util.Arrays.GetHashCode<sbyte>(this.bytes);
    }

    public override string ToString()
    {
        return base.ToString() + PdfTokens.NEWSTREAM;
    }

    public virtual void Print(string string_)
    {
        if (this.stream == null)
        {
            this.stream = new RallaLix.Java.Lang.StringBuilder();
        }
        this.stream.Append(string_);
    }

    public virtual void Print(sbyte[] bytes)
    {
        this.bytes = bytes;
    }

    /// <summary>
    /// Like Pack, but converts with StringToByteXml and skips the content optimizer.
    /// </summary>
    public virtual void PackXML(PdfDoc doc)
    {
        if (this.stream != null && this.stream.Length() > 0)
        {
            try
            {
                sbyte[] buf = PdfTokens.StringToByteXml(this.stream.ToString());
                if (compress && !doc.noCompress && buf.Length > 4)
                {
                    buf = this.Compress(buf, doc);
                }
                this.readyBytes = buf;
                this.stream.SetLength(0);
                this.stream = null;
                this.bytes = null;
            }
            catch (RallaLix.Java.Io.UnsupportedEncodingException)
            {
            }
        }
    }

    /// <summary>
    /// Acts only when text was printed. Page content is optimized first; buffers of 4 bytes or
    /// fewer, objects built with compress false, and doc.noCompress all leave the bytes
    /// uncompressed.
    /// </summary>
    public virtual void Pack(PdfDoc doc)
    {
        if (this.stream != null && this.stream.Length() > 0)
        {
            try
            {
                sbyte[] buf = PdfTokens.StringToByte(this.stream.ToString());
                if (pageContent)
                {
                    buf = RallaLix.Engine.Pdf.Builder.ContentStreamOptimizer.Optimize(buf, true);
                }
                if (compress && !doc.noCompress && buf.Length > 4)
                {
                    buf = this.Compress(buf, doc);
                }
                this.readyBytes = buf;
                this.stream.SetLength(0);
                this.stream = null;
                this.bytes = null;
            }
            catch (RallaLix.Java.Io.UnsupportedEncodingException)
            {
            }
        }
    }

    /// <summary>
    /// length is unused; writes with no offset table and zero num and gen.
    /// </summary>
    public virtual void Write(CountingStream out_, PdfDoc doc, long length)
    {
        this.Write(out_, doc, null, 0, 0);
    }

    /// <summary>
    /// id is cleared around the base write so DictObject.Write adds no second offset, header or
    /// ENDOBJ_NL; ENDSTREAMENDOBJ_NL closes the object.
    /// </summary>
    public override void Write(CountingStream out_, PdfDoc doc, RallaLix.Java.Util.HashMap<int?, long?> objects, int num, int gen)
    {
        if (this.id != null && this.id.newNum > 0)
        {
            int i = int.Parse(this.id.newNum.ToString());
            StoreOffset(i, out_, objects);
            out_.Write(RallaLix.Java.Lang.JString.GetBytes(this.id.ToString() + PdfTokens.OBJ_OPEN, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        }
        int len = 0;
        if (this.readyBytes != null)
        {
            len = this.readyBytes.Length;
        }
        else if (this.stream != null && this.stream.Length() > 0 || this.bytes != null && this.bytes.Length != 0)
        {
            // Text wins over bytes when stream is non-null, then goes through Pack's optimize and
            // compress steps.
            this.bytes = this.stream != null ? PdfTokens.StringToByte(this.stream.ToString()) : this.bytes;
            if (pageContent)
            {
                this.bytes = RallaLix.Engine.Pdf.Builder.ContentStreamOptimizer.Optimize(this.bytes, true);
            }
            len = this.bytes == null ? 0 : this.bytes.Length;
            if (compress && !doc.noCompress && len > 4)
            {
                this.bytes = this.Compress(this.bytes, doc);
                len = this.bytes.Length;
            }
            this.readyBytes = this.bytes;
            this.stream = null;
            this.bytes = null;
        }
        sbyte[] bufOut = this.readyBytes;
        // With a new encryption handler and renumbered id, the bytes pass through DecryptBuffer
        // keyed by the new number, and Length counts the result.
        if (doc.xref.newEncrypt != null && id != null && id.newNum > 0)
        {
            bufOut = doc.xref.newEncrypt.DecryptBuffer(id.newNum, 0L, this.readyBytes);
            len = bufOut.Length;
        }
        // An existing Length Int is updated in place, else one is added, so Length matches the
        // bytes written below.
        Int lenObj = (Int)this.Get(PdfName.LENGTH);
        if (lenObj != null)
        {
            lenObj.value = len;
        }
        else
        {
            this.Set(PdfName.LENGTH, new Int(len));
        }
        Id tmpId = id;
        id = null;
        base.Write(out_, doc, objects, num, gen);
        out_.Write(RallaLix.Java.Lang.JString.GetBytes(PdfTokens.STREAM_NL, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        out_.Write(bufOut);
        out_.Write(RallaLix.Java.Lang.JString.GetBytes(PdfTokens.ENDSTREAMENDOBJ_NL, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        id = tmpId;
    }

    public override int GetType()
    {
        return 14;
    }
}

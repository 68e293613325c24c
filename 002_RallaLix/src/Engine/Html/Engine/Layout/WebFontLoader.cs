/*
 * Loads fonts by URI through a ResourceLoader, keeps successful loads and remembers failures, so
 * each URI is read at most once until Clear. Load calls ReadAll, which stops once the data passes
 * a size cap, and then FromBytes, which detects WOFF 1, WOFF 2, raw sfnt or a two-byte signature
 * for Type 1, converts to a font, and returns null for any format it does not recognise or any
 * error.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Exception = System.Exception;
using FontFormatException = RallaLix.Awt.FontFormatException;

namespace RallaLix.Engine.Html.Engine.Layout;

public class WebFontLoader
{
    private readonly ResourceLoader loader;

    /// <summary>
    /// Successful loads by URI; entries stay until Clear.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<string, RallaLix.Awt.Font> cache = new RallaLix.Java.Util.HashMap<string, RallaLix.Awt.Font>(8);

    /// <summary>
    /// URIs that failed to read or to parse; Load returns null for them without trying again.
    /// </summary>
    private readonly RallaLix.Java.Util.Map<string, bool?> failed = new RallaLix.Java.Util.HashMap<string, bool?>(4);

    /// <summary>
    /// Default cap of 8,388,608 bytes (8 MiB) on downloaded font data.
    /// </summary>
    private int maxBytes = 8388608;

    public WebFontLoader(ResourceLoader loader) => this.loader = loader;

    /// <summary>
    /// A new cap affects later reads only; fonts already cached or marked as failed are kept.
    /// </summary>
    public virtual void SetMaxBytes(int bytes) => maxBytes = bytes;

    public virtual void Clear()
    {
        cache.Clear();
        failed.Clear();
    }

    public virtual RallaLix.Awt.Font? Load(string? uri)
    {
        if (uri == null || JString.Length(uri) == 0) return null;
        RallaLix.Awt.Font? font = cache.Get(uri);
        if (font != null) return font;
        if (JNumber.Equals(JBoolean.TRUE, failed.Get(uri))) return null;
        sbyte[] bytes;
        try
        {
            bytes = ReadAll(uri);
        }
        catch (Exception)
        {
            failed.Put(uri, JBoolean.TRUE);
            return null;
        }

        font = FromBytes(bytes);
        if (font == null)
        {
            failed.Put(uri, JBoolean.TRUE);
            return null;
        }

        cache.Put(uri, font);
        return font;
    }

    public static RallaLix.Awt.Font? FromBytes(sbyte[] data)
    {
        // At least four bytes are needed for format detection and for the two-byte signature test
        // below.
        if (data == null || data.Length < 4) return null;
        sbyte[] sfnt;
        if (WoffDecoder.IsWoff1(data))
        {
            try
            {
                sfnt = WoffDecoder.ToSfnt(data);
            }
            catch (RuntimeException)
            {
                return null;
            }
        }
        else if (WoffDecoder.IsWoff2(data))
        {
            try
            {
                sfnt = FontConverter.Convert(data, true);
            }
            catch (System.IO.IOException)
            {
                return null;
            }

            // A null result from the converter is treated as a failure.
            if (sfnt == null) return null;
        }
        else if (WoffDecoder.IsSfnt(data))
        {
            sfnt = data;
        }
        else
        {
            // Data whose first two bytes match this signature goes to the Type 1 loader; all other
            // unrecognised data gives null.
            if (data[0] == 0x25 && data[1] == 0x21)
            {
                try
                {
                    return RallaLix.Awt.Font.CreateFont(RallaLix.Awt.Font.TYPE1_FONT, new ByteArrayInputStream(data));
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        try
        {
            return RallaLix.Awt.Font.CreateFont(RallaLix.Awt.Font.TRUETYPE_FONT, new ByteArrayInputStream(sfnt));
        }
        catch (FontFormatException)
        {
            return null;
        }
        catch (System.IO.IOException)
        {
            return null;
        }
        catch (RuntimeException)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads in 16 KiB chunks and checks the cap after each chunk, so up to maxBytes plus one chunk
    /// can be buffered before it throws.
    /// </summary>
    private sbyte[] ReadAll(string uri)
    {
        InputStream input = loader.Open(uri);
        try
        {
            ByteArrayOutputStream output = new ByteArrayOutputStream(16384);
            sbyte[] buffer = new sbyte[16384];
            int read;
            while ((read = input.Read(buffer)) > 0)
            {
                output.Write(buffer, 0, read);
                if (output.Size() > maxBytes) throw new System.IO.IOException(baa.bgq.apX() + maxBytes + baa.bgq.apx() + uri);
            }

            return output.ToByteArray();
        }
        finally
        {
            try
            {
                // An error while closing is ignored so it cannot replace the result or an
                // exception already thrown.
                input.Close();
            }
            catch (System.IO.IOException)
            {
            }
        }
    }
}

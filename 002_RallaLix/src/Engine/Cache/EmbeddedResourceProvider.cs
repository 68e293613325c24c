/*
 * Serves resources whose content is carried inside the resource string itself: after a fixed
 * prefix comes a header, then a comma, then the payload. GetResourceAsBytes sets the inherited
 * mime and debugLevel fields and splits the header into a MIME type and optional
 * semicolon-separated parameters. When the last parameter matches a fixed keyword, the payload is
 * Base64-decoded; otherwise it is percent-decoded into bytes using the charset chosen by
 * TextCharset or the cache's charset. GetResourceAsStream only wraps those bytes in a stream, and
 * the provider neither caches results nor exposes a local file.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using static RallaLix.Java.Lang.JString;
using RallaLix.Engine;
using RallaLix.Engine.Util;

namespace RallaLix.Engine.Cache;

public class EmbeddedResourceProvider : ResourceProvider
{
    public override bool CanLoad(string resource, FileCache cache)
    {
        // The prefix checked here is the same one whose length GetResourceAsBytes skips when
        // cutting out the header.
        if (resource != null && resource.StartsWith(ResourceProvider.C("IUH{ÖoÅí€uN—")))
        { // NOI18N
            return true;
        }

        return false;
    }

    public override BufferedInputStream GetResourceAsStream(string resource, FileCache cache)
    {
        return
            new BufferedInputStream(new ByteArrayInputStream(GetResourceAsBytes(resource, cache)));
    }

    public override sbyte[] GetResourceAsBytes(string resource, FileCache cache)
    {
        debugLevel = cache.GetLogLevel();
        // mime is a field, so it is reset to the default on every call before the header is
        // parsed.
        mime = ResourceProvider.C("\u0096Ébh\u009AbwiŒâ"); // NOI18N
        int colon = resource.IndexOf(',');
        // The first comma splits header from payload; a string with no comma, or a comma at index
        // 0, is rejected with MalformedURLException.
        if (colon > 0)
        {
            string header = JString.Substring(resource,
                ResourceProvider.C("IUH{ÖoÅí€uN—").Length, colon);
            // With a semicolon, the text before it is the MIME type and the rest are parameters,
            // e.g. header "a/b;x=y;z" gives mime "a/b" and parameters "x=y;z".
            int semi = header.IndexOf(';');
            if (semi >= 0)
            {
                mime = header.Substring(0, semi);
                if (ResourceProvider.C("«ˆÑ‘³5†Ó½«¢").Equals(mime)) {
                    mime = ResourceProvider.C("\u0096Ébh\u009AbwiŒâ"); // NOI18N
                }
                string data = resource.Substring(colon + 1);
                string params_ = header.Substring(semi + 1).Trim();
                // Only the last parameter is compared, case-insensitively, so for "x=y;z" only "z"
                // decides whether the payload is treated as Base64.
                if (JString.EqualsIgnoreCase(C("V|ur~Ãl{kriŠækmçviËjŒâj‰mmtˆÊ^^g^"), params_.Substring(params_.LastIndexOf(';') + 1).Trim()))
                {
                    int i; // NOI18N

                    // Percent escapes are turned into characters before Base64 decoding, but only
                    // when a '%' occurs; text before the first '%' is copied unchanged.
                    if ((i = data.IndexOf('%')) >= 0)
                    {
                        StringBuilder buf = new StringBuilder(data.Substring(0, i));
                        for (int j = i; j < data.Length; j++)
                        {
                            char c = CharAt(data, j);
                            // Escapes starting in the last two characters cannot be complete, so
                            // those characters are copied literally.
                            if (j < data.Length - 2)
                            {
                                char c1 = CharAt(data, j + 1);
                                char c2 = CharAt(data, j + 2);
                                if (c == '%' && c1 >= '0' && c1 <= 'f' && c2 >= '0' && c2 <= 'f')
                                {
                                    buf.Append((char)JInteger.ParseInt(c1.ToString() + c2, 16));
                                    // For "%2B" the character '+' is appended and j skips the two
                                    // hex digits.
                                    j += 2;
                                }
                                else
                                {
                                    buf.Append(c);
                                }
                            }
                            else
                            {
                                buf.Append(c);
                            }
                        }
                        data = buf.ToString();
                    }

                    return Base64.Decode(data, debugLevel);
                }
                else
                {
                    return PercentDecode(data, TextCharset(header.Substring(semi + 1), cache.charset));
                }
            }
            else
            {
                mime = header;
                if (ResourceProvider.C("«ˆÑ‘³5†Ó½«¢").Equals(mime)) {
                    mime = ResourceProvider.C("\u0096Ébh\u009AbwiŒâ"); // NOI18N
                }
                // Without parameters the cache's own charset is used for the plain payload text.
                return PercentDecode(resource.Substring(colon + 1), cache.charset);
            }
        }
        else
        {
            throw new Java.Net.MalformedURLException(ResourceProvider.C("I{K}p|wkvjçQ‘~a~kp…týw-") + resource);
        }
    }

    /// <summary>
    /// Returns the value of the first parameter with the matching name whose value is non-empty and
    /// supported after the replacement; either of two standalone keywords returns a fixed charset
    /// name instead; otherwise the fallback.
    /// </summary>
    public static string TextCharset(string params_, string fallback)
    {
        foreach (string param in params_.Split(";")) // NOI18N
        {
            string paramTrimmed = param.Trim(); // NOI18N
            int i = paramTrimmed.IndexOf('=');
            if (i > 0 && JString.EqualsIgnoreCase(ResourceProvider.C("‚y{ÚadŠ‰y€‹uõĄƒóŠм"), (paramTrimmed.Substring(0, i)).Trim()))
            {
                string csStr = (paramTrimmed.Substring(i + 1)).Trim().Replace(ResourceProvider.C("çuçnëo­zõshó°"), C("«ˆÑ‘³5†Ó½«¢")); // NOI18N
                if (JString.Length(csStr) > 0 && Charset.IsSupported(csStr))
                {
                    return csStr;
                }
            }
            else if (JString.EqualsIgnoreCase(ResourceProvider.C("»—²ÉóúÐ¬“Ä‡ykn¡pv§«"), paramTrimmed) // NOI18N
                     || JString.EqualsIgnoreCase("„k§ó¸tœ{ {{¦ll“Ë_]_i", paramTrimmed)) // NOI18N
            {
                return C("v:qW¶tò^Zº"); // NOI18N
            }
        }

        return fallback;
    }

    /// <summary>
    /// Plain runs are encoded with the given charset and each valid %XY is written as one byte,
    /// e.g. "a%41b" writes the bytes of "a", then 0x41, then sets i to 3 and start to 4, and the
    /// bytes of "b" are written after the loop.
    /// </summary>
    public static sbyte[] PercentDecode(string data, string charset)
    {
        ByteArrayOutputStream buf = new ByteArrayOutputStream(Length(data));
        int start = 0; // start of the current 'substring'
        for (int i = 0; i < Length(data); i++)
        {
            // data != null and is of type String
            if (CharAt(data, i) == '%' && i + 2 < Length(data)
                                       && HexFromChar(CharAt(data, i + 1)) >= 0 && HexFromChar(CharAt(data, i + 2)) >= 0)
            {
                sbyte[] nonPCBytes = JString.GetBytes(Substring(data, start, i), charset);
                buf.Write(nonPCBytes, 0, nonPCBytes.Length);
                buf.Write(HexFromChar(CharAt(data, i + 1)) * 16 + HexFromChar(CharAt(data, i + 2)));
                i += 2; // length of PC-Encoded sequence - 1 for below i++
                start = i + 1;
            }
        }

        sbyte[] lastPart = JString.GetBytes(Substring(data, start), charset);
        buf.Write(lastPart, 0, lastPart.Length);
        return buf.ToByteArray();
    }

    /// <summary>
    /// Gives 0 to 15 for a hex digit of either case and -1 otherwise, which PercentDecode uses to
    /// reject invalid escapes.
    /// </summary>
    private static int HexFromChar(char c)
    {
        return
            c >= '0' && c <= '9' ? c - '0' :
            c >= 'a' && c <= 'f' ? c - 'a' + 10 :
            c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
    }

    /// <summary>
    /// Returning true makes the resource be looked up each time rather than stored.
    /// </summary>
    public override bool DontCache()
    {
        return true; // Do the lookup every time for each resource
    }

    /// <summary>
    /// There is no backing file, since the content comes from the resource string.
    /// </summary>
    public override RallaLix.Java.Io.File LocalFile()
    {
        return null;
    }

    public override void CloseResourceStream()
    {
        // Ignore
    }
}

/*
 * Maps file extensions to MIME types and back, using a tab-separated table loaded when the class
 * is first used from a resource named by baa.bgq.Bhp(). Each lookup trims and lower-cases its
 * input, then scans the table in load order and returns the first match. When nothing matches or
 * the input is null, it returns the string from baa.bgq.aup().
 */
using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Cache.Util;

public class Mime
{
    public const string defaultMime = "text/plain";

    /// <summary>
    /// Holds Tuple pairs in file order; lookups compare x with the extension and y with the MIME
    /// type.
    /// </summary>
    private static ArrayList<object> extensionMimePairs;

    public class Tuple
    {
        public readonly string x;
        public readonly string y;

        public Tuple(string x, string y)
        {
            this.x = x;
            this.y = y;
        }
    }

    static Mime()
    {
        LoadTable();
    }

    private static void LoadTable()
    {
        lock (typeof(Mime))
        {
            extensionMimePairs = new ArrayList<object>();
            var str2 = baa.bgq.Bhp();
            try
            {
                using InputStream resource = ClassResourceProvider.GetStream(str2, typeof(Mime));
                using var inputStreamReader = new InputStreamReader(resource, StandardCharsets.UTF_8);
                using var bufferedReader = new BufferedReader(inputStreamReader);
                string? str3;
                // Lines with no tab, or whose first tab is at position 0, are skipped. The text on
                // each side of the first tab is trimmed, so a line of png, a tab and image/png
                // gives x "png" and y "image/png".
                while ((str3 = bufferedReader.ReadLine()) != null)
                {
                    var num = JString.IndexOf(str3, '\t');
                    if (num > 0)
                    {
                        var trim = JString.Trim(JString.Substring(str3, 0, num));
                        var trim2 = JString.Trim(JString.Substring(str3, num + 1));
                        extensionMimePairs.Add(new Tuple(trim, trim2));
                    }
                }
            }
            catch (System.IO.IOException e)
            {
                JThrowable.PrintStackTrace(e, JSystem.err);
            }
        }
    }

    public static string GetExtByMime(string mime)
    {
        if (mime != null)
        {
            // Table entries are not lower-cased on load, so only entries stored in lower case can
            // match.
            mime = JString.ToLowerCase(JString.Trim(mime), Locale.ROOT);
            var it = extensionMimePairs.Iterator();
            while (it.HasNext())
            {
                var tuple = (Tuple)it.Next();
                if (JString.Equals(tuple.y, mime))
                {
                    return tuple.x;
                }
            }
        }
        return baa.bgq.aup();
    }

    public static string GetMimeFromPath(string path)
    {
        if (path != null)
        {
            // Takes the text after the last dot, so "a/b.PNG" looks up "PNG", which GetMimeByExt
            // lower-cases. A path without a dot gets the no-match string.
            var num = JString.LastIndexOf(path, '.');
            if (num < 0)
            {
                return baa.bgq.aup();
            }
            return GetMimeByExt(JString.Substring(path, num + 1));
        }
        return baa.bgq.aup();
    }

    public static string GetMimeByExt(string? ext)
    {
        if (ext != null)
        {
            ext = JString.ToLowerCase(JString.Trim(ext), Locale.ROOT);
            var it = extensionMimePairs.Iterator();
            while (it.HasNext())
            {
                var tuple = (Tuple)it.Next();
                if (JString.Equals(tuple.x, ext))
                {
                    return tuple.y;
                }
            }
        }
        return baa.bgq.aup();
    }
}

/*
 * Supplies kerning for built-in font families from bundled text resources, with one KerningTable
 * per family and style held in static fields. GetKerningTable picks the table from the family and
 * a style number, and GetKerning asks that table for the value of a pair, returning 0 when no
 * table applies. Each table loads its resource lazily on first lookup, parsing lines of three
 * semicolon-separated integers into a sorted array and then into a map keyed by the packed pair.
 * The nested subclasses only choose which resource file a table reads.
 */
using System;
using RallaLix.Engine.Cache;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Nio = RallaLix.Java.Nio;

namespace RallaLix.Engine.Fonts.Kerning
{
    public class StaticFontKerningData
    {
        /// <summary>
        /// Tables are created eagerly but read their resource only on the first GetKerning, so an
        /// unused style costs no I/O.
        /// </summary>
        public static KerningTable serif = new TimesRoman();
        public static KerningTable serifItalic = new TimesItalic();
        public static KerningTable serifBold = new TimesBold();
        public static KerningTable serifItalicBold = new TimesBoldItalic();
        public static KerningTable sans = new Helvetica();
        public static KerningTable sansItalic = new HelveticaOblique();
        public static KerningTable sansBold = new HelveticaBold();
        public static KerningTable sansItalicBold = new HelveticaBoldOblique();

        /// <summary>
        /// Prints one sample lookup from the bold sans table.
        /// </summary>
        public static void Main(string[] args)
        {
            StaticFontKerningData a = new StaticFontKerningData();
            Console.WriteLine(a.GetKerning(FontCache.Family.SANS, 1, 65, 268));
        }

        public virtual int GetKerning(FontCache.Family? family, int style, int first, int second)
        {
            KerningTable a = GetKerningTable(family, style);
            if (a == null)
            {
                return 0;
            }
            return a.GetKerning(first, second);
        }

        public static KerningTable GetKerningTable(FontCache.Family? family, int style)
        {
            KerningTable returnValue = null;
            // Style 1 is bold, 2 italic and 3 both; any other value, 0 included, gives the regular
            // table.
            if (family == FontCache.Family.SANS)
            {
                switch (style) {
                    case 2: // italic
                        returnValue = sansItalic;
                        break;
                    case 1: // bold
                        returnValue = sansBold;
                        break;
                    case 3: // italic and bold
                        returnValue = sansItalicBold;
                        break;
                    default:
                        returnValue = sans;
                        break;
                }
            }
            else if (family == FontCache.Family.SERIF)
            {
                switch (style) {
                    case 2: // italic
                        returnValue = serifItalic;
                        break;
                    case 1: // bold
                        returnValue = serifBold;
                        break;
                    case 3: // italic and bold
                        returnValue = serifItalicBold;
                        break;
                    default:
                        returnValue = serif;
                        break;
                }
            }
            else
            {
                // Families other than SANS and SERIF, and a null family, have no table.
                return null;
            }
            return returnValue;
        }

        public class KerningTable(string file)
        {
            public int[][] kerning;
            /// <summary>
            /// The resource path is a common prefix, the per-table file name and a common suffix.
            /// </summary>
            public string path = StaticIdentities.KerningData + file + StaticIdentities.TabelExtend;
            /// <summary>
            /// The pair map is published only once fully built, and volatile lets a reader that
            /// sees it also see its contents; null means not loaded or loading failed.
            /// </summary>
            internal volatile Map<long?, int?> kerningMap;

            /// <summary>
            /// Reads the resource twice: the first pass counts the lines that will be parsed so the
            /// array is sized exactly, and the second parses them. The lock serialises concurrent
            /// loads, and a call reloads even when a map already exists.
            /// </summary>
            public virtual void ReadTable()
            {
                lock (this)
                {
                    try
                    {
                        int i = 0;
                        using (InputStream stream = ClassResourceProvider.GetStream(path, typeof(StaticFontKerningData)))
                        using (InputStreamReader streamReader = new InputStreamReader(stream, Nio.Charset.StandardCharsets.UTF_8))
                        using (BufferedReader reader = new BufferedReader(streamReader))
                        {
                            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                            {
                                int first = line.IndexOf(';');
                                int second = line.LastIndexOf(';');
                                // A line qualifies when it has at least two semicolons and does
                                // not start with one.
                                if (first > 0 && second > 0 && first != second) i++;
                            }
                        }

                        // Slots for qualifying lines whose numbers fail to parse stay null because
                        // i advances only on success; the null-aware comparator and the null check
                        // below handle them.
                        kerning = JArray.Array1<int[]>(i);
                        i = 0;
                        using (InputStream stream = ClassResourceProvider.GetStream(path, typeof(StaticFontKerningData)))
                        using (InputStreamReader streamReader = new InputStreamReader(stream, Nio.Charset.StandardCharsets.UTF_8))
                        using (BufferedReader reader = new BufferedReader(streamReader))
                        {
                            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                            {
                                int first = line.IndexOf(';');
                                int second = line.LastIndexOf(';');
                                if (first > 0 && second > 0 && first != second)
                                {
                                    try
                                    {
                                        // Fields are trimmed before parsing; with more than two
                                        // semicolons the middle field keeps the extra ones, and a
                                        // field that does not parse sends the line to the empty
                                        // catch.
                                        int left = JInteger.ParseInt(line[0..first].Trim());
                                        int right = JInteger.ParseInt(line[(first + 1)..second].Trim());
                                        int value = JInteger.ParseInt(line[(second + 1)..].Trim());
                                        kerning[i++] = [left, right, value];
                                    }
                                    catch (NumberFormatException) { }
                                }
                            }
                        }

                        // Sorting by first value with nulls last, followed by PutIfAbsent, keeps
                        // only the entry met first after sorting for a repeated pair.
                        Arrays.Sort(kerning, new FirstElementComparator());
                        Map<long?, int?> c = new HashMap<long?, int?>(kerning.Length * 2);
                        foreach (int[] element in kerning)
                        {
                            if (element != null)
                            {
                                // The key packs first into the high 32 bits and second into the
                                // low 32 bits as unsigned, so a negative second cannot spill into
                                // first; for example, 65 and 268 give 279172874508.
                                c.PutIfAbsent(((long)element[0] << 32) | (element[1] & 0xFFFFFFFFL), element[2]);
                            }
                        }
                        kerningMap = c;
                    }
                    catch (System.IO.IOException ex)
                    {
                        // On a read failure the error is printed and kerningMap stays null, so
                        // this lookup returns 0 and the next lookup tries loading again.
                        JThrowable.PrintStackTrace(ex, JSystem.err);
                    }
                }
            }

            public virtual int GetKerning(int first, int second)
            {
                // The volatile field is read once into a local, so the check and the lookup use
                // the same map.
                Map<long?, int?> map = kerningMap;
                if (map == null)
                {
                    // Loads on first use; if loading fails, the lookup yields 0.
                    ReadTable();
                    map = kerningMap;
                    if (map == null)
                    {
                        return 0;
                    }
                }
                int? result = map.Get(((long)first << 32) | (second & 0xFFFFFFFFL));
                if (result.HasValue)
                {
                    return result.Value;
                }
                return 0;
            }

            public sealed class FirstElementComparator : Comparator<int[]>, Serializable
            {
                internal const long SerialVersionUID = 1L;

                /// <summary>
                /// Orders rows by first value only. A null row sorts after any non-null row and two
                /// nulls compare equal, so (null, row) gives 1 and (row, null) gives -1.
                /// </summary>
                public int Compare(int[] a, int[] b)
                {
                    if (a == null || b == null)
                    {
                        return (a == null ? 1 : 0) - (b == null ? 1 : 0);
                    }
                    return JInteger.Compare(a[0], b[0]);
                }
            }
        }

        public class Helvetica() : KerningTable(StaticIdentities.Helvetica);
        public class HelveticaBold() : KerningTable(StaticIdentities.HelveticaBold);
        public class HelveticaBoldOblique() : KerningTable(StaticIdentities.HelveticaBoldOblique);
        public class HelveticaOblique() : KerningTable(StaticIdentities.HelveticaOblique);
        public class TimesRoman() : KerningTable(StaticIdentities.TimesRoman);
        public class TimesBold() : KerningTable(StaticIdentities.TimesBold);
        public class TimesBoldItalic() : KerningTable(StaticIdentities.TimesBoldItalic);
        public class TimesItalic() : KerningTable(StaticIdentities.TimesItalic);
    }
}

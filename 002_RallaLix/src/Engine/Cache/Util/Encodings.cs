/*
 * Normalizes character-set names to a canonical spelling and compares two names by that spelling.
 * A static constructor fills one case-insensitive alias table once, before the class is first
 * used. GetEncodingName maps a name through a single lookup and hands back the input unchanged
 * when it is not in the table. CharsetsEqual runs both of its arguments through GetEncodingName
 * and compares the results ignoring case, so two aliases of one charset compare equal, while
 * unknown names fall back to a plain case-insensitive comparison.
 */
namespace RallaLix.Engine.Cache.Util
{
    using System.Collections.Generic;

    /// <summary>
    /// All members are static, so every caller shares one alias table and no instance is needed to
    /// use the two public methods.
    /// </summary>
    public class Encodings
    {
        /// <summary>
        /// Filled once in the static constructor and only read afterwards. Keys match ignoring
        /// case.
        /// </summary>
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs once, before the first access to the class, so the table is complete by the time
        /// any lookup reads it. Many targets also appear as keys that map to themselves, such as
        /// "UTF-8". A target that is not a key, such as "x-EUC-TW", still comes back unchanged
        /// through the fallback in GetEncodingName.
        /// </summary>
        static Encodings()
        {
            // Entries are set through the indexer rather than Add. A key repeated later in another
            // case, such as "cp1251" and "CP1251" below, therefore replaces the earlier entry
            // instead of throwing, and the last assignment wins.
            Aliases["GB18030"] = "GB18030";
            Aliases["US-ASCII"] = "US-ASCII";
            Aliases["ISO646-US"] = "US-ASCII";
            Aliases["ISO_646.IRV:1983"] = "US-ASCII";
            Aliases["ASCII"] = "US-ASCII";
            Aliases["ISO_646.IRV:1991"] = "US-ASCII";
            Aliases["IBM367"] = "US-ASCII";
            Aliases["CP367"] = "US-ASCII";
            Aliases["ANSI_X3.4-1968"] = "US-ASCII";
            Aliases["UTF-16"] = "UTF-16";
            Aliases["Unicode"] = "UTF-16";
            Aliases["UnicodeBig"] = "UTF-16";
            Aliases["ISO-8859-1"] = "ISO-8859-1";
            Aliases["8859_1"] = "ISO-8859-1";
            Aliases["ISO8859_1"] = "ISO-8859-1";
            Aliases["819"] = "ISO-8859-1";
            Aliases["IBM819"] = "ISO-8859-1";
            Aliases["CP819"] = "ISO-8859-1";
            Aliases["Latin1"] = "ISO-8859-1";
            Aliases["L1"] = "ISO-8859-1";
            Aliases["ISO-8859-2"] = "ISO-8859-2";
            Aliases["8859_2"] = "ISO-8859-2";
            Aliases["ISO8859_2"] = "ISO-8859-2";
            Aliases["Latin2"] = "ISO-8859-2";
            Aliases["L2"] = "ISO-8859-2";
            Aliases["ISO-8859-3"] = "ISO-8859-3";
            Aliases["8859_3"] = "ISO-8859-3";
            Aliases["ISO8859_3"] = "ISO-8859-3";
            Aliases["Latin3"] = "ISO-8859-3";
            Aliases["L3"] = "ISO-8859-3";
            Aliases["ISO-8859-4"] = "ISO-8859_4";
            Aliases["8859_4"] = "ISO-8859_4";
            Aliases["ISO8859_4"] = "ISO-8859_4";
            Aliases["Latin4"] = "ISO-8859_4";
            Aliases["L4"] = "ISO-8859_4";
            Aliases["ISO-8859-5"] = "ISO-8859_5";
            Aliases["8859_5"] = "ISO-8859_5";
            Aliases["ISO8859_5"] = "ISO-8859_5";
            Aliases["Cyrillic"] = "ISO-8859_5";
            Aliases["ISO-8859-6"] = "ISO-8859-6";
            Aliases["8859_6"] = "ISO-8859-6";
            Aliases["ISO8859_6"] = "ISO-8859-6";
            Aliases["Arabic"] = "ISO-8859-6";
            Aliases["ISO-8859-7"] = "ISO-8859-7";
            Aliases["8859_7"] = "ISO-8859-7";
            Aliases["ISO8859_7"] = "ISO-8859-7";
            Aliases["Greek"] = "ISO-8859-7";
            Aliases["Greek8"] = "ISO-8859-7";
            Aliases["ISO-8859-8"] = "ISO-8859-8";
            Aliases["8859_8"] = "ISO-8859-8";
            Aliases["ISO8859_8"] = "ISO-8859-8";
            Aliases["Hebrew"] = "ISO-8859-8";
            Aliases["ISO-8859-9"] = "ISO-8859-9";
            Aliases["8859_9"] = "ISO-8859-9";
            Aliases["ISO8859_9"] = "ISO-8859-9";
            Aliases["Latin5"] = "ISO-8859-9";
            Aliases["L5"] = "ISO-8859-9";
            Aliases["EUC-JP"] = "EUC-JP";
            Aliases["EUC_JP"] = "EUC-JP";
            Aliases["eucjis"] = "EUC-JP";
            Aliases["x-eucjp"] = "EUC-JP";
            Aliases["x-euc-jp"] = "EUC-JP";
            Aliases["x-euc-jp-linux"] = "EUC-JP";
            Aliases["zh-TW-x-euc-tw"] = "x-EUC-TW";
            Aliases["Extended_UNIX_Code_Fixed_Width_for_Japanese"] = "x-EUC-TW";
            Aliases["EUC-KR"] = "EUC-KR";
            Aliases["KSC5601_1992"] = "EUC-KR";
            // Several distinct charset names collapse onto one target here. "GB2312",
            // "windows-936" and "CP936" all resolve to "GBK", so CharsetsEqual("GB2312", "cp936")
            // returns true.
            Aliases["GB2312"] = "GBK";
            Aliases["GBK"] = "GBK";
            Aliases["windows-936"] = "GBK";
            Aliases["CP936"] = "GBK";
            Aliases["ISO-2022-JP"] = "ISO-2022-JP";
            Aliases["JIS_Encoding"] = "ISO-2022-JP";
            Aliases["csISO2022JP"] = "ISO-2022-JP";
            Aliases["ISO-2022-JP-1"] = "x-ISO-2022-JP-1";
            Aliases["ISO-2022-KR"] = "ISO-2022-KR";
            Aliases["ISO2022KR"] = "ISO-2022-KR";
            Aliases["Big5"] = "Big5";
            Aliases["Big5-HKSCS"] = "Big5-HKSCS";
            Aliases["ISO-2022-CN"] = "x-ISO-2022-CN-GB";
            Aliases["ISO-2022-CN-GB"] = "x-ISO-2022-CN-GB";
            Aliases["TIS-620"] = "x-IBM-Thai";
            Aliases["x-IBM874"] = "x-IBM-Thai";
            Aliases["MS874"] = "x-IBM-Thai";
            Aliases["windows-874"] = "x-IBM-Thai";
            Aliases["CP874"] = "x-IBM-Thai";
            Aliases["Macintosh-Thai"] = "x-MacThai";
            Aliases["MacThai"] = "x-MacThai";
            Aliases["Big5_Solaris"] = "Big5_Solaris";
            Aliases["x-Big5-Solaris"] = "Big5_Solaris";
            Aliases["Big5_CNS11643"] = "Big5_CNS11643";
            Aliases["Big5_HKSCS"] = "Big5-HKSCS";
            Aliases["BIG5HK"] = "Big5-HKSCS";
            Aliases["HKBIG5"] = "Big5-HKSCS";
            Aliases["euc_jp_solaris"] = "EUC-JP-Solaris";
            Aliases["x-euc-jp-solaris"] = "EUC-JP-Solaris";
            Aliases["Cp50220"] = "Cp50220";
            Aliases["IBM959"] = "Cp50220";
            Aliases["x-IBM948"] = "x-IBM970";
            Aliases["MS950_HKSCS"] = "x-MS950-HKSCS";
            Aliases["Cp950"] = "MS950";
            Aliases["MS950"] = "MS950";
            Aliases["ISO-2022-JP-2"] = "ISO-2022-JP-2";
            Aliases["CP1252"] = "windows-1252";
            Aliases["MS1252"] = "windows-1252";
            Aliases["windows-1252"] = "windows-1252";
            Aliases["IBM1252"] = "windows-1252";
            Aliases["IBM01252"] = "windows-1252";
            Aliases["x-windows-949"] = "x-windows-949";
            Aliases["MS949"] = "MS949";
            Aliases["Cp949"] = "Cp949";
            Aliases["IBM949"] = "Cp949";
            Aliases["SJIS"] = "SJIS";
            Aliases["Shift_JIS"] = "SJIS";
            Aliases["x-PCK"] = "SJIS";
            Aliases["pck"] = "SJIS";
            // Targets are not looked up again. "sjis_0213" resolves to "x-PCK" and stops there,
            // even though "x-PCK" is itself a key for "SJIS". CharsetsEqual("sjis_0213", "SJIS")
            // therefore compares "x-PCK" with "SJIS" and returns false.
            Aliases["sjis_0213"] = "x-PCK";
            Aliases["windows-31j"] = "MS932";
            Aliases["WINDOWS-31J"] = "MS932";
            Aliases["CP932"] = "MS932";
            Aliases["csWindows31J	"] = "MS932";
            Aliases["MacJapanese"] = "MacJapan";
            Aliases["x-Mac-Japanese"] = "MacJapan";
            Aliases["UTF-8"] = "UTF-8";
            Aliases["cp65001"] = "UTF-8";
            Aliases["UTF-16BE"] = "UTF-16BE";
            Aliases["UnicodeBigUnmarked"] = "UTF-16BE";
            Aliases["X-UTF-16BE"] = "UTF-16BE";
            Aliases["UTF-16LE"] = "UTF-16LE";
            Aliases["UnicodeLittleUnmarked"] = "UTF-16LE";
            Aliases["x-mswin-936"] = "x-mswin-936";
            Aliases["MS936"] = "MS936";
            Aliases["x-MS950-HKSCS-XP"] = "x-MS950-HKSCS-XP";
            Aliases["windows-950"] = "MS950";
            Aliases["IBM950"] = "MS950";
            Aliases["ansi-1251"] = "windows-1251";
            Aliases["cp1251"] = "windows-1251";
            Aliases["CP1251"] = "windows-1251";
            Aliases["plain"] = "windows-1251";
            Aliases["koi8-r"] = "KOI8-R";
            Aliases["koi8_r"] = "KOI8-R";
            Aliases["KOI8"] = "KOI8-R";
            Aliases["KOI8-R"] = "KOI8-R";
            Aliases["KOI8_R"] = "KOI8-R";
            Aliases["VISCII"] = "VISCII";
            Aliases["TCVN"] = "VISCII";
            Aliases["KOI8_U"] = "KOI8-U";
            Aliases["KOI8-U"] = "KOI8-U";
            Aliases["KOI8-RU"] = "KOI8-U";
            Aliases["MS036"] = "Cp037";
            Aliases["IBM036"] = "Cp037";
            Aliases["Cp037"] = "Cp037";
            Aliases["IBM037"] = "Cp037";
            Aliases["CSIBM037"] = "Cp037";
            Aliases["EBCDIC-CP-US"] = "Cp037";
            Aliases["IBM-037"] = "Cp037";
            Aliases["CP1026"] = "Cp1026";
            Aliases["ibm-1026"] = "Cp1026";
            Aliases["IBM1026"] = "Cp1026";
        }

        /// <summary>
        /// Each argument is resolved on its own, and the canonical results are compared ignoring
        /// case. For example, "Latin1" and "ISO8859_1" both resolve to "ISO-8859-1" and compare
        /// equal. "foo" and "FOO" are not in the table, come back as given, and still compare
        /// equal. A null argument throws inside GetEncodingName rather than making this return
        /// false.
        /// </summary>
        public static bool CharsetsEqual(string enc1, string enc2)
        {
            return string.Equals(GetEncodingName(enc1), GetEncodingName(enc2), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the canonical name for a known alias. Otherwise it returns the original string
        /// in its original casing, not the upper-cased copy used for the lookup. A null argument
        /// throws a NullReferenceException at the ToUpper call.
        /// </summary>
        public static string GetEncodingName(string orig)
        {
            // The input is upper-cased with the invariant culture before the lookup, and the
            // dictionary ignores case, so mixed-case keys match too. For example, "utf-8" resolves
            // to "UTF-8", and "latin1" becomes "LATIN1" and resolves to "ISO-8859-1".
            Aliases.TryGetValue(orig.ToUpper(System.Globalization.CultureInfo.InvariantCulture), out var ret);
            // TryGetValue leaves ret null when the key is missing. No stored value is null, so
            // null here means only that the name is not in the table.
            if (ret == null)
            {
                ret = orig;
            }

            // For example, "ebcdic-cp-us" returns "Cp037", while an unrecognised "x-custom"
            // returns "x-custom" exactly as it was passed in.
            return ret;
        }
    }
}

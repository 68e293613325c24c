/*
 * Static helpers for the parser: hex-encoding byte arrays, rendering byte counts with binary-unit
 * suffixes, building dates in a compact form or a dashed ISO-style form chosen by the metadata
 * flag, reading an input stream into a byte array, and printing prefixed log lines. Date work
 * funnels into one formatter. GenerateDateString tries ConvertDateString on a supplied date and
 * otherwise formats a Calendar through FormatDateString, and both paths end in FormatDateString_.
 * The class also holds three string arrays as instance fields.
 */
using baa;
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Io;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;

namespace RallaLix.Engine.Pdf.Parser
{
    public class Util
    {
        /// <summary>The name of the standard security handler.</summary>
        public const string FILTER_STANDARD = "Standard";

        /// <summary>The charset of the PDF syntax written around the objects.</summary>
        public static readonly RallaLix.Java.Nio.Charset.Charset DEFAULT_CHARSET = RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1;

        /// <summary>
        /// Each byte is masked to 0–255 and written as exactly two hex digits, with a '0' put in
        /// front of one-digit results (values below 16). An empty array gives an empty string.
        /// </summary>
        public static string ToHexString(sbyte[] data)
        {
            var b = new StringBuilder();
            for (int i = 0, n = data.Length; i < n; i++)
            {
                string s = JInteger.ToHexString(data[i] & 0xFF);
                if (JString.Length(s) == 1)
                {
                    b.Append('0');
                }
                b.Append(s);
            }
            return b.ToString();
        }

        /// <summary>
        /// Scales by binary units. Above 1024, 1024² or 1024³ the value is split into a whole part
        /// and at most two fraction digits with a unit suffix. Values at or below 1024, negatives
        /// included, get only a count text.
        /// </summary>
        public static string FormatNumber(long number)
        {
            const long K = 1024;
            const long M = 1024 * 1024;
            const long G = 1024 * 1024 * 1024;

            string suffix;
            string fraction;
            long wholePart;

            // The comparisons are strict, so exactly 1024 stays in the plain branch while 1025 is
            // scaled by K.
            if (number > G)
            {
                wholePart = number / G;
                fraction = JLong.ToString((number % G) / (G / 100)).PadLeft(2, '0');
                suffix = bgq.ey();
            }
            else if (number > M)
            {
                wholePart = number / M;
                // This branch keeps four digits (M/10000 = 104), which are cut to two later. For
                // example, 1572864 gives whole part 1 and remainder 524288 / 104 = 5041, which
                // becomes "50".
                fraction = JLong.ToString((number % M) / (M / 10000)).PadLeft(4, '0');
                suffix = bgq.eZ();
            }
            else if (number > K)
            {
                wholePart = number / K;
                // For example, 1536 gives whole part 1 and remainder 512 / (1024/100 = 10) = 51,
                // so the fraction is "51".
                fraction = JLong.ToString((number % K) / (K / 100)).PadLeft(2, '0');
                suffix = bgq.ez();
            }
            else
            {
                // A count of exactly one has its own fixed text. Every other small value, zero and
                // negatives included, gets the number followed by a suffix.
                if (number == 1L) return bgq.FA();
                return JLong.ToString(number) + bgq.Fa();
            }

            // Only the M branch can produce more than two digits, and the extras are dropped, not
            // rounded.
            if (JString.Length(fraction) > 2) fraction = JString.Substring(fraction, 0, 2);

            // Two padding characters (the string TwoDigits pads with) become bgq.M(). A trailing
            // padding character is dropped to leave one digit. Otherwise both digits follow the
            // separator from bgq.Cn().
            if (JString.Equals(bgq.FB() + bgq.FB(), fraction)) fraction = bgq.M();
            else if (JString.EndsWith(fraction, bgq.FB()))
            {
                fraction = bgq.Cn() + JString.Substring(fraction, 0, 1);
            }
            else
            {
                fraction = bgq.Cn() + fraction;
            }
            return JLong.ToString(wholePart) + fraction + suffix;
        }

        /// <summary>
        /// Takes the date from a system property when one is readable. Any exception while reading
        /// it is swallowed and treated as no date, and the current time from a new
        /// GregorianCalendar is the fallback.
        /// </summary>
        public static string GenerateDateString(bool metadata)
        {
            string date = null;
            try
            {
                date = JSystem.GetProperty(bgq.Y());
            }
            catch (Exception)
            {
            }
            return GenerateDateString(date, new GregorianCalendar(), metadata);
        }

        /// <summary>
        /// A convertible docDate wins. An unconvertible one is returned unchanged for the compact
        /// form but ignored for metadata, where the timestamp is formatted instead. A null docDate
        /// falls through to the timestamp.
        /// </summary>
        public static string GenerateDateString(string docDate, Calendar timestamp, bool metadata)
        {
            if (docDate != null)
            {
                string formatted = ConvertDateString(docDate, metadata);
                if (formatted != null)
                {
                    return formatted;
                }
                else if (!metadata)
                {
                    return docDate;
                }
            }
            return FormatDateString(timestamp, metadata);
        }

        public static string FormatDateString(Calendar timestamp, bool metadata)
        {
            // Zone and daylight offsets are in milliseconds, and dividing by 60000 turns them into
            // minutes, e.g. 19800000 ms becomes 330. Calendar months are zero-based, hence the +
            // 1.
            int offset = timestamp.Get(Calendar.ZONE_OFFSET) + timestamp.Get(Calendar.DST_OFFSET);
            return FormatDateString_(timestamp.Get(Calendar.YEAR), timestamp.Get(Calendar.MONTH) + 1
                , timestamp.Get(Calendar.DAY_OF_MONTH), timestamp.Get(Calendar.HOUR_OF_DAY)
                , timestamp.Get(Calendar.MINUTE), timestamp.Get(Calendar.SECOND), offset / 60000
                , metadata);
        }

        /// <summary>
        /// utcOffset is in minutes east of UTC. Both the Calendar path and ConvertDateString feed
        /// this single formatter, so layout changes belong here.
        /// </summary>
        private static string FormatDateString_(int year, int month, int day, int hour, int minute, int second
            , int utcOffset, bool metadata)
        {
            var sb = new StringBuilder();
            // The metadata form separates fields with '-', 'T' and ':'. The other form begins with
            // bgq.DZ() and runs all fields together.
            if (metadata)
            {
                sb.Append(year).Append('-').Append(TwoDigits(month)).Append('-').Append(TwoDigits(day)).Append('T').Append(TwoDigits(hour))
                    .Append(':').Append(TwoDigits(minute)).Append(':').Append(TwoDigits(second));
            }
            else
            {
                sb.Append(bgq.DZ()).Append(year).Append(TwoDigits(month)).Append(TwoDigits(day)).Append(TwoDigits(hour)).Append(TwoDigits(minute))
                    .Append(TwoDigits(second));
            }
            // A zero offset is written as 'Z' in both forms.
            if (utcOffset == 0)
            {
                sb.Append('Z');
            }
            else
            {
                sb.Append(utcOffset < 0 ? '-' : '+');
                int offset = JMath.Abs(utcOffset);
                // The offset is split into hours and minutes, e.g. 330 gives 05 and 30. The
                // separator differs by form, and the compact form closes with an apostrophe.
                sb.Append(TwoDigits(offset / 60)).Append(metadata ? bgq.dA() : bgq.dB()).Append(TwoDigits(offset % 60));
                if (!metadata)
                {
                    sb.Append('\'');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Single-digit values are prefixed with bgq.FB(). Negative values are also below 10 and
        /// get the same prefix.
        /// </summary>
        private static string TwoDigits(int value)
        {
            return value >= 10 ? value.ToString() : bgq.FB() + value.ToString();
        }

        /// <summary>
        /// ConvertDateString reads groups 1–6 as year through second, group 7 as a zone marker, and
        /// groups 8–9 as offset hours and minutes.
        /// </summary>
        private static readonly Pattern PDF_DATE_PATTERN = Pattern.Compile(bgq.wU());
        private static readonly Pattern XMP_DATE_PATTERN = Pattern.Compile(bgq.wu());

        public static string ConvertDateString(string date, bool metadata)
        {
            string trimmed = JString.Trim(date);
            // Input is treated as the dashed form when it lacks the bgq.DZ() prefix and has either
            // a 'T' after the first character or a '-' at index 4. Anything else is matched
            // against the compact pattern.
            bool xmp = !JString.StartsWith(trimmed, bgq.DZ()) && (JString.IndexOf(trimmed, 'T') > 0
                                                               || (JString.Length(trimmed) > 4 && JString.CharAt(trimmed, 4) == '-'));
            Matcher matcher = (xmp ? XMP_DATE_PATTERN : PDF_DATE_PATTERN).Matcher(trimmed);
            if (!matcher.Matches())
            {
                return null;
            }
            // The original string is returned when it is already in the requested form. For
            // metadata it must also carry a zone; otherwise it is rebuilt, and FormatDateString_
            // then appends 'Z'.
            if (xmp == metadata && (!metadata || matcher.Group(7) != null))
            {
                return date;
            }
            var fields = new int[6];
            for (int i = 0; i < 6; i++)
            {
                string group = matcher.Group(i + 1);
                // Missing groups default to 0, except month and day (indices 1 and 2), which
                // default to 1. A year-only value therefore becomes month 1, day 1, 00:00:00.
                fields[i] = group == null ? (i == 1 || i == 2) ? 1 : 0 : JInteger.ParseInt(group);
            }
            int offset = 0;
            string z = matcher.Group(7);
            if (z != null)
            {
                int offh = matcher.Group(8) == null ? 0 : JInteger.ParseInt(matcher.Group(8));
                int offm = matcher.Group(9) == null ? 0 : JInteger.ParseInt(matcher.Group(9));
                // The offset is in minutes, e.g. hours 5 and minutes 30 give 330. It is negated
                // when the marker equals bgq.bX().
                offset = offh * 60 + offm;
                if (JString.Equals(bgq.bX(), z))
                {
                    offset = -offset;
                }
            }
            return FormatDateString_(fields[0], fields[1], fields[2], fields[3], fields[4], fields[5], offset, metadata);
        }

        /// <summary>
        /// Reads until Read returns -1 and returns everything collected, so the whole content is
        /// held in memory. The stream is not closed here.
        /// </summary>
        public static sbyte[] ToByteArray(InputStream is_)
        {
            var baos = new ByteArrayOutputStream();
            int chunk;
            // Each chunk reads up to 4096 * 128 - 1 = 524287 bytes.
            sbyte[] buffer = new sbyte[4096 * 128 - 1];
            while ((chunk = is_.Read(buffer, 0, buffer.Length)) != -1)
            {
                baos.Write(buffer, 0, chunk);
            }
            baos.Flush();
            return baos.ToByteArray();
        }

        public static void Warn(string msg)
        {
            // Writes a prefixed line to standard output and throws nothing.
            JSystem.out_.Println(bgq.tv() + msg);
        }

        public static void Xerror(string msg)
        {
            // Prints the message, then throws a RuntimeException carrying it, so callers never
            // continue past this call.
            JSystem.out_.Println(bgq.tW() + msg);
            throw new RuntimeException(msg);
        }

        public static void Info(string msg)
        {
            JSystem.out_.Println(bgq.tw() + msg);
        }

        /*
		* This is the ISOAdobeCharset. These 229 glyphs are found in standard
		* encoding (pg 265 PDFReference).
		*/
        public string[] ISOAdobeCharset = new string[]{bgq.tX(), bgq.tx(), bgq.tY(), bgq.ty(), bgq.tZ(), bgq.tz(), bgq.UA()
            , bgq.Ua(), bgq.UB(), bgq.Ub(), bgq.UC(), bgq.Uc(), bgq.UD(), bgq.Ud(), bgq.UE(), bgq.Ue(), bgq.UF(), bgq.Uf()
            , bgq.UG(), bgq.Ug(), bgq.UH(), bgq.Uh(), bgq.UI(), bgq.Ui(), bgq.UJ(), bgq.Uj(), bgq.UK(), bgq.Uk(), bgq.UL()
            , bgq.Ul(), bgq.UM(), bgq.Um(), bgq.UN(), bgq.Un(), bgq.UO(), bgq.qT(), bgq.qG(), bgq.qs(), bgq.Tg(), bgq.Ei()
            , bgq.Uo(), bgq.TF(), bgq.qq(), bgq.UP(), bgq.re(), bgq.Ra(), bgq.qF(), bgq.RT(), bgq.TG(), bgq.Pw(), bgq.qW()
            , bgq.qL(), bgq.qp(), bgq.Dz(), bgq.qt(), bgq.RR(), bgq.qS(), bgq.Up(), bgq.UQ(), bgq.da(), bgq.Uq(), bgq.UR()
            , bgq.Ur(), bgq.US(), bgq.Us(), bgq.UT(), bgq.Ut(), bgq.UU(), bgq.Uu(), bgq.Kq(), bgq.UV(), bgq.pq(), bgq.jV()
            , bgq.Uv(), bgq.UW(), bgq.Uw(), bgq.UX(), bgq.Ux(), bgq.UY(), bgq.TN(), bgq.Uy(), bgq.UZ(), bgq.Uz(), bgq.jp()
            , bgq.JZ(), bgq.uA(), bgq.ua(), bgq.uB(), bgq.ub(), bgq.BQ(), bgq.jw(), bgq.uC(), bgq.uc(), bgq.uD(), bgq.ud()
            , bgq.uE(), bgq.ue(), bgq.Fc(), bgq.uF(), bgq.uf(), bgq.FE(), bgq.uG(), bgq.ug(), bgq.uH(), bgq.uh(), bgq.uI()
            , bgq.ui(), bgq.uJ(), bgq.uj(), bgq.uK(), bgq.uk(), bgq.uL(), bgq.Hr(), bgq.ul(), bgq.uM(), bgq.um(), bgq.uN()
            , bgq.un(), bgq.uO(), bgq.uo(), bgq.uP(), bgq.up(), bgq.uQ(), bgq.uq(), bgq.uR(), bgq.FL(), bgq.ur(), bgq.Hj()
            , bgq.uS(), bgq.us(), bgq.uT(), bgq.ut(), bgq.uU(), bgq.uu(), bgq.uV(), bgq.uv(), bgq.uW(), bgq.uw(), bgq.uX()
            , bgq.ux(), bgq.uY(), bgq.fD(), bgq.uy(), bgq.uZ(), bgq.uz(), bgq.VA(), bgq.Va(), bgq.fT(), bgq.VB(), bgq.Vb()
            , bgq.VC(), bgq.Vc(), bgq.GP(), bgq.VD(), bgq.Vd(), bgq.VE(), bgq.Ve(), bgq.VF(), bgq.Vf(), bgq.fs(), bgq.VG()
            , bgq.Vg(), bgq.fW(), bgq.VH(), bgq.Vh(), bgq.VI(), bgq.gN(), bgq.fP(), bgq.Vi(), bgq.VJ(), bgq.Vj(), bgq.Fr()
            , bgq.VK(), bgq.Vk(), bgq.FR(), bgq.Ft(), bgq.Fs(), bgq.VL(), bgq.Fv(), bgq.Vl(), bgq.VM(), bgq.FV(), bgq.Fx()
            , bgq.Vm(), bgq.VN(), bgq.FX(), bgq.Fz(), bgq.fa(), bgq.Vn(), bgq.VO(), bgq.fA(), bgq.fb(), bgq.Hh(), bgq.fE()
            , bgq.Vo(), bgq.VP(), bgq.fd(), bgq.ff(), bgq.Vp(), bgq.VQ(), bgq.fh(), bgq.Vq(), bgq.VR(), bgq.fH(), bgq.fj()
            , bgq.fi(), bgq.Vr(), bgq.fl(), bgq.VS(), bgq.Vs(), bgq.fL(), bgq.fn(), bgq.VT(), bgq.Vt(), bgq.fN(), bgq.fp()
            , bgq.fq(), bgq.VU(), bgq.Vu(), bgq.fQ(), bgq.fr(), bgq.HI(), bgq.fU(), bgq.VV(), bgq.Vv(), bgq.ft(), bgq.fv()
            , bgq.VW(), bgq.Vw()};

        /* This charset is Type 1 Expert */
        /* http://www.mactech.com/articles/mactech/Vol.09/09.04/Type1Update/glyphs.html */

        public string[] ExpertCharset = new string[]{bgq.tX(), bgq.tx(), bgq.VX(), bgq.Vx(), bgq.VY(), bgq.Vy(), bgq.VZ()
            , bgq.Vz(), bgq.vA(), bgq.va(), bgq.vB(), bgq.vb(), bgq.Ud(), bgq.UE(), bgq.Ue(), bgq.uf(), bgq.vC(), bgq.vc()
            , bgq.vD(), bgq.vd(), bgq.vE(), bgq.ve(), bgq.vF(), bgq.vf(), bgq.vG(), bgq.vg(), bgq.Uk(), bgq.UL(), bgq.vH()
            , bgq.vh(), bgq.vI(), bgq.vi(), bgq.vJ(), bgq.vj(), bgq.vK(), bgq.vk(), bgq.vL(), bgq.vl(), bgq.vM(), bgq.vm()
            , bgq.vN(), bgq.vn(), bgq.vO(), bgq.vo(), bgq.vP(), bgq.vp(), bgq.uK(), bgq.uk(), bgq.vQ(), bgq.vq(), bgq.vR()
            , bgq.vr(), bgq.vS(), bgq.vs(), bgq.vT(), bgq.vt(), bgq.vU(), bgq.vu(), bgq.vV(), bgq.vv(), bgq.vW(), bgq.vw()
            , bgq.vX(), bgq.vx(), bgq.vY(), bgq.vy(), bgq.vZ(), bgq.vz(), bgq.WA(), bgq.Wa(), bgq.WB(), bgq.Wb(), bgq.WC()
            , bgq.Wc(), bgq.WD(), bgq.Wd(), bgq.WE(), bgq.We(), bgq.WF(), bgq.Wf(), bgq.WG(), bgq.Wg(), bgq.WH(), bgq.Wh()
            , bgq.WI(), bgq.Wi(), bgq.WJ(), bgq.Wj(), bgq.WK(), bgq.Wk(), bgq.WL(), bgq.Wl(), bgq.WM(), bgq.Wm(), bgq.WN()
            , bgq.Wn(), bgq.WO(), bgq.Wo(), bgq.WP(), bgq.Wp(), bgq.Vf(), bgq.VE(), bgq.VH(), bgq.WQ(), bgq.Wq(), bgq.WR()
            , bgq.Wr(), bgq.WS(), bgq.Ws(), bgq.WT(), bgq.Wt(), bgq.VC(), bgq.Vh(), bgq.VJ(), bgq.WU(), bgq.Wu(), bgq.WV()
            , bgq.Wv(), bgq.WW(), bgq.Ww(), bgq.WX(), bgq.Wx(), bgq.WY(), bgq.Wy(), bgq.WZ(), bgq.Wz(), bgq.wA(), bgq.wa()
            , bgq.wB(), bgq.wb(), bgq.wC(), bgq.wc(), bgq.wD(), bgq.wd(), bgq.wE(), bgq.we(), bgq.wF(), bgq.wf(), bgq.wG()
            , bgq.wg(), bgq.wH(), bgq.wh(), bgq.wI(), bgq.wi(), bgq.wJ(), bgq.wj(), bgq.wK(), bgq.wk(), bgq.wL(), bgq.wl()
            , bgq.wM(), bgq.wm(), bgq.wN(), bgq.wn(), bgq.wO(), bgq.wo(), bgq.wP(), bgq.wp(), bgq.wQ(), bgq.wq(), bgq.wR()
            , bgq.wr(), bgq.wS(), bgq.ws(), bgq.wT(), bgq.wt()};

        /* This charset is Type 1 Expert Subset */
        public string[] ExpertSubsetCharset = new string[]{bgq.tX(), bgq.tx(), bgq.VY(), bgq.Vy(), bgq.vA(), bgq.va()
            , bgq.vB(), bgq.vb(), bgq.Ud(), bgq.UE(), bgq.Ue(), bgq.uf(), bgq.vC(), bgq.vc(), bgq.vD(), bgq.vd(), bgq.vE()
            , bgq.ve(), bgq.vF(), bgq.vf(), bgq.vG(), bgq.vg(), bgq.Uk(), bgq.UL(), bgq.vH(), bgq.vh(), bgq.vI(), bgq.vJ()
            , bgq.vj(), bgq.vK(), bgq.vk(), bgq.vL(), bgq.vl(), bgq.vM(), bgq.vm(), bgq.vN(), bgq.vn(), bgq.vO(), bgq.vo()
            , bgq.vP(), bgq.vp(), bgq.uK(), bgq.uk(), bgq.vQ(), bgq.vq(), bgq.vR(), bgq.vr(), bgq.vs(), bgq.Wg(), bgq.WH()
            , bgq.Wh(), bgq.WJ(), bgq.Wn(), bgq.WO(), bgq.Vf(), bgq.VE(), bgq.VH(), bgq.Wq(), bgq.WR(), bgq.Wr(), bgq.WS()
            , bgq.Ws(), bgq.WT(), bgq.Wt(), bgq.VC(), bgq.Vh(), bgq.VJ(), bgq.WU(), bgq.Wu(), bgq.WV(), bgq.Wv(), bgq.WW()
            , bgq.Ww(), bgq.WX(), bgq.Wx(), bgq.WY(), bgq.Wy(), bgq.WZ(), bgq.Wz(), bgq.wA(), bgq.wa(), bgq.wB(), bgq.wb()
            , bgq.wC(), bgq.wc(), bgq.wD(), bgq.wd()};
    }
}

/*
 * Holds static helpers used across the engine: a table of named character entities, built once in
 * the static constructor and read by the entity decoders and lookups; parsers for page-scope
 * strings; HSL-to-RGB conversion; runtime version checks; number and byte-size formatting; and
 * stream reading. The table maps each name to a code point, and some numeric codes to other code
 * points. AddEntity keeps maxEntityLen in step with the longest name, and that length sets the
 * look-ahead window that ReplaceEntities and ReplaceSvgEntities hand to GetEntity. Entries put
 * straight into entities, not through AddEntity, leave that window unchanged. The three page-scope
 * methods share one token grammar split on Cn(): plain numbers, dash ranges, numbers ending in
 * eY(), and the keywords ew(), eX() and ex().
 */
using System;
using System.Collections.Generic;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Text;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Util
{
    /// <summary>
    /// Utility class with only static members and no per-instance state.
    /// </summary>
    public class Commons
    {
        /// <summary>
        /// Symbols for the root locale, so formatted numbers do not vary with the machine's default
        /// locale.
        /// </summary>
        private static readonly DecimalFormatSymbols rootSymbols = new DecimalFormatSymbols(Locale.ROOT);
        /// <summary>
        /// Each thread lazily builds its own DecimalFormat from the BiJ() pattern, because one
        /// DecimalFormat instance must not be shared by threads formatting at once. FormatDouble
        /// reads it.
        /// </summary>
        private static readonly ThreadLocal<DecimalFormat> doubleFormat = ThreadLocal.WithInitial(() => new DecimalFormat(baa.bgq.BiJ(), rootSymbols));

        /// <summary>
        /// Holds two kinds of keys. String names map to a boxed code point. Boxed integer codes map
        /// to a different code point; AddEntity adds these only when its two codes differ.
        /// GetEntity walks only the string keys, while CharToCodepoint and the numeric branch of
        /// ReplaceEntities use the integer keys.
        /// </summary>
        public static readonly HashMap<object, object> entities = new HashMap<object, object>();

        /// <summary>
        /// Length of the longest name passed to AddEntity. The replace methods read exactly this
        /// many characters after each '&amp;' when probing for a name, so it must be filled in
        /// before they run.
        /// </summary>
        public static int maxEntityLen = 0;

        /// <summary>
        /// Field initializers run before this body, so entities already exists when the
        /// registrations start. Registering the same key twice keeps the later value.
        /// </summary>
        static Commons()
        {
            // Most entries pass the same code twice, which stores only the name key.
            AddEntity(baa.bgq.eu(), 39, 39);
            AddEntity(baa.bgq.Fb(), 160, 160);
            AddEntity(baa.bgq.FC(), 161, 161);
            AddEntity(baa.bgq.Fc(), 162, 162);
            AddEntity(baa.bgq.FD(), 163, 163);
            AddEntity(baa.bgq.Fd(), 164, 164);
            AddEntity(baa.bgq.FE(), 165, 165);
            AddEntity(baa.bgq.Fe(), 166, 166);
            AddEntity(baa.bgq.FF(), 167, 167);
            AddEntity(baa.bgq.Ff(), 168, 168);
            AddEntity(baa.bgq.FG(), 169, 169);
            AddEntity(baa.bgq.Fg(), 170, 170);
            AddEntity(baa.bgq.FH(), 171, 171);
            AddEntity(baa.bgq.Fh(), 172, 172);
            AddEntity(baa.bgq.FI(), 173, 173);
            AddEntity(baa.bgq.Fi(), 174, 174);
            AddEntity(baa.bgq.FJ(), 175, 175);
            AddEntity(baa.bgq.Bm(), 176, 176);
            AddEntity(baa.bgq.Fj(), 177, 177);
            AddEntity(baa.bgq.FK(), 178, 178);
            AddEntity(baa.bgq.Fk(), 179, 179);
            AddEntity(baa.bgq.FL(), 180, 180);
            AddEntity(baa.bgq.Fl(), 181, 181);
            AddEntity(baa.bgq.FM(), 182, 182);
            AddEntity(baa.bgq.Fm(), 183, 183);
            AddEntity(baa.bgq.FN(), 184, 184);
            AddEntity(baa.bgq.Fn(), 185, 185);
            AddEntity(baa.bgq.FO(), 186, 186);
            AddEntity(baa.bgq.Fo(), 187, 187);
            AddEntity(baa.bgq.FP(), 188, 188);
            AddEntity(baa.bgq.Fp(), 189, 189);
            AddEntity(baa.bgq.FQ(), 190, 190);
            AddEntity(baa.bgq.Fq(), 191, 191);
            AddEntity(baa.bgq.FR(), 192, 192);
            AddEntity(baa.bgq.Fr(), 193, 193);
            AddEntity(baa.bgq.FS(), 194, 194);
            AddEntity(baa.bgq.Fs(), 195, 195);
            AddEntity(baa.bgq.FT(), 196, 196);
            AddEntity(baa.bgq.Ft(), 197, 197);
            AddEntity(baa.bgq.FU(), 198, 198);
            AddEntity(baa.bgq.Fu(), 199, 199);
            AddEntity(baa.bgq.FV(), 200, 200);
            AddEntity(baa.bgq.Fv(), 201, 201);
            AddEntity(baa.bgq.FW(), 202, 202);
            AddEntity(baa.bgq.Fw(), 203, 203);
            AddEntity(baa.bgq.FX(), 204, 204);
            AddEntity(baa.bgq.Fx(), 205, 205);
            AddEntity(baa.bgq.FY(), 206, 206);
            AddEntity(baa.bgq.Fy(), 207, 207);
            AddEntity(baa.bgq.FZ(), 208, 208);
            AddEntity(baa.bgq.Fz(), 209, 209);
            AddEntity(baa.bgq.fA(), 210, 210);
            AddEntity(baa.bgq.fa(), 211, 211);
            AddEntity(baa.bgq.fB(), 212, 212);
            AddEntity(baa.bgq.fb(), 213, 213);
            AddEntity(baa.bgq.fC(), 214, 214);
            AddEntity(baa.bgq.fc(), 215, 215);
            AddEntity(baa.bgq.fD(), 216, 216);
            AddEntity(baa.bgq.fd(), 217, 217);
            AddEntity(baa.bgq.fE(), 218, 218);
            AddEntity(baa.bgq.fe(), 219, 219);
            AddEntity(baa.bgq.fF(), 220, 220);
            AddEntity(baa.bgq.ff(), 221, 221);
            AddEntity(baa.bgq.fG(), 222, 222);
            AddEntity(baa.bgq.fg(), 223, 223);
            AddEntity(baa.bgq.fH(), 224, 224);
            AddEntity(baa.bgq.fh(), 225, 225);
            AddEntity(baa.bgq.fI(), 226, 226);
            AddEntity(baa.bgq.fi(), 227, 227);
            AddEntity(baa.bgq.fJ(), 228, 228);
            AddEntity(baa.bgq.fj(), 229, 229);
            AddEntity(baa.bgq.fK(), 230, 230);
            AddEntity(baa.bgq.fk(), 231, 231);
            AddEntity(baa.bgq.fL(), 232, 232);
            AddEntity(baa.bgq.fl(), 233, 233);
            AddEntity(baa.bgq.fM(), 234, 234);
            AddEntity(baa.bgq.fm(), 235, 235);
            AddEntity(baa.bgq.fN(), 236, 236);
            AddEntity(baa.bgq.fn(), 237, 237);
            AddEntity(baa.bgq.fO(), 238, 238);
            AddEntity(baa.bgq.fo(), 239, 239);
            AddEntity(baa.bgq.fP(), 240, 240);
            AddEntity(baa.bgq.fp(), 241, 241);
            AddEntity(baa.bgq.fQ(), 242, 242);
            AddEntity(baa.bgq.fq(), 243, 243);
            AddEntity(baa.bgq.fR(), 244, 244);
            AddEntity(baa.bgq.fr(), 245, 245);
            AddEntity(baa.bgq.fS(), 246, 246);
            AddEntity(baa.bgq.fs(), 247, 247);
            AddEntity(baa.bgq.fT(), 248, 248);
            AddEntity(baa.bgq.ft(), 249, 249);
            AddEntity(baa.bgq.fU(), 250, 250);
            AddEntity(baa.bgq.fu(), 251, 251);
            AddEntity(baa.bgq.fV(), 252, 252);
            AddEntity(baa.bgq.fv(), 253, 253);
            AddEntity(baa.bgq.fW(), 254, 254);
            AddEntity(baa.bgq.fw(), 255, 255);
            // Here the codes differ, so besides the name, integer key 131 is stored and maps to
            // 402. CharToCodepoint(131) then returns 402, and a numeric reference to 131 decodes
            // as 402 in ReplaceEntities.
            AddEntity(baa.bgq.fX(), 131, 402);
            AddEntity(baa.bgq.fx(), 913, 913);
            AddEntity(baa.bgq.fY(), 914, 914);
            AddEntity(baa.bgq.fy(), 915, 915);
            AddEntity(baa.bgq.fZ(), 916, 916);
            AddEntity(baa.bgq.fz(), 917, 917);
            AddEntity(baa.bgq.GA(), 918, 918);
            AddEntity(baa.bgq.Ga(), 919, 919);
            AddEntity(baa.bgq.GB(), 920, 920);
            AddEntity(baa.bgq.Gb(), 921, 921);
            AddEntity(baa.bgq.GC(), 922, 922);
            AddEntity(baa.bgq.Gc(), 923, 923);
            AddEntity(baa.bgq.GD(), 924, 924);
            AddEntity(baa.bgq.Gd(), 925, 925);
            AddEntity(baa.bgq.GE(), 926, 926);
            AddEntity(baa.bgq.Ge(), 927, 927);
            AddEntity(baa.bgq.GF(), 928, 928);
            AddEntity(baa.bgq.Gf(), 929, 929);
            AddEntity(baa.bgq.GG(), 931, 931);
            AddEntity(baa.bgq.Gg(), 932, 932);
            AddEntity(baa.bgq.GH(), 933, 933);
            AddEntity(baa.bgq.Gh(), 934, 934);
            AddEntity(baa.bgq.GI(), 935, 935);
            AddEntity(baa.bgq.Gi(), 936, 936);
            AddEntity(baa.bgq.GJ(), 937, 937);
            AddEntity(baa.bgq.Gj(), 945, 945);
            AddEntity(baa.bgq.GK(), 946, 946);
            AddEntity(baa.bgq.Gk(), 947, 947);
            AddEntity(baa.bgq.GL(), 948, 948);
            AddEntity(baa.bgq.Gl(), 949, 949);
            AddEntity(baa.bgq.GM(), 950, 950);
            AddEntity(baa.bgq.Gm(), 951, 951);
            AddEntity(baa.bgq.GN(), 952, 952);
            AddEntity(baa.bgq.Gn(), 953, 953);
            AddEntity(baa.bgq.GO(), 954, 954);
            AddEntity(baa.bgq.Go(), 955, 955);
            AddEntity(baa.bgq.GP(), 956, 956);
            AddEntity(baa.bgq.Gp(), 957, 957);
            AddEntity(baa.bgq.GQ(), 958, 958);
            AddEntity(baa.bgq.Gq(), 959, 959);
            AddEntity(baa.bgq.GR(), 960, 960);
            AddEntity(baa.bgq.Gr(), 961, 961);
            AddEntity(baa.bgq.GS(), 962, 962);
            AddEntity(baa.bgq.Gs(), 963, 963);
            AddEntity(baa.bgq.GT(), 964, 964);
            AddEntity(baa.bgq.Gt(), 965, 965);
            AddEntity(baa.bgq.GU(), 966, 966);
            AddEntity(baa.bgq.Gu(), 967, 967);
            AddEntity(baa.bgq.GV(), 968, 968);
            AddEntity(baa.bgq.Gv(), 969, 969);
            AddEntity(baa.bgq.GW(), 977, 977);
            AddEntity(baa.bgq.Gw(), 978, 978);
            AddEntity(baa.bgq.GX(), 982, 982);
            AddEntity(baa.bgq.Gx(), 149, 8226);
            AddEntity(baa.bgq.GY(), 133, 8230);
            AddEntity(baa.bgq.Gy(), 8242, 8242);
            AddEntity(baa.bgq.GZ(), 8243, 8243);
            AddEntity(baa.bgq.Gz(), 8254, 8254);
            AddEntity(baa.bgq.gA(), 8260, 8260);
            AddEntity(baa.bgq.ga(), 8472, 8472);
            AddEntity(baa.bgq.gB(), 8465, 8465);
            AddEntity(baa.bgq.gb(), 8476, 8476);
            AddEntity(baa.bgq.gC(), 153, 8482);
            AddEntity(baa.bgq.gc(), 8501, 8501);
            AddEntity(baa.bgq.gD(), 8592, 8592);
            AddEntity(baa.bgq.gd(), 8593, 8593);
            AddEntity(baa.bgq.gE(), 8594, 8594);
            AddEntity(baa.bgq.ge(), 8595, 8595);
            AddEntity(baa.bgq.gF(), 8596, 8596);
            AddEntity(baa.bgq.gf(), 8629, 8629);
            AddEntity(baa.bgq.gG(), 8656, 8656);
            AddEntity(baa.bgq.gg(), 8657, 8657);
            AddEntity(baa.bgq.gH(), 8658, 8658);
            AddEntity(baa.bgq.gh(), 8659, 8659);
            AddEntity(baa.bgq.gI(), 8660, 8660);
            AddEntity(baa.bgq.gi(), 8704, 8704);
            AddEntity(baa.bgq.gJ(), 8706, 8706);
            AddEntity(baa.bgq.gj(), 8707, 8707);
            AddEntity(baa.bgq.Dw(), 8709, 8709);
            AddEntity(baa.bgq.gK(), 8711, 8711);
            AddEntity(baa.bgq.gk(), 8712, 8712);
            AddEntity(baa.bgq.gL(), 8713, 8713);
            AddEntity(baa.bgq.gl(), 8715, 8715);
            AddEntity(baa.bgq.gM(), 8719, 8719);
            AddEntity(baa.bgq.gm(), 8721, 8721);
            AddEntity(baa.bgq.gN(), 8722, 8722);
            AddEntity(baa.bgq.gn(), 8727, 8727);
            AddEntity(baa.bgq.gO(), 8730, 8730);
            AddEntity(baa.bgq.go(), 8733, 8733);
            AddEntity(baa.bgq.gP(), 8734, 8734);
            AddEntity(baa.bgq.gp(), 8736, 8736);
            AddEntity(baa.bgq.gQ(), 8743, 8743);
            AddEntity(baa.bgq.gq(), 8744, 8744);
            AddEntity(baa.bgq.gR(), 8745, 8745);
            AddEntity(baa.bgq.gr(), 8746, 8746);
            AddEntity(baa.bgq.gS(), 8747, 8747);
            AddEntity(baa.bgq.gs(), 8756, 8756);
            AddEntity(baa.bgq.gT(), 8764, 8764);
            AddEntity(baa.bgq.gt(), 8773, 8773);
            AddEntity(baa.bgq.gU(), 8776, 8776);
            AddEntity(baa.bgq.gu(), 8800, 8800);
            AddEntity(baa.bgq.gV(), 8801, 8801);
            AddEntity(baa.bgq.gv(), 8804, 8804);
            AddEntity(baa.bgq.gW(), 8805, 8805);
            AddEntity(baa.bgq.gw(), 8834, 8834);
            AddEntity(baa.bgq.gX(), 8835, 8835);
            AddEntity(baa.bgq.gx(), 8836, 8836);
            AddEntity(baa.bgq.gY(), 8838, 8838);
            AddEntity(baa.bgq.gy(), 8839, 8839);
            AddEntity(baa.bgq.gZ(), 8853, 8853);
            AddEntity(baa.bgq.gz(), 8855, 8855);
            AddEntity(baa.bgq.HA(), 8869, 8869);
            AddEntity(baa.bgq.Ha(), 8901, 8901);
            AddEntity(baa.bgq.HB(), 8968, 8968);
            AddEntity(baa.bgq.Hb(), 8969, 8969);
            AddEntity(baa.bgq.HC(), 8970, 8970);
            AddEntity(baa.bgq.Hc(), 8971, 8971);
            AddEntity(baa.bgq.HD(), 9001, 9001);
            AddEntity(baa.bgq.Hd(), 9002, 9002);
            AddEntity(baa.bgq.HE(), 9674, 9674);
            AddEntity(baa.bgq.He(), 9824, 9824);
            AddEntity(baa.bgq.HF(), 9827, 9827);
            AddEntity(baa.bgq.Hf(), 9829, 9829);
            AddEntity(baa.bgq.HG(), 9830, 9830);
            // These four names and the one registered first for code 39 are the five that
            // IsKeptInXmlMode accepts, so the XML-mode decoders leave them encoded.
            AddEntity(baa.bgq.eU(), 34, 34);
            AddEntity(baa.bgq.eT(), 38, 38);
            AddEntity(baa.bgq.es(), 60, 60);
            AddEntity(baa.bgq.et(), 62, 62);
            AddEntity(baa.bgq.Hg(), 140, 338);
            AddEntity(baa.bgq.HH(), 156, 339);
            AddEntity(baa.bgq.Hh(), 138, 352);
            AddEntity(baa.bgq.HI(), 154, 353);
            AddEntity(baa.bgq.Hi(), 159, 376);
            AddEntity(baa.bgq.HJ(), 136, 710);
            AddEntity(baa.bgq.Hj(), 152, 732);
            AddEntity(baa.bgq.HK(), 8194, 8194);
            AddEntity(baa.bgq.Hk(), 8195, 8195);
            AddEntity(baa.bgq.HL(), 8201, 8201);
            AddEntity(baa.bgq.Hl(), 8204, 8204);
            AddEntity(baa.bgq.HM(), 8205, 8205);
            // Two distinct names both map to 32 here.
            AddEntity(baa.bgq.Hm(), 32, 32);
            AddEntity(baa.bgq.HN(), 32, 32);
            AddEntity(baa.bgq.Hn(), 150, 8211);
            AddEntity(baa.bgq.HO(), 151, 8212);
            AddEntity(baa.bgq.Ho(), 145, 8216);
            AddEntity(baa.bgq.HP(), 146, 8217);
            AddEntity(baa.bgq.Hp(), 130, 8218);
            AddEntity(baa.bgq.HQ(), 147, 8220);
            AddEntity(baa.bgq.Hq(), 148, 8221);
            AddEntity(baa.bgq.HR(), 132, 8222);
            AddEntity(baa.bgq.Hr(), 134, 8224);
            AddEntity(baa.bgq.HS(), 135, 8225);
            AddEntity(baa.bgq.Hs(), 137, 8240);
            AddEntity(baa.bgq.HT(), 139, 8249);
            AddEntity(baa.bgq.Ht(), 155, 8250);
            AddEntity(baa.bgq.HU(), 128, 8364);
            AddEntity(baa.bgq.Hu(), 350, 350);
            AddEntity(baa.bgq.HV(), 351, 351);
            AddEntity(baa.bgq.Hv(), 354, 354);
            AddEntity(baa.bgq.HW(), 355, 355);
        }

        public static string ReplaceString(string string_, string target, string replacement)
        {
            // Any null argument makes this return the first argument untouched, so a null target
            // or replacement is a no-op, not an error.
            if (string_ == null || target == null || replacement == null)
            {
                return string_;
            }
            return JString.Replace(string_, target, replacement);
        }

        /// <summary>
        /// Keeps characters from '!' through 'z'. Every other character is written as '#' followed
        /// by two hex digits of its low byte. A space (32) becomes #20, and code 5 becomes #05
        /// after the zero padding. A character above 255 loses its high byte, so 0x2620 also
        /// becomes #20. '{' through '~' are escaped too. A null input is returned as null.
        /// </summary>
        public static string EscapeNonLatin(string string_)
        {
            if (string_ == null)
            {
                return string_;
            }
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < JString.Length(string_); i++)
            {
                char c = JString.CharAt(string_, i);
                if (c < '!' || c > 'z')
                {
                    string text = JInteger.ToHexString(255 & c);
                    stringBuilder.Append('#');
                    if (JString.Length(text) == 1)
                    {
                        stringBuilder.Append('0');
                    }
                    stringBuilder.Append(text);
                }
                else
                {
                    stringBuilder.Append(c);
                }
            }
            return ((object)stringBuilder).ToString();
        }

        /// <summary>
        /// Keeps '!' through '~' and writes each other character as eS(), then its full decimal
        /// code, then cP(). Unlike EscapeNonLatin, no bits are dropped, so code 8364 is written as
        /// 8364. A null input is returned as null.
        /// </summary>
        public static string EscapeNonLatinForHtml(string string_)
        {
            if (string_ == null)
            {
                return string_;
            }
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < JString.Length(string_); i++)
            {
                char c = JString.CharAt(string_, i);
                if (c < '!' || c > '~')
                {
                    stringBuilder.Append(baa.bgq.eS()).Append((int)c).Append(baa.bgq.cP());
                }
                else
                {
                    stringBuilder.Append(c);
                }
            }
            return ((object)stringBuilder).ToString();
        }

        /// <summary>
        /// True only for the five names registered for codes 60, 38, 62, 34 and 39 (es, eT, et, eU
        /// and eu). The XML-mode decoders write these back instead of decoding them.
        /// </summary>
        private static bool IsKeptInXmlMode(string entity)
        {
            if (!JString.Equals(baa.bgq.es(), entity) && !JString.Equals(baa.bgq.eT(), entity) && !JString.Equals(baa.bgq.et(), entity) && !JString.Equals(baa.bgq.eU(), entity) && !JString.Equals(baa.bgq.eu(), entity))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Casting to sbyte keeps only the low 8 bits, so 8211 (hex 2013) becomes 0x13. That one
        /// byte is decoded with charset eV(), then the text is encoded and decoded again with
        /// charset aU(). Returns null when either charset is unsupported.
        /// </summary>
        private static string DecodeSingleByte(int code)
        {
            sbyte[] bytes = new sbyte[1] { (sbyte)code };
            try
            {
                return JString.NewString(JString.GetBytes(JString.NewString(bytes, baa.bgq.eV()), baa.bgq.aU()), baa.bgq.aU());
            }
            catch (UnsupportedEncodingException)
            {
                return null;
            }
        }

        /// <summary>
        /// Works like ReplaceEntities in XML mode. The five names from IsKeptInXmlMode and any text
        /// starting with ev() are written back as '&amp;', the text and ';'. Other known names are
        /// decoded through DecodeSingleByte. Anything unresolved keeps its '&amp;' literally. A
        /// null body, or one with no '&amp;', is returned as is.
        /// </summary>
        public static string ReplaceSvgEntities(string body)
        {
            if (body == null)
            {
                return body;
            }
            StringBuilder stringBuilder = new StringBuilder();
            int num = JString.IndexOf(body, '&');
            if (num < 0)
            {
                return body;
            }
            // num is the current '&' and num2 the index of the last input character already
            // consumed, so each round first copies body from num2+1 up to num.
            int num2 = -1;
            while (num != -1)
            {
                string value = JString.Substring(body, num2 + 1, num);
                stringBuilder.Append(value);
                // Fast path, taken only when at least maxEntityLen characters follow the '&':
                // GetEntity looks for a registered name followed by cP() at the start of that
                // window. GetEntity returns only keys of entities, so the lookup below finds a
                // value.
                if (num + maxEntityLen + 1 <= JString.Length(body))
                {
                    string entity = GetEntity(JString.Substring(body, num + 1, num + maxEntityLen + 1));
                    if (entity != null && !IsKeptInXmlMode(entity))
                    {
                        int? num3 = (int?)entities.Get((object)entity);
                        if (!num3.HasValue)
                        {
                            throw new NumberFormatException();
                        }
                        stringBuilder.Append(DecodeSingleByte(JNumber.IntValue((object)num3)));
                        // num2 lands on the character right after the name, so the next copy skips
                        // that character. One more character is skipped when the window reaches
                        // the end of body or the character just past the window is ';'.
                        num2 = num + JString.Length(entity) + 1;
                        if (num + maxEntityLen + 1 == JString.Length(body) || JString.CharAt(body, num + maxEntityLen + 1) == ';')
                        {
                            num2++;
                        }
                        num = JString.IndexOf(body, '&', num2 + 1);
                        continue;
                    }
                }
                // Slow path: the candidate is the text up to the next ';'. If no ';' is left, the
                // '&' is copied and num2 = num makes the next copy resume right after it, so the
                // rest stays literal.
                num2 = JString.IndexOf(body, ';', num + 1);
                if (num2 < 0)
                {
                    stringBuilder.Append('&');
                    num2 = num;
                }
                else
                {
                    string entity2 = JString.Substring(body, num + 1, num2);
                    try
                    {
                        // A candidate that contains another '&', or is longer than any registered
                        // name, goes through the NumberFormatException handler, which writes the
                        // '&' and resumes right after it.
                        if (JString.IndexOf(entity2, '&') >= 0 || JString.Length(entity2) > maxEntityLen)
                        {
                            throw new NumberFormatException();
                        }
                        if (JString.StartsWith(entity2, baa.bgq.ev()) || IsKeptInXmlMode(entity2))
                        {
                            stringBuilder.Append('&');
                            stringBuilder.Append(entity2);
                            // num advances here and the bottom of the loop is skipped, so num2
                            // still points at the ';' just written back.
                            num = JString.IndexOf(body, '&', num2 + 1);
                            stringBuilder.Append(';');
                            continue;
                        }
                        // Only named lookup happens here. Text starting with ev() was already
                        // written back above, so this method has no numeric decoding.
                        int? num4 = (int?)entities.Get((object)entity2);
                        if (!num4.HasValue)
                        {
                            throw new NumberFormatException();
                        }
                        int num5 = JNumber.IntValue((object)num4);
                        stringBuilder.Append(DecodeSingleByte(num5));
                    }
                    catch (NumberFormatException)
                    {
                        stringBuilder.Append('&');
                        num2 = num;
                    }
                }
                num = JString.IndexOf(body, '&', num2 + 1);
            }
            // Copies whatever follows the last consumed character; when no entity was consumed
            // this is everything after the last kept '&'.
            stringBuilder.Append(JString.Substring(body, num2 + 1));
            return ((object)stringBuilder).ToString();
        }

        /// <summary>
        /// Decodes named and numeric entities. Text after an '&amp;' that cannot be resolved is
        /// kept literally. In xmlMode the names accepted by IsKeptInXmlMode and all numeric
        /// references stay encoded, and named entities are emitted through DecodeSingleByte rather
        /// than as a raw char.
        /// </summary>
        public static string ReplaceEntities(string body, bool xmlMode)
        {
            if (body == null)
            {
                return body;
            }
            StringBuilder stringBuilder = new StringBuilder();
            // num and num2 work as in ReplaceSvgEntities: num is the current '&', num2 the last
            // consumed index, and each round copies the gap between them first.
            int num = JString.IndexOf(body, '&');
            if (num < 0)
            {
                return body;
            }
            int num2 = -1;
            while (num != -1)
            {
                string value = JString.Substring(body, num2 + 1, num);
                stringBuilder.Append(value);
                // Fast path when maxEntityLen characters follow the '&'. Outside XML mode, every
                // name found here is decoded. In XML mode the five kept names fall through to the
                // slow path, which writes them back.
                if (num + maxEntityLen + 1 <= JString.Length(body))
                {
                    string entity = GetEntity(JString.Substring(body, num + 1, num + maxEntityLen + 1));
                    if (entity != null && (!xmlMode || !IsKeptInXmlMode(entity)))
                    {
                        int? num3 = (int?)entities.Get((object)entity);
                        if (!num3.HasValue)
                        {
                            throw new NumberFormatException();
                        }
                        if (xmlMode)
                        {
                            stringBuilder.Append(DecodeSingleByte(JNumber.IntValue((object)num3)));
                        }
                        else
                        {
                            // Outside XML mode the code point is appended directly as a char; for
                            // example, the name registered for 8364 yields char 8364.
                            stringBuilder.Append((char)JNumber.IntValue((object)num3));
                        }
                        // num2 lands just past the name, plus one more when the window reaches the
                        // end of body or is followed by ';'; the next copy starts after num2.
                        num2 = num + JString.Length(entity) + 1;
                        if (num + maxEntityLen + 1 == JString.Length(body) || JString.CharAt(body, num + maxEntityLen + 1) == ';')
                        {
                            num2++;
                        }
                        num = JString.IndexOf(body, '&', num2 + 1);
                        continue;
                    }
                }
                // Slow path: the candidate runs to the next ';'. With none left, the '&' is kept
                // and copying resumes after it.
                num2 = JString.IndexOf(body, ';', num + 1);
                if (num2 < 0)
                {
                    stringBuilder.Append('&');
                    num2 = num;
                }
                else
                {
                    string entity2 = JString.Substring(body, num + 1, num2);
                    try
                    {
                        // Candidates with another '&' or longer than maxEntityLen are rejected
                        // through the handler, which keeps the '&' literally.
                        if (JString.IndexOf(entity2, '&') >= 0 || JString.Length(entity2) > maxEntityLen)
                        {
                            throw new NumberFormatException();
                        }
                        // In XML mode, numeric references and the five kept names are written back
                        // unchanged, and the loop skips its bottom step so num2 stays on the ';'.
                        if (xmlMode && (JString.StartsWith(entity2, baa.bgq.ev()) || IsKeptInXmlMode(entity2)))
                        {
                            stringBuilder.Append('&');
                            stringBuilder.Append(entity2);
                            num = JString.IndexOf(body, '&', num2 + 1);
                            stringBuilder.Append(';');
                            continue;
                        }
                        int num4;
                        // A candidate starting with ev() is numeric. When it also starts with
                        // eW(), the digits after the first two characters are read in base 16;
                        // otherwise those after the first character are read in base 10. A parse
                        // failure lands in the handler and keeps the text literally. The parsed
                        // code then goes through the integer keys of entities, so a reference to
                        // 150 yields char 8211 while 65 stays 65.
                        if (JString.StartsWith(entity2, baa.bgq.ev()))
                        {
                            if (JString.StartsWith(entity2, baa.bgq.eW()))
                            {
                                num4 = JInteger.ParseInt(JString.Substring(entity2, 2), 16);
                            }
                            else
                            {
                                num4 = JInteger.ParseInt(JString.Substring(entity2, 1));
                            }
                            int? num5 = (int?)entities.Get((object)JInteger.ValueOf(num4));
                            if (num5.HasValue)
                            {
                                num4 = JNumber.IntValue((object)num5);
                            }
                        }
                        else
                        {
                            // A name with no entry counts as unresolved and is kept literally
                            // through the handler.
                            int? num6 = (int?)entities.Get((object)entity2);
                            if (!num6.HasValue)
                            {
                                throw new NumberFormatException();
                            }
                            num4 = JNumber.IntValue((object)num6);
                        }
                        stringBuilder.Append((char)num4);
                    }
                    catch (NumberFormatException)
                    {
                        stringBuilder.Append('&');
                        num2 = num;
                    }
                }
                num = JString.IndexOf(body, '&', num2 + 1);
            }
            stringBuilder.Append(JString.Substring(body, num2 + 1));
            return ((object)stringBuilder).ToString();
        }

        /// <summary>
        /// Returns true when pageNum is selected by scope, with maxPage as the last page. A null
        /// scope, or one whose trimmed text equals M(), selects every page. Otherwise result means
        /// "excluded" until the final negation: the first pass clears it on a number, range or
        /// open-bound match, the second applies the parity keywords, and ex() rejects maxPage.
        /// </summary>
        public static bool PageInRange(int pageNum, int maxPage, string scope)
        {
            bool result = false;
            if (scope != null && !JString.Equals(baa.bgq.M(), (object)JString.Trim(scope)))
            {
                bool flag = false;
                // StringTokenizer treats each character of Cn() as a delimiter.
                StringTokenizer stringTokenizer = new StringTokenizer(scope, baa.bgq.Cn());
                result = true;
                while (stringTokenizer.HasMoreTokens())
                {
                    string text = JString.Trim(stringTokenizer.NextToken());
                    // Parity keywords are left to the second pass.
                    if (JString.EqualsIgnoreCase(baa.bgq.ew(), text) || JString.EqualsIgnoreCase(baa.bgq.eX(), text))
                    {
                        continue;
                    }
                    if (JString.EqualsIgnoreCase(baa.bgq.ex(), text))
                    {
                        // An ex() token rejects the last page outright.
                        if (pageNum == maxPage)
                        {
                            return false;
                        }
                        continue;
                    }
                    // flag records that some token was not a keyword. Parse failures are
                    // swallowed, so an unreadable token still sets flag but never matches.
                    flag = true;
                    int num = -1;
                    // The dash must come after the first character, so a leading dash is not read
                    // as a range. A token 3-5 matches pages 3, 4 and 5 and stops the scan.
                    if ((num = JString.IndexOf(text, '-')) > 0)
                    {
                        try
                        {
                            string s = JString.Substring(text, 0, num);
                            string s2 = JString.Substring(text, num + 1);
                            int num2 = JInteger.ParseInt(s);
                            int num3 = JInteger.ParseInt(s2);
                            if (num2 <= pageNum && num3 >= pageNum)
                            {
                                result = false;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (JString.EndsWith(text, baa.bgq.eY()))
                    {
                        // A number ending in eY() is an open lower bound: with 7 followed by eY(),
                        // pages 7 and up match.
                        try
                        {
                            if (JInteger.ParseInt(JString.Substring(text, 0, JString.Length(text) - 1)) <= pageNum)
                            {
                                result = false;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            if (JInteger.ParseInt(text) == pageNum)
                            {
                                result = false;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // A fresh tokenizer is needed because the first pass consumed the tokens.
                stringTokenizer = new StringTokenizer(scope, baa.bgq.Cn());
                // If every token was a keyword, no page is excluded by the number checks, so only
                // parity and ex() can reject.
                if (!flag)
                {
                    result = false;
                }
                while (stringTokenizer.HasMoreTokens())
                {
                    string text2 = JString.Trim(stringTokenizer.NextToken());
                    // An ew() token rejects even pages and an eX() token rejects odd ones,
                    // overriding a number match. The loop stops at the first such rejection.
                    if (JString.EqualsIgnoreCase(baa.bgq.ew(), text2) && pageNum % 2 == 0 || JString.EqualsIgnoreCase(baa.bgq.eX(), text2) && pageNum % 2 != 0)
                    {
                        result = true;
                        break;
                    }
                    if (pageNum == maxPage && JString.EqualsIgnoreCase(baa.bgq.ex(), text2))
                    {
                        return false;
                    }
                }
            }
            // Example with scope 3-5 alone: page 4 leaves result false, so the method returns
            // true; page 6 leaves it true, so it returns false.
            return !result;
        }

        /// <summary>
        /// Gives how many pages must be probed to cover every numeric scope: one more than the
        /// largest number in any scope, capped at limit. It returns limit at once when a token is
        /// ew() or eX(), or when a piece fails to parse, since no numeric bound can be derived
        /// then. Null scopes are skipped. An empty collection gives min(limit, 1).
        /// </summary>
        public static int PageScopeProbeLimit(Collection<string> scopes, int limit)
        {
            int num = 0;
            foreach (string item in (IEnumerable<string>)scopes)
            {
                if (item == null)
                {
                    continue;
                }
                StringTokenizer stringTokenizer = new StringTokenizer(item, baa.bgq.Cn());
                while (stringTokenizer.HasMoreTokens())
                {
                    string text = JString.Trim(stringTokenizer.NextToken());
                    if (JString.EqualsIgnoreCase(baa.bgq.ew(), text) || JString.EqualsIgnoreCase(baa.bgq.eX(), text))
                    {
                        return limit;
                    }
                    if (JString.Length(text) == 0 || JString.EqualsIgnoreCase(baa.bgq.ex(), text))
                    {
                        continue;
                    }
                    // A trailing eY() is dropped and the rest is split by bX(), each piece parsed.
                    // If the largest number is 9, the result is 10, or limit when limit is below
                    // 10.
                    string text2 = (JString.EndsWith(text, baa.bgq.eY()) ? JString.Substring(text, 0, JString.Length(text) - 1) : text);
                    foreach (string text3 in JString.Split(text2, baa.bgq.bX(), -1))
                    {
                        try
                        {
                            num = JMath.Max(num, JInteger.ParseInt(JString.Trim(text3)));
                        }
                        catch (NumberFormatException)
                        {
                            return limit;
                        }
                    }
                }
            }
            return JMath.Min(limit, num + 1);
        }

        /// <summary>
        /// Returns the highest page the scope can select. It returns int.MaxValue when the scope is
        /// null, equals M() after trimming, has a valid eY()-suffixed number (no upper bound), or
        /// yields no number above 0. Keyword tokens are skipped. Unparsable tokens print a stack
        /// trace and are skipped.
        /// </summary>
        public static int MaxPageNumInRange(string scope)
        {
            if (scope == null || JString.Equals(baa.bgq.M(), (object)JString.Trim(scope)))
            {
                return int.MaxValue;
            }
            int num = 0;
            StringTokenizer stringTokenizer = new StringTokenizer(scope, baa.bgq.Cn());
            while (stringTokenizer.HasMoreTokens())
            {
                string text = JString.Trim(stringTokenizer.NextToken());
                if (JString.EqualsIgnoreCase(baa.bgq.ew(), text) || JString.EqualsIgnoreCase(baa.bgq.eX(), text) || JString.EqualsIgnoreCase(baa.bgq.ex(), text))
                {
                    continue;
                }
                int num2 = -1;
                if ((num2 = JString.IndexOf(text, '-')) > 0)
                {
                    try
                    {
                        string s = JString.Substring(text, 0, num2);
                        string s2 = JString.Substring(text, num2 + 1);
                        // The start is parsed only so that a malformed range throws and is
                        // skipped; only the end counts toward the maximum.
                        JInteger.ParseInt(s);
                        int num3 = JInteger.ParseInt(s2);
                        num = JMath.Max(num, num3);
                    }
                    catch (Exception t)
                    {
                        JThrowable.PrintStackTrace(t);
                    }
                }
                else
                {
                    if (JString.EndsWith(text, baa.bgq.eY()))
                    {
                        try
                        {
                            JInteger.ParseInt(JString.Substring(text, 0, JString.Length(text) - 1));
                            // An open lower bound means no finite maximum exists.
                            return int.MaxValue;
                        }
                        catch (Exception t2)
                        {
                            JThrowable.PrintStackTrace(t2);
                            continue;
                        }
                    }
                    try
                    {
                        int num4 = JInteger.ParseInt(text);
                        num = JMath.Max(num, num4);
                    }
                    catch (Exception t3)
                    {
                        JThrowable.PrintStackTrace(t3);
                    }
                }
            }
            // 0 means no usable number was found, since the maximum starts at 0 and negative
            // numbers never raise it.
            if (num == 0)
            {
                return int.MaxValue;
            }
            // Lowers the maximum by one when the first matching parity keyword excludes it. A
            // maximum of 10 with an ew() token gives 9, while 9 with ew() stays 9.
            stringTokenizer = new StringTokenizer(scope, baa.bgq.Cn());
            while (stringTokenizer.HasMoreTokens())
            {
                string text2 = JString.Trim(stringTokenizer.NextToken());
                if (JString.EqualsIgnoreCase(baa.bgq.ew(), text2) && num % 2 == 0 || JString.EqualsIgnoreCase(baa.bgq.eX(), text2) && num % 2 != 0)
                {
                    num--;
                    break;
                }
            }
            return num;
        }

        /// <summary>
        /// Converts hue, saturation and lightness on a 0–1 scale to red, green and blue scaled by
        /// 255 through JavaCast.ToInt. With zero saturation, all three equal l, so l = 1 gives 255,
        /// 255, 255. Otherwise q is l(1+s) when l is below 0.5 and l+s−ls from 0.5 on, p = 2l−q,
        /// and the channels sample HueToRgb at h+1/3, h and h−1/3. For h=0, s=1, l=0.5, q=1 and
        /// p=0, giving 255, 0, 0.
        /// </summary>
        public static int[] HslToRgb(float h, float s, float l)
        {
            float num3;
            float num4;
            float num5;
            if (s == 0f)
            {
                num5 = (num4 = (num3 = l));
            }
            else
            {
                float num = ((!(l < 0.5f)) ? (l + s - l * s) : (l * (1f + s)));
                float num2 = 2f * l - num;
                num3 = HueToRgb(num2, num, h + 1f / 3f);
                num4 = HueToRgb(num2, num, h);
                num5 = HueToRgb(num2, num, h - 1f / 3f);
            }
            return new int[3]
            {
                JavaCast.ToInt((double)(num3 * 255f)),
                JavaCast.ToInt((double)(num4 * 255f)),
                JavaCast.ToInt((double)(num5 * 255f))
            };
        }

        /// <summary>
        /// Channel value along the hue circle. t is wrapped by a single step of ±1, so inputs
        /// between −1 and 2 land in 0–1. The value rises linearly from p to q over the first sixth,
        /// holds q until 1/2, falls back to p by 2/3 and stays at p after that.
        /// </summary>
        public static float HueToRgb(float p, float q, float t)
        {
            if (t < 0f)
            {
                t += 1f;
            }
            if (t > 1f)
            {
                t -= 1f;
            }
            if (t < 1f / 6f)
            {
                return p + (q - p) * 6f * t;
            }
            if (t < 0.5f)
            {
                return q;
            }
            if (t < 2f / 3f)
            {
                return p + (q - p) * (2f / 3f - t) * 6f;
            }
            return p;
        }

        /// <summary>
        /// Checks the second version component against 4; IsVersionOlder15 does the same with 5.
        /// </summary>
        public static bool IsVersionOlder14()
        {
            return IsVersionOlder(4);
        }

        public static bool IsVersionOlder15()
        {
            return IsVersionOlder(5);
        }

        /// <summary>
        /// Reads system property BZ(), splits it on the characters of l(), skips the first token
        /// and compares the second as an integer with minorVersionNumber. Returns true when the
        /// second token is smaller. It also returns true when the property or either token is
        /// missing, or when the second token does not parse. A second token of 8 makes
        /// IsVersionOlder(5) false.
        /// </summary>
        public static bool IsVersionOlder(int minorVersionNumber)
        {
            string property = JSystem.GetProperty(baa.bgq.BZ());
            if (property == null)
            {
                return true;
            }
            StringTokenizer stringTokenizer = new StringTokenizer(property, baa.bgq.l());
            if (stringTokenizer.HasMoreTokens())
            {
                stringTokenizer.NextToken();
            }
            else
            {
                return true;
            }
            try
            {
                if (stringTokenizer.HasMoreTokens())
                {
                    if (JInteger.ParseInt(stringTokenizer.NextToken()) < minorVersionNumber)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            catch (NumberFormatException)
            {
                return true;
            }
        }

        public static string FormatDouble(double val)
        {
            // Uses the calling thread's own formatter from doubleFormat.
            return doubleFormat.Get().Format(val);
        }

        /// <summary>
        /// Scales a byte count by powers of 1024. Above 1073741824 it uses ey(), above 1048576
        /// eZ(), and above 1024 ez(), each with a whole part and a fraction text. The bounds are
        /// strict, so 1024 itself and smaller values, including 0 and negatives, print the plain
        /// count followed by Fa(). Exactly 1 returns FA().
        /// </summary>
        public static string FormatDataVolume(long number)
        {
            long num = 1024L;
            long num2 = 1048576L;
            long num3 = 1073741824L;
            string text;
            string text3;
            long num4;
            if (number > num3)
            {
                num4 = number / num3;
                // Hundredths of the top unit: 1.5 times 1073741824 (1610612736) leaves 536870912,
                // and dividing by 10737418 gives 50.
                string text2 = JLong.ToString(number % num3 / (num3 / 100));
                text = baa.bgq.ey();
                text3 = text2;
            }
            else if (number > num2)
            {
                num4 = number / num2;
                // Ten-thousandths of the middle unit, later cut to their first two characters.
                string text4 = JLong.ToString(number % num2 / (num2 / 10000));
                text = baa.bgq.eZ();
                text3 = text4;
            }
            else
            {
                if (number <= num)
                {
                    if (number == 1)
                    {
                        return baa.bgq.FA();
                    }
                    return JLong.ToString(number) + baa.bgq.Fa();
                }
                num4 = number / num;
                // 1024/100 is 10 in integer division, so the remainder is divided by 10. For
                // example, 1536 bytes give whole part 1 and fraction text 51.
                string text5 = JLong.ToString(number % num / (num / 100));
                text = baa.bgq.ez();
                text3 = text5;
            }
            // At most two characters of the fraction text are kept.
            if (JString.Length(text3) > 2)
            {
                text3 = JString.Substring(text3, 0, 2);
            }
            // A fraction equal to FB() is replaced by M(). One ending with FB() keeps only its
            // first character after Cn(). Any other is joined with Cn() as is.
            text3 = (JString.Equals(baa.bgq.FB(), (object)text3) ? baa.bgq.M() : ((!JString.EndsWith(text3, baa.bgq.FB())) ? (baa.bgq.Cn() + text3) : (baa.bgq.Cn() + JString.Substring(text3, 0, 1))));
            return JLong.ToString(num4) + text3 + text;
        }

        /// <summary>
        /// Reads the stream to its end in 16384-byte chunks and returns every byte read. The stream
        /// is left open for the caller, and exceptions from Read are not caught here.
        /// </summary>
        public static sbyte[] GetBytesFromInputStream(InputStream is_)
        {
            ByteArrayOutputStream byteArrayOutputStream = new ByteArrayOutputStream();
            int length;
            sbyte[] buffer = new sbyte[16384];
            while ((length = is_.Read(buffer, 0, buffer.Length)) != -1)
            {
                ((OutputStream)byteArrayOutputStream).Write(buffer, 0, length);
            }
            ((OutputStream)byteArrayOutputStream).Flush();
            return byteArrayOutputStream.ToByteArray();
        }

        /// <summary>
        /// AddEntity(name, 150, 8211) stores name→8211 and integer 150→8211, and raises
        /// maxEntityLen if the name is longer than any before. A repeated key replaces the earlier
        /// value.
        /// </summary>
        public static void AddEntity(string name, int code1, int code2)
        {
            entities.Put(name, JInteger.ValueOf(code2));
            maxEntityLen = JMath.Max(maxEntityLen, JString.Length(name));
            if (code1 != code2)
            {
                entities.Put(JInteger.ValueOf(code1), JInteger.ValueOf(code2));
            }
        }

        /// <summary>
        /// Maps a code registered as code1 to its code2, so 128 returns 8364. Any other code,
        /// including one registered only under a name, is returned unchanged.
        /// </summary>
        public static int CharToCodepoint(int code)
        {
            int? num = (int?)entities.Get((object)JInteger.ValueOf(code));
            if (num.HasValue)
            {
                return JNumber.IntValue((object)num);
            }
            return code;
        }

        /// <summary>
        /// Encodes ch as a single char with charset eR() and returns the first byte as a value from
        /// 0 to 255. The char cast keeps only the low 16 bits of ch. If the charset is unsupported,
        /// ch is returned unchanged.
        /// </summary>
        public static int FromUnicode(int ch)
        {
            string value = JString.NewString(new char[1] { (char)ch });
            try
            {
                sbyte[] bytes = JString.GetBytes(value, baa.bgq.eR());
                return 0xFF & bytes[0];
            }
            catch (UnsupportedEncodingException)
            {
                return ch;
            }
        }

        /// <summary>
        /// Returns the first string key such that pattern starts with that key followed by cP().
        /// Returns null for a null pattern or when nothing matches. Keys are tried in the map's
        /// iteration order, and integer keys are skipped. The scan is linear in the table size, and
        /// the replace methods run it once per '&amp;' that has a full window after it.
        /// </summary>
        public static string GetEntity(string pattern)
        {
            if (pattern != null)
            {
                foreach (object item in (IEnumerable<object>)entities.KeySet())
                {
                    if (item is string && JString.StartsWith(pattern, item.ToString() + baa.bgq.cP()))
                    {
                        return item.ToString();
                    }
                }
            }
            return null;
        }
    }
}

/*
 * Turns HTML character references into text. The static constructor fills two maps once. MAP
 * serves every named lookup, and LEGACY holds a few names that are decoded only when written in
 * full with a trailing semicolon. Decode scans for '&' and hands each candidate to DecodeOne,
 * which either appends the decoded text to the shared builder and reports how many characters it
 * used, or returns 0 so the caller keeps the '&' literally. Numeric references go through
 * FromCodePoint, which substitutes U+FFFD for invalid values and remaps 128–159 through CP1252.
 */
namespace RallaLix.Engine.Html.Engine.Html;

/// <summary>
/// Decodes HTML character references ("entities"): numeric references and a
/// fixed set of named ones.
/// </summary>
public sealed partial class Entities
{
    /// <summary>
    /// Named references keyed by the bare name, each mapped to the text of its code point; filled
    /// by the static constructor and read by Lookup, IsKnown and DecodeOne.
    /// </summary>
    private static readonly RallaLix.Java.Util.Map<string, string> MAP = new RallaLix.Java.Util.HashMap<string, string>(512);

    /// <summary>
    /// Names DecodeOne falls back to only when no prefix of the letter/digit run matched MAP and
    /// the whole run is followed by ';'; Lookup and IsKnown never consult it.
    /// </summary>
    private static readonly RallaLix.Java.Util.Map<string, string> LEGACY = new RallaLix.Java.Util.HashMap<string, string>(8);

    /// <summary>
    /// Replacement code points for numeric references 128 through 159, indexed by cp - 128, so it
    /// must hold exactly 32 entries; for example a reference to 150 reads CP1252[22].
    /// </summary>
    private static readonly int[] CP1252 = { 0x20ac, 0x81, 0x201a, 0x192, 0x201e, 0x2026, 0x2020, 0x2021, 0x2c6, 0x2030, 0x160, 0x2039, 0x152, 0x8d, 0x17d, 0x8f, 0x90, 0x2018, 0x2019, 0x201c, 0x201d, 0x2022, 0x2013, 0x2014, 0x2dc, 0x2122, 0x161, 0x203a, 0x153, 0x9d, 0x17e, 0x178 };

    /// <summary>
    /// Prevents instantiation; the class is used through its static methods.
    /// </summary>
    private Entities()
    {
    }

    /// <summary>
    /// ToChars yields a surrogate pair for code points above U+FFFF, so a stored value can be two
    /// chars long.
    /// </summary>
    private static void Named(string name, int cp)
    {
        MAP.Put(name, RallaLix.Java.Lang.JString.NewString(RallaLix.Java.Lang.JCharacter.ToChars(cp)));
    }

    /// <summary>
    /// Same conversion as Named, but the result is reachable only through DecodeOne's semicolon
    /// fallback.
    /// </summary>
    private static void Legacy(string name, int cp)
    {
        LEGACY.Put(name, RallaLix.Java.Lang.JString.NewString(RallaLix.Java.Lang.JCharacter.ToChars(cp)));
    }

    /// <summary>
    /// Runs once before the class is first used, so both maps are complete before Lookup, IsKnown
    /// or Decode read them; names come from each referenced type's NAME constant and the numbers
    /// are decimal code points.
    /// </summary>
    static Entities()
    {
        Named(Quot.NAME, 34);
        Named(Amp.NAME, 38);
        Named(Apos.NAME, 39);
        Named(Lt.NAME, 60);
        Named(Gt.NAME, 62);
        Named(NBSP.NAME, 160);
        Named(IExcl.NAME, 161);
        Named(CENT.NAME, 162);
        Named(POUND.NAME, 163);
        Named(CURREN.NAME, 164);
        Named(YEN.NAME, 165);
        Named(Brvbar.NAME, 166);
        Named(Sect.NAME, 167);
        Named(Uml.NAME, 168);
        Named(COPY.NAME, 169);
        Named(Ordf.NAME, 170);
        Named(Laquo.NAME, 171);
        Named(Not.NAME, 172);
        Named(Shy.NAME, 173);
        Named(Reg.NAME, 174);
        Named(Macr.NAME, 175);
        Named(Deg.NAME, 176);
        Named(Plusmn.NAME, 177);
        Named(Sup2.NAME, 178);
        Named(Sup3.NAME, 179);
        Named(Acute.NAME, 180);
        Named(Micro.NAME, 181);
        Named(Para.NAME, 182);
        Named(Middot.NAME, 183);
        Named(Cedil.NAME, 184);
        Named(Sup1.NAME, 185);
        Named(Ordm.NAME, 186);
        Named(Raquo.NAME, 187);
        Named(Frac14.NAME, 188);
        Named(Frac12.NAME, 189);
        Named(Frac34.NAME, 190);
        Named(Iquest.NAME, 191);
        Named(AgraveUpper.NAME, 192);
        Named(AacuteUpper.NAME, 193);
        Named(AcircUpper.NAME, 194);
        Named(AtildeUpper.NAME, 195);
        Named(AumlUpper.NAME, 196);
        Named(AringUpper.NAME, 197);
        Named(AEligUpper.NAME, 198);
        Named(CcedilUpper.NAME, 199);
        Named(EgraveUpper.NAME, 200);
        Named(EacuteUpper.NAME, 201);
        Named(EcircUpper.NAME, 202);
        Named(EumlUpper.NAME, 203);
        Named(IgraveUpper.NAME, 204);
        Named(IacuteUpper.NAME, 205);
        Named(IcircUpper.NAME, 206);
        Named(IumlUpper.NAME, 207);
        Named(ETHUpper.NAME, 208);
        Named(NtildeUpper.NAME, 209);
        Named(OgraveUpper.NAME, 210);
        Named(OacuteUpper.NAME, 211);
        Named(OcircUpper.NAME, 212);
        Named(OtildeUpper.NAME, 213);
        Named(OumlUpper.NAME, 214);
        Named(Times.NAME, 215);
        Named(OslashUpper.NAME, 216);
        Named(UgraveUpper.NAME, 217);
        Named(UacuteUpper.NAME, 218);
        Named(UcircUpper.NAME, 219);
        Named(UumlUpper.NAME, 220);
        Named(YacuteUpper.NAME, 221);
        Named(THORNUpper.NAME, 222);
        Named(Szlig.NAME, 223);
        Named(AgraveLower.NAME, 224);
        Named(AacuteLower.NAME, 225);
        Named(AcircLower.NAME, 226);
        Named(AtildeLower.NAME, 227);
        Named(AumlLower.NAME, 228);
        Named(AringLower.NAME, 229);
        Named(AEligLower.NAME, 230);
        Named(CcedilLower.NAME, 231);
        Named(EgraveLower.NAME, 232);
        Named(EacuteLower.NAME, 233);
        Named(EcircLower.NAME, 234);
        Named(EumlLower.NAME, 235);
        Named(IgraveLower.NAME, 236);
        Named(IacuteLower.NAME, 237);
        Named(IcircLower.NAME, 238);
        Named(IumlLower.NAME, 239);
        Named(ETHLower.NAME, 240);
        Named(NtildeLower.NAME, 241);
        Named(OgraveLower.NAME, 242);
        Named(OacuteLower.NAME, 243);
        Named(OcircLower.NAME, 244);
        Named(OtildeLower.NAME, 245);
        Named(OumlLower.NAME, 246);
        Named(Divide.NAME, 247);
        Named(OslashLower.NAME, 248);
        Named(UgraveLower.NAME, 249);
        Named(UacuteLower.NAME, 250);
        Named(UcircLower.NAME, 251);
        Named(UumlLower.NAME, 252);
        Named(YacuteLower.NAME, 253);
        Named(THORNLower.NAME, 254);
        Named(YumlLower.NAME, 255);
        Named(OEligUpper.NAME, 338);
        Named(OEligLower.NAME, 339);
        Named(ScaronUpper.NAME, 352);
        Named(ScaronLower.NAME, 353);
        Named(YumlUpper.NAME, 376);
        Named(FNOF.NAME, 402);
        Named(Circ.NAME, 710);
        Named(Tilde.NAME, 732);
        Named(AlphaUpper.NAME, 913);
        Named(BetaUpper.NAME, 914);
        Named(GammaUpper.NAME, 915);
        Named(DeltaUpper.NAME, 916);
        Named(EpsilonUpper.NAME, 917);
        Named(ZetaUpper.NAME, 918);
        Named(EtaUpper.NAME, 919);
        Named(ThetaUpper.NAME, 920);
        Named(IotaUpper.NAME, 921);
        Named(KappaUpper.NAME, 922);
        Named(LambdaUpper.NAME, 923);
        Named(MuUpper.NAME, 924);
        Named(NuUpper.NAME, 925);
        Named(XiUpper.NAME, 926);
        Named(OmicronUpper.NAME, 927);
        Named(PiUpper.NAME, 928);
        Named(RhoUpper.NAME, 929);
        Named(SigmaUpper.NAME, 931);
        Named(TauUpper.NAME, 932);
        Named(UpsilonUpper.NAME, 933);
        Named(PhiUpper.NAME, 934);
        Named(ChiUpper.NAME, 935);
        Named(PsiUpper.NAME, 936);
        Named(OmegaUpper.NAME, 937);
        Named(AlphaLower.NAME, 945);
        Named(BetaLower.NAME, 946);
        Named(GammaLower.NAME, 947);
        Named(DeltaLower.NAME, 948);
        Named(EpsilonLower.NAME, 949);
        Named(ZetaLower.NAME, 950);
        Named(EtaLower.NAME, 951);
        Named(ThetaLower.NAME, 952);
        Named(IotaLower.NAME, 953);
        Named(KappaLower.NAME, 954);
        Named(LambdaLower.NAME, 955);
        Named(MuLower.NAME, 956);
        Named(NuLower.NAME, 957);
        Named(XiLower.NAME, 958);
        Named(OmicronLower.NAME, 959);
        Named(PiLower.NAME, 960);
        Named(RhoLower.NAME, 961);
        Named(Sigmaf.NAME, 962);
        Named(SigmaLower.NAME, 963);
        Named(TauLower.NAME, 964);
        Named(UpsilonLower.NAME, 965);
        Named(PhiLower.NAME, 966);
        Named(ChiLower.NAME, 967);
        Named(PsiLower.NAME, 968);
        Named(OmegaLower.NAME, 969);
        Named(ThetaSym.NAME, 977);
        Named(Upsih.NAME, 978);
        Named(Piv.NAME, 982);
        Named(Ensp.NAME, 8194);
        Named(Emsp.NAME, 8195);
        Named(Thinsp.NAME, 8201);
        Named(ZWNJ.NAME, 8204);
        Named(ZWJ.NAME, 8205);
        Named(LRM.NAME, 8206);
        Named(RLM.NAME, 8207);
        Named(Ndash.NAME, 8211);
        Named(Mdash.NAME, 8212);
        Named(Horbar.NAME, 8213);
        Named(Lsquo.NAME, 8216);
        Named(Rsquo.NAME, 8217);
        Named(Sbquo.NAME, 8218);
        Named(Ldquo.NAME, 8220);
        Named(Rdquo.NAME, 8221);
        Named(Bdquo.NAME, 8222);
        Named(DaggerLower.NAME, 8224);
        Named(DaggerUpper.NAME, 8225);
        Named(Bull.NAME, 8226);
        Named(Hellip.NAME, 8230);
        Named(PerMil.NAME, 8240);
        Named(PrimeLower.NAME, 8242);
        Named(PrimeUpper.NAME, 8243);
        Named(Lsaquo.NAME, 8249);
        Named(Rsaquo.NAME, 8250);
        Named(OLine.NAME, 8254);
        Named(Frasl.NAME, 8260);
        Named(Euro.NAME, 8364);
        Named(Image.NAME, 8465);
        Named(Weierp.NAME, 8472);
        Named(Real.NAME, 8476);
        Named(TRADE.NAME, 8482);
        Named(Alefsym.NAME, 8501);
        Named(Larr.NAME, 8592);
        Named(Uarr.NAME, 8593);
        Named(Rarr.NAME, 8594);
        Named(Darr.NAME, 8595);
        Named(Harr.NAME, 8596);
        Named(CrArr.NAME, 8629);
        Named(LArr.NAME, 8656);
        Named(UArr.NAME, 8657);
        Named(RArr.NAME, 8658);
        Named(DArr.NAME, 8659);
        Named(HArr.NAME, 8660);
        Named(ForAll.NAME, 8704);
        Named(Part.NAME, 8706);
        Named(Exist.NAME, 8707);
        Named(Empty.NAME, 8709);
        Named(Nabla.NAME, 8711);
        Named(Isin.NAME, 8712);
        Named(NotIn.NAME, 8713);
        Named(Ni.NAME, 8715);
        Named(Prod.NAME, 8719);
        Named(Sum.NAME, 8721);
        Named(Minus.NAME, 8722);
        Named(Lowast.NAME, 8727);
        Named(Radic.NAME, 8730);
        Named(Prop.NAME, 8733);
        Named(Infin.NAME, 8734);
        Named(Ang.NAME, 8736);
        Named(And.NAME, 8743);
        Named(Or.NAME, 8744);
        Named(Cap.NAME, 8745);
        Named(Cup.NAME, 8746);
        Named(Int.NAME, 8747);
        Named(There4.NAME, 8756);
        Named(Sim.NAME, 8764);
        Named(Cong.NAME, 8773);
        Named(Asymp.NAME, 8776);
        Named(NotEqual.NAME, 8800);
        Named(Equiv.NAME, 8801);
        Named(Le.NAME, 8804);
        Named(Ge.NAME, 8805);
        Named(Sub.NAME, 8834);
        Named(Sup.NAME, 8835);
        Named(NSub.NAME, 8836);
        Named(SubE.NAME, 8838);
        Named(SupE.NAME, 8839);
        Named(Oplus.NAME, 8853);
        Named(Otimes.NAME, 8855);
        Named(Perp.NAME, 8869);
        Named(SDot.NAME, 8901);
        Named(LCeil.NAME, 8968);
        Named(RCeil.NAME, 8969);
        Named(LFloor.NAME, 8970);
        Named(RFloor.NAME, 8971);
        Named(Lang.NAME, 9001);
        Named(Rang.NAME, 9002);
        Named(Loz.NAME, 9674);
        Named(SPADES.NAME, 9824);
        Named(Clubs.NAME, 9827);
        Named(Hearts.NAME, 9829);
        Named(Diams.NAME, 9830);
        Named(Check.NAME, 10003);
        Named(Cross.NAME, 10007);
        Named(StarO.NAME, 9734);
        Named(StarF.NAME, 9733);
        Named(MALE.NAME, 9794);
        Named(FEM.NAME, 9792);
        Named(Phone.NAME, 9742);
        Named(Hyphen.NAME, 8208);
        Named(Nldr.NAME, 8229);
        Named(Numsp.NAME, 8199);
        Named(Puncsp.NAME, 8200);
        Named(Hairsp.NAME, 8202);
        Named(Times.NAME, 215);
        Named(Ast.NAME, 42);
        Named(Slash.NAME, 47);
        Named(BackSlash.NAME, 92);
        Named(UBar.NAME, 95);
        Named(Pipe.NAME, 124);
        Named(LBrace.NAME, 123);
        Named(RBrace.NAME, 125);
        Named(LBrack.NAME, 91);
        Named(RBrack.NAME, 93);
        Named(LPar.NAME, 40);
        Named(RPar.NAME, 41);
        Named(At.NAME, 64);
        Named(NumberSign.NAME, 35);
        Named(Dollar.NAME, 36);
        Named(Percnt.NAME, 37);
        Named(Plus.NAME, 43);
        Named(Comma.NAME, 44);
        Named(Period.NAME, 46);
        Named(Colon.NAME, 58);
        Named(Semi.NAME, 59);
        Named(Quest.NAME, 63);
        Named(Excl.NAME, 33);
        Named(Hat.NAME, 94);
        Named(Grave.NAME, 96);
        Named(NBSP.NAME, 160);
        // These four go into LEGACY rather than MAP, so they decode only as a whole name followed
        // by ';' and are never matched as prefixes.
        Legacy(ScedilUpper.NAME, 350);
        Legacy(ScedilLower.NAME, 351);
        Legacy(TcedilUpper.NAME, 354);
        Legacy(TcedilLower.NAME, 355);
    }

    /// <summary>
    /// Returns the text the reference stands for, or null if the name is not
    /// a recognised character reference.
    /// </summary>
    public static string Lookup(string name)
    {
        // Consults MAP only, so a LEGACY name gives null here even though Decode accepts it with a
        // semicolon.
        return MAP.Get(name);
    }

    /// <summary>Whether this is a known named character reference.</summary>
    public static bool IsKnown(string name)
    {
        // Like Lookup, this ignores LEGACY.
        return MAP.ContainsKey(name);
    }

    /// <summary>
    /// Converts a numeric character reference to text. Input code points that
    /// are out of range or in a surrogate range decode to U+FFFD.
    /// </summary>
    public static string FromCodePoint(int cp)
    {
        // Zero, anything above U+10FFFF and the UTF-16 surrogate block 55296–57343 all become the
        // replacement character; DecodeOne pins oversize numbers at 1114112 so they land here too.
        if (cp == 0 || cp > 1114111 || (cp >= 55296 && cp <= 57343))
        {
            return RallaLix.Java.Lang.JString.NewString(RallaLix.Java.Lang.JCharacter.ToChars(RallaLix.Java.Lang.JCharacter.ReplacementChar));
        }
        // The 32 values 128–159 are swapped for the CP1252 entry at cp - 128 before conversion,
        // e.g. 128 reads CP1252[0]; the swapped value is not run through the first test again.
        if (cp >= 128 && cp <= 159)
        {
            cp = CP1252[cp - 128];
        }
        return RallaLix.Java.Lang.JString.NewString(RallaLix.Java.Lang.JCharacter.ToChars(cp));
    }

    /// <summary>Decodes every character reference in a string.</summary>
    public static string Decode(string s, bool inAttribute)
    {
        // Fast path: with no '&' the input is returned as is, without building a copy.
        if (RallaLix.Java.Lang.JString.IndexOf(s, '&') < 0)
        {
            return s;
        }
        var b = new RallaLix.Java.Lang.StringBuilder(RallaLix.Java.Lang.JString.Length(s));
        int i = 0;
        int n = RallaLix.Java.Lang.JString.Length(s);
        while (i < n)
        {
            char c = RallaLix.Java.Lang.JString.CharAt(s, i);
            if (c != '&')
            {
                b.Append(c);
                i++;
                continue;
            }
            // DecodeOne appends to b itself and returns how many input characters it used,
            // counting the '&'.
            int consumed = DecodeOne(s, i, b, inAttribute);
            // On 0 only the '&' is copied and scanning resumes at the next character, so in
            // "&&#65;" the first '&' stays literal and the second still decodes, giving "&A".
            if (consumed <= 0)
            {
                b.Append('&');
                i++;
            }
            else
            {
                i += consumed;
            }
        }
        return ((object)b).ToString();
    }

    /// <summary>
    /// Decodes the reference beginning at the '&' at index i, appending it to b.
    /// Returns the number of characters consumed, or 0/negative if it is not a
    /// recognised reference.
    /// </summary>
    private static int DecodeOne(string s, int i, RallaLix.Java.Lang.StringBuilder b, bool inAttribute)
    {
        int n = RallaLix.Java.Lang.JString.Length(s);
        int j = i + 1;
        // A trailing '&' with nothing after it is not a reference.
        if (j >= n)
        {
            return 0;
        }
        char c = RallaLix.Java.Lang.JString.CharAt(s, j);
        // Numeric form: '#', an optional 'x' or 'X' selecting hexadecimal, then digits, then an
        // optional ';'.
        if (c == '#')
        {
            j++;
            bool hex = false;
            if (j < n)
            {
                if (RallaLix.Java.Lang.JString.CharAt(s, j) == 'x' || RallaLix.Java.Lang.JString.CharAt(s, j) == 'X')
                {
                    hex = true;
                    j++;
                }
            }
            // start marks the first digit position, so j == start below means no digit followed.
            int start = j;
            long cp = 0;
            while (j < n)
            {
                // A negative result from Digit means the character is outside the radix, which
                // ends the number.
                int d = RallaLix.Java.Lang.JCharacter.Digit(RallaLix.Java.Lang.JString.CharAt(s, j), hex ? 16 : 10);
                if (d < 0)
                {
                    break;
                }
                cp = cp * (hex ? 16 : 10) + d;
                // Once the value passes 1114111 it is pinned at 1114112, so a long digit run
                // cannot overflow the long yet is still consumed whole; e.g. "&#99999999;" becomes
                // one U+FFFD and uses 11 characters.
                if (cp > 1114111L)
                {
                    cp = 1114112L;
                }
                j++;
            }
            // "&#" or "&#x" with no digit returns 0, leaving the text literal.
            if (j == start)
            {
                return 0;
            }
            // The Min keeps the cast to int in range.
            b.Append(FromCodePoint((int)RallaLix.Java.Lang.JMath.Min(cp, 1114112L)));
            // The semicolon is optional and consumed only when it directly follows the digits.
            if (j < n && RallaLix.Java.Lang.JString.CharAt(s, j) == ';')
            {
                j++;
            }
            // Count runs from the '&'; e.g. "&#x41;" gives cp 65, appends "A" and returns 6.
            return j - i;
        }
        // A named reference must start with a letter, so "&1" or "& " stays literal.
        if (!RallaLix.Java.Lang.JCharacter.IsLetter(c))
        {
            return 0;
        }
        int nameStart = j;
        // The run is every letter or digit after the '&'; candidate names are prefixes of it.
        while (j < n && RallaLix.Java.Lang.JCharacter.IsLetterOrDigit(RallaLix.Java.Lang.JString.CharAt(s, j)))
        {
            j++;
        }
        int nameEnd = j;
        // A semicolon only counts when it directly follows the whole run.
        bool hasSemicolon = j < n && RallaLix.Java.Lang.JString.CharAt(s, j) == ';';
        // Try the longest match first, then progressively shorter prefixes.
        for (int end = nameEnd; end > nameStart; end--)
        {
            // Substring takes start and end indices; e.g. for a five-letter run whose first three
            // letters alone form a MAP key, end drops to nameStart + 3 and the remaining two
            // letters are copied later as ordinary text.
            string candidate = RallaLix.Java.Lang.JString.Substring(s, nameStart, end);
            string value = MAP.Get(candidate);
            if (value == null)
            {
                continue;
            }
            // Only a match of the whole run can take the semicolon; a shorter prefix leaves the
            // ';' and the rest of the run as text.
            bool fullName = (end == nameEnd);
            if (!fullName || !hasSemicolon)
            {
                // Historical attribute rule: a name without its semicolon is
                // not decoded if it is followed by '=' or a letter/digit.
                if (inAttribute && end < n)
                {
                    char follow = RallaLix.Java.Lang.JString.CharAt(s, end);
                    if (follow == '=' || RallaLix.Java.Lang.JCharacter.IsLetterOrDigit(follow))
                    {
                        // Returning 0 here also skips the shorter prefixes, so Decode keeps the
                        // '&' literally.
                        return 0;
                    }
                }
            }
            b.Append(value);
            // end - i covers the '&' and the matched name; e.g. a two-letter name followed by ';'
            // gives 3 + 1 = 4.
            int consumed = (end - i);
            if (fullName && hasSemicolon)
            {
                consumed++;
            }
            return consumed;
        }
        // LEGACY is tried only after every MAP prefix failed, and only for the whole run followed
        // by ';'; the attribute rule does not apply here.
        if (hasSemicolon)
        {
            string value = LEGACY.Get(RallaLix.Java.Lang.JString.Substring(s, nameStart, nameEnd));
            if (value != null)
            {
                b.Append(value);
                // Consumes the '&', the whole name and the ';'.
                return (nameEnd - i) + 1;
            }
        }
        return 0;
    }
}

namespace RallaLix.Engine.Html.Engine.Html;

/// <summary>
/// Decodes HTML character references ("entities"): numeric references and a
/// fixed set of named ones.
/// </summary>
public sealed partial class Entities
{
    /// <summary>
    /// Name to decoded text for references that may be written without a semicolon or matched as a
    /// prefix.
    /// </summary>
    private static readonly RallaLix.Java.Util.Map<string, string> MAP = new RallaLix.Java.Util.HashMap<string, string>(512);

    /// <summary>
    /// Names that are decoded only when the full name is directly followed by a semicolon.
    /// </summary>
    private static readonly RallaLix.Java.Util.Map<string, string> LEGACY = new RallaLix.Java.Util.HashMap<string, string>(8);

    /// <summary>
    /// Replacement code points for numeric references 128 to 159, indexed by cp - 128.
    /// </summary>
    private static readonly int[] CP1252 = { 0x20ac, 0x81, 0x201a, 0x192, 0x201e, 0x2026, 0x2020, 0x2021, 0x2c6, 0x2030, 0x160, 0x2039, 0x152, 0x8d, 0x17d, 0x8f, 0x90, 0x2018, 0x2019, 0x201c, 0x201d, 0x2022, 0x2013, 0x2014, 0x2dc, 0x2122, 0x161, 0x203a, 0x153, 0x9d, 0x17e, 0x178 };

    private Entities()
    {
    }

    private static void E(string name, int cp)
    {
        // ToChars gives a surrogate pair for code points above U+FFFF, so a value may be two chars
        // long.
        MAP.Put(name, RallaLix.Java.Lang.JString.NewString(RallaLix.Java.Lang.JCharacter.ToChars(cp)));
    }

    private static void Legacy(string name, int cp)
    {
        LEGACY.Put(name, RallaLix.Java.Lang.JString.NewString(RallaLix.Java.Lang.JCharacter.ToChars(cp)));
    }

    static Entities()
    {
        // Put replaces on duplicate keys, so a repeated registration just overwrites the same
        // value.
        E(Quot.NAME, 34);
        E(Amp.NAME, 38);
        E(Apos.NAME, 39);
        E(Lt.NAME, 60);
        E(Gt.NAME, 62);
        E(NBSP.NAME, 160);
        E(IExcl.NAME, 161);
        E(CENT.NAME, 162);
        E(POUND.NAME, 163);
        E(CURREN.NAME, 164);
        E(YEN.NAME, 165);
        E(Brvbar.NAME, 166);
        E(Sect.NAME, 167);
        E(Uml.NAME, 168);
        E(COPY.NAME, 169);
        E(Ordf.NAME, 170);
        E(Laquo.NAME, 171);
        E(Not.NAME, 172);
        E(Shy.NAME, 173);
        E(Reg.NAME, 174);
        E(Macr.NAME, 175);
        E(Deg.NAME, 176);
        E(Plusmn.NAME, 177);
        E(Sup2.NAME, 178);
        E(Sup3.NAME, 179);
        E(Acute.NAME, 180);
        E(Micro.NAME, 181);
        E(Para.NAME, 182);
        E(Middot.NAME, 183);
        E(Cedil.NAME, 184);
        E(Sup1.NAME, 185);
        E(Ordm.NAME, 186);
        E(Raquo.NAME, 187);
        E(Frac14.NAME, 188);
        E(Frac12.NAME, 189);
        E(Frac34.NAME, 190);
        E(Iquest.NAME, 191);
        E(AgraveUpper.NAME, 192);
        E(AacuteUpper.NAME, 193);
        E(AcircUpper.NAME, 194);
        E(AtildeUpper.NAME, 195);
        E(AumlUpper.NAME, 196);
        E(AringUpper.NAME, 197);
        E(AEligUpper.NAME, 198);
        E(CcedilUpper.NAME, 199);
        E(EgraveUpper.NAME, 200);
        E(EacuteUpper.NAME, 201);
        E(EcircUpper.NAME, 202);
        E(EumlUpper.NAME, 203);
        E(IgraveUpper.NAME, 204);
        E(IacuteUpper.NAME, 205);
        E(IcircUpper.NAME, 206);
        E(IumlUpper.NAME, 207);
        E(ETHUpper.NAME, 208);
        E(NtildeUpper.NAME, 209);
        E(OgraveUpper.NAME, 210);
        E(OacuteUpper.NAME, 211);
        E(OcircUpper.NAME, 212);
        E(OtildeUpper.NAME, 213);
        E(OumlUpper.NAME, 214);
        E(Times.NAME, 215);
        E(OslashUpper.NAME, 216);
        E(UgraveUpper.NAME, 217);
        E(UacuteUpper.NAME, 218);
        E(UcircUpper.NAME, 219);
        E(UumlUpper.NAME, 220);
        E(YacuteUpper.NAME, 221);
        E(THORNUpper.NAME, 222);
        E(Szlig.NAME, 223);
        E(AgraveLower.NAME, 224);
        E(AacuteLower.NAME, 225);
        E(AcircLower.NAME, 226);
        E(AtildeLower.NAME, 227);
        E(AumlLower.NAME, 228);
        E(AringLower.NAME, 229);
        E(AEligLower.NAME, 230);
        E(CcedilLower.NAME, 231);
        E(EgraveLower.NAME, 232);
        E(EacuteLower.NAME, 233);
        E(EcircLower.NAME, 234);
        E(EumlLower.NAME, 235);
        E(IgraveLower.NAME, 236);
        E(IacuteLower.NAME, 237);
        E(IcircLower.NAME, 238);
        E(IumlLower.NAME, 239);
        E(ETHLower.NAME, 240);
        E(NtildeLower.NAME, 241);
        E(OgraveLower.NAME, 242);
        E(OacuteLower.NAME, 243);
        E(OcircLower.NAME, 244);
        E(OtildeLower.NAME, 245);
        E(OumlLower.NAME, 246);
        E(Divide.NAME, 247);
        E(OslashLower.NAME, 248);
        E(UgraveLower.NAME, 249);
        E(UacuteLower.NAME, 250);
        E(UcircLower.NAME, 251);
        E(UumlLower.NAME, 252);
        E(YacuteLower.NAME, 253);
        E(THORNLower.NAME, 254);
        E(YumlLower.NAME, 255);
        E(OEligUpper.NAME, 338);
        E(OEligLower.NAME, 339);
        E(ScaronUpper.NAME, 352);
        E(ScaronLower.NAME, 353);
        E(YumlUpper.NAME, 376);
        E(FNOF.NAME, 402);
        E(Circ.NAME, 710);
        E(Tilde.NAME, 732);
        E(AlphaUpper.NAME, 913);
        E(BetaUpper.NAME, 914);
        E(GammaUpper.NAME, 915);
        E(DeltaUpper.NAME, 916);
        E(EpsilonUpper.NAME, 917);
        E(ZetaUpper.NAME, 918);
        E(EtaUpper.NAME, 919);
        E(ThetaUpper.NAME, 920);
        E(IotaUpper.NAME, 921);
        E(KappaUpper.NAME, 922);
        E(LambdaUpper.NAME, 923);
        E(MuUpper.NAME, 924);
        E(NuUpper.NAME, 925);
        E(XiUpper.NAME, 926);
        E(OmicronUpper.NAME, 927);
        E(PiUpper.NAME, 928);
        E(RhoUpper.NAME, 929);
        E(SigmaUpper.NAME, 931);
        E(TauUpper.NAME, 932);
        E(UpsilonUpper.NAME, 933);
        E(PhiUpper.NAME, 934);
        E(ChiUpper.NAME, 935);
        E(PsiUpper.NAME, 936);
        E(OmegaUpper.NAME, 937);
        E(AlphaLower.NAME, 945);
        E(BetaLower.NAME, 946);
        E(GammaLower.NAME, 947);
        E(DeltaLower.NAME, 948);
        E(EpsilonLower.NAME, 949);
        E(ZetaLower.NAME, 950);
        E(EtaLower.NAME, 951);
        E(ThetaLower.NAME, 952);
        E(IotaLower.NAME, 953);
        E(KappaLower.NAME, 954);
        E(LambdaLower.NAME, 955);
        E(MuLower.NAME, 956);
        E(NuLower.NAME, 957);
        E(XiLower.NAME, 958);
        E(OmicronLower.NAME, 959);
        E(PiLower.NAME, 960);
        E(RhoLower.NAME, 961);
        E(Sigmaf.NAME, 962);
        E(SigmaLower.NAME, 963);
        E(TauLower.NAME, 964);
        E(UpsilonLower.NAME, 965);
        E(PhiLower.NAME, 966);
        E(ChiLower.NAME, 967);
        E(PsiLower.NAME, 968);
        E(OmegaLower.NAME, 969);
        E(ThetaSym.NAME, 977);
        E(Upsih.NAME, 978);
        E(Piv.NAME, 982);
        E(Ensp.NAME, 8194);
        E(Emsp.NAME, 8195);
        E(Thinsp.NAME, 8201);
        E(ZWNJ.NAME, 8204);
        E(ZWJ.NAME, 8205);
        E(LRM.NAME, 8206);
        E(RLM.NAME, 8207);
        E(Ndash.NAME, 8211);
        E(Mdash.NAME, 8212);
        E(Horbar.NAME, 8213);
        E(Lsquo.NAME, 8216);
        E(Rsquo.NAME, 8217);
        E(Sbquo.NAME, 8218);
        E(Ldquo.NAME, 8220);
        E(Rdquo.NAME, 8221);
        E(Bdquo.NAME, 8222);
        E(DaggerLower.NAME, 8224);
        E(DaggerUpper.NAME, 8225);
        E(Bull.NAME, 8226);
        E(Hellip.NAME, 8230);
        E(PerMil.NAME, 8240);
        E(PrimeLower.NAME, 8242);
        E(PrimeUpper.NAME, 8243);
        E(Lsaquo.NAME, 8249);
        E(Rsaquo.NAME, 8250);
        E(OLine.NAME, 8254);
        E(Frasl.NAME, 8260);
        E(Euro.NAME, 8364);
        E(Image.NAME, 8465);
        E(Weierp.NAME, 8472);
        E(Real.NAME, 8476);
        E(TRADE.NAME, 8482);
        E(Alefsym.NAME, 8501);
        E(Larr.NAME, 8592);
        E(Uarr.NAME, 8593);
        E(Rarr.NAME, 8594);
        E(Darr.NAME, 8595);
        E(Harr.NAME, 8596);
        E(CrArr.NAME, 8629);
        E(LArr.NAME, 8656);
        E(UArr.NAME, 8657);
        E(RArr.NAME, 8658);
        E(DArr.NAME, 8659);
        E(HArr.NAME, 8660);
        E(ForAll.NAME, 8704);
        E(Part.NAME, 8706);
        E(Exist.NAME, 8707);
        E(Empty.NAME, 8709);
        E(Nabla.NAME, 8711);
        E(Isin.NAME, 8712);
        E(NotIn.NAME, 8713);
        E(Ni.NAME, 8715);
        E(Prod.NAME, 8719);
        E(Sum.NAME, 8721);
        E(Minus.NAME, 8722);
        E(Lowast.NAME, 8727);
        E(Radic.NAME, 8730);
        E(Prop.NAME, 8733);
        E(Infin.NAME, 8734);
        E(Ang.NAME, 8736);
        E(And.NAME, 8743);
        E(Or.NAME, 8744);
        E(Cap.NAME, 8745);
        E(Cup.NAME, 8746);
        E(Int.NAME, 8747);
        E(There4.NAME, 8756);
        E(Sim.NAME, 8764);
        E(Cong.NAME, 8773);
        E(Asymp.NAME, 8776);
        E(NotEqual.NAME, 8800);
        E(Equiv.NAME, 8801);
        E(Le.NAME, 8804);
        E(Ge.NAME, 8805);
        E(Sub.NAME, 8834);
        E(Sup.NAME, 8835);
        E(NSub.NAME, 8836);
        E(SubE.NAME, 8838);
        E(SupE.NAME, 8839);
        E(Oplus.NAME, 8853);
        E(Otimes.NAME, 8855);
        E(Perp.NAME, 8869);
        E(SDot.NAME, 8901);
        E(LCeil.NAME, 8968);
        E(RCeil.NAME, 8969);
        E(LFloor.NAME, 8970);
        E(RFloor.NAME, 8971);
        E(Lang.NAME, 9001);
        E(Rang.NAME, 9002);
        E(Loz.NAME, 9674);
        E(SPADES.NAME, 9824);
        E(Clubs.NAME, 9827);
        E(Hearts.NAME, 9829);
        E(Diams.NAME, 9830);
        E(Check.NAME, 10003);
        E(Cross.NAME, 10007);
        E(StarO.NAME, 9734);
        E(StarF.NAME, 9733);
        E(MALE.NAME, 9794);
        E(FEM.NAME, 9792);
        E(Phone.NAME, 9742);
        E(Hyphen.NAME, 8208);
        E(Nldr.NAME, 8229);
        E(Numsp.NAME, 8199);
        E(Puncsp.NAME, 8200);
        E(Hairsp.NAME, 8202);
        E(Times.NAME, 215);
        E(Ast.NAME, 42);
        E(Slash.NAME, 47);
        E(BackSlash.NAME, 92);
        E(UBar.NAME, 95);
        E(Pipe.NAME, 124);
        E(LBrace.NAME, 123);
        E(RBrace.NAME, 125);
        E(LBrack.NAME, 91);
        E(RBrack.NAME, 93);
        E(LPar.NAME, 40);
        E(RPar.NAME, 41);
        E(At.NAME, 64);
        E(NumberSign.NAME, 35);
        E(Dollar.NAME, 36);
        E(Percnt.NAME, 37);
        E(Plus.NAME, 43);
        E(Comma.NAME, 44);
        E(Period.NAME, 46);
        E(Colon.NAME, 58);
        E(Semi.NAME, 59);
        E(Quest.NAME, 63);
        E(Excl.NAME, 33);
        E(Hat.NAME, 94);
        E(Grave.NAME, 96);
        E(NBSP.NAME, 160);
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
        return MAP.Get(name);
    }

    /// <summary>Whether this is a known named character reference.</summary>
    public static bool IsKnown(string name)
    {
        return MAP.ContainsKey(name);
    }

    /// <summary>
    /// Converts a numeric character reference to text. Input code points that
    /// are out of range or in a surrogate range decode to U+FFFD.
    /// </summary>
    public static string FromCodePoint(int cp)
    {
        // Zero, anything past U+10FFFF and surrogate code points all become U+FFFD.
        if (cp == 0 || cp > 1114111 || (cp >= 55296 && cp <= 57343))
        {
            return RallaLix.Java.Lang.JString.NewString(RallaLix.Java.Lang.JCharacter.ToChars(RallaLix.Java.Lang.JCharacter.ReplacementChar));
        }
        if (cp >= 128 && cp <= 159)
        {
            // Numeric references in the C1 range are remapped through the table, e.g. 128 becomes
            // U+20AC.
            cp = CP1252[cp - 128];
        }
        return RallaLix.Java.Lang.JString.NewString(RallaLix.Java.Lang.JCharacter.ToChars(cp));
    }

    /// <summary>Decodes every character reference in a string.</summary>
    public static string Decode(string s, bool inAttribute)
    {
        // Returns the same string instance when there is no '&' to decode.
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
            int consumed = DecodeOne(s, i, b, inAttribute);
            // A '&' that does not begin a recognised reference is kept as a literal character.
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
        if (j >= n)
        {
            return 0;
        }
        char c = RallaLix.Java.Lang.JString.CharAt(s, j);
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
            int start = j;
            // Accumulated in long and clamped to 1114112 once past U+10FFFF, so long digit runs
            // cannot overflow and still decode to U+FFFD.
            long cp = 0;
            while (j < n)
            {
                int d = RallaLix.Java.Lang.JCharacter.Digit(RallaLix.Java.Lang.JString.CharAt(s, j), hex ? 16 : 10);
                if (d < 0)
                {
                    break;
                }
                cp = cp * (hex ? 16 : 10) + d;
                if (cp > 1114111L)
                {
                    cp = 1114112L;
                }
                j++;
            }
            // "&#" or "&#x" without any digits is not a reference and stays as typed.
            if (j == start)
            {
                return 0;
            }
            b.Append(FromCodePoint((int)RallaLix.Java.Lang.JMath.Min(cp, 1114112L)));
            // The trailing semicolon is optional and consumed only if present.
            if (j < n && RallaLix.Java.Lang.JString.CharAt(s, j) == ';')
            {
                j++;
            }
            return j - i;
        }
        // A named reference must begin with a letter; anything else leaves the '&' literal.
        if (!RallaLix.Java.Lang.JCharacter.IsLetter(c))
        {
            return 0;
        }
        int nameStart = j;
        while (j < n && RallaLix.Java.Lang.JCharacter.IsLetterOrDigit(RallaLix.Java.Lang.JString.CharAt(s, j)))
        {
            j++;
        }
        int nameEnd = j;
        bool hasSemicolon = j < n && RallaLix.Java.Lang.JString.CharAt(s, j) == ';';
        // Try the longest match first, then progressively shorter prefixes.
        for (int end = nameEnd; end > nameStart; end--)
        {
            string candidate = RallaLix.Java.Lang.JString.Substring(s, nameStart, end);
            string value = MAP.Get(candidate);
            if (value == null)
            {
                continue;
            }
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
                        return 0;
                    }
                }
            }
            b.Append(value);
            // Counts the '&' plus the matched name, and the semicolon only when the whole name
            // matched and was followed by it.
            int consumed = (end - i);
            if (fullName && hasSemicolon)
            {
                consumed++;
            }
            return consumed;
        }
        // Legacy names are tried only as the complete run of letters and digits, and only with a
        // semicolon after it.
        if (hasSemicolon)
        {
            string value = LEGACY.Get(RallaLix.Java.Lang.JString.Substring(s, nameStart, nameEnd));
            if (value != null)
            {
                b.Append(value);
                return (nameEnd - i) + 1;
            }
        }
        return 0;
    }
}

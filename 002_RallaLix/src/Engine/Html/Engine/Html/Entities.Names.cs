namespace RallaLix.Engine.Html.Engine.Html;

/// <summary>
/// The names of the character references Entities registers, one class a reference, as written
/// after the ampersand.
/// </summary>
public sealed partial class Entities
{
    /// <summary>
    /// Names that differ only in case, such as aelig and AElig, are separate references and must
    /// not be folded to one case.
    /// </summary>
    private static class AEligLower { public const string NAME = "aelig"; }

    private static class AEligUpper { public const string NAME = "AElig"; }

    private static class AacuteLower { public const string NAME = "aacute"; }

    private static class AacuteUpper { public const string NAME = "Aacute"; }

    private static class AcircLower { public const string NAME = "acirc"; }

    private static class AcircUpper { public const string NAME = "Acirc"; }

    private static class Acute { public const string NAME = "acute"; }

    private static class AgraveLower { public const string NAME = "agrave"; }

    private static class AgraveUpper { public const string NAME = "Agrave"; }

    private static class Alefsym { public const string NAME = "alefsym"; }

    private static class AlphaLower { public const string NAME = "alpha"; }

    private static class AlphaUpper { public const string NAME = "Alpha"; }

    private static class Amp { public const string NAME = "amp"; }

    private static class And { public const string NAME = "and"; }

    private static class Ang { public const string NAME = "ang"; }

    private static class Apos { public const string NAME = "apos"; }

    private static class AringLower { public const string NAME = "aring"; }

    private static class AringUpper { public const string NAME = "Aring"; }

    private static class Ast { public const string NAME = "ast"; }

    private static class Asymp { public const string NAME = "asymp"; }

    /// <summary>
    /// The reference is written commat, not at.
    /// </summary>
    private static class At { public const string NAME = "commat"; }

    private static class AtildeLower { public const string NAME = "atilde"; }

    private static class AtildeUpper { public const string NAME = "Atilde"; }

    private static class AumlLower { public const string NAME = "auml"; }

    private static class AumlUpper { public const string NAME = "Auml"; }

    /// <summary>
    /// The reference is written bsol.
    /// </summary>
    private static class BackSlash { public const string NAME = "bsol"; }

    private static class Bdquo { public const string NAME = "bdquo"; }

    private static class BetaLower { public const string NAME = "beta"; }

    private static class BetaUpper { public const string NAME = "Beta"; }

    private static class Brvbar { public const string NAME = "brvbar"; }

    private static class Bull { public const string NAME = "bull"; }

    private static class CENT { public const string NAME = "cent"; }

    private static class COPY { public const string NAME = "copy"; }

    private static class CURREN { public const string NAME = "curren"; }

    private static class Cap { public const string NAME = "cap"; }

    private static class CcedilLower { public const string NAME = "ccedil"; }

    private static class CcedilUpper { public const string NAME = "Ccedil"; }

    private static class Cedil { public const string NAME = "cedil"; }

    private static class Check { public const string NAME = "check"; }

    private static class ChiLower { public const string NAME = "chi"; }

    private static class ChiUpper { public const string NAME = "Chi"; }

    private static class Circ { public const string NAME = "circ"; }

    private static class Clubs { public const string NAME = "clubs"; }

    private static class Colon { public const string NAME = "colon"; }

    private static class Comma { public const string NAME = "comma"; }

    private static class Cong { public const string NAME = "cong"; }

    private static class CrArr { public const string NAME = "crarr"; }

    private static class Cross { public const string NAME = "cross"; }

    private static class Cup { public const string NAME = "cup"; }

    /// <summary>
    /// dArr and darr (class Darr) differ only in the case of one letter, and so do their class
    /// names.
    /// </summary>
    private static class DArr { public const string NAME = "dArr"; }

    private static class DaggerLower { public const string NAME = "dagger"; }

    private static class DaggerUpper { public const string NAME = "Dagger"; }

    private static class Darr { public const string NAME = "darr"; }

    private static class Deg { public const string NAME = "deg"; }

    private static class DeltaLower { public const string NAME = "delta"; }

    private static class DeltaUpper { public const string NAME = "Delta"; }

    private static class Diams { public const string NAME = "diams"; }

    private static class Divide { public const string NAME = "divide"; }

    private static class Dollar { public const string NAME = "dollar"; }

    private static class ETHLower { public const string NAME = "eth"; }

    private static class ETHUpper { public const string NAME = "ETH"; }

    private static class EacuteLower { public const string NAME = "eacute"; }

    private static class EacuteUpper { public const string NAME = "Eacute"; }

    private static class EcircLower { public const string NAME = "ecirc"; }

    private static class EcircUpper { public const string NAME = "Ecirc"; }

    private static class EgraveLower { public const string NAME = "egrave"; }

    private static class EgraveUpper { public const string NAME = "Egrave"; }

    private static class Empty { public const string NAME = "empty"; }

    private static class Emsp { public const string NAME = "emsp"; }

    private static class Ensp { public const string NAME = "ensp"; }

    private static class EpsilonLower { public const string NAME = "epsilon"; }

    private static class EpsilonUpper { public const string NAME = "Epsilon"; }

    private static class Equiv { public const string NAME = "equiv"; }

    private static class EtaLower { public const string NAME = "eta"; }

    private static class EtaUpper { public const string NAME = "Eta"; }

    private static class EumlLower { public const string NAME = "euml"; }

    private static class EumlUpper { public const string NAME = "Euml"; }

    private static class Euro { public const string NAME = "euro"; }

    private static class Excl { public const string NAME = "excl"; }

    private static class Exist { public const string NAME = "exist"; }

    /// <summary>
    /// The reference is written female, and the class for male is MALE.
    /// </summary>
    private static class FEM { public const string NAME = "female"; }

    private static class FNOF { public const string NAME = "fnof"; }

    private static class ForAll { public const string NAME = "forall"; }

    private static class Frac12 { public const string NAME = "frac12"; }

    private static class Frac14 { public const string NAME = "frac14"; }

    private static class Frac34 { public const string NAME = "frac34"; }

    private static class Frasl { public const string NAME = "frasl"; }

    private static class GammaLower { public const string NAME = "gamma"; }

    private static class GammaUpper { public const string NAME = "Gamma"; }

    private static class Ge { public const string NAME = "ge"; }

    private static class Grave { public const string NAME = "grave"; }

    private static class Gt { public const string NAME = "gt"; }

    /// <summary>
    /// hArr and harr (class Harr) differ only in the case of one letter.
    /// </summary>
    private static class HArr { public const string NAME = "hArr"; }

    private static class Hairsp { public const string NAME = "hairsp"; }

    private static class Harr { public const string NAME = "harr"; }

    /// <summary>
    /// The name starts with a capital letter and, unlike the other capitalized names here, has no
    /// lowercase twin.
    /// </summary>
    private static class Hat { public const string NAME = "Hat"; }

    private static class Hearts { public const string NAME = "hearts"; }

    private static class Hellip { public const string NAME = "hellip"; }

    private static class Horbar { public const string NAME = "horbar"; }

    private static class Hyphen { public const string NAME = "hyphen"; }

    private static class IExcl { public const string NAME = "iexcl"; }

    private static class IacuteLower { public const string NAME = "iacute"; }

    private static class IacuteUpper { public const string NAME = "Iacute"; }

    private static class IcircLower { public const string NAME = "icirc"; }

    private static class IcircUpper { public const string NAME = "Icirc"; }

    private static class IgraveLower { public const string NAME = "igrave"; }

    private static class IgraveUpper { public const string NAME = "Igrave"; }

    private static class Image { public const string NAME = "image"; }

    private static class Infin { public const string NAME = "infin"; }

    private static class Int { public const string NAME = "int"; }

    private static class IotaLower { public const string NAME = "iota"; }

    private static class IotaUpper { public const string NAME = "Iota"; }

    private static class Iquest { public const string NAME = "iquest"; }

    private static class Isin { public const string NAME = "isin"; }

    private static class IumlLower { public const string NAME = "iuml"; }

    private static class IumlUpper { public const string NAME = "Iuml"; }

    private static class KappaLower { public const string NAME = "kappa"; }

    private static class KappaUpper { public const string NAME = "Kappa"; }

    /// <summary>
    /// lArr and larr (class Larr) differ only in the case of one letter.
    /// </summary>
    private static class LArr { public const string NAME = "lArr"; }

    private static class LBrace { public const string NAME = "lbrace"; }

    private static class LBrack { public const string NAME = "lbrack"; }

    private static class LCeil { public const string NAME = "lceil"; }

    private static class LFloor { public const string NAME = "lfloor"; }

    private static class LPar { public const string NAME = "lpar"; }

    private static class LRM { public const string NAME = "lrm"; }

    private static class LambdaLower { public const string NAME = "lambda"; }

    private static class LambdaUpper { public const string NAME = "Lambda"; }

    private static class Lang { public const string NAME = "lang"; }

    private static class Laquo { public const string NAME = "laquo"; }

    private static class Larr { public const string NAME = "larr"; }

    private static class Ldquo { public const string NAME = "ldquo"; }

    private static class Le { public const string NAME = "le"; }

    private static class Lowast { public const string NAME = "lowast"; }

    private static class Loz { public const string NAME = "loz"; }

    private static class Lsaquo { public const string NAME = "lsaquo"; }

    private static class Lsquo { public const string NAME = "lsquo"; }

    private static class Lt { public const string NAME = "lt"; }

    private static class MALE { public const string NAME = "male"; }

    private static class Macr { public const string NAME = "macr"; }

    private static class Mdash { public const string NAME = "mdash"; }

    private static class Micro { public const string NAME = "micro"; }

    private static class Middot { public const string NAME = "middot"; }

    private static class Minus { public const string NAME = "minus"; }

    private static class MuLower { public const string NAME = "mu"; }

    private static class MuUpper { public const string NAME = "Mu"; }

    private static class NBSP { public const string NAME = "nbsp"; }

    private static class NSub { public const string NAME = "nsub"; }

    private static class Nabla { public const string NAME = "nabla"; }

    private static class Ndash { public const string NAME = "ndash"; }

    private static class Ni { public const string NAME = "ni"; }

    private static class Nldr { public const string NAME = "nldr"; }

    private static class Not { public const string NAME = "not"; }

    /// <summary>
    /// The reference is written ne.
    /// </summary>
    private static class NotEqual { public const string NAME = "ne"; }

    private static class NotIn { public const string NAME = "notin"; }

    private static class NtildeLower { public const string NAME = "ntilde"; }

    private static class NtildeUpper { public const string NAME = "Ntilde"; }

    private static class NuLower { public const string NAME = "nu"; }

    private static class NuUpper { public const string NAME = "Nu"; }

    /// <summary>
    /// The reference is written num.
    /// </summary>
    private static class NumberSign { public const string NAME = "num"; }

    private static class Numsp { public const string NAME = "numsp"; }

    private static class OEligLower { public const string NAME = "oelig"; }

    private static class OEligUpper { public const string NAME = "OElig"; }

    private static class OLine { public const string NAME = "oline"; }

    private static class OacuteLower { public const string NAME = "oacute"; }

    private static class OacuteUpper { public const string NAME = "Oacute"; }

    private static class OcircLower { public const string NAME = "ocirc"; }

    private static class OcircUpper { public const string NAME = "Ocirc"; }

    private static class OgraveLower { public const string NAME = "ograve"; }

    private static class OgraveUpper { public const string NAME = "Ograve"; }

    private static class OmegaLower { public const string NAME = "omega"; }

    private static class OmegaUpper { public const string NAME = "Omega"; }

    private static class OmicronLower { public const string NAME = "omicron"; }

    private static class OmicronUpper { public const string NAME = "Omicron"; }

    private static class Oplus { public const string NAME = "oplus"; }

    private static class Or { public const string NAME = "or"; }

    private static class Ordf { public const string NAME = "ordf"; }

    private static class Ordm { public const string NAME = "ordm"; }

    private static class OslashLower { public const string NAME = "oslash"; }

    private static class OslashUpper { public const string NAME = "Oslash"; }

    private static class OtildeLower { public const string NAME = "otilde"; }

    private static class OtildeUpper { public const string NAME = "Otilde"; }

    private static class Otimes { public const string NAME = "otimes"; }

    private static class OumlLower { public const string NAME = "ouml"; }

    private static class OumlUpper { public const string NAME = "Ouml"; }

    private static class POUND { public const string NAME = "pound"; }

    private static class Para { public const string NAME = "para"; }

    private static class Part { public const string NAME = "part"; }

    private static class PerMil { public const string NAME = "permil"; }

    private static class Percnt { public const string NAME = "percnt"; }

    private static class Period { public const string NAME = "period"; }

    private static class Perp { public const string NAME = "perp"; }

    private static class PhiLower { public const string NAME = "phi"; }

    private static class PhiUpper { public const string NAME = "Phi"; }

    private static class Phone { public const string NAME = "phone"; }

    private static class PiLower { public const string NAME = "pi"; }

    private static class PiUpper { public const string NAME = "Pi"; }

    /// <summary>
    /// The reference is written verbar.
    /// </summary>
    private static class Pipe { public const string NAME = "verbar"; }

    private static class Piv { public const string NAME = "piv"; }

    private static class Plus { public const string NAME = "plus"; }

    private static class Plusmn { public const string NAME = "plusmn"; }

    private static class PrimeLower { public const string NAME = "prime"; }

    private static class PrimeUpper { public const string NAME = "Prime"; }

    private static class Prod { public const string NAME = "prod"; }

    private static class Prop { public const string NAME = "prop"; }

    private static class PsiLower { public const string NAME = "psi"; }

    private static class PsiUpper { public const string NAME = "Psi"; }

    private static class Puncsp { public const string NAME = "puncsp"; }

    private static class Quest { public const string NAME = "quest"; }

    private static class Quot { public const string NAME = "quot"; }

    /// <summary>
    /// rArr and rarr (class Rarr) differ only in the case of one letter.
    /// </summary>
    private static class RArr { public const string NAME = "rArr"; }

    private static class RBrace { public const string NAME = "rbrace"; }

    private static class RBrack { public const string NAME = "rbrack"; }

    private static class RCeil { public const string NAME = "rceil"; }

    private static class RFloor { public const string NAME = "rfloor"; }

    private static class RLM { public const string NAME = "rlm"; }

    private static class RPar { public const string NAME = "rpar"; }

    private static class Radic { public const string NAME = "radic"; }

    private static class Rang { public const string NAME = "rang"; }

    private static class Raquo { public const string NAME = "raquo"; }

    private static class Rarr { public const string NAME = "rarr"; }

    private static class Rdquo { public const string NAME = "rdquo"; }

    private static class Real { public const string NAME = "real"; }

    private static class Reg { public const string NAME = "reg"; }

    private static class RhoLower { public const string NAME = "rho"; }

    private static class RhoUpper { public const string NAME = "Rho"; }

    private static class Rsaquo { public const string NAME = "rsaquo"; }

    private static class Rsquo { public const string NAME = "rsquo"; }

    private static class SDot { public const string NAME = "sdot"; }

    private static class SPADES { public const string NAME = "spades"; }

    private static class Sbquo { public const string NAME = "sbquo"; }

    private static class ScaronLower { public const string NAME = "scaron"; }

    private static class ScaronUpper { public const string NAME = "Scaron"; }

    private static class ScedilLower { public const string NAME = "scedil"; }

    private static class ScedilUpper { public const string NAME = "Scedil"; }

    private static class Sect { public const string NAME = "sect"; }

    private static class Semi { public const string NAME = "semi"; }

    private static class Shy { public const string NAME = "shy"; }

    private static class SigmaLower { public const string NAME = "sigma"; }

    private static class SigmaUpper { public const string NAME = "Sigma"; }

    private static class Sigmaf { public const string NAME = "sigmaf"; }

    private static class Sim { public const string NAME = "sim"; }

    /// <summary>
    /// The reference is written sol.
    /// </summary>
    private static class Slash { public const string NAME = "sol"; }

    private static class StarF { public const string NAME = "starf"; }

    /// <summary>
    /// This class registers star, while StarF registers starf.
    /// </summary>
    private static class StarO { public const string NAME = "star"; }

    private static class Sub { public const string NAME = "sub"; }

    private static class SubE { public const string NAME = "sube"; }

    private static class Sum { public const string NAME = "sum"; }

    private static class Sup { public const string NAME = "sup"; }

    private static class Sup1 { public const string NAME = "sup1"; }

    private static class Sup2 { public const string NAME = "sup2"; }

    private static class Sup3 { public const string NAME = "sup3"; }

    private static class SupE { public const string NAME = "supe"; }

    private static class Szlig { public const string NAME = "szlig"; }

    private static class THORNLower { public const string NAME = "thorn"; }

    private static class THORNUpper { public const string NAME = "THORN"; }

    private static class TRADE { public const string NAME = "trade"; }

    private static class TauLower { public const string NAME = "tau"; }

    private static class TauUpper { public const string NAME = "Tau"; }

    private static class TcedilLower { public const string NAME = "tcedil"; }

    private static class TcedilUpper { public const string NAME = "Tcedil"; }

    private static class There4 { public const string NAME = "there4"; }

    private static class ThetaLower { public const string NAME = "theta"; }

    /// <summary>
    /// thetasym is a separate reference from theta and Theta.
    /// </summary>
    private static class ThetaSym { public const string NAME = "thetasym"; }

    private static class ThetaUpper { public const string NAME = "Theta"; }

    private static class Thinsp { public const string NAME = "thinsp"; }

    private static class Tilde { public const string NAME = "tilde"; }

    private static class Times { public const string NAME = "times"; }

    /// <summary>
    /// uArr and uarr (class Uarr) differ only in the case of one letter.
    /// </summary>
    private static class UArr { public const string NAME = "uArr"; }

    /// <summary>
    /// The reference is written lowbar.
    /// </summary>
    private static class UBar { public const string NAME = "lowbar"; }

    private static class UacuteLower { public const string NAME = "uacute"; }

    private static class UacuteUpper { public const string NAME = "Uacute"; }

    private static class Uarr { public const string NAME = "uarr"; }

    private static class UcircLower { public const string NAME = "ucirc"; }

    private static class UcircUpper { public const string NAME = "Ucirc"; }

    private static class UgraveLower { public const string NAME = "ugrave"; }

    private static class UgraveUpper { public const string NAME = "Ugrave"; }

    private static class Uml { public const string NAME = "uml"; }

    private static class Upsih { public const string NAME = "upsih"; }

    private static class UpsilonLower { public const string NAME = "upsilon"; }

    private static class UpsilonUpper { public const string NAME = "Upsilon"; }

    private static class UumlLower { public const string NAME = "uuml"; }

    private static class UumlUpper { public const string NAME = "Uuml"; }

    private static class Weierp { public const string NAME = "weierp"; }

    private static class XiLower { public const string NAME = "xi"; }

    private static class XiUpper { public const string NAME = "Xi"; }

    private static class YEN { public const string NAME = "yen"; }

    private static class YacuteLower { public const string NAME = "yacute"; }

    private static class YacuteUpper { public const string NAME = "Yacute"; }

    private static class YumlLower { public const string NAME = "yuml"; }

    private static class YumlUpper { public const string NAME = "Yuml"; }

    private static class ZWJ { public const string NAME = "zwj"; }

    private static class ZWNJ { public const string NAME = "zwnj"; }

    private static class ZetaLower { public const string NAME = "zeta"; }

    private static class ZetaUpper { public const string NAME = "Zeta"; }
}

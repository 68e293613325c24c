using System.Diagnostics.CodeAnalysis;
using RallaLix.Java.Lang;
using SigningOptions = RallaLix.Engine.Pdf.Sign.SigningOptions;

namespace RallaLix;


/// <summary>
/// Wrapper over the engine digest algorithm enum with exactly one instance per enum value, built
/// once in the static constructor.
/// </summary>
public class DigestAlgorithm {
    internal readonly SigningOptions.DigestAlgorithm _ref;
    private static readonly Dictionary<SigningOptions.DigestAlgorithm, DigestAlgorithm> BY_INNER;
    private DigestAlgorithm(SigningOptions.DigestAlgorithm reference) {
        this._ref = reference;
    }
    static DigestAlgorithm() {
        BY_INNER = new Dictionary<SigningOptions.DigestAlgorithm, DigestAlgorithm>();
        foreach (SigningOptions.DigestAlgorithm algorithm in Enum.GetValues<SigningOptions.DigestAlgorithm>()) {
            BY_INNER[algorithm] = new DigestAlgorithm(algorithm);
        }
    }
    internal static DigestAlgorithm ofInner(SigningOptions.DigestAlgorithm innerObject) {
        return BY_INNER[innerObject]!;
    }
    /// <summary>
    /// A null engine value maps to null instead of throwing.
    /// </summary>
    internal static DigestAlgorithm? ofInner([AllowNull] SigningOptions.DigestAlgorithm? innerObject) {
        return innerObject.HasValue ? BY_INNER[innerObject.Value] : null;
    }
    public static DigestAlgorithm ValueOf(string name) {
        // Case sensitive, and numeric strings that name no defined member are rejected too.
        if (!Enum.TryParse<SigningOptions.DigestAlgorithm>(name, ignoreCase: false, out SigningOptions.DigestAlgorithm value) || !Enum.IsDefined(value)) {
            throw new ArgumentException(StringTable.UnknownDigestAlgorithm() + name);
        }
        return BY_INNER[value]!;
    }
    public static DigestAlgorithm[] Values() {
        return Enum.GetValues<SigningOptions.DigestAlgorithm>().Select(static raw => BY_INNER[raw]!).ToArray();
    }
    public static DigestAlgorithm SHA256 => BY_INNER[SigningOptions.DigestAlgorithm.SHA256];
    public static DigestAlgorithm SHA384 => BY_INNER[SigningOptions.DigestAlgorithm.SHA384];
    public static DigestAlgorithm SHA512 => BY_INNER[SigningOptions.DigestAlgorithm.SHA512];
    public string EnumName => _ref.ToString();
    public override string ToString() {
        return _ref.ToString();
    }
}

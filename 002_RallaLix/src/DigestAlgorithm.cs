/*
 * Maps the engine's digest-algorithm enum onto a class with one shared instance per value. These
 * are created in the static constructor and served from BY_INNER by every lookup, so instances can
 * be compared by reference. SHA256, SHA384 and SHA512 are shortcuts to their matching entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RallaLix.Java.Lang;
using EngineSigningOptions = RallaLix.Engine.Pdf.Sign.SigningOptions;

namespace RallaLix;


public class DigestAlgorithm {
    internal readonly EngineSigningOptions.DigestAlgorithm _ref;
    private static readonly Dictionary<EngineSigningOptions.DigestAlgorithm, DigestAlgorithm> BY_INNER;
    private DigestAlgorithm(EngineSigningOptions.DigestAlgorithm reference) {
        this._ref = reference;
    }
    static DigestAlgorithm() {
        BY_INNER = new Dictionary<EngineSigningOptions.DigestAlgorithm, DigestAlgorithm>();
        foreach (EngineSigningOptions.DigestAlgorithm algorithm in Enum.GetValues<EngineSigningOptions.DigestAlgorithm>()) {
            BY_INNER[algorithm] = new DigestAlgorithm(algorithm);
        }
    }
    internal static DigestAlgorithm ofInner(EngineSigningOptions.DigestAlgorithm innerObject) {
        return BY_INNER[innerObject]!;
    }
    internal static DigestAlgorithm? ofInner([AllowNull] EngineSigningOptions.DigestAlgorithm? innerObject) {
        return innerObject.HasValue ? BY_INNER[innerObject.Value] : null;
    }
    public static DigestAlgorithm ValueOf(string name) {
        // Case-sensitive; numeric text passes TryParse but is kept only when IsDefined finds a
        // member with that value, otherwise the name is appended to the exception message.
        if (!Enum.TryParse<EngineSigningOptions.DigestAlgorithm>(name, ignoreCase: false, out EngineSigningOptions.DigestAlgorithm value) || !Enum.IsDefined(value)) {
            throw new ArgumentException(StringTable.UnknownDigestAlgorithm() + name);
        }
        return BY_INNER[value]!;
    }
    public static DigestAlgorithm[] Values() {
        // Order comes from Enum.GetValues, sorted by underlying value.
        return Enum.GetValues<EngineSigningOptions.DigestAlgorithm>().Select(static raw => BY_INNER[raw]!).ToArray();
    }
    public static DigestAlgorithm SHA256 => BY_INNER[EngineSigningOptions.DigestAlgorithm.SHA256];
    public static DigestAlgorithm SHA384 => BY_INNER[EngineSigningOptions.DigestAlgorithm.SHA384];
    public static DigestAlgorithm SHA512 => BY_INNER[EngineSigningOptions.DigestAlgorithm.SHA512];
    /// <summary>
    /// EnumName and ToString both give the engine member's name, which ValueOf accepts back.
    /// </summary>
    public string EnumName => _ref.ToString();
    public override string ToString() {
        return _ref.ToString();
    }
}

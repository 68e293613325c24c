/*
 * Presents the engine's certification-level enum as a class with one cached instance per enum
 * value. These instances are built once in the static constructor and handed out by ofInner,
 * ValueOf, Values and the named properties. The constructor is private and only the static
 * constructor calls it, so comparing by reference is the same as comparing values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RallaLix.Java.Lang;
using EngineSigningOptions = RallaLix.Engine.Pdf.Sign.SigningOptions;

namespace RallaLix;


public class CertificationLevel {
    internal readonly EngineSigningOptions.CertificationLevel _ref;
    private static readonly Dictionary<EngineSigningOptions.CertificationLevel, CertificationLevel> BY_INNER;
    private CertificationLevel(EngineSigningOptions.CertificationLevel reference) {
        this._ref = reference;
    }
    static CertificationLevel() {
        BY_INNER = new Dictionary<EngineSigningOptions.CertificationLevel, CertificationLevel>();
        foreach (EngineSigningOptions.CertificationLevel level in Enum.GetValues<EngineSigningOptions.CertificationLevel>()) {
            BY_INNER[level] = new CertificationLevel(level);
        }
    }
    /// <summary>
    /// BY_INNER holds every defined member, so this throws KeyNotFoundException only for an engine
    /// value with no member.
    /// </summary>
    internal static CertificationLevel ofInner(EngineSigningOptions.CertificationLevel innerObject) {
        return BY_INNER[innerObject]!;
    }
    /// <summary>
    /// Nullable overload: a missing engine value maps to null instead of throwing.
    /// </summary>
    internal static CertificationLevel? ofInner([AllowNull] EngineSigningOptions.CertificationLevel? innerObject) {
        return innerObject.HasValue ? BY_INNER[innerObject.Value] : null;
    }
    public static CertificationLevel ValueOf(string name) {
        // Parsing is case-sensitive. Enum.TryParse also accepts numeric text, so text such as "99"
        // parses and is then kept only if IsDefined finds a member with that value. Otherwise the
        // name is appended to the exception message.
        if (!Enum.TryParse<EngineSigningOptions.CertificationLevel>(name, ignoreCase: false, out EngineSigningOptions.CertificationLevel value) || !Enum.IsDefined(value)) {
            throw new ArgumentException(StringTable.UnknownCertificationLevel() + name);
        }
        return BY_INNER[value]!;
    }
    public static CertificationLevel[] Values() {
        // Order follows Enum.GetValues, which sorts by underlying value rather than by declaration
        // order.
        return Enum.GetValues<EngineSigningOptions.CertificationLevel>().Select(static raw => BY_INNER[raw]!).ToArray();
    }
    public static CertificationLevel FORM_FILLING_ALLOWED => BY_INNER[EngineSigningOptions.CertificationLevel.FORM_FILLING_ALLOWED];
    public static CertificationLevel FORM_FILLING_AND_ANNOTATIONS_ALLOWED => BY_INNER[EngineSigningOptions.CertificationLevel.FORM_FILLING_AND_ANNOTATIONS_ALLOWED];
    public static CertificationLevel NOT_CERTIFIED => BY_INNER[EngineSigningOptions.CertificationLevel.NOT_CERTIFIED];
    public static CertificationLevel NO_CHANGES_ALLOWED => BY_INNER[EngineSigningOptions.CertificationLevel.NO_CHANGES_ALLOWED];
    public string EnumName => _ref.ToString();
    public override string ToString() {
        return _ref.ToString();
    }
}

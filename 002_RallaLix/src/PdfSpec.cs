/*
 * Wraps an engine PdfSpec so .NET code can query and combine PDF, PDF/A and PDF/UA specification
 * objects. Each query has a private Core method that casts the held object through Unwrap and
 * calls the engine method of the same name, plus a public method that passes that Core method to
 * bhb. Static lookups and the named static properties fetch engine objects and pass them through
 * bhb before casting to PdfSpec. Id, Xid and Name instead read and write engine fields directly
 * and skip bhb.
 */
using System;
using static A.A;

namespace RallaLix;

public class PdfSpec {
	/// <summary>
	/// Held as Object; Unwrap casts it on every call, so it must be an engine PdfSpec for any
	/// member to work.
	/// </summary>
	internal readonly Object wrapped;

	/// <summary>
	/// Stores the given engine object as is; wrappers built around the same engine object compare
	/// equal through Equals.
	/// </summary>
	internal PdfSpec(Object wrapped, bab marker) {
		this.wrapped = wrapped;
	}

	public override String ToString() {
		return RallaLix.Java.Lang.JObject.ToString(wrapped);
	}

	public override bool Equals(Object? obj) {
		PdfSpec? other = obj as PdfSpec;
		// Equality goes by the wrapped engine objects through Object.Equals, so two distinct
		// wrapper instances around equal engine specs count as equal.
		return other != null && Object.Equals(this.wrapped, other.wrapped);
	}

	public override int GetHashCode() {
		return RallaLix.Java.Lang.JObject.HashCode(this.wrapped);
	}

	[System.Runtime.CompilerServices.SpecialName]
	private RallaLix.Engine.PdfSpec Unwrap() {
		return (RallaLix.Engine.PdfSpec) this.wrapped;
	}

	public PdfSpec Combine(PdfSpec? spec) {
		// A null spec is handed to the engine as null rather than rejected here; the engine result
		// passes through bhb before the cast to PdfSpec.
		return bhb<PdfSpec>(() => (PdfSpec) bhb((Object) Unwrap().Combine((RallaLix.Engine.PdfSpec) spec?.wrapped!)));
	}

	public PdfSpec WithMinimumVersion(PdfSpec version) {
		// Same pattern as Combine: the version's wrapped engine spec, or null, goes to the engine
		// and the result comes back through bhb.
		return bhb<PdfSpec>(() => (PdfSpec) bhb((Object) Unwrap().WithMinimumVersion((RallaLix.Engine.PdfSpec) version?.wrapped!)));
	}

	/// <summary>
	/// Each private Core method from here on unwraps and calls the engine method of the same name,
	/// returning its value unchanged; the public methods further down pass them to bhb as method
	/// groups.
	/// </summary>
	private bool AllowsAttachmentsCore() {
		return Unwrap().AllowsAttachments();
	}
	private bool AllowsDocLevelAttachmentsCore() {
		return Unwrap().AllowsDocLevelAttachments();
	}
	private bool AllowsEncryptionCore() {
		return Unwrap().AllowsEncryption();
	}
	private bool AllowsExternalHyperlinkingCore() {
		return Unwrap().AllowsExternalHyperlinking();
	}
	private bool AllowsPdfFormsCore() {
		return Unwrap().AllowsPdfForms();
	}
	private bool AllowsTransparencyCore() {
		return Unwrap().AllowsTransparency();
	}
	private bool HasPdfVersionCore() {
		return Unwrap().HasPdfVersion();
	}
	private bool IsPdfaCore() {
		return Unwrap().IsPdfa();
	}
	private bool IsPdfa1Core() {
		return Unwrap().IsPdfa1();
	}
	private bool IsPdfa12Core() {
		return Unwrap().IsPdfa12();
	}
	private bool IsPdfa123Core() {
		return Unwrap().IsPdfa123();
	}
	private bool IsPdfa1234Core() {
		return Unwrap().IsPdfa1234();
	}
	private bool IsPdfa123aCore() {
		return Unwrap().IsPdfa123a();
	}
	private bool IsPdfa123bCore() {
		return Unwrap().IsPdfa123b();
	}
	private bool IsPdfa12aCore() {
		return Unwrap().IsPdfa12a();
	}
	private bool IsPdfa1aCore() {
		return Unwrap().IsPdfa1a();
	}
	private bool IsPdfa1bCore() {
		return Unwrap().IsPdfa1b();
	}
	private bool IsPdfa2Core() {
		return Unwrap().IsPdfa2();
	}
	private bool IsPdfa23Core() {
		return Unwrap().IsPdfa23();
	}
	private bool IsPdfa234Core() {
		return Unwrap().IsPdfa234();
	}
	private bool IsPdfa23aCore() {
		return Unwrap().IsPdfa23a();
	}
	private bool IsPdfa23bCore() {
		return Unwrap().IsPdfa23b();
	}
	private bool IsPdfa23uCore() {
		return Unwrap().IsPdfa23u();
	}
	private bool IsPdfa2uCore() {
		return Unwrap().IsPdfa2u();
	}
	private bool IsPdfa3Core() {
		return Unwrap().IsPdfa3();
	}
	private bool IsPdfa4Core() {
		return Unwrap().IsPdfa4();
	}
	private bool IsPdfa4eCore() {
		return Unwrap().IsPdfa4e();
	}
	private bool IsPdfa4fCore() {
		return Unwrap().IsPdfa4f();
	}
	private bool IsPdfuaCore() {
		return Unwrap().IsPdfua();
	}
	private bool IsPdfua1Core() {
		return Unwrap().IsPdfua1();
	}
	private bool IsPdfua2Core() {
		return Unwrap().IsPdfua2();
	}
	private bool RequiresColorspaceCore() {
		return Unwrap().RequiresColorspace();
	}
	private bool RequiresMetadataCore() {
		return Unwrap().RequiresMetadata();
	}
	private bool RequiresOutputInternetCore() {
		return Unwrap().RequiresOutputInternet();
	}
	private bool RequiresReliableUnicodeSemanticsCore() {
		return Unwrap().RequiresReliableUnicodeSemantics();
	}
	private bool RequiresTaggingCore() {
		return Unwrap().RequiresTagging();
	}
	private int GetPdfExtLevelCore() {
		return Unwrap().GetPdfExtLevel();
	}
	private int GetPdfaVersionCore() {
		return Unwrap().GetPdfaVersion();
	}
	private int GetPdfuaVersionCore() {
		return Unwrap().GetPdfuaVersion();
	}
	private String GetPdfVersionLabelCore() {
		// Returns the engine's label string untouched; GetPdfVersionLabel routes it through bhb
		// like the boolean and integer queries.
		return Unwrap().GetPdfVersionLabel();
	}

	public bool AllowsAttachments() {
		// Passes the argument-free Core method straight to bhb as a method group; every boolean
		// and integer query from here to GetPdfuaVersion follows this pattern.
		return bhb<bool>(AllowsAttachmentsCore);
	}

	public bool AllowsDocLevelAttachments() {
		return bhb<bool>(AllowsDocLevelAttachmentsCore);
	}

	public bool AllowsEncryption() {
		return bhb<bool>(AllowsEncryptionCore);
	}

	public bool AllowsExternalHyperlinking() {
		return bhb<bool>(AllowsExternalHyperlinkingCore);
	}

	public bool AllowsPdfForms() {
		return bhb<bool>(AllowsPdfFormsCore);
	}

	public bool AllowsTransparency() {
		return bhb<bool>(AllowsTransparencyCore);
	}

	public bool HasPdfVersion() {
		return bhb<bool>(HasPdfVersionCore);
	}

	public bool IsPdfa() {
		return bhb<bool>(IsPdfaCore);
	}

	public bool IsPdfa1() {
		return bhb<bool>(IsPdfa1Core);
	}

	public bool IsPdfa12() {
		return bhb<bool>(IsPdfa12Core);
	}

	public bool IsPdfa123() {
		return bhb<bool>(IsPdfa123Core);
	}

	public bool IsPdfa1234() {
		return bhb<bool>(IsPdfa1234Core);
	}

	public bool IsPdfa123a() {
		return bhb<bool>(IsPdfa123aCore);
	}

	public bool IsPdfa123b() {
		return bhb<bool>(IsPdfa123bCore);
	}

	public bool IsPdfa12a() {
		return bhb<bool>(IsPdfa12aCore);
	}

	public bool IsPdfa1a() {
		return bhb<bool>(IsPdfa1aCore);
	}

	public bool IsPdfa1b() {
		return bhb<bool>(IsPdfa1bCore);
	}

	public bool IsPdfa2() {
		return bhb<bool>(IsPdfa2Core);
	}

	public bool IsPdfa23() {
		return bhb<bool>(IsPdfa23Core);
	}

	public bool IsPdfa234() {
		return bhb<bool>(IsPdfa234Core);
	}

	public bool IsPdfa23a() {
		return bhb<bool>(IsPdfa23aCore);
	}

	public bool IsPdfa23b() {
		return bhb<bool>(IsPdfa23bCore);
	}

	public bool IsPdfa23u() {
		return bhb<bool>(IsPdfa23uCore);
	}

	public bool IsPdfa2u() {
		return bhb<bool>(IsPdfa2uCore);
	}

	public bool IsPdfa3() {
		return bhb<bool>(IsPdfa3Core);
	}

	public bool IsPdfa4() {
		return bhb<bool>(IsPdfa4Core);
	}

	public bool IsPdfa4e() {
		return bhb<bool>(IsPdfa4eCore);
	}

	public bool IsPdfa4f() {
		return bhb<bool>(IsPdfa4fCore);
	}

	public bool IsPdfua() {
		return bhb<bool>(IsPdfuaCore);
	}

	public bool IsPdfua1() {
		return bhb<bool>(IsPdfua1Core);
	}

	public bool IsPdfua2() {
		return bhb<bool>(IsPdfua2Core);
	}

	public bool RequiresColorspace() {
		return bhb<bool>(RequiresColorspaceCore);
	}

	public bool RequiresMetadata() {
		return bhb<bool>(RequiresMetadataCore);
	}

	public bool RequiresOutputInternet() {
		return bhb<bool>(RequiresOutputInternetCore);
	}

	public bool RequiresReliableUnicodeSemantics() {
		return bhb<bool>(RequiresReliableUnicodeSemanticsCore);
	}

	public bool RequiresTagging() {
		return bhb<bool>(RequiresTaggingCore);
	}

	public int GetPdfExtLevel() {
		return bhb<int>(GetPdfExtLevelCore);
	}

	public int GetPdfaVersion() {
		return bhb<int>(GetPdfaVersionCore);
	}

	public int GetPdfuaVersion() {
		return bhb<int>(GetPdfuaVersionCore);
	}

	public static PdfSpec GetByID(int id) {
		// Static lookup by numeric id; the engine's spec object goes through bhb and is cast to
		// PdfSpec.
		return bhb<PdfSpec>(() => (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.GetByID(id)));
	}

	public static PdfSpec GetByLabel(String label) {
		// The label is forwarded unchanged; what an unknown label yields is decided by the engine,
		// not here.
		return bhb<PdfSpec>(() => (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.GetByLabel(label)));
	}

	public static PdfSpec GetInstance(String label) {
		// Forwards the label to the engine's GetInstance, a separate call from GetByLabel; the
		// wrapper adds no checks to either.
		return bhb<PdfSpec>(() => (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.GetInstance(label)));
	}

	public static bool AreCompatible(PdfSpec? pdf, PdfSpec? pdfa1, PdfSpec? pdfa2) {
		// Any of the three arguments may be null and then reaches the engine as null; the bool
		// result comes back through bhb without a cast.
		return bhb(() => RallaLix.Engine.PdfSpec.AreCompatible((RallaLix.Engine.PdfSpec) pdf?.wrapped!, (RallaLix.Engine.PdfSpec) pdfa1?.wrapped!, (RallaLix.Engine.PdfSpec) pdfa2?.wrapped!));
	}

	public int Id {
		get {
			// Reads the engine field directly, outside bhb.
			return this.Unwrap().id;
		}
		set {
			// Writes straight into the shared engine object, so the change is seen through every
			// wrapper around it and by any engine code that holds it.
			this.Unwrap().id = value;
		}
	}

	public int Xid {
		get {
			// Like Id, reads and writes the engine field directly.
			return this.Unwrap().xid;
		}
		set {
			this.Unwrap().xid = value;
		}
	}

	public static PdfSpec FacturX {
		get {
			// Each read fetches the engine's static value and passes it through bhb before the
			// cast, with no lambda; since the class does not overload ==, compare the results of
			// repeated reads with Equals, which goes by the wrapped engine objects, rather than by
			// reference.
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.FacturX);
		}
	}

	public static PdfSpec FacturX_a {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.FacturX_a);
		}
	}

	public static PdfSpec PDFA_1A {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_1A);
		}
	}

	public static PdfSpec PDFA_1B {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_1B);
		}
	}

	public static PdfSpec PDFA_2A {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_2A);
		}
	}

	public static PdfSpec PDFA_2B {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_2B);
		}
	}

	public static PdfSpec PDFA_2U {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_2U);
		}
	}

	public static PdfSpec PDFA_3A {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_3A);
		}
	}

	public static PdfSpec PDFA_3B {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_3B);
		}
	}

	public static PdfSpec PDFA_3U {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_3U);
		}
	}

	public static PdfSpec PDFA_4 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_4);
		}
	}

	public static PdfSpec PDFA_4E {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFA_4E);
		}
	}

	public static PdfSpec PDFUA_1 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFUA_1);
		}
	}

	public static PdfSpec PDFUA_2 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDFUA_2);
		}
	}

	public static PdfSpec PDF_1_0 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_0);
		}
	}

	public static PdfSpec PDF_1_1 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_1);
		}
	}

	public static PdfSpec PDF_1_2 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_2);
		}
	}

	public static PdfSpec PDF_1_3 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_3);
		}
	}

	public static PdfSpec PDF_1_4 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_4);
		}
	}

	public static PdfSpec PDF_1_5 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_5);
		}
	}

	public static PdfSpec PDF_1_6 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_6);
		}
	}

	public static PdfSpec PDF_1_7 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7);
		}
	}

	public static PdfSpec PDF_1_7_1 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_1);
		}
	}

	public static PdfSpec PDF_1_7_10 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_10);
		}
	}

	public static PdfSpec PDF_1_7_11 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_11);
		}
	}

	public static PdfSpec PDF_1_7_2 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_2);
		}
	}

	public static PdfSpec PDF_1_7_3 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_3);
		}
	}

	public static PdfSpec PDF_1_7_4 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_4);
		}
	}

	public static PdfSpec PDF_1_7_5 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_5);
		}
	}

	public static PdfSpec PDF_1_7_6 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_6);
		}
	}

	public static PdfSpec PDF_1_7_7 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_7);
		}
	}

	public static PdfSpec PDF_1_7_8 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_8);
		}
	}

	public static PdfSpec PDF_1_7_9 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_1_7_9);
		}
	}

	public static PdfSpec PDF_2_0 {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.PDF_2_0);
		}
	}

	public static PdfSpec ZUGFeRD {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.ZUGFeRD);
		}
	}

	public static PdfSpec ZUGFeRD_a {
		get {
			return (PdfSpec) bhb((Object) RallaLix.Engine.PdfSpec.ZUGFeRD_a);
		}
	}

	public static String ListKeywords() {
		// Static call forwarded through bhb inside a lambda; the returned string is passed back
		// unchanged.
		return bhb<String>(() => RallaLix.Engine.PdfSpec.ListKeywords());
	}

	public String GetPdfVersionLabel() {
		return bhb<String>(GetPdfVersionLabelCore);
	}

	public String Name {
		get {
			// Name, like Id and Xid, maps onto a public engine field and bypasses bhb on both get
			// and set.
			return this.Unwrap().name;
		}
		set {
			this.Unwrap().name = value;
		}
	}
}

/*
 * Lets .NET callers sign a PDF through an engine signer object, taking input as a byte array, a
 * pair of files or a pair of streams; each overload converts its arguments to engine types and
 * runs the engine call inside bhb.
 */
using System;
using RallaLix.Java.Io;
using static A.A;

namespace RallaLix;

public class PdfSigner {
	internal readonly Object wrapped;

	internal PdfSigner(Object wrapped, bab marker) {
		this.wrapped = wrapped;
	}

	public override String ToString() {
		return RallaLix.Java.Lang.JObject.ToString(wrapped);
	}

	public override bool Equals(Object? obj) {
		PdfSigner? other = obj as PdfSigner;
		return other != null && Object.Equals(this.wrapped, other.wrapped);
	}

	public override int GetHashCode() {
		return RallaLix.Java.Lang.JObject.HashCode(this.wrapped);
	}

	[System.Runtime.CompilerServices.SpecialName]
	private RallaLix.Engine.Pdf.Sign.PdfSigner Unwrap() {
		return (RallaLix.Engine.Pdf.Sign.PdfSigner) this.wrapped;
	}

	/// <summary>
	/// Creates the engine signer inside a lambda given to bhb and hands the result to the internal
	/// constructor.
	/// </summary>
	public PdfSigner() : this(bhb<RallaLix.Engine.Pdf.Sign.PdfSigner>(() => new RallaLix.Engine.Pdf.Sign.PdfSigner()), default(bab)) {
	}

	public SignResult SignForResult(byte[] inputPdfBytes, SigningIdentity identity, SigningOptions options) {
		// The byte array is cast to sbyte[] through Object, a reference conversion the CLR allows
		// between these array types; a null identity or options reaches the engine as null.
		return bhb<SignResult>(() => (SignResult) bhb((Object) Unwrap().SignForResult((sbyte[]) (Object) inputPdfBytes!, (RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity) identity?._wrapped!, (RallaLix.Engine.Pdf.Sign.SigningOptions) options?._wrapped!)));
	}

	public byte[] Sign(byte[] inputPdfBytes, SigningIdentity identity, SigningOptions options) {
		return bhb<byte[]>(() => (byte[]) (Object) Unwrap().Sign((sbyte[]) (Object) inputPdfBytes!, (RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity) identity?._wrapped!, (RallaLix.Engine.Pdf.Sign.SigningOptions) options?._wrapped!));
	}

	public void Sign(System.IO.FileInfo? inputPdf, System.IO.FileInfo? outputPdf, SigningIdentity? identity, SigningOptions? options) {
		// Only FullName is passed on, so a relative path becomes absolute; a null FileInfo becomes
		// a null engine File.
		bhb(() => Unwrap().Sign(inputPdf == null ? null : new RallaLix.Java.Io.File(inputPdf.FullName), outputPdf == null ? null : new RallaLix.Java.Io.File(outputPdf.FullName), (RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity) identity?._wrapped!, (RallaLix.Engine.Pdf.Sign.SigningOptions) options?._wrapped!));
	}

	public void Sign(System.IO.Stream? input, System.IO.Stream output, SigningIdentity identity, SigningOptions options) {
		// Streams are adapted by InputStreamFromStream and OutputStreamToStream; a null input is
		// passed on as null.
		bhb(() => Unwrap().Sign(input == null ? null : (InputStream) new InputStreamFromStream(input), output == null ? null : (OutputStream) new OutputStreamToStream(output), (RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity) identity?._wrapped!, (RallaLix.Engine.Pdf.Sign.SigningOptions) options?._wrapped!));
	}
}

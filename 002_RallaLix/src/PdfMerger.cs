using System;
using System.IO;
using RallaLix.Java.Io;

namespace RallaLix;

/// <summary>
/// Public wrapper that forwards every call to an engine merger held as an untyped object, so its
/// identity, text and hash all come from the wrapped instance.
/// </summary>
public class PdfMerger
{
  internal readonly object Wrapped;

  /// <summary>
  /// The marker argument only tells this constructor apart from the public one; its value is never
  /// read.
  /// </summary>
  internal PdfMerger(object wrapped, global::A.A.bab marker)
  {
    Wrapped = wrapped;
  }

  /// <summary>
  /// The engine merger is built inside the bhb call, so any failure while constructing it passes
  /// through the same route as every forwarded call.
  /// </summary>
  public PdfMerger() : this(global::A.A.bhb<Engine.Pdf.Merge.PdfMerger>(() => new Engine.Pdf.Merge.PdfMerger()), default(global::A.A.bab))
  {
  }

  public override string ToString() => global::RallaLix.Java.Lang.JObject.ToString(Wrapped);

  public override bool Equals(object obj)
  {
    PdfMerger other = obj as PdfMerger;
    // Two wrappers are equal only when their wrapped engine objects are equal, so separate
    // wrappers around one engine merger compare as equal.
    return other != null && object.Equals(Wrapped, other.Wrapped);
  }

  public override int GetHashCode() => global::RallaLix.Java.Lang.JObject.HashCode(Wrapped);

  /// <summary>
  /// The cast holds as long as Wrapped was set to an engine merger, which the public constructor
  /// always does.
  /// </summary>
  private Engine.Pdf.Merge.PdfMerger Target() => (Engine.Pdf.Merge.PdfMerger)Wrapped;

  /// <param name="pdfFile">the PDF file to merge</param>
  public PdfMergeSource AddSource(FileInfo pdfFile) => global::A.A.bhb<PdfMergeSource>(() => (PdfMergeSource)global::A.A.bhb((object)Target().AddSource(pdfFile == null ? null : new global::RallaLix.Java.Io.File(pdfFile.FullName))));

  /// <param name="pdfFile">the password-protected PDF file to merge</param>
  /// <param name="password">the password to unlock the PDF file</param>
  public PdfMergeSource AddSource(FileInfo pdfFile, System.String password) => global::A.A.bhb<PdfMergeSource>(() => (PdfMergeSource)global::A.A.bhb((object)Target().AddSource(pdfFile == null ? null : new global::RallaLix.Java.Io.File(pdfFile.FullName), password)));

  /// <param name="pdfStream">the PDF stream to merge</param>
  public PdfMergeSource AddSource(Stream pdfStream) => global::A.A.bhb<PdfMergeSource>(() => (PdfMergeSource)global::A.A.bhb((object)Target().AddSource(pdfStream == null ? null : new global::RallaLix.Java.Io.InputStreamFromStream(pdfStream))));

  /// <param name="pdfStream">the password-protected PDF stream to merge</param>
  /// <param name="password">the password to unlock the PDF stream</param>
  public PdfMergeSource AddSource(Stream pdfStream, System.String password) => global::A.A.bhb<PdfMergeSource>(() => (PdfMergeSource)global::A.A.bhb((object)Target().AddSource(pdfStream == null ? null : new global::RallaLix.Java.Io.InputStreamFromStream(pdfStream), password)));

  /// <param name="pdfBytes">the bytes of the PDF file to merge</param>
  public PdfMergeSource AddSource(byte[] pdfBytes) => global::A.A.bhb<PdfMergeSource>(() => (PdfMergeSource)global::A.A.bhb((object)Target().AddSource((sbyte[])(object)pdfBytes)));

  /// <param name="pdfBytes">the bytes of the password-protected PDF file to merge</param>
  /// <param name="password">the password to unlock the PDF file</param>
  public PdfMergeSource AddSource(byte[] pdfBytes, System.String password) => global::A.A.bhb<PdfMergeSource>(() => (PdfMergeSource)global::A.A.bhb((object)Target().AddSource((sbyte[])(object)pdfBytes, password)));

  /// <summary>
  /// Encrypts the output PDF using the specified options.
  /// Passing <c>null</c> disables output encryption.
  /// </summary>
  public PdfMerger EncryptOutput(PdfEncryptorOptions? options) => global::A.A.bhb<PdfMerger>(() => (PdfMerger)global::A.A.bhb((object)Target().EncryptOutput((Engine.Pdf.Cos.Security.PdfEncryptor.Options)options?.native)));

  /// <summary>
  /// Encrypts the output PDF with the supplied passwords and default algorithm. 
  /// </summary>
  public PdfMerger EncryptOutput(System.String userPassword, System.String ownerPassword) => global::A.A.bhb<PdfMerger>(() => (PdfMerger)global::A.A.bhb((object)Target().EncryptOutput(userPassword, ownerPassword)));

  /// <summary>
  /// Updates merged metadata entries. For example,
  /// <c>Info("Title", "Merged Report")</c>.
  /// </summary>
  public PdfMerger Info(System.String key, System.String value) => global::A.A.bhb<PdfMerger>(() => (PdfMerger)global::A.A.bhb((object)Target().Info(key, value)));

  /// <summary>
  /// Maps an added source index to the source whose language should be retained.
  /// </summary>
  /// <param name="sourceIndex">the zero-based source index to override</param>
  public PdfMerger LanguageFromSource(int sourceIndex) => global::A.A.bhb<PdfMerger>(() => (PdfMerger)global::A.A.bhb((object)Target().LanguageFromSource(sourceIndex)));

  /// <summary>
  /// Enables or disables merged outline handling.
  /// </summary>
  /// <param name="enabled">whether merge should preserve and update outlines</param>
  public PdfMerger MergeOutlines(bool enabled) => global::A.A.bhb<PdfMerger>(() => (PdfMerger)global::A.A.bhb((object)Target().MergeOutlines(enabled)));

  /// <summary>
  /// The engine returns signed bytes; the cast through object reinterprets that array as byte[]
  /// instead of copying it.
  /// </summary>
  public byte[] MergeToBytes() => global::A.A.bhb<byte[]>(() => (byte[])(object)Target().MergeToBytes());

  /// <summary>
  /// A null FileInfo reaches the engine as a null file, not as an exception raised here.
  /// </summary>
  public void Merge(FileInfo outputFile) => global::A.A.bhb(new Action(() => Target().Merge(outputFile == null ? null : new global::RallaLix.Java.Io.File(outputFile.FullName))));

  /// <summary>
  /// The .NET stream is adapted to the engine's output stream type; null is passed on unchanged.
  /// </summary>
  public void Merge(Stream @out) => global::A.A.bhb(new Action(() => Target().Merge(@out == null ? null : new global::RallaLix.Java.Io.OutputStreamToStream(@out))));
}

using System;

namespace RallaLix;

/// <summary>
/// Fluent options builder; each setter forwards to the engine options and returns the wrapper that
/// bhb produces for the engine's result.
/// </summary>
public class PdfOptimizerOptions
{
  internal readonly object Wrapped;

  internal PdfOptimizerOptions(object wrapped, global::A.A.bab marker)
  {
    Wrapped = wrapped;
  }

  /// <summary>
  /// The engine options are created with their defaults; settings not changed keep the engine's
  /// values.
  /// </summary>
  public PdfOptimizerOptions() : this(global::A.A.bhb<Engine.Pdf.Optimizer.PdfOptimizer.Options>(() => new Engine.Pdf.Optimizer.PdfOptimizer.Options()), default(global::A.A.bab))
  {
  }

  public override string ToString() => global::RallaLix.Java.Lang.JObject.ToString(Wrapped);

  public override bool Equals(object obj)
  {
    PdfOptimizerOptions other = obj as PdfOptimizerOptions;
    return other != null && object.Equals(Wrapped, other.Wrapped);
  }

  public override int GetHashCode() => global::RallaLix.Java.Lang.JObject.HashCode(Wrapped);

  /// <summary>
  /// Optimize reads Wrapped directly from this class, so Wrapped must always hold engine options.
  /// </summary>
  private Engine.Pdf.Optimizer.PdfOptimizer.Options Target() => (Engine.Pdf.Optimizer.PdfOptimizer.Options)Wrapped;

  /// <summary>
  /// Removes duplicate content streams when they are safe for the selected
  /// document set.
  /// </summary>
  public PdfOptimizerOptions DeduplicateContent(bool deduplicateContent) => global::A.A.bhb<PdfOptimizerOptions>(() => (PdfOptimizerOptions)global::A.A.bhb((object)Target().DeduplicateContent(deduplicateContent)));

  /// <summary>
  /// Encrypts the optimized output PDF using the specified options.
  /// Passing <c>null</c> disables output encryption.
  /// </summary>
  public PdfOptimizerOptions EncryptOutput(PdfEncryptorOptions? options) => global::A.A.bhb<PdfOptimizerOptions>(() => (PdfOptimizerOptions)global::A.A.bhb((object)Target().EncryptOutput((Engine.Pdf.Cos.Security.PdfEncryptor.Options)options?.native)));

  /// <summary>
  /// Encrypts the optimized output PDF with the supplied passwords and default
  /// algorithm. Use <see cref="EncryptOutput(PdfEncryptorOptions)"/> for more
  /// control.
  /// </summary>
  public PdfOptimizerOptions EncryptOutput(System.String userPassword, System.String ownerPassword) => global::A.A.bhb<PdfOptimizerOptions>(() => (PdfOptimizerOptions)global::A.A.bhb((object)Target().EncryptOutput(userPassword, ownerPassword)));

  /// <summary>
  /// Marks the optimized PDF as a fast-web-view document with linearized
  /// first-page metadata and hint streams.
  /// </summary>
  public PdfOptimizerOptions Linearize(bool linearize) => global::A.A.bhb<PdfOptimizerOptions>(() => (PdfOptimizerOptions)global::A.A.bhb((object)Target().Linearize(linearize)));

  /// <summary>
  /// Supplies the user password for encrypted input PDFs.
  /// </summary>
  public PdfOptimizerOptions Password(System.String password) => global::A.A.bhb<PdfOptimizerOptions>(() => (PdfOptimizerOptions)global::A.A.bhb((object)Target().Password(password)));
}

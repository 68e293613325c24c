using System;
using System.IO;
using RallaLix.Java.Io;

namespace RallaLix;

/// <summary>
/// Static entry points that adapt .NET files, streams and byte arrays to the engine optimizer;
/// instances only carry identity.
/// </summary>
public class PdfOptimizer
{
  internal readonly object Wrapped;

  internal PdfOptimizer(object wrapped, global::A.A.bab marker)
  {
    Wrapped = wrapped;
  }

  public override string ToString() => global::RallaLix.Java.Lang.JObject.ToString(Wrapped);

  public override bool Equals(object obj)
  {
    PdfOptimizer other = obj as PdfOptimizer;
    return other != null && object.Equals(Wrapped, other.Wrapped);
  }

  public override int GetHashCode() => global::RallaLix.Java.Lang.JObject.HashCode(Wrapped);

  private Engine.Pdf.Optimizer.PdfOptimizer Target() => (Engine.Pdf.Optimizer.PdfOptimizer)Wrapped;

  /// <param name="inputFile">the PDF file to optimize</param>
  /// <param name="options">optimization options</param>
  /// <param name="outputFile">the optimized PDF file to create</param>
  public static PdfOptimizeResult Optimize(FileInfo inputFile, PdfOptimizerOptions? options, FileInfo outputFile) => global::A.A.bhb<PdfOptimizeResult>(() => (PdfOptimizeResult)global::A.A.bhb((object)Engine.Pdf.Optimizer.PdfOptimizer.Optimize(inputFile == null ? null : new global::RallaLix.Java.Io.File(inputFile.FullName), (Engine.Pdf.Optimizer.PdfOptimizer.Options)options?.Wrapped, outputFile == null ? null : new global::RallaLix.Java.Io.File(outputFile.FullName))));

  /// <param name="pdfFile">the PDF file to optimize</param>
  public static PdfOptimizeResult Optimize(FileInfo pdfFile) => global::A.A.bhb<PdfOptimizeResult>(() => (PdfOptimizeResult)global::A.A.bhb((object)Engine.Pdf.Optimizer.PdfOptimizer.Optimize(pdfFile == null ? null : new global::RallaLix.Java.Io.File(pdfFile.FullName))));

  /// <param name="pdfFile">the PDF file to optimize</param>
  /// <param name="options">optimization options</param>
  public static PdfOptimizeResult Optimize(FileInfo pdfFile, PdfOptimizerOptions? options) => global::A.A.bhb<PdfOptimizeResult>(() => (PdfOptimizeResult)global::A.A.bhb((object)Engine.Pdf.Optimizer.PdfOptimizer.Optimize(pdfFile == null ? null : new global::RallaLix.Java.Io.File(pdfFile.FullName), (Engine.Pdf.Optimizer.PdfOptimizer.Options)options?.Wrapped)));

  /// <param name="in">the input stream containing the PDF document</param>
  public static PdfOptimizeResult Optimize(Stream @in) => global::A.A.bhb<PdfOptimizeResult>(() => (PdfOptimizeResult)global::A.A.bhb((object)Engine.Pdf.Optimizer.PdfOptimizer.Optimize(@in == null ? null : new global::RallaLix.Java.Io.InputStreamFromStream(@in))));

  /// <param name="in">the input stream containing the PDF document</param>
  /// <param name="options">optimization options</param>
  public static PdfOptimizeResult Optimize(Stream @in, PdfOptimizerOptions? options) => global::A.A.bhb<PdfOptimizeResult>(() => (PdfOptimizeResult)global::A.A.bhb((object)Engine.Pdf.Optimizer.PdfOptimizer.Optimize(@in == null ? null : new global::RallaLix.Java.Io.InputStreamFromStream(@in), (Engine.Pdf.Optimizer.PdfOptimizer.Options)options?.Wrapped)));

  /// <param name="pdfBytes">the PDF document bytes</param>
  public static PdfOptimizeResult Optimize(byte[] pdfBytes) => global::A.A.bhb<PdfOptimizeResult>(() => (PdfOptimizeResult)global::A.A.bhb((object)Engine.Pdf.Optimizer.PdfOptimizer.Optimize((sbyte[])(object)pdfBytes)));

  /// <param name="pdfBytes">the PDF document bytes</param>
  /// <param name="options">optimization options</param>
  public static PdfOptimizeResult Optimize(byte[] pdfBytes, PdfOptimizerOptions? options) => global::A.A.bhb<PdfOptimizeResult>(() => (PdfOptimizeResult)global::A.A.bhb((object)Engine.Pdf.Optimizer.PdfOptimizer.Optimize((sbyte[])(object)pdfBytes, (Engine.Pdf.Optimizer.PdfOptimizer.Options)options?.Wrapped)));

  /// <param name="pdfBytes">the PDF document bytes</param>
  /// <param name="options">optimization options</param>
  /// <param name="out">the output stream for the optimized PDF bytes</param>
  public static PdfOptimizeResult Optimize(byte[] pdfBytes, PdfOptimizerOptions? options, Stream @out) => global::A.A.bhb<PdfOptimizeResult>(() => (PdfOptimizeResult)global::A.A.bhb((object)Engine.Pdf.Optimizer.PdfOptimizer.Optimize((sbyte[])(object)pdfBytes, (Engine.Pdf.Optimizer.PdfOptimizer.Options)options?.Wrapped, @out == null ? null : new global::RallaLix.Java.Io.OutputStreamToStream(@out))));
}

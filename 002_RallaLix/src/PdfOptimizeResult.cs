/*
 * Exposes the outcome of a PDF optimization run: the optimized bytes, plus byte and object counts
 * for input and output. Each getter casts Wrapped through Target and returns the engine's matching
 * value. Equality, hashing and text come from the wrapped object.
 */
using System;

namespace RallaLix;

public class PdfOptimizeResult
{
  internal readonly object Wrapped;

  internal PdfOptimizeResult(object wrapped, global::A.A.bab marker)
  {
    Wrapped = wrapped;
  }

  public override string ToString() => global::RallaLix.Java.Lang.JObject.ToString(Wrapped);

  public override bool Equals(object obj)
  {
    PdfOptimizeResult other = obj as PdfOptimizeResult;
    // Two results are equal only when both are PdfOptimizeResult and their wrapped objects are
    // equal.
    return other != null && object.Equals(Wrapped, other.Wrapped);
  }

  public override int GetHashCode() => global::RallaLix.Java.Lang.JObject.HashCode(Wrapped);

  private Engine.Pdf.Optimizer.PdfOptimizeResult Target() => (Engine.Pdf.Optimizer.PdfOptimizeResult)Wrapped;

  /// <summary>
  /// Casting through object lets the engine's array be returned as byte[].
  /// </summary>
  public byte[] GetOptimizedPdf() => global::A.A.bhb<byte[]>(() => (byte[])(object)Target().GetOptimizedPdf());

  public int GetDuplicateObjectCount() => global::A.A.bhb<int>(() => Target().GetDuplicateObjectCount());

  public int GetInputByteCount() => global::A.A.bhb<int>(() => Target().GetInputByteCount());

  public int GetInputObjectCount() => global::A.A.bhb<int>(() => Target().GetInputObjectCount());

  public int GetOutputByteCount() => global::A.A.bhb<int>(() => Target().GetOutputByteCount());

  public int GetOutputObjectCount() => global::A.A.bhb<int>(() => Target().GetOutputObjectCount());

  public int GetRemovedObjectCount() => global::A.A.bhb<int>(() => Target().GetRemovedObjectCount());
}

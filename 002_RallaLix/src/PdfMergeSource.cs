/*
 * Wraps an engine merge-source object held in Wrapped and forwards each call to it. Target casts
 * Wrapped back to the engine type before use. Equality, hashing and text all come from the wrapped
 * object.
 */
using System;

namespace RallaLix;

public class PdfMergeSource
{
  internal readonly object Wrapped;

  internal PdfMergeSource(object wrapped, global::A.A.bab marker)
  {
    Wrapped = wrapped;
  }

  public override string ToString() => global::RallaLix.Java.Lang.JObject.ToString(Wrapped);

  public override bool Equals(object obj)
  {
    PdfMergeSource other = obj as PdfMergeSource;
    // Wrappers are equal when their wrapped objects are equal, and null or another type gives
    // false.
    return other != null && object.Equals(Wrapped, other.Wrapped);
  }

  public override int GetHashCode() => global::RallaLix.Java.Lang.JObject.HashCode(Wrapped);

  private Engine.Pdf.Merge.PdfMergeSource Target() => (Engine.Pdf.Merge.PdfMergeSource)Wrapped;

  /// <summary>
  /// Limits this source to the selected one-based pages. For example
  /// <c>"1,3,5-8"</c> selects pages 1, 3, and pages 5 through 8.
  /// </summary>
  public PdfMergeSource SelectPages(System.String pageRange) => global::A.A.bhb<PdfMergeSource>(() => (PdfMergeSource)global::A.A.bhb((object)Target().SelectPages(pageRange)));
}

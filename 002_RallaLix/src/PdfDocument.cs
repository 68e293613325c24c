using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix;

/// <summary>
/// Represents a PDF document that can be created from sources and has some further manipulation API.
/// </summary>
public class PdfDocument : PdfDocumentBase {
  /// <summary>
  /// Represents a PDF document.
  /// </summary>
  /// <param name="native">the wrapped engine document</param>
  /// <param name="type">marker value</param>
  internal PdfDocument(Object native, global::A.A.bab type) : base(native, type){}

  /// <summary>
  /// Represents a PDF document that can be created from sources and has some further manipulation API.
  /// </summary>
  /// <param name="pdf">PDF file data</param>
  /// <param name="id">document source location</param>
  public PdfDocument(byte[] pdf, string id) : this(global::A.A.bhb<RallaLix.Engine.PdfDocument>(() => new RallaLix.Engine.PdfDocument((sbyte[])(object)pdf, id)), default) {}
  /// <summary>
  /// Represents a PDF document that can be created from sources and has some further manipulation API.
  /// </summary>
  /// <param name="pdf">PDF file data stream</param>
  /// <param name="id">document source location</param>
  public PdfDocument(System.IO.Stream pdf, string id) : this(global::A.A.bhb<RallaLix.Engine.PdfDocument>(() => new RallaLix.Engine.PdfDocument(new ByteArrayInputStream((sbyte[])(object)PD4ML.ReadAllBytes(pdf)), id)), default) {}

  /// <summary>
  /// Represents a PDF document that can be created from sources and has some further manipulation API.
  /// </summary>
  /// <param name="pdf">PDF file URI</param>
  /// <param name="id">document source location</param>
  public PdfDocument(Uri pdf, string id) : this(global::A.A.bhb<RallaLix.Engine.PdfDocument>(() => new RallaLix.Engine.PdfDocument(Runtime.ToUrl(pdf.IsAbsoluteUri ? pdf.AbsoluteUri : pdf.OriginalString), id)), default) {
    
  }

  /// <summary>
  /// Casts the stored object back to the engine type. Only constructors of this class set it, so
  /// the cast holds for instances built here.
  /// </summary>
  private RallaLix.Engine.PdfDocument Native() {
    return (RallaLix.Engine.PdfDocument) native;
  }
}

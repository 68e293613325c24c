/*
 * Wraps an engine-side PDF document and exposes its metadata, page queries and merge operations as
 * public methods. Each instance method casts the stored object back to the engine document type
 * through Native() and runs the engine call inside a lambda handed to global::A.A.bhb. Methods
 * taking a second document unwrap its stored object, and equality, hashing and text form come from
 * the wrapped object rather than the wrapper.
 */
using System;
using RallaLix.Java.Lang;

namespace RallaLix;

public abstract class PdfDocumentBase {
  /// <summary>
  /// Engine object that every instance member reaches through Native(); it is set once in the
  /// constructor and is also what Equals, GetHashCode and ToString work on.
  /// </summary>
  internal readonly Object native;

  internal PdfDocumentBase(object native, global::A.A.bab type) {
    this.native = native;
  }

  public override string ToString() {
    return JObject.ToString(native);
  }

  /// <summary>
  /// Two wrappers are equal when their wrapped objects are equal by object.Equals, so separate
  /// wrappers around the same engine document compare equal; any non-PdfDocumentBase argument,
  /// including null, gives false.
  /// </summary>
  public override bool Equals(Object obj) {
    return obj is PdfDocumentBase that && object.Equals(this.native, that.native);
  }

  /// <summary>
  /// Hashes the wrapped object rather than the wrapper, matching Equals in looking only at native.
  /// </summary>
  public override int GetHashCode() {
    return JObject.HashCode(native);
  }

  /// <summary>
  /// Because of this cast, a wrapper built around an object of another type fails with
  /// InvalidCastException on its first instance call, not at construction.
  /// </summary>
  private RallaLix.Engine.Pdf.PdfDocumentBase Native() {
    return (RallaLix.Engine.Pdf.PdfDocumentBase) native;
  }
  
  public int GetPermissions() {
    return global::A.A.bhb<int>(() => Native().GetPermissions());
  }

  public PageSize GetPageSize(int pageIndex){
    return global::A.A.bhb<PageSize>(() => (PageSize) global::A.A.bhb((object) Native().GetPageSize(pageIndex)));
  }

  public float[] GetPageBox(int pageIndex, string boxName){
    return global::A.A.bhb<float[]>(() => Native().GetPageBox(pageIndex, boxName));
  }

  public int DeletePage(int pageNumber){
    return global::A.A.bhb<int>(() => Native().DeletePage(pageNumber));
  }

  public int GetNumberOfPages(){
    return global::A.A.bhb<int>(() => Native().GetNumberOfPages());
  }
  /// <summary>
  /// Evaluates a page scope string.
  /// </summary>
  /// <param name="scope">scope String "2-3, 5-20, 25, 30-40, 33-35, -"</param>
  /// <param name="pageNum">the total page number</param>
  public static bool[] ComputeScope(string scope, int pageNum) {
    // Static and independent of any wrapped document; the scope string and total page count go
    // straight to the engine's static method.
    return global::A.A.bhb<bool[]>(() => RallaLix.Engine.Pdf.PdfDocumentBase.ComputeScope(scope, pageNum));
  }

  public string DumpOutlines(){
    return global::A.A.bhb<string>(() => Native().DumpOutlines());
  }

  public string GetAuthor(){
    return global::A.A.bhb<string>(() => Native().GetAuthor());
  }

  public string GetCreationDate(){
    return global::A.A.bhb<string>(() => Native().GetCreationDate());
  }

  public string GetCreator(){
    return global::A.A.bhb<string>(() => Native().GetCreator());
  }

  public string GetKeywords(){
    return global::A.A.bhb<string>(() => Native().GetKeywords());
  }

  public string GetMetadata() {
    return global::A.A.bhb<string>(() => Native().GetMetadata());
  }

  public string GetModDate() {
    return global::A.A.bhb<string>(() => Native().GetModDate());
  }

  public string GetPageContent(int pageIndex) {
    return global::A.A.bhb<string>(() => Native().GetPageContent(pageIndex));
  }

  public string GetPdfFormatVersion() {
    return global::A.A.bhb<string>(() => Native().GetPdfFormatVersion());
  }

  public string GetProducer() {
    return global::A.A.bhb<string>(() => Native().GetProducer());
  }

  public string GetSubject() {
    return global::A.A.bhb<string>(() => Native().GetSubject());
  }

  public string GetTitle() {
    return global::A.A.bhb<string>(() => Native().GetTitle());
  }

  /// <summary>
  /// A null argument becomes null through the ?. operator instead of throwing here, leaving the
  /// engine to handle it; otherwise the other wrapper's engine object is cast to the engine
  /// document type.
  /// </summary>
  public void Append(PdfDocumentBase toMerge) {
    global::A.A.bhb(new Action(() => Native().Append((RallaLix.Engine.Pdf.PdfDocumentBase) toMerge?.native)));
  }

  public void Overlay(PdfDocumentBase anotherDoc, int opacity){
    global::A.A.bhb(new Action(() => Native().Overlay((RallaLix.Engine.Pdf.PdfDocumentBase) anotherDoc?.native, opacity)));
  }

  /// <summary>
  /// This overload adds source and destination scope strings, passed unchanged to the engine
  /// together with the opacity.
  /// </summary>
  public void Overlay(PdfDocumentBase anotherDoc, string srcScope, string destScope, int opacity){
    global::A.A.bhb(new Action(() => Native().Overlay((RallaLix.Engine.Pdf.PdfDocumentBase) anotherDoc?.native, srcScope, destScope, opacity)));
  }

  public void Read() {
    global::A.A.bhb(new Action(() => Native().Read()));
  }

  public void SetAuthor(string author) {
    global::A.A.bhb(new Action(() => Native().SetAuthor(author)));
  }

  public void SetCreator(string creator) {
    global::A.A.bhb(new Action(() => Native().SetCreator(creator)));
  }

  public void SetKeywords(string keywords) {
    global::A.A.bhb(new Action(() => Native().SetKeywords(keywords)));
  }

  public void SetModDate(){
    global::A.A.bhb(new Action(() => Native().SetModDate()));
  }

  public void SetSubject(string subject) {
    global::A.A.bhb(new Action(() => Native().SetSubject(subject)));
  }

  public void SetTitle(string title) {
    global::A.A.bhb(new Action(() => Native().SetTitle(title)));
  }

  public void Underlay(PdfDocumentBase anotherDoc, int opacity) {
    global::A.A.bhb(new Action(() => Native().Underlay((RallaLix.Engine.Pdf.PdfDocumentBase) anotherDoc?.native, opacity)));
  }

  public void Underlay(PdfDocumentBase anotherDoc, string srcScope, string destScope, int opacity) {
    global::A.A.bhb(new Action(() => Native().Underlay((RallaLix.Engine.Pdf.PdfDocumentBase) anotherDoc?.native, srcScope, destScope, opacity)));
  }
}

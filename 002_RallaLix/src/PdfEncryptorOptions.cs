using Algorithm = RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Algorithm;
using Options = RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Options;

namespace RallaLix;

/// <summary>
/// Represetns options to protect a PDF.
/// 
 /// <pre class="line-numbers">
/// <code class="language-csharp">
/// PdfEncryptorOptions options = new PdfEncryptorOptions()
///                              .OwnerPassword("master")
///                              .UserPassword("client")
///                              .Algorithm(PdfEncryptionAlgorithm.AES_128);
///                              </code>
/// </pre>
/// </summary>
public class PdfEncryptorOptions {
  /// <summary>
  /// Holds the engine options. Each setter changes that object in place.
  /// </summary>
  internal readonly object native;

  internal PdfEncryptorOptions(object native, global::A.A.bab type) {
    this.native = native;
  }

  public override string ToString() {
    return RallaLix.Java.Lang.JObject.ToString(native);
  }

  public override bool Equals(object obj) {
    return obj is PdfEncryptorOptions that && object.Equals(this.native, that.native);
  }

  public override int GetHashCode() {
    return RallaLix.Java.Lang.JObject.HashCode(native);
  }

  private Options Native() {
    return (Options) native;
  }

  /// <summary>
  /// The engine options object is created through the shared helper, so construction failures
  /// surface the same way as every other call.
  /// </summary>
  public PdfEncryptorOptions() : this((object)global::A.A.bhb<Options>(() => new Options()), default) {}

  /// <summary>
  /// Set the permissions to grant.
  /// </summary>
  /// <param name="permissions"> The permissions
  /// </param>
  /// <returns> this
  /// </returns>
  public PdfEncryptorOptions Permissions(int permissions) {
    // The engine's fluent return is converted back through the helper to a wrapper, so calls chain
    // as shown in the class example. The other setters do the same.
    return global::A.A.bhb<PdfEncryptorOptions>(() => (PdfEncryptorOptions) global::A.A.bhb((object) Native().Permissions(permissions)));
  }

  /// <summary>
  /// Set the user password to use.
  /// </summary>
  /// <param name="userPassword"> The user password
  /// </param>
  /// <returns> this
  /// </returns>
  public PdfEncryptorOptions UserPassword(string userPassword) {
    return global::A.A.bhb<PdfEncryptorOptions>(() => (PdfEncryptorOptions) global::A.A.bhb((object) Native().UserPassword(userPassword)));
  }

  /// <summary>
  /// Set the encryption Algorithm to use.
  /// Possible values are AES_128, AES_256 and RC4_128.
  /// </summary>
  /// <param name="algorithm"> The encryption algorithm
  /// </param>
  /// <returns> this
  /// </returns>
  public PdfEncryptorOptions Algorithm(PdfEncryptionAlgorithm algorithm) {
    // A null algorithm is passed on as null through ?., leaving the engine to decide what that
    // means.
    return global::A.A.bhb<PdfEncryptorOptions>(() => (PdfEncryptorOptions) global::A.A.bhb((object) Native().Algorithm(algorithm?.native)));
  }

  /// <summary>
  /// Set the ownerPassword to use.
  /// </summary>
  /// <param name="ownerPassword"> The ownerPassword
  /// </param>
  /// <returns> this
  /// </returns>
  public PdfEncryptorOptions OwnerPassword(string ownerPassword) {
    return global::A.A.bhb<PdfEncryptorOptions>(() => (PdfEncryptorOptions) global::A.A.bhb((object) Native().OwnerPassword(ownerPassword)));
  }
}

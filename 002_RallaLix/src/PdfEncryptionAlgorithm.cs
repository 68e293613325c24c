/*
 * Wraps each engine encryption algorithm enum value in a single cached instance, so lookups by
 * enum, by name or through the static properties all return the same object for a given value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Algorithm = RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Algorithm;
using Algorithms = RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Algorithm;

namespace RallaLix;

public class PdfEncryptionAlgorithm {
  internal readonly Algorithms native;

  static readonly Dictionary<Algorithms, PdfEncryptionAlgorithm> nameToInstance = new Dictionary<Algorithms, PdfEncryptionAlgorithm>();
  PdfEncryptionAlgorithm(Algorithms native) {
    this.native = native;
  }

  /// <summary>
  /// Runs once before first use and fills the cache with one wrapper per defined enum value, which
  /// every other lookup depends on.
  /// </summary>
  static PdfEncryptionAlgorithm() {
    foreach (Algorithms enumConstant in Enum.GetValues<Algorithm>()) {
      nameToInstance[enumConstant] = new PdfEncryptionAlgorithm(enumConstant);
    }
  }

  internal static PdfEncryptionAlgorithm ToWrapper(Algorithms native) {
    return nameToInstance[native];
  }

  internal static PdfEncryptionAlgorithm ToWrapper(Algorithms? native) {
    // A null enum maps to a null wrapper instead of a dictionary lookup.
    return native is null ? null : nameToInstance[(Algorithms)native];
  }

  public static PdfEncryptionAlgorithm ValueOf(string name) {
    // Parsing is case-sensitive; IsDefined rejects numeric strings that parse to values outside
    // the enum and would otherwise miss the cache.
    if (!Enum.TryParse(name, false, out RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Algorithm native) || !Enum.IsDefined(native)) throw new ArgumentException(baa.bgq.aY() + name);
    return nameToInstance[native];
  }
  public static PdfEncryptionAlgorithm[] Values() {
    return Enum.GetValues<Algorithm>().Select(a => nameToInstance[a]).ToArray();
  }

  public static PdfEncryptionAlgorithm AES_128 => nameToInstance[Algorithm.AES_128];
  public static PdfEncryptionAlgorithm AES_256 => nameToInstance[Algorithm.AES_256];
  public static PdfEncryptionAlgorithm RC4_128 => nameToInstance[Algorithm.RC4_128];

  public string EnumName => native.ToString();
  public override string ToString() {
    return native.ToString();
  }
}

using System.Security.Cryptography;
using RallaLix.Java.Security.Spec;
namespace RallaLix.Java.Security;

/// <summary>
/// Shim for <c>java.security.AlgorithmParameters</c> (IV storage for AES-CBC).
/// </summary>
public class AlgorithmParameters
{
    /// <summary>
    /// The array is stored and returned by reference, so later changes by the caller show through
    /// GetEncoded. The IvParameterSpec overload of Init sets it to null for any other spec type.
    /// </summary>
    private sbyte[]? _params;
    private readonly string _algorithm;

    /// <summary>
    /// The algorithm name is only stored and reported back.
    /// </summary>
    private AlgorithmParameters(string algorithm) { _algorithm = algorithm; }

    /// <summary>Returns an AlgorithmParameters instance for the specified algorithm.</summary>
    public static AlgorithmParameters GetInstance(string algorithm)
        => new AlgorithmParameters(algorithm);

    /// <summary>Returns an AlgorithmParameters instance for the specified algorithm and provider.</summary>
    public static AlgorithmParameters GetInstance(string algorithm, Provider provider)
        => new AlgorithmParameters(algorithm);

    /// <summary>Initializes this parameters object with the specified byte array.</summary>
    public void Init(sbyte[] params_) { _params = params_; }

    /// <summary>Initializes this parameters object with the specified AlgorithmParameterSpec.</summary>
    public void Init(AlgorithmParameterSpec spec)
        => _params = spec is RallaLix.Java.Crypto.Spec.IvParameterSpec iv ? iv.GetIV() : null;

    /// <summary>Returns the byte representation of these parameters.</summary>
    public sbyte[]? GetEncoded() => _params;

    /// <summary>Returns the standard algorithm name for these parameters.</summary>
    public string GetAlgorithm() => _algorithm;
}

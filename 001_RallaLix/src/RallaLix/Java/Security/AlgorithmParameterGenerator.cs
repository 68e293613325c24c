using System.Security.Cryptography;

namespace RallaLix.Java.Security;

/// <summary>
/// Shim for <c>java.security.AlgorithmParameterGenerator</c>.
/// </summary>
public class AlgorithmParameterGenerator
{
    private readonly string _algorithm;
    /// <summary>
    /// Counts bytes, not bits. GenerateParameters asks for this many random bytes.
    /// </summary>
    private int _bits = 16;

    private AlgorithmParameterGenerator(string algorithm) { _algorithm = algorithm; }

    /// <summary>Returns an AlgorithmParameterGenerator for the specified algorithm.</summary>
    public static AlgorithmParameterGenerator GetInstance(string algorithm)
        => new AlgorithmParameterGenerator(algorithm);

    /// <summary>Returns an AlgorithmParameterGenerator for the specified algorithm and provider.</summary>
    public static AlgorithmParameterGenerator GetInstance(string algorithm, Provider provider)
        => new AlgorithmParameterGenerator(algorithm);

    /// <summary>Initializes the generator with the specified size in bits.</summary>
    public void Init(int bits)
    {
        // The size depends only on the algorithm name: 8 for names containing "DES", otherwise 16.
        _bits = _algorithm.Contains("DES", StringComparison.OrdinalIgnoreCase) ? 8 : 16;
    }

    /// <summary>Generates the algorithm parameters.</summary>
    public AlgorithmParameters GenerateParameters()
    {
        AlgorithmParameters p = AlgorithmParameters.GetInstance(_algorithm);
        // The cast through object reinterprets the byte[] as sbyte[] without copying. Every call
        // draws fresh random bytes.
        p.Init((sbyte[])(object)RandomNumberGenerator.GetBytes(
            _algorithm.Contains("DES", StringComparison.OrdinalIgnoreCase) ? 8 : _bits));
        return p;
    }
}

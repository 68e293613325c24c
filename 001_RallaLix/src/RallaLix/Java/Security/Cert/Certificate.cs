namespace RallaLix.Java.Security.Cert;

/// <summary>
/// Shim for <c>java.security.cert.Certificate</c>.
/// </summary>
public abstract class Certificate
{
    /// <summary>Returns the encoded form of this certificate.</summary>
    public abstract sbyte[]? GetEncoded();
    /// <summary>Returns the public key this certificate contains.</summary>
    public abstract PublicKey GetPublicKey();
    /// <summary>Verifies that this certificate was signed with this public key.</summary>
    public abstract void Verify(PublicKey key);
    /// <summary>Verifies that this certificate was signed with this public key and signature provider.</summary>
    public abstract void Verify(PublicKey key, string sigProvider);

    /// <summary>
    /// The parameterless constructor leaves the type as "X.509".
    /// </summary>
    private readonly string _type = "X.509";

    protected Certificate() { }
    /// <summary>
    /// Any other type string is stored unchanged.
    /// </summary>
    protected Certificate(string type) { _type = type; }

    /// <summary>Returns the type of this certificate.</summary>
    public virtual string GetType_() => _type;
}

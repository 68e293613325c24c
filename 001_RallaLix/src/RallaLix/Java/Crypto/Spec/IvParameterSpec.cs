using RallaLix.Java.Security.Spec;

namespace RallaLix.Java.Crypto.Spec;
    
/// <summary>
/// Port of class javax.crypto.spec.IvParameterSpec
/// </summary>
public class IvParameterSpec : AlgorithmParameterSpec
{
    private readonly sbyte[] iv;

    public IvParameterSpec(sbyte[] iv) : this(iv, 0, iv.Length)
    {
    }

    /// <summary>
    /// Port of constructor IvParameterSpec(byte[] iv, int offset, int len)
    /// </summary>
    public IvParameterSpec(sbyte[] iv, int offset, int len)
    {
        this.iv = iv[offset..(offset + len)];
    }

    public sbyte[] GetIV() => (sbyte[])iv.Clone();
}

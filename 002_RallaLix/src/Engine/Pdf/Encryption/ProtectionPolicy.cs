namespace RallaLix.Engine.Pdf.Encryption;

/// <summary>
/// How a document is to be protected: the key length in bits and whether AES is preferred to RC4.
/// </summary>
public abstract class ProtectionPolicy
{
    private int encryptionKeyLength = 40;
    private bool preferAES;

    public virtual void SetEncryptionKeyLength(int l)
    {
        encryptionKeyLength = l;
    }

    public virtual int GetEncryptionKeyLength()
    {
        return encryptionKeyLength;
    }

    public virtual void SetPreferAES(bool preferAES)
    {
        this.preferAES = preferAES;
    }

    public virtual bool IsPreferAES()
    {
        return preferAES;
    }
}

namespace RallaLix.Engine.Pdf.Encryption;

/// <summary>
/// Encrypts or decrypts the strings and streams of one document.
/// </summary>
public abstract class SecurityHandler<T> where T : ProtectionPolicy
{
    /// <summary>
    /// Prepares the handler. When encrypting, the entries of the encryption dictionary are written
    /// from the policy; when decrypting, the key is derived from the dictionary and the password.
    /// </summary>
    /// <param name="encrypt">true to encrypt the document being written, false to read one.</param>
    /// <param name="policy">The protection to apply when encrypting.</param>
    /// <param name="encryption">The encryption dictionary.</param>
    /// <param name="documentId">The first element of the document's /ID.</param>
    /// <param name="password">The password to open the document with when decrypting.</param>
    public abstract void SetParams(bool encrypt, T policy, PDEncryption encryption, sbyte[] documentId, string password);

    /// <summary>
    /// Encrypts (when set up to encrypt) or decrypts the data of the object with the given number
    /// and generation.
    /// </summary>
    public abstract sbyte[] DecryptBuffer(long objectNumber, long genNumber, sbyte[] data);

    /// <summary>
    /// Whether metadata streams are encrypted too.
    /// </summary>
    public abstract bool IsDecryptMetadata();
}

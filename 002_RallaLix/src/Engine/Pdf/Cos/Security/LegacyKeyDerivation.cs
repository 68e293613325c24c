using RallaLix.Java.Security;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Security;

/// <summary>
/// Pad-pass / file-key derivation for the historical security revisions, R = 2..4 (RC4 and
/// AESV2 / CFM=AESV2). Per ISO 32000 algorithms 2 to 7: the file key is derived from a
/// 32-byte padded password stitched together with the /O value, the permissions and the
/// document id (and, for revision 4 with EncryptMetaData=false, 0xFFFFFFFF).
/// </summary>
public sealed class LegacyKeyDerivation
{
    /// <summary>
    /// 32-byte password-padding constant from ISO 32000 §7.6.3.3. Passwords shorter than
    /// 32 bytes are completed with the leading bytes of this pad; longer ones are truncated.
    /// </summary>
    public static readonly sbyte[] PAD = unchecked(new sbyte[]
    {
        (sbyte)0x28, (sbyte)0xBF, (sbyte)0x4E, (sbyte)0x5E, (sbyte)0x4E, (sbyte)0x75, (sbyte)0x8A, (sbyte)0x41,
        (sbyte)0x64, (sbyte)0x00, (sbyte)0x4E, (sbyte)0x56, (sbyte)0xFF, (sbyte)0xFA, (sbyte)0x01, (sbyte)0x08,
        (sbyte)0x2E, (sbyte)0x2E, (sbyte)0x00, (sbyte)0xB6, (sbyte)0xD0, (sbyte)0x68, (sbyte)0x3E, (sbyte)0x80,
        (sbyte)0x2F, (sbyte)0x0C, (sbyte)0xA9, (sbyte)0xFE, (sbyte)0x64, (sbyte)0x53, (sbyte)0x69, (sbyte)0x7A
    });

    private LegacyKeyDerivation()
    {
    }

    /// <summary>
    /// Per ISO 32000 §7.6.3.3: password bytes truncated to 32, then the 32-byte nominal
    /// pad appended (or used verbatim if the truncated password was 0 bytes).
    /// </summary>
    public static sbyte[] PadPassword(sbyte[] password)
    {
        sbyte[] result = new sbyte[32];
        // Bytes beyond 32 are dropped. An empty password gives exactly PAD.
        int n = JMath.Min(password.Length, 32);
        JSystem.Arraycopy(password, 0, result, 0, n);
        JSystem.Arraycopy(PAD, 0, result, n, 32 - n);
        return result;
    }

    /// <summary>
    /// Algorithm 2: build the file key from the file id, the supplied password, the
    /// permissions and the /O blob. Returns the raw key bytes — per-object keys are then
    /// derived from this.
    /// </summary>
    public static sbyte[] ComputeEncryptionKey(sbyte[] password, sbyte[] o, int permissions, sbyte[] id0,
        int keyLengthBytes, int r, bool encryptMetadata)
    {
        MessageDigest digest = MessageDigest.GetInstance(JCrypto.MD5);
        digest.Update(PadPassword(password));
        // At most 32 bytes of O are used, so longer O values hash the same.
        digest.Update(o, 0, JMath.Min(o.Length, 32));
        // P is added as 4 little-endian bytes. For example, -4 gives FC FF FF FF.
        digest.Update(new sbyte[] { (sbyte)permissions, (sbyte)(permissions >> 8), (sbyte)(permissions >> 16), (sbyte)(permissions >> 24) });
        digest.Update(id0);
        // This marker only applies at revision 4 and above when metadata stays unencrypted.
        if (r >= 4 && !encryptMetadata)
        {
            digest.Update(unchecked(new sbyte[] { (sbyte)0xFF, (sbyte)0xFF, (sbyte)0xFF, (sbyte)0xFF }));
        }
        sbyte[] result = digest.Digest();
        if (r >= 3)
        {
            // For r>=3 there are 50 rehashes, each of only the first keyLengthBytes bytes of the
            // previous digest.
            for (int i = 0; i < 50; i++)
            {
                result = MessageDigest.GetInstance(JCrypto.MD5).Digest(Arrays.CopyOf(result, keyLengthBytes));
            }
        }
        return Arrays.CopyOf(result, keyLengthBytes);
    }

    /// <summary>
    /// Algorithm 4 (revision 2) and Algorithm 5 (revisions 3+): build the expected /U
    /// value from the file key. R=2 is a single RC4 of the pad; R=3+ RC4-encrypts the MD5 of
    /// pad and file id, then does 19 more rounds with keys derived from the file key by an
    /// index XOR.
    /// </summary>
    public static sbyte[] ComputeUValue(sbyte[] fileKey, sbyte[] id0, int r)
    {
        if (r == 2)
        {
            // The pad is cloned so that PAD is never handed out as a mutable buffer.
            return RC4.Process(fileKey, (sbyte[])PAD.Clone());
        }
        MessageDigest digest;
        try
        {
            digest = MessageDigest.GetInstance(JCrypto.MD5);
        }
        catch (GeneralSecurityException e)
        {
            throw new IllegalStateException(JCrypto.ERR_MD5_DIGEST_UNAVAILABLE, e);
        }
        digest.Update(PAD);
        digest.Update(id0);
        sbyte[] encParam = RC4.Process(fileKey, digest.Digest());
        // Keys 1..19 follow the initial pass with key 0, giving 20 RC4 passes in total.
        for (int i = 1; i <= 19; i++)
        {
            encParam = RC4.Process(KeyForIndex(fileKey, i), encParam);
        }
        return encParam;
    }

    /// <summary>
    /// Algorithm 3: build the expected /O value from the owner password (which defaults to
    /// the user password when the producer supplies none) and the user password. R=2 is
    /// a single RC4 of the padded user password; R=3+ iterates it 20 times with
    /// key-shifted RC4.
    /// </summary>
    public static sbyte[] ComputeOValue(sbyte[] ownerPassword, sbyte[] userPassword, int keyLengthBytes, int r)
    {
        // An empty owner password falls back to the user password, as ISO 32000 allows.
        sbyte[] ownerToUse = ownerPassword.Length == 0 ? userPassword : ownerPassword;
        sbyte[] triHash = MessageDigest.GetInstance(JCrypto.MD5).Digest(PadPassword(ownerToUse));
        if (r >= 3)
        {
            for (int i = 0; i < 50; i++)
            {
                triHash = MessageDigest.GetInstance(JCrypto.MD5).Digest(Arrays.CopyOf(triHash, keyLengthBytes));
            }
        }
        sbyte[] key = Arrays.CopyOf(triHash, keyLengthBytes);
        sbyte[] nextBit = PadPassword(userPassword);
        if (r == 2)
        {
            return RC4.Process(key, nextBit);
        }
        // Indices 0..19 give 20 passes, and RecoverUserPasswordFromOwnerPassword undoes them in
        // reverse order.
        for (int i = 0; i <= 19; i++)
        {
            nextBit = RC4.Process(KeyForIndex(key, i), nextBit);
        }
        return nextBit;
    }

    /// <summary>
    /// Algorithm 7: decrypt the /O value with the owner-derived key dance (19 down to 0)
    /// to recover the padded user password. Used when the document is opened with owner
    /// credentials (no /U match).
    /// </summary>
    public static sbyte[] RecoverUserPasswordFromOwnerPassword(sbyte[] ownerPassword, sbyte[] o,
        int keyLengthBytes, int r)
    {
        sbyte[] triHash = MessageDigest.GetInstance(JCrypto.MD5).Digest(PadPassword(ownerPassword));
        if (r >= 3)
        {
            for (int i = 0; i < 50; i++)
            {
                triHash = MessageDigest.GetInstance(JCrypto.MD5).Digest(Arrays.CopyOf(triHash, keyLengthBytes));
            }
        }
        sbyte[] key = Arrays.CopyOf(triHash, keyLengthBytes);
        // O is truncated or zero-extended to 32 bytes.
        sbyte[] inputBit = Arrays.CopyOf(o, 32);
        if (r == 2)
        {
            return RC4.Process(key, inputBit);
        }
        // RC4 is its own inverse, so running the keys from 19 down to 0 reverses ComputeOValue.
        for (int n = 19; n >= 0; n--)
        {
            inputBit = RC4.Process(KeyForIndex(key, n), inputBit);
        }
        return inputBit;
    }

    private static sbyte[] KeyForIndex(sbyte[] key, int index)
    {
        sbyte[] result = new sbyte[key.Length];
        for (int i = 0; i < key.Length; i++)
        {
            // Each key byte is XORed with the round index. For example, with index 3, a byte 0x10
            // becomes 0x13.
            result[i] = (sbyte)((key[i] & 0xFF) ^ index);
        }
        return result;
    }
}

using RallaLix.Java.Security;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Security;

/// <summary>
/// Key derivation for security revisions 5 (Adobe Extension Level 3) and 6 (AES-256). Two
/// distinct algorithms ship in this file:
///
///  * Revision 5 (Adobe extension; kept for older producers): a single SHA-256 over
///    {@code password + salt + optional extra block}.
///  * Revision 6 (ISO 32000-2, AES-256): the iterative algorithm specified in
///    ISO 32000-2 Annex A.
///
/// The standard security handler asks {@link Hash(int,byte[],byte[],byte[])} for whichever
/// variant matches the document's /R field; the revision-6 loop is the only version that
/// gets entered for AES-256 decryption.
/// </summary>
public sealed class AES256KeyDerivation
{
    /// <summary>
    /// An all-zero IV, as used for wrapping UE and OE.
    /// </summary>
    private static readonly sbyte[] ZERO_IV = new sbyte[16];

    private AES256KeyDerivation()
    {
    }

    /// <summary>
    /// Derives the file encryption key from the user (or, failing that, owner) password using
    /// the file's recorded {@code <c>/U</c>}, {@code <c>/UE</c>}, {@code <c>/O</c>}, {@code <c>/OE</c>} blobs.
    /// Tries the user validation/key pair first — it's the common case for accidentally-encrypted
    /// PDFs (the producer set an unused owner password). </summary>
    public static sbyte[] ComputeFileKey(sbyte[] password, sbyte[] o, sbyte[] u, sbyte[] oe, sbyte[] ue, int r)
    {
        // Each blob is laid out as a 32-byte hash, an 8-byte validation salt and an 8-byte key
        // salt, so 48 is the minimum length.
        if (u.Length < 48 || o.Length < 48)
        {
            throw new COSSecurityException(JCrypto.ERR_AES256_VALUE_TOO_SHORT);
        }
        sbyte[] uValidation = Arrays.CopyOfRange(u, 0, 32);
        sbyte[] uValidationSalt = Arrays.CopyOfRange(u, 32, 40);
        sbyte[] uKeySalt = Arrays.CopyOfRange(u, 40, 48);
        sbyte[] oValidation = Arrays.CopyOfRange(o, 0, 32);
        sbyte[] oValidationSalt = Arrays.CopyOfRange(o, 32, 40);
        sbyte[] oKeySalt = Arrays.CopyOfRange(o, 40, 48);
        // The user check comes first. An owner check on the same password runs only if this one
        // fails.
        if (Arrays.Equals(Hash(r, password, uValidationSalt, null), uValidation))
        {
            return AES.DecryptCbcNoPadding(Hash(r, password, uKeySalt, null), ZERO_IV, ue);
        }
        // The owner hashes also take the full 48-byte U string as extra input, so O depends on U.
        if (Arrays.Equals(Hash(r, password, oValidationSalt, u), oValidation))
        {
            return AES.DecryptCbcNoPadding(Hash(r, password, oKeySalt, u), ZERO_IV, oe);
        }
        // The revision number is spliced into the message.
        throw new COSSecurityException(JCrypto.ERR_AES256_INVALID_PASSWORD + r + JCrypto.ERR_AES256_INVALID_PASSWORD_TAIL);
    }

    /// <summary>
    /// Dispatches between the rev-5 single SHA-256 path and the rev-6 hardened iterative path
    /// (ISO 32000-2 Annex A). The {@code <c>extra</c>} argument is the {@code /U} block when
    /// validating an owner password; null (for the user password) disables its inclusion. </summary>
    public static sbyte[] Hash(int r, sbyte[] password, sbyte[] salt, sbyte[]? extra)
    {
        // The single-pass SHA-256 is always computed. For revision 6 it is the starting K of the
        // iteration.
        MessageDigest digestR5 = MessageDigest.GetInstance(JCrypto.SHA256);
        digestR5.Update(password);
        digestR5.Update(salt);
        if (extra is not null)
        {
            digestR5.Update(extra);
        }
        sbyte[] digest = digestR5.Digest();
        // Any r below 6, not only 5, returns the plain digest.
        if (r < 6)
        {
            return digest;
        }
        return HashR6(password, digest, extra);
    }

    private static sbyte[] HashR6(sbyte[] password, sbyte[] initialDigest, sbyte[]? extra)
    {
        sbyte[] k = initialDigest;
        int extraLen = extra is null ? 0 : extra.Length;
        for (int i = 0;; i++)
        {
            // Build k1 = (password + k + extra) * 64.
            sbyte[] k1 = new sbyte[(password.Length + k.Length + extraLen) * 64];
            int posK1 = 0;
            for (int n = 0; n < 64; n++)
            {
                JSystem.Arraycopy(password, 0, k1, posK1, password.Length);
                posK1 += password.Length;
                JSystem.Arraycopy(k, 0, k1, posK1, k.Length);
                posK1 += k.Length;
                if (extra is not null)
                {
                    JSystem.Arraycopy(extra, 0, k1, posK1, extraLen);
                    posK1 += extraLen;
                }
            }
            // E = AES-CBC(first 16 bytes of k as key, second 16 as IV, no padding).
            sbyte[] aesKey = Arrays.CopyOfRange(k, 0, 16);
            sbyte[] aesIv = Arrays.CopyOfRange(k, 16, 32);
            sbyte[] e = AES.EncryptCbcNoPadding(aesKey, aesIv, k1);

            // Pick the next digest by treating the first 16 bytes of E as a big-endian
            // unsigned integer and mod 3.
            int selector = 0;
            // The sum of the 16 bytes mod 3 equals the big-endian value mod 3, because 256 ≡ 1
            // (mod 3).
            for (int n = 0; n < 16; n++)
            {
                selector += e[n] & 0xFF;
            }
            int choice = selector % 3;
            string algo = choice == 0
                ? JCrypto.SHA256
                : (choice == 1 ? JCrypto.SHA384 : JCrypto.SHA512);
            // The length of K varies between 32, 48 and 64 bytes. Only its first 32 bytes feed the
            // AES key and IV.
            k = MessageDigest.GetInstance(algo).Digest(e);

            // Stop after at least 64 rounds once the last byte of E is no greater than the
            // number of rounds done minus 32.
            if (i + 1 >= 64 && (e[e.Length - 1] & 0xFF) <= i + 1 - 32)
            {
                break;
            }
        }
        // The result is cut to 32 bytes, since SHA-384 and SHA-512 leave longer values.
        return Arrays.CopyOf(k, 32);
    }
}

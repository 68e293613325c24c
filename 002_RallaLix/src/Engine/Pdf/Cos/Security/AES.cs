using RallaLix.Java.Crypto;
using RallaLix.Java.Crypto.Spec;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Security;

/// <summary>
/// Thin AES-CBC wrapper used by the standard security handler. Decryption takes the same
/// "iv-then-ciphertext" layout PDF embeds at the start of every encrypted string + stream.
/// Padding follows PKCS#5; if the padding block is missing or malformed, decryption falls
/// back to the raw plaintext rather than aborting the loader.
/// </summary>
public sealed class AES
{
    private AES()
    {
    }

    public static sbyte[] DecryptCbcWithLeadingIv(sbyte[] key, sbyte[] ivPlusCiphertext)
    {
        // Sixteen bytes or fewer hold at most the IV and no cipher block, so the result is empty
        // instead of an exception.
        if (ivPlusCiphertext.Length <= 16)
        {
            return new sbyte[0];
        }
        sbyte[] iv = Arrays.CopyOfRange(ivPlusCiphertext, 0, 16);
        sbyte[] cipher = Arrays.CopyOfRange(ivPlusCiphertext, 16, ivPlusCiphertext.Length);
        if (cipher.Length % 16 != 0)
        {
            // A trailing partial block is dropped so that the no-padding cipher accepts the input.
            // For example, 40 bytes become 32.
            cipher = Arrays.CopyOf(cipher, (cipher.Length / 16) * 16);
            if (cipher.Length == 0)
            {
                return new sbyte[0];
            }
        }
        sbyte[] decrypted = DecryptCbcNoPadding(key, iv, cipher);
        return StripPkcs7(decrypted);
    }

    public static sbyte[] DecryptCbcNoPadding(sbyte[] key, sbyte[] iv, sbyte[] ciphertext)
    {
        Cipher c = Cipher.GetInstance(JCrypto.AES_CBC_NO_PADDING);
        c.Init(Cipher.DECRYPT_MODE, new SecretKeySpec(key, JCrypto.AES_ALGORITHM), new IvParameterSpec(iv));
        return c.DoFinal(ciphertext);
    }

    public static sbyte[] EncryptCbcNoPadding(sbyte[] key, sbyte[] iv, sbyte[] plaintext)
    {
        Cipher c = Cipher.GetInstance(JCrypto.AES_CBC_NO_PADDING);
        c.Init(Cipher.ENCRYPT_MODE, new SecretKeySpec(key, JCrypto.AES_ALGORITHM), new IvParameterSpec(iv));
        return c.DoFinal(plaintext);
    }

    private static sbyte[] StripPkcs7(sbyte[] data)
    {
        if (data.Length == 0)
        {
            return data;
        }
        int pad = data[data.Length - 1] & 0xFF;
        // Implausible padding values leave the data whole. Only the last byte is checked, not
        // every pad byte.
        if (pad < 1 || pad > 16 || pad > data.Length)
        {
            return data;
        }
        return Arrays.CopyOf(data, data.Length - pad);
    }
}

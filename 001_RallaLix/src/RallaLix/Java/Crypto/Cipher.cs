/*
 * Emulates a Java-style symmetric cipher on top of .NET. The constructor splits a transformation
 * string into algorithm, mode and padding and rejects unsupported algorithms. Init stores the key
 * and IV and clears pending input, while Update only buffers bytes. DoFinal then encrypts or
 * decrypts all buffered input at once, through RC4, AES-GCM, or an ECB or CBC call of the chosen
 * SymmetricAlgorithm. The key, IV and mode from the last Init serve every following DoFinal, and
 * the buffer is emptied after each one, so Init must come before the first DoFinal.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RallaLix.Java.Crypto.Spec;
using RallaLix.Java.Security;
using RallaLix.Java.Security.Spec;
using AlgorithmParameters = RallaLix.Java.Security.AlgorithmParameters;
using ja;

// ReSharper disable InconsistentNaming

namespace RallaLix.Java.Crypto;

/// <summary>
/// Port of Java class javax.crypto.Cipher
/// </summary>
public sealed class Cipher
{
    /// <summary>
    /// WRAP_MODE and UNWRAP_MODE have no separate wrapping path; only ENCRYPT_MODE is tested, both
    /// when creating an IV and when choosing the direction.
    /// </summary>
    public const int ENCRYPT_MODE = 1;
    public const int DECRYPT_MODE = 2;
    public const int WRAP_MODE = 3;
    public const int UNWRAP_MODE = 4;
        
    /// <summary>
    /// The transformation exactly as passed, returned unchanged by GetAlgorithm.
    /// </summary>
    private readonly string        algorithm;
    /// <summary>
    /// The upper-cased first segment, remapped by the constructor to one of the names
    /// DoFinalInternal can run.
    /// </summary>
    private readonly string        algorithmBase;
    /// <summary>
    /// The upper-cased second segment or a constructor default; Messages.Empty() marks RC4, which
    /// has no mode.
    /// </summary>
    private readonly string        mode;
    private readonly string        padding;
    /// <summary>
    /// Collects every byte given to Update and DoFinal until DoFinalInternal consumes it; Init and
    /// each DoFinal clear it.
    /// </summary>
    private readonly MemoryStream  buffer = new();
    private          int           opmode;
    /// <summary>
    /// Raw key bytes from the last Init, used as they are by every later DoFinal.
    /// </summary>
    private          byte[]        key;
    /// <summary>
    /// IV or GCM nonce from the last Init; it stays null under Messages.Ecb() and RC4.
    /// </summary>
    private          byte[]        iv;
    private Cipher(string transformation)
    {
        algorithm = transformation;
            
        // parse algorithm, mode and padding
        var algorithmSplit = transformation.Split('/');
        // Segments are used in order: "x/y/z" gives algorithm x, mode y and padding z, while "x"
        // alone takes the defaults below.
        algorithmBase = algorithmSplit[0].ToUpperInvariant();
        // Without a mode segment, the RC4 names get Messages.Empty() and every other algorithm
        // defaults to Messages.Ecb().
        mode = algorithmSplit.Length > 1
            ? algorithmSplit[1].ToUpperInvariant()
            : algorithmBase == Messages.Rc4() || algorithmBase == Messages.Arcfour() ? Messages.Empty() : Messages.Ecb();
        // The default Messages.Pkcs5Padding() runs as PKCS7, because only a Messages.NoPadding()
        // prefix turns padding off.
        padding = algorithmSplit.Length > 2
            ? algorithmSplit[2].ToUpperInvariant()
            : Messages.Pkcs5Padding();
            
        // transform to .NET convention
        if (algorithmBase == Messages.AesWrap() || algorithmBase == Messages.AesWrapPad() || algorithmBase == Messages.Rijndael())
        {
            // Wrap variants and Messages.Rijndael() run as plain AES; the remapping comes before
            // the checks below, so these names pass validation.
            algorithmBase = Messages.Aes();
        }
        else if (algorithmBase == Messages.TripleDesWrap())
        {
            algorithmBase = Messages.TripleDes();
        }
        else if (algorithmBase == Messages.RC2())
        {
            // The Messages.RC2() spelling is normalised to Messages.Rc2(), so later comparisons
            // need only one name.
            algorithmBase = Messages.Rc2();
        }

        // A one-segment transformation for AES, Triple DES or RC2 that contains a '.' switches to
        // Messages.Gcm(); only AES gets real GCM, and the other two later take the CBC path.
        if (algorithmSplit.Length == 1
            && (algorithmBase == Messages.Aes() || algorithmBase == Messages.TripleDes() || algorithmBase == Messages.Rc2())
            && transformation.Contains('.'))
        {
            mode = Messages.Gcm();
        }

        // Validation runs on the remapped name, so anything outside these six names throws, with
        // Messages.Algorithm() prefixed to the original transformation.
        if (!(algorithmBase == Messages.Aes() || algorithmBase == Messages.TripleDes() || algorithmBase == Messages.Rc2()
              || algorithmBase == Messages.Rc4() || algorithmBase == Messages.Arcfour() || algorithmBase == Messages.Des()))
        {
            throw new NoSuchAlgorithmException(Messages.Algorithm() + transformation);
        }
    }

    /// <summary>
    /// Each call builds a new, uninitialised Cipher.
    /// </summary>
    public static Cipher GetInstance(string transformation)
        => new(transformation);

    public static Cipher GetInstance(string transformation, Provider provider)
        => new(transformation);

    public static Cipher GetInstance(string transformation, string provider)
        => new(transformation);

    /// <summary>
    /// Reports no limit on key length.
    /// </summary>
    public static int GetMaxAllowedKeyLength(string transformation)
        => int.MaxValue;

    public string GetAlgorithm() => algorithm;

    /// <summary>
    /// 16 bytes for AES, 0 for the RC4 stream cipher, and 8 for Triple DES, RC2 and DES; Init uses
    /// this as the length of a generated IV.
    /// </summary>
    public int GetBlockSize() => algorithmBase == Messages.Aes()
        ? 16
        : algorithmBase == Messages.Rc4() || algorithmBase == Messages.Arcfour() ? 0 : 8;

    /// <summary>
    /// Returns a copy, so callers cannot change the IV that later DoFinal calls use.
    /// </summary>
    public sbyte[] GetIV() => iv != null ? (sbyte[])iv.Clone() : null;

    public AlgorithmParameters GetParameters()
    {
        if (iv == null)
        {
            return null;
        }
        // Wraps the raw IV in parameters for algorithmBase; Init(int, Key, AlgorithmParameters)
        // reads them back through RemoveAsn1.
        var parameters = AlgorithmParameters.GetInstance(algorithmBase);
        parameters.Init((sbyte[])(object)iv);
        return parameters;
    }

    public void Init(int opmode, Key key)
        => Init(opmode, key, (AlgorithmParameterSpec)null);

    public void Init(int opmode, Key key, SecureRandom random)
        => Init(opmode, key);

    /// <summary>
    /// Only an IvParameterSpec yields an IV; any other spec leaves it null. Encrypting in a
    /// block mode other than Messages.Ecb() without an IV creates a random one of block size,
    /// for example 16 bytes for AES, or the standard 12-byte nonce for AES in Messages.Gcm().
    /// </summary>
    public void Init(int opmode, Key key, AlgorithmParameterSpec spec)
    {
        this.opmode = opmode;

        // The key bytes are stored without checks; a length that does not suit the algorithm only
        // fails when DoFinal hands them to .NET.
        this.key = (byte[])(object)key.GetEncoded();

        iv = spec is IvParameterSpec ivspec ? (byte[])(object)ivspec.GetIV() : null;
        // Only encryption creates an IV; to decrypt outside ECB and RC4, the caller must pass the
        // IV used for encryption, as read back through GetIV or GetParameters.
        if (iv == null && mode != Messages.Ecb() && mode != Messages.Empty() && opmode == ENCRYPT_MODE)
        {
            iv = RandomNumberGenerator.GetBytes(mode == Messages.Gcm() && algorithmBase == Messages.Aes() ? 12 : GetBlockSize());
        }

        // Drops input buffered before this Init, so a re-initialised cipher never mixes old bytes
        // into its next result.
        buffer.SetLength(0);
    }

    public void Init(int opmode, Key key, AlgorithmParameters parameters)
    {
        // Null parameters, or parameters with no encoding, give a null spec and so act like
        // Init(opmode, key).
        var encoded = parameters?.GetEncoded();
        Init(opmode, key, encoded != null ? new IvParameterSpec(RemoveAsn1(encoded)) : null);
    }

    private static sbyte[] RemoveAsn1(sbyte[] encoded)
    {
        // Strips a DER OCTET STRING header: tag 0x04 plus one length byte equal to the rest. For
        // 18 bytes starting 0x04, 0x10, the 16 bytes after the header are returned; any other
        // input comes back unchanged. The bytes are signed, so only payloads of up to 127 bytes
        // can match.
        if (encoded.Length > 2 && encoded[0] == 0x04 && encoded[1] == encoded.Length - 2)
        {
            return encoded[2..];
        }
        return encoded;
    }

    public sbyte[] Update(sbyte[] input) => Update(input, 0, input.Length);

    public sbyte[] Update(sbyte[] input, int offset, int len)
    {
        // Update never produces output; all bytes wait in the buffer, so results appear only from
        // DoFinal.
        buffer.Write((byte[])(object)input, offset, len);
        return [];
    }
        
    /// <summary>
    /// Processes only what Update has buffered.
    /// </summary>
    public sbyte[] DoFinal() => DoFinalInternal([]);
        
    public sbyte[] DoFinal(sbyte[] input) => DoFinal(input, 0, input.Length);
        
    public sbyte[] DoFinal(sbyte[] input, int offset, int len)
    {
        // The final chunk joins the buffer, so it is processed together with any earlier Update
        // input.
        buffer.Write((byte[])(object)input, offset, len);
        return DoFinalInternal([]);
    }

    public int DoFinal(sbyte[] output, int outputOffset)
    {
        // The output array needs room from outputOffset for the whole result; the return value is
        // the number of bytes written.
        var data = DoFinal();
        Array.Copy(data, 0, output, outputOffset, data.Length);
        return data.Length;
    }

    private sbyte[] DoFinalInternal(byte[] zero)
    {
        // The buffer is read and emptied before processing, so the next DoFinal starts a new
        // message even if this one throws.
        var inputData = buffer.ToArray();
        buffer.SetLength(0);

        // RC4 needs no padding, mode or IV and bypasses SymmetricAlgorithm entirely.
        if (algorithmBase == Messages.Rc4() || algorithmBase == Messages.Arcfour())
        {
            return (sbyte[])(object)Rc4(key, inputData);
        }

        // The last branch is DES, the only name the constructor still allows here, since RC4 has
        // returned above.
        using var alg = algorithmBase == Messages.Aes()
            ? (SymmetricAlgorithm)Aes.Create()
            : algorithmBase == Messages.TripleDes()
                ? (SymmetricAlgorithm)TripleDES.Create()
                : algorithmBase == Messages.Rc2()
                    ? (SymmetricAlgorithm)RC2.Create()
                    : (SymmetricAlgorithm)DES.Create();
        alg.Key = key;

        // With PKCS7, AES encrypting 20 bytes gives 32, and exactly 16 bytes still adds a full
        // block, also giving 32.
        var padding = this.padding.StartsWith(Messages.NoPadding(), StringComparison.Ordinal)
            ? PaddingMode.None
            : PaddingMode.PKCS7;

        try
        {
            // AES in Messages.Gcm() appends a 16-byte tag when encrypting; decrypting checks the
            // tag and strips it.
            if (mode == Messages.Gcm() && algorithmBase == Messages.Aes())
            {
                // The tag size is fixed at 16 bytes, and the nonce is the iv from Init, which is
                // 12 bytes when Init generated it.
                using var gcm = new AesGcm(key, 16);
                // Encrypting 20 bytes gives 20 bytes of ciphertext plus a 16-byte tag, 36 in all;
                // decrypting those 36 takes the last 16 as the tag and yields 20 bytes.
                var text = new byte[opmode == ENCRYPT_MODE ? inputData.Length : inputData.Length - 16];
                var tag = opmode == ENCRYPT_MODE ? new byte[16] : inputData[text.Length..];
                if (opmode == ENCRYPT_MODE) gcm.Encrypt(iv, inputData, text, tag);
                else gcm.Decrypt(iv, inputData.AsSpan(0, text.Length), tag, text);
                return (sbyte[])(object)(opmode == ENCRYPT_MODE ? [.. text, .. tag] : text);
            }
            // Every other mode besides Messages.Ecb() runs through CBC with the stored IV. Every
            // opmode other than ENCRYPT_MODE decrypts.
            return (sbyte[])(object)(mode == Messages.Ecb()
                ? opmode == ENCRYPT_MODE
                    ? alg.EncryptEcb(inputData, padding)
                    : alg.DecryptEcb(inputData, padding)
                : opmode == ENCRYPT_MODE
                    ? alg.EncryptCbc(inputData, iv, padding)
                    : alg.DecryptCbc(inputData, iv, padding));
        }
        catch (CryptographicException e)
        {
            // With padding on, or on a GCM tag mismatch, a failure is reported as a padding
            // error. Otherwise it is reported as a block size error.
            throw padding != PaddingMode.None || e is AuthenticationTagMismatchException
                ? new BadPaddingException(e.Message)
                : new IllegalBlockSizeException(e.Message);
        }
    }
        
    /// <summary>
    /// Builds a fresh RC4 state on every call, so each DoFinal restarts the keystream, and the same
    /// XOR both encrypts and decrypts.
    /// </summary>
    private static byte[] Rc4(byte[] key, byte[] input)
    {
        // Key Scheduling Algorithm
        var state = new byte[256];
        for (var i = 0; i < 256; i++) state[i] = (byte)i;
        for (int i = 0, j = 0; i < 256; i++)
        {
            // Addition binds tighter than &, so j stays within 0..255; the key repeats cyclically,
            // and an empty key makes the modulo throw DivideByZeroException.
            j = j + state[i] + key[i % key.Length] & 255;
            (state[j], state[i]) = (state[i], state[j]);
        }

        // Stream generation and encryption
        var output = new byte[input.Length];
        for (int k = 0, i = 0, j = 0; k < input.Length; k++)
        {
            i = i + 1 & 255;
            j = j + state[i] & 255;
            (state[j], state[i]) = (state[i], state[j]);
            // The index wraps: state values 200 and 100 select state[44], since 300 & 255 = 44.
            output[k] = (byte)(input[k] ^ state[state[i] + state[j] & 255]);
        }

        return output;
    }
}

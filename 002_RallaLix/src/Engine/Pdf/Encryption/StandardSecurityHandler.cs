using RallaLix.Engine.Pdf.Cos.Security;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Encryption;

/// <summary>
/// The standard security handler (PDF 32000-1, 7.6.3) for RC4 40 and 128 bit, AES 128 bit
/// (AESV2) and AES 256 bit (AESV3, ISO 32000-2). The key derivations and ciphers are those of
/// the COS layer.
/// </summary>
public sealed class StandardSecurityHandler : SecurityHandler<ProtectionPolicy>
{
    public const string FILTER = "Standard";

    /// <summary>
    /// One generator serves every key, salt, IV and Perms filler.
    /// </summary>
    private static readonly SecureRandom RANDOM = new SecureRandom();

    private sbyte[] key;
    private bool encrypting;
    /// <summary>Per-object keys with AES (AESV2).</summary>
    private bool aes;
    /// <summary>The file key itself with AES (AESV3).</summary>
    private bool aes256;
    /// <summary>The Identity crypt filter: data stays as it is.</summary>
    private bool identity;
    private bool encryptMetadata = true;

    public override void SetParams(bool encrypt, ProtectionPolicy policy, PDEncryption encryption, sbyte[] documentId, string password)
    {
        // Set before the try, because DecryptBuffer picks encrypt or decrypt from it.
        encrypting = encrypt;
        try
        {
            if (encrypt)
            {
                PrepareForEncryption((StandardProtectionPolicy)policy, encryption, documentId);
            }
            else
            {
                PrepareForDecryption(encryption, documentId, password);
            }
        }
        catch (GeneralSecurityException e)
        {
            // Only GeneralSecurityException is wrapped; a CryptographyException from the password
            // checks passes through as it is.
            throw new CryptographyException(JThrowable.MessageOf(e), e);
        }
    }

    private void PrepareForDecryption(PDEncryption encryption, sbyte[] documentId, string password)
    {
        int v = encryption.GetInt("V", 0);
        // R defaults by V: V 0 or 1 gives 2, V 2 gives 3, V 4 gives 4, anything else 6.
        int r = encryption.GetInt("R", v <= 1 ? 2 : v == 2 ? 3 : v == 4 ? 4 : 6);
        PdfObject metadataFlag = encryption.GetObject("EncryptMetadata");
        // Metadata counts as encrypted unless /EncryptMetadata is the boolean false.
        encryptMetadata = !(metadataFlag is Bool) || ((Bool)metadataFlag).value;
        // UTF-8 for AES-256; the older revisions re-encode the password as ISO-8859-1 below.
        sbyte[] pw = JString.GetBytes(password == null ? "" : password, StandardCharsets.UTF_8);
        sbyte[] o = StringBytes(encryption, "O");
        sbyte[] u = StringBytes(encryption, "U");
        if (v >= 5 || r >= 5)
        {
            // The revision is at least 5, even when V 5 comes with a lower R.
            key = AES256KeyDerivation.ComputeFileKey(pw, o, u, StringBytes(encryption, "OE"), StringBytes(encryption, "UE"), JMath.Max(r, 5));
            aes256 = true;
            return;
        }
        if (v == 4)
        {
            string method = CryptFilterMethodName(encryption);
            // Under V 4, a missing or unusable /StmF filter, Identity or None all leave data as it
            // is.
            identity = method == null || JString.Equals("Identity", method) || JString.Equals("None", method);
            aes = JString.Equals("AESV2", method);
        }
        // Key bytes: V 1 gives 5, AESV2 16, otherwise /Length / 8 but at least 5; e.g. 128 gives
        // 16, and a missing /Length gives 5.
        int keyLengthBytes = v == 1 ? 5 : aes ? 16 : JMath.Max(5, encryption.GetInt("Length", 40) / 8);
        // A missing /P counts as -1, every bit set.
        int permissions = encryption.GetInt("P", -1);
        sbyte[] id0 = documentId != null ? documentId : new sbyte[0];
        pw = JString.GetBytes(password == null ? "" : password, StandardCharsets.ISO_8859_1);
        sbyte[] computed = LegacyKeyDerivation.ComputeEncryptionKey(pw, o, permissions, id0, keyLengthBytes, r, encryptMetadata);
        // A password that fails as the user password is tried as the owner password.
        if (!ValidateU(computed, id0, u, r))
        {
            // Recovers the user password from O and the given password, then derives the key again
            // with it.
            sbyte[] recoveredUser = LegacyKeyDerivation.RecoverUserPasswordFromOwnerPassword(pw, o, keyLengthBytes, r);
            computed = LegacyKeyDerivation.ComputeEncryptionKey(recoveredUser, o, permissions, id0, keyLengthBytes, r, encryptMetadata);
            if (!ValidateU(computed, id0, u, r))
            {
                throw new CryptographyException("The password is neither the user nor the owner password");
            }
        }
        key = computed;
    }

    private void PrepareForEncryption(StandardProtectionPolicy policy, PDEncryption encryption, sbyte[] documentId)
    {
        sbyte[] owner = JString.GetBytes(policy.GetOwnerPassword() == null ? "" : policy.GetOwnerPassword(), StandardCharsets.UTF_8);
        sbyte[] user = JString.GetBytes(policy.GetUserPassword() == null ? "" : policy.GetUserPassword(), StandardCharsets.UTF_8);
        int permissions = policy.GetPermissions().GetPermissionBytes();
        int bits = policy.GetEncryptionKeyLength();
        encryption.Set("Filter", new Name(FILTER));
        encryption.Set("P", new Int(permissions));
        if (bits == 256)
        {
            // The file key is random; U and O validate the passwords and UE and OE carry the key
            // wrapped with them.
            key = RandomBytes(32);
            aes256 = true;
            sbyte[] userValidationSalt = RandomBytes(8);
            sbyte[] userKeySalt = RandomBytes(8);
            // U is the hash, then the 8-byte validation salt, then the 8-byte key salt.
            sbyte[] u = Concat(Concat(AES256KeyDerivation.Hash(6, user, userValidationSalt, null), userValidationSalt), userKeySalt);
            // UE wraps the file key under a hash of the user password and key salt; zero IV, so 32
            // bytes in give 32 out.
            sbyte[] ue = AES.EncryptCbcNoPadding(AES256KeyDerivation.Hash(6, user, userKeySalt, null), new sbyte[16], key);
            sbyte[] ownerValidationSalt = RandomBytes(8);
            sbyte[] ownerKeySalt = RandomBytes(8);
            // The owner hashes take U as input, so U must be built first.
            sbyte[] o = Concat(Concat(AES256KeyDerivation.Hash(6, owner, ownerValidationSalt, u), ownerValidationSalt), ownerKeySalt);
            sbyte[] oe = AES.EncryptCbcNoPadding(AES256KeyDerivation.Hash(6, owner, ownerKeySalt, u), new sbyte[16], key);
            encryption.Set("V", new Int(5));
            encryption.Set("R", new Int(6));
            encryption.Set("Length", new Int(256));
            encryption.Set("O", new Str(o, true));
            encryption.Set("U", new Str(u, true));
            encryption.Set("OE", new Str(oe, true));
            encryption.Set("UE", new Str(ue, true));
            // One 16-byte block with a zero IV, which for a single block is the same as ECB.
            encryption.Set("Perms", new Str(AES.EncryptCbcNoPadding(key, new sbyte[16], PermsBlock(permissions)), true));
            // The crypt filter /Length is in bytes here (32), while the dictionary /Length is in
            // bits (256).
            SetCryptFilter(encryption, "AESV3", 32);
            return;
        }
        int v;
        int r;
        int keyLengthBytes;
        // Below 256 bits, preferring AES forces a 16-byte key whatever length was asked for.
        if (policy.IsPreferAES())
        {
            v = 4;
            r = 4;
            keyLengthBytes = 16;
            aes = true;
        }
        else if (bits <= 40)
        {
            v = 1;
            r = 2;
            keyLengthBytes = 5;
        }
        else
        {
            v = 2;
            r = 3;
            // For example 128 bits gives 16 bytes; the value is not clamped.
            keyLengthBytes = bits / 8;
        }
        sbyte[] id0 = documentId != null ? documentId : new sbyte[0];
        owner = JString.GetBytes(policy.GetOwnerPassword() == null ? "" : policy.GetOwnerPassword(), StandardCharsets.ISO_8859_1);
        user = JString.GetBytes(policy.GetUserPassword() == null ? "" : policy.GetUserPassword(), StandardCharsets.ISO_8859_1);
        sbyte[] ownerValue = LegacyKeyDerivation.ComputeOValue(owner, user, keyLengthBytes, r);
        // O goes into the key hash, so it is computed first; metadata is always encrypted when
        // writing.
        key = LegacyKeyDerivation.ComputeEncryptionKey(user, ownerValue, permissions, id0, keyLengthBytes, r, true);
        sbyte[] userValue = LegacyKeyDerivation.ComputeUValue(key, id0, r);
        encryption.Set("V", new Int(v));
        encryption.Set("R", new Int(r));
        encryption.Set("Length", new Int(keyLengthBytes * 8));
        encryption.Set("O", new Str(ownerValue, true));
        // From revision 3 on, U is 16 bytes of hash and 16 bytes of arbitrary padding.
        encryption.Set("U", new Str(r == 2 ? userValue : Arrays.CopyOf(userValue, 32), true));
        // RC4 (V 1 and 2) writes no crypt filter.
        if (aes)
        {
            SetCryptFilter(encryption, "AESV2", keyLengthBytes);
        }
    }

    private static void SetCryptFilter(PDEncryption encryption, string method, int length)
    {
        DictObject cryptFilter = new DictObject(encryption.xref);
        cryptFilter.Set("CFM", new Name(method));
        cryptFilter.Set("AuthEvent", new Name("DocOpen"));
        cryptFilter.Set("Length", new Int(length));
        DictObject cryptFilters = new DictObject(encryption.xref);
        cryptFilters.Set("StdCF", cryptFilter);
        encryption.Set("CF", cryptFilters);
        encryption.Set("StmF", new Name("StdCF"));
        encryption.Set("StrF", new Name("StdCF"));
    }

    /// <summary>
    /// The method (/CFM) of the crypt filter that /StmF names; null when the filter is not
    /// defined.
    /// </summary>
    private static string CryptFilterMethodName(PDEncryption encryption)
    {
        PdfObject filterName = encryption.GetObject("StmF");
        if (!(filterName is Name))
        {
            return null;
        }
        string name = ((Name)filterName).GetName();
        // Identity is predefined and needs no /CF entry.
        if (JString.Equals("Identity", name))
        {
            return name;
        }
        PdfObject filters = encryption.GetObject("CF");
        PdfObject filter = filters is DictObject ? ((DictObject)filters).GetObject(name) : null;
        PdfObject method = filter is DictObject ? ((DictObject)filter).GetObject("CFM") : null;
        return method is Name ? ((Name)method).GetName() : null;
    }

    private static bool ValidateU(sbyte[] candidateKey, sbyte[] id0, sbyte[] u, int r)
    {
        sbyte[] computedU = LegacyKeyDerivation.ComputeUValue(candidateKey, id0, r);
        // Only the common length is compared, so padding stored past the computed value is
        // ignored.
        int length = JMath.Min(computedU.Length, u.Length);
        return Arrays.Equals(Arrays.CopyOf(computedU, length), Arrays.CopyOf(u, length));
    }

    private static sbyte[] StringBytes(DictObject dict, string key)
    {
        PdfObject value = dict.GetObject(key);
        // A missing or non-string entry reads as empty.
        return value is Str ? ((Str)value).GetBytes() : new sbyte[0];
    }

    public override sbyte[] DecryptBuffer(long objectNumber, long genNumber, sbyte[] data)
    {
        // Empty data comes back unchanged, so no IV is added to an empty string; key is null until
        // SetParams has run.
        if (identity || key == null || data == null || data.Length == 0)
        {
            return data;
        }
        try
        {
            if (aes256)
            {
                // AESV3 uses the file key itself for every object.
                return encrypting ? EncryptAes(key, data) : AES.DecryptCbcWithLeadingIv(key, data);
            }
            sbyte[] objectKey = ObjectKey(objectNumber, genNumber);
            if (aes)
            {
                return encrypting ? EncryptAes(objectKey, data) : AES.DecryptCbcWithLeadingIv(objectKey, data);
            }
            // RC4 is symmetric, so one call both encrypts and decrypts.
            return RC4.Process(objectKey, data);
        }
        catch (GeneralSecurityException e)
        {
            throw new CryptographyException("Cannot process object " + objectNumber + " " + genNumber, e);
        }
    }

    public override bool IsDecryptMetadata()
    {
        return encryptMetadata;
    }

    /// <summary>
    /// Algorithm 1: MD5 over the file key, the low 3 bytes of the object number, the low 2 of the
    /// generation and, for AES, "sAlT"; cut to the key length + 5, at most 16.
    /// </summary>
    private sbyte[] ObjectKey(long objectNumber, long genNumber)
    {
        MessageDigest digest = MessageDigest.GetInstance(JCrypto.MD5);
        digest.Update(key);
        // The low 3 bytes, little-endian; e.g. object 0x012345 gives 45 23 01.
        digest.Update(new sbyte[] { (sbyte)objectNumber, (sbyte)(objectNumber >> 8), (sbyte)(objectNumber >> 16) });
        digest.Update(new sbyte[] { (sbyte)genNumber, (sbyte)(genNumber >> 8) });
        if (aes)
        {
            digest.Update(new sbyte[] { 0x73, 0x41, 0x6C, 0x54 });
        }
        // For example a 5-byte key gives 10 bytes, and a 16-byte key gives 16.
        return Arrays.CopyOf(digest.Digest(), JMath.Min(key.Length + 5, 16));
    }

    /// <summary>
    /// A random IV followed by the data, padded as PKCS#5, in AES-CBC.
    /// </summary>
    private static sbyte[] EncryptAes(sbyte[] aesKey, sbyte[] data)
    {
        // Always 1 to 16 bytes: 35 bytes of data get 13, and 32 bytes get a whole block of 16.
        int pad = 16 - data.Length % 16;
        sbyte[] padded = Arrays.CopyOf(data, data.Length + pad);
        for (int i = data.Length; i < padded.Length; i++)
        {
            padded[i] = (sbyte)pad;
        }
        // A fresh IV for every call, stored ahead of the ciphertext.
        sbyte[] iv = RandomBytes(16);
        return Concat(iv, AES.EncryptCbcNoPadding(aesKey, iv, padded));
    }

    /// <summary>
    /// The plain /Perms block: P little-endian, 0xFF filler, 'T' for encrypted metadata, "adb" and
    /// four random bytes (ISO 32000-2, 7.6.4.4.9).
    /// </summary>
    private static sbyte[] PermsBlock(int permissions)
    {
        sbyte[] block = new sbyte[16];
        for (int i = 0; i < 4; i++)
        {
            // Little-endian; e.g. P -4 gives FC FF FF FF.
            block[i] = (sbyte)(permissions >> (8 * i));
        }
        for (int i = 4; i < 8; i++)
        {
            block[i] = unchecked((sbyte)0xFF);
        }
        // Always 'T', matching the metadata encryption the writer always applies.
        block[8] = (sbyte)'T';
        block[9] = (sbyte)'a';
        block[10] = (sbyte)'d';
        block[11] = (sbyte)'b';
        JSystem.Arraycopy(RandomBytes(4), 0, block, 12, 4);
        return block;
    }

    private static sbyte[] RandomBytes(int n)
    {
        sbyte[] result = new sbyte[n];
        RANDOM.NextBytes(result);
        return result;
    }

    private static sbyte[] Concat(sbyte[] a, sbyte[] b)
    {
        sbyte[] result = new sbyte[a.Length + b.Length];
        JSystem.Arraycopy(a, 0, result, 0, a.Length);
        JSystem.Arraycopy(b, 0, result, a.Length, b.Length);
        return result;
    }
}

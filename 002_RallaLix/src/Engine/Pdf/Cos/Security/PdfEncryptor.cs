/*
 * Encrypts an in-memory COS document under the PDF standard security handler and records the
 * values a reader needs to decrypt it. Encrypt picks a path from Options. The legacy path derives
 * /O, the file key and /U through LegacyKeyDerivation from a fresh 16-byte document ID. The
 * AES-256 path draws a random 32-byte file key and wraps it under password hashes from
 * AES256KeyDerivation. Both paths first rewrite each object through an ObjectEncryptor, then build
 * the /Encrypt dictionary and /ID array and attach them to the trailer, so those trailer entries
 * are added after the object walk and left in cleartext.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Security;

/// <summary>
/// Public <c>PdfEncryptor.encrypt(document, options)</c> entry point. Walks every COS object
/// in the supplied document, encrypts strings + stream bodies with the algorithm + key
/// derived from the supplied passwords, then leaves a fully-populated <c>/Filter/Standard</c>
/// dictionary on the trailer ready for <c>COSWriter</c>.
///
/// Three algorithms are supported:
/// <list type="bullet">
///   <item><c>Algorithm.RC4_128</c> — V=2 R=3, 128-bit RC4, MD5 iteration.</item>
///   <item><c>Algorithm.AES_128</c> — V=4 R=4, /CFM=AESV2, MD5 iteration with sAlT suffix.</item>
///   <item><c>Algorithm.AES_256</c> — V=5 R=6, /CFM=AESV3, SHA-256/384/512 alternation
///         (ISO 32000-2 Annex A). Default.</item>
/// </list>
/// </summary>
public sealed class PdfEncryptor
{
    /// <summary>Encryption algorithm.</summary>
    public enum Algorithm
    {
        RC4_128,
        AES_128,
        AES_256
    }

    /// <summary>
    /// One shared generator supplies every random value here: document IDs, AES-256 file keys,
    /// salts, IVs and the Perms filler.
    /// </summary>
    private static readonly SecureRandom RANDOM = new SecureRandom();

    private PdfEncryptor()
    {
    }

    /// <summary>
    /// Encrypt the supplied COS document. Walks every reachable object — string values,
    /// stream bodies, embedded dictionaries — and replaces each with its encrypted counterpart.
    /// Caller still needs to <c>Save</c> the document afterwards for the encryption to actually
    /// hit disk.
    /// </summary>
    public static void Encrypt(COSDocument document, Options options)
    {
        try
        {
            Algorithm? alg = options.algorithm;
            if (alg is not null)
            {
                switch (alg.GetValueOrDefault())
                {
                    // The legacy arguments are V, R, key length in bytes and the per-object
                    // cipher; RC4_128 and AES_128 share the MD5-based derivation and differ only
                    // in V/R and the cipher.
                    case RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Algorithm.RC4_128:
                        EncryptLegacy(document, options, 2, 3, 16, CryptFilterMethod.RC4);
                        break;
                    case RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Algorithm.AES_256:
                        EncryptAes256(document, options);
                        break;
                    case RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Algorithm.AES_128:
                        EncryptLegacy(document, options, 4, 4, 16, CryptFilterMethod.AESV2);
                        break;
                }
            }
            else
            {
                // A null algorithm falls back to the same parameters as RC4_128: V=2, R=3, a
                // 16-byte key and RC4.
                EncryptLegacy(document, options, 2, 3, 16, CryptFilterMethod.RC4);
            }
        }
        catch (GeneralSecurityException e)
        {
            // Digest and cipher failures from the derivation and encryption calls are rethrown as
            // COSSecurityException, keeping the original as the cause.
            throw new COSSecurityException(JCrypto.ERR_PDF_ENCRYPTION_FAILED, e);
        }
    }

    private static void EncryptLegacy(COSDocument document, Options options,
        int v, int r, int keyLengthBytes, System.Nullable<CryptFilterMethod> filterMethod)
    {
        // The random ID enters the key digest and is also written into the trailer /ID by
        // EmitTrailer; both must be the same bytes, or the key a reader rebuilds will not match.
        sbyte[] id0 = RandomBytes(16);
        // Legacy passwords are encoded as ISO-8859-1, one byte per character, unlike the UTF-8
        // used on the AES-256 path.
        sbyte[] ownerBytes = JString.GetBytes(options.ownerPassword, StandardCharsets.ISO_8859_1);
        sbyte[] userBytes = JString.GetBytes(options.userPassword, StandardCharsets.ISO_8859_1);
        // /O has to exist before the file key because ComputeEncryptionKey hashes its first 32
        // bytes; with an empty owner password, ComputeOValue uses the user password instead.
        sbyte[] o = LegacyKeyDerivation.ComputeOValue(ownerBytes, userBytes, keyLengthBytes, r);
        // Passing true for metadata encryption keeps the four 0xFF bytes out of the digest,
        // matching a dictionary that carries no /EncryptMetadata entry.
        sbyte[] encryptionKey = LegacyKeyDerivation.ComputeEncryptionKey(
            userBytes, o, options.permissions, id0, keyLengthBytes, r, true);
        sbyte[] u = LegacyKeyDerivation.ComputeUValue(encryptionKey, id0, r);
        // For R=3 and up, ComputeUValue yields 16 bytes, and Pad32 extends them to the 32 bytes /U
        // holds; an R=2 value is already 32 bytes, the RC4 of the 32-byte pad.
        sbyte[] u52 = r == 2 ? u : Pad32(u);

        // Objects are encrypted before the /Encrypt dictionary is created, so that dictionary and
        // its /O and /U strings are not reached by the walk.
        EncryptObjects(document, new LegacyObjectEncryptor(encryptionKey, filterMethod));

        COSDictionary encryptedDictTemp = new COSDictionary();
        encryptedDictTemp.SetName(JCos.FILTER, JCos.STANDARD);
        encryptedDictTemp.SetInt(JCos.V, v);
        encryptedDictTemp.SetInt(JCos.R, r);
        // /Length is given in bits (16 bytes gives 128), whereas the crypt filter's /Length below
        // is given in bytes.
        encryptedDictTemp.SetInt(JCos.LENGTH, keyLengthBytes * 8);
        encryptedDictTemp.SetInt(JCos.P, options.permissions);
        encryptedDictTemp.SetItem(JCos.O, ToCosString(o));
        encryptedDictTemp.SetItem(JCos.U, ToCosString(u52));
        // A non-RC4 method, which here is AESV2, needs a named crypt filter that /StmF and /StrF
        // both point at, covering streams and strings alike.
        if (filterMethod.GetValueOrDefault() != CryptFilterMethod.RC4)
        {
            COSDictionary cryptFilter = new COSDictionary();
            cryptFilter.SetName(JCos.CFM, JCrypto.AESV2);
            cryptFilter.SetName(JCos.AUTH_EVENT, JCos.AUTH_DOCOPEN);
            cryptFilter.SetInt(JCos.LENGTH, keyLengthBytes);
            COSDictionary cryptFilters = new COSDictionary();
            cryptFilters.SetItem(JCos.STD_CF, cryptFilter);
            encryptedDictTemp.SetItem(JCos.CF, cryptFilters);
            encryptedDictTemp.SetName(JCos.STM_F, JCos.STD_CF);
            encryptedDictTemp.SetName(JCos.STR_F, JCos.STD_CF);
        }
        EmitTrailer(document, encryptedDictTemp, id0);
    }

    private static void EncryptAes256(COSDocument document, Options options)
    {
        // The AES-256 file key is random rather than derived from the passwords; /UE and /OE carry
        // it wrapped under password hashes, so either password recovers it.
        sbyte[] fileKey = RandomBytes(32);
        sbyte[] ownerBytes = ToBytes(options.ownerPassword);
        sbyte[] userBytes = ToBytes(options.userPassword);
        sbyte[] userValSalt = RandomBytes(8);
        sbyte[] userKeySalt = RandomBytes(8);
        sbyte[] uValidationKey = AES256KeyDerivation.Hash(6, userBytes, userValSalt, null);
        // /U is 48 bytes: a 32-byte validation hash, an 8-byte validation salt and an 8-byte key
        // salt, the layout ComputeFileKey slices on read.
        sbyte[] u = Concat(uValidationKey, userValSalt, userKeySalt);
        // The 32-byte file key is exactly two AES blocks, so no-padding CBC with a zero IV yields
        // a 32-byte /UE.
        sbyte[] ue = AES.EncryptCbcNoPadding(AES256KeyDerivation.Hash(6, userBytes, userKeySalt, null), new sbyte[16], fileKey);
        sbyte[] ownerValSalt = RandomBytes(8);
        sbyte[] ownerKeySalt = RandomBytes(8);
        // The owner hashes take the complete 48-byte /U as their extra input, so /U must be
        // finished before /O and /OE are computed.
        sbyte[] oValidationKey = AES256KeyDerivation.Hash(6, ownerBytes, ownerValSalt, u);
        sbyte[] o = Concat(oValidationKey, ownerValSalt, ownerKeySalt);
        sbyte[] oe = AES.EncryptCbcNoPadding(AES256KeyDerivation.Hash(6, ownerBytes, ownerKeySalt, u), new sbyte[16], fileKey);

        EncryptObjects(document, new Aes256ObjectEncryptor(fileKey));

        COSDictionary encryptedDictTemp = new COSDictionary();
        encryptedDictTemp.SetName(JCos.FILTER, JCos.STANDARD);
        encryptedDictTemp.SetInt(JCos.V, 5);
        encryptedDictTemp.SetInt(JCos.R, 6);
        encryptedDictTemp.SetInt(JCos.LENGTH, 256);
        encryptedDictTemp.SetInt(JCos.P, options.permissions);
        encryptedDictTemp.SetItem(JCos.O, ToCosString(o));
        encryptedDictTemp.SetItem(JCos.U, ToCosString(u));
        encryptedDictTemp.SetItem(JCos.OE, ToCosString(oe));
        encryptedDictTemp.SetItem(JCos.UE, ToCosString(ue));
        // Perms repeats the permissions, encrypted under the file key, so a reader can check them
        // against /P.
        encryptedDictTemp.SetItem(JCos.PERMS, ToCosString(Perms(fileKey, options.permissions)));
        // CF/StdCF dict uses AESV3 cipher for both strings and streams.
        COSDictionary cryptFilter = new COSDictionary();
        cryptFilter.SetName(JCos.CFM, JCos.AESV3);
        cryptFilter.SetName(JCos.AUTH_EVENT, JCos.AUTH_DOCOPEN);
        cryptFilter.SetInt(JCos.LENGTH, 32);
        COSDictionary cryptFilters = new COSDictionary();
        cryptFilters.SetItem(JCos.STD_CF, cryptFilter);
        encryptedDictTemp.SetItem(JCos.CF, cryptFilters);
        encryptedDictTemp.SetName(JCos.STM_F, JCos.STD_CF);
        encryptedDictTemp.SetName(JCos.STR_F, JCos.STD_CF);

        // The ID plays no part in the AES-256 key derivation, so a fresh random value only fills
        // /ID.
        EmitTrailer(document, encryptedDictTemp, RandomBytes(16));
    }

    /// <summary>
    /// PDF 2.0 §7.6.4.4: the cleartext 16-byte Perms block holds P[31:0] in its first bytes,
    /// 0xFF filler, the EncryptMetadata flag ('T'), the marker "adb" and four random bytes.
    /// Encrypted with the derived file key using AES-CBC with a zero IV (a single block, so
    /// the same as AES-ECB).
    /// </summary>
    private static sbyte[] Perms(sbyte[] fileKey, int permissions)
    {
        // Bytes 0-3 take P least significant byte first, since each cast keeps the low byte of its
        // shift; for P = -4 they are FC FF FF FF.
        sbyte[] block = new sbyte[16];
        for (int i = 0; i < 4; i++)
        {
            block[i] = (sbyte)(permissions >>> (8 * i));
        }
        for (int i = 4; i < 8; i++)
        {
            block[i] = unchecked((sbyte)0xFF);
        }
        block[8] = (sbyte)'T';
        block[9] = (sbyte)'a';
        block[10] = (sbyte)'d';
        block[11] = (sbyte)'b';
        // The last four bytes are random filler; the 16-byte block is a single AES block, so the
        // encrypted result is also 16 bytes.
        JSystem.Arraycopy(RandomBytes(4), 0, block, 12, 4);
        return AES.EncryptCbcNoPadding(fileKey, new sbyte[16], block);
    }

    private static void EmitTrailer(COSDocument document, COSDictionary encryptedDictTemplate, sbyte[] id0)
    {
        // The dictionary becomes a new indirect object, and the trailer refers to it by reference.
        COSObject encryptedDictRef = document.CreateNewIndirectObject(encryptedDictTemplate);
        document.GetTrailer().SetItem(JCos.ENCRYPT, encryptedDictRef);
        COSArray idArray = new COSArray();
        idArray.Add(ToCosString(id0));
        // Both /ID entries hold the same bytes, as for a newly created document.
        idArray.Add(ToCosString(id0));
        document.GetTrailer().SetItem(JCos.ID, idArray);
    }

    private static void EncryptObjects(COSDocument document, ObjectEncryptor encryptor)
    {
        // The loop runs over a snapshot of the keys, so objects replaced inside it do not alter
        // the sequence being walked.
        foreach (COSObjectKey key in new ArrayList<COSObjectKey>(document.GetObjectKeys()))
        {
            // Every nested string in an object is encrypted with the key of the top-level object
            // holding it, which is what the per-object key from UniqueKey requires.
            COSBase? obj = document.GetObject(key);
            COSBase? encrypted = EncryptObject(obj, key, encryptor);
            // Only a string comes back as a new instance; streams, dictionaries and arrays are
            // changed in place and need no SetObject.
            if (!ReferenceEquals(encrypted, obj))
            {
                document.SetObject(key, encrypted!);
            }
        }
    }

    private static COSBase? EncryptObject(COSBase? obj, COSObjectKey key, ObjectEncryptor encryptor)
    {
        COSString? cosString = obj as COSString;
        if (cosString is not null)
        {
            // Ciphertext is arbitrary binary, so the replacement string is forced into hex form.
            COSString encryptedString = new COSString(encryptor.EncryptBytes(key, cosString.GetBytes()));
            encryptedString.SetForceHexForm(true);
            return encryptedString;
        }
        COSStream? stream = obj as COSStream;
        if (stream is not null)
        {
            // The stream body is encrypted first; then the values in the stream's own dictionary
            // go through the same walk under the same key.
            stream.SetRawData(encryptor.EncryptBytes(key, stream.GetRawData()));
            EncryptDictionary(stream, key, encryptor);
            return stream;
        }
        COSDictionary? dictionary = obj as COSDictionary;
        if (dictionary is not null)
        {
            EncryptDictionary(dictionary, key, encryptor);
            return dictionary;
        }
        COSArray? array = obj as COSArray;
        if (array is not null)
        {
            for (int i = 0, n = array.Size(); i < n; i++)
            {
                COSBase? inner = array.Get(i);
                // References to other indirect objects are skipped; those objects are encrypted
                // once, under their own number, when the outer loop reaches them.
                if (inner is not COSObject)
                {
                    COSBase? innerEnc = EncryptObject(inner, key, encryptor);
                    if (!ReferenceEquals(innerEnc, inner))
                    {
                        array.Set(i, innerEnc!);
                    }
                }
            }
            return array;
        }
        // Any other value, including null, is returned as is.
        return obj;
    }

    private static void EncryptDictionary(COSDictionary dictionary, COSObjectKey key, ObjectEncryptor encryptor)
    {
        // Keys are snapshotted here too, because SetItem runs while the entries are visited.
        foreach (COSName name in new ArrayList<COSName>(dictionary.KeySet()))
        {
            COSBase? obj = dictionary.GetItem(name);
            if (obj is not COSObject)
            {
                COSBase? enc = EncryptObject(obj, key, encryptor);
                if (!ReferenceEquals(enc, obj))
                {
                    dictionary.SetItem(name, enc!);
                }
            }
        }
    }

    /// <summary>
    /// Builds the per-object key as MD5 over the file key, the low three bytes of the object
    /// number, the low two of the generation (least significant first) and, for AESV2, a fixed
    /// four-byte suffix. Its length is the file key length plus 5, capped at 16: a 16-byte key
    /// gives 16, and a 5-byte key would give 10.
    /// </summary>
    private static sbyte[] UniqueKey(sbyte[] fileKey, long objectNumber, int generation, bool salt)
    {
        MessageDigest digest = MessageDigest.GetInstance(JCrypto.MD5);
        digest.Update(fileKey);
        digest.Update(new sbyte[] { (sbyte)objectNumber, (sbyte)(objectNumber >> 8), (sbyte)(objectNumber >> 16) });
        digest.Update(new sbyte[] { (sbyte)generation, (sbyte)(generation >> 8) });
        if (salt)
        {
            digest.Update(new sbyte[] { unchecked((sbyte)0x73), (sbyte)0x41, (sbyte)0x6C, (sbyte)0x54 });
        }
        return Arrays.CopyOf(digest.Digest(), JMath.Min(fileKey.Length + 5, 16));
    }

    private static sbyte[] Concat(sbyte[] a, sbyte[] b)
    {
        sbyte[] result = new sbyte[a.Length + b.Length];
        JSystem.Arraycopy(a, 0, result, 0, a.Length);
        JSystem.Arraycopy(b, 0, result, a.Length, b.Length);
        return result;
    }

    private static sbyte[] Pad16(sbyte[] data)
    {
        // Always adds 1 to 16 bytes, each holding the pad count: 5 bytes gain 11 bytes of 11, and
        // 32 bytes gain a full block of sixteen 16s, which the StripPkcs7 step in AES removes on
        // decryption.
        int pad = 16 - (data.Length % 16);
        sbyte[] padded = Arrays.CopyOf(data, data.Length + pad);
        for (int i = data.Length; i < padded.Length; i++)
        {
            padded[i] = (sbyte)pad;
        }
        return padded;
    }

    private static sbyte[] Pad32(sbyte[] data)
    {
        // Bytes from data.Length up to index 31 cycle through the ASCII digits by index: a 16-byte
        // input gets '6', '7', '8', '9', '0' and so on from index 16.
        sbyte[] padded = Arrays.CopyOf(data, 32);
        for (int i = data.Length; i < 32; i++)
        {
            padded[i] = (sbyte)(48 + (i % 10));
        }
        return padded;
    }

    private static COSString ToCosString(sbyte[] data)
    {
        COSString result = new COSString(data);
        result.SetForceHexForm(true);
        return result;
    }

    private static sbyte[] Concat(params sbyte[][] parts)
    {
        int total = 0;
        foreach (sbyte[] p in parts)
        {
            total += p.Length;
        }
        sbyte[] result = new sbyte[total];
        int pos = 0;
        foreach (sbyte[] p in parts)
        {
            JSystem.Arraycopy(p, 0, result, pos, p.Length);
            pos += p.Length;
        }
        return result;
    }

    private static sbyte[] RandomBytes(int n)
    {
        sbyte[] result = new sbyte[n];
        RANDOM.NextBytes(result);
        return result;
    }

    private static sbyte[] ToBytes(string s)
    {
        // Passwords are encoded as UTF-8 for AES-256. The legacy algorithms use single-byte encoding.
        return JString.GetBytes(s, StandardCharsets.UTF_8);
    }

    /// <summary>
    /// Per-object encryptor for the legacy revisions: it derives a key for each object from the
    /// file key, then applies RC4, or AES-CBC with a random IV written in front of the ciphertext,
    /// the layout AES.DecryptCbcWithLeadingIv reads back.
    /// </summary>
    public sealed class LegacyObjectEncryptor : ObjectEncryptor
    {
        internal readonly sbyte[] fileKey;

        internal readonly System.Nullable<CryptFilterMethod> filterMethod;

        public LegacyObjectEncryptor(sbyte[] fileKey, System.Nullable<CryptFilterMethod> method)
        {
            this.fileKey = fileKey;
            this.filterMethod = method;
        }

        public sbyte[] EncryptBytes(COSObjectKey owner, sbyte[] plaintext)
        {
            // The suffix flag is set only for AESV2, so RC4 keys are plain truncated MD5 digests.
            sbyte[] key = UniqueKey(this.fileKey, owner.GetNumber(), owner.GetGeneration(),
                filterMethod.GetValueOrDefault() == CryptFilterMethod.AESV2);
            if (filterMethod.GetValueOrDefault() == CryptFilterMethod.RC4)
            {
                return RC4.Process(key, plaintext);
            }
            sbyte[] iv = PdfEncryptor.RandomBytes(16);
            sbyte[] encrypted = AES.EncryptCbcNoPadding(key, iv, Pad16(plaintext));
            return Concat(iv, encrypted);
        }
    }

    /// <summary>
    /// Uses the 32-byte file key for every object with no per-object derivation, so the owner
    /// argument is ignored; each call draws a fresh IV.
    /// </summary>
    public sealed class Aes256ObjectEncryptor : ObjectEncryptor
    {
        internal readonly sbyte[] fileKey;

        public Aes256ObjectEncryptor(sbyte[] fileKey)
        {
            this.fileKey = fileKey;
        }

        public sbyte[] EncryptBytes(COSObjectKey owner, sbyte[] plaintext)
        {
            sbyte[] iv = PdfEncryptor.RandomBytes(16);
            sbyte[] encrypted = AES.EncryptCbcNoPadding(this.fileKey, iv, Pad16(plaintext));
            return Concat(iv, encrypted);
        }
    }

    /// <summary>Encryption parameters : user password, owner password, algorithm and permissions.</summary>
    public sealed class Options
    {
        /// <summary>
        /// ORing with -3904 (0xFFFFF0C0) sets bits 7-8 and 13-32 of P, and ANDing with -4 then
        /// clears bits 1-2; Permissions(4) gives -3900, and Permissions(0) gives -3904.
        /// </summary>
        internal const int PERMISSIONS = -3904;

        /// <summary>
        /// The default leaves every bit of P set except the lowest two.
        /// </summary>
        internal const int AP_AND_MODIFY = -4;

        internal string userPassword;

        internal string ownerPassword;

        internal System.Nullable<PdfEncryptor.Algorithm> algorithm;

        internal int permissions;

        public Options()
        {
            userPassword = "";
            ownerPassword = "";
            algorithm = new System.Nullable<PdfEncryptor.Algorithm>(PdfEncryptor.Algorithm.AES_256);
            permissions = AP_AND_MODIFY;
        }

        public Options UserPassword(string userPassword)
        {
            // A null password becomes an empty string, so the byte encoding in EncryptLegacy and
            // ToBytes receives a string even when none was given.
            this.userPassword = userPassword == null ? "" : userPassword;
            return this;
        }

        public Options OwnerPassword(string ownerPassword)
        {
            this.ownerPassword = ownerPassword == null ? "" : ownerPassword;
            return this;
        }

        public Options Algorithm(System.Nullable<PdfEncryptor.Algorithm> algorithm)
        {
            // Passing null resets the choice to AES-256 instead of storing null.
            this.algorithm = algorithm is not null ? algorithm : new System.Nullable<PdfEncryptor.Algorithm>(PdfEncryptor.Algorithm.AES_256);
            return this;
        }

        public Options Permissions(int permissions)
        {
            this.permissions = (permissions | PERMISSIONS) & AP_AND_MODIFY;
            return this;
        }
    }

    /// <summary>Per-object encryption strategy. One implementation per <c>Algorithm</c> choice.</summary>
    public interface ObjectEncryptor
    {
        /// <summary>
        /// Returns the bytes to store in place of the plaintext; owner identifies the top-level
        /// object whose key applies.
        /// </summary>
        sbyte[] EncryptBytes(COSObjectKey owner, sbyte[] plaintext);
    }
}

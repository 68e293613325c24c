/*
 * Derives a PDF file encryption key from the Encrypt dictionary, the first file ID and a password,
 * then decrypts strings and streams with it. The constructor does all the work once: it picks the
 * revision, encodes the password, and runs either the AES-256 derivation or the
 * LegacyKeyDerivation path. On the legacy path it checks the key against U and, if that fails,
 * falls back to treating the password as the owner password. DecryptString and DecryptStream share
 * Decrypt. Decrypt applies the stored filter for that kind of data, and for RC4 and AESV2 it first
 * derives a per-object key from the file key.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos.Security
{
    public sealed class StandardSecurityHandler
    {
        private readonly int version;
        private readonly int revision;
        private readonly bool encryptMetadata;
        /// <summary>
        /// The file key is fixed at construction. ObjectKey extends it per object for RC4 and
        /// AESV2, while AESV3 uses it directly.
        /// </summary>
        private readonly sbyte[] key;
        /// <summary>
        /// Both filters are set once: AESV3 when V or R is 5 or more, StmF and StrF lookups for V4,
        /// and RC4 otherwise.
        /// </summary>
        private readonly CryptFilterMethod streamFilter;
        private readonly CryptFilterMethod stringFilter;

        public StandardSecurityHandler(COSDictionary encryptDict, sbyte[] firstIdBytes, string password)
        {
            string filter = encryptDict.GetNameAsString(Pdfbox.Filter);
            // A missing Filter entry is accepted the same way as Pdfbox.Standard.
            if (filter != null && !string.Equals(Pdfbox.Standard, filter))
            {
                throw new COSSecurityException(Pdfbox.Unsupported_security_handler + filter + Pdfbox.dot);
            }
            version = encryptDict.GetInt(Pdfbox.V, 0);
            // R falls back to DefaultRevision of V when it is absent.
            revision = encryptDict.GetInt(Pdfbox.R, DefaultRevision(version));
            encryptMetadata = encryptDict.GetBoolean(Pdfbox.EncryptMetadata, true);
            // Handlers with V or R of 5 or more get the password as UTF-8 bytes, and older ones
            // get ISO-8859-1 bytes. A null password is encoded as Pdfbox.Empty_String.
            sbyte[] paddedPassword = version >= 5 || revision >= 5
                ? PasswordBytes(password == null ? Pdfbox.Empty_String : password)
                : JString.GetBytes(password == null ? Pdfbox.Empty_String : password, StandardCharsets.ISO_8859_1);
            // A missing or non-string O or U arrives as an empty array, not null.
            sbyte[] o = StringBytes(encryptDict, Pdfbox.O);
            sbyte[] u = StringBytes(encryptDict, Pdfbox.U);
            try
            {
                if (version >= 5 || revision >= 5)
                {
                    sbyte[] ownerValidationSalt = StringBytes(encryptDict, Pdfbox.OValidationSalt);
                    sbyte[] ownerKeySalt = StringBytes(encryptDict, Pdfbox.OKeySalt);
                    // Math.Max runs at least the revision 5 derivation, so V=5 with R=4 uses 5.
                    // With V=5 and no R, DefaultRevision gives 6.
                    this.key = AES256KeyDerivation.ComputeFileKey(paddedPassword, o, u, ownerValidationSalt,
                        ownerKeySalt, Math.Max(revision, 5));
                    streamFilter = CryptFilterMethod.AESV3;
                    stringFilter = CryptFilterMethod.AESV3;
                }
                else
                {
                    // Length is measured in bits and defaults to 40.
                    int lengthBits = encryptDict.GetInt(Pdfbox.Length, 40);
                    CryptFilterMethod[] filters = version == 4
                        ? new CryptFilterMethod[] {CryptFilterMethodAt(encryptDict, Pdfbox.StmF), CryptFilterMethodAt(encryptDict, Pdfbox.StrF)}
                        : new CryptFilterMethod[] {CryptFilterMethod.RC4, CryptFilterMethod.RC4};
                    streamFilter = filters[0];
                    stringFilter = filters[1];
                    bool usesAes = streamFilter == CryptFilterMethod.AESV2 ||
                                   stringFilter == CryptFilterMethod.AESV2;
                    // Examples: V1 always uses 5 bytes, and any AESV2 filter forces 16. Otherwise
                    // Length 128 gives 16, and Length 40 or anything below it gives 5 through
                    // Math.Max.
                    int keyLengthBytes = version == 1 ? 5 : usesAes ? 16 : Math.Max(5, lengthBits / 8);
                    // P is read as a long and cast to int, so an unsigned-style 4294967292 keeps
                    // its low 32 bits and becomes -4. A missing P becomes -1.
                    int permissions = (int) encryptDict.GetLong(Pdfbox.P, -1L);
                    sbyte[] computed = LegacyKeyDerivation.ComputeEncryptionKey(paddedPassword, o, permissions,
                        firstIdBytes, keyLengthBytes, revision, encryptMetadata);
                    // The password is first tried as the user password. If U does not match, the
                    // user password is recovered from O and the key is derived and checked again.
                    // Failing both checks throws Invalid_user_password.
                    if (!ValidateU(computed, firstIdBytes, u, revision))
                    {
                        sbyte[] recoveredUser = LegacyKeyDerivation.RecoverUserPasswordFromOwnerPassword(paddedPassword, o, keyLengthBytes, revision);
                        sbyte[] alternativeKey =
                            LegacyKeyDerivation.ComputeEncryptionKey(recoveredUser, o, permissions, firstIdBytes,
                                keyLengthBytes, revision, encryptMetadata);
                        if (!ValidateU(alternativeKey, firstIdBytes, u, revision))
                        {
                            throw new COSSecurityException(Pdfbox.Invalid_user_password);
                        }
                        computed = alternativeKey;
                    }
                    this.key = computed;
                }
            }
            catch (GeneralSecurityException e)
            {
                // Security errors from the derivations surface as a COSSecurityException with the
                // original exception as its cause.
                throw new COSSecurityException(Pdfbox.Security_initialisation_failed, e);
            }
        }

        /// <summary>
        /// Only the common prefix is compared: if the computed U is 16 bytes and the stored U is
        /// 32, the first 16 bytes decide.
        /// </summary>
        private static bool ValidateU(sbyte[] candidateKey, sbyte[] firstIdBytes, sbyte[] u, int revision)
        {
            sbyte[] computedU = LegacyKeyDerivation.ComputeUValue(candidateKey, firstIdBytes, revision);
            int comparisonLength = Math.Min(computedU.Length, u.Length);
            return Arrays.Equals(Arrays.CopyOf(computedU, comparisonLength), Arrays.CopyOf(u, comparisonLength));
        }

        /// <summary>
        /// Maps V to the revision assumed when R is absent. V of 1 or less gives 2, V2 gives 3, V4
        /// gives 4, and any other V, including 3 and 5, gives 6.
        /// </summary>
        private static int DefaultRevision(int version)
        {
            if (version <= 1)
            {
                return 2;
            }
            if (version == 2)
            {
                return 3;
            }
            if (version == 4)
            {
                return 4;
            }
            return 6;
        }

        public bool IsEmptyKey()
        {
            return key == null || key.Length == 0;
        }

        /// <summary>
        /// Looks up the named filter in the CF dictionary and maps its CFM entry. An absent or
        /// Identity name means no decryption. An unrecognised CFM, or a missing CF entry, falls
        /// back to RC4.
        /// </summary>
        private CryptFilterMethod CryptFilterMethodAt(COSDictionary encryptDict, string key)
        {
            string cfmName = encryptDict.GetNameAsString(key);
            if (cfmName == null || string.Equals(Pdfbox.Identity, cfmName))
            {
                return CryptFilterMethod.NONE;
            }
            COSDictionary filtersDict = encryptDict.GetDictionary(Pdfbox.CF);
            COSDictionary cfDict = filtersDict != null ? filtersDict.GetDictionary(cfmName) : null;
            string cfm = cfDict != null ? cfDict.GetNameAsString(Pdfbox.CFM) : null;
            if (string.Equals(Pdfbox.AESV2, cfm))
            {
                return CryptFilterMethod.AESV2;
            }
            if (string.Equals(Pdfbox.AESV3, cfm))
            {
                return CryptFilterMethod.AESV3;
            }
            if (string.Equals(Pdfbox.None, cfm))
            {
                return CryptFilterMethod.NONE;
            }
            return CryptFilterMethod.RC4;
        }

        private static sbyte[] StringBytes(COSDictionary encryptDict, string key)
        {
            COSBase value = encryptDict.GetDictionaryObject(COSName.GetPDFName(key));
            if (!(value is COSString))
            {
                return new sbyte[0];
            }
            return ((COSString) value).GetBytes();
        }

        private static sbyte[] PasswordBytes(string password)
        {
            return JString.GetBytes(password, StandardCharsets.UTF_8);
        }

        public bool IsEncryptMetadata()
        {
            return encryptMetadata;
        }

        public sbyte[] DecryptString(sbyte[] data, long objectNumber, int generation)
        {
            return Decrypt(data, objectNumber, generation, stringFilter);
        }

        public sbyte[] DecryptStream(sbyte[] data, long objectNumber, int generation)
        {
            return Decrypt(data, objectNumber, generation, streamFilter);
        }

        private sbyte[] Decrypt(sbyte[] data, long objectNumber, int generation, CryptFilterMethod cryptFilter)
        {
            // NONE filters and empty data return the input array itself, not a copy.
            if (cryptFilter == CryptFilterMethod.NONE || data.Length == 0)
            {
                return data;
            }
            try
            {
                if (cryptFilter == CryptFilterMethod.AESV3)
                {
                    // AESV3 uses the file key for every object, so the object number and
                    // generation play no part.
                    return AES.DecryptCbcWithLeadingIv(key, data);
                }
                else
                {
                    // AESV2 and RC4 decrypt with a key specific to this object, built by
                    // ObjectKey.
                    sbyte[] objectKey = ObjectKey(objectNumber, generation,
                        cryptFilter == CryptFilterMethod.AESV2);
                    if (cryptFilter == CryptFilterMethod.AESV2)
                    {
                        return AES.DecryptCbcWithLeadingIv(objectKey, data);
                    }
                    else
                    {
                        return RC4.Process(objectKey, data);
                    }
                }
            }
            catch (GeneralSecurityException e)
            {
                throw new COSSecurityException(
                    Pdfbox.Decryption_failed_for_object + objectNumber.ToString() + Pdfbox.RefSeparator
                    + generation.ToString() + Pdfbox.RefSuffix, e);
            }
        }

        /// <summary>
        /// Feeds the digest named by Pdfbox.MD5 with the file key, the low three bytes of the
        /// object number, the low two bytes of the generation, least significant byte first, and
        /// four fixed bytes for AES. Example: object 0x012345 with generation 0 adds 0x45 0x23 0x01
        /// and then 0x00 0x00.
        /// </summary>
        private sbyte[] ObjectKey(long objectNumber, int generation, bool isAes)
        {
            MessageDigest digest = MessageDigest.GetInstance(Pdfbox.MD5);
            digest.Update(key);
            digest.Update(new sbyte[]
            {
                (sbyte) objectNumber, (sbyte) (objectNumber >> 8), (sbyte) (objectNumber >> 16)
            });
            digest.Update(new sbyte[] {(sbyte) generation, (sbyte) (generation >> 8)});
            if (isAes)
            {
                digest.Update(new sbyte[] {0x73, 0x41, 0x6C, 0x54});
            }
            sbyte[] hash = digest.Digest();
            // The object key is five bytes longer than the file key, capped at 16: a 5-byte file
            // key gives 10 bytes, and a 16-byte file key gives 16.
            int objKeyLength = Math.Min(key.Length + 5, 16);
            return Arrays.CopyOf(hash, objKeyLength);
        }
    }
}

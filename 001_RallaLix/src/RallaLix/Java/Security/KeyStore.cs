using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using RallaLix.Java.Io;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Util;
using System.Formats.Asn1;
using CertificateNs = RallaLix.Java.Security.Cert.Certificate;
using ja;

namespace RallaLix.Java.Security;

/// <summary>
/// Shim for <c>java.security.KeyStore</c> supporting PKCS#12 keystores.
/// </summary>
public sealed class KeyStore
{
    /// <summary>
    /// Kept exactly as the caller passed it, so GetType_ returns the caller's letter casing.
    /// </summary>
    private readonly string _type;
    private X509Certificate2Collection _certs = new X509Certificate2Collection();
    // Maps certificate thumbprint → alias, populated by _loadAliases
    private Dictionary<string, string> _aliases = new Dictionary<string, string>();

    private KeyStore(string type) { _type = type; }

    /// <summary>Returns a KeyStore instance for the specified type.</summary>
    public static KeyStore GetInstance(string type)
    {
        // Only PKCS12 is accepted, in any letter case. Any other type throws before an instance
        // exists, so every KeyStore is PKCS#12.
        if (!type.Equals("PKCS12", StringComparison.OrdinalIgnoreCase) &&
            !type.Equals(@"pkcs12", StringComparison.Ordinal))
            throw new KeyStoreException(type + " keystore type not supported");
        return new KeyStore(type);
    }

    /// <summary>Returns a KeyStore instance for the specified type and provider.</summary>
    public static KeyStore GetInstance(string type, Provider provider)
        => GetInstance(type);

    /// <summary>Returns a KeyStore instance for the specified type and provider name.</summary>
    public static KeyStore GetInstance(string type, string provider)
        => GetInstance(type);

    /// <summary>Returns the type of this keystore (e.g. "PKCS12").</summary>
    public string GetType_() => _type;

    /// <summary>Loads the keystore from <paramref name="stream"/> using the given password.</summary>
    public void Load(InputStream? stream, char[]? password)
    {
        // The collection is replaced before the null check, so Load(null, ...) leaves the store
        // with no entries.
        _certs = new X509Certificate2Collection();
        if (stream == null) return;
        // The stream is buffered into memory because the bytes are read twice: once by Import and
        // once by the alias parser.
        MemoryStream ms = new MemoryStream();
        stream.AsStream().CopyTo(ms);
        try
        {
            // EphemeralKeySet keeps private keys in memory instead of persisting them. Exportable
            // lets the keys be exported again later. A null password is passed through as null.
            _certs.Import(ms.ToArray(), password == null ? null : new string(password),
                X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
        }
        catch (CryptographicException e)
        {
            // A wrong password or malformed data reaches callers as an IOException instead of a
            // CryptographicException.
            throw new System.IO.IOException(e.Message, e);
        }
        // Aliases are parsed only after Import succeeded.
        _aliases = _loadAliases(ms.ToArray(), password == null ? null : new string(password));
    }

    /// <summary>
    /// Parses the raw PKFX bytes using <see cref="Pkcs12Info"/> (documented public API) to read
    /// the alias (FriendlyName) and localKeyId attributes for each certificate bag.
    /// </summary>
    private static Dictionary<string, string> _loadAliases(byte[] data, string? password)
    {
        // Maps each certificate thumbprint to an alias. Any decrypt or ASN.1 failure is swallowed
        // and leaves this map empty, so lookups fall back to FriendlyName or the index.
        Dictionary<string, string> result = new Dictionary<string, string>();
        try
        {
            // With skipCopy, the array is referenced rather than copied. That is fine here because
            // the caller passes a fresh ToArray result.
            Pkcs12Info info = Pkcs12Info.Decode(data, out _, skipCopy: true);
            // (thumbprint, alias?, keyIdHex?) for each cert bag
            System.Collections.Generic.List<(string Thumbprint, string? Alias, string? KeyId)> certsWithMeta = new();
            // alias per keyId for key bags
            Dictionary<string, string> keyBagAliases = new();

            foreach (Pkcs12SafeContents safe in info.AuthenticatedSafe)
            {
                // Password-encrypted contents are decrypted in place. Contents under any other
                // non-plain mode are skipped, so their certificates get no alias from this map.
                if (safe.ConfidentialityMode == Pkcs12ConfidentialityMode.Password)
                    safe.Decrypt(password);
                else if (safe.ConfidentialityMode != Pkcs12ConfidentialityMode.None)
                    continue;

                foreach (Pkcs12SafeBag bag in safe.GetBags())
                {
                    // The friendly name is decoded as a BMPString. The local key id is stored as
                    // the hex of its octet string, so ids from key bags and cert bags compare as
                    // plain strings.
                    string? friendlyName = _readAttr(bag, Messages.aG(), r => r.ReadCharacterString(UniversalTagNumber.BMPString));
                    string? localKeyId   = _readAttr(bag, Messages.ag(), r => Convert.ToHexString(r.ReadOctetString()));

                    if (bag is Pkcs12CertBag certBag && certBag.IsX509Certificate)
                    {
                        // Keyed by thumbprint, the same key _alias looks up with c.Thumbprint.
                        certsWithMeta.Add((certBag.GetCertificate().Thumbprint, friendlyName, localKeyId));
                    }
                    else if (friendlyName != null && localKeyId != null)
                    {
                        // Other bags contribute only when both attributes are present. A later bag
                        // with the same id overwrites an earlier one.
                        keyBagAliases[localKeyId] = friendlyName;
                    }
                }
            }

            foreach (var (thumb, alias, keyId) in certsWithMeta)
            {
                // The certificate's own friendly name wins. Otherwise the alias of a non-cert bag
                // with the same local key id is used.
                string? finalAlias = alias ?? (keyId != null && keyBagAliases.TryGetValue(keyId, out string? ka) ? ka : null);
                // Certificates with no resolvable alias are left out of the map.
                if (finalAlias != null) result[thumb] = finalAlias;
            }
        }
        catch (Exception e) when (e is CryptographicException or AsnContentException) { }
        return result;
    }

    /// <summary>Reads a named PKCS#12 bag attribute using the provided value decoder.</summary>
    private static string? _readAttr(Pkcs12SafeBag bag, string oid, Func<AsnReader, string> decode)
    {
        System.Security.Cryptography.CryptographicAttributeObjectCollection attrs = bag.Attributes;
        foreach (System.Security.Cryptography.CryptographicAttributeObject attr in attrs)
        {
            // Only the first value of the first matching attribute is decoded.
            if (attr.Oid.Value == oid && attr.Values.Count > 0)
                return decode(new AsnReader(attr.Values[0].RawData, AsnEncodingRules.BER));
        }
        return null;
    }

    /// <summary>
    /// Alias order: the certificate's FriendlyName, then the parsed map, then the position as an
    /// invariant string ("0", "1", ...). A positional alias shifts if the collection order changes.
    /// </summary>
    private string _alias(X509Certificate2 c, int index)
    {
        if (string.IsNullOrEmpty(c.FriendlyName))
            return _aliases.TryGetValue(c.Thumbprint, out string? a) ? a : index.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return c.FriendlyName;
    }

    /// <summary>
    /// Linear scan. If two entries share an alias, the first one wins.
    /// </summary>
    private X509Certificate2? _findByAlias(string alias)
    {
        for (int i = 0; i < _certs.Count; i++)
            if (_alias(_certs[i], i) == alias) return _certs[i];
        return null;
    }

    /// <summary>Returns an enumeration of the alias names stored in this keystore.</summary>
    public Enumeration<string> Aliases()
        => Collections.Enumeration(new ArrayList<string>(Enumerable.Range(0, _certs.Count).Select(_alias)));

    /// <summary>Returns true if the keystore contains an entry for the given alias.</summary>
    public bool ContainsAlias(string alias) => _findByAlias(alias) != null;

    /// <summary>Returns the number of entries in this keystore.</summary>
    public int Size() => _certs.Count;

    /// <summary>Returns true if the entry with the given alias is a key entry (has private key).</summary>
    public bool IsKeyEntry(string alias)
        => _findByAlias(alias)?.HasPrivateKey ?? false;

    /// <summary>Returns true if the entry with the given alias is a certificate-only entry.</summary>
    public bool IsCertificateEntry(string alias)
        => _findByAlias(alias) is { } c && !c.HasPrivateKey;

    /// <summary>Returns the key associated with the given alias.</summary>
    public Key? GetKey(string alias, char[]? password)
    {
        var cert = _findByAlias(alias);
        if (cert == null || !cert.HasPrivateKey) return null;
        // Key families are tried in order RSA, ECDsa, DSA, and the first non-null key is used.
        System.Security.Cryptography.AsymmetricAlgorithm? privateKey = cert.GetRSAPrivateKey();
        privateKey ??= cert.GetECDsaPrivateKey();
        privateKey ??= cert.GetDSAPrivateKey();
        return new NetPrivateKey(privateKey!, cert);
    }

    /// <summary>Returns the certificate associated with the given alias.</summary>
    public CertificateNs? GetCertificate(string alias)
    {
        var cert = _findByAlias(alias);
        return cert != null ? new Cert.X509Certificate(cert) : null;
    }

    /// <summary>Returns the certificate chain for the given alias.</summary>
    public CertificateNs[]? GetCertificateChain(string alias)
    {
        var cert = GetCertificate(alias);
        // The chain holds only the entry's own certificate. Issuers are never added.
        return cert != null ? new[] { cert } : null;
    }

    /// <summary>
    /// This single-int overload lets Aliases pass _alias as a Select method group over indices
    /// 0..Count-1.
    /// </summary>
    private string _alias(int index) => _alias(_certs[index], index);
}

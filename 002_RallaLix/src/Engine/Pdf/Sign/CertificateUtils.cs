/*
 * Builds a SigningIdentity (private key plus certificate chain) from a PKCS#12 file or stream,
 * from a PKCS#11 token, or from a chain paired with a RemoteSigner that does the signing. The
 * PKCS#12 file overload opens a stream and hands it to the stream overload. The PKCS#11
 * config-file overloads create a provider through CreatePkcs11Provider and pass it to the provider
 * overload. Both keystore loaders pick the caller's alias or the first key entry, then reject a
 * missing key or an empty chain. Keystore exceptions are rethrown as PdfSigningException with the
 * cause kept.
 */
namespace RallaLix.Engine.Pdf.Sign;

using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Reflect;
using RallaLix.Java.Security;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Util;

/// <summary>
/// Loading certificates and private keys for digital signing.
/// <para>
/// Supports PKCS#12 (<c>.p12</c>/<c>.pfx</c>) and PKCS#11 (HSM / smart card) keystores.
/// </para>
/// </summary>
public sealed class CertificateUtils
{
    /// <summary>
    /// Private, so the class cannot be constructed from outside; every loader is static.
    /// </summary>
    private CertificateUtils()
    {
        // utility class
    }

    /// <summary>
    /// A loaded signing identity: a private key together with its certificate chain.
    /// </summary>
    public sealed class SigningIdentity
    {
        /// <summary>
        /// Null for identities built by ForRemoteKey, which pass null! here and sign through
        /// remoteSigner instead.
        /// </summary>
        internal readonly PrivateKey privateKey;
        internal readonly Certificate[] certificateChain;
        /// <summary>
        /// Set only by the PKCS#11 loader; null for PKCS#12 and remote identities.
        /// </summary>
        internal readonly Provider? provider;
        /// <summary>
        /// Non-null only for identities created through ForRemoteKey.
        /// </summary>
        internal readonly RemoteSigner? remoteSigner;

        public SigningIdentity(PrivateKey privateKey, Certificate[] certificateChain)
            : this(privateKey, certificateChain, null, null)
        {
        }

        public SigningIdentity(PrivateKey privateKey, Certificate[] certificateChain, Provider? provider)
            : this(privateKey, certificateChain, provider, null)
        {
        }

        public SigningIdentity(PrivateKey privateKey, Certificate[] certificateChain, Provider? provider, RemoteSigner? remoteSigner)
        {
            this.privateKey = privateKey;
            // Array.Clone is a shallow copy, so later changes to the caller's array do not reach
            // this field, but the Certificate objects are shared; a null chain is stored as null.
            this.certificateChain = certificateChain != null
                ? (Certificate[])certificateChain.Clone()
                : null!;
            this.provider = provider;
            this.remoteSigner = remoteSigner;
        }

        public PrivateKey GetPrivateKey()
        {
            return privateKey;
        }

        public Certificate[] GetCertificateChain()
        {
            // Hands out a fresh shallow copy on every call so callers cannot replace entries in
            // the stored chain.
            return certificateChain == null ? null! : (Certificate[])certificateChain.Clone();
        }

        /// <summary>The signing (end-entity) certificate.</summary>
        public X509Certificate GetSigningCertificate()
        {
            // Index 0 is treated as the end-entity certificate; this throws if the chain is empty
            // or its first entry is not an X509Certificate, which the loaders and ForRemoteKey
            // guard against by rejecting empty chains.
            return (X509Certificate)certificateChain[0];
        }

        public Provider? GetProvider()
        {
            return provider;
        }

        public RemoteSigner? GetRemoteSigner()
        {
            return remoteSigner;
        }
    }

    /// <summary>
    /// Loads a signing identity from a PKCS#12 (<c>.p12</c>/<c>.pfx</c>) keystore file.
    /// The first key-entry alias is used.
    /// </summary>
    public static SigningIdentity LoadFromPkcs12(File keystoreFile, char[] password)
    {
        // The stream overload already wraps its own I/O failures, so this catch sees errors from
        // opening or closing the file and adds the file to the message.
        try
        {
            using (InputStream fis = new FileInputStream(keystoreFile))
            {
                // A null alias makes the stream overload pick the first key entry.
                return LoadFromPkcs12(fis, password, null);
            }
        }
        catch (System.IO.IOException e)
        {
            throw new PdfSigningException("Failed to load PKCS#12 keystore: " + keystoreFile, e);
        }
    }

    /// <summary>
    /// Loads a signing identity from a PKCS#12 keystore stream, optionally selecting a key alias.
    /// </summary>
    public static SigningIdentity LoadFromPkcs12(InputStream keystoreStream, char[] password, string? alias)
    {
        try
        {
            KeyStore keyStore = KeyStore.GetInstance("PKCS12");
            // The same password unlocks the store here and recovers the key at GetKey below.
            keyStore.Load(keystoreStream, password);

            String selectedAlias = alias;
            if (selectedAlias == null)
            {
                selectedAlias = FindFirstKeyAlias(keyStore);
            }
            // Reached when no alias was given and FindFirstKeyAlias found no key entry.
            if (selectedAlias == null)
            {
                throw new PdfSigningException("PKCS#12 keystore contains no key entry");
            }

            PrivateKey privateKey = (PrivateKey)keyStore.GetKey(selectedAlias, password);
            if (privateKey == null)
            {
                throw new PdfSigningException(
                    "Alias " + selectedAlias + " has no private key"
                );
            }
            Certificate[] chain = keyStore.GetCertificateChain(selectedAlias);
            // A null or empty chain is rejected so GetSigningCertificate can always read index 0
            // of a loaded identity.
            if (chain == null || chain.Length == 0)
            {
                throw new PdfSigningException(
                    "Alias " + selectedAlias + " has no certificate chain in the PKCS#12 keystore"
                );
            }
            return new SigningIdentity(privateKey, chain);
        }
        catch (KeyStoreException e)
        {
            // All five catch blocks share one message and differ only in the wrapped cause.
            throw new PdfSigningException("Failed to load PKCS#12 keystore", e);
        }
        catch (NoSuchAlgorithmException e)
        {
            throw new PdfSigningException("Failed to load PKCS#12 keystore", e);
        }
        catch (CertificateException e)
        {
            throw new PdfSigningException("Failed to load PKCS#12 keystore", e);
        }
        catch (UnrecoverableKeyException e)
        {
            throw new PdfSigningException("Failed to load PKCS#12 keystore", e);
        }
        catch (System.IO.IOException e)
        {
            throw new PdfSigningException("Failed to load PKCS#12 keystore", e);
        }
    }

    /// <summary>
    /// Walks every alias and keeps only key entries, skipping certificate-only entries; for aliases
    /// [ca, signer] where ca holds just a certificate, the result is signer. Order follows the
    /// keystore's enumeration, and null means no key entry exists.
    /// </summary>
    private static String? FindFirstKeyAlias(KeyStore keyStore)
    {
        Enumeration<string> aliases = keyStore.Aliases();
        List<string> keyAliases = new ArrayList<string>();
        while (aliases.HasMoreElements())
        {
            String a = aliases.NextElement();
            if (keyStore.IsKeyEntry(a))
            {
                keyAliases.Add(a);
            }
        }
        return keyAliases.IsEmpty() ? null : keyAliases.Get(0);
    }

    /// <summary>
    /// Loads a signing identity from a PKCS#11 (HSM / smart card) configuration file,
    /// using the platform default {@code sun.security.pkcs11.SunPKCS11} provider.
    /// </summary>
    public static SigningIdentity LoadFromPkcs11(File pkcs11ConfigFile, char[] pin)
    {
        return LoadFromPkcs11(pkcs11ConfigFile, pin, null);
    }

    /// <summary>
    /// Loads a signing identity from a PKCS#11 configuration file, optionally selecting a key alias.
    /// </summary>
    public static SigningIdentity LoadFromPkcs11(File pkcs11ConfigFile, char[] pin, string? alias)
    {
        Provider provider = CreatePkcs11Provider(pkcs11ConfigFile.GetAbsolutePath());
        return LoadFromPkcs11(provider, pin, alias);
    }

    /// <summary>
    /// Loads a signing identity using a caller-supplied (already configured) PKCS#11 {@code Provider}.
    /// </summary>
    public static SigningIdentity LoadFromPkcs11(Provider pkcs11Provider, char[] pin, string? alias)
    {
        try
        {
            // Registers the provider process-wide only when no provider of that name is installed;
            // the keystore below uses the passed instance either way.
            if (Security.GetProvider(pkcs11Provider.GetName()) == null)
            {
                Security.AddProvider(pkcs11Provider);
            }

            KeyStore keyStore = KeyStore.GetInstance("PKCS11", pkcs11Provider);
            // A PKCS#11 keystore has no file to read, so the stream is null and the PIN logs in to
            // the token.
            keyStore.Load(null, pin);

            String selectedAlias = alias != null ? alias : FindFirstKeyAlias(keyStore);
            if (selectedAlias == null)
            {
                throw new PdfSigningException("PKCS#11 keystore contains no key entry");
            }
            // The PIN doubles as the key password.
            PrivateKey privateKey = (PrivateKey)keyStore.GetKey(selectedAlias, pin);
            if (privateKey == null)
            {
                throw new PdfSigningException(
                    "Alias " + selectedAlias + " has no private key"
                );
            }
            Certificate[] chain = keyStore.GetCertificateChain(selectedAlias);
            if (chain == null || chain.Length == 0)
            {
                throw new PdfSigningException(
                    "Alias " + selectedAlias + " has no certificate chain in the PKCS#11 keystore"
                );
            }
            // The provider is kept so the token-bound key can be used through the same provider
            // when signing.
            return new SigningIdentity(privateKey, chain, pkcs11Provider);
        }
        catch (KeyStoreException e)
        {
            throw new PdfSigningException("Failed to load PKCS#11 keystore", e);
        }
        catch (NoSuchAlgorithmException e)
        {
            throw new PdfSigningException("Failed to load PKCS#11 keystore", e);
        }
        catch (CertificateException e)
        {
            throw new PdfSigningException("Failed to load PKCS#11 keystore", e);
        }
        catch (UnrecoverableKeyException e)
        {
            throw new PdfSigningException("Failed to load PKCS#11 keystore", e);
        }
        catch (System.IO.IOException e)
        {
            throw new PdfSigningException("Failed to load PKCS#11 keystore", e);
        }
    }

    /// <summary>
    /// Tries the installed SunPKCS11 provider's configure method first and falls back to
    /// constructing the SunPKCS11 class by reflection when that provider is not installed or the
    /// method is missing.
    /// </summary>
    private static Provider CreatePkcs11Provider(String configFileName)
    {
        // JDK 9+: SunPKCS11 is CONFIGURABLE — obtain via Provider.configure(String).
        try
        {
            Provider? sunPkcs11 = Security.GetProvider("SunPKCS11");
            if (sunPkcs11 != null)
            {
                Method configure = JClass.GetMethod(typeof(Provider), "configure", typeof(String))!;
                // The configured provider returned by configure is used, not the installed
                // sunPkcs11 instance.
                return (Provider)configure.Invoke(sunPkcs11, configFileName)!;
            }
        }
        catch (NoSuchMethodException)
        {
            // fall through to constructor-based creation
        }
        catch (InvocationTargetException e)
        {
            // Unwraps the reflection wrapper so the reported cause is the failure inside
            // configure, falling back to the wrapper when it has no cause.
            Exception cause = JThrowable.GetCause(e) != null ? JThrowable.GetCause(e)! : e;
            throw new PdfSigningException("Failed to configure PKCS#11 provider with: " + configFileName, cause);
        }
        catch (IllegalAccessException e)
        {
            throw new PdfSigningException("Failed to configure PKCS#11 provider with: " + configFileName, e);
        }

        try
        {
            // Reached when SunPKCS11 is not installed or configure does not exist.
            return (Provider)JClass.GetConstructor(JClass.ForName("sun.security.pkcs11.SunPKCS11"), typeof(String))!
                .NewInstance(configFileName);
        }
        catch (ReflectiveOperationException e)
        {
            throw new PdfSigningException("Failed to create SunPKCS11 provider", e);
        }
    }

    /// <summary>
    /// Creates a certificate-only signing identity for external/remote signing. The actual
    /// signature primitive is delegated to a <see cref="RemoteSigner"/>.
    /// </summary>
    public static SigningIdentity ForRemoteKey(Certificate[] certificateChain, RemoteSigner remoteSigner)
    {
        // A remote identity has no local key, so the chain is its only source for the signing
        // certificate and must not be empty.
        if (certificateChain == null || certificateChain.Length == 0)
        {
            throw new PdfSigningException("A non-empty certificateChain is required");
        }
        if (remoteSigner == null)
        {
            throw new PdfSigningException("A non-null remoteSigner is required");
        }
        // The private key is left null; signing for this identity depends on remoteSigner.
        return new SigningIdentity(null!, certificateChain, null, remoteSigner);
    }
}

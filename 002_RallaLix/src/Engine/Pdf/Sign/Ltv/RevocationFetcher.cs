/*
 * Gathers revocation data for a certificate chain ordered subject first, using the next element as
 * each certificate's issuer. OCSP requests are POSTed to the first URI-form OCSP access location
 * in the certificate's Authority Information Access extension. CRLs are downloaded from the first
 * HTTP or HTTPS distribution point. Both kinds of request use the timeouts from LtvOptions. Errors
 * from the HTTP exchange and from response parsing are caught and recorded as warning texts in the
 * Result, next to the raw DER blobs that were obtained.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509.Extension;
using RallaLix.Java.Net;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Pdf.Sign.Ltv
{
    /// <summary>
    /// Collects OCSP responses and CRLs for a certificate chain by fetching them
    /// over HTTP.
    /// </summary>
    public sealed class RevocationFetcher
    {
        private RevocationFetcher()
        {
        }

        /// <summary>
        /// Holds what Fetch collected. Callers get read-only views of the OCSP and CRL blobs, while
        /// the warnings list is returned as is. IsEmpty ignores warnings, so a run in which every
        /// fetch failed counts as empty yet carries warnings.
        /// </summary>
        public sealed class Result
        {
            internal readonly List<sbyte[]> ocspResponses;
            internal readonly List<sbyte[]> crls;
            internal readonly List<string> warnings;

            public Result()
            {
                ocspResponses = new ArrayList<sbyte[]>();
                crls = new ArrayList<sbyte[]>();
                warnings = new ArrayList<string>();
            }

            public List<sbyte[]> GetOcspResponses() =>
                Collections.UnmodifiableList(ocspResponses);

            public List<sbyte[]> GetCrls() => Collections.UnmodifiableList(crls);

            public List<string> GetWarnings() => warnings;

            public bool IsEmpty() => ocspResponses.IsEmpty() && crls.IsEmpty();
        }

        /// <summary>
        /// Example: chain [leaf, intermediate, root] with a self-signed root and root inclusion off
        /// checks the leaf against the intermediate and the intermediate against the root, and
        /// skips the root. For [leaf, intermediate] with a non-self-signed intermediate, the
        /// intermediate gets a warning instead of OCSP, but a CRL may still be fetched.
        /// </summary>
        public static Result Fetch(Certificate[] chain, LtvOptions? options)
        {
            Result result = new Result();
            LtvOptions effective = options ?? new LtvOptions();
            for (int i = 0; i < chain.Length; i++)
            {
                // Every element must be an X509Certificate, or this cast throws.
                X509Certificate cert = (X509Certificate) chain[i];
                if (i == chain.Length - 1 && !effective.IsIncludeRootCertificate()
                        && IsSelfSigned(cert))
                {
                    continue;
                }
                // The index clamps at the end: for length 3, i=0 uses 1, i=1 uses 2 and i=2 uses
                // 2, so the last certificate is its own issuer.
                X509Certificate issuer = (X509Certificate) chain[System.Math.Min(i + 1, chain.Length - 1)];
                bool ocspObtained = false;
                // A last certificate that is not self-signed has no issuer in the chain, so OCSP
                // is not attempted for it. A self-signed last certificate, kept when root
                // inclusion is on, is queried with itself as issuer.
                if (effective.IsFetchOcsp() && i == chain.Length - 1 && !IsSelfSigned(cert))
                {
                    result.warnings.Add("No issuer certificate available for OCSP for " + cert.GetSubjectDN());
                }
                else if (effective.IsFetchOcsp())
                {
                    ocspObtained = FetchOcsp(cert, issuer, effective, result);
                }
                if (effective.IsFetchCrl())
                {
                    // In fallback mode a CRL is fetched only when no OCSP response was stored,
                    // which includes OCSP being disabled, skipped or failed.
                    if (!effective.IsCrlOnlyAsFallback() || !ocspObtained)
                    {
                        FetchCrl(cert, effective, result);
                    }
                }
            }
            return result;
        }

        private static bool FetchOcsp(X509Certificate cert, X509Certificate issuer,
            LtvOptions options, Result result)
        {
            string? url = GetOcspUrl(cert);
            if (url == null)
            {
                result.warnings.Add("No OCSP URL available for " + cert.GetSubjectDN());
                return false;
            }
            try
            {
                // The request identifies the certificate by SHA-1 hashes of the issuer's name and
                // public key together with the subject's serial number; a single request is sent
                // per certificate.
                CertificateID certId = new CertificateID(CertificateID.HashSha1,
                    ToBcCert(issuer), ToBcCert(cert).SerialNumber);
                OcspReqGenerator generator = new OcspReqGenerator();
                generator.AddRequest(certId);
                OcspReq ocspReq = generator.Generate();

                sbyte[] responseBytes = PostHttp(url, (sbyte[])(object)ocspReq.GetEncoded(), options);
                OcspResp ocspResponse = new OcspResp((byte[])(object)responseBytes);
                // Only the outer response status is checked. A successful response can still
                // report the certificate as revoked or unknown, and it is stored either way.
                if (ocspResponse.Status != OcspRespStatus.Successful)
                {
                    result.warnings.Add("OCSP responder " + url + " for " +
                        cert.GetSubjectDN() + " returned status " + ocspResponse.Status);
                    return false;
                }
                result.ocspResponses.Add((sbyte[])(object)ocspResponse.GetEncoded());
                return true;
            }
            catch (Exception e)
            {
                result.warnings.Add("Failed to fetch OCSP from " + url + " for " +
                    cert.GetSubjectDN() + ": " + e);
                return false;
            }
        }

        /// <summary>
        /// The using block closes the request body before GetResponseCode reads the reply. Any code
        /// other than 200 throws, and Disconnect runs whether or not the exchange succeeded.
        /// </summary>
        private static sbyte[] PostHttp(string url, sbyte[] requestDer, LtvOptions options)
        {
            HttpURLConnection connection = (HttpURLConnection) new URL(url).OpenConnection();
            try
            {
                connection.SetRequestMethod("POST");
                connection.SetDoOutput(true);
                connection.SetConnectTimeout(options.GetConnectTimeoutMillis());
                connection.SetReadTimeout(options.GetReadTimeoutMillis());
                connection.SetRequestProperty("Content-Type", "application/ocsp-request");
                connection.SetRequestProperty("Accept", "application/ocsp-response");
                using (OutputStream outputStream = connection.GetOutputStream())
                {
                    outputStream.Write(requestDer);
                }

                int responseCode = connection.GetResponseCode();
                if (responseCode != 200)
                {
                    throw new System.IO.IOException("HTTP response code " + responseCode +
                        " from OCSP responder");
                }
                return ReadAllBytes(connection.GetInputStream());
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Stores the downloaded bytes unchanged without parsing them as a CRL, and returns true
        /// once they are stored.
        /// </summary>
        private static bool FetchCrl(X509Certificate cert, LtvOptions options, Result result)
        {
            string? url = GetCrlUrl(cert);
            if (url == null)
            {
                result.warnings.Add("No CRL URL available for " + cert.GetSubjectDN());
                return false;
            }
            try
            {
                result.crls.Add(DownloadHttp(url, options));
                return true;
            }
            catch (Exception e)
            {
                result.warnings.Add("Failed to fetch CRL from " + url + " for " +
                    cert.GetSubjectDN() + ": " + e);
                return false;
            }
        }

        /// <summary>
        /// A plain GET with the same timeouts as OCSP; a code other than 200 throws an IOException,
        /// which FetchCrl records as a warning.
        /// </summary>
        private static sbyte[] DownloadHttp(string url, LtvOptions options)
        {
            HttpURLConnection connection = (HttpURLConnection) new URL(url).OpenConnection();
            try
            {
                connection.SetRequestMethod("GET");
                connection.SetConnectTimeout(options.GetConnectTimeoutMillis());
                connection.SetReadTimeout(options.GetReadTimeoutMillis());
                int responseCode = connection.GetResponseCode();
                if (responseCode != 200)
                {
                    throw new System.IO.IOException("HTTP response code " + responseCode +
                        " while fetching CRL");
                }
                return ReadAllBytes(connection.GetInputStream());
            }
            finally
            {
                connection.Disconnect();
            }
        }

        // -- certificate-specific AIA / CRL distribution point parsing ------------------------

        private static string? GetOcspUrl(X509Certificate cert)
        {
            try
            {
                // Returns the first OCSP access location that is a URI. A missing extension, no
                // OCSP entry, or only non-URI locations give null. The scheme is not checked here,
                // unlike in the CRL lookup.
                Asn1Object? extValue = ReadExtensionValue(cert, X509Extensions.AuthorityInfoAccess);
                if (extValue == null)
                {
                    return null;
                }
                AuthorityInformationAccess aia = AuthorityInformationAccess.GetInstance(extValue);
                foreach (AccessDescription ad in aia.GetAccessDescriptions())
                {
                    if (ad.AccessMethod.Equals(AccessDescription.IdADOcsp))
                    {
                        string? uri = GeneralNameToUri(ad.AccessLocation);
                        if (uri != null)
                        {
                            return uri;
                        }
                    }
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ArgumentException ||
                e is System.InvalidCastException)
            {
                // ignore malformed extension
            }
            // Reached when nothing matched or when a malformed extension raised one of the caught
            // exception types.
            return null;
        }

        private static string? GetCrlUrl(X509Certificate cert)
        {
            try
            {
                Asn1Object? extValue = ReadExtensionValue(cert, X509Extensions.CrlDistributionPoints);
                if (extValue == null)
                {
                    return null;
                }
                CrlDistPoint distPoint = CrlDistPoint.GetInstance(extValue);
                foreach (DistributionPoint dp in distPoint.GetDistributionPoints())
                {
                    DistributionPointName? dpName = dp.DistributionPointName;
                    if (dpName != null && dpName.Type == DistributionPointName.FullName)
                    {
                        GeneralNames? names = GeneralNames.GetInstance(dpName.Name);
                        foreach (GeneralName name in names.GetNames())
                        {
                            string? uri = GeneralNameToUri(name);
                            if (uri != null && (uri.StartsWith("http://") || uri.StartsWith("https://")))
                            {
                                return uri;
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ArgumentException ||
                e is System.InvalidCastException)
            {
                // ignore malformed extension
            }
            return null;
        }

        private static string? GeneralNameToUri(GeneralName generalName)
        {
            // Only names tagged as URI are returned; other forms, such as directory names, give
            // null.
            if (generalName.TagNo != GeneralName.UniformResourceIdentifier)
            {
                return null;
            }
            return generalName.Name.ToString();
        }

        private static Asn1Object? ReadExtensionValue(X509Certificate cert,
            DerObjectIdentifier oid)
        {
            // GetExtensionValue returns the OCTET STRING that wraps the extension;
            // FromExtensionValue unwraps it and parses the DER inside. An absent extension gives
            // null.
            Asn1OctetString? extensionBytes = ToBcCert(cert).GetExtensionValue(oid);
            if (extensionBytes != null)
            {
                return X509ExtensionUtilities.FromExtensionValue(extensionBytes);
            }
            return null;
        }

        private static global::Org.BouncyCastle.X509.X509Certificate ToBcCert(X509Certificate cert)
        {
            // Converts by parsing the encoded form again, so every call decodes the certificate
            // anew; FetchOcsp, ReadExtensionValue and IsSelfSigned each do this.
            return new global::Org.BouncyCastle.X509.X509Certificate((byte[])(object)cert.GetEncoded());
        }

        private static bool IsSelfSigned(X509Certificate cert)
        {
            // True when the signature verifies under the certificate's own key. If verification
            // throws for any reason, subject and issuer names are compared instead, so a
            // certificate whose subject equals its issuer counts as self-signed even when its
            // signature does not verify with its own key.
            global::Org.BouncyCastle.X509.X509Certificate bc = ToBcCert(cert);
            try
            {
                bc.Verify(bc.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return bc.SubjectDN.Equivalent(bc.IssuerDN);
            }
        }

        private static sbyte[] ReadAllBytes(InputStream input)
        {
            // Copies in 8192-byte chunks until Read returns -1; the input stream is not closed
            // here.
            ByteArrayOutputStream buffer = new ByteArrayOutputStream();
            sbyte[] chunk = new sbyte[8192];
            int read;
            while ((read = input.Read(chunk)) != -1)
            {
                buffer.Write(chunk, 0, read);
            }
            return buffer.ToByteArray();
        }
    }
}

/*
 * Obtains an RFC 3161 timestamp token for a signature value over HTTP. The bytes are hashed, and a
 * request carrying a random 64-bit nonce and the certificate-request flag is encoded and posted to
 * the TSA URL, with Basic authentication when a username is given. The reply is read in full,
 * checked against the request and against an accepted status, and its token is returned for
 * CmsSigner to embed. Digest, IO and TSP errors are wrapped in PdfSigningException with the URL in
 * the message.
 */
using System;
using System.Text;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Security;
using RallaLix.Java.Util;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using BzzzzzE = baa.bgq;

namespace RallaLix.Engine.Pdf.Sign
{
    /// <summary>
    /// Requests a timestamp token (RFC 3161) from a TSA server.
    /// </summary>
    public sealed class TimestampUtils
    {
        /// <summary>
        /// Static-only helper; the private constructor prevents instances.
        /// </summary>
        private TimestampUtils() { }

        /// <summary>
        /// Send a timestamp request to the TSA and return the token.
        /// </summary>
        public static TimeStampToken RequestTimestamp(string tsaUrl, string username, string password,
            sbyte[] signatureBytes)
        {
            try
            {
                // Hash the signature and create TSP request
                var md = MessageDigest.GetInstance(BzzzzzE.rs());
                // Only this digest is sent to the TSA; the identifier passed to Generate labels
                // which hash it is, so it has to name the same algorithm as this digest instance.
                var hash = md.Digest(signatureBytes);
                var tsqGenerator = new TimeStampRequestGenerator();
                // Asks the TSA to include its certificate in the token.
                tsqGenerator.SetCertReq(true);
                // A fresh random nonce per request; Validate below checks that the response
                // carries the same one.
                var nonce = new BigInteger(64, new global::Org.BouncyCastle.Security.SecureRandom());
                var tsqReq = tsqGenerator.Generate(BzzzzzE.rT(), (byte[])(Array)hash, nonce);
                var requestBytes = (sbyte[])(Array)tsqReq.GetEncoded();

                var url = new URL(tsaUrl);
                var urlConnection = (HttpURLConnection)url.OpenConnection();
                urlConnection.SetDoOutput(true);
                urlConnection.SetRequestMethod(BzzzzzE.rt());
                urlConnection.SetRequestProperty(BzzzzzE.rU(), BzzzzzE.ru());
                // Connecting and reading each wait at most 15000 ms.
                urlConnection.SetConnectTimeout(15000);
                urlConnection.SetReadTimeout(15000);

                // Basic auth
                if (username != null && !JString.IsEmpty(username))
                {
                    var auth = username + BzzzzzE.dA() + password;
                    var encodedAuth = RallaLix.Engine.Util.Base64.EncodeBytes(
                        JString.GetBytes(auth, BzzzzzE.ax()));
                    urlConnection.SetRequestProperty(BzzzzzE.rV(), BzzzzzE.rv() + encodedAuth);
                }

                // The using block closes the output stream once the request is written, before the
                // response code is read.
                using (var output = urlConnection.GetOutputStream())
                    output.Write(requestBytes);

                // Any HTTP status other than 200 stops here, with the code and URL in the message.
                if (urlConnection.GetResponseCode() != 200)
                    throw new PdfSigningException(BzzzzzE.rW() + urlConnection.GetResponseCode() +
                                                  BzzzzzE.rw() + tsaUrl);

                var response = new TimeStampResponse((byte[])(Array)ReadAll(urlConnection.GetInputStream()));
                // Validate throws a TspException when the response does not match the request,
                // such as a differing nonce or imprint; it is wrapped below.
                response.Validate(tsqReq);

                // PKIStatus 0 is granted; every value other than 0 and 1 is rejected with the
                // TSA's status text.
                if (response.Status != 0 && response.Status != 1)
                    throw new PdfSigningException(BzzzzzE.rX() + response.GetStatusString());

                // Status 'grantedWithMods' (1) is accepted as well.
                var token = response.TimeStampToken;
                // An accepted status without a token is still treated as an error.
                if (token == null)
                    throw new PdfSigningException(BzzzzzE.rx());

                return token;
            }
            catch (PdfSigningException) { throw; }
            catch (NoSuchAlgorithmException ex)
            {
                // NoSuchAlgorithmException, IOException and TspException all get the same message
                // prefix plus the URL and keep the cause as inner exception; a PdfSigningException
                // raised above passes through unchanged.
                throw new PdfSigningException(BzzzzzE.rY() + tsaUrl, ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new PdfSigningException(BzzzzzE.rY() + tsaUrl, ex);
            }
            catch (TspException ex)
            {
                throw new PdfSigningException(BzzzzzE.rY() + tsaUrl, ex);
            }
        }

        /// <summary>
        /// Reads until Read returns -1, appending each chunk of up to 8192 bytes, so the whole
        /// response body is held in memory.
        /// </summary>
        private static sbyte[] ReadAll(InputStream inputStream)
        {
            var output = new ByteArrayOutputStream();
            var buffer = new sbyte[8192];
            int bytesRead;
            while ((bytesRead = inputStream.Read(buffer)) != -1)
                output.Write(buffer, 0, bytesRead);
            return output.ToByteArray();
        }
    }
}

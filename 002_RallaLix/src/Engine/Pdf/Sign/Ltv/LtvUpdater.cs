/*
 * Adds long-term validation data to a signed PDF. It parses the file, looks up or creates the
 * catalog's DSS dictionary, and adds OCSP responses, CRLs and chain certificates as stream
 * objects. It also records a VRI entry keyed by a hash of the CMS signature. An
 * IncrementalUpdateWriter collects the new and changed objects: streams are written as they are
 * created, then the DSS, then the catalog when its DSS entry changed, and Finish returns the
 * result. Blobs are matched by SHA-1 against streams already in the DSS, so identical data is
 * reused instead of being stored again.
 */
using System;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Parser;
using RallaLix.Engine.Pdf.Cos.Writer;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Security;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Sign.Ltv
{
    /// <summary>
    /// Applies PAdES B-LT data to an already signed PDF by writing an incremental update with
    /// document-level /DSS plus signature-specific /VRI entries.
    /// </summary>
    public sealed class LtvUpdater
    {
        private LtvUpdater()
        {
        }

        /// <summary>
        /// Fetches and embeds in one call. A null options is replaced by default LtvOptions inside
        /// Fetch. HTTP failures only become warnings in the fetch result, and this method does not
        /// return them, so the PDF is updated with whatever was collected, possibly only the chain
        /// certificates.
        /// </summary>
        public static sbyte[] AddLtv(sbyte[] signedPdf, sbyte[] cmsSignature,
            Certificate[] certificateChain, LtvOptions? options)
        {
            var revocation = RevocationFetcher.Fetch(certificateChain, options);
            return EmbedValidationInformation(signedPdf, cmsSignature, certificateChain,
                revocation);
        }

        /// <summary>
        /// Appends LTV validation data to an already signed PDF as an incremental update.
        /// </summary>
        public static sbyte[] EmbedValidationInformation(sbyte[] signedPdf,
            sbyte[] cmsSignature, Certificate[] certificateChain,
            RevocationFetcher.Result revocationData)
        {
            // Wraps the parse, I/O and digest exception types in PdfSigningException, each with
            // its own message, so callers see one exception type for these cases.
            try
            {
                return AddLtvToSignedPdf(signedPdf, cmsSignature, certificateChain, revocationData);
            }
            catch (COSException e)
            {
                throw new PdfSigningException("Failed to parse signed PDF", e);
            }
            catch (System.IO.IOException e)
            {
                throw new PdfSigningException("Failed to rewrite PDF for LTV", e);
            }
            catch (GeneralSecurityException e)
            {
                throw new PdfSigningException("Failed to compute PDF revision digest", e);
            }
        }

        private static sbyte[] AddLtvToSignedPdf(sbyte[] originalPdf,
            sbyte[] cmsSignature, Certificate[] certificateChain,
            RevocationFetcher.Result revocationData)
        {
            COSDocument document;
            try
            {
                document = COSParser.Load(originalPdf);
            }
            catch (COSParseException e)
            {
                // A parse error leaves this method as a COSWriteException, the same type as the
                // missing-catalog case below.
                throw new COSWriteException("Failed to parse signed PDF", e);
            }

            COSDictionary? catalog = document.GetCatalog();
            // The catalog needs its own object key, because an incremental update replaces objects
            // by number; a catalog without a key could not be rewritten to point at the DSS.
            if (catalog == null || catalog.GetKey() == null)
            {
                throw new COSWriteException("Uploaded signed PDF has no PDF catalog object");
            }

            IncrementalUpdateWriter writer = new IncrementalUpdateWriter(originalPdf, document);
            // Set when the DSS entry of the catalog is changed below, either because a DSS was
            // created or because an existing DSS without a key was given one; only then is the
            // catalog written again at the end.
            bool catalogExistsInUploadedFile = false;

            COSDictionary? dssDictionary = catalog.GetDictionary("DSS");
            if (dssDictionary == null)
            {
                dssDictionary = new COSDictionary();
                writer.AssignNewKey(dssDictionary);
                catalog.SetItem("DSS", dssDictionary);
                catalogExistsInUploadedFile = true;
            }
            else if (dssDictionary.GetKey() == null)
            {
                // An existing DSS stored inside the catalog has no key, so it gets one and is set
                // on the catalog again, letting it be written as its own object.
                writer.AssignNewKey(dssDictionary);
                catalog.SetItem("DSS", dssDictionary);
                catalogExistsInUploadedFile = true;
            }

            // Maps the lowercase SHA-1 hex of each stream's raw bytes to that stream and is shared
            // by all three arrays, so a blob already stored anywhere in the DSS is reused rather
            // than written twice. If two existing streams share a hash, the later one wins.
            Map<string, COSStream> indirectStreams = new LinkedHashMap<string, COSStream>();

            // Entries are resolved first, so references in the existing arrays also count as
            // streams; entries that are not streams are ignored.
            foreach (COSBase value in GetExistingArrayContents(dssDictionary))
            {
                if (value is COSStream stream)
                {
                    indirectStreams.Put(Sha1Hex(stream.GetRawData()), stream);
                }
            }

            // Each returned set holds the streams, new or reused, for this call's values only, and
            // these sets feed the VRI entry below rather than the full array contents.
            Set<COSBase> ocspResponses = AppendDiffArray(writer, dssDictionary, "OCSPs",
                revocationData.GetOcspResponses(), indirectStreams);
            Set<COSBase> crls = AppendDiffArray(writer, dssDictionary, "CRLs",
                revocationData.GetCrls(), indirectStreams);

            // Every chain certificate is stored, including a root that RevocationFetcher skipped
            // for revocation checks.
            List<sbyte[]> encodedChain = new ArrayList<sbyte[]>();
            foreach (Certificate cert in certificateChain)
            {
                encodedChain.Add(cert.GetEncoded());
            }
            Set<COSBase> certs = AppendDiffArray(writer, dssDictionary, "Certs", encodedChain,
                indirectStreams);

            // A VRI created here gets no object key of its own and only lives as an item of the
            // DSS.
            COSDictionary? vriDictionary = dssDictionary.GetDictionary("VRI");
            if (vriDictionary == null)
            {
                vriDictionary = new COSDictionary();
                dssDictionary.SetItem("VRI", vriDictionary);
            }

            // Only non-empty lists are set, so when nothing at all was collected the VRI holds
            // just TU.
            COSDictionary certVri = new COSDictionary();
            if (!ocspResponses.IsEmpty())
            {
                certVri.SetItem("OCSP", AsArray(ocspResponses));
            }
            if (!crls.IsEmpty())
            {
                certVri.SetItem("CRL", AsArray(crls));
            }
            if (!certs.IsEmpty())
            {
                certVri.SetItem("Cert", AsArray(certs));
            }
            certVri.SetString("TU", FormatPdfDate(Calendar.GetInstance()));

            // VRI names are the uppercase SHA-1 hex of the CMS signature bytes, 40 characters;
            // running again for the same signature sets the same name.
            vriDictionary.SetItem(Sha1HexUpper(cmsSignature), certVri);

            // The DSS is written after all its streams and its VRI are in place, and the catalog
            // follows only when its DSS entry changed.
            writer.WriteObject(dssDictionary);
            if (catalogExistsInUploadedFile)
            {
                writer.WriteObject(catalog);
            }

            return writer.Finish();
        }

        /// <summary>
        /// Flattens the OCSPs, CRLs and Certs arrays into one list of resolved entries; missing
        /// arrays are skipped, so a new DSS yields an empty list.
        /// </summary>
        private static List<COSBase> GetExistingArrayContents(COSDictionary dssDictionary)
        {
            List<COSBase> resolved = new ArrayList<COSBase>();
            foreach (string key in new string[] { "OCSPs", "CRLs", "Certs" })
            {
                COSArray? array = dssDictionary.GetArray(key);
                if (array != null)
                {
                    foreach (COSBase entry in array)
                    {
                        resolved.Add(entry.Resolve());
                    }
                }
            }
            return resolved;
        }

        /// <summary>
        /// Adds each blob not yet known by its SHA-1 as a new stream in the named array, and
        /// returns the streams for all given blobs in input order. Example: values [A, B] where A
        /// is already stored: A's stream is reused and not appended again, even if it sits in a
        /// different array; B becomes a new stream appended here; the result is {A-stream,
        /// B-stream}. Empty input returns an empty set without creating the array.
        /// </summary>
        private static Set<COSBase> AppendDiffArray(IncrementalUpdateWriter writer,
            COSDictionary dssDictionary, string key, List<sbyte[]> values,
            Map<string, COSStream> indirectStreams)
        {
            Set<COSBase> resolved = new LinkedHashSet<COSBase>();
            if (values.IsEmpty())
            {
                return resolved;
            }

            COSArray? array = dssDictionary.GetArray(key);
            if (array == null)
            {
                array = new COSArray();
                dssDictionary.SetItem(key, array);
            }

            foreach (sbyte[] value in values)
            {
                string hash = Sha1Hex(value);
                COSStream? stream = indirectStreams.Get(hash);
                if (stream == null)
                {
                    stream = new COSStream();
                    // The key is assigned before the stream is written and added, so the array can
                    // refer to it as an indirect object; the map update makes a repeated blob
                    // later in the same input reuse this stream.
                    writer.AssignNewKey(stream);
                    stream.SetRawData(value);
                    writer.WriteObject(stream);
                    array.Add(stream);
                    indirectStreams.Put(hash, stream);
                }
                resolved.Add(stream);
            }

            return resolved;
        }

        private static COSArray AsArray(Set<COSBase> entries)
        {
            COSArray array = new COSArray();
            foreach (COSBase entry in entries)
            {
                array.Add(entry);
            }
            return array;
        }

        /// <summary>
        /// Lowercase 40-character SHA-1 hex, used both as the deduplication key and, uppercased, as
        /// the VRI name.
        /// </summary>
        private static string Sha1Hex(sbyte[] data)
        {
            MessageDigest digest = MessageDigest.GetInstance("SHA-1");
            return ToHex(digest.Digest(data));
        }

        private static string Sha1HexUpper(sbyte[] data)
        {
            string hex = Sha1Hex(data);
            return JString.ToUpperCase(hex, Locale.ROOT);
        }

        private static string ToHex(sbyte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (sbyte b in bytes)
            {
                // b & 0xFF maps the signed byte to 0 through 255, so -1 prints as ff rather than
                // as a negative number.
                sb.Append(JString.Format("%02x", new object[] { b & 0xFF }));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Format a date in PDF date format that preserves the time zone, e.g.
        /// <c>D:20070329142410+01'00'</c>.
        /// </summary>
        private static string FormatPdfDate(Calendar calendar)
        {
            // The offset at this instant includes daylight saving. Dividing milliseconds by 60000
            // gives minutes: 3600000 becomes 60 and prints as +01'00', while -19800000 becomes
            // -330 and prints as -05'30'.
            int offsetMinutes =
                calendar.GetTimeZone().GetOffset(calendar.GetTimeInMillis()) / 60000;
            char sign = offsetMinutes >= 0 ? '+' : '-';
            int offset = System.Math.Abs(offsetMinutes);
            int hours = offset / 60;
            int minutes = offset % 60;

            string pattern = "D:%04d%02d%02d%02d%02d%02d%c%02d'%02d'";
            // Calendar.MONTH counts from zero, hence the +1: March is 2 and prints as 03.
            object[] args = new object[] {calendar.Get(Calendar.YEAR), calendar.Get(Calendar.MONTH) + 1,
                calendar.Get(Calendar.DAY_OF_MONTH), calendar.Get(Calendar.HOUR_OF_DAY),
                calendar.Get(Calendar.MINUTE), calendar.Get(Calendar.SECOND), sign, hours, minutes};
            return JString.Format(pattern, args);
        }
    }
}

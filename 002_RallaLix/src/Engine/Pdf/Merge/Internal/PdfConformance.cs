/*
 * Reads a PDF's catalog Metadata stream as namespace-aware XML and extracts PDF/A identification
 * (part, conformance, revision), the PDF/UA part and dc:title. It can also build a new UTF-8 XMP
 * packet that carries those same values. Each detection method re-parses the stream through
 * ParseXmp, which turns any missing piece or parse failure into null. Values are then looked up
 * with Nav, which accepts both the element form and the attribute form of an XMP property.
 * DetectTitle falls back to the trailer's Info dictionary when XMP gives no title. The class holds
 * no state, so calls may come in any order.
 */
using System;
using System.Text;
using RallaLix;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;
using RallaLix.Java.Xml.Parsers;
using RallaLix.Org.W3c.Dom;
using RallaLix.Org.Xml.Sax;
namespace RallaLix.Engine.Pdf.Merge.Internal
{
    /// <summary>
    /// Detects PDF/A and PDF/UA conformance in a PDF document by reading its XMP
    /// metadata stream, and builds a conformance XMP packet.
    /// </summary>
    public sealed class PdfConformance
    {
        /// <summary>
        /// Conformance level, e.g. { part: &quot;1&quot;, conformance: &quot;A&quot;, revision: nullable }.
        /// </summary>
        public sealed class Level
        {
            /// <summary>
            /// The detectors never build a Level with a null part. Conformance and revision may be
            /// null, and BuildXmpPacket leaves out whichever are null.
            /// </summary>
            public readonly string part;

            public readonly string conformance;

            public readonly string revision;

            public Level(string part, string conformance, string revision)
            {
                this.part = part;
                this.conformance = conformance;
                this.revision = revision;
            }

            /// <summary>
            /// Null-tolerant comparison of all three fields, so two levels that both lack a
            /// revision compare equal. GetHashCode hashes the same three fields, which keeps Equals
            /// and the hash consistent.
            /// </summary>
            public override bool Equals(object other)
            {
                if (!(other is PdfConformance.Level))
                {
                    return false;
                }
                PdfConformance.Level o = (PdfConformance.Level)other;
                return RallaLix.Java.Util.Objects.Equals(part, o.part) && RallaLix.Java.Util.Objects.Equals(conformance, o.conformance) && RallaLix.Java.Util.Objects.Equals(revision, o.revision);
            }

            public override int GetHashCode()
            {
                return RallaLix.Java.Util.Objects.Hash(part, conformance, revision);
            }

            public override string ToString()
            {
                // In C# concatenation, a null field shows as empty text, e.g. "revision: " with
                // nothing after it.
                return "part: " + part + ", conformance: " + conformance + ", revision: " + revision;
            }
        }

        /// <summary>
        /// Lookups match on these URIs, not on prefixes, so the source XMP may bind them to any
        /// prefix.
        /// </summary>
        private const string PDFA_NS = "http://www.aiim.org/pdfa/ns/id/";

        private const string PDFUA_NS = "http://www.aiim.org/pdfua/ns/id/";

        private const string DC_NS = "http://purl.org/dc/elements/1.1/";

        /// <summary>Local names of the XMP properties read back.</summary>
        private const string PART = "part";

        private const string CONFORMANCE = "conformance";

        private const string REVISION = "rev";

        private const string TITLE = "title";

        /// <summary>
        /// Only static members exist, so no instance is ever created.
        /// </summary>
        private PdfConformance()
        {
        }

        /// <summary>Detect PDF/A conformance; returns null if none is detected.</summary>
        public static PdfConformance.Level DetectPdfA(COSDocument document)
        {
            Document xmp = ParseXmp(document);
            if (xmp == null)
            {
                return null;
            }
            // A PDF/A claim counts only when part is found. Conformance and revision are then each
            // looked up on their own and may be null. For example,
            // <pdfaid:part>2</pdfaid:part><pdfaid:conformance>B</pdfaid:conformance> yields part
            // "2", conformance "B" and revision null.
            string part = Nav(xmp, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.PDFA_NS, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.PART);
            if (part == null)
            {
                return null;
            }
            return new RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.Level(part, Nav(xmp, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.PDFA_NS, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.CONFORMANCE), Nav(xmp, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.PDFA_NS, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.REVISION));
        }

        public static PdfConformance.Level DetectPdfUa(COSDocument document)
        {
            Document xmp = ParseXmp(document);
            if (xmp == null)
            {
                return null;
            }
            // Only the part is read for PDF/UA, so equality between two such levels depends on
            // part alone.
            string part = Nav(xmp, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.PDFUA_NS, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.PART);
            return part == null ? null : new RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.Level(part, null, null);
        }

        /// <summary>Extract dc:title from existing XMP, or null.</summary>
        public static string DetectTitle(COSDocument document)
        {
            Document xmp = ParseXmp(document);
            // A non-blank XMP title wins. The Info dictionary's /Title is used only when XMP is
            // absent, unparsable or has no title.
            if (xmp != null)
            {
                string t = Nav(xmp, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.DC_NS, RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.TITLE);
                if (t != null)
                {
                    return t;
                }
            }
            // A missing trailer or a missing Info dictionary both yield null.
            COSDictionary info = document.GetTrailer() != null ? document.GetTrailer().GetDictionary(COSName.INFO) : null;
            return info == null ? null : info.GetString(COSName.TITLE);
        }

        /// <summary>Build a fresh XMP packet carrying conformance + title info.</summary>
        public static sbyte[] BuildXmpPacket(PdfConformance.Level pdfA, PdfConformance.Level pdfUa, string title)
        {
            // Each non-null argument adds its own rdf:Description with an empty rdf:about. With
            // all three null, the result is an empty RDF wrapper inside the packet markers.
            RallaLix.Java.Lang.StringBuilder x = new RallaLix.Java.Lang.StringBuilder();
            x.Append("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>");
            x.Append("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\">");
            x.Append("<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">");
            if (pdfA != null)
            {
                x.Append("<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"").Append(PDFA_NS).Append("\">");
                // Every text value goes through Xesc, so "A&B" is written as "A&amp;B".
                x.Append("<pdfaid:part>").Append(Xesc(pdfA.part)).Append("</pdfaid:part>");
                if (pdfA.conformance != null)
                {
                    x.Append("<pdfaid:conformance>").Append(Xesc(pdfA.conformance)).Append("</pdfaid:conformance>");
                }
                if (pdfA.revision != null)
                {
                    x.Append("<pdfaid:rev>").Append(Xesc(pdfA.revision)).Append("</pdfaid:rev>");
                }
                x.Append("</rdf:Description>");
            }
            if (pdfUa != null)
            {
                x.Append("<rdf:Description rdf:about=\"\" xmlns:pdfuaid=\"").Append(PDFUA_NS).Append("\">");
                x.Append("<pdfuaid:part>").Append(Xesc(pdfUa.part)).Append("</pdfuaid:part>");
                x.Append("</rdf:Description>");
            }
            if (title != null)
            {
                // The title is written under the DC namespace URI, so Nav in DetectTitle finds it
                // by URI whatever prefix is used here.
                x.Append("<rdf:Description rdf:about=\"\" xmlns:dc2=\"").Append(DC_NS).Append("\">");
                x.Append("<dc2:title>").Append(Xesc(title)).Append("</dc2:title>");
                x.Append("</rdf:Description>");
            }
            x.Append("</rdf:RDF>");
            x.Append("</x:xmpmeta>");
            // end="w" marks the packet as writable in place.
            x.Append("<?xpacket end=\"w\"?>");
            return RallaLix.Java.Lang.JString.GetBytes(x.ToString(), RallaLix.Java.Nio.Charset.StandardCharsets.UTF_8);
        }

        // -------- internal --------
        private static string Xesc(string s)
        {
            // The & is replaced first so that the ampersands introduced by &lt; and &quot; are not
            // escaped again. For example, a<b becomes a&lt;b, not a&amp;lt;b.
            return RallaLix.Java.Lang.JString.Replace(RallaLix.Java.Lang.JString.Replace(RallaLix.Java.Lang.JString.Replace(s, "&", "&amp;"), "<", "&lt;"), "\"", "&quot;");
        }

        /// <summary>
        /// Returns null for a missing catalog, missing Metadata stream, empty decoded bytes or any
        /// exception during setup or parsing. Callers therefore treat unreadable XMP exactly like
        /// absent XMP.
        /// </summary>
        private static Document ParseXmp(COSDocument doc)
        {
            try
            {
                COSDictionary catalog = doc.GetCatalog();
                if (catalog == null)
                {
                    return null;
                }
                COSStream meta = catalog.GetStream(COSName.METADATA);
                if (meta == null)
                {
                    return null;
                }
                sbyte[] data = meta.GetDecodedBytes();
                if (data == null || data.Length == 0)
                {
                    return null;
                }
                DocumentBuilderFactory f = DocumentBuilderFactory.NewInstance();
                // Required by Nav, which searches with GetElementsByTagNameNS. A parser that is
                // not namespace-aware leaves elements without namespace URIs, so those lookups
                // would find nothing.
                f.SetNamespaceAware(true);
                f.SetValidating(false);
                f.SetXIncludeAware(false);
                f.SetExpandEntityReferences(false);
                // Keep DTD blocks readable, but never load external DTDs or resolve external entities.
                try
                {
                    // Each feature is set in its own try block so that a parser rejecting one
                    // feature name still gets the remaining ones applied.
                    f.SetFeature("http://xml.org/sax/features/external-general-entities", false);
                }
                catch (System.Exception)
                {
                }
                try
                {
                    f.SetFeature("http://xml.org/sax/features/external-parameter-entities", false);
                }
                catch (System.Exception)
                {
                }
                try
                {
                    f.SetFeature("http://apache.org/xml/features/nonvalidating/load-external-dtd", false);
                }
                catch (System.Exception)
                {
                }
                // best-effort; parser variant may not support
                DocumentBuilder b = f.NewDocumentBuilder();
                b.SetErrorHandler((ErrorHandler)null);
                return b.Parse(new ByteArrayInputStream(data));
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private static string Nav(Document xmp, string ns, string localName)
        {
            // Element form first: the first match in document order is used. Its text content
            // includes all descendant text, e.g. the rdf:li inside an rdf:Alt title.
            NodeList lst = xmp.GetElementsByTagNameNS(ns, localName);
            if (lst.GetLength() > 0)
            {
                string txt = lst.Item(0).GetTextContent();
                // Whitespace-only text is treated as absent, and a value such as "  1 \n" is
                // returned as "1".
                if (txt != null && !RallaLix.Java.Lang.JString.IsEmpty(RallaLix.Java.Lang.JString.Trim(txt)))
                {
                    return RallaLix.Java.Lang.JString.Trim(txt);
                }
            }
            // Fallback: rdf:Description attribute form <rdf:Description pdfaid:part="1"/>.
            NodeList descriptions = xmp.GetElementsByTagNameNS("http://www.w3.org/1999/02/22-rdf-syntax-ns#", "Description");
            // Every rdf:Description is scanned and the first non-empty attribute value is returned
            // untrimmed. The null check together with the empty check covers both ways an absent
            // attribute can be reported.
            for (int i = 0; i < descriptions.GetLength(); i++)
            {
                string v = ((Element)descriptions.Item(i)).GetAttributeNS(ns, localName);
                if (v != null && !RallaLix.Java.Lang.JString.IsEmpty(v))
                {
                    return v;
                }
            }
            // Neither the element form nor the attribute form was present.
            return null;
        }
    }
}

/*
 * Builds the XMP metadata packet for a PDF as one string, joining fixed fragments around the
 * creation date, creator tool, title, authors, subject, keywords and a value taken from GetLogo.
 * It then appends an identification block for each PDF/A and PDF/UA spec whose bit is set in the
 * format bitmask. User-defined properties are split into three groups: braced-namespace keys,
 * reserved keys and all others. Each group yields property elements plus list items that
 * BuildSchemaDescription wraps into schema descriptions. GetCreationDate and LookupProperty read
 * supplied properties before system properties and create creationCalendar on first use;
 * SetCreationDate reuses the same path for the document info entry.
 */
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Java.Lang.JSystem;

namespace RallaLix.Engine.Pdf.Builder;

public sealed partial class PdfDocumentBuilder : PdfDoc
{
    protected internal string GeneratePdfaXml(Properties extraProperties, string
        creatorTool)
    {
        string tool = creatorTool;
        // Starts from GetLogo's value and replaces it with a system property when one is set; any
        // exception from the lookup is swallowed, so the GetLogo value stays.
        string property = GetLogo();
        try
        {
            property = Java.Lang.JSystem.GetProperty(baa.bgq.Pt(), property);
        }
        catch (System.Exception)
        {
        }

        // These two stay null until a matching property is seen, and the null checks at the end
        // decide whether their description blocks are written at all.
        string customXml = null;
        string reservedXml = null;
        string customList = baa.bgq.M();
        string reservedList = baa.bgq.M();
        // Keyed by namespace URI, so per-namespace schemas come out in sorted URI order; each
        // value holds the prefix without its colon, the accumulated elements and the accumulated
        // list items.
        TreeMap<string, string[]> schemas = new TreeMap<string, string[]>();
        if (userDefinedProperties != null)
        {
            var iterator = userDefinedProperties.EntrySet().Iterator();
            while (iterator.HasNext())
            {
                Java.Util.Map.Entry<string, string> next = iterator.Next();
                string key = next.GetKey();
                string value = next.GetValue();
                string prefix = baa.bgq.BQW();
                // The reserved test reads the key before any rewriting, and the namespaced branch
                // is checked first, so a key matching both is treated as namespaced.
                bool reserved = Java.Lang.JString.StartsWith(key, baa.bgq.dp());
                string namespaceUri = null;
                // Example for a key that passes the prefix test, "{urn:a}x:Name": braceIndex is 6,
                // and the colon search starts at the brace so it skips the one inside "urn:a" and
                // finds 8. That gives the URI "urn:a", the prefix "x:" with its colon, and the key
                // "Name".
                if (Java.Lang.JString.StartsWith(key, baa.bgq.du()) && Java.Lang.JString.IndexOf(key, '}') > 0 &&
                    key.IndexOf(':', key.IndexOf('}')) > 0)
                {
                    int braceIndex = key.IndexOf('}');
                    int colonIndex = key.IndexOf(':', braceIndex);
                    namespaceUri = Java.Lang.JString.Substring(key, 1, braceIndex);
                    prefix = Java.Lang.JString.Substring(key, braceIndex + 1, colonIndex + 1);
                    key = key.Substring(colonIndex + 1);
                }
                else if (reserved)
                {
                    // Drops the first three characters of the key and switches to the reserved
                    // prefix.
                    key = key.Substring(3);
                    prefix = baa.bgq.BQw();
                }
                // The key is escaped as a tag name before both the element and the list item are
                // built from it; only the value goes through PrepareForXML in the element.
                key = Util.Util.EscapeXmlTagName(key);
                string element = "<" + prefix + key + ">" + Util.Util.PrepareForXML(value) + "</" + prefix +
                                 key + ">";
                string listItem = baa.bgq.BQX() + Util.Util.PrepareForXML(key) + baa.bgq.BQx() +
                                  Util.Util.PrepareForXML(key) + baa.bgq.BQY();
                if (namespaceUri != null)
                {
                    string[] schema = schemas.Get(namespaceUri);
                    if (schema == null)
                    {
                        // Created by the first key seen for this URI, with the prefix's trailing
                        // colon cut off ("x:" becomes "x"). A later key in the same URI with
                        // another prefix keeps that first prefix here, while its own element still
                        // uses its own prefix.
                        schema = new string[3]
                        {
                            Java.Lang.JString.Substring(prefix, 0, Java.Lang.JString.Length(prefix) - 1),
                            baa.bgq.M(),
                            baa.bgq.M()
                        };
                        schemas.Put(namespaceUri, schema);
                    }

                    schema[1] += element;
                    schema[2] += listItem;
                }
                else if (reserved)
                {
                    reservedXml = ((reservedXml == null) ? element : (reservedXml + element));
                    reservedList += listItem;
                }
                else
                {
                    if (customXml == null)
                    {
                        customXml = baa.bgq.M();
                    }

                    customXml += element;
                    customList += listItem;
                }
            }
        }

        // The custom and reserved lists each become a schema description only when not empty. The
        // loop below appends one schema per namespace and builds a matching description block that
        // holds that namespace's elements.
        string schemaXml = (Java.Lang.JString.IsEmpty(customList)
                               ? baa.bgq.M()
                               : BuildSchemaDescription(baa.bgq.dR(), baa.bgq.BT(), baa.bgq.BQy(), customList)) +
                           (Java.Lang.JString.IsEmpty(reservedList)
                               ? baa.bgq.M()
                               : BuildSchemaDescription(baa.bgq.dr(), baa.bgq.BX(), baa.bgq.BQZ(), reservedList));
        string descriptionXml = baa.bgq.M();
        foreach (var entry in schemas.EntrySet())
        {
            string uri = Util.Util.PrepareForXML(entry.GetKey());
            schemaXml += BuildSchemaDescription(uri, entry.GetValue()[0],
                baa.bgq.BQz() + entry.GetValue()[0] + baa.bgq.eq(), entry.GetValue()[2]);
            descriptionXml = descriptionXml + baa.bgq.BqA() + entry.GetValue()[0] + baa.bgq.Kv() + uri +
                             baa.bgq.Lr() + entry.GetValue()[1] + baa.bgq.Bqa();
        }

        // ToRdfListItems returns null for null input; the null checks on the same fields below
        // keep those results out of the packet.
        string keywordItems = ToRdfListItems(renderContext.keywords);
        string authorItems = ToRdfListItems(renderContext.authorName);
        // Both GetCreationDate calls read the same creationCalendar. Keywords are written twice:
        // once as list items and once as plain escaped text.
        string xml = baa.bgq.BqB() + GetCreationDate(extraProperties, metadata: true) + baa.bgq.Bqb() +
                     GetCreationDate(extraProperties, metadata: true) + baa.bgq.BqC() +
                     Util.Util.PrepareForXML(tool) + baa.bgq.Bqc() +
                     ((renderContext.documentTitle == null)
                         ? baa.bgq.M()
                         : baa.bgq.BqD() + Util.Util.PrepareForXML(renderContext.documentTitle) + baa.bgq.Bqd()) +
                     ((renderContext.authorName == null)
                         ? baa.bgq.M()
                         : baa.bgq.BqE() + authorItems + baa.bgq.Bqe()) +
                     ((renderContext.keywords == null)
                         ? baa.bgq.M()
                         : baa.bgq.BqF() + keywordItems + baa.bgq.Bqf()) +
                     ((renderContext.subject == null)
                         ? baa.bgq.M()
                         : baa.bgq.BqG() + Util.Util.PrepareForXML(renderContext.subject) + baa.bgq.Bqg()) +
                     baa.bgq.BqH() +
                     ((renderContext.keywords == null)
                         ? baa.bgq.M()
                         : baa.bgq.Bqh() + Util.Util.PrepareForXML(renderContext.keywords) + baa.bgq.BqI()) +
                     baa.bgq.Bqi() + Util.Util.PrepareForXML(property) + baa.bgq.BqJ();
        // xid is a bitmask whose bits 1 to 21 are spec IDs for GetByID; bit 0 is never read. For
        // example, xid 6 sets bits 1 and 2. The loop order below fixes the order of the blocks in
        // the packet.
        for (int i = 1; i < 22; i++)
        {
            if ((pdfFormat.xid & (1 << i)) != 0)
            {
                PdfSpec spec = PdfSpec.GetByID(i);
                if (spec.IsPdfa123a())
                {
                    xml = xml + baa.bgq.Bqj() + spec.GetPdfaVersion() + baa.bgq.BqK();
                }
            }
        }

        for (int j = 1; j < 22; j++)
        {
            if ((pdfFormat.xid & (1 << j)) != 0 && PdfSpec.GetByID(j).IsPdfua())
            {
                // After a match, schemaXml is reset to baa.bgq.M(), so later PDF/UA matches and
                // the PDF/A extension block see the reset value instead of the schemas.
                xml = xml + baa.bgq.Bqk() + schemaXml + baa.bgq.BqL();
                schemaXml = baa.bgq.M();
            }
        }

        if (pdfFormat.IsPdfua1())
        {
            xml += baa.bgq.Bql();
        }

        if (pdfFormat.IsPdfua2())
        {
            xml += baa.bgq.BqM();
        }

        for (int k = 1; k < 22; k++)
        {
            if ((pdfFormat.xid & (1 << k)) != 0)
            {
                PdfSpec spec2 = PdfSpec.GetByID(k);
                if (spec2.IsPdfa123b())
                {
                    xml = xml + baa.bgq.Bqj() + spec2.GetPdfaVersion() + baa.bgq.Bqm();
                }
            }
        }

        for (int l = 1; l < 22; l++)
        {
            if ((pdfFormat.xid & (1 << l)) != 0)
            {
                PdfSpec spec3 = PdfSpec.GetByID(l);
                if (spec3.IsPdfa4())
                {
                    // Each PDF/A-4 spec adds its optional parts only when IsPdfa4e or IsPdfa4f
                    // holds for it.
                    xml = xml + baa.bgq.BqN() + (spec3.IsPdfa4e() ? baa.bgq.Bqn() : baa.bgq.M()) + (
                              spec3.IsPdfa4f() ? baa.bgq.BqO() : baa.bgq.M()) + baa.bgq.Bqa();
                }
            }
        }

        for (int m = 1; m < 22; m++)
        {
            if ((pdfFormat.xid & (1 << m)) != 0)
            {
                PdfSpec spec4 = PdfSpec.GetByID(m);
                if (spec4.IsPdfa23u())
                {
                    xml = xml + baa.bgq.Bqj() + spec4.GetPdfaVersion() + baa.bgq.Bqo();
                }
            }
        }

        if (pendingTag != null)
        {
            // auxText2 appears in both this block and the auxText1 block below.
            xml = xml + baa.bgq.BqP() + pendingTag + baa.bgq.Bqp() + auxText2 + baa.bgq.BqQ();
        }

        if (auxText1 != null)
        {
            xml = xml + baa.bgq.Bqq() + auxText2 + baa.bgq.BqR() + auxText1 + baa.bgq.Bqr();
        }

        // The schema extension block is written only for PDF/A formats and only when schemaXml
        // still has text at this point.
        if (pdfFormat.IsPdfa() && !Java.Lang.JString.IsEmpty(schemaXml))
        {
            xml = xml + baa.bgq.BqS() + schemaXml + baa.bgq.Bqs();
        }

        // Closes with the custom block, the reserved block and the per-namespace descriptions, in
        // that order, each one present only when its group had properties.
        xml = xml + ((customXml == null) ? baa.bgq.M() : (baa.bgq.BqT() + customXml + baa.bgq.Bqa())) +
              ((reservedXml == null) ? baa.bgq.M() : (baa.bgq.Bqt() + reservedXml + baa.bgq.Bqa())) +
              descriptionXml + baa.bgq.BqU();
        return xml;
    }

    /// <summary>
    /// Puts the URI, prefix, declaration and list items between fixed fragments; the namespaced
    /// callers pass a URI already escaped by PrepareForXML.
    /// </summary>
    private static string BuildSchemaDescription(string namespaceUri, string prefix, string declaration,
        string properties)
    {
        return baa.bgq.Bqu() + namespaceUri + baa.bgq.BqV() + prefix + baa.bgq.Bqv() + declaration +
               baa.bgq.BqW() + properties + baa.bgq.Bqw();
    }

    /// <summary>
    /// Creates the calendar on the first call and keeps it, so every later date comes from the same
    /// moment. With metadata true, a property found under baa.bgq.z() is returned unformatted and
    /// overrides everything else.
    /// </summary>
    protected internal string GetCreationDate(Properties extraProperties,
        bool metadata)
    {
        if (creationCalendar == null)
        {
            creationCalendar = new GregorianCalendar();
        }

        if (metadata)
        {
            string text = LookupProperty(extraProperties, baa.bgq.z());
            if (text != null)
            {
                return text;
            }
        }

        return RallaLix.Engine.Pdf.Parser.Util.GenerateDateString(
            LookupProperty(extraProperties, baa.bgq.Y()), creationCalendar, metadata);
    }

    /// <summary>
    /// Supplied properties win; a null Properties object or a missing entry falls through to the
    /// system property. An exception there yields null.
    /// </summary>
    private static string LookupProperty(Properties properties, string name)
    {
        if (properties != null)
        {
            string property = properties.GetProperty(name);
            if (property != null)
            {
                return property;
            }
        }

        try
        {
            return Java.Lang.JSystem.GetProperty(name);
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    public override void SetCreationDate()
    {
        // Without both fontCache and its fileCache, only system properties are consulted. Passing
        // metadata false skips the override property and formats the date for SetInfo.
        Properties runtimeProperties =
            (((fontCache == null) || (fontCache.fileCache == null)) ? null : fontCache.fileCache.runtimeProperties);
        SetInfo(baa.bgq.Dv(), GetCreationDate(runtimeProperties, metadata: false));
    }

    /// <summary>
    /// A value with at most one token becomes a single escaped item, delimiters included. Otherwise
    /// each token is split into quoted runs and a trailing remainder, and each becomes one rdf:li.
    /// </summary>
    private string ToRdfListItems(string value)
    {
        if (value == null)
        {
            return null;
        }

        Java.Util.StringTokenizer tokenizer = new Java.Util.StringTokenizer(value, baa.bgq.BqX());
        if (tokenizer.CountTokens() > 1)
        {
            Java.Lang.StringBuilder builder = new Java.Lang.StringBuilder();
            while (tokenizer.HasMoreTokens())
            {
                string token = tokenizer.NextToken();
                while (Java.Lang.JString.StartsWith(token, baa.bgq.Ci()))
                {
                    // The search starts at index 1 so the leading character is not matched. For a
                    // token "x"y that passes the marker test, quoteIndex is 2, "x" becomes an item
                    // and the token continues as y. Without a closing quote, only the first
                    // character is dropped and the loop tests again.
                    int quoteIndex = token.IndexOf('"', 1);
                    if (quoteIndex > 0)
                    {
                        builder.Append("<rdf:li>")
                            .Append(Util.Util.PrepareForXML(Java.Lang.JString.Substring(token, 1, quoteIndex)))
                            .Append("</rdf:li>");
                        token = token.Substring(quoteIndex + 1);
                    }
                    else
                    {
                        token = token.Substring(1);
                    }
                }

                // Empty leftovers, such as a token made only of quoted runs, add no item.
                if (token.Length != 0)
                {
                    builder.Append("<rdf:li>").Append(Util.Util.PrepareForXML(token)).Append("</rdf:li>");
                }
            }

            return builder.ToString();
        }

        return "<rdf:li>" + Util.Util.PrepareForXML(value) + "</rdf:li>";
    }
}

/*
 * Produces a DOCX package from a parsed HTML document. Render42 lays the document out with the
 * HTML engine and writes it through a DocxRenderContext into an in-memory buffer, running a
 * StructuredDocWriter42 in two passes. It then zips that main body together with the context's
 * other parts into the output stream. The plain Render entry point always throws
 * NotSupportedException.
 */
using System;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Engine.Rtf;
using RallaLix.Engine.Util.GOST;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Zip;

namespace RallaLix.Engine.Html.Doc.Render.To;

public class DocxTargetRenderer42 : TargetRenderer
{
    private readonly string docxFormat;

    public DocxTargetRenderer42(string scope, string docxFormat, Constants.ErrorPolicy? policy, Vector<StatusMessage> statusMessages)
    {
        this.scope = scope;
        this.docxFormat = docxFormat;
        this.errorPolicy = policy;
        this.statusMessages = statusMessages;
    }

    public override RStatus Render(Document doc, PD4ML pd4ml, int containerWidth, OutputStream os)
    {
        throw new NotSupportedException("Markup rendering is not supported! Please use rho flavour instead");
    }

    public virtual RStatus Render42(Engine.HtmlEngine engine, Engine.Dom.Document parsedDoc, PD4ML pd4ml, int userSpaceWidth,
        FontCache fontCache, Auth license, OutputStream out_)
    {
        pd4ml.TestTermination();

        PageSize pageSize = GetPageFormat(1, 1);
        PageMargins pageMargins = GetPageMargins(1, 1);
        // Layout width comes from RtfTargetRenderer42.HtmlWidth, using the first page's size and
        // margins.
        int renderWidth = RtfTargetRenderer42.HtmlWidth(userSpaceWidth, pageSize, pageMargins);

        progressMeter?.Update(20, null);

        Pd4mlExtensions.Collect(parsedDoc);

        // Layout height keeps the first page's aspect ratio; e.g. renderWidth 800 on a 595 x 842
        // page gives 800 * 842 / 595 ≈ 1132. Both the divisor and the result are held to at least
        // 1.
        Engine.RenderedDocument renderedDocument = engine.Render(parsedDoc, renderWidth,
            JMath.Max((float)1, (float)renderWidth * pageSize.height / JMath.Max((float)1, pageSize.width)));

        progressMeter?.Update(25, null);

        ByteArrayOutputStream takenOut = new ByteArrayOutputStream();
        // A container height of about 2.1e9 keeps the context from reaching a page break; image
        // conversion is on only when docxFormat is exactly "docx".
        DocxRenderContext rc = new DocxRenderContext(pd4ml, this, takenOut, renderWidth,
            2.147483647E9f, pageSize, pageMargins, docxFormat, false,
            errorPolicy, statusMessages, license,
            JString.Equals("docx", docxFormat), fontCache.fileCache);

        StructuredDocWriter42 prw = new StructuredDocWriter42(rc, true, renderedDocument, engine, engine.GetFontResolver(), fontCache,
            engine.GetResourceLoader(), renderWidth);

        string tempAuthorName1;
        // An author set on this renderer wins over the document's author meta value.
        rc.SetAuthorName(((tempAuthorName1 = authorName) != null) ? tempAuthorName1 : prw.Meta("author"));

        string itl = renderedDocument.GetTitle();
        // The rendered document's title is used when non-empty, else the renderer's documentTitle.
        rc.SetDocumentTitle((itl != null && JString.Length(itl) > 0) ? itl : documentTitle);

        string itdesc = prw.Meta("description");
        if (itdesc != null)
        {
            rc.SetDescription(itdesc);
        }

        // Subject, like description, goes to SetDescription; when both exist the subject is
        // applied last.
        string itsubj = prw.Meta("subject");
        if (itsubj != null)
        {
            rc.SetDescription(itsubj);
        }

        string itkeyw = prw.Meta("keywords");
        if (itkeyw != null)
        {
            rc.SetKeywords(itkeyw);
        }

        rc.SetInitialPageNumber(initialPageNumber);

        rc.MonitorProgressWith(progressMeter);
        rc.SetCustomMetadataRecords(userMetadata);
        prw.RegisterLinks();

        pd4ml.TestTermination();

        rc.Pass(1);
        prw.Write(1);

        // Page background is read after pass 1 so it is set before pass 2 writes.
        Color pageBackground = prw.PageBackground();
        if (pageBackground != null)
        {
            rc.SetDocBackground(pageBackground);
        }

        pd4ml.TestTermination();

        rc.Pass(2);
        progressMeter?.Update(56, null);

        prw.Write(2);

        progressMeter?.Update(45, null);

        // Called before takenOut is read below for the main body bytes.
        rc.WriteDocument(takenOut);

        var addedPaths = new HashSet<string>();
        ZipOutputStream zipOS = null;

        try
        {
            var parts = rc.GetDocxParts();
            // The body is appended last under Attr.UA_DOCUMENT; paths already added are skipped,
            // so on a duplicate path the earlier part wins.
            parts.Add(new DocxDocument.DocxPart(Attr.UA_DOCUMENT, takenOut.ToByteArray()));

            zipOS = new ZipOutputStream(out_);

            foreach (var part in parts)
            {
                if (!addedPaths.Contains(part.GetPath()))
                {
                    zipOS.PutNextEntry(new ZipEntry(part.GetPath()));

                    var @is = new ByteArrayInputStream(part.GetContent());

                    // Each part is copied into its zip entry in 4096-byte chunks until Read
                    // returns -1.
                    sbyte[] b = new sbyte[4096];
                    int l;

                    while ((l = @is.Read(b)) != -1)
                    {
                        zipOS.Write(b, 0, l);
                    }

                    addedPaths.Add(part.GetPath());
                }
            }
        }
        finally
        {
            // Both streams are closed even when writing fails, including the caller's out_.
            zipOS?.Close();
            out_.Close();
        }

        progressMeter?.Update(50, null);

        return RStatus.OK;
    }
}

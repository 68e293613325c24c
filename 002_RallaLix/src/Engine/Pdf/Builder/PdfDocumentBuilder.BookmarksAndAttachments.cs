/*
 * Adds document-level structure to the builder's PDF object graph: the outline (bookmark) tree,
 * named destinations, catalog actions, embedded file attachments and XMP metadata, plus the q/Q
 * nesting on the current page. Most new objects are created against xref, registered with
 * xref.Add, and linked by Ref from rootObj or from a parent dictionary. State is shared across
 * calls: renderedItems stops a renderer from adding a second bookmark, arrayCache maps destination
 * names to destination arrays, and alphaState tracks graphics-state depth. A destination may be
 * referenced before it is defined, because GetObjectRefForDestinationName can create an empty
 * placeholder array that AddDestination fills in later.
 */
using RallaLix.Engine.Cache;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Builder
{
    /// <summary>
    /// PdfDocumentBuilder is a class designed for generating a PDF document object which can be written to a file.
    /// The PDF document is internally represented as a tree and this class provides means to construct the root node
    /// </summary>
    public sealed partial class PdfDocumentBuilder : PdfDoc
    {
        /// <summary>
        /// Builds a Form XObject stream sized width by height, with bbox [0 0 width height], the
        /// identity matrix and the shared proc-set resources. The stream is registered in xref only
        /// after its content has been printed.
        /// </summary>
        private NewStreamObject CreateFormXObject(float width, float height)
        {
            NewStreamObject form = new NewStreamObject(xref);
            // The content is the operator constants with the two dimensions written as text
            // between them. For example, 100 by 50 gives OP_gs_lc, then 100, then OP_W, then 50,
            // then OP_re.
            string content = Operator.OP_gs_lc + JString.ValueOf(width) + Operator.OP_W + JString.ValueOf(height) + Operator.OP_re;
            form.Set(PdfConstants.Subtype, new Name("Form"));
            form.Set(PdfConstants.Type, new Name("XObject"));
            Array bbox = new Array(xref);
            bbox.Add(new Int(0));
            bbox.Add(new Int(0));
            bbox.Add(new Real((double)width));
            bbox.Add(new Real((double)height));
            form.Set(PdfConstants.BBox, bbox);
            // The identity matrix [1 0 0 1 0 0] maps form space one-to-one onto the space of
            // whatever places the form.
            Array matrix = new Array(xref);
            matrix.Add(new Int(1));
            matrix.Add(new Int(0));
            matrix.Add(new Int(0));
            matrix.Add(new Int(1));
            matrix.Add(new Int(0));
            matrix.Add(new Int(0));
            form.Set(PdfConstants.Matrix, matrix);
            form.Set(PdfConstants.Resources, CreateProcSetResources());
            form.Print(content);
            xref.Add(form);
            return form;
        }

        /// <summary>Increment the q nesting level maintained by this builder.</summary>
        private void IncrementQLevel(int delta)
        {
            // alphaState is the q nesting counter. PushContext adds 1, PopContext subtracts 1, and
            // GetQCounter reports it. It is not clamped, so a pop without a matching push leaves
            // it below zero.
            alphaState += delta;
        }

        /// <summary>Return the QCounter for the html conversion.</summary>
        public int GetQCounter()
        {
            return alphaState;
        }

        /// <summary>Write 'q'.</summary>
        public void PushContext()
        {
            this.IncrementQLevel(1);
            // The counter is updated before the operator is printed, so the two always move
            // together.
            currentPage.Print(Operator.OP_q_lc);
        }

        /// <summary>Write 'Q'.</summary>
        public void PopContext()
        {
            this.IncrementQLevel(-1);
            currentPage.Print(Operator.OP_Q);
            // lastColorMode changes after every Q, so any later comparison against an earlier
            // value of it no longer matches.
            lastColorMode++;
        }

        /// <summary>Register a bookmark.</summary>
        public void AddBookmark(int level, string label, string href, RallaLix.Engine.Html.Doc.Render.Renderer originator)
        {
            // The call is dropped only when the label is null and the level is below 1. A labelled
            // bookmark with level 0 or below falls through to the nested path and becomes a child
            // of the last top-level item.
            if (label == null && level < 1)
            {
                return;
            }
            // On the first call the set is empty, so the duplicate check is skipped. Each renderer
            // contributes at most one bookmark.
            if (renderedItems == null)
            {
                renderedItems = new RallaLix.Java.Util.HashSet<RallaLix.Engine.Html.Doc.Render.Renderer>();
            }
            else
            {
                if (((AbstractCollection<RallaLix.Engine.Html.Doc.Render.Renderer>)renderedItems).Contains((object)originator))
                {
                    return;
                }
            }
            ((RallaLix.Java.Util.AbstractCollection<RallaLix.Engine.Html.Doc.Render.Renderer>)renderedItems).Add(originator);
            DictObject dictObject = null;
            // The Outlines root is created lazily with Count 0. PageMode UseOutlines is set at the
            // same moment, so the catalog only requests the outline pane once an outline exists.
            Ref @ref = (Ref)rootObj.Get(PdfName.Outlines);
            if (@ref == null)
            {
                dictObject = new DictObject(xref);
                dictObject.Set(PdfConstants.Type, new Name(PdfName.Outlines));
                dictObject.Set(PdfConstants.Count, new Int(0));
                xref.Add(dictObject);
                rootObj.Set(PdfName.Outlines, new Ref(dictObject.id, xref));
                rootObj.Set(PdfConstants.PageMode, new Name(PdfName.UseOutlines));
                @ref = new Ref(dictObject.id, xref);
            }
            else
            {
                try
                {
                    // A failure to resolve an existing Outlines reference is logged and rethrown,
                    // so no bookmark is added.
                    dictObject = (DictObject)((PdfObject)xref.FetchIfRef(@ref));
                }
                catch (InvalidPdfFileFormatException invalidPdfFileFormatException)
                {
                    JThrowable.PrintStackTrace((System.Exception)invalidPdfFileFormatException);
                    throw invalidPdfFileFormatException;
                }
            }
            PdfBookmark pdfBookmark = null;
            // The root's Last entry is the most recently appended top-level bookmark. Deeper
            // levels are reached by descending from it.
            Ref ref2 = (Ref)dictObject.Get(PdfConstants.Last);
            if (ref2 != null)
            {
                pdfBookmark = (PdfBookmark)xref.FetchIfRef(ref2);
            }
            PdfBookmark pdfBookmark2 = new PdfBookmark(xref, this, href, label, level);
            xref.Add(pdfBookmark2);
            Ref value = null;
            // Dest is attached only when href names a local destination that resolves. Resolving
            // may create an empty placeholder array that AddDestination fills once the target is
            // laid out.
            if (renderContext.LinkHasLocalDestination(href))
            {
                value = GetObjectRefForDestinationName(href);
                if (value != null)
                {
                    pdfBookmark2.Set(PdfConstants.Dest, value);
                }
            }
            // A level-1 bookmark is appended as the next top-level sibling. It is chained through
            // Next/Prev after the previous last item, or becomes First when it is the first item.
            if (level == 1)
            {
                if (pdfBookmark != null)
                {
                    pdfBookmark.Set(PdfConstants.Next, new Ref(pdfBookmark2.id, xref));
                    pdfBookmark2.Set(PdfConstants.Prev, new Ref(pdfBookmark.id, xref));
                }
                else
                {
                    dictObject.Set(PdfConstants.First, new Ref(pdfBookmark2.id, xref));
                }
                // The root's Count is raised by one only here and set to 1 when a placeholder is
                // made. It therefore counts top-level items only.
                int value2 = ((Int)dictObject.Get(PdfConstants.Count)).value;
                dictObject.Set(PdfConstants.Last, new Ref(pdfBookmark2.id, xref));
                dictObject.Set(PdfConstants.Count, new Int(value2 += 1));
                pdfBookmark2.Set(PdfConstants.Parent, @ref);
                return;
            }
            // For deeper levels the parent chain starts at the last top-level bookmark. If none
            // exists, an unlabelled level-1 bookmark is created so the new item still has an
            // ancestor.
            PdfBookmark pdfBookmark3 = pdfBookmark;
            if (pdfBookmark3 == null)
            {
                PdfBookmark pdfBookmark4 = new PdfBookmark(xref, this, 1);
                xref.Add(pdfBookmark4);
                dictObject.Set(PdfConstants.First, new Ref(pdfBookmark4.id, xref));
                dictObject.Set(PdfConstants.Last, new Ref(pdfBookmark4.id, xref));
                dictObject.Set(PdfConstants.Count, new Int(1));
                pdfBookmark4.Set(PdfConstants.Parent, @ref);
                pdfBookmark3 = pdfBookmark4;
            }
            // Walks down one level per pass, taking each node's Last child and creating an empty
            // one when missing. For level 4, passes i=2 and i=3 descend twice, and the new
            // bookmark becomes a child of the level-3 node. For level 2 the loop does not run.
            for (int i = 2; i < level; i++)
            {
                PdfBookmark pdfBookmark5 = null;
                Ref ref3 = (Ref)pdfBookmark3.Get(PdfConstants.Last);
                if (ref3 != null)
                {
                    pdfBookmark5 = (PdfBookmark)xref.FetchIfRef(ref3);
                }
                if (pdfBookmark5 == null)
                {
                    pdfBookmark5 = new PdfBookmark(xref, this, i);
                    xref.Add(pdfBookmark5);
                    pdfBookmark3.AddChild(pdfBookmark5);
                }
                pdfBookmark3 = pdfBookmark5;
            }
            pdfBookmark3.AddChild(pdfBookmark2);
        }

        /// <summary>Return object reference for named destination.</summary>
        public Ref GetObjectRefForDestinationName(string destination)
        {
            if (arrayCache == null)
            {
                arrayCache = new RallaLix.Java.Util.HashMap<string, Array>();
            }
            // Only hrefs starting with the internal-link prefix resolve. Anything else yields
            // null, and the caller then leaves Dest unset.
            if (!JString.StartsWith(destination, PdfConstants.InternalLink))
            {
                return null;
            }
            // Drops the first character. A href consisting of that single character is left empty
            // and returns null.
            destination = JString.Substring(destination, 1);
            if (JString.Length(destination) < 1)
            {
                return null;
            }
            // Every link to the same name gets a reference to one shared array object, so filling
            // it later updates all of them.
            Array array = arrayCache.Get((object)destination);
            if (array != null)
            {
                return new Ref(array.id, xref);
            }
            // The name is not known yet, so an empty array is registered and cached as a
            // placeholder for AddDestination to fill.
            return new Ref(CreateDestination(destination).id, xref);
        }

        /// <summary>
        /// Creates an empty destination array, adds it to xref and caches it under destinationID,
        /// overwriting any earlier entry for that name.
        /// </summary>
        private Array CreateDestination(string destinationID)
        {
            if (arrayCache == null)
            {
                arrayCache = new RallaLix.Java.Util.HashMap<string, Array>();
            }
            Array array = new Array(xref);
            xref.Add(array);
            arrayCache.Put(destinationID, array);
            return array;
        }

        /// <summary>Add a destination definition.</summary>
        public void AddDestination(float y, string destinationID)
        {
            // Destinations that renderContext reports as never referenced are skipped, so they
            // produce no object.
            if (!renderContext.DestinationReferenced(destinationID))
            {
                return;
            }
            if (arrayCache == null)
            {
                arrayCache = new RallaLix.Java.Util.HashMap<string, Array>();
            }
            Array array = arrayCache.Get((object)destinationID);
            if (array != null)
            {
                // A non-empty cached array was already placed, so the first definition of a name
                // wins and later ones are ignored.
                if (array.Size() > 0)
                {
                    return;
                }
            }
            else
            {
                // No placeholder exists for this name, so a fresh array is registered. The Put at
                // the end then caches it.
                array = new Array(xref);
                xref.Add(array);
            }
            // The destination array is [page, XYZ, left, top, zoom], with y converted to the page's
            // physical coordinates; a null left and zoom keep the viewer's current values.
            array.Add(new Ref(currentPage.id, xref));
            array.Add(new Name(PdfName.XYZ));
            array.Add(Null.OBJ);
            array.Add(new Real(currentPage.TranslateToPhysicalY(y)));
            array.Add(Null.OBJ);
            arrayCache.Put(destinationID, array);
        }

        /// <summary>Set base reference specification for hyperlinks.</summary>
        public void SetBaseUri(URL url)
        {
            // URLs whose text starts with the file scheme prefix leave the catalog without a URI
            // entry.
            if (JString.StartsWith(((object)url).ToString(), PdfConstants.UriFileSchema))
            {
                return;
            }
            // The URI dictionary is stored inline in rootObj rather than registered in xref as an
            // indirect object.
            DictObject oDict = new DictObject(xref);
            oDict.Set(PdfConstants.URI, new Str(((object)url).ToString()));
            rootObj.Set(PdfConstants.Uri, oDict);
        }

        /// <summary>
        /// Set the 'OpenAction' and 'DocumentAction' properties to the a Javascript action. This method
        /// supports Javascript code that prints a document and hides the print dialog
        /// </summary>
        /// <param name="type"><i>OpenAction</i> or <i>DocumentAction</i></param>
        /// <param name="code">the Javascript code</param>
        public void AddJavaScriptAction(string type, string code)
        {
            // Matching uses substring search. A type containing the OpenAction constant is
            // rewritten to the DocumentAction key with the fixed DocumentActionCode, ignoring the
            // caller's code.
            if (JString.IndexOf(type, PdfConstants.OpenAction) >= 0)
            {
                code = PdfName.DocumentActionCode;
                type = PdfConstants.DocumentAction;
            }
            else
            {
                // A type containing DocumentAction keeps that key but gets the Empty constant as
                // its code. Any other type is used as given, with the caller's code.
                if (JString.IndexOf(type, PdfName.DocumentAction) >= 0)
                {
                    code = PdfConstants.Empty;
                    type = PdfConstants.DocumentAction;
                }
            }
            // The JavaScript action dictionary (S JavaScript, JS code) is set inline on rootObj
            // under the chosen key, replacing any earlier action under that key.
            DictObject oDict = new DictObject(xref);
            oDict.Set(PdfConstants.JS, new Str(code));
            oDict.Set(PdfConstants.S, new Name(PdfConstants.JavaScript));
            rootObj.Set(type, oDict);
        }

        /// <summary>Add a hyperlink annotation to the current page.</summary>
        public void AddAnnotation(BBox position, string description)
        {
            currentPage.AddAnnotation(position, description);
        }

        /// <summary>
        /// Searches the Names dictionary's EmbeddedFiles array for an entry whose F string equals
        /// fileName and whose Desc text equals PdfName.A followed by description. It returns false
        /// when Names or EmbeddedFiles is absent or Names cannot be fetched.
        /// </summary>
        private bool IsEmbeddedFile(string fileName, string description)
        {
            DictObject dictObject = null;
            Ref @ref = (Ref)rootObj.Get(PdfConstants.Names);
            if (@ref == null)
            {
                return false;
            }
            try
            {
                dictObject = (DictObject)((PdfObject)xref.FetchIfRef(@ref));
            }
            catch (InvalidPdfFileFormatException invalidPdfFileFormatException)
            {
                JThrowable.PrintStackTrace((System.Exception)invalidPdfFileFormatException);
                return false;
            }
            Array array = (Array)dictObject.Get(PdfConstants.EmbeddedFiles);
            if (array == null)
            {
                return false;
            }
            for (int i = 0; i < array.Size(); i++)
            {
                // Each element is cast to Ref and fetched. An entry that fails to fetch is logged
                // and skipped, and the search continues with the next one.
                Ref @ref2 = (Ref)array.Get(i);
                try
                {
                    DictObject dictObject2 = (DictObject)((PdfObject)xref.FetchIfRef(@ref2));
                    PdfObject pdfObject = dictObject2.Get(PdfName.F);
                    if (pdfObject != null && pdfObject is Str && JString.Equals(((Str)pdfObject).GetString(), (object)fileName) && dictObject2.Get(PdfConstants.Desc) != null && JString.Equals(dictObject2.Get(PdfConstants.Desc).ToString(), (object)(PdfName.A + description)))
                    {
                        return true;
                    }
                }
                catch (InvalidPdfFileFormatException invalidPdfFileFormatException)
                {
                    JThrowable.PrintStackTrace((System.Exception)invalidPdfFileFormatException);
                }
            }
            return false;
        }

        /// <summary>
        /// A non-null map makes AddMetadataXml write a metadata stream even when the PDF format
        /// does not require one.
        /// </summary>
        public void SetUserMetaData(HashMap<string, string> customProps)
        {
            userDefinedProperties = customProps;
        }

        /// <summary>
        /// Returns the catalog's AF array. When the fetch yields null, an empty array is created,
        /// registered and linked under AF, so repeated calls share one array.
        /// </summary>
        private Array GetAssociatedFiles()
        {
            Ref @ref = (Ref)rootObj.Get(PdfConstants.AF);
            Array array = (Array)xref.FetchIfRef(@ref);
            if (array == null)
            {
                array = new Array(xref);
                xref.Add(array);
                rootObj.Set(PdfConstants.AF, new Ref(array.id, xref));
            }
            return array;
        }

        /// <summary>
        /// Resolves or creates the chain rootObj Names, then EF dictionary, then Names array,
        /// registering and linking each missing level. Callers append to the returned array in
        /// pairs: a name string, then a reference.
        /// </summary>
        private Array GetEmbeddedFileNames()
        {
            Ref @ref = (Ref)rootObj.Get(PdfName.Names);
            DictObject dictObject = (DictObject)xref.FetchIfRef(@ref);
            if (dictObject == null)
            {
                dictObject = new DictObject(xref);
                xref.Add(dictObject);
                rootObj.Set(PdfName.Names, new Ref(dictObject.id, xref));
            }
            Ref ref2 = (Ref)dictObject.Get(PdfConstants.EF);
            DictObject dictObject2 = (DictObject)xref.FetchIfRef(ref2);
            if (dictObject2 == null)
            {
                dictObject2 = new DictObject(xref);
                xref.Add(dictObject2);
                dictObject.Set(PdfConstants.EF, new Ref(dictObject2.id, xref));
            }
            Ref ref3 = (Ref)dictObject2.Get(PdfName.Names);
            Array array = (Array)xref.FetchIfRef(ref3);
            if (array == null)
            {
                array = new Array(xref);
                xref.Add(array);
                dictObject2.Set(PdfName.Names, new Ref(array.id, xref));
            }
            return array;
        }

        /// <summary>Embed a file attachment annotation to the pdf document.</summary>
        public void EmbedAttachment(BBox position, CachedItem item, string name, string description)
        {
            // Descriptions ending with either the PdfName.A or PdfName.E constant are skipped
            // without embedding anything.
            if (JString.EndsWith(description, PdfName.A) || JString.EndsWith(description, PdfName.E))
            {
                return;
            }
            // When the format reports IsPdfa12, the attachment is refused and a message at the
            // pedantic error policy is logged.
            if (pdfFormat.IsPdfa12())
            {
                Log(32, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.PEDANTIC, JString.ValueOf(Operator.OP_EMU) + name + "' not permitted for PDF/A-1b");
                return;
            }
            // The page creates the attachment from the cached item's bytes. A null result means
            // nothing was attached, so no document-level entries are made.
            DictObject dictObject = currentPage.AddAttachment(name, description, position, item.GetBytes(fontCache.fileCache));
            if (dictObject == null)
            {
                return;
            }
            // Formats that allow document-level attachments also list the file in the catalog's AF
            // array and as a name/reference pair in the embedded-files name array.
            if (pdfFormat.AllowsDocLevelAttachments())
            {
                GetAssociatedFiles().Add(new Ref(dictObject.id, xref));
                Array array = GetEmbeddedFileNames();
                array.Add(new Str(name));
                array.Add(new Ref(dictObject.id, xref));
            }
        }

        public void EmbedXmlAttachment(bool zugferd, string conformance, string desc, string fileName, string fileBody)
        {
            // Formats without document-level attachments get nothing, not even the recorded names.
            if (!pdfFormat.AllowsDocLevelAttachments())
            {
                return;
            }
            // The flag decides whether fileName is stored in auxText1 or pendingTag. The
            // conformance string is stored in auxText2 either way.
            if (zugferd)
            {
                auxText1 = fileName;
            }
            else
            {
                pendingTag = fileName;
            }
            auxText2 = conformance;
            // Builds a chain of objects: a dictionary listed in AF, which references a second
            // dictionary under AFRelationship. That dictionary points at one stream under both F
            // and UF, and the stream references a Params dictionary.
            Array array = GetAssociatedFiles();
            DictObject dictObject = new DictObject(xref);
            xref.Add(dictObject);
            array.Add(new Ref(dictObject.id, xref));
            DictObject dictObject2 = new DictObject(xref);
            xref.Add(dictObject2);
            dictObject.Set(PdfConstants.AFRelationship, new Ref(dictObject2.id, xref));
            NewStreamObject newStreamObject = new NewStreamObject(xref, false);
            xref.Add(newStreamObject);
            dictObject2.Set(PdfConstants.F, new Ref(newStreamObject.id, xref));
            dictObject2.Set(PdfConstants.UF, new Ref(newStreamObject.id, xref));
            DictObject dictObject3 = new DictObject(xref);
            xref.Add(dictObject3);
            newStreamObject.Set(PdfConstants.Params, new Ref(dictObject3.id, xref));
            // The relationship name is Data when the flag is set and Alternative otherwise.
            dictObject.Set(PdfConstants.AFRelationshipTag, new Name(zugferd ? PdfName.Data : PdfName.Alternative));
            dictObject.Set(PdfName.Desc, new Str(desc));
            dictObject.Set(PdfConstants.F, new Str(fileName));
            dictObject.Set(PdfConstants.Type, new Name(PdfConstants.EmbeddedFile));
            dictObject.Set(PdfConstants.UF, new Str(fileName));
            newStreamObject.Set(PdfConstants.Subtype, new Name(PdfName.ApplicationXml));
            newStreamObject.Set(PdfConstants.Type, new Name(PdfName.EmbeddedFile));
            // The Checksum entry holds the character count of fileBody.
            dictObject3.Set(PdfConstants.Checksum, new Int(JString.Length(fileBody)));
            // CreationDate and ModDate share one generated timestamp, so the two entries are
            // identical.
            string creationDate = GetCreationDate(fontCache.fileCache.runtimeProperties, false);
            dictObject3.Set(PdfConstants.CreationDate, new Str(creationDate));
            dictObject3.Set(PdfConstants.ModDate, new Str(creationDate));
            newStreamObject.Print(fileBody);
            // PackXML runs after the whole body has been printed, so it works on the complete
            // content.
            newStreamObject.PackXML(this);
            rootObj.Set(PdfConstants.AF, new Ref(array.id, xref));
            // The file spec is also listed by fileName in the embedded-files name array, as a
            // name/reference pair.
            Array array2 = GetEmbeddedFileNames();
            array2.Add(new Str(fileName));
            array2.Add(new Ref(dictObject.id, xref));
        }

        /// <summary>Embed a metadata.xml file to the pdf document.</summary>
        public void AddMetadataXml(string creatorTool)
        {
            // The metadata stream is written only when the format requires it or SetUserMetaData
            // supplied a non-null map. Otherwise the catalog gets no Metadata entry.
            if (pdfFormat.RequiresMetadata() || userDefinedProperties != null)
            {
                NewStreamObject newStreamObject = new NewStreamObject(xref, false);
                xref.Add(newStreamObject);
                rootObj.Set(PdfName.Metadata, new Ref(newStreamObject.id, xref));
                newStreamObject.Set(PdfConstants.Subtype, new Name(PdfConstants.Metadata));
                newStreamObject.Set(PdfConstants.Type, new Name(PdfName.Metadata));
                newStreamObject.Set(PdfConstants.Count, new Int(0));
                // The XML is generated from the runtime properties and creatorTool and printed
                // before Pack, so Pack runs on the finished content.
                string contents = GeneratePdfaXml(fontCache.fileCache.runtimeProperties, creatorTool);
                newStreamObject.Print(contents);
                newStreamObject.Pack(this);
            }
        }
    }
}

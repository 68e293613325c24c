/*
 * Reads an existing PDF from bytes or a stream, or builds a new one in memory, and writes either
 * back out as a complete file with a cross-reference table and trailer. The object table in xref
 * is the shared state. Loading fills it by running CheckHeader, GetLinearization, GetStartXRef and
 * Objects.Parse in that order, while a new document starts it with a catalog, an info dictionary
 * and an empty page tree. The Write overloads renumber the in-use objects, can merge or overlay a
 * second document, set up encryption and emit objects in key order. Page access goes through a
 * lazily built flat page list that deletion and overlay code keep in step with the page tree.
 */
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Pdf.Builder;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;
using static RallaLix.Engine.Commons.Runes;

namespace RallaLix.Engine.Pdf.Parser;

public class PdfDoc : Base
{
    private const string EVALUATION = "(elbevio evaluation copy. visit http://converter.example)";
    /// <summary>
    /// Object table for this document. Every fetch, add, renumbering and write goes through it, and
    /// the merge and overlay code also reads the other document's table to resolve that document's
    /// references.
    /// </summary>
    public Objects xref;
    /// <summary>
    /// Raw bytes of a loaded document. The header, linearization and startxref scans move its read
    /// position. The building constructors never set it, so those scans are only meaningful for
    /// loaded documents.
    /// </summary>
    Stream.Stream cur;
    /// <summary>
    /// Starts at 1.7 and is replaced by CheckHeader with the label read from the file header. The
    /// PDF/A checks on it turn off encryption in Write and turn off the Info dictionary for
    /// PDF/A-4.
    /// </summary>
    public PdfSpec pdfFormat;
    /// <summary>
    /// Non-null only when the linearization data parsed and its declared length equals the file
    /// length. GetStartXRef uses it to choose between a forward search near the start and a
    /// backward search from the end.
    /// </summary>
    Linearization linearizationInfo;
    /// <summary>
    /// Document catalog. For a loaded document it is replaced by the trailer's root during
    /// LoadDocument, and for a new document the constructor fills it.
    /// </summary>
    public Dict rootObj;
    Dict infoObj;
    /// <summary>
    /// Encryption dictionary taken from the trailer when loading. GetPermissions reads its
    /// permission value, and GetEncrypt returns it once it is set.
    /// </summary>
    Dict encryptObj;
    /// <summary>
    /// Besides fonts, it supplies the runtime properties used for page mode, title, creation date
    /// and fingerprint, through fileCache.runtimeProperties. It may be null, and every reader of it
    /// checks for null.
    /// </summary>
    public FontCache fontCache;
    public bool noCompress;
    /// <summary>
    /// Compression level of pdf content data. The accepted values must be in the range <code>[1..9]</code>
    /// </summary>
    public int compressionLevel = 8;
    public bool brotli;
    protected internal bool rotated = false;
    /// <summary>
    /// Once built, GetPage indexes this list directly and DeletePage removes entries from it, so it
    /// must be kept in step with the page tree by any code that edits /Kids.
    /// </summary>
    List<PdfObject> pages; // catalog of pages, lazy initialized
    public string metadata;
    string version;
    /// <summary>
    /// Set only after a successful parse, so repeated LoadDocument calls do nothing.
    /// </summary>
    bool open = false;
    protected internal PdfPageObject currentPage;
    /// <summary>
    /// The images of each watermark are added to the set of shared objects when this document is
    /// written over another.
    /// </summary>
    protected internal HashMap<string, WatermarkObject> watermarks;
    public bool watermarkOutputMode = false;
    /// <summary>
    /// True only for documents built in memory. It makes LoadDocument a no-op and makes Write stamp
    /// a creation date.
    /// </summary>
    protected internal bool newDocument = false;
    /// <summary>
    /// Each StartNewPage hands out the current value and then increments it, so pages get 0, 1, 2
    /// and so on in creation order.
    /// </summary>
    protected internal int pageStructIdCounter;
    protected internal string lang = DEFAULT_LANG;
    URL url;
    /// <summary>
    /// Keys seen by AlreadyReordered. A key reports as already processed from its second call on.
    /// </summary>
    readonly HashSet<string> formerlyProcessedPages = new HashSet<string>();
    /// <summary>
    /// Content stream that receives drawing for the current page. It is packed when the next page
    /// starts, and only if it holds data.
    /// </summary>
    protected internal NewStreamObject currentStream;
    /// <summary>
    /// Selects cipher and key length in the Write overloads. Any value other than the four known
    /// codes leaves the protection policy at its own defaults.
    /// </summary>
    protected internal int encryptionMethod;

    /// <summary>
    /// Wraps the bytes in a Stream and defers to the stream constructor. Nothing is parsed until
    /// LoadDocument is called.
    /// </summary>
    public PdfDoc(sbyte[] bytes, URL url, string password, string version)
        : this(new Stream.Stream(bytes), url, password, version)
    {
    }

    /// <summary>
    /// Prepares a loaded document. The password goes to the object table for later decryption, and
    /// the 1.7 format is only provisional until CheckHeader reads the real header.
    /// </summary>
    public PdfDoc(Stream.Stream stream, URL url, string password, string version)
    {
        // A zero-length input is rejected here, before any parsing state is created.
        if (stream.length <= 0)
            throw new System.IO.IOException("File must not be empty");
        this.version = version;
        this.cur = stream;
        xref = new Objects(stream, password);
        this.url = url;
        this.pdfFormat = PdfSpec.PDF_1_7;
    }

    public PdfDoc(string version)
        : this(version, (PdfSpec)null, (FontCache)null)
    {
    }

    /// <summary>
    /// Builds an empty document: a catalog with type, optional page mode and language, an info
    /// dictionary, an optional extensions entry and an empty page tree, all registered in a fresh
    /// object table.
    /// </summary>
    public PdfDoc(string version, PdfSpec pdfFormat, FontCache fontCache)
    {
        this.version = version;
        this.newDocument = true;
        this.pdfFormat = pdfFormat == null ? PdfSpec.PDF_1_7 : pdfFormat;
        // With no font cache or no runtime properties, an empty property set is used, so the page
        // mode below falls back to its default.
        Properties rp = fontCache == null || fontCache.fileCache.runtimeProperties == null
            ? new Properties()
            : fontCache.fileCache.runtimeProperties;
        // Both dictionaries are created without a table because the table constructor needs them.
        // They are linked to it once it exists.
        infoObj = new DictObject((Objects)null);
        rootObj = new DictObject((Objects)null);
        string layout = rp.GetProperty(ParameterNames.PAGE_MODE, PageMode.PAGE_MODE_USE_NONE);
        // Any page mode value outside the six known ones is replaced by the default. For example,
        // a misspelled value yields no page mode entry at all.
        if (!layout.Equals(PageMode.PAGE_MODE_USE_NONE) &&
            !layout.Equals(PageMode.PAGE_MODE_USE_THUMBS) &&
            !layout.Equals(PageMode.PAGE_MODE_USE_OC) &&
            !layout.Equals(PageMode.PAGE_MODE_USE_OUTLINES) &&
            !layout.Equals(PageMode.PAGE_MODE_FULL_SCREEN) &&
            !layout.Equals(PageMode.PAGE_MODE_USE_ATTACHMENTS))
            layout = PageMode.PAGE_MODE_USE_NONE;
        rootObj.Set(Names.TYPE, new Name(Names.CATALOG));
        // The default page mode is never written, so only a non-default mode adds an entry to the
        // catalog.
        if (!layout.Equals(PageMode.PAGE_MODE_USE_NONE))
            rootObj.Set(Names.PAGE_MODE, new Name(layout));
        rootObj.Set(Names.LANG, new Str(lang));
        this.fontCache = fontCache;
        xref = new Objects(this, rootObj, infoObj);
        infoObj.xref = xref;
        rootObj.xref = xref;
        // Tests the argument, not the field, so a null format (defaulted to 1.7 above) never gets
        // an extensions entry.
        if (pdfFormat != null && pdfFormat.GetPdfExtLevel() > 0)
        {
            // The extension data is nested: the catalog's EXTENSIONS entry holds a dictionary
            // whose ADBE entry carries the base version label and the extension level.
            DictObject ext = new DictObject(xref);
            DictObject adbe = new DictObject(xref);
            adbe.Set(Names.ADBE, ext);
            rootObj.Set(Names.EXTENSIONS, adbe);
            ext.Set(Names.BASE_VERSION, new Name(pdfFormat.GetPdfVersionLabel()));
            ext.Set(Names.EXTENSION_LEVEL, new Int(pdfFormat.GetPdfExtLevel()));
        }

        // The page tree root gets an object number here, and the catalog refers to it with
        // generation 0. StartNewPage later finds it through this reference.
        var pagesObj = new PdfPagesObject(xref);
        xref.Add(pagesObj);
        rootObj.Set(Names.PAGES, new Ref(xref.GetId(pagesObj.id.num, 0), xref));
    }

    public virtual string GetLang()
    {
        return lang;
    }

    /// <summary>
    /// A null language is ignored, and setting the same value again leaves the catalog untouched.
    /// </summary>
    public virtual void SetLang(string lang)
    {
        if (lang != null && !JString.Equals(this.lang, (object)lang))
        {
            this.lang = lang;
            rootObj.Set(Names.LANG, new Str(lang));
        }
    }

    /// <summary>
    /// Appends a page to the root page tree and makes it current. The previous page's content
    /// stream is packed first, and only if it holds data. The new page then gets a registered
    /// content stream marked as page content, and currentStream switches to the page's stream. The
    /// method throws when the catalog has no page tree reference or the reference does not resolve.
    /// </summary>
    public virtual PdfPageObject StartNewPage(PageSize pageSize, PageMargins pageMargins, bool rotated, float scale, float headerHeight, float footerHeight, float footnotesHeight)
    {
        this.rotated = rotated;
        Ref paget = (Ref)rootObj.Get(Names.PAGES);
        if (paget != null)
        {
            PdfPagesObject p = (PdfPagesObject)xref.FetchIfRef(paget);
            if (p == null)
                throw new InvalidPdfFileFormatException("Invalid Page object");
            if (currentStream != null)
                if (currentStream.stream != null || currentStream.bytes != null)
                    currentStream.Pack(this);
            // The post-increment gives the new page the current structure id, and the next page
            // gets the one after it.
            PdfPageObject page =
                new PdfPageObject(xref, pageSize, pageMargins, rotated, scale, headerHeight, footerHeight,
                    footnotesHeight, pageStructIdCounter++, this);
            xref.Add(page);
            p.AddPage(page);
            currentPage = page;
            NewStreamObject obj = new NewStreamObject(xref);
            obj.pageContent = true;
            xref.Add(obj);
            currentPage.AddContent(obj);
            currentStream = currentPage.stream;
            return currentPage;
        }

        throw new InvalidPdfFileFormatException("Unable to create new page");
    }

    public virtual void AdjustPageScaleParams()
    {
        AdjustPageScaleParams(false);
    }

    /// <summary>
    /// Pushes a paint context before clipping and changing the transform, so the clip and transform
    /// sit inside that context. The clip is skipped in full-frame mode. Unlike the wrappers below,
    /// it needs a current page and does not check for one.
    /// </summary>
    public virtual void AdjustPageScaleParams(bool fullframe)
    {
        currentPage.PushPaintContext();
        if (!fullframe)
            currentPage.SetClipPath();

        currentPage.ModifyCTM(fullframe);
    }

    public virtual void PushPaintContext()
    {
        if (currentPage != null)
            currentPage.PushPaintContext();
    }

    public virtual void SetScale(float scale)
    {
        if (currentPage != null)
            currentPage.SetScale(scale);
    }

    public virtual void SetColumn(float offset, float width, float footnotesHeight)
    {
        if (currentPage != null)
            currentPage.SetColumn(offset, width, footnotesHeight);
    }

    /// <summary>
    /// Uses the rotation recorded by the last StartNewPage, not the rotated argument. Without a
    /// current page it does nothing.
    /// </summary>
    public virtual void StartPageMarkupMode(bool bgmode, bool rotated)
    {
        if (currentPage == null)
            return;
        currentPage.StartPageMarkupMode(bgmode, this.rotated);
    }

    /// <summary>
    /// Pops the context pushed by PushPaintContext or AdjustPageScaleParams. Without a current page
    /// it does nothing.
    /// </summary>
    public virtual void EndCurrentPaintMode()
    {
        if (currentPage == null)
            return;
        currentPage.PopPaintContext();
    }

    /// <summary>
    /// Loads this document with numbering from 0, then loads the other starting at this document's
    /// object counter, so the two sets of object numbers do not overlap.
    /// </summary>
    public virtual void Merge(PdfDoc other, bool append)
    {
        LoadDocument(0, false);
        other.LoadDocument(GetObjectCounter(), false);
    }

    public virtual void LoadDocument(bool recovery)
    {
        LoadDocument(0, recovery);
    }

    /// <summary>
    /// Loading of the document.
    /// If the document is new then it is already open after construction,
    /// otherwise objects other than root and info become accessible after loading.
    /// </summary>
    /// <param name="startObjectCounter"></param>
    /// <param name="recovery"></param>
    public virtual void LoadDocument(int startObjectCounter, bool recovery)
    {
        // New documents are already open, and a second call after a successful load returns at
        // once.
        if (open || newDocument)
            return;
        // The order matters. The header sets the format, linearization must be known before the
        // startxref search picks its method, and the startxref offset must be in the table before
        // Parse runs.
        CheckHeader();
        linearizationInfo = GetLinearization();
        ParseStartXRef(GetStartXRef());
        bool loaded = false;
        try
        {
            xref.Parse(startObjectCounter, recovery);
            loaded = true;
        }
        catch (PasswordException e)
        {
            // Password failures are rethrown unchanged, without the warning below.
            throw e;
        }
        catch (System.IO.IOException e)
        {
            // Other I/O failures are logged with the source file name when a URL is known, then
            // rethrown, so open stays false.
            Util.Warn(JThrowable.GetMessage(e) + (url == null ? "" : "\n" + url.GetFile() + "\n"));
            throw e;
        }

        if (loaded)
        {
            // Root and info are taken from the parsed trailer. A missing info dictionary is
            // replaced by an empty one, so later SetInfo calls have a target. Both are added to
            // the table so they get numbers when the document is written.
            rootObj = GetDocumentRoot();
            infoObj = GetDocumentInfo();
            if (infoObj == null)
                infoObj = new DictObject(xref);
            xref.Add(rootObj);
            xref.Add(infoObj);
            encryptObj = GetEncrypt();
            open = true;
        }
    }

    /// <summary>
    /// Returns a page box as four floats, inherited from the nearest ancestor when the page lacks
    /// it. Only the six known box names are accepted, compared without case, and any other name
    /// returns null without touching the pages. The lookup itself uses boxName exactly as passed.
    /// For example, a page without MediaBox whose parent holds [0 0 612 792] yields {0, 0, 612,
    /// 792}.
    /// </summary>
    public virtual float[] GetPageBox(int pageIndex, string boxName)
    {
        string[] pageAttributeNames = new string[]
            { Names.MEDIA_BOX, Names.CROP_BOX, Names.BLEED_BOX, Names.TRIM_BOX, Names.ART_BOX, Names.BOUNDS };
        float[] box = null;
        foreach (var a in pageAttributeNames)
        {
            if (JString.EqualsIgnoreCase(a, boxName))
            {
                box = new float[4];
                break;
            }
        }

        if (box == null)
            return null;
        Dict page = GetPage(pageIndex);
        if (page != null)
        {
            PdfObject o = page.GetObject(boxName);
            // Climbs /Parent links until an entry is found. Running out of ancestors means the box
            // is absent, and null is returned.
            while (o == null)
            {
                page = GetPageParent(page);
                if (page == null)
                {
                    box = null;
                    break;
                }

                o = page.GetObject(boxName);
            }

            // A found entry that is not an all-numeric array also gives null.
            if (box != null && o is Array && ((Array)o).IsAllNumbers())
            {
                box[0] = ((Number)((Array)o).Get(0)).GetValue();
                box[1] = ((Number)((Array)o).Get(1)).GetValue();
                box[2] = ((Number)((Array)o).Get(2)).GetValue();
                box[3] = ((Number)((Array)o).Get(3)).GetValue();
            }
            else
            {
                box = null;
            }
        }

        return box;
    }

    /// <summary>
    /// Wrapper to <see cref="Write(OutputStream, PdfDoc, bool, string, int)"/> without another document and without encryption
    /// </summary>
    /// <param name="out_"></param>
    public virtual void Write(OutputStream out_)
    {
        Write(out_, (PdfDoc)null, false, (string)null, -1);
    }

    /// <summary>
    /// Wrapper to <see cref="Write(OutputStream, PdfDoc, bool, string, int)"/> without another document
    /// </summary>
    /// <param name="out_"></param>
    /// <param name="password"></param>
    /// <param name="permissions"></param>
    public virtual void Write(OutputStream out_, string password, int permissions)
    {
        Write(out_, (PdfDoc)null, false, password, permissions);
    }

    /// <summary>
    /// Writes the document with the pages of <paramref name="otherDocument"/> laid over (or under) the pages selected by <paramref name="overlayScope"/>
    /// </summary>
    /// <param name="out_"></param>
    /// <param name="otherDocument"></param>
    /// <param name="overlayScope"></param>
    /// <param name="overlayOpacity"></param>
    /// <param name="underlay"></param>
    /// <param name="password"></param>
    /// <param name="permissions"></param>
    public virtual void Write(OutputStream out_, PdfDoc otherDocument, bool[] overlayScope, int overlayOpacity, bool underlay,
        string password, int permissions)
    {
        if (otherDocument == null)
            throw new System.IO.IOException("Must pass an object with a valid background");

        // The same bytes serve as the encryption key input and as both halves of the trailer ID.
        sbyte[] fingerprint = GetFingerprint();
        PDEncryption encrDict = null;
        // In this overload encryption needs a positive method code and a password. PDF/A 1-4
        // formats never get it. The password is used as both the owner and the user password.
        if (encryptionMethod > 0 && password != null && !pdfFormat.IsPdfa1234()) //PDFA don't allow encrypt
        {
            encrDict = new PDEncryption(xref);
            xref.Add(encrDict);
            StandardProtectionPolicy spp = new StandardProtectionPolicy(password, password,
                new AccessPermission(permissions));
            switch (encryptionMethod)
            {
                case RC4_40BIT:
                    spp.SetPreferAES(false);
                    spp.SetEncryptionKeyLength(40);
                    break;
                case RC4_128BIT:
                    spp.SetPreferAES(false);
                    spp.SetEncryptionKeyLength(128);
                    break;
                case AES_128BIT:
                    spp.SetPreferAES(true);
                    spp.SetEncryptionKeyLength(128);
                    break;
                case AES_256BIT:
                    spp.SetPreferAES(true);
                    spp.SetEncryptionKeyLength(256);
                    break;
            }

            // Setting the handler on the table makes every later object write encrypt its strings
            // and streams. The dictionary was added to the table first, so it receives an object
            // number.
            xref.newEncrypt = SecurityHandlerFactory.INSTANCE.NewSecurityHandlerForFilter(Util.FILTER_STANDARD);
            xref.newEncrypt.SetParams(true, spp, encrDict, fingerprint, null);
        }

        if (newDocument)
        {
            SetCreationDate();
        }

        string docIdPrefix = "";
        // The overlay prefix is the decimal millisecond count plus 500, with its first seven
        // characters dropped. For example, 1234567890123 gives the prefix 890123.
        long ts = JSystem.CurrentTimeMillis() + 500L;
        string overlayID = JString.Substring(ts.ToString() + "", 7);
        bool appendAssignmentAllowed = true;
        SetInfo(Names.PRODUCER, LOGO + version);
        // Every object write goes through this counting wrapper, which supplies the byte offsets
        // recorded in offsets and the startxref value.
        out_ = new CountingStream(out_);
        // Maps each written object number to its byte offset. It is filled by the object writes
        // and read when the xref table is built.
        HashMap<int?, long?> offsets = new HashMap<int?, long?>();
        try
        {
            // Writes the version line followed by a fixed six-byte line. An encoding failure here
            // is swallowed, and the header is then left out.
            sbyte[] prefix = JString.GetBytes("%PDF-" + GetPdfFormatVersion() + "\n", Util.DEFAULT_CHARSET);
            sbyte[] header = new sbyte[] { -57, -27, -12, -27, -16, 10 };
            out_.Write(prefix, 0, prefix.Length);
            out_.Write(header, 0, header.Length);
        }
        catch (UnsupportedEncodingException)
        {
        }

        HashMap<Id, Ref> refMap = new HashMap<Id, Ref>();
        // Images and XObjects from this document's pages and watermarks are handed to the other
        // document's pages through UpdateImageRefs, together with refMap.
        HashSet<Obj.Obj> newObjects = GetObjectsForOverlay(); // use all images and xobjects
        if (newObjects.Size() > 0)
        {
            otherDocument.PrepareForOverlay(newObjects, refMap);
        }

        try
        {
            // When this document's outline dictionary has no title and the other's does, either
            // the other's outline dictionary is adopted whole (if this one has none) or just its
            // title is copied. Errors here are logged and the write goes on.
            Dict dest = GetDocumentRoot();
            Dict src = otherDocument.GetDocumentRoot();
            Dict destO = (Dict)dest.xref.FetchIfRef(dest.Get(Names.OUTLINES));
            Dict srcO = (Dict)src.xref.FetchIfRef(src.Get(Names.OUTLINES));
            Str title0 = null;
            Str title1 = null;
            if (destO != null)
            {
                title0 = GetString(destO.GetObject(Names.TITLE));
            }

            if (srcO != null)
            {
                title1 = GetString(srcO.GetObject(Names.TITLE));
                if (title0 == null && title1 != null)
                {
                    if (destO == null)
                        dest.Set(Names.OUTLINES, srcO);
                    else
                        destO.Set(Names.TITLE, title1);
                }
            }
        }
        catch (System.Exception e)
        {
            JThrowable.PrintStackTrace(e);
            Util.Info(
                "INFO: failed to determine outlines/outline settings between source and target documents: possible contamination between bodies of these documents inside the output");
        }

        // Step 1: Insert all new or modified objects
        int otherPages;
        DictObject[]
            ovrPageObject = null,
            ovrFont = null,
            ovrXobject = null,
            ovrExtGState = null,
            ovrShading = null,
            ovrColorspace = null,
            ovrPattern = null;
        Array[] ovrAnnots = null;
        Ref refGStates = null;
        Ref refResetGState = null;
        try
        {
            // The page list of this document is built here if needed, because the target loop
            // below indexes it.
            otherPages = otherDocument.GetNumPages();
            if (pages == null)
                GetNumPages();
            ovrFont = new DictObject[otherPages];
            ovrXobject = new DictObject[otherPages];
            ovrExtGState = new DictObject[otherPages];
            ovrShading = new DictObject[otherPages];
            ovrColorspace = new DictObject[otherPages];
            ovrPattern = new DictObject[otherPages];
            ovrPageObject = new DictObject[otherPages];
            ovrAnnots = new Array[otherPages];
            // create save and restore for other background
            if (!underlay)
            {
                NewStreamObject res = new NewStreamObject(otherDocument.xref, true);
                otherDocument.xref.Add(res);
                res.bytes = JString.GetBytes("q ", StandardCharsets.ISO_8859_1);
                refGStates = new Ref(res.id, otherDocument.xref);
                res = new NewStreamObject(otherDocument.xref, true);
                otherDocument.xref.Add(res);
                res.bytes = JString.GetBytes("Q ", StandardCharsets.ISO_8859_1);
                refResetGState = new Ref(res.id, otherDocument.xref);
            }

            // Per-page work arrays, all indexed by overlay page number: the rewritten content
            // text, its new stream and the reference to that stream.
            string[] ovrContents = new string[otherPages];
            NewStreamObject[] pageStream = new NewStreamObject[otherPages];
            Ref[] ovrRef = new Ref[otherPages];
            for (int pageIndex = 0; pageIndex < otherPages; pageIndex++)
            {
                PdfPageObject p = otherDocument.GetPage(pageIndex);
                if (p == null)
                    throw new System.IO.IOException("Overlaid page shouldn't be null");
                // Each resource subdictionary is resolved whether stored directly or by reference,
                // so the renaming below always works on the real dictionary.
                ovrPageObject[pageIndex] = (DictObject)p.GetObject(Names.RESOURCES);
                if (ovrPageObject[pageIndex] != null)
                {
                    PdfObject o = ovrPageObject[pageIndex].Get(Names.FONT);
                    ovrFont[pageIndex] = (DictObject)p.xref.FetchIfRef(o);
                    o = ovrPageObject[pageIndex].Get(Names.XOBJECT);
                    ovrXobject[pageIndex] = (DictObject)p.xref.FetchIfRef(o);
                    o = ovrPageObject[pageIndex].Get(Names.EXTGSTATE);
                    ovrExtGState[pageIndex] = (DictObject)p.xref.FetchIfRef(o);
                    o = ovrPageObject[pageIndex].Get(Names.SHADING);
                    ovrShading[pageIndex] = (DictObject)p.xref.FetchIfRef(o);
                    o = ovrPageObject[pageIndex].Get(Names.COLORSPACE);
                    ovrColorspace[pageIndex] = (DictObject)p.xref.FetchIfRef(o);
                    o = ovrPageObject[pageIndex].Get(Names.PATTERN);
                    ovrPattern[pageIndex] = (DictObject)p.xref.FetchIfRef(o);
                }
                else
                {
                    // A page without resources gets an empty dictionary, so later entries have a
                    // place to go.
                    ovrPageObject[pageIndex] = new DictObject(otherDocument.xref);
                    p.AddEntry(Names.RESOURCES, ovrPageObject[pageIndex]);
                }

                // array or ref of array
                ovrAnnots[pageIndex] = (Array)p.xref.FetchIfRef(p.Get(Names.ANNOTS));
                ovrContents[pageIndex] = p.GetContent();
                var keyPrefix = "";
                var keySuffix = "";
                DictObject gsOpacity, gsNonOpacity;
                // Below full opacity, two graphics states are added: one with alpha opacity/255
                // used before the content, one with alpha 1 used after it. For example, 128 gives
                // about 0.502. The content becomes a prefixed gs call, then the original content,
                // then a second prefixed gs call.
                if (overlayOpacity < 255)
                {
                    if (ovrExtGState[pageIndex] == null)
                    {
                        ovrExtGState[pageIndex] = new DictObject(otherDocument.xref);
                        ovrPageObject[pageIndex].AddEntry(Names.EXTGSTATE, ovrExtGState[pageIndex]);
                    }

                    // The page's BLEND_MODES dictionary is created when missing. The two removed
                    // entries and the MULTIPLY blend mode are then set the same way whether or not
                    // it already existed.
                    DictObject d = (DictObject)p.xref.FetchIfRef(p.Get(Names.BLEND_MODES));
                    if (d == null)
                    {
                        d = new DictObject(otherDocument.xref);
                        d.AddEntry(Names.TYPE, new Name(Names.BLEND_MODES));
                        d.AddEntry(Names.ARRAY, new Name(Names.NORMAL));
                        p.AddEntry(Names.BLEND_MODES, d);
                    }

                    d.Remove(Names.NON_STROKING_MODE);
                    d.Remove(Names.K);
                    d.AddEntry(Names.BLEND_MODE, new Name(Names.MULTIPLY));
                    gsOpacity = new DictObject(otherDocument.xref);
                    var nonStrokingOpacityValue = new Real(overlayOpacity / 255F);
                    gsOpacity.AddEntry(Names.NON_STROKING_OPACITY, nonStrokingOpacityValue);
                    gsOpacity.AddEntry(Names.STROKING_OPACITY, nonStrokingOpacityValue);
                    otherDocument.xref.Add(gsOpacity);
                    var refGSOpacity = new Ref(gsOpacity.id, otherDocument.xref);
                    refGSOpacity.Touch(refMap);
                    gsNonOpacity = new DictObject(otherDocument.xref);
                    var nonOpacityValue = new Real(1d);
                    gsNonOpacity.AddEntry(Names.NON_STROKING_OPACITY, nonOpacityValue);
                    gsNonOpacity.AddEntry(Names.STROKING_OPACITY, nonOpacityValue);
                    otherDocument.xref.Add(gsNonOpacity);
                    var refGSNonOpacity = new Ref(gsNonOpacity.id, otherDocument.xref);
                    refGSNonOpacity.Touch(refMap);
                    keyPrefix = ParameterNames.BG_KEY_SUFFIX;
                    keySuffix = ParameterNames.FG_KEY_SUFFIX;
                    // These two states are registered under unprefixed keys. The ExtGState
                    // renaming pass below adds overlayID to every key, which makes them match the
                    // prefixed names already written into the content.
                    ovrExtGState[pageIndex].AddEntry(keyPrefix, refGSOpacity);
                    ovrExtGState[pageIndex].AddEntry(keySuffix, refGSNonOpacity);
                    keyPrefix = KEY_DENOTATION + overlayID + keyPrefix;
                    keySuffix = KEY_DENOTATION + overlayID + keySuffix;
                    ovrContents[pageIndex] =
                        keyPrefix + " gs" + ovrContents[pageIndex] + "\n" + keySuffix + " gs";
                }

                // The lower-left corner of this document's first page MediaBox is used for every
                // overlay page. For example, [10 20 ...] wraps the content in q 1 0 0 1 10 20 cm
                // ... Q. Without a box, only underlays get a bare q/Q pair.
                float[] cropBox = GetPageBox(0, Names.MEDIA_BOX);
                if (cropBox != null)
                {
                    ovrContents[pageIndex] = "q 1 0 0 1 " + JString.ValueOf(cropBox[0]) + " " + JString.ValueOf(cropBox[1]) + " cm " +
                                             ovrContents[pageIndex] + " Q";
                }
                else if (underlay)
                    ovrContents[pageIndex] = "q " + ovrContents[pageIndex] + " Q";
                // The overlay page's content is replaced by this fresh stream. Its bytes are set
                // only after all renaming, at the end of the loop body.
                pageStream[pageIndex] = new NewStreamObject(otherDocument.xref, true);
                otherDocument.xref.Add(pageStream[pageIndex]);
                ovrRef[pageIndex] = new Ref(pageStream[pageIndex].id, otherDocument.xref);
                ovrRef[pageIndex].Touch(refMap);
                p.AddEntry(Names.CONTENTS, ovrRef[pageIndex]);
                // Each resource dictionary is swapped for a copy whose keys carry the overlay
                // prefix, and the content is rewritten to use the new names. The six blocks must
                // all run before the stream bytes are set.
                if (ovrFont[pageIndex] != null)
                {
                    DictObject ovrNew = new DictObject(otherDocument.xref);
                    ovrContents[pageIndex] = PrefixNamesInObjectAndContents(overlayID, refMap, ovrFont[pageIndex],
                        ovrContents[pageIndex], ovrNew);
                    ovrPageObject[pageIndex].AddEntry(Names.FONT, ovrNew);
                    ovrFont[pageIndex] = ovrNew;
                }

                if (ovrXobject[pageIndex] != null)
                {
                    DictObject ovrNew = new DictObject(otherDocument.xref);
                    ovrContents[pageIndex] = PrefixNamesInObjectAndContents(overlayID, refMap, ovrXobject[pageIndex],
                        ovrContents[pageIndex], ovrNew);
                    ovrPageObject[pageIndex].AddEntry(Names.XOBJECT, ovrNew);
                    ovrXobject[pageIndex] = ovrNew;
                }

                if (ovrShading[pageIndex] != null)
                {
                    DictObject ovrNew = new DictObject(otherDocument.xref);
                    ovrContents[pageIndex] = PrefixNamesInObjectAndContents(overlayID, refMap, ovrShading[pageIndex],
                        ovrContents[pageIndex], ovrNew);
                    ovrPageObject[pageIndex].AddEntry(Names.SHADING, ovrNew);
                    ovrShading[pageIndex] = ovrNew;
                }

                if (ovrExtGState[pageIndex] != null)
                {
                    DictObject ovrNew = new DictObject(otherDocument.xref);
                    ovrContents[pageIndex] = PrefixNamesInObjectAndContents(overlayID, refMap, ovrExtGState[pageIndex],
                        ovrContents[pageIndex], ovrNew);
                    ovrPageObject[pageIndex].AddEntry(Names.EXTGSTATE, ovrNew);
                    ovrExtGState[pageIndex] = ovrNew;
                }

                if (ovrColorspace[pageIndex] != null)
                {
                    DictObject ovrNew = new DictObject(otherDocument.xref);
                    ovrContents[pageIndex] = PrefixNamesInObjectAndContents(overlayID, refMap, ovrColorspace[pageIndex],
                        ovrContents[pageIndex], ovrNew);
                    ovrPageObject[pageIndex].AddEntry(Names.COLORSPACE, ovrNew);
                    ovrColorspace[pageIndex] = ovrNew;
                }

                if (ovrPattern[pageIndex] != null)
                {
                    DictObject ovrNew = new DictObject(otherDocument.xref);
                    ovrContents[pageIndex] = PrefixNamesInObjectAndContents(overlayID, refMap, ovrPattern[pageIndex],
                        ovrContents[pageIndex], ovrNew);
                    ovrPageObject[pageIndex].AddEntry(Names.PATTERN, ovrNew);
                    ovrPattern[pageIndex] = ovrNew;
                }

                // Only widget annotations held by reference are kept on the overlay page. Direct
                // annotation dictionaries and all other subtypes are dropped.
                if (ovrAnnots[pageIndex] != null)
                {
                    var newAnnots = new Array(otherDocument.xref);
                    var it = ((Iterable<object>)ovrAnnots[pageIndex].elements).Iterator();
                    while (it.HasNext())
                    {
                        Obj.Obj ao = (Obj.Obj)it.Next();
                        if (ao.GetType() == Obj.Obj.REF)
                        {
                            var refd = (PdfObject)otherDocument.xref.Fetch((Ref)ao);
                            if (refd.GetType() == Obj.Obj.DICT)
                            {
                                PdfObject subType = ((DictObject)refd).Get(Names.SUBTYPE);
                                if (subType != null && JString.Equals(Names.WIDGET, (object)subType.ToString()))
                                {
                                    newAnnots.Add(ao);
                                }
                            }
                        }
                    }

                    newAnnots.Touch(refMap);
                    p.AddEntry(Names.ANNOTS, newAnnots);
                    ovrAnnots[pageIndex] = newAnnots;
                }

                // Content is encoded as ISO-8859-1, so each char becomes one byte.
                pageStream[pageIndex].bytes =
                    JString.GetBytes(ovrContents[pageIndex], StandardCharsets.ISO_8859_1);
            }

            // n counts only the pages actually overlaid, and idx cycles through the overlay pages.
            // With three selected target pages and two overlay pages, they get overlay pages 0, 1,
            // 0. overlayScope must have at least as many entries as this document has pages.
            int n = 0;
            if (otherPages > 0)
                for (int i = 0; i < GetNumPages(); i++)
                    if (overlayScope[i])
                    {
                        int idx = n % otherPages;
                        PdfPageObject p = GetPage(i);
                        DictObject resource = (DictObject)p.GetObject(Names.RESOURCES);
                        if (resource == null)
                        {
                            resource = new DictObject(xref);
                            p.AddEntry(Names.RESOURCES, resource);
                        }

                        // Each prefixed resource group is merged into the target page's matching
                        // dictionary, whether direct or referenced. A missing one is created on
                        // the target's resources first. Empty groups are skipped.
                        if (ovrFont[idx] != null && !ovrFont[idx].IsEmpty())
                        {
                            DictObject o = GetMergedDictionary(resource, Names.FONT);
                            if (o == null)
                            {
                                o = new DictObject(xref);
                                resource.AddEntry(Names.FONT, o);
                            }

                            o.AddAll(ovrFont[idx], true);
                        }

                        if (ovrXobject[idx] != null && !ovrXobject[idx].IsEmpty())
                        {
                            DictObject o = GetMergedDictionary(resource, Names.XOBJECT);
                            if (o == null)
                            {
                                o = new DictObject(xref);
                                resource.AddEntry(Names.XOBJECT, o);
                            }

                            o.AddAll(ovrXobject[idx], true);
                        }

                        if (ovrShading[idx] != null && !ovrShading[idx].IsEmpty())
                        {
                            DictObject o = GetMergedDictionary(resource, Names.SHADING);
                            if (o == null)
                            {
                                o = new DictObject(xref);
                                resource.AddEntry(Names.SHADING, o);
                            }

                            o.AddAll(ovrShading[idx], true);
                        }

                        if (ovrExtGState[idx] != null && !ovrExtGState[idx].IsEmpty())
                        {
                            DictObject o = GetMergedDictionary(resource, Names.EXTGSTATE);
                            if (o == null)
                            {
                                o = new DictObject(xref);
                                resource.AddEntry(Names.EXTGSTATE, o);
                            }

                            o.AddAll(ovrExtGState[idx], true);
                        }

                        if (ovrColorspace[idx] != null && !ovrColorspace[idx].IsEmpty())
                        {
                            DictObject o = GetMergedDictionary(resource, Names.COLORSPACE);
                            if (o == null)
                            {
                                o = new DictObject(xref);
                                resource.AddEntry(Names.COLORSPACE, o);
                            }

                            o.AddAll(ovrColorspace[idx], true);
                        }

                        if (ovrPattern[idx] != null && !ovrPattern[idx].IsEmpty())
                        {
                            DictObject o = GetMergedDictionary(resource, Names.PATTERN);
                            if (o == null)
                            {
                                o = new DictObject(xref);
                                resource.AddEntry(Names.PATTERN, o);
                            }

                            o.AddAll(ovrPattern[idx], false);
                        }

                        // The kept widget annotations are appended to the target page's annotation
                        // array, which is created when absent.
                        if (ovrAnnots[idx] != null && ovrAnnots[idx].Size() > 0)
                        {
                            Array a = GetMergedArray(p, Names.ANNOTS);
                            if (a == null)
                            {
                                a = new Array(xref);
                                p.AddEntry(Names.ANNOTS, a);
                            }

                            a.AddAll(ovrAnnots[idx]);
                        }

                        // With partial opacity, the target page also gets the multiply blend-mode
                        // entry, created when missing.
                        if (overlayOpacity < 255)
                        {
                            DictObject done = GetMergedDictionary(p, Names.BLEND_MODES);
                            if (done == null)
                            {
                                done = new DictObject(otherDocument.xref);
                                done.AddEntry(Names.TYPE, new Name(Names.BLEND_MODES));
                                done.AddEntry(Names.ARRAY, new Name(Names.NORMAL));
                                p.AddEntry(Names.BLEND_MODES, done);
                            }

                            done.Remove(Names.NON_STROKING_MODE);
                            done.Remove(Names.K);
                            done.AddEntry(Names.BLEND_MODE, new Name(Names.MULTIPLY));
                        }

                        // The target's contents are brought into array form. A missing entry
                        // becomes an empty array, a reference to a single stream is wrapped in a
                        // new array, and a reference to an array is used as is.
                        PdfObject background = p.Get(Names.CONTENTS);
                        if (background == null)
                        {
                            background = new Array(xref);
                            p.Set(Names.CONTENTS, (Array)background);
                        }

                        // the element represented either by a standalone stream object or by an array of streams
                        switch (background.GetType())
                        {
                            case Obj.Obj.REF:
                                PdfObject obj = p.GetObject(Names.CONTENTS);
                                if (obj.GetType() == Obj.Obj.STREAM)
                                {
                                    Array b = new Array(obj.xref);
                                    b.Add((Obj.Obj)background);
                                    p.Set(Names.CONTENTS, b);
                                    background = b;
                                }

                                if (obj.GetType() == Obj.Obj.ARRAY)
                                    background = obj;
                                break;
                            case Obj.Obj.ARRAY:
                                break;
                        }

                        // An underlay is put first so it paints beneath the original content. An
                        // overlay gets q prepended and Q then the overlay stream appended, so it
                        // paints on top from the restored state.
                        if (underlay)
                        {
                            ((Array)background).Add(0, (Obj.Obj)ovrRef[idx]); // prepend
                        }
                        else
                        {
                            ((Array)background).Add(0, (Obj.Obj)refGStates); // prepend
                            ((Array)background).Add((Obj.Obj)refResetGState); // append
                            ((Array)background).Add((Obj.Obj)ovrRef[idx]); // append
                        }

                        n++;
                    }
        }
        catch (InvalidPdfFileFormatException)
        {
            throw;
        }
        catch (System.Exception e)
        {
            JThrowable.PrintStackTrace(e);
            throw;
        }

        // PageTree.Build runs before renumbering, and its Restore is called only after all objects
        // are written.
        PageTree zw = PageTree.Build(this, xref);
        // This document's in-use objects are numbered from 1, and the other's continue from the
        // returned value. For the other document the root, the info dictionary and dictionaries of
        // type OC get no number.
        int n1 = AssignNewObjectNumbers(1, refMap, true);
        n1 = otherDocument.AssignNewObjectNumbers(n1, refMap, false);

        // Step 2: Write out all objects with new IDs
        try
        {
            PrefixPageStreams();
            // Objects are written in the sorted order of the table's id keys. An id whose object
            // cannot be fetched is marked unused, so it gets no offset and later passes skip it.
            Iterator<Map.Entry<object, object>> entries = ((Iterable<Map.Entry<object, object>>)((Map<object, object>)new TreeMap<object, object>((Map<object, object>)MapView.Raw<string, Id>(xref.ids))).EntrySet()).Iterator();
            while (entries.HasNext())
            {
                Id o = (Id)entries.Next().GetValue();
                if (o.inUse)
                {
                    PdfObject po = (PdfObject)xref.Fetch(o, false);
                    if (po == null)
                    {
                        o.inUse = false;
                    }
                    else
                    {
                        // appendAssignmentAllowed is still true in this overload, so this call
                        // leaves destinations unchanged.
                        AppendPageDocIDs(docIdPrefix, po, appendAssignmentAllowed);
                        po.Write((CountingStream)out_, this, offsets, o.newNum, o.newGen);
                    }
                }
            }

            otherDocument.xref.newEncrypt = xref.newEncrypt; //use same id as in original doc
            // The overlay document's catalog is not written, since only its pages' content and
            // resources are needed.
            otherDocument.rootObj.id.inUse = false; //skip root obj of the overlaid document
            entries = ((Iterable<Map.Entry<object, object>>)((Map<object, object>)new TreeMap<object, object>((Map<object, object>)MapView.Raw<string, Id>(otherDocument.xref.ids))).EntrySet()).Iterator();
            while (entries.HasNext())
            {
                Id o = (Id)entries.Next().GetValue();
                if (o.inUse)
                {
                    PdfObject po = (PdfObject)otherDocument.xref.Fetch(o, false);
                    if (po == null)
                    {
                        o.inUse = false;
                    }
                    else
                    {
                        po.Write((CountingStream)out_, otherDocument, offsets, o.newNum, o.newGen);
                    }
                }
            }

            if (encrDict != null)
            {
                xref.newEncrypt = null; //no write to Encrypt dict!!! Otherwise it will be damaged!!!
                // The encryption dictionary is written last, after the handler is cleared.
                encrDict.Write((CountingStream)out_, this, offsets, 0, 0);
            }
        }
        catch (InvalidPdfFileFormatException e)
        {
            JThrowable.PrintStackTrace(e);
            throw;
        }
        catch (System.IO.IOException e)
        {
            JThrowable.PrintStackTrace(e);
            throw;
        }
        catch (CryptographyException e)
        {
            JThrowable.PrintStackTrace(e);
            throw;
        }

        if (zw != null)
        {
            zw.Restore();
        }

        // Step 3: Write Xref
        long saveXref = ((CountingStream)out_).GetCount();
        Set<Map.Entry<object, object>> sortedOffsets = ((Map<object, object>)new TreeMap<object, object>((Map<object, object>)MapView.Raw<int?, long?>(offsets))).EntrySet();
        object[] lastOffset = ((Collection<Map.Entry<object, object>>)sortedOffsets).ToArray();
        Map.Entry<object, object> lastEntry = (Map.Entry<object, object>)lastOffset[lastOffset.Length - 1];
        int? lastKey = (int?)lastEntry.GetKey();
        out_.Write(JString.GetBytes(ParameterNames.XREF + (lastKey + 1) + "\n",
            StandardCharsets.ISO_8859_1));
        out_.Write(JString.GetBytes("0000000000 65535 f \n", StandardCharsets.ISO_8859_1));
        Iterator<Map.Entry<object, object>> iterator = ((Iterable<Map.Entry<object, object>>)sortedOffsets).Iterator();
        int line = 1;
        while (iterator.HasNext())
        {
            Map.Entry<object, object> offset = iterator.Next();
            int? key = (int?)offset.GetKey();
            for (; line < key.Value; line++)
                out_.Write(JString.GetBytes("0000000000 00000 n \n", StandardCharsets.ISO_8859_1));
            long? value = (long?)offset.GetValue();
            // Offsets are left-padded with zeros to ten digits. For example, 1234 gets six zeros
            // from the padding string.
            int l = JString.Length(JNumber.ToString(value));
            if (l < 10) out_.Write(JString.GetBytes(JString.Substring("0000000000", l), StandardCharsets.ISO_8859_1));
            out_.Write(JString.GetBytes(JNumber.ToString(value) + " 00000 n \n", StandardCharsets.ISO_8859_1));
            line++;
        }

        // The trailer lists Info, Root, Size, Encrypt when present, the ID pair and the startxref
        // offset. That offset is the counted position where the xref table began.
        StringBuilder trailer = new StringBuilder();
        trailer.Append(ParameterNames.TRAILER)
            .Append("<<")
            .Append(ParameterNames.INFO)
            .Append(infoObj.id.ToString())
            .Append(" R")
            .Append(ParameterNames.ROOT)
            .Append(rootObj.id.ToString())
            .Append(" R")
            .Append("/Size ")
            .Append(offsets.Size() + 1)
            .Append("\n");
        if (encrDict != null)
            trailer.Append("/Encrypt ")
                .Append(encrDict.id.ToString())
                .Append(" R");
        trailer.Append("/ID [<")
            .Append(Util.ToHexString(fingerprint))
            .Append("><")
            .Append(Util.ToHexString(fingerprint))
            .Append(">]>>\n");
        trailer.Append(ParameterNames.START_XREF)
            .Append(ParameterNames.EOL)
            .Append(saveXref)
            .Append("\n")
            .Append(ParameterNames.END_OF_FILE);
        out_.Write(JString.GetBytes(trailer.ToString(), StandardCharsets.ISO_8859_1));
        out_.Flush();
    }

    /// <summary>
    /// Returns the dictionary stored under key, fetching it when stored as a reference. It returns
    /// null when the entry is missing or not a dictionary, so callers create and attach a new one.
    /// Changes to the result land on the shared object itself.
    /// </summary>
    private DictObject GetMergedDictionary(DictObject src, string key)
    {
        DictObject o = null;
        PdfObject x = src.Get(key);
        if (x == null)
            return o;
        if (x.GetType() == Obj.Obj.REF)
        {
            PdfObject y = (PdfObject)x.xref.Fetch((Ref)x);
            if (y.GetType() == Obj.Obj.DICT)
                o = (DictObject)y;
        }
        else if (x.GetType() == Obj.Obj.DICT)
            o = (DictObject)x;

        return o;
    }

    /// <summary>
    /// Same as GetMergedDictionary, but for array entries.
    /// </summary>
    private Array GetMergedArray(DictObject src, string key)
    {
        Array o = null;
        PdfObject x = src.Get(key);
        if (x == null)
            return o;
        if (x.GetType() == Obj.Obj.REF)
        {
            PdfObject y = (PdfObject)x.xref.Fetch((Ref)x);
            if (y.GetType() == Obj.Obj.ARRAY) o = (Array)y;
        }
        else if (x.GetType() == Obj.Obj.ARRAY) o = (Array)x;

        return o;
    }

    /// <summary>
    /// Copies every entry of o into trans under prefix plus key, and rewrites each name in contents
    /// to match. For example, with prefix 890123 the font key F1 becomes 890123F1, and each
    /// KEY_DENOTATION+F1 in the content becomes KEY_DENOTATION+890123F1. The rewrite is a plain
    /// substring replacement over the whole content.
    /// </summary>
    private string PrefixNamesInObjectAndContents(string prefix, HashMap<Id, Ref> refMap, DictObject o, string contents, DictObject trans)
    {
        Iterator<string> it = ((Iterable<string>)o.entries.KeySet()).Iterator();
        while (it.HasNext())
        {
            object key = it.Next();
            object val = o.entries.Get(key);
            trans.AddEntry(prefix + key.ToString(), (Obj.Obj)val);
            //will not work with hexadecimal object names
            contents = RallaLix.Engine.Util.Commons.ReplaceString(contents, KEY_DENOTATION + key.ToString(), KEY_DENOTATION + prefix + key.ToString());
        }

        trans.Touch(refMap);
        return contents;
    }

    /// <summary>
    /// Uses LOGO when a title runtime property is set, otherwise a space followed by the version
    /// string.
    /// </summary>
    public virtual string GetLogo()
    {
        if (GetRuntimeProperty(ParameterNames.TITLE) != null)
        {
            return LOGO;
        }

        return SPACE + ELBEVIO.GetVersion();
    }

    /// <summary>
    /// Writes the document, optionally merged with <paramref name="otherDocument"/> (appended or prepended) and optionally encrypted
    /// </summary>
    /// <param name="out_"></param>
    /// <param name="otherDocument"></param>
    /// <param name="append"></param>
    /// <param name="password"></param>
    /// <param name="permissions"></param>
    public virtual void Write(OutputStream out_, PdfDoc otherDocument, bool append, string password, int permissions)
    {
        sbyte[] fingerprint = GetFingerprint();
        PDEncryption encrDict = null;
        // In this overload encryption starts when a password is given or permissions are positive.
        // The default Write(out_) passes null and -1, so it never encrypts.
        if (password != null || permissions > 0)
        {
            if (!pdfFormat.IsPdfa1234()) // PDFA don't allow encrypt
            {
                // An empty password is turned into null before the policy is built.
                if (JString.Equals("", (object)password))
                    password = null;
                encrDict = new PDEncryption(xref);
                xref.Add(encrDict);
                StandardProtectionPolicy spp = new StandardProtectionPolicy(password, password,
                    new AccessPermission(permissions));
                switch (encryptionMethod)
                {
                    case RC4_40BIT:
                        spp.SetPreferAES(false);
                        spp.SetEncryptionKeyLength(40);
                        break;
                    case RC4_128BIT:
                        spp.SetPreferAES(false);
                        spp.SetEncryptionKeyLength(128);
                        break;
                    case AES_128BIT:
                        spp.SetPreferAES(true);
                        spp.SetEncryptionKeyLength(128);
                        break;
                    case AES_256BIT:
                        spp.SetPreferAES(true);
                        spp.SetEncryptionKeyLength(256);
                        break;
                }

                xref.newEncrypt = SecurityHandlerFactory.INSTANCE.NewSecurityHandlerForFilter(Util.FILTER_STANDARD);
                xref.newEncrypt.SetParams(true, spp, encrDict, fingerprint, null);
            }
        }

        if (newDocument)
        {
            SetCreationDate();
        }

        string docIdPrefix = "";
        // The millisecond count plus 500, as a decimal string. It prefixes the other document's
        // named destinations when name trees are merged, so they stay apart from this document's.
        string ts = (JSystem.CurrentTimeMillis() + 500L).ToString() + "";
        bool appendAssignmentAllowed = true;
        string title = GetLogo();
        try
        {
            // A title system property overrides GetLogo as the producer. Failures reading the
            // property are ignored.
            title = JSystem.GetProperty(ParameterNames.TITLE, title);
        }
        catch (System.Exception)
        {
        }

        SetInfo(Names.PRODUCER, title);
        out_ = new CountingStream(out_);
        HashMap<int?, long?> offsets = new HashMap<int?, long?>();
        try
        {
            sbyte[] prefix = JString.GetBytes("%PDF-" + GetPdfFormatVersion() + "\n", Util.DEFAULT_CHARSET);
            sbyte[] header = new sbyte[] { -57, -27, -12, -27, -16, 10 };
            out_.Write(prefix, 0, prefix.Length);
            out_.Write(header, 0, header.Length);
        }
        catch (UnsupportedEncodingException)
        {
        }

        HashMap<Id, Ref> refMap = new HashMap<Id, Ref>();
        if (otherDocument != null)
        {
            HashSet<Obj.Obj> newObjects = GetObjectsForOverlay();
            if (newObjects.Size() > 0)
            {
                otherDocument.PrepareForOverlay(newObjects, refMap);
            }

            try
            {
                Dict destD = null;
                Dict dest = GetDocumentRoot();
                Dict src = otherDocument.GetDocumentRoot();
                Dict destO = (Dict)xref.FetchIfRef(dest.Get(Names.OUTLINES));
                Dict srcO = (Dict)otherDocument.xref.FetchIfRef(src.Get(Names.OUTLINES));
                Str title0 = null;
                Str title1 = null;
                if (destO != null)
                {
                    title0 = GetString(destO.GetObject(Names.TITLE));
                }

                if (srcO != null)
                {
                    title1 = GetString(srcO.GetObject(Names.TITLE));
                    if (title0 == null && title1 != null)
                    {
                        if (destO == null)
                            dest.Set(Names.OUTLINES, srcO);
                        else
                            destO.Set(Names.TITLE, title1);
                    }
                }

                // The other document's page tree is linked into this document's /Kids through
                // AddPages, and /Count becomes the sum. For example, 3 pages plus 2 gives 5.
                Ref ref0 = (Ref)dest.Get(Names.PAGES);
                if (ref0 != null)
                {
                    destD = (Dict)xref.FetchIfRef(ref0);
                    if (destD != null)
                    {
                        Array a = (Array)destD.GetObject(Names.KIDS);
                        Ref ref1 = (Ref)src.Get(Names.PAGES);
                        if (ref1 != null)
                        {
                            int pageCount = GetNumPages();
                            int otherCount = otherDocument.GetNumPages();
                            a.AddPages(ref1, ref0, otherDocument, append);
                            pageCount = pageCount + otherCount;
                            destD.Set(Names.COUNT, new Int(pageCount));
                        }
                    }
                }

                // Returns false once named destinations are merged. That makes AppendPageDocIDs
                // prefix the destination strings written below.
                appendAssignmentAllowed = CheckOutlines(otherDocument, append, docIdPrefix, ts, appendAssignmentAllowed);
                try
                {
                    // A structure tree merge failure is logged on its own and does not stop the
                    // rest of the merge.
                    AppendStructTreeRoot(otherDocument, append);
                }
                catch (System.Exception e)
                {
                    JThrowable.PrintStackTrace(e);
                    Util.Info(
                        "INFO: failed to determine outlines/outline settings between source and target documents: possible contamination between bodies of these documents inside the output");
                }
            }
            catch (System.Exception e)
            {
                JThrowable.PrintStackTrace(e);
                Util.Info(
                    "INFO: failed to determine outlines/outline settings between source and target documents: possible contamination between bodies of these documents inside the output");
            }
        }

        PageTree zw = PageTree.Build(this, xref);

        // This document is numbered from 1 and the other continues after it. The object-stream
        // packer is used only when ObjectStreamPacker.Applies agrees for this document and
        // encryption setting.
        int n = AssignNewObjectNumbers(1, refMap, true);
        ObjectStreamPacker
            packer = ObjectStreamPacker.Applies(this, encrDict)
                ? new ObjectStreamPacker((CountingStream)out_)
                : null;

        if (otherDocument != null)
        {
            n = otherDocument.AssignNewObjectNumbers(n, refMap, true);
            otherDocument.PrefixPageStreams();
        }

        // In prepend mode the other document's objects are written first, so their offsets precede
        // this document's. Only ids that belong to the other table are written.
        if (otherDocument != null && !append)
        {
            otherDocument.xref.newEncrypt = xref.newEncrypt; //use same id as in original doc
            Iterator<Map.Entry<object, object>> entries = ((Iterable<Map.Entry<object, object>>)((Map<object, object>)new TreeMap<object, object>((Map<object, object>)MapView.Raw<string, Id>(otherDocument.xref.ids))).EntrySet()).Iterator();
            while (entries.HasNext())
            {
                Id o = (Id)entries.Next().GetValue();
                if (o.inUse && o.xref == otherDocument.xref)
                {
                    PdfObject po = (PdfObject)otherDocument.xref.Fetch(o, false);
                    if (po == null)
                    {
                        // An id whose object cannot be fetched is still written, as an empty
                        // dictionary carrying that id, so the number gets an offset.
                        po = new DictObject(xref);
                        po.id = o;
                    }

                    AppendPageDocIDs(ts, po, appendAssignmentAllowed);
                    Write(packer, po, (CountingStream)out_, otherDocument, offsets, o.newNum, o.newGen);
                }
            }
        }

        PrefixPageStreams();
        // adjust all ExtGState and watermarks
        xref.UpdateWatermarks();

        Iterator<Map.Entry<object, object>> own = ((Iterable<Map.Entry<object, object>>)((Map<object, object>)new TreeMap<object, object>((Map<object, object>)MapView.Raw<string, Id>(xref.ids))).EntrySet()).Iterator();
        while (own.HasNext())
        {
            Id o = (Id)own.Next().GetValue();
            if (o.inUse)
            {
                PdfObject po = (PdfObject)xref.Fetch(o, false);
                if (po == null)
                {
                    po = new DictObject(xref);
                    po.id = o;
                }

                // The encryption dictionary is skipped here and written separately, after the
                // handler is cleared.
                if (po != encrDict)
                {
                    AppendPageDocIDs(docIdPrefix, po, appendAssignmentAllowed);
                    Write(packer, po, (CountingStream)out_, this, offsets, o.newNum, o.newGen);
                }
            }
        }

        if (otherDocument != null & append)
        {
            otherDocument.xref.newEncrypt = xref.newEncrypt; //use same id as in original doc
            Iterator<Map.Entry<object, object>> entries = ((Iterable<Map.Entry<object, object>>)((Map<object, object>)new TreeMap<object, object>((Map<object, object>)MapView.Raw<string, Id>(otherDocument.xref.ids))).EntrySet()).Iterator();
            while (entries.HasNext())
            {
                Id o = (Id)entries.Next().GetValue();
                if (o.inUse && o.xref == otherDocument.xref)
                {
                    PdfObject po = (PdfObject)otherDocument.xref.Fetch(o, false);
                    if (po == null)
                    {
                        po = new DictObject(xref);
                        po.id = o;
                    }

                    AppendPageDocIDs(ts, po, appendAssignmentAllowed);
                    Write(packer, po, (CountingStream)out_, otherDocument, offsets, o.newNum, o.newGen);
                }
            }
        }

        if (encrDict != null)
        {
            xref.newEncrypt = null; //no write to Encrypt dict!!! Otherwise it will be damaged!!!
            encrDict.Write((CountingStream)out_, this, offsets, 0, 0);
        }

        if (zw != null) zw.Restore();
        // With the packer, the Info (omitted for PDF/A-4), Root and ID entries are handed to it to
        // finish the file, and the classic xref below is not written.
        if (packer != null)
        {
            StringBuilder sbuilder = new StringBuilder();
            if (!pdfFormat.IsPdfa4())
            {
                sbuilder.Append(ParameterNames.INFO)
                    .Append(infoObj.id.ToString())
                    .Append(" R")
                    .Append(ParameterNames.EOL);
            }

            sbuilder.Append(ParameterNames.ROOT)
                .Append(rootObj.id.ToString())
                .Append(" R")
                .Append(ParameterNames.EOL);
            sbuilder.Append("/ID [<")
                .Append(Util.ToHexString(fingerprint))
                .Append("><")
                .Append(Util.ToHexString(fingerprint))
                .Append(">]" + ParameterNames.EOL);
            packer.Finish(offsets, sbuilder.ToString(), this);
            out_.Flush();
            return;
        }

        // The classic table lists offsets in ascending object number with no filler entries, so it
        // lines up only when the written numbers run from 1 without gaps.
        long saveXref = ((CountingStream)out_).GetCount();

        out_.Write(
            JString.GetBytes(ParameterNames.XREF + (offsets.Size() + 1) + "\n",
                StandardCharsets.ISO_8859_1));
        out_.Write(
            JString.GetBytes("0000000000 65535 f \n",
                StandardCharsets.ISO_8859_1));
        Iterator<Map.Entry<object, object>> iterator = ((Iterable<Map.Entry<object, object>>)((Map<object, object>)new TreeMap<object, object>((Map<object, object>)MapView.Raw<int?, long?>(offsets))).EntrySet()).Iterator();
        while (iterator.HasNext())
        {
            long? value = (long?)iterator.Next().GetValue();
            int l = JString.Length(JNumber.ToString(value));
            if (l < 10) out_.Write(
                JString.GetBytes(JString.Substring("0000000000", l),
                    StandardCharsets.ISO_8859_1));
            out_.Write(JString.GetBytes(JNumber.ToString(value) + " 00000 n \n",
                StandardCharsets.ISO_8859_1));
        }

        StringBuilder trailer = new StringBuilder();

        trailer.Append(ParameterNames.TRAILER)
            .Append("<<");
        // PDF/A-4 output carries no Info reference in the trailer, matching SetInfo, which ignores
        // writes in that format.
        if (!pdfFormat.IsPdfa4())
        {
            trailer.Append(ParameterNames.INFO)
                .Append(infoObj.id.ToString())
                .Append(" R");
        }

        trailer.Append(ParameterNames.ROOT)
            .Append(rootObj.id.ToString())
            .Append(" R")
            .Append("/Size ")
            .Append(offsets.Size() + 1)
            .Append("\n");
        if (encrDict != null)
        {
            trailer.Append("/Encrypt ")
                .Append(encrDict.id.ToString())
                .Append(" R");
        }

        trailer.Append("/ID [<")
            .Append(Util.ToHexString(fingerprint))
            .Append("><")
            .Append(Util.ToHexString(fingerprint))
            .Append(">]>>\n");

        trailer.Append(ParameterNames.START_XREF)
            .Append(ParameterNames.EOL)
            .Append(saveXref)
            .Append("\n")
            .Append(ParameterNames.END_OF_FILE);
        out_.Write(
            JString.GetBytes(trailer.ToString(),
                StandardCharsets.ISO_8859_1));
        out_.Flush();
    }

    /// <summary>
    /// Sends an object either to the object-stream packer or straight to the output. Both paths
    /// record the object's offset in offsets.
    /// </summary>
    private static void Write(ObjectStreamPacker packer, PdfObject po, CountingStream out_, PdfDoc doc,
        HashMap<int?, long?> offsets, int newNum, int newGen)
    {
        if (packer != null)
        {
            packer.Write(po, doc, offsets, newNum, newGen);
            return;
        }

        po.Write(out_, doc, offsets, newNum, newGen);
    }

    /// <summary>
    /// Appends each item's title to dump, prefixed by one dash per nesting level. It recurses into
    /// /First children and moves along /Next siblings. For example, a top item A with child B gives
    /// "A\n-B\n".
    /// </summary>
    private string DumpOutlines(string dump, int level, Dict outline)
    {
        var repetition = new StringBuilder();
        for (int i = 0; i < level; i++)
            repetition.Append("-");
        var pm = repetition.ToString();
        Dict o = outline;
        do
        {
            Str x = GetString(o.GetObject(Names.TITLE));
            if (x != null)
                dump = dump + pm + x.GetString() + "\n";
            Dict child = (Dict)xref.FetchIfRef(o.Get(Names.FIRST));
            if (child != null)
                dump = DumpOutlines(dump, level + 1, child);
            o = (Dict)xref.FetchIfRef(o.Get(Names.NEXT));
        } while (o != null);

        return dump;
    }

    /// <summary>
    /// Starts at the /First item of the catalog's outline dictionary. It returns an empty string
    /// when the document has no outline.
    /// </summary>
    public virtual string DumpOutlines()
    {
        string o = "";
        Dict docroot = GetDocumentRoot().GetDict(this, Names.OUTLINES);
        if (docroot != null)
        {
            Ref firstRef = (Ref)docroot.Get(Names.FIRST);
            Dict first = (Dict)xref.FetchIfRef(firstRef);
            o = DumpOutlines(o, 0, first);
        }

        return o;
    }

    /// <summary>
    /// Splices the other document's outline and named destinations into this one. In append mode
    /// this document's last item is linked to the other's first and /Last moves. Otherwise the
    /// other's last item is linked to this first and /First moves. Item counts are summed when both
    /// exist. Without an outline here, the other's is adopted by reference.
    /// </summary>
    private bool CheckOutlines(PdfDoc otherDocument, bool append, string basePrefix, string otherPrefix,
        bool appendAssignmentAllowed)
    {
        Dict dest = GetDocumentRoot();
        Dict src = otherDocument.GetDocumentRoot();
        Dict srcOutlines = src.GetDict(otherDocument, Names.OUTLINES);
        if (srcOutlines != null)
        {
            Dict destOutlines = dest.GetDict(this, Names.OUTLINES);
            if (destOutlines != null)
            {
                PdfDoc destDoc = this;
                if (append)
                {
                    Ref lastRef = (Ref)destOutlines.Get(Names.LAST);
                    Dict lastLine = (Dict)destDoc.xref.FetchIfRef(lastRef);
                    Ref firstRef = (Ref)srcOutlines.Get(Names.FIRST);
                    Dict firstLine = (Dict)otherDocument.xref.FetchIfRef(firstRef);
                    if (lastLine != null)
                    {
                        lastLine.Set(Names.NEXT, firstRef);
                    }

                    if (firstLine != null)
                    {
                        firstLine.Set(Names.PREV, lastRef);
                    }

                    Ref srcLastRef = (Ref)srcOutlines.Get(Names.LAST);
                    Ref parentRef = (Ref)dest.Get(Names.OUTLINES);
                    destOutlines.ReassignParents(firstLine, parentRef, otherDocument);
                    destOutlines.Set(Names.LAST, srcLastRef);
                }
                else
                {
                    Ref firstRef = (Ref)srcOutlines.Get(Names.FIRST);
                    Dict firstLine = (Dict)otherDocument.xref.FetchIfRef(firstRef);
                    Ref lastRef = (Ref)srcOutlines.Get(Names.LAST);
                    Dict lastLine = (Dict)otherDocument.xref.FetchIfRef(lastRef);
                    Ref destFirstRef = (Ref)destOutlines.Get(Names.FIRST);
                    Dict destFirst = (Dict)destDoc.xref.FetchIfRef(destFirstRef);
                    Ref parentRef = (Ref)dest.Get(Names.OUTLINES);
                    destOutlines.ReassignParents(firstLine, parentRef, otherDocument);
                    if (lastLine != null)
                    {
                        lastLine.Set(Names.NEXT, destFirstRef);
                    }

                    if (destFirst != null)
                    {
                        destFirst.Set(Names.PREV, lastRef);
                    }

                    destOutlines.Set(Names.FIRST, firstRef);
                }

                Int destCount = (Int)destOutlines.GetObject(Names.COUNT);
                Int srcCount = (Int)srcOutlines.GetObject(Names.COUNT);
                if (destCount != null && srcCount != null)
                {
                    destCount.value += srcCount.value;
                }

                // The other catalog loses its outline entry once the items are spliced in.
                src.Remove(Names.OUTLINES);
            }
            else
            {
                Ref srcOutlinesRef = (Ref)src.Get(Names.OUTLINES);
                dest.Set(Names.OUTLINES, srcOutlinesRef);
            }
        }

        Dict srcNames = src.GetDict(otherDocument, Names.NAMES);
        if (srcNames != null)
        {
            Dict destNames = dest.GetDict(this, Names.NAMES);
            if (destNames != null)
            {
                Dict destDests = destNames.GetDict(this, Names.DESTS);
                Dict srcDests = srcNames.GetDict(otherDocument, Names.DESTS);
                if (destDests != null && srcDests != null)
                {
                    Array destKids = (Array)destDests.GetObject(Names.KIDS);
                    Array srcKids = (Array)srcDests.GetObject(Names.KIDS);
                    Array destArr = (Array)destDests.GetObject(Names.NAMES);
                    Array srcArr = (Array)srcDests.GetObject(Names.NAMES);
                    // Destination trees with /Kids are flattened into a single /Names array. The
                    // own keys are prefixed with basePrefix and the other's with otherPrefix. The
                    // other's key/value pairs are then appended to this document's array.
                    if (destKids != null)
                    {
                        if (destArr == null)
                        {
                            destArr = new Array(xref);
                            destDests.Set(Names.NAMES, destArr);
                            destDests.Remove(Names.KIDS);
                        }

                        destKids.FlattenNames(this, destArr, basePrefix);
                    }

                    if (srcKids != null)
                    {
                        if (srcArr == null)
                        {
                            srcArr = new Array(xref);
                            srcDests.Set(Names.NAMES, srcArr);
                            srcDests.Remove(Names.KIDS);
                        }

                        srcKids.FlattenNames(otherDocument, srcArr, otherPrefix);
                    }

                    // Cleared whenever both documents carry destination dictionaries, so
                    // AppendPageDocIDs adds the same prefixes to the destination strings in
                    // outline items and link actions.
                    appendAssignmentAllowed = false;
                    for (int i = 0; i < srcArr.Size(); i += 2)
                    {
                        Obj.Obj key = srcArr.Get(i);
                        destArr.Add(key);
                        Ref val = (Ref)srcArr.Get(i + 1);
                        destArr.Add((Obj.Obj)val);
                    }
                }
            }
            else
            {
                // Without a names dictionary here, the other document's entry is adopted as is.
                PdfObject o = src.Get(Names.NAMES);
                dest.Set(Names.NAMES, o);
            }
        }

        return appendAssignmentAllowed;
    }

    /// <summary>
    /// Merges the other document's structure tree into this one's. It runs only when this catalog
    /// refers to a structure root and the other has one. The other's parent-tree keys are shifted
    /// past this tree's keys, and the StructParent(s) values on its pages, annotations and XObjects
    /// are shifted the same amount.
    /// </summary>
    private void AppendStructTreeRoot(PdfDoc otherDocument, bool append)
    {
        Dict dest = GetDocumentRoot();
        Dict src = otherDocument.GetDocumentRoot();
        Obj.Obj destRootRef = dest.Get(Names.STRUCT_TREE_ROOT);
        Dict srcRoot = src.GetDict(otherDocument, Names.STRUCT_TREE_ROOT);
        if (!(destRootRef is Ref) || srcRoot == null)
        {
            return;
        }

        Dict destRoot = (Dict)xref.FetchIfRef(destRootRef);
        if (destRoot == null)
        {
            return;
        }

        Map<int?, Obj.Obj> destNums = new TreeMap<int?, Obj.Obj>();
        // The offset is one past the highest parent-tree key, or ParentTreeNextKey when that is
        // larger. For example, keys 0 to 4 with next key 5 give offset 5. A tree with no keys and
        // no next key gives 0, and then nothing is shifted.
        int offset = CollectParentTree((Obj.Obj)destRoot.Get(Names.PARENT_TREE), destNums, 0) + 1;
        Obj.Obj nextKey = Resolve((Obj.Obj)destRoot.Get(Names.PARENT_TREE_NEXT_KEY));
        if (nextKey is Number)
        {
            offset = JMath.Max(offset, JavaCast.ToInt((double)((Number)nextKey).GetValue()));
        }

        Map<int?, Obj.Obj> srcNums = new TreeMap<int?, Obj.Obj>();
        int srcNextKey = CollectParentTree((Obj.Obj)srcRoot.Get(Names.PARENT_TREE), srcNums, 0) + 1;
        nextKey = Resolve((Obj.Obj)srcRoot.Get(Names.PARENT_TREE_NEXT_KEY));
        if (nextKey is Number)
        {
            srcNextKey = JMath.Max(srcNextKey, JavaCast.ToInt((double)((Number)nextKey).GetValue()));
        }

        if (offset > 0)
        {
            // An identity-based visited set makes sure an annotation or XObject shared by several
            // pages is shifted only once.
            Set<Obj.Obj> visited = Collections.NewSetFromMap<Obj.Obj>(new IdentityHashMap<Obj.Obj, bool?>());
            for (int i = 0; i < otherDocument.GetNumPages(); i++)
            {
                PdfPageObject page = otherDocument.GetPage(i);
                ShiftKey(page, Names.STRUCT_PARENTS, offset);
                Obj.Obj annots = Resolve((Obj.Obj)page.Get(Names.ANNOTS));
                if (annots is Array)
                {
                    for (int k = 0; k < ((Array)annots).Size(); k++)
                    {
                        Obj.Obj annot = Resolve(((Array)annots).Get(k));
                        if (annot is Dict && visited.Add(annot))
                        {
                            ShiftKey((Dict)annot, Names.STRUCT_PARENT, offset);
                        }
                    }
                }

                Obj.Obj resources = Resolve((Obj.Obj)page.Get(Names.RESOURCES));
                Obj.Obj xobjects = resources is Dict ? Resolve((Obj.Obj)((Dict)resources).Get(Names.XOBJECT)) : null;
                if (xobjects is DictObject)
                {
                    foreach (Obj.Obj x in ((DictObject)xobjects).Values())
                    {
                        Obj.Obj xobject = Resolve(x);
                        if (xobject is Dict && visited.Add(xobject))
                        {
                            ShiftKey((Dict)xobject, Names.STRUCT_PARENTS, offset);
                            ShiftKey((Dict)xobject, Names.STRUCT_PARENT, offset);
                        }
                    }
                }
            }
        }

        // With offset 5 and source keys 0 to 2, the merged number tree holds 0 to 4 followed by 5
        // to 7. The next key then becomes 5 plus the source's next key, here 8.
        foreach (Map.Entry<int?, Obj.Obj> entry in srcNums.EntrySet())
        {
            destNums.Put(entry.GetKey().Value + offset, entry.GetValue());
        }

        // The parent tree is rebuilt as one flat /Nums array in ascending key order, which
        // replaces any intermediate /Kids nodes.
        DictObject parentTree = new DictObject(xref);
        Array nums = new Array(xref);
        foreach (Map.Entry<int?, Obj.Obj> entry in destNums.EntrySet())
        {
            nums.Add((Obj.Obj)new Int(entry.GetKey().Value));
            nums.Add(entry.GetValue());
        }

        parentTree.Set(Names.NUMS, nums);
        destRoot.Set(Names.PARENT_TREE, parentTree);
        destRoot.Set(Names.PARENT_TREE_NEXT_KEY, new Int(offset + srcNextKey));
        Array kids = new Array(xref);
        Obj.Obj destK = Resolve((Obj.Obj)destRoot.Get(Names.K));
        if (destK is Array)
        {
            kids.AddAll((Array)destK);
        }
        else if (destK != null)
        {
            kids.Add((Obj.Obj)destRoot.Get(Names.K));
        }

        Obj.Obj srcKRaw = srcRoot.Get(Names.K);
        Obj.Obj srcK = Resolve(srcKRaw);
        List<Obj.Obj> srcKids = new ArrayList<Obj.Obj>();
        if (srcK is Array)
        {
            for (int k = 0; k < ((Array)srcK).Size(); k++)
            {
                srcKids.Add(((Array)srcK).Get(k));
            }
        }
        else if (srcK != null)
        {
            srcKids.Add(srcKRaw);
        }

        Str destLang = GetString(dest.GetObject(Names.LANG));
        Str srcLang = GetString(src.GetObject(Names.LANG));
        // Each top-level element taken from the other document is re-parented to this structure
        // root. It also gets the other document's language when that differs from this one's and
        // the element has no language of its own.
        foreach (Obj.Obj kid in srcKids)
        {
            Obj.Obj element = Resolve(kid);
            if (element is Dict)
            {
                ((Dict)element).Set(Names.P, destRootRef);
                if (srcLang != null && !srcLang.Equals((object)destLang) && !((Dict)element).Has(Names.LANG))
                {
                    ((Dict)element).Set(Names.LANG, srcLang);
                }
            }
        }

        // In prepend mode, inserting at index k keeps the other document's elements in their
        // original order ahead of this document's.
        for (int k = 0; k < srcKids.Size(); k++)
        {
            if (append)
                kids.Add(srcKids.Get(k));
            else
                kids.Add(k, srcKids.Get(k));
        }

        destRoot.Set(Names.K, kids);
        MergeStructDictionary(destRoot, srcRoot, otherDocument, Names.ROLE_MAP);
        MergeStructDictionary(destRoot, srcRoot, otherDocument, Names.CLASS_MAP);
        Obj.Obj srcIdTree = srcRoot.Get(Names.ID_TREE);
        if (srcIdTree != null)
        {
            if (destRoot.Get(Names.ID_TREE) == null)
            {
                destRoot.Set(Names.ID_TREE, srcIdTree);
            }
            else
            {
                // The source IDs are collected before this document's, so on a duplicate ID string
                // this document's entry replaces the source's in the map.
                Map<string, Obj.Obj[]> ids = new TreeMap<string, Obj.Obj[]>();
                CollectNameTree(srcIdTree, ids, 0);
                CollectNameTree((Obj.Obj)destRoot.Get(Names.ID_TREE), ids, 0);
                DictObject idTree = new DictObject(xref);
                Array idNames = new Array(xref);
                foreach (Obj.Obj[] pair in ids.Values())
                {
                    idNames.Add(pair[0]);
                    idNames.Add(pair[1]);
                }

                idTree.Set(Names.NAMES, idNames);
                destRoot.Set(Names.ID_TREE, idTree);
            }
        }

        src.Remove(Names.STRUCT_TREE_ROOT);
    }

    /// <summary>
    /// Fetches a reference that has a table, and returns anything else unchanged, including null.
    /// </summary>
    private static Obj.Obj Resolve(Obj.Obj obj)
    {
        if (obj is Ref && ((Ref)obj).xref != null)
        {
            return ((Ref)obj).xref.Fetch((Ref)obj);
        }

        return obj;
    }

    /// <summary>
    /// Only numeric values are shifted. A real value is truncated to an int first, so 3.7 with
    /// offset 5 becomes 8.
    /// </summary>
    private static void ShiftKey(Dict dict, string key, int offset)
    {
        Obj.Obj value = dict.Get(key);
        if (value is Number)
        {
            dict.Set(key, new Int(JavaCast.ToInt((double)((Number)value).GetValue()) + offset));
        }
    }

    /// <summary>
    /// Puts every numeric key and its value from a number tree into nums and returns the highest
    /// key, or -1 when there is none. Recursion stops past depth 32, and a trailing unpaired
    /// element is ignored.
    /// </summary>
    private static int CollectParentTree(Obj.Obj node, Map<int?, Obj.Obj> nums, int depth)
    {
        int max = -1;
        Obj.Obj dict = Resolve(node);
        if (!(dict is Dict) || depth > 32)
        {
            return max;
        }

        Obj.Obj numArray = Resolve((Obj.Obj)((Dict)dict).Get(Names.NUMS));
        if (numArray is Array)
        {
            for (int i = 0; i + 1 < ((Array)numArray).Size(); i += 2)
            {
                Obj.Obj key = Resolve(((Array)numArray).Get(i));
                if (key is Number)
                {
                    int k = JavaCast.ToInt((double)((Number)key).GetValue());
                    nums.Put(k, ((Array)numArray).Get(i + 1));
                    max = JMath.Max(max, k);
                }
            }
        }

        Obj.Obj kids = Resolve((Obj.Obj)((Dict)dict).Get(Names.KIDS));
        if (kids is Array)
        {
            for (int i = 0; i < ((Array)kids).Size(); i++)
            {
                max = JMath.Max(max, CollectParentTree(((Array)kids).Get(i), nums, depth + 1));
            }
        }

        return max;
    }

    /// <summary>
    /// Collects a name tree keyed by the key's string value, keeping the original key object and
    /// its value. A later duplicate replaces an earlier one. Recursion stops past depth 32.
    /// </summary>
    private static void CollectNameTree(Obj.Obj node, Map<string, Obj.Obj[]> names, int depth)
    {
        Obj.Obj dict = Resolve(node);
        if (!(dict is Dict) || depth > 32)
        {
            return;
        }

        Obj.Obj nameArray = Resolve((Obj.Obj)((Dict)dict).Get(Names.NAMES));
        if (nameArray is Array)
        {
            for (int i = 0; i + 1 < ((Array)nameArray).Size(); i += 2)
            {
                Obj.Obj key = Resolve(((Array)nameArray).Get(i));
                if (key is Str)
                {
                    names.Put(((Str)key).GetString(), new Obj.Obj[] { key, ((Array)nameArray).Get(i + 1) });
                }
            }
        }

        Obj.Obj kids = Resolve((Obj.Obj)((Dict)dict).Get(Names.KIDS));
        if (kids is Array)
        {
            for (int i = 0; i < ((Array)kids).Size(); i++)
            {
                CollectNameTree(((Array)kids).Get(i), names, depth + 1);
            }
        }
    }

    /// <summary>
    /// Copies a role or class map into this structure root when it has none, and otherwise adds the
    /// source entries to the existing dictionary. Nothing happens when the source has no such
    /// dictionary.
    /// </summary>
    private void MergeStructDictionary(Dict destRoot, Dict srcRoot, PdfDoc otherDocument, string key)
    {
        Dict srcDict = srcRoot.GetDict(otherDocument, key);
        if (!(srcDict is DictObject))
        {
            return;
        }

        Dict destDict = destRoot.GetDict(this, key);
        if (!(destDict is DictObject))
        {
            destRoot.Set(key, srcRoot.Get(key));
            return;
        }

        ((DictObject)destDict).AddAll((DictObject)srcDict, false);
    }

    /// <summary>
    /// Gives each in-use id that has no new number yet the next number, starting at startNumber,
    /// and returns the next free number. For example, start 1 with four ids yields 1 to 4 and
    /// returns 5. When deleteFormerOCs is false, the root, the info dictionary and dictionaries of
    /// type OC are left without a number.
    /// </summary>
    private int AssignNewObjectNumbers(int startNumber, HashMap<Id, Ref> mapping, bool deleteFormerOCs)
    {
        if (deleteFormerOCs)
        {
            try
            {
                rootObj.Touch(mapping);
                infoObj.Touch(mapping);
            }
            catch (InvalidPdfFileFormatException)
            {
                // A failure while passing the root or info through the mapping is replaced by this
                // exception with a fixed message.
                throw new InvalidPdfFileFormatException("I N C O N S I S T E N C Y");
            }
        }

        var iterator = xref.ids.Values().Iterator();
        while (iterator.HasNext())
        {
            Id o = (Id)iterator.Next();
            if (o.inUse && o.newNum <= 0)
            {
                if (!deleteFormerOCs)
                {
                    if (o != rootObj.id && o != infoObj.id)
                    {
                        Obj.Obj po = xref.Fetch(o, false);
                        if (po != null)
                        {
                            if (po.GetType() == Obj.Obj.DICT)
                            {
                                PdfObject subType = ((DictObject)po).Get(Names.TYPE);
                                if (subType != null && JString.Equals(Names.OC, (object)subType.ToString()))
                                {
                                    continue;
                                }
                            }

                            o.SetNew(startNumber++, 0);
                        }
                    }
                }
                else
                {
                    o.SetNew(startNumber++, 0);
                }
            }
        }

        return startNumber;
    }

    /// <summary>
    /// When prefixing is on, prepends id to a string /Dest and to a string /D in a link
    /// annotation's action dictionary. This keeps them in line with the prefixed keys of the merged
    /// destination name tree. Non-string destinations are left as they are.
    /// </summary>
    private void AppendPageDocIDs(string id, PdfObject obj, bool appendAssignmentAllowed)
    {
        if (!appendAssignmentAllowed && obj is Dict)
        {
            Dict t = (Dict)obj;
            Obj.Obj u = t.Get(Names.DEST);
            if (u is Str)
            {
                Str s = new Str(id + ((Str)u).GetString());
                t.Set(Names.DEST, s);
            }

            Name s0 = (Name)t.Get(Names.SUBTYPE);
            if (s0 != null && JString.Equals(Names.LINK, (object)s0.GetName()))
            {
                Obj.Obj action = t.Get(Names.A);
                if (action is Dict)
                {
                    u = ((Dict)action).Get(Names.D);
                    if (u is Str)
                    {
                        Str s2 = new Str(id + ((Str)u).GetString());
                        ((Dict)action).Set(Names.D, s2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Multiplies each page's MediaBox width and height by scale, truncating to whole numbers. For
    /// example, 595.3 times 1.5 gives 892. It then puts first in the contents a stream that applies
    /// the same scale, so all existing content is drawn at the new size.
    /// </summary>
    public virtual void FinalizePages(double scale, RallaLix.Awt.Color bg, bool eval)
    {
        // update page size for the new scale
        int npages = GetNumPages();
        for (int index = 0; index < npages; index++)
        {
            Dict page = GetPage(index);
            if (page != null)
            {
                Array mbox = (Array)page.Get(Names.MEDIA_BOX);
                double width;
                PdfObject dim = (PdfObject)mbox.Get(2);
                if (dim.GetType() == Obj.Obj.INT)
                    width = ((Int)dim).value;
                else
                    width = ((Real)dim).value;

                width *= scale;
                mbox.Set(2, new Int(JavaCast.ToInt(width)));
                dim = (PdfObject)mbox.Get(3);
                double height;
                if (dim.GetType() == Obj.Obj.INT)
                    height = ((Int)dim).value;
                else
                    height = ((Real)dim).value;

                height *= scale;
                mbox.Set(3, new Int(JavaCast.ToInt(height)));
                string transp = "";
                // The background rectangle is drawn in unscaled units (width/scale by
                // height/scale), because the scale transform precedes it in the same stream. The
                // colour components are divided by 255. The fill colour is set back to white
                // afterwards.
                if (bg != null)
                {
                    transp = RallaLix.Engine.Util.Commons.FormatDouble(bg.GetRed() / 255f) + " " +
                             RallaLix.Engine.Util.Commons.FormatDouble(bg.GetGreen() / 255f) + " " +
                             RallaLix.Engine.Util.Commons.FormatDouble(bg.GetBlue() / 255f) + " rg\n";
                    transp = transp + "0 0 " +
                             RallaLix.Engine.Util.Commons.FormatDouble(width / scale) + " " +
                             RallaLix.Engine.Util.Commons.FormatDouble(height / scale) + " re\nf\n";
                    transp += "1 1 1 rg\n";
                }

                string info = "";
                if (eval)
                {
                    var builder = new StringBuilder();
                    builder.Append("q\n0 0 ")
                        .Append("log cm\n")
                        .Append("1 0 0 rg\n")
                        .Append("0 0 m ")
                        .Append(5)
                        .Append(" 0 ")
                        .Append(" ")
                        .Append(5d / scale)
                        .Append(" ")
                        .Append(5d / scale)
                        .Append(" c ")
                        .Append(KEY_DENOTATION)
                        .Append(" 0 ")
                        .Append(" ")
                        .Append(12d / scale)
                        .Append(" c 0 ")
                        .Append(" ")
                        .Append(" 0 0 c\n")
                        .Append(" f\n")
                        .Append("Q ");
                    info = builder.ToString();
                }

                PdfObject o1 = page.Get(Names.CONTENTS);
                sbyte[] ba = JString.GetBytes(JString.ValueOf(scale) + " 0 0 " + JString.ValueOf(scale) + " 0 0 cm\n" + transp + info,
                    StandardCharsets.ISO_8859_1);
                DictObject bgDict = new DictObject(xref);
                bgDict.AddEntry(Names.LENGTH, new Int(ba.Length));
                StreamObject bgObj = new StreamObject(bgDict, new Stream.Stream(ba));
                // Add returns the new object number, which is used to build the reference inserted
                // at index 0 of the contents array. A single contents stream is wrapped into an
                // array first.
                int bgObjNum = xref.Add(bgObj);
                Array ao;
                if (o1.GetType() == Obj.Obj.ARRAY)
                    ao = (Array)o1;
                else
                {
                    ao = new Array(xref);
                    ao.Add((Obj.Obj)o1);
                    page.Set(Names.CONTENTS, ao);
                }

                ao.Add(0, (Obj.Obj)new Ref(xref.GetId(bgObjNum, 0), xref));
            }
        }
    }

    /// <summary>
    /// Returns the encryption dictionary's /P value, or -1 when the document is not encrypted or
    /// the value is missing.
    /// </summary>
    public virtual int GetPermissions()
    {
        if (encryptObj != null)
        {
            Int pval = (Int)encryptObj.Get(Names.P);
            if (pval != null)
                return pval.value;
        }

        return -1;
    }

    public virtual string GetInfo(string key)
    {
        var str = GetString(infoObj.GetObject(key));
        return str == null ? null : str.GetString();
    }

    private static Str GetString(PdfObject obj)
    {
        return obj as Str;
    }

    /// <summary>
    /// Ignored for PDF/A-4 and for null values. Setting the title also gives the catalog viewer
    /// preferences that show the title, replacing any earlier preferences dictionary.
    /// </summary>
    public virtual void SetInfo(string key, string value)
    {
        if (pdfFormat.IsPdfa4())
        {
            return;
        }

        if (value != null)
        {
            if (infoObj == null)
            {
                infoObj = new DictObject(xref);
                xref.Add(infoObj);
            }

            infoObj.Set(key, new Str(value));
            if (JString.Equals(Names.TITLE, (object)key))
            {
                var preferences = new DictObject(xref);
                preferences.Set(Names.DISPLAY_DOC_TITLE, new Bool(true));
                rootObj.Set(Names.VIEWER_PREFERENCES, preferences);
            }
        }
    }

    public virtual string GetPdfFormatVersion()
    {
        return pdfFormat.GetPdfVersionLabel();
    }

    public virtual void SetModDate()
    {
        infoObj.Set(Names.MOD_DATE, new Str(Util.GenerateDateString(false)));
    }

    /// <summary>
    /// A document builder with a moddate runtime property uses that text verbatim as the creation
    /// date. Otherwise the current date string is used.
    /// </summary>
    public virtual void SetCreationDate()
    {
        if (this is PdfDocumentBuilder)
        {
            string moddate = GetRuntimeProperty("moddate");
            if (moddate != null)
            {
                infoObj.Set(Names.CREATION_DATE, new Str(moddate));
                return;
            }
        }

        infoObj.Set(Names.CREATION_DATE, new Str(Util.GenerateDateString(false)));
    }

    /// <summary>
    /// Prints the table summary, then each resolvable entry from number 1 upward as a "num gen R"
    /// line followed by the object.
    /// </summary>
    public virtual void DumpDocument()
    {
        JSystem.out_.Println(xref.ToString());
        for (int i = 1; i < xref.GetEntryCount(); i++)
        {
            Ref r = xref.GetRef(i);
            if (r != null)
            {
                object o = xref.Fetch(r);
                JSystem.out_.Println(r.id.num.ToString() + " " + r.id.gen.ToString() + " R");
                JSystem.out_.Println(o);
                JSystem.out_.Println();
            }
        }
    }

    /// <summary>
    /// Reads up to max bytes from the current position (clipped at the end) as one char per byte,
    /// then restores the position. On a match it moves to the match start. For example, position
    /// 100 and a match at index 7 leave the position at 107. Backwards mode picks the last
    /// occurrence in the window.
    /// </summary>
    bool FindMarker(Stream.Stream stream, string marker, int max, bool backwards)
    {
        int oldPos = stream.pos;
        int end = stream.end;
        StringBuilder sb = new StringBuilder();
        if (oldPos + max > end)
            max = end - oldPos;
        for (int i = 0; i < max; i++)
            sb.Append((char)stream.GetByte());

        stream.pos = oldPos;
        string s = sb.ToString();
        int offset = backwards ? JString.LastIndexOf(s, marker) : JString.IndexOf(s, marker);
        if (offset == -1) return false;
        stream.pos += offset;
        return true;
    }

    /// <summary>
    /// Linearization data is kept only when it parses and its declared length equals the whole file
    /// length. Otherwise it is discarded with a log message.
    /// </summary>
    public virtual Linearization GetLinearization()
    {
        int length = cur.Length();
        Linearization info = null;
        if (length > 0)
        {
            try
            {
                info = new Linearization(cur, xref);
                if (info.GetLength() != length) info = null;
            }
            catch (System.Exception)
            {
                Util.Info("linearization info discarded as incomplete (OK if recieved from a third-party ML-formatter)");
                info = null;
            }
        }

        return info;
    }

    /// <summary>
    /// Extract startxref value by skiping from the last available "%%EOF" backwards
    /// </summary>
    /// <returns></returns>
    public virtual int GetStartXRef()
    {
        int startXRefOffset = 0;
        // For linearized files, the first 1024 bytes are searched forward, and the offset is the
        // marker position plus 6.
        if (linearizationInfo != null)
        {
            cur.Reset();
            if (FindMarker(cur, EOL + STARTXREF + EOL, 1024, false))
                startXRefOffset = cur.pos + 6;
        }
        else
        { // old-fashioned way
            int blockLength = 1024;
            bool found = false;
            int pos = cur.end;
            while (!found && pos > 0)
            {
                // Each backward step is the block length minus the marker length, so neighbouring
                // windows overlap. A marker split across a block boundary is therefore still
                // found. For example, from end 5000 with a 5-char marker the reads start at 3981,
                // then 2962, and so on down to 0.
                pos -= blockLength - JString.Length(RallaLix.Engine.Commons.Runes.EOF);
                if (pos < 0)
                    pos = 0;
                cur.pos = pos;
                found = FindMarker(cur, RallaLix.Engine.Commons.Runes.EOF, blockLength, true);
            }

            if (found)
            {
                // After moving past the found position and any whitespace, the following digit run
                // is parsed as a decimal offset. Any parse failure gives 0.
                cur.Skip(9);
                int peek;
                do
                {
                    peek = cur.GetByte();
                } while (Lexer.IsSpace(peek));

                StringBuilder sb = new StringBuilder();
                while (peek > Lexer.SPACE && peek <= '9')
                {
                    sb.Append((char)peek);
                    peek = cur.GetByte();
                }

                try
                {
                    startXRefOffset = JInteger.ParseInt(sb.ToString(), 10);
                }
                catch (System.Exception)
                {
                    startXRefOffset = 0;
                }
            }
        }

        return startXRefOffset;
    }

    /// <summary>
    /// Extract main X-Reference table data offset
    /// which must follow just after the initial document catalog, info and pages object declarations
    /// </summary>
    /// <returns></returns>
    public virtual int GetMainXRefEntriesOffset()
    {
        // Zero when the document is not linearized.
        int mainXRefEntriesOffset = 0;
        if (linearizationInfo != null)
        {
            mainXRefEntriesOffset = linearizationInfo.GetMainXRefEntriesOffset();
        }

        return mainXRefEntriesOffset;
    }

    /// <summary>
    /// Looks for the PDF signature at the beginning of the file and initializes the PDF format
    /// from the version label that follows it
    /// </summary>
    public virtual void CheckHeader()
    {
        cur.Reset();
        if (FindMarker(cur, PDF_SIG, 1024, false))
        {
            cur.MoveStart();
            int count = 12;
            StringBuilder sb = new StringBuilder();
            int peek;
            while ((peek = cur.GetByte()) > Lexer.SPACE)
            {
                if (sb.Length() >= count)
                {
                    break;
                }

                sb.Append((char)peek);
            }

            string version = JString.Substring(sb.ToString(), 5);
            this.pdfFormat = PdfSpec.GetByLabel(version);
        }
    }

    public virtual void ParseStartXRef(int startXRef)
    {
        xref.SetStartXRef(new Int(startXRef));
    }

    public virtual int GetObjectCounter()
    {
        return xref.objectCounter;
    }

    /// <summary>
    /// Any trailer Info value other than a reference, including a missing one, yields a fresh empty
    /// dictionary. A reference that fails to fetch or does not resolve to a dictionary gives null.
    /// </summary>
    public virtual Dict GetDocumentInfo()
    {
        try
        {
            Obj.Obj infoObj = xref.trailer.Get(Names.INFO);
            if (infoObj != null && infoObj.GetType() == Obj.Obj.REF)
            {
                try
                {
                    infoObj = xref.FetchIfRef(infoObj);
                }
                catch (System.Exception e)
                {
                    JThrowable.PrintStackTrace(e);
                }
            }
            else
                infoObj = new DictObject(xref);

            if (!(infoObj is Dict))
            {
                Util.Info(@"INFO: lack of information entry inside the catalogue dictionary (/Info <dictionary object>");
                return null;
            }

            return (Dict)infoObj;
        }
        catch (System.Exception e)
        {
            JThrowable.PrintStackTrace(e);
            Util.Info("INFO: malformed of information related to a document");
            return null;
        }
    }

    /// <summary>
    /// Returns null on any failure, including a missing root entry, after logging. Callers that
    /// chain calls on the result fail in that case.
    /// </summary>
    public virtual Dict GetDocumentRoot()
    {
        try
        {
            Obj.Obj rootObj = xref.trailer.Get(Names.ROOT);
            if (rootObj == null)
            {
                throw new InvalidPdfFileFormatException(
                    @"Lack of root catalog (/Root index)");
            }

            return (Dict)xref.FetchIfRef(rootObj);
        }
        catch (System.Exception e)
        {
            JThrowable.PrintStackTrace(e);
            Util.Info("INFO: malformed document root catalog");
            return null;
        }
    }

    /// <summary>
    /// The decoded text is cached in metadata, so later calls return it without another fetch. The
    /// stream bytes are decoded as UTF-8.
    /// </summary>
    public virtual string GetMetadata()
    {
        if (metadata != null)
            return metadata;
        try
        {
            Ref metaObj = (Ref)GetDocumentRoot().Get(Names.METADATA);
            if (metaObj != null)
            {
                StreamObject meta = (StreamObject)xref.FetchIfRef(metaObj);
                if (meta == null)
                    return null;
                sbyte[] toDecode = meta.stream.GetBytes();
                return metadata = JString.NewString(toDecode, StandardCharsets.UTF_8);
            }

            return null;
        }
        catch (System.Exception e)
        {
            JThrowable.PrintStackTrace(e);
            Util.Info("INFO: error occured while processing document metadata");
            return null;
        }
    }

    /// <summary>
    /// Accepts the trailer's Encrypt entry either as a reference or as a direct dictionary.
    /// Failures are logged and give null.
    /// </summary>
    public virtual Dict GetEncrypt()
    {
        if (encryptObj != null)
            return encryptObj;
        try
        {
            Obj.Obj encrObj = xref.trailer.Get(Names.ENCRYPT);
            if (encrObj == null)
            {
                return null;
            }

            if (encrObj is Ref)
                return (Dict)xref.FetchIfRef((Ref)encrObj);
            if (encrObj is Dict)
                return (Dict)encrObj;
        }
        catch (System.Exception e)
        {
            JThrowable.PrintStackTrace(e);
            Util.Info("INFO: missing encryption dictionary entry from the trailer");
        }

        return null;
    }

    /// <summary>
    /// Null unless the font cache, its file cache and the runtime properties all exist.
    /// </summary>
    public virtual string GetRuntimeProperty(string key)
    {
        if (fontCache != null && fontCache.fileCache != null && fontCache.fileCache.runtimeProperties != null)
            return fontCache.fileCache.runtimeProperties.GetProperty(key);
        return null;
    }

    /// <summary>
    /// trailer
    ///   /Info 30 0 R
    ///   /Root 31 0 R
    ///   /Size 41
    ///   /ID [&lt;aaebde8715466b8f5b77be96e8e64d2f&gt;&lt;25c8c1a2a682a6b1a5b4d6caaccc8473&gt;]
    /// </summary>
    public virtual sbyte[] GetFingerprint()
    {
        // Without an MD5 implementation, the method returns null.
        MessageDigest md5;
        try
        {
            md5 = MessageDigest.GetInstance("MD5");
        }
        catch (System.Exception)
        {
            return null;
        }

        sbyte[] fingerprint;
        PdfObject v = xref.trailer == null ? null : xref.trailer.Get(Names.ID);
        // An existing trailer ID is reused, using its first string, so rewriting a loaded document
        // keeps its identifier.
        if (v != null)
        {
            Str s;
            if (v.GetType() == Obj.Obj.ARRAY)
                s = (Str)((Array)v).Get(0);
            else
                s = (Str)v;
            fingerprint = s.GetBytes();
        }
        else
        {
            // For new documents the digest input is the title system property, then the title
            // runtime property, and finally free memory followed by the current millisecond count.
            // Each source is used only when the one before it is missing or empty.
            string source = null;
            try
            {
                source = JSystem.GetProperty(ParameterNames.TITLE);
            }
            catch (System.Exception)
            {
            }

            if (source == null || JString.Length(source) == 0)
            {
                source = GetRuntimeProperty(ParameterNames.TITLE);
            }

            if (source == null || JString.Length(source) == 0)
            {
                long longint = JSystem.CurrentTimeMillis();
                source = JRuntime.GetRuntime().FreeMemory().ToString() + "" + longint.ToString();
            }

            var longbytes = JString.GetBytes(source, StandardCharsets.ISO_8859_1);
            fingerprint = md5.Digest(longbytes);
        }

        return fingerprint;
    }

    /// <summary>
    /// Returns the page with the given page index
    /// </summary>
    /// <param name="pageIndex"></param>
    /// <returns></returns>
    public virtual PdfPageObject GetPage(int pageIndex)
    {
        // Negative indexes give null. The page list is built on first use.
        if (pageIndex < 0)
        {
            return null;
        }

        if (pages == null)
        {
            int pc = GetNumPages();
            if (pageIndex > pc)
            {
                return null;
            }
        }

        return (PdfPageObject)pages.Get(pageIndex);
    }

    /// <summary>
    /// Returns the page's parent only when it is typed Page or Pages. A missing or unresolved
    /// parent gives null.
    /// </summary>
    public virtual Dict GetPageParent(int pageIndex)
    {
        if (pageIndex < 0)
            return null;
        Ref parentRef = (Ref)GetPage(pageIndex).Get(Names.PARENT);
        if (parentRef == null)
            return null;
        Dict parent = (Dict)xref.FetchIfRef(parentRef);
        if (parent == null)
            return null;
        PdfObject pt = parent.Get(Names.TYPE);
        if (pt != null)
            if (JString.Equals(Names.PAGE, (object)pt.ToString()) ||
                JString.Equals(Names.PAGES, (object)pt.ToString()))
                return parent;
        return null;
    }

    public virtual Dict GetPageParent(Dict page)
    {
        if (page == null)
            return null;
        Ref parentRef = (Ref)page.Get(Names.PARENT);
        if (parentRef == null)
            return null;
        Dict parent = (Dict)xref.FetchIfRef(parentRef);
        if (parent == null)
            return null;
        PdfObject pt = parent.Get(Names.TYPE);
        if (pt != null)
            if (JString.Equals(Names.PAGE, (object)pt.ToString()) ||
                JString.Equals(Names.PAGES, (object)pt.ToString()))
                return parent;
        return null;
    }

    /// <summary>
    /// Extracts whole content of a page with a specified index
    /// </summary>
    /// <param name="pageIndex"></param>
    /// <returns></returns>
    public virtual string GetPageContent(int pageIndex)
    {
        PdfPageObject page = GetPage(pageIndex);
        if (page == null)
            return null;
        return page.GetContent();
    }

    /// <summary>
    /// Extracts the total number of pages from the document catalogue (root).
    /// </summary>
    /// <returns></returns>
    public virtual int GetNumPages()
    {
        if (pages == null)
        {
            pages = new ArrayList<PdfObject>();
            try
            {
                Ref pagesObj = (Ref)GetDocumentRoot().Get(Names.PAGES);
                if (pagesObj != null)
                {
                    Dict pagesReg = (Dict)xref.FetchIfRef(pagesObj);
                    if (pagesReg == null)
                        return 0;
                    Array kids = (Array)xref.FetchIfRef(pagesReg.Get(Names.KIDS));
                    if (kids == null)
                        return 0;
                    for (int i = 0; i < kids.Size(); i++)
                    {
                        pagesObj = (Ref)kids.Get(i);
                        Dict pageRef = (Dict)xref.FetchIfRef(pagesObj);
                        PdfObject type = pageRef.Get(Names.TYPE);
                        if (type != null && JString.Equals(Names.PAGE, (object)type.ToString()))
                        {
                            pages.Add((PdfObject)pageRef);
                        }

                        if (type != null && JString.Equals(Names.PAGES, (object)type.ToString()))
                        {
                            pages.AddAll(pageRef.GetPageObjects());
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
            catch (System.Exception e)
            {
                JThrowable.PrintStackTrace(e);
                Util.Info("INFO: Unable to find any pages in the catalog root");
                return 0;
            }
        }

        return pages.Size();
    }

    /// <summary>
    /// Calls WriteStreamPrefix on every listed page, building the list first if needed.
    /// </summary>
    public virtual void PrefixPageStreams()
    {
        if (pages == null)
        {
            GetNumPages();
        }

        for (int i = 0; i < pages.Size(); i++)
        {
            ((PdfPageObject)pages.Get(i)).WriteStreamPrefix();
        }
    }

    /// <summary>
    /// Reads both streams fully and loads the second with numbering after the first's object
    /// counter. It writes the first with the second appended, unencrypted, then closes the result
    /// stream.
    /// </summary>
    public static void Merge(InputStream pdf1, InputStream pdf2, OutputStream result, string version)
    {
        sbyte[] baos1 = Util.ToByteArray(pdf1);
        sbyte[] baos2 = Util.ToByteArray(pdf2);
        PdfDoc doc1 = new PdfDoc(baos1, (URL)null, (string)null, version);
        doc1.LoadDocument(false);
        PdfDoc doc2 = new PdfDoc(baos2, (URL)null, (string)null, version);
        doc2.LoadDocument(doc1.GetObjectCounter(), false);
        doc1.Write(result, doc2, true, (string)null, -1);
        result.Close();
    }

    /// <summary>
    /// HashSet.Add returns false for a key already present, so this is true from the second call
    /// with the same key on.
    /// </summary>
    public virtual bool AlreadyReordered(string key)
    {
        return !formerlyProcessedPages.Add(key);
    }

    public virtual PdfObject GetKid(DictObject obj, int kidNumber)
    {
        try
        {
            Array kids = (Array)obj.Get(Names.KIDS);
            if (kids == null)
            {
                return null;
            }

            int ct = 0;
            for (int i = 0; i < kids.Size(); i++)
            {
                Ref kref = (Ref)kids.Get(i);
                Name type = (Name)((Dict)xref.FetchIfRef(kref)).Get(Names.TYPE);
                if (JString.Equals(Names.PAGE, (object)type.GetName()))
                    ct++;
            }
        }
        catch (System.Exception e)
        {
            JThrowable.PrintStackTrace(e);
            Util.Info(
                "INFO: failed to determine outlines/outline settings between source and target documents: possible contamination between bodies of these documents inside the output");
        }

        return null;
    }

    /// <summary>
    /// Walks one outline sibling chain, dropping items whose destination array starts with pageRef
    /// or whose destination is one of destNames, and descends into children. A removed item with
    /// two neighbours is bypassed. A removed head passes the head role to its successor. A removed
    /// tail ends the walk with its predecessor as last. A lone removed item returns null so the
    /// caller drops its /First and /Last.
    /// </summary>
    private Ref.DoubleRef UpdateOutlines(Dict first, List<object> destNames, Ref pageRef)
    {
        Dict o = first;
        Dict lastNd = null;
        do
        {
            Obj.Obj candidate = xref.FetchIfRef(o.Get(Names.NEXT));
            if (!(candidate is Dict))
                candidate = null;
            Dict next = (Dict)candidate;
            PdfObject dest = o.Get(Names.DEST);
            Obj.Obj target = dest == null ? null : xref.FetchIfRef(dest);
            if ((target is Array && pageRef.Equals((object)((Array)target).Get(0))) ||
                (dest != null && destNames != null && destNames.Contains((object)dest))) // hedge for old 'named dest' pdfs
            {
                candidate = xref.FetchIfRef(o.Get(Names.PREV));
                if (candidate == null && next == null)
                    return null;
                if (candidate == null || candidate is Dict)
                {
                    Dict prev = (Dict)candidate;
                    if (next != null && prev != null)
                    {
                        next.Set(Names.PREV, o.Get(Names.PREV));
                        prev.Set(Names.NEXT, o.Get(Names.NEXT));
                    }
                    else if (next != null)
                    {
                        next.Remove(Names.PREV);
                        first = next;
                    }
                    else
                    {
                        prev.Remove(Names.NEXT);
                        lastNd = prev;
                        break;
                    }
                }
            }
            else
            {
                // For a kept item, its children are processed recursively, and its /First and
                // /Last are updated or removed from the result.
                candidate = xref.FetchIfRef(o.Get(Names.FIRST));
                if (candidate is Dict)
                {
                    Ref.DoubleRef dr = UpdateOutlines((Dict)candidate, destNames, pageRef);
                    if (dr == null)
                    {
                        o.Remove(Names.FIRST);
                        o.Remove(Names.LAST);
                    }
                    else
                    {
                        o.Set(Names.FIRST, dr.first);
                        o.Set(Names.LAST, dr.last);
                    }
                }
            }

            lastNd = o;
            o = next;
        } while (o != null);

        return new Ref.DoubleRef(
            new Ref(xref.GetId(first.id.num, first.id.gen), xref),
            new Ref(xref.GetId(lastNd.id.num, lastNd.id.gen), xref));
    }

    /// <summary>
    /// Follows the catalog's Names, then Dests, then Kids, resolving references at each level. It
    /// returns an empty list when any level is missing.
    /// </summary>
    private ArrayList<object> GetDestinations(Ref pageRef)
    {
        var js = new ArrayList<object>();
        PdfObject docouts = GetDocumentRoot().Get(Names.NAMES);
        if (docouts == null)
        {
            return js;
        }

        if (docouts.GetType() == Obj.Obj.REF)
        {
            docouts = (PdfObject)xref.FetchIfRef(docouts);
        }

        docouts = ((Dict)docouts).Get(Names.DESTS);
        if (docouts == null)
        {
            return js;
        }

        if (docouts.GetType() == Obj.Obj.REF)
        {
            docouts = (PdfObject)xref.FetchIfRef(docouts);
        }

        docouts = ((Dict)docouts).Get(Names.KIDS);
        if (docouts == null)
        {
            return js;
        }

        if (docouts.GetType() == Obj.Obj.REF)
        {
            docouts = (PdfObject)xref.FetchIfRef(docouts);
        }

        CollectDestinations(pageRef, js, (Array)docouts);
        return js;
    }

    /// <summary>
    /// Removes each name/destination pair whose /D array starts with pageRef and collects its key.
    /// Pairs are walked from the end so removals do not shift pairs not yet visited. For example,
    /// with size 4 it reads value 3 and key 2, then value 1 and key 0.
    /// </summary>
    private void CollectDestinations(Ref pageRef, ArrayList<object> found, Array kids)
    {
        for (int i = 0; i < kids.Size(); i++)
        {
            Ref refKid = (Ref)kids.Get(i);
            Dict kid = (Dict)xref.FetchIfRef(refKid);
            Array names = (Array)kid.Get(Names.NAMES);
            if (names != null)
            {
                for (int j = names.Size() - 1; j >= 0; j--)
                {
                    Ref destRef = (Ref)names.Get(j--);
                    Str key = (Str)names.Get(j);
                    Obj.Obj dest = xref.FetchIfRef(destRef);
                    if (dest is Dict && ((Ref)((Array)((Dict)dest).Get(Names.D)).Get(0)).Equals((object)pageRef))
                    {
                        found.Add((object)key);
                        names.Remove(j + 1);
                        names.Remove(j);
                    }
                }
            }

            Array subKids = (Array)kid.Get(Names.KIDS);
            if (subKids != null)
            {
                CollectDestinations(pageRef, found, subKids);
            }
        }
    }

    /// <summary>
    /// Deletes a page by 1-based number and returns the new page count. The last remaining page and
    /// out-of-range numbers are refused, and the current count is returned unchanged.
    /// </summary>
    public virtual int DeletePage(int pageNumber)
    {
        int count = GetNumPages();
        if (count == 1 || pageNumber <= 0 || pageNumber > count)
        {
            return count;
        }

        Dict root = GetDocumentRoot();
        Dict outlines = root.GetDict(this, Names.OUTLINES);
        PdfPageObject delPage = (PdfPageObject)pages.Get(pageNumber - 1);
        pages.Remove(pageNumber - 1);
        Ref pgRef = new Ref(xref.GetId(delPage.id.num, delPage.id.gen), xref);
        Ref parentRef = (Ref)delPage.Get(Names.PARENT);
        Dict parent = (Dict)xref.FetchIfRef(parentRef);
        List<object> out0 = null;
        bool deleted = false;
        Array pageskids = (Array)parent.Get(Names.KIDS);
        for (int i = 0; i < pageskids.Size(); i++)
        {
            if (((Ref)pageskids.Get(i)).Equals((object)pgRef))
            {
                // The page is removed only from its direct parent's /Kids and is marked as
                // removed. Outline items pointing at it, by reference or by a collected name, are
                // then unlinked.
                pageskids.Remove(i);
                delPage.Set(Names.FORMER_PAGE, new Str(Names.REMOVED));
                deleted = true;
                if (outlines == null)
                {
                    break;
                }

                out0 = GetDestinations(pgRef);
                Ref firstRef = (Ref)outlines.Get(Names.FIRST);
                Dict first = (Dict)xref.FetchIfRef(firstRef);
                if (first == null)
                {
                    break;
                }

                Ref.DoubleRef dr = UpdateOutlines(first, out0, pgRef);
                if (dr == null)
                {
                    outlines.Remove(Names.FIRST);
                    outlines.Remove(Names.LAST);
                    break;
                }

                outlines.Set(Names.FIRST, dr.first);
                outlines.Set(Names.LAST, dr.last);
                break;
            }
        }

        if (deleted)
        {
            // Each ancestor's /Count is decremented up to the root. The walk stops at the first
            // node without a count.
            do
            {
                Int cpg = (Int)parent.Get(Names.COUNT);
                if (cpg == null)
                {
                    break;
                }

                parent.Set(Names.COUNT, new Int(cpg.value - 1));
                Ref parent0 = (Ref)parent.Get(Names.PARENT);
                parent = (Dict)xref.FetchIfRef(parent0);
            } while (parent != null);
        }

        // Widget annotations on the remaining pages are removed when their action destination
        // points at the deleted page, either through a referenced array or through one of the
        // removed names.
        Iterator<PdfObject> iterator = ((Iterable<PdfObject>)pages).Iterator();
        while (iterator.HasNext())
        {
            PdfPageObject page = (PdfPageObject)iterator.Next();
            Array annots = (Array)xref.FetchIfRef(page.Get(Names.ANNOTS));
            if (annots != null)
                for (int i = annots.Size() - 1; i >= 0; i--)
                {
                    Ref ans = (Ref)annots.Get(i);
                    Dict annot = (Dict)xref.FetchIfRef(ans);
                    if (annot != null)
                    {
                        Name subtype = (Name)annot.Get(Names.SUBTYPE);
                        if (subtype != null && JString.Equals(Names.WIDGET, (object)subtype.ToString()))
                        {
                            Dict action = (Dict)xref.FetchIfRef(annot.Get(Names.A));
                            if (action != null)
                            {
                                PdfObject apage = action.Get(Names.D);
                                if (apage != null)
                                {
                                    if (apage.GetType() == Obj.Obj.REF)
                                    {
                                        Obj.Obj target = xref.FetchIfRef(apage);
                                        if (target is Array)
                                        {
                                            Array a = (Array)target;
                                            target = a.Get(0);
                                            if (target is Ref)
                                            {
                                                ans = (Ref)a.Get(0);
                                                if (pgRef.Equals((object)ans))
                                                {
                                                    annots.Remove(i);
                                                }
                                            }
                                        }
                                    }
                                    else if (out0 != null && out0.Contains((object)apage))
                                    {
                                        annots.Remove(i);
                                    }
                                }
                            }
                        }
                    }
                }
        }

        // The root page tree's count is reset from the cached list, which no longer holds the
        // deleted page.
        Ref pagesRef = (Ref)root.Get(Names.PAGES);
        if (pagesRef != null)
        {
            Dict pagesRoot = (Dict)xref.FetchIfRef(pagesRef);
            int countPages = GetNumPages();
            pagesRoot.Set(Names.COUNT, new Int(countPages));
            return countPages;
        }

        return GetNumPages();
    }

    /// <summary>
    /// Called on the document being overlaid, so its pages update their image references against
    /// the other document's shared objects and record them in mapping.
    /// </summary>
    private void PrepareForOverlay(HashSet<Obj.Obj> objs, HashMap<Id, Ref> mapping)
    {
        int n = GetNumPages();
        for (int i = 0; i < n; i++)
        {
            GetPage(i).UpdateImageRefs(objs, mapping);
        }
    }

    /// <summary>
    /// Collects images from every page and every watermark. The HashSet drops duplicates shared
    /// across pages.
    /// </summary>
    private HashSet<Obj.Obj> GetObjectsForOverlay()
    {
        ArrayList<Obj.Obj> objs = new ArrayList<Obj.Obj>();
        int n = GetNumPages();
        for (int i = 0; i < n; i++)
        {
            PdfPageObject pd = GetPage(i);
            objs.AddAll(pd.GetImages());
        }

        if (watermarks != null)
        {
            foreach (WatermarkObject pd in watermarks.Values())
            {
                objs.AddAll(pd.GetImages());
            }
        }

        return new HashSet<Obj.Obj>(objs);
    }

    /// <summary>
    /// For PDF/A formats, adds DEFAULT_RGB and DEFAULT_GRAY entries that share one white-point
    /// array. The RGB entry gets nine matrix coefficients added in the listed order and three gamma
    /// values of 2.2. The DEFAULT_CMYK entry is added for every format.
    /// </summary>
    public virtual DictObject CreateColorspaceStruct(Objects xref)
    {
        DictObject res = new DictObject(xref);
        if (pdfFormat.IsPdfa())
        {
            Array whitePoint = new Array(xref); // 0.9505 1 1.0889
            whitePoint.Add((Obj.Obj)new Real(0.9505f));
            whitePoint.Add((Obj.Obj)new Real(1d));
            whitePoint.Add((Obj.Obj)new Real(1.089f));
            Array matrix = new Array(xref); // coefficients for transformation between the device-independent CIE 1931 XYZ space and linear RGB
            matrix.Add((Obj.Obj)new Real(0.4124f));
            matrix.Add((Obj.Obj)new Real(0.2126f));
            matrix.Add((Obj.Obj)new Real(0.0193f));
            matrix.Add((Obj.Obj)new Real(0.3576f));
            matrix.Add((Obj.Obj)new Real(0.7152f));
            matrix.Add((Obj.Obj)new Real(0.1192f));
            matrix.Add((Obj.Obj)new Real(0.1805f));
            matrix.Add((Obj.Obj)new Real(0.0722f));
            matrix.Add((Obj.Obj)new Real(0.9505f));
            Array gamma = new Array(xref);
            gamma.Add((Obj.Obj)new Real(2.2f));
            gamma.Add((Obj.Obj)new Real(2.2f));
            gamma.Add((Obj.Obj)new Real(2.2f));
            Array sig = new Array(xref);
            res.AddEntry(Names.DEFAULT_RGB, sig);
            sig.Add((Obj.Obj)new Name(Names.XYZ));

            DictObject intent = new DictObject(xref);
            intent.AddEntry(Names.MATRIX, matrix);
            intent.AddEntry(Names.GAMMA, gamma);
            intent.AddEntry(Names.WHITE_POINT, whitePoint);
            sig.Add((Obj.Obj)intent);

            Array calgray = new Array(xref);
            DictObject grayParams = new DictObject(xref);
            grayParams.AddEntry(Names.WHITE_POINT, whitePoint);
            calgray.Add((Obj.Obj)new Name(Names.CALGRAY));
            calgray.Add((Obj.Obj)grayParams);
            res.AddEntry(Names.DEFAULT_GRAY, calgray);
        }

        Array defcs = new Array(xref);
        res.AddEntry(Names.DEFAULT_CMYK, defcs);
        defcs.Add((Obj.Obj)new Name(Names.COLORSPACE));
        defcs.Add((Obj.Obj)new Name(Names.NORMAL));
        return res;
    }
}

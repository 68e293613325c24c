using System;
using System.IO;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Util;
using RallaLix.Engine.Pdf.Cos.Writer;
using RallaLix.Engine.Pdf.Cos.Security;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Net;
using InputStream = RallaLix.Java.Io.InputStream;
using OutputStream = RallaLix.Java.Io.OutputStream;
using URL = RallaLix.Java.Net.URL;
using PageTree = RallaLix.Engine.Pdf.Cos.Util.PageTree;

namespace RallaLix.Engine.Pdf
{
    /// <summary>
    /// This represents a PDF document.
    /// </summary>
    public abstract partial class PdfDocumentBase
    {
        /// <summary>
        /// Order of the /Info keys copied onto the merged output; the producer entry is then
        /// overwritten with this library's own producer string.
        /// </summary>
        private static readonly string[] METADATA = {
            Strings.METADATA_TITLE,
            Strings.METADATA_AUTHOR,
            Strings.METADATA_SUBJECT,
            Strings.METADATA_KEYWORDS,
            Strings.METADATA_CREATOR,
            Strings.METADATA_PRODUCER,
            Strings.METADATA_CREATIONDATE,
            Strings.METADATA_MODDATE
        };
        
        /// <summary>
        /// Only one of stream, url and bytes is set by a given public constructor; Read decides
        /// which source to load from.
        /// </summary>
        protected internal InputStream stream;
        protected internal URL url;
        protected internal sbyte[] bytes;
        protected internal string password;
        protected internal short debug;

        /// <summary>
        /// At most one of toMerge and overlay is ever set: Append and Overlay each refuse to run
        /// once the other has been called.
        /// </summary>
        protected internal PdfDocumentBase toMerge;
        protected internal PdfDocumentBase overlay;

        /// <summary>
        /// One flag per page, index 0 being page 1, as produced by ComputeScope for the overlay
        /// document and for this document.
        /// </summary>
        protected internal bool[] overlaySrcScope;
        protected internal bool[] overlayDestScope;
        /// <summary>
        /// Clamped to 0..255 when Overlay stores it; a negative request means fully opaque (255).
        /// </summary>
        protected internal int overlayOpacity;
        protected internal bool underlayFlag;
        
        protected internal bool newDocument;

        /// <summary>
        /// The parsed document; loaded on first use by ReadIfNeeded.
        /// </summary>
        protected internal COSDocument cosDoc;

        /// <summary>
        /// Whether the document has already been merged into or overlaid onto another document.
        /// </summary>
        protected internal bool reassignedToAnotherDocument;

        /// <summary>
        /// Set when a page is deleted from the cos document,
        /// telling the writer to sweep for objects now unreachable from any
        /// remaining root.
        /// </summary>
        protected internal bool structureDirty;

        /// <summary>
        /// Loads cosDoc; objectCounter is the starting object number, and the public Read passes 0.
        /// </summary>
        protected internal abstract void Read(int objectCounter);

        /// <summary>
        /// Package-private no-arg constructor, for subclasses.
        /// </summary>
        protected internal PdfDocumentBase() {
        }

        /// <summary>
        /// Initializes a new PdfDocument with the given document.
        /// </summary>
        /// <param name="bytes">The bytes of the PDF to load into this PdfDocument.</param>
        /// <param name="password">if the input document is encrypted,
        ///               the string that represents the password for decryption</param>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If the document is <c>null</c> or is of length less than 50.</exception>
        public PdfDocumentBase(sbyte[] bytes, string password)
        {
            if (bytes == null) {
                throw new InvokeException(Strings.ERROR_DOCUMENT_NULL());
            }
            if (bytes.Length < 50) {
                throw new InvokeException(Strings.ERROR_BYTES_ARRAY_SIZE_LESS_THAN_50());
            }
            this.bytes = bytes;
            this.password = password;
        }

        /// <summary>
        /// Initializes a new PdfDocument that will read the document from the given InputStream. 
        /// </summary>
        /// <param name="stream">InputStream to read the document from</param>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If the given stream is <c>null</c>.</exception>
        public PdfDocumentBase(InputStream stream, string password)
        {
            if (stream == null) {
                throw new InvokeException(Strings.ERROR_INPUT_STREAM_NULL());
            }
            this.stream = stream;
            this.password = password;
        }
        
        /// <summary>
        /// Initializes a new PdfDocument that will read the document from the given URL. 
        /// </summary>
        /// <param name="url">The URL of the document to read the document from</param>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If the given URL is <c>null</c>.</exception>
        public PdfDocumentBase(URL url, string password)
        {
            if (url == null) {
                throw new InvokeException(Strings.ERROR_URL_NULL());
            }
            this.url = url;
            this.password = password;
        }

        /// <summary>
        /// Actually writes all PDF pages (including possible empty ones) to the output stream.
        /// </summary>
        /// <param name="out_">The stream to write the PDF to.</param>
        /// <exception cref="System.IO.IOException">If there was a problem writing the PDF.</exception>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If there is a problem writing the pdf,
        ///                          if either invalid data is set or the OutputStream can't be written to.</exception>
        public virtual void Write(OutputStream out_) {
            // Null password and -1 permissions mean the output is written without encryption.
            Write(out_, null, -1);
        }

        /// <summary>
        /// Actually writes all PDF pages (including possible empty ones) to the output stream
        /// and sets the given password and permissions on the PDF. If <c>password</c> is not <c>null</c>, or <c>permissions &gt; 0</c>,
        /// the document is encrypted.
        /// </summary>
        /// <param name="out_">The stream.</param>
        /// <param name="password">The encryption password.</param>
        /// <param name="permissions">Document permissions.</param>
        /// <exception cref="System.IO.IOException">If there was a problem writing the PDF.</exception>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If the document has been merged into or overlaid onto another document.</exception>
        public virtual void Write(OutputStream out_, string password, int permissions) {
            // A document handed to Append or Overlay belongs to the other document's output, so
            // writing it on its own is refused.
            if (this.reassignedToAnotherDocument) {
                throw new InvokeException(Strings.ERROR_ALREADY_WRITTEN());
            }
            try {
                // Reading happens before the branch because the merge, overlay and direct paths
                // all need cosDoc loaded.
                ReadIfNeeded();
                sbyte[] result;
                if (toMerge != null) {
                    result = MergeAndWrite(password, permissions);
                } else if (overlay != null) {
                    result = OverlayAndWrite(password, permissions);
                } else {
                    result = WriteDirect(password, permissions);
                }
                // The stream is always closed after a successful write, so callers cannot write
                // more to it afterwards.
                out_.Write(result);
                out_.Close();
            } catch(COSException e) {
                // Parser, merge and overlay failures all reach the caller as IOException, keeping
                // the original exception as the cause.
                throw new System.IO.IOException(JThrowable.MessageOf(e), e);
            } catch(RallaLix.Engine.Pdf.Merge.PdfMergeException e) {
                throw new System.IO.IOException(JThrowable.MessageOf(e), e);
            } catch(RallaLix.Engine.Pdf.Overlay.PdfOverlayException e) {
                throw new System.IO.IOException(JThrowable.MessageOf(e), e);
            }
        }

        private sbyte[] WriteDirect(string password, int permissions) {
            // Sweeping happens only after DeletePage, so objects reachable only through the
            // removed page are not written out.
            if (structureDirty) {
                RallaLix.Engine.Pdf.Merge.Internal.UnreachableObjectSweeper.Sweep(cosDoc);
            }
            SetMetaEntry(Strings.METADATA_PRODUCER, GetPd4mlProducerString());
            // Any encryption read from the source is dropped first; the output is then encrypted
            // again only when the caller asks for it.
            StripEncryption();
            ApplyEncryptionIfRequested(password, permissions);
            return COSDocumentWriter.Write(cosDoc);
        }
        
        /// <summary>
        /// The merge works from each document's original bytes, not from cosDoc, so edits made
        /// through cosDoc on either document are not carried into the merged output.
        /// </summary>
        private sbyte[] MergeAndWrite(string password, int permissions) {
            toMerge.ReadIfNeeded();
            RallaLix.Engine.Pdf.Merge.PdfMerger merger = new RallaLix.Engine.Pdf.Merge.PdfMerger();
            // This document's pages come first, and the appended document's pages follow them.
            merger.AddSource(bytes);
            merger.AddSource(toMerge.bytes);
            merger.MergeOutlines(true);
            MergeDocumentInfo(merger);
            // Set after MergeDocumentInfo, so it replaces any producer value copied from this
            // document.
            merger.Info(Strings.METADATA_PRODUCER, GetPd4mlProducerString());
            if (ShouldEncryptOutput(password, permissions)) {
                merger.EncryptOutput(BuildEncryptorOptions(password, permissions));
            }
            return merger.MergeToBytes();
        }

        // Carries this document's /Info fields across the merge.
        private void MergeDocumentInfo(RallaLix.Engine.Pdf.Merge.PdfMerger merger) {
            // Without an /Info dictionary, no document info is copied across and the merger keeps
            // its own defaults.
            COSDictionary info = GetInfoDictionary(false);
            if (info == null) {
                return;
            }
            foreach (string field in METADATA) {
                merger.Info(field, info.GetString(field));
            }
        }
        
        private sbyte[] OverlayAndWrite(string password, int permissions) {
            // Overlay changes this document's cosDoc in place, taking pages from the other
            // document's cosDoc.
            RallaLix.Engine.Pdf.Overlay.PdfOverlay.Apply(cosDoc, overlay.cosDoc, overlayDestScope, overlaySrcScope, overlayOpacity, underlayFlag);
            SetMetaEntry(Strings.METADATA_PRODUCER, GetPd4mlProducerString());
            StripEncryption();
            ApplyEncryptionIfRequested(password, permissions);
            return COSDocumentWriter.Write(cosDoc);
        }

        // Encryption and PDF/A are mutually exclusive: PDF/A forbids a document-level encrypt dict,
        // so never encrypt a PDF/A-conformant document even when a password or permissions are given.
        private bool ShouldEncryptOutput(string password, int permissions) {
            // Example: password null with permissions 0 gives no encryption, while permissions 4
            // alone does request it.
            return (password != null || permissions > 0)
                   && RallaLix.Engine.Pdf.Merge.Internal.PdfConformance.DetectPdfA(cosDoc) == null;
        }

        private void StripEncryption() {
            // If the document could not be decrypted, its /Encrypt entry is left in place rather
            // than removed.
            if (!cosDoc.IsEncrypted() || cosDoc.GetEncryptionError() != null) {
                return;
            }
            // An indirect /Encrypt dictionary is also removed from the object table, so it is not
            // written as an orphan object.
            COSBase encObj = cosDoc.GetTrailer().RemoveItem(COSName.ENCRYPT);
            if (encObj is COSObject) {
                cosDoc.RemoveObject(((COSObject) encObj).GetIndirectKey());
            }
            cosDoc.SetEncrypted(false);
        }

        private void ApplyEncryptionIfRequested(string password, int permissions) {
            if (ShouldEncryptOutput(password, permissions)) {
                PdfEncryptor.Encrypt(cosDoc, BuildEncryptorOptions(password, permissions));
            }
        }

        private static PdfEncryptor.Options BuildEncryptorOptions(string password, int permissions) {
            // The same password serves as both user and owner password.
            PdfEncryptor.Options options = new PdfEncryptor.Options()
                                .UserPassword(password)
                                .OwnerPassword(password);
            // Zero or negative permissions leave the encryptor's default permissions in place.
            if (permissions > 0) {
                options.Permissions(permissions);
            }
            return options;
        }

        private static string GetPd4mlProducerString() {
            string defaultValue = Strings.PD4ML_PRODUCER_VALUE() + PD4ML.GetVersion();
            try
            {
                // A system property can replace the producer string; any failure while reading it
                // keeps the default value.
                defaultValue = JSystem.GetProperty(Strings.PD4ML_CUT_THE_CORD(), defaultValue);
            }
            catch(System.Exception) {}
            return defaultValue;
        }

        /// <summary>
        /// Appends another document to this document as a PdfMerge.
        /// </summary>
        /// <param name="toMerge">CIL/NET PdfDocument (or subclass) to be appended to the end of this document.</param>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If it's called in the second time or later than overlay method.</exception>
        public virtual void Append(PdfDocumentBase toMerge) {
            ReadIfNeeded();
            if (overlay != null) {
                throw new InvokeException(Strings.ERROR_CANNOT_APPEND_AFTER_OVERLAY());
            } else if (this.toMerge != null) {
                throw new InvokeException(Strings.ERROR_APPEND_ALREADY_CALLED());
            }
            
            // The appended document is read now, so a parse failure shows up here rather than at
            // Write.
            toMerge.ReadIfNeeded();
            // From here on, the appended document can no longer be written on its own.
            toMerge.reassignedToAnotherDocument = true;
            this.toMerge = toMerge;
        }

        /// <summary>
        /// Overlays this document with the pages of another document from the first to the last page
        /// at the given opacity.
        /// </summary>
        /// <param name="anotherDoc">CIL/NET PdfDocument (or subclass) to overlay this document with</param>
        /// <param name="opacity"> the opacity of the overlay</param>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If it's called in the second time or later than append method.</exception>
        public virtual void Overlay(PdfDocumentBase anotherDoc, int opacity) {
            Overlay(anotherDoc, null, null, opacity, false);
        }

        /// <param name="anotherDoc">CIL/NET PdfDocument (or subclass) to overlay this document with</param>
        /// <param name="srcScope">pages of overlay document to be used in format "1,3-4,all,odd,even,last"</param>
        /// <param name="destScope">pages of this document to be overlaid</param>
        /// <param name="opacity"> the opacity of the overlay</param>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If it's called in the second time or later than append method.</exception>
        public virtual void Overlay(PdfDocumentBase anotherDoc, string srcScope, string destScope, int opacity) {
            Overlay(anotherDoc, srcScope, destScope, opacity, false);
        }

        /// <summary>
        /// Overlays another document with the pages of this document from the first to the last page
        /// at the given opacity.
        /// </summary>
        /// <param name="anotherDoc">CIL/NET PdfDocument (or subclass) to be overlaid with this document</param>
        /// <param name="opacity"> the opacity of the overlay</param>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If it's called in the second time or later than append method.</exception>
        public virtual void Underlay(PdfDocumentBase anotherDoc, int opacity) {
            Overlay(anotherDoc, null, null, opacity, true);
        }

        /// <param name="anotherDoc">CIL/NET PdfDocument (or subclass) to overlay with this document</param>
        /// <param name="srcScope">pages of this document to be used in format "1,3-4,all"</param>
        /// <param name="destScope">pages of another document to be overlaid</param>
        /// <param name="opacity"> the opacity of the overlay</param>
        /// <exception cref="RallaLix.Java.Lang.InvokeException">If it's called in the second time or later than append method.</exception>
        public virtual void Underlay(PdfDocumentBase anotherDoc, string srcScope, string destScope, int opacity) {
            Overlay(anotherDoc, srcScope, destScope, opacity, true);
        }

        private void Overlay(PdfDocumentBase anotherDoc, string srcScope, string destScope, int opacity, bool isUnderlay) {
            ReadIfNeeded();
            // Set before the checks below, so a call that then throws still leaves the flag
            // changed.
            this.underlayFlag = isUnderlay;

            if (toMerge != null) {
                throw new InvokeException(Strings.ERROR_CANNOT_APPEND_AFTER_OVERLAY());
            } else if (overlay != null) {
                throw new InvokeException(Strings.ERROR_OVERLAY_ALREADY_CALLED());
            }

            // Computed before the other document is read; the page count includes no appended
            // pages, since overlay and append cannot be combined.
            this.overlayDestScope = ComputeScope(destScope, GetNumberOfPages());

            anotherDoc.ReadIfNeeded();
            this.overlaySrcScope = ComputeScope(srcScope, anotherDoc.GetNumberOfPages());

            anotherDoc.reassignedToAnotherDocument = true;
            this.overlay = anotherDoc;
            // Example: 300 becomes 255, -5 becomes 255, and 128 stays 128.
            this.overlayOpacity = (opacity < 0) ? 255 : JMath.Min(opacity, 255);
        }

        private bool IsNewDocument()
        {
            return newDocument;
        }

        protected internal virtual void ReadIfNeeded() {
            if (cosDoc == null) {
                Read();
            }
            // Read may complete without producing a document; this check turns that into a clear
            // error.
            if (cosDoc == null) {
                throw new InvokeException(Strings.ERROR_FAILED_TO_READ_PDF_DOCUMENT());
            }
        }

        /// <summary>
        /// Gets the number of pages in the document.
        /// </summary>
        /// <returns>The page count of the document</returns>
        public virtual int GetNumberOfPages()
        {
            ReadIfNeeded();
            int toMergeSize = 0;
            if (toMerge != null) {
                toMergeSize = toMerge.GetNumberOfPages();
            }
            // Counts pending appended pages too, so the count matches what Write will produce.
            return PageTree.CountPages(cosDoc.GetCatalog()) + toMergeSize;
        }

        /// <summary>
        /// Gets the permission control information for this document.
        /// -1 means no permission control.
        /// </summary>
        /// <returns>information about permissions encoded as PDF spec 1.7, May 11 2009, page 117</returns>
        public virtual int GetPermissions()
        {
            ReadIfNeeded();
            COSDictionary trailer = cosDoc.GetTrailer();
            // Returns -1 when there is no /Encrypt dictionary, or when that dictionary has no /P
            // entry.
            COSDictionary encryptionDictionary = trailer.GetDictionary(Strings.TRAILER_KEY_ENCRYPT);
            if (encryptionDictionary == null) {
                return -1;
            }
            return encryptionDictionary.GetInt(Strings.P, -1);
        }

        /// <summary>
        /// This method gets the title of the document.
        /// </summary>
        /// <returns>The title of the document.</returns>
        public virtual string GetTitle()
        {
            ReadIfNeeded();
            return GetMetaEntry(Strings.METADATA_TITLE);
        }

        /// <summary>
        /// This method sets the title of the document.
        /// </summary>
        /// <param name="title">The new title for the document</param>
        public virtual void SetTitle(string title) {
            ReadIfNeeded();
            SetMetaEntry(Strings.METADATA_TITLE, title);
            COSDictionary catalog = cosDoc.GetCatalog();
            if (catalog != null) {
                // Setting a title also asks viewers to display it in place of the file name,
                // creating the viewer-preferences dictionary if it is missing.
                COSDictionary viewerPreferences = catalog.GetDictionary(Strings.CATALOG_KEY_VIEWERPREF);
                if (viewerPreferences == null) {
                    viewerPreferences = new COSDictionary();
                    catalog.SetItem(Strings.CATALOG_KEY_VIEWERPREF, viewerPreferences);
                }
                viewerPreferences.SetBoolean(Strings.DISPLAY_DOCTITLE, true);
            }
        }

        /// <summary>
        /// This method gets the author of the document.
        /// </summary>
        /// <returns>The author of the document.</returns>
        public virtual string GetAuthor() {
            ReadIfNeeded();
            return GetMetaEntry(Strings.METADATA_AUTHOR);
        }

        /// <summary>
        /// This method sets the author of the document.
        /// </summary>
        /// <param name="author">The new author for the document.</param>
        public virtual void SetAuthor(string author) {
            ReadIfNeeded();
            SetMetaEntry(Strings.METADATA_AUTHOR, author);
        }


        /// <summary>
        /// This method gets the PDF format version of the document.
        /// </summary>
        /// <returns>The version of the document.</returns>
        public virtual string GetPdfFormatVersion() {
            ReadIfNeeded();
            return JString.Format(Strings.INFO_PDF_FORMAT_VERSION(), cosDoc.GetVersion());
        }


        /// <summary>
        /// This method gets the XMP Metadata from the PDF as raw XML text.
        /// </summary>
        /// <returns>The XMP Metadata in raw text format</returns>
        public virtual string GetMetadata() {
            ReadIfNeeded();
            
            COSDictionary catalog = cosDoc.GetCatalog();
            
            // The metadata stream is looked up in the catalog and decoded as UTF-8.
            COSStream meta = catalog != null ? catalog.GetStream(Strings.TRAILER_KEY_METADATA) : null;
            if (meta == null) {
                return null;
            }
            try {
                return JString.NewString(meta.GetDecodedBytes(), Strings.UTF_8);
            } catch (COSException e) {
                throw new System.IO.IOException(JThrowable.MessageOf(e), e);
            }
        }

        /// <summary>
        /// This method gets the creation date of the document.
        /// </summary>
        /// <returns>The creation date of the document.</returns>
        public virtual string GetCreationDate() {
            ReadIfNeeded();
            return GetMetaEntry(Strings.METADATA_CREATIONDATE);
        }

        /// <summary>
        /// This method textually dumps the outlines (bookmarks).
        /// </summary>
        /// <returns>The outline as text.</returns>
        public virtual string DumpOutlines() {
            ReadIfNeeded();
            COSDictionary catalog = cosDoc.GetCatalog();
            if (catalog == null) {
                return Strings.EMPTY();
            }
            return OutlineTree.Dump(catalog);
        }

        /// <summary>
        /// This method gets the keywords of the document.
        /// </summary>
        /// <returns>The keywords of the document.</returns>
        public virtual string GetKeywords() {
            ReadIfNeeded();
            return GetMetaEntry(Strings.METADATA_KEYWORDS);
        }

        /// <summary>
        /// This method sets the keywords of the document.
        /// </summary>
        /// <param name="keywords">The new keywords for the document.</param>
        public virtual void SetKeywords(string keywords) {
            ReadIfNeeded();
            SetMetaEntry(Strings.METADATA_KEYWORDS, keywords);
        }

        /// <summary>
        /// This method gets the creator of the document.
        /// </summary>
        /// <returns>The creator of the document.</returns>
        public virtual string GetCreator() {
            ReadIfNeeded();
            return GetMetaEntry(Strings.METADATA_CREATOR);
        }

        /// <summary>
        /// This method sets the creator of the document.
        /// </summary>
        /// <param name="creator">The new creator for the document.</param>
        public virtual void SetCreator(string creator) {
            ReadIfNeeded();
            SetMetaEntry(Strings.METADATA_CREATOR, creator);
        }

        /// <summary>
        /// This method gets the producer of the document.
        /// </summary>
        /// <returns>The producer of the document.</returns>
        public virtual string GetProducer() {
            ReadIfNeeded();
            return GetMetaEntry(Strings.METADATA_PRODUCER);
        }

        /// <summary>
        /// This method gets the subject of the document.
        /// </summary>
        /// <returns>The subject of the document.</returns>
        public virtual string GetSubject() {
            ReadIfNeeded();
            return GetMetaEntry(Strings.METADATA_SUBJECT);
        }

        /// <summary>
        /// This method sets the subject of the document.
        /// </summary>
        /// <param name="subject">The new subject of the document.</param>
        public virtual void SetSubject(string subject) {
            ReadIfNeeded();
            SetMetaEntry(Strings.METADATA_SUBJECT, subject);
        }

        /// <summary>
        /// This method adds to meta info "moddate" with current timestamp. 
        /// </summary>
        public virtual void SetModDate() {
            ReadIfNeeded();
            // Overwrites any existing modification date with the current time.
            SetMetaEntry(Strings.METADATA_MODDATE, PdfDates.Now());
        }

        /// <summary>
        /// This method gets the "modDate" of the document.
        /// </summary>
        /// <returns>The modification date of the document.</returns>
        public virtual string GetModDate() {
            ReadIfNeeded();
            return GetMetaEntry(Strings.METADATA_MODDATE);
        }

        private COSDictionary GetInfoDictionary(bool createIfNeeded) {
            COSBase base_ = cosDoc.GetTrailer().GetItem(Strings.TRAILER_KEY_INFO);
            // /Info may be an indirect reference, so it is resolved first; an entry that is not a
            // dictionary counts as absent.
            COSDictionary info = (base_ != null && base_.Resolve() is COSDictionary)
                ? (COSDictionary) base_.Resolve()
                : null;
            if (info == null && createIfNeeded) {
                info = new COSDictionary();
                // A new /Info is stored as an indirect object and linked from the trailer.
                COSObject infoObj = cosDoc.CreateNewIndirectObject(info);
                cosDoc.GetTrailer().SetItem(Strings.TRAILER_KEY_INFO, infoObj);
            }
            return info;
        }

        private string GetMetaEntry(string dictionaryKey) {
            COSDictionary info = GetInfoDictionary(false);
            if (info == null) {
                return null;
            }
            return info.GetString(dictionaryKey);
        }

        private void SetMetaEntry(string dictionaryKey, string value) {
            GetInfoDictionary(true).SetString(dictionaryKey, value);
        }

        /// <summary>
        /// Gets the size of the page with the given (1-based) index. 
        /// </summary>
        /// <param name="pageIndex"> the 1-based index of the page</param>
        /// <returns>the size of the page or <c>null</c> if neither the FormatBox nor the MediaBox gives a positive size</returns>
        public virtual PageSize GetPageSize(int pageIndex)
        {
            PageSize size = null;
            try
            {
                ReadIfNeeded();
                float width = 0;
                float height = 0;
                // Box arrays are [llx lly urx ury], so width is urx-llx. Example: [0 0 595 842]
                // gives 595 x 842.
                float[] box = GetPageBox(pageIndex, Strings.FORMAT_BOX);
                if (box != null) {
                    width = box[2] - box[0];
                    height = box[3] - box[1];
                } else {
                    float[] altBox = GetPageBox(pageIndex, Strings.MEDIA_BOX);
                    if (altBox != null) {
                        width = altBox[2] - altBox[0];
                        height = altBox[3] - altBox[1];
                    }
                }
                // A zero-area or inverted box gives null instead of a size.
                if (width > 0 && height > 0) {
                    size = new PageSize(width, height);
                }
            }
            catch (InvalidPdfFileFormatException e) {
                JThrowable.PrintStackTrace(e);
            }
            return size;
        }

        /// <summary>
        /// Returns the page box as the array of float and the given page number and type of box(null or FormatBox,
        ///  MediaBox, etc)
        /// </summary>
        public virtual float[] GetPageBox(int pageIndex, string boxName) {
            float[] box = null;
            try
            {
                ReadIfNeeded();
                // The public index is 1-based; the page tree lookup is 0-based.
                COSDictionary page = PageTree.FindPage(cosDoc.GetCatalog(), pageIndex - 1);
                if (page != null)
                {
                    COSArray boxArray = PageAttributes.GetInheritedArray(page, boxName);
                    box = boxArray != null ? boxArray.ToFloatArray() : null;
                }
            }
            catch (InvalidPdfFileFormatException e) {
                box = null;
                JThrowable.PrintStackTrace(e);
            }
            return box;
        }

        /// <summary>
        /// This will perform a resource intensive read of all the
        /// COS objects stored in this document.  So far this is only useful if you want to find
        /// every object in the PDF, but don't want to traverse the tree.
        /// </summary>
        /// <exception cref="System.IO.IOException">If there is an error reading the data.</exception>
        public virtual void Read() {
            Read(0);
        }

        protected internal virtual int GetObjectCounter() {
            return (int) cosDoc.GetHighestObjectNumber();
        }

        /// <summary>
        /// The content as a String of a given page.
        /// </summary>
        public virtual string GetPageContent(int pageIndex) {
            try {
                ReadIfNeeded();
                
                // The public index is 1-based, as in GetPageBox; the page tree lookup is 0-based.
                COSDictionary page = PageTree.FindPage(cosDoc.GetCatalog(), pageIndex - 1);
                if (page == null) {
                    return null;
                }
                string contentStream = null;
                COSBase contents = page.GetDictionaryObject(Strings.PAGE_KEY_CONTENTS);
                if (contents is COSStream) {
                    // Content streams are decoded as ASCII. With an array of streams, each part is
                    // followed by a newline, and entries that are not streams are skipped.
                    contentStream = JString.NewString(((COSStream) contents).GetDecodedBytes(), Strings.ASCII);
                } else if (contents is COSArray) {
                    StringBuilder buffer = new StringBuilder();
                    foreach (COSBase content in (COSArray) contents) {
                        COSBase base_ = content.Resolve();
                        if (base_ is COSStream) {
                            buffer.Append(JString.NewString(((COSStream) base_).GetDecodedBytes(), Strings.ASCII)).Append('\n');
                        }
                    }
                    contentStream = buffer.ToString();
                }
                return contentStream;
            } catch (InvalidPdfFileFormatException e) {
                JThrowable.PrintStackTrace(e);
                return null;
            } catch (COSException e) {
                throw new System.IO.IOException(JThrowable.MessageOf(e), e);
            }
        }

        /// <summary>
        /// Removes a page based on its page number.
        /// </summary>
        /// <param name="pageNumber">Number of the page to be removed.</param>
        /// <returns>Number of pages remaining in the document.</returns>
        public virtual int DeletePage(int pageNumber) {
            ReadIfNeeded();
            // Deleting pages is refused once an append is pending, because the page count then
            // includes the appended document.
            if (toMerge != null) {
                throw new InvokeException(Strings.ERROR_CANNOT_DELETE_PAGES_AFTER_APPEND());
            }
            int pages = GetNumberOfPages();
            // The last remaining page is never deleted; out-of-range numbers leave the document
            // unchanged.
            if (pages == 1 || pageNumber <= 0 || pageNumber > pages) {
                return pages;
            }

            COSDictionary catalog = cosDoc.GetCatalog();
            COSDictionary pageDict = PageTree.FindPage(catalog, pageNumber - 1);
            if (pageDict == null) {
                return pages;
            }

            COSObjectKey pageKey = pageDict.GetKey();

            // Remove from immediate Kids if present
            COSDictionary parent = pageDict.GetDictionary(Strings.PARENT);
            if (parent != null) {
                COSArray kids = parent.GetArray(Strings.KIDS);
                if (kids != null) {
                    for (int i = 0; i < kids.Size(); i++) {
                        COSBase kid = kids.Get(i);
                        // A kid may be an indirect reference or a direct dictionary, so the key is
                        // taken from whichever form it has.
                        COSObjectKey kidKey = kid is COSObject ? ((COSObject) kid).GetIndirectKey() : kid.GetKey();
                        if (pageKey != null && pageKey.Equals(kidKey)) {
                            kids.Remove(i);
                            break;
                        }
                    }
                }
            }

            if (catalog != null) {
                // Outline entries that point at the deleted page are pruned, using the key taken
                // before removal.
                OutlineTree.PruneForDeletedPage(catalog, pageKey);
            }

            // Fix Count on all ancestors
            COSDictionary ancestor = parent;
            while (ancestor != null) {
                // Every ancestor's /Count drops by one, up to the root; the walk stops at the
                // first node without a /Count.
                int count = ancestor.GetInt(Strings.COUNT, -1);
                if (count < 0) break;
                ancestor.SetInt(Strings.COUNT, count - 1);
                ancestor = ancestor.GetDictionary(Strings.PARENT);
            }

            structureDirty = true;
            return pages - 1;
        }

        /// <summary>
        /// Computes the array of booleans representing pages to be merged or overlaid.
        /// </summary>
        /// <param name="scope">A string of format "all|odd|even|1,3,6,11-15|last", representing the pages to be used from
        /// some document for overlay or append (merge)</param>
        /// <param name="pageNum">The number of pages to be taken from the document.</param>
        /// <returns>The array of booleans representing pages to merge</returns>
        public static bool[] ComputeScope(string scope, int pageNum) {
            // First pass: set the numbered pages. Second pass: clear pages for the odd, even and
            // last keywords. Index 0 is page 1.
            var result = new bool[pageNum];
            bool changingOccurred;

            // A null or blank scope selects every page.
            if (scope == null || Strings.EMPTY().Equals(scope.Trim())) {
                for (int i = 0; i < pageNum; i++) {
                    result[i] = true;
                }
                return result;
            }
            changingOccurred = false;
            
            var tokenizer = new StringTokenizer(scope, Strings.LIST_DELIMITER_PARSE);
            while (tokenizer.HasMoreTokens())
            {
                var token = tokenizer.NextToken().Trim();
                
                if (!JString.EqualsIgnoreCase(Strings.PAGE_NUMBERS_TOKEN_ODD(), token)
                    && !JString.EqualsIgnoreCase(Strings.PAGE_NUMBERS_TOKEN_EVEN(), token)
                    && !JString.EqualsIgnoreCase(Strings.PAGE_NUMBERS_TOKEN_LAST(), token)
                    && !JString.EqualsIgnoreCase(Strings.PAGE_NUMBERS_TOKEN_ALL(), token))
                {
                    int from = 0;
                    int to = 0;
                    int dashIndex;
                    // A dash at position 0 is not read as a range. Example: "3-5" sets indexes
                    // 2..4, and the end is capped at pageNum.
                    if ((dashIndex = token.IndexOf('-')) > 0)
                    {
                        try
                        {
                            var begin = token.Substring(0, dashIndex);
                            var end = token.Substring(dashIndex + 1);
                            from = JInteger.ParseInt(begin) - 1;
                            to = JInteger.ParseInt(end);
                            for (var i = from; i < pageNum && i < to; i++)
                            {
                                result[i] = true;
                            }
                            changingOccurred = true;
                        }
                        catch (NumberFormatException)
                        {
                            System.Console.WriteLine($"{Strings.PAGES_TOKEN_BAD_FORMAT_SKIP}{token}");
                        }
                    }
                    else if (token.EndsWith(Strings.PAGE_NUMBERS_TOKEN_LAST_DURING_PARSING()))
                    {
                        try
                        {
                            from = JInteger.ParseInt(token.Substring(0, token.Length - 1)) - 1;
                            for (var i = from; i < pageNum; i++)
                            {
                                result[i] = true;
                            }
                            changingOccurred = true;
                        }
                        catch (NumberFormatException)
                        {
                            System.Console.WriteLine($"{Strings.PAGES_TOKEN_BAD_FORMAT_SKIP}{token}");
                        }
                    }
                    else
                    {
                        try
                        {
                            from = JInteger.ParseInt(token) - 1;
                            // A single page beyond the end stops parsing at once and returns what
                            // has been set so far, skipping the keyword pass.
                            if (from >= result.Length) {
                                System.Console.WriteLine($"Page offset should be more than {from} but less than {result.Length}");
                                return result;
                            }
                            result[from] = true;
                            changingOccurred = true;
                        }
                        catch (NumberFormatException)
                        {
                            System.Console.WriteLine($"{Strings.PAGES_TOKEN_BAD_FORMAT_SKIP}{token}");
                        }
                    }
                }
            }

            // If only keywords or unparsable tokens were given, start from all pages so the
            // keyword pass has something to remove from.
            if (!changingOccurred)
            {
                for (int i = 0; i < pageNum; i++)
                {
                    result[i] = true;
                }
            }

            tokenizer = new StringTokenizer(scope, Strings.LIST_DELIMITER_PARSE);
            while (tokenizer.HasMoreTokens())
            {
                var token = tokenizer.NextToken().Trim();
                if (JString.EqualsIgnoreCase(Strings.PAGE_NUMBERS_TOKEN_ODD(), token))
                {
                    for (int i = 0; i < pageNum; i++)
                    {
                        // The odd keyword keeps pages 1, 3, 5 (even indexes) and clears the
                        // others.
                        if (i % 2 != 0) {
                            result[i] = false;
                        }
                    }
                }
                if (JString.EqualsIgnoreCase(Strings.PAGE_NUMBERS_TOKEN_EVEN(), token))
                {
                    for (int i = 0; i < pageNum; i++)
                    {
                        if (i % 2 == 0) {
                            result[i] = false;
                        }
                    }
                }
                if (JString.EqualsIgnoreCase(Strings.PAGE_NUMBERS_TOKEN_LAST(), token))
                {
                    // The last keyword clears every page except the last one.
                    for (int i = 0; i < pageNum - 1; i++)
                    {
                        result[i] = false;
                    }
                }
            }

            return result;
        }
    }
}

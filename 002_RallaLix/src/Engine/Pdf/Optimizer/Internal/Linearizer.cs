/*
 * Rewrites a parsed COS document into one linearized PDF byte array, with the first page and what
 * it needs placed ahead of everything else. Write flattens the page tree with CollectPages, walks
 * every page, trailer entry and catalog entry with CollectUsage to learn which objects each one
 * reaches, and sorts the objects into sections by those users. A Packer can group small objects
 * into object streams; objects are then renumbered section by section and serialized with Copy and
 * Body. Fixed-width placeholders for the linearization dictionary and the first-page
 * cross-reference let byte offsets be worked out before the real values exist. A hint stream is
 * then packed with BitWriter and the file is assembled in order.
 */
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Writer;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Zip;
using static RallaLix.Engine.Pdf.Cos.COSName;

namespace RallaLix.Engine.Pdf.Optimizer.Internal;

public sealed class Linearizer
{
    /// <summary>
    /// Width that Pad fills with leading spaces, so a string written with placeholder values has
    /// the same length as the one written later with real values.
    /// </summary>
    private const int PaddedWidth = 10;
    /// <summary>
    /// Maximum number of objects Packer puts into one object stream.
    /// </summary>
    private const int ObjectsPerStream = 100;
    /// <summary>
    /// Bytes per row of the first-page cross-reference stream: one type byte, four offset bytes and
    /// two index bytes. This matches the W[1 4 2] written by XrefStream and the rows filled by
    /// PutEntry.
    /// </summary>
    private const int EntryWidth = 7;

    private static readonly Charset Latin1 = Charset.ForName("ISO-8859-1");
    /// <summary>
    /// Page attributes that CollectPages removes from intermediate page-tree nodes and copies onto
    /// leaf pages that lack them.
    /// </summary>
    private static readonly COSName[] InheritedKeys = new COSName[] { RESOURCES, MEDIA_BOX, GetPDFName("CropBox"), GetPDFName("Rotate") };
    /// <summary>
    /// Catalog entries whose objects are classified into sharedPageGroup, which places them right
    /// after the catalog in the first-page part of the file.
    /// </summary>
    private static readonly Set<string> CatalogKeys = new HashSet<string>(Arrays.AsList("ViewerPreferences", "PageMode", "Threads", "OpenAction", "AcroForm"));

    public enum UserKind
    {
        PAGE = 0,
        THUMB = 1,
        TRAILER_KEY = 2,
        ROOT_KEY = 3,
        ROOT = 4,
    }

    /// <summary>
    /// Identifies one walk of CollectUsage: a page by index, the thumbnail of a page, a named
    /// trailer or catalog entry, or the catalog itself. Value equality lets users be set members
    /// and lets sets of users serve as keys of the groupings built in Write.
    /// </summary>
    public sealed class User {
        public readonly UserKind? kind;
        public readonly int page;
        public readonly string key;
        public User(UserKind? kind, int page, string key) {
            this.kind = kind;
            this.page = page;
            this.key = key;
        }
        public override bool Equals(object other) {
            if (!(other is User u)) {
                return false;
            }
            return u.kind == kind && u.page == page && Objects.Equals(u.key, key);
        }
        public override int GetHashCode() => Objects.Hash(kind, page, key);
    }

    /// <summary>
    /// One pending value on CollectUsage's explicit stack. top is true only for the value a walk
    /// starts from, which is how a page dictionary given as the start is told apart from one
    /// reached through a reference.
    /// </summary>
    public sealed class Frame {
        public readonly User user;
        public readonly COSBase value;
        public readonly bool top;
        public Frame(User user, COSBase value, bool top) {
            this.user = user;
            this.value = value;
            this.top = top;
        }
    }

    /// <summary>
    /// Two-way index filled by CollectUsage: for each object key the users that reach it, and for
    /// each user the keys it reaches. The per-user sets are TreeSets, so they iterate in key order.
    /// </summary>
    public sealed class Usage {
        public readonly Map<COSObjectKey, Set<User>> objectUsers = new HashMap<COSObjectKey, Set<User>>();
        public readonly Map<User, Set<COSObjectKey>> userObjects = new HashMap<User, Set<COSObjectKey>>();
        
        /// <summary>
        /// Both maps are updated together, so a key is listed under a user exactly when that user
        /// is listed under the key.
        /// </summary>
        public void Record(User user, COSObjectKey key) {
            objectUsers.ComputeIfAbsent(key, k => new HashSet<User>()).Add(user);
            Objects(user).Add(key);
        }
        
        /// <summary>
        /// Asking for a user that reached nothing stores and returns an empty set rather than null.
        /// </summary>
        public Set<COSObjectKey> Objects(User user) {
            return userObjects.ComputeIfAbsent(user, k => new TreeSet<COSObjectKey>());
        }
    }

    /// <summary>
    /// Groups eligible objects into object streams of at most ObjectsPerStream members and gives
    /// each stream a new key. members maps each stream to its ordered members, and container maps
    /// each member back to its stream.
    /// </summary>
    public sealed class Packer {
        private readonly COSDocument document;
        private readonly bool enabled;
        private readonly Set<COSObjectKey> excluded;
        private long nextNumber;
        public readonly Map<COSObjectKey, List<COSObjectKey>> members = new HashMap<COSObjectKey, List<COSObjectKey>>();
        public readonly Map<COSObjectKey, COSObjectKey> container = new HashMap<COSObjectKey, COSObjectKey>();
        
        public Packer(COSDocument document, bool enabled, Set<COSObjectKey> excluded) {
            this.document = document;
            this.enabled = enabled;
            this.excluded = excluded;
            // Stream keys start above the document's highest object number, so they cannot collide
            // with the keys of existing objects.
            this.nextNumber = document.GetHighestObjectNumber() + 1L;
        }
        
        /// <summary>
        /// Returns the file-level objects for one section: new stream keys first, then the objects
        /// left outside streams. When disabled the keys come back unchanged and no stream keys are
        /// created.
        /// </summary>
        public List<COSObjectKey> Pack(Iterable<COSObjectKey> keys) {
            List<COSObjectKey> result = new ArrayList<COSObjectKey>();
            if (!enabled) {
                foreach (COSObjectKey key in keys) {
                    result.Add(key);
                }
                return result;
            }
            
            List<COSObjectKey> direct = new ArrayList<COSObjectKey>();
            List<COSObjectKey> packable = new ArrayList<COSObjectKey>();
            foreach (COSObjectKey key in keys) {
                // Only generation-zero objects that are not excluded and are not streams go into
                // object streams; streams, the catalog and page objects stay top-level.
                if (key.GetGeneration() == 0 && !excluded.Contains(key) &&
                    !(document.GetObject(key) is COSStream)) {
                    packable.Add(key);
                }
                else {
                    direct.Add(key);
                }
            }
            
            // Works in chunks of ObjectsPerStream. For example, 201 packable keys give chunks of
            // 100, 100 and 1, so two streams are created and the single leftover key goes to the
            // front of direct.
            for (int i = 0; i < packable.Size(); i += ObjectsPerStream) {
                List<COSObjectKey> member =
                    new ArrayList<COSObjectKey>(packable.SubList(i, JMath.Min(packable.Size(), i + ObjectsPerStream)));
                // A chunk holding one object gains nothing from a stream, so that object stays a
                // plain object.
                if (member.Size() == 1) {
                    direct.Add(0, member.Get(0));
                }
                else {
                    COSObjectKey streamKey = new COSObjectKey(nextNumber++, 0);
                    members.Put(streamKey, member);
                    foreach (COSObjectKey key in member) {
                        container.Put(key, streamKey);
                    }
                    result.Add(streamKey);
                }
            }
            result.AddAll(direct);
            return result;
        }
        
        /// <summary>
        /// Maps an object to the file-level object that holds it: its stream if it is packed,
        /// otherwise the object itself.
        /// </summary>
        public COSObjectKey FileObject(COSObjectKey key) {
            COSObjectKey streamKey = container.Get(key);
            return streamKey == null ? key : streamKey;
        }
        
        /// <summary>
        /// Expands the stream keys in a section into their members in stream order; keys that are
        /// not streams add nothing.
        /// </summary>
        public List<COSObjectKey> MembersOf(List<COSObjectKey> fileObjects) {
            List<COSObjectKey> result = new ArrayList<COSObjectKey>();
            foreach (COSObjectKey fileObject in fileObjects) {
                List<COSObjectKey> objects = members.Get(fileObject);
                if (objects != null) {
                    result.AddAll(objects);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Packs values into bytes most significant bit first. Flush pads a partial byte with zero bits
    /// up to the next byte boundary.
    /// </summary>
    public sealed class BitWriter {
        private readonly ByteArrayOutputStream output;
        private int buffer;
        private int count;
        
        public BitWriter() {
            this.output = new ByteArrayOutputStream();
        }
        
        /// <summary>
        /// Writes the low `bits` bits of value, highest bit first; a width of zero writes nothing.
        /// For example, Write(5, 3) followed by Flush emits the bits 101 and five zero bits, giving
        /// the byte 0xA0.
        /// </summary>
        public void Write(long value, int bits) {
            for (int i = bits - 1; i >= 0; i--) {
                buffer = (buffer << 1) | (int)((value >>> i) & 1L);
                if (++count == 8) {
                    output.Write(buffer);
                    buffer = 0;
                    count = 0;
                }
            }
        }
        
        public void Flush() {
            if (count > 0) {
                output.Write(buffer << (8 - count));
                buffer = 0;
                count = 0;
            }
        }
        
        /// <summary>
        /// Counts complete bytes only, not bits still held in the buffer, so callers flush first
        /// when they need an aligned offset.
        /// </summary>
        public int Size() => output.Size();
        
        public sbyte[] ToByteArray() {
            Flush();
            return output.ToByteArray();
        }
    }
    
    private Linearizer() {}
    
    /// <summary>
    /// Object streams are used when the version is at least 1.5, with the 1.4999 bound allowing for
    /// float rounding, and when COSDocumentWriter does not report the document as PDF/A-1.
    /// </summary>
    public static sbyte[] Write(COSDocument document) {
        return Write(document,
                document.GetVersion() >= 1.4999f && !COSDocumentWriter.IsPdfA1(document));
    }
    
    /// <summary>
    /// Throws for an encrypted document, a catalog that is not an indirect dictionary, or a
    /// document with no pages. The output is laid out as header, linearization dictionary,
    /// first-page cross-reference, catalog section, hint stream, first-page section, then later
    /// pages with shared and remaining objects, and finally the main cross-reference.
    /// </summary>
    public static sbyte[] Write(COSDocument document, bool objectStreams) {
        COSDictionary trailer = document.GetTrailer();
        if (trailer.GetItem(ENCRYPT) != null) {
            throw new COSException("Linearizing an encrypted document is not possible");
        }
        COSBase root = trailer.GetItem(ROOT);
        if (!(root is COSObject) || !(root.Resolve() is COSDictionary)) {
            throw new COSException("Linearizing a document without root is not possible");
        }
        COSObjectKey rootKey = ((COSObject) root).GetIndirectKey();
        COSDictionary rootDictionary = (COSDictionary) root.Resolve();
        COSBase metadata = rootDictionary.GetItem(METADATA);
        // A direct metadata dictionary is made indirect so it gets its own key and can be
        // classified and placed like other objects.
        if (metadata is COSDictionary && metadata.GetKey() == null) {
            rootDictionary.SetItem(METADATA, document.CreateNewIndirectObject(metadata));
        }
        
        List<COSObject> pages = new ArrayList<COSObject>();
        // The identity set makes CollectPages fail on a page-tree node reached twice, which also
        // stops cycles.
        CollectPages(document, rootDictionary.GetItem(PAGES), new LinkedHashMap<COSName, COSBase>(), pages,
                Collections.NewSetFromMap<COSDictionary>(
                        new IdentityHashMap<COSDictionary, bool?>()));
        if (pages.IsEmpty()) {
            throw new COSException("Linearizing a document without pages is not possible");
        }
        
        Usage usage = new Usage();
        // Each page is walked as its own user. Pages reached from another page are not entered, so
        // resources shared between pages end up with several page users.
        for (int i = 0; i < pages.Size(); i++) {
            CollectUsage(usage, new User(UserKind.PAGE, i, null), pages.Get(i));
        }
        foreach (Map.Entry<COSName, COSBase> entry in trailer.EntrySet()) {
            // Root is skipped here because the catalog's own entries are walked one by one below.
            if (!ROOT.Equals(entry.GetKey())) {
                CollectUsage(usage, new User(UserKind.TRAILER_KEY, 0, entry.GetKey().GetName()),
                        entry.GetValue());
            }
        }
        foreach (Map.Entry<COSName, COSBase> entry in rootDictionary.EntrySet()) {
            CollectUsage(usage, new User(UserKind.ROOT_KEY, 0, entry.GetKey().GetName()),
                    entry.GetValue());
        }
        // The catalog key is recorded only under the ROOT user, which keeps it out of every
        // classification set below; it is placed by hand at the front of fileCatalog.
        usage.Record(new User(UserKind.ROOT, 0, null), rootKey);
        
        // Classify all non-file objects
        Set<COSObjectKey> sharedPageGroup = new TreeSet<COSObjectKey>();
        Set<COSObjectKey> sharedCatalog = new TreeSet<COSObjectKey>();
        Set<COSObjectKey> firstPageOnly = new TreeSet<COSObjectKey>();
        Set<COSObjectKey> firstPageShared = new TreeSet<COSObjectKey>();
        Set<COSObjectKey> pageOnly = new TreeSet<COSObjectKey>();
        Set<COSObjectKey> intermediateOnly = new TreeSet<COSObjectKey>();
        Set<COSObjectKey> pageThenIntermediate = new TreeSet<COSObjectKey>();
        Set<COSObjectKey> intermediateThenPage = new TreeSet<COSObjectKey>();
        Set<COSObjectKey> global = new TreeSet<COSObjectKey>();
        // Sorts every reached object by its users, and the first matching rule wins. The rules, in
        // order, are: metadata, catalog keys, first page alone, first page with others, one later
        // page, several later pages, one thumbnail, several thumbnails, and otherwise global. For
        // example, an object used by pages 2 and 5 lands in intermediateOnly, while one used by
        // page 4 and the Info trailer entry falls through to global.
        foreach (Map.Entry<COSObjectKey, Set<User>> entry in usage.objectUsers.EntrySet()) {
            bool used = false;
            bool catalogKey = false;
            bool metadataUser = false;
            bool onFirstPage = false;
            int pageCount = 0;
            int trailerKeyCount = 0;
            int thumbCount = 0;
            foreach (User user in entry.GetValue()) {
                // ROOT is the only kind that reaches default. used therefore marks any object that
                // has the ROOT user, and such an object is left out of every set.
                switch (user.kind) {
                    case UserKind.PAGE:
                        if (user.page == 0) {
                            onFirstPage = true;
                        }
                        else {
                            ++pageCount;
                        }
                        break;
                    case UserKind.TRAILER_KEY:
                        ++trailerKeyCount;
                        break;
                    case UserKind.THUMB:
                        ++thumbCount;
                        break;
                    case UserKind.ROOT_KEY:
                        if (CatalogKeys.Contains(user.key)) {
                            catalogKey = true;
                        }
                        else if (JString.Equals(METADATA.GetName(), user.key)) {
                            metadataUser = true;
                        }
                        else {
                            // Catalog entries outside CatalogKeys and Metadata count like trailer
                            // entries. This keeps objects they share with pages out of
                            // firstPageOnly and pageOnly.
                            ++trailerKeyCount;
                        }
                        break;
                    default:
                        used = true;
                        break;
                }
            }
            COSObjectKey key = entry.GetKey();
            if (!used) {
                if (metadataUser) {
                    sharedCatalog.Add(key);
                } else if (catalogKey) {
                    sharedPageGroup.Add(key);
                } else if (onFirstPage && trailerKeyCount == 0 && pageCount == 0 &&
                        thumbCount == 0) {
                    firstPageOnly.Add(key);
                } else if (onFirstPage) {
                    firstPageShared.Add(key);
                } else if (pageCount == 1 && trailerKeyCount == 0 && thumbCount == 0) {
                    pageOnly.Add(key);
                } else if (pageCount > 1) {
                    intermediateOnly.Add(key);
                } else if (thumbCount == 1 && trailerKeyCount == 0) {
                    pageThenIntermediate.Add(key);
                } else if (thumbCount > 1) {
                    intermediateThenPage.Add(key);
                } else {
                    global.Add(key);
                }
            }
        }
        
        // When the catalog's Type equals the EmbeddedFiles name, the supplement section goes into
        // the first-page section instead of at the end of the file.
        bool embeddedFiles = JString.Equals(EMBEDDED_FILES.GetName(), rootDictionary.GetNameAsString(TYPE));
        COSObjectKey metadataKey = rootDictionary.GetItem(METADATA) is COSObject ?
                ((COSObject) rootDictionary.GetItem(METADATA)).GetIndirectKey() : null;
        // The catalog and page objects are excluded from packing so each keeps a file offset of
        // its own.
        Set<COSObjectKey> fileCatalogOnly = new HashSet<COSObjectKey>();
        fileCatalogOnly.Add(rootKey);
        foreach (COSObject page in pages) {
            fileCatalogOnly.Add(page.GetIndirectKey());
        }
        Packer packer = new Packer(document, objectStreams, fileCatalogOnly);

        // Catalog section: the catalog first, then the objects of the entries named in
        // CatalogKeys.
        List<COSObjectKey> fileCatalog = new ArrayList<COSObjectKey>();
        fileCatalog.Add(rootKey);
        fileCatalog.AddAll(packer.Pack(sharedPageGroup));

        List<COSObjectKey> fileFirstPage = new ArrayList<COSObjectKey>();
        COSObjectKey firstPage = pages.Get(0).GetIndirectKey();
        fileFirstPage.Add(firstPage);
        // The first page object was added explicitly above, so it is removed here to avoid placing
        // it twice.
        firstPageOnly.Remove(firstPage);
        List<COSObjectKey> realFirstPageOnly = new ArrayList<COSObjectKey>(firstPageOnly);
        realFirstPageOnly.AddAll(firstPageShared);
        fileFirstPage.AddAll(packer.Pack(realFirstPageOnly));

        List<COSObjectKey> fileSupplement = new ArrayList<COSObjectKey>();
        // Metadata goes first in the supplement, followed by the other sharedCatalog objects.
        // Remove returns false if metadata was not classified there.
        if (metadataKey != null && sharedCatalog.Remove(metadataKey)) {
            fileSupplement.Add(metadataKey);
        }
        fileSupplement.AddAll(sharedCatalog);
        List<COSObjectKey> fileSupplementPack = packer.Pack(fileSupplement);
        if (embeddedFiles) {
            fileFirstPage.AddAll(fileSupplementPack);
        }

        List<COSObjectKey> filePages = new ArrayList<COSObjectKey>();
        // Holds the number of file-level objects that belong to each page. For page 0 it is the
        // whole first-page section; for later pages it is the page object plus its packed
        // page-only objects. These values serve as slice lengths into filePages and feed the hint
        // table.
        int[] pageContainers = new int[pages.Size()];
        pageContainers[0] = fileFirstPage.Size();
        for (int i = 1; i < pages.Size(); ++i) {
            COSObjectKey pageKey = pages.Get(i).GetIndirectKey();
            pageOnly.Remove(pageKey);
            filePages.Add(pageKey);
            List<COSObjectKey> pack = new ArrayList<COSObjectKey>();
            foreach (COSObjectKey objectKey in
                    usage.Objects(new User(UserKind.PAGE, i, null))) {
                // Remove both tests membership and ensures an object used by a single page is
                // placed only once.
                if (pageOnly.Remove(objectKey)) {
                    pack.Add(objectKey);
                }
            }
            List<COSObjectKey> packpack = packer.Pack(pack);
            filePages.AddAll(packpack);
            pageContainers[i] = 1 + packpack.Size();
        }

        // Objects shared by several later pages are grouped by their exact set of users, so
        // objects used by the same pages are packed together. LinkedHashMap keeps the groups in
        // order of first appearance.
        Map<Set<User>, List<COSObjectKey>> sharedGroups = new LinkedHashMap<Set<User>, List<COSObjectKey>>();
        foreach (COSObjectKey shared in intermediateOnly) {
            sharedGroups.ComputeIfAbsent(usage.objectUsers.Get(shared), k => new ArrayList<COSObjectKey>()).Add(shared);
        }
        List<COSObjectKey> filePageGroup = new ArrayList<COSObjectKey>();
        foreach (List<COSObjectKey> functional in sharedGroups.Values()) {
            filePageGroup.AddAll(packer.Pack(functional));
        }

        List<COSObjectKey> fileRest = new ArrayList<COSObjectKey>();
        List<COSObjectKey> pageTree = new ArrayList<COSObjectKey>();
        // Page-tree nodes are the global objects reached from the catalog's Pages entry. Leaf
        // pages are not among them, because CollectUsage does not enter pages it did not start
        // from.
        foreach (COSObjectKey key in usage.Objects(
                new User(UserKind.ROOT_KEY, 0, PAGES.GetName()))) {
            if (global.Remove(key)) {
                pageTree.Add(key);
            }
        }
        // Thumbnails follow in page order, with each page's Thumb object placed before the other
        // objects its thumbnail walk reached.
        for (int i = 0; i < pages.Size(); ++i) {
            COSBase thumb = ((COSDictionary) pages.Get(i).Resolve()).GetItem("Thumb");
            if (thumb is COSObject && pageThenIntermediate.Remove(((COSObject) thumb).GetIndirectKey())) {
                pageTree.Add(((COSObject) thumb).GetIndirectKey());
            }
            foreach (COSObjectKey key in
                    usage.Objects(new User(UserKind.THUMB, i, null))) {
                if (pageThenIntermediate.Remove(key)) {
                    pageTree.Add(key);
                }
            }
        }
        pageTree.AddAll(pageThenIntermediate);
        pageTree.AddAll(intermediateThenPage);
        fileRest.AddAll(packer.Pack(pageTree));
        if (!embeddedFiles) {
            fileRest.AddAll(fileSupplementPack);
        }

        // Remaining global objects are grouped by the set of page indices among their users, so
        // objects needed by the same pages sit together. Objects with no page users share the
        // group keyed by the empty set.
        Map<Set<int?>, List<COSObjectKey>> groups = new LinkedHashMap<Set<int?>, List<COSObjectKey>>();
        foreach (COSObjectKey globalKey in global) {
            Set<int?> set = new TreeSet<int?>();
            foreach (User user in usage.objectUsers.Get(globalKey)) {
                if (user.kind == UserKind.PAGE) {
                    set.Add(user.page);
                }
            }
            groups.ComputeIfAbsent(set, k => new ArrayList<COSObjectKey>()).Add(globalKey);
        }
        foreach (List<COSObjectKey> functional in groups.Values()) {
            fileRest.AddAll(packer.Pack(functional));
        }

        // Numbering runs as follows: later pages, the shared page group and the rest get numbers
        // from 1, then come the main cross-reference stream if any and the members of their
        // streams. The linearization dictionary starts the first-page range, followed by the
        // first-page cross-reference stream if any, the catalog section, the hint stream, the
        // first-page section and the first-page stream members.
        Map<COSObjectKey, long?> numbers = new HashMap<COSObjectKey, long?>();
        List<COSObjectKey> fileObjects = new ArrayList<COSObjectKey>(filePages);
        fileObjects.AddAll(filePageGroup);
        fileObjects.AddAll(fileRest);
        long next = 1L;
        foreach (COSObjectKey key in fileObjects) {
            numbers.Put(key, next++);
        }
        // Zero means no number was reserved; the value is used only when object streams are on.
        long restXrefNumber = objectStreams ? next++ : 0L;
        List<COSObjectKey> restMembers = packer.MembersOf(fileObjects);
        foreach (COSObjectKey key in restMembers) {
            numbers.Put(key, next++);
        }
        // firstPageStart is both the first number of the first-page cross-reference range and the
        // Size of the main one, which covers numbers 0 to firstPageStart - 1.
        long firstPageStart = next;
        long linearizationNumber = next++;
        long firstPageXrefNumber = objectStreams ? next++ : 0L;
        foreach (COSObjectKey key in fileCatalog) {
            numbers.Put(key, next++);
        }
        long hintNumber = next++;
        foreach (COSObjectKey key in fileFirstPage) {
            numbers.Put(key, next++);
        }
        List<COSObjectKey> firstPageMembers = packer.MembersOf(fileCatalog);
        firstPageMembers.AddAll(packer.MembersOf(fileFirstPage));
        foreach (COSObjectKey key in firstPageMembers) {
            numbers.Put(key, next++);
        }
        // One more than the highest number handed out; it becomes the Size entry of the first-page
        // trailer.
        long size = next;
        // Stream keys created by Packer are subtracted so objectCount counts only document
        // objects. The check throws unless every list entry got a distinct number and the document
        // objects placed match those CollectUsage found.
        int objectCount = numbers.Size() - packer.members.Size();
        if (numbers.Size() != fileObjects.Size() + restMembers.Size() + fileCatalog.Size() + fileFirstPage.Size() + firstPageMembers.Size()
                || objectCount != usage.objectUsers.Size()) {
            throw new COSException("Unexpected number of objects: " + objectCount + " instead of " + usage.objectUsers.Size());
        }

        Map<COSObjectKey, sbyte[]> bodies = new HashMap<COSObjectKey, sbyte[]>();
        // Members of object streams are skipped, because their bytes are written inside their
        // stream's body.
        foreach (COSObjectKey key in numbers.KeySet()) {
            if (!packer.container.ContainsKey(key)) {
                List<COSObjectKey> members = packer.members.Get(key);
                if (members != null) {
                    bodies.Put(key, Body(numbers.Get(key).Value, ObjectStream(document, members, numbers)));
                } else {
                    COSBase value = document.GetObject(key);
                    // A key with no object in the document is written as null.
                    bodies.Put(key, Body(numbers.Get(key).Value, Copy(value == null ? COSNull.NULL : value, numbers)));
                }
            }
        }
        COSBase id = trailer.GetItem(ID);
        // An existing trailer ID array is kept; otherwise one is derived from the object bodies.
        if (!(id is COSArray)) {
            id = FileId(bodies, fileObjects, fileCatalog, fileFirstPage);
        }
        string idString = ValueString(id, numbers);
        COSBase info = trailer.GetItem(INFO);
        string infoString;
        // Info is referenced only when it names an object that received a new number; otherwise
        // the trailers leave it out.
        if (!(info is COSObject) || !numbers.ContainsKey(((COSObject) info).GetIndirectKey())) {
            infoString = "";
        } else {
            infoString = "/Info " + numbers.Get(((COSObject) info).GetIndirectKey()) + " 0 R";
        }
        sbyte[] header = Header(document.GetVersion());
        // Counts the entries of the first-page cross-reference: the linearization dictionary, the
        // first-page cross-reference stream when used, the catalog section, the hint stream, the
        // first-page section and their packed members. Without object streams firstPageMembers is
        // empty, since a disabled Packer creates no streams.
        int firstPageCount = 1 + (objectStreams ? 1 : 0) + fileCatalog.Size() + 1 + fileFirstPage.Size() + firstPageMembers.Size();
        // Placeholders put zeros in every padded field. Because Pad and the fixed-width rows keep
        // lengths independent of the values, offsets computed from the placeholders stay valid
        // once the real strings replace them.
        string linearizationPlaceholder = LinearizationDictionary(linearizationNumber, 0L, 0L, 0L, 0L, 0L, pages.Size(), 0L);
        string firstPageXrefPlaceholder;
        if (!objectStreams) {
            firstPageXrefPlaceholder = XrefTable(firstPageStart, firstPageCount, new long[firstPageCount], size,
                    numbers.Get(rootKey).Value, infoString, idString, 0L);
        } else {
            firstPageXrefPlaceholder = XrefStream(firstPageXrefNumber, firstPageStart, firstPageCount,
                    new sbyte[firstPageCount * EntryWidth], size, numbers.Get(rootKey).Value, infoString, idString, 0L);
        }
        // position starts right after the first-page cross-reference and advances by each body
        // length in file order.
        long position = header.Length + JString.Length(linearizationPlaceholder) + JString.Length(firstPageXrefPlaceholder);
        long firstPageXrefOffset = header.Length + JString.Length(linearizationPlaceholder);
        Map<COSObjectKey, long?> filePositions = new HashMap<COSObjectKey, long?>();
        foreach (COSObjectKey key in fileCatalog) {
            filePositions.Put(key, position);
            position += bodies.Get(key).Length;
        }
        // hintOffset is where the hint stream will start. Its length is not known yet, so the
        // positions after it are shifted once the stream has been built.
        long hintOffset = position;
        List<COSObjectKey> afterHint = new ArrayList<COSObjectKey>(fileFirstPage);
        afterHint.AddAll(fileObjects);
        foreach (COSObjectKey key in afterHint) {
            filePositions.Put(key, position);
            position += bodies.Get(key).Length;
        }
        int outlineHintOffset = -1;

        // The shared object table lists the first-page section followed by the shared page group,
        // and sharedIndex gives each entry its row.
        List<COSObjectKey> sharedObjects = new ArrayList<COSObjectKey>(fileFirstPage);
        sharedObjects.AddAll(filePageGroup);
        Map<COSObjectKey, int?> sharedIndex = new HashMap<COSObjectKey, int?>();
        for (int i = 0; i < sharedObjects.Size(); ++i) {
            sharedIndex.Put(sharedObjects.Get(i), i);
        }
        long[] pageMemberLength = new long[pages.Size()];
        List<List<int?>> pageMemberships = new ArrayList<List<int?>>();
        
        int pageOffset = 0;
        // Page 0's objects are the first-page section. Each later page i takes the next
        // pageContainers[i] entries of filePages, which were appended in page order.
        for (int i = 0; i < pages.Size(); ++i) {
            List<COSObjectKey> members = i == 0 ? fileFirstPage : filePages.SubList(
                    pageOffset, pageOffset + pageContainers[i]);
            if (i > 0) {
                pageOffset += pageContainers[i];
            }
            foreach (COSObjectKey member in members) {
                pageMemberLength[i] += bodies.Get(member).Length;
            }
            List<int?> memberships = new ArrayList<int?>();
            // For later pages, the rows referenced are those of objects used by more than one user
            // that lie in a shared-table file object, with packed members mapped to their stream.
            // The TreeSet removes duplicates and sorts the indices.
            if (i > 0) {
                Set<int?> pack = new TreeSet<int?>();
                foreach (COSObjectKey objectKey in usage.Objects(
                        new User(UserKind.PAGE, i, null))) {
                    int? index = sharedIndex.Get(packer.FileObject(objectKey));
                    if (usage.objectUsers.Get(objectKey).Size() > 1 && index.HasValue) {
                        pack.Add(index);
                    }
                }
                memberships.AddAll(pack);
            }
            pageMemberships.Add(memberships);
        }
        
        // pages is not empty here, since that case threw earlier, so every minimum below is
        // replaced by a real value.
        int minpageContainer = int.MaxValue;
        int maxpageContainer = 0;
        long minpageMemberLength = long.MaxValue;
        long maxpageMemberLength = 0;
        int maxNumberOfSharedPageMemberships = 0;
        for (int i = 0; i < pages.Size(); ++i) {
            minpageContainer = JMath.Min(minpageContainer, pageContainers[i]);
            maxpageContainer = JMath.Max(maxpageContainer, pageContainers[i]);
            minpageMemberLength = JMath.Min(minpageMemberLength, pageMemberLength[i]);
            maxpageMemberLength = JMath.Max(maxpageMemberLength, pageMemberLength[i]);
            maxNumberOfSharedPageMemberships =
                    JMath.Max(maxNumberOfSharedPageMemberships, pageMemberships.Get(i).Size());
        }

        // Field widths in bits. BitsNeeded(0) is 0, so when every page has the same value the
        // per-page entries take no bits.
        int deltaPageContainer = BitsNeeded(maxpageContainer - minpageContainer);
        int deltaPageMemberLength = BitsNeeded(maxpageMemberLength - minpageMemberLength);
        int deltaNumberOfSharedPageMemberships = BitsNeeded(maxNumberOfSharedPageMemberships);
        int deltaSharedObject = BitsNeeded(sharedObjects.Size());
        
        // Writes the page offset hint table: a header of fixed-width fields in this order, several
        // of them zero, followed by per-page arrays that are each padded to a byte boundary with
        // Flush. Positions written into the tables are read before the hint-stream shift further
        // down, so they exclude the hint stream's own bytes.
        BitWriter bitWriter = new BitWriter();
        bitWriter.Write(minpageContainer, 32);
        bitWriter.Write(filePositions.Get(firstPage).Value, 32);
        bitWriter.Write(deltaPageContainer, 16);
        bitWriter.Write(minpageMemberLength, 32);
        bitWriter.Write(deltaPageMemberLength, 16);
        bitWriter.Write(0, 32);
        bitWriter.Write(0, 16);
        bitWriter.Write(minpageMemberLength, 32);
        bitWriter.Write(deltaPageMemberLength, 16);
        bitWriter.Write(deltaNumberOfSharedPageMemberships, 16);
        bitWriter.Write(deltaSharedObject, 16);
        bitWriter.Write(0, 16);
        bitWriter.Write(4, 16);
        // Per-page object counts are written as deltas from the minimum. For example, counts 3, 1
        // and 4 have minimum 1 and width 2, so the entries are 2, 0 and 3.
        for (int i = 0; i < pages.Size(); ++i) {
            bitWriter.Write(pageContainers[i] - minpageContainer, deltaPageContainer);
        }
        bitWriter.Flush();
        for (int i = 0; i < pages.Size(); ++i) {
            bitWriter.Write(pageMemberLength[i] - minpageMemberLength, deltaPageMemberLength);
        }
        bitWriter.Flush();
        for (int i = 0; i < pages.Size(); ++i) {
            bitWriter.Write(pageMemberships.Get(i).Size(), deltaNumberOfSharedPageMemberships);
        }
        bitWriter.Flush();
        for (int i = 0; i < pages.Size(); ++i) {
            // Membership indices for all pages are written back to back; the counts written just
            // above tell a reader where each page's list ends.
            foreach (int? membership in pageMemberships.Get(i)) {
                bitWriter.Write(membership.Value, deltaSharedObject);
            }
        }
        bitWriter.Flush();
        // The per-page lengths are written a second time as one more per-page array.
        for (int i = 0; i < pages.Size(); ++i) {
            bitWriter.Write(pageMemberLength[i] - minpageMemberLength, deltaPageMemberLength);
        }
        bitWriter.Flush();
        // Offset of the shared object table within the uncompressed hint data; it is stored under
        // S in the hint stream.
        int sharedHintOffset = bitWriter.Size();
        
        // Shared Object Hint Table
        long minSharedLength = long.MaxValue;
        long maxSharedLength = 0;
        // sharedObjects always holds at least the first page object, so the minimum comes from a
        // real length.
        foreach (COSObjectKey objKey in sharedObjects) {
            minSharedLength = JMath.Min(minSharedLength, (long) bodies.Get(objKey).Length);
            maxSharedLength = JMath.Max(maxSharedLength, (long) bodies.Get(objKey).Length);
        }
        int deltaSharedLength = BitsNeeded(maxSharedLength - minSharedLength);
        // The first entry of the shared page group is given by its number and position, or by
        // zeros when the group is empty.
        bitWriter.Write(filePageGroup.IsEmpty() ? 0L : numbers.Get(filePageGroup.Get(0)).Value, 32);
        bitWriter.Write(filePageGroup.IsEmpty() ? 0L : filePositions.Get(filePageGroup.Get(0)).Value, 32);
        bitWriter.Write(fileFirstPage.Size(), 32);
        bitWriter.Write(sharedObjects.Size(), 32);
        bitWriter.Write(0, 16);
        bitWriter.Write(minSharedLength, 32);
        bitWriter.Write(deltaSharedLength, 16);
        foreach (COSObjectKey objectKey in sharedObjects) {
            bitWriter.Write(bodies.Get(objectKey).Length - minSharedLength, deltaSharedLength);
        }
        bitWriter.Flush();
        // One zero bit per shared object, then padding to a byte boundary.
        for (int i = 0; i < sharedObjects.Size(); ++i) {
            bitWriter.Write(0, 1);
        }
        bitWriter.Flush();

        // Supplement table: the number, position and count of the supplement's file objects and
        // their total body length, written only when a supplement exists.
        if (!fileSupplementPack.IsEmpty()) {
            outlineHintOffset = bitWriter.Size();
            long lengthOfSupplement = 0;
            foreach (COSObjectKey supplement in fileSupplementPack) {
                lengthOfSupplement += bodies.Get(supplement).Length;
            }
            bitWriter.Write(numbers.Get(fileSupplementPack.Get(0)).Value, 32);
            bitWriter.Write(filePositions.Get(fileSupplementPack.Get(0)).Value, 32);
            bitWriter.Write(fileSupplementPack.Size(), 32);
            bitWriter.Write(lengthOfSupplement, 32);
            bitWriter.Flush();
        }
        sbyte[] hintBytes = bitWriter.ToByteArray();

        // The hint data is stored Flate-compressed. S and, when present, FIRST_PAGE_OBJECT hold
        // offsets into the uncompressed bytes.
        COSStream hintStream = new COSStream();
        hintStream.SetName(FILTER, FLATE_DECODE);
        hintStream.SetInt(S, sharedHintOffset);
        if (outlineHintOffset >= 0) {
            hintStream.SetInt(FIRST_PAGE_OBJECT, outlineHintOffset);
        }
        hintStream.SetRawData(Flate(hintBytes));
        sbyte[] hintBody = Body(hintNumber, hintStream);
        // Now that the hint length is known, every object after the hint stream moves forward by
        // it; the catalog section before the hint stream is unaffected.
        foreach (COSObjectKey objectKey in afterHint) {
            filePositions.Put(objectKey, filePositions.Get(objectKey).Value + hintBody.Length);
        }

        // The main cross-reference follows the last object, so its offset is the end of the bodies
        // plus the hint body.
        long mainXrefOffset = position + hintBody.Length;
        COSObjectKey lastFirstPageObject = fileFirstPage.Get(fileFirstPage.Size() - 1);
        long firstPageEnd = filePositions.Get(lastFirstPageObject).Value + bodies.Get(lastFirstPageObject).Length;

        string mainXref;
        long firstPageXrefEntry;
        if (objectStreams) {
            mainXref = MainXrefStream(restXrefNumber, mainXrefOffset, fileObjects, restMembers, firstPageStart,
                    filePositions, numbers, packer, idString, firstPageXrefOffset);
            // In stream mode, the T value points at the byte just before the main cross-reference
            // stream object.
            firstPageXrefEntry = mainXrefOffset - 1L;
        } else {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("xref\n0 ").Append(firstPageStart).Append('\n');
            // In table mode, the T value is the newline ending the subsection header, just before
            // the first entry. For example, with firstPageStart 12 the header "xref\n0 12\n" is 10
            // characters long, giving mainXrefOffset + 9.
            firstPageXrefEntry = mainXrefOffset + stringBuilder.Length() - 1L;
            // Entry 0 is the free-list head with generation 65535, followed by one entry per file
            // object, numbered 1, 2 and so on.
            stringBuilder.Append(XrefEntry(0L, 65535, 'f'));
            foreach (COSObjectKey objectKey in fileObjects) {
                stringBuilder.Append(XrefEntry(filePositions.Get(objectKey).Value, 0, 'n'));
            }
            // startxref points back to the first-page cross-reference, which in turn names this
            // table through its Prev entry.
            stringBuilder.Append("trailer\n<</Size ").Append(firstPageStart).Append("/ID")
                    .Append(idString).Append(">>\nstartxref\n").Append(firstPageXrefOffset)
                    .Append("\n%%EOF\n");
            mainXref = stringBuilder.ToString();
        }
        long fileLength = mainXrefOffset + JString.Length(mainXref);

        string linearization = LinearizationDictionary(linearizationNumber, fileLength, hintOffset, hintBody.Length,
                numbers.Get(firstPage).Value, firstPageEnd, pages.Size(), firstPageXrefEntry);
        string firstPageXref;
        if (objectStreams) {
            // Rows follow the first-page number order. The linearization dictionary, this
            // cross-reference stream, the catalog section, the hint stream and the first-page
            // section get type-1 rows with offsets. Packed members then get type-2 rows giving
            // their stream number and index within it.
            sbyte[] hintStreamPrefix = new sbyte[firstPageCount * EntryWidth];
            int s = 0;
            s = PutEntry(hintStreamPrefix, s, 1, header.Length, 0);
            s = PutEntry(hintStreamPrefix, s, 1, firstPageXrefOffset, 0);
            foreach (COSObjectKey objectKey in fileCatalog) {
                s = PutEntry(hintStreamPrefix, s, 1, filePositions.Get(objectKey).Value, 0);
            }
            s = PutEntry(hintStreamPrefix, s, 1, hintOffset, 0);
            foreach (COSObjectKey objectKey in fileFirstPage) {
                s = PutEntry(hintStreamPrefix, s, 1, filePositions.Get(objectKey).Value, 0);
            }
            foreach (COSObjectKey objectKey in firstPageMembers) {
                COSObjectKey streamKey = packer.container.Get(objectKey);
                s = PutEntry(hintStreamPrefix, s, 2, numbers.Get(streamKey).Value, packer.members.Get(streamKey).IndexOf(objectKey));
            }
            firstPageXref = XrefStream(firstPageXrefNumber, firstPageStart, firstPageCount, hintStreamPrefix, size,
                    numbers.Get(rootKey).Value, infoString, idString, mainXrefOffset);
        } else {
            // The table holds only offsets, in the same order, with no entry for a cross-reference
            // stream and no packed members.
            long[] offsets = new long[firstPageCount];
            int s = 0;
            offsets[s++] = header.Length;
            foreach (COSObjectKey objectKey in fileCatalog) {
                offsets[s++] = filePositions.Get(objectKey).Value;
            }
            offsets[s++] = hintOffset;
            foreach (COSObjectKey objectKey in fileFirstPage) {
                offsets[s++] = filePositions.Get(objectKey).Value;
            }
            firstPageXref = XrefTable(firstPageStart, firstPageCount, offsets, size, numbers.Get(rootKey).Value,
                    infoString, idString, mainXrefOffset);
        }
        // Each real string must match its placeholder in length, or every offset computed from the
        // placeholder would be off, so a mismatch throws.
        if (JString.Length(linearization) != JString.Length(linearizationPlaceholder)
                || JString.Length(firstPageXref) != JString.Length(firstPageXrefPlaceholder)) {
            throw new COSException("Can't happen until you improvise to save memory");
        }

        // Pieces are written in the same order in which their positions were computed, and the
        // final length is compared with fileLength.
        ByteArrayOutputStream output = new ByteArrayOutputStream((int) fileLength);
        output.Write(header, 0, header.Length);
        WriteText(output, linearization);
        WriteText(output, firstPageXref);
        foreach (COSObjectKey objectKey in fileCatalog) {
            output.Write(bodies.Get(objectKey), 0, bodies.Get(objectKey).Length);
        }
        output.Write(hintBody, 0, hintBody.Length);
        foreach (COSObjectKey objectKey in afterHint) {
            output.Write(bodies.Get(objectKey), 0, bodies.Get(objectKey).Length);
        }
        WriteText(output, mainXref);
        if (output.Size() != fileLength) {
            throw new COSException("Expected: " + output.Size() + " got: " + fileLength);
        }
        return output.ToByteArray();
    }
    
    /// <summary>
    /// Flattens the page tree into pages in tree order. Attributes listed in InheritedKeys are
    /// removed from intermediate nodes and carried down, with a nearer ancestor's value replacing a
    /// farther one's, and are set on each leaf that lacks them. A node that does not resolve to a
    /// dictionary is ignored, and a node seen twice throws.
    /// </summary>
    private static void CollectPages(COSDocument document, COSBase node, Map<COSName, COSBase> inherited, List<COSObject> pages, Set<COSDictionary> visited) {
        COSBase resolved = node == null ? null : node.Resolve();
        if (!(resolved is COSDictionary dictionary)) {
            return;
        }
        if (!visited.Add(dictionary)) {
            throw new COSException("Linearizing a broken page tree is not possible");
        }
        COSArray kids = dictionary.GetArray(KIDS);
        // A node without Kids counts as a page. It must be an indirect reference because the
        // page's key is what gets placed and numbered.
        if (kids == null) {
            if (!(node is COSObject)) {
                throw new COSException("Pages must be indirect in linearized documents");
            }
            foreach (Map.Entry<COSName, COSBase> key in inherited.EntrySet()) {
                if (dictionary.GetItem(key.GetKey()) == null) {
                    dictionary.SetItem(key.GetKey(), key.GetValue());
                }
            }
            // A page without a Type entry gets Type Page, which is the test CollectUsage uses to
            // recognize pages.
            if (dictionary.GetItem(TYPE) == null) {
                dictionary.SetItem(TYPE, PAGE);
            }
            pages.Add((COSObject) node);
            return;
        }
        Map<COSName, COSBase> childInherited = new LinkedHashMap<COSName, COSBase>(inherited);
        foreach (COSName key in InheritedKeys) {
            COSBase value = dictionary.RemoveItem(key);
            if (value != null) {
                // Direct dictionaries and arrays are made indirect before being copied onto
                // several leaves, so those pages refer to one shared object instead of each
                // carrying a copy.
                if (!(value is COSObject) && value.GetKey() == null &&
                        (value is COSDictionary || value is COSArray)) {
                    value = document.CreateNewIndirectObject(value);
                }
                childInherited.Put(key, value);
            }
        }
        foreach (COSBase kid in kids) {
            CollectPages(document, kid, childInherited, pages, visited);
        }
    }

    /// <summary>
    /// Depth-first walk from start using an explicit stack, recording under user every keyed object
    /// it reaches. set stops revisits within this one walk, so cycles end. Page dictionaries other
    /// than the start are not entered, a page's Parent is not followed, and a page's Thumb is
    /// walked under a THUMB user for the same page index.
    /// </summary>
    private static void CollectUsage(Usage usage, User user, COSBase start) {
        if (start == null) {
            return;
        }
        Set<COSObjectKey> set = new HashSet<COSObjectKey>();
        Deque<Frame> frames = new ArrayDeque<Frame>();
        frames.Push(new Frame(user, start, true));
        while (!frames.IsEmpty()) {
            Frame frame = frames.Pop();
            COSBase value = frame.value;
            // A direct value may still carry a key; for a reference, the referenced key replaces
            // it and the value resolves to the target.
            COSObjectKey key = value.GetKey();
            if (value is COSObject reference) {
                key = reference.GetIndirectKey();
                value = reference.GetObject();
            }
            bool page = value is COSDictionary dictionary &&
                    COSName.PAGE.Equals(dictionary.GetDictionaryObject(TYPE));
            // Stops at other pages. For example, a link from page 1 to page 3 does not record page
            // 3's resources as used by page 1.
            if (page && !frame.top) {
                continue;
            }
            if (key != null) {
                if (!set.Add(key)) {
                    continue;
                }
                usage.Record(frame.user, key);
            }
            if (value is COSArray array) {
                foreach (COSBase item in array) {
                    if (item != null) {
                        frames.Push(new Frame(frame.user, item, false));
                    }
                }
            }
            else if (value is COSDictionary dictionary1) {
                foreach (Map.Entry<COSName, COSBase> entry in dictionary1.EntrySet()) {
                    // Null and COSNull entries are skipped; null array items are skipped just
                    // above.
                    if (entry.GetValue() == null || entry.GetValue() is COSNull) {
                        continue;
                    }
                    string name = entry.GetKey().GetName();
                    if (page && JString.Equals("Thumb", name)) {
                        frames.Push(new Frame(new User(UserKind.THUMB, frame.user.page, null),
                                entry.GetValue(), false));
                    }
                    else if (!page || !JString.Equals("Parent", name)) {
                        frames.Push(new Frame(frame.user, entry.GetValue(), false));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deep-copies value for writing, replacing every reference inside it with one that uses the
    /// new number; stream data is copied raw without re-encoding. Renumber turns any keyed value
    /// into a reference, so the top-level object goes through Copy to be written out itself rather
    /// than as a reference to itself.
    /// </summary>
    private static COSBase Copy(COSBase value, Map<COSObjectKey, long?> numbers) {
        if (value is COSObject) {
            return Renumber(value, numbers);
        } else {
            if (value is COSStream) {
                COSStream stream = (COSStream) value;
                COSStream stream1 = new COSStream();
                foreach (Map.Entry<COSName, COSBase> entry in stream.EntrySet()) {
                    stream1.SetItem(entry.GetKey(), Renumber(entry.GetValue(), numbers));
                }
                stream1.SetRawData(stream.GetRawData());
                return stream1;
            }
            if (value is COSDictionary) {
                COSDictionary dictionary = new COSDictionary();
                foreach (Map.Entry<COSName, COSBase> entry in ((COSDictionary) value).EntrySet()) {
                    dictionary.SetItem(entry.GetKey(), Renumber(entry.GetValue(), numbers));
                }
                return dictionary;
            }
            if (value is COSArray) {
                COSArray array = new COSArray();
                foreach (COSBase item in (COSArray) value) {
                    array.Add(Renumber(item, numbers));
                }
                return array;
            } else
                return value;
        }
    }

    /// <summary>
    /// A keyed value becomes a reference with its new number and generation 0. A key without a new
    /// number becomes null, so references to objects left out of the output disappear. Values
    /// without a key are copied recursively.
    /// </summary>
    private static COSBase Renumber(COSBase value, Map<COSObjectKey, long?> numbers) {
        if (value == null) {
            return null;
        }
        COSObjectKey key = value is COSObject ? ((COSObject) value).GetIndirectKey() : value.GetKey();
        if (key != null) {
            long? number = numbers.Get(key);
            if (number.HasValue) {
                return new COSObject((COSDocument) null, new COSObjectKey(number.Value, 0));
            } else {
                return COSNull.NULL;
            }
        }
        return Copy(value, numbers);
    }

    /// <summary>
    /// Serializes value through COSWriter as the indirect object `number` with generation 0.
    /// </summary>
    private static sbyte[] Body(long number, COSBase value) {
        ByteArrayOutputStream stream = new ByteArrayOutputStream();
        new COSWriter(stream).WriteIndirectObject(new COSObjectKey(number, 0), value);
        return stream.ToByteArray();
    }

    /// <summary>
    /// Serializes a renumbered value. Latin-1 maps each byte to one character, so the string length
    /// equals the byte length used in the offset arithmetic.
    /// </summary>
    private static string ValueString(COSBase value, Map<COSObjectKey, long?> numbers) {
        ByteArrayOutputStream stream = new ByteArrayOutputStream();
        new COSWriter(stream).WriteValue(Renumber(value, numbers));
        return JString.NewString(stream.ToByteArray(), Latin1);
    }

    /// <summary>
    /// MD5 over the bodies in catalog, first-page and rest order; the same hash fills both entries
    /// of the ID array, which are forced to hex form.
    /// </summary>
    private static COSArray FileId(Map<COSObjectKey, sbyte[]> bodies, List<COSObjectKey> rest, List<COSObjectKey> catalog, List<COSObjectKey> firstPage) {
        try {
            MessageDigest instance = MessageDigest.GetInstance("MD5");
            foreach (List<COSObjectKey> collection in
                    Arrays.AsList(catalog, firstPage, rest)) {
                foreach (COSObjectKey key in collection) {
                    instance.Update(bodies.Get(key));
                }
            }
            sbyte[] hash = instance.Digest();
            COSArray id = new COSArray();
            for (int i = 0; i < 2; i++) {
                COSString hexString = new COSString(hash);
                hexString.SetForceHexForm(true);
                id.Add(hexString);
            }
            return id;
        } catch (NoSuchAlgorithmException e1) {
            throw new COSException("MD5 not supported", e1);
        }
    }

    /// <summary>
    /// Writes the version line, raised to at least 1.2 and shown with one decimal, followed by a
    /// fixed comment line of four bytes.
    /// </summary>
    private static sbyte[] Header(float version) {
        ByteArrayOutputStream stream = new ByteArrayOutputStream();
        WriteText(stream, JString.Format("%PDF-%.1f\n", JMath.Max(version, 1.2f)));
        stream.Write('%');
        stream.Write(0xe2);
        stream.Write(0xe3);
        stream.Write(0xcf);
        stream.Write(0xd3);
        stream.Write('\n');
        return stream.ToByteArray();
    }

    /// <summary>
    /// Every value not known when the placeholder is made goes through Pad. The dictionary's own
    /// number and the page count are known from the start and are written as they are.
    /// </summary>
    private static string LinearizationDictionary(long number, long fileLength, long hintOffset, long hintLength, long firstPageObject, long firstPageEnd, int pageCount, long xrefEntry) {
        return number + " 0 obj\n<</Linearized 1/L " + Pad(fileLength) + "/H[" + Pad(hintOffset) + " " + Pad(hintLength) +
                "]/O " + Pad(firstPageObject) + "/E " + Pad(firstPageEnd) + "/N " + pageCount + "/T " +
                Pad(xrefEntry) + ">>\nendobj\n";
    }

    /// <summary>
    /// Uses fixed-width XrefEntry rows and a padded Prev, so a placeholder with zero offsets has
    /// the same length as the final table.
    /// </summary>
    private static string XrefTable(long first, int count, long[] offsets, long size, long root, string info, string id, long prev) {
        StringBuilder stringBuilder = new StringBuilder();

        stringBuilder.Append("xref\n").Append(first).Append(' ').Append(count).Append('\n');
        foreach (long offset in offsets) {
            stringBuilder.Append(XrefEntry(offset, 0, 'n'));
        }
        stringBuilder.Append("trailer\n<</Size ").Append(size).Append(info)
                .Append("/Root ").Append(root).Append(" 0 R/ID")
                .Append(id).Append("/Prev ")
                .Append(Pad(prev)).Append(">>\nstartxref\n0\n%%EOF\n");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Entries are embedded raw as Latin-1 text and Prev is padded, so the length depends only on
    /// entries.Length and on values that do not change. Unlike the main stream, this one is not
    /// compressed.
    /// </summary>
    private static string XrefStream(long number, long first, int count, sbyte[] entries, long size, long root, string info, string id, long prev) {
        return number + " 0 obj\n<</ID" + id +
                "/Index[" + first + " " + count + "]" +
                info + "/Length " + entries.Length + "/Prev " + Pad(prev) + "/Root " + root +
                " 0 R/Size " + size + "/Type/XRef/W[1 4 2]>>stream\n" + JString.NewString(entries, Latin1) + "\nendstream\nendobj\n";
    }

    /// <summary>
    /// Writes one 7-byte row: the type, the offset as four big-endian bytes, and the index as two
    /// big-endian bytes; returns the next row number. For example, offset 0x01020304 fills bytes 1
    /// to 4 with 01 02 03 04.
    /// </summary>
    private static int PutEntry(sbyte[] entries, int row, int type, long offset, int index) {
        int start = row * EntryWidth;
        entries[start] = (sbyte) type;
        for (int i = 3; i >= 0; --i) {
            entries[start + 4 - i] = (sbyte) (offset >>> (8 * i));
        }
        entries[start + 5] = (sbyte) (index >>> 8);
        entries[start + 6] = (sbyte) index;
        return row + 1;
    }

    /// <summary>
    /// Builds the compressed main cross-reference stream covering numbers 0 to size - 1. The offset
    /// field is just wide enough for offset, which is this stream's own position and lies after
    /// every object it lists. For example, offset 70000 needs three bytes, giving rows of 6 bytes.
    /// </summary>
    private static string MainXrefStream(long number, long offset, List<COSObjectKey> fileObjects, List<COSObjectKey> packedObjects, long size, Map<COSObjectKey, long?> positions, Map<COSObjectKey, long?> numbers, Packer packer, string id, long startxref) {
        int offsetBytes = 1;
        while (offset >>> (8 * offsetBytes) != 0) {
            ++offsetBytes;
        }
        int width = 1 + offsetBytes + 2;
        sbyte[] body = new sbyte[(int) size * width];
        // Row 0 keeps type 0 and gets 0xFFFF in its last two bytes, marking the free-list head.
        body[1 + offsetBytes] = -1;
        body[2 + offsetBytes] = -1;
        foreach (COSObjectKey key in fileObjects) {
            PutRow(body, numbers.Get(key).Value, width, 1, positions.Get(key).Value, 0);
        }
        foreach (COSObjectKey key in packedObjects) {
            COSObjectKey streamKey = packer.container.Get(key);
            PutRow(body, numbers.Get(key).Value, width, 2, numbers.Get(streamKey).Value, packer.members.Get(streamKey).IndexOf(key));
        }
        // The stream's own row points at offset.
        PutRow(body, number, width, 1, offset, 0);
        sbyte[] data = Flate(body);
        return number + " 0 obj\n<</Filter/FlateDecode/Length " + data.Length + "/Type/XRef/W[1 " + offsetBytes + " 2]/Index[0 " + size + "]/ID"
                + id + ">>\nstream\n" + JString.NewString(data, Latin1) + "\nendstream\nendobj\nstartxref\n" + startxref + "\n%%EOF\n";
    }

    /// <summary>
    /// Writes one row: the type byte, then value big-endian across the middle bytes with the low
    /// byte last, then index in the final two bytes.
    /// </summary>
    private static void PutRow(sbyte[] rows, long row, int width, int type, long value, int index) {
        int start = (int) row * width;
        rows[start] = (sbyte) type;
        long rest = value;
        for (int j = width - 3; j >= 1; --j) {
            rows[start + j] = (sbyte) rest;
            rest >>>= 8;
        }
        rows[start + width - 2] = (sbyte) (index >>> 8);
        rows[start + width - 1] = (sbyte) index;
    }
 
    /// <summary>
    /// Builds an object stream: a header of "number offset" pairs, with offsets counted from the
    /// start of the object data, then each object renumbered and written followed by a newline. N
    /// is the member count and First is the header length. For example, members 5 and 6, where the
    /// first takes 20 bytes, give the header "5 0 6 21 ".
    /// </summary>
    private static COSStream ObjectStream(COSDocument document, List<COSObjectKey> keys, Map<COSObjectKey, long?> numbers) {
        ByteArrayOutputStream stream = new ByteArrayOutputStream();
        COSWriter writer = new COSWriter(stream);
        StringBuilder stringBuilder = new StringBuilder();
        foreach (COSObjectKey key in keys) {
            stringBuilder.Append(numbers.Get(key)).Append(' ').Append(stream.Size()).Append(' ');
            COSBase object1 = document.GetObject(key);
            Copy(object1 == null ? COSNull.NULL : object1, numbers).Accept<object>(writer);
            writer.WriteAscii("\n");
        }
        sbyte[] bytes = JString.GetBytes(stringBuilder.ToString(), Latin1);
        ByteArrayOutputStream output = new ByteArrayOutputStream();
        output.Write(bytes, 0, bytes.Length);
        sbyte[] bytes1 = stream.ToByteArray();
        output.Write(bytes1, 0, bytes1.Length);
        COSStream objectStream = new COSStream();
        objectStream.SetName(TYPE, OBJ_STM);
        objectStream.SetInt(N, keys.Size());
        objectStream.SetInt(FIRST, bytes.Length);
        objectStream.SetName(FILTER, FLATE_DECODE);
        objectStream.SetRawData(Flate(output.ToByteArray()));
        return objectStream;
    }

    /// <summary>
    /// Left-pads with spaces to PaddedWidth and does not cut longer numbers; for example, 1234
    /// becomes six spaces followed by 1234.
    /// </summary>
    private static string Pad(long value) {
        string text = JLong.ToString(value);
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = JString.Length(text); i < PaddedWidth; i++) {
            stringBuilder.Append(' ');
        }
        return stringBuilder.Append(text).ToString();
    }

    /// <summary>
    /// Builds a 20-byte table row: the offset as 10 zero-padded digits, the generation as 5 digits,
    /// the type, then " \n". For example, offset 1234 gives "0000001234 00000 n \n".
    /// </summary>
    private static string XrefEntry(long offset, int generation, char type) {
        string first1 = JLong.ToString(offset);
        string first2 = JInteger.ToString(generation);
        return "0000000000".Substring(first1.Length) +
                first1 + ' ' + "00000".Substring(first2.Length) +
                first2 + ' ' + type + " \n";
    }

    /// <summary>
    /// Bit width of a non-negative value; for example, 5 needs 3 bits and 0 needs 0.
    /// </summary>
    private static int BitsNeeded(long value) {
        return 64 - JLong.NumberOfLeadingZeros(value);
    }

    /// <summary>
    /// Deflates at level 9 in 4096-byte steps until the compressor reports it has finished. End in
    /// the finally block releases the Deflater even when compression throws.
    /// </summary>
    private static sbyte[] Flate(sbyte[] data) {
        Deflater deflater = new Deflater(9);
        try {
            deflater.SetInput(data);
            deflater.Finish();
            ByteArrayOutputStream stream = new ByteArrayOutputStream();
            sbyte[] bytes = new sbyte[4096];
            while (!deflater.Finished()) {
                int length = deflater.Deflate(bytes);
                stream.Write(bytes, 0, length);
            }
            return stream.ToByteArray();
        } finally {
            deflater.End();
        }
    }
    
    /// <summary>
    /// Latin-1 turns each character of the generated text into exactly one byte, matching the
    /// lengths used in the offset arithmetic.
    /// </summary>
    private static void WriteText(ByteArrayOutputStream output, string text) {
        sbyte[] bytes = JString.GetBytes(text, Latin1);
        output.Write(bytes, 0, bytes.Length);
    }
}

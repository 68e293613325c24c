/*
 * Keeps the map from PDF object numbers to cross-reference entries and turns indirect references
 * into parsed objects. When reading a file, SetStartXRef queues offsets and Parse follows the xref
 * tables and streams found there, chaining through Prev and XRefStm. When that fails, Parse scans
 * the whole file for objects and trailers instead; either way it then sets the trailer and, when
 * Encrypt is present, a security handler. Fetch resolves numbers through that map, parsing at a
 * file offset or inside an object stream, and shares its cache with Add. The creating constructor
 * numbers new objects downward from int.MaxValue and builds a trailer with ID, Root and optionally
 * Info.
 */
using RallaLix.Engine.Pdf.Builder;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Parser {
    /// <summary>
    /// Parse must run before Fetch on a read file, since it fills cXrefEntries and sets encrypt;
    /// cTableState and cStreamState carry resume points only while a single xref section is being
    /// read.
    /// </summary>
    public class Objects {
        /// <summary>
        /// Codes compared with GetType() on parsed objects; each check pairs a code with the class
        /// the object is then cast to, such as TYPE_INT with Int and TYPE_STREAM with StreamObject.
        /// </summary>
        private const int TYPE_REF = 2;
        private const int TYPE_INT = 7;
        private const int TYPE_ARRAY = 9;
        private const int TYPE_DICT = 10;
        private const int TYPE_STREAM = 11;
        private const int TYPE_CMD = 13;

        /// <summary>
        /// Trailer of the first xref section ReadXRef processes; sections reached later through
        /// Prev or XRefStm never replace it, and ReadXRef returns it.
        /// </summary>
        private Dict cTrailer = null;
        /// <summary>
        /// Set by Parse once a trailer is found, or by the creating constructor; it stays null if
        /// Parse finds none even in recovery mode.
        /// </summary>
        public Dict trailer;
        private Stream.Stream cStream = null;
        //Offsets of all objects in file
        private HashMap<int?, Entry> cXrefEntries = null;
        private string cPassword;
        /// <summary>
        /// Offsets already queued through Prev or XRefStm, or found by Scan, so links that loop
        /// back are not followed twice.
        /// </summary>
        private HashMap<object, object> cXRefSeen = null;
        /// <summary>
        /// Offsets of cross-reference streams that Scan finds; each is later read on its own
        /// through ReadXRef(true).
        /// </summary>
        private Vector<object> cObjectStreams = null;
        /// <summary>
        /// Keyed by object number alone, so a lookup ignores the generation; objects made by Add
        /// are stored here too, which is how Fetch returns them.
        /// </summary>
        private HashMap<int?, PdfObject> cObjectCache = null;
        /// <summary>
        /// Non-null only while one xref table is being read; ProcessXRefTable clears it once the
        /// trailer dictionary is parsed.
        /// </summary>
        private TableState cTableState = null;
        /// <summary>
        /// Non-null only during one ProcessXRefStream call; cleared after the stream's entries are
        /// read.
        /// </summary>
        private StreamState cStreamState = null;
        /// <summary>
        /// Queue of xref section offsets; SetStartXRef seeds it and ReadXRef appends Prev and
        /// XRefStm targets while iterating over it.
        /// </summary>
        private Vector<object> cStartXrefs = null;
        /// <summary>
        /// Set by Parse when the trailer has an Encrypt entry; Fetch takes its decrypting parse
        /// path only while this is non-null.
        /// </summary>
        public SecurityHandler<ProtectionPolicy> encrypt = null;
        public SecurityHandler<ProtectionPolicy> newEncrypt = null;
        /// <summary>
        /// Parse stores its startObjectCounter argument here.
        /// </summary>
        public int objectCounter;
        /// <summary>
        /// Counts down for objects made by Add: the first gets int.MaxValue - 1, the next
        /// int.MaxValue - 2, and so on.
        /// </summary>
        public int newObjectCounter = int.MaxValue;
        /// <summary>
        /// One Id instance per number and generation, keyed by the string num_gen; GetId creates
        /// them.
        /// </summary>
        public HashMap<string, Id> ids = new HashMap<string, Id>();

        /// <summary>
        /// Snapshot that lets ReadXRefTable restart at a given entry: stream position and the
        /// parser's buf1 and buf2 before that entry, plus the current subsection header once it has
        /// been read.
        /// </summary>
        public class TableState {
            public int entryNum;
            public int streamPos;
            public Obj.Obj parserBuf1;
            public Obj.Obj parserBuf2;
            public Obj.Obj firstEntryNum;
            public Obj.Obj entryCount;

            public TableState(int entryNum, int streamPos, Obj.Obj parserBuf1, Obj.Obj parserBuf2) {
                this.entryNum = entryNum;
                this.streamPos = streamPos;
                this.parserBuf1 = parserBuf1;
                this.parserBuf2 = parserBuf2;
            }
        }

        /// <summary>
        /// One xref entry. For uncompressed entries offset is the byte position of the object
        /// header; for entries that are neither free nor uncompressed, Fetch treats offset as the
        /// object stream's number and gen as the index within it.
        /// </summary>
        public class Entry {
            public int offset;
            public int num;
            public int gen;
            public bool free;
            public bool uncompressed;
            public Obj.Obj firstEntryNum;
            public Obj.Obj entryCount;
            public override string ToString() {
                return num + "_" + gen + " " + (free ? "free"
                    : "") + (uncompressed ? "uncompressed" : "") + offset;
            }
        }

        /// <summary>
        /// Resume point for ReadXRefStream: pending (first, count) pairs in entryRanges, the three
        /// field widths, the entry to read next in the current range and the stream position before
        /// it.
        /// </summary>
        public class StreamState {
            public Array entryRanges;
            public Array byteWidths;
            public int entryNum;
            public int streamPos;

            public StreamState(Array entryRanges, Array byteWidths, int entryNum, int streamPos) {
                this.entryRanges = entryRanges;
                this.byteWidths = byteWidths;
                this.entryNum = entryNum;
                this.streamPos = streamPos;
            }
        }

        /**
         * Used when PDF document is created. Reads root and info object.
         * 
         * @param rootObj Root object.
         * @param infoObj Info object.
         */
        public Objects(PdfDoc doc, Dict rootObj, Dict infoObj) {
            // The cache must exist before Add, which stores each new object there; the xref map
            // stays empty because created objects have no file offsets.
            cObjectCache = new HashMap<int?, PdfObject>();
            cXrefEntries = new HashMap<int?, Entry>();
            // Root is added first, so it gets int.MaxValue - 1 and the Info dictionary, when
            // added, int.MaxValue - 2.
            int rootNum = Add(rootObj);
            int infoNum = -1;
            // infoNum stays -1 when IsPdfa4() is true; the Info key is then left out of the
            // trailer as well, so -1 is never put in a reference.
            if (!doc.pdfFormat.IsPdfa4()){
                infoNum = Add(infoObj);
            }

            trailer = new DictObject(this);
            // generate ID
            Str id = new Str(GenerateID(doc.GetRuntimeProperty("Title")));
            Array idObj = new Array(this);
            idObj.Add(id);
            idObj.Add(id);
            trailer.Set("ID", idObj);
            if (!doc.pdfFormat.IsPdfa4()){
                trailer.Set("Info", new Ref(GetId(infoNum, 0), this));
            }
            trailer.Set("Root", new Ref(GetId(rootNum, 0), this));
        }

        /// <summary>
        /// Constructor for reading an existing file. If SetStartXRef queues no offset before Parse,
        /// ReadXRef finds no section, returns null, and Parse falls back to Scan.
        /// </summary>
        public Objects(Stream.Stream stream, string password) {
            cStream = stream;
            cXrefEntries = new HashMap<int?, Entry>();
            cXRefSeen = new HashMap<object, object>();
            cObjectStreams = new Vector<object>();
            cStartXrefs = new Vector<object>();
            cObjectCache = new HashMap<int?, PdfObject>();
            cPassword = password;
        }

        /// <summary>
        /// Returns the shared Id for num and gen, creating it on first use; GetId(5, 0) called
        /// twice yields the same instance, stored under "5_0".
        /// </summary>
        public Id GetId(int num, int gen) {
            string s = num + "_" + gen;
            Id o = ids.Get(s);
            if (o == null) {
                o = new Id(num, gen, this);
                ids.Put(s, o);
            }
            return o;
        }

        /// <summary>
        /// Queues an offset for ReadXRef, normally the startxref value; offsets are read in the
        /// order queued.
        /// </summary>
        public virtual void SetStartXRef(Int startXRef) {
            cStartXrefs.Add(startXRef);
        }

        /// <summary>
        /// In normal mode it reads the xref chain; if that throws an IOException or yields no
        /// trailer, it calls itself once with recoveryMode true, which scans the file instead. In
        /// recovery mode an IOException is rethrown and a missing trailer only logs and leaves the
        /// trailer field unset.
        /// </summary>
        public virtual void Parse(int startObjectCounter, bool recoveryMode) {
            objectCounter = startObjectCounter;
            Dict trailer = null;

            try {
                if (!recoveryMode) {
                    trailer = ReadXRef(false);
                }
                else {
                    Util.Warn("PDF format error - using recovery mode");
                    trailer = Scan();
                }
            }
            catch (System.IO.IOException e) {
                if (!recoveryMode) {
                    Util.Info("Error reading xref - trying recovery mode");
                    Parse(startObjectCounter, true);
                    return;
                }
                else throw e;
            }

            if (trailer == null) {
                if (!recoveryMode) {
                    Util.Info("Error finding trailer - trying recovery mode");
                    Parse(startObjectCounter, true);
                    return;
                }
                else {
                    Util.Info("Error recovering trailer - no trailer found");
                    return;
                }
            }
            trailer.AssignXref(this);
            this.trailer = trailer;

            DictObject encDictionary = null;
            Obj.Obj encObj = trailer.Get("Encrypt");
            if (encObj == null)
                return;
            // Encrypt may be a reference or a direct dictionary; any other type leaves
            // encDictionary null and no handler is built.
            if (encObj is Ref) {
                encDictionary = (DictObject)FetchIfRef((Ref)encObj);
            } else if (encObj is Dict) {
                encDictionary = (DictObject)encObj;
            }

            if (encDictionary != null) {
                // The handler gets the raw bytes of the first ID element; with no ID array, an
                // empty array or a non-string first element it gets an empty array.
                sbyte[] documentIDBytes = new sbyte[0];
                Obj.Obj id = FetchIfRef(trailer.Get("ID"));
                if (id != null && id.GetType() == TYPE_ARRAY) {
                    Array documentID = (Array)id;
                    Obj.Obj documentIDObj = documentID.Size() > 0 ? FetchIfRef(documentID.Get(0)) : null;
                    if (documentIDObj is Str) {
                        documentIDBytes = ((Str)documentIDObj).GetBytes();
                    }
                }
                PDEncryption encryption = new PDEncryption(encDictionary);
                // Add gives the encryption dictionary a new number from newObjectCounter and puts
                // it in the object cache.
                Add(encryption);

                // The supplied password is used for both passwords of the policy; permissions come
                // from P, AES is preferred when V is above 3, and the key length comes from
                // Length.
                StandardProtectionPolicy decryptionPolicy = new StandardProtectionPolicy(cPassword, cPassword, new AccessPermission(encDictionary.GetInt("P")));
                decryptionPolicy.SetPreferAES(encDictionary.GetInt("V") > 3);
                decryptionPolicy.SetEncryptionKeyLength(encDictionary.GetInt("Length"));
                // Only the Standard filter handler is requested; the dictionary's Filter entry is
                // not read here.
                encrypt = SecurityHandlerFactory.INSTANCE.NewSecurityHandlerForFilter("Standard");
                encrypt.SetParams(false, decryptionPolicy, encryption, documentIDBytes, cPassword);
            }
        }

        //Parses the xref table, assuming that parser is currently over "xref", goes until trailer begins
        public virtual Dict ProcessXRefTable(Parser parser) {
            // The first call for a table records the current stream position and parser buffers;
            // if cTableState is already set, ReadXRefTable resumes from the saved entry instead.
            if (cTableState == null) {
                cTableState = new TableState(0, parser.lexer.stream.pos, parser.buf1, parser.buf2);
            }
            //Parses until trailer is found
            //Returns of trailer object "<<"
            if (ReadXRefTable(parser) != Cmd.Get("trailer")) {
                throw new InvalidPdfFileFormatException("Expected 'trailer'");
            }

            Obj.Obj trailerObj = parser.GetObj();
            // Clearing the state makes the next xref table start from its own position rather than
            // this table's saved one.
            cTableState = null;
            if (trailerObj.GetType() != TYPE_DICT) {
                throw new InvalidPdfFileFormatException("Expected trailer dictionary");
            }

            return (Dict)trailerObj;
        }

        //Reads xref table with given parser. Parser has to be located before xref table and after it parser buffer is located
        //at the trailer dictionary.
        public virtual Obj.Obj ReadXRefTable(Parser parser) {
            //Get parser's stream
            Stream.Stream s = parser.lexer.stream;
            // Rewinds stream and parser buffers to the snapshot so reading restarts at the saved
            // entry with the same lookahead.
            s.pos = cTableState.streamPos;
            //restore parser buffers
            parser.buf1 = cTableState.parserBuf1;
            parser.buf2 = cTableState.parserBuf2;
            Obj.Obj tok;

            for (; ; ) {
                //resume reading
                if (cTableState.firstEntryNum == null || cTableState.entryCount == null) {
                    tok = parser.GetObj();
                    if (tok == Cmd.Get("trailer")) {
                        break;
                    }
                    cTableState.firstEntryNum = tok;
                    cTableState.entryCount = parser.GetObj();
                }
                Obj.Obj fe = cTableState.firstEntryNum;
                Obj.Obj ec = cTableState.entryCount;
                if (fe.GetType() != TYPE_INT || ec.GetType() != TYPE_INT) {
                    throw new InvalidPdfFileFormatException("Invalid values for xref table");
                }

                for (int i = cTableState.entryNum; i < ((Int)ec).value; i++) {
                    //entry header length 20 bytes
                    cTableState.streamPos = s.pos;
                    cTableState.entryNum = i;
                    cTableState.parserBuf1 = parser.buf1;
                    cTableState.parserBuf2 = parser.buf2;
                    // parser on streams update its position by its own
                    Obj.Obj off = parser.GetObj();

                    Obj.Obj generation = parser.GetObj();
                    Obj.Obj inUse = parser.GetObj();
                    Entry e = new Entry();
                    // The third token marks the entry: f for free, n for in use; any other token
                    // fails the check below.
                    if (inUse == Cmd.Get("f")) {
                        e.free = true;
                    }
                    else if (inUse == Cmd.Get("n")) {
                        e.uncompressed = true;
                    }
                    if (off.GetType() != TYPE_INT ||
                        generation.GetType() != TYPE_INT ||
                        !(e.free || e.uncompressed)) {
                        throw new InvalidPdfFileFormatException("Invalid entry in xref table: " +
                            fe + " " + ec);
                    }
                    e.offset = ((Int)off).value;
                    e.gen = ((Int)generation).value;
                    // Object number is subsection start plus index: a subsection headed 10 3 gives
                    // objects 10, 11 and 12 for i = 0, 1, 2.
                    e.num = i + ((Int)fe).value;

                    if (!e.free && e.offset != 0) //store only non zero existing objects - we could try Scan() when item not fond inside table
                    {
                        // The first stored entry wins: ReadXRef reads the startxref section before
                        // those reached through Prev, and Scan fills the map before recovery reads
                        // xref streams.
                        if (cXrefEntries.Get(e.num) == null)
                        {
                            cXrefEntries.Put(e.num, e); //store for later use
                        }
                    }
                }
                
                // Reset for the next subsection, so a later resume reads that header again from
                // this position.
                cTableState.entryNum = 0;
                cTableState.streamPos = s.pos;
                cTableState.parserBuf1 = parser.buf1;
                cTableState.parserBuf2 = parser.buf2;
                cTableState.firstEntryNum = null;
                cTableState.entryCount = null;
            }

            // Free entries are never stored, so an entry for object 0 exists only when the file
            // lists it as in use with a nonzero offset, and that is rejected.
            Entry entry = cXrefEntries.Get(0);
            if (entry != null && !entry.free) {
                throw new InvalidPdfFileFormatException("Invalid xref table: first object must be free");
            }

            return tok;
        }

        //Parses xref stream
        public virtual Dict ProcessXRefStream(Stream.Stream stream) {
            // The first call builds the state from W and Index; a missing Index becomes one range
            // starting at 0 with Size entries, e.g. Size 8 gives [0 8].
            if (cStreamState == null) {
                Dict streamDict = stream.dict;
                Array byteWidths = (Array)streamDict.Get("W");
                Array entryRanges = (Array)streamDict.Get("Index");
                if (entryRanges == null) {
                    entryRanges = new Array(this);
                    entryRanges.Add(new Int(0));
                    entryRanges.Add((Int)streamDict.Get("Size"));
                }
                cStreamState = new StreamState(entryRanges, byteWidths, 0, stream.pos);
            }

            ReadXRefStream(stream);
            // Cleared after a full read so the next xref stream starts from its own dictionary.
            cStreamState = null;
            return stream.dict;
        }

        public virtual void ReadXRefStream(Stream.Stream stream) {
            int entry;
            int j;
            StreamState s = cStreamState;
            // Resume from the saved position; the entry loop then continues from s.entryNum within
            // the first remaining range.
            stream.pos = s.streamPos;
            Array bw = s.byteWidths;
            Int W0 = (Int)bw.Get(0);
            Int W1 = (Int)bw.Get(1);
            Int W2 = (Int)bw.Get(2);
            Array indexes = s.entryRanges;


            // Each pass handles the first (first, count) pair and then removes it, so the loop
            // ends when fewer than two values remain; an odd trailing value is ignored.
            while (indexes.Size() > 1) {
                Int first = (Int)indexes.Get(0);
                Int size = (Int)indexes.Get(1);
                if ((first.GetType() != TYPE_INT) || (size.GetType() != TYPE_INT)) {
                    throw new InvalidPdfFileFormatException("Invalid xref stream indexes " +
                        first + " " + size);
                }

                if ((W0.GetType() != TYPE_INT) || (W1.GetType() != TYPE_INT) ||
                    (W2.GetType() != TYPE_INT)) {
                    throw new InvalidPdfFileFormatException("Invalid xref stream item-length " +
                        first + " " + size);
                }

                for (entry = s.entryNum; entry < size.value; entry++) {
                    s.entryNum = entry;
                    s.streamPos = stream.pos;
                    int type = 0;
                    int offset = 0;
                    int generation = 0;
                    // Fields are big-endian unsigned values of W0, W1 and W2 bytes. With W [1 2 1]
                    // and bytes 02 00 0C 03: type 2, offset 12, generation 3, meaning index 3
                    // inside object stream 12.
                    for (j = 0; j < W0.value; j++) {
                        type = (type << 8) | stream.GetByte();
                    }

                    //Unlike other entries, the type field in an xref stream defaults to 1
                    if (W0.value == 0) {
                        type = 1;
                    }

                    for (j = 0; j < W1.value; j++) {
                        offset = (offset << 8) | stream.GetByte();
                    }
                    for (j = 0; j < W2.value; j++) {
                        generation = (generation << 8) | stream.GetByte();
                    }

                    Entry e = new Entry();

                    e.offset = offset;
                    e.gen = generation;
                    // Type 0 is free, 1 is in use at a file offset, 2 lives in an object stream;
                    // type 2 leaves both flags false, which Fetch reads as compressed.
                    switch (type) {
                        case 0:
                            e.free = true;
                            break;
                        case 1:
                            e.uncompressed = true;
                            break;
                        case 2:
                            break;
                        default:
                            throw new InvalidPdfFileFormatException("Invalid item type in xref stream: " + type);
                    }

                    // As in tables, the object number is the range start plus the index within the
                    // range.
                    e.num = entry + first.value;

                    if (!e.free && e.offset != 0) //store only non zero existing objects - we could try Scan() when item not fond inside table
                    {
                        // PutIfAbsent keeps entries from sections read earlier and from Scan.
                        cXrefEntries.PutIfAbsent(e.num, e); //store for later use, do not overwrite
                    }
                }
                s.entryNum = 0;
                s.streamPos = stream.pos;
                // Drop the consumed pair; entryNum was reset above so the next range starts at its
                // own first entry.
                indexes.Remove(0);
                indexes.Remove(0);
            }
        }

        //Returns the final token
        private string GetToken(sbyte[] data, int pos) {
            // Collects bytes from pos until ASCII 13, 10 or 37 (CR, LF, '%') or the end of data.
            // Once the text ends in " obj", it also stops at the third space, or at '<' after two
            // spaces; "12 0 obj <<" and "12 0 obj<<" both give "12 0 obj", so object bodies are
            // left out.
            StringBuilder buf = new StringBuilder();
            int whites = 0;
            sbyte b = data[pos];
            while ((b != 13) && (b != 10) && (b != 37)) {
                if (++pos >= data.Length) break;
                // so long tokens are reached, which have not to be scanned (e.g. streams). Might as well be penaltys on trailer end searches.
                if (b == (sbyte)'<' && (whites == 2) && buf.ToString().EndsWith(" obj")) break;
                if (b == 32) {
                    if (++whites == 3 && buf.ToString().EndsWith(" obj")) break;
                }
                buf.Append((char)b);
                b = data[pos];
            }
            return buf.ToString();
        }

        /// <summary>
        /// Returns how far the first match of search lies from pos, or data.Length - pos when there
        /// is none, so start += Find(...) jumps to the match or to the end. Data "abxref", pos 0,
        /// search "xref" gives 2.
        /// </summary>
        private int Find(sbyte[] data, int pos, sbyte[] search) {
            int slen = search.Length;
            int end = data.Length;
            int len = 0;
            while (pos < end) {
                int i;
                for (i = 0; i < slen; ++i) {
                    if (pos + i >= end || data[pos + i] != search[i]) {
                        break;
                    }
                }
                if (i >= slen) {
                    break;
                }
                ++pos;
                ++len;
            }
            return len;
        }

        //Scans the entire file for indirect objects. Xref table isn't used at all. If multiple versions of an
        //indirect object exist, the last one found is used.
        //Returns: trailer dict
        private Dict Scan() {
            //Search for the trailer dict to extract the root object's id
            sbyte[] trailerString = {//"trailer"
                                    (sbyte)'t',  (sbyte)'r',  (sbyte)'a',  (sbyte)'i',  (sbyte)'l',  (sbyte)'e',  (sbyte)'r'};
            sbyte[] xrefString = {//"startxref"
                                 (sbyte)'s', (sbyte)'t', (sbyte)'a', (sbyte)'r', (sbyte)'t',  
                                 (sbyte)'x', (sbyte)'r', (sbyte)'e', (sbyte)'f'};
            sbyte[] objString = { (sbyte)'e',(sbyte)'n',(sbyte)'d',(sbyte)'o',(sbyte)'b',(sbyte)'j'};
            sbyte[] refString = {(sbyte)'/',(sbyte)'X',(sbyte)'R',(sbyte)'e',(sbyte)'f'};

            Dict trailerFound = null;

            cStream.pos = 0;
            // The whole stream is loaded; every offset recorded below is an index into this array.
            sbyte[] buf = cStream.GetBytes();
            int start = cStream.start;
            int length = buf.Length;
            Vector<object> bufferOffsetArray = new Vector<object>();

            // Walks the file token by token; each branch advances start past what it consumed.
            while (start < length) {
                //Skip whitespace
                sbyte c = buf[start];
                if (c == ' ' || c == '\t' || c == '\r' || c == '\n') {
                    ++start;
                    continue;
                }

                //Skip comments
                if (c == '%') {
                    do {
                        ++start;
                        if (start >= length)
                            break;
                        c = buf[start];
                        if (c == '\r') break;
                    }
                    while (c != '\n');
                    continue;
                }

                string token = GetToken(buf, start);

                //Search for trailer dictionary
                if (Util.Equals("xref", token)) {
                    start += Find(buf, start, trailerString);
                    bufferOffsetArray.Add(start);
                    start += Find(buf, start, xrefString);
                    continue;
                }

                StringTokenizer stok = new StringTokenizer(token, " ");
                // Three-part tokens such as "12 0 obj"; a non-numeric first part throws
                // NumberFormatException and the token is skipped.
                if (stok.CountTokens() == 3) {
                    string tokObjnum = stok.NextToken();
                    string tokGeneration = stok.NextToken();
                    string tokObj = stok.NextToken();
                    try {
                        int currentObjnum = JInteger.ParseInt(tokObjnum);

                        //Found indirect object; add it to the table as uncompressed entry at the current offset

                        if (Util.Equals("obj", tokObj)) {
                            Entry e = new Entry();
                            e.offset = start;
                            e.num = currentObjnum;
                            e.gen = JInteger.ParseInt(tokGeneration);
                            e.uncompressed = true;
                            cXrefEntries.Put(currentObjnum, e);
                        }
                        //Skip past object to figure out if it is a cross-reference stream
                        int endObj = System.Math.Min(Find(buf, start, objString) + 7, length - start);
                        sbyte[] candidateBuf = new sbyte[endObj];
                        JSystem.Arraycopy(buf, start, candidateBuf, 0, endObj);

                        int refPos = Find(candidateBuf, 0, refString);

                        // The byte after the name must be below 64, which excludes letters, so a
                        // longer name beginning with /XRef does not count; with no match refPos
                        // equals endObj and the test fails.
                        if (refPos + 5 < endObj && candidateBuf[refPos + 5] < 64) {
                            cObjectStreams.Add(new Int(start));
                            cXRefSeen.Put(new Int(start), JBoolean.TRUE);
                        }
                        // Jump over the whole object so its contents, including stream data, are
                        // not tokenized.
                        start += endObj;
                    }
                    catch (NumberFormatException) {
                        start += token.Length + 1;
                        continue;
                        // file error - the obj number cannot be a number. Might exist in normal texts, therefor no exception is thrown.
                    }
                }
                else {
                    // Not an object header: skip the token and one separator byte.
                    start += token.Length + 1;
                    continue;
                }
            }

            //Recovering: XRef streams can not be scannend entirely. Only mentioned instance will be read.
            for (int i = 0; i < cObjectStreams.Size(); i++) {
                // Each stream is read alone by making it the only queued start; its Prev links can
                // still append more sections while ReadXRef runs.
                cStartXrefs.Clear();
                cStartXrefs.Add(cObjectStreams.Get(i));
                ReadXRef(true);
            }
            //Recovering: use the first trailer with an ID, otherwise the last trailer found.
            Dict prev = null;
            // Each recorded offset points at a trailer keyword; the parser there must yield that
            // keyword and then a dictionary.
            for (int i = 0; i < bufferOffsetArray.Size(); i++) {
                cStream.pos = (int)bufferOffsetArray.Get(i);
                Parser p = new Parser(new Lexer(cStream), true, this);
                if (p.GetObj() == Cmd.Get("trailer")) {
                    Obj.Obj tmp = p.GetObj();
                    if (tmp.GetType() == TYPE_DICT) {
                        prev = (Dict)tmp;
                        if (prev.Has("ID"))
                            return prev;
                    }
                }

            }
            if (prev != null)
                return prev;

            throw new InvalidPdfFileFormatException("Trailer not found.");
        }

        //Reads the xref sections at all collected start positions; in recovery mode returns null on failure.
        public virtual Dict ReadXRef(bool recoveryMode) {

            try {
                // The queue grows during the loop: Prev and XRefStm offsets are appended, and
                // cXRefSeen keeps an offset from being queued twice through those links.
                for (int i = 0; i < cStartXrefs.Size(); i++) {
                    Int tmp = (Int)cStartXrefs.Get(i);

                    // needed for up-versiond PDFs
                    if (tmp.value == 0 && i == 0 && cStartXrefs.Size() == 1) {
                        return (null);
                    }

                    cStream.pos = tmp.value;
                    Parser parser = new Parser(new Lexer(cStream), true, this);
                    Obj.Obj obj = parser.GetObj();
                    Dict xrefDict = null;

                    //Is this a regular xref table?
                    if (obj == Cmd.Get("xref")) {
                        xrefDict = ProcessXRefTable(parser);
                        if (cTrailer == null) {
                            /* The first trailer encountered during scanning might
                             * not be the one belonging to the latest xref table. The
                             * scanner searches from the top of the file down, not in
                             * the reverse order the xref tables and trailers appear.
                             * So it's a good idea to prefer the trailer attached to
                             * the first xref section encountered. */
                            cTrailer = xrefDict;
                        }
                        //Check for an "XRefStm" key
                        obj = xrefDict.Get("XRefStm");
                        if (obj != null && obj.GetType() == TYPE_INT) {
                            Int objInt = (Int)obj;
                            if (!cXRefSeen.ContainsKey(objInt)) {
                                cXRefSeen.Put(objInt, JBoolean.TRUE);
                                cStartXrefs.Add(objInt);
                            }
                        }
                    }
                    else if (obj.GetType() == TYPE_INT) {
                        //Cross-Reference Stream or indirect Object
                        //Read Int
                        if (!((parser.GetObj().GetType() == TYPE_INT) && (parser.GetObj() == Cmd.Get("obj")))) {
                            throw new InvalidPdfFileFormatException("Invalid Cross Reference Stream Object");
                        }
                        //Read Indirect Object
                        obj = parser.GetObj();
                        if (obj.GetType() != TYPE_STREAM) {
                            throw new InvalidPdfFileFormatException("Invalid Cross Reference Stream Object");
                        }
                        xrefDict = ProcessXRefStream(((StreamObject)obj).stream);
                        if (cTrailer == null) {
                            cTrailer = xrefDict;
                        }
                        if (xrefDict == null) {
                            throw new InvalidPdfFileFormatException("Failed to read trailer dictionary from Cross Reference Stream");
                        }
                    }
                    if (xrefDict != null) {
                        // Prev names the previous section; a reference value is accepted too, its
                        // object number used as the offset.
                        obj = xrefDict.Get("Prev");
                        Int prevInt = null;
                        if (obj != null && obj.GetType() == TYPE_INT)
                            prevInt = (Int)obj;
                        else if (obj != null && obj.GetType() == TYPE_REF)
                            prevInt = new Int(((Ref)obj).id.num);
                        if (prevInt != null && !cXRefSeen.ContainsKey(prevInt)) {
                            cXRefSeen.Put(prevInt, JBoolean.TRUE);
                            cStartXrefs.Add(prevInt);
                        }
                    }
                }
                return cTrailer;
            }
            catch (System.Exception e) {
                JThrowable.PrintStackTrace(e);
                Util.Info("Exception=" + e.ToString());
            }
            if (recoveryMode)
                return null;

            throw new System.IO.IOException("PDF file reading error");
        }

        /// <summary>
        /// Counts stored entries only, so free and zero-offset entries are not included.
        /// </summary>
        public virtual int GetEntryCount() {
            return cXrefEntries.Size();
        }

        /// <summary>
        /// i is an object number key, not a list position; returns null when no entry is stored for
        /// it.
        /// </summary>
        public virtual Ref GetRef(int i) {
            Entry entry = cXrefEntries.Get(i);
            if (entry == null) return null;
            return new Ref(GetId(entry.num, entry.gen), this);
        }

        /// <summary>
        /// Free, zero-offset and unknown numbers all give null, which Fetch turns into a null
        /// result.
        /// </summary>
        private Entry GetEntry(int num) {
            Entry entry = cXrefEntries.Get(num);
            if (entry == null) {
                return null;
            }
            if (entry.free || entry.offset == 0) {
                return null;
            }
            return entry;
        }

        /// <summary>
        /// Non-references pass through unchanged; references are resolved through Fetch.
        /// </summary>
        public virtual Obj.Obj FetchIfRef(Obj.Obj obj) {
            if (obj == null) {
                return null;
            }
            if (obj.GetType() != TYPE_REF) {
                return obj;
            }
            return Fetch((Ref)obj);
        }

        public virtual Obj.Obj Fetch(Id id, bool suppressEncryption) {
            // An Id owned by another resolver is fetched there, against that resolver's entries
            // and cache.
            return (id.xref != this) ? id.xref.Fetch(id.num, id.gen, suppressEncryption) : Fetch(id.num, id.gen, suppressEncryption);
        }

        public virtual Obj.Obj Fetch(Ref ref_) {
            return Fetch(ref_.refid.num, ref_.refid.gen, false);
        }

        private Obj.Obj FetchLoop(Entry entry) {
            return Fetch(entry.num, entry.gen, false);
        }

        /// <summary>
        /// Looks in the cache first, then loads the object from its file offset or from the object
        /// stream its entry names; a missing or free entry yields null.
        /// </summary>
        public virtual Obj.Obj Fetch(int num, int gen, bool suppressEncryption) {
            int? key = num;
            PdfObject cached = cObjectCache.Get(key);
            // A hit is given the Id for the requested generation, since the cache is keyed by
            // number only.
            if (cached is PdfObject) {
                ((PdfObject)cached).id = GetId(num, gen);
                return (PdfObject)cached;
            }
            else if (cached != null) {
                return new DictObject(this);
            }

            Entry entry = GetEntry(num);
            if (entry == null) {
                // No such object - signal this by returning a null object
                cObjectCache.Remove(key);
                return null;
            }
            if (entry.uncompressed) {
                // An uncompressed object must have the generation the caller asked for, and its
                // header at the offset must read num gen obj with the same numbers.
                if (entry.gen != gen) {
                    throw new InvalidPdfFileFormatException("Invalid generation for object " +
                            num + " " + entry.gen);
                }
                // The sub-stream starts at the entry's offset, so the parser's first three tokens
                // are the object header.
                Parser parser = new Parser(new Lexer(cStream.MakeSubStream(entry.offset, -1, null)), true, this);

                Obj.Obj num2 = parser.GetObj();
                Obj.Obj gen2 = parser.GetObj();
                Obj.Obj objType = parser.GetObj();

                if (num2.GetType() != TYPE_INT || num != ((Int)num2).value || gen2.GetType() != TYPE_INT ||
                        ((Int)gen2).value != gen || objType.GetType() != TYPE_CMD) {
                    throw new InvalidPdfFileFormatException("Invalid entry header for indirect object " +
                            num + " " + entry.gen + " Read: " + num2 + " " + gen2 + " " + objType);
                }
                if (objType != Cmd.Get("obj")) {

                    // A keyword that is obj run together with digits, such as obj42, returns an
                    // Int of those digits (42) without parsing a body; other keywords throw.
                    if (((Cmd)objType).cmd.IndexOf("obj") == 0) {

                        try {
                            return new Int(JInteger.ParseInt(((Cmd)objType).cmd.Substring(3), 10));
                        }
                        catch (NumberFormatException) { }

                    }
                    throw new InvalidPdfFileFormatException("Invalid entry header for indirect object " +
                            num + " " + entry.gen + " Read: " + num2 + " " + gen2 + " " + objType);

                }
                Obj.Obj po = null;
                // With a security handler set, the overload taking num and gen parses the body; if
                // it throws, the object is loaded again with suppressEncryption true, which takes
                // the plain branch.
                if (encrypt != null && !suppressEncryption) {
                    try {
                        po = parser.GetObj(num, gen);
                    }
                    catch (System.Exception e) {
                        JThrowable.PrintStackTrace(e);
                        po = Fetch(num, gen, true);
                    }

                }
                else {
                    po = parser.GetObj();
                }
                // Only PdfObject results get an id and are cached; other values are parsed again
                // on every call.
                if (po is PdfObject) {
                    ((PdfObject)po).id = GetId(num, gen);
                    ((PdfObject)po).xref = this;
                    cObjectCache.Put(key, (PdfObject)po);
                }
                return po;

            }
            else {
                // get the object from the object stream
                int objStmNumber = entry.offset;
                // For a compressed entry, the object stream number comes from offset and the index
                // from gen; the stream itself is fetched as generation 0.
                StreamObject objStm = (StreamObject)Fetch(new Ref(GetId(objStmNumber, 0), this));

                if (objStm.GetType() != TYPE_STREAM) {
                    throw new InvalidPdfFileFormatException("Object stream for object " + num + " " + gen + " isn't a PDF stream");
                }

                // First and N must both be integers; N gives how many number/offset pairs open the
                // stream.
                Obj.Obj first = objStm.Get("First");
                Obj.Obj n = objStm.Get("N");
                if (first.GetType() != TYPE_INT || n.GetType() != TYPE_INT) {
                    throw new InvalidPdfFileFormatException("Invalid First and/or N entries in object stream");
                }

                int nint = ((Int)n).value;
                Parser parser = new Parser(new Lexer(objStm.stream), false, this);
                parser.allowStreams = true;
                Vector<PdfObject> object_stream = new Vector<PdfObject>();
                Vector<object> object_index = new Vector<object>();
                //throw away all the numbers, read only the objects
                for (int i = 0; i < nint; i++) {
                    Obj.Obj tmp = parser.GetObj();
                    if (tmp.GetType() != TYPE_INT) {
                        throw new InvalidPdfFileFormatException("Invalid element in object stream: object number expected, found: " + tmp);
                    }
                    object_index.Add((Int)tmp);

                    tmp = parser.GetObj();
                    if (tmp.GetType() != TYPE_INT) {
                        throw new InvalidPdfFileFormatException("Invalid element in object stream: offset number expected, found: " + tmp);
                    }

                }

                // Every object in the stream is parsed; each one whose xref entry points to this
                // stream at the same index is cached, so later fetches skip the stream.
                for (int i = 0; i < nint; i++) {
                    PdfObject o = (PdfObject)parser.GetObj();
                    object_stream.Add(o);
                    Int obj_index = (Int)object_index.Get(i);
                    Entry e = cXrefEntries.Get(obj_index.value);
                    if (e != null && e.offset == objStmNumber && e.gen == i) {
                        cObjectCache.Put(obj_index.value, object_stream.Get(i));
                    }
                }
                // The requested object is picked by its index: gen 3 selects the fourth object
                // parsed, whatever number the header lists there.
                if (entry.gen < 0 || entry.gen >= object_stream.Size()) {
                    throw new InvalidPdfFileFormatException("Object isn't stored in object stream");
                }
                PdfObject prquestedObjInStm = object_stream.Get(entry.gen);
                if (prquestedObjInStm == null) {
                    throw new InvalidPdfFileFormatException("Object isn't stored in object stream");
                }

                // The returned object gets the caller's generation in its id; it is cached only if
                // the loop above cached it.
                prquestedObjInStm.id = GetId(num, gen);
                prquestedObjInStm.xref = this;
                return prquestedObjInStm;

            }
        }

        /**
         * Adds a new object. Sets PdfObject.id field.
         * 
         * @param o object to add
         */
        public int Add(PdfObject o) {
            // Null gives -1 and uses no number; otherwise the object gets the next number from
            // newObjectCounter, generation 0, marked in use, and is cached so Fetch returns it.
            if (o == null)
                return -1;
            o.id = GetId(--newObjectCounter, 0);
            o.id.inUse = true;
            cObjectCache.Put(newObjectCounter, o);
            return o.id.num;
        }

        /// <summary>
        /// Returns the hex MD5 digest of id's ISO-8859-1 bytes, or null when MD5 is unavailable.
        /// </summary>
        public static string GenerateID(string id) {
            MessageDigest digest;
            try {
                digest = MessageDigest.GetInstance("MD5");
            }
            catch (System.Exception) {
                return null;
            }

            // A null or empty id is replaced by free memory and the current time joined by '_', so
            // calls made at different moments hash different text.
            if (id == null || id.Length == 0) {
                long ltime = JSystem.CurrentTimeMillis();
                //use current time to get different id
                id = JRuntime.GetRuntime().FreeMemory() + "_" + ltime;
            }

            return Util.ToHexString(digest.Digest(JString.GetBytes(id, StandardCharsets.ISO_8859_1)));
        }

        /// <summary>
        /// Unreferenced watermark objects are removed from the cache; every watermark object met,
        /// removed or kept, then gets UpdateResources.
        /// </summary>
        public virtual void UpdateWatermarks() {
            Iterator<Map.Entry<int?, PdfObject>> it = cObjectCache.EntrySet().Iterator();
            while (it.HasNext()) {
                PdfObject po = it.Next().GetValue();
                if (po is WatermarkObject) {
                    if (!((WatermarkObject)po).referenced) {
                        it.Remove();
                    }
                    ((WatermarkObject)po).UpdateResources();
                }
            }
        }

        /// <summary>
        /// Lists entries in object-number order, one line each: num gen offset, then n for
        /// uncompressed or o otherwise, plus f for free, e.g. "12 0 345 n".
        /// </summary>
        public override string ToString() {
            StringBuilder buf = new StringBuilder();
            buf.Append("xref\n");
            Iterator<Map.Entry<int?, Entry>> it = new TreeMap<int?, Entry>(
                 cXrefEntries).EntrySet().Iterator();

            while (it.HasNext()) {
                Entry o = (Entry)it.Next().GetValue();
                buf.Append(o.num).Append(' ').Append(o.gen).Append(' ').Append(o.offset).Append(o.uncompressed ? " n" : " o").Append(o.free ? " f" : "").Append('\n');
            }
            buf.Append("trailer");
            return buf.ToString();
        }

        /// <summary>
        /// Prints the entry count, then fetches each non-free entry and, for streams, prints
        /// whether it is decoded and, if so, the stream object itself.
        /// </summary>
        public virtual void Dump() {
            JSystem.out_.Println("xref");
            JSystem.out_.Println("size=" + cXrefEntries.Size());
            Iterator<Map.Entry<int?, Entry>> it = new TreeMap<int?, Entry>(cXrefEntries).EntrySet().Iterator();
            while (it.HasNext()) {
                Entry e = (Entry)it.Next().GetValue();
                StringBuilder buf = (new StringBuilder()).Append(e.num).Append(' ').Append(e.gen).Append(' ').Append(e.offset).Append(e.uncompressed ? " n" : " o").Append(e.free ? " f" : "");
                if (!e.free) {
                    Obj.Obj obj = FetchLoop(e);
                    if (obj.GetType() == TYPE_STREAM) {
                        JSystem.out_.Println("Stream \"" + JString.ValueOf(((StreamObject)obj).stream.decoded));
                        if (((StreamObject)obj).stream.decoded) {
                            JSystem.out_.Println(obj.ToString());
                        }
                    }
                }
            }
        }
    }
}

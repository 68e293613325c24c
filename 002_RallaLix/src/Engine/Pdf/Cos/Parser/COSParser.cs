/*
 * Turns a PDF byte array into a COSDocument. It reads the header version, finds the offset after
 * STARTXREF and walks the chain of cross-reference tables and xref streams. It then parses each
 * in-use object at its recorded offset and unpacks the objects held in object streams. If that
 * path throws or yields no catalog, it scans the whole file for number-number-OBJ headers instead.
 * A COSLexer supplies tokens and tokenBuffer gives the recursive parser lookahead, so every seek
 * must clear that buffer. Encryption is set up from the merged trailer before objects are parsed,
 * and currentObjectNumber/currentGeneration tell ParseObject and ParseObjectAt which key to
 * decrypt with.
 */
using RallaLix.Engine.Pdf.Cos.Security;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos.Parser
{
    public sealed class COSParser
    {
        /// <summary>
        /// Collects what the xref walk finds: entries keyed by object number, and each trailer
        /// dictionary or xref stream in the order the walk reaches them, starting from the
        /// startxref section.
        /// </summary>
        public sealed class XrefResult
        {
            /// <summary>
            /// The first section to supply an object number wins, because both ParseXrefTable and
            /// ParseXrefStreamData skip numbers already present.
            /// </summary>
            public readonly Map<long?, XrefEntry> entries;
            public readonly List<COSDictionary> trailers;
            public XrefResult()
            {
                entries = new HashMap<long?, XrefEntry>();
                trailers = new ArrayList<COSDictionary>();
            }
        }

        /// <summary>
        /// Result of ParseObjectAt: the object and generation numbers from the header, plus the
        /// value. The value is a COSStream when a stream body follows a dictionary.
        /// </summary>
        public sealed class ParsedObject
        {
            public long number;
            public int generation;
            public COSBase value;
        }

        /// <summary>
        /// type 1 means field2 is a byte offset into the file, and type 2 entries have field2
        /// stored in xrefObjStmCache. Table rows produce only 1 or 0. Stream rows carry the raw
        /// first field, or 1 when that field's width is zero.
        /// </summary>
        public sealed class XrefEntry
        {
            public int type;
            public long field2;
        }

        /// <summary>
        /// Byte patterns for raw searches: FindStreamData looks for ENDSTREAM, and GetStartxref
        /// looks for STARTXREF.
        /// </summary>
        private static readonly sbyte[] ENDSTREAM = GetBytes(baa.bgq.tR());
        private static readonly sbyte[] STARTXREF = GetBytes(baa.bgq.ZO());
        private readonly COSLexer lexer;
        private COSDocument document;
        /// <summary>
        /// Tokens already pulled from the lexer but not yet consumed, with index 0 as the next one.
        /// It must be cleared whenever the lexer is repositioned, or tokens from the old position
        /// would be returned.
        /// </summary>
        private readonly List<Token> tokenBuffer;
        private readonly string password;
        private StandardSecurityHandler securityHandler;
        /// <summary>
        /// Together with encryptGeneration, this identifies the encryption dictionary's object, so
        /// it is neither decrypted nor parsed again in ApplyXref. -1 means no such object is known.
        /// </summary>
        private long encryptObjectNumber;
        /// <summary>
        /// Maps object numbers of type-2 xref entries to their field2. DecompressObjectStream uses
        /// it to skip objects the xref assigns to a different stream.
        /// </summary>
        private readonly Map<long?, long?> xrefObjStmCache;
        private int encryptGeneration;
        /// <summary>
        /// The object whose body is being parsed. -1 means outside any object, which makes
        /// ShouldDecrypt return false.
        /// </summary>
        private long currentObjectNumber;
        private int currentGeneration;

        /// <summary>
        /// Delegates with the default password from baa.bgq.M().
        /// </summary>
        public COSParser(sbyte[] pdfBytes) : this(pdfBytes, baa.bgq.M())
        {
        }

        public COSParser(sbyte[] pdfBytes, string password)
        {
            tokenBuffer = new ArrayList<Token>();
            encryptObjectNumber = -1L;
            xrefObjStmCache = new HashMap<long?, long?>();
            encryptGeneration = -1;
            currentObjectNumber = -1L;
            currentGeneration = -1;
            lexer = new COSLexer(pdfBytes);
            document = new COSDocument();
            // A null password becomes that same default, so the security handler always gets a
            // non-null value.
            this.password = password != null ? password : baa.bgq.M();
        }

        /// <summary>
        /// Used by DecompressObjectStream to lex the decoded bytes of an object stream and write
        /// into the existing document. This instance never sets securityHandler, so its strings are
        /// returned as they appear in the decoded data.
        /// </summary>
        private COSParser(sbyte[] pdfBytes, COSDocument doc)
        {
            tokenBuffer = new ArrayList<Token>();
            encryptObjectNumber = -1L;
            xrefObjStmCache = new HashMap<long?, long?>();
            encryptGeneration = -1;
            currentObjectNumber = -1L;
            currentGeneration = -1;
            lexer = new COSLexer(pdfBytes);
            document = doc;
            password = baa.bgq.M();
        }

        public static COSDocument Load(sbyte[] pdfBytes)
        {
            return new COSParser(pdfBytes).Parse();
        }

        public static COSDocument Load(sbyte[] pdfBytes, string password)
        {
            return new COSParser(pdfBytes, password).Parse();
        }

        /// <summary>
        /// Encodes text with the charset named by baa.bgq.zh().
        /// </summary>
        private static sbyte[] GetBytes(string text)
        {
            return JString.GetBytes(text, RallaLix.Java.Nio.Charset.Charset.ForName(baa.bgq.zh()));
        }

        /// <summary>
        /// Pulls tokens from the lexer until index exists, without consuming any. For example,
        /// PeekToken(1) on an empty buffer pulls two tokens.
        /// </summary>
        private Token PeekToken(int index)
        {
            while (tokenBuffer.Size() <= index)
            {
                tokenBuffer.Add(lexer.NextToken());
            }
            return tokenBuffer.Get(index);
        }

        /// <summary>
        /// Consumes buffered tokens first, so mixed peeks and reads keep the stream order.
        /// </summary>
        private Token ReadToken()
        {
            return !tokenBuffer.IsEmpty() ?
                tokenBuffer.Remove(0) :
                lexer.NextToken();
        }

        private void SeekTo(long pos)
        {
            lexer.Seek(pos);
            tokenBuffer.Clear();
        }

        /// <summary>
        /// Trims whitespace and parses; malformed text such as a decimal like 1.5 yields 0 instead
        /// of throwing.
        /// </summary>
        private static long ParseLongSafe(string text)
        {
            try
            {
                return JLong.ParseLong(JString.Trim(text));
            }
            catch (NumberFormatException)
            {
                return 0L;
            }
        }

        /// <summary>
        /// Reads one token and builds the matching COS value, recursing for arrays and
        /// dictionaries. Stray closers, EOF and unhandled token types yield COSNull.NULL instead of
        /// an error.
        /// </summary>
        private COSBase ParseObject()
        {
            Token token = ReadToken();
            switch (token.GetType())
            {
                case TokenType.ARRAY_CLOSE:
                case TokenType.DICT_CLOSE:
                    break;
                // A number followed by a number and REFERENCE_R is an indirect reference, which
                // needs two tokens of lookahead. "12 0 R" becomes a COSObject for key (12,0). In
                // "12 0 OBJ" or "12 5", the second number stays buffered for the next call.
                case TokenType.NUMBER:
                    Token next = PeekToken(0);
                    if (next.GetType() == TokenType.NUMBER)
                    {
                        Token afterNext = PeekToken(1);
                        if (afterNext.GetType() == TokenType.REFERENCE_R)
                        {
                            // Consumes the generation number and the REFERENCE_R token that were
                            // only peeked.
                            ReadToken();
                            ReadToken();
                            long number = ParseLongSafe(token.GetText());
                            int generation = (int)(ParseLongSafe(next.GetText()));
                            return new COSObject(document,
                                new COSObjectKey(number, generation));
                        }
                    }
                    // Text that COSNumber.Get rejects becomes COSInteger.ZERO.
                    try { return COSNumber.Get(token.GetText()); }
                    catch (COSException)
                    {
                        return COSInteger.ZERO;
                    }
                case TokenType.NAME:
                    return COSName.GetPDFName(token.GetText());
                case TokenType.STRING_LITERAL:
                    // Literal bytes are decrypted with the current object's key before escapes are
                    // processed. A COSSecurityException keeps the raw bytes.
                    sbyte[] literalBytes = token.GetBytes();
                    if (ShouldDecrypt())
                    {
                        try { literalBytes = securityHandler.DecryptString(literalBytes, currentObjectNumber, currentGeneration); }
                        catch (COSSecurityException) { }
                    }
                    return COSString.ParseLiteral(literalBytes);
                case TokenType.STRING_HEX:
                    COSString hexResult;
                    // Invalid hex gives an empty string instead of failing the enclosing object.
                    try { hexResult = COSString.ParseHex(token.GetText()); }
                    catch (COSException)
                    {
                        return new COSString(new sbyte[0]);
                    }
                    if (ShouldDecrypt())
                    {
                        try
                        {
                            // The decrypted bytes are wrapped again through ParseLiteral and
                            // marked for hex form, so the value keeps its hex representation.
                            COSString decrypted =
                                COSString.ParseLiteral(
                                    securityHandler.DecryptString(hexResult.GetBytes(),
                                        currentObjectNumber, currentGeneration));
                            decrypted.SetForceHexForm(true);
                            return decrypted;
                        }
                        catch (COSSecurityException) { }
                    }
                    return hexResult;
                case TokenType.TRUE:
                    return COSBoolean.TRUE;
                case TokenType.FALSE:
                    return COSBoolean.FALSE;
                case TokenType.NULL:
                    return COSNull.NULL;
                case TokenType.ARRAY_OPEN:
                    return ParseArray();
                case TokenType.DICT_OPEN:
                    return ParseDictionary();
                case TokenType.EOF:
                    return COSNull.NULL;
            }
            return COSNull.NULL;
        }

        /// <summary>
        /// Stops at ARRAY_CLOSE or EOF, so an array cut off at end of file returns the elements
        /// parsed so far.
        /// </summary>
        private COSArray ParseArray()
        {
            COSArray array = new COSArray();
            for (; ; )
            {
                Token token = PeekToken(0);
                if (token.GetType() == TokenType.ARRAY_CLOSE)
                {
                    ReadToken();
                    break;
                }
                if (token.GetType() == TokenType.EOF) break;
                array.Add(ParseObject());
            }
            return array;
        }

        /// <summary>
        /// Key positions that do not hold a NAME token are skipped one token at a time, so junk
        /// between entries does not abort the dictionary.
        /// </summary>
        private COSDictionary ParseDictionary()
        {
            COSDictionary dict = new COSDictionary();
            for (; ; )
            {
                Token token = PeekToken(0);
                if (token.GetType() == TokenType.DICT_CLOSE)
                {
                    ReadToken();
                    break;
                }
                if (token.GetType() == TokenType.EOF) break;
                if (token.GetType() != TokenType.NAME)
                {
                    ReadToken();
                    continue;
                }
                Token nameToken = ReadToken();
                COSBase value = ParseObject();
                dict.SetItem(COSName.GetPDFName(nameToken.GetText()), value);
            }
            return dict;
        }

        /// <summary>
        /// Requires an object header at offset and throws COSParseException carrying that offset
        /// otherwise. It sets the current object for decryption and restores the caller's values in
        /// the finally block, even when parsing throws.
        /// </summary>
        private ParsedObject ParseObjectAt(long offset)
        {
            SeekTo(offset);
            Token objToken = ReadToken();
            Token genToken = ReadToken();
            Token objKeyword = ReadToken();
            if (objToken.GetType() != TokenType.NUMBER || genToken.GetType() != TokenType.NUMBER ||
                objKeyword.GetType() != TokenType.OBJ)
            {
                throw new COSParseException(baa.bgq.zI(), (int)offset);
            }
            long objNum = ParseLongSafe(objToken.GetText());
            int genNum = (int)(ParseLongSafe(genToken.GetText()));
            long oldObjNum = currentObjectNumber;
            int oldGenNum = currentGeneration;
            currentObjectNumber = objNum;
            currentGeneration = genNum;
            try
            {
                COSBase parsed = ParseObject();
                Token nextToken = PeekToken(0);
                // A STREAM token after the value turns the dictionary into a COSStream whose raw
                // bytes are read straight from the buffer.
                if (nextToken.GetType() == TokenType.STREAM)
                {
                    ReadToken();
                    if (!(parsed is COSDictionary))
                    {
                        throw new COSParseException(baa.bgq.zi(), lexer.Position());
                    }
                    COSDictionary streamDictRaw = (COSDictionary)parsed;
                    // Null when LENGTH is neither a number nor a reference that resolves to one.
                    // FindStreamData then falls back to searching for ENDSTREAM.
                    int? length = GetStreamLength(streamDictRaw);
                    // Ensures no lookahead token remains, because FindStreamData reads bytes
                    // directly from the buffer at the lexer's position.
                    tokenBuffer.Clear();
                    sbyte[] streamData = FindStreamData(length);
                    // Data is decrypted while still encoded, before the COSStream is created.
                    streamData = DecryptStreamData(streamData, streamDictRaw, objNum, genNum);
                    COSStream stream = new COSStream(streamDictRaw);
                    stream.SetRawData(streamData);
                    parsed = stream;
                }
                // ENDOBJ is consumed when present but not required.
                if (PeekToken(0).GetType() == TokenType.ENDOBJ)
                {
                    ReadToken();
                }
                // The header key is stamped on the value; DecompressObjectStream later reads it
                // back through GetKey.
                parsed.SetKey(new COSObjectKey(objNum, genNum));
                ParsedObject result = new ParsedObject();
                result.number = objNum;
                result.generation = genNum;
                result.value = parsed;
                return result;
            }
            finally
            {
                currentObjectNumber = oldObjNum;
                currentGeneration = oldGenNum;
            }
        }

        /// <summary>
        /// True only when a handler exists, an object is being parsed, and that object is not the
        /// encryption dictionary itself.
        /// </summary>
        private bool ShouldDecrypt()
        {
            return securityHandler != null && currentObjectNumber >= 0L &&
                (currentObjectNumber != encryptObjectNumber || currentGeneration != encryptGeneration);
        }

        /// <summary>
        /// Calls GetFilteredStreamDictionary before any other check, so a matching leading filter
        /// is stripped from the dictionary even when no decryption follows. Data is then returned
        /// unchanged when there is no handler, when the stream is outside any object or is the
        /// encryption object, when the crypt filter name equals baa.bgq.Zv(), or when metadata is
        /// not encrypted and the type entry matches. Handler failures also return the input.
        /// </summary>
        private sbyte[] DecryptStreamData(sbyte[] data, COSDictionary streamDict,
                                          long objNum, int genNum)
        {
            string cryptFilterName = GetFilteredStreamDictionary(streamDict);
            if (securityHandler == null || currentObjectNumber < 0L)
            {
                return data;
            }
            if (currentObjectNumber == encryptObjectNumber && currentGeneration == encryptGeneration)
            {
                return data;
            }
            if (baa.bgq.Zv().Equals(cryptFilterName))
            {
                return data;
            }
            if (!securityHandler.IsEncryptMetadata() && baa.bgq.Py().Equals(streamDict.GetNameAsString(baa.bgq.Rl())))
            {
                return data;
            }
            try
            {
                return securityHandler.DecryptStream(data, objNum, genNum);
            }
            catch (COSSecurityException)
            {
                return data;
            }
        }

        /// <summary>
        /// When the first filter is the name from baa.bgq.zJ(), that filter and its decode
        /// parameters are removed and FindName's result is returned, defaulting to baa.bgq.Zv().
        /// Otherwise it returns null and leaves the dictionary alone.
        /// </summary>
        private string GetFilteredStreamDictionary(COSDictionary streamDict)
        {
            COSBase filterBase = streamDict.GetItem(COSName.FILTER);
            if (filterBase is COSName)
            {
                if (!baa.bgq.zJ().Equals(((COSName)filterBase).GetName()))
                {
                    return null;
                }
                string name = FindName(streamDict.GetItem(COSName.DECODE_PARMS));
                streamDict.RemoveItem(COSName.FILTER);
                streamDict.RemoveItem(COSName.DECODE_PARMS);
                if (name == null) name = baa.bgq.Zv();
                return name;
            }
            else if (filterBase is COSArray)
            {
                COSArray filters = (COSArray)filterBase;
                if (filters.IsEmpty() || !(filters.Get(0).Resolve() is COSName) ||
                    !baa.bgq.zJ().Equals(((COSName)filters.Get(0).Resolve()).GetName()))
                {
                    return null;
                }
                // With FILTER [zJ X] and DECODE_PARMS [d0 d1], d0 is taken and both arrays shrink
                // to [X] and [d1], keeping filters and parameters aligned.
                COSBase parms = streamDict.GetItem(COSName.DECODE_PARMS);
                COSBase decodeParams = null;
                if (parms is COSArray && !((COSArray)parms).IsEmpty())
                {
                    decodeParams = ((COSArray)parms).Get(0).Resolve();
                    ((COSArray)parms).Remove(0);
                }
                else if (parms is COSDictionary && filters.Size() == 1)
                {
                    decodeParams = parms;
                    streamDict.RemoveItem(COSName.DECODE_PARMS);
                }
                filters.Remove(0);
                // An emptied filter array is removed entirely.
                if (filters.IsEmpty()) streamDict.RemoveItem(COSName.FILTER);
                string name = FindName(decodeParams);
                if (name == null) name = baa.bgq.Zv();
                return name;
            }
            return null;
        }

        /// <summary>
        /// Returns the name stored under key baa.bgq.qo() in a dictionary. It returns null for
        /// non-dictionaries or a missing entry.
        /// </summary>
        private string FindName(COSBase dictionary)
        {
            if (dictionary is COSDictionary)
            {
                COSName name = ((COSDictionary)dictionary).GetCOSName(COSName.GetPDFName(baa.bgq.qo()));
                if (name == null) return null;
                return name.GetName();
            }
            return null;
        }

        /// <summary>
        /// A direct number is used as is, and a reference is looked up through document.GetObject.
        /// </summary>
        private int? GetStreamLength(COSDictionary dict)
        {
            COSBase lengthBase = dict.GetItem(COSName.LENGTH);
            if (lengthBase is COSNumber)
            {
                return ((COSNumber)lengthBase).IntValue();
            }
            if (lengthBase is COSObject)
            {
                COSBase resolved = document.GetObject(
                    ((COSObject)lengthBase).GetIndirectKey());
                if (resolved is COSNumber)
                {
                    return ((COSNumber)resolved).IntValue();
                }
            }
            return null;
        }

        /// <summary>
        /// Skips exactly one end-of-line after the stream keyword: CR LF, a lone CR or a lone LF.
        /// Any other byte is kept as the first data byte.
        /// </summary>
        private void SkipEOL(RandomAccessBuffer buf)
        {
            int b = buf.Peek();
            if (b == 13)
            {
                buf.Read();
                if (buf.Peek() == 10) buf.Read();
            }
            else if (b == 10)
            {
                buf.Read();
            }
        }

        /// <summary>
        /// Bounds-checked comparison that returns false instead of indexing past the array when the
        /// pattern would overrun it.
        /// </summary>
        private static bool Matches(sbyte[] data, int pos, sbyte[] pattern)
        {
            if (pos < 0 || pos + pattern.Length > data.Length) return false;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (data[pos + i] != pattern[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Trusts the declared length only if whitespace and then ENDSTREAM follow it. Otherwise it
        /// takes everything up to the first ENDSTREAM after start. In both cases the buffer is left
        /// just past the marker.
        /// </summary>
        private sbyte[] FindStreamData(int? length)
        {
            RandomAccessBuffer buf = lexer.GetBuffer();
            SkipEOL(buf);
            int start = buf.Position();
            sbyte[] allData = buf.GetData();
            if (length != null && length.Value >= 0)
            {
                // With start 100 and length 50, end is 150; if bytes 150 and 151 are whitespace
                // and ENDSTREAM begins at 152, it returns bytes 100 to 149 and seeks to 152 plus
                // the marker length.
                int end = start + length.Value;
                // The end >= start test rejects a start + length that overflowed int.
                if (end >= start && end <= allData.Length)
                {
                    int afterEnd = end;
                    while (afterEnd < allData.Length && COSLexer.IsWhitespace(allData[afterEnd] & 0xFF))
                    {
                        afterEnd++;
                    }
                    if (Matches(allData, afterEnd, ENDSTREAM))
                    {
                        sbyte[] data = Arrays.CopyOfRange(allData, start, end);
                        buf.Seek(afterEnd + ENDSTREAM.Length);
                        return data;
                    }
                }
            }
            // No marker means the stream runs to the end of the file.
            int idx = buf.IndexOf(ENDSTREAM, start);
            if (idx < 0)
            {
                sbyte[] data = Arrays.CopyOfRange(allData, start, allData.Length);
                buf.Seek(allData.Length);
                return data;
            }
            int end2 = idx;
            // One end-of-line before the marker belongs to the syntax, not the data: CR LF removes
            // two bytes, and a lone LF or CR removes one.
            if (end2 - 1 >= start && allData[end2 - 1] == 10)
            {
                end2--;
                if (end2 - 1 >= start && allData[end2 - 1] == 13) end2--;
            }
            else if (end2 - 1 >= start && allData[end2 - 1] == 13) end2--;
            sbyte[] data2 = Arrays.CopyOfRange(allData, start, end2);
            buf.Seek(idx + ENDSTREAM.Length);
            return data2;
        }

        /// <summary>
        /// The xref path counts only if it yields a catalog. Any RuntimeException also sends
        /// control to BruteForceParse, which adds to the same document, including any objects the
        /// xref path had already stored.
        /// </summary>
        public COSDocument Parse()
        {
            ParseFileVersion();
            long? xrefOffset = GetStartxref();
            bool xrefLoaded = false;
            if (xrefOffset != null)
            {
                try
                {
                    XrefResult xref = ParseXref(xrefOffset.Value);
                    ApplyXref(xref);
                    xrefLoaded = document.GetCatalog() != null;
                }
                catch (RuntimeException)
                {
                    xrefLoaded = false;
                }
            }
            if (!xrefLoaded)
            {
                BruteForceParse();
            }
            return document;
        }

        /// <summary>
        /// Searches the first 1024 bytes for the prefix from baa.bgq.Zd() and reads the digits and
        /// periods (byte 46) after it as a float. For example, "1.7" gives 1.7f. A missing prefix
        /// or unparseable text leaves the version unset.
        /// </summary>
        private void ParseFileVersion()
        {
            RandomAccessBuffer buf = lexer.GetBuffer();
            sbyte[] data = buf.GetData();
            int headerLen = JMath.Min(data.Length, 1024);
            sbyte[] pdfPrefix = GetBytes(baa.bgq.Zd());
            int matchPos = -1;
            // The bound headerLen minus the prefix length keeps data[i + j] within the array.
            for (int i = 0; i <= headerLen - pdfPrefix.Length; i++)
            {
                bool match = true;
                for (int j = 0; j < pdfPrefix.Length; j++)
                {
                    if (data[i + j] != pdfPrefix[j]) { match = false; break; }
                }
                if (match) { matchPos = i; break; }
            }
            if (matchPos < 0) return;
            int versionStart = matchPos + pdfPrefix.Length;
            int versionEnd = versionStart;
            while (versionEnd < data.Length &&
                   (JCharacter.IsDigit((char)data[versionEnd]) || data[versionEnd] == 46))
            {
                versionEnd++;
            }
            if (versionEnd > versionStart)
            {
                try
                {
                    document.SetVersion(JFloat.ParseFloat(JString.NewString(data, versionStart, versionEnd - versionStart, RallaLix.Java.Nio.Charset.Charset.ForName(baa.bgq.zh()))));
                }
                catch (NumberFormatException) { }
            }
        }

        /// <summary>
        /// Looks for STARTXREF first with a limit of at most 2048, then with the full length. It
        /// returns the number token that follows, or null when the keyword is absent, the token is
        /// not a number, or the number does not parse.
        /// </summary>
        private long? GetStartxref()
        {
            RandomAccessBuffer buf = lexer.GetBuffer();
            int searchLen = JMath.Min(buf.Length(), 2048);
            int pos = buf.LastIndexOf(STARTXREF, searchLen);
            if (pos < 0) pos = buf.LastIndexOf(STARTXREF, buf.Length());
            if (pos < 0) return null;
            SeekTo(pos + STARTXREF.Length);
            Token numToken = ReadToken();
            if (numToken.GetType() != TokenType.NUMBER) return null;
            try
            {
                return JLong.ParseLong(JString.Trim(numToken.GetText()));
            }
            catch (NumberFormatException) { }
            return null;
        }

        /// <summary>
        /// Walks the section chain from offset. A section is either a table with a trailer or an
        /// xref stream object, and any other object ends the walk. The shared visited set stops
        /// loops, and offsets outside the buffer end the walk.
        /// </summary>
        private XrefResult ParseXref(long offset)
        {
            XrefResult result = new XrefResult();
            Set<long?> visited = new HashSet<long?>();
            for (long pos = offset; pos >= 0L && pos < lexer.GetBuffer().Length() && visited.Add(pos);)
            {
                SeekTo(pos);
                Token token = PeekToken(0);
                if (token.GetType() == TokenType.XREF)
                {
                    ReadToken();
                    ParseXrefTable(result.entries);
                    // An empty dictionary stands in when the trailer is missing or is not a
                    // dictionary. It is still recorded, and its lookups then end the walk.
                    COSDictionary trailerDict = new COSDictionary();
                    if (PeekToken(0).GetType() == TokenType.TRAILER)
                    {
                        ReadToken();
                        try
                        {
                            COSBase obj = ParseObject();
                            if (obj is COSDictionary)
                            {
                                trailerDict = (COSDictionary)obj;
                            }
                        }
                        catch (COSParseException) { }
                    }
                    result.trailers.Add(trailerDict);
                    COSBase xrefStm = trailerDict.GetItem(COSName.XREF_STM);
                    if (xrefStm is COSNumber)
                    {
                        // The XREF_STM section is read after the table, so the table's entries
                        // take precedence for duplicate numbers. It shares visited, so it is not
                        // read twice when the chain also reaches it.
                        ParseXrefStreamSection(((COSNumber)xrefStm).LongValue(), result, visited);
                    }
                    // The next offset comes from key baa.bgq.Tt(); a missing or non-numeric value
                    // gives -1, which ends the loop.
                    long? prev = GetDictionaryLong(trailerDict, baa.bgq.Tt());
                    pos = prev.HasValue ? prev.Value : -1L;
                }
                else
                {
                    try
                    {
                        ParsedObject parsed = ParseObjectAt(pos);
                        if (!(parsed.value is COSStream))
                        {
                            break;
                        }
                        COSStream stm = (COSStream)parsed.value;
                        result.trailers.Add(stm);
                        ParseXrefStreamData(stm, result.entries);
                        long? prev = GetDictionaryLong(stm, baa.bgq.Tt());
                        pos = prev.HasValue ? prev.Value : -1L;
                    }
                    catch (COSParseException)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one xref stream without following its own chain link. Offsets already visited and
        /// parse failures are ignored.
        /// </summary>
        private void ParseXrefStreamSection(long offset, XrefResult result, Set<long?> visited)
        {
            bool added = visited.Add(offset);
            if (!added) return;
            try
            {
                ParsedObject parsed = ParseObjectAt(offset);
                if (parsed.value is COSStream)
                {
                    COSStream stm = (COSStream)parsed.value;
                    result.trailers.Add(stm);
                    ParseXrefStreamData(stm, result.entries);
                }
            }
            catch (COSParseException) { }
        }

        /// <summary>
        /// Null when key is missing or its value is not a COSNumber.
        /// </summary>
        private static long? GetDictionaryLong(COSDictionary dict, string key)
        {
            COSBase value = dict.GetItem(COSName.GetPDFName(key));
            if (!(value is COSNumber))
            {
                return null;
            }
            return ((COSNumber)value).LongValue();
        }

        /// <summary>
        /// Reads subsections: a header of start and count, then count rows of offset, generation
        /// and type token. For example, the header "10 2" covers objects 10 and 11. The generation
        /// is consumed but not stored, and the loop stops at the first non-number, such as TRAILER.
        /// </summary>
        private void ParseXrefTable(Map<long?, XrefEntry> entries)
        {
            while (PeekToken(0).GetType() == TokenType.NUMBER)
            {
                Token firstToken = ReadToken();
                Token countToken = PeekToken(0);
                if (countToken.GetType() != TokenType.NUMBER)
                {
                    break;
                }
                ReadToken();
                long startObj = ParseLongSafe(firstToken.GetText());
                long count = ParseLongSafe(countToken.GetText());
                for (long i = 0; i < count; i++)
                {
                    Token offsetToken = PeekToken(0);
                    // A short subsection ends the whole table, not just this subsection.
                    if (offsetToken.GetType() != TokenType.NUMBER)
                    {
                        return;
                    }
                    ReadToken();
                    ReadToken();
                    Token typeToken = ReadToken();
                    long objNum = startObj + i;
                    if (!entries.ContainsKey(objNum))
                    {
                        XrefEntry entry = new XrefEntry();
                        // Only the type token equal to baa.bgq.TN() makes an offset entry; any
                        // other token makes type 0.
                        if (baa.bgq.TN().Equals(typeToken.GetText()))
                        {
                            entry.type = 1;
                            entry.field2 = ParseLongSafe(offsetToken.GetText());
                        }
                        else
                        {
                            entry.type = 0;
                        }
                        entries.Put(objNum, entry);
                    }
                }
            }
        }

        /// <summary>
        /// Field widths come from the array under baa.bgq.qS(), and subsections come from pairs
        /// under baa.bgq.To(). Without that array there is one subsection from 0, counted by
        /// baa.bgq.Rk(). An odd trailing Index element is ignored. A missing or short width array,
        /// or a decode failure, adds nothing.
        /// </summary>
        private void ParseXrefStreamData(COSStream stream, Map<long?, XrefEntry> entries)
        {
            COSArray wArray = stream.GetArray(baa.bgq.qS());
            if (wArray == null || wArray.Size() < 3) return;
            int t1 = wArray.GetInt(0, 1);
            int t2 = wArray.GetInt(1, 1);
            int t3 = wArray.GetInt(2, 1);
            List<long[]> sections = new ArrayList<long[]>();
            COSArray indexArray = stream.GetArray(baa.bgq.To());
            if (indexArray != null)
            {
                for (int i = 0; i + 1 < indexArray.Size(); i += 2)
                {
                    sections.Add(new long[] { indexArray.GetInt(i, 0), indexArray.GetInt(i + 1, 0) });
                }
            }
            else
            {
                sections.Add(new long[] { 0, stream.GetInt(baa.bgq.Rk(), 0) });
            }
            sbyte[] decoded;
            try { decoded = stream.GetDecodedBytes(); }
            catch (System.IO.IOException) { return; }
            catch (COSException) { return; }
            int pos = 0;
            foreach (long[] section in sections)
            {
                long firstObj = section[0];
                long count = section[1];
                // pos carries across subsections, and reading stops once a full row no longer
                // fits. With widths 1, 2, 1, the row 01 00 1F 00 gives type 1 and field2 31; the
                // third field is skipped.
                for (long i = 0; i < count && pos + t1 + t2 + t3 <= decoded.Length; i++)
                {
                    long type = t1 == 0 ? 1 : ReadBytes(decoded, pos, t1);
                    pos += t1;
                    long field2 = ReadBytes(decoded, pos, t2);
                    pos += t2;
                    pos += t3;
                    long objNum = firstObj + i;
                    if (!entries.ContainsKey(objNum))
                    {
                        XrefEntry entry = new XrefEntry();
                        entry.type = (int)type;
                        entry.field2 = field2;
                        entries.Put(objNum, entry);
                    }
                }
            }
        }

        /// <summary>
        /// Reads count bytes as an unsigned big-endian number. Bytes 01 2C give 300, and a count of
        /// 0 gives 0.
        /// </summary>
        private static long ReadBytes(sbyte[] data, int offset, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | (data[offset + i] & 0xFF);
            }
            return value;
        }

        /// <summary>
        /// Merges trailer keys into the document trailer, with the earliest trailer in
        /// xref.trailers winning each key. Encryption is set up before any object is parsed so
        /// ShouldDecrypt is ready. Each type-1 object is stored under the key from its own header,
        /// and type-2 numbers are recorded for DecompressObjectStream.
        /// </summary>
        private void ApplyXref(XrefResult xref)
        {
            COSDictionary trailer = document.GetTrailer();
            foreach (COSDictionary trailerDict in xref.trailers)
            {
                foreach (var entry in trailerDict.EntrySet())
                {
                    if (!trailer.ContainsKey(entry.GetKey()))
                        trailer.SetItem(entry.GetKey(), entry.GetValue());
                }
            }
            SetupEncryption(trailer, xref);
            foreach (var entry in xref.entries.EntrySet())
            {
                XrefEntry xrefEntry = entry.GetValue();
                if (xrefEntry.type == 2)
                {
                    xrefObjStmCache.Put(entry.GetKey(), xrefEntry.field2);
                }
                if (xrefEntry.type == 1)
                {
                    // Skips the encryption object, which SetupEncryption has already stored, but
                    // only when one is known (number >= 0).
                    if (entry.GetKey().Value != encryptObjectNumber || encryptObjectNumber < 0)
                    {
                        try
                        {
                            ParsedObject parsed = ParseObjectAt(xrefEntry.field2);
                            document.SetObject(new COSObjectKey(parsed.number, parsed.generation), parsed.value);
                        }
                        catch (COSParseException) { }
                    }
                }
            }
            // Runs last, so objects parsed directly from the file take precedence over copies
            // inside object streams.
            DecompressAllObjectStreams();
        }

        /// <summary>
        /// The ENCRYPT entry may be a direct dictionary or a reference. A reference is resolved
        /// through the xref offsets, because the document holds no parsed objects yet. The
        /// dictionary is parsed while securityHandler is still null, so its own strings stay raw.
        /// </summary>
        private void SetupEncryption(COSDictionary trailer, XrefResult xref)
        {
            COSBase encryptBase = trailer.GetItem(COSName.ENCRYPT);
            if (encryptBase == null) return;
            COSDictionary encryptDict;
            if (encryptBase is COSObject)
            {
                COSObjectKey key = ((COSObject)encryptBase).GetIndirectKey();
                XrefEntry entry = xref.entries.Get(key.GetNumber());
                if (entry == null || entry.type != 1) return;
                try
                {
                    ParsedObject parsed = ParseObjectAt(entry.field2);
                    if (!(parsed.value is COSDictionary)) return;
                    encryptDict = (COSDictionary)parsed.value;
                    document.SetObject(new COSObjectKey(parsed.number, parsed.generation), encryptDict);
                    encryptObjectNumber = parsed.number;
                    encryptGeneration = parsed.generation;
                }
                catch (COSParseException) { return; }
            }
            else if (encryptBase is COSDictionary)
                encryptDict = (COSDictionary)encryptBase;
            else return;
            // The document is marked encrypted before the handler is built. If construction fails,
            // the error is stored and securityHandler stays null, so nothing is decrypted.
            document.SetEncrypted(true);
            try
            {
                securityHandler = new StandardSecurityHandler(encryptDict, GetDocumentId(trailer, xref), password);
            }
            catch (COSSecurityException ex)
            {
                document.SetEncryptionError(ex);
            }
        }

        /// <summary>
        /// Takes the first element of the ID array, resolving references through the xref offsets.
        /// It returns an empty array when that element is not a string.
        /// </summary>
        private sbyte[] GetDocumentId(COSDictionary trailer, XrefResult xref)
        {
            COSBase idBase = trailer.GetItem(COSName.ID);
            idBase = ResolveToObject(idBase, xref);
            if (idBase is COSArray && !((COSArray)idBase).IsEmpty())
            {
                COSBase item = ResolveToObject(((COSArray)idBase).Get(0), xref);
                if (item is COSString) return ((COSString)item).GetBytes();
            }
            return new sbyte[0];
        }

        /// <summary>
        /// Only type-1 entries can be resolved. Other entries and parse failures give null.
        /// </summary>
        private COSBase ResolveToObject(COSBase baseObject, XrefResult xref)
        {
            if (baseObject is COSObject)
            {
                COSObjectKey key = ((COSObject)baseObject).GetIndirectKey();
                XrefEntry entry = xref.entries.Get(key.GetNumber());
                if (entry == null || entry.type != 1) return null;
                try { return ParseObjectAt(entry.field2).value; }
                catch (COSParseException) { return null; }
            }
            return baseObject;
        }

        /// <summary>
        /// Iterates over a copy because DecompressObjectStream adds objects to the document. It
        /// handles streams whose type entry equals baa.bgq.xF(), and each stream's failure is
        /// ignored.
        /// </summary>
        private void DecompressAllObjectStreams()
        {
            foreach (COSBase obj in new ArrayList<COSBase>(document.GetObjects()))
            {
                if (obj is COSStream)
                {
                    COSStream stream = (COSStream)obj;
                    if (baa.bgq.xF().Equals(stream.GetNameAsString(baa.bgq.Rl())))
                    {
                        try { DecompressObjectStream(stream); }
                        catch (System.IO.IOException) { }
                        catch (COSException) { }
                    }
                }
            }
        }

        /// <summary>
        /// Reads n pairs of object number and relative offset, then parses each object at first
        /// plus its offset. For example, with first 20 and offsets 0, 15 and 40, objects are read
        /// at 20, 35 and 60. A malformed header returns before any object is added.
        /// </summary>
        private void DecompressObjectStream(COSStream stream)
        {
            sbyte[] data = stream.GetDecodedBytes();
            int n = stream.GetInt(baa.bgq.RT(), 0);
            if (n < 0) return;
            // Clamps n to half the data length, which bounds the arrays allocated from the
            // declared count.
            n = JMath.Min(n, data.Length / 2);
            int first = stream.GetInt(baa.bgq.Tx(), 0);
            COSParser parser = new COSParser(data, document);
            long[] objNums = new long[n];
            long[] offsets = new long[n];
            for (int i = 0; i < n; i++)
            {
                Token numToken = parser.ReadToken();
                Token offToken = parser.ReadToken();
                if (numToken.GetType() != TokenType.NUMBER || offToken.GetType() != TokenType.NUMBER)
                {
                    return;
                }
                objNums[i] = ParseLongSafe(numToken.GetText());
                offsets[i] = ParseLongSafe(offToken.GetText());
            }
            // -1 when the stream has no key, so only objects without a type-2 cache entry are
            // taken.
            long streamObjNum = stream.GetKey() != null ? stream.GetKey().GetNumber() : -1;
            for (int i = 0; i < n; i++)
            {
                // Objects are stored with generation 0. Existing objects are never overwritten,
                // and an object is taken only if the xref names no stream for it or names this
                // one.
                COSObjectKey key = new COSObjectKey(objNums[i], 0);
                if (!document.HasObject(key))
                {
                    long? xrefStm = xrefObjStmCache.Get(objNums[i]);
                    if (xrefStm == null || xrefStm.Value == streamObjNum)
                    {
                        long inlineOffset = first + offsets[i];
                        if (inlineOffset >= 0 && inlineOffset <= data.Length)
                        {
                            parser.SeekTo(inlineOffset);
                            try
                            {
                                COSBase obj = parser.ParseObject();
                                document.SetObject(key, obj);
                            }
                            catch (COSParseException)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every token from the start. At each number-number-OBJ sequence it parses the
        /// object in place and continues after it; otherwise it drops one token. A later object
        /// with the same number replaces the earlier one.
        /// </summary>
        private void BruteForceParse()
        {
            SeekTo(0);
            Map<long?, ParsedObject> found = new LinkedHashMap<long?, ParsedObject>();
            for (; ; )
            {
                Token token = PeekToken(0);
                if (token.GetType() == TokenType.EOF) break;
                if (token.GetType() == TokenType.NUMBER && PeekToken(1).GetType() == TokenType.NUMBER &&
                    PeekToken(2).GetType() == TokenType.OBJ)
                {
                    // The header's byte offset lets ParseObjectAt seek back and reparse from the
                    // start, clearing the three peeked tokens.
                    int offset = token.GetOffset();
                    try
                    {
                        ParsedObject obj = ParseObjectAt(offset);
                        found.Put(obj.number, obj);
                        continue;
                    }
                    catch (COSParseException) { }
                }
                ReadToken();
            }
            foreach (ParsedObject po in found.Values())
            {
                document.SetObject(new COSObjectKey(po.number, po.generation), po.value);
            }
            DecompressAllObjectStreams();
            // Without a catalog, the first dictionary whose type entry equals baa.bgq.xO() is set
            // as ROOT.
            if (document.GetCatalog() == null)
            {
                foreach (COSBase obj in new ArrayList<COSBase>(document.GetObjects()))
                {
                    if (obj is COSDictionary &&
                        baa.bgq.xO().Equals(((COSDictionary)obj).GetNameAsString(baa.bgq.Rl())))
                    {
                        document.GetTrailer().SetItem(COSName.ROOT, obj);
                        break;
                    }
                }
            }
            // Supplies a SIZE one past the highest object number, for example 42 when the highest
            // is 41.
            if (!document.GetTrailer().ContainsKey(COSName.SIZE))
            {
                document.GetTrailer().SetInt(baa.bgq.Rk(), document.GetHighestObjectNumber() + 1L);
            }
        }
    }
}

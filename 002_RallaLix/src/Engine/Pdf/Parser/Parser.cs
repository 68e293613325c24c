/*
 * Turns the token stream from a Lexer into PDF objects: arrays, dictionaries, indirect references,
 * strings, inline images and streams. The parser keeps a two-token lookahead in buf1 and buf2,
 * which Shift advances; GetObj dispatches on buf1 and recurses for nested values, using buf2 to
 * spot a reference or a dictionary that opens a stream. Stream bodies are sliced from the lexer's
 * underlying byte stream, by the declared length or by a byte-pattern search when that length is
 * wrong, then wrapped for decryption when the table A has an encrypt object, and finally in
 * decoder streams chosen by Filter and MakeFilter. The constructor fills the lookahead, so parsing
 * begins at the lexer's position when the parser is built.
 */
namespace RallaLix.Engine.Pdf.Parser
{
    using RallaLix.Engine.Pdf.Parser.Obj;
    using RallaLix.Java.Lang;
    using System;
    using System.IO;
    using Proc = RallaLix.Engine.Pdf.Parser.Obj.Obj;

    public sealed class Parser
    {
        /// <summary>
        /// Object table used to resolve references and build Ref ids; its encrypt member decides
        /// whether strings and stream bodies are decrypted.
        /// </summary>
        private Objects A;
        public Lexer lexer;
        /// <summary>
        /// Current token; every GetObj branch decides what to build by testing this value.
        /// </summary>
        public Obj.Obj buf1;
        /// <summary>
        /// One-token lookahead, read ahead so GetObj can tell a reference or a stream-bearing
        /// dictionary apart before consuming buf1.
        /// </summary>
        public Obj.Obj buf2;
        /// <summary>
        /// When false, a dictionary followed by the stream command is returned as a plain
        /// dictionary and no body is read.
        /// </summary>
        public bool allowStreams;

        public Parser(Lexer lexer, bool allowStreams, Objects xref)
        {
            this.lexer = lexer;
            this.allowStreams = allowStreams;
            this.A = xref;

            // Both lookahead slots must be filled before the first GetObj, which reads buf1 and
            // buf2 at once.
            this.Refill();
        }

        public void Refill()
        {
            this.buf1 = this.lexer.GetObj();
            this.buf2 = this.lexer.GetObj();
        }

        /// <summary>
        /// True when v is a Cmd and either cmd is null, matching any command, or the command text
        /// equals cmd.
        /// </summary>
        public static bool XisCmd(object v, string cmd)
        {
            return v is Cmd &&
              (cmd == null || JString.Equals(cmd, ((Cmd)v).cmd));
        }

        public void Shift()
        {
            // For this one command the lexer is not read further and buf2 becomes null, so the
            // lexer's stream stays just past that command; MakeInlineImage then reads raw bytes
            // from there.
            if (this.buf2 == Cmd.Get(baa.bgq.TH()))
            {
                this.buf1 = this.buf2;
                this.buf2 = null;
            }
            else
            {
                this.buf1 = this.buf2;
                this.buf2 = this.lexer.GetObj();
            }
        }

        public Obj.Obj GetObj()
        {
            // Passes 0 and 0 as the object and generation numbers that decryption uses.
            return this.GetObj(0, 0);
        }

        /// <summary>
        /// Consumes one complete object starting at buf1; objectNumber and genNumber are handed
        /// down to nested values so their strings and streams decrypt with the enclosing object's
        /// numbers.
        /// </summary>
        public Obj.Obj GetObj(long objectNumber, long genNumber)
        {
            if (this.buf1 == Cmd.Get(baa.bgq.tL()))
            {
                this.Shift();
                return this.MakeInlineImage(objectNumber, genNumber);
            }
            else if (this.buf1 == Cmd.Get(baa.bgq.ep()))
            {
                this.Shift();
                Obj.Array a = new Obj.Array(this.A);
                // Values are collected until the closing command; the EOF test stops the loop from
                // running forever on truncated data.
                while (this.buf1 != Cmd.Get(baa.bgq.eQ()) && this.buf1 != EOF.OBJ)
                {
                    a.Add(this.GetObj(objectNumber, genNumber));
                }

                if (this.buf1 == EOF.OBJ)
                {
                    throw new InvalidPdfFileFormatException(baa.bgq.tl());
                }

                // Steps past the closing command so buf1 is the token after the array.
                this.Shift();
                return a;
            }
            else if (this.buf1 == Cmd.Get(baa.bgq.Sm()))
            {
                this.Shift();
                DictObject dict = new DictObject(this.A);
                while (this.buf1 != Cmd.Get(baa.bgq.TC()) && this.buf1 != EOF.OBJ)
                {
                    // A key that is not a name is logged and skipped one token at a time instead
                    // of failing the whole dictionary.
                    if (this.buf1.GetType() != Proc.NAME)
                    {
                        Util.Info(baa.bgq.tM());
                        this.Shift();
                    }
                    else
                    {
                        string key = null;
                        // If reading a value throws, a warning naming the key is logged and
                        // parsing continues with the next token, so that entry is left out.
                        try
                        {
                            key = ((Obj.Name)this.buf1).GetName();
                            this.Shift();
                            // A key with no value at end of data leaves the loop; the EOF check
                            // below then throws.
                            if (this.buf1 == EOF.OBJ)
                            {
                                break;
                            }

                            dict.Set(key, this.GetObj(objectNumber, genNumber));
                        }
                        catch (Exception)
                        {
                            Util.Warn(baa.bgq.tm() + key);
                        }
                    }
                }

                if (this.buf1 == EOF.OBJ)
                {
                    throw new InvalidPdfFileFormatException(baa.bgq.tN());
                }
                else if (this.buf2 == Cmd.Get(baa.bgq.tn()))
                {
                    return this.allowStreams ? this.MakeStream(dict, objectNumber, genNumber) : (Obj.Obj)dict;
                }

                // A dictionary whose entry under this key is a name equal to tO() is rewrapped as
                // a PdfPageObject.
                PdfObject typeObj = dict.Get(baa.bgq.Rl());
                if (typeObj != null && typeObj.GetType() == Proc.NAME &&
                  JString.Equals(baa.bgq.tO(), typeObj.ToString()))
                {
                    dict = new RallaLix.Engine.Pdf.Builder.PdfPageObject(dict);
                }

                this.Shift();
                // After the closing command, one optional command token with this text is also
                // consumed.
                if (this.buf1 as Cmd != null &&
                  JString.Equals(baa.bgq.to(), this.buf1.ToString()))
                {
                    this.Shift();
                }

                return dict;
            }
            else if (this.buf1.GetType() == Proc.INT)
            {
                Int num = (Int)this.buf1;
                this.Shift();
                // After one Shift, buf1 holds the next token and buf2 the one after; for tokens
                // 12, 0 and the reference command a Ref for A.GetId(12, 0) is built and two more
                // Shifts consume the 0 and the command. Otherwise only the first integer is
                // returned and the next token stays in buf1.
                if (this.buf1.GetType() == Proc.INT && this.buf2 == Cmd.Get(baa.bgq.qL()))
                {
                    Ref r = new Ref(this.A.GetId(num.value, ((Int)this.buf1).value), this.A);
                    this.Shift();
                    this.Shift();
                    return r;
                }
                return num;
            }
            else if (this.buf1.GetType() == Proc.STRING)
            {
                Str str = (Str)this.buf1;
                this.Shift();

                // A string is decrypted with the enclosing object's numbers; an IOException keeps
                // the string as read, while a CryptographyException is rethrown as an IOException.
                if (this.A.encrypt != null)
                {
                    try
                    {
                        str = new Str(this.A.encrypt.DecryptBuffer(objectNumber, genNumber, str.GetBytes()), false);
                    }
                    catch (IOException) { }
                    catch (RallaLix.Engine.Pdf.Encryption.CryptographyException e) { throw new IOException(JThrowable.MessageOf(e), e); }
                }

                return str;
            }
            // Any other token is returned unchanged after one Shift.
            Obj.Obj obj = this.buf1;
            this.Shift();
            return obj;
        }

        /// <summary>
        /// Reads the inline image dictionary up to the marker command, then scans raw bytes for the
        /// end marker and returns the bytes between them as a decoded stream.
        /// </summary>
        public StreamObject MakeInlineImage(long objectNumber, long genNumber)
        {
            RallaLix.Engine.Pdf.Parser.Stream.Stream stream = this.lexer.stream;
            DictObject dict = new DictObject(this.A);

            while (this.buf1 != Cmd.Get(baa.bgq.TH()) && this.buf1 != EOF.OBJ)
            {
                // Unlike dictionaries in GetObj, a non-name key here throws.
                if (this.buf1.GetType() != Proc.NAME)
                {
                    throw new InvalidPdfFileFormatException(baa.bgq.tP() + this.buf1);
                }
                string key = ((Obj.Name)this.buf1).GetName();
                this.Shift();
                if (this.buf1 == EOF.OBJ)
                {
                    break;
                }
                dict.Set(key, this.GetObj(objectNumber, genNumber));
            }

            // Data starts at the stream position just after the marker command, which Shift left
            // unread.
            int start = stream.pos;
            // State 2 means an 'E' was just read, 3 means 'E' then 'I', 4 means a space or line
            // break followed that pair and the scan stops.
            int state = 0;
            int ch;
            while (state != 4 && ((ch = stream.GetByte()) != -1))
            {
                switch (ch)
                {
                    case ' ':
                    case '\n':
                    case '\r':
                        // Up to five following bytes are peeked without consuming them; line
                        // breaks are passed over, and any other byte below 0x20 stops the check
                        // and clears the state, so a whitespace byte only finishes the scan when
                        // it follows 'E' and 'I' and no such control byte comes first.
                        sbyte[] b = stream.PeekBytes(5);
                        for (int i = 0, len = b.Length; i < len; i++)
                        {
                            ch = b[i];
                            if (ch == '\n' || ch == '\r')
                            {
                                continue;
                            }
                            else if (ch < 0x20)
                            {
                                state = 0;
                                break;
                            }
                        }
                        state = state == 3 ? 4 : 0;
                        break;
                    case 'E':
                        state = 2;
                        break;
                    case 'I':
                        state = state == 2 ? 3 : 0;
                        break;
                    default:
                        state = 0;
                        break;
                }
            }
            // With data at 100..109, a space at 110, 'E' at 111, 'I' at 112 and a line break at
            // 113, pos is 114 after the loop and length is 114 - 4 - 100 = 10, covering bytes
            // 100..109.
            int length = stream.pos - 4 - start;

            // Decryption wraps the raw slice before any decoders, so those decoders read
            // plaintext.
            RallaLix.Engine.Pdf.Parser.Stream.Stream filter = stream.MakeSubStream(start, length, dict);
            if (this.A.encrypt != null)
            {
                filter = new RallaLix.Engine.Pdf.Parser.Stream.DecryptStream(filter, objectNumber, genNumber, this.A.encrypt);
            }

            filter = this.Filter(filter, dict, length);
            filter.dict = dict;

            // buf2 is set to this command directly, and Shift moves it into buf1 and reads the
            // next token from the lexer, which resumes after the scanned bytes.
            this.buf2 = Cmd.Get(baa.bgq.tp());
            this.Shift();

            return new StreamObject(dict, filter);
        }

        /// <summary>
        /// Returns obj unchanged unless it is a Ref, which is fetched from A; any exception,
        /// including a null obj, yields null.
        /// </summary>
        public Obj.Obj FetchIfRef(Obj.PdfObject obj)
        {
            try
            {
                return obj.GetType() != Proc.REF ? obj : this.A.Fetch((Ref)obj);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Expects buf1 on the dictionary's closing command and buf2 on the stream command; leaves
        /// buf1 on the token after the end-of-stream command.
        /// </summary>
        public StreamObject MakeStream(DictObject dict, long objectNumber, long genNumber)
        {
            RallaLix.Engine.Pdf.Parser.Stream.Stream stream = this.lexer.stream;

            this.lexer.SkipToNextLine();
            int pos = stream.pos - 1;
            Obj.Obj fetchedLength;
            Int intLength;
            // A missing or non-integer Length is logged and treated as 0, which sends parsing to
            // the pattern search below.
            if ((fetchedLength = this.FetchIfRef(dict.Get(baa.bgq.TK()))) == null || fetchedLength.GetType() != Proc.INT)
            {
                Util.Info(baa.bgq.tQ() + fetchedLength + baa.bgq.tq());
                fetchedLength = new Int(0);
            }
            intLength = (Int)fetchedLength;

            // Jumps over the declared body length; the two Shifts drop the stale closing and
            // stream tokens and load the tokens found after the body.
            stream.pos = pos + intLength.value;
            this.lexer.NextChar();

            this.Shift();
            this.Shift();

            RallaLix.Engine.Pdf.Parser.Stream.Stream filter;

            // If the token after the body is not the end-of-stream command, the declared length is
            // wrong and the body end is searched for from the data start.
            if (this.buf1 != Cmd.Get(baa.bgq.tR()))
            {
                stream.pos = pos;
                int bufferSize = 2048;
                int searchLength = 9;
                // The nine bytes that mark the end of a stream body.
                int[] trailerPattern = new int[] { 0x65, 0x6E, 0x64, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6D };
                bool found = false;

                int recoveredLength = 0;
                while (stream.pos < stream.end)
                {
                    sbyte[] buffer = stream.PeekBytes(bufferSize);
                    int bytesRead = buffer.Length;
                    // Each peeked window is scanned to its end, and the next window starts 9 bytes
                    // before that end, so a marker near a window boundary is still matched whole.
                    int searchEndpos = bytesRead - searchLength;
                    // A window of nine bytes or fewer cannot be scanned further, so the search
                    // gives up.
                    if (searchEndpos <= 0)
                    {
                        break;
                    }

                    int pos2 = 0;
                    int pat = 0;
                    while (pos2 < bytesRead)
                    {
                        // On a mismatch pos2 goes back by the matched count; with the ++pos2
                        // below, matching resumes one byte after the failed start.
                        if (buffer[pos2] != trailerPattern[pat])
                        {
                            pos2 -= pat;
                            pat = 0;
                        }
                        else
                        {
                            ++pat;
                            if (pat >= searchLength)
                            {
                                found = true;
                                break;
                            }
                        }
                        ++pos2;
                    }
                    if (found)
                    {
                        // At a match pos2 is the last marker byte; a marker at window indices
                        // 5..13 gives 13 - 9 = 4, so bytes 0..3 count and the byte just before the
                        // marker is excluded.
                        recoveredLength += (pos2 - searchLength);
                        stream.pos += (pos2 - searchLength);
                        break;
                    }
                    recoveredLength += searchEndpos;
                    stream.pos += searchEndpos;
                }

                if (!found)
                {
                    throw new InvalidPdfFileFormatException(baa.bgq.tr());
                }

                // The recovered length replaces the declared one; NextChar and two Shifts reload
                // the lookahead from the marker.
                intLength = new Int(recoveredLength);
                this.lexer.NextChar();
                this.Shift();
                this.Shift();
            }
            this.Shift();

            filter = stream.MakeSubStream(pos, intLength.value, dict);

            // Decrypt
            PdfObject filterObj = dict.Get(baa.bgq.Rl());
            // A stream whose entry under this key names Py() is treated as metadata and skips
            // decryption unless the encrypt object asks for metadata to be decrypted.
            bool isMetadata =
              filterObj is Obj.Name &&
              JString.Equals(baa.bgq.Py(), ((Obj.Name)filterObj).GetName());
            if (this.A.encrypt != null)
            {
                if (this.A.encrypt.IsDecryptMetadata() || !isMetadata)
                {
                    filter = new RallaLix.Engine.Pdf.Parser.Stream.DecryptStream(
                      filter, objectNumber, genNumber, this.A.encrypt);
                }
            }

            filter = this.Filter(filter, dict, intLength.value);
            filter.dict = dict;

            return new StreamObject(dict, filter);
        }

        /// <summary>
        /// Wraps stream in decoders named by the filter entry, looked up under either of two keys,
        /// with params looked up the same way; a single name gives one decoder and an array chains
        /// them in order, each wrapping the previous one.
        /// </summary>
        public RallaLix.Engine.Pdf.Parser.Stream.Stream Filter(RallaLix.Engine.Pdf.Parser.Stream.Stream stream, Dict dict, int length)
        {
            Obj.Obj filter = this.FetchIfRef(dict.Get(baa.bgq.Sb(), baa.bgq.Ei())),
                params_ = this.FetchIfRef(dict.Get(baa.bgq.tS(), baa.bgq.cD()));
            if (filter != null && filter.GetType() == Proc.NAME)
            {
                return this.MakeFilter(stream, ((Obj.Name)filter).GetName(), length, (Dict)params_);
            }
            else if (filter != null && filter.GetType() == Proc.ARRAY)
            {
                PdfObject[] filters = ((Obj.Array)filter).ToArray();

                Obj.Array paramsArray = params_ != null && params_.GetType() == Proc.ARRAY ? (Obj.Array)params_ : null;
                for (int i = 0, len = filters.Length; i < len; i++)
                {
                    PdfObject ff = filters[i];
                    // Every element of a filter array must be a name or parsing fails.
                    if (ff.GetType() != Proc.NAME)
                    {
                        throw new InvalidPdfFileFormatException(baa.bgq.ts() + ff);
                    }

                    // Params are matched to filters by index; a missing entry or an explicit null
                    // object means the filter gets no params.
                    params_ = null;
                    if (paramsArray != null && paramsArray.Size() > i)
                    {
                        params_ = paramsArray.Get(i);
                        if (params_ is Obj.Null)
                        {
                            params_ = null;
                        }
                    }
                    // A params entry may itself be a reference and is resolved first.
                    if (params_ != null) params_ = this.FetchIfRef((Obj.PdfObject)params_);

                    stream = this.MakeFilter(stream, ((Obj.Name)ff).GetName(), length, (Dict)params_);
                    length = 0; // Filter had different length than stream.
                }
            }

            return stream;
        }

        /// <summary>
        /// A stream whose dictionary has Length 0 becomes a NullStream whatever the filter name.
        /// </summary>
        public RallaLix.Engine.Pdf.Parser.Stream.Stream MakeFilter(RallaLix.Engine.Pdf.Parser.Stream.Stream stream, string name, int length, Dict params_)
        {
            if (stream.dict.GetInt(baa.bgq.TK()) == 0)
            {
                return new RallaLix.Engine.Pdf.Parser.Stream.NullStream();
            }

            RallaLix.Engine.Pdf.Parser.Stream.Stream filter;
            if (JString.Equals(baa.bgq.tT(), name))
            {
                // With params the decoder is wrapped in a PredictorStream; if building it throws,
                // the trace is printed and null is returned.
                if (params_ != null)
                {
                    try
                    {
                        filter = new RallaLix.Engine.Pdf.Parser.Stream.PredictorStream(new RallaLix.Engine.Pdf.Parser.Stream.BrotliStream(stream), params_);
                    }
                    catch (Exception e)
                    {
                        JThrowable.PrintStackTrace(e);
                        filter = null;
                    }
                }
                else
                {
                    filter = new RallaLix.Engine.Pdf.Parser.Stream.BrotliStream(stream);
                }
            }
            else if (JString.Equals(baa.bgq.tt(), name) ||
              JString.Equals(baa.bgq.tU(), name))
            {
                if (params_ != null)
                {
                    try
                    {
                        filter = new RallaLix.Engine.Pdf.Parser.Stream.PredictorStream(new RallaLix.Engine.Pdf.Parser.Stream.FlateStream(stream), params_);

                    }
                    catch (Exception e)
                    {
                        JThrowable.PrintStackTrace(e);
                        filter = null;
                    }
                }
                else
                {
                    filter = new RallaLix.Engine.Pdf.Parser.Stream.FlateStream(stream);
                }
            }
            else if (JString.Equals(baa.bgq.tu(), name) ||
              JString.Equals(baa.bgq.tV(), name))
            {
                // This decoder takes no params.
                return new RallaLix.Engine.Pdf.Parser.Stream.ASCII85Stream(stream);
            }
            else
            {
                // An unrecognised filter name leaves the stream undecoded.
                return stream;
            }
            return filter;
        }
    }

    /// <summary>
    /// An IOException that carries only a message.
    /// </summary>
    public class PasswordException : IOException
    {
        public PasswordException(string message) : base(message) { }
    }
}

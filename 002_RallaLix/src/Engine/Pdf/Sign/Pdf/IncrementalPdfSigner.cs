/*
 * Adds a signature to an existing unencrypted PDF as an incremental update, then fills in the
 * signature once the update bytes are fixed. The constructor parses the input once. Sign builds
 * the signature, widget, optional appearance and form objects and writes them through
 * IncrementalUpdateWriter; SignatureBodyWriter lays out the signature dictionary with zero-filled
 * placeholders and records their offsets. After Finish, those offsets give two byte ranges,
 * written into fixed-width slots before the joined ranges go to the ByteRangeSigner, whose CMS
 * output is hex-encoded into the reserved space. The digest covers the slot text, so the slots
 * must be patched before signing and the hex after.
 */
using System;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Parser;
using RallaLix.Engine.Pdf.Cos.Util;
using RallaLix.Engine.Pdf.Cos.Writer;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Text;
using RallaLix.Java.Util;
using RallaLix.Awt;

namespace RallaLix.Engine.Pdf.Sign.Pdf
{
    public sealed partial class IncrementalPdfSigner
    {
        /// <summary>
        /// Passed both to the parser and to the IncrementalUpdateWriter, so the update is written
        /// against the same bytes that were parsed.
        /// </summary>
        private readonly sbyte[] originalPdfBytes;
        private readonly SigningOptions options;
        private readonly COSDocument document;
        /// <summary>
        /// Each byte range value goes into a slot exactly this many characters wide, so values up
        /// to 9999999999 fit; DoWrite rejects anything longer.
        /// </summary>
        private const int expectedByteRangeFormatWidth = 10;
        /// <summary>
        /// Used for every string-to-bytes conversion of slot text, hex digits and appearance
        /// content; the slot and hex copies assume one byte per character.
        /// </summary>
        private static readonly RallaLix.Java.Nio.Charset.Charset ContentsLayoutCharset = RallaLix.Java.Nio.Charset.Charset.ForName(baa.bgq.eV());

        /// <summary>
        /// Parsing happens here, once, so GetDocument can be inspected before Sign. Parse failures
        /// are wrapped in PdfSigningException, and encrypted documents are refused before any
        /// signing work starts.
        /// </summary>
        public IncrementalPdfSigner(sbyte[] originalPdfBytes, SigningOptions options)
        {
            this.originalPdfBytes = originalPdfBytes;
            this.options = options;
            try
            {
                this.document = RallaLix.Engine.Pdf.Cos.Parser.COSParser.Load(originalPdfBytes);
            }
            catch (RallaLix.Engine.Pdf.Cos.Parser.COSParseException e)
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.pG(), e);
            }
            if (this.document.IsEncrypted())
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.ry());
            }
        }

        public COSDocument GetDocument()
        {
            return document;
        }

        /// <summary>
        /// Only COSException and IOException are wrapped; a PdfSigningException from the inner
        /// steps, and any other exception, passes through unchanged.
        /// </summary>
        public SignResult Sign(ByteRangeSigner signer)
        {
            try
            {
                return SignInternal(signer);
            }
            catch (RallaLix.Engine.Pdf.Cos.COSException e)
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.rZ(), e);
            }
            catch (System.IO.IOException e)
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.rz(), e);
            }
        }

        private SignResult SignInternal(ByteRangeSigner signer)
        {
            RallaLix.Engine.Pdf.Cos.COSDictionary catalog = document.GetCatalog();
            // The catalog and the target page must be indirect objects with a key, because the
            // update rewrites them by object number; a missing or direct one is an error.
            if (catalog == null || catalog.GetKey() == null)
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.SA());
            }
            RallaLix.Engine.Pdf.Sign.VisibleSignatureOptions visibleOptions = options.GetVisibleSignatureOptions();
            // Without visible options the widget still goes on page index 0, with a zero-size
            // rectangle.
            int pageNumber0Based = visibleOptions != null ? visibleOptions.GetPage() : 0;
            RallaLix.Engine.Pdf.Cos.COSDictionary pageDict = RallaLix.Engine.Pdf.Cos.Util.PageTree.FindPage(catalog, pageNumber0Based);
            if (pageDict == null || pageDict.GetKey() == null)
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.Sa() + pageNumber0Based + baa.bgq.SB());
            }
            RallaLix.Engine.Pdf.Cos.Writer.IncrementalUpdateWriter writer = new RallaLix.Engine.Pdf.Cos.Writer.IncrementalUpdateWriter(originalPdfBytes, document);
            RallaLix.Engine.Pdf.Cos.COSDictionary sigDict = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            // Each new object gets its key before anything refers to it; sigDict's key is used
            // later to write its body through WriteObjectCustom.
            writer.AssignNewKey(sigDict);
            sigDict.SetName(baa.bgq.Rl(), baa.bgq.RQ());
            sigDict.SetName(baa.bgq.Sb(), baa.bgq.SC());
            sigDict.SetName(baa.bgq.Sc(), baa.bgq.SD());
            // These two entries start as COSNull only to reserve their places in sigDict.
            // WriteSignatureObjectLayout recognises their keys and writes placeholder slots
            // instead of nulls, so both layout offsets get recorded.
            sigDict.SetItem(baa.bgq.Sd(), RallaLix.Engine.Pdf.Cos.COSNull.NULL);
            sigDict.SetItem(baa.bgq.pa(), RallaLix.Engine.Pdf.Cos.COSNull.NULL);
            if (options.GetSignerName() != null)
            {
                sigDict.SetString(baa.bgq.qo(), options.GetSignerName());
            }
            // The signing time comes from the current calendar, including its zone offset.
            sigDict.SetString(baa.bgq.qF(), FormatPdfDate(RallaLix.Java.Util.Calendar.GetInstance()));
            if (options.GetLocation() != null)
            {
                sigDict.SetString(baa.bgq.SE(), options.GetLocation());
            }
            if (options.GetReason() != null)
            {
                sigDict.SetString(baa.bgq.Se(), options.GetReason());
            }
            if (options.GetContactInfo() != null)
            {
                sigDict.SetString(baa.bgq.SF(), options.GetContactInfo());
            }
            RallaLix.Engine.Pdf.Cos.COSStream imageStreamHolder = null;
            RallaLix.Engine.Pdf.Cos.COSStream appearanceStream = null;
            if (visibleOptions != null)
            {
                // The image stream is created first because its width and height drive the layout
                // in BuildAppearanceContent, and it must be listed in the form resources.
                if (visibleOptions.GetSignatureImage() != null)
                {
                    imageStreamHolder = LoadSignatureImage(visibleOptions.GetSignatureImage());
                    writer.AssignNewKey(imageStreamHolder);
                }
                sbyte[] appData = BuildAppearanceContent(visibleOptions, options, imageStreamHolder);
                appearanceStream = new RallaLix.Engine.Pdf.Cos.COSStream();
                writer.AssignNewKey(appearanceStream);
                appearanceStream.SetName(baa.bgq.Rl(), baa.bgq.Sf());
                appearanceStream.SetName(baa.bgq.pI(), baa.bgq.SG());
                // The bounding box starts at the origin and matches the widget size, so the
                // appearance content uses coordinates local to the box.
                RallaLix.Engine.Pdf.Cos.COSArray bbox = new RallaLix.Engine.Pdf.Cos.COSArray();
                bbox.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(0f));
                bbox.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(0f));
                bbox.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(visibleOptions.GetWidth()));
                bbox.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(visibleOptions.GetHeight()));
                appearanceStream.SetItem(baa.bgq.Sg(), bbox);
                appearanceStream.SetItem(baa.bgq.SH(), BuildFormResources(imageStreamHolder));
                appearanceStream.SetRawData(appData);
            }
            RallaLix.Engine.Pdf.Cos.COSDictionary widgetDict = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            writer.AssignNewKey(widgetDict);
            widgetDict.SetName(baa.bgq.Rl(), baa.bgq.RM());
            widgetDict.SetName(baa.bgq.pI(), baa.bgq.pi());
            widgetDict.SetName(baa.bgq.Rv(), baa.bgq.RQ());
            RallaLix.Engine.Pdf.Cos.COSArray rect = new RallaLix.Engine.Pdf.Cos.COSArray();
            // Rectangle corners are the lower-left point plus the size. For example, x 50, y 700,
            // width 200 and height 60 give [50 700 250 760].
            if (visibleOptions != null)
            {
                rect.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(visibleOptions.GetLowerLeftX()));
                rect.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(visibleOptions.GetLowerLeftY()));
                rect.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(visibleOptions.GetLowerLeftX() + visibleOptions.GetWidth()));
                rect.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(visibleOptions.GetLowerLeftY() + visibleOptions.GetHeight()));
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    rect.Add(new RallaLix.Engine.Pdf.Cos.COSFloat(0f));
                }
            }
            widgetDict.SetItem(baa.bgq.qc(), rect);
            widgetDict.SetItem(baa.bgq.Pw(), pageDict);
            widgetDict.SetItem(baa.bgq.RR(), sigDict);
            widgetDict.SetInt(baa.bgq.Ei(), 4);
            widgetDict.SetString(baa.bgq.Dz(), options.GetFieldName() != null ? options.GetFieldName() : baa.bgq.rr());
            if (appearanceStream != null)
            {
                RallaLix.Engine.Pdf.Cos.COSDictionary ap = new RallaLix.Engine.Pdf.Cos.COSDictionary();
                ap.SetItem(baa.bgq.RT(), appearanceStream);
                widgetDict.SetItem(baa.bgq.Rs(), ap);
            }
            // An AcroForm that is missing, or stored directly in the catalog, gets its own key
            // here; in both cases it becomes a new indirect object, and the catalog must be
            // rewritten to point at it.
            RallaLix.Engine.Pdf.Cos.COSDictionary acroForm = catalog.GetDictionary(baa.bgq.Ru());
            bool acroFormCreated = acroForm == null || acroForm.GetKey() == null;
            if (acroFormCreated)
            {
                if (acroForm == null)
                {
                    acroForm = new RallaLix.Engine.Pdf.Cos.COSDictionary();
                }
                writer.AssignNewKey(acroForm);
            }
            RallaLix.Engine.Pdf.Cos.COSArray acroFields = acroForm.GetArray(baa.bgq.RV());
            if (acroFields == null)
            {
                acroFields = new RallaLix.Engine.Pdf.Cos.COSArray();
                acroForm.SetItem(baa.bgq.RV(), acroFields);
            }
            // The widget is appended to any existing field list, so earlier fields are kept.
            acroFields.Add(widgetDict);
            acroForm.SetInt(baa.bgq.Sh(), 3);
            // Default resources are added only when absent; existing ones are left as they are.
            if (acroForm.GetDictionary(baa.bgq.SI()) == null)
            {
                acroForm.SetItem(baa.bgq.SI(), BuildDefaultResources());
            }
            RallaLix.Engine.Pdf.Cos.COSArray pageAnnots = pageDict.GetArray(baa.bgq.ph());
            if (pageAnnots == null)
            {
                pageAnnots = new RallaLix.Engine.Pdf.Cos.COSArray();
                pageDict.SetItem(baa.bgq.ph(), pageAnnots);
            }
            // The same widget dictionary also goes into the page annotations, so one object serves
            // as both field and annotation.
            pageAnnots.Add(widgetDict);
            bool catalogUpdated = false;
            RallaLix.Engine.Pdf.Cos.COSDictionary rebindableSigRefDict = null;
            System.Nullable<SigningOptions.CertificationLevel> cert = options.GetCertificationLevel();
            // This branch runs unless the level is explicitly NOT_CERTIFIED, so a null level also
            // certifies the document, with P 3 from BuildReferenceArray.
            if (!(cert.GetValueOrDefault() == SigningOptions.CertificationLevel.NOT_CERTIFIED && cert.HasValue))
            {
                RallaLix.Engine.Pdf.Cos.COSDictionary perms = catalog.GetDictionary(baa.bgq.Si());
                // Only one certification is allowed: an existing entry under this key in the
                // permissions dictionary stops signing before anything is written.
                if (perms != null && perms.GetDictionaryObject(baa.bgq.SJ()) != null)
                {
                    throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.Sj());
                }
                sigDict.SetItem(baa.bgq.SK(), BuildReferenceArray(options.GetCertificationLevel()));
                RallaLix.Engine.Pdf.Cos.COSDictionary permsToWrite = perms != null
                    ? perms
                    : new RallaLix.Engine.Pdf.Cos.COSDictionary();
                permsToWrite.SetItem(baa.bgq.SJ(), sigDict);
                catalog.SetItem(baa.bgq.Si(), permsToWrite);
                catalogUpdated = true;
                // A permissions dictionary that is an indirect object is written on its own, since
                // rewriting the catalog would only repeat the reference to it and not carry its
                // new entry.
                if (perms != null && perms.GetKey() != null)
                {
                    rebindableSigRefDict = perms;
                }
            }
            if (acroFormCreated)
            {
                catalog.SetItem(baa.bgq.Ru(), acroForm);
                catalogUpdated = true;
            }
            // The page is rewritten every time because its annotation list changed. An AcroForm
            // that already had a key is written here; a newly keyed one is written after the image
            // and appearance streams.
            writer.WriteObject(pageDict);
            if (!acroFormCreated)
            {
                writer.WriteObject(acroForm);
            }
            if (catalogUpdated)
            {
                writer.WriteObject(catalog);
            }
            if (rebindableSigRefDict != null)
            {
                writer.WriteObject(rebindableSigRefDict);
            }
            if (imageStreamHolder != null)
            {
                writer.WriteObject(imageStreamHolder);
            }
            if (appearanceStream != null)
            {
                writer.WriteObject(appearanceStream);
            }
            if (acroFormCreated)
            {
                writer.WriteObject(acroForm);
            }
            writer.WriteObject(widgetDict);
            // Single-element arrays let SignatureBodyWriter hand offsets back. They are filled
            // only when WriteObjectCustom runs the callback.
            int placeholderBytes = options.GetSignaturePlaceholderSize();
            int[] contentsHexStart = new int[] { -1 };
            int[] contentsHexLen = new int[] { -1 };
            int[] byteRangeSlotStarts = new int[3];
            writer.WriteObjectCustom(
                sigDict.GetKey(),
                new SignatureBodyWriter(this, sigDict, placeholderBytes, contentsHexStart, contentsHexLen, byteRangeSlotStarts));
            // Finish produces the bytes whose slot and hex regions are patched in place below; the
            // offsets recorded during writing index into this array.
            sbyte[] incrementalBinary = writer.Finish();
            // Offsets below are relative to the update buffer alone, because r1Start is also used
            // as the length of the first copied range. Example: Contents hex at 500 with length
            // 16384 in a buffer of 20000 gives ranges [0,499) and [16885,20000), so r2Len = 3115.
            int L = incrementalBinary.Length;
            // contentsHexStart points just past the '<' delimiter, so one less is the '<', and the
            // '>' follows the digits. Both delimiters stay out of the ranges (PDF 32000-1, 12.8.1).
            int contentsHexLtIdx = contentsHexStart[0] - 1;
            int afterContentsIdxInclusive = contentsHexStart[0] + contentsHexLen[0];
            long r1Start = contentsHexLtIdx;
            long r2Start = afterContentsIdxInclusive + 1;
            long r2Len = L - r2Start;
            // Each slot is overwritten in place. This must happen before digestInput is copied,
            // because the slots lie outside the hex string and so inside the signed ranges.
            DoWrite(incrementalBinary, byteRangeSlotStarts[0], r1Start);
            DoWrite(incrementalBinary, byteRangeSlotStarts[1], r2Start);
            DoWrite(incrementalBinary, byteRangeSlotStarts[2], r2Len);
            // Digest input is both ranges joined together, excluding the whole Contents hex string.
            sbyte[] digestInput = new sbyte[(int)(r1Start + r2Len)];
            JSystem.Arraycopy(incrementalBinary, 0, digestInput, 0, (int)r1Start);
            JSystem.Arraycopy(incrementalBinary, (int)r2Start, digestInput, (int)r1Start, (int)r2Len);
            // The signer receives exactly the bytes covered by the two ranges and returns the CMS
            // data that fills the hex placeholder.
            sbyte[] cms = signer.Sign(digestInput);
            // Each CMS byte needs two hex digits. With a placeholder of 8192 bytes (16384 digits),
            // any CMS longer than 8192 bytes is rejected, and the message reports the available
            // size as contentsHexLen / 2.
            if (cms.Length * 2 > contentsHexLen[0])
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(
                    baa.bgq.Sk()
                    + cms.Length
                    + baa.bgq.SL()
                    + (contentsHexLen[0] / 2)
                    + baa.bgq.Sl());
            }
            RallaLix.Java.Lang.StringBuilder hex = new RallaLix.Java.Lang.StringBuilder(contentsHexLen[0]);
            foreach (sbyte b in cms)
            {
                // b & 0xff turns the signed byte into a value from 0 to 255 before formatting; for
                // example, -1 becomes 255.
                hex.Append(JString.Format(baa.bgq.SM(), b & 0xff));
            }
            // Shorter signatures are padded with '0' so the copy below fills the whole reserved
            // region and no offset moves. For example, 8000 bytes give 16000 digits plus 384 zeros
            // in a 16384-digit slot.
            while (hex.Length() < contentsHexLen[0])
            {
                hex.Append('0');
            }
            // The hex lies outside both ranges, so writing it after signing leaves the signed
            // bytes unchanged.
            JSystem.Arraycopy(JString.GetBytes(((object)hex).ToString(), ContentsLayoutCharset), 0, incrementalBinary, contentsHexStart[0], contentsHexLen[0]);
            // The returned SignResult holds copies of the patched buffer and the CMS data.
            return new RallaLix.Engine.Pdf.Sign.Pdf.SignResult(incrementalBinary, cms);
        }

        /// <summary>
        /// A callback that writes sigDict's body through WriteSignatureObjectLayout and stores the
        /// five recorded positions in the arrays shared with SignInternal.
        /// </summary>
        public sealed class SignatureBodyWriter : RallaLix.Engine.Pdf.Cos.Writer.IncrementalUpdateWriter.CustomBodyWriter
        {
            public readonly IncrementalPdfSigner outer;
            public readonly RallaLix.Engine.Pdf.Cos.COSDictionary sigDict;
            public readonly int signaturePlaceholderBytes;
            public readonly int[] contentsHexStart;
            public readonly int[] contentsHexLen;
            public readonly int[] byteRangeSlotStarts;
            public SignatureBodyWriter(IncrementalPdfSigner outer, RallaLix.Engine.Pdf.Cos.COSDictionary sigDict, int signaturePlaceholderBytes, int[] contentsHexStart, int[] contentsHexLen, int[] byteRangeSlotStarts)
            {
                this.outer = outer;
                this.sigDict = sigDict;
                this.signaturePlaceholderBytes = signaturePlaceholderBytes;
                this.contentsHexStart = contentsHexStart;
                this.contentsHexLen = contentsHexLen;
                this.byteRangeSlotStarts = byteRangeSlotStarts;
            }
            public void Write(RallaLix.Engine.Pdf.Cos.Writer.COSWriter writer)
            {
                int[] layout = IncrementalPdfSigner.WriteSignatureObjectLayout(writer, sigDict, signaturePlaceholderBytes);
                contentsHexStart[0] = layout[0];
                contentsHexLen[0] = layout[1];
                byteRangeSlotStarts[0] = layout[2];
                byteRangeSlotStarts[1] = layout[3];
                byteRangeSlotStarts[2] = layout[4];
            }
        }

        /// <summary>
        /// Writes sigDict entry by entry in its own iteration order. The byte range entry gets
        /// three zero-filled, ten-character slots, with each slot's start recorded. The contents
        /// entry gets signaturePlaceholderBytes * 2 zeros between its delimiters, with the first
        /// digit's position recorded. All other values go through the normal value writer. Returns
        /// hexStart, hexLen, slot0, slot1 and slot2; the first two stay -1 if no contents entry is
        /// present.
        /// </summary>
        private static int[] WriteSignatureObjectLayout(COSWriter writer, COSDictionary sigDict, int signaturePlaceholderBytes)
        {
            writer.WriteAscii(baa.bgq.Sm());
            int contentsHexStart = -1;
            int contentsHexLen = -1;
            int[] byteRangeSlotStarts = new int[3];
            foreach (RallaLix.Java.Util.Map.Entry<COSName, COSBase> e in sigDict.EntrySet())
            {
                string key = e.GetKey().GetName();
                writer.WriteAscii(baa.bgq.ba());
                writer.WriteName(key);
                writer.WriteAscii(baa.bgq.ba());
                if (JString.Equals(baa.bgq.Sd(), key))
                {
                    writer.WriteAscii(baa.bgq.SN());
                    for (int i = 0; i < 3; i++)
                    {
                        // The position is taken before the zeros, so DoWrite can later overwrite
                        // exactly these ten characters.
                        byteRangeSlotStarts[i] = writer.Position();
                        writer.WriteAscii(RepeatChar(expectedByteRangeFormatWidth, '0'));
                        writer.WriteAscii(i < 2 ? baa.bgq.ba() : baa.bgq.M());
                    }
                    writer.WriteAscii(baa.bgq.eQ());
                }
                else if (JString.Equals(baa.bgq.pa(), key))
                {
                    writer.WriteAscii(baa.bgq.hS());
                    // Recorded after the opening delimiter, so it points at the first hex digit;
                    // SignInternal subtracts one to reach the delimiter.
                    contentsHexStart = writer.Position();
                    contentsHexLen = signaturePlaceholderBytes * 2;
                    writer.WriteAscii(RepeatChar(contentsHexLen, '0'));
                    writer.WriteAscii(baa.bgq.CK());
                }
                else
                {
                    writer.WriteValue(e.GetValue());
                }
            }
            writer.WriteAscii(baa.bgq.Sn());
            return new int[]
            {
                contentsHexStart,
                contentsHexLen,
                byteRangeSlotStarts[0],
                byteRangeSlotStarts[1],
                byteRangeSlotStarts[2]
            };
        }

        /// <summary>
        /// A count of zero gives an empty string, and a negative count makes the array creation
        /// throw; DoWrite's length check keeps its count at zero or more.
        /// </summary>
        private static string RepeatChar(int count, char c)
        {
            char[] chars = new char[count];
            RallaLix.Java.Util.Arrays.Fill(chars, c);
            return JString.NewString(chars);
        }

        /// <summary>
        /// Writes the value left-aligned and pads it with spaces; for example, 499 becomes "499"
        /// followed by seven spaces. More than ten characters cannot fit without shifting later
        /// bytes, so it throws instead.
        /// </summary>
        private static void DoWrite(sbyte[] buf, int idx, long value)
        {
            string str = JLong.ToString(value);
            if (JString.Length(str) > expectedByteRangeFormatWidth)
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.SO());
            }
            string padded = str + RepeatChar(expectedByteRangeFormatWidth - JString.Length(str), ' ');
            JSystem.Arraycopy(JString.GetBytes(padded, ContentsLayoutCharset), 0, buf, idx, expectedByteRangeFormatWidth);
        }

        /// <summary>
        /// Builds a new dictionary on each call, so the AcroForm defaults and each appearance's
        /// resources hold separate copies.
        /// </summary>
        private static RallaLix.Engine.Pdf.Cos.COSDictionary BuildDefaultFont()
        {
            RallaLix.Engine.Pdf.Cos.COSDictionary font = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            font.SetName(baa.bgq.Rl(), baa.bgq.So());
            font.SetName(baa.bgq.pI(), baa.bgq.SP());
            font.SetName(baa.bgq.Sp(), baa.bgq.SQ());
            return font;
        }

        private static RallaLix.Engine.Pdf.Cos.COSDictionary BuildDefaultResources()
        {
            RallaLix.Engine.Pdf.Cos.COSDictionary res = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            RallaLix.Engine.Pdf.Cos.COSDictionary fonts = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            fonts.SetItem(baa.bgq.Sq(), BuildDefaultFont());
            res.SetItem(baa.bgq.So(), fonts);
            return res;
        }

        /// <summary>
        /// Uses the same font entry as BuildDefaultResources and adds the image stream under a
        /// fixed name only when one was loaded.
        /// </summary>
        private static RallaLix.Engine.Pdf.Cos.COSDictionary BuildFormResources(RallaLix.Engine.Pdf.Cos.COSStream xobject)
        {
            RallaLix.Engine.Pdf.Cos.COSDictionary res = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            RallaLix.Engine.Pdf.Cos.COSDictionary fonts = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            fonts.SetItem(baa.bgq.Sq(), BuildDefaultFont());
            res.SetItem(baa.bgq.So(), fonts);
            if (xobject != null)
            {
                RallaLix.Engine.Pdf.Cos.COSDictionary xd = new RallaLix.Engine.Pdf.Cos.COSDictionary();
                xd.SetItem(baa.bgq.SR(), xobject);
                res.SetItem(baa.bgq.Sf(), xd);
            }
            return res;
        }

        /// <summary>
        /// The input stream is closed even if decoding throws, and a null result from ImageIO.Read
        /// becomes a PdfSigningException. The image is drawn over a white RGB canvas, which drops
        /// transparency. It is then re-encoded into a byte buffer that becomes the stream's raw
        /// data, with the flattened width, height and 8 bits per component recorded on the stream.
        /// </summary>
        private static RallaLix.Engine.Pdf.Cos.COSStream LoadSignatureImage(RallaLix.Java.Io.InputStream imageIn)
        {
            RallaLix.Awt.BufferedImage img;
            try
            {
                img = RallaLix.Awt.ImageIO.Read(imageIn);
            }
            finally
            {
                imageIn.Close();
            }
            if (img == null)
            {
                throw new RallaLix.Engine.Pdf.Sign.PdfSigningException(baa.bgq.Sr());
            }
            RallaLix.Awt.BufferedImage flat = new RallaLix.Awt.BufferedImage(img.GetWidth(), img.GetHeight(), RallaLix.Awt.BufferedImage.TYPE_INT_RGB);
            RallaLix.Awt.Graphics2D g = flat.CreateGraphics();
            g.SetColor(RallaLix.Awt.Color.WHITE);
            g.FillRect(0, 0, img.GetWidth(), img.GetHeight());
            g.DrawImage(img, 0, 0, null);
            g.Dispose();
            RallaLix.Java.Io.ByteArrayOutputStream png = new RallaLix.Java.Io.ByteArrayOutputStream();
            RallaLix.Awt.ImageIO.Write(flat, baa.bgq.SS(), png);
            RallaLix.Engine.Pdf.Cos.COSStream stm = new RallaLix.Engine.Pdf.Cos.COSStream();
            stm.SetName(baa.bgq.Rl(), baa.bgq.Sf());
            stm.SetName(baa.bgq.pI(), baa.bgq.Ss());
            stm.SetInt(baa.bgq.ST(), flat.GetWidth());
            stm.SetInt(baa.bgq.St(), flat.GetHeight());
            stm.SetName(baa.bgq.SU(), baa.bgq.Su());
            stm.SetInt(baa.bgq.SV(), 8);
            stm.SetName(baa.bgq.Sb(), baa.bgq.Sv());
            stm.SetRawData(png.ToByteArray());
            return stm;
        }

        /// <summary>
        /// Builds the appearance from the top down: pad 4 leaves a margin, and curTop tracks the
        /// next free y. For example, a 200x100 box with text and a 400x100 image gives imageMax 60
        /// and scale min(192/400, 60/100) = 0.48. The image is drawn at 192x48 at x 4, y 48, and
        /// the text starts at curTop 46.
        /// </summary>
        private static sbyte[] BuildAppearanceContent(RallaLix.Engine.Pdf.Sign.VisibleSignatureOptions visual, RallaLix.Engine.Pdf.Sign.SigningOptions options, RallaLix.Engine.Pdf.Cos.COSStream imageStm)
        {
            RallaLix.Java.Lang.StringBuilder cs = new RallaLix.Java.Lang.StringBuilder();
            float pad = 4f;
            float curTop = visual.GetHeight() - pad;
            if (imageStm != null)
            {
                // A missing width or height reads as 1, which avoids dividing by zero.
                int ow = imageStm.GetInt(baa.bgq.ST(), 1);
                int oh = imageStm.GetInt(baa.bgq.St(), 1);
                float imageMax = visual.GetVisibleText() != null
                    ? visual.GetHeight() * 0.6f
                    : visual.GetHeight() - 2f * pad;
                float scale = RallaLix.Java.Lang.JMath.Min((visual.GetWidth() - 2f * pad) / ow, imageMax / oh);
                float dw = ow * scale;
                float dh = oh * scale;
                float dx = (visual.GetWidth() - dw) / 2f;
                float dy = curTop - dh;
                cs.Append(baa.bgq.SW()).Append(FormatFloat(dw)).Append(baa.bgq.Sw()).Append(FormatFloat(dh))
                    .Append(' ').Append(FormatFloat(dx)).Append(' ').Append(FormatFloat(dy)).Append(baa.bgq.SX());
                curTop = dy - 2f;
            }
            string visibleText = visual.GetVisibleText();
            // Default lines are used only when there is neither an image nor caller text; an image
            // without text shows no text at all.
            if (visibleText == null && imageStm == null)
            {
                visibleText = DefaultSignatureLines(options);
            }
            if (visibleText != null)
            {
                // Text uses 8-point type and wraps to the box width minus both margins.
                EmitText(cs, visibleText, pad, curTop,
                    visual.GetWidth() - 2f * pad, 8f);
            }
            return JString.GetBytes(((object)cs).ToString(), ContentsLayoutCharset);
        }

        /// <summary>
        /// Joins lines with '\n': a signer line (or a fixed fallback when no signer name is set),
        /// the current date in a fixed pattern, and a reason line only when a reason is set. This
        /// date is taken separately from the one in the signature dictionary.
        /// </summary>
        private static string DefaultSignatureLines(RallaLix.Engine.Pdf.Sign.SigningOptions options)
        {
            RallaLix.Java.Lang.StringBuilder z = new RallaLix.Java.Lang.StringBuilder();
            z.Append(options.GetSignerName() != null ? baa.bgq.SY() + options.GetSignerName() : baa.bgq.Sx());
            z.Append('\n').Append(new RallaLix.Java.Text.SimpleDateFormat(baa.bgq.Sy()).Format(new RallaLix.Java.Util.Date()));
            if (options.GetReason() != null)
            {
                z.Append('\n').Append(baa.bgq.SZ()).Append(options.GetReason());
            }
            return ((object)z).ToString();
        }

        /// <summary>
        /// Line spacing is 1.15 times the font size, for example 9.2 for 8 pt. The cursor starts at
        /// (x, topY), and each line after the first first moves down by the leading, so lines from
        /// all paragraphs stack evenly.
        /// </summary>
        private static void EmitText(RallaLix.Java.Lang.StringBuilder cs, string raw, float x, float topY, float maxW, float fs)
        {
            float leading = fs * 1.15f;
            cs.Append(baa.bgq.Sz()).Append(FormatFloat(fs)).Append(baa.bgq.sA()).Append(FormatFloat(x))
                .Append(' ').Append(FormatFloat(topY)).Append(baa.bgq.sa());
            bool first = true;
            // The -1 limit keeps trailing empty pieces, and WrapParagraph gives each empty piece
            // one entry, so blank lines are kept.
            foreach (string para in JString.Split(raw, baa.bgq.BY(), -1))
            {
                foreach (string wrapped in WrapParagraph(para, fs, maxW))
                {
                    if (!first)
                    {
                        cs.Append(baa.bgq.sB()).Append(FormatFloat(-leading)).Append(baa.bgq.sa());
                    }
                    first = false;
                    cs.Append('(').Append(EscapePdfText(wrapped)).Append(baa.bgq.sb());
                }
            }
            cs.Append(baa.bgq.sC());
        }

        /// <summary>
        /// Greedy word wrap over the pieces of para, split on the same separator later used to
        /// rejoin them. A word is appended while HelveticaMetrics.StringWidth of the joined line
        /// stays within maxW; otherwise the current line is emitted and the word starts a new one.
        /// A single word wider than maxW still gets its own line, because a break needs a non-empty
        /// current line.
        /// </summary>
        private static RallaLix.Java.Util.List<string> WrapParagraph(string para, float fontPt, float maxW)
        {
            RallaLix.Java.Util.List<string> out_ = new RallaLix.Java.Util.ArrayList<string>();
            // An empty paragraph still yields one entry, so EmitText advances a line for it.
            if (JString.IsEmpty(para))
            {
                out_.Add(baa.bgq.M());
                return out_;
            }
            RallaLix.Java.Lang.StringBuilder cur = new RallaLix.Java.Lang.StringBuilder();
            foreach (string wRaw in JString.Split(para, baa.bgq.ba()))
            {
                string w = cur.Length() == 0 ? wRaw : cur.ToString() + baa.bgq.ba() + wRaw;
                if (RallaLix.Engine.Pdf.Cos.Writer.HelveticaMetrics.StringWidth(w, fontPt) > maxW && cur.Length() > 0)
                {
                    out_.Add(cur.ToString());
                    cur = new RallaLix.Java.Lang.StringBuilder(wRaw);
                }
                else
                {
                    cur = new RallaLix.Java.Lang.StringBuilder(w);
                }
            }
            if (cur.Length() > 0)
            {
                out_.Add(cur.ToString());
            }
            return out_;
        }

        /// <summary>
        /// Backslash-escapes parentheses and backslashes, as PDF literal strings require. Other
        /// characters pass through unchanged and are later encoded with ContentsLayoutCharset.
        /// </summary>
        private static string EscapePdfText(string line)
        {
            RallaLix.Java.Lang.StringBuilder b = new RallaLix.Java.Lang.StringBuilder(JString.Length(line) + 8);
            for (int i = 0; i < JString.Length(line); i++)
            {
                char ch = JString.CharAt(line, i);
                if (ch == '(' || ch == ')' || ch == '\\')
                {
                    b.Append('\\');
                }
                b.Append(ch);
            }
            return ((object)b).ToString();
        }

        private static string FormatFloat(float f)
        {
            return RallaLix.Engine.Pdf.Cos.Writer.COSWriter.FormatFloat(f);
        }

        /// <summary>
        /// Maps the certification level to the permission number: NO_CHANGES_ALLOWED gives 1,
        /// FORM_FILLING_ALLOWED gives 2, and FORM_FILLING_AND_ANNOTATIONS_ALLOWED, any other value
        /// or null give 3. The result is a one-element array holding a reference dictionary whose
        /// nested parameters dictionary carries P.
        /// </summary>
        private static RallaLix.Engine.Pdf.Cos.COSArray BuildReferenceArray(System.Nullable<RallaLix.Engine.Pdf.Sign.SigningOptions.CertificationLevel> level)
        {
            int P;
            if (level.HasValue)
            {
                switch (level.GetValueOrDefault())
                {
                    case SigningOptions.CertificationLevel.FORM_FILLING_AND_ANNOTATIONS_ALLOWED:
                        P = 3;
                        break;
                    case SigningOptions.CertificationLevel.NO_CHANGES_ALLOWED:
                        P = 1;
                        break;
                    case SigningOptions.CertificationLevel.FORM_FILLING_ALLOWED:
                        P = 2;
                        break;
                    default:
                        P = 3;
                        break;
                }
            }
            else
            {
                P = 3;
            }
            RallaLix.Engine.Pdf.Cos.COSDictionary perms = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            perms.SetName(baa.bgq.Rl(), baa.bgq.sc());
            perms.SetInt(baa.bgq.Pw(), P);
            perms.SetName(baa.bgq.RR(), baa.bgq.EL());
            RallaLix.Engine.Pdf.Cos.COSDictionary transformRef = new RallaLix.Engine.Pdf.Cos.COSDictionary();
            transformRef.SetName(baa.bgq.Rl(), baa.bgq.sD());
            transformRef.SetName(baa.bgq.sd(), baa.bgq.SJ());
            transformRef.SetName(baa.bgq.sE(), baa.bgq.hC());
            transformRef.SetItem(baa.bgq.sc(), perms);
            RallaLix.Engine.Pdf.Cos.COSArray arr = new RallaLix.Engine.Pdf.Cos.COSArray();
            arr.Add(transformRef);
            return arr;
        }

        /// <summary>
        /// The offset is read for the calendar's own instant, so daylight saving is included; for
        /// example, -330 minutes gives sign '-', 5 hours and 30 minutes. Calendar months count from
        /// 0, hence the +1.
        /// </summary>
        private static string FormatPdfDate(RallaLix.Java.Util.Calendar c)
        {
            int rawOffsetMinutes = c.GetTimeZone().GetOffset(c.GetTimeInMillis()) / 60000;
            char sign = rawOffsetMinutes >= 0 ? '+' : '-';
            int abs = RallaLix.Java.Lang.JMath.Abs(rawOffsetMinutes);
            int oh = abs / 60;
            int om = abs % 60;
            return JString.Format(baa.bgq.se(), c.Get(RallaLix.Java.Util.Calendar.YEAR), c.Get(RallaLix.Java.Util.Calendar.MONTH) + 1, c.Get(RallaLix.Java.Util.Calendar.DAY_OF_MONTH), c.Get(RallaLix.Java.Util.Calendar.HOUR_OF_DAY), c.Get(RallaLix.Java.Util.Calendar.MINUTE), c.Get(RallaLix.Java.Util.Calendar.SECOND), sign, oh, om);
        }
    }
}

/*
 * Parses command-line options, loads a PDF into a COSDocument and prints a short summary followed
 * by the value of each requested COS path. Main_ removes -password= options, then either reads the
 * file named by the first remaining argument or builds a tiny in-memory PDF, and hands the bytes
 * to COSParser.Load. PrintDocumentInfo and FormatValue only format what the loaded document
 * returns, while COSPathEvaluator resolves each path against that same document. A parse failure
 * ends the run early, but a failure on one path is printed and the next path is still tried.
 */
using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Nio.File;
using RallaLix.Java.Util;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Parser;
using RallaLix.Engine.Pdf.Cos.Path;

namespace RallaLix.Engine.Pdf.Cos {

    /// <summary>
    /// Command-line adapter for the COS read stack: loads a PDF (or a small built-in test file) and
    /// prints document information and the values of the given COS paths.
    /// </summary>
    public sealed class Main {

        private Main() {
        }

        public static void Main_(string[] rawArgs) {
            string password = "";
            // The arguments are copied into a mutable list so that password options can be taken
            // out in place. Removing through the iterator keeps the iteration valid. With several
            // -password= options the last one wins, because each match overwrites the variable.
            List<string> args = new ArrayList<string>(Arrays.AsList(rawArgs));
            Iterator<string> it = ((Iterable<string>) args).Iterator();
            while (it.HasNext()) {
                string arg = it.Next();
                if (JString.StartsWith(arg, "-password=")) {
                    password = JString.Substring(arg, JString.Length("-password="));
                    it.Remove();
                }
            }
            sbyte[] bytes;
            string[] cosPaths;
            // The built-in PDF is used only when nothing is left after the password options are
            // removed, so "-password=x" on its own still loads the test file.
            if (args.IsEmpty()) {
                JSystem.out_.Println(
                    "Loading small internal test PDF. Run with -password=x sample.pdf /Root /Info ...");
                bytes = InternalTestPdf();
                cosPaths = new string[] { "/Root", "/Info/CreationDate", "/Info/Creator", "/Info/Producer" };
            } else {
                // The first remaining argument is the file and the rest are COS paths. With a
                // single argument cosPaths is empty, and only the document summary is printed.
                bytes = Files.ReadAllBytes(Paths.Get(args.Get(0)));
                cosPaths = args.SubList(1, args.Size()).ToArray(new string[0]);
            }
            COSDocument document;
            try {
                document = COSParser.Load(bytes, password);
            } catch (COSParseException e) {
                JSystem.err.Println("Cannot open PDF: " + JThrowable.GetMessage(e));
                return;
            }
            PrintDocumentInfo(document);
            foreach (string path in cosPaths) {
                JSystem.out_.Println();
                JSystem.out_.Println("=== " + path);
                // Only COSPathException is caught per path, so one bad path does not stop the
                // others. Any other exception ends the program.
                try {
                    COSBase value = COSPathEvaluator.EvaluateStrict(document, path);
                    JSystem.out_.Println("  => " + FormatValue(value));
                } catch (COSPathException e) {
                    JSystem.out_.Println("  => ERROR: " + JThrowable.GetMessage(e));
                }
            }
        }

        private static void PrintDocumentInfo(COSDocument c) {
            JSystem.out_.Println("PDF version: " + JString.ValueOf(c.GetVersion()));
            JSystem.out_.Println("XREF size : " + c.Size());
            if (c.IsEncrypted()) {
                if (c.GetEncryptionError() != null) {
                    JSystem.out_.Println("Encrypted  : yes (decryption failed: "
                        + JThrowable.GetMessage(c.GetEncryptionError()));
                } else {
                    JSystem.out_.Println("Encrypted  : yes (decrypted OK)");
                }
            }
            COSDictionary catalog = c.GetCatalog();
            if (catalog != null) {
                COSDictionary pages = catalog.GetDictionary("Pages");
                // -1 is printed when the catalog has no /Pages dictionary, and it is also the
                // default passed to GetInt for a missing /Count.
                int count = pages != null ? pages.GetInt("Count", -1) : -1;
                JSystem.out_.Println("Catalog /Pages/Count = " + count);
            } else {
                JSystem.out_.Println("Catalog    : <missing>");
            }
        }

        private static string FormatValue(COSBase value) {
            if (value is COSStream) {
                sbyte[] data = ((COSStream) value).GetDecodedBytes();
                // ISO-8859-1 maps each byte to exactly one char, so the text length equals the
                // decoded byte count. For example, 500 decoded bytes are cut to the first 120
                // chars plus "...", while the message still reports all 500 bytes.
                string text = JString.NewString(data, Charset.ForName("ISO-8859-1"));
                if (JString.Length(text) > 120) {
                    text = JString.Substring(text, 0, 120) + "...";
                }
                return "stream(" + data.Length + " decoded bytes) head: " + text;
            }
            return value.ToString();
        }

        private static sbyte[] InternalTestPdf() {
            string pdfbar = "Hello World";
            // Gives 11 for "Hello World". This value becomes the stream's /Length.
            int barLen = JString.GetBytes(pdfbar, Charset.ForName("ISO-8859-1")).Length;

            StringBuilder sb = new StringBuilder();
            sb.Append("%PDF-1.4\n");
            // StringBuilder lengths serve as byte offsets because every char appended is ASCII and
            // the result is encoded one byte per char. Each offset is taken just before its "n 0
            // obj" line is appended.
            int off1 = sb.Length();
            sb.Append("1 0 obj\n<</Type/Catalog/Pages 2 0 R>>\nendobj\n");
            int off2 = sb.Length();
            sb.Append("2 0 obj\n<</Type/Pages/Kids[3 0 R]/Count 1>>\nendobj\n");
            int off3 = sb.Length();
            sb.Append("3 0 obj\n<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Contents 4 0 R>>\nendobj\n");
            int off4 = sb.Length();
            sb.Append("4 0 obj\n<</Length ").Append(barLen).Append(">> stream\n").Append(pdfbar).Append("\nendstream\nendobj\n");

            int xrefOffset = sb.Length();
            // One subsection covering objects 0 to 4. Each entry line is exactly 20 bytes: a
            // ten-digit offset, a space, a five-digit generation, a space, the type letter, a
            // space and a newline.
            sb.Append("xref\n0 5\n");
            sb.Append("0000000000 65535 f \n");
            sb.Append(JString.Format("%010d 00000 n \n", off1));
            sb.Append(JString.Format("%010d 00000 n \n", off2));
            sb.Append(JString.Format("%010d 00000 n \n", off3));
            sb.Append(JString.Format("%010d 00000 n \n", off4));
            sb.Append("trailer\n<</Size 5/Root 1 0 R/Info <</Producer (RallaLix.Port test) /Creator (cs)>>>>\n");
            sb.Append("startxref\n").Append(xrefOffset).Append("\n%%EOF\n");

            // The same one-byte charset is used here so that the offsets recorded above still
            // match positions in the returned bytes.
            return JString.GetBytes(((object)sb).ToString(), Charset.ForName("ISO-8859-1"));
        }
    }
}

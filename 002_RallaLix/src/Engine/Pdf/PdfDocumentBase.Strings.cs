using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Pdf
{
    public abstract partial class PdfDocumentBase
    {
        /// <summary>
        /// Keys, tokens and messages of the PDF document API.
        /// </summary>
        protected internal static class Strings
        {
            /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
            private static string[] slots;

            // Document information dictionary keys (PDF 32000-1, 14.3.3).
            public const string METADATA_TITLE = "Title";
            /// <summary>
            /// These keys have no slash and must keep the exact case of the standard.
            /// </summary>
            public const string METADATA_AUTHOR = "Author";
            public const string METADATA_SUBJECT = "Subject";
            public const string METADATA_KEYWORDS = "Keywords";
            public const string METADATA_CREATOR = "Creator";
            public const string METADATA_PRODUCER = "Producer";
            public const string METADATA_CREATIONDATE = "CreationDate";
            public const string METADATA_MODDATE = "ModDate";

            // Trailer, catalog and page tree keys.
            public const string TRAILER_KEY_ENCRYPT = "Encrypt";
            public const string TRAILER_KEY_INFO = "Info";
            public const string TRAILER_KEY_METADATA = "Metadata";
            public const string CATALOG_KEY_VIEWERPREF = "ViewerPreferences";
            public const string DISPLAY_DOCTITLE = "DisplayDocTitle";
            public const string PAGE_KEY_CONTENTS = "Contents";
            public const string PARENT = "Parent";
            public const string KIDS = "Kids";
            public const string COUNT = "Count";
            public const string P = "P";
            /// <summary>
            /// FORMAT_BOX is a property, so unlike MEDIA_BOX it cannot be used where a constant is
            /// required.
            /// </summary>
            public static string FORMAT_BOX => slots[0];
            public const string MEDIA_BOX = "MediaBox";

            /// <summary>
            /// These are fields, not constants, so they are set when the class is initialised.
            /// </summary>
            public static readonly Charset UTF_8 = StandardCharsets.UTF_8;
            /// <summary>
            /// ASCII holds ISO-8859-1, which writes each character from 0 to 255 as one byte, not
            /// only the 7-bit range.
            /// </summary>
            public static readonly Charset ASCII = StandardCharsets.ISO_8859_1;

            // Page scope tokens.
            public const string LIST_DELIMITER_PARSE = ",";
            public static string PAGES_TOKEN_BAD_FORMAT_SKIP => slots[1];

            /// <summary>
            /// The tokens are methods rather than constants, so they cannot serve as switch case
            /// labels.
            /// </summary>
            public static string EMPTY() => "";
            public static string PAGE_NUMBERS_TOKEN_ODD() => "odd";
            public static string PAGE_NUMBERS_TOKEN_EVEN() => "even";
            public static string PAGE_NUMBERS_TOKEN_LAST() => "last";
            /// <summary>
            /// Each call returns the text anew, and callers compare it by value.
            /// </summary>
            public static string PAGE_NUMBERS_TOKEN_ALL() => "all";
            public static string PAGE_NUMBERS_TOKEN_LAST_DURING_PARSING() => slots[2];
            public static string INFO_PDF_FORMAT_VERSION() => slots[3];
            public static string PD4ML_PRODUCER_VALUE() => slots[4];
            public static string PD4ML_CUT_THE_CORD() => slots[5];

            /// <summary>
            /// Each message is read from its slot each time it is called.
            /// </summary>
            public static string ERROR_DOCUMENT_NULL() => slots[6];
            public static string ERROR_BYTES_ARRAY_SIZE_LESS_THAN_50() => slots[7];
            public static string ERROR_INPUT_STREAM_NULL() => slots[8];
            public static string ERROR_URL_NULL() => slots[9];
            public static string ERROR_ALREADY_WRITTEN() => slots[10];
            public static string ERROR_CANNOT_APPEND_AFTER_OVERLAY() => slots[11];
            public static string ERROR_APPEND_ALREADY_CALLED() => slots[12];
            public static string ERROR_OVERLAY_ALREADY_CALLED() => slots[13];
            public static string ERROR_FAILED_TO_READ_PDF_DOCUMENT() => slots[14];
            public static string ERROR_CANNOT_DELETE_PAGES_AFTER_APPEND() => slots[15];
        }
    }
}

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
            // Document information dictionary keys (PDF 32000-1, 14.3.3).
            public const string METADATA_TITLE = "Title";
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
            public const string FORMAT_BOX = "CropBox";
            public const string MEDIA_BOX = "MediaBox";

            public static readonly Charset UTF_8 = StandardCharsets.UTF_8;
            public static readonly Charset ASCII = StandardCharsets.ISO_8859_1;

            // Page scope syntax: "1,3-5,7+,odd,even,last,all".
            public const string LIST_DELIMITER_PARSE = ",";
            public const string PAGES_TOKEN_BAD_FORMAT_SKIP = "Page scope token has a bad format and is skipped: ";

            public static string EMPTY() => "";
            public static string PAGE_NUMBERS_TOKEN_ODD() => "odd";
            public static string PAGE_NUMBERS_TOKEN_EVEN() => "even";
            public static string PAGE_NUMBERS_TOKEN_LAST() => "last";
            public static string PAGE_NUMBERS_TOKEN_ALL() => "all";
            public static string PAGE_NUMBERS_TOKEN_LAST_DURING_PARSING() => "+";
            public static string INFO_PDF_FORMAT_VERSION() => "%.1f";
            public static string PD4ML_PRODUCER_VALUE() => "RallaLix ";
            public static string PD4ML_CUT_THE_CORD() => "pd4ml.producer";

            public static string ERROR_DOCUMENT_NULL() => "The document must not be null";
            public static string ERROR_BYTES_ARRAY_SIZE_LESS_THAN_50() => "The document must be at least 50 bytes long";
            public static string ERROR_INPUT_STREAM_NULL() => "The input stream must not be null";
            public static string ERROR_URL_NULL() => "The URL must not be null";
            public static string ERROR_ALREADY_WRITTEN() => "The document was appended to or overlaid onto another document and cannot be written on its own";
            public static string ERROR_CANNOT_APPEND_AFTER_OVERLAY() => "Append and overlay cannot be combined";
            public static string ERROR_APPEND_ALREADY_CALLED() => "Append was already called";
            public static string ERROR_OVERLAY_ALREADY_CALLED() => "Overlay was already called";
            public static string ERROR_FAILED_TO_READ_PDF_DOCUMENT() => "Failed to read the PDF document";
            public static string ERROR_CANNOT_DELETE_PAGES_AFTER_APPEND() => "Pages cannot be deleted after append";
        }
    }
}

namespace RallaLix.Engine
{
    /// <summary>
    /// Texts of the engine's log lines, and the hidden texts of its status messages: their slots are never
    /// filled in this source, as with baa.bgq.
    /// </summary>
    internal static class Res
    {
        private static string[] slots;

        internal static string bie => slots[9005];
        internal static string big => slots[9009];
        internal static string bif => slots[9007];
        internal static string bih => slots[9011];
        internal static string bii => slots[9013];
        internal static string bij => slots[9015];
        internal static string bik => slots[9017];
        internal static string bil => slots[9019];
        internal static string bim => slots[9021];
        internal static string bin => slots[9023];

        /// <summary>
        /// The level names are upper-case tags that are printed as they stand in the log lines.
        /// </summary>
        internal const string TRACE = "TRACE";
        internal const string WARN = "WARN";
        internal const string ERROR = "ERROR";
        internal const string FATAL = "FATAL";
        internal const string INFO = "INFO";
        internal const string PARSE = "PARSE";
        internal const string CACHE = "CACHE";
        internal const string DEBUG = "DEBUG";
        internal const string FONTS = "FONTS";
        internal const string INDEFINITE = "INDEFINITE";
        /// <summary>
        /// fourblanks indents continuation parts of a log line by four spaces.
        /// </summary>
        internal const string fourblanks = "    ";
        /// <summary>
        /// aroundColon has a space on each side, so "key" + aroundColon + "value" gives "key :
        /// value".
        /// </summary>
        internal const string aroundColon = " : ";
        /// <summary>
        /// The text ends in a space, so the name can follow directly.
        /// </summary>
        internal const string CreationOfInputStreamFailedFor = "Creation of input stream failed for ";
        /// <summary>
        /// For has a space on each side, so it joins two parts as a + For + b.
        /// </summary>
        internal const string For = " for ";
        internal const string empty = "";
        internal static string TookMS => slots[0];
        internal static string here => slots[1];
        internal const string BytesOfPdfAreNullForUnknownReason = "Bytes of PDF are null for unknown reason";
        internal const string ParsingOfCOSDocumentFailed = "Parsing of COS document failed";
    }
}

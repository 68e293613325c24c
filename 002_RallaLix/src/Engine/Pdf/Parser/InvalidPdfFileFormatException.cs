/*
 * IOException for malformed PDF input; the second constructor appends JThrowable.GetMessage of the
 * cause after " - caused by : " and passes no inner exception to the base.
 */
using System.IO;
using JThrowable = RallaLix.Java.Lang.JThrowable;

namespace RallaLix.Engine.Pdf.Parser
{
    public class InvalidPdfFileFormatException : IOException
    {
        public InvalidPdfFileFormatException(string message)
            : base(message)
        {
        }

        public InvalidPdfFileFormatException(string message, System.Exception e)
            : base(message + " - caused by : " + JThrowable.GetMessage(e))
        {
        }
    }
}

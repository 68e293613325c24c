/*
 * Reports a malformed path expression, or in strict evaluation a step that cannot be followed; as
 * a COSException it is also caught by handlers for that base type.
 */
using System;

namespace RallaLix.Engine.Pdf.Cos.Path
{
    public class COSPathException : COSException
    {
        private const long SerialVersionUid = 1L;

        public COSPathException(string message) : base(message)
        {
        }

        public COSPathException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }
}

using System;
using RallaLix.Java.Io;
using RallaLix.Engine.Pdf.Cos;

namespace RallaLix.Engine.Pdf.Cos.Writer
{

    /// <summary>
    /// Thrown when a COS write operation cannot complete.
    ///
    /// <para>Kept distinct from {@link COSException} so callers can opt into write-only error
    /// handling.</para>
    /// </summary>
    public class COSWriteException : COSException
    {
        /// <summary>
        /// Unused by .NET serialization; it has no effect.
        /// </summary>
        private const long serialVersionUID = 1L;

        public COSWriteException(string message) : base(message)
        {
        }

        public COSWriteException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}

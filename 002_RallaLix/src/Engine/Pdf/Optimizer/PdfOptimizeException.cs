/*
 * Exception type for failures while optimizing a PDF, carrying a message and optionally the
 * underlying cause.
 */
using System;

namespace RallaLix.Engine.Pdf.Optimizer {

    public class PdfOptimizeException : Exception {

        private const long serialVersionUID = 1L;

        public PdfOptimizeException(string message) : base(message) { }

        public PdfOptimizeException(string message, Exception cause) : base(message, cause) { }
    }

}

/*
 * Exception type for overlay failures, carrying a message and optionally the underlying cause.
 */
using System;

namespace RallaLix.Engine.Pdf.Overlay {

    public class PdfOverlayException : Exception {

        private const long serialVersionUID = 1L;

        public PdfOverlayException(string message) : base(message) { }

        public PdfOverlayException(string message, Exception cause) : base(message, cause) { }
    }

}

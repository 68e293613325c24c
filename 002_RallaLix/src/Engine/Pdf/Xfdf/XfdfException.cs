using System;

namespace RallaLix.Engine.Pdf.Xfdf {

/// <summary>
/// Signals a malformed XFDF document.
/// </summary>
public class XfdfException : Exception {
    /// <summary>
    /// Unused under .NET; it carries no serialization meaning there.
    /// </summary>
    private const long serialVersionUID = 1L;

    public XfdfException(string message) : base(message) {}

    public XfdfException(string message, Exception cause) : base(message, cause) {}
}
}

/*
 * SAX exception types built on .NET exceptions that keep Java's rule that a missing message reads
 * as null. InputSource is a plain mutable holder for a system id, a byte stream, a character
 * stream and an encoding. Each field is set on its own, and setting one never clears another.
 */
using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Org.Xml.Sax
{
    /*
     * Минимальный API SAX2 (исключения и InputSource), фактически используемый pd4ml, за Java-сигнатурами, чтобы код pd4ml компилировался без отдельного библиотечного порта.
     */
    public class SAXException : Exception
    {
        /// <summary>
        /// True only when a non-null message or cause was given. When given a null message, .NET's
        /// Exception substitutes default text, so the Message override returns null when this is
        /// false.
        /// </summary>
        private readonly bool _hasMessage;

        /// <summary>
        /// The cast picks the string constructor of Exception instead of the one that takes
        /// serialization info.
        /// </summary>
        public SAXException() : base((string) null) { }

        public SAXException(string message) : base(message) { _hasMessage = message != null; }

        public SAXException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

        /// <summary>
        /// As in Java, the message is the cause's string form from JThrowable.ToString. A null
        /// cause leaves both the message and the cause null.
        /// </summary>
        public SAXException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

        public override string Message
        {
            get { return _hasMessage ? base.Message : null; }
        }
    }

    public class SAXParseException : SAXException
    {
        /// <summary>
        /// This class keeps its own flag; the base constructor also sets the base flag from the
        /// same arguments, so the two flags agree.
        /// </summary>
        private readonly bool _hasMessage;

        public SAXParseException() : base((string) null) { }

        public SAXParseException(string message) : base(message) { _hasMessage = message != null; }

        public SAXParseException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

        /// <summary>
        /// The computed string goes to the base (string, Exception) constructor, so the base flag
        /// follows that string.
        /// </summary>
        public SAXParseException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

        public override string Message
        {
            get { return _hasMessage ? base.Message : null; }
        }
    }

    /// <summary>
    /// No precedence between the byte stream, character stream and system id is applied here;
    /// deciding which one to use is left to the reader of the source.
    /// </summary>
    public class InputSource
    {
        private string _systemId;
        private InputStream _byteStream;
        private Reader _characterStream;
        private string _encoding;

        public InputSource() { }

        public InputSource(InputStream byteStream) { _byteStream = byteStream; }

        public InputSource(Reader characterStream) { _characterStream = characterStream; }

        public InputSource(string systemId) { _systemId = systemId; }

        public InputStream GetByteStream() => _byteStream;

        public void SetByteStream(InputStream s) { _byteStream = s; }

        public Reader GetCharacterStream() => _characterStream;

        public void SetCharacterStream(Reader r) { _characterStream = r; }

        public string GetSystemId() => _systemId;

        public void SetSystemId(string id) { _systemId = id; }

        public string GetEncoding() => _encoding;

        public void SetEncoding(string e) { _encoding = e; }
    }
}

using RallaLix.Org.Xml.Sax;

namespace RallaLix.Org.Xml.Sax.Helpers
{
    /// <summary>
    /// Base handler whose callbacks do nothing, except FatalError, which throws the exception.
    /// </summary>
    public class DefaultHandler : ContentHandler, ErrorHandler, EntityResolver
    {
        public virtual void StartDocument() { }

        public virtual void EndDocument() { }

        public virtual void StartElement(string uri, string localName, string qName, Attributes atts) { }

        public virtual void EndElement(string uri, string localName, string qName) { }

        public virtual void Characters(char[] ch, int start, int length) { }

        public virtual void ProcessingInstruction(string target, string data) { }

        /// <summary>
        /// A recoverable error is ignored.
        /// </summary>
        public virtual void Error(SAXParseException e) { }

        public virtual void FatalError(SAXParseException e) => throw e;
    }
}

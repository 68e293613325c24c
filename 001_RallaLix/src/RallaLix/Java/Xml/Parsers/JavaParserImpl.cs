/*
 * Java-style SAX parsing on top of System.Xml. SAXParserFactory keeps only a namespace-awareness
 * flag and hands it to each SAXParser it creates. A SAXParser owns one XmlTextSaxReader, registers
 * a single handler for content, errors and entities, then calls Parse. The reader picks an input
 * from the InputSource and opens an XmlTextReader with fixed DTD and entity settings. It then
 * walks the nodes, turning elements, text, whitespace and processing instructions into
 * ContentHandler calls. JavaReaderAdapter lets a Java Reader feed that XmlTextReader.
 */
using System.Xml;
using Adapters;
using ja;
using RallaLix.Org.W3c.Dom;
using RallaLix.Org.Xml.Sax;
using RallaLix.Org.Xml.Sax.Helpers;
using RallaLix.Java.Io;
using AttributesImpl = RallaLix.Org.Xml.Sax.Helpers.AttributesImpl;

namespace RallaLix.Java.Xml.Parsers
{
    /// <summary>
    /// Exception thrown when a parser configuration error occurs.
    /// </summary>
    public class ParserConfigurationException : Exception
    {
        /// <summary>
        /// Stays false for the parameterless constructor. The cause constructor sets it only when a
        /// cause exists.
        /// </summary>
        private readonly bool _hasMessage;

        public ParserConfigurationException() : base(null) { }

        public ParserConfigurationException(string message) : base(message)
        {
            _hasMessage = message != null;
        }

        public ParserConfigurationException(string message, System.Exception cause) : base(message, cause)
        {
            _hasMessage = message != null;
        }

        /// <summary>
        /// The cause's JThrowable.ToString text becomes the message, and a null cause gives none.
        /// </summary>
        public ParserConfigurationException(System.Exception cause)
            : base(cause == null ? null : RallaLix.Java.Lang.JThrowable.ToString(cause), cause)
        {
            _hasMessage = cause != null;
        }

        /// <summary>
        /// Returns null if constructed without message (mimic Java behavior).
        /// </summary>
        public override string Message => _hasMessage ? base.Message : null;
    }

    /// <summary>
    /// C# implementation of javax.xml.parsers.SAXParserFactory.
    /// </summary>
    public class SAXParserFactory
    {
        /// <summary>
        /// The only factory setting that reaches a parser. Validation, features and XInclude are
        /// accepted and ignored, and GetFeature reports false for every name.
        /// </summary>
        private bool _namespaceAware = false;

        public static SAXParserFactory NewInstance()
        {
            return new SAXParserFactory();
        }

        public void SetNamespaceAware(bool aware)
        {
            this._namespaceAware = aware;
        }

        public bool IsNamespaceAware()
        {
            return this._namespaceAware;
        }

        public void SetValidating(bool validating)
        {
            // No-op.
        }

        public void SetFeature(string name, bool value)
        {
            // No-op.
        }

        public bool GetFeature(string name)
        {
            return false;
        }

        public void SetXIncludeAware(bool state)
        {
            // No-op.
        }

        /// <summary>
        /// Each call builds a new parser that copies the current flag. Later SetNamespaceAware
        /// calls do not affect parsers already made.
        /// </summary>
        public SAXParser NewSAXParser()
        {
            return new SAXParser(_namespaceAware);
        }
    }

    /// <summary>
    /// C# implementation of javax.xml.parsers.SAXParser.
    /// </summary>
    public class SAXParser
    {
        /// <summary>
        /// One reader per parser, so handlers from one Parse call stay registered for the next, and
        /// GetXMLReader returns this same instance.
        /// </summary>
        private readonly XmlTextSaxReader _reader;

        internal SAXParser(bool namespaceAware)
        {
            _reader = new XmlTextSaxReader(namespaceAware);
        }

        public XMLReader GetXMLReader()
        {
            return _reader;
        }

        /// <summary>
        /// The same DefaultHandler serves as content, error and entity handler. The stream is
        /// wrapped in an InputSource, so the reader takes its byte-stream path.
        /// </summary>
        public void Parse(InputStream input, DefaultHandler handler)
        {
            _reader.SetContentHandler(handler);
            _reader.SetErrorHandler(handler);
            _reader.SetEntityResolver(handler);
            _reader.Parse(new InputSource(input));
        }

        /// <summary>
        /// Parse using an InputSource, enabling proper encoding detection via
        /// CharacterStream (supports our charset-transcoding Reader) or SystemId.
        /// </summary>
        public void Parse(InputSource input, DefaultHandler handler)
        {
            _reader.SetContentHandler(handler);
            _reader.SetErrorHandler(handler);
            _reader.SetEntityResolver(handler);
            _reader.Parse(input);
        }

        public bool IsNamespaceAware()
        {
            return _reader.IsNamespaceAware();
        }
    }
}

namespace Adapters
{
    /// <summary>
    /// Internal SAX reader implementation that uses System.Xml.XmlReader.
    /// </summary>
    internal sealed class XmlTextSaxReader : XMLReader
    {
        /// <summary>
        /// Every callback is made through ?., so an unset handler simply drops its events.
        /// </summary>
        private ContentHandler _contentHandler;
        private ErrorHandler _errorHandler;
        private EntityResolver _entityResolver;
        /// <summary>
        /// Decides whether names carry namespace URI and local name, and whether xmlns attributes
        /// are filtered out.
        /// </summary>
        private bool _namespaceAware;

        public XmlTextSaxReader(bool namespaceAware)
        {
            IsNamespaceAware(namespaceAware);
        }

        public bool IsNamespaceAware()
        {
            return _namespaceAware;
        }

        private void IsNamespaceAware(bool value)
        {
            _namespaceAware = value;
        }

        /// <summary>
        /// Only the feature name returned by Messages.Ic() has an effect. Any other name is ignored
        /// without error.
        /// </summary>
        public void SetFeature(string name, bool value)
        {
            if (name == Messages.Ic())
            {
                IsNamespaceAware(value);
            }
        }

        /// <summary>
        /// Returns false for every other name, even after SetFeature was called with it.
        /// </summary>
        public bool GetFeature(string name)
        {
            return name == Messages.Ic() && IsNamespaceAware();
        }

        public void SetProperty(string name, object value)
        {
            // No-op. This parser does not expose SAX properties like lexical handlers.
        }

        public void SetContentHandler(ContentHandler handler)
        {
            _contentHandler = handler;
        }

        public ContentHandler GetContentHandler() => _contentHandler;

        public void SetErrorHandler(ErrorHandler handler)
        {
            _errorHandler = handler;
        }

        public void SetEntityResolver(EntityResolver r)
        {
            _entityResolver = r;
        }

        public void Parse(string systemId)
        {
            Parse(new InputSource(systemId));
        }

        /// <summary>
        /// Only an XmlException raised while bridging is converted: it goes to the error handler's
        /// FatalError and is then thrown as SAXParseException. Errors from CreateXmlReader, such as
        /// no input or a missing file, occur before the try. The finally closes the reader even
        /// when a handler throws.
        /// </summary>
        public void Parse(InputSource input)
        {
            var reader = CreateXmlReader(input);
            try
            {
                BridgeToSax(reader);
            }
            catch (XmlException e)
            {
                var saxEx = new SAXParseException(e.Message, e);
                _errorHandler?.FatalError(saxEx);
                throw saxEx;
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Takes the first available input in this order: character stream, byte stream, system id.
        /// An InputSource with none raises SAXException.
        /// </summary>
        private static XmlTextReader CreateXmlReader(InputSource s)
        {
            XmlTextReader reader;
            if (s.GetCharacterStream() != null)
            {
                reader = new XmlTextReader(new JavaReaderAdapter(s.GetCharacterStream()));
            }
            else if (s.GetByteStream() != null)
            {
                reader = new XmlTextReader(s.GetByteStream().AsStream());
            }
            else if (s.GetSystemId() != null)
            {
                // Strip file:// URI scheme if present (mirrors Java URI handling)
                string systemId = s.GetSystemId();
                string filePath = systemId.StartsWith("file:/", StringComparison.OrdinalIgnoreCase)
                    ? new Uri(systemId.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                        ? systemId
                        : "file:///" + systemId.Substring(6)).LocalPath
                    : systemId;
                reader = new XmlTextReader(System.IO.File.OpenRead(filePath));
            }
            else
            {
                throw new SAXException("No input source provided");
            }

            reader.DtdProcessing = DtdProcessing.Parse;  // parse-only; BridgeToSax's reader adds the DTD attribute defaults
            reader.XmlResolver = null;                    // block all external entity resolution
            reader.EntityHandling = EntityHandling.ExpandEntities;  // expand declared entities (&EF1; etc.)
            reader.WhitespaceHandling = WhitespaceHandling.All;
            reader.Normalization = true;  // normalize to XML 1.0 section 2.11 (parity with Java xmlParser.Normalization=true)
            return reader;
        }

        private void BridgeToSax(XmlTextReader t)
        {
            // ValidationType.None means no DTD or schema validation is done. Namespaces follows
            // the reader's flag, so prefixes are only resolved in namespace mode.
            var r = new XmlValidatingReader(t) { ValidationType = ValidationType.None, Namespaces = IsNamespaceAware() };

            // StartDocument is sent before the first read. EndDocument is sent only once the loop
            // finishes, so a parse error skips it.
            _contentHandler?.StartDocument();

            while (r.Read())
            {
                // Node types without a case here, such as comments and the document type, produce
                // no callback.
                switch (r.NodeType)
                {
                    case XmlNodeType.Element:
                        var tag = r.Name;
                        var uri = IsNamespaceAware() ? r.NamespaceURI : string.Empty;
                        var localName = IsNamespaceAware() ? r.LocalName : string.Empty;
                        // These are captured before moving onto attributes, because the reader's
                        // properties then describe the current attribute until MoveToElement.
                        var isEmpty = r.IsEmptyElement;

                        var attrs = new AttributesImpl();
                        if (r.MoveToFirstAttribute())
                        {
                            do
                            {
                                // SAX: in namespace mode xmlns declarations MUST NOT appear as regular
                                // attributes (XNS spec: they exist only as namespace decls).
                                // Some parsers leak them when xmlns= is undeclared. Filter defensively.
                                bool isXmlns = r.Name == "xmlns" || r.Name.StartsWith("xmlns:", StringComparison.Ordinal);
                                // continue in a do-while jumps to the MoveToNextAttribute test, so
                                // skipping still advances. Outside namespace mode, xmlns
                                // attributes are passed through.
                                if (IsNamespaceAware() && isXmlns) continue;

                                // Every attribute is typed CDATA. Without namespace mode the URI
                                // is empty and the qualified name doubles as the local name.
                                attrs.AddAttribute(
                                    IsNamespaceAware() ? r.NamespaceURI : string.Empty,
                                    IsNamespaceAware() ? r.LocalName : r.Name,
                                    r.Name,
                                    "CDATA", r.Value);
                            }
                            while (r.MoveToNextAttribute());
                            r.MoveToElement();
                        }

                        _contentHandler?.StartElement(uri, localName, tag, attrs);

                        // XmlReader yields no EndElement node for an empty element such as <a/>,
                        // so the end event is sent right after the start.
                        if (isEmpty)
                            _contentHandler?.EndElement(uri, localName, tag);
                        break;

                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                        // Each text or CDATA node gives one Characters call with its whole value.
                        var chars = r.Value.ToCharArray();
                        _contentHandler?.Characters(chars, 0, chars.Length);
                        break;

                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        // Java SAX delivers ignorable whitespace via characters() callback
                        var wsChars = r.Value.ToCharArray();
                        // No IgnorableWhitespace call is ever made for either whitespace kind.
                        _contentHandler?.Characters(wsChars, 0, wsChars.Length);
                        break;

                    case XmlNodeType.ProcessingInstruction:
                        _contentHandler?.ProcessingInstruction(r.Name, r.Value);
                        break;

                    case XmlNodeType.EndElement:
                        // Reports the same name parts as the matching start: URI and local name
                        // only in namespace mode.
                        _contentHandler?.EndElement(
                            IsNamespaceAware() ? r.NamespaceURI : string.Empty,
                            IsNamespaceAware() ? r.LocalName : string.Empty,
                            r.Name);
                        break;
                }
            }

            _contentHandler?.EndDocument();
        }
    }

    /// <summary>
    /// Adapter that wraps a Java Reader (with potentially non-standard charset)
    /// as a TextReader for use with System.Xml.XmlTextReader.
    /// </summary>
    internal sealed class JavaReaderAdapter : TextReader
    {
        private readonly Reader _reader;

        public JavaReaderAdapter(Reader r)
        {
            _reader = r;
        }

        /// <summary>
        /// Passes the Java reader's result through unchanged, where -1 marks the end as TextReader
        /// expects.
        /// </summary>
        public override int Read()
        {
            return _reader.Read();
        }

        public override int Read(char[] buffer, int index, int count)
        {
            // A negative count from the Java reader marks end of input and becomes 0, which
            // TextReader callers read as the end.
            int n = _reader.Read(buffer, index, count);
            return n < 0 ? 0 : n;
        }

        public override int Peek()
        {
            // Returns -1 because the adapter buffers nothing to look ahead at.
            return -1;
        }
    }
}

namespace RallaLix.Org.Xml.Sax
{
    /*
     * The SAX2 interfaces that the parser and pd4ml's handlers call, with Java signatures.
     */
    public interface Attributes
    {
        int GetLength();

        string GetURI(int index);

        string GetLocalName(int index);

        string GetQName(int index);

        string GetType(int index);

        string GetValue(int index);

        string GetValue(string qName);
    }

    /// <summary>
    /// Receives the document's content in order from an XMLReader.
    /// </summary>
    public interface ContentHandler
    {
        void StartDocument();

        void EndDocument();

        void StartElement(string uri, string localName, string qName, Attributes atts);

        void EndElement(string uri, string localName, string qName);

        void Characters(char[] ch, int start, int length);

        void ProcessingInstruction(string target, string data);
    }

    public interface ErrorHandler
    {
        void FatalError(SAXParseException exception);
    }

    /// <summary>
    /// Marker: the readers here resolve no external entities.
    /// </summary>
    public interface EntityResolver
    {
    }

    public interface XMLReader
    {
        void SetFeature(string name, bool value);

        void SetContentHandler(ContentHandler handler);

        void Parse(InputSource input);
    }
}

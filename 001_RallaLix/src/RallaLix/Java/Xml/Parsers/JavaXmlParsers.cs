using System.Xml;
using RallaLix.Java.Io;
using RallaLix.Org.W3c.Dom;
using RallaLix.Org.Xml.Sax;

namespace RallaLix.Java.Xml.Parsers;

/// <summary>
/// C# implementation of javax.xml.parsers.DocumentBuilderFactory.
/// </summary>
public class DocumentBuilderFactory
{
    /// <summary>
    /// Every setter is a no-op, so all builders behave the same.
    /// </summary>
    public static DocumentBuilderFactory NewInstance()
    {
        return new DocumentBuilderFactory();
    }

    public void SetNamespaceAware(bool aware)
    {
        // No-op. XmlDocument handles namespace resolution natively via NameTable & Prefix logic.
    }

    public void SetValidating(bool validating)
    {
        // No-op.
    }

    public void SetFeature(string name, bool value)
    {
        // No-op. External entities stay disabled because XmlResolver is null
        // and DTDs are ignored when loading.
    }

    public void SetExpandEntityReferences(bool expand)
    {
        // No-op.
    }

    public DocumentBuilder NewDocumentBuilder()
    {
        return new DocumentBuilder();
    }

    public void SetXIncludeAware(bool state)
    {
        // No-op.
    }
}

/// <summary>
/// C# implementation of javax.xml.parsers.DocumentBuilder.
/// </summary>
public class DocumentBuilder
{
    private ErrorHandler _errorHandler;

    public void SetErrorHandler(ErrorHandler handler)
    {
        _errorHandler = handler;
    }

    public void SetEntityResolver(EntityResolver resolver)
    {
        // No-op (resolver explicitly disabled by design).
    }

    public Document Parse(InputStream input)
    {
        var w3cDoc = LoadDocument(input);
        // Wraps the System.Xml document in the RallaLix DOM node types.
        return (Document)RallaLix.Org.W3c.Dom.Node.Wrap(w3cDoc);
    }

    public Document Parse(InputSource input)
    {
        return Parse(input.GetByteStream());
    }

    private System.Xml.XmlDocument LoadDocument(InputStream a)
    {
        // XmlResolver is null on both the document and the reader settings.
        var xmlDoc = new System.Xml.XmlDocument { XmlResolver = null };

        try
        {
            var actualStream = a.AsStream();
            // Keep XmlResolver null on the reader settings as well.
            using (var reader = System.Xml.XmlReader.Create(actualStream, new System.Xml.XmlReaderSettings 
            { 
                DtdProcessing = System.Xml.DtdProcessing.Ignore,
                XmlResolver = null 
            }))
            {
                xmlDoc.Load(reader);
            }
        }
        catch (XmlException ex)
        {
            // Only XmlException is wrapped. I/O and other exceptions propagate unchanged, and no
            // error handler is called.
            throw new RallaLix.Org.Xml.Sax.SAXParseException(ex.Message, ex);
        }

        return xmlDoc;
    }
}

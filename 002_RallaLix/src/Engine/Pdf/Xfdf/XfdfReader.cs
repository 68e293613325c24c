/*
 * Parses XFDF bytes into an XfdfDocument by building a namespace-aware DOM, checking the root
 * element's local name, and handing each direct child of the root to a reference setter, a
 * recursive field walker or an annotation parser. Child names are lowercased with Locale.ROOT
 * before they are compared. Field parsing flattens nested field elements so that only fields
 * without nested fields reach the output list, each linked to its parent field. Annotation parsing
 * copies attributes, recurses for a popup, and keeps plain text, serialized rich-text markup and
 * coordinate lists. Parser configuration, SAX and I/O failures are all rethrown as XfdfException.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Org.Xml.Sax;
using RallaLix.Org.Xml.Sax.Helpers;
using RallaLix.Org.W3c.Dom;

namespace RallaLix.Engine.Pdf.Xfdf
{
    /// <summary>XFDF reader implementation using DOM including rich text and popup.</summary>
    public sealed class XfdfReader
    {
        /// <summary>
        /// Private so the class is used only through its static Read method.
        /// </summary>
        private XfdfReader()
        {
        }

        /// <summary>Reads the specified XFDF document from the given byte array.</summary>
        /// <param name="xfdfBytes">XFDF document data</param>
        /// <returns>document value object</returns>
        public static XfdfDocument Read(sbyte[] xfdfBytes)
        {
            // ParseXml has already turned any parse failure into XfdfException, so only a missing
            // root element or a wrong root name is checked here.
            Org.W3c.Dom.Element xfdfElement = ParseXml(xfdfBytes).GetDocumentElement();
            // The root's local name is compared case-insensitively, so a namespace prefix on the
            // root does not cause a rejection.
            if (xfdfElement == null || !JString.EqualsIgnoreCase(baa.bgq.pp(), GetLocalName(xfdfElement)
                ))
            {
                throw new XfdfException(baa.bgq.pQ());
            }
            XfdfDocument document = new XfdfDocument();
            // Only direct children of the root are examined and unknown ones are ignored; repeated
            // field or annotation containers add to the same lists.
            foreach (Org.W3c.Dom.Element child in GetChildElements(xfdfElement))
            {
                string childName = JString.ToLowerCase(GetLocalName(child), RallaLix.Java.Util.Locale.ROOT);
                if (JString.Equals(baa.bgq.pq(), childName))
                {
                    document.SetPdfHref(child.GetAttribute(baa.bgq.jr()));
                }
                else if (JString.Equals(baa.bgq.pR(), childName))
                {
                    // A null parent marks these as top-level fields; results are appended directly
                    // to the document's own list.
                    ParseFields(child, null, document.GetFields());
                }
                else if (JString.Equals(baa.bgq.pr(), childName))
                {
                    foreach (Org.W3c.Dom.Element annotationElement in GetChildElements(child))
                    {
                        // Every child element of this container is parsed as an annotation,
                        // whatever its name, because its lowercased name becomes the annotation
                        // type.
                        document.GetAnnotations().Add(ParseAnnotation(annotationElement));
                    }
                }
            }
            return document;
        }

        /// <summary>
        /// Walks field elements depth-first, passing the enclosing field as parent so each emitted
        /// field keeps its place in the hierarchy.
        /// </summary>
        private static void ParseFields(Org.W3c.Dom.Element container, XfdfField parentField, List<XfdfField
                > output)
        {
            foreach (Org.W3c.Dom.Element child in GetChildElements(container))
            {
                if (JString.EqualsIgnoreCase(baa.bgq.pS(), GetLocalName(child)))
                {
                    // The parent link stays on the field, which is how the writer can later
                    // produce a qualified name from a flat list.
                    XfdfField field = new XfdfField(child.GetAttribute(baa.bgq.hM()), parentField);
                    bool hasNestedFields = false;
                    // First pass over the children: every value element adds one value in document
                    // order, and any nested field element marks this field as a branch.
                    foreach (Org.W3c.Dom.Element grandChild in GetChildElements(child))
                    {
                        string grandChildName = JString.ToLowerCase(GetLocalName(grandChild), RallaLix.Java.Util.Locale.ROOT);
                        if (JString.Equals(baa.bgq.hF(), grandChildName))
                        {
                            field.AddValue(GetTextContent(grandChild));
                        }
                        else if (JString.Equals(baa.bgq.pS(), grandChildName))
                        {
                            hasNestedFields = true;
                        }
                    }
                    // Example: field A holding field B, and B holding a value, gives an output
                    // containing only B, whose parent is A; A is reachable only through that
                    // parent link.
                    if (hasNestedFields)
                    {
                        ParseFields(child, field, output);
                    }
                    else
                    {
                        output.Add(field);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an annotation from one element; popups go through this same method, so their
        /// attributes and children are handled identically.
        /// </summary>
        private static XfdfAnnotation ParseAnnotation(Org.W3c.Dom.Element element)
        {
            XfdfAnnotation annotation = new XfdfAnnotation(JString.ToLowerCase(GetLocalName(element
                ), RallaLix.Java.Util.Locale.ROOT));
            NamedNodeMap attributes = element.GetAttributes();
            for (int i = 0; i < attributes.GetLength(); i++)
            {
                Node attribute = attributes.Item(i);
                // Attributes created without namespace support have no local name, so the node
                // name is the fallback key.
                string attributeName = attribute.GetLocalName() != null ? attribute.GetLocalName(
                    ) : attribute.GetNodeName();
                annotation.SetAttribute(attributeName, attribute.GetNodeValue());
            }
            foreach (Org.W3c.Dom.Element child in GetChildElements(element))
            {
                string childName = JString.ToLowerCase(GetLocalName(child), RallaLix.Java.Util.Locale.ROOT);
                if (JString.Equals(baa.bgq.ps(), childName))
                {
                    annotation.SetPopup(ParseAnnotation(child));
                }
                else if (JString.Equals(baa.bgq.pT(), childName))
                {
                    annotation.SetContents(GetTextContent(child));
                }
                else if (JString.Equals(baa.bgq.pt(), childName))
                {
                    // Rich text is kept as serialized markup of the child's contents rather than
                    // its plain text, so the writer can emit it again as markup.
                    annotation.SetContentsRichText(SerializeXmlContents(child));
                }
                else if (JString.Equals(baa.bgq.pU(), childName))
                {
                    annotation.SetDefaultAppearance(GetTextContent(child));
                }
                else if (JString.Equals(baa.bgq.pu(), childName))
                {
                    // Vertices use the local pair parser, while quad points below use
                    // XfdfAnnotation's own parser.
                    annotation.SetVertices(ParseFloatList(GetTextContent(child)));
                }
                else if (JString.Equals(baa.bgq.pV(), childName))
                {
                    annotation.SetQuadPoints(XfdfAnnotation.ParseFloatList(GetTextContent(child), -1));
                }
                else if (JString.Equals(baa.bgq.pv(), childName))
                {
                    // Only children of the ink container whose names match the gesture name
                    // (ignoring case) become gestures, added in document order.
                    foreach (Org.W3c.Dom.Element gestureContainer in GetChildElements(child))
                    {
                        if (JString.EqualsIgnoreCase(baa.bgq.pW(), GetLocalName(gestureContainer)))
                        {
                            annotation.AddGesture(ParseFloatList(GetTextContent(gestureContainer)));
                        }
                    }
                }
            }
            return annotation;
        }

        /// <summary>
        /// Returns null for null or blank input, which the writer treats as an absent list rather
        /// than an empty one.
        /// </summary>
        private static float[] ParseFloatList(string data)
        {
            if (data == null || JString.IsEmpty(JString.Trim(data)))
            {
                return null;
            }
            // The trimmed text is split into pairs, and each pair is split into two coordinates; a
            // pair with any other number of parts is dropped.
            string[] pairs = JString.Split(JString.Trim(data), baa.bgq.pw()
                );
            // The capacity assumes two values per pair.
            List<float?> values = new ArrayList<float?>(pairs.Length * 2);
            foreach (string pair in pairs)
            {
                if (!JString.IsEmpty(pair))
                {
                    string[] coordinates = JString.Split(pair, baa.bgq.pF()
                        );
                    if (coordinates.Length == 2)
                    {
                        try
                        {
                            values.Add(JFloat.ValueOf(coordinates[0]));
                            values.Add(JFloat.ValueOf(coordinates[1]));
                        }
                        catch (NumberFormatException)
                        {
                        }
                    }
                }
            }
            // Example: three well-formed pairs yield six floats in the order x1, y1, x2, y2, x3,
            // y3.
            float[] result = new float[values.Size()];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = values.Get(i).Value;
            }
            return result;
        }

        /// <summary>
        /// Namespace awareness makes GetLocalName return names without prefixes; validation and
        /// XInclude are off, and entity references are not expanded.
        /// </summary>
        private static Org.W3c.Dom.Document ParseXml(sbyte[] xfdfData)
        {
            try
            {
                RallaLix.Java.Xml.Parsers.DocumentBuilderFactory factory = RallaLix.Java.Xml.Parsers.DocumentBuilderFactory.NewInstance();
                factory.SetNamespaceAware(true);
                factory.SetValidating(false);
                factory.SetXIncludeAware(false);
                factory.SetExpandEntityReferences(false);
                // An extra parser feature is switched on where the parser supports it; if it is
                // rejected, parsing continues without it.
                try
                {
                    factory.SetFeature(baa.bgq.pX(), true);
                }
                catch (RallaLix.Java.Xml.Parsers.ParserConfigurationException)
                {
                }
                RallaLix.Java.Xml.Parsers.DocumentBuilder builder = factory.NewDocumentBuilder();
                // Without this handler, recoverable errors would not stop the parse; rethrowing
                // makes every error or fatal error abort as a SAXException.
                builder.SetErrorHandler(new Anon_DefaultHandler_1());
                return builder.Parse(new ByteArrayInputStream(xfdfData));
            }
            catch (RallaLix.Java.Xml.Parsers.ParserConfigurationException e)
            {
                throw new XfdfException(baa.bgq.px(), e);
            }
            catch (SAXException e)
            {
                throw new XfdfException(baa.bgq.pY(), e);
            }
            catch (System.IO.IOException e)
            {
                throw new XfdfException(baa.bgq.py(), e);
            }
        }

        /// <summary>Gets the local name.</summary>
        /// <param name="element">XML element</param>
        /// <returns>local name or full tag name if no local name is available</returns>
        private static string GetLocalName(Org.W3c.Dom.Element element)
        {
            // DOM nodes created without namespace support have no local name; the tag name
            // fallback may still include a prefix.
            string localName = element.GetLocalName();
            return localName != null ? localName : element.GetTagName();
        }

        /// <summary>
        /// Returns only direct element children in document order; text, comments and other node
        /// types are skipped.
        /// </summary>
        private static List<Org.W3c.Dom.Element> GetChildElements(Org.W3c.Dom.Element element)
        {
            List<Org.W3c.Dom.Element> children = new ArrayList<Org.W3c.Dom.Element>();
            NodeList childNodes = element.GetChildNodes();
            for (int i = 0; i < childNodes.GetLength(); i++)
            {
                Node child = childNodes.Item(i);
                if (child.GetNodeType() == Node.ELEMENT_NODE)
                {
                    children.Add((Org.W3c.Dom.Element)child);
                }
            }
            return children;
        }

        /// <summary>Gets the complete text content of the given element.</summary>
        /// <param name="element">XML element</param>
        /// <returns>plain text value</returns>
        private static string GetTextContent(Org.W3c.Dom.Element element)
        {
            // Concatenates the text of all descendant nodes, so markup nested inside the element
            // is flattened into plain text.
            return element.GetTextContent();
        }

        /// <summary>
        /// Serializes the XML contents of the given element.
        /// </summary>
        /// <param name="element">XML element</param>
        private static string SerializeXmlContents(Org.W3c.Dom.Element element)
        {
            // Serializes the element's children only, so the wrapper element's own tag is not part
            // of the result.
            StringBuilder result = new StringBuilder();
            NodeList children = element.GetChildNodes();
            for (int i = 0; i < children.GetLength(); i++)
            {
                SerializeNode(result, children.Item(i));
            }
            return result.ToString();
        }

        /// <summary>
        /// Writes elements with their original tag names and escaped attribute values, and recurses
        /// through their children.
        /// </summary>
        private static void SerializeNode(StringBuilder result, Node node)
        {
            short type = node.GetNodeType();
            if (type == Node.ELEMENT_NODE)
            {
                Org.W3c.Dom.Element element = (Org.W3c.Dom.Element)node;
                result.Append('<').Append(element.GetTagName());
                NamedNodeMap attributes = element.GetAttributes();
                for (int i = 0; i < attributes.GetLength(); i++)
                {
                    Node attribute = attributes.Item(i);
                    result.Append(' ').Append(attribute.GetNodeName()).Append(baa.bgq.Kv()
                        ).Append(EscapeValue(attribute.GetNodeValue())).Append('"');
                }
                NodeList children = element.GetChildNodes();
                // An element with no child nodes is written in self-closing form.
                if (children.GetLength() == 0)
                {
                    result.Append(baa.bgq.pZ());
                    return;
                }
                result.Append('>');
                for (int i_1 = 0; i_1 < children.GetLength(); i_1++)
                {
                    SerializeNode(result, children.Item(i_1));
                }
                result.Append(baa.bgq.pz()).Append(element.GetTagName()).Append('>')
                    ;
                return;
            }
            else
            {
                // Only text and CDATA are kept, and CDATA comes out as escaped text; comments and
                // processing instructions are dropped.
                switch (type)
                {
                    case Node.TEXT_NODE:
                    case Node.CDATA_SECTION_NODE:
                    {
                        result.Append(EscapeText(node.GetNodeValue()));
                        break;
                    }

                    default:
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies three literal replacements in sequence to character data.
        /// </summary>
        private static string EscapeText(string text)
        {
            return JString.Replace(JString.Replace(JString.Replace(text, baa.bgq.QA(), baa.bgq.hv
                ()), baa.bgq.hS(), baa.bgq.hW()), baa.bgq.CK(), baa.bgq.hw()
                );
        }

        /// <summary>
        /// Runs EscapeText first and then one more replacement, used for attribute values, which
        /// SerializeNode writes inside double quotes.
        /// </summary>
        private static string EscapeValue(string text)
        {
            return JString.Replace(EscapeText(text), baa.bgq.Ci(), baa.bgq.kZ());
        }
        /// <summary>
        /// Converts recoverable and fatal parse errors into thrown exceptions; warnings keep
        /// DefaultHandler's behavior.
        /// </summary>
        public sealed class Anon_DefaultHandler_1 : DefaultHandler
        {
            public Anon_DefaultHandler_1()
            {
            }
            public override void Error(SAXParseException e)
            {
                throw e;
            }
            public override void FatalError(SAXParseException e)
            {
                throw e;
            }
        }
    }
}

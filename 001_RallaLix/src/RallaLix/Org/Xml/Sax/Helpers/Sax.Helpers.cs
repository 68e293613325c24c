/*
 * A growable, ordered list of SAX attribute records. Indexes are positions in insertion order.
 * Getters that take an index return null for an index out of range. Lookups by qualified name, or
 * by URI plus local name, return the first match. A miss gives -1, and that -1 falls through to a
 * null value.
 */
using System;
using System.Collections.Generic;
using RallaLix.Org.Xml.Sax;

namespace RallaLix.Org.Xml.Sax.Helpers
{
    /*
     * Минимальный непустой AttributesImpl, фактически используемый pd4ml, за Java-сигнатурами, чтобы код pd4ml компилировался без отдельного библиотечного порта.
     */
    public class AttributesImpl : Attributes
    {
        /// <summary>
        /// Each attribute is one tuple. Duplicates are kept, and a later duplicate can only be
        /// reached by its index.
        /// </summary>
        private readonly List<(string Uri, string LocalName, string QName, string Type, string Value)> _items = new List<(string Uri, string LocalName, string QName, string Type, string Value)>();

        public AttributesImpl() { }

        /// <summary>
        /// Copies the attributes one by one in source order; atts must not be null.
        /// </summary>
        public AttributesImpl(Attributes atts)
        {
            for (var i = 0; i < atts.GetLength(); i++)
                AddAttribute(atts.GetURI(i), atts.GetLocalName(i), atts.GetQName(i), atts.GetType(i), atts.GetValue(i));
        }

        public void AddAttribute(string uri, string localName, string qName, string type, string value)
        {
            _items.Add((uri, localName, qName, type, value));
        }

        public void Clear()
        {
            _items.Clear();
        }

        public int GetLength() => _items.Count;

        public string GetURI(int index) => index >= 0 && index < _items.Count ? _items[index].Uri : null;

        public string GetLocalName(int index) => index >= 0 && index < _items.Count ? _items[index].LocalName : null;

        public string GetQName(int index) => index >= 0 && index < _items.Count ? _items[index].QName : null;

        public string GetType(int index) => index >= 0 && index < _items.Count ? _items[index].Type : null;

        public string GetValue(int index) => index >= 0 && index < _items.Count ? _items[index].Value : null;

        /// <summary>
        /// Uses ordinal string equality and returns -1 when nothing matches.
        /// </summary>
        public int GetIndex(string qName) => _items.FindIndex(c => c.QName == qName);

        /// <summary>
        /// When the name is absent, GetIndex gives -1, and the index overload turns that into null.
        /// </summary>
        public string GetValue(string qName) => GetValue(GetIndex(qName));

        /// <summary>
        /// Both parts must be equal; a null URI matches only an entry whose URI is also null.
        /// </summary>
        public string GetValue(string uri, string localName) => GetValue(_items.FindIndex(c => c.Uri == uri && c.LocalName == localName));
    }
}

using System.Collections.Generic;
using static RallaLix.Internal.Bridge;

namespace RallaLix.Dom;

/// <summary>
/// Wrapper over the engine's document peer held in com; every call goes through Invoke, so
/// engine-side failures surface however Invoke reports them.
/// </summary>
public class Document : Node
{
    internal Document(object com, Key key)
        : base(com, key)
    {
    }

    /// <summary>
    /// Casts on each access; com must hold an engine document or every member throws
    /// InvalidCastException.
    /// </summary>
    private Engine.Dom.Document Peer => (Engine.Dom.Document)com;

    /// <summary>
    /// Cast maps the engine node to its wrapper type, and the cast to Comment assumes the engine
    /// returns a comment node.
    /// </summary>
    public Comment CreateComment(string data)
    {
        return Invoke(() => (Comment)Cast(Peer.CreateComment(data)));
    }

    public DocumentType GetDoctype()
    {
        return Invoke(() => (DocumentType)Cast(Peer.GetDoctype()));
    }

    public Element CreateElement(string tagName)
    {
        return Invoke(() => (Element)Cast(Peer.CreateElement(tagName)));
    }

    public Element GetBody()
    {
        return Invoke(() => (Element)Cast(Peer.GetBody()));
    }

    public Element GetDocumentElement()
    {
        return Invoke(() => (Element)Cast(Peer.GetDocumentElement()));
    }

    public Element GetElementById(string id)
    {
        return Invoke(() => (Element)Cast(Peer.GetElementById(id)));
    }

    public Element GetHead()
    {
        return Invoke(() => (Element)Cast(Peer.GetHead()));
    }

    public Element QuerySelector(string selectors)
    {
        return Invoke(() => (Element)Cast(Peer.QuerySelector(selectors)));
    }

    public Text CreateTextNode(string data)
    {
        return Invoke(() => (Text)Cast(Peer.CreateTextNode(data)));
    }

    /// <summary>
    /// Each engine element is mapped through Cast one by one, so the result is a separate wrapper
    /// list rather than the engine collection itself.
    /// </summary>
    public IReadOnlyList<Element> GetElementsByClassName(string names)
    {
        return Invoke(() => Cast<Engine.Dom.Element, Element>(Peer.GetElementsByClassName(names), e => (Element)Cast(e)));
    }

    public IReadOnlyList<Element> GetElementsByTagName(string name)
    {
        return Invoke(() => Cast<Engine.Dom.Element, Element>(Peer.GetElementsByTagName(name), e => (Element)Cast(e)));
    }

    /// <summary>
    /// Results come back as a read-only list of wrappers; an empty match gives whatever Cast builds
    /// from an empty source.
    /// </summary>
    public IReadOnlyList<Element> QuerySelectorAll(string selectors)
    {
        return Invoke(() => Cast<Engine.Dom.Element, Element>(Peer.QuerySelectorAll(selectors), e => (Element)Cast(e)));
    }

    public bool IsQuirksMode()
    {
        return Invoke(() => Peer.IsQuirksMode());
    }

    public string GetBaseURI()
    {
        return Invoke(() => Peer.GetBaseURI());
    }

    public string GetTitle()
    {
        return Invoke(() => Peer.GetTitle());
    }
}

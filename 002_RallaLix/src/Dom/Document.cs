using System.Collections.Generic;
using static A.A;

namespace RallaLix.Dom;

/// <summary>
/// Wrapper over the engine's document peer held in Delegate; every call goes through bhb, so
/// engine-side failures surface however bhb reports them.
/// </summary>
public class Document : Node
{
    internal Document(object com, bab key)
        : base(com, key)
    {
    }

    /// <summary>
    /// Casts on each access; Delegate must hold an engine document or every member throws
    /// InvalidCastException.
    /// </summary>
    private Engine.Dom.Document Peer => (Engine.Dom.Document)Delegate;

    /// <summary>
    /// bhb maps the engine node to its wrapper type, and the cast to Comment assumes the engine
    /// returns a comment node.
    /// </summary>
    public Comment CreateComment(string data)
    {
        return bhb(() => (Comment)bhb(Peer.CreateComment(data)));
    }

    public DocumentType GetDoctype()
    {
        return bhb(() => (DocumentType)bhb(Peer.GetDoctype()));
    }

    public Element CreateElement(string tagName)
    {
        return bhb(() => (Element)bhb(Peer.CreateElement(tagName)));
    }

    public Element GetBody()
    {
        return bhb(() => (Element)bhb(Peer.GetBody()));
    }

    public Element GetDocumentElement()
    {
        return bhb(() => (Element)bhb(Peer.GetDocumentElement()));
    }

    public Element GetElementById(string id)
    {
        return bhb(() => (Element)bhb(Peer.GetElementById(id)));
    }

    public Element GetHead()
    {
        return bhb(() => (Element)bhb(Peer.GetHead()));
    }

    public Element QuerySelector(string selectors)
    {
        return bhb(() => (Element)bhb(Peer.QuerySelector(selectors)));
    }

    public Text CreateTextNode(string data)
    {
        return bhb(() => (Text)bhb(Peer.CreateTextNode(data)));
    }

    /// <summary>
    /// Each engine element is mapped through bhb one by one, so the result is a separate wrapper
    /// list rather than the engine collection itself.
    /// </summary>
    public IReadOnlyList<Element> GetElementsByClassName(string names)
    {
        return bhb(() => bhb<Engine.Dom.Element, Element>(Peer.GetElementsByClassName(names), e => (Element)bhb(e)));
    }

    public IReadOnlyList<Element> GetElementsByTagName(string name)
    {
        return bhb(() => bhb<Engine.Dom.Element, Element>(Peer.GetElementsByTagName(name), e => (Element)bhb(e)));
    }

    /// <summary>
    /// Results come back as a read-only list of wrappers; an empty match gives whatever bhb builds
    /// from an empty source.
    /// </summary>
    public IReadOnlyList<Element> QuerySelectorAll(string selectors)
    {
        return bhb(() => bhb<Engine.Dom.Element, Element>(Peer.QuerySelectorAll(selectors), e => (Element)bhb(e)));
    }

    public bool IsQuirksMode()
    {
        return bhb(() => Peer.IsQuirksMode());
    }

    public string GetBaseURI()
    {
        return bhb(() => Peer.GetBaseURI());
    }

    public string GetTitle()
    {
        return bhb(() => Peer.GetTitle());
    }
}

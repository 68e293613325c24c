using System.Collections.Generic;
using static RallaLix.Internal.Bridge;

namespace RallaLix.Dom;

/// <summary>
/// Wrapper over an engine element, with reads and edits both routed through Invoke against the same
/// peer.
/// </summary>
public class Element : Node
{
    internal Element(object com, Key key)
        : base(com, key)
    {
    }

    /// <summary>
    /// Casts com on each access, so a wrapper built around a non-element peer fails at its first
    /// call.
    /// </summary>
    private Engine.Dom.Element Peer => (Engine.Dom.Element)com;

    public Element Closest(string selectors)
    {
        return Invoke(() => (Element)Cast(Peer.Closest(selectors)));
    }

    /// <summary>
    /// Attribute names and values come back as a read-only dictionary built by Cast from the
    /// engine's map.
    /// </summary>
    public IReadOnlyDictionary<string, string> GetAttributes()
    {
        return Invoke(() => Cast(Peer.GetAttributes()));
    }

    public IReadOnlyList<Element> GetChildren()
    {
        // Children are wrapped one by one through Cast, so the caller receives wrapper objects
        // rather than engine elements.
        return Invoke(() => Cast<Engine.Dom.Element, Element>(Peer.GetChildren(), e => (Element)Cast(e)));
    }

    public Element GetFirstElementChild()
    {
        return Invoke(() => (Element)Cast(Peer.GetFirstElementChild()));
    }

    public Element GetLastElementChild()
    {
        return Invoke(() => (Element)Cast(Peer.GetLastElementChild()));
    }

    public Element GetNextElementSibling()
    {
        return Invoke(() => (Element)Cast(Peer.GetNextElementSibling()));
    }

    public Element GetPreviousElementSibling()
    {
        return Invoke(() => (Element)Cast(Peer.GetPreviousElementSibling()));
    }

    public IReadOnlyList<Element> GetElementsByClassName(string names)
    {
        return Invoke(() => Cast<Engine.Dom.Element, Element>(Peer.GetElementsByClassName(names), e => (Element)Cast(e)));
    }

    public IReadOnlyList<Element> GetElementsByTagName(string name)
    {
        return Invoke(() => Cast<Engine.Dom.Element, Element>(Peer.GetElementsByTagName(name), e => (Element)Cast(e)));
    }

    public Element QuerySelector(string selectors)
    {
        return Invoke(() => (Element)Cast(Peer.QuerySelector(selectors)));
    }

    public IReadOnlyList<Element> QuerySelectorAll(string selectors)
    {
        return Invoke(() => Cast<Engine.Dom.Element, Element>(Peer.QuerySelectorAll(selectors), e => (Element)Cast(e)));
    }

    /// <summary>
    /// The identity mapping only copies the engine's class names into a read-only list of strings.
    /// </summary>
    public IReadOnlyList<string> GetClassList()
    {
        return Invoke(() => Cast<string, string>(Peer.GetClassList(), e => e));
    }

    public bool HasAttribute(string name)
    {
        return Invoke(() => Peer.HasAttribute(name));
    }

    public bool HasClass(string name)
    {
        return Invoke(() => Peer.HasClass(name));
    }

    public bool Matches(string selectors)
    {
        return Invoke(() => Peer.Matches(selectors));
    }

    /// <summary>
    /// Returns the engine's boolean result unchanged.
    /// </summary>
    public bool ToggleClass(string name)
    {
        return Invoke(() => Peer.ToggleClass(name));
    }

    public string GetAttribute(string name)
    {
        return Invoke(() => Peer.GetAttribute(name));
    }

    public string GetClassName()
    {
        return Invoke(() => Peer.GetClassName());
    }

    public string GetId()
    {
        return Invoke(() => Peer.GetId());
    }

    public string GetInnerHTML()
    {
        return Invoke(() => Peer.GetInnerHTML());
    }

    public string GetOuterHTML()
    {
        return Invoke(() => Peer.GetOuterHTML());
    }

    public string GetTagName()
    {
        return Invoke(() => Peer.GetTagName());
    }

    public void AddClass(string name)
    {
        Invoke(() => Peer.AddClass(name));
    }

    public void RemoveAttribute(string name)
    {
        Invoke(() => Peer.RemoveAttribute(name));
    }

    public void RemoveClass(string name)
    {
        Invoke(() => Peer.RemoveClass(name));
    }

    public void SetAttribute(string name, string value)
    {
        Invoke(() => Peer.SetAttribute(name, value));
    }

    public void SetClassName(string className)
    {
        Invoke(() => Peer.SetClassName(className));
    }

    public void SetId(string id)
    {
        Invoke(() => Peer.SetId(id));
    }

    /// <summary>
    /// Replaces this element's content inside the engine document, so lists fetched earlier may no
    /// longer match the tree.
    /// </summary>
    public void SetInnerHTML(string html)
    {
        Invoke(() => Peer.SetInnerHTML(html));
    }

    /// <summary>
    /// Replaces the element itself in the engine document; later calls on this wrapper still target
    /// the peer it holds.
    /// </summary>
    public void SetOuterHTML(string html)
    {
        Invoke(() => Peer.SetOuterHTML(html));
    }
}

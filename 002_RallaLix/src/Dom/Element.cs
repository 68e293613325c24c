/*
 * Each method casts Delegate to the engine element inside a lambda run by bhb. Any engine element
 * or element list that comes back goes through bhb again and is cast to Element, so callers only
 * handle wrappers. Predicates and string getters pass the engine's value straight back. Setters
 * return nothing. The class declares no fields of its own, so every call reads whatever the engine
 * peer holds at that moment.
 */
using System.Collections.Generic;
using static A.A;

namespace RallaLix.Dom;

/// <summary>
/// Wrapper over an engine element, with reads and edits both routed through bhb against the same
/// peer.
/// </summary>
public class Element : Node
{
    /// <summary>
    /// com and key go to Node unchanged and nothing is checked here, so a peer of the wrong type
    /// shows up only when a member first touches Peer.
    /// </summary>
    internal Element(object com, bab key)
        : base(com, key)
    {
    }

    /// <summary>
    /// Casts Delegate on each access, so a wrapper built around a non-element peer fails at its first
    /// call.
    /// </summary>
    private Engine.Dom.Element Peer => (Engine.Dom.Element)Delegate;

    public Element Closest(string selectors)
    {
        // The result of bhb is cast to Element, so it has to be an Element wrapper or the cast
        // throws InvalidCastException.
        return bhb(() => (Element)bhb(Peer.Closest(selectors)));
    }

    /// <summary>
    /// Attribute names and values come back as a read-only dictionary built by bhb from the
    /// engine's map.
    /// </summary>
    public IReadOnlyDictionary<string, string> GetAttributes()
    {
        return bhb(() => bhb(Peer.GetAttributes()));
    }

    public IReadOnlyList<Element> GetChildren()
    {
        // Children are wrapped one by one through bhb, so the caller receives wrapper objects
        // rather than engine elements.
        return bhb(() => bhb<Engine.Dom.Element, Element>(Peer.GetChildren(), e => (Element)bhb(e)));
    }

    /// <summary>
    /// The four navigators below share one shape (engine call, bhb mapping, cast to Element) and
    /// differ only in the engine member they call.
    /// </summary>
    public Element GetFirstElementChild()
    {
        return bhb(() => (Element)bhb(Peer.GetFirstElementChild()));
    }

    public Element GetLastElementChild()
    {
        return bhb(() => (Element)bhb(Peer.GetLastElementChild()));
    }

    public Element GetNextElementSibling()
    {
        return bhb(() => (Element)bhb(Peer.GetNextElementSibling()));
    }

    public Element GetPreviousElementSibling()
    {
        return bhb(() => (Element)bhb(Peer.GetPreviousElementSibling()));
    }

    public IReadOnlyList<Element> GetElementsByClassName(string names)
    {
        // This uses the same per-item mapping as GetChildren, applied to the engine's class-name
        // search under this element.
        return bhb(() => bhb<Engine.Dom.Element, Element>(Peer.GetElementsByClassName(names), e => (Element)bhb(e)));
    }

    public IReadOnlyList<Element> GetElementsByTagName(string name)
    {
        return bhb(() => bhb<Engine.Dom.Element, Element>(Peer.GetElementsByTagName(name), e => (Element)bhb(e)));
    }

    public Element QuerySelector(string selectors)
    {
        return bhb(() => (Element)bhb(Peer.QuerySelector(selectors)));
    }

    /// <summary>
    /// This matches QuerySelector but keeps every match, with each one wrapped by the same lambda.
    /// </summary>
    public IReadOnlyList<Element> QuerySelectorAll(string selectors)
    {
        return bhb(() => bhb<Engine.Dom.Element, Element>(Peer.QuerySelectorAll(selectors), e => (Element)bhb(e)));
    }

    public IReadOnlyList<string> GetClassList()
    {
        // The identity lambda e => e still sends the strings through the generic bhb list overload
        // used for element lists, which is what yields the IReadOnlyList<string> result.
        return bhb(() => bhb<string, string>(Peer.GetClassList(), e => e));
    }

    public bool HasAttribute(string name)
    {
        return bhb(() => Peer.HasAttribute(name));
    }

    public bool HasClass(string name)
    {
        return bhb(() => Peer.HasClass(name));
    }

    public bool Matches(string selectors)
    {
        return bhb(() => Peer.Matches(selectors));
    }

    public bool ToggleClass(string name)
    {
        // The bool the engine reports for the toggle comes back through bhb unchanged.
        return bhb(() => Peer.ToggleClass(name));
    }

    public string GetAttribute(string name)
    {
        return bhb(() => Peer.GetAttribute(name));
    }

    public string GetClassName()
    {
        return bhb(() => Peer.GetClassName());
    }

    public string GetId()
    {
        return bhb(() => Peer.GetId());
    }

    public string GetInnerHTML()
    {
        return bhb(() => Peer.GetInnerHTML());
    }

    public string GetOuterHTML()
    {
        return bhb(() => Peer.GetOuterHTML());
    }

    public string GetTagName()
    {
        return bhb(() => Peer.GetTagName());
    }

    public void AddClass(string name)
    {
        // Each edit runs one engine call inside bhb and gives the caller no result, so engine
        // failures surface the same way they do for reads.
        bhb(() => Peer.AddClass(name));
    }

    public void RemoveAttribute(string name)
    {
        bhb(() => Peer.RemoveAttribute(name));
    }

    public void RemoveClass(string name)
    {
        bhb(() => Peer.RemoveClass(name));
    }

    public void SetAttribute(string name, string value)
    {
        bhb(() => Peer.SetAttribute(name, value));
    }

    public void SetClassName(string className)
    {
        bhb(() => Peer.SetClassName(className));
    }

    public void SetId(string id)
    {
        bhb(() => Peer.SetId(id));
    }

    public void SetInnerHTML(string html)
    {
        bhb(() => Peer.SetInnerHTML(html));
    }

    public void SetOuterHTML(string html)
    {
        bhb(() => Peer.SetOuterHTML(html));
    }
}

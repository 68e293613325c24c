/*
 * Holds an engine layout object in peer and answers page-geometry and element-to-box queries by
 * casting it and running each engine call through bhb. Element arguments are unwrapped through
 * their Delegate, and results are mapped back into Element or LayoutBox wrappers. Equality,
 * hashing and text form all defer to peer.
 */
using System.Collections.Generic;
using RallaLix.Java.Lang;
using static A.A;

namespace RallaLix.Dom;

public class Layout
{
    /// <summary>
    /// This is the only state, kept as object and cast on each access by Peer.
    /// </summary>
    internal readonly object peer;

    internal Layout(object peer, bab key)
    {
        this.peer = peer;
    }

    private Engine.Dom.Layout Peer => (Engine.Dom.Layout)peer;

    public Element ElementAt(int page, float x, float y)
    {
        // page, x and y reach the engine as given, with no range check here.
        return bhb(() => (Element)bhb(Peer.ElementAt(page, x, y)));
    }

    public IReadOnlyList<LayoutBox> GetBoxes(Element element)
    {
        // A null element passes null to the engine, since element?.Delegate yields null.
        return bhb(() => bhb<Engine.Dom.LayoutBox, LayoutBox>(Peer.GetBoxes((Engine.Dom.Element)element?.Delegate), e => (LayoutBox)bhb(e)));
    }

    public IReadOnlyList<int> GetPages(Element element)
    {
        // The engine yields nullable ints and e.Value unwraps each one, so a null entry throws
        // InvalidOperationException during mapping.
        return bhb(() => bhb<int?, int>(Peer.GetPages((Engine.Dom.Element)element?.Delegate), e => e.Value));
    }

    public float GetPageHeight(int page)
    {
        return bhb(() => Peer.GetPageHeight(page));
    }

    public float GetPageWidth(int page)
    {
        return bhb(() => Peer.GetPageWidth(page));
    }

    public int GetPageCount()
    {
        return bhb(() => Peer.GetPageCount());
    }

    public int GetPageNumber(int page)
    {
        return bhb(() => Peer.GetPageNumber(page));
    }

    public string GetComputedStyle(Element element, string property)
    {
        return bhb(() => Peer.GetComputedStyle((Engine.Dom.Element)element?.Delegate, property));
    }

    public override bool Equals(object obj)
    {
        // Two layouts are equal when object.Equals finds their peers equal, and GetHashCode hashes
        // the same peer.
        return obj is Layout && Equals(peer, ((Layout)obj).peer);
    }

    public override int GetHashCode()
    {
        return JObject.HashCode(peer);
    }

    public override string ToString()
    {
        return JObject.ToString(peer);
    }
}

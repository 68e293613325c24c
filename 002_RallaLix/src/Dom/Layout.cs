using System.Collections.Generic;
using RallaLix.Java.Lang;
using static RallaLix.Internal.Bridge;

namespace RallaLix.Dom;

/// <summary>
/// Query surface over a finished layout; pages, coordinates and styles all come from the engine
/// peer.
/// </summary>
public class Layout
{
    internal readonly object com;

    /// <summary>
    /// The key parameter is accepted and not stored.
    /// </summary>
    internal Layout(object com, Key key)
    {
        this.com = com;
    }

    private Engine.Dom.Layout Peer => (Engine.Dom.Layout)com;

    public Element ElementAt(int page, float x, float y)
    {
        return Invoke(() => (Element)Cast(Peer.ElementAt(page, x, y)));
    }

    public IReadOnlyList<LayoutBox> GetBoxes(Element element)
    {
        // A null element passes null to the engine, since element?.com yields null.
        return Invoke(() => Cast<Engine.Dom.LayoutBox, LayoutBox>(Peer.GetBoxes((Engine.Dom.Element)element?.com), e => (LayoutBox)Cast(e)));
    }

    public IReadOnlyList<int> GetPages(Element element)
    {
        // Each nullable page number is unwrapped with .Value, so a null entry from the engine
        // throws InvalidOperationException.
        return Invoke(() => Cast<int?, int>(Peer.GetPages((Engine.Dom.Element)element?.com), e => e.Value));
    }

    public float GetPageHeight(int page)
    {
        return Invoke(() => Peer.GetPageHeight(page));
    }

    public float GetPageWidth(int page)
    {
        return Invoke(() => Peer.GetPageWidth(page));
    }

    public int GetPageCount()
    {
        return Invoke(() => Peer.GetPageCount());
    }

    public int GetPageNumber(int page)
    {
        return Invoke(() => Peer.GetPageNumber(page));
    }

    public string GetComputedStyle(Element element, string property)
    {
        return Invoke(() => Peer.GetComputedStyle((Engine.Dom.Element)element?.com, property));
    }

    /// <summary>
    /// Two wrappers are equal when their peers are equal, so separate wrappers over one layout
    /// compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is Layout && Equals(com, ((Layout)obj).com);
    }

    /// <summary>
    /// Hashes the peer, consistent with the peer-based Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return JObject.HashCode(com);
    }

    public override string ToString()
    {
        return JObject.ToString(com);
    }
}

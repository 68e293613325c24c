using RallaLix.Java.Lang;
using static RallaLix.Internal.Bridge;

namespace RallaLix.Dom;

/// <summary>
/// Wrapper over one engine layout box, exposing its size, position and page.
/// </summary>
public class LayoutBox
{
    internal readonly object com;

    /// <summary>
    /// The key parameter is accepted and not stored.
    /// </summary>
    internal LayoutBox(object com, Key key)
    {
        this.com = com;
    }

    private Engine.Dom.LayoutBox Peer => (Engine.Dom.LayoutBox)com;

    public float GetHeight()
    {
        return Invoke(() => Peer.GetHeight());
    }

    public float GetWidth()
    {
        return Invoke(() => Peer.GetWidth());
    }

    public float GetX()
    {
        return Invoke(() => Peer.GetX());
    }

    public float GetY()
    {
        return Invoke(() => Peer.GetY());
    }

    public int GetPage()
    {
        return Invoke(() => Peer.GetPage());
    }

    /// <summary>
    /// Equality and hashing both follow the wrapped peer, so boxes can serve as dictionary keys
    /// across repeated GetBoxes calls.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is LayoutBox && Equals(com, ((LayoutBox)obj).com);
    }

    public override int GetHashCode()
    {
        return JObject.HashCode(com);
    }

    /// <summary>
    /// Text comes from the peer through JObject.ToString.
    /// </summary>
    public override string ToString()
    {
        return JObject.ToString(com);
    }
}

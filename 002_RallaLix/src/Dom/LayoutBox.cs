/*
 * Holds an engine layout box in peer and reads its position, size and page through bhb on each
 * call. Equality, hashing and text form are delegated to that peer.
 */
using RallaLix.Java.Lang;
using static A.A;

namespace RallaLix.Dom;

public class LayoutBox
{
    internal readonly object peer;

    internal LayoutBox(object peer, bab key)
    {
        this.peer = peer;
    }

    private Engine.Dom.LayoutBox Peer => (Engine.Dom.LayoutBox)peer;

    public float GetHeight()
    {
        return bhb(() => Peer.GetHeight());
    }

    public float GetWidth()
    {
        return bhb(() => Peer.GetWidth());
    }

    public float GetX()
    {
        return bhb(() => Peer.GetX());
    }

    public float GetY()
    {
        return bhb(() => Peer.GetY());
    }

    public int GetPage()
    {
        return bhb(() => Peer.GetPage());
    }

    public override bool Equals(object obj)
    {
        // object.Equals compares the peers, so two separate wrappers around the same engine box
        // compare equal.
        return obj is LayoutBox && Equals(peer, ((LayoutBox)obj).peer);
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

using static A.A;

namespace RallaLix.Dom;

/// <summary>
/// Read-only view of the engine's doctype node; all three getters pass straight through bhb.
/// </summary>
public class DocumentType : Node
{
    internal DocumentType(object com, bab key)
        : base(com, key)
    {
    }

    private Engine.Dom.DocumentType Peer => (Engine.Dom.DocumentType)Delegate;

    public string GetName()
    {
        return bhb(() => Peer.GetName());
    }

    public string GetPublicId()
    {
        return bhb(() => Peer.GetPublicId());
    }

    public string GetSystemId()
    {
        return bhb(() => Peer.GetSystemId());
    }
}

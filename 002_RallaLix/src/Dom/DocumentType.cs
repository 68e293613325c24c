using static RallaLix.Internal.Bridge;

namespace RallaLix.Dom;

/// <summary>
/// Read-only view of the engine's doctype node; all three getters pass straight through Invoke.
/// </summary>
public class DocumentType : Node
{
    internal DocumentType(object com, Key key)
        : base(com, key)
    {
    }

    private Engine.Dom.DocumentType Peer => (Engine.Dom.DocumentType)com;

    public string GetName()
    {
        return Invoke(() => Peer.GetName());
    }

    public string GetPublicId()
    {
        return Invoke(() => Peer.GetPublicId());
    }

    public string GetSystemId()
    {
        return Invoke(() => Peer.GetSystemId());
    }
}

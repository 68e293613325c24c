/*
 * Adds text-node calls to the Node wrapper. It casts the shared Delegate to the engine Text type
 * and routes each call through bhb, like the base members.
 */
using static A.A;

namespace RallaLix.Dom;

public class Text : Node
{
    internal Text(object @delegate, bab token) : base(@delegate, token)
    {
    }

    /// <summary>
    /// Throws InvalidCastException on use if the wrapped object is not an engine Text.
    /// </summary>
    private RallaLix.Engine.Dom.Text D => (RallaLix.Engine.Dom.Text)Delegate;

    public bool IsWhitespace()
    {
        return bhb(delegate { return D.IsWhitespace(); });
    }

    public string GetData()
    {
        return bhb(delegate { return D.GetData(); });
    }

    public void SetData(string data)
    {
        // Uses the same exception guard as the base class.
        bhb(delegate
        {
            D.SetData(data);
        });
    }
}

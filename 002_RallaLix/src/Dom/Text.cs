using RallaLix.Internal;
using static RallaLix.Internal.Interop;

namespace RallaLix.Dom;

public class Text : Node
{
    internal Text(object @delegate, Interop.WrapToken token) : base(@delegate, token)
    {
    }

    /// <summary>
    /// Same Delegate as the base class, cast to the engine's text type; this is valid only because
    /// Text wrappers are built around engine text objects.
    /// </summary>
    private RallaLix.Engine.Dom.Text D => (RallaLix.Engine.Dom.Text)Delegate;

    public bool IsWhitespace()
    {
        return IgnoreExceptions(delegate { return D.IsWhitespace(); });
    }

    public string GetData()
    {
        return IgnoreExceptions(delegate { return D.GetData(); });
    }

    public void SetData(string data)
    {
        // Uses the same exception guard as the base class, so engine errors never propagate from
        // here.
        IgnoreExceptions(delegate
        {
            D.SetData(data);
        });
    }
}

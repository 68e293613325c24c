using System.Collections.Generic;
using RallaLix.Internal;
using RallaLix.Java.Lang;
using static RallaLix.Internal.Interop;

namespace RallaLix.Dom;

public abstract class Node
{
    internal readonly object Delegate;

    /// <summary>
    /// The token parameter is unused here; only code that can obtain an Interop.WrapToken can
    /// construct a wrapper.
    /// </summary>
    internal Node(object @delegate, Interop.WrapToken token)
    {
        Delegate = @delegate;
    }

    public override string ToString()
    {
        return JObject.ToString(Delegate);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not Node node) return false;
        // Equality compares the wrapped engine objects, so two wrappers created separately for the
        // same engine node are equal.
        return Equals(Delegate, node.Delegate);
    }

    public override int GetHashCode()
    {
        // Hashes the same engine object that Equals compares, keeping equal wrappers in the same
        // hash bucket.
        return JObject.HashCode(Delegate);
    }

    /// <summary>
    /// The cast fails if Delegate is not an engine node, which each subclass relies on when it
    /// recasts Delegate to its own engine type.
    /// </summary>
    private RallaLix.Engine.Dom.Node D => (RallaLix.Engine.Dom.Node)Delegate;

    public Document GetOwnerDocument()
    {
        // Every call goes through IgnoreExceptions, so engine failures are handled by that shared
        // helper instead of reaching callers directly.
        return IgnoreExceptions(delegate { return (Document)Wrap(D.GetOwnerDocument()); });
    }

    public Element GetParentElement()
    {
        return IgnoreExceptions(delegate { return (Element)Wrap(D.GetParentElement()); });
    }

    public Node AppendChild(Node child)
    {
        // A null child passes null to the engine; the result is re-wrapped so callers never see an
        // engine object.
        return IgnoreExceptions(delegate { return (Node)Wrap(D.AppendChild((RallaLix.Engine.Dom.Node)child?.Delegate)); });
    }

    public Node CloneNode(bool deep)
    {
        return IgnoreExceptions(delegate { return (Node)Wrap(D.CloneNode(deep)); });
    }

    public Node GetFirstChild()
    {
        return IgnoreExceptions(delegate { return (Node)Wrap(D.GetFirstChild()); });
    }

    public Node GetLastChild()
    {
        return IgnoreExceptions(delegate { return (Node)Wrap(D.GetLastChild()); });
    }

    public Node GetNextSibling()
    {
        return IgnoreExceptions(delegate { return (Node)Wrap(D.GetNextSibling()); });
    }

    public Node GetParentNode()
    {
        return IgnoreExceptions(delegate { return (Node)Wrap(D.GetParentNode()); });
    }

    public Node GetPreviousSibling()
    {
        return IgnoreExceptions(delegate { return (Node)Wrap(D.GetPreviousSibling()); });
    }

    public Node InsertBefore(Node child, Node @ref)
    {
        // A null @ref is forwarded as null, and the engine decides what a missing reference node
        // means.
        return IgnoreExceptions(delegate { return (Node)Wrap(D.InsertBefore((RallaLix.Engine.Dom.Node)child?.Delegate, (RallaLix.Engine.Dom.Node)@ref?.Delegate)); });
    }

    public Node RemoveChild(Node child)
    {
        return IgnoreExceptions(delegate { return (Node)Wrap(D.RemoveChild((RallaLix.Engine.Dom.Node)child?.Delegate)); });
    }

    public Node ReplaceChild(Node replacement, Node old)
    {
        return IgnoreExceptions(delegate { return (Node)Wrap(D.ReplaceChild((RallaLix.Engine.Dom.Node)replacement?.Delegate, (RallaLix.Engine.Dom.Node)old?.Delegate)); });
    }

    public IReadOnlyList<Node> GetChildNodes()
    {
        // Each engine child is wrapped one by one, so the returned list holds wrappers rather than
        // engine nodes.
        return IgnoreExceptions(delegate { return Map((IEnumerable<RallaLix.Engine.Dom.Node>)D.GetChildNodes(), (RallaLix.Engine.Dom.Node? it) => (Node)Wrap(it)); });
    }

    public bool Contains(Node other)
    {
        return IgnoreExceptions(delegate { return D.Contains((RallaLix.Engine.Dom.Node)other?.Delegate); });
    }

    public bool HasChildNodes()
    {
        return IgnoreExceptions(delegate { return D.HasChildNodes(); });
    }

    public string GetNodeName()
    {
        return IgnoreExceptions(delegate { return D.GetNodeName(); });
    }

    public string GetTextContent()
    {
        return IgnoreExceptions(delegate { return D.GetTextContent(); });
    }

    public void SetTextContent(string text)
    {
        IgnoreExceptions(delegate
        {
            D.SetTextContent(text);
        });
    }

    public string ToHtml()
    {
        return IgnoreExceptions(delegate { return D.ToHtml(); });
    }

    public void Remove()
    {
        IgnoreExceptions(delegate
        {
            D.Remove();
        });
    }
}

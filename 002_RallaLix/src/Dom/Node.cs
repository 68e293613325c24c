/*
 * Wraps an engine DOM node, held as an untyped Delegate, behind a public API. Each method casts
 * Delegate to the engine node type, runs the engine call inside a lambda handed to bhb, and casts
 * what bhb returns to a wrapper type such as Node, Element or Document. Node arguments are
 * unwrapped to their Delegate before the engine sees them. Equality, hashing and ToString all work
 * on the Delegate, not the wrapper.
 */
using System.Collections.Generic;
using RallaLix.Java.Lang;
using static A.A;

namespace RallaLix.Dom;

public abstract class Node
{
    /// <summary>
    /// Set once by the constructor. Every member reads the engine node through it, and subclasses
    /// cast it to their own engine type.
    /// </summary>
    internal readonly object Delegate;

    /// <summary>
    /// The token parameter is unused here; only code that can obtain a bab can
    /// construct a wrapper.
    /// </summary>
    internal Node(object @delegate, bab token)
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
        // Uses static object.Equals on the wrapped objects, so two distinct wrappers around the
        // same engine node are equal. A null or non-Node argument returns false at the pattern
        // check above.
        return Equals(Delegate, node.Delegate);
    }

    public override int GetHashCode()
    {
        // Hashes the wrapped object rather than the wrapper, matching Equals, which also compares
        // delegates.
        return JObject.HashCode(Delegate);
    }

    /// <summary>
    /// The cast throws InvalidCastException if Delegate is not an engine Node. Because it sits
    /// inside each lambda, it runs only when a member is called.
    /// </summary>
    private RallaLix.Engine.Dom.Node D => (RallaLix.Engine.Dom.Node)Delegate;

    public Document GetOwnerDocument()
    {
        // Every call goes through bhb, so engine failures reach callers as JavaException.
        return bhb(delegate { return (Document)bhb(D.GetOwnerDocument()); });
    }

    public Element GetParentElement()
    {
        return bhb(delegate { return (Element)bhb(D.GetParentElement()); });
    }

    public Node AppendChild(Node child)
    {
        // A null child is passed on as null through the ?. operator instead of throwing here, so
        // handling it is left to the engine call.
        return bhb(delegate { return (Node)bhb(D.AppendChild((RallaLix.Engine.Dom.Node)child?.Delegate)); });
    }

    public Node CloneNode(bool deep)
    {
        return bhb(delegate { return (Node)bhb(D.CloneNode(deep)); });
    }

    public Node GetFirstChild()
    {
        return bhb(delegate { return (Node)bhb(D.GetFirstChild()); });
    }

    public Node GetLastChild()
    {
        return bhb(delegate { return (Node)bhb(D.GetLastChild()); });
    }

    public Node GetNextSibling()
    {
        return bhb(delegate { return (Node)bhb(D.GetNextSibling()); });
    }

    public Node GetParentNode()
    {
        return bhb(delegate { return (Node)bhb(D.GetParentNode()); });
    }

    public Node GetPreviousSibling()
    {
        return bhb(delegate { return (Node)bhb(D.GetPreviousSibling()); });
    }

    public Node InsertBefore(Node child, Node @ref)
    {
        // Both arguments are unwrapped the same way, so a null @ref reaches the engine as null.
        return bhb(delegate { return (Node)bhb(D.InsertBefore((RallaLix.Engine.Dom.Node)child?.Delegate, (RallaLix.Engine.Dom.Node)@ref?.Delegate)); });
    }

    public Node RemoveChild(Node child)
    {
        return bhb(delegate { return (Node)bhb(D.RemoveChild((RallaLix.Engine.Dom.Node)child?.Delegate)); });
    }

    public Node ReplaceChild(Node replacement, Node old)
    {
        return bhb(delegate { return (Node)bhb(D.ReplaceChild((RallaLix.Engine.Dom.Node)replacement?.Delegate, (RallaLix.Engine.Dom.Node)old?.Delegate)); });
    }

    public IReadOnlyList<Node> GetChildNodes()
    {
        // The engine's child list is cast to a sequence of engine nodes and handed to bhb along
        // with a lambda that turns each element into a wrapper Node.
        return bhb(delegate { return bhb((IEnumerable<RallaLix.Engine.Dom.Node>)D.GetChildNodes(), (RallaLix.Engine.Dom.Node? it) => (Node)bhb(it)); });
    }

    public bool Contains(Node other)
    {
        return bhb(delegate { return D.Contains((RallaLix.Engine.Dom.Node)other?.Delegate); });
    }

    public bool HasChildNodes()
    {
        return bhb(delegate { return D.HasChildNodes(); });
    }

    public string GetNodeName()
    {
        return bhb(delegate { return D.GetNodeName(); });
    }

    public string GetTextContent()
    {
        return bhb(delegate { return D.GetTextContent(); });
    }

    public void SetTextContent(string text)
    {
        // Setters and Remove pass a statement lambda with no result, unlike the getters, which
        // return a value.
        bhb(delegate
        {
            D.SetTextContent(text);
        });
    }

    public string ToHtml()
    {
        return bhb(delegate { return D.ToHtml(); });
    }

    public void Remove()
    {
        bhb(delegate
        {
            D.Remove();
        });
    }
}

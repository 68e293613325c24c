/*
 * Wraps an engine PageMargins object. FlipHorizontal, FlipVertical and Rotate wrap the engine
 * object each returns, while the four side properties read and write the engine's fields directly.
 */
using RallaLix.Engine;
using static A.A;

namespace RallaLix;

public class PageMargins
{
    internal readonly object _nativeInterface;
    
    internal PageMargins(object nativeInterface, bab _dummy)
    {
        _nativeInterface = nativeInterface;
    }
    
    private Engine.PageMargins _instance => (Engine.PageMargins)_nativeInterface;

    public override string ToString()
    {
        return Java.Lang.JObject.ToString(_nativeInterface);
    }
    
    public override bool Equals(object? obj)
    {
        return obj is PageMargins _cmp && object.Equals(_nativeInterface, _cmp._nativeInterface);
    }
    
    public override int GetHashCode()
    {
        return Java.Lang.JObject.HashCode(_nativeInterface);
    }

    public PageMargins FlipHorizontal()
    {
        // Whether the result is a new margins object or this one changed depends on the engine;
        // the wrapper only wraps what comes back.
        return bhb(() => (PageMargins)bhb((object)_instance.FlipHorizontal()));
    }
    
    public PageMargins FlipVertical()
    {
        return bhb(() => (PageMargins)bhb((object)_instance.FlipVertical()));
    }
    
    public PageMargins Rotate()
    {
        return bhb(() => (PageMargins)bhb((object)_instance.Rotate()));
    }
    
    /// <summary>
    /// These setters write straight to the engine field without bhb, so the change is seen by every
    /// wrapper holding the same engine object.
    /// </summary>
    public float Bottom { get => _instance.bottom; set => _instance.bottom = value; }
    
    public float Left { get => _instance.left; set => _instance.left = value; }
    
    public float Right { get => _instance.right; set => _instance.right = value; }
    
    public float Top { get => _instance.top; set => _instance.top = value; }
    
    public static PageMargins DEFAULT_PAGE_MARGINS => (PageMargins)bhb((object)Engine.PageMargins.DEFAULT_PAGE_MARGINS);
}

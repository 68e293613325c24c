/*
 * Wraps an engine PageSize object and exposes the engine's named sizes as static properties.
 * Rotate and GetInstance wrap whatever engine object the call returns, and MmWidth and MmHeight
 * return the engine's figures. Rotated, Height and Width read and write engine fields directly,
 * and equality goes by the held engine object, as in PageMargins.
 */
using RallaLix.Engine;
using static A.A;

namespace RallaLix;

public class PageSize
{
    internal readonly object _nativeInterface;
    
    /// <summary>
    /// Only the engine object is kept; the second parameter's value is not stored.
    /// </summary>
    internal PageSize(object nativeInterface, bab _dummy)
    {
        _nativeInterface = nativeInterface;
    }
    
    private Engine.PageSize _instance => (Engine.PageSize)_nativeInterface;

    public override string ToString()
    {
        return Java.Lang.JObject.ToString(_nativeInterface);
    }
    
    public override bool Equals(object? obj)
    {
        return obj is PageSize _cmp && object.Equals(_nativeInterface, _cmp._nativeInterface);
    }
    
    public override int GetHashCode()
    {
        return Java.Lang.JObject.HashCode(_nativeInterface);
    }

    public PageSize Rotate()
    {
        // The returned wrapper holds whatever the engine's Rotate gives back, whether that is a
        // new size or this one changed.
        return bhb(() => (PageSize)bhb((object)_instance.Rotate()));
    }
    
    public float MmHeight()
    {
        // No conversion happens here; the value is the engine's own MmHeight result.
        return bhb(() => _instance.MmHeight());
    }
    
    public float MmWidth()
    {
        return bhb(() => _instance.MmWidth());
    }
    
    public static PageSize GetInstance(string name)
    {
        // The name goes to the engine unchanged, and the wrapper neither validates it nor caches
        // the lookup.
        return bhb(() => (PageSize)bhb((object)Engine.PageSize.GetInstance(name)));
    }
    
    /// <summary>
    /// These setters bypass bhb and write the engine field directly, so the change reaches every
    /// wrapper of the same engine object.
    /// </summary>
    public bool Rotated { get => _instance.rotated; set => _instance.rotated = value; }
    
    public float Height { get => _instance.height; set => _instance.height = value; }
    
    public float Width { get => _instance.width; set => _instance.width = value; }
    
    /// <summary>
    /// Each named size reads the engine's static member on every access and wraps it. Compare sizes
    /// with Equals, which goes by the engine object.
    /// </summary>
    public static PageSize A0 => (PageSize)bhb((object)Engine.PageSize.A0);
    
    public static PageSize A1 => (PageSize)bhb((object)Engine.PageSize.A1);
    
    public static PageSize A10 => (PageSize)bhb((object)Engine.PageSize.A10);
    
    public static PageSize A2 => (PageSize)bhb((object)Engine.PageSize.A2);
    
    public static PageSize A3 => (PageSize)bhb((object)Engine.PageSize.A3);
    
    public static PageSize A4 => (PageSize)bhb((object)Engine.PageSize.A4);
    
    public static PageSize A5 => (PageSize)bhb((object)Engine.PageSize.A5);
    
    public static PageSize A6 => (PageSize)bhb((object)Engine.PageSize.A6);
    
    public static PageSize A7 => (PageSize)bhb((object)Engine.PageSize.A7);
    
    public static PageSize A8 => (PageSize)bhb((object)Engine.PageSize.A8);
    
    public static PageSize A9 => (PageSize)bhb((object)Engine.PageSize.A9);
    
    public static PageSize ArchA => (PageSize)bhb((object)Engine.PageSize.ArchA);
    
    public static PageSize ArchB => (PageSize)bhb((object)Engine.PageSize.ArchB);
    
    public static PageSize ArchC => (PageSize)bhb((object)Engine.PageSize.ArchC);
    
    public static PageSize ArchD => (PageSize)bhb((object)Engine.PageSize.ArchD);
    
    public static PageSize ArchE => (PageSize)bhb((object)Engine.PageSize.ArchE);
    
    public static PageSize ArchE1 => (PageSize)bhb((object)Engine.PageSize.ArchE1);
    
    public static PageSize B4 => (PageSize)bhb((object)Engine.PageSize.B4);
    
    public static PageSize B5 => (PageSize)bhb((object)Engine.PageSize.B5);
    
    public static PageSize HALFLETTER => (PageSize)bhb((object)Engine.PageSize.HALFLETTER);
    
    public static PageSize ISOB0 => (PageSize)bhb((object)Engine.PageSize.ISOB0);
    
    public static PageSize ISOB1 => (PageSize)bhb((object)Engine.PageSize.ISOB1);
    
    public static PageSize ISOB2 => (PageSize)bhb((object)Engine.PageSize.ISOB2);
    
    public static PageSize ISOB3 => (PageSize)bhb((object)Engine.PageSize.ISOB3);
    
    public static PageSize ISOB4 => (PageSize)bhb((object)Engine.PageSize.ISOB4);
    
    public static PageSize ISOB5 => (PageSize)bhb((object)Engine.PageSize.ISOB5);
    
    public static PageSize JIS_B4 => (PageSize)bhb((object)Engine.PageSize.JIS_B4);
    
    public static PageSize JIS_B5 => (PageSize)bhb((object)Engine.PageSize.JIS_B5);
    
    public static PageSize LEDGER => (PageSize)bhb((object)Engine.PageSize.LEDGER);
    
    public static PageSize LEGAL => (PageSize)bhb((object)Engine.PageSize.LEGAL);
    
    public static PageSize LETTER => (PageSize)bhb((object)Engine.PageSize.LETTER);
    
    public static PageSize NOTE => (PageSize)bhb((object)Engine.PageSize.NOTE);
    
    /// <summary>
    /// Changing Width or Height on a size taken from one of these properties writes to the engine
    /// object that the property returned.
    /// </summary>
    public static PageSize TABLOID => (PageSize)bhb((object)Engine.PageSize.TABLOID);
}

/*
 * Holds an engine LtvOptions object and forwards every setting to it. The public constructor
 * creates a fresh engine object, each setter changes it and wraps what the engine returns, and
 * each getter reads it back. Equals goes by the held engine object, not by the wrapper.
 */
using RallaLix.Engine.Pdf.Sign.Ltv;
using static A.A;

namespace RallaLix;

public class LtvOptions
{
    internal readonly object _nativeInterface;
    
    /// <summary>
    /// The second parameter is passed as default by the public constructor and keeps this signature
    /// apart from it; its value is not stored.
    /// </summary>
    internal LtvOptions(object nativeInterface, bab _dummy)
    {
        _nativeInterface = nativeInterface;
    }
    
    /// <summary>
    /// The cast runs on every access because the field is typed object, so an engine object of
    /// another type fails here with InvalidCastException.
    /// </summary>
    private Engine.Pdf.Sign.Ltv.LtvOptions _instance => (Engine.Pdf.Sign.Ltv.LtvOptions)_nativeInterface;

    public override string ToString()
    {
        return Java.Lang.JObject.ToString(_nativeInterface);
    }
    
    public override bool Equals(object? obj)
    {
        // Two wrappers are equal when object.Equals finds their engine objects equal, whichever
        // wrapper instances hold them.
        return obj is LtvOptions _cmp && object.Equals(_nativeInterface, _cmp._nativeInterface);
    }
    
    public override int GetHashCode()
    {
        return Java.Lang.JObject.HashCode(_nativeInterface);
    }

    public LtvOptions()
        : this(bhb(() => new Engine.Pdf.Sign.Ltv.LtvOptions()), default)
    {
    }
    
    public LtvOptions SetConnectTimeoutMillis(int connectTimeoutMillis)
    {
        // The inner bhb turns the engine object back into a wrapper, and the outer one
        // maps any exception it throws.
        return bhb(() => (LtvOptions)bhb((object)_instance.SetConnectTimeoutMillis(connectTimeoutMillis)));
    }
    
    /// <summary>
    /// Like every setter here, this uses the same nested bhb calls as SetConnectTimeoutMillis and
    /// returns the wrapper built from the engine's return value, so calls can be chained.
    /// </summary>
    public LtvOptions SetCrlOnlyAsFallback(bool crlOnlyAsFallback)
    {
        return bhb(() => (LtvOptions)bhb((object)_instance.SetCrlOnlyAsFallback(crlOnlyAsFallback)));
    }
    
    public LtvOptions SetFetchCrl(bool fetchCrl)
    {
        return bhb(() => (LtvOptions)bhb((object)_instance.SetFetchCrl(fetchCrl)));
    }
    
    public LtvOptions SetFetchOcsp(bool fetchOcsp)
    {
        return bhb(() => (LtvOptions)bhb((object)_instance.SetFetchOcsp(fetchOcsp)));
    }
    
    public LtvOptions SetIncludeRootCertificate(bool includeRootCertificate)
    {
        return bhb(() => (LtvOptions)bhb((object)_instance.SetIncludeRootCertificate(includeRootCertificate)));
    }
    
    public LtvOptions SetReadTimeoutMillis(int readTimeoutMillis)
    {
        return bhb(() => (LtvOptions)bhb((object)_instance.SetReadTimeoutMillis(readTimeoutMillis)));
    }
    
    public bool IsCrlOnlyAsFallback()
    {
        return bhb(() => _instance.IsCrlOnlyAsFallback());
    }
    
    public bool IsFetchCrl()
    {
        return bhb(() => _instance.IsFetchCrl());
    }
    
    public bool IsFetchOcsp()
    {
        return bhb(() => _instance.IsFetchOcsp());
    }
    
    public bool IsIncludeRootCertificate()
    {
        return bhb(() => _instance.IsIncludeRootCertificate());
    }
    
    public int GetConnectTimeoutMillis()
    {
        // Timeout values pass through unchanged, and the wrapper does no unit conversion.
        return bhb(() => _instance.GetConnectTimeoutMillis());
    }
    
    public int GetReadTimeoutMillis()
    {
        return bhb(() => _instance.GetReadTimeoutMillis());
    }
}

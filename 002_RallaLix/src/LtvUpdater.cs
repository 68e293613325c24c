/*
 * Exposes the engine's static AddLtv step for a signed PDF. It passes byte arrays, certificates
 * and options across to the engine and hands back the engine's resulting bytes.
 */
using RallaLix.Engine.Pdf.Sign.Ltv;
using static A.A;
using System.Security.Cryptography.X509Certificates;

namespace RallaLix;

public class LtvUpdater
{
    internal readonly object _nativeInterface;
    
    internal LtvUpdater(object nativeInterface, bab _dummy)
    {
        _nativeInterface = nativeInterface;
    }
    
    private Engine.Pdf.Sign.Ltv.LtvUpdater _instance => (Engine.Pdf.Sign.Ltv.LtvUpdater)_nativeInterface;

    public override string ToString()
    {
        return Java.Lang.JObject.ToString(_nativeInterface);
    }
    
    public override bool Equals(object? obj)
    {
        return obj is LtvUpdater _cmp && object.Equals(_nativeInterface, _cmp._nativeInterface);
    }
    
    public override int GetHashCode()
    {
        return Java.Lang.JObject.HashCode(_nativeInterface);
    }

    public static byte[] AddLtv(byte[] signedPdf, byte[] cmsSignature, X509Certificate2[] certificateChain, LtvOptions? options)
    {
        // Routing the casts through object lets byte[] and sbyte[] be converted as references,
        // which the runtime allows, so no bytes are copied. A null options is passed on to the
        // engine as null.
        return bhb(() => (byte[])(object)Engine.Pdf.Sign.Ltv.LtvUpdater.AddLtv((sbyte[])(object)signedPdf, (sbyte[])(object)cmsSignature, CertificateUtils.ToCertificateArray(certificateChain), (Engine.Pdf.Sign.Ltv.LtvOptions)(options?._nativeInterface)!));
    }
}

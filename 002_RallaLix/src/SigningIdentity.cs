/*
 * Wraps an engine signing identity as a plain object; AsRaw casts it back so the generated members
 * can read the chain and signing certificate, and the overrides defer to the wrapped object for
 * text, equality and hashing.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using RallaLix;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Util;

namespace RallaLix
{
    /// Bundle an alias from a keystore, the chain of certificates and the private key.
    public partial class SigningIdentity
    {
        internal readonly object _wrapped;

        internal SigningIdentity(object instance, global::A.A.bab _) 
        {
            _wrapped = instance;
        }

        private RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity AsRaw()
        {
            return (RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity)_wrapped;
        }

        public override string? ToString()
        {
            return JObject.ToString(_wrapped);
        }

        public override bool Equals(object? obj)
        {
            // Equality is by the wrapped objects, not by wrapper reference, so separate wrappers
            // around one engine identity compare equal.
            return obj is SigningIdentity other && System.Object.Equals(_wrapped, other._wrapped);
        }

        public override int GetHashCode()
        {
            return JObject.HashCode(_wrapped);
        }
    }
}

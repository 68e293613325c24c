/*
 * Wraps an engine signing result as a plain object; AsRaw casts it back for the generated getters,
 * while ToString, Equals and GetHashCode defer to the wrapped object so two wrappers around one
 * result compare equal.
 */
using System;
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
    /// A container object to hold the result of a signing operation.
    public partial class SignResult
    {
        internal readonly object _wrapped;

        internal SignResult(object instance, global::A.A.bab _) 
        {
            _wrapped = instance;
        }

        private RallaLix.Engine.Pdf.Sign.Pdf.SignResult AsRaw()
        {
            // A cast failure here means the constructor was handed another engine type; the
            // constructor stores whatever it is given.
            return (RallaLix.Engine.Pdf.Sign.Pdf.SignResult)_wrapped;
        }

        public override string? ToString()
        {
            return JObject.ToString(_wrapped);
        }

        public override bool Equals(object? obj)
        {
            return obj is SignResult other && System.Object.Equals(_wrapped, other._wrapped);
        }

        public override int GetHashCode()
        {
            return JObject.HashCode(_wrapped);
        }
    }
}

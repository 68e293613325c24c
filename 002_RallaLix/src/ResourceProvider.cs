/*
 * Wraps an engine resource provider kept as a plain object; AsRaw casts it back for the generated
 * members, and the overrides defer to the wrapped object so wrappers compare and hash like what
 * they hold.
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
    /// A resource provider is a class, which provides resources (e.g. files). It also offers metadata on these resources.
    public partial class ResourceProvider
    {
        internal readonly object _wrapped;

        internal ResourceProvider(object instance, global::A.A.bab _) 
        {
            _wrapped = instance;
        }

        private RallaLix.Engine.ResourceProvider AsRaw()
        {
            return (RallaLix.Engine.ResourceProvider)_wrapped;
        }

        public override string? ToString()
        {
            return JObject.ToString(_wrapped);
        }

        public override bool Equals(object? obj)
        {
            // Object.Equals is true for the same reference or when the first wrapped object's
            // Equals says so, so equality follows the engine type.
            return obj is ResourceProvider other && System.Object.Equals(_wrapped, other._wrapped);
        }

        public override int GetHashCode()
        {
            return JObject.HashCode(_wrapped);
        }
    }
}

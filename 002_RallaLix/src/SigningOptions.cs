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
    /// A container object to hold options for signing a PDF document.
    public partial class SigningOptions
    {
        /// <summary>
        /// Holds the engine options object; every setter mutates it and returns a wrapper around
        /// the result.
        /// </summary>
        internal readonly object _wrapped;

        /// <summary>
        /// The marker argument only separates this constructor from the public parameterless one.
        /// </summary>
        internal SigningOptions(object instance, global::A.A.bab _) 
        {
            _wrapped = instance;
        }

        /// <summary>
        /// Builds a fresh engine options object inside A.A.bhb so construction errors are
        /// translated too.
        /// </summary>
        public SigningOptions() : this(global::A.A.bhb<RallaLix.Engine.Pdf.Sign.SigningOptions>(() => new RallaLix.Engine.Pdf.Sign.SigningOptions()), default!)
        {
        }

        private RallaLix.Engine.Pdf.Sign.SigningOptions AsRaw()
        {
            return (RallaLix.Engine.Pdf.Sign.SigningOptions)_wrapped;
        }

        public override string? ToString()
        {
            return JObject.ToString(_wrapped);
        }

        public override bool Equals(object? obj)
        {
            // Equality follows the wrapped engine object.
            return obj is SigningOptions other && System.Object.Equals(_wrapped, other._wrapped);
        }

        public override int GetHashCode()
        {
            // Hashes the same wrapped object Equals compares.
            return JObject.HashCode(_wrapped);
        }
    }
}

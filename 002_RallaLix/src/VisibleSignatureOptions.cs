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
    /// A container object to hold options for creating a visible signature in a PDF document.
    public partial class VisibleSignatureOptions
    {
        /// <summary>
        /// Holds the engine visible signature options; setters mutate it.
        /// </summary>
        internal readonly object _wrapped;

        /// <summary>
        /// The marker argument only separates this internal constructor.
        /// </summary>
        internal VisibleSignatureOptions(object instance, global::A.A.bab _) 
        {
            _wrapped = instance;
        }

        /// <summary>
        /// Builds a fresh engine object inside A.A.bhb so construction errors are translated.
        /// </summary>
        public VisibleSignatureOptions() : this(global::A.A.bhb<RallaLix.Engine.Pdf.Sign.VisibleSignatureOptions>(() => new RallaLix.Engine.Pdf.Sign.VisibleSignatureOptions()), default!)
        {
        }

        private RallaLix.Engine.Pdf.Sign.VisibleSignatureOptions AsRaw()
        {
            // Throws InvalidCastException if the wrapped object is not an engine visible signature
            // options.
            return (RallaLix.Engine.Pdf.Sign.VisibleSignatureOptions)_wrapped;
        }

        public override string? ToString()
        {
            return JObject.ToString(_wrapped);
        }

        public override bool Equals(object? obj)
        {
            // Equality follows the wrapped engine object.
            return obj is VisibleSignatureOptions other && System.Object.Equals(_wrapped, other._wrapped);
        }

        public override int GetHashCode()
        {
            // Hashing matches Equals by using the wrapped object.
            return JObject.HashCode(_wrapped);
        }
    }
}

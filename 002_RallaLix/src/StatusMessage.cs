/*
 * Wraps an engine status message as a plain object; AsRaw casts it back for the generated members,
 * and the overrides hand text, equality and hashing to the wrapped object, so wrappers holding
 * equal engine messages are equal.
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
    /// Represents a specific status message.
    public partial class StatusMessage
    {
        internal readonly object _wrapped;

        internal StatusMessage(object instance, global::A.A.bab _) 
        {
            _wrapped = instance;
        }

        private RallaLix.Engine.StatusMessage AsRaw()
        {
            return (RallaLix.Engine.StatusMessage)_wrapped;
        }

        public override string? ToString()
        {
            // Defers to JObject.ToString rather than GetMessage, so the text comes from the
            // wrapped object's own string form.
            return JObject.ToString(_wrapped);
        }

        public override bool Equals(object? obj)
        {
            return obj is StatusMessage other && System.Object.Equals(_wrapped, other._wrapped);
        }

        public override int GetHashCode()
        {
            return JObject.HashCode(_wrapped);
        }
    }
}

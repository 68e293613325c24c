using RallaLix.Java.Lang;
using System;
using System.Linq;

namespace RallaLix
{
    /// <summary>
    /// <para>
    /// Reads XFDF documents.
    /// </para>
    /// </summary>
    public class XfdfReader
    {
        /// <summary>
        /// Holds the engine reader; Read is static and does not use this instance.
        /// </summary>
        internal readonly object self;
        internal XfdfReader(object self, global::A.A.bab token) { this.self = self; }
        public override string ToString() => JObject.ToString(self);
        public override bool Equals(object obj) => obj is XfdfReader other && object.Equals(self, other.self);
        public override int GetHashCode() => JObject.HashCode(self);
        private RallaLix.Engine.Pdf.Xfdf.XfdfReader Inner => (RallaLix.Engine.Pdf.Xfdf.XfdfReader)self;

        /// <summary>
        /// <para>
        /// Read an XFDF document from a byte array.
        /// </para></summary>
        /// <returns> the XFDF document </returns>
        public static XfdfDocument Read(byte[] xfdfBytes) => global::A.A.bhb(() => 
            (XfdfDocument)global::A.A.bhb(global::RallaLix.Engine.Pdf.Xfdf.XfdfReader.Read((sbyte[])(object)xfdfBytes)));
    }
}

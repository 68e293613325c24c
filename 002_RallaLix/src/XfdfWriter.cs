using RallaLix.Java.Lang;
using System;

namespace RallaLix
{
    /// <summary>
    /// <para>
    /// Writes XFDF documents.
    /// </para>
    /// </summary>
    public class XfdfWriter
    {
        /// <summary>
        /// Holds the engine writer; Write is static and does not use this instance.
        /// </summary>
        internal readonly object self;
        internal XfdfWriter(object self, global::A.A.bab token) { this.self = self; }
        public override string ToString() => JObject.ToString(self);
        public override bool Equals(object obj) => obj is XfdfWriter other && object.Equals(self, other.self);
        public override int GetHashCode() => JObject.HashCode(self);
        private RallaLix.Engine.Pdf.Xfdf.XfdfWriter Inner => (RallaLix.Engine.Pdf.Xfdf.XfdfWriter)self;

        /// <summary>
        /// <para>
        /// Serializes an XFDF document into a byte array.
        /// </para></summary>
        /// <returns> the XFDF file's content </returns>
        public static byte[] Write(XfdfDocument document) => global::A.A.bhb(() => 
            (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfWriter.Write((RallaLix.Engine.Pdf.Xfdf.XfdfDocument)document?.wrapped));
    }
}

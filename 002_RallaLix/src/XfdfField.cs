using RallaLix.Java.Lang;
using System;
using System.Collections.Generic;

namespace RallaLix
{
    /// <summary>
    /// XfdfField mirrors an XFDF <c>&lt;field name="..."&gt;</c> node
    /// together with its values. It provides a fully-qualified (dotted) name,
    /// a plain name, a single collapsed value and the parent field in the
    /// field hierarchy.
    /// </summary>
    public class XfdfField
    {
        /// <summary>
        /// The wrapped engine object; every member casts it back through Inner, so it must always
        /// hold the engine type named there.
        /// </summary>
        internal readonly object self;
        /// <summary>
        /// Only the bridge can supply a Token, so instances come from A.A.bhb rather than from
        /// callers.
        /// </summary>
        internal XfdfField(object self, global::A.A.bab token) { this.self = self; }
        public override string ToString() => JObject.ToString(self);
        /// <summary>
        /// Two wrappers are equal when they wrap equal engine objects, not when they are the same
        /// wrapper instance.
        /// </summary>
        public override bool Equals(object obj) => obj is XfdfField other && object.Equals(self, other.self);
        /// <summary>
        /// Hashes the engine object so that equal wrappers hash alike, matching Equals.
        /// </summary>
        public override int GetHashCode() => JObject.HashCode(self);
        /// <summary>
        /// Throws InvalidCastException if self is some other engine type.
        /// </summary>
        private RallaLix.Engine.Pdf.Xfdf.XfdfField Inner => (RallaLix.Engine.Pdf.Xfdf.XfdfField)self;

        /// <summary>
        /// <para>
        /// Returns the parent field of this node or <c>null</c> when this
        /// is a root field.
        /// </para></summary>
        /// <returns> the parent field or <c>null</c> </returns>
        public XfdfField GetParent() => global::A.A.bhb(() =>
            (XfdfField)global::A.A.bhb(this.Inner.GetParent()));

        /// <summary>
        /// <para>
        /// Returns the values associated with this field.
        /// </para></summary>
        /// <returns> the list of values </returns>
        public System.Collections.Generic.IReadOnlyList<string> GetValues() => global::A.A.bhb(() => 
            global::A.A.bhb<string, string>((IEnumerable<string>)this.Inner.GetValues(), b => b));

        /// <summary>
        /// <para>
        /// Returns the plain name of this field.
        /// </para></summary>
        /// <returns> the plain name </returns>
        public System.String GetName() => global::A.A.bhb(() => 
            this.Inner.GetName());

        /// <summary>
        /// <para>
        /// Returns the fully-qualified, dot-separated name of this field.
        /// </para></summary>
        /// <returns> the qualified name </returns>
        public System.String GetQualifiedName() => global::A.A.bhb(() => 
            this.Inner.GetQualifiedName());

        /// <summary>
        /// <para>
        /// Returns the value of this field collapsed into a single string.
        /// </para></summary>
        /// <returns> the collapsed value </returns>
        public System.String GetSingleValue() => global::A.A.bhb(() => 
            this.Inner.GetSingleValue());

        /// <summary>
        /// <para>
        /// Adds a new value to the list of values assigned to this field.
        /// </para></summary>
        /// <param name="value"> effective value to be associated with this field </param>
        public void AddValue(System.String value) => global::A.A.bhb(() => 
            this.Inner.AddValue(value));
    }
}

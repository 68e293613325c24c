using System;
using RallaLix.Engine.Pdf.Cos;

namespace RallaLix.Engine.Pdf.Cos {

    /// <summary>
    /// An indirect reference to a COS object in a document. This is <i>not</i> the referenced object
    /// itself; resolution against the owning <see cref="COSDocument"/> is performed lazily on the
    /// first call to <see cref="GetObject"/> and cached for the lifetime of this wrapper.
    ///
    /// <para>The cache holds either the resolved value or the <see cref="COSNull.NULL"/> sentinel
    /// when the reference cannot be resolved.</para>
    /// </summary>
    public sealed class COSObject : COSBase
    {
        /// <summary>The reference this wrapper points at.</summary>
        private readonly COSObjectKey key;

        /// <summary>The document the reference is resolved against. May be <c>null</c>.</summary>
        private readonly COSDocument document;

        /// <summary>
        /// Cached resolved value. Volatile so the lazy resolution in <see cref="GetObject"/> is
        /// visible across any threads that happen to share the wrapper.
        /// </summary>
        private volatile COSBase cachedObject;

        /// <summary>Creates an indirect reference to the object <paramref name="key"/> in <paramref name="document"/>.</summary>
        public COSObject(COSDocument document, COSObjectKey key)
        {
            this.document = document;
            this.key = key;
        }

        /// <summary>Variant of <see cref="COSObject.COSObject(COSDocument, COSObjectKey)"/> that pre-populates the cache with a known value.</summary>
        public COSObject(COSDocument document, COSObjectKey key, COSBase value)
        {
            this.document = document;
            this.key = key;
            this.cachedObject = value;
        }

        /// <returns>The reference this indirect wrapper points at.</returns>
        public COSObjectKey GetIndirectKey()
        {
            return key;
        }

        /// <returns>The owning document, used for reference resolution. May be <c>null</c>.</returns>
        public COSDocument GetDocument()
        {
            return document;
        }

        /// <summary>
        /// Resolves the reference, caching on first call.
        /// </summary>
        /// <returns>The referenced object, or <see cref="COSNull.NULL"/> if the reference cannot be resolved.</returns>
        public COSBase GetObject()
        {
            // A sentinel is cached on failure, so an unresolvable reference is looked up only
            // once; concurrent first calls may each resolve, and the last write wins.
            if (cachedObject == null)
            {
                // A wrapper without a document never resolves and yields the null sentinel.
                COSBase resolved = document != null ? document.GetObject(key) : null;
                this.cachedObject = resolved != null ? resolved : COSNull.NULL;
            }
            return cachedObject;
        }

        /// <summary>
        /// Resolves the reference against its owning document, following one further level of
        /// indirection when the referenced object is itself an indirect wrapper.
        /// </summary>
        public override COSBase Resolve()
        {
            // Only one extra level is followed, so a chain of three wrappers returns the inner
            // wrapper rather than its target.
            COSBase obj = GetObject();
            if (obj is COSObject)
            {
                return ((COSObject)obj).GetObject();
            }
            return obj;
        }

        /// <summary>
        /// Returns the resolved target of this reference.
        /// </summary>
        public override COSBase GetCOSObject()
        {
            return Resolve();
        }

        public override bool Equals(object other)
        {
            // Equality is by key alone, so two wrappers on different documents with the same
            // number and generation compare equal.
            return other is COSObject && ((COSObject)other).key.Equals(key);
        }

        public override int GetHashCode()
        {
            return RallaLix.Java.Lang.JObject.HashCodeOf(key);
        }

        public override String ToString()
        {
            return key.ToString();
        }

        public override T Accept<T>(ICOSVisitor<T> visitor)
        {
            return visitor.VisitFromObject(this);
        }
    }
}

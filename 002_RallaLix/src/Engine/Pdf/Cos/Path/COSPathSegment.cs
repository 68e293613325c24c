/*
 * One step of a COSPath, stored as a tagged value: a dictionary key, an array index or an
 * indirect-object reference, chosen by kind. Only the three factory methods call the private
 * constructor. Each factory fills the field for its kind and leaves the others at -1 or null.
 * Equals, GetHashCode and ToString all branch on kind and look only at that kind's field.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Path
{
    public sealed class COSPathSegment
    {
        public enum Kind
        {
            NAME,
            INDEX,
            OBJECT_REF
        }

        /// <summary>
        /// Every factory passes a concrete Kind, so kind is non-null for all segments that can be
        /// created.
        /// </summary>
        private readonly Kind? kind;
        private readonly string name;
        private readonly int index;
        private readonly COSObjectKey ref_;

        private COSPathSegment(Kind? kind, string name, int index, COSObjectKey ref_)
        {
            this.kind = kind;
            this.name = name;
            this.index = index;
            this.ref_ = ref_;
        }

        public static COSPathSegment Name(string name)
        {
            return new COSPathSegment(Kind.NAME, name, -1, null);
        }

        public static COSPathSegment Index(int index)
        {
            return new COSPathSegment(Kind.INDEX, null, index, null);
        }

        public static COSPathSegment ObjectRef(COSObjectKey ref_)
        {
            return new COSPathSegment(Kind.OBJECT_REF, null, -1, ref_);
        }

        public Kind? GetKind()
        {
            return kind;
        }

        public string GetName()
        {
            return name;
        }

        public int GetIndex()
        {
            return index;
        }

        public COSObjectKey GetRef()
        {
            return ref_;
        }

        public override bool Equals(object other)
        {
            if (!(other is COSPathSegment))
            {
                return false;
            }
            COSPathSegment segment = (COSPathSegment) other;
            // Kinds must match including nullness, because GetValueOrDefault alone would treat a
            // null kind as equal to NAME.
            if (kind.GetValueOrDefault() != segment.kind.GetValueOrDefault() || (kind == null) != (segment.kind == null))
            {
                return false;
            }
            if (kind == Kind.NAME)
            {
                return JString.Equals(name, segment.name);
            }
            if (kind == Kind.INDEX)
            {
                return index == segment.index;
            }
            if (kind == Kind.OBJECT_REF)
            {
                return ref_.Equals(segment.ref_);
            }
            return false;
        }

        /// <summary>
        /// Hashes only the field that Equals compares for the kind, so equal segments get equal
        /// hashes. An index hashes to its own value.
        /// </summary>
        public override int GetHashCode()
        {
            if (kind == Kind.NAME)
            {
                return JObject.HashCodeOf(name);
            }
            if (kind == Kind.INDEX)
            {
                return index;
            }
            if (kind == Kind.OBJECT_REF)
            {
                return JObject.HashCodeOf(ref_);
            }
            return 0;
        }

        public override string ToString()
        {
            if (kind == Kind.NAME)
            {
                // The name is escaped so that ParseName reads it back as one name instead of
                // splitting it at '/' or '['.
                return Pdfbox.Slash + COSPathParser.EscapeName(name);
            }
            if (kind == Kind.INDEX)
            {
                return Pdfbox.LeftBracket + index + Pdfbox.RightBracket;
            }
            if (kind == Kind.OBJECT_REF)
            {
                return Pdfbox.Slash + ref_.GetNumber() + Pdfbox.RefSeparator + ref_.GetGeneration() + Pdfbox.RefSuffix;
            }
            // Only a segment without a kind prints as Pdfbox.Empty_String.
            return Pdfbox.Empty_String;
        }
    }
}

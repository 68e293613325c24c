/*
 * Holds a parsed path: where the walk starts, either the trailer or an indirect object given by
 * number and generation, plus the ordered segments to follow from there. COSPathParser builds
 * instances, reached through Parse, and COSPathEvaluator walks them. ToString writes the start and
 * then each segment's own text.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos.Path
{
    public sealed class COSPath
    {
        private readonly RootKind? rootKind;
        private readonly COSObjectKey rootRef;
        private readonly List<COSPathSegment> segments;

        public enum RootKind
        {
            TRAILER,
            OBJECT_REF
        }

        /// <summary>
        /// rootRef is read only when rootKind is OBJECT_REF, and parser-built trailer paths pass
        /// null for it. The segments are wrapped with Collections.UnmodifiableList before
        /// GetSegments hands them out.
        /// </summary>
        public COSPath(RootKind? rootKind, COSObjectKey rootRef, List<COSPathSegment> segments)
        {
            this.rootKind = rootKind;
            this.rootRef = rootRef;
            this.segments = Collections.UnmodifiableList(segments);
        }

        public static COSPath Parse(string expression)
        {
            return COSPathParser.Parse(expression);
        }

        public RootKind? GetRootKind()
        {
            return rootKind;
        }

        public COSObjectKey GetRootRef()
        {
            return rootRef;
        }

        public List<COSPathSegment> GetSegments()
        {
            return segments;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Any root kind other than OBJECT_REF prints as Pdfbox.Trailer, and that includes a
            // null kind.
            if (rootKind == RootKind.OBJECT_REF)
            {
                builder.Append(rootRef.GetNumber())
                    .Append(' ')
                    .Append(rootRef.GetGeneration())
                    .Append(Pdfbox.RefSuffix);
            }
            else
            {
                builder.Append(Pdfbox.Trailer);
            }
            foreach (COSPathSegment segment in segments)
            {
                builder.Append(segment);
            }
            return builder.ToString();
        }
    }
}

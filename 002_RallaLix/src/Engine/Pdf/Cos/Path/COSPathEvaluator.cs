/*
 * Follows a COSPath through a document's object graph and returns the object it reaches. Every
 * public entry point funnels into WalkSegments. The walk starts at the trailer, at a resolved
 * indirect object, or at a node the caller gives, and then applies each segment in turn. A name
 * reads a dictionary entry, an index reads an array element, and an object reference jumps to
 * another indirect object. Lenient entry points turn failures into COSNull.NULL. Strict ones let
 * Fail throw a COSPathException whose message names the segments already walked.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos.Path
{
    public sealed class COSPathEvaluator
    {
        private COSPathEvaluator()
        {
        }

        /// <summary>
        /// The expression is parsed as an argument before the overload's try block runs, so a
        /// malformed expression still throws COSPathException even in lenient mode.
        /// </summary>
        public static COSBase Evaluate(COSDocument document, string pathExpression)
        {
            return Evaluate(document, COSPathParser.Parse(pathExpression));
        }

        public static COSBase Evaluate(COSDocument document, COSPath path)
        {
            // When lenient, WalkSegments already returns COSNull.NULL for its own failures. This
            // catch also covers a COSPathException raised while resolving the start node or by any
            // other call made during the walk.
            try
            {
                return WalkSegments(document, StartNode(document, path), path.GetSegments(), true);
            }
            catch (COSPathException)
            {
                return COSNull.NULL;
            }
        }

        /// <summary>
        /// No document is passed here, so a path that contains an object-reference segment yields
        /// COSNull.NULL instead of resolving it.
        /// </summary>
        public static COSBase EvaluateFrom(COSBase startNode, List<COSPathSegment> segments)
        {
            try
            {
                return WalkSegments(null, startNode, segments, true);
            }
            catch (COSPathException)
            {
                return COSNull.NULL;
            }
        }

        /// <summary>
        /// The strict forms let the first failed step throw a COSPathException instead of returning
        /// COSNull.NULL.
        /// </summary>
        public static COSBase EvaluateStrict(COSDocument document, string pathExpression)
        {
            return EvaluateStrict(document, COSPathParser.Parse(pathExpression));
        }

        public static COSBase EvaluateStrict(COSDocument document, COSPath path)
        {
            return WalkSegments(document, StartNode(document, path), path.GetSegments(), false);
        }

        public static COSBase EvaluateFromStrict(COSBase startNode, List<COSPathSegment> segments)
        {
            return WalkSegments(null, startNode, segments, false);
        }

        /// <summary>
        /// An OBJECT_REF root is resolved through a COSObject built from the root key. Any other
        /// root kind starts at the document trailer.
        /// </summary>
        private static COSBase StartNode(COSDocument document, COSPath path)
        {
            if (path.GetRootKind() == COSPath.RootKind.OBJECT_REF)
            {
                return new COSObject(document, path.GetRootRef()).Resolve();
            }
            return document.GetTrailer();
        }

        /// <summary>
        /// document may be null, because only OBJECT_REF segments need it. A null start node is
        /// treated as COSNull.NULL, so a first name or index segment then fails as a type mismatch.
        /// Example: for Kids then [5], where Kids is an array of size 3, the name step passes and
        /// the bounds check fails. Lenient mode returns COSNull.NULL, and strict mode throws with
        /// Kids reported as walked.
        /// </summary>
        private static COSBase WalkSegments(COSDocument document, COSBase node, List<COSPathSegment> segments,
            bool lenient)
        {
            COSBase current = node != null ? node.Resolve() : COSNull.NULL;
            // walked collects the text of each segment that succeeded and is used only in error
            // messages.
            StringBuilder walked = new StringBuilder();
            foreach (COSPathSegment segment in segments)
            {
                // A segment with no kind matches no case and is reported as unsupported.
                if (segment.GetKind() is COSPathSegment.Kind value)
                {
                    switch (value)
                    {
                        case COSPathSegment.Kind.NAME:
                        {
                            if (!(current is COSDictionary))
                            {
                                return Fail(lenient, Pdfbox.Expected_a + segment.GetName() + Pdfbox.Name_but_found_a +
                                    TypeName(current) + Pdfbox.At + Walked(walked));
                            }
                            // A missing key fails here instead of carrying on with null, so the
                            // message can name the key.
                            COSBase entry = ((COSDictionary) current).GetDictionaryObject(
                                COSName.GetPDFName(segment.GetName()));
                            if (entry == null)
                            {
                                return Fail(lenient, Pdfbox.Key + segment.GetName() + Pdfbox.CloseQuote
                                + Walked(walked));
                            }
                            current = entry;
                            walked.Append(segment);
                            break;
                        }
                        case COSPathSegment.Kind.INDEX:
                        {
                            if (!(current is COSArray))
                            {
                                return Fail(lenient, Pdfbox.Expected_an_array + segment.GetIndex() +
                                    Pdfbox.But_found_a + TypeName(current) + Pdfbox.At + Walked(walked));
                            }
                            COSArray array = (COSArray) current;
                            // Indexes below zero are rejected together with those at or past
                            // Size().
                            if (segment.GetIndex() < 0 || segment.GetIndex() >= array.Size())
                            {
                                return Fail(lenient, Pdfbox.Index + segment.GetIndex() + Pdfbox.Out_of_bounds_for_array_of_size +
                                    array.Size() + Pdfbox.WalkedEnd + Walked(walked));
                            }
                            current = array.GetObject(segment.GetIndex());
                            walked.Append(segment);
                            break;
                        }
                        case COSPathSegment.Kind.OBJECT_REF:
                        {
                            if (document == null)
                            {
                                return Fail(lenient, Pdfbox.Cannot_resolve_object_reference_without_document + Walked(walked));
                            }
                            // The jump ignores current: whatever the walk reached so far is
                            // replaced by the referenced object.
                            current = new COSObject(document, segment.GetRef()).Resolve();
                            walked.Append(segment);
                            break;
                        }
                        default:
                            return Fail(lenient, Pdfbox.Unsupported_path_segment + Walked(walked));
                    }
                }
                else
                {
                    return Fail(lenient, Pdfbox.Unsupported_path_segment + Walked(walked));
                }
                // Null results from the array or resolve steps are normalised to COSNull.NULL, so
                // the next step and TypeName both see it.
                if (current == null)
                {
                    current = COSNull.NULL;
                }
            }
            return current;
        }

        /// <summary>
        /// Lenient callers get COSNull.NULL as the walk's result, and strict callers get an
        /// exception carrying the message.
        /// </summary>
        private static COSBase Fail(bool lenient, string message)
        {
            if (lenient)
            {
                return COSNull.NULL;
            }
            throw new COSPathException(message);
        }

        /// <summary>
        /// Until some segment succeeds, the message uses Pdfbox.Start_of_path instead of an empty
        /// walked prefix.
        /// </summary>
        private static string Walked(StringBuilder walked)
        {
            if (walked.Length() != 0)
            {
                return Pdfbox.WalkedStart + walked.ToString() + Pdfbox.WalkedEnd;
            }
            return Pdfbox.Start_of_path;
        }

        /// <summary>
        /// Both a C# null and a COSNull print as Pdfbox.Null, so messages read the same either way.
        /// </summary>
        private static string TypeName(COSBase node)
        {
            if (node == null || node is COSNull)
            {
                return Pdfbox.Null;
            }
            return JClass.GetSimpleName(JObject.GetType(node));
        }
    }
}

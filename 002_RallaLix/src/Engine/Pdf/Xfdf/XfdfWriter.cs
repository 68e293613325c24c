/*
 * Serializes an XfdfDocument to UTF-8 XFDF bytes by appending fixed markup fragments and escaped
 * values to a single StringBuilder. Write emits a header, the optional reference, a fields section
 * and an annotations section (each only when non-empty), then the closing fragment. Annotations
 * are written recursively, with popups nested one indentation level deeper; indentation repeats a
 * fixed unit once per level. Rich-text contents are appended unescaped, so they must already be
 * markup, such as the reader's serialized form.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Xfdf
{
    /// <summary>XFDF writer supporting rich text and popup.</summary>
    public sealed class XfdfWriter
    {
        /// <summary>
        /// Private so the class is used only through its static Write method.
        /// </summary>
        private XfdfWriter()
        {
        }

        /// <summary>Writes the given document as XFDF data.</summary>
        /// <param name="document">document value object</param>
        /// <returns>UTF-8 encoded XFDF data</returns>
        public static sbyte[] Write(XfdfDocument document)
        {
            StringBuilder result = new StringBuilder();
            result.Append(baa.bgq.Qa());
            result.Append(baa.bgq.QB());
            // The reference is written only when it is set; a null value leaves it out entirely.
            if (document.GetPdfHref() != null)
            {
                result.Append(baa.bgq.Qb()).Append(EscapeValue(document.GetPdfHref())).Append(baa.bgq.kJ());
            }
            if (!document.GetFields().IsEmpty())
            {
                result.Append(baa.bgq.QC());
                foreach (XfdfField field in document.GetFields())
                {
                    // Fields are written as a flat list keyed by qualified name, not as nested
                    // elements.
                    WriteField(result, field);
                }
                result.Append(baa.bgq.Qc());
            }
            if (!document.GetAnnotations().IsEmpty())
            {
                result.Append(baa.bgq.QD());
                foreach (XfdfAnnotation annotation in document.GetAnnotations())
                {
                    // Annotations start at level 2, which is two indentation units deep.
                    WriteAnnotation(result, annotation, 2);
                }
                result.Append(baa.bgq.Qd());
            }
            result.Append(baa.bgq.QE());
            return JString.GetBytes(result.ToString(), StandardCharsets.UTF_8);
        }

        /// <summary>
        /// Writes one field, with its qualified name escaped as an attribute value.
        /// </summary>
        private static void WriteField(StringBuilder result, XfdfField field)
        {
            result.Append(baa.bgq.Qe()).Append(EscapeValue(field.GetQualifiedName())).Append(baa.bgq.Ci

                ());
            List<string> values = field.GetValues();
            // A field with no values closes in self-closing form, using the same fragment as an
            // annotation with no children.
            if (values.IsEmpty())
            {
                result.Append(baa.bgq.QF());
                return;
            }
            result.Append(baa.bgq.KW());
            foreach (string value in values)
            {
                result.Append(baa.bgq.Qf()).Append(EscapeText(value)).Append(baa.bgq.QG());
            }
            result.Append(baa.bgq.Qg());
        }

        /// <summary>
        /// The annotation type is used as the tag name without escaping, and attributes are written
        /// in the map's iteration order.
        /// </summary>
        private static void WriteAnnotation(StringBuilder result, XfdfAnnotation annotation, int level)
        {
            string prefix = GetPrefix(baa.bgq.el(), level);
            result.Append(prefix).Append('<').Append(annotation.GetType());
            foreach (Java.Util.Map.Entry<string, string> attribute in annotation.GetAttributes().EntrySet()
                )
            {
                result.Append(' ').Append(attribute.GetKey()).Append(baa.bgq.Kv()).Append(
                    EscapeValue(attribute.GetValue())).Append('"');
            }
            // An empty ink list is not null, so it still produces the children form with an empty
            // ink container.
            if (annotation.GetContents() == null && annotation.GetContentsRichText() == null &&
                 annotation.GetDefaultAppearance() == null && annotation.GetVertices() == null && 
                annotation.GetQuadPoints() == null && annotation.GetInkList() == null && annotation
                .GetPopup() == null)
            {
                result.Append(baa.bgq.QF());
                return;
            }
            // Children are written in a fixed order (popup, vertices, quad points, ink list,
            // default appearance, rich text, contents) whatever order they were read in.
            result.Append(baa.bgq.KW());
            string childPrefix = GetPrefix(baa.bgq.el(), level + 1);
            if (annotation.GetPopup() != null)
            {
                // The popup recurses one level deeper, so it is indented as a child of this
                // annotation.
                WriteAnnotation(result, annotation.GetPopup(), level + 1);
            }
            if (annotation.GetVertices() != null)
            {
                result.Append(childPrefix).Append(baa.bgq.QH()).Append(FormatFloatList(annotation
                    .GetVertices())).Append(baa.bgq.Qh());
            }
            if (annotation.GetQuadPoints() != null)
            {
                result.Append(childPrefix).Append(baa.bgq.QI()).Append(XfdfAnnotation.FormatFloatList
                    (annotation.GetQuadPoints(), baa.bgq.Cn())).Append(baa.bgq.Qi());
            }
            if (annotation.GetInkList() != null)
            {
                result.Append(childPrefix).Append(baa.bgq.QJ());
                string gesturePrefix = GetPrefix(baa.bgq.el(), level + 2);
                foreach (float[] gesture in annotation.GetInkList())
                {
                    result.Append(gesturePrefix).Append(baa.bgq.Qj()).Append(FormatFloatList(gesture
                        )).Append(baa.bgq.QK());
                }
                result.Append(childPrefix).Append(baa.bgq.Qk());
            }
            if (annotation.GetDefaultAppearance() != null)
            {
                result.Append(childPrefix).Append(baa.bgq.QL()).Append(EscapeText(annotation.GetDefaultAppearance
                    ())).Append(baa.bgq.Ql());
            }
            if (annotation.GetContentsRichText() != null)
            {
                // Rich text is appended raw, with no escaping.
                result.Append(childPrefix).Append(baa.bgq.QM()).Append(annotation.GetContentsRichText()).Append(baa.bgq.Qm());
            }
            if (annotation.GetContents() != null)
            {
                result.Append(childPrefix).Append(baa.bgq.QN()).Append(EscapeText(annotation
                    .GetContents())).Append(baa.bgq.Qn());
            }
            result.Append(prefix).Append(baa.bgq.pz()).Append(annotation.GetType()).Append(baa.bgq.KW
                ());
        }

        /// <summary>
        /// Writes pairs with a comma inside each pair and a semicolon between pairs; a trailing
        /// unpaired value is ignored. Example: five values a..e give "a,b;c,d", each formatted by
        /// FormatFloat. An empty array gives an empty string.
        /// </summary>
        private static string FormatFloatList(float[] data)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i + 1 < data.Length; i += 2)
            {
                if (i > 0)
                {
                    result.Append(';');
                }
                result.Append(XfdfAnnotation.FormatFloat(data[i])).Append(',').Append(XfdfAnnotation
                    .FormatFloat(data[i + 1]));
            }
            return result.ToString();
        }

        /// <summary>
        /// Repeats the unit once per level: level 0 gives an empty string, and level 3 gives three
        /// copies.
        /// </summary>
        private static string GetPrefix(string prefix, int level)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < level; i++)
            {
                result.Append(prefix);
            }
            return result.ToString();
        }

        /// <summary>
        /// Same three literal replacements as the reader's EscapeText.
        /// </summary>
        private static string EscapeText(string text)
        {
            return JString.Replace(JString.Replace(JString.Replace(text, baa.bgq.QA(), baa.bgq.hv
                ()), baa.bgq.hS(), baa.bgq.hW()), baa.bgq.CK(), baa.bgq.hw()
                );
        }

        /// <summary>
        /// Adds the attribute-value replacement on top of EscapeText, for values written inside
        /// double quotes.
        /// </summary>
        private static string EscapeValue(string text)
        {
            return JString.Replace(EscapeText(text), baa.bgq.Ci(), baa.bgq.kZ());
        }
    }
}

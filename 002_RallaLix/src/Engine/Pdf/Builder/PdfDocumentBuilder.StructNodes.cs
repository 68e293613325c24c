using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using static RallaLix.Engine.Html.Doc.Render.To.Context;
using Array = RallaLix.Engine.Pdf.Parser.Obj.Array;

namespace RallaLix.Engine.Pdf.Builder
{
    public sealed partial class PdfDocumentBuilder : PdfDoc
    {
        /// <summary>
        /// Structure elements whose marked-content sequence is open; the sequence is closed when
        /// the element is.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<DictObject> markedElements =
            new System.Collections.Generic.HashSet<DictObject>(System.Collections.Generic.ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Whether the form already has a field with this name and field type.
        /// </summary>
        private bool ContainsFormElement(string name, string fieldType)
        {
            DictObject acroForm = xref.FetchIfRef(rootObj.Get(baa.bgq.Ru())) as DictObject;
            Array fields = acroForm == null ? null : acroForm.Get(baa.bgq.RV()) as Array;
            if (fields == null)
            {
                return false;
            }
            for (int i = 0; i < fields.Size(); i++)
            {
                DictObject field = xref.FetchIfRef((PdfObject)fields.Get(i)) as DictObject;
                if (field == null)
                {
                    continue;
                }
                PdfObject fieldName = field.Get(baa.bgq.Dz());
                PdfObject type = field.Get(baa.bgq.Rv());
                if (fieldName is Str && JString.Equals(((Str)fieldName).GetString(), name)
                    && type is Name && JString.Equals(((Name)type).GetName(), fieldType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the structure element that the marked content id will belong to; StartMarkedContent
        /// then records the id on it.
        /// </summary>
        private bool StartStructNode(StructTag? tag, int id, string lang)
        {
            return StartStructNode(tag, null, null, lang, 0, 0, null);
        }

        /// <summary>
        /// Opens an artifact, which is content outside the structure tree.
        /// </summary>
        private void StartStructNode(StructTag? tag)
        {
            BeginArtifact(tag);
        }

        private void EndArtifactStructNode()
        {
            EndArtifact(null);
        }

        /// <summary>
        /// Records id on the element on top of the stack and opens its marked-content sequence. A
        /// negative id opens nothing.
        /// </summary>
        private void StartMarkedContent(int id, bool flag)
        {
            InitStructNodeRoot();
            if (id < 0)
            {
                return;
            }
            DictObject element = structElementStack.Peek();
            AddMarkedContentReference(id, flag);
            StructTag? tag = TagOf(element);
            // Content of an element that IsContentToMark refuses, such as a heading, is marked as a
            // Span, so every opened sequence is closed again.
            BeginMarkedContent(IsContentToMark(tag) ? tag : StructTag.Span, id, null);
            markedElements.Add(element);
        }

        private void EndStructNode()
        {
            if (structElementStack != null && markedElements.Remove(structElementStack.Peek()))
            {
                EndMarkedContent();
            }
            PopStructElement();
        }

        private void EndStructNode(StructTag? tag)
        {
            EndStructNode();
        }

        private void EndStructNode(StructTag? tag, int id)
        {
            if (structElementStack != null && markedElements.Remove(structElementStack.Peek()))
            {
                EndMarkedContent(tag, id);
            }
            PopStructElement();
        }

        /// <summary>
        /// The structure type of an element, from its /S entry.
        /// </summary>
        private static StructTag? TagOf(DictObject element)
        {
            PdfObject type = element.Get(baa.bgq.qp());
            StructTag tag;
            return type is Name && System.Enum.TryParse(((Name)type).GetName(), out tag) ? tag : null;
        }
    }
}

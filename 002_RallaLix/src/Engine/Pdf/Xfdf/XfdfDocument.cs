/*
 * Collects the fields and annotations read from one XFDF document together with the href of the
 * PDF it refers to. Both lists start empty in the constructor and are handed out directly, so
 * callers fill them through the getters; the href stays null until SetPdfHref is called.
 */
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Xfdf
{
    /// <summary>
    /// Parsed form and annotation set of an XFDF document.
    /// </summary>
    public sealed class XfdfDocument
    {
        private readonly List<XfdfField> fields;
        private readonly List<XfdfAnnotation> annotations;
        private string pdfHref;

        public List<XfdfField> GetFields()
        {
            return fields;
        }

        public List<XfdfAnnotation> GetAnnotations()
        {
            return annotations;
        }

        public string GetPdfHref()
        {
            return pdfHref;
        }

        public XfdfDocument()
        {
            fields = new ArrayList<XfdfField>();
            annotations = new ArrayList<XfdfAnnotation>();
        }

        public void SetPdfHref(string pdfHref)
        {
            this.pdfHref = pdfHref;
        }
    }
}

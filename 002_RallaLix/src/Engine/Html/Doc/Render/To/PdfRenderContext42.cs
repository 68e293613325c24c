/*
 * Extends the PDF render context so that a page count set from outside overrides the base maximum
 * page number, and so that rectangle fills go to FillRing when a document exists and has no text
 * stroke.
 */
using RallaLix;
using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Engine.Html.Doc.Render.To.PdfRenderContext;

namespace RallaLix.Engine.Html.Doc.Render.To
{
    public class PdfRenderContext42 : PdfRenderContext
    {
        /// <summary>
        /// One static rectangle shared by every instance and passed to FillRing on each rectangle
        /// fill.
        /// </summary>
        private static readonly RallaLix.Awt.Rectangle2D ringRect = new RallaLix.Awt.Rectangle2D.Float();
        /// <summary>
        /// Stays zero until SetActualPageCount is called. Zero or a negative value means the base
        /// page count is used.
        /// </summary>
        private int actualPageCount;

        /// <summary>
        /// The forms flag is read from pd4ml instead of being taken as a parameter.
        /// </summary>
        public PdfRenderContext42(PD4ML pd4ml, TargetRenderer targetRenderer, PdfSpec pdfFormat, Constants.ErrorPolicy? policy, float containerWidth, float containerHeight, FontCache cache, Vector<StatusMessage> statusMessages, ProgressMeter progressMeter) : 
            base(pd4ml, targetRenderer, pdfFormat, policy, containerWidth, containerHeight, pd4ml.IsGenerateForms(), cache, statusMessages, progressMeter)
        {
        }

        public virtual void SetActualPageCount(int actualPageCount)
        {
            this.actualPageCount = actualPageCount;
        }

        public override int GetMaxPageNum()
        {
            // With actualPageCount 0 or -1 the base result is returned; with 7, the result is 7.
            if (actualPageCount <= 0)
            {
                return base.GetMaxPageNum();
            }
            return actualPageCount;
        }

        /// <summary>
        /// Draw the given shape using a filled path
        /// </summary>
        /// <param name="path">the path to be drawn</param>
        public override void Fill(RallaLix.Awt.Shape path)
        {
            // Only a Rectangle2D takes this path, and only when doc is non-null and reports no
            // text stroke. Every other case falls through to the base fill.
            if (path is RallaLix.Awt.Rectangle2D && (doc != null) && !doc.HasTextStroke())
            {
                FillRing((RallaLix.Awt.Rectangle2D)(RallaLix.Awt.Shape)path, ringRect);
                return;
            }

            base.Fill(path);
        }
    }
}

/*
 * Represents one outline entry as a PDF dictionary carrying a label, a level and optionally a
 * destination string. AddChild links child entries into a doubly linked list with parent
 * references and a running count.
 */
using System;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using BaT = baa;

namespace RallaLix.Engine.Pdf.Builder
{
    public class PdfBookmark : DictObject
    {
        protected internal string destination;
        protected internal int level = -1;

        public PdfBookmark(Objects xref, PdfDoc main, string destination, string label, int level) : base(xref)
        {
            this.level = level;
            this.destination = destination;
            if (label == null)
            {
                // A null label is replaced by the value from BaT.bgq.M().
                label = BaT.bgq.M();
            }
            Set(BaT.bgq.Ds(), new Str(label, true));
        }

        public PdfBookmark(Objects xref, PdfDoc main, int level) : base(xref)
        {
            this.level = level;
            Set(BaT.bgq.Ds(), new Str(BaT.bgq.M()));
        }

        /// <summary>
        /// The key xt() always refers to the most recently added child and Tx() to the first one.
        /// Only the first addition sets Tx() and starts the count at 1.
        /// </summary>
        public virtual void AddChild(PdfBookmark child)
        {
            PdfBookmark firstChild = null;
            Ref firstChildRef = (Ref) Get(BaT.bgq.xt());
            if (firstChildRef != null)
            {
                firstChild = (PdfBookmark) xref.FetchIfRef(firstChildRef);
            }
            if (firstChild == null)
            {
                Set(BaT.bgq.Tx(), new Ref(child.id, xref));
                Set(BaT.bgq.xt(), new Ref(child.id, xref));
                Set(BaT.bgq.pc(), new Int(1));
            }
            else
            {
                // Links the previous last child and the new child to each other, makes the new
                // child the last one and increments the count. The count is expected to exist
                // whenever xt() is set.
                firstChild.Set(BaT.bgq.xU(), new Ref(child.id, xref));
                child.Set(BaT.bgq.Tt(), new Ref(firstChild.id, xref));
                int childCount = ((Int) Get(BaT.bgq.pc())).value;
                Set(BaT.bgq.xt(), new Ref(child.id, xref));
                Set(BaT.bgq.pc(), new Int(childCount + 1));
            }
            // Every child points back to this entry, whichever branch ran.
            child.Set(BaT.bgq.pb(), new Ref(id, xref));
        }

        public override bool Equals(object o)
        {
            return base.Equals(o);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

namespace RallaLix.Engine.Pdf.Builder;

using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;

/// <summary>PDF object containing pages document.</summary>
public sealed class PdfPagesObject : DictObject
{
    /// <param name="xref">Cross table reference</param>
    /// <exception cref="RallaLix.Engine.Pdf.Parser.InvalidPdfFileFormatException"></exception>
    public PdfPagesObject(RallaLix.Engine.Pdf.Parser.Objects xref) : base(xref)
    {
        // The three entries are keyed by names from baa.bgq; the integer starts at zero and
        // AddPage keeps it equal to the length of the array.
        AddEntry(baa.bgq.Rl(), new Name(baa.bgq.tK()));
        AddEntry(baa.bgq.pc(), new Int(0));
        AddEntry(baa.bgq.pC(), new Array(xref));
    }

    /// <summary>Add page to document.</summary>
    /// <param name="obj">Page to add</param>
    public void AddPage(PdfPageObject obj)
    {
        ((Array)Get(baa.bgq.pC())).Add(new Ref(obj.id, xref));
        ((Int)Get(baa.bgq.pc())).value++;
        // Each added page gets a reference back to this object, so a page added to two of these
        // keeps only the last parent.
        obj.AddEntry(baa.bgq.pb(), new Ref(this.id, xref));
    }
}

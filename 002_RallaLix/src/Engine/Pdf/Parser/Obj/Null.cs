/*
 * Shared PDF null value, type code 0, printed as PdfTokens.NULL.
 */
namespace RallaLix.Engine.Pdf.Parser.Obj;

public class Null : PdfObject
{
    public static readonly Null OBJ = new Null();

    public override string ToString()
    {
        return PdfTokens.NULL;
    }

    public override int GetType()
    {
        return 0;
    }
}

/*
 * Base for numeric PDF objects, exposing the value as a float.
 */
namespace RallaLix.Engine.Pdf.Parser.Obj;

public abstract class Number : PdfObject
{
    public abstract float GetValue();
}

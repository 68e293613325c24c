/*
 * Singleton end-of-input marker with type code 12.
 */
namespace RallaLix.Engine.Pdf.Parser.Obj;

public class EOF : Obj
{
    public static readonly EOF OBJ = new EOF();

    public virtual int GetType()
    {
        return 12;
    }
}

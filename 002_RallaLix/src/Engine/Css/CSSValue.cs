using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// The base of every parsed CSS value. Its text form is whatever Serialize writes.
/// </summary>
public abstract class CSSValue
{
    public abstract void Serialize(PrintWriter out_);

    public override string ToString()
    {
        StringWriter writer = new StringWriter();
        PrintWriter printer = new PrintWriter(writer);
        Serialize(printer);
        printer.Flush();
        return writer.ToString();
    }
}

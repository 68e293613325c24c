/*
 * Abstract formatter base: subclasses must implement Format_, and ParseObject throws unless
 * overridden.
 */
namespace RallaLix.Java.Text;

/// <summary>
/// Shim for <c>java.text.Format</c>.
/// </summary>
public abstract class Format
{
    public abstract string Format_(object obj);
    public virtual object ParseObject(string source) { throw new ParseException("unsupported", 0); }
}

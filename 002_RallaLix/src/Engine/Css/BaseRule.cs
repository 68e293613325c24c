using RallaLix.Java.Io;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// A rule that holds declarations: property names in the order they were first set, each with its
/// value.
/// </summary>
public abstract class BaseRule
{
    private LinkedHashMap<string, object> properties = new LinkedHashMap<string, object>();

    public virtual object Get(string property)
    {
        return properties.Get(property);
    }

    public virtual void Set(string property, object value)
    {
        properties.Put(property, value);
    }

    /// <summary>
    /// The property names; the iterator gives them as objects, in declaration order.
    /// </summary>
    public virtual Iterator<object> Properties()
    {
        return new ArrayList<object>(properties.KeySet()).Iterator();
    }

    public virtual bool IsEmpty()
    {
        return properties.IsEmpty();
    }

    public abstract void Serialize(PrintWriter out_);

    /// <summary>
    /// Writes "name: value;" for each declaration, one a line and indented when multiline is set,
    /// else on one line.
    /// </summary>
    public virtual void SerializeProperties(PrintWriter out_, bool multiline)
    {
        Iterator<string> it = properties.KeySet().Iterator();
        bool first = true;
        while (it.HasNext())
        {
            string name = it.Next();
            if (multiline)
            {
                out_.Print('\t');
            }
            else if (!first)
            {
                out_.Print(' ');
            }
            out_.Print(name);
            out_.Print(": ");
            object value = properties.Get(name);
            if (value is CSSValue)
            {
                ((CSSValue)value).Serialize(out_);
            }
            else
            {
                out_.Print(value);
            }
            out_.Print(';');
            if (multiline)
            {
                out_.Println();
            }
            first = false;
        }
    }

    public override string ToString()
    {
        StringWriter writer = new StringWriter();
        PrintWriter printer = new PrintWriter(writer);
        Serialize(printer);
        printer.Flush();
        return writer.ToString();
    }
}

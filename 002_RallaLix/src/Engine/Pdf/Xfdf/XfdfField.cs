using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using baa;

namespace RallaLix.Engine.Pdf.Xfdf {

/// <summary>
/// Represents an XFDF field.
/// </summary>
public sealed class XfdfField
{
    private readonly string name;

    private readonly XfdfField parent;

    private readonly RallaLix.Java.Util.List<string> values;

    /// <summary>
    /// Creates a new instance of XfdfField
    /// </summary>
    /// <param name="name">the name (short, i.e. not qualified) of this field</param>
    /// <param name="parent">the parent field</param>
    public XfdfField(string name, XfdfField parent)
    {
        // The value list is created before any value is added, so GetValues never returns null and
        // an empty list means the field has no value.
        values = new RallaLix.Java.Util.ArrayList<string>();
        this.name = name;
        this.parent = parent;
    }

    /// <summary>
    /// Returns the name.
    /// </summary>
    /// <returns>the name</returns>
    public string GetName()
    {
        return name;
    }

    /// <summary>
    /// Returns the parent.
    /// </summary>
    /// <returns>the parent</returns>
    public XfdfField GetParent()
    {
        return parent;
    }

    /// <summary>
    /// Returns the qualified name of this field. That's the name including
    /// the parent heritage dot separated.
    /// </summary>
    /// <returns>the qualified name</returns>
    public string GetQualifiedName()
    {
        // A root field, one with no parent, is qualified by its own name alone.
        if (parent == null)
        {
            return name;
        }
        string @base = parent.GetQualifiedName();
        // A parent with an empty qualified name adds no separator, so a field directly under an
        // unnamed root keeps its short name instead of gaining a leading dot.
        if (!JString.IsEmpty(@base))
        {
            return @base + baa.bgq.l() + name;
        }
        return name;
    }

    /// <summary>
    /// Returns the values of this XFDF field.
    /// </summary>
    /// <returns>The values</returns>
    public RallaLix.Java.Util.List<string> GetValues()
    {
        // This returns the live list, so changes made through it change the field itself.
        return values;
    }

    /// <summary>
    /// Adds a single value to this field's value list.
    /// </summary>
    /// <param name="value">the value</param>
    public void AddValue(string value)
    {
        values.Add(value);
    }

    /// <summary>
    /// Returns the single value of this field if there is
    /// exactly one value, otherwise null.
    /// </summary>
    /// <returns>the single value, or null</returns>
    public string GetSingleValue()
    {
        // Both zero values and several values give null, so a null result cannot tell an empty
        // field from a multi-valued one.
        if (values.Size() != 1)
        {
            return null;
        }
        return values.Get(0);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        return baa.bgq.pM() + GetQualifiedName() + baa.bgq.dm()
            + values + baa.bgq.dw();
    }
}

}

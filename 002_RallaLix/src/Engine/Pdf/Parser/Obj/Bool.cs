/*
 * Holds one fixed true or false value and reports type code 6, leaving equality and hashing to the
 * base class. ToString falls back to a fixed text if the conversion yields null.
 */
using baa;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Parser.Obj;




public class Bool : PdfObject
{
    public readonly bool value;

    //A true or false object
    public Bool(bool value)
    {
        this.value = value;
    }

    public override string ToString()
    {
        return JString.ValueOf(value) ?? bgq.M();
    }

    public override int GetType()
    {
        return 6;
    }

    public override bool Equals(object o)
    {
        return base.Equals(o);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
} //end of  class

using RallaLix.Java.Lang;

namespace RallaLix.Java.Io
{
  /// <summary>
  /// Prints the text form of values to a Writer. Values are written as JObject.ToString gives them,
  /// so numbers take Java's form and null prints "null".
  /// </summary>
  public class PrintWriter : Writer
  {
    protected Writer @out;

    public PrintWriter(Writer output) => @out = output;

    public override void Write(char[] cbuf, int off, int len) => @out.Write(cbuf, off, len);

    public override void Write(string str) => @out.Write(str);

    public virtual void Print(string s) => Write(s ?? JObject.ToString(null));

    public virtual void Print(object obj) => Write(JObject.ToString(obj));

    public virtual void Println() => Write(JSystem.LineSeparator());

    public virtual void Println(string s)
    {
      Print(s);
      Println();
    }

    public virtual void Println(object obj)
    {
      Print(obj);
      Println();
    }

    public override void Flush() => @out.Flush();

    public override void Close() => @out.Close();
  }
}

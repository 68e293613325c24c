/*
 * Declares no buffer or methods of its own, so all writes behave as in FilterOutputStream.
 */
namespace RallaLix.Java.Io
{
  public class BufferedOutputStream : FilterOutputStream
  {
    public BufferedOutputStream(OutputStream output) : base(output) { }

    public BufferedOutputStream(OutputStream output, int size) : base(output) { } // size is advisory
  }
}

/*
 * Opens a file for writing, truncating or creating it unless append is set.
 */
using System.IO;
using static ja.Messages;

namespace RallaLix.Java.Io
{
  public class FileOutputStream : OutputStreamToStream
  {
    public FileOutputStream(string name) : this(name, false) { }

    public FileOutputStream(string name, bool append) : base(Open(name, append)) { }

    public FileOutputStream(File file) : this(file.GetPath(), false) { }

    public FileOutputStream(File file, bool append) : this(file.GetPath(), append) { }

    private static Stream Open(string name, bool append)
    {
      try
      {
        // FileMode.Append also creates the file if it is absent.
        return new FileStream(name, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
      }
      catch (DirectoryNotFoundException)
      {
        throw new FileNotFoundException(name + JW());
      }
    }
  }
}

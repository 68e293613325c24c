/*
 * Opens a file for reading and turns .NET open failures into FileNotFoundException, with a message
 * built from the path.
 */
using System;
using System.IO;
using static ja.Messages;

namespace RallaLix.Java.Io
{
  public class FileInputStream : InputStreamFromStream
  {
    public FileInputStream(string name) : base(Open(name)) { }

    public FileInputStream(File file) : base(Open(file.GetPath())) { }

    private static Stream Open(string name)
    {
      // Only the message uses the path with converted separators; the file itself is opened with
      // name as given.
      string javaName = Path.DirectorySeparatorChar == '\\' ? name.Replace('/', '\\') : name;
      try
      {
        return System.IO.File.OpenRead(name);
      }
      catch (FileNotFoundException)
      {
        throw new FileNotFoundException(javaName + Jv());
      }
      catch (DirectoryNotFoundException)
      {
        throw new FileNotFoundException(javaName + JW());
      }
      catch (UnauthorizedAccessException)
      {
        throw new FileNotFoundException(javaName + Jw());
      }
      catch (IOException e) when (e.GetType() == typeof(IOException))
      {
        string msg = e.Message;
        int dot = msg.IndexOf(JX(), StringComparison.Ordinal);
        msg = (dot >= 0 ? msg.Substring(0, dot) : msg).TrimEnd('.', ' ');
        throw new FileNotFoundException(javaName + Jx() + msg + D());
      }
    }
  }
}

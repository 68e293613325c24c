using System.IO;
using RallaLix.Java.Net;

namespace RallaLix.Java.Io
{
  /// <summary>
  /// Java-style file name. It holds only the path as given; every query goes to System.IO at the
  /// time of the call.
  /// </summary>
  public class File
  {
    private readonly string path;

    public File(string pathname) => path = pathname ?? throw new System.NullReferenceException();

    /// <summary>
    /// A null or empty parent gives the child alone, as Java does.
    /// </summary>
    public File(string parent, string child)
      => path = string.IsNullOrEmpty(parent) ? child : Path.Combine(parent, child);

    public File(File parent, string child) : this(parent?.path, child) { }

    public string GetPath() => path;

    public string GetName() => Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

    /// <summary>
    /// Null when the path names no parent, e.g. a bare file name.
    /// </summary>
    public string GetParent()
    {
      string parent = Path.GetDirectoryName(path);
      return string.IsNullOrEmpty(parent) ? null : parent;
    }

    public File GetParentFile()
    {
      string parent = GetParent();
      return parent == null ? null : new File(parent);
    }

    public bool IsAbsolute() => Path.IsPathRooted(path);

    public string GetAbsolutePath() => Path.GetFullPath(path);

    public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);

    public bool IsDirectory() => Directory.Exists(path);

    /// <summary>
    /// Only tells whether the file or directory exists; access rights are not probed.
    /// </summary>
    public bool CanRead() => Exists();

    /// <summary>
    /// 0 for a missing file or a directory.
    /// </summary>
    public long Length() => System.IO.File.Exists(path) ? new FileInfo(path).Length : 0L;

    /// <summary>
    /// Deletes a file or an empty directory, and reports failure as false.
    /// </summary>
    public bool Delete()
    {
      try
      {
        if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
        else if (Directory.Exists(path)) Directory.Delete(path);
        else return false;
        return true;
      }
      catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException)
      {
        return false;
      }
    }

    /// <summary>
    /// False when the directory already existed or could not be made.
    /// </summary>
    public bool Mkdirs()
    {
      if (Exists()) return false;
      try
      {
        Directory.CreateDirectory(path);
        return true;
      }
      catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException)
      {
        return false;
      }
    }

    /// <summary>
    /// The names of the entries, or null when this is not a directory.
    /// </summary>
    public string[] List()
      => IsDirectory() ? System.Array.ConvertAll(Directory.GetFileSystemEntries(path), Path.GetFileName) : null;

    public File[] ListFiles()
      => IsDirectory() ? System.Array.ConvertAll(Directory.GetFileSystemEntries(path), e => new File(e)) : null;

    /// <summary>
    /// An absolute file: URI, ending in '/' for a directory.
    /// </summary>
    public URI ToURI()
    {
      string abs = GetAbsolutePath();
      if (IsDirectory() && !abs.EndsWith(Path.DirectorySeparatorChar)) abs += Path.DirectorySeparatorChar;
      return new URI(new System.Uri(abs).AbsoluteUri);
    }

    public URL ToURL() => ToURI().ToURL();

    public override string ToString() => path;

    public override bool Equals(object obj) => obj is File f && f.path == path;

    public override int GetHashCode() => path.GetHashCode();
  }
}

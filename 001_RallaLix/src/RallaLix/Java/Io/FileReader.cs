/*
 * Opens the file with FileInputStream and decodes it through InputStreamReader, using the given
 * Charset when one is passed.
 */
using RallaLix.Java.Nio.Charset;

namespace RallaLix.Java.Io
{
  public class FileReader : InputStreamReader
  {
    public FileReader(string fileName) : base(new FileInputStream(fileName)) { }

    public FileReader(File file) : base(new FileInputStream(file)) { }

    public FileReader(File file, Charset charset) : base(new FileInputStream(file), charset) { }
  }
}

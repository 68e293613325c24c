/*
 * Reads a whole file into a signed byte array or writes one out, closing each stream in a finally
 * block even when the transfer throws.
 */
using RallaLix.Java.Io;

namespace RallaLix.Engine.Util
{
    /// <summary>File I/O helpers.</summary>
    public class FileUtil
    {
        /// <summary>Read a file into a byte array.</summary>
        public static sbyte[] ReadFile(string filePath)
        {
            File file = new File(filePath);
            FileInputStream fis = new FileInputStream(file);
            try
            {
                // Sized from the length reported before reading, so bytes added to the file
                // meanwhile are not read.
                sbyte[] data = new sbyte[(int)file.Length()];
                int offset = 0;
                int n;
                // One Read may return fewer bytes than asked; an early end of stream leaves the
                // rest zero, e.g. 6 of 10 bytes gives 4 trailing zeros.
                while (offset < data.Length && (n = ((InputStream)fis).Read(data, offset, data.Length - offset)) >= 0)
                {
                    offset += n;
                }
                return data;
            }
            finally
            {
                ((InputStream)fis).Close();
            }
        }

        /// <summary>Write bytes to a file.</summary>
        public static void WriteFile(string filePath, sbyte[] bytes)
        {
            FileOutputStream fos = new FileOutputStream(new File(filePath));
            try
            {
                ((OutputStream)fos).Write(bytes);
            }
            finally
            {
                ((OutputStream)fos).Close();
            }
        }
    }
}

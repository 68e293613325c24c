/*
 * Static file helpers that take a Path, unwrap its string and call System.IO directly. Byte arrays
 * pass between sbyte[] and byte[] by casting through object.
 */
using System.IO;
using System.Linq;

namespace RallaLix.Java.Nio.File
{
    public static class Files
    {
        public static sbyte[] ReadAllBytes(Path path)
        {
            return (sbyte[])(object)System.IO.File.ReadAllBytes(path.GetPathString());
        }

        public static Path Write(Path path, sbyte[] bytes)
        {
            System.IO.File.WriteAllBytes(path.GetPathString(), (byte[])(object)bytes);
            return path;
        }

        public static bool Exists(Path path)
        {
            return System.IO.File.Exists(path.GetPathString()) || System.IO.Directory.Exists(path.GetPathString());
        }

        public static Path Move(Path source, Path target, params StandardCopyOption[] options)
        {
            // Overwriting is allowed when REPLACE_EXISTING or ATOMIC_MOVE is given; otherwise an
            // existing target makes File.Move throw.
            System.IO.File.Move(source.GetPathString(), target.GetPathString(), options.Contains(StandardCopyOption.REPLACE_EXISTING) || options.Contains(StandardCopyOption.ATOMIC_MOVE));
            return target;
        }
    }
}

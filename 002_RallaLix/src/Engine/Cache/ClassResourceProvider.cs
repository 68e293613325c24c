using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Cache
{
    /// <summary>Reads resources that ship with the library, next to a class.</summary>
    public class ClassResourceProvider
    {
        /// <summary>
        /// Opens a resource by a path relative to the package of the given class, or from the
        /// resource root when the path starts with '/'.
        /// </summary>
        /// <exception cref="System.IO.FileNotFoundException">if there is no such resource</exception>
        public static InputStream GetStream(string path, Type relativeTo)
        {
            InputStream stream = Resources.Open(relativeTo, path);
            if (stream == null)
            {
                throw new System.IO.FileNotFoundException(path);
            }
            return stream;
        }
    }
}

using System;

namespace RallaLix.Java.Nio
{
    /// <summary>Java CharBuffer stand-in (as CharSequence is just a string in .NET).</summary>
    public static class CharBuffer
    {
        /// <summary>Wraps a character array into a string.</summary>
        public static string Wrap(char[] array)
        {
            // Returns an immutable copy, so later changes to the array are not seen.
            return new string(array);
        }

        /// <summary>Wraps a character array chunk into a string.</summary>
        public static string Wrap(char[] array, int offset, int length)
        {
            return new string(array, offset, length);
        }

        /// <summary>Wraps a String into a CharBuffer (trivial).</summary>
        public static string Wrap(string csq)
        {
            // Returns the same string unchanged.
            return csq;
        }
    }
}

/*
 * Builds a Path from one or more segments. Extra segments are joined with System.IO.Path.Combine,
 * and first is used alone when none are given.
 */
using System.Linq;

namespace RallaLix.Java.Nio.File
{
    /// <summary>Java Paths.</summary>
    public static class Paths
    {
        public static Path Get(string first, params string[] more)
        {
            var combined = more == null || more.Length == 0 ? first : System.IO.Path.Combine(new[] { first }.Concat(more).ToArray());
            return new Path(combined);
        }
    }
}

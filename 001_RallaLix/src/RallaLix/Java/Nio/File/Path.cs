/*
 * Immutable holder of a path string. ToFile and ToString expose the string unchanged, and
 * GetPathString hands it to Files.
 */
namespace RallaLix.Java.Nio.File
{
    /// <summary>Java Path.</summary>
    public sealed class Path
    {
        private readonly string localPath;

        internal Path(string p)
        {
            this.localPath = p;
        }

        internal string GetPathString() => this.localPath;

        public RallaLix.Java.Io.File ToFile() => new(this.localPath);

        public override string ToString() => this.localPath;
    }
}

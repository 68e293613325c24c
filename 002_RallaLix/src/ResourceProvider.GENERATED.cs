/*
 * Forwards the engine resource provider's cache flag, directory check, encoding, MIME type and
 * stream closing; each member casts the wrapped object through AsRaw and returns the engine's
 * result unchanged.
 */
namespace RallaLix
{
    public partial class ResourceProvider
    {
        /// <summary>
        /// Each call runs inside A.A.bhb, so engine exceptions surface through that
        /// translation, not raw.
        /// </summary>
        public bool DontCache() => global::A.A.bhb<bool>(() =>
        {
            return this.AsRaw().DontCache();
        });

        public bool IsDirectory() => global::A.A.bhb<bool>(() =>
        {
            return this.AsRaw().IsDirectory();
        });

        public string GetEncoding() => global::A.A.bhb<string>(() =>
        {
            return this.AsRaw().GetEncoding();
        });

        public string GetMime() => global::A.A.bhb<string>(() =>
        {
            return this.AsRaw().GetMime();
        });

        /// <summary>
        /// Uses the A.A.bhb overload without a type argument because nothing is returned.
        /// </summary>
        public void CloseResourceStream() => global::A.A.bhb(() =>
        {
            this.AsRaw().CloseResourceStream();
        });
    }
}

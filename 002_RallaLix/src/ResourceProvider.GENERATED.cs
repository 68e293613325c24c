namespace RallaLix
{
    public partial class ResourceProvider
    {
        /// <summary>
        /// Each call runs inside Internal.Wrap, so engine exceptions surface through that
        /// translation, not raw.
        /// </summary>
        public bool DontCache() => Internal.Wrap<bool>(() =>
        {
            return this.AsRaw().DontCache();
        });

        public bool IsDirectory() => Internal.Wrap<bool>(() =>
        {
            return this.AsRaw().IsDirectory();
        });

        public string GetEncoding() => Internal.Wrap<string>(() =>
        {
            return this.AsRaw().GetEncoding();
        });

        public string GetMime() => Internal.Wrap<string>(() =>
        {
            return this.AsRaw().GetMime();
        });

        /// <summary>
        /// Forwards to the engine; calling it again after the stream is closed is up to the
        /// engine's behaviour.
        /// </summary>
        public void CloseResourceStream() => Internal.Wrap(() =>
        {
            this.AsRaw().CloseResourceStream();
        });
    }
}

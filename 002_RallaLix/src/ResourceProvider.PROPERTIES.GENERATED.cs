namespace RallaLix
{
    public partial class ResourceProvider
    {
        public string? Mime
        {
            get
            {
                // Reads and writes the engine's mime field directly, without going through
                // A.A.bhb.
                return this.AsRaw().mime;
            }
            set
            {
                this.AsRaw().mime = value;
            }
        }
    }
}

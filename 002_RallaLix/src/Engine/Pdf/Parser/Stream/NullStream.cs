namespace RallaLix.Engine.Pdf.Parser.Stream
{
    /// <summary>
    /// This is backed by an empty byte array, so its length is 0.
    /// </summary>
    public class NullStream : Stream
    {
        // * Values used to specify "external" stream or no stream.

        public NullStream() : base(new sbyte[0])
        {

        }
    }
}

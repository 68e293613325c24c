using RallaLix.Java.Lang;

namespace RallaLix.Engine.Fonts.Woff2
{
    /// <summary>Thrown by the WOFF2 decoder when the input is not a font it can decode.</summary>
    public class InvalidWoff2Exception : RuntimeException
    {
        public InvalidWoff2Exception(string message) : base(message)
        {
        }
    }
}

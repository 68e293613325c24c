namespace RallaLix.Java.Net
{
    /// <summary>
    /// Java URLStreamHandlerFactory: gives the handler for a protocol, or null for the default.
    /// </summary>
    public interface URLStreamHandlerFactory
    {
        URLStreamHandler CreateURLStreamHandler(string protocol);
    }
}

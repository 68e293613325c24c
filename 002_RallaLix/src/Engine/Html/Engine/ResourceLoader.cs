/*
 * Opens, resolves and reads resources by URI; prefetching defaults to a no-op that reports itself
 * unsupported.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Nio.File;

namespace RallaLix.Engine.Html.Engine;

public interface ResourceLoader
{
    InputStream Open(string uri);
    string Resolve(string baseUri, string href);
    string ReadText(string uri, string charset);

    void Prefetch(string uri)
    {
    }

    bool CanPrefetch()
    {
        return false;
    }
}

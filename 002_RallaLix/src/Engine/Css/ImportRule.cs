using RallaLix.Java.Io;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// An @import rule. The media list is null when the import names only media this parser does not
/// serve, so the sheet is not to be fetched.
/// </summary>
public class ImportRule
{
    public string url;

    public Set<object> mediaList;

    public ImportRule(string url, Set<object> mediaList)
    {
        this.url = url;
        this.mediaList = mediaList;
    }

    public virtual void Serialize(PrintWriter out_)
    {
        out_.Print("@import url(\"");
        out_.Print(url);
        out_.Println("\");");
    }
}

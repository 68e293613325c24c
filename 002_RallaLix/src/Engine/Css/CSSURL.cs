using RallaLix.Java.Io;
using RallaLix.Java.Net;

namespace RallaLix.Engine.Css;

/// <summary>
/// A url(...) value with the base it is to be resolved against.
/// </summary>
public class CSSURL : CSSValue
{
    private URL base_;

    private string uri;

    public CSSURL(URL base_, string uri)
    {
        this.base_ = base_;
        this.uri = uri;
    }

    public virtual URL GetBase()
    {
        return base_;
    }

    public virtual string GetURI()
    {
        return uri;
    }

    public override void Serialize(PrintWriter out_)
    {
        out_.Print("url(\"");
        out_.Print(uri);
        out_.Print("\")");
    }
}

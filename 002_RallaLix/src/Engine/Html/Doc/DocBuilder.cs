/*
 * Holds an extra stylesheet, given either as a URL or as CSS text, together with a flag saying
 * whether it overrides the document's own styles.
 */
using RallaLix.Java.Net;

namespace RallaLix.Engine.Html.Doc;

public static class DocBuilder
{
    /// <summary>
    /// Which constructor is used decides which of Url and Css is set; the other one stays null.
    /// </summary>
    public sealed class AdditionalStyle
    {
        private readonly URL _url;
        private readonly string _css;
        private readonly bool _override;

        public AdditionalStyle(URL stylesheet, bool overrideDocumentStyles)
        {
            _url = stylesheet;
            _override = overrideDocumentStyles;
        }
        public AdditionalStyle(string stylesheet, bool overrideDocumentStyles)
        {
            _css = stylesheet;
            _override = overrideDocumentStyles;
        }

        public URL Url => _url;
        public string Css => _css;
        public bool Override => _override;
    }
}

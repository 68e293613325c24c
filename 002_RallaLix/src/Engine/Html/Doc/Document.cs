using RallaLix.Engine.Cache;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Net;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc
{
    /// <summary>
    /// The element tree of one HTML document with what its elements share: the resource and font
    /// caches, the render context, form font settings and the runtime properties.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// False once the document is known to hold no absolutely positioned element.
        /// </summary>
        public bool hasAbsPositioned = true;

        /// <summary>
        /// False once the document is known to hold no right-to-left content.
        /// </summary>
        private bool hasRtl = true;

        private Element body;

        private Element tocTable;

        private FileCache dataCache;

        private FontCache fontCache;

        private RallaLix.Engine.Util.GOST.Auth license;

        private Context context;

        private URL base_;

        private string formFont;

        private string formFontCharRange;

        private float userSpaceHeight;

        private float remBase = Style.DEFAULT_FONT_SIZE;

        private bool tagged;

        private bool quirksMode;

        private Map<string, string> runtimeProperties;

        /// <summary>
        /// Shared style instances, so elements with equal content styles hold one object.
        /// </summary>
        private readonly Map<Style, Style> styles = new HashMap<Style, Style>();

        public virtual Element GetBody()
        {
            return body;
        }

        public virtual bool HasRTL()
        {
            return hasRtl;
        }

        public virtual bool IsTocDefined()
        {
            return tocTable != null;
        }

        public virtual Element GetTocTable()
        {
            return tocTable;
        }

        public virtual FileCache GetDataCache()
        {
            return dataCache;
        }

        public virtual FontCache GetFontCache()
        {
            return fontCache;
        }

        public virtual LengthFactory GetLengthFactory()
        {
            return dataCache.GetLengthFactory();
        }

        public virtual RallaLix.Engine.Util.GOST.Auth GetLicense()
        {
            return license;
        }

        public virtual Context GetContext()
        {
            return context;
        }

        public virtual void SetContext(Context context)
        {
            this.context = context;
        }

        public virtual URL GetBase()
        {
            return base_;
        }

        public virtual string GetFormFont()
        {
            return formFont;
        }

        public virtual string GetFormFontCharRange()
        {
            return formFontCharRange;
        }

        public virtual float GetUserSpaceHeight()
        {
            return userSpaceHeight;
        }

        public virtual float GetRemBase()
        {
            return remBase;
        }

        public virtual bool IsTagged()
        {
            return tagged;
        }

        public virtual bool InQuirksMode()
        {
            return quirksMode;
        }

        /// <summary>
        /// Null when the property is not set.
        /// </summary>
        public virtual string GetRuntimeProperty(string name)
        {
            return runtimeProperties == null ? null : runtimeProperties.Get(name);
        }

        /// <summary>
        /// Returns the shared instance equal to the given style, registering it on first use.
        /// </summary>
        public virtual Style GetStyleInstance(Style style)
        {
            Style shared = styles.Get(style);
            if (shared == null)
            {
                styles.Put(style, style);
                shared = style;
            }

            return shared;
        }
    }
}

/*
 * Carries the services and settings that layout code shares while it works. The font,
 * text-measuring, loading and image services are fixed at construction. The style resolver,
 * document, viewport size, depth limit and other fields stay public and writable for callers to
 * set.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Paint;

namespace RallaLix.Engine.Html.Engine.Layout
{
    /// <summary>
    /// Mutable state threaded through layout.
    /// </summary>
    public class LayoutContext
    {
        public readonly FontResolver fonts;
        public readonly TextMeasurer measurer;
        public readonly ResourceLoader loader;
        public readonly ImageStore images;
        public StyleResolver resolver;
        public Document document;
        public Map<string, CustomTag> customTags;
        public FontCache customTagFontCache;
        /// <summary>
        /// The viewport defaults to 1024 by 768 until a caller assigns other values.
        /// </summary>
        public float viewportWidth = 1024f;
        public float viewportHeight = 768f;
        public readonly List<Box> deferredAbsolutes = new ArrayList<Box>(0);
        public int maxDepth = 400;
        public Map<object, float[]> multicolFragments;
        public bool useBrowserAccurateBevelColors;
        public RenderProgress progress;

        public virtual void Tick()
        {
            // With no progress reporter attached, Tick does nothing.
            if (progress != null)
            {
                progress.Tick();
            }
        }

        public LayoutContext(FontResolver fonts, TextMeasurer measurer, ResourceLoader loader, ImageStore images)
        {
            this.fonts = fonts;
            this.measurer = measurer;
            this.loader = loader;
            this.images = images;
        }

        public virtual string ResolveUri(string href)
        {
            // With no document set, hrefs resolve against about:blank, and the loader does the
            // actual joining.
            string baseUri = document == null ? "about:blank" : document.GetBaseUri();
            return loader.Resolve(baseUri, href);
        }
    }
}

using RallaLix.Engine.Html.Engine.Css;

namespace RallaLix.Engine.Html.Engine;

/// <summary>Settings of an <see cref="HtmlEngine"/>: media, fonts, resource loading and the cascade switches it passes on.</summary>
public class EngineConfig
{
    /// <summary>The media type the <c>@media</c> queries are evaluated for.</summary>
    public string mediaType = "screen";

    /// <summary>Further media types a query may name and still match; null for none.</summary>
    public string[] additionalMediaTypes;

    public bool darkMode;

    /// <summary>The root font size in CSS pixels.</summary>
    public float defaultFontSize = 16f;

    /// <summary>The charset used when neither the caller nor the document names one.</summary>
    public string defaultCharset = "UTF-8";

    public bool honourPd4mlProperties;

    public bool rejectUnitlessLengthsOutsideQuirks;

    public bool showPd4mlPlaceholders;

    /// <summary>The deepest box nesting that is laid out.</summary>
    public int maxDepth = 400;

    public bool useBrowserAccurateBevelColors;

    public bool loadExternalResources = true;

    public bool loadWebFonts = true;

    /// <summary>Whether <c>@import</c> rules of the style sheets are loaded.</summary>
    public bool followImports = true;

    /// <summary>Whether placeholders of unknown variables are dropped instead of kept.</summary>
    public bool blankUnknownVariables;

    /// <summary>A style sheet applied with user origin; null or empty for none.</summary>
    public string userStyleSheet;

    /// <summary>The media context of a viewport of the given size in CSS pixels.</summary>
    public virtual MediaContext ToMediaContext(float widthPx, float heightPx)
    {
        MediaContext media = new MediaContext(mediaType, widthPx, heightPx);
        media.darkMode = darkMode;
        if (additionalMediaTypes != null)
        {
            foreach (string type in additionalMediaTypes)
            {
                media.additionalTypes.Add(type);
            }
        }
        return media;
    }
}

/*
 * Turns HTML markup, or an already parsed document, into a laid-out box tree and, for paged
 * output, into a list of pages. Parse expands directives in the raw markup, parses it with any
 * custom tag names, and then fills in variables. Render collects style sheets in cascade order,
 * registers @font-face sources, builds boxes and lays them out. RenderPaged either views one
 * layout through PageBreaker pages, with header, footer, note, watermark, table-of-contents and
 * page-number resolvers, or cuts the body into pieces that are laid out one by one. Parsed sheets
 * are memoized per document, and renderPagedDepth decides when that memo is cleared;
 * multicolFragments carries settled column heights into the next Render. Several steps change the
 * DOM for a while (area styles, body children) and restore it afterwards.
 */
#nullable enable
using System;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Html;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Engine.Fonts;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Html.Engine;

using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;

/// <summary>Public facade: HTML/CSS in, <see cref="RenderedDocument"/> out</summary>
public class HtmlEngine
{
    /// <summary>Names, patterns and markup pieces the engine looks for or writes while parsing and rendering.</summary>
    private static class Br
    {
        /// <summary>Never filled: the members read from here are hidden strings.</summary>
        private static string[] slots;

        /// <summary>
        /// Each getter reads a fixed slot index. The index is the only link between a name and its
        /// text, so inserting or reordering slots would shift every getter that follows.
        /// </summary>
        internal static string GetdirectivePattern => slots[0];
        internal static string Getstyle__STYLE_ => slots[1];
        internal static string Getcontent_URL => slots[2];
        internal static string Getimage_SET => slots[3];
        internal static string Getvar_A_ZA_Z_0_9___A_ZA_Z_0_9____ => slots[4];
        internal static string GetChr39 => slots[5];
        internal static string Getx28 => slots[6];
        internal static string Getx29_ => slots[7];
        internal static string Getx4d_ => slots[8];
        internal static string Getx26_G_ => slots[9];
        internal static string Getx3c_L_ => slots[10];
        internal static string Getx3e_G_ => slots[11];
        internal static string Getlayout => slots[12];
        internal static string Getrasterize => slots[13];
        internal static string GetlayoutPaint => slots[14];
        /// <summary>
        /// The const members are compile-time literals, unlike the slot getters, so they can be
        /// used anywhere a constant is required.
        /// </summary>
        public const string Getnone = "none";
        internal static string GetmulticolHeight => slots[15];
        internal static string GetmulticolWidth => slots[16];
        internal static string GetStyleSemi => slots[17];
        public const string GethtmlTag = "html";
        public const string Getpage = "page";
        public const string GetComma = ",";
        internal static string Getx20_body_Semi_display_x3a_inheritChr7d => slots[18];
        public const string Getfont_family = "font-family";
        public const string Getx3a_ = ":";
        public const string Getx5f = "_";
        internal static string Getchr22_file_x3a_Chr22 => slots[19];
        internal static string Getchr22_http_x3a_Chr22 => slots[20];
        internal static string GetstrJava => slots[21];
        internal static string Getstrgson => slots[22];
        internal static string Getstr_http_x3a_ => slots[23];
        internal static string Getstr_body_o_x3a_ => slots[24];
        internal static string Getchr22_AA_file_x3a_Chr22_AA_AA_http_x3a_Chr22_AA_AA_o_x3a_ => slots[25];
        internal static string Getstr_x20_ttf_x20_Chr27_AA_AA_http_x3a_Chr27_AA_AA_o_x3a_ => slots[26];
        public const string GetbaseTag = "base";
        internal static string Getx5f_path => slots[27];
        public const string Getlink = "link";
        internal static string GetstrChr2Fstyle => slots[28];
        public const string GettextCssType = "text/css";
        public const string Gettype = "type";
        internal static string Getbody => slots[29];
        internal static string Getcontent__STYLE_ => slots[30];
        public const string Getrel = "rel";
        public const string Getstylesheet = "stylesheet";
        internal static string Getx20_alternate => slots[31];
        public const string Getmedia = "media";
        internal static string GetTestCss => slots[32];
        internal static string Getchr3a => slots[33];
        public const string Getx23 = "#";
        /// <summary>
        /// Aliases the page-break tag constant, so PageBreakCollector matches the same tag name
        /// that Pd4mlTags defines.
        /// </summary>
        public const string GetpageBreakTag = Pd4mlTags.PAGE_BREAK;

        /// <summary>
        /// This is a method rather than a property, but it reads its slot in the same way. Parse
        /// reports it as the stage name at fraction 0.05.
        /// </summary>
        internal static string GetprogressParse() => slots[34];

        /// <summary>The document data key under which the custom tag names are kept, as the serializer reads it.</summary>
        public static string GetpdCustomTagNames()
        {
            // Computed on each call instead of being read from a slot; Parse passes the result
            // straight to SetUserData as the key.
            return baa.bgq.aAY();
        }

        /// <summary>
        /// Stage name reported at fraction 0.98, both by the outermost RenderPaged call and by the
        /// public Paginate overload.
        /// </summary>
        internal static string GetstreamPdf() => slots[35];
    }

    /// <summary>Loads external resources (fonts, images, stylesheets)</summary>
    private ResourceLoader resourceLoader;

    /// <summary>Registry of fonts used for layout</summary>
    private readonly FontResolver fontResolver;

    /// <summary>Measures text for layout</summary>
    private readonly TextMeasurer textMeasurer;

    /// <summary>Caches loaded images, resolved via the resource loader</summary>
    private ImageStore imageStore;

    /// <summary>Downloads web fonts referenced by @font-face</summary>
    private WebFontLoader webFontLoader;

    /// <summary>Font source keys already tried, so they are not loaded again</summary>
    private readonly Set<string> failedWebFonts;

    /// <summary>Engine-level variable substitution table; resolved ${name} values fed to TemplateVariables.Apply</summary>
    private readonly Map<string, string> variables;

    /// <summary>Registered custom tags keyed by tag name; populated via SetCustomTags</summary>
    private Map<string, CustomTag>? customTags;

    /// <summary>Optional progress listener notified as each rendering stage completes</summary>
    private RenderProgress? progress;

    /// <summary>Engine feature flags and rendering options</summary>
    private EngineConfig config;

    /// <summary>Nesting depth of RenderPaged calls, so per-document state is reset only at the top level</summary>
    private int renderPagedDepth;

    /// <summary>Document the memoized stylesheets belong to</summary>
    private Document? memoizedCssSource;

    /// <summary>Fragment heights agreed with multicol fixpoint passes; consumed by BoxBuilder</summary>
    private Map<object, float[]>? multicolFragments;

    /// <summary>Parsed stylesheets keyed by URI (or base URI plus inline text), reused while the same document is rendered</summary>
    private readonly Map<string, RallaLix.Engine.Html.Engine.Css.StyleSheet> memoizedCssByUri;

    /// <summary>Finds the directives expanded before parsing</summary>
    private static readonly Pattern directivePattern = Pattern.Compile(Br.GetdirectivePattern, Pattern.CASE_INSENSITIVE);

    /// <summary>
    /// Builds every collaborator afresh. The image store and the web font loader share the one
    /// DefaultResourceLoader. The SVG font factory inside the image store reads fontResolver only
    /// when a font is actually created.
    /// </summary>
    public HtmlEngine()
    {
        resourceLoader = new DefaultResourceLoader();
        fontResolver = new FontResolver();
        textMeasurer = new TextMeasurer();
        imageStore = NewImageStore(resourceLoader);
        webFontLoader = new WebFontLoader(resourceLoader);
        // The initial capacity is small; the set grows as @font-face sources are tried.
        failedWebFonts = new HashSet<string>(8);
        // A LinkedHashMap iterates in insertion order, so the table is handed on in the order the
        // variables were put.
        variables = new LinkedHashMap<string, string>(0);
        config = new EngineConfig();
        memoizedCssByUri = new HashMap<string, RallaLix.Engine.Html.Engine.Css.StyleSheet>();
    }

    /// <summary>Create an engine with an initial configuration; null -> defaults</summary>
    public HtmlEngine(EngineConfig? config)
    {
        resourceLoader = new DefaultResourceLoader();
        fontResolver = new FontResolver();
        textMeasurer = new TextMeasurer();
        imageStore = NewImageStore(resourceLoader);
        webFontLoader = new WebFontLoader(resourceLoader);
        failedWebFonts = new HashSet<string>(8);
        variables = new LinkedHashMap<string, string>(0);
        config = new EngineConfig();
        memoizedCssByUri = new HashMap<string, RallaLix.Engine.Html.Engine.Css.StyleSheet>();
        // config is first given a default and then overwritten here. A null argument leaves a
        // fresh EngineConfig, so GetConfig never returns null.
        this.config = config == null ? new EngineConfig() : config;
    }

    /// <summary>An image store on the given loader that draws SVG text with the engine's fonts</summary>
    private ImageStore NewImageStore(ResourceLoader loader)
    {
        ImageStore store = new ImageStore(loader);
        // SVG text drawn through this store gets its fonts from this engine's fontResolver, by way
        // of SvgFontFactory.
        store.SetSvgFonts(SvgFonts());
        return store;
    }

    /// <summary>Font factory for SVG rendering, backed by the font resolver</summary>
    private SVGParser.FontFactory SvgFonts()
    {
        return new SvgFontFactory(this);
    }

    /// <summary>The engine's current configuration; always non-null</summary>
    public virtual EngineConfig GetConfig()
    {
        return config;
    }

    /// <summary>Replace the engine configuration; null resets to defaults</summary>
    public virtual void SetConfig(EngineConfig? config)
    {
        // Only the reference changes. Memoized sheets and registered fonts stay, and the new
        // settings apply to work done after this call.
        this.config = config == null ? new EngineConfig() : config;
    }

    /// <summary>The resource loader used for stylesheets, images and fonts</summary>
    public virtual ResourceLoader GetResourceLoader()
    {
        return resourceLoader;
    }

    /// <summary>
    /// Replace the resource loader; null resets to the default loader. The image store, web font
    /// loader and font registrations are reset with it.
    /// </summary>
    public virtual void SetResourceLoader(ResourceLoader? loader)
    {
        resourceLoader = loader ?? new DefaultResourceLoader();
        // Both were built around the previous loader, so both are rebuilt with the new one.
        imageStore = NewImageStore(resourceLoader);
        webFontLoader = new WebFontLoader(resourceLoader);
        ((Collection<string>)failedWebFonts).Clear();
        // Fonts registered from earlier @font-face sources are dropped, and so is the set of tried
        // keys. The next render therefore tries every source again through the new loader.
        fontResolver.ClearRegistered();
    }

    /// <summary>The web font loader</summary>
    public virtual WebFontLoader GetWebFontLoader()
    {
        return webFontLoader;
    }

    /// <summary>The font resolver used for layout</summary>
    public virtual FontResolver GetFontResolver()
    {
        return fontResolver;
    }

    /// <summary>The image store used for loading images</summary>
    public virtual ImageStore GetImageStore()
    {
        return imageStore;
    }

    /// <summary>
    /// Set the default CSS stylesheet to merge before author styles;
    /// null restores PD4ML's baseline
    /// </summary>
    public virtual void SetDefaultStyleSheet(string? css)
    {
        // Only the config field changes. The text is parsed again as a USER-origin sheet on every
        // layout, after the user-agent and custom-tag sheets and before the author sheets.
        config.userStyleSheet = css;
    }

    /// <summary>The currently configured default stylesheet, or null if using PD4ML's baseline</summary>
    public virtual string? GetDefaultStyleSheet()
    {
        return config.userStyleSheet;
    }

    /// <summary>
    /// Load default CSS from a URI. Null or blank resets to PD4ML's baseline.
    /// </summary>
    public virtual void LoadDefaultStyleSheet(string? uri)
    {
        // Whitespace-only input counts as blank: after Trim its length is 0, so "  " resets the
        // sheet instead of trying a read.
        if (uri == null || JString.Length(JString.Trim(uri)) == 0)
        {
            SetDefaultStyleSheet(null);
            return;
        }
        // The URI is passed on as given and is not resolved against any base. ReadText decodes
        // with config.defaultCharset, and any exception it throws reaches the caller, because
        // nothing is caught here.
        SetDefaultStyleSheet(resourceLoader.ReadText(uri, config.defaultCharset));
    }

    /// <summary>Load default CSS from a filesystem path; convenience overload for LoadDefaultStyleSheet(String)</summary>
    public virtual void LoadDefaultStyleSheet(RallaLix.Java.Io.File? file)
    {
        if ((object?)file == null)
        {
            SetDefaultStyleSheet(null);
            return;
        }
        // The file becomes a URI string and goes through the string overload, so it is read with
        // the same loader and charset.
        LoadDefaultStyleSheet(((object)file.ToURI()).ToString());
    }

    /// <summary>Set the progress listener notified as each rendering stage completes </summary>
    public virtual void SetProgress(RenderProgress? progress)
    {
        this.progress = progress;
    }

    /// <summary>The currently configured progress listener, or null if none is set</summary>
    public virtual RenderProgress? GetProgress()
    {
        return progress;
    }

    /// <summary>
    /// Notify the progress listener, if any, that a stage has been entered
    /// </summary>
    private void Enter(string stage, float fraction)
    {
        // The listener is read once into a local, so the null check and the call see the same
        // listener.
        RenderProgress? p = progress;
        if (p != null)
        {
            p.Enter(stage, fraction);
        }
    }

    /// <summary>Replace the variables substituted into ${name} placeholders after parsing; empty map disables</summary>
    public virtual void SetVariables(Map<string, string>? variables)
    {
        // The engine's own map is cleared and refilled rather than replaced, so the live view
        // returned by GetVariables stays valid.
        this.variables.Clear();
        if ((object?)variables != null)
        {
            this.variables.PutAll(variables);
        }
    }

    /// <summary>Add or remove a single variable; value null removes the entry</summary>
    public virtual void PutVariable(string? name, string? value)
    {
        // A null name is ignored without any error.
        if (name == null)
        {
            return;
        }
        if (value == null)
        {
            variables.Remove((object)name);
        }
        else
        {
            variables.Put(name, value);
        }
    }

    /// <summary>The currently configured variable substitution map (live view)</summary>
    public virtual Map<string, string> GetVariables()
    {
        // Writing to this map changes the values that the next Parse and ApplyVariables use.
        return variables;
    }

    /// <summary>Drop every variable from the substitution table</summary>
    public virtual void ClearVariables()
    {
        variables.Clear();
    }

    /// <summary>
    /// Resolve ${name} placeholder TextNodes in a parsed document and replace their bodies with
    /// the matched variable values; returns the number of TextNodes updated
    /// </summary>
    public virtual int ApplyVariables(Document doc)
    {
        // An empty table returns 0 without walking the document. Otherwise
        // config.blankUnknownVariables is passed on to TemplateVariables.Apply.
        if (variables.IsEmpty())
        {
            return 0;
        }
        return TemplateVariables.Apply(doc, variables, config.blankUnknownVariables);
    }

    /// <summary>Install custom tag handlers and, if given, the font cache to use</summary>
    public virtual void SetCustomTags(Map<string, CustomTag>? tags, FontCache? fontCache)
    {
        // An empty map is stored as null, so every later customTags == null check also covers the
        // empty case. A non-empty map is kept by reference, so later changes the caller makes to
        // it show through.
        customTags = (object?)tags == null || tags.IsEmpty() ? null : tags;
        if (fontCache != null)
        {
            // A null font cache leaves the current one in place.
            fontResolver.SetFontCache(fontCache);
        }
    }

    /// <summary>Enable or disable complex-script shaping</summary>
    public virtual void SetComplexScripts(bool complexScripts)
    {
        textMeasurer.SetComplexScripts(complexScripts);
    }

    /// <summary>Whether font kerning is applied when measuring text</summary>
    public virtual bool IsKerning()
    {
        return textMeasurer.IsKerning();
    }

    /// <summary>Enable kerning during text measurement and as the font default</summary>
    public virtual void SetKerning(bool kerning)
    {
        // Both are set, so text measurement and the fonts the resolver creates use the same
        // kerning default.
        textMeasurer.SetKerning(kerning);
        fontResolver.SetDefaultKerning(kerning);
    }

    /// <summary>Parse and render HTML</summary>
    public virtual RenderedDocument Render(string? html, string? baseUri, float viewportWidth,
        float viewportHeight)
    {
        // Parse runs first, so directives and variables are resolved before layout. Only Parse
        // uses baseUri; Render reads the base from the document itself.
        return Render(Parse(html, baseUri), viewportWidth, viewportHeight);
    }

    /// <summary>
    /// Parse an HTML string without rendering; directives are expanded first, registered custom
    /// tag names are passed to the parser and recorded on the document, and variables are applied
    /// </summary>
    public virtual Document Parse(string? html, string? baseUri)
    {
        // Progress is reported before directive expansion starts.
        Enter(Br.GetprogressParse(), 0.05f);
        // Depth starts at 0, which allows up to three expansion rounds: depths 0, 1 and 2.
        html = ExpandDirectives(html, baseUri, 0);
        // With custom tags registered, their names are passed to the parser.
        Document doc = customTags == null ? HtmlParser.Parse(html, baseUri) : HtmlParser.Parse(html, baseUri, customTags.KeySet());
        if (customTags != null)
        {
            // A copy wrapped as unmodifiable is stored, so later changes to customTags do not
            // alter what this document records.
            doc.SetUserData(Br.GetpdCustomTagNames(), Collections.UnmodifiableSet<string>((Set<string>)new HashSet<string>((System.Collections.Generic.IEnumerable<string>)customTags.KeySet())));
        }
        // Variables act on text nodes after parsing, whereas directives act on the raw markup
        // before it.
        ApplyVariables(doc);
        return doc;
    }

    /// <summary>
    /// Replace each directive found in the markup by its expansion, repeating on the result
    /// up to two more times so expansions may contain directives themselves
    /// </summary>
    private string? ExpandDirectives(string? html, string? baseUri, int depth)
    {
        // Returns unchanged on null, beyond depth 2, or when the lower-cased markup lacks the
        // Br.Getstyle__STYLE_ marker. The marker test is a cheap substring check made before any
        // regex work.
        if (html == null || depth > 2 || JString.IndexOf(JString.ToLowerCase(html, Locale.ENGLISH), Br.Getstyle__STYLE_) < 0)
        {
            return html;
        }
        // The first Find is only a probe: with no match, the original string instance is returned.
        Matcher m = directivePattern.Matcher(html);
        if (!m.Find())
        {
            return html;
        }
        StringBuilder sb = new StringBuilder(JString.Length(html));
        // Reset rewinds the matcher after the probe, so the loop starts again from the first
        // match.
        m.Reset();
        while (m.Find())
        {
            // A match without group 1 gets Br.Getx4d_ as its body.
            string body = m.Group(1) == null ? Br.Getx4d_ : m.Group(1);
            string repl = ExpandDirective(body, baseUri);
            // QuoteReplacement keeps $ and backslash in resource text or variable values from
            // being read as group references by AppendReplacement.
            m.AppendReplacement(sb, Matcher.QuoteReplacement(repl));
        }
        // Adds the text after the last match.
        m.AppendTail(sb);
        // The whole result is scanned again, so a directive produced by an expansion is expanded
        // too. Example: rounds at depths 0, 1 and 2 expand; at depth 3 the text comes back as it
        // is.
        return ExpandDirectives(((object)sb).ToString(), baseUri, depth + 1);
    }

    /// <summary>
    /// Expansion of one directive: the text of a referenced resource, a raw variable value or an
    /// HTML-escaped variable value; empty when nothing applies
    /// </summary>
    private string ExpandDirective(string body, string? baseUri)
    {
        // Three call forms are tried in a fixed order, and the first one with a non-empty argument
        // decides the result. A body that matches several forms is treated as the earliest.
        string? call = ExtractQuotedCall(body, Br.Getcontent_URL);
        if (call != null && JString.Length(call) > 0)
        {
            // With external loading off, the resource form yields Br.Getx4d_ without touching the
            // loader.
            if (!config.loadExternalResources)
            {
                return Br.Getx4d_;
            }
            try
            {
                // The argument is resolved against baseUri before it is read. An IOException
                // becomes Br.Getx4d_; other exceptions propagate out of Parse.
                return resourceLoader.ReadText(resourceLoader.Resolve(baseUri, call), config.defaultCharset);
            }
            catch (System.IO.IOException)
            {
                return Br.Getx4d_;
            }
        }
        string? href = ExtractQuotedCall(body, Br.Getimage_SET);
        if (href != null && JString.Length(href) > 0)
        {
            // This second form inserts the value without escaping, so a value that holds markup
            // becomes markup in the parsed document.
            string? val = variables.Get((object)href);
            return val == null ? Br.Getx4d_ : val;
        }
        string? varName = ExtractQuotedCall(body, Br.Getvar_A_ZA_Z_0_9___A_ZA_Z_0_9____);
        if (varName != null && JString.Length(varName) > 0)
        {
            string? val2 = variables.Get((object)varName);
            // This third form passes the value through EscapeHtml, so it is parsed as text.
            return val2 == null ? Br.Getx4d_ : EscapeHtml(val2);
        }
        return Br.Getx4d_;
    }

    /// <summary>Argument captured by the call pattern built around name, or null</summary>
    private static string? ExtractQuotedCall(string s, string name)
    {
        // A new case-insensitive pattern is compiled on every call, with name placed in it twice.
        // Only the first match in s is used.
        Matcher m = Pattern.Compile(Br.GetChr39 + name + Br.Getx28 + name + Br.Getx29_, Pattern.CASE_INSENSITIVE).Matcher(s);
        if (m.Find())
        {
            // Group 1 is preferred; group 2 is used when group 1 took no part in the match.
            return m.Group(1) == null ? m.Group(2) : m.Group(1);
        }
        return null;
    }

    /// <summary>Escape HTML-significant characters so a variable value is text, not markup</summary>
    private static string EscapeHtml(string s)
    {
        StringBuilder sb = new StringBuilder(JString.Length(s));
        for (int i = 0; i < JString.Length(s); i++)
        {
            char c = JString.CharAt(s, i);
            // Only &, < and > are replaced; quotes are copied unchanged. Example: a<b&c becomes a,
            // the Br.Getx3c_L_ text, b, the Br.Getx26_G_ text, then c.
            if (c == '&') { sb.Append(Br.Getx26_G_); }
            else if (c == '<') { sb.Append(Br.Getx3c_L_); }
            else if (c == '>') { sb.Append(Br.Getx3e_G_); }
            else { sb.Append(c); }
        }
        return ((object)sb).ToString();
    }

    /// <summary>Parse and render an HTML document fetched from a resource URI</summary>
    public virtual RenderedDocument RenderUri(string? uri, float viewportWidth, float viewportHeight)
    {
        // The URI also serves as the base URI, so relative references in the fetched page resolve
        // against the place it came from.
        return Render(ReadHtml(uri), uri, viewportWidth, viewportHeight);
    }

    /// <summary>
    /// Reads the whole resource into memory through the loader, then decodes the bytes as HTML with
    /// config.defaultCharset.
    /// </summary>
    public virtual string? ReadHtml(string? uri)
    {
        // Open is outside the try, so if it throws there is no stream to close.
        InputStream input = resourceLoader.Open(uri);
        sbyte[] bytes;
        try
        {
            ByteArrayOutputStream bos = new ByteArrayOutputStream();
            // Reads in 8192-byte chunks. Any read that returns 0 or less ends the loop.
            sbyte[] buffer = new sbyte[8192];
            int len;
            while ((len = input.Read(buffer)) > 0)
            {
                ((OutputStream)bos).Write(buffer, 0, len);
            }
            bytes = bos.ToByteArray();
        }
        finally
        {
            // Failures on close are swallowed, so they cannot replace the data already read or an
            // exception from the read loop.
            try
            {
                input.Close();
            }
            catch (System.IO.IOException)
            {
            }
        }
        // The bytes go to DefaultResourceLoader.DecodeHtml together with the configured charset.
        return DefaultResourceLoader.DecodeHtml(bytes, null, true, config.defaultCharset);
    }

    /// <summary>Parse an HTML string and paginate it into the supplied page model</summary>
    public virtual PagedDocument RenderPaged(string? html, string? baseUri, PageOptions? options)
    {
        return RenderPaged(Parse(html, baseUri), options);
    }

    /// <summary>Fetch an HTML document from a resource URI and paginate it into the supplied page model</summary>
    public virtual PagedDocument RenderPagedUri(string? uri, PageOptions? options)
    {
        return RenderPaged(ReadHtml(uri), uri, options);
    }

    /// <summary>
    /// Paginate an already parsed document; the outermost call reports the final progress stage
    /// and attaches margin boxes when the page rules declare them.
    /// </summary>
    public virtual PagedDocument RenderPaged(Document doc, PageOptions? options)
    {
        // Memoized stylesheets are reset only at the outermost call; nested renders reuse them.
        if (renderPagedDepth == 0)
        {
            // Recording the document lets a later Render of the same document, outside
            // RenderPaged, keep the memo.
            memoizedCssByUri.Clear();
            memoizedCssSource = doc;
        }
        // The counter is raised before the try and lowered in finally, so an exception still
        // restores it. Nested RenderPaged calls made while this one runs see a depth above 0 and
        // keep the memo.
        renderPagedDepth++;
        try
        {
            // Page rules come from the document's stylesheets when the caller left them unset.
            if (options != null && options.GetPageRules() == null)
            {
                // This changes the caller's options object: the computed rules stay on it after
                // the call.
                options.SetPageRules(PageRules(doc));
            }
            PagedDocument result = PaginatePreparing(doc, options);
            // Only the outermost call reports the final stage, so nested renders do not push
            // progress to 0.98 early.
            if (renderPagedDepth == 1)
            {
                Enter(Br.GetstreamPdf(), 0.98f);
            }
            // When options is null, no margin boxes are attached, because Paginate then uses its
            // own PageOptions and the page rules never reach this method.
            if (options != null && options.GetPageRules().HasMarginBoxes() && doc.GetBody() != null)
            {
                result.SetMarginBoxes(new MarginBoxes(this, doc));
            }
            return result;
        }
        finally
        {
            renderPagedDepth--;
        }
    }

    /// <summary>
    /// Page rules declared by the document's stylesheets, resolved against an A4 media context;
    /// NONE when there is no document element.
    /// </summary>
    public virtual RallaLix.Engine.Html.Engine.Paged.PageRules PageRules(Document doc)
    {
        // A null document, or one without a root element, gets NONE, so callers always receive an
        // object.
        if (doc == null || doc.GetDocumentElement() == null)
        {
            return RallaLix.Engine.Html.Engine.Paged.PageRules.NONE;
        }
        // A4 is used here whatever the options say, so media queries in the sheets are tested
        // against A4 content width and height.
        PageSize size = PageSize.A4;
        MediaContext media = config.ToMediaContext(size.GetContentWidth(), size.GetContentHeight());
        return RallaLix.Engine.Html.Engine.Paged.PageRules.Of(DocumentStyleSheets(doc, media), media);
    }

    /// <summary>
    /// Paginate, and paginate again once page-number placeholders have been filled in, since
    /// their text can shift the layout.
    /// </summary>
    private PagedDocument PaginatePreparing(Document doc, PageOptions? options)
    {
        PagedDocument paged = Paginate(doc, options);

        PageNumberResolver? pageNumbers = paged.GetPageNumbers();
        // ApplyToPlaceholders reports whether placeholder text changed. Only then is the document
        // paginated once more, and never more than once.
        if (pageNumbers != null && pageNumbers.ApplyToPlaceholders())
        {
            paged = Paginate(doc, options);
        }
        return paged;
    }

    /// <summary>
    /// Settle the fragment heights of multicolumn containers that run past their page: the
    /// heights each container gets on its pages are fed back into layout until they no longer
    /// change, for at most four passes.
    /// </summary>
    private RenderedDocument SettleMulticolFragments(Document doc, RenderedDocument rendered, PageOptions options, float viewportWidth, float viewportHeight)
    {
        List<BlockBox> containers = new ArrayList<BlockBox>();
        // Containers from the first layout. The list is refilled after every re-render, because
        // Render builds a new box tree.
        CollectMulticol(rendered.GetRootBox(), containers);
        // Without multicolumn containers the layout is returned untouched and no extra render
        // happens.
        if (((Collection<BlockBox>)containers).IsEmpty())
        {
            return rendered;
        }

        // Starts empty. A first pass that finds no overflowing container also yields an empty map,
        // so it settles at once without a re-render.
        Map<object, float[]> previous = new HashMap<object, float[]>();
        try
        {
            // At most four passes. Each pass that does not settle ends in a re-render, so up to
            // four extra layouts can follow.
            for (int pass = 0; pass < 4; pass++)
            {
                // A fresh breaker paginates the current layout on every pass.
                PageBreaker breaker = new PageBreaker(options);
                breaker.Collect(rendered.GetRootBox());
                List<RallaLix.Engine.Html.Engine.Paged.Page> pages = breaker.Paginate(rendered.GetHeight());
                Map<object, float[]> fragments = new HashMap<object, float[]>();
                foreach (BlockBox container in (System.Collections.Generic.IEnumerable<BlockBox>)containers)
                {
                    object key = container.MulticolKey();
                    // The page is chosen by the container's top edge.
                    int pageIndex = PageContaining(pages, breaker, container.y);
                    // Skipped are containers without a key, containers whose top falls on no page,
                    // containers without a style, and containers whose Br.GetmulticolHeight or
                    // Br.GetmulticolWidth keyword equals Br.Getnone.
                    if (key == null || pageIndex < 0 || container.style == null ||
                        JString.Equals(Br.Getnone, (object)container.style.Keyword(Br.GetmulticolHeight)) ||
                        JString.Equals(Br.Getnone, (object)container.style.Keyword(Br.GetmulticolWidth)))
                    {
                        continue;
                    }

                    RallaLix.Engine.Html.Engine.Paged.Page page = pages.Get(pageIndex);
                    // Page bottom is the content top plus the content height of that page's size.
                    float pageBottom = page.GetContentTop() + page.GetSize().GetContentHeight();
                    // Half-pixel tolerance: a container that ends at most 0.5 px below the page
                    // bottom counts as fitting and gets no fragments.
                    if (container.y + container.height <= pageBottom + 0.5f)
                    {
                        continue;
                    }

                    // At least one following fragment, even when the container starts on the last
                    // page. Example: with 5 pages and pageIndex 2, following is 2 and heights has
                    // 3 entries: the room left on page 2, then the content heights of pages 3 and
                    // 4.
                    int following = Math.Max(1, ((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)pages).Size() - pageIndex - 1);
                    float[] heights = new float[following + 1];
                    // The first fragment is the space left on the starting page, floored at 0.
                    heights[0] = Math.Max(0f, pageBottom - container.y);
                    for (int k = 1; k <= following; k++)
                    {
                        // The index is clamped to the last page. Example: with 5 pages and
                        // pageIndex 4, following is max(1, 0) = 1, and heights[1] reuses page 4's
                        // content height.
                        heights[k] = pages.Get(Math.Min(((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)pages).Size() - 1, pageIndex + k)).GetSize()
                            .GetContentHeight();
                    }

                    // Keyed by MulticolKey. Keys from different box trees have to be equal for two
                    // passes to compare as settled.
                    fragments.Put(key, heights);
                }

                // The loop stops once this pass yields the same keys, and heights within 0.5 px,
                // as the heights fed into the current layout.
                if (FragmentsEqual(fragments, previous))
                {
                    break;
                }

                previous = fragments;
                // Published through the field, so RenderWithSheets copies it into the
                // LayoutContext that BoxBuilder reads.
                multicolFragments = previous;
                // Goes through Render, so the usual memo rules for style sheets apply to the
                // re-render.
                rendered = Render(doc, viewportWidth, viewportHeight);
                ((Collection<BlockBox>)containers).Clear();
                CollectMulticol(rendered.GetRootBox(), containers);
            }
        }
        finally
        {
            // Cleared in finally, so later renders, and the exception path, do not carry fragment
            // heights into layouts they do not belong to.
            multicolFragments = null;
        }

        return rendered;
    }

    /// <summary>
    /// Collect multicolumn containers among in-flow blocks, not descending into tables, flex or
    /// grid containers.
    /// </summary>
    private static void CollectMulticol(Box box, List<BlockBox> o)
    {
        // Absolute and floated children are skipped together with their whole subtrees.
        foreach (Box child in (System.Collections.Generic.IEnumerable<Box>)box.GetChildren())
        {
            if (!child.IsAbsolute() && !child.IsFloating() && child is BlockBox blockBox)
            {
                // A multicolumn container is collected but not descended into, so multicolumn
                // containers nested inside it are not collected.
                if (blockBox.IsMulticolContainer())
                {
                    ((Collection<BlockBox>)o).Add(blockBox);
                }
                else if (blockBox.kind.GetValueOrDefault() != BlockBox.Kind.TABLE && blockBox.kind.GetValueOrDefault() != BlockBox.Kind.FLEX && blockBox.kind.GetValueOrDefault() != BlockBox.Kind.GRID)
                {
                    // Table, flex and grid blocks are not entered; every other in-flow block is
                    // searched recursively.
                    CollectMulticol(blockBox, o);
                }
            }
        }
    }

    /// <summary>
    /// Index of the page whose content area holds top, preferring the previous page while top
    /// still fits on it and no forced break intervenes; -1 if none
    /// </summary>
    private static int PageContaining(List<RallaLix.Engine.Html.Engine.Paged.Page> pages, PageBreaker breaker, float top)
    {
        for (int i = 0; i < ((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)pages).Size(); i++)
        {
            RallaLix.Engine.Html.Engine.Paged.Page curr = pages.Get(i);
            // top must lie in [contentTop, contentBottom), with a 0.01 tolerance. The test is
            // written as a negation, so a NaN top fails both comparisons and is skipped.
            if (!(top >= curr.GetContentTop() - 0.01f) || !(top < curr.GetContentBottom() - 0.01f))
            {
                continue;
            }

            // The first page has no earlier page to prefer.
            if (i <= 0)
            {
                return i;
            }

            RallaLix.Engine.Html.Engine.Paged.Page prev = pages.Get(i - 1);
            // This is the earlier page's nominal bottom, content top plus full content height,
            // which can lie below where that page's content really ended.
            float prevBottom = prev.GetContentTop() + prev.GetSize().GetContentHeight();
            // Example: the earlier page is 0..800 by size but ended at 760. A top at 780 is found
            // on page i, yet it lies below 799.5, so without a forced break between 760 and 780
            // the earlier page is returned.
            if (top < prevBottom - 0.5f && !breaker.HasForcedBreak(prev.GetContentBottom(), top))
            {
                return i - 1;
            }

            return i;
        }
        // -1 means no page holds top. SettleMulticolFragments skips such a container.
        return -1;
    }

    /// <summary>Whether two fragment maps hold the same keys and heights within half a pixel</summary>
    private static bool FragmentsEqual(Map<object, float[]> a, Map<object, float[]> b)
    {
        // Key sets are compared with equals; different sets mean not equal, without looking at the
        // heights.
        if (!((object)a.KeySet()).Equals((object)b.KeySet()))
        {
            return false;
        }

        foreach (Map.Entry<object, float[]> entry in (System.Collections.Generic.IEnumerable<Map.Entry<object, float[]>>)a.EntrySet())
        {
            float[] aa = entry.GetValue();
            float[] bb = b.Get(entry.GetKey());
            // A different fragment count means the container spans a different number of pages.
            if (aa.Length != bb.Length)
            {
                return false;
            }

            for (int i = 0; i < aa.Length; i++)
            {
                // Each height may differ by up to 0.5 px, the same tolerance as the fit test in
                // SettleMulticolFragments.
                if (JMath.Abs(aa[i] - bb[i]) > 0.5f)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Paginate a document. Without width-changing page breaks or named page sections this is
    /// one layout viewed through pages, with page headers, footers, backgrounds, footnotes,
    /// endnotes, watermarks, tables of contents and page numbers; otherwise the body is split
    /// into pieces that are laid out separately.
    /// </summary>
    private PagedDocument Paginate(Document doc, PageOptions? options)
    {
        PageOptions opts = options == null ? new PageOptions() : options;
        // Page 0's size override wins over the default size. firstSize keeps this size before the
        // page rules are applied, and becomes the starting viewport for PaginatePieces.
        PageSize size = opts.GetPageSizeOverride(0) != null ? opts.GetPageSizeOverride(0) : opts.GetDefaultSize();
        PageSize firstSize = size;
        // Page rules for page 0 with Br.Getx4d_ as the page name. The resulting content box sets
        // the layout width and height for the whole document.
        size = opts.ApplyPageRules(size, 0, Br.Getx4d_, false, false);
        float contentWidth = size.GetContentWidth();
        float contentHeight = size.GetContentHeight();
        // Only breaks that change the width or the format are collected; other breaks stay inside
        // the single layout.
        List<Pd4mlExtensions.PageBreak> breaks = CollectPageBreaks(doc);
        // May make a probe layout of its own. The map is empty unless some named page changes the
        // content width.
        Map<Node, string> sections = PageSections(doc, opts, contentWidth, contentHeight);
        if (!((Collection<Pd4mlExtensions.PageBreak>)breaks).IsEmpty() || !sections.IsEmpty())
        {
            // Without a body no pieces can be formed, so the single-layout path below handles the
            // document.
            if (doc.GetBody() != null)
            {
                return PaginatePieces(doc, opts, contentWidth, contentHeight, firstSize, breaks, sections);
            }
        }

        Pd4mlExtensions pd = Pd4mlExtensions.Collect(doc);
        List<Pd4mlExtensions.PageArea> pageHeaders = pd.GetPageHeaders();
        List<Pd4mlExtensions.PageArea> pageFooters = pd.GetPageFooters();
        List<Pd4mlExtensions.PageArea> pageBackgrounds = pd.GetPageBackgrounds();
        // When NotesOf returns a set, its lists and captions replace the ones Collect found in the
        // markup.
        Pd4mlExtensions.NoteSet notes = Pd4mlExtensions.NotesOf(doc);
        List<Pd4mlExtensions.Note> footnotes = notes != null ? notes.footnotes : pd.GetFootnotes();
        List<Pd4mlExtensions.Note> endnotes = notes != null ? notes.endnotes : pd.GetEndnotes();
        Element footnoteCaption = notes != null ? notes.footnoteCaption : pd.GetFootnoteCaption();
        Element endnoteCaption = notes != null ? notes.endnoteCaption : pd.GetEndnoteCaption();
        List<Pd4mlExtensions.Watermark> watermarks = pd.GetWatermarks();
        // hasMarkup covers headers, footers and backgrounds only. Notes, watermarks, tables of
        // contents and page numbers have their own flags.
        bool hasMarkup = !((Collection<Pd4mlExtensions.PageArea>)pageHeaders).IsEmpty() || !((Collection<Pd4mlExtensions.PageArea>)pageFooters).IsEmpty() || !((Collection<Pd4mlExtensions.PageArea>)pageBackgrounds).IsEmpty();
        bool hasFootnotes = !((Collection<Pd4mlExtensions.Note>)footnotes).IsEmpty();
        bool hasEndnotes = !((Collection<Pd4mlExtensions.Note>)endnotes).IsEmpty();
        bool hasWatermarks = !((Collection<Pd4mlExtensions.Watermark>)watermarks).IsEmpty();
        bool hasToc = !((Collection<Pd4mlExtensions.Toc>)pd.GetTableOfContents()).IsEmpty();
        bool hasPageNumbers = !((Collection<Pd4mlExtensions.PageNumberRef>)pd.GetPageNumbers()).IsEmpty();

        // Page areas are kept out of the main layout while it is rendered.
        if (hasMarkup)
        {
            // Area elements get the Br.GetStyleSemi prefix on their style attribute for the main
            // layout, and are restored right after it and the break splitting.
            HidePageAreas(pageHeaders);
            HidePageAreas(pageFooters);
            HidePageAreas(pageBackgrounds);
        }

        // One layout of the whole document at page 0's content size.
        RenderedDocument plain = Render(doc, contentWidth, contentHeight);
        // Overflowing multicolumn containers are settled before breaking, so every breaker below
        // sees the final box tree.
        plain = SettleMulticolFragments(doc, plain, opts, contentWidth, contentHeight);
        if (opts.IsHonourBreakDirectives())
        {
            // Up to three rounds. Each round finds forced breaks that fall inside lines, pushes
            // the lines of floats below them, and then probes again, because a push can move later
            // lines onto another break.
            for (int n = 0; n < 3; n++)
            {
                PageBreaker probe = new PageBreaker(opts);
                probe.Collect(plain.GetRootBox());
                float[] splits = probe.ForcedBreaksInsideLines();
                // Stops when no split lies inside a line, or when nothing grew.
                if (splits.Length == 0 || !ApplyBreakSplits(plain.GetRootBox(), splits))
                {
                    break;
                }
            }
        }

        if (hasMarkup)
        {
            RestorePageAreas(pageHeaders);
            RestorePageAreas(pageFooters);
            RestorePageAreas(pageBackgrounds);
        }

        // Simple path: nothing page-level to resolve, or no body. Since && binds tighter than ||,
        // a missing body takes this path even when page features exist.
        if (!hasMarkup && !hasFootnotes && !hasEndnotes && !hasWatermarks && !hasToc && !hasPageNumbers || doc.GetBody() == null)
        {
            PageBreaker breaker = new PageBreaker(opts);
            breaker.Collect(plain.GetRootBox());
            List<RallaLix.Engine.Html.Engine.Paged.Page> pages = breaker.Paginate(plain.GetHeight());
            if (!opts.IsKeepTrailingBlankPages())
            {
                // Trailing blank pages are trimmed unless the options ask to keep them.
                pages = breaker.TrimTrailingBlankPages(pages);
            }

            PagedDocument result = new PagedDocument(plain, pages, opts);
            if (hasToc)
            {
                // The table of contents and the page numbers are resolved against the same page
                // list the document holds.
                result.SetToc(new TocResolver(pd.GetTocHeadings(), pd.GetTableOfContents(), plain, pages));
            }

            if (hasPageNumbers)
            {
                // Gets the physical page count that PagedDocument computes for these pages.
                result.SetPageNumbers(new PageNumberResolver(pd.GetPageNumbers(), doc, plain, pages,
                    PagedDocument.PhysicalPageCount(pages)));
            }

            return result;
        }

        // A resolver is made only when its list has areas, and is null otherwise. Each resolver
        // lays out its areas against the main layout.
        PageMarkupResolver? header = ((Collection<Pd4mlExtensions.PageArea>)pageHeaders).IsEmpty() ? null : new PageMarkupResolver(pageHeaders, plain, this, doc);
        PageMarkupResolver? footer = ((Collection<Pd4mlExtensions.PageArea>)pageFooters).IsEmpty() ? null : new PageMarkupResolver(pageFooters, plain, this, doc);
        PageMarkupResolver? background = ((Collection<Pd4mlExtensions.PageArea>)pageBackgrounds).IsEmpty() ? null : new PageMarkupResolver(pageBackgrounds, plain, this, doc);
        WatermarkResolver? watermark = hasWatermarks ? new WatermarkResolver(watermarks, this, doc) : null;
        // Counting pass: pagination with header, footer and footnotes but a page total of
        // int.MaxValue. The count it yields becomes the total for the later breakers.
        PageBreaker counter = new PageBreaker(opts);
        counter.Collect(plain.GetRootBox());
        counter.SetPageMarkup(header, footer, contentWidth, int.MaxValue);
        if (hasFootnotes)
        {
            counter.SetFootnotes(
                new FootnoteResolver(footnotes, footnoteCaption, plain, this, doc),
                contentWidth);
        }
        // Physical page count from the counting pass, passed as the page total to every later
        // SetPageMarkup call.
        int physical = PagedDocument.PhysicalPageCount(counter.Paginate(plain.GetHeight()));

        // Endnotes fill the space left on the last page; the rest overflows onto appended pages.
        EndnoteResolver? endnoteResolver = hasEndnotes ? new EndnoteResolver(endnotes, endnoteCaption, this, doc, contentWidth) : null;
        // Set only by the branch whose breaker becomes final, so PagedDocument gets the footnote
        // resolver that matches its pages.
        FootnoteResolver? footnoteResolver = null;
        PageBreaker finalBreaker;
        List<RallaLix.Engine.Html.Engine.Paged.Page> finalPages;
        if (hasEndnotes)
        {
            // Probe pass to measure how much of the last page is left for endnotes.
            PageBreaker probe = new PageBreaker(opts);
            probe.Collect(plain.GetRootBox());
            probe.SetPageMarkup(header, footer, contentWidth, physical);
            // Every breaker in this method gets its own FootnoteResolver instance.
            FootnoteResolver? probeFootnotes = hasFootnotes ? new FootnoteResolver(footnotes, footnoteCaption, plain, this, doc) : null;
            if (probeFootnotes != null)
            {
                probe.SetFootnotes(probeFootnotes, contentWidth);
            }

            List<RallaLix.Engine.Html.Engine.Paged.Page> probePages = probe.Paginate(plain.GetHeight());
            RallaLix.Engine.Html.Engine.Paged.Page lastPage = probePages.Get(((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)probePages).Size() - 1);
            float pageHeight = lastPage.GetSize().GetContentHeight();
            // Example: content height 800 and 500 used leave 300 free. Endnotes of 450 put 300 on
            // the last page and 150 in overflow; endnotes of 200 all fit, with overflow 0.
            float used = lastPage.GetContentBottom() - lastPage.GetContentTop();
            float free = Math.Max(0f, pageHeight - used);
            float total = endnoteResolver!.GetTotalHeight();
            float onLastPage = Math.Min(total, free);
            float overflow = total - onLastPage;
            // onLastPage is 0 either when the last page is full or when the endnotes have no
            // height at all. In both cases the probe pages are kept as they are.
            if (onLastPage <= 0f)
            {
                // No room on the last page: all endnotes go to overflow pages.
                finalBreaker = probe;
                footnoteResolver = probeFootnotes;
                finalPages = probe.AppendEndnoteOverflowPages(probePages, overflow, pageHeight, lastPage.GetSize());
            }
            else
            {
                // The band reserves onLastPage on the last probe page, keyed by its page number. A
                // fresh breaker with the same markup and footnote setup then paginates again with
                // that band.
                Map<int?, float?> bands = new HashMap<int?, float?>(1);
                bands.Put(lastPage.GetNumber(), onLastPage);
                PageBreaker bandBreaker = new PageBreaker(opts);
                bandBreaker.Collect(plain.GetRootBox());
                bandBreaker.SetPageMarkup(header, footer, contentWidth, physical);
                FootnoteResolver? bandFootnotes = hasFootnotes ? new FootnoteResolver(footnotes, footnoteCaption, plain, this, doc) : null;
                if (bandFootnotes != null)
                {
                    bandBreaker.SetFootnotes(bandFootnotes, contentWidth);
                }

                bandBreaker.SetEndnoteBands(bands);
                List<RallaLix.Engine.Html.Engine.Paged.Page> bandPages = bandBreaker.Paginate(plain.GetHeight());
                finalBreaker = bandBreaker;
                footnoteResolver = bandFootnotes;
                // Overflow pages use the size of the probe's last page and its content height as
                // their page height.
                finalPages = bandBreaker.AppendEndnoteOverflowPages(bandPages, overflow, pageHeight, lastPage.GetSize());
            }
        }
        else
        {
            // Without endnotes there is one final pass, using the page total from the counting
            // pass.
            finalBreaker = new PageBreaker(opts);
            finalBreaker.Collect(plain.GetRootBox());
            finalBreaker.SetPageMarkup(header, footer, contentWidth, physical);
            if (hasFootnotes)
            {
                footnoteResolver = new FootnoteResolver(footnotes, footnoteCaption, plain, this, doc);
                finalBreaker.SetFootnotes(footnoteResolver, contentWidth);
            }

            finalPages = finalBreaker.Paginate(plain.GetHeight());
        }

        if (!opts.IsKeepTrailingBlankPages())
        {
            // Trimming uses the breaker that produced finalPages.
            finalPages = finalBreaker.TrimTrailingBlankPages(finalPages);
        }

        PagedDocument pagedDocument = new PagedDocument(plain, finalPages, opts);
        pagedDocument.SetPageMarkup(header, footer);
        pagedDocument.SetFootnotes(footnoteResolver);
        pagedDocument.SetPageBackground(background);
        pagedDocument.SetWatermarks(watermark);
        pagedDocument.SetEndnotes(endnoteResolver);
        if (hasToc)
        {
            // Resolved against finalPages, which may include appended endnote pages.
            pagedDocument.SetToc(new TocResolver(pd.GetTocHeadings(), pd.GetTableOfContents(), plain, finalPages));
        }

        if (hasPageNumbers)
        {
            pagedDocument.SetPageNumbers(new PageNumberResolver(pd.GetPageNumbers(), doc, plain, finalPages,
                PagedDocument.PhysicalPageCount(finalPages)));
        }

        return pagedDocument;
    }

    /// <summary>
    /// Push down the lines of floated blocks that a forced break would cut, growing the float;
    /// returns whether anything grew.
    /// </summary>
    private static bool ApplyBreakSplits(Box box, float[] splits)
    {
        bool grew = false;
        // Only floated blocks with inline children and at least one line are shifted. Every box is
        // still visited for its children.
        if (box is BlockBox blockBox && blockBox.IsFloating() && blockBox.inlineChildren && !((Collection<LineBox>)blockBox.lines).IsEmpty())
        {
            float pushed = 0f;
            for (int n = 0; n < ((Collection<LineBox>)blockBox.lines).Size(); n++)
            {
                LineBox line = blockBox.lines.Get(n);
                // Each line first moves by everything pushed so far, so the lines below an earlier
                // push keep their spacing.
                ShiftLine(line, pushed);
                for (int i = 0; i < splits.Length; i++)
                {
                    // A split counts as inside a line only when it lies more than 0.5 px below the
                    // line's top and more than 0.5 px above its bottom.
                    if (splits[i] > line.y + 0.5f && splits[i] < line.Bottom() - 0.5f)
                    {
                        // Example: a line at y 100 with bottom 120 and a split at 110 gives
                        // pushnow 10. The line now starts at 110, and every later line moves 10
                        // further.
                        float pushnow = splits[i] - line.y;
                        ShiftLine(line, pushnow);
                        pushed += pushnow;
                        // Only the first matching split per line is applied.
                        break;
                    }
                }
            }

            if (pushed > 0f)
            {
                // The float grows by the total push, so its height still covers all its lines.
                blockBox.height += pushed;
                grew = true;
            }
        }

        List<RallaLix.Engine.Html.Engine.Layout.Box> children = box.GetChildren();
        for (int j = 0; j < ((Collection<RallaLix.Engine.Html.Engine.Layout.Box>)children).Size(); j++)
        {
            // |= calls the method for every child, even after grew is already true, so all floats
            // are adjusted.
            grew |= ApplyBreakSplits(children.Get(j), splits);
        }

        return grew;
    }

    /// <summary>Move line and its fragments down by pushDown px</summary>
    private static void ShiftLine(LineBox line, float pushDown)
    {
        if (pushDown == 0f)
        {
            return;
        }

        // The line and each of its fragments move by the same amount.
        line.y += pushDown;
        for (int i = 0; i < ((Collection<InlineFragment>)line.fragments).Size(); i++)
        {
            InlineFragment fragment = line.fragments.Get(i);
            fragment.y += pushDown;
            // Static-position markers move their box's recorded static y instead of translating
            // the box.
            if (fragment.staticPositionMarker)
            {
                if (fragment.box != null)
                {
                    fragment.box.inlineStaticY += pushDown;
                }
                continue;
            }

            // Atomic inline content, which is neither text nor an InlineBox, is translated
            // together with the line; text and inline boxes only have their fragment y moved.
            if (fragment.box != null && !fragment.IsText() && !(fragment.box is InlineBox))
            {
                fragment.box.Translate(0f, pushDown);
            }
        }
    }

    /// <summary>Prepend a fixed declaration to each area element's inline style</summary>
    private static void HidePageAreas(List<Pd4mlExtensions.PageArea> areas)
    {
        foreach (Pd4mlExtensions.PageArea area in (System.Collections.Generic.IEnumerable<Pd4mlExtensions.PageArea>)areas)
        {
            // A missing stored style counts as Br.Getx4d_.
            string styleAttr = area.style == null ? Br.Getx4d_ : area.style;
            // The stored area style is the source, not the current attribute, so calling this
            // twice does not stack the prefix.
            area.element.SetAttribute(Br.Getcontent__STYLE_, Br.GetStyleSemi + styleAttr);
        }
    }

    /// <summary>Put back each area element's original inline style</summary>
    private static void RestorePageAreas(List<Pd4mlExtensions.PageArea> areas)
    {
        foreach (Pd4mlExtensions.PageArea area in (System.Collections.Generic.IEnumerable<Pd4mlExtensions.PageArea>)areas)
        {
            // An area whose stored style was null or empty loses the attribute entirely instead of
            // getting an empty one.
            if (area.style == null || JString.Length(area.style) == 0)
            {
                area.element.RemoveAttribute(Br.Getcontent__STYLE_);
            }
            else
            {
                area.element.SetAttribute(Br.Getcontent__STYLE_, area.style);
            }
        }
    }

    /// <summary>Page-break elements that change the layout width or the page format, in source order</summary>
    private static List<Pd4mlExtensions.PageBreak> CollectPageBreaks(Document doc)
    {
        List<Pd4mlExtensions.PageBreak> directives = new ArrayList<Pd4mlExtensions.PageBreak>(0);
        // A null document yields an empty list.
        if (doc == null)
        {
            return directives;
        }

        // Traverse visits nodes in document order, which gives the list its source order.
        doc.Traverse(new PageBreakCollector(directives));
        return directives;
    }

    /// <summary>
    /// Named page starting at each top-level body child where the page name changes; empty unless
    /// some named page changes the content width
    /// </summary>
    private Map<Node, string> PageSections(Document doc, PageOptions options, float contentWidth, float contentHeight)
    {
        // An identity map: section starts are keyed by node object, not by node equality.
        Map<Node, string> sections = new IdentityHashMap<Node, string>();
        RallaLix.Engine.Html.Engine.Paged.PageRules rules = options.GetPageRules();
        Element body = doc.GetBody();
        // A document with named pages but no page property in any sheet or inline style gets no
        // sections.
        if (rules == null || !rules.HasNamedPages() || body == null || !HasPageRuleCss(doc))
        {
            return sections;
        }

        // A full probe layout is made only to read the computed page names of the root, html and
        // body boxes.
        RenderedDocument probe = Render(doc, contentWidth, contentHeight);
        Box? container = null;
        Box? node = probe.GetRootBox();
        string bodyPage = Br.Getx4d_;
        Box? next;
        // Walks down at most three levels from the root box, following a child whose element
        // matches Br.GethtmlTag, until the body's box appears. The last page name seen on the way
        // becomes the default.
        for (int n = 0; n < 3 && container == null && node != null; node = next, n++)
        {
            string? pageName = RallaLix.Engine.Html.Engine.Paged.PageRules.PageName(node.style);
            if (pageName != null)
            {
                bodyPage = pageName;
            }
            next = null;
            foreach (Box child in (System.Collections.Generic.IEnumerable<Box>)node.GetChildren())
            {
                if ((object)child.element == (object)body)
                {
                    container = child;
                }
                else if (child.element != null && child.element.Is_(Br.GethtmlTag))
                {
                    next = child;
                }
            }
        }
        // Sections are formed only for a block body with block children; a body with inline
        // content stays one section.
        if (container == null || !(container is BlockBox) || ((BlockBox)container).inlineChildren)
        {
            return sections;
        }
        string? bodyMarginPage = RallaLix.Engine.Html.Engine.Paged.PageRules.PageName(container.style);
        // The body's own page name wins over a name taken from above it.
        string page = bodyMarginPage != null ? bodyMarginPage : bodyPage;
        string? previous = null;
        bool changes = false;
        // Content width of page 1 with the default size and page name Br.Getx4d_: the reference
        // every named page is compared to.
        float baseWidth = options.PageBox(1, options.GetDefaultSize(), Br.Getx4d_, false).GetContentWidth();
        foreach (Box child in (System.Collections.Generic.IEnumerable<Box>)container.GetChildren())
        {
            // Only in-flow children whose element is a direct child of body can start a section.
            if (child.element == null || (object)child.element.GetParent() != (object)body || child.IsAbsolute() || child.IsFloating())
            {
                continue;
            }
            string? pageName = RallaLix.Engine.Html.Engine.Paged.PageRules.PageName(child.style);
            string name = pageName != null ? pageName : page;
            // Consecutive children with the same page name stay in one section; only changes are
            // recorded.
            if (JString.Equals(name, (object?)previous))
            {
                continue;
            }
            // The first section is keyed by body's first child node, which may be a text node, so
            // content before the first box belongs to that section.
            sections.Put(previous == null && body.GetChildCount() > 0 ? body.GetChild(0) : child.element, name);
            previous = name;
            // A section changes the width when its page-1 content width differs from the reference
            // by more than 0.5 px. One such section keeps the whole map.
            changes |= JMath.Abs(options.PageBox(1, options.GetDefaultSize(), name, false).GetContentWidth() - baseWidth) > 0.5f;
        }
        if (!changes)
        {
            // If no section changes the width, the map is emptied and Paginate keeps a single
            // layout.
            sections.Clear();
        }
        return sections;
    }

    /// <summary>
    /// Whether any stylesheet rule or inline style attribute declares the page property
    /// </summary>
    private bool HasPageRuleCss(Document doc)
    {
        // Sheets are collected without a media context, so page declarations in every media block
        // count.
        foreach (RallaLix.Engine.Html.Engine.Css.StyleSheet sheet in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Css.StyleSheet>)DocumentStyleSheets(doc, null))
        {
            foreach (StyleSheet.ConditionalRule rule in (System.Collections.Generic.IEnumerable<StyleSheet.ConditionalRule>)sheet.rules)
            {
                foreach (RallaLix.Engine.Html.Engine.Css.Declaration declaration in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Css.Declaration>)rule.rule.declarations)
                {
                    // Declarations are matched on the exact property name.
                    if (JString.Equals(declaration.property, (object)Br.Getpage))
                    {
                        return true;
                    }
                }
            }
        }
        // A one-element array lets the visitor report its finding back to this method.
        bool[] found = new bool[1];
        doc.Traverse(new PagePropertyFinder(found));
        return found[0];
    }

    /// <summary>
    /// Split the body into pieces at width-changing page breaks and named page sections, lay out
    /// each piece on its own and join their pages; the body is restored afterwards
    /// </summary>
    private PagedDocument PaginatePieces(Document doc, PageOptions options, float contentWidth,
        float contentHeight, PageSize firstSize, List<Pd4mlExtensions.PageBreak> breaks, Map<Node, string> sections)
    {
        // Reached only when the document has a body.
        Element body = doc.GetBody();
        // Snapshot of the original children, put back in this order in the finally block.
        List<Node> originalChildren = new ArrayList<Node>((System.Collections.Generic.IEnumerable<Node>)body.GetChildNodes());
        // Author sheets are collected once from the whole document, before the body is cut, and
        // are reused for every piece layout.
        List<RallaLix.Engine.Html.Engine.Css.StyleSheet> cssSheets = DocumentStyleSheets(doc, null);
        Map<Element, List<Node>> movedContent = new IdentityHashMap<Element, List<Node>>();
        // Prefixed containers holding a break are dissolved, so the break's top-level owner
        // becomes a body child. Their original children are recorded for restoring.
        List<Node> topLevel = FlattenBreakContainers(body, breaks, movedContent);
        for (int n = 0; n < ((Collection<Node>)topLevel).Size(); n++)
        {
            // The flattened nodes are appended to body in order.
            body.AppendChild(topLevel.Get(n));
        }

        Map<Node, Pd4mlExtensions.PageBreak> owners = new IdentityHashMap<Node, Pd4mlExtensions.PageBreak>();
        for (int n = 0; n < ((Collection<Pd4mlExtensions.PageBreak>)breaks).Size(); n++)
        {
            Pd4mlExtensions.PageBreak br = breaks.Get(n);
            // Each break is owned by its nearest ancestor in the top-level list; a piece ends
            // after that node.
            Node? owner = TopLevelOwner(br.element, topLevel);
            if (owner != null)
            {
                // If one top-level node owns two breaks, the later break replaces the earlier one
                // in the map.
                owners.Put(owner, br);
            }
        }

        // pieces, splits and pageNames run in parallel. Entry n of splits is the break that opened
        // piece n (null for the first piece), and entry n of pageNames is its page name.
        List<List<Node>> pieces = new ArrayList<List<Node>>();
        List<Pd4mlExtensions.PageBreak> splits = new ArrayList<Pd4mlExtensions.PageBreak>();
        List<Node> current = new ArrayList<Node>();
        ((Collection<Pd4mlExtensions.PageBreak>)splits).Add((Pd4mlExtensions.PageBreak)null!);
        List<string> pageNames = new ArrayList<string>();
        ((Collection<string>)pageNames).Add((string)null!);
        string? currentPage = null;
        for (int n = 0; n < ((Collection<Node>)topLevel).Size(); n++)
        {
            Node node = topLevel.Get(n);
            string? sectionPage = sections.Get((object)node);
            // A section start closes the current piece only when that piece has content. Otherwise
            // the pending piece is simply renamed.
            if (sectionPage != null)
            {
                currentPage = sectionPage;
                if (HasContent(current))
                {
                    ((Collection<List<Node>>)pieces).Add(current);
                    current = new ArrayList<Node>();
                    ((Collection<Pd4mlExtensions.PageBreak>)splits).Add((Pd4mlExtensions.PageBreak)null!);
                    ((Collection<string>)pageNames).Add(currentPage);
                }
                else
                {
                    pageNames.Set(((Collection<string>)pageNames).Size() - 1, currentPage);
                }
            }

            ((Collection<Node>)current).Add(node);
            // A break's owner stays in the piece it ends. The next piece starts after it and
            // carries the break and the current page name. After the loop the last piece is added
            // even when it is empty, so the layout loop skips empty pieces.
            Pd4mlExtensions.PageBreak b = owners.Get((object)node);
            if (b != null)
            {
                ((Collection<List<Node>>)pieces).Add(current);
                current = new ArrayList<Node>();
                ((Collection<Pd4mlExtensions.PageBreak>)splits).Add(b);
                ((Collection<string>)pageNames).Add(currentPage!);
            }
        }
        ((Collection<List<Node>>)pieces).Add(current);

        // Page areas are kept out of the piece layouts and resolved per piece.
        Pd4mlExtensions pd = Pd4mlExtensions.Collect(doc);
        List<Pd4mlExtensions.PageArea> pageHeaders = pd.GetPageHeaders();
        List<Pd4mlExtensions.PageArea> pageFooters = pd.GetPageFooters();
        List<Pd4mlExtensions.PageArea> pageBackgrounds = pd.GetPageBackgrounds();
        bool hasMarkup = !((Collection<Pd4mlExtensions.PageArea>)pageHeaders).IsEmpty() || !((Collection<Pd4mlExtensions.PageArea>)pageFooters).IsEmpty() || !((Collection<Pd4mlExtensions.PageArea>)pageBackgrounds).IsEmpty();
        // Computed before layout, so each piece's resolver knows which areas first appeared in
        // earlier pieces.
        Map<Pd4mlExtensions.PageArea, int?>? first = hasMarkup ? FirstContentPieces(pageHeaders, pageFooters, pageBackgrounds, pieces, body) : null;
        if (hasMarkup)
        {
            HidePageAreas(pageHeaders);
            HidePageAreas(pageFooters);
            HidePageAreas(pageBackgrounds);
        }

        List<RenderedDocument> contents = new ArrayList<RenderedDocument>(((Collection<List<Node>>)pieces).Size());
        List<RallaLix.Engine.Html.Engine.Paged.Page> all = new ArrayList<RallaLix.Engine.Html.Engine.Paged.Page>();
        List<PageMarkupResolver>? headers = ((Collection<Pd4mlExtensions.PageArea>)pageHeaders).IsEmpty() ? null : new ArrayList<PageMarkupResolver>();
        List<PageMarkupResolver>? footers = ((Collection<Pd4mlExtensions.PageArea>)pageFooters).IsEmpty() ? null : new ArrayList<PageMarkupResolver>();
        List<PageMarkupResolver>? backgrounds = ((Collection<Pd4mlExtensions.PageArea>)pageBackgrounds).IsEmpty() ? null : new ArrayList<PageMarkupResolver>();
        // width and viewport carry over from piece to piece when nothing in the next piece changes
        // them.
        float width = contentWidth;
        PageSize viewport = firstSize;
        // Page index and page number continue across pieces, so the joined list counts on from one
        // piece to the next.
        int nextIndex = 0;
        int nextNumber = 1;
        PageBreaker? breaker = null;
        List<RallaLix.Engine.Html.Engine.Paged.Page>? lastPieceOwner = null;
        try
        {
            for (int n = 0; n < ((Collection<List<Node>>)pieces).Size(); n++)
            {
                Pd4mlExtensions.PageBreak br = splits.Get(n);
                float ratio = 1f;
                if (br != null)
                {
                    // A break with a reset flag, or without a positive width, restores the
                    // document content width.
                    bool reset = br.htmlWidthReset || br.htmlWidth <= 0f;
                    width = reset ? contentWidth : br.htmlWidth;
                    if (!reset)
                    {
                        float natural = options.PageBox(nextIndex, viewport, pageNames.Get(n) == null ? Br.Getx4d_ : pageNames.Get(n), false).GetContentWidth();
                        // ratio relates the forced width to the page's natural content width.
                        // Example: width 1200 on a page whose natural width is 600 gives ratio 2,
                        // which goes to this piece's breaker.
                        ratio = natural > 0f && width > 0f ? width / natural : 1f;
                    }
                }
                if (pageNames.Get(n) != null)
                {
                    // A named page sets the width when the break did not, and the ratio goes back
                    // to 1.
                    if (br == null || br.htmlWidthReset || br.htmlWidth <= 0f)
                    {
                        width = options.PageBox(nextIndex, viewport, pageNames.Get(n), false).GetContentWidth();
                        ratio = 1f;
                    }
                }
                List<Node> piece = pieces.Get(n);
                // An empty piece gets no layout and no pages.
                if (!((Collection<Node>)piece).IsEmpty())
                {
                    // Body's top-level nodes are swapped for this piece's nodes, so the layout
                    // sees only this piece.
                    for (int k = 0; k < ((Collection<Node>)topLevel).Size(); k++)
                    {
                        body.RemoveChild(topLevel.Get(k));
                    }

                    for (int k = 0; k < ((Collection<Node>)piece).Size(); k++)
                    {
                        body.AppendChild(piece.Get(k));
                    }

                    // The first piece, or a viewport of zero width, uses contentHeight. A piece
                    // after a break gets a height in proportion to its width: for example, width
                    // 1200 with a 600 by 800 viewport gives 1600. This height only feeds media
                    // queries.
                    float pieceHeight = br == null || viewport.GetContentWidth() <= 0f ? contentHeight : width * viewport.GetContentHeight() / viewport.GetContentWidth();
                    // Layout uses the sheets collected from the whole document, not sheets from
                    // the partial body.
                    RenderedDocument rendered = RenderWithSheets(doc, width, contentHeight, cssSheets, pieceHeight);
                    ((Collection<RenderedDocument>)contents).Add(rendered);
                    // index counts rendered pieces only, which matches the numbering in
                    // FirstContentPieces.
                    int index = ((Collection<RenderedDocument>)contents).Size() - 1;
                    PageMarkupResolver? headerTag = null;
                    PageMarkupResolver? footerTag = null;
                    PageMarkupResolver? backgroundTag = null;
                    if (hasMarkup)
                    {
                        // Each piece gets resolvers bound to its own rendered tree.
                        headerTag = PageMarkupFor(pageHeaders, rendered, first!, index, this, doc);
                        footerTag = PageMarkupFor(pageFooters, rendered, first!, index, this, doc);
                        backgroundTag = PageMarkupFor(pageBackgrounds, rendered, first!, index, this, doc);
                        // One entry is added per rendered piece, so the resolver lists stay
                        // aligned with contents.
                        if (headers != null)
                        {
                            ((Collection<PageMarkupResolver>)headers).Add(headerTag!);
                        }

                        if (footers != null)
                        {
                            ((Collection<PageMarkupResolver>)footers).Add(footerTag!);
                        }

                        if (backgrounds != null)
                        {
                            ((Collection<PageMarkupResolver>)backgrounds).Add(backgroundTag!);
                        }
                    }

                    PageBreaker inner = new PageBreaker(options);
                    // Each piece gets a fresh breaker with its own stretch ratio.
                    inner.SetStretchRatio(ratio);
                    inner.Collect(rendered.GetRootBox());
                    float height = rendered.GetHeight();
                    // When the next piece starts at a break whose element was laid out in this
                    // piece, pagination stops at that element's top if nothing is drawn below it.
                    // Example: height 2000 with the break at y 1500 and no ink in between gives
                    // 1500.
                    if (n + 1 < ((Collection<List<Node>>)pieces).Size())
                    {
                        Pd4mlExtensions.PageBreak following = splits.Get(n + 1);
                        if (following != null && following.element != null)
                        {
                            List<RallaLix.Awt.Rectangle2D.Float> placed = rendered.BoxesOf(following.element);
                            if (!((Collection<RallaLix.Awt.Rectangle2D.Float>)placed).IsEmpty() && !inner.HasInkBetween(placed.Get(0).y, height))
                            {
                                height = Math.Min(height, placed.Get(0).y);
                            }
                        }
                    }

                    if (headerTag != null || footerTag != null)
                    {
                        // The markup width comes from the named page box when this piece has a
                        // page name, and from the rolling viewport otherwise. A viewport rotated
                        // by a directive uses its content height instead.
                        PageSize viewportForWidth = pageNames.Get(n) == null ? viewport : options.PageBox(nextIndex, viewport, pageNames.Get(n), false);
                        float widthFromViewport = viewport.IsRotatedByDirective() ? viewport.GetContentHeight() : viewportForWidth.GetContentWidth();
                        inner.SetPageMarkup(headerTag, footerTag, widthFromViewport, int.MaxValue);
                    }

                    // Continues from the running index and number and the rolling viewport, and
                    // receives the piece index.
                    List<RallaLix.Engine.Html.Engine.Paged.Page> pages = inner.Paginate(height, nextIndex, nextNumber, viewport, index);
                    ((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)all).AddAll((System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Paged.Page>)pages);
                    // Remembered so that only the last rendered piece's trailing pages are
                    // trimmed.
                    breaker = inner;
                    lastPieceOwner = pages;
                    if (!((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)pages).IsEmpty())
                    {
                        RallaLix.Engine.Html.Engine.Paged.Page last = pages.Get(((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)pages).Size() - 1);
                        // The next piece starts after this piece's last page, from the size this
                        // breaker ended with.
                        nextIndex = last.GetIndex() + 1;
                        nextNumber = last.GetNumber() + 1;
                        viewport = inner.GetFinalRollingSize();
                    }
                }
            }
        }
        finally
        {
            // Runs whether or not layout threw. Children go back to the dissolved containers
            // first; then body is emptied and refilled with its original children in order.
            foreach (Map.Entry<Element, List<Node>> rehome in (System.Collections.Generic.IEnumerable<Map.Entry<Element, List<Node>>>)movedContent.EntrySet())
            {
                Element parent = rehome.GetKey();
                List<Node> content = rehome.GetValue();
                for (int q = 0; q < ((Collection<Node>)content).Size(); q++)
                {
                    parent.AppendChild(content.Get(q));
                }
            }

            List<Node> rest = new ArrayList<Node>((System.Collections.Generic.IEnumerable<Node>)body.GetChildNodes());
            for (int q = 0; q < ((Collection<Node>)rest).Size(); q++)
            {
                body.RemoveChild(rest.Get(q));
            }

            for (int q = 0; q < ((Collection<Node>)originalChildren).Size(); q++)
            {
                body.AppendChild(originalChildren.Get(q));
            }

            // Area styles are restored only after body has its original children again.
            if (hasMarkup)
            {
                RestorePageAreas(pageHeaders);
                RestorePageAreas(pageFooters);
                RestorePageAreas(pageBackgrounds);
            }
        }

        // No piece had content: one whole-document layout at the first content size, without page
        // markup.
        if (((Collection<RenderedDocument>)contents).IsEmpty())
        {
            RenderedDocument whole = Render(doc, contentWidth, contentHeight);
            PageBreaker wholeBreaker = new PageBreaker(options);
            wholeBreaker.Collect(whole.GetRootBox());
            List<RallaLix.Engine.Html.Engine.Paged.Page> pages = wholeBreaker.Paginate(whole.GetHeight());
            if (!options.IsKeepTrailingBlankPages())
            {
                pages = wholeBreaker.TrimTrailingBlankPages(pages);
            }

            return new PagedDocument(whole, pages, options);
        }
        if (!options.IsKeepTrailingBlankPages() && breaker != null && lastPieceOwner != null)
        {
            // The count passed to the trim is the number of pages before the last piece, plus one.
            // Example: 10 pages in all with 4 from the last piece gives 7.
            int removable = ((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)all).Size() - ((Collection<RallaLix.Engine.Html.Engine.Paged.Page>)lastPieceOwner).Size() + 1;
            all = breaker.TrimTrailingBlankPages(all, removable);
        }

        // Joins all piece layouts with the combined page list; the resolver lists are indexed like
        // contents.
        PagedDocument result = new PagedDocument(contents, all, options);
        if (hasMarkup)
        {
            result.SetPageMarkup(headers, footers);
            result.SetPageBackground(backgrounds);
        }

        return result;
    }

    /// <summary>Index of the first rendered piece holding each page area, keyed by area identity</summary>
    private static Map<Pd4mlExtensions.PageArea, int?> FirstContentPieces(List<Pd4mlExtensions.PageArea> headers, List<Pd4mlExtensions.PageArea> footers, List<Pd4mlExtensions.PageArea> backgrounds, List<List<Node>> pieces, Element body)
    {
        Map<Node, int?> owner = new IdentityHashMap<Node, int?>();
        // map turns a piece index into a rendered-piece index by skipping empty pieces. Example:
        // pieces [A], [], [B] map to 0, -1, 1.
        int[] map = new int[((Collection<List<Node>>)pieces).Size()];
        int mapEntry = 0;
        for (int n = 0; n < ((Collection<List<Node>>)pieces).Size(); n++)
        {
            List<Node> piece = pieces.Get(n);
            map[n] = ((Collection<Node>)piece).IsEmpty() ? -1 : mapEntry++;
            for (int k = 0; k < ((Collection<Node>)piece).Size(); k++)
            {
                // Every node of a piece is keyed to that piece's index.
                owner.Put(piece.Get(k), n);
            }
        }

        Map<Pd4mlExtensions.PageArea, int?> first = new IdentityHashMap<Pd4mlExtensions.PageArea, int?>();
        RecordFirstPieces(headers, body, owner, map, first);
        RecordFirstPieces(footers, body, owner, map, first);
        RecordFirstPieces(backgrounds, body, owner, map, first);
        return first;
    }

    /// <summary>Record for each area the rendered piece holding its top-level ancestor; 0 when none does</summary>
    private static void RecordFirstPieces(List<Pd4mlExtensions.PageArea> areas, Element body, Map<Node, int?> owner, int[] map, Map<Pd4mlExtensions.PageArea, int?> first)
    {
        for (int n = 0; n < ((Collection<Pd4mlExtensions.PageArea>)areas).Size(); n++)
        {
            Pd4mlExtensions.PageArea area = areas.Get(n);
            Node? top = TopLevelOwner(area.element, body);
            int? pieceIndex = top == null ? (int?)null : owner.Get((object)top);
            // Areas outside every piece, or inside an empty piece, count as rendered piece 0.
            int value = !pieceIndex.HasValue ? 0 : Math.Max(0, map[pieceIndex.Value]);
            first.Put(area, value);
        }
    }

    /// <summary>Markup resolver for one rendered piece; areas whose first piece comes earlier are passed as a separate set</summary>
    private static PageMarkupResolver? PageMarkupFor(List<Pd4mlExtensions.PageArea> areas, RenderedDocument rendered, Map<Pd4mlExtensions.PageArea, int?> first, int index, HtmlEngine engine, Document doc)
    {
        if (((Collection<Pd4mlExtensions.PageArea>)areas).IsEmpty())
        {
            return null;
        }

        Set<Pd4mlExtensions.PageArea> earlier = new HashSet<Pd4mlExtensions.PageArea>();
        for (int n = 0; n < ((Collection<Pd4mlExtensions.PageArea>)areas).Size(); n++)
        {
            Pd4mlExtensions.PageArea area = areas.Get(n);
            int? areaFirst = first.Get((object)area);
            // An area counts as earlier when its first piece comes before this one; areas without
            // an entry do not.
            if (areaFirst.HasValue && areaFirst.Value < index)
            {
                ((Collection<Pd4mlExtensions.PageArea>)earlier).Add(area);
            }
        }

        return new PageMarkupResolver(areas, rendered, engine, doc, earlier);
    }

    /// <summary>The ancestor of node (or node itself) whose parent is body, or null</summary>
    private static Node? TopLevelOwner(Node node, Element body)
    {
        // Returns node itself when it is a direct child of body, and null when node is not under
        // body.
        Node? cur = node;
        while (cur != null && (object)cur.GetParent() != (object)body)
        {
            cur = cur.GetParent();
        }
        return cur;
    }

    /// <summary>The nearest of node and its ancestors contained in topLevel, or null</summary>
    private static Node? TopLevelOwner(Node node, List<Node> topLevel)
    {
        for (Node? cur = node; cur != null; cur = cur.GetParent())
        {
            // Scans topLevel at each ancestor, starting with node itself.
            if (((Collection<Node>)topLevel).Contains((object)cur))
            {
                return cur;
            }
        }
        return null;
    }

    /// <summary>
    /// Children of element, with prefixed-tag children that contain a page break replaced by
    /// their own flattened children; the original children of each replaced element are
    /// recorded in movedContent
    /// </summary>
    private static List<Node> FlattenBreakContainers(Element element, List<Pd4mlExtensions.PageBreak> breaks, Map<Element, List<Node>> movedContent)
    {
        List<Node> children = element.GetChildNodes();
        List<Node> content = new ArrayList<Node>();
        for (int n = 0; n < ((Collection<Node>)children).Size(); n++)
        {
            Node child = children.Get(n);
            // Only prefixed containers that strictly contain a break are dissolved; the recursion
            // dissolves nested ones in the same way.
            if (child is Element childElement && IsPrefixedTag(childElement) && ContainsBreak(child, breaks))
            {
                // The children are copied before the recursion and kept for the restore in
                // PaginatePieces.
                movedContent.Put(childElement, new ArrayList<Node>((System.Collections.Generic.IEnumerable<Node>)child.GetChildNodes()));
                ((Collection<Node>)content).AddAll((System.Collections.Generic.IEnumerable<Node>)FlattenBreakContainers(childElement, breaks, movedContent));
            }
            else
            {
                ((Collection<Node>)content).Add(child);
            }
        }
        return content;
    }

    /// <summary>Whether the element's tag name carries a namespace prefix</summary>
    private static bool IsPrefixedTag(Element element)
    {
        // A colon anywhere in the tag name makes it prefixed.
        return JString.IndexOf(element.GetTagName(), ':') >= 0;
    }

    /// <summary>Whether any break element lies strictly inside node</summary>
    private static bool ContainsBreak(Node node, List<Pd4mlExtensions.PageBreak> breaks)
    {
        for (int n = 0; n < ((Collection<Pd4mlExtensions.PageBreak>)breaks).Size(); n++)
        {
            Node? cur = breaks.Get(n).element;
            // A break element that is node itself does not count: containment is strict.
            if ((object?)cur != (object)node)
            {
                for (cur = cur!.GetParent(); cur != null; cur = cur.GetParent())
                {
                    if ((object)cur == (object)node)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when nodes include any element, or a text node with non-whitespace text; no other node
    /// kind counts.
    /// </summary>
    private static bool HasContent(List<Node> nodes)
    {
        for (int n = 0; n < ((Collection<Node>)nodes).Size(); n++)
        {
            Node node = nodes.Get(n);
            if (node is Element)
            {
                return true;
            }
            if (node is TextNode && JString.Length(JString.Trim(((TextNode)node).GetData())) > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Breaks a finished layout into pages with a single PageBreaker pass and optional trimming,
    /// without the page features of the private Paginate, and reports progress at 0.97 and 0.98.
    /// </summary>
    public virtual PagedDocument Paginate(RenderedDocument rendered, PageOptions? options)
    {
        Enter(Br.GetlayoutPaint, 0.97f);
        PageOptions opts = options == null ? new PageOptions() : options;
        PageBreaker breaker = new PageBreaker(opts);
        breaker.Collect(rendered.GetRootBox());
        List<RallaLix.Engine.Html.Engine.Paged.Page> pages = breaker.Paginate(rendered.GetHeight());
        if (!opts.IsKeepTrailingBlankPages())
        {
            pages = breaker.TrimTrailingBlankPages(pages);
        }

        Enter(Br.GetstreamPdf(), 0.98f);
        return new PagedDocument(rendered, pages, opts);
    }

    /// <summary>
    /// Lay out a parsed document against the given viewport; outside RenderPaged the memoized
    /// stylesheets are dropped when a different document is rendered.
    /// </summary>
    public virtual RenderedDocument Render(Document doc, float viewportWidth, float viewportHeight)
    {
        // Inside RenderPaged the memo is kept even for another document; outside it, a new
        // document clears the memo.
        if (renderPagedDepth == 0 && (object)doc != (object?)memoizedCssSource)
        {
            memoizedCssByUri.Clear();
        }

        memoizedCssSource = doc;
        return RenderWithSheets(doc, viewportWidth, viewportHeight, null);
    }

    /// <summary>
    /// Render with the given author stylesheets, or the document's own when null
    /// </summary>
    private RenderedDocument RenderWithSheets(Document doc, float viewportWidth, float viewportHeight, List<RallaLix.Engine.Html.Engine.Css.StyleSheet>? sheets)
    {
        // heightForCss defaults to the viewport height.
        return RenderWithSheets(doc, viewportWidth, viewportHeight, sheets, viewportHeight);
    }

    /// <summary>
    /// Applies the base URI, optionally prefetches, builds a StyleResolver from the sheets in
    /// cascade order, registers fonts, then builds and lays out the box tree.
    /// </summary>
    private RenderedDocument RenderWithSheets(Document doc, float viewportWidth, float viewportHeight,
        List<RallaLix.Engine.Html.Engine.Css.StyleSheet>? sheets, float heightForCss)
    {
        // The base element is applied first, so every relative reference below resolves against
        // it.
        ApplyBaseUri(doc);
        if (resourceLoader.CanPrefetch())
        {
            PrefetchRemoteCss(doc.GetDocumentElement(), doc.GetBaseUri(), 0);
        }
        // Media queries see viewportWidth and heightForCss; for pieces, heightForCss can differ
        // from the layout height.
        MediaContext media = config.ToMediaContext(viewportWidth, heightForCss);
        StyleResolver resolver = new StyleResolver();
        resolver.SetMediaContext(media);
        resolver.SetRootFontSize(config.defaultFontSize);
        resolver.SetHonourPd4mlProperties(config.honourPd4mlProperties);
        resolver.SetRejectUnitlessLengthsOutsideQuirks(config.rejectUnitlessLengthsOutsideQuirks);
        // Sheets are added in this order: user agent, quirks for a quirks-mode document,
        // placeholders, custom tags, user sheet, then author sheets.
        resolver.AddStyleSheet(UserAgentStyleSheet.Get());
        if (doc.IsQuirks())
        {
            resolver.AddStyleSheet(UserAgentStyleSheet.Quirks());
        }
        if (config.showPd4mlPlaceholders)
        {
            resolver.AddStyleSheet(CssParser.Parse(Pd4mlTags.PlaceholderStyleSheet(), StyleSheet.Origin.USER_AGENT));
        }
        if (customTags != null && !customTags.IsEmpty())
        {
            // The custom tag names are joined with Br.GetComma, and a fixed rule text from Br
            // follows. The result is parsed as a user-agent sheet.
            StringBuilder sb = new StringBuilder();
            Iterator<string> iter = ((Iterable<string>)customTags.KeySet()).Iterator();
            while (iter.HasNext())
            {
                sb.Append(iter.Next());
                if (iter.HasNext())
                {
                    sb.Append(Br.GetComma);
                }
            }
            sb.Append(Br.Getx20_body_Semi_display_x3a_inheritChr7d);
            resolver.AddStyleSheet(CssParser.Parse(((object)sb).ToString(), StyleSheet.Origin.USER_AGENT));
        }
        if (config.userStyleSheet != null && JString.Length(config.userStyleSheet) > 0)
        {
            resolver.AddStyleSheet(CssParser.Parse(config.userStyleSheet, StyleSheet.Origin.USER));
        }
        List<RallaLix.Engine.Html.Engine.Css.StyleSheet> all = sheets != null ? sheets : DocumentStyleSheets(doc, media);
        List<RallaLix.Engine.Html.Engine.Css.StyleSheet> applicable = all;
        // Every sheet goes to the resolver. applicable becomes a copy at the first sheet whose
        // condition fails, then receives only matching sheets. Example: [s0, s1 failing, s2] gives
        // [s0, s2].
        for (int n = 0; n < ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)all).Size(); n++)
        {
            RallaLix.Engine.Html.Engine.Css.StyleSheet sheet = all.Get(n);
            resolver.AddStyleSheet(sheet);
            if (sheet.condition != null && !sheet.condition.Matches(media))
            {
                if ((object)applicable == (object)all)
                {
                    applicable = new ArrayList<RallaLix.Engine.Html.Engine.Css.StyleSheet>((System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Css.StyleSheet>)all.SubList(0, n));
                }
            }
            else if ((object)applicable != (object)all)
            {
                ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)applicable).Add(sheet);
            }
        }
        // Only sheets that match the media register fonts.
        ScanFontFaceSources(applicable, doc);
        LayoutContext context = new LayoutContext(fontResolver, textMeasurer, resourceLoader, imageStore);
        context.document = doc;
        context.customTags = customTags;
        context.customTagFontCache = fontResolver.FontCache();
        context.resolver = resolver;
        context.viewportWidth = viewportWidth;
        context.viewportHeight = viewportHeight;
        context.maxDepth = config.maxDepth;
        context.useBrowserAccurateBevelColors = config.useBrowserAccurateBevelColors;
        context.progress = progress;
        // Null except while SettleMulticolFragments re-renders.
        context.multicolFragments = multicolFragments;
        // Progress is reported at 0.25 before box building, at 0.45 before layout and at 0.95
        // after it.
        Enter(Br.Getlayout, 0.25f);
        BlockBox root = new BoxBuilder(resolver, context).Build(doc);
        Enter(Br.Getrasterize, 0.45f);
        new BlockLayout(context).LayoutDocument(root, viewportWidth, viewportHeight);
        Enter(Br.Getrasterize, 0.95f);
        return new RenderedDocument(doc, root, context, viewportWidth, viewportHeight);
    }

    /// <summary>Register the font feature values and @font-face sources of the given stylesheets</summary>
    private void ScanFontFaceSources(List<RallaLix.Engine.Html.Engine.Css.StyleSheet> sheets, Document doc)
    {
        Set<string> families = CollectFontFamilies(sheets, doc);
        for (int n = 0; n < ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)sheets).Size(); n++)
        {
            RallaLix.Engine.Html.Engine.Css.StyleSheet sheet = sheets.Get(n);
            // Feature values of every applicable sheet are added, including sheets without font
            // faces.
            fontResolver.AddFeatureValues(sheet.featureValues);
            for (int k = 0; k < ((Collection<StyleSheet.FontFace>)sheet.fontFaces).Size(); k++)
            {
                StyleSheet.FontFace face = sheet.fontFaces.Get(k);
                // A face without its own base URI, such as one from an embedded sheet, resolves
                // against the document's base.
                string baseUri = face.baseUri != null && JString.Length(face.baseUri) > 0 ? face.baseUri : doc.GetBaseUri();
                ScanFontFace(face, baseUri, families);
            }
        }
    }

    /// <summary>
    /// Lower-cased font families named by font-family declarations in the stylesheets and in
    /// inline style attributes
    /// </summary>
    private Set<string> CollectFontFamilies(List<RallaLix.Engine.Html.Engine.Css.StyleSheet> sheets, Document? doc)
    {
        Set<string> families = new HashSet<string>();
        for (int n = 0; n < ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)sheets).Size(); n++)
        {
            List<RallaLix.Engine.Html.Engine.Css.StyleSheet.ConditionalRule> rules = sheets.Get(n).rules;
            for (int k = 0; k < ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet.ConditionalRule>)rules).Size(); k++)
            {
                CollectDeclarations(rules.Get(k).rule.declarations, families);
            }
        }
        // Inline styles are parsed element by element by InlineFontFamilyCollector.
        if (doc != null)
        {
            doc.Traverse(new InlineFontFamilyCollector(this, families));
        }
        return families;
    }

    /// <summary>Add the families of every font-family declaration in the list</summary>
    private void CollectDeclarations(List<RallaLix.Engine.Html.Engine.Css.Declaration> declarations, Set<string> families)
    {
        for (int n = 0; n < ((Collection<RallaLix.Engine.Html.Engine.Css.Declaration>)declarations).Size(); n++)
        {
            RallaLix.Engine.Html.Engine.Css.Declaration declaration = declarations.Get(n);
            if (JString.Equals(Br.Getfont_family, (object)declaration.property))
            {
                CollectFamily(declaration.value, families);
            }
        }
    }

    private void CollectFamily(CssValue value, Set<string> families)
    {
        // Comma lists are flattened recursively; any other value is taken as a whole.
        if (value is CssValue.ValueList list && list.separator == ',')
        {
            foreach (CssValue item in (System.Collections.Generic.IEnumerable<CssValue>)list.items)
            {
                CollectFamily(item, families);
            }
            return;
        }
        if (value != null)
        {
            // A quoted string gives its raw value and anything else its CSS text, lower-cased with
            // the ROOT locale. Example: "My Font", serif gives two entries.
            string? name = value is CssValue.Str ? ((CssValue.Str)value).value : value.CssText();
            if (name != null && JString.Length(name) > 0)
            {
                ((Collection<string>)families).Add(JString.ToLowerCase(name, Locale.ROOT));
            }
        }
    }

    /// <summary>
    /// Register the first usable source of a face: local names directly, remote files through the
    /// web font loader. Source keys already tried are not registered again.
    /// </summary>
    private void ScanFontFace(StyleSheet.FontFace face, string baseUri, Set<string> families)
    {
        // Sources are tried in order; the scan ends at the first source that is registered or
        // already known.
        for (int n = 0; n < ((Collection<StyleSheet.FontFace.Source>)face.sources).Size(); n++)
        {
            StyleSheet.FontFace.Source source = face.sources.Get(n);
            Font? webFont = null;
            string webFontKey;
            string? path = null;
            if (source.local != null)
            {
                // Local sources need no loading. Their key ends with Br.Getx5f and the local name.
                webFontKey = face.family + Br.Getx3a_ + face.weightMin.ToString() + Br.Getx3a_ + JString.ValueOf(face.italic) + Br.Getx5f + source.local;
            }
            else if (!config.loadWebFonts || !config.loadExternalResources || JString.Length(source.format) > 0 && !IsFontFormat(source.format))
            {
                // A remote source is skipped when web fonts or external loading are off, or when
                // it has a non-empty format that IsFontFormat rejects.
                continue;
            }
            else
            {
                path = resourceLoader.Resolve(baseUri, source.url);
                // The key joins family, minimum weight, italic flag and resolved path with
                // Br.Getx3a_.
                webFontKey = face.family + Br.Getx3a_ + face.weightMin.ToString() + Br.Getx3a_ + JString.ValueOf(face.italic) + Br.Getx3a_ + path;
                if (((Collection<string>)failedWebFonts).Contains((object)webFontKey))
                {
                    // A remote key seen before ends the scan for this face without trying the
                    // remaining sources.
                    return;
                }
                // A null result here skips the resolver registration below.
                webFont = webFontLoader.Load(path);
            }

            // Add returns false for a key already present; nothing is then registered, and the
            // scan still ends.
            if (((Collection<string>)failedWebFonts).Add(webFontKey))
            {
                // A failed registration removes the key again, so a later render can retry it, and
                // the next source is tried.
                if (!RegisterFontFace(face, source.local, path))
                {
                    ((Collection<string>)failedWebFonts).Remove((object)webFontKey);
                    continue;
                }
                if ((object?)webFont != null)
                {
                    // The file and family registrations happen only for a loaded web font; local
                    // faces rely on the font cache entry alone.
                    fontResolver.RegisterFile(path, webFont);
                    fontResolver.Register(face.family, face.weightMin, face.weightMax, face.italic, webFont);
                }
            }
            return;
        }
    }

    /// <summary>Add one @font-face source to the font cache, by local name or file path</summary>
    private bool RegisterFontFace(StyleSheet.FontFace face, string? localName, string? path)
    {
        // Weight 600 or more counts as bold.
        bool bold = face.weightMin >= 600;
        try
        {
            // A weight range passes 0 instead of a single weight. Example: 400–700 gives 0, and
            // 700–700 gives 700.
            int weight = face.weightMin == face.weightMax ? face.weightMin : 0;
            return fontResolver.FontCache().AddFont(face.family, localName, bold, face.italic, path, (string?)null,
                face.unicodeRange, weight);
        }
        catch (System.IO.IOException)
        {
            // An IOException counts as a failed registration.
            return false;
        }
    }

    private static bool IsFontFormat(string format)
    {
        // Exact, case-sensitive comparison against a fixed list of Br strings.
        return JString.Equals(format, (object)Br.Getchr22_file_x3a_Chr22) || JString.Equals(format, (object)Br.Getchr22_http_x3a_Chr22) || JString.Equals(format, (object)Br.GetstrJava) || JString.Equals(format, (object)Br.Getstrgson) || JString.Equals(format, (object)Br.Getstr_http_x3a_) || JString.Equals(format, (object)Br.Getstr_body_o_x3a_) || JString.Equals(format, (object)Br.Getchr22_AA_file_x3a_Chr22_AA_AA_http_x3a_Chr22_AA_AA_o_x3a_) || JString.Equals(format, (object)Br.Getstr_x20_ttf_x20_Chr27_AA_AA_http_x3a_Chr27_AA_AA_o_x3a_);
    }

    /// <summary>Rewrite the document base URI from the first matching head element's address attribute</summary>
    private void ApplyBaseUri(Document doc)
    {
        Element head = doc.GetHead();
        if (head == null)
        {
            return;
        }
        foreach (Element child in (System.Collections.Generic.IEnumerable<Element>)head.GetChildElements())
        {
            // Only the first child matching Br.GetbaseTag is used, even when its attribute is
            // empty.
            if (child.Is_(Br.GetbaseTag))
            {
                string? href = child.GetAttribute(Br.Getx5f_path);
                if (href != null && JString.Length(href) > 0)
                {
                    // Resolved against the document's current base URI.
                    doc.SetBaseUri(resourceLoader.Resolve(doc.GetBaseUri(), href));
                }
                break;
            }
        }
    }

    /// <summary>
    /// Ordered author stylesheet list for a document: embedded and linked sheets with their
    /// imports; with a media context, sheets whose media do not match are left out.
    /// </summary>
    private List<RallaLix.Engine.Html.Engine.Css.StyleSheet> DocumentStyleSheets(Document doc, MediaContext? media)
    {
        List<RallaLix.Engine.Html.Engine.Css.StyleSheet> sheets = new ArrayList<RallaLix.Engine.Html.Engine.Css.StyleSheet>(4);
        // seen holds the resolved URIs of linked and imported sheets and is new on every call,
        // unlike the memo, which outlives it.
        Set<string> seen = new HashSet<string>(4);
        Element? root = doc.GetDocumentElement();
        if (root == null)
        {
            return sheets;
        }
        // A prefetch pass runs first, then collection in document order.
        PrefetchLinkedStyles(root, doc, media, 0);
        // The per-call loaded map lets a repeated link move its sheet to the end of the list.
        CollectLinkedStyles(root, doc, media, sheets, seen, new HashMap<string, RallaLix.Engine.Html.Engine.Css.StyleSheet>(4), 0);
        return sheets;
    }

    /// <summary>
    /// Ask the resource loader to prefetch the resources referenced by matching elements,
    /// descending into other elements that have children.
    /// </summary>
    private void PrefetchRemoteCss(Element? parent, string baseUri, int depth)
    {
        // Recursion stops beyond depth 512.
        if (parent == null || depth > 512)
        {
            return;
        }
        foreach (Element child in (System.Collections.Generic.IEnumerable<Element>)parent.GetChildElements())
        {
            string name = child.GetTagName();
            // && binds tighter than ||. Any child named Br.Getlink matches; a child named
            // Br.GetstrChr2Fstyle matches only when its type equals Br.GettextCssType, ignoring
            // case.
            if (JString.Equals(name, (object)Br.Getlink) || JString.Equals(name, (object)Br.GetstrChr2Fstyle) && JString.EqualsIgnoreCase(Br.GettextCssType, child.GetAttribute(Br.Gettype)))
            {
                string? href = child.GetAttribute(Br.Getcontent_URL);
                if (href != null && JString.Length(href) > 0)
                {
                    // The Br.Getcontent_URL attribute is resolved against the base URI that was
                    // passed in.
                    resourceLoader.Prefetch(resourceLoader.Resolve(baseUri, href));
                }
            }
            else if (child.HasChildren())
            {
                // Matching elements are not descended into.
                PrefetchRemoteCss(child, baseUri, depth + 1);
            }
        }
    }

    /// <summary>
    /// Start loading linked stylesheets that are not memoized yet, so the collection pass below
    /// finds them in the loader; skipped when external resources are disabled.
    /// </summary>
    private void PrefetchLinkedStyles(Element parent, Document doc, MediaContext? media, int depth)
    {
        // Depth limit 32, the same as in CollectLinkedStyles.
        if (depth > 32 || !config.loadExternalResources)
        {
            return;
        }
        foreach (Element child in (System.Collections.Generic.IEnumerable<Element>)parent.GetChildElements())
        {
            if (JString.Equals(child.GetTagName(), (object)Br.Getbody))
            {
                // Elements named Br.Getbody are read as links. rel must contain Br.Getstylesheet
                // and not Br.Getx20_alternate, href must be non-empty, and media must match.
                string rel = JString.ToLowerCase(child.GetAttribute(Br.Getrel, Br.Getx4d_), Locale.ENGLISH);
                string? href = child.GetAttribute(Br.Getx5f_path);
                if (JString.Contains(rel, Br.Getstylesheet) && !JString.Contains(rel, Br.Getx20_alternate) && href != null && JString.Length(href) > 0 && Matches(child.GetAttribute(Br.Getmedia), media))
                {
                    string uri = resourceLoader.Resolve(doc.GetBaseUri(), href);
                    // Already memoized URIs are not prefetched again.
                    if (!memoizedCssByUri.ContainsKey((object)uri))
                    {
                        resourceLoader.Prefetch(uri);
                    }
                }
            }
            else if (!JString.Equals(child.GetTagName(), (object)Br.Getcontent__STYLE_))
            {
                // Elements named Br.Getcontent__STYLE_ are not searched; every other element is.
                PrefetchLinkedStyles(child, doc, media, depth + 1);
            }
        }
    }

    /// <summary>
    /// Walks elements in document order. A sheet's imports are appended before the sheet itself, so
    /// the importing sheet comes later in the cascade.
    /// </summary>
    private void CollectLinkedStyles(Element parent, Document doc, MediaContext? media, List<RallaLix.Engine.Html.Engine.Css.StyleSheet> sheets, Set<string> seen, Map<string, RallaLix.Engine.Html.Engine.Css.StyleSheet> loaded, int depth)
    {
        if (depth > 32)
        {
            return;
        }
        foreach (Element child in (System.Collections.Generic.IEnumerable<Element>)parent.GetChildElements())
        {
            string name = child.GetTagName();
            if (JString.Equals(name, (object)Br.Getcontent__STYLE_))
            {
                // A missing type defaults to Br.GetTestCss; an empty type, or one equal to it
                // ignoring case, is accepted.
                string type = child.GetAttribute(Br.Gettype, Br.GetTestCss);
                if ((JString.Length(type) <= 0 || JString.EqualsIgnoreCase(type, Br.GetTestCss)) && Matches(child.GetAttribute(Br.Getmedia), media))
                {
                    string css = child.GetTextContent();
                    // The memo key for an embedded sheet joins base URI, Br.Getchr3a and the sheet
                    // text, so the same text under another base is parsed again.
                    string keyCandidate = doc.GetBaseUri() + Br.Getchr3a + css;
                    RallaLix.Engine.Html.Engine.Css.StyleSheet? cached = memoizedCssByUri.Get((object)keyCandidate);
                    if (cached == null)
                    {
                        cached = CssParser.Parse(css, StyleSheet.Origin.AUTHOR);
                        // href is the document base. URLs inside embedded sheets are not rebased.
                        cached.href = doc.GetBaseUri();
                        memoizedCssByUri.Put(keyCandidate, cached);
                    }

                    // Without a media context, the element's media becomes a condition on the
                    // sheet; with one, non-matching sheets were already excluded.
                    MediaQuery? query = media == null ? MediaQueryParse(child.GetAttribute(Br.Getmedia)) : null;
                    FollowImports(cached, doc.GetBaseUri(), media, seen, sheets, depth, query);
                    ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)sheets).Add(cached.WithCondition(query));
                }
            }
            else if (JString.Equals(name, (object)Br.Getbody))
            {
                string rel = JString.ToLowerCase(child.GetAttribute(Br.Getrel, Br.Getx4d_), Locale.ENGLISH);
                if (JString.Contains(rel, Br.Getstylesheet) && !JString.Contains(rel, Br.Getx20_alternate) && Matches(child.GetAttribute(Br.Getmedia), media))
                {
                    string? href = child.GetAttribute(Br.Getx5f_path);
                    if (href != null && JString.Length(href) != 0 && config.loadExternalResources)
                    {
                        string uri = resourceLoader.Resolve(doc.GetBaseUri(), href);
                        // A URI already seen is not loaded again. If a link earlier in this call
                        // loaded it, that sheet moves to the end, so the later link position wins.
                        if (!((Collection<string>)seen).Add(uri))
                        {
                            RallaLix.Engine.Html.Engine.Css.StyleSheet dup = loaded.Get((object)uri);
                            if (dup != null && ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)sheets).Remove((object)dup))
                            {
                                ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)sheets).Add(dup);
                            }
                        }
                        else
                        {
                            MediaQuery? query = media == null ? MediaQueryParse(child.GetAttribute(Br.Getmedia)) : null;
                            RallaLix.Engine.Html.Engine.Css.StyleSheet? loadedSheet = Load(uri, media, seen, sheets, depth, query);
                            if (loadedSheet != null)
                            {
                                // The conditioned sheet is the one stored in loaded, so the move
                                // above finds the same object in sheets.
                                loadedSheet = loadedSheet.WithCondition(query);
                                ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)sheets).Add(loadedSheet);
                                loaded.Put(uri, loadedSheet);
                            }
                        }
                    }
                }
            }
            else
            {
                // Other elements are searched recursively at depth + 1.
                CollectLinkedStyles(child, doc, media, sheets, seen, loaded, depth + 1);
            }
        }
    }

    private RallaLix.Engine.Html.Engine.Css.StyleSheet? Load(string uri, MediaContext? media, Set<string> seen, List<RallaLix.Engine.Html.Engine.Css.StyleSheet> sheets, int depth, MediaQuery? query)
    {
        try
        {
            // A memo hit skips reading and parsing, but imports are still followed into the
            // current list.
            RallaLix.Engine.Html.Engine.Css.StyleSheet? ss = memoizedCssByUri.Get((object)uri);
            if (ss == null)
            {
                ss = CssParser.Parse(resourceLoader.ReadText(uri, config.defaultCharset), StyleSheet.Origin.AUTHOR);
                // href and rebased URLs are set before memoizing, so later memo hits are already
                // rebased.
                ss.href = uri;
                RebaseUrls(ss, uri);
                memoizedCssByUri.Put(uri, ss);
            }

            FollowImports(ss, uri, media, seen, sheets, depth, query);
            return ss;
        }
        catch (System.Exception)
        {
            // Any exception, from reading or from parsing, yields null, and the link adds nothing.
            return null;
        }
    }

    /// <summary>Resolve url() values in a sheet's declarations against uri and make uri its font faces' base</summary>
    private void RebaseUrls(RallaLix.Engine.Html.Engine.Css.StyleSheet ss, string uri)
    {
        // Declarations are replaced in place in the sheet's own lists; only changed values get a
        // new Declaration.
        for (int n = 0; n < ((Collection<StyleSheet.ConditionalRule>)ss.rules).Size(); n++)
        {
            List<RallaLix.Engine.Html.Engine.Css.Declaration> declarations = ss.rules.Get(n).rule.declarations;
            for (int k = 0; k < ((Collection<RallaLix.Engine.Html.Engine.Css.Declaration>)declarations).Size(); k++)
            {
                RallaLix.Engine.Html.Engine.Css.Declaration declaration = declarations.Get(k);
                CssValue rebased = RebaseUrls(declaration.value, uri);
                if ((object)rebased != (object)declaration.value)
                {
                    RallaLix.Engine.Html.Engine.Css.Declaration d = new RallaLix.Engine.Html.Engine.Css.Declaration(declaration.property, rebased, declaration.important, declaration.pendingSubstitution);
                    // The copy carries over property, importance, pending substitution and the
                    // unitless quirk flag.
                    d.unitlessQuirk = declaration.unitlessQuirk;
                    declarations.Set(k, d);
                }
            }
        }
        for (int n = 0; n < ((Collection<StyleSheet.FontFace>)ss.fontFaces).Size(); n++)
        {
            // Font faces take uri as their base, so their sources resolve against the sheet and
            // not the document.
            ss.fontFaces.Get(n).baseUri = uri;
        }
    }

    /// <summary>
    /// Value with relative url() references resolved against uri, also inside lists and
    /// functions; empty and fragment-only urls stay, and the value itself is returned when
    /// nothing changed
    /// </summary>
    private CssValue RebaseUrls(CssValue value, string uri)
    {
        if (value is CssValue.Url urlValue)
        {
            string? url = urlValue.url;
            // Empty, whitespace-only and fragment-only urls are returned unchanged.
            if (url == null || JString.Length(JString.Trim(url)) == 0 || JString.StartsWith(JString.Trim(url), Br.Getx23))
            {
                return value;
            }
            string resolved = resourceLoader.Resolve(uri, url);
            // The same instance comes back when resolution leaves the text unchanged; callers
            // detect change by identity.
            if (resolved != null && !JString.Equals(resolved, (object)url))
            {
                return new CssValue.Url(resolved);
            }

            return value;
        }
        if (value is CssValue.ValueList valueList)
        {
            List<CssValue>? copy = null;
            for (int n = 0; n < ((Collection<CssValue>)valueList.items).Size(); n++)
            {
                CssValue item = valueList.items.Get(n);
                CssValue rewritten = RebaseUrls(item, uri);
                // Copy on first change: the list is copied only when an item changes, and every
                // later item is written into the copy. Example: items [a, url, b] copy at index 1
                // and set indices 1 and 2.
                if ((object)rewritten != (object)item && copy == null)
                {
                    copy = new ArrayList<CssValue>((System.Collections.Generic.IEnumerable<CssValue>)valueList.items);
                }

                copy?.Set(n, rewritten);
            }

            if (copy != null)
            {
                return new CssValue.ValueList(copy, valueList.separator);
            }

            return value;
        }
        if (value is CssValue.Function function)
        {
            List<CssValue>? copy = null;
            for (int n = 0; n < ((Collection<CssValue>)function.args).Size(); n++)
            {
                CssValue item = function.args.Get(n);
                CssValue rewritten = RebaseUrls(item, uri);
                // Function arguments follow the same copy-on-first-change rule as value lists.
                if ((object)rewritten != (object)item && copy == null)
                {
                    copy = new ArrayList<CssValue>((System.Collections.Generic.IEnumerable<CssValue>)function.args);
                }

                copy?.Set(n, rewritten);
            }

            if (copy != null)
            {
                return new CssValue.Function(function.name, copy);
            }

            return value;
        }
        return value;
    }

    /// <summary>Prefetch, then load, the imports of a sheet that apply to the media, appending them to sheets</summary>
    private void FollowImports(RallaLix.Engine.Html.Engine.Css.StyleSheet ss, string uri, MediaContext? media, Set<string> seen, List<RallaLix.Engine.Html.Engine.Css.StyleSheet> sheets, int depth, MediaQuery? importCondition)
    {
        // Does nothing when imports or external loading are disabled, or beyond depth 8.
        if (!config.followImports || !config.loadExternalResources || depth > 8)
        {
            return;
        }
        // The first loop only prefetches imports that are neither seen nor memoized; the second
        // loop loads them in order.
        for (int n = 0; n < ((Collection<StyleSheet.Import>)ss.imports).Size(); n++)
        {
            StyleSheet.Import import = ss.imports.Get(n);
            if (import.media == null || media == null || import.media.Matches(media))
            {
                string resolved = resourceLoader.Resolve(uri, import.href);
                if (!((Collection<string>)seen).Contains((object)resolved) && !memoizedCssByUri.ContainsKey((object)resolved))
                {
                    resourceLoader.Prefetch(resolved);
                }
            }
        }
        for (int n = 0; n < ((Collection<StyleSheet.Import>)ss.imports).Size(); n++)
        {
            StyleSheet.Import import = ss.imports.Get(n);
            if (media == null || import.media == null || import.media.Matches(media))
            {
                string resolved = resourceLoader.Resolve(uri, import.href);
                // seen.Add both tests and marks, so a cycle or a repeated import loads only once.
                if (((Collection<string>)seen).Add(resolved))
                {
                    // Without a media context, conditions nest: the import's own media is combined
                    // with the enclosing condition through Within. With a context no condition is
                    // attached, because non-matching imports were skipped.
                    MediaQuery? innerQuery = media != null ? null : import.media == null ? importCondition : import.media.Within(importCondition);
                    RallaLix.Engine.Html.Engine.Css.StyleSheet? imported = Load(resolved, media, seen, sheets, depth + 1, innerQuery);
                    if (imported != null)
                    {
                        ((Collection<RallaLix.Engine.Html.Engine.Css.StyleSheet>)sheets).Add(imported.WithCondition(innerQuery));
                    }
                }
            }
        }
    }

    /// <summary>Whether a media query (empty or absent matches everything) admits the context</summary>
    private static bool Matches(string? query, MediaContext? ctx)
    {
        // A null context, or a null or blank query, matches. Otherwise the query is parsed again
        // on every call.
        if (ctx == null || query == null || JString.Length(JString.Trim(query)) == 0)
        {
            return true;
        }
        return MediaQuery.Parse(query).Matches(ctx);
    }

    /// <summary>A stylesheet's media condition; null when absent or blank</summary>
    private static MediaQuery? MediaQueryParse(string? query)
    {
        if (query != null && JString.Length(JString.Trim(query)) != 0)
        {
            return MediaQuery.Parse(query);
        }
        return null;
    }

    /// <summary>Creates SVG fonts through the engine's font resolver</summary>
    private sealed class SvgFontFactory : SVGParser.FontFactory
    {
        private readonly HtmlEngine engine;

        public SvgFontFactory(HtmlEngine engine)
        {
            this.engine = engine;
        }

        public Font Create(string family, int style, float size)
        {
            // Reads the engine's fontResolver at call time.
            return engine.fontResolver.Font(family, style, size);
        }
    }

    /// <summary>Collects page-break elements that change the layout width or the page format</summary>
    private sealed class PageBreakCollector : NodeVisitor
    {
        private readonly List<Pd4mlExtensions.PageBreak> found;

        public PageBreakCollector(List<Pd4mlExtensions.PageBreak> found)
        {
            this.found = found;
        }

        public void Head(Node node)
        {
            if (node is Element element && element.Is_(Br.GetpageBreakTag))
            {
                Pd4mlExtensions.PageBreak pageBreak = Pd4mlExtensions.ParseBreak(element);
                // A break is kept when it sets a positive HTML width, resets the width or page
                // format, rotates, or gives both page width and height. Example: a page width
                // without a height is not a format change.
                bool formatChange = pageBreak.resetPageFormat || pageBreak.rotate || pageBreak.pageWidth > 0f && pageBreak.pageHeight > 0f;
                if (pageBreak.htmlWidth > 0f || pageBreak.htmlWidthReset || formatChange)
                {
                    ((Collection<Pd4mlExtensions.PageBreak>)found).Add(pageBreak);
                }
            }
        }

        public void Tail(Node node)
        {
        }
    }

    /// <summary>Flags whether any inline style attribute mentions the page property</summary>
    private sealed class PagePropertyFinder : NodeVisitor
    {
        private readonly bool[] found;

        public PagePropertyFinder(bool[] found)
        {
            this.found = found;
        }

        public void Head(Node node)
        {
            // Once a match is found, later nodes are skipped. The test is a substring check on the
            // lower-cased attribute, so text such as page-break-before also counts.
            if (!found[0] && node is Element element)
            {
                string? style = element.GetAttribute(Br.Getcontent__STYLE_);
                found[0] = style != null && JString.Contains(JString.ToLowerCase(style, Locale.ENGLISH), Br.Getpage);
            }
        }

        public void Tail(Node node)
        {
        }
    }

    /// <summary>Adds the font families declared in inline style attributes</summary>
    private sealed class InlineFontFamilyCollector : NodeVisitor
    {
        private readonly HtmlEngine engine;
        private readonly Set<string> families;

        public InlineFontFamilyCollector(HtmlEngine engine, Set<string> families)
        {
            this.engine = engine;
            this.families = families;
        }

        public void Head(Node node)
        {
            if (node is Element element)
            {
                string? style = element.GetAttribute(Br.Getcontent__STYLE_);
                if (style != null && JString.Length(style) > 0)
                {
                    // Each non-empty style attribute is parsed into declarations and handed to
                    // CollectDeclarations.
                    engine.CollectDeclarations(CssParser.ParseDeclarations(style), families);
                }
            }
        }

        public void Tail(Node node)
        {
        }
    }
}

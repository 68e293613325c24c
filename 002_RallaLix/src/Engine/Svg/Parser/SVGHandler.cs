/*
 * Renders an SVG document that arrives as SAX callbacks, drawing either into an image it creates
 * itself or into a parent graphics passed to the constructor. StartElement runs each element
 * through the CSS cascade engine, merges attributes and cascaded values into Properties, and then
 * draws a shape, records a definition (gradient, clip path, path, or id-keyed markup in defx), or
 * opens a text block. EndElement pops the cascade and then lays out and draws collected text,
 * registers finished gradients, and unwinds transforms, contexts and clips. The transform stack,
 * transformPushed flags, contextStack and clipStack are shared across the callbacks, so pushes
 * made when an element starts must be matched when it ends. A `use` element re-parses markup saved
 * in defx through this same handler, and the recursion flag guards that. In idle mode most drawing
 * is skipped, but coordinate limits are still widened for shapes and text.
 */
using System;
using baa;
using RallaLix.Awt;
using RallaLix.Engine.Css;
using RallaLix.Engine.Css.Util;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Xml.Parsers;
using RallaLix.Org.Xml.Sax;
using RallaLix.Org.Xml.Sax.Helpers;

namespace RallaLix.Engine.Svg.Parser
{
    /// <summary>
    /// SVG Handler
    /// </summary>
    public class SVGHandler : DefaultHandler
    {
        /// <summary>
        /// Svg defs (path, clip path and gradient map)
        /// </summary>
        public class SVGDefs
        {

            /// <summary>
            /// Path map
            /// </summary>
            public HashMap<object, object> pathMap;

            /// <summary>
            /// Clip path map
            /// </summary>
            public HashMap<object, object> clipPathMap;

            /// <summary>
            /// Gradient map
            /// </summary>
            public HashMap<object, object> gradientMap;

            /// <summary>
            /// Gradient reference map
            /// </summary>
            public HashMap<object, object> gradientRefMap;

            /// <summary>
            /// Constructor
            /// </summary>
            public SVGDefs()
            {
                // All four maps start empty. pathMap and clipPathMap fill while path and clipPath
                // elements are read. At the end of each gradient element that has an id,
                // gradientMap and gradientRefMap receive the same Gradient object under that id.
                pathMap = new HashMap<object, object>();
                clipPathMap = new HashMap<object, object>();
                gradientMap = new HashMap<object, object>();
                gradientRefMap = new HashMap<object, object>();
            }
        }

        /// <summary>
        /// Clip path element, subelement of the object to be clipped
        /// </summary>
        public class ClipPathElement
        {
            /// <summary>
            /// Back-reference to the owning handler. SetClipPath reads the owner's viewport and
            /// view-box sizes through it to resolve percentage lengths and default sizes.
            /// </summary>
            public readonly SVGHandler outer__;

            /// <summary>
            /// The tag name of the clip path element (for example rect)
            /// </summary>
            public string tagName;

            /// <summary>
            /// General path
            /// </summary>
            public GeneralPath p;

            /// <summary>
            /// The x coordinate of the rectangle or ellipse
            /// </summary>
            public System.Nullable<float> x;

            /// <summary>
            /// The y coordinate of the rectangle or ellipse
            /// </summary>
            public System.Nullable<float> y;

            /// <summary>
            /// The width of the rectangle
            /// </summary>
            public System.Nullable<float> rWidth;

            /// <summary>
            /// The height of the rectangle
            /// </summary>
            public System.Nullable<float> rHeight;

            /// <summary>
            /// Rx rectangle radius
            /// </summary>
            public System.Nullable<float> rx;

            /// <summary>
            /// Ry rectangle radius
            /// </summary>
            public System.Nullable<float> ry;

            /// <summary>
            /// The center x coordinate of the circle or ellipse
            /// </summary>
            public System.Nullable<float> centerX;

            /// <summary>
            /// The center y coordinate of the circle or ellipse
            /// </summary>
            public System.Nullable<float> centerY;

            /// <summary>
            /// The radius of a circle
            /// </summary>
            public System.Nullable<float> radius;

            /// <summary>
            /// The x radius of the ellipse
            /// </summary>
            public System.Nullable<float> radiusX;

            /// <summary>
            /// The y radius of the ellipse
            /// </summary>
            public System.Nullable<float> radiusY;

            /// <summary>
            /// Name of the element that applied this clip path
            /// </summary>
            internal string caller;

            /// <summary>
            /// Constructor
            /// </summary>
            public ClipPathElement(SVGHandler outer__)
            {
                // The handler is stored so that clip geometry read later is measured against the
                // viewport of the svg element that was active when the clip child was parsed.
                this.outer__ = outer__;
            }

            /// <summary>
            /// String representation
            /// </summary>
            /// <returns>string</returns>
            public override string ToString() // NOSONAR
            {
                // Joins a fixed prefix with tagName. tagName stays null until SetClipPath runs, so
                // an element that was never filled shows only the prefix.
                return baa.bgq.Bit() + tagName;
            }

            /// <summary>
            /// Set the clip path
            /// </summary>
            /// <param name="tagName">tag name</param>
            /// <param name="pp">properties</param>
            public virtual void SetClipPath(string tagName, Properties pp)
            {
                // The tag is stored before the branches run, so ApplyClip can choose a shape by
                // name later. A tag that matches none of the branches leaves every geometry field
                // null. Each child of a clipPath calls this method again on the same element, so
                // the last child's tag wins, while fields set by earlier children keep their
                // values.
                this.tagName = tagName;
                if (JString.Equals(tagName, baa.bgq.js()))
                {
                    // x and y default to 0. GetLengthAttr resolves a percentage against the
                    // owner's viewport size only when that size is positive; otherwise it reads a
                    // plain number.
                    x = GetLengthAttr(pp, baa.bgq.BQ(), outer__.viewportWidth, JFloat.ValueOf(0));
                    y = GetLengthAttr(pp, baa.bgq.jw(), outer__.viewportHeight, JFloat.ValueOf(0));
                    // The fallback for width and height is the attribute scaled against the
                    // owner's view-box size. GetLengthAttr uses this fallback when the attribute
                    // is missing, or reads it as a plain number when the value is not a usable
                    // percentage.
                    rWidth = GetLengthAttr(pp, baa.bgq.jX(), outer__.viewportWidth, pp.GetScalledFloatAttr(baa.bgq.jX(), JFloat.ValueOf(outer__.viewBoxWidth)));
                    rHeight = GetLengthAttr(pp, baa.bgq.jx(), outer__.viewportHeight, pp.GetScalledFloatAttr(baa.bgq.jx(), JFloat.ValueOf(outer__.viewBoxHeight)));
                    // Corner radii are read raw with no default. ApplyClip rounds the corners only
                    // when both radii are present.
                    rx = pp.GetFloatAttr(baa.bgq.KN());
                    ry = pp.GetFloatAttr(baa.bgq.Kn());
                }
                else if (JString.Equals(tagName, baa.bgq.jT()))
                {
                    // Centre and radius have no defaults. ApplyClip builds a circle clip only when
                    // all three values were found.
                    centerX = pp.GetFloatAttr(baa.bgq.jO());
                    centerY = pp.GetFloatAttr(baa.bgq.jo());
                    radius = pp.GetFloatAttr(baa.bgq.jp());
                }
                else if (JString.Equals(tagName, baa.bgq.jt()))
                {
                    // The ellipse shape stores its radii in radiusX and radiusY, reusing the same
                    // attribute names as the rectangle's corner radii. ApplyClip needs all four
                    // values.
                    centerX = pp.GetFloatAttr(baa.bgq.jO());
                    centerY = pp.GetFloatAttr(baa.bgq.jo());
                    radiusX = pp.GetFloatAttr(baa.bgq.KN());
                    radiusY = pp.GetFloatAttr(baa.bgq.Kn());
                }
                else if (JString.Equals(tagName, baa.bgq.jU()))
                {
                    // The point list is parsed into one flat array of alternating x and y values.
                    Numbers nb = pp.GetNumberParseAttr(baa.bgq.KP());
                    if (!Equals(null, nb))
                    {
                        float[] nbs = nb.numberArray;
                        // At least one coordinate pair is needed. A single number, or no numbers,
                        // leaves p null, and a later path-based clip then receives null.
                        if (nbs.Length > 1)
                        {
                            string wr = pp.GetString(baa.bgq.BiU());
                            // Winding rule 1 is the default. It switches to 0 only when the
                            // fill-rule string matches the fixed value case-insensitively, the
                            // same 1/0 convention the polygon drawing branch uses for "evenodd".
                            int windRule = 1;
                            if (JString.EqualsIgnoreCase(baa.bgq.KQ(), wr))
                            {
                                windRule = 0;
                            }
                            // The path starts at the first pair, each later pair adds a straight
                            // segment, and the outline is closed. For the points 0,0 10,0 10,10
                            // this makes a closed triangle.
                            p = new GeneralPath(windRule);
                            ((Path2D.Float)p).MoveTo(nbs[0], nbs[1]);
                            // The index moves by two, so nbs[k] is an x value and nbs[k+1] is the
                            // matching y value.
                            for (int k = 2; k < nbs.Length; k += 2)
                            {
                                float x = nbs[k];
                                float y = nbs[k + 1];
                                ((Path2D.Float)p).LineTo(x, y);
                            }
                            ((Path2D)p).ClosePath();
                        }
                    }
                }
                else if (JString.Equals(tagName, baa.bgq.ju()))
                {
                    // Path data is handed to the shared path parser, and the resulting GeneralPath
                    // becomes the clip outline.
                    p = Path.ParsePath(pp.GetStringAttr(baa.bgq.Kq()));
                }
            }

            /// <summary>
            /// Set caller
            /// </summary>
            /// <param name="localName">local name</param>
            public virtual void SetCaller(string localName)
            {
                // EndElement compares this name with each closing tag. The clip on top of
                // clipStack is cleared when the first element with the same local name ends.
                this.caller = localName;
            }

            /// <summary>
            /// Return caller
            /// </summary>
            /// <returns>local name</returns>
            public virtual string GetCaller()
            {
                // Read by EndElement while it matches closing tags against the clip on top of
                // clipStack.
                return this.caller;
            }
        }

        /// <summary>
        /// X offset in the parent graphics
        /// </summary>
        private int originX;

        /// <summary>
        /// Y offset in the parent graphics
        /// </summary>
        private int originY;

        /// <summary>
        /// Base width
        /// </summary>
        private int baseWidth;

        /// <summary>
        /// Base height
        /// </summary>
        private int baseHeight;

        /// <summary>
        /// Parent graphics (null when drawing into an own image)
        /// </summary>
        private Graphics2D parentGraphics;

        /// <summary>
        /// X scale
        /// </summary>
        private float scaleX;

        /// <summary>
        /// Y scale
        /// </summary>
        private float scaleY;

        /// <summary>
        /// Picture
        /// </summary>
        public BufferedImage picture;

        /// <summary>
        /// Canvas
        /// </summary>
        public Graphics2D canvas;

        /// <summary>
        /// Rectangle
        /// </summary>
        public Rectangle rect;

        /// <summary>
        /// Svg boudaries
        /// </summary>
        public Rectangle bounds;

        /// <summary>
        /// Idle mode (don't draw at all. Useful for JSVG)
        /// </summary>
        public bool idleMode;

        /// <summary>
        /// True if it's in a hidden group (don't draw)
        /// </summary>
        private bool hidden;

        /// <summary>
        /// Hidden group depth
        /// </summary>
        private int hiddenDepth;

        /// <summary>
        /// True if we are in the main group (only its bounds are read)
        /// </summary>
        private bool mainGroup;

        /// <summary>
        /// True if we are inside the desc element
        /// </summary>
        private bool inDesc;

        /// <summary>
        /// True if we are inside a filter primitive
        /// </summary>
        private bool inFilter;

        /// <summary>
        /// True while definitions are collected
        /// </summary>
        private bool collectingDefs;

        /// <summary>
        /// Stack to keep track of transforms
        /// </summary>
        private Stack<object> transformStack;

        /// <summary>
        /// Stack to keep track of inherited style contexts
        /// </summary>
        private Stack<object> contextStack;

        /// <summary>
        /// Stack of flags telling whether an element pushed a transform
        /// </summary>
        private Stack<object> transformPushed;

        /// <summary>
        /// True if we are in the style element
        /// </summary>
        private bool inStyle;

        /// <summary>
        /// CSS stylesheet
        /// </summary>
        private string styleText;

        /// <summary>
        /// Text object
        /// </summary>
        private Text currentText;

        /// <summary>
        /// Path element referenced by the current text path
        /// </summary>
        private ClipPathElement textPathElement;

        /// <summary>
        /// Text properties
        /// </summary>
        private TextProperties savedTextProperties;

        /// <summary>
        /// Svg defs (path, clip path, gradient)
        /// </summary>
        public SVGDefs svgDefs;

        /// <summary>
        /// Gradient
        /// </summary>
        public Gradient gradient;

        /// <summary>
        /// All local stylesheets
        /// </summary>
        private Vector<object> localStylesheets;

        /// <summary>
        /// Cascade engine
        /// </summary>
        private CascadeEngine cascadeEngine;

        /// <summary>
        /// CSS parser
        /// </summary>
        private CSSParser cssParser;

        /// <summary>
        /// Svg width
        /// </summary>
        public float width;

        /// <summary>
        /// Svg height
        /// </summary>
        public float height;

        /// <summary>
        /// View box width
        /// </summary>
        private float viewBoxWidth;

        /// <summary>
        /// View box height
        /// </summary>
        private float viewBoxHeight;

        /// <summary>
        /// Viewport width (reference for percentages)
        /// </summary>
        private float viewportWidth;

        /// <summary>
        /// Viewport height (reference for percentages)
        /// </summary>
        private float viewportHeight;

        /// <summary>
        /// SVG parser
        /// </summary>
        public SVGParser parser;

        /// <summary>
        /// Special graphics mode
        /// </summary>
        private bool specialGraphicsMode;

        /// <summary>
        /// Translate X
        /// </summary>
        private int translateX;

        /// <summary>
        /// Translate Y
        /// </summary>
        private int translateY;

        /// <summary>
        /// Document limits
        /// </summary>
        public Rectangle limits;

        /// <summary>
        /// Defs map
        /// </summary>
        public HashMap<object, object> defx;

        /// <summary>
        /// String from defs
        /// </summary>
        public StringBuilder sbx;

        /// <summary>
        /// Nesting in svg
        /// </summary>
        public int svgNesting;

        /// <summary>
        /// Recursion
        /// </summary>
        public bool recursion;

        /// <summary>
        /// Last path element with an id
        /// </summary>
        private ClipPathElement pathElement;

        /// <summary>
        /// Clip path being defined
        /// </summary>
        private ClipPathElement currentClipPath;

        /// <summary>
        /// Clip path last applied
        /// </summary>
        private ClipPathElement activeClipPath;

        /// <summary>
        /// Clip path stack, clip areas
        /// </summary>
        private Stack<object> clipStack;

        /// <summary>
        /// Resolves a length attribute. A missing attribute returns defaultValue. A trimmed value
        /// ending in "%" is scaled against reference, but only when reference is positive. Any
        /// other value is parsed as a plain float, falling back to defaultValue. While the viewport
        /// is still -1 (unset), "50%" therefore takes the plain-float path instead of being scaled.
        /// </summary>
        private static System.Nullable<float> GetLengthAttr(Properties props, string name, float reference, System.Nullable<float> defaultValue)
        {
            string value = props.GetStringAttr(name);
            if (value == null)
            {
                // A null default passes straight through, so callers that need a number check
                // HasValue afterwards.
                return defaultValue;
            }
            else if (JString.EndsWith(JString.Trim(value), "%") && reference > 0)
            {
                // Passing the reference lets the properties helper turn the percentage into an
                // absolute length, for example against a viewport width of 200.
                return props.GetScalledFloatAttr(name, JFloat.ValueOf(reference));
            }
            else
            {
                // Non-percentage values, and percentages with no positive reference, are read as
                // plain floats.
                return props.GetFloatAttr(name, defaultValue);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseWidth">base width</param>
        public SVGHandler(int baseWidth)
        {
            // Square-base constructor: baseHeight copies baseWidth, both scales start at 1, and a
            // new parser is created. With no parent graphics, the root svg element later creates
            // its own image.
            rect = new Rectangle();
            bounds = null;
            idleMode = false;
            hidden = false;
            hiddenDepth = 0;
            transformStack = new Stack<object>();
            contextStack = new Stack<object>();
            transformPushed = new Stack<object>();
            inStyle = false;
            styleText = baa.bgq.M();
            svgDefs = new SVGDefs();
            gradient = null;
            localStylesheets = new Vector<object>();
            cascadeEngine = new CascadeEngine();
            cssParser = new CSSParser();
            // A viewport of -1 means the size is not yet known. GetLengthAttr then ignores
            // percentages until the root svg element sets real values.
            viewportWidth = -1;
            viewportHeight = -1;
            translateX = 0;
            translateY = 0;
            // Limits start inverted, with +infinity on the left and top and -infinity on the right
            // and bottom, so the first point passed to UpdateLimits sets all four edges at once.
            limits = new Rectangle(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);
            defx = new HashMap<object, object>();
            sbx = new StringBuilder();
            svgNesting = 0;
            clipStack = new Stack<object>();
            // baseWidth is the fallback width when the root svg has neither a width attribute nor
            // a view box. It is also the reference for scaled width values.
            this.baseWidth = baseWidth;
            baseHeight = baseWidth;
            scaleX = 1;
            scaleY = 1;
            parser = new SVGParser();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseWidth">base width</param>
        /// <param name="baseHeight">base height</param>
        /// <param name="scale">scale</param>
        public SVGHandler(int baseWidth, int baseHeight, float scale)
        {
            // Same initial state as the square constructor, but the base box can be rectangular
            // and a uniform scale is supplied.
            rect = new Rectangle();
            bounds = null;
            idleMode = false;
            hidden = false;
            hiddenDepth = 0;
            transformStack = new Stack<object>();
            contextStack = new Stack<object>();
            transformPushed = new Stack<object>();
            inStyle = false;
            styleText = baa.bgq.M();
            svgDefs = new SVGDefs();
            gradient = null;
            localStylesheets = new Vector<object>();
            cascadeEngine = new CascadeEngine();
            cssParser = new CSSParser();
            viewportWidth = -1;
            viewportHeight = -1;
            translateX = 0;
            translateY = 0;
            limits = new Rectangle(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);
            defx = new HashMap<object, object>();
            sbx = new StringBuilder();
            svgNesting = 0;
            clipStack = new Stack<object>();
            this.baseWidth = baseWidth;
            this.baseHeight = baseHeight;
            // The supplied scale is used as a multiplier in the own-image branch only when the
            // root svg gives both width and height; otherwise the computed view-box ratio replaces
            // it.
            scaleX = scale;
            scaleY = scale;
            parser = new SVGParser();
        }

        /// <summary>
        /// Set font factory
        /// </summary>
        /// <param name="fonts">font factory</param>
        public virtual void SetFontFactory(SVGParser.FontFactory fonts)
        {
            // The call goes to the parser held by this handler. With the parent-graphics
            // constructor that is the caller's parser, so the caller's instance is changed too.
            parser.SetFontFactory(fonts);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="baseWidth">width</param>
        /// <param name="baseHeight">height</param>
        /// <param name="g">graphics 2D</param>
        /// <param name="parser">svg parser</param>
        public SVGHandler(int x, int y, int baseWidth, int baseHeight, Graphics2D g, SVGParser parser)
        {
            // Constructor for drawing into an existing graphics. The origin becomes a translation,
            // the base box is the target size, and the caller's parser, with its font factory, is
            // shared instead of a new one being created.
            rect = new Rectangle();
            bounds = null;
            idleMode = false;
            hidden = false;
            hiddenDepth = 0;
            transformStack = new Stack<object>();
            contextStack = new Stack<object>();
            transformPushed = new Stack<object>();
            inStyle = false;
            styleText = baa.bgq.M();
            svgDefs = new SVGDefs();
            gradient = null;
            localStylesheets = new Vector<object>();
            cascadeEngine = new CascadeEngine();
            cssParser = new CSSParser();
            viewportWidth = -1;
            viewportHeight = -1;
            translateX = 0;
            translateY = 0;
            limits = new Rectangle(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);
            defx = new HashMap<object, object>();
            sbx = new StringBuilder();
            svgNesting = 0;
            clipStack = new Stack<object>();
            // The origin offset is turned into a translation at the root svg, before any view-box
            // scaling, so the drawing lands at (x, y) in the parent graphics.
            originX = x;
            originY = y;
            this.baseWidth = baseWidth;
            this.baseHeight = baseHeight;
            // A non-null parentGraphics sends the root svg element down the branch that fits the
            // drawing into baseWidth by baseHeight instead of creating an image.
            parentGraphics = g;
            scaleX = 1;
            scaleY = 1;
            this.parser = parser;
        }

        /// <summary>
        /// Return the image
        /// </summary>
        /// <returns>buffered image</returns>
        public virtual BufferedImage GetImage()
        {
            // Returns null until a root svg element has been processed with no parent graphics and
            // idle mode off, because only that branch assigns picture.
            return picture;
        }

        /// <summary>
        /// Set idle mode
        /// </summary>
        /// <param name="mode"></param>
        public virtual void SetIdleMode(bool mode)
        {
            // Set this before parsing. PushTransform and PopTransform both check the flag, so
            // their pushes and pops match only while it stays the same for the whole of an
            // element.
            idleMode = mode;
        }

        /// <summary>
        /// Start document
        /// </summary>
        public override void StartDocument() // NOSONAR
        {
            // empty on purpose
        }

        /// <summary>
        /// End document
        /// </summary>
        public override void EndDocument() // NOSONAR
        {
            // empty on purpose
        }

        /// <summary>
        /// Prepares the canvas colour for filling and reports whether the caller should fill.
        /// "display:none" gives false. Idle mode gives true without touching the canvas. A url()
        /// fill uses the first stop colour of the named gradient. Otherwise the resolved fill
        /// colour is used with fill-opacity folded into its alpha. An element with neither fill nor
        /// stroke is filled black, and any other case gives false.
        /// </summary>
        private bool ApplyFill(Properties props, Context parent, HashMap<object, object> gradients, float x, float y, float w, float h)
        {
            if (JString.Equals("none", props.GetString("display")))
            {
                return false;
            }

            if (idleMode)
            {
                return true;
            }

            string fill = props.GetString("fill");
            float opacity;
            System.Nullable<float> fo; // NOSONAR
            // fill-opacity defaults to 1. Only values in [0, 1) change the alpha below, so 1 keeps
            // the colour's own alpha.
            fo = props.GetFloat("fill-opacity", (float)1);
            opacity = (float)fo; // NOSONAR

            if (fill is not null && JString.StartsWith(fill, "url("))
            {
                // The "#" must come after position 0. For "url(#grad1)" the hash is at index 4,
                // the rest is "grad1)", the ")" is cut off, and the id is "grad1".
                int hash = JString.IndexOf(fill, "#");
                if (hash > 0)
                {
                    string id = JString.Substring(fill, hash + 1);
                    int close = JString.IndexOf(id, ")");
                    if (close >= 0)
                    {
                        id = JString.Substring(id, 0, close);
                    }
                    id = JString.Trim(id);
                    // One trailing quote is removed. "url('#g')" gives "g')", which is cut at ")"
                    // to "g'" and then trimmed to "g".
                    if (JString.EndsWith(id, "'") || JString.EndsWith(id, "\""))
                    {
                        id = JString.Substring(id, 0, JString.Length(id) - 1);
                    }
                    // The id is looked up among gradients that have finished registering. An
                    // unknown id gives false, so the shape is not filled.
                    Gradient gr = (Gradient)gradients.Get(id);
                    if (gr is not null)
                    {
                        try
                        {
                            // A gradient is painted as the solid colour of its first stop. Errors
                            // while reading the stop list are printed and the method still reports
                            // a fill.
                            if (gr.colors is not null && gr.colors.Size() > 0)
                            {
                                canvas.SetColor((Color)gr.colors.Get(0));
                            }
                        }
                        catch (Exception ex)
                        {
                            JThrowable.PrintStackTrace(ex);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            canvas.SetPaint(null);
            // The colour is resolved against the current inherited context, so values such as
            // currentColor-style references can come from ancestors.
            Color color = props.GetColor("fill", CurrentContext());
            if (color is not null)
            {
                // A fully transparent colour gives false, so nothing is filled. For opacity 0.5
                // the alpha becomes (int)(0.5*255) = 127, which replaces the colour's own alpha.
                if (color.GetAlpha() == 0)
                {
                    return false;
                }
                else if (opacity >= 0 && opacity < 1)
                {
                    color = new Color(color.GetRed(), color.GetGreen(), color.GetBlue(), JavaCast.ToInt((double)(opacity * 255)));
                }
                canvas.SetColor(color);
                return true;
            }
            // With no fill and no stroke specified, the SVG default black fill applies.
            if (props.GetString("fill") is null && props.GetString("stroke") is null)
            {
                canvas.SetColor(Color.BLACK);
                return true;
            }

            return false; // no change (inherit)
        }

        /// <summary>
        /// Builds the inherited style context that svg, g and use elements push onto contextStack.
        /// Each stroke, font, opacity and dash property comes from the element when present and
        /// from the parent otherwise. A missing stroke colour with a positive width becomes black,
        /// and a stroke colour with no width gets width 2.
        /// </summary>
        private Context CreateContext(Properties props, Context parent, HashMap<object, object> gradients)
        {
            Color strokeColor = props.GetColor("stroke", parent);
            if (strokeColor is null && parent is not null)
            {
                strokeColor = parent.strokeColor;
            }
            // stroke-width is kept nullable so that an unspecified width can be told apart from an
            // explicit 0 when the parent value is inherited.
            System.Nullable<float> strokeWidth = props.GetFloat("stroke-width");
            if (!strokeWidth.HasValue && parent is not null)
            {
                strokeWidth = parent.strokeWidth;
            }
            float lineWidth = 0;
            int cap = 0; // default butt linecap
            int join = 0; // default miter linejoin
            // Example: stroke-width="3" with no stroke colour anywhere in the chain gives black at
            // width 3. stroke="red" with no width gives red at width 2.
            if (strokeColor is null && strokeWidth.HasValue && JNumber.FloatValue(strokeWidth) > 0)
            {
                strokeColor = Color.BLACK;
            }
            if (strokeWidth.HasValue)
            {
                lineWidth = JNumber.FloatValue(strokeWidth);
            }
            else if (strokeColor is not null)
            {
                lineWidth = 2;
            }

            // Cap codes used here are butt 0, square 1 and round 2. With no value the parent's cap
            // is inherited, or 0 at the root. An unrecognised value keeps 0 instead of inheriting.
            string lineCap = props.GetString("stroke-linecap");
            if (lineCap is null && parent is not null)
            {
                cap = parent.strokeCapStyle;
            }
            else if (JString.Equals("square", lineCap))
            {
                cap = 1;
            }
            else if (JString.Equals("round", lineCap))
            {
                cap = 2;
            }
            else if (JString.Equals("butt", lineCap))
            {
                cap = 0;
            }

            // Join codes used here are miter 0, square 1 and round 2. Inheritance and the handling
            // of unknown values follow the same pattern as the cap.
            string lineJoin = props.GetString("stroke-linejoin");
            if (lineJoin is null && parent is not null)
            {
                join = parent.strokeJoinStyle;
            }
            else if (JString.Equals("miter", lineJoin))
            {
                join = 0;
            }
            else if (JString.Equals("square", lineJoin))
            {
                join = 1;
            }
            else if (JString.Equals("round", lineJoin))
            {
                join = 2;
            }

            Context context = new Context();
            // Each font property is inherited independently, so a group that sets only font-size
            // still passes on the font family of its ancestor.
            context.fontName = props.GetString("font-family");
            if (context.fontName is null && parent is not null)
            {
                context.fontName = parent.fontName;
            }
            context.fontSize = props.GetFloat("font-size");
            if (!context.fontSize.HasValue && parent is not null)
            {
                context.fontSize = parent.fontSize;
            }
            context.fontWeight = props.GetString("font-weight");
            if (context.fontWeight is null && parent is not null)
            {
                context.fontWeight = parent.fontWeight;
            }
            context.fontStyle = props.GetString("font-style");
            if (context.fontStyle is null && parent is not null)
            {
                context.fontStyle = parent.fontStyle;
            }
            context.textAnchor = props.GetString("text-anchor");
            if (context.textAnchor is null && parent is not null)
            {
                context.textAnchor = parent.textAnchor;
            }
            // The width is stored only when it was specified or implied by a stroke colour.
            // Otherwise strokeWidth stays unset, so descendants see no width to inherit from this
            // context.
            if (strokeWidth.HasValue || lineWidth > 0)
            {
                context.strokeWidth = JFloat.ValueOf(lineWidth);
            }
            context.strokeCapStyle = cap;
            context.strokeJoinStyle = join;
            context.strokeColor = strokeColor;
            string fill = props.GetString("fill");
            // For a url() fill the context stores a gradient looked up by the text between "url("
            // and the last character, for example "url(x)" gives "x". In that case no fillColor is
            // stored.
            if (fill is not null && JString.StartsWith(fill, "url("))
            {
                string gradientId = JString.Substring(fill, JString.Length("url("), JString.Length(fill) - 1);
                context.gr = (Gradient)gradients.Get(gradientId);
            }
            else
            {
                context.fillColor = props.GetColor("fill", CurrentContext());
            }
            // Opacity resolution order is the element's own fill-opacity, then the parent's, then
            // the element's general opacity. stroke-opacity follows the same order below.
            System.Nullable<float> opacity = props.GetFloat("opacity");
            context.fillOpacity = props.GetFloat("fill-opacity");
            if (!context.fillOpacity.HasValue && parent is not null)
            {
                context.fillOpacity = parent.fillOpacity;
            }
            if (!context.fillOpacity.HasValue)
            {
                context.fillOpacity = opacity;
            }
            context.strokeOpacity = props.GetFloat("stroke-opacity");
            if (!context.strokeOpacity.HasValue && parent is not null)
            {
                context.strokeOpacity = parent.strokeOpacity;
            }
            if (!context.strokeOpacity.HasValue)
            {
                context.strokeOpacity = opacity;
            }
            // A non-empty dash list on the element wins. Otherwise the parent's list, possibly
            // null, is inherited.
            Numbers dash = props.GetNumberParseAttr("stroke-dasharray");
            if (dash is not null && dash.numbers.Size() > 0)
            {
                context.dasharray = dash;
            }
            else if (parent is not null)
            {
                context.dasharray = parent.dasharray;
            }

            return context;
        }

        /// <summary>
        /// Returns the text's textLength only when lengthAdjust is "spacingAndGlyphs" and exactly
        /// one span holds non-blank text. A text with two visible spans, or with none, returns null
        /// and is drawn without stretching.
        /// </summary>
        private System.Nullable<float> GetAdjustedTextLength(TextSpan span)
        {
            TextProperties props = currentText is null ? null : currentText.props;
            if (props is null || !props.textLength.HasValue || !JString.Equals("spacingAndGlyphs", props.lengthAdjust))
            {
                return null;
            }
            int count = 0;
            // Counts only spans whose trimmed text is non-empty, so whitespace-only spans between
            // tspans do not stop the stretch.
            for (int h = 0; h < currentText.spans.Size(); h++)
            {
                TextSpan item = (TextSpan)currentText.spans.Get(h);
                if (item.text is not null && JString.Length(JString.Trim(item.text)) > 0)
                {
                    count++;
                }
            }
            if (count != 1)
            {
                return null;
            }
            return props.textLength;
        }

        /// <summary>
        /// Returns half the stroke width, which the rect branch uses to pull the fill inside the
        /// stroke. The inset applies only when some opacity is known: the element's stroke-opacity,
        /// the parent's stroke opacity, or the element's opacity. Example: stroke-width 4 with
        /// stroke-opacity set gives 2. With no opacity anywhere the result is 0.
        /// </summary>
        private float GetStrokeInset(Properties props, Context parent)
        {
            if (idleMode)
            {
                return 0;
            }
            if (JString.Equals("none", props.GetString("display")))
            {
                return 0;
            }
            System.Nullable<float> opacity = props.GetFloat("stroke-opacity");
            if (!opacity.HasValue)
            {
                if (parent is null || !parent.strokeOpacity.HasValue)
                {
                    opacity = props.GetFloat("opacity");
                }
                else
                {
                    opacity = parent.strokeOpacity;
                }
            }
            if (!opacity.HasValue)
            {
                return 0;
            }

            System.Nullable<float> strokeWidth = props.GetFloat("stroke-width");
            if (!strokeWidth.HasValue && parent is not null)
            {
                strokeWidth = parent.strokeWidth;
            }
            if (!strokeWidth.HasValue)
            {
                return 0;
            }
            return JNumber.FloatValue(strokeWidth) / 2;
        }

        /// <summary>
        /// Configures the canvas stroke and colour for outlining and returns the stroke, or null
        /// when nothing should be drawn. The colour and width come from the element or its parent
        /// context, with the same defaults as CreateContext. A width below 0.001 disables the
        /// stroke.
        /// </summary>
        private BasicStroke ApplyStroke(Properties props, Context parent)
        {
            if (idleMode)
            {
                return null;
            }

            if (JString.Equals("none", props.GetString("display")))
            {
                return null;
            }

            // The colour is resolved against the current context first, and the parent's stroke
            // colour is used only when the element gives none.
            Color color = props.GetColor("stroke", CurrentContext());
            if (color is null && parent is not null)
            {
                color = parent.strokeColor;
            }

            System.Nullable<float> strokeWidth = props.GetFloat("stroke-width");
            if (!strokeWidth.HasValue && parent is not null)
            {
                strokeWidth = parent.strokeWidth;
            }

            // A width below 0.001 (including 0 and negatives) returns null before any canvas state
            // changes, so callers skip Draw.
            if (strokeWidth.HasValue && JNumber.FloatValue(strokeWidth) < 0.001f)
            {
                return null;
            }

            float lineWidth = 0;
            int cap = 0; // default butt linecap
            int join = 0; // default miter linejoin
            if (color is null && strokeWidth.HasValue && JNumber.FloatValue(strokeWidth) > 0)
            {
                color = Color.BLACK;
            }
            if (strokeWidth.HasValue)
            {
                lineWidth = JNumber.FloatValue(strokeWidth);
            }
            else if (color is not null)
            {
                lineWidth = 2;
            }

            // If a colour or a positive width is left after the defaults, a stroke is built.
            // Otherwise null is returned and the canvas is not changed.
            if (color is not null || lineWidth > 0)
            {
                if (color is null)
                {
                    color = Color.BLACK;
                }

                // The cap is resolved as in CreateContext: inherited when absent, 0 when
                // unrecognised.
                string lineCap = props.GetString("stroke-linecap");
                if (lineCap is null && parent is not null)
                {
                    cap = parent.strokeCapStyle;
                }
                else if (JString.Equals("square", lineCap))
                {
                    cap = 1;
                }
                else if (JString.Equals("round", lineCap))
                {
                    cap = 2;
                }
                else if (JString.Equals("butt", lineCap))
                {
                    cap = 0;
                }

                // The join is resolved as in CreateContext, with the same codes.
                string lineJoin = props.GetString("stroke-linejoin");
                if (lineJoin is null && parent is not null)
                {
                    join = parent.strokeJoinStyle;
                }
                else if (JString.Equals("miter", lineJoin))
                {
                    join = 0;
                }
                else if (JString.Equals("square", lineJoin))
                {
                    join = 1;
                }
                else if (JString.Equals("round", lineJoin))
                {
                    join = 2;
                }

                // An empty or missing dash list inherits the parent's list, unless the element
                // says "none" (any case), which forces a solid line.
                Numbers dash = props.GetNumberParseAttr("stroke-dasharray");
                if (dash is null || dash.numbers.Size() == 0)
                {
                    if (parent is not null && !JString.EqualsIgnoreCase("none", props.GetString("stroke-dasharray")))
                    {
                        dash = parent.dasharray;
                    }
                }
                BasicStroke stroke = null;
                if (dash is null || dash.numbers.Size() == 0)
                {
                    stroke = new BasicStroke(lineWidth, cap, join);
                }
                else
                {
                    // The dashes are used only if at least one is positive and none is negative.
                    // For example, [5,0,3] is dashed, while [0,0] and [4,-1] fall back to a solid
                    // stroke.
                    int count = dash.numbers.Size();
                    float[] dashes = new float[count];
                    bool positive = false;
                    bool negative = false;
                    for (int r = 0; r < count; r++)
                    {
                        dashes[r] = JNumber.FloatValue(dash.GetNumber(r));
                        if (dashes[r] > 0)
                        {
                            positive = true;
                        }
                        else if (dashes[r] < 0)
                        {
                            negative = true;
                        }
                    }
                    if (positive && !negative)
                    {
                        // Miter limit 1 and dash phase 0 are fixed. The dash lengths are in user
                        // units after the current transform.
                        stroke = new BasicStroke(lineWidth, cap, join, 1.0f, dashes, 0.0f);
                    }
                    else
                    {
                        stroke = new BasicStroke(lineWidth, cap, join);
                    }
                }
                if (color is not null)
                {
                    System.Nullable<float> so; // NOSONAR
                    // stroke-opacity defaults to 1. A value in [0, 1) replaces the colour's alpha,
                    // for example 0.25 gives alpha 63.
                    so = props.GetFloat("stroke-opacity", (float)1);
                    float t = (float)so; // NOSONAR
                    if (t >= 0 && t < 1)
                    {
                        color = new Color(color.GetRed(), color.GetGreen(), color.GetBlue(), JavaCast.ToInt((double)(t * 255)));
                    }
                    canvas.SetColor(color);
                }
                // The stroke stays set on the canvas after the call. Shape branches restore only
                // the colour afterwards, not the stroke.
                canvas.SetStroke(stroke);
                return stroke;
            }
            return null;
        }

        /// <summary>
        /// Creates a gradient from attributes, returning null in idle mode. The id and coordinates
        /// are recorded, together with flags marking which coordinates were percentages. Stops are
        /// appended later through the handler's gradient field, and inheritance from a referenced
        /// gradient is resolved when the element ends.
        /// </summary>
        private Gradient CreateGradient(bool linear, Properties props)
        {
            if (idleMode)
            {
                return null;
            }

            Gradient gradient = new Gradient();
            gradient.id = props.GetStringAttr("id");
            gradient.isLinear = linear;

            if (linear)
            {
                // Linear coordinates default to 0. The percentage flags below record whether each
                // raw attribute ended in "%", so the painter can read them as fractions of the
                // shape box.
                gradient.x1 = props.GetFloatAttr("x1", JFloat.ValueOf(0));
                gradient.x2 = props.GetFloatAttr("x2", JFloat.ValueOf(0));
                gradient.y1 = props.GetFloatAttr("y1", JFloat.ValueOf(0));
                gradient.y2 = props.GetFloatAttr("y2", JFloat.ValueOf(0));
                // A missing attribute falls back to a fixed string before the "%" test.
                gradient.pX1 = JString.EndsWith(props.GetStringAttr("x1") ?? baa.bgq.M(), "%");
                gradient.pX2 = JString.EndsWith(props.GetStringAttr("x2") ?? baa.bgq.M(), "%");
                gradient.pY1 = JString.EndsWith(props.GetStringAttr("y1") ?? baa.bgq.M(), "%");
                gradient.pY2 = JString.EndsWith(props.GetStringAttr("y2") ?? baa.bgq.M(), "%");
            }
            else
            {
                gradient.x = props.GetFloatAttr("cx", JFloat.ValueOf(0));
                gradient.y = props.GetFloatAttr("cy", JFloat.ValueOf(0));
                // The focus point defaults to 0.5. Its percentage flags test a default of "50%",
                // so a missing fx or fy is treated as the percentage 50%.
                gradient.fx = props.GetFloatAttr("fx", JFloat.ValueOf(0.5f));
                gradient.fy = props.GetFloatAttr("fy", JFloat.ValueOf(0.5f));
                gradient.radius = props.GetFloatAttr("r", JFloat.ValueOf(0));
                gradient.pX = JString.EndsWith(props.GetStringAttr("cx") ?? baa.bgq.M(), "%");
                gradient.pY = JString.EndsWith(props.GetStringAttr("cy") ?? baa.bgq.M(), "%");
                gradient.pFX = JString.EndsWith(props.GetStringAttr("fx", "50%") ?? baa.bgq.M(), "%");
                gradient.pFY = JString.EndsWith(props.GetStringAttr("fy", "50%") ?? baa.bgq.M(), "%");
                gradient.pR = JString.EndsWith(props.GetStringAttr("r") ?? baa.bgq.M(), "%");
            }
            // An optional gradientTransform is parsed into a matrix kept on the gradient.
            string m = props.GetStringAttr("gradientTransform");
            if (m is not null)
            {
                gradient.matrix = Transform.ParseTransform(m);
            }

            // xlink:href is preferred over plain href, and one leading "#" is removed. The stored
            // name is looked up in gradientRefMap when the gradient element ends.
            string s = props.GetStringAttr("xlink:href");
            if (s is not null)
            {
                if (JString.StartsWith(s, "#"))
                {
                    s = JString.Substring(s, 1);
                }
                gradient.xlink = s;
            }
            else
            {
                s = props.GetStringAttr("href");
                if (s is not null)
                {
                    if (JString.StartsWith(s, "#"))
                    {
                        s = JString.Substring(s, 1);
                    }
                    gradient.xlink = s;
                }
            }
            return gradient;
        }

        /// <summary>
        /// Widens limits to include the point shifted by the last recorded translation. Example:
        /// translateX 10 and point (5, 3) move the left edge to at most 15.
        /// </summary>
        private void UpdateLimits(float x, float y)
        {
            if (x + translateX < limits.left)
            {
                limits.left = x + translateX;
            }
            if (x + translateX > limits.right)
            {
                limits.right = x + translateX;
            }
            if (y + translateY < limits.top)
            {
                limits.top = y + translateY;
            }
            if (y + translateY > limits.bottom)
            {
                limits.bottom = y + translateY;
            }
        }

        /// <summary>
        /// Copies the rectangle into the shared rect field and widens limits with its two corners.
        /// This overwrites rect, which the ellipse branch also uses as scratch space.
        /// </summary>
        private void UpdateLimits(Rectangle2D r)
        {
            rect.left = (float)r.GetX();
            rect.right = (float)(r.GetX() + r.GetWidth());
            rect.top = (float)r.GetY();
            rect.bottom = (float)(r.GetY() + r.GetHeight());
            UpdateLimits(rect.left, rect.top);
            UpdateLimits(rect.right, rect.bottom);
        }

        /// <summary>
        /// Applies an element's transform attribute and reports whether something was pushed. It
        /// returns FALSE when there is no attribute or in idle mode, and TRUE after saving the old
        /// transform and concatenating the new one. Callers push the result onto transformPushed
        /// and pop it later to decide whether PopTransform runs.
        /// </summary>
        private System.Nullable<bool> PushTransform(Properties props)
        {
            string value = props.GetStringAttr("transform");
            if (value is null)
            {
                return JBoolean.FALSE;
            }

            AffineTransform at = Transform.ParseTransform(value);
            // Only non-zero translations overwrite translateX and translateY. This happens even in
            // idle mode, so UpdateLimits can shift points, and PopTransform does not restore them.
            if (at.GetTranslateX() != 0)
            {
                translateX = JavaCast.ToInt(at.GetTranslateX());
            }
            if (at.GetTranslateY() != 0)
            {
                translateY = JavaCast.ToInt(at.GetTranslateY());
            }
            if (idleMode)
            {
                return JBoolean.FALSE;
            }
            // On a PDF canvas the graphics context is pushed as well, and PopTransform pops that
            // context instead of setting the saved transform back.
            if (canvas is PdfGraphics2D)
            {

                transformStack.Push(((PdfGraphics2D)canvas).GetTransform());
                ((PdfGraphics2D)canvas).PushGContext();

            }
            else
            {
                transformStack.Push(canvas.GetTransform());
            }
            // Transform concatenates, so nested groups build up their transforms. With
            // translate(10,0) inside scale(2), content moves 20 device units.
            canvas.Transform(at);
            return JBoolean.TRUE;
        }

        /// <summary>
        /// Undoes one PushTransform that returned TRUE. In idle mode it returns at once, matching
        /// PushTransform, which never pushes in idle mode.
        /// </summary>
        private void PopTransform()
        {
            if (idleMode)
            {
                return;
            }

            // The saved transform is popped in every branch, so the stack stays balanced even when
            // the PDF branch does not use it.
            AffineTransform at = (AffineTransform)transformStack.Pop();

            if (canvas is PdfGraphics2D)
            {
                ((PdfGraphics2D)canvas).PopGContext();
                return;
            }
            // In special graphics mode null is passed to Transform instead of setting the saved
            // transform back. The effect depends on that canvas.
            if (specialGraphicsMode)
            {
                canvas.Transform(null);
            }
            else
            {
                canvas.SetTransform(at);
            }
        }

        /// <summary>
        /// Replaces the canvas clip (it sets it, it does not intersect) with the shape described by
        /// a clip element, and does nothing without a canvas. A rect clip needs x, y, width and
        /// height. It gets rounded corners when both radii are present, with each radius doubled
        /// into an arc diameter, for example rx 5 gives arc width 10.
        /// </summary>
        private void ApplyClip(ClipPathElement clip)
        {
            if (canvas is null)
            {
                return;
            }

            string localName = clip.tagName;

            if (JString.Equals(localName, "rect"))
            {
                if (clip.x.HasValue && clip.y.HasValue && clip.rWidth.HasValue && clip.rHeight.HasValue)
                {
                    RectangularShape rs;
                    if (clip.rx.HasValue && clip.ry.HasValue)
                    {
                        rs = new RoundRectangle2D.Float(JNumber.FloatValue(clip.x), JNumber.FloatValue(clip.y), JNumber.FloatValue(clip.rWidth),
                            JNumber.FloatValue(clip.rHeight), JNumber.FloatValue(clip.rx) * 2, JNumber.FloatValue(clip.ry) * 2);
                    }
                    else
                    {
                        rs = new Rectangle2D.Float(JNumber.FloatValue(clip.x), JNumber.FloatValue(clip.y), JNumber.FloatValue(clip.rWidth),
                            JNumber.FloatValue(clip.rHeight));
                    }
                    canvas.SetClip(rs);
                }
            }
            else if (JString.Equals(localName, "circle"))
            {
                // The circle's bounding box runs from (cx−r, cy−r) with side 2r. For cx 50, cy 40,
                // r 10 that is (40, 30, 20, 20).
                if (clip.centerX.HasValue && clip.centerY.HasValue && clip.radius.HasValue)
                {
                    Ellipse2D e2d = new Ellipse2D.Float(JNumber.FloatValue(clip.centerX) - JNumber.FloatValue(clip.radius), JNumber.FloatValue(clip.centerY)
                             - JNumber.FloatValue(clip.radius), JNumber.FloatValue(clip.radius) * 2, JNumber.FloatValue(clip.radius) * 2);
                    canvas.SetClip(e2d);
                }
            }
            else if (JString.Equals(localName, "ellipse"))
            {
                if (clip.centerX.HasValue && clip.centerY.HasValue && clip.radiusX.HasValue && clip.radiusY.HasValue)
                {
                    // The ellipse box is built as left/top/right/bottom and then converted to
                    // x/y/width/height. For cx 50 and rx 20, left is 30, right is 70 and width is
                    // 40.
                    Rectangle pp = new Rectangle();
                    pp.Set(JNumber.FloatValue(clip.centerX) - JNumber.FloatValue(clip.radiusX), JNumber.FloatValue(clip.centerY)
                            - JNumber.FloatValue(clip.radiusY), JNumber.FloatValue(clip.centerX) + JNumber.FloatValue(clip.radiusX), JNumber.FloatValue(clip.centerY)
                            + JNumber.FloatValue(clip.radiusY));
                    Ellipse2D e2d = new Ellipse2D.Float(pp.left, pp.top, (pp.right - pp.left), (pp.bottom - pp.top));
                    canvas.SetClip(e2d);
                }
            }
            else if (JString.Equals(localName, "polygon") || JString.Equals(localName, "path"))
            {
                // Polygon and path clips use the stored outline, which is null if the points or
                // path data could not be built.
                canvas.SetClip(clip.p);
            }
        }

        /// <summary>
        /// Start element
        /// </summary>
        /// <param name="namespaceURI">namespace URI</param>
        /// <param name="localName">local name</param>
        /// <param name="qName">q name</param>
        /// <param name="atts">attributes</param>
        public override void StartElement(string namespaceURI, string localName, string qName, Attributes atts)
        {
            // When namespaces are off, as in the parser that re-reads `use` content, localName
            // comes through empty, so the qualified name is used instead.
            if (localName is null || JString.Length(localName) == 0)
            {
                localName = qName;
            }
            if (localName is null)
            {
                localName = baa.bgq.M();
            }
            // The attributes are wrapped as an SMap so the cascade engine can match selectors
            // against them. A null attribute list becomes an empty map.
            SMap currentAttributes = null;
            if (atts is null)
            {
                currentAttributes = new SMap();
            }
            else
            {
                currentAttributes = new SMapAttributesAdapter(atts);
            }
            try
            {
                // Every element is pushed onto the cascade, and its inline style is applied on
                // top. EndElement pops it for every element. A CSS syntax error skips the rest of
                // the inline style but keeps the push.
                cascadeEngine.PushElement(GetSvgNamespace(), localName, currentAttributes, 0);
                string st = atts is null ? null : atts.GetValue("style");
                if (st is not null)
                {
                    InlineRule ri = cssParser.ReadInlineStyle(st);
                    cascadeEngine.ApplyInlineRule(ri);
                }
            }
            catch (CSSFormatException)
            {
            }
            // node holds the cascaded property set for this element. It is read together with the
            // raw attributes through Properties.
            InlineRule node = cascadeEngine.GetCascadeResult().GetProperties().GetPropertySet();
            // Drawing is skipped inside hidden groups, desc, filter primitives and definition
            // blocks. Some elements, such as svg, use, g and gradients, are still processed while
            // skipping.
            bool skip = this.hidden || inDesc || inFilter || collectingDefs;
            string id = atts is null ? null : atts.GetValue("id");
            // Elements with an id are saved as markup for later `use`, outside of replays. A g
            // with an id inside defs starts a new buffer that the following start tags fill. A
            // defs with an id starts a buffer that opens with "<g>". Any other element saves only
            // its own open and close tag, without its children.
            if (id is not null && !recursion)
            {
                if (JString.Equals(localName, "g"))
                {

                    if (collectingDefs)
                    {
                        sbx = new StringBuilder();
                        defx.Put(id, sbx);
                    }
                }
                else if (JString.Equals(localName, "defs"))
                {
                    sbx = new StringBuilder();
                    defx.Put(id, sbx);
                    sbx.Append("<g>");
                }
                else
                {
                    StringBuilder sbtag = new StringBuilder();
                    AppendTag(sbtag, true, localName, atts);
                    AppendTag(sbtag, false, localName, null);
                    defx.Put(id, sbtag);
                }
            }
            // While definitions are collected, each start tag is also appended to the current
            // buffer. That buffer is how a g with an id captures its whole subtree.
            if (!recursion && collectingDefs)
            {
                AppendTag(sbx, true, localName, atts);
            }
            // Properties combines the raw attributes with the cascaded values. Shape branches read
            // geometry from the attributes and styles from either source.
            Properties pp = new Properties(atts, node);
            // Inside the group with id "main" only rect elements are read, and each one sets
            // bounds to its left/top/right/bottom box. Example: x 10, y 20, width 100, height 50
            // gives (10, 20, 110, 70). Every element in the group returns here without drawing.
            if (mainGroup)
            {
                if (JString.Equals(localName, "rect"))
                {
                    System.Nullable<float> sfx = pp.GetFloatAttr("x");
                    if (!sfx.HasValue)
                    {
                        sfx = JFloat.ValueOf(0);
                    }
                    System.Nullable<float> sfy = pp.GetFloatAttr("y");
                    if (!sfy.HasValue)
                    {
                        sfy = JFloat.ValueOf(0);
                    }
                    System.Nullable<float> sfw = pp.GetFloatAttr("width", JFloat.ValueOf(0));
                    System.Nullable<float> sfh = pp.GetFloatAttr("height", JFloat.ValueOf(0));
                    bounds = new Rectangle(JNumber.FloatValue(sfx), JNumber.FloatValue(sfy), JNumber.FloatValue(sfx) + JNumber.FloatValue(sfw),
                        JNumber.FloatValue(sfy) + JNumber.FloatValue(sfh));
                }
                return;
            }
            // While a clipPath is open, its children only describe clip geometry and are never
            // drawn.
            if (currentClipPath is not null)
            {
                currentClipPath.SetClipPath(localName, pp);
                return;
            }
            // Nested svg elements push a context but leave the canvas alone. Only the outermost
            // svg, at nesting depth 1, sets up the canvas and the scale.
            if (JString.Equals(localName, "svg"))
            {
                svgNesting++;
                Context da = CreateContext(pp, CurrentContext(), svgDefs.gradientMap);
                contextStack.Push(da);
                if (svgNesting > 1)
                {
                    return;
                }
                // preserveAspectRatio defaults to "xMidYMid meet". css is true for "none…" or
                // "…slice", which turns off the uniform-fit branch below. aoffx and aoffy are
                // alignment fractions: 0 for min, 1 for max, 0.5 otherwise.
                string st = pp.GetStringAttr("preserveAspectRatio");
                if (st is null)
                {
                    st = pp.GetString("pAspectRatio"); // HTML
                }
                string xx = st is null ? "xMidYMid meet" : JString.ToLowerCase(JString.Trim(st), Locale.ROOT);
                bool css = JString.StartsWith(xx, "none") || JString.EndsWith(xx, "slice");
                float aoffx = JString.Contains(xx, "xmin") ? 0 : JString.Contains(xx, "xmax") ? 1 : 0.5f;
                float aoffy = JString.Contains(xx, "ymin") ? 0 : JString.Contains(xx, "ymax") ? 1 : 0.5f;

                // Own-image branch: the output size comes from the width and height attributes or
                // from the view box, and a new image is created at that size.
                if (parentGraphics is null)
                {
                    // Initial SVG width & height
                    bool setProp = true;
                    string szw = pp.GetStringAttr("width");
                    string szh = pp.GetStringAttr("height");

                    viewBoxWidth = -1;
                    viewBoxHeight = -1;
                    float rootRatio = 0;
                    // The view box is read as min-x, min-y, width, height. If fewer than four
                    // numbers are present, the index error resets both sizes to -1. rootRatio
                    // stays 0 unless the view-box height is positive.
                    Numbers view = pp.GetNumberParseAttr("viewBox");
                    if (view is not null)
                    {
                        try
                        {
                            viewBoxWidth = view.numberArray[2];
                            viewBoxHeight = view.numberArray[3];
                            if (viewBoxHeight > 0)
                            {
                                rootRatio = viewBoxWidth / viewBoxHeight;
                            }
                        }
                        catch (Exception) // NOSONAR
                        {
                            viewBoxWidth = -1;
                            viewBoxHeight = -1;
                        }
                    }

                    width = 0;
                    height = 0;
                    // An explicit width is scaled against baseWidth. Without one, the view-box
                    // width, or baseWidth if there is no view box, is used, and setProp becomes
                    // false.
                    if (szw is not null)
                    {
                        width = JNumber.FloatValue(pp.GetScalledFloatAttr("width", JFloat.ValueOf(baseWidth)));
                    }
                    else
                    {
                        width = viewBoxWidth < 0 ? baseWidth : viewBoxWidth;
                        setProp = false;
                    }
                    if (szh is not null)
                    {
                        System.Nullable<float> sf = pp.GetScalledFloatAttr("height", JFloat.ValueOf(0));
                        // A height that scales to 0 is derived from the ratio instead. With
                        // baseWidth 300 and rootRatio 1.5 the fallback is 200.
                        if (JNumber.FloatValue(sf) == 0f)
                        {
                            if (rootRatio > 0)
                            {
                                height = JNumber.FloatValue(pp.GetScalledFloatAttr("height", JFloat.ValueOf(baseWidth / rootRatio)));
                            }
                            else
                            {
                                height = viewBoxHeight;
                            }
                        }
                        else
                        {
                            height = JNumber.FloatValue(sf);
                        }
                    }
                    else
                    {
                        // With no height attribute the height follows the width and the view-box
                        // ratio. Width 300 with viewBox "0 0 150 100" gives 200.
                        if (rootRatio > 0)
                        {
                            height = width / rootRatio;
                        }
                        else
                        {
                            height = viewBoxHeight;
                        }
                        setProp = false;
                    }

                    // Sizes larger than the view box are cut down to it, so width/viewBoxWidth is
                    // at most 1 in the scale below. Width 400 with a view-box width of 200 becomes
                    // 200.
                    if (width > 0 && viewBoxWidth > 0)
                    {
                        width = JMath.Min(width, viewBoxWidth);
                    }
                    if (height > 0 && viewBoxHeight > 0)
                    {
                        height = JMath.Min(height, viewBoxHeight);
                    }

                    // Example: viewBox 200×100 with width 100 and height 50 gives scale 0.5 on
                    // both axes. The constructor scale is multiplied in only when both width and
                    // height attributes were given.
                    AffineTransform transform = null;
                    if (width > 0 && viewBoxWidth > 0)
                    {
                        scaleX = (width / viewBoxWidth) * (setProp ? scaleX : 1);
                        scaleY = (height / viewBoxHeight) * (setProp ? scaleY : 1);
                        transform = new AffineTransform();
                        transform.SetToScale(scaleX, scaleY);
                    }
                    else if (width > 0 && baseWidth > 0)
                    {
                        scaleX = (width / baseWidth) * (setProp ? scaleX : 1);
                        scaleY = (height / baseHeight) * (setProp ? scaleY : 1);
                        transform = new AffineTransform();
                        transform.SetToScale(scaleX, scaleY);
                    }
                    // The percentage reference is the view-box size, or the size in user units
                    // before scaling. Shape branches pass it to GetLengthAttr.
                    viewportWidth = viewBoxWidth > 0 ? viewBoxWidth : transform is not null && scaleX != 0 ? width / scaleX : width;
                    viewportHeight = viewBoxHeight > 0 ? viewBoxHeight : transform is not null && scaleY != 0 ? height / scaleY : height;
                    // A size of 0 is raised to 1 so the image and fill calls below get a positive
                    // size.
                    if (width == 0)
                    {
                        width = 1;
                    }
                    if (height == 0)
                    {
                        height = 1;
                    }
                    if (!idleMode)
                    {
                        // The image is RGB without alpha and is first filled white, so transparent
                        // areas come out white.
                        picture = new BufferedImage(JavaCast.ToInt((double)width), JavaCast.ToInt((double)height), BufferedImage.TYPE_INT_RGB);
                        canvas = picture.CreateGraphics();
                        canvas.SetColor(Color.WHITE);
                        canvas.FillRect(0, 0, JavaCast.ToInt((double)width), JavaCast.ToInt((double)height));
                        // A 16-point SansSerif default font comes from the parser's font factory
                        // when a parser exists. Text elements later replace it through the span's
                        // font metrics.
                        canvas.SetFont(parser is not null ? parser.NewFont("SansSerif", Font.PLAIN, 16) : new Font("SansSerif", Font.PLAIN, 16));
                        canvas.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);

                        if (transform is not null)
                        {
                            canvas.Transform(transform);
                        }
                    }
                }
                else
                {
                    // Parent-graphics branch: the drawing is fitted into baseWidth by baseHeight,
                    // starting at the origin.
                    viewBoxWidth = -1;
                    viewBoxHeight = -1;
                    Numbers view = pp.GetNumberParseAttr("viewBox");
                    if (view is not null)
                    {
                        try
                        {

                            viewBoxWidth = view.numberArray[2];
                            viewBoxHeight = view.numberArray[3];
                        }
                        catch (Exception) // NOSONAR
                        {
                            viewBoxWidth = -1;
                            viewBoxHeight = -1;
                        }
                    }

                    // twx falls back to baseWidth when width is absent. thx stays 0 when height is
                    // absent, and a zero thx later gives a uniform scale.
                    float twx = JNumber.FloatValue(pp.GetScalledFloatAttr("width", JFloat.ValueOf(baseWidth)));
                    float thx = 0;
                    if (pp.GetStringAttr("height") is not null)
                    {
                        thx = JNumber.FloatValue(pp.GetScalledFloatAttr("height", JFloat.ValueOf(baseHeight)));
                    }

                    width = baseWidth;
                    height = baseHeight;

                    AffineTransform at = null;
                    // The origin translation is created first and the scale is concatenated after
                    // it, so the offset is in parent units and is not scaled.
                    if (originX != 0 || originY != 0)
                    {
                        at = new AffineTransform();
                        at.SetToTranslation(originX, originY);
                    }
                    if (width > 0)
                    {
                        if (viewBoxWidth > 0 || twx > 0)
                        {
                            // Example: base 100×100, viewBox 0 0 200 100 and a height attribute
                            // give scaleX 0.5 and scaleY 1. For "meet", smax is 0.5, dx =
                            // (100−200·0.5)·0.5 = 0 and dy = (100−100·0.5)·0.5 = 25, which centres
                            // the drawing vertically.
                            scaleX = viewBoxWidth > 0 ? baseWidth / viewBoxWidth : baseWidth / twx;
                            // Without a height attribute the vertical scale copies the horizontal
                            // one.
                            scaleY = thx == 0 ? scaleX : viewBoxHeight > 0 ? baseHeight / viewBoxHeight : baseHeight / thx;
                            if (viewBoxWidth > 0 && viewBoxHeight > 0 && thx != 0 && !css && scaleX != scaleY)
                            {
                                float smax = JMath.Min(scaleX, scaleY);
                                float dx = (baseWidth - viewBoxWidth * smax) * aoffx;
                                float dy = (baseHeight - viewBoxHeight * smax) * aoffy;
                                scaleX = smax;
                                scaleY = smax;
                                AffineTransform attrans = new AffineTransform();
                                attrans.Translate(dx, dy);
                                attrans.Scale(scaleX, scaleY);
                                if (at is not null)
                                {
                                    at.Concatenate(attrans);
                                }
                                else
                                {
                                    at = attrans;
                                }
                            }
                            else
                            {
                                // Non-uniform or "none"/"slice" cases scale each axis by its own
                                // factor, with no alignment offset.
                                AffineTransform attrans = new AffineTransform();
                                attrans.Scale(scaleX, scaleY);
                                if (at is not null)
                                {
                                    at.Concatenate(attrans);
                                }
                                else
                                {
                                    at = attrans;
                                }
                            }
                        }
                    }

                    // Percentages resolve against the view box when there is one, otherwise
                    // against the attribute size, otherwise against the base box.
                    viewportWidth = viewBoxWidth > 0 ? viewBoxWidth : twx > 0 ? twx : baseWidth;
                    viewportHeight = viewBoxHeight > 0 ? viewBoxHeight : thx > 0 ? thx : scaleY > 0 ? baseHeight / scaleY : baseHeight;
                    // The reported width and height become the base size times the scale.
                    if (scaleX != 1 || scaleY != 1)
                    {
                        height *= scaleY;
                        width *= scaleX;
                    }
                    if (width == 0)
                    {
                        width = 1;
                    }
                    if (height == 0)
                    {
                        height = 1;
                    }
                    if (!idleMode)
                    {
                        // The parent graphics is used directly. EndElement disposes the canvas
                        // only when it was created here.
                        canvas = parentGraphics;
                        try
                        {
                            // Font errors while setting the default font are ignored, and drawing
                            // continues with whatever font the canvas already had.
                            parser.SetFont(canvas, "SansSerif", JFloat.ValueOf(16), null, null, baa.bgq.M(), idleMode);
                        }
                        catch (System.IO.IOException)
                        {
                        }
                        canvas.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);

                        if (at is null)
                        {
                            at = new AffineTransform();
                        }
                        canvas.Transform(at);
                    }
                }
            }
            else
            {
                // Each tspan adds a span to the open text, with properties inheriting from the
                // current context. Its characters arrive through Characters and it is closed by
                // EndSpan.
                if (!skip && JString.Equals(localName, "tspan"))
                {
                    if (currentText is not null)
                    {
                        currentText.AddSpan(new TextProperties(pp, CurrentContext()));
                    }
                }
                else if (!skip && JString.Equals(localName, "textPath"))
                {
                    // A textPath starts a nested Text under the current one, saves the outer
                    // properties, and makes the nested text current. The referenced path is looked
                    // up in pathMap, so the path must appear earlier in the document.
                    if (currentText is not null)
                    {
                        transformPushed.Push(PushTransform(pp));
                        savedTextProperties = currentText.props;
                        Text pathText = new Text(new TextProperties(pp, CurrentContext()));
                        currentText.AddTextPath(pathText);
                        currentText = pathText;
                        string href = pp.GetStringAttr("xlink:href");
                        if (href is not null)
                        {
                            if (JString.StartsWith(href, "#"))
                            {
                                string pathId = JString.Substring(href, 1);
                                textPathElement = (ClipPathElement)svgDefs.pathMap.Get(pathId);
                            }
                        }
                        else
                        {
                            href = pp.GetStringAttr("href");
                            if (href is not null && JString.StartsWith(href, "#"))
                            {
                                string pathId = JString.Substring(href, 1);
                                textPathElement = (ClipPathElement)svgDefs.pathMap.Get(pathId);
                            }
                        }
                    }
                }
                else if (!skip && JString.Equals(localName, "text"))
                {
                    // The transform flag is pushed first and then the clip is applied, so both
                    // wrap all spans of this text. EndElement draws the spans and pops the flag.
                    transformPushed.Push(PushTransform(pp));
                    ApplyClipPath(localName, skip, pp);
                    currentText = new Text(new TextProperties(pp, CurrentContext()));
                }
                else if (JString.Equals(localName, "use"))
                {
                    // Only a local "#id" reference is followed. xlink:href takes priority over
                    // href, and a missing reference becomes a fixed string that fails the "#"
                    // test.
                    string href = atts is null ? baa.bgq.M() : atts.GetValue("xlink:href") ?? atts.GetValue("href");
                    href = href is null ? baa.bgq.M() : JString.Trim(href);
                    if (JString.StartsWith(href, "#") && !recursion && !collectingDefs && !idleMode)
                    {
                        // recursion stops nested `use` expansion and id recording during the
                        // replay. A `use` found inside replayed markup falls through this branch
                        // and does nothing.
                        recursion = true;
                        StringBuilder def = (StringBuilder)defx.Get(JString.Substring(href, 1));
                        if (def is not null)
                        {
                            // The use element acts like a group: transform, clip and context are
                            // pushed before the replay and popped after it.
                            transformPushed.Push(PushTransform(pp));
                            ApplyClipPath(localName, skip, pp);
                            Context useContext = CreateContext(pp, CurrentContext(), svgDefs.gradientMap);
                            contextStack.Push(useContext);
                            System.Nullable<float> ax = pp.GetFloatAttr("x");
                            if (!ax.HasValue)
                            {
                                ax = JFloat.ValueOf(0);
                            }
                            System.Nullable<float> ay = pp.GetFloatAttr("y");
                            if (!ay.HasValue)
                            {
                                ay = JFloat.ValueOf(0);
                            }
                            // The x and y offsets are truncated to whole units before translating,
                            // and the same integers are subtracted afterwards to undo the move.
                            canvas.Translate(JNumber.IntValue(ax), JNumber.IntValue(ay));
                            try
                            {
                                // The saved markup is parsed again with this handler as the
                                // content handler, so it draws through the same canvas and stacks.
                                // Namespaces are turned off, so element names arrive as qualified
                                // names, and the empty StartDocument and EndDocument leave the
                                // state alone.
                                StringReader reader = new StringReader(def.ToString());
                                SAXParserFactory saxf = SAXParserFactory.NewInstance();
                                saxf.SetFeature("http://xml.org/sax/features/namespaces", false);
                                saxf.SetFeature("http://xml.org/sax/features/validation", false);
                                saxf.SetFeature("http://apache.org/xml/features/nonvalidating/load-dtd-grammar", false);
                                saxf.SetFeature("http://apache.org/xml/features/nonvalidating/load-external-dtd", false);
                                XMLReader xr = saxf.NewSAXParser().GetXMLReader();
                                xr.SetContentHandler(this);
                                xr.Parse(new InputSource(reader));
                            }
                            catch (Exception ioe)
                            {
                                // A replay that fails part-way is printed and then abandoned. The
                                // translation, context and transform are still undone below.
                                JThrowable.PrintStackTrace(ioe);
                            }
                            canvas.Translate(-JNumber.IntValue(ax), -JNumber.IntValue(ay));
                            contextStack.Pop();
                            if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                            {
                                PopTransform();
                            }
                        }
                        // The method returns here whenever a "#" reference was followed, including
                        // when no saved markup matched.
                        recursion = false;
                        return;
                    }
                }
                else if (JString.Equals(localName, "defs"))
                {
                    // From here until the matching end tag, elements are recorded into buffers
                    // instead of being drawn.
                    collectingDefs = true;
                }
                else if (JString.Equals(localName, "clipPath"))
                {
                    // The clip id comes from the properties and defaults to "clip". Children are
                    // routed to SetClipPath until the clipPath ends.
                    string clipId = pp.GetString("id");
                    if (clipId is null)
                    {
                        clipId = "clip";
                    }
                    currentClipPath = new ClipPathElement(this);
                    svgDefs.clipPathMap.Put(clipId, currentClipPath);
                }
                else if (JString.Equals(localName, baa.bgq.KJ()))
                {
                    // A second element name, given by a fixed string, also turns on definition
                    // collection. EndElement turns it off together with defs.
                    collectingDefs = true;
                }
                else if (JString.Equals(localName, "linearGradient"))
                {
                    // The current gradient is replaced. Stops that follow are appended to it until
                    // another gradient starts.
                    gradient = CreateGradient(true, pp);
                }
                else if (JString.Equals(localName, "radialGradient"))
                {
                    gradient = CreateGradient(false, pp);
                }
                else if (JString.Equals(localName, "stop"))
                {
                    if (gradient is not null)
                    {
                        // Each stop adds its colour (black when missing). Its offset is added only
                        // when present, so the colour and position lists can differ in length.
                        System.Nullable<float> offset = pp.GetFloat("offset");
                        Color color = pp.GetColor("stop-color", CurrentContext());
                        if (color is null)
                        {
                            color = Color.BLACK;
                        }
                        if (offset.HasValue)
                        {
                            gradient.positions.Add(offset);
                        }
                        gradient.colors.Add(color);
                    }
                }
                else if (JString.Equals(localName, "g"))
                {
                    // id "main" (any case) switches to bounds-only reading until this group ends.
                    if (JString.EqualsIgnoreCase("main", id))
                    {
                        mainGroup = true;
                    }
                    // Depth is counted only while hidden. A hidden g containing two nested g's
                    // goes to depth 3, and hidden clears when the outer g closes and the depth
                    // returns to 0.
                    if (this.hidden)
                    {
                        hiddenDepth++;
                    }
                    // The group is hidden by "display:none" or by a visibility value given as a
                    // fixed string. An inner hidden group does not reset the depth of an outer
                    // one.
                    if (JString.Equals("none", pp.GetString("display")) || JString.Equals(baa.bgq.KM(), pp.GetString("visibility")))
                    {
                        if (!this.hidden)
                        {
                            this.hidden = true;
                            hiddenDepth = 1;
                        }
                    }
                    // Every g pushes a transform flag and a context, even while skipping, and the
                    // g branch of EndElement pops both.
                    transformPushed.Push(PushTransform(pp));
                    ApplyClipPath(localName, skip, pp);
                    Context groupContext = CreateContext(pp, CurrentContext(), svgDefs.gradientMap);
                    contextStack.Push(groupContext);
                }
                else if (!skip && JString.Equals(localName, "rect"))
                {
                    // The width and height fall back to the view-box size when missing, and x and
                    // y fall back to 0. Percentages resolve against the current viewport through
                    // GetLengthAttr.
                    System.Nullable<float> sfwx = GetLengthAttr(pp, "width", viewportWidth, pp.GetScalledFloatAttr("width", JFloat.ValueOf(viewBoxWidth)));
                    if (!sfwx.HasValue)
                    {
                        sfwx = JFloat.ValueOf(viewBoxWidth);
                    }
                    System.Nullable<float> sfhx = GetLengthAttr(pp, "height", viewportHeight, pp.GetScalledFloatAttr("height", JFloat.ValueOf(viewBoxHeight)));
                    if (!sfhx.HasValue)
                    {
                        sfhx = JFloat.ValueOf(viewBoxHeight);
                    }
                    System.Nullable<float> sfxx = GetLengthAttr(pp, "x", viewportWidth, JFloat.ValueOf(0));
                    if (!sfxx.HasValue)
                    {
                        sfxx = JFloat.ValueOf(0);
                    }
                    System.Nullable<float> sfyx = GetLengthAttr(pp, "y", viewportHeight, JFloat.ValueOf(0));
                    if (!sfyx.HasValue)
                    {
                        sfyx = JFloat.ValueOf(0);
                    }
                    System.Nullable<float> sfriox = pp.GetFloatAttr("rx");
                    System.Nullable<float> sfrioy = pp.GetFloatAttr("ry");
                    // The rect pushes its transform flag here and pops it at the end of this
                    // branch, not in EndElement.
                    transformPushed.Push(PushTransform(pp));
                    ApplyClipPath(localName, skip, pp);
                    // The filled shape is pulled inside the stroke. With inset 2, x 10 becomes 12
                    // and width 100 becomes 100 − 3.6 = 96.4.
                    float stroakWith = GetStrokeInset(pp, CurrentContext());
                    RectangularShape rect;
                    if (sfriox.HasValue && sfrioy.HasValue)
                    {
                        rect = new RoundRectangle2D.Float(JNumber.FloatValue(sfxx) + stroakWith, JNumber.FloatValue(sfyx)
                             + stroakWith, JNumber.FloatValue(sfwx) - stroakWith * 1.8f, JNumber.FloatValue(sfhx) - stroakWith * 1.8f,
                            JNumber.FloatValue(sfriox) * 2 - stroakWith * 1.8f, JNumber.FloatValue(sfrioy) * 2 - stroakWith * 1.8f);
                    }
                    else
                    {
                        rect = new Rectangle2D.Float(JNumber.FloatValue(sfxx) + stroakWith, JNumber.FloatValue(sfyx)
                             + stroakWith, JNumber.FloatValue(sfwx) - stroakWith * 1.8f, JNumber.FloatValue(sfhx) - stroakWith * 1.8f);
                    }
                    // Limits are widened with the inset shape, before the transform is applied.
                    UpdateLimits(rect.GetBounds2D());
                    // The colour is saved so that the fill and stroke colours do not leak into
                    // later elements.
                    Color c0 = idleMode ? null : canvas.GetColor();
                    if (ApplyFill(pp, CurrentContext(), svgDefs.gradientMap, JNumber.FloatValue(sfxx), JNumber.FloatValue(sfyx), JNumber.FloatValue(sfwx), JNumber.FloatValue(sfhx)))
                    {
                        if (idleMode)
                        {
                            return;
                        }
                        canvas.Fill(rect);
                        canvas.SetColor(c0);
                    }
                    if (idleMode)
                    {
                        return;
                    }
                    // The stroke is drawn on the original geometry, without the inset.
                    if (sfriox.HasValue && sfrioy.HasValue)
                    {
                        rect = new RoundRectangle2D.Float(JNumber.FloatValue(sfxx), JNumber.FloatValue(sfyx), JNumber.FloatValue(sfwx),
                            JNumber.FloatValue(sfhx), JNumber.FloatValue(sfriox) * 2, JNumber.FloatValue(sfrioy) * 2);
                    }
                    else
                    {
                        rect = new Rectangle2D.Float(JNumber.FloatValue(sfxx), JNumber.FloatValue(sfyx), JNumber.FloatValue(sfwx),
                            JNumber.FloatValue(sfhx));
                    }
                    if (ApplyStroke(pp, CurrentContext()) is not null)
                    {
                        canvas.Draw(rect);
                    }
                    canvas.SetColor(c0);
                    if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                    {
                        PopTransform();
                    }
                }
                else if (!skip && JString.Equals(localName, "line"))
                {
                    // Line2D expects x1, y1, x2, y2, so says, saxs, sayf and saxf are passed in
                    // that order.
                    System.Nullable<float> says = pp.GetFloatAttr("x1");
                    System.Nullable<float> sayf = pp.GetFloatAttr("x2");
                    System.Nullable<float> saxs = pp.GetFloatAttr("y1");
                    System.Nullable<float> saxf = pp.GetFloatAttr("y2");
                    // The paint is saved before stroking and restored afterwards, except when idle
                    // mode returns early.
                    Paint op = canvas is null ? null : canvas.GetPaint();
                    if (says.HasValue && sayf.HasValue && saxs.HasValue && saxf.HasValue)
                    {
                        Line2D line = new Line2D.Float(JNumber.FloatValue(says), JNumber.FloatValue(saxs), JNumber.FloatValue(sayf), JNumber.FloatValue(saxf));
                        UpdateLimits(line.GetBounds2D());
                        if (idleMode)
                        {
                            return;
                        }
                        // The transform and clip are pushed only after a stroke is confirmed, so
                        // they wrap only the Draw call.
                        if (ApplyStroke(pp, CurrentContext()) is not null)
                        {
                            transformPushed.Push(PushTransform(pp));
                            ApplyClipPath(localName, skip, pp);
                            canvas.Draw(line);
                            if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                            {
                                PopTransform();
                            }
                        }
                    }
                    if (idleMode)
                    {
                        return;
                    }
                    canvas.SetPaint(op);
                }
                else if (!skip && JString.Equals(localName, "circle"))
                {
                    // A circle needs cx, cy and r. If any is missing, nothing is pushed or drawn.
                    System.Nullable<float> sacxx = pp.GetFloatAttr("cx");
                    System.Nullable<float> sacyx = pp.GetFloatAttr("cy");
                    System.Nullable<float> sarx = pp.GetFloatAttr("r");
                    if (sacxx.HasValue && sacyx.HasValue && sarx.HasValue)
                    {
                        transformPushed.Push(PushTransform(pp));
                        ApplyClipPath(localName, skip, pp);
                        // The bounding box is (cx−r, cy−r, 2r, 2r). For cx 50, cy 40, r 10 that is
                        // (40, 30, 20, 20).
                        Ellipse2D circle = new Ellipse2D.Float(JNumber.FloatValue(sacxx) - JNumber.FloatValue(sarx), JNumber.FloatValue(sacyx)
                             - JNumber.FloatValue(sarx), JNumber.FloatValue(sarx) * 2, JNumber.FloatValue(sarx) * 2);
                        UpdateLimits(circle.GetBounds2D());
                        Color c1 = idleMode ? null : canvas.GetColor();
                        if (ApplyFill(pp, CurrentContext(), svgDefs.gradientMap, JNumber.FloatValue(sacxx) - JNumber.FloatValue(sarx), JNumber.FloatValue(sacyx)
                            - JNumber.FloatValue(sarx), JNumber.FloatValue(sarx) * 2, JNumber.FloatValue(sarx) * 2))
                        {
                            if (idleMode)
                            {
                                return;
                            }
                            canvas.Fill(circle);
                            canvas.SetColor(c1);
                        }
                        if (idleMode)
                        {
                            return;
                        }
                        if (ApplyStroke(pp, CurrentContext()) is not null)
                        {
                            canvas.Draw(circle);
                        }
                        canvas.SetColor(c1);
                        if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                        {
                            PopTransform();
                        }
                    }
                }
                else if (!skip && JString.Equals(localName, "ellipse"))
                {
                    System.Nullable<float> sacxx = pp.GetFloatAttr("cx");
                    System.Nullable<float> sacyx = pp.GetFloatAttr("cy");
                    System.Nullable<float> sarx = pp.GetFloatAttr("rx");
                    System.Nullable<float> sary = pp.GetFloatAttr("ry");
                    if (sacxx.HasValue && sacyx.HasValue && sarx.HasValue && sary.HasValue)
                    {
                        transformPushed.Push(PushTransform(pp));
                        ApplyClipPath(localName, skip, pp);
                        // The shared rect field holds the ellipse box as left/top/right/bottom.
                        // UpdateLimits then overwrites it again.
                        rect.Set(JNumber.FloatValue(sacxx) - JNumber.FloatValue(sarx), JNumber.FloatValue(sacyx) - JNumber.FloatValue(sary), JNumber.FloatValue(sacxx)
                             + JNumber.FloatValue(sarx), JNumber.FloatValue(sacyx) + JNumber.FloatValue(sary));
                        Ellipse2D circle = new Ellipse2D.Float(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
                        UpdateLimits(circle.GetBounds2D());
                        Color c1 = idleMode ? null : canvas.GetColor();
                        if (ApplyFill(pp, CurrentContext(), svgDefs.gradientMap, JNumber.FloatValue(sacxx) - JNumber.FloatValue(sarx), JNumber.FloatValue(sacyx) - JNumber.FloatValue(sary), JNumber.FloatValue(sarx) * 2, JNumber.FloatValue(sary) * 2))
                        {
                            if (idleMode)
                            {
                                return;
                            }
                            canvas.Fill(circle);
                            canvas.SetColor(c1);
                        }
                        if (idleMode)
                        {
                            return;
                        }
                        if (ApplyStroke(pp, CurrentContext()) is not null)
                        {
                            canvas.Draw(circle);
                        }
                        canvas.SetColor(c1);
                        if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                        {
                            PopTransform();
                        }
                    }
                }
                else if (!skip && (JString.Equals(localName, "polygon") || JString.Equals(localName, "polyline")))
                {
                    // Missing points, or a single number, end the branch before anything is
                    // pushed.
                    Numbers points = pp.GetNumberParseAttr("points");
                    if (points is null)
                    {
                        return;
                    }
                    float[] pa = points.numberArray;
                    if (pa.Length <= 1)
                    {
                        return;
                    }
                    string wr = pp.GetString("fill-rule");
                    int windRule = 1;
                    if (JString.EqualsIgnoreCase("evenodd", wr))
                    {
                        windRule = 0;
                    }

                    // The winding rule is 1 by default and 0 for "evenodd" (any case).
                    GeneralPath p = new GeneralPath(windRule);
                    transformPushed.Push(PushTransform(pp));
                    ApplyClipPath(localName, skip, pp);
                    ((Path2D.Float)p).MoveTo(pa[0], pa[1]);

                    // The index moves by two so each step reads one x,y pair as a line segment.
                    for (int j = 2; j < pa.Length; j += 2)
                    {
                        float px = pa[j];
                        float py = pa[j + 1];
                        ((Path2D.Float)p).LineTo(px, py);
                    }
                    // Only polygon is closed. A polyline stays open but is still filled.
                    if (JString.Equals(localName, "polygon"))
                    {
                        ((Path2D)p).ClosePath();
                    }
                    UpdateLimits(((Path2D)p).GetBounds2D());
                    Color c0 = idleMode ? null : canvas.GetColor();
                    // The fill box passed to ApplyFill is the integer bounds of the untransformed
                    // path.
                    if (ApplyFill(pp, CurrentContext(), svgDefs.gradientMap, ((Path2D)p).GetBounds().x, ((Path2D)p).GetBounds().y, ((Path2D)p).GetBounds().width, ((Path2D)p).GetBounds().height))
                    {
                        if (idleMode)
                        {
                            return;
                        }
                        canvas.Fill(p);
                        canvas.SetColor(c0);
                    }
                    if (idleMode)
                    {
                        return;
                    }
                    if (ApplyStroke(pp, CurrentContext()) is not null)
                    {
                        canvas.Draw(p);
                    }
                    canvas.SetColor(c0);
                    if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                    {
                        PopTransform();
                    }
                }
                else if ((!skip || collectingDefs) && JString.Equals(localName, "path"))
                {
                    // Paths are processed even while collecting definitions, so that a textPath
                    // can later find them in pathMap by id. pathElement is replaced, or cleared,
                    // on every path.
                    string pathId = pp.GetString("id");
                    if (pathId is not null)
                    {
                        pathElement = new ClipPathElement(this);
                        svgDefs.pathMap.Put(pathId, pathElement);
                    }
                    else
                    {
                        pathElement = null;
                    }
                    GeneralPath clPath = Path.ParsePath(pp.GetStringAttr("d"));
                    if (this.pathElement is not null)
                    {
                        pathElement.p = clPath;
                    }

                    // Inside hidden groups, desc, filters or defs the path is registered only, not
                    // drawn.
                    if (skip)
                    {
                        return;
                    }
                    // Limits use the untransformed path bounds.
                    UpdateLimits(clPath.GetBounds2D());
                    transformPushed.Push(PushTransform(pp));
                    ApplyClipPath(localName, skip, pp);
                    Color c0 = idleMode ? null : canvas.GetColor();
                    if (ApplyFill(pp, CurrentContext(), svgDefs.gradientMap, ((Path2D)clPath).GetBounds().x, ((Path2D)clPath).GetBounds().y, ((Path2D)clPath).GetBounds().width, ((Path2D)clPath).GetBounds().height))
                    {
                        if (idleMode)
                        {
                            return;
                        }
                        canvas.Fill(clPath);
                        canvas.SetColor(c0);
                    }
                    if (idleMode)
                    {
                        return;
                    }
                    if (ApplyStroke(pp, CurrentContext()) is not null)
                    {
                        canvas.Draw(clPath);
                    }
                    canvas.SetColor(c0);
                    if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                    {
                        PopTransform();
                    }
                }
                else if (JString.Equals(localName, "feGaussianBlur") ||
                    JString.Equals(localName, "feOffset") ||
                    JString.Equals(localName, "feMerge"))
                {
                    // Filter primitives are not rendered. Their content is skipped until the
                    // primitive ends.
                    inFilter = true;
                }
                else if (JString.Equals(localName, "style"))
                {
                    // Style text is collected through Characters and parsed when the style element
                    // ends.
                    inStyle = true;
                }
                else if (!skip && JString.Equals(localName, "desc"))
                {
                    // Description text is skipped until desc ends.
                    inDesc = true;
                }
            }
        }

        /// <summary>
        /// Applies a clip-path reference, unless skipping or in idle mode. For "url(#c1)" the text
        /// between "url(" and the last character is "#c1", which becomes "c1". A known clip is
        /// applied, tagged with the caller's local name, and pushed onto clipStack. Unknown ids
        /// change nothing.
        /// </summary>
        private void ApplyClipPath(string localName, bool skip, Properties props)
        {
            if (!skip)
            {
                if (!idleMode)
                {
                    string cp = props.GetString("clip-path");
                    if (cp is not null && JString.StartsWith(cp, "url("))
                    {
                        string clipId = JString.Trim(JString.Substring(cp, JString.Length("url("), JString.Length(cp) - 1));
                        if (JString.StartsWith(clipId, "#"))
                        {
                            clipId = JString.Substring(clipId, 1);
                        }
                        activeClipPath = (ClipPathElement)svgDefs.clipPathMap.Get(clipId);
                        if (activeClipPath is not null)
                        {
                            activeClipPath.SetCaller(localName);
                            ApplyClip(activeClipPath);
                            clipStack.Push(activeClipPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The top of contextStack is the nearest enclosing svg, g or use context. Before the first
        /// svg the result is null, and helpers then skip inheritance.
        /// </summary>
        private Context CurrentContext()
        {
            if (contextStack.Size() <= 0)
            {
                return null;
            }
            return (Context)contextStack.Peek();
        }

        /// <summary>
        /// Parses a string of characters.
        /// </summary>
        /// <param name="ch">characters from the XML document.</param>
        /// <param name="start">start position in the array.</param>
        /// <param name="length">number of characters to read from the array.</param>
        public override void Characters(char[] ch, int start, int length)
        {
            // In idle mode no character data reaches the definition buffers, text objects or style
            // text.
            if (idleMode)
                return;

            string s = JString.NewString(ch, start, length);

            // Text inside definitions is appended to the open buffer so a `use` replay sees the
            // same content.
            if (collectingDefs && !recursion)
            {
                sbx.Append(s);
            }

            if (currentText is not null)
            {
                // Characters go to the current text, which is the nested text while a textPath is
                // open.
                currentText.Append(s);
            }
            if (inStyle)
            {
                styleText += s;
            }
        }

        /// <summary>
        /// End element
        /// </summary>
        /// <param name="namespaceURI">namespace URI</param>
        /// <param name="localName">local name</param>
        /// <param name="qName">local name</param>
        public override void EndElement(string namespaceURI, string localName, string qName)
        {
            // EndElement applies the same qName fallback as StartElement and pops the cascade once
            // for every element.
            if (localName is null || JString.Length(localName) == 0)
            {
                localName = qName;
            }
            cascadeEngine.PopElement();
            bool skip = this.hidden || inDesc || inFilter || collectingDefs;
            // Outside replays, closing tags are appended to the definition buffer. A closing defs
            // appends the "</g>" that closes the wrapper.
            if (!recursion)
            {
                if (JString.Equals(localName, "defs"))
                {
                    sbx.Append("</g>");
                }
                else
                {
                    // The element that starts collection through the fixed name is not written as
                    // a close tag.
                    if (collectingDefs && !JString.Equals(localName, baa.bgq.KJ()))
                    {
                        AppendTag(sbx, false, localName, null);
                    }
                }
            }

            // Each closing svg pops its context. When the outermost one closes, a canvas created
            // by this handler is disposed, while picture stays available.
            if (JString.Equals(localName, "svg"))
            {
                svgNesting--;
                contextStack.Pop();
                if (!idleMode)
                {
                    if (svgNesting == 0)
                    {
                        if (parentGraphics is null)
                        {
                            canvas.Dispose();
                        }
                    }
                }
            }
            else if (JString.Equals(localName, baa.bgq.KJ()) || JString.Equals(localName, "defs"))
            {
                // Ending a definition block stops collection and starts a new buffer. Buffers
                // already stored in defx keep their content.
                if (!recursion)
                {
                    collectingDefs = false;
                    sbx = new StringBuilder();
                }
            }
            else if (!skip && JString.Equals(localName, "tspan"))
            {
                if (currentText is not null)
                {
                    currentText.EndSpan();
                }
            }
            else if (JString.Equals(localName, "clipPath"))
            {
                // Clip children are no longer routed to SetClipPath after the clipPath ends.
                currentClipPath = null;
            }
            else if (!skip && JString.Equals(localName, "textPath"))
            {
                // The textPath is laid out along the referenced path. All span widths are summed
                // to shift the start by the anchor: middle shifts by −width/2, so a total of 120
                // gives −60, and end shifts by −width. Each span is then drawn with TextStroke by
                // stroking the path.
                if (currentText is not null && currentText.parent is not null)
                {
                    currentText.parent.EndSpan();
                }
                if (currentText is not null && textPathElement is not null)
                {
                    float x = 0;
                    float y = 0;
                    // Font metrics use the nearest context, or an empty context if the stack is
                    // empty.
                    Context old = contextStack.Size() > 0 ? (Context)contextStack.Peek() : new Context();

                    if (currentText.props.x.HasValue)
                    {
                        x = JNumber.FloatValue(currentText.props.x);
                    }
                    if (currentText.props.y.HasValue)
                    {
                        y = JNumber.FloatValue(currentText.props.y);
                    }
                    float tx = 0;
                    float ty = 0;
                    if (!idleMode)
                    {
                        float swidth = 0;
                        for (int j = 0; j < currentText.spans.Size(); j++)
                        {
                            TextSpan span = (TextSpan)currentText.spans.Get(j);
                            if (span.text is not null)
                            {
                                try
                                {
                                    span.InitFontMetrics(old, canvas, parser, idleMode);
                                }
                                catch (System.IO.IOException)
                                {
                                }
                                swidth += span.StringWidth();
                            }
                        }
                        string anchor = currentText.props.textAnchor;
                        if (JString.EqualsIgnoreCase("middle", anchor))
                        {
                            tx = -swidth / 2;
                        }
                        else if (JString.EqualsIgnoreCase("end", anchor))
                        {
                            tx = -swidth;
                        }
                    }

                    for (int j = 0; j < currentText.spans.Size(); j++)
                    {
                        TextSpan span = (TextSpan)currentText.spans.Get(j);
                        if (span.text is not null)
                        {
                            if (idleMode)
                            {
                                // Idle mode estimates 10 units per non-blank character. "hello"
                                // widens limits by 50 and moves x by 50.
                                int charCount = JString.Length(JString.Trim(span.text));
                                UpdateLimits(new Rectangle2D.Float(x, y, charCount * 10, y));
                                x += charCount * 10;
                            }
                            else
                            {
                                if (span.props.x.HasValue)
                                {
                                    x = JNumber.FloatValue(span.props.x);
                                }
                                float swidth = span.StringWidth();

                                if (span.props.startOffset is not null)
                                {
                                    // startOffset is resolved against the measured path length, so
                                    // a percentage offset scales with the path.
                                    float pathLength = TextStroke.MeasurePathLength(textPathElement.p);
                                    x += (float)Properties.CalcScalledFloatAttr(span.props.startOffset, pathLength);
                                }
                                // The span's dy wins over the parent text's dy. The total builds
                                // up across spans.
                                if (span.props.dy.HasValue)
                                {
                                    ty += JNumber.FloatValue(span.props.dy);
                                }
                                else if (currentText.parent is not null && currentText.parent.props.dy.HasValue)
                                {
                                    ty += JNumber.FloatValue(currentText.parent.props.dy);
                                }
                                float xx = tx + x;
                                float yy = ty + y;
                                if (!skip)
                                {
                                    string s = ContentElement.SupressWhitespaces(span.text, false, true);
                                    Color c0 = span.GetFillColor();
                                    if (c0 is not null)
                                    {
                                        canvas.SetColor(c0);
                                    }
                                    else
                                    {
                                        canvas.SetColor(Color.BLACK);
                                    }
                                    // The glyphs are placed by a stroke that follows the path from
                                    // offset (xx, yy). The stroke is reset to a default
                                    // BasicStroke afterwards so later shapes are not affected.
                                    canvas.SetStroke(new TextStroke(s, span.fontMetrics, false, xx, yy));
                                    canvas.Draw(textPathElement.p);
                                    canvas.SetStroke(new BasicStroke());
                                }
                                x += swidth;
                            }
                        }
                    }
                }
                // Pops the flag pushed when the textPath started. The text and path state is then
                // cleared.
                if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                {
                    PopTransform();
                }
                currentText = null;
                textPathElement = null;
                savedTextProperties = null;
            }
            else if (!skip && JString.Equals(localName, "text"))
            {
                // Lays out the spans of a text element in order. A span starts a new anchor run
                // when it has an x (the first span uses the text's x) and its anchor differs from
                // the previous one, or it inherits the text's anchor. The run is measured up to
                // the next positioned span with a different anchor, and the start is placed from
                // that width.
                if (currentText is not null)
                {
                    Context old = contextStack.Size() > 0 ? (Context)contextStack.Peek() : new Context();

                    float x = 0;
                    float y = 0;
                    string prevAnchor = null;
                    if (currentText.props.x.HasValue)
                    {
                        x = JNumber.FloatValue(currentText.props.x);
                    }
                    if (currentText.props.y.HasValue)
                    {
                        y = JNumber.FloatValue(currentText.props.y);
                    }
                    float dy = 0;
                    for (int j = 0; j < currentText.spans.Size(); j++)
                    {
                        TextSpan span = (TextSpan)currentText.spans.Get(j);
                        string anchor = span.props.textAnchor;
                        System.Nullable<float> tspanX;
                        // Spans after the first with no x of their own get tspanX null, so they
                        // continue from the advancing x.
                        if (!span.props.x.HasValue)
                        {
                            if (j != 0)
                            {
                                tspanX = null;
                            }
                            else
                            {
                                tspanX = JFloat.ValueOf(x);
                            }
                        }
                        else
                        {
                            tspanX = span.props.x;
                        }
                        if (!idleMode && tspanX.HasValue
                            && (anchor is null && currentText.props.textAnchor is not null
                                || anchor is not null && !JString.Equals(anchor, prevAnchor)))
                        {
                            // Example: anchor middle, x 100, and run widths 30 and 50 give pwidth
                            // 80 and start x 60.
                            float pwidth = 0;
                            for (int k = j; k < currentText.spans.Size(); k++)
                            {
                                TextSpan span2 = (TextSpan)currentText.spans.Get(k);
                                if (span2.text is not null)
                                {
                                    string a = span2.props.textAnchor;
                                    if (span2.props.x.HasValue)
                                    {
                                        // The run stops at a positioned span that changes the
                                        // anchor. It also stops at a positioned span inheriting
                                        // the text anchor, once some width has been measured.
                                        if (pwidth > 0 && a is null && currentText.props.textAnchor is not null || a is not null && !JString.Equals(a, anchor))
                                        {
                                            break;
                                        }
                                    }
                                    try
                                    {
                                        span2.InitFontMetrics(old, canvas, parser, idleMode);
                                    }
                                    catch (System.IO.IOException)
                                    {
                                    }
                                    pwidth += span2.StringWidth();
                                }
                            }
                            if (anchor is null)
                            {
                                anchor = currentText.props.textAnchor;
                            }
                            if (JString.EqualsIgnoreCase("middle", anchor))
                            {
                                x = JNumber.FloatValue(tspanX) - pwidth / 2;
                            }
                            else if (JString.EqualsIgnoreCase("start", anchor))
                            {
                                x = JNumber.FloatValue(tspanX);
                            }
                            else if (JString.EqualsIgnoreCase("end", anchor))
                            {
                                x = JNumber.FloatValue(tspanX) - pwidth;
                            }
                        }
                        else
                        {
                            // When no new run starts, the previous anchor is kept. An explicit x
                            // moves the pen only for start or no anchor.
                            anchor = prevAnchor;
                            if (span.props.x.HasValue)
                            {
                                if (anchor is null || JString.EqualsIgnoreCase("start", anchor))
                                {
                                    x = JNumber.FloatValue(span.props.x);
                                }
                            }
                        }
                        // The span's fill colour is used, falling back to black.
                        if (!idleMode)
                        {
                            Color c0 = span.GetFillColor();
                            if (c0 is not null)
                            {
                                canvas.SetColor(c0);
                            }
                            else
                            {
                                canvas.SetColor(Color.BLACK);
                            }
                        }
                        if (idleMode)
                        {
                            // Idle mode again estimates 10 units per non-blank character for
                            // limits.
                            int charCount = span.text is null ? 0 : JString.Length(JString.Trim(span.text));
                            UpdateLimits(new Rectangle2D.Float(x, y, charCount * 10, y));
                            x += charCount * 10;
                        }
                        else if (span.text is not null)
                        {
                            try
                            {
                                span.InitFontMetrics(old, canvas, parser, idleMode);
                            }
                            catch (System.IO.IOException)
                            {
                            }
                            float swidth = span.StringWidth();

                            // dx is halved for middle and dropped for end. dx 10 under middle adds
                            // 5.
                            float fdx = !span.props.dx.HasValue ? 0 : JNumber.FloatValue(span.props.dx);
                            // dy builds up across spans. With a text-level dy of 5 and three spans
                            // without their own dy, the baselines shift by 5, 10 and 15.
                            if (span.props.dy.HasValue)
                            {
                                dy += JNumber.FloatValue(span.props.dy);
                            }
                            else if (currentText.props.dy.HasValue)
                            {
                                dy += JNumber.FloatValue(currentText.props.dy);
                            }

                            float yy = dy + y;
                            if (JString.EqualsIgnoreCase("middle", anchor))
                            {
                                fdx /= 2;
                            }
                            else if (JString.EqualsIgnoreCase("end", anchor))
                            {
                                fdx = 0;
                            }

                            string tx = ContentElement.SupressWhitespaces(span.text, false, true);
                            float xx = x + fdx;
                            // When textLength stretching applies, the canvas is scaled
                            // horizontally by target/natural width around the pen position. Target
                            // 200 with natural 100 gives scale 2. The transform is set back
                            // afterwards and the pen advances by the target width.
                            System.Nullable<float> sw = GetAdjustedTextLength(span);
                            // With preserved whitespace the raw span text is measured and drawn,
                            // instead of the collapsed text.
                            string tz = currentText.props.preserveSpace && span.rawText is not null ? span.rawText : span.text;
                            float swidth2 = sw.HasValue ? (float)canvas.GetFont().GetStringBounds(tz, canvas.GetFontRenderContext()).GetWidth() : 0;
                            if (sw.HasValue && swidth2 > 0 && JNumber.FloatValue(sw) > 0)
                            {
                                tx = tz;
                                swidth = swidth2;
                                AffineTransform att = canvas.GetTransform();
                                canvas.Translate(xx, yy);
                                canvas.Scale(JNumber.FloatValue(sw) / swidth, 1);
                                canvas.DrawString(tx, 0, 0);
                                canvas.SetTransform(att);
                                x = xx + JNumber.FloatValue(sw);
                            }
                            else
                            {
                                canvas.DrawString(tx, xx, yy);
                                // Without stretching, the pen advances by the measured span width.
                                x = xx + swidth;
                            }
                        }
                        prevAnchor = anchor;
                    }
                }
                // Pops the transform flag pushed when the text started.
                if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                {
                    PopTransform();
                }
            }
            else if (JString.Equals(localName, "linearGradient"))
            {
                // Idle mode returns early, which matches CreateGradient returning null. Only
                // gradients with an id are registered. A referenced parent must already be in
                // gradientRefMap, and CreateChild then builds the gradient used in its place. Both
                // maps store the same object.
                if (idleMode)
                {
                    return;
                }
                if (gradient.id is not null)
                {
                    if (gradient.xlink is not null)
                    {
                        Gradient g = (Gradient)svgDefs.gradientRefMap.Get(gradient.xlink);
                        if (g is not null)
                        {
                            gradient = g.CreateChild(gradient);
                        }
                    }
                    svgDefs.gradientMap.Put(gradient.id, gradient);
                    svgDefs.gradientRefMap.Put(gradient.id, gradient);
                }
            }
            else if (JString.Equals(localName, "radialGradient"))
            {
                if (idleMode)
                {
                    return;
                }
                if (gradient.id is not null)
                {
                    if (gradient.xlink is not null)
                    {
                        Gradient g = (Gradient)svgDefs.gradientRefMap.Get(gradient.xlink);
                        if (g is not null)
                        {
                            gradient = g.CreateChild(gradient);
                        }
                    }
                    svgDefs.gradientMap.Put(gradient.id, gradient);
                    svgDefs.gradientRefMap.Put(gradient.id, gradient);
                }
            }
            else if (JString.Equals(localName, "feGaussianBlur") || JString.Equals(localName, "feOffset") || JString.Equals(localName, "feMerge"))
            {
                // Filter content is drawn again once the primitive ends.
                inFilter = false;
            }
            else if (JString.Equals(localName, "style"))
            {
                // The collected style text is parsed and added to the cascade, so it affects only
                // elements that start after this point. Parse errors are printed and ignored.
                this.inStyle = false;
                try
                {
                    CSSStylesheet sheet = this.cssParser.ReadStylesheet(new StringReader(this.styleText));
                    localStylesheets.Add(sheet);
                    this.cascadeEngine.Add(sheet, null);
                }
                catch (Exception e)
                {
                    JThrowable.PrintStackTrace(e);
                }
            }
            else if (JString.Equals(localName, "desc"))
            {
                // Description text is no longer skipped.
                inDesc = false;
            }
            else if (JString.Equals(localName, "g"))
            {
                // Closing a group ends main-group mode and lowers the hidden depth, clearing
                // hidden when it reaches 0.
                if (this.mainGroup)
                {
                    this.mainGroup = false;
                }
                if (this.hidden)
                {
                    hiddenDepth--;
                    if (hiddenDepth == 0)
                    {
                        this.hidden = false;
                    }
                }
                // On a PDF canvas the clip is reset at every group end. I/O errors from the reset
                // are ignored.
                if (canvas is PdfGraphics2D parg)
                {
                    try
                    {
                        parg.ResetClip();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }

                // Pops the context and the transform flag that the g start pushed.
                contextStack.Pop();
                if (JNumber.BooleanValue((bool?)transformPushed.Pop()))
                {
                    PopTransform();
                }
            }
            // The top clip is cleared entirely, not set back to an outer clip, when an element
            // with the caller's local name ends.
            if (!idleMode && canvas is not null)
            {
                if (!clipStack.IsEmpty())
                {
                    ClipPathElement cpe = (ClipPathElement)clipStack.Peek();
                    if (cpe is not null && JString.Equals(localName, cpe.GetCaller()))
                    {
                        canvas.SetClip(null);
                        clipStack.Pop();
                    }
                    // activeClipPath follows the top of the stack as it stood before the pop.
                    activeClipPath = cpe;
                }
            }
            return;
        }

        /// <summary>
        /// Writes an open tag with each attribute as local name, "=", and the value in double
        /// quotes, or a close tag. For example, a close tag for g appends "&lt;/g&gt;".
        /// </summary>
        private void AppendTag(StringBuilder sb, bool open, string tagName, Attributes attributes)
        {
            sb.Append("<");
            sb.Append(open ? baa.bgq.M() : "/").Append(tagName);
            if (attributes is not null)
            {
                for (int h = 0; h < attributes.GetLength(); h++)
                {
                    sb.Append(" ").Append(attributes.GetLocalName(h)).Append("=\"").Append(attributes.GetValue(h)).Append("\"");
                }
            }
            sb.Append(">");
        }

        private static string GetSvgNamespace()
        {
            // Elements are pushed onto the cascade under the SVG namespace URI, so stylesheet
            // rules are matched against them as SVG elements.
            return "http://www.w3.org/2000/svg";
        }

        /// <summary>
        /// Get styles
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="inlineStyle">inline style</param>
        /// <param name="attrs">attributes</param>
        /// <returns>cascade result</returns>
        public virtual CascadeResult GetStyles(string name, InlineRule inlineStyle, SMap attrs)
        {
            // Computes the cascade for an element without leaving it on the stack: push, apply the
            // inline rule, read the result, pop. On a CSS format error the current cascade result
            // is returned instead.
            CascadeResult cr;
            try
            {
                cascadeEngine.PushElement(GetSvgNamespace(), name, attrs, 0);
                cascadeEngine.ApplyInlineRule(inlineStyle);
                cr = cascadeEngine.GetCascadeResult();
                cascadeEngine.PopElement();
            }
            catch (CSSFormatException)
            {
                cr = cascadeEngine.GetCascadeResult();
            }
            return cr;
        }

        /// <summary>
        /// Return special graphics mode
        /// </summary>
        /// <returns>True if special graphics mode</returns>
        public virtual bool IsSpecialGraphicsMode()
        {
            // Read by PopTransform, which chooses between passing null to Transform and setting
            // the saved transform back.
            return specialGraphicsMode;
        }

        /// <summary>
        /// Set special graphics mode
        /// </summary>
        /// <param name="specialGraphicsMode">special graphics mode</param>
        public virtual void SetSpecialGraphicsMode(bool specialGraphicsMode)
        {
            // Set this before parsing so PopTransform handles every element the same way.
            this.specialGraphicsMode = specialGraphicsMode;
        }
    }
}

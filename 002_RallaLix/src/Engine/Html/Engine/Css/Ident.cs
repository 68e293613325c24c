namespace RallaLix.Engine.Html.Engine.Css;

/// <summary>
/// CSS keywords the style code compares values with, in lower case as values are compared.
/// </summary>
public static class Ident
{
    /// <summary>
    /// Entries are sorted by text, whatever the member name's case; keep new ones in order so a
    /// duplicate sits next to its twin.
    /// </summary>
    public const string absolute = "absolute";

    /// <summary>
    /// CSS system colors keep capitalised member names, but their text is lower case so it matches
    /// lowered input.
    /// </summary>
    public const string ActiveBorder = "activeborder";

    public const string ActiveCaption = "activecaption";

    public const string ActiveText = "activetext";

    public const string aliceblue = "aliceblue";

    public const string antiquewhite = "antiquewhite";

    public const string AppWorkspace = "appworkspace";

    public const string aqua = "aqua";

    public const string aquamarine = "aquamarine";

    public const string azure = "azure";

    public const string Background = "background";

    public const string beige = "beige";

    public const string bisque = "bisque";

    public const string black = "black";

    public const string blanchedalmond = "blanchedalmond";

    public const string block = "block";

    public const string blue = "blue";

    public const string blueviolet = "blueviolet";

    public const string bold = "bold";

    /// <summary>
    /// CSS makes bolder and lighter relative to the inherited weight, so they cannot be mapped to
    /// one fixed number.
    /// </summary>
    public const string bolder = "bolder";

    public const string brown = "brown";

    public const string burlywood = "burlywood";

    public const string ButtonFace = "buttonface";

    public const string ButtonHighlight = "buttonhighlight";

    public const string ButtonShadow = "buttonshadow";

    public const string ButtonText = "buttontext";

    public const string cadetblue = "cadetblue";

    public const string canvastext = "canvastext";

    public const string CaptionText = "captiontext";

    public const string chartreuse = "chartreuse";

    public const string chocolate = "chocolate";

    public const string collapse = "collapse";

    public const string coral = "coral";

    public const string cornflowerblue = "cornflowerblue";

    public const string cornsilk = "cornsilk";

    public const string crimson = "crimson";

    /// <summary>
    /// One lower-case word: the CSS form currentColor only matches after the value is lowered.
    /// </summary>
    public const string currentcolor = "currentcolor";

    public const string cyan = "cyan";

    public const string darkblue = "darkblue";

    public const string darkcyan = "darkcyan";

    public const string darkgoldenrod = "darkgoldenrod";

    /// <summary>
    /// CSS defines both the gray and the grey spelling for each of these names; drop one and that
    /// spelling is no longer recognised.
    /// </summary>
    public const string darkgray = "darkgray";

    public const string darkgreen = "darkgreen";

    public const string darkgrey = "darkgrey";

    public const string darkkhaki = "darkkhaki";

    public const string darkmagenta = "darkmagenta";

    public const string darkolivegreen = "darkolivegreen";

    public const string darkorange = "darkorange";

    public const string darkorchid = "darkorchid";

    public const string darkred = "darkred";

    public const string darksalmon = "darksalmon";

    public const string darkseagreen = "darkseagreen";

    public const string darkslateblue = "darkslateblue";

    public const string darkslategray = "darkslategray";

    public const string darkslategrey = "darkslategrey";

    public const string darkturquoise = "darkturquoise";

    public const string darkviolet = "darkviolet";

    public const string deeppink = "deeppink";

    public const string deepskyblue = "deepskyblue";

    public const string dimgray = "dimgray";

    public const string dimgrey = "dimgrey";

    public const string dodgerblue = "dodgerblue";

    public const string firebrick = "firebrick";

    /// <summary>
    /// The @ lets a C# keyword serve as the member name; the text has no @.
    /// </summary>
    public const string @fixed = "fixed";

    public const string floralwhite = "floralwhite";

    public const string forestgreen = "forestgreen";

    public const string fuchsia = "fuchsia";

    public const string gainsboro = "gainsboro";

    public const string ghostwhite = "ghostwhite";

    public const string gold = "gold";

    public const string goldenrod = "goldenrod";

    public const string gray = "gray";

    public const string GrayText = "graytext";

    public const string green = "green";

    public const string greenyellow = "greenyellow";

    public const string grey = "grey";

    /// <summary>
    /// CSS uses this word for more than one property, so a single constant serves every comparison
    /// with it.
    /// </summary>
    public const string hidden = "hidden";

    public const string Highlight = "highlight";

    public const string HighlightText = "highlighttext";

    public const string honeydew = "honeydew";

    public const string hotpink = "hotpink";

    public const string InactiveCaption = "inactivecaption";

    public const string indianred = "indianred";

    public const string indigo = "indigo";

    public const string InfoBackground = "infobackground";

    public const string InfoText = "infotext";

    public const string italic = "italic";

    public const string ivory = "ivory";

    public const string khaki = "khaki";

    public const string lavender = "lavender";

    public const string lavenderblush = "lavenderblush";

    public const string lawngreen = "lawngreen";

    public const string lemonchiffon = "lemonchiffon";

    public const string lightblue = "lightblue";

    public const string lightcoral = "lightcoral";

    public const string lightcyan = "lightcyan";

    public const string lighter = "lighter";

    public const string lightgoldenrodyellow = "lightgoldenrodyellow";

    public const string lightgray = "lightgray";

    public const string lightgreen = "lightgreen";

    public const string lightgrey = "lightgrey";

    public const string lightpink = "lightpink";

    public const string lightsalmon = "lightsalmon";

    public const string lightseagreen = "lightseagreen";

    public const string lightskyblue = "lightskyblue";

    public const string lightslategray = "lightslategray";

    public const string lightslategrey = "lightslategrey";

    public const string lightsteelblue = "lightsteelblue";

    public const string lightyellow = "lightyellow";

    public const string lime = "lime";

    public const string limegreen = "limegreen";

    public const string linen = "linen";

    public const string LinkText = "linktext";

    public const string magenta = "magenta";

    public const string maroon = "maroon";

    public const string mediumaquamarine = "mediumaquamarine";

    public const string mediumblue = "mediumblue";

    public const string mediumorchid = "mediumorchid";

    public const string mediumpurple = "mediumpurple";

    public const string mediumseagreen = "mediumseagreen";

    public const string mediumslateblue = "mediumslateblue";

    public const string mediumspringgreen = "mediumspringgreen";

    public const string mediumturquoise = "mediumturquoise";

    public const string mediumvioletred = "mediumvioletred";

    public const string Menu = "menu";

    public const string MenuText = "menutext";

    public const string midnightblue = "midnightblue";

    public const string mintcream = "mintcream";

    public const string mistyrose = "mistyrose";

    public const string moccasin = "moccasin";

    public const string navajowhite = "navajowhite";

    public const string navy = "navy";

    /// <summary>
    /// Also a shared word across properties; compare it in the context of the property being read.
    /// </summary>
    public const string none = "none";

    public const string oblique = "oblique";

    public const string oldlace = "oldlace";

    public const string olive = "olive";

    public const string olivedrab = "olivedrab";

    public const string orange = "orange";

    public const string orangered = "orangered";

    public const string orchid = "orchid";

    public const string palegoldenrod = "palegoldenrod";

    public const string palegreen = "palegreen";

    public const string paleturquoise = "paleturquoise";

    public const string palevioletred = "palevioletred";

    public const string papayawhip = "papayawhip";

    public const string peachpuff = "peachpuff";

    public const string peru = "peru";

    public const string pink = "pink";

    public const string plum = "plum";

    public const string powderblue = "powderblue";

    public const string purple = "purple";

    public const string rebeccapurple = "rebeccapurple";

    public const string red = "red";

    public const string rosybrown = "rosybrown";

    public const string royalblue = "royalblue";

    public const string saddlebrown = "saddlebrown";

    public const string salmon = "salmon";

    public const string sandybrown = "sandybrown";

    /// <summary>
    /// The member name drops the hyphen, which a C# identifier cannot hold; the text keeps it.
    /// </summary>
    public const string sanserif = "sans-serif";

    public const string Scrollbar = "scrollbar";

    public const string seagreen = "seagreen";

    public const string seashell = "seashell";

    public const string sienna = "sienna";

    public const string silver = "silver";

    public const string skyblue = "skyblue";

    public const string slateblue = "slateblue";

    public const string slategray = "slategray";

    public const string slategrey = "slategrey";

    /// <summary>
    /// Same here: the hyphen stays in the text only.
    /// </summary>
    public const string smallcaps = "small-caps";

    public const string snow = "snow";

    public const string springgreen = "springgreen";

    /// <summary>
    /// C# keyword as member name again; the text is plain "static".
    /// </summary>
    public const string @static = "static";

    public const string steelblue = "steelblue";

    public const string tan = "tan";

    public const string teal = "teal";

    public const string thistle = "thistle";

    public const string tomato = "tomato";

    /// <summary>
    /// Not a color with a fixed opaque value: CSS makes it fully transparent black, so it needs
    /// handling apart from the named colors.
    /// </summary>
    public const string transparent = "transparent";

    public const string turquoise = "turquoise";

    public const string violet = "violet";

    public const string VisitedText = "visitedtext";

    public const string wheat = "wheat";

    public const string white = "white";

    public const string whitesmoke = "whitesmoke";

    public const string Window = "window";

    public const string WindowText = "windowtext";

    public const string yellow = "yellow";

    public const string yellowgreen = "yellowgreen";
}

/*
 * Supplies the built-in default style sheets: a full default sheet and a short quirks-mode sheet.
 * Each is parsed once on first request and cached in a static field. Get and Quirks follow the
 * same lazy pattern under one shared lock and return the same StyleSheet object on every later
 * call, marked with the USER_AGENT origin. Two CSS string constants hold readable default rules of
 * this kind. Get and Quirks, however, build their parser input from baa.bgq calls, and Get also
 * appends Pd4mlTags.HiddenStyleSheet().
 */
using RallaLix.Engine.Html.Engine.Pd4ml;

namespace RallaLix.Engine.Html.Engine.Css
{
    public sealed class UserAgentStyleSheet
    {
        /// <summary>
        /// Quirks-mode overrides: tables set white-space, line-height, font properties, alignment
        /// and color to fixed values instead of inheriting them, and forms get a 1em bottom margin.
        /// </summary>
        public const string QUIRKS_CSS = "table { white-space: normal; line-height: normal; font-weight: normal; font-size: medium; font-style: normal; font-variant: normal; text-align: start; color: initial; }\nform { margin-bottom: 1em; }\n";
        /// <summary>
        /// Default rules cover which elements are hidden or block, table and list-item boxes, and
        /// heading sizes from 2em down to 0.67em. List markers move from disc to circle to square
        /// as lists nest. Code and preformatted text use monospace, form controls get their own
        /// look, and dir attributes set direction. Link colors read custom properties with a plain
        /// color as fallback, so a page can set the property to recolor links.
        /// </summary>
        public const string CSS = "html { display: block; font-family: 'Times New Roman', Times, serif; font-size: 16px; line-height: normal; color: #000; }\nhead, link, meta, title, style, script, template, datalist, param, source, track, basefont, bgsound, noframes { display: none; }\nbody { display: block; }\ndiv, p, section, article, aside, header, footer, nav, main, figure, figcaption, address, hgroup, search, dialog, details, summary, blockquote, form, fieldset, dl, dd, dt, hr, pre, ol, ul, li, center, dir, menu, marquee, frameset, frame { display: block; }\np { margin: 1em 0; }\nh1 { display: block; font-size: 2em; font-weight: bold; margin: 0.67em 0; }\nh2 { display: block; font-size: 1.5em; font-weight: bold; margin: 0.83em 0; }\nh3 { display: block; font-size: 1.17em; font-weight: bold; margin: 1em 0; }\nh4 { display: block; font-size: 1em; font-weight: bold; margin: 1.33em 0; }\nh5 { display: block; font-size: 0.83em; font-weight: bold; margin: 1.67em 0; }\nh6 { display: block; font-size: 0.67em; font-weight: bold; margin: 2.33em 0; }\nblockquote { margin: 1em 40px; }\nfigure { margin: 1em 40px; }\naddress { font-style: italic; }\npre, xmp, listing, plaintext { font-family: monospace; white-space: pre; margin: 1em 0; }\ncode, kbd, samp, tt { font-family: monospace; }\nhr { border: 1px inset #808080; margin: 0.5em auto; box-sizing: border-box; height: 0; overflow: hidden; }\nul, menu, dir { list-style-type: disc; margin: 1em 0; padding-left: 40px; }\nol { list-style-type: decimal; margin: 1em 0; padding-left: 40px; }\nul ul, ol ul { list-style-type: circle; }\nul ul ul, ul ol ul, ol ul ul, ol ol ul { list-style-type: square; }\nul ul, ul ol, ol ul, ol ol { margin-top: 0; margin-bottom: 0; }\nli { display: list-item; text-align: match-parent; }\ndl { margin: 1em 0; }\ndd { margin-left: 40px; }\ndt { font-weight: normal; }\ntable { display: table; border-collapse: separate; border-spacing: 2px; box-sizing: border-box; border-color: gray; text-indent: 0; }\nthead { display: table-header-group; vertical-align: middle; border-color: inherit; }\ntbody { display: table-row-group; vertical-align: middle; border-color: inherit; }\ntfoot { display: table-footer-group; vertical-align: middle; border-color: inherit; }\ntr { display: table-row; vertical-align: inherit; border-color: inherit; }\ntd, th { display: table-cell; vertical-align: inherit; padding: 1px; }\nth { font-weight: bold; text-align: center; }\ncaption { display: table-caption; text-align: center; }\ncol { display: table-column; }\ncolgroup { display: table-column-group; }\na:any-link { color: var(--pd4ml-body-link, #0000ee); text-decoration: underline; cursor: pointer; }\na:visited { color: var(--pd4ml-body-vlink, #551a8b); }\na:any-link:active { color: var(--pd4ml-body-alink, #ee0000); }\nb, strong { font-weight: bolder; }\ni, cite, em, var, dfn { font-style: italic; }\nu, ins { text-decoration: underline; }\ns, strike, del { text-decoration: line-through; }\nsmall { font-size: smaller; }\nbig { font-size: larger; }\nsub { vertical-align: sub; font-size: smaller; }\nsup { vertical-align: super; font-size: smaller; }\nmark { background-color: #ffff00; color: #000; }\nabbr[title], acronym[title] { text-decoration: dotted underline; }\nq { display: inline; }\nq::before { content: open-quote; }\nq::after { content: close-quote; }\nbr { display: inline; }\nwbr { display: inline; }\nnobr { white-space: nowrap; }\ncenter { text-align: -webkit-center; }\nimg, canvas, video, object, embed, iframe, svg, audio, picture { display: inline-block; }\nimg { -webkit-user-select: none; }\niframe { border: 2px inset; }\ninput, textarea, select, button { display: inline-block; font-family: Arial, sans-serif; font-size: 13.3333px; font-weight: 400; font-style: normal; line-height: normal; margin: 0; text-align: start; letter-spacing: normal; word-spacing: normal; text-transform: none; text-indent: 0; text-shadow: none; }\ninput, textarea, select { background-color: #fff; border: 1px solid #767676; border-radius: 2px; padding: 1px 2px; color: #000; }\ninput[type=checkbox], input[type=radio] { box-sizing: border-box; border: 1px solid #767676; border-radius: 2px; background-color: #fff; padding: 0; margin: 3px 3px 3px 4px; }\ninput[type=radio] { border-radius: 50%; }\ninput[type=range] { background-color: transparent; border: none; border-radius: 0; padding: 0; }\ninput[type=submit], input[type=button], input[type=reset], input[type=file], button { background-color: #efefef; border: 1px solid #767676; border-radius: 2px; padding: 1px 6px; text-align: center; color: #000; }\ninput[type=file] { background-color: #fff; border: none; padding: 0; text-align: start; }\ninput[type=image] { background-color: transparent; border: none; border-radius: 0; padding: 0; }\ninput[type=hidden] { display: none; }\ninput:disabled, textarea:disabled, select:disabled, button:disabled { color: #545454; border-color: #d9d9d9; background-color: #fafafa; }\ninput[type=submit]:disabled, input[type=button]:disabled, input[type=reset]:disabled, button:disabled { background-color: #efefef; color: #545454; border-color: #d9d9d9; }\ntextarea { white-space: pre-wrap; font-family: monospace; padding: 2px; border-radius: 0; }\nselect { padding: 0 4px 0 2px; }\noption { display: block; }\noptgroup { display: block; font-weight: bold; }\nfieldset { margin: 0 2px; padding: 0.35em 0.75em 0.625em; border: 2px groove #c0c0c0; }\nlegend { display: block; padding: 0 2px; }\nlabel { cursor: default; }\nprogress, meter { display: inline-block; height: 8px; box-sizing: border-box; background-color: #efefef; border: 1px solid #767676; border-radius: 4px; }\nprogress { width: 160px; }\nmeter { width: 80px; }\nnoscript { display: inline; }\nruby { display: inline; }\nrt { display: inline; font-size: 0.6em; vertical-align: super; }\nrp { display: none; }\nbdo { unicode-bidi: bidi-override; }\nbdi { unicode-bidi: isolate; }\n[dir=auto i] { unicode-bidi: isolate; }\n[hidden] { display: none; }\n[dir=rtl i] { direction: rtl; unicode-bidi: isolate; }\n[dir=ltr i] { direction: ltr; unicode-bidi: isolate; }\n";

        /// <summary>
        /// Cached parse results, null until the matching method first completes a parse.
        /// </summary>
        private static StyleSheet defaultSheet;
        private static StyleSheet quirksSheet;

        /// <summary>
        /// A private constructor, because the class is used only through its static methods.
        /// </summary>
        private UserAgentStyleSheet()
        {
        }

        /// <summary>
        /// The cache is checked and filled inside the lock, so concurrent first calls parse only
        /// once. If parsing throws, the field stays null and the next call tries again. The caller
        /// gets the cached object itself, so any change made to it is seen by every later caller.
        /// </summary>
        public static StyleSheet Get()
        {
            // Locks on the Type object, the same lock Quirks uses, so the two methods also wait on
            // each other.
            lock (typeof(UserAgentStyleSheet))
            {
                if (defaultSheet == null)
                {
                    // The hidden style sheet text is concatenated before parsing, so both parts
                    // come out as one sheet.
                    defaultSheet = CssParser.Parse(baa.bgq.aUP() + Pd4mlTags.HiddenStyleSheet(), StyleSheet.Origin.USER_AGENT);
                }
                return defaultSheet;
            }
        }

        /// <summary>
        /// Follows the same lazy, locked pattern as Get, with its own cache field and no appended
        /// text.
        /// </summary>
        public static StyleSheet Quirks()
        {
            lock (typeof(UserAgentStyleSheet))
            {
                if (quirksSheet == null)
                {
                    quirksSheet = CssParser.Parse(baa.bgq.aUp(), StyleSheet.Origin.USER_AGENT);
                }
                return quirksSheet;
            }
        }
    }
}

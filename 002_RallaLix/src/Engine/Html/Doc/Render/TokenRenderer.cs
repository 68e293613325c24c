/*
 * Holds a token string inside a row and renders it like any string, with one exception: in RTF
 * output, a token equal to ESC_NEWLINE is emitted as a line break instead of text. Its height is 1
 * until UseLineHeight is called, after which it takes the element's truncated line height. Its
 * baseline is always 1.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Doc.Elements;
using static RallaLix.Engine.Html.Doc.Style;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Doc.Render.To;
using static RallaLix.Engine.Html.Doc.Css.CssConstants;

namespace RallaLix.Engine.Html.Doc.Render
{
public class TokenRenderer : StringRenderer
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    /// <summary>The token that a line break leaves in its row.</summary>
    private static string ESC_NEWLINE => slots[0];

    /// <summary>
    /// The token text, compared with ESC_NEWLINE in Render and returned by ToString.
    /// </summary>
    public string string_;

    private bool useLineHeight;

    public TokenRenderer(Element element, BoxRenderer parent, RowRenderer row, string string_, float width) : base(element, parent, row, width)
    {
        this.string_ = string_;
    }

    public override RStatus Render()
    {
        TargetRenderContext targetRenderContext = (TargetRenderContext)GetContext();
        // The comparison happens only for RTF targets; other targets render the token through the
        // base renderer.
        if (targetRenderContext.IsRtf() && JString.Equals(ESC_NEWLINE, this.string_))
        {
            targetRenderContext.LineBreak();
            return RStatus.OK;
        }
        return base.Render();
    }

    public override int GetBaseline(Context context)
    {
        return 1;
    }

    public override int GetHeight()
    {
        if (this.useLineHeight)
        {
            return GetLineHeight();
        }
        return 1;
    }

	public virtual int GetLineHeight()
	{
	    return JavaCast.ToInt((double)GetElement().GetLineHeight());
	}

	/// <summary>
	/// Switches GetHeight from 1 to the element's line height for the rest of this renderer's life.
	/// </summary>
	public virtual void UseLineHeight()
	{
	    this.useLineHeight = true;
	}

	public override string ToString()
	{
	    return string_;
	}
}
}

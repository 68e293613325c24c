/*
 * Represents a page break that sits in a row as a zero-width inline box and draws nothing. The
 * constructor takes the larger of two length attributes as condHeight. A positive value makes the
 * break conditional, which means it fires only when less than that much room is left on the page.
 * Layout registers unconditional breaks with the context at once, together with any page size,
 * rotation or orientation flags and width; a reset value registers a reset break instead.
 * FindAutoPageBreaks commits a conditional break when space runs out and clears the flag, and
 * Render then returns a page-break status for non-RTF output.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render;


public sealed class PageBreakRenderer : BoxRenderer, InlineItem
{
  /// <summary>
  /// Required free vertical space; 0 when both attributes are absent or non-positive, which makes
  /// the break unconditional.
  /// </summary>
  private int condHeight;
  /// <summary>
  /// Starts true when condHeight is positive; FindAutoPageBreaks clears it once the break is
  /// committed, which also changes what Render returns.
  /// </summary>
  private bool conditional;

  public PageBreakRenderer(Element element):base(element)
  {
    // Both lengths default to 0. Example: values 0 and 120 give condHeight 120, so the break is
    // conditional.
    Length minHeight = element.Style().GetLengthAttributeValue(baa.bgq.aIV(), 0);
    Length height = element.Style().GetLengthAttributeValue(baa.bgq.aIu(), 0);
    /// <summary>
    /// user defined height
    /// </summary>
    condHeight = Java.Lang.JMath.Max(minHeight.ComputeIntValue(1, element), height.ComputeIntValue(1, element));
    conditional = condHeight > 0;
  }

  public override RStatus Layout(ReflowPhase? phase)
  {
    Context ctx = GetContext();
    offset = new LayoutPoint(0, 0);
    // The root locale keeps the lowercasing independent of the current culture, so the substring
    // tests below match reliably.
    string values = RallaLix.Java.Lang.JString.ToLowerCase(element.Style().GetOwnAttributeValue(baa.bgq.aIw(), baa.bgq.M()), RallaLix.Java.Util.Locale.ROOT);
    // The reset case registers a break with width -1 and no page size, resets the context and its
    // width, and skips all size and rotation handling.
    if(RallaLix.Java.Lang.JString.IndexOf(values, CSSName.RESET.ToString()) >= 0 || object.ReferenceEquals(element.Style().GetAttribute(baa.bgq.aIv()), CSSName.RESET))
    {
      ctx.AddPageBreak(CreateAssignedPageBreak(true, 0, null, false, false, false, GetLengthFactory().Instance(-1), condHeight));
      ctx.Reset();
      ctx.ResetWidth();
      return RStatus.OK;
    }

    Length width = element.Style().GetLengthAttributeValue(baa.bgq.aIv());
    PageSize newPSize = null;
    // Only the first two tokens are tried as page size names, and tokens naming rotate, landscape
    // or portrait are skipped. The first token PageSize accepts wins, and a rejected one is logged
    // before the next is tried. Example: in "landscape a4", token 0 is skipped and token 1 is
    // tried.
    string[] values1 = RallaLix.Java.Lang.JString.Split(values, baa.bgq.Cn());
    for(int i = 0; i < RallaLix.Java.Lang.JMath.Min(2, values1.Length); i++)
    {
      if(RallaLix.Java.Lang.JString.IndexOf(values1[i], CSSName.ROTATE.ToString()) < 0 && RallaLix.Java.Lang.JString.IndexOf(values1[i], CSSName.LANDSCAPE.ToString()) < 0 && RallaLix.Java.Lang.JString.IndexOf(values1[i], CSSName.PORTRAIT.ToString()) < 0)
      {
        try
        {
          newPSize = PageSize.GetInstance(values1[i]);
        }
        catch(IllegalArgumentException e)
        {
          ThrowableMethods.PrintStackTrace(e);
          continue;
        }
        catch(IllegalAccessException e)
        {
          ThrowableMethods.PrintStackTrace(e);
          continue;
        }

        break;
      }
    }

    // Conditional breaks are not registered here; FindAutoPageBreaks adds them later only if space
    // runs out.
    if(!conditional)
      ctx.AddPageBreak(CreateAssignedPageBreak(true, 0, newPSize, RallaLix.Java.Lang.JString.IndexOf(values, CSSName.ROTATE.ToString()) >= 0, RallaLix.Java.Lang.JString.IndexOf(values, CSSName.LANDSCAPE.ToString()) >= 0, RallaLix.Java.Lang.JString.IndexOf(values, CSSName.PORTRAIT.ToString()) >= 0, width, condHeight));
    // Rotation and width changes apply at once for non-RTF output, even for conditional breaks. A
    // negative width restores the default width; a null or zero width leaves it as it is.
    if(!ctx.IsRtf())
    {
      if(RallaLix.Java.Lang.JString.IndexOf(values, CSSName.ROTATE.ToString()) >= 0)
        ctx.Rotate();
      if(width != null && !width.IsZero())
      {
        if(width.IsNegative())
          ctx.ResetWidth();
        else
          ctx.SetNewWidth(width.ComputeIntValue(1, element));
      }
    }

    return RStatus.OK;
  }

  public override Renderer? AddChild(Renderer renderer)
  {
    return null;
  }

  public override int GetChildrenNumber()
  {
    return 0;
  }

  /// <summary>
  /// no print to screen/print
  /// </summary>
  public override bool DoesNotPrintToPage()
  {
    return true;
  }

  public override RStatus Render()
  {
    TargetRenderContext ctx = (TargetRenderContext) GetContext();
    //if a pdf and still at the top of the page, just return
    if(!ctx.IsRtf() && ctx.GetYOffsetOnPage() <= 1)
    {
      return RStatus.OK;
    }
    // Unlike Layout, this compares the attribute by CSSName identity. In RTF, only a break with
    // condHeight 0 writes a page break directly.
    CSSName reset = element.Style().GetOwnAttribute(baa.bgq.aIw());
    if(object.ReferenceEquals(reset, CSSName.ROTATE))
      ctx.Rotate();
    else if(object.ReferenceEquals(reset, CSSName.RESET))
      ctx.Reset();
    else if(ctx.IsRtf() && condHeight == 0)
      ctx.PageBreak();
    // The page-break status is returned only for non-RTF output once the break is no longer
    // conditional.
    if(conditional || ctx.IsRtf())
      return RStatus.OK;
    return new RStatus(1, ctx);
  }

  public override int GetAbsVerticalPosition()
  {
    return row.GetAbsVerticalPosition();
  }

  public override int AlignContentToPageBreaks(Context.PageBreakRef pbObj)
  {
    return GetContext().PageBreaksCount();
  }

  public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, int top, int height)
  {
    RStatus rs = RStatus.OK;
    if(conditional)
    {
      TargetRenderContext ctx = (TargetRenderContext) GetContext();
      // The entered container is exited at the end of this block on every path.
      ctx.EnterContainer(offset);
      // Example: y on page 700, condHeight 150, top 0, page height 800 gives 850 > 800, so the
      // break fires.
      if(ctx.GetYOffsetOnPage() + condHeight > top + ctx.GetPageHeight())
      {
        Context.PageBreakRef pbr = null;
        // Outside RTF and DOCX output, the break is anchored at the next block sibling, using that
        // sibling's top margin; otherwise it falls back to this box at offset 0.
        if(!ctx.IsRtf() && !ctx.IsDocx() && condHeight > 0 && GetParent() != null)
        {
          BoxRenderer nbc = GetParent().GetNextBlockChild(this);
          if(nbc != null)
          {
            pbr = nbc.CreateAssignedPageBreak(true, nbc.MarginTop());
          }
        }

        if(pbr == null)
        {
          pbr = CreateAssignedPageBreak(true, 0);
        }

        // A break the context already has is not added again; the flag then stays set and the
        // status stays OK.
        if(!ctx.AlreadyHasPagebreak(pbr))
        {
          pbreaks.Add(pbr);
          rs = new RStatus(1, ctx);
          //will reset this to print if condition is not met
          conditional = false;
        }
      }

      ctx.ExitContainer();
    }

    return rs;
  }

  /// <summary>
  /// This reads condHeight rather than the flag, so clearing the flag in FindAutoPageBreaks does
  /// not change the result.
  /// </summary>
  public bool MeetsCondition()
  {
    return condHeight == 0;
  }

  public int GetBaseline(Context context)
  {
    return 0;
  }

  public override float GetWidth()
  {
    return 0f;
  }

  public void SetX(float x)
  {
  }

  public void AssignToRow(RowRenderer row)
  {
    this.row = row;
  }

  public bool IsConditional()
  {
    return condHeight > 0;
  }

  public char GetFirstContentChar()
  {
    return ' ';
  }
}

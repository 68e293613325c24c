/*
 * Renders markup laid out like a block whose placeholders are filled with the page number and
 * total page count. It reports zero outer height and baseline, so it takes no room in the normal
 * flow, while GetMarkupHeight exposes its real height. It adds no automatic page breaks. Render
 * draws it only in by-page-markup mode or for endnote and endnote caption tags, and wraps it as an
 * artifact in tagged output. Its vertical position comes from a position anchor when one is set.
 */
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Element = RallaLix.Engine.Html.Doc.Elements.Element;

namespace RallaLix.Engine.Html.Doc.Render;


public class PdfPageMarkupRenderer : BlockRenderer, PageMarkupRenderer
{
  public string refID;
  public AnchorRenderer positionAnchor;
  /// <summary>
  /// The page set by AssignToPage; 0 until it is assigned.
  /// </summary>
  private int page;

  public PdfPageMarkupRenderer(Element element):base(element)
  {
  }

  public virtual void SetPageInfo(int page, int total)
  {
    // Page number and total are passed as decimal strings.
    element.SubstitutePlaceholders(page.ToString() ?? baa.bgq.M(), total.ToString() ?? baa.bgq.M());
  }

  public override int GetHeight()
  {
    if(element != null)
      return base.GetHeight();
    return 0;
  }

  /// <summary>
  /// Reporting zero keeps the markup out of the normal flow; GetMarkupHeight returns the real outer
  /// height.
  /// </summary>
  public override int GetOuterHeight()
  {
    return 0;
  }

  public override int GetBaseline(Context context)
  {
    return 0;
  }

  public virtual int GetMarkupHeight()
  {
    return base.GetOuterHeight();
  }

  public override RStatus Layout(ReflowPhase? phase)
  {
    return base.Layout(phase);
  }

  public override RStatus Render()
  {
    RStatus rs = RStatus.OK;
    TargetRenderContext ctx = (TargetRenderContext) GetContext();
    // The tags are compared by reference identity.
    if(ctx.IsByPageMarkup() || object.ReferenceEquals(element.GetTag(), HtmlConstants.ENDNOTE) || object.ReferenceEquals(element.GetTag(), HtmlConstants.ENDNOTECAPTION))
    {
      bool tagged = IsTaggedOutput(ctx);
      // StartArtifact and EndArtifact bracket the base rendering as a pair.
      if(tagged)
      {
        ctx.StartArtifact(GetTitle(ctx), GetOuterWidth(), GetOuterHeight(), GetLang(), null);
      }

      rs = base.Render();
      if(tagged)
      {
        ctx.EndArtifact();
      }
    }

    return rs;
  }

  public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, int top, int pheight)
  {
    return RStatus.OK;
  }

  public override int AlignContentToPageBreaks(Context.PageBreakRef pbObj)
  {
    return GetContext().PageBreaksCount();
  }

  public override int GetAbsVerticalPosition()
  {
    // Without an anchor, the position adds the row y, offset y, parent position and valignOffset,
    // and a missing row or offset counts as 0. Example: 10 + 5 + 200 + 0 = 215.
    if(GetPositionAnchor() != null)
    {
      return GetPositionAnchor().GetAbsVerticalPosition();
    }

    if(GetParent() != null)
    {
      return (row == null ? 0 : RallaLix.Java.Lang.JavaCast.ToInt(row.pos.Y())) + (offset == null ? 0 : RallaLix.Java.Lang.JavaCast.ToInt(offset.Y())) + GetParent().GetAbsVerticalPosition() + valignOffset;
    }

    if(offset == null)
      return VerticalOffset() + valignOffset;
    return RallaLix.Java.Lang.JavaCast.ToInt(offset.Y()) + valignOffset;
  }

  public override AnchorRenderer GetPositionAnchor()
  {
    return positionAnchor;
  }

  public override void AddPositionAnchor(AnchorRenderer positionAnchor)
  {
    this.positionAnchor = positionAnchor;
  }

  /// <summary>
  /// Method to capture the assigned PDF page for tag generation
  /// </summary>
  public virtual void AssignToPage(int pageNum)
  {
    this.page = pageNum;
  }

  public virtual int GetPageAssignment()
  {
    return page;
  }
}

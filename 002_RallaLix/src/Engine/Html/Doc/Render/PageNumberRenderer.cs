/*
 * Draws a page number as an inline text box. The text starts as a fixed placeholder string, and
 * UpdateContent replaces it with a number and re-sizes the box. Layout records whether AWT metrics
 * are in use, because GetMinWidth measures the text with them. Render pushes a stack of container
 * offsets (relative position, a sub or superscript shift, the horizontal offset and the baseline
 * offsets), then draws the background, text, decoration lines and borders. It pops those offsets
 * in reverse order.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Element = RallaLix.Engine.Html.Doc.Elements.Element;

namespace RallaLix.Engine.Html.Doc.Render;


public sealed class PageNumberRenderer : BoxRenderer, InlineItem
{
  /// <summary>
  /// Horizontal position within the row, set by SetX and added to every drawing position and to
  /// Dump.
  /// </summary>
  private float x;
  /// <summary>
  /// False until Layout runs, so GetMinWidth measures with the non-AWT setting before that.
  /// </summary>
  private bool awt;
  private string text;

  public PageNumberRenderer(Element element):base(element)
  {
    text = baa.bgq.aIn();
  }

  public override int GetOuterMinWidth(float base_)
  {
    return GetMinWidth(base_) + HorizontalExtent();
  }

  /// <summary>
  /// The result is the largest of an explicit non-auto, non-percent min width, the declared width
  /// for floats, and the measured text width, plus extents. Example: a min width of 20 and a text
  /// width of 34 give 34 plus extents.
  /// </summary>
  public override int GetMinWidth(float base_)
  {
    int minWidth = 0;
    Length computedWidth = GetMinWidthObj();
    if(!computedWidth.IsAuto() && !computedWidth.IsPercentOrCalculated())
      minWidth = computedWidth.ComputeIntValue(base_, element);
    if(IsFloating())
    {
      computedWidth = GetWidthObj();
      if(!computedWidth.IsAuto())
        minWidth = RallaLix.Java.Lang.JMath.Max(minWidth, computedWidth.ComputeIntValue(base_, element));
    }

    CachedFontMetrics fm = element.GetFontMetrics();
    minWidth = RallaLix.Java.Lang.JMath.Max(minWidth, RallaLix.Java.Lang.JavaCast.ToInt(fm.GetStringWidth(text, awt)));
    return minWidth + VerticalBorderAndPaddingExtent();
  }

  public override RStatus Layout(ReflowPhase? phase)
  {
    Context ctx = GetContext();
    // This must be set before GetMinWidth below, so the text is measured with the same metrics as
    // the output.
    awt = ctx.UsesAwt();
    availableWidth = RallaLix.Java.Lang.JavaCast.ToInt(ctx.GetContainerWidth());
    float mw = GetMinWidth(contentWidth);
    float lh = element.GetLineHeight();
    RStatus rs = AdjustBoxSizes(ctx, mw, lh, false);
    offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
    CheckForPageBreaks(ctx);
    return rs;
  }

  public override RStatus Render()
  {
    TargetRenderContext ctx = (TargetRenderContext) GetContext();
    bool saveOffset = false;
    // A relative offset is applied only when the parent is not itself relatively positioned. Both
    // left and top are resolved against availableWidth, and saveOffset records the extra container
    // to exit.
    if(IsRelPositioned() && element != null && !element.GetParent().IsRelPositioned())
    {
      int left = element.Style().GetLengthAttributeValue(baa.bgq.mb()).ComputeIntValue(availableWidth, element);
      int top = element.Style().GetLengthAttributeValue(baa.bgq.Mm()).ComputeIntValue(availableWidth, element);
      LayoutPoint relOffset = new LayoutPoint(left, top);
      ctx.EnterContainer(relOffset);
      saveOffset = true;
    }

    bool subOrSup = false;
    CSSName vertAlignment = element == null ? null : element.Style().GetOwnAttribute(baa.bgq.ahO());
    if(object.ReferenceEquals(vertAlignment, CSSName.SUPER))
    {
      // A superscript shifts up by 2/5 of the font size and a subscript down by 1/3. Example: at
      // font size 15, super gives -6 and sub gives +5.
      LayoutPoint supOffset = new LayoutPoint(0, -GetFontSize() * 2f / 5f);
      ctx.EnterContainer(supOffset);
      subOrSup = true;
    }

    if(object.ReferenceEquals(vertAlignment, CSSName.SUB))
    {
      //offset to sub superscripts
      LayoutPoint subOffset = new LayoutPoint(0, GetFontSize() / 3f);
      ctx.EnterContainer(subOffset);
      subOrSup = true;
    }

    offset = new LayoutPoint(HorizontalOffset(), 0);
    ctx.EnterContainer(offset);
    // A box that fits on one page but would cross its bottom edge is deferred with a page-break
    // status and is not drawn. All containers entered so far are exited, including the sub or
    // sup offset.
    if(!ctx.IsByPageMarkup() && GetOuterHeight() < ctx.GetFullPageHeight() && ctx.GetOffsetOnPage().Y() + GetOuterHeight() > ctx.GetFullPageHeight())
    {
      RStatus rs = new RStatus(1, ctx, 0);
      ctx.ExitContainer();
      if(IsRelPositioned() && element != null && !element.GetParent().IsRelPositioned())
      {
        ctx.ExitContainer();
      }

      if(subOrSup)
        ctx.ExitContainer();
      return rs;
    }

    // Places the box so that its own baseline, vertical offset plus height, lines up with the row
    // baseline.
    LayoutPoint baselineOffset = new LayoutPoint(0, row.GetBaseline() - GetBaseline(ctx));
    ctx.EnterContainer(baselineOffset);
    LayoutPoint offset1 = new LayoutPoint(x, 0);
    // The background is filled only when the parent has no display type.
    if(element != null && element.GetParent() != null && element.GetParent().GetDisplayType() == null)
    {
      ctx.EnterContainer(offset1);
      FillBackground(ctx);
      ctx.ExitContainer();
    }

    // The element colour temporarily replaces the context colour and is restored after drawing; a
    // null fore2 means nothing needs restoring.
    Color foreground = element == null ? null : element.Style().GetColorAttributeValue(baa.bgq.qf(), null);
    Color fore2 = null;
    if(foreground != null)
    {
      fore2 = ctx.GetColor();
      ctx.SetColor(foreground);
    }

    if(element != null)
    {
      ctx.SetFont(element.GetFontMetrics());
    }

    // Moves the origin down to this box's baseline, where DrawString places the text.
    baselineOffset = new LayoutPoint(0, GetBaseline(ctx));
    ctx.EnterContainer(baselineOffset);
    LayoutPoint pos = ctx.GetOffsetOnPage();
    ctx.DrawString(text, RallaLix.Java.Lang.JavaCast.ToInt(pos.X() + x), RallaLix.Java.Lang.JavaCast.ToInt(pos.Y()));
    int rightLine = RallaLix.Java.Lang.JavaCast.ToInt((float) (pos.X() + x + GetWidth() - 1));
    // Bit 1 draws an underline 2 units below the baseline, bit 2 a line-through a third of the
    // font size above it, and bit 4 an overline 5/6 of the font size plus 1 above it. Each line
    // spans x to x+width-1. Example: font 12, baseline 100 gives lines at 102, 96 and 89.
    int dec = GetDecoration();
    if((dec & 1) != 0)
    {
      int lineUnder = RallaLix.Java.Lang.JavaCast.ToInt((float) (pos.Y() + 2));
      ctx.DrawLine(RallaLix.Java.Lang.JavaCast.ToInt(pos.X() + x), lineUnder, rightLine, lineUnder);
    }

    if((dec & 2) != 0)
    {
      int lineThrough = RallaLix.Java.Lang.JavaCast.ToInt((float) (pos.Y() - (float) GetFontSize() / 3));
      ctx.DrawLine(RallaLix.Java.Lang.JavaCast.ToInt(pos.X() + x), lineThrough, rightLine, lineThrough);
    }

    if((dec & 4) != 0)
    {
      int lineOver = RallaLix.Java.Lang.JavaCast.ToInt((float) (pos.Y() - (float) GetFontSize() * 5 / 6 - 1));
      ctx.DrawLine(RallaLix.Java.Lang.JavaCast.ToInt(pos.X() + x), lineOver, rightLine, lineOver);
    }

    if(fore2 != null)
    {
      ctx.SetColor(fore2);
    }

    // Leaves the text baseline, draws borders inside the row-baseline container, then exits the
    // row baseline and horizontal offsets. The relative and sub or superscript offsets are exited
    // last, mirroring the order they were entered.
    ctx.ExitContainer();
    ctx.EnterContainer(offset1);
    DrawBorders(ctx);
    ctx.ExitContainer();
    ctx.ExitContainer();
    ctx.ExitContainer();
    if(saveOffset)
      ctx.ExitContainer();
    if(subOrSup)
      ctx.ExitContainer();
    return RStatus.OK;
  }

  public override float GetX()
  {
    return x;
  }

  /// <summary>
  /// Puts the baseline at the bottom of the box.
  /// </summary>
  public int GetBaseline(Context context)
  {
    return VerticalOffset() + GetHeight();
  }

  public override float GetWidth()
  {
    return contentWidth;
  }

  public override float GetOuterWidth()
  {
    return outerWidth;
  }

  public override Renderer? AddChild(Renderer renderer)
  {
    return null;
  }

  public override int GetChildrenNumber()
  {
    return 0;
  }

  public override StringBuilder Dump(int mode, int indent)
  {
    StringBuilder istr = GetIndent(indent);
    StringBuilder s = new StringBuilder(((object) istr).ToString());
    s.Append(baa.bgq.hS()).Append(element == null ? (object) baa.bgq.avD() : element.GetTag());
    // Modes above 4 add position and size; the vertical figure subtracts this box's baseline from
    // the row baseline.
    if(mode > 4)
      s.Append(baa.bgq.BtF()).Append(offset.X() + x).Append(baa.bgq.Ba()).Append(offset.Y() + row.baseline - GetBaseline(null)).Append(baa.bgq.BtG()).Append(RallaLix.Java.Lang.JavaCast.ToInt(contentWidth)).Append(baa.bgq.BQ()).Append(height).Append(baa.bgq.BtR());
    else
      s.Append(baa.bgq.BtF());
    s.Append(istr).Append(text).Append('\n');
    return s;
  }

  public void SetX(float x)
  {
    this.x = x;
  }

  public void AssignToRow(RowRenderer row)
  {
    this.row = row;
  }

  public string? GetDestination()
  {
    // Returns null when the attribute is not set on the element itself.
    CSSName destination = element.Style().GetOwnAttribute(baa.bgq.aIO());
    if(destination != null)
      return destination.ToString();
    return null;
  }

  public void UpdateContent(Context context, int i)
  {
    // The new width is measured from the new text. Example: going from 9 to 10 adds the width of
    // one digit.
    text = i.ToString() ?? baa.bgq.M();
    //need to account for this potentially increase in size
    float mw = GetMinWidth(contentWidth);
    float lh = element.GetLineHeight();
    AdjustBoxSizes(context, mw, lh, false);
  }

  public char GetFirstContentChar()
  {
    return ' ';
  }
}

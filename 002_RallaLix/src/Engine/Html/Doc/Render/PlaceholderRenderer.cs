/*
 * Reserves a fixed width and height in a row without an element and draws nothing. All paddings,
 * margins and borders are zero, so its outer width equals its content width and its baseline
 * equals its height. Layout and Render do nothing, and Dump prints only at mode 5 and above.
 */
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Java.Lang;
using Element = RallaLix.Engine.Html.Doc.Elements.Element;

namespace RallaLix.Engine.Html.Doc.Render;


public class PlaceholderRenderer : BoxRenderer, InlineItem
{
  public float x;
  public int baseline;

  /// <summary>
  /// The base gets a null element, so nothing here may read styles; the row is assigned at once.
  /// </summary>
  public PlaceholderRenderer(RowRenderer row, float width, int height):base((Element)null)
  {
    this.row = row;
    contentWidth = width;
    this.height = height;
  }

  public override RStatus Layout(ReflowPhase? phase)
  {
    return RStatus.OK;
  }

  /// <summary>
  /// The baseline sits at the bottom of the box, so the whole height lies above the row baseline.
  /// </summary>
  public virtual int GetBaseline(Context context)
  {
    return height;
  }

  public override float GetWidth()
  {
    return contentWidth;
  }

  public override float GetOuterWidth()
  {
    return contentWidth;
  }

  public override RStatus Render()
  {
    return RStatus.OK;
  }

  public override string ToString()
  {
    return baa.bgq.Btr();
  }

  public override StringBuilder Dump(int mode, int indent)
  {
    // Below mode 5 the dump is empty, so placeholders appear only in detailed dumps.
    if(mode < 5)
      return new StringBuilder();
    StringBuilder istr = GetIndent(indent);
    string name = ToString();
    return new StringBuilder(((object) istr).ToString()).Append(baa.bgq.Ci()).Append(name).Append(baa.bgq.Bse()).Append(x).Append(baa.bgq.BsF()).Append(contentWidth).Append(baa.bgq.BY());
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
  /// Zero extents keep the reserved size exactly equal to the width and height given to the
  /// constructor.
  /// </summary>
  protected internal override int PaddingLeft()
  {
    return 0;
  }

  protected internal override int PaddingRight()
  {
    return 0;
  }

  protected internal override int PaddingTop()
  {
    return 0;
  }

  protected internal override int PaddingBottom()
  {
    return 0;
  }

  protected internal override int MarginLeft()
  {
    return 0;
  }

  protected internal override int MarginRight()
  {
    return 0;
  }

  protected internal override int MarginTop()
  {
    return 0;
  }

  protected internal override int MarginBottom()
  {
    return 0;
  }

  protected internal override int BorderLeft()
  {
    return 0;
  }

  protected internal override int BorderRight()
  {
    return 0;
  }

  protected internal override int BorderTop()
  {
    return 0;
  }

  protected internal override int BorderBottom()
  {
    return 0;
  }

  public override float GetX()
  {
    return x;
  }

  public virtual void SetX(float x)
  {
    this.x = x;
  }

  public virtual void AssignToRow(RowRenderer row)
  {
    this.row = row;
  }

  public virtual char GetFirstContentChar()
  {
    return ' ';
  }
}

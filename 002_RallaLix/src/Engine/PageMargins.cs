/*
 * Page margins for left, top, right and bottom, stored in points. The constructor that takes a
 * unit converts pixels by dividing by 1.35 and millimetres by multiplying by 2.835. The default is
 * 10 mm on every side, which is 28.35 pt each. The flip and rotate methods return new instances
 * built with the four-value constructor, so stored values are never converted twice.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine;

public class PageMargins : Dimensions
{
  public static readonly PageMargins DEFAULT_PAGE_MARGINS = new PageMargins(10f, 10f, 10f, 10f, new Dimensions.Units?(Dimensions.Units.MM));
  public float left;
  public float top;
  public float right;
  public float bottom;

  public PageMargins(float left, float top, float right, float bottom)
  {
    this.left = left;
    this.top = top;
    this.right = right;
    this.bottom = bottom;
  }

  public PageMargins(float left, float top, float right, float bottom, Dimensions.Units? units)
  {
    // A null unit returns before any assignment, leaving all four margins at 0 rather than the
    // values passed in; a unit other than PX, PT or MM has the same effect.
    if (!units.HasValue)
      return;
    switch (units.GetValueOrDefault())
    {
      case Dimensions.Units.PX:
        // For example, 27 px / 1.35 = 20 pt.
        this.left = left / 1.35f;
        this.top = top / 1.35f;
        this.right = right / 1.35f;
        this.bottom = bottom / 1.35f;
        break;
      case Dimensions.Units.PT:
        this.left = left;
        this.top = top;
        this.right = right;
        this.bottom = bottom;
        break;
      case Dimensions.Units.MM:
        this.left = left * 2.835f;
        this.top = top * 2.835f;
        this.right = right * 2.835f;
        this.bottom = bottom * 2.835f;
        break;
    }
  }

  /// <summary>
  /// The left and right values are swapped; FlipVertical does the same for top and bottom.
  /// </summary>
  public virtual PageMargins FlipHorizontal()
  {
    return new PageMargins(this.right, this.top, this.left, this.bottom);
  }

  public virtual PageMargins FlipVertical()
  {
    return new PageMargins(this.left, this.bottom, this.right, this.top);
  }

  public override string ToString()
  {
    return baa.bgq.BiE() + JString.ValueOf(this.left) + baa.bgq.Bie() + JString.ValueOf(this.top) + baa.bgq.BiF() + JString.ValueOf(this.right) + baa.bgq.Bif() + JString.ValueOf(this.bottom);
  }

  /// <summary>
  /// Each side takes the value of the next side clockwise, so margins (1, 2, 3, 4) become (2, 3, 4,
  /// 1) in left, top, right, bottom order.
  /// </summary>
  public virtual PageMargins Rotate()
  {
    return new PageMargins(this.top, this.right, this.bottom, this.left);
  }
}

/*
 * A placeholder custom tag. It holds inner code, a font cache, a prime instance and an element,
 * and by default it has a fixed size of 50 by 20. Painting draws an orange-red outline of that
 * size with a 14-point label inside. GetInstance works as a prototype factory: an existing tag
 * creates new tags that point back to it through prime.
 */
using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Util;
using RallaLix.Java.Lang;

#nullable disable
namespace RallaLix.Engine;

public class CustomTag : Base
{
  protected internal string innerCode;
  protected internal FontCache fontCache;
  protected internal CustomTag prime;
  protected internal int width;
  protected internal int height;
  protected internal Element element;

  /// <summary>
  /// The receiver becomes the new tag's prime; a subclass that does not override this method
  /// produces a plain CustomTag, not an instance of its own type.
  /// </summary>
  public virtual CustomTag GetInstance(string code, FontCache fontCache)
  {
    return new CustomTag(code, fontCache, this);
  }

  public virtual void SetElement(Element element) => this.element = element;

  public CustomTag()
  {
    this.width = 50;
    this.height = 20;
  }

  public CustomTag(string code, FontCache fontCache, CustomTag prime)
  {
    this.width = 50;
    this.height = 20;
    this.innerCode = code;
    this.fontCache = fontCache;
    this.prime = prime;
  }

  public virtual string GetInnerCode() => this.innerCode;

  public virtual void SetInnerCode(string code) => this.innerCode = code;

  /// <summary>
  /// base_ is ignored; the result is 50 until SetWidth changes it, and the same holds for GetHeight
  /// with 20 and SetHeight.
  /// </summary>
  public virtual int GetWidth(int base_) => this.width;

  public virtual int GetHeight(int base_) => this.height;

  public virtual void SetWidth(int width) => this.width = width;

  public virtual void SetHeight(int height) => this.height = height;

  /// <summary>
  /// The size and container arguments are dropped; the three-argument Paint takes its box from
  /// GetWidth(0) and GetHeight(0).
  /// </summary>
  public virtual void Paint(float x, float y, float width, float height, float containerWidth, float containerHeight, Graphics2D g)
  {
    this.Paint(x, y, g);
  }

  public virtual void Paint(float x, float y, Graphics2D g)
  {
    g.SetColor(new Color(255, 99, 71));
    // x and y are truncated to int for the outline, and the label's baseline sits 14 units below
    // the top and 5 in from the left, matching the 14-point font.
    g.DrawRect(JavaCast.ToInt((double) x), JavaCast.ToInt((double) y), this.GetWidth(0), this.GetHeight(0));
    g.SetFont(new Font(baa.bgq.aHl(), 1, 14));
    g.DrawString(baa.bgq.Bid(), x + 5f, y + 14f);
  }

  public virtual bool IsEmptyTag() => false;
}

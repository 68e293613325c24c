/*
 * A page size in points, with named presets held as static fields. Every constructor ends in
 * Normalize, which fills a missing side from the other side or from A4. Rotate returns a swapped
 * copy that is marked rotated. GetInstance turns a name into a size, either by reflecting over the
 * static final fields and matching names without regard to case, or by parsing two integers joined
 * by the separator that ToString writes.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Reflect;
using RallaLix.Java.Util;
using Field = RallaLix.Java.Lang.Reflect.Field;

namespace RallaLix.Engine;

public class PageSize : Dimensions
{
  public float width;
  public float height;
  public bool rotated;
  /// <summary>
  /// B5, B4 and the JIS sizes are given in millimetres and converted to points; for example, 176 *
  /// 2.835 = 498.96 pt, whereas ISOB5 further down is given as 501 points directly.
  /// </summary>
  public static readonly PageSize B5 = new PageSize(176f, 250f, new Dimensions.Units?(Dimensions.Units.MM));
  public static readonly PageSize B4 = new PageSize(250f, 353f, new Dimensions.Units?(Dimensions.Units.MM));
  public static readonly PageSize JIS_B5 = new PageSize(182f, 257f, new Dimensions.Units?(Dimensions.Units.MM));
  public static readonly PageSize JIS_B4 = new PageSize(257f, 364f, new Dimensions.Units?(Dimensions.Units.MM));
  /// <summary>
  /// This preset and all the remaining ones are already in points and pass through the two-argument
  /// constructor unchanged.
  /// </summary>
  public static readonly PageSize A10 = new PageSize(74f, 105f);
  public static readonly PageSize A9 = new PageSize(105f, 148f);
  public static readonly PageSize A8 = new PageSize(148f, 210f);
  public static readonly PageSize A7 = new PageSize(210f, 297f);
  public static readonly PageSize A6 = new PageSize(297f, 421f);
  public static readonly PageSize A5 = new PageSize(421f, 595f);
  public static readonly PageSize A4 = new PageSize(595f, 842f);
  public static readonly PageSize A3 = new PageSize(842f, 1190f);
  public static readonly PageSize A2 = new PageSize(1190f, 1684f);
  public static readonly PageSize A1 = new PageSize(1684f, 2384f);
  public static readonly PageSize A0 = new PageSize(2384f, 3370f);
  public static readonly PageSize ISOB5 = new PageSize(501f, 709f);
  public static readonly PageSize ISOB4 = new PageSize(709f, 1002f);
  public static readonly PageSize ISOB3 = new PageSize(1002f, 1418f);
  public static readonly PageSize ISOB2 = new PageSize(1418f, 2004f);
  public static readonly PageSize ISOB1 = new PageSize(2004f, 2836f);
  public static readonly PageSize ISOB0 = new PageSize(2836f, 4008f);
  public static readonly PageSize HALFLETTER = new PageSize(396f, 612f);
  public static readonly PageSize LETTER = new PageSize(612f, 792f);
  public static readonly PageSize TABLOID = new PageSize(792f, 1224f);
  /// <summary>
  /// LEDGER is TABLOID with its sides swapped, but its rotated flag stays false because it is built
  /// with the public constructor.
  /// </summary>
  public static readonly PageSize LEDGER = new PageSize(1224f, 792f);
  public static readonly PageSize NOTE = new PageSize(540f, 720f);
  public static readonly PageSize LEGAL = new PageSize(612f, 1008f);
  public static readonly PageSize ArchA = new PageSize(648f, 864f);
  public static readonly PageSize ArchB = new PageSize(864f, 1296f);
  public static readonly PageSize ArchC = new PageSize(1296f, 1728f);
  public static readonly PageSize ArchD = new PageSize(1728f, 2592f);
  public static readonly PageSize ArchE = new PageSize(2592f, 3456f);
  public static readonly PageSize ArchE1 = new PageSize(2160f, 3024f);

  public PageSize(float width, float height, Dimensions.Units? units)
  {
    // A null unit, or a unit other than PX, PT or MM, leaves both sides at 0, so Normalize then
    // substitutes A4.
    if (units.HasValue)
    {
      switch (units.GetValueOrDefault())
      {
        case Dimensions.Units.PX:
          this.width = width / 1.35f;
          this.height = height / 1.35f;
          break;
        case Dimensions.Units.PT:
          this.width = width;
          this.height = height;
          break;
        case Dimensions.Units.MM:
          this.width = width * 2.835f;
          this.height = height * 2.835f;
          break;
      }
    }
    this.Normalize();
  }

  public PageSize(float width, float height)
  {
    this.width = width;
    this.height = height;
    this.Normalize();
  }

  private PageSize(float width, float height, bool rotated)
  {
    this.width = width;
    this.height = height;
    this.rotated = rotated;
    this.Normalize();
  }

  /// <summary>
  /// Both sides zero or negative gives A4. If only one side is non-positive, it copies the other,
  /// so (0, 500) becomes 500 by 500. Because the A4 fallback reads the static A4 field, every
  /// preset declared above A4 must have at least one positive side, since A4 is still unset while
  /// those presets are built.
  /// </summary>
  private void Normalize()
  {
    if (this.width <= 0f && this.height <= 0f)
    {
      this.width = PageSize.A4.width;
      this.height = PageSize.A4.height;
    }
    else if (this.width <= 0f)
      this.width = this.height;
    else
    {
      if (this.height > 0f)
        return;
      this.height = this.width;
    }
  }

  /// <summary>
  /// rotated is always set to true rather than toggled, so rotating twice restores the original
  /// sides but keeps rotated true.
  /// </summary>
  public virtual PageSize Rotate() => new PageSize(this.height, this.width, true);

  /// <summary>
  /// Divides points by POINTS_PER_MM, the factor the constructors use for millimetres.
  /// </summary>
  public virtual float MmWidth() => this.width / Dimensions.POINTS_PER_MM;

  public virtual float MmHeight() => this.height / Dimensions.POINTS_PER_MM;

  public override string ToString()
  {
    // Both sides are truncated to int and joined with the same separator that GetInstance splits
    // on when parsing.
    return JavaCast.ToInt((double) this.width).ToString() + baa.bgq.BQ() + JavaCast.ToInt((double) this.height).ToString();
  }

  /// <summary>
  /// Leading and trailing spaces are trimmed, and both names are lower-cased with Locale.ROOT, so "
  /// a4 " resolves to the A4 field; null input returns null.
  /// </summary>
  public static PageSize GetInstance(string name)
  {
    if (name == null)
      return null;
    name = JString.Trim(name);
    foreach (Field declaredField in JClass.GetDeclaredFields(typeof (PageSize)))
    {
      int modifiers = declaredField.GetModifiers();
      if (Modifier.IsStatic(modifiers) && Modifier.IsFinal(modifiers) && JString.Equals(JString.ToLowerCase(declaredField.GetName(), Locale.ROOT), (object) JString.ToLowerCase(name, Locale.ROOT)))
        return (PageSize) declaredField.Get((object) null);
    }
    // Parsing is tried only when an 'x' appears after the first character. The split must give
    // exactly two parts, each read as an integer in points, and Normalize then fixes any zero
    // side. A parse failure is swallowed, and control falls through to the null return.
    if (JString.IndexOf(name, 'x') > 0)
    {
      string[] strArray = JString.Split(name, baa.bgq.BQ());
      if (strArray.Length == 2)
      {
        try
        {
          return new PageSize((float) JInteger.ParseInt(JString.Trim(strArray[0])), (float) JInteger.ParseInt(JString.Trim(strArray[1])));
        }
        catch (System.Exception)
        {
        }
      }
    }
    return null;
  }
}

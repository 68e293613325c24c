/*
 * Extension methods on the CSS Unit enum. They test whether a unit is absolute (through an
 * ordinal-indexed table) or an angle, convert lengths to pixels at 96 per inch and angles to
 * degrees, and map suffix strings to units and back. The nullable overloads unwrap with .Value and
 * forward to the non-nullable versions.
 */
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;

namespace RallaLix;

public static class UnitMembers
{
  /// <summary>
  /// IsAbsolute indexes this table by the Unit ordinal, so adding or reordering Unit members means
  /// updating it; an ordinal of 24 or more throws IndexOutOfRangeException.
  /// </summary>
  private static readonly bool[] absoluteUnits = new bool[24]
  {
    false,
    true,
    false,
    false,
    false,
    false,
    true,
    true,
    true,
    true,
    true,
    true,
    false,
    false,
    false,
    false,
    false,
    false,
    false,
    false,
    false,
    false,
    false,
    false
  };

  public static bool IsAbsolute(this Unit u) => absoluteUnits[(int) u];

  public static bool IsAngle(this Unit u)
  {
    return u == Unit.DEG || u == Unit.GRAD || u == Unit.RAD || u == Unit.TURN;
  }

  /// <summary>
  /// This assumes 96 px per inch: 12 pt gives 16 px, 1 cm gives about 37.8 px, and Q divides by
  /// 101.6, which is 4 * 25.4. Units not listed return the value unchanged.
  /// </summary>
  public static float ToPixels(this Unit u, float value)
  {
    switch (u)
    {
      case Unit.PX:
        return value;
      case Unit.PT:
        return value * 96f / 72f;
      case Unit.PC:
        return value * 16f;
      case Unit.IN:
        return value * 96f;
      case Unit.CM:
        return value * 96f / 2.54f;
      case Unit.MM:
        return value * 96f / 25.4f;
      case Unit.Q:
        return value * 96f / 101.6f;
      default:
        return value;
    }
  }

  /// <summary>
  /// For example, 100 grad * 0.9 gives 90 degrees, and 0.5 turn gives 180 degrees; units that are
  /// not angles pass the value through unchanged.
  /// </summary>
  public static float ToDegrees(this Unit u, float value)
  {
    switch (u)
    {
      case Unit.DEG:
        return value;
      case Unit.GRAD:
        return value * 0.9f;
      case Unit.RAD:
        return (float) JMath.ToDegrees((double) value);
      case Unit.TURN:
        return value * 360f;
      default:
        return value;
    }
  }

  /// <summary>
  /// .Value throws InvalidOperationException when u is null, and each nullable overload below does
  /// the same.
  /// </summary>
  public static bool IsAbsolute(this Unit? u) => u.Value.IsAbsolute();

  public static bool IsAngle(this Unit? u) => u.Value.IsAngle();

  public static float ToPixels(this Unit? u, float value) => u.Value.ToPixels(value);

  public static float ToDegrees(this Unit? u, float value) => u.Value.ToDegrees(value);

  public static string Suffix(this Unit? u) => u.Value.Suffix();

  /// <summary>
  /// The result always has a value; unknown text gives Unit.NONE, not null.
  /// </summary>
  public static Unit? FromSuffix(string s)
  {
    return new Unit?(ParseSuffix(s));
  }

  /// <summary>
  /// Null or empty input gives NONE. Matching is case-insensitive because of the invariant
  /// lower-casing, and the first match wins; two different strings both map to PC, and anything
  /// unmatched also gives NONE.
  /// </summary>
  private static Unit ParseSuffix(string a)
  {
    if (a == null || a.Length == 0)
      return Unit.NONE;
    string suffix = a.ToLowerInvariant();
    if (suffix == "%")
      return Unit.PERCENT;
    if (suffix == "q")
      return Unit.Q;
    if (suffix == "s")
      return Unit.S;
    if (suffix == baa.bgq.BF())
      return Unit.PX;
    if (suffix == baa.bgq.Bf())
      return Unit.EX;
    if (suffix == baa.bgq.BG())
      return Unit.EM;
    if (suffix == baa.bgq.Bg())
      return Unit.CM;
    if (suffix == baa.bgq.BH())
      return Unit.MM;
    if (suffix == baa.bgq.Bh())
      return Unit.CH;
    if (suffix == baa.bgq.BI())
      return Unit.VH;
    if (suffix == baa.bgq.Bi())
      return Unit.PT;
    if (suffix == baa.bgq.BJ())
      return Unit.PC;
    if (suffix == baa.bgq.Bj())
      return Unit.PC;
    if (suffix == baa.bgq.BK())
      return Unit.IN;
    if (suffix == baa.bgq.Bk())
      return Unit.VW;
    if (suffix == baa.bgq.BL())
      return Unit.MS;
    if (suffix == baa.bgq.Bl())
      return Unit.FR;
    if (suffix == baa.bgq.BM())
      return Unit.REM;
    if (suffix == baa.bgq.Bm())
      return Unit.DEG;
    if (suffix == baa.bgq.BN())
      return Unit.RAD;
    if (suffix == baa.bgq.Bn())
      return Unit.VMIN;
    if (suffix == baa.bgq.BO())
      return Unit.VMAX;
    if (suffix == baa.bgq.Bo())
      return Unit.GRAD;
    if (suffix == baa.bgq.BP())
      return Unit.TURN;
    return Unit.NONE;
  }

  /// <summary>
  /// NONE and PERCENT return fixed strings; every other unit returns its enum name in lower case,
  /// so Unit.PX gives "px", and renaming a member changes its suffix.
  /// </summary>
  public static string Suffix(this Unit u)
  {
    switch (u)
    {
      case Unit.NONE:
        return baa.bgq.M();
      case Unit.PERCENT:
        return baa.bgq.Bp();
      default:
        return u.ToString().ToLowerInvariant();
    }
  }
}

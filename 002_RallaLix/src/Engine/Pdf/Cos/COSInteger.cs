using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// This class represents an integer number in a PDF document.
/// </summary>
public sealed class COSInteger : COSNumber
{
  /// <summary>
  /// The lowest and highest values kept in the cache of shared integers.
  /// </summary>
  private const int LOW = -100;
  private const int HIGH = 256;

  private static readonly COSInteger[] STATIC = MakeStatic();

  /// <summary>
  /// Constant for the number zero.
  /// </summary>
  public static readonly COSInteger ZERO = Get(0);

  private readonly long value;

  private COSInteger(long value)
  {
    this.value = value;
  }

  private static COSInteger[] MakeStatic()
  {
    var cache = new COSInteger[HIGH - LOW + 1];
    for (var i = 0; i < cache.Length; i++)
    {
      cache[i] = new COSInteger(LOW + i);
    }
    return cache;
  }

  /// <summary>
  /// Get an instance of COSInteger for the given value.
  /// </summary>
  /// <param name="val">integer value.</param>
  /// <returns>COSInteger instance.</returns>
  public static COSInteger Get(long val)
  {
    // Small values are shared; others get a new object each time.
    if (LOW <= val && val <= HIGH)
    {
      return STATIC[(int)(val - LOW)];
    }
    return new COSInteger(val);
  }

  /// <summary>
  /// Shared objects stand for themselves everywhere, so they take no object key.
  /// </summary>
  public override void SetKey(COSObjectKey key)
  {
  }

  /// <inheritdoc />
  public override float FloatValue() => value;

  /// <inheritdoc />
  public override int IntValue() => (int)value;

  /// <inheritdoc />
  public override long LongValue() => value;

  /// <inheritdoc />
  public override bool Equals(object? other)
  {
    return other is COSInteger && ((COSInteger)other).value == value;
  }

  /// <inheritdoc />
  public override int GetHashCode()
  {
    return JLong.HashCode(value);
  }

  /// <inheritdoc />
  public override string ToString()
  {
    return "COSInteger{" + JLong.ToString(value) + "}";
  }

  /// <inheritdoc />
  public override T Accept<T>(ICOSVisitor<T> visitor)
  {
    return visitor.VisitFromInteger(this);
  }
}

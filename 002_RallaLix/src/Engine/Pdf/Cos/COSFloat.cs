using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// This class represents a floating point number in a PDF document.
/// </summary>
public sealed class COSFloat : COSNumber
{
  private readonly float value;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="aFloat">The primitive float object that this object wraps.</param>
  public COSFloat(float aFloat)
  {
    value = aFloat;
  }

  /// <inheritdoc />
  public override float FloatValue() => value;

  /// <inheritdoc />
  public override int IntValue() => (int)value;

  /// <inheritdoc />
  public override long LongValue() => (long)value;

  /// <inheritdoc />
  public override bool Equals(object? other)
  {
    // Compared by bit pattern, so NaN equals NaN and 0.0 differs from -0.0, as hashing needs.
    return other is COSFloat
      && JFloat.FloatToIntBits(((COSFloat)other).value) == JFloat.FloatToIntBits(value);
  }

  /// <inheritdoc />
  public override int GetHashCode()
  {
    return JFloat.HashCode(value);
  }

  /// <inheritdoc />
  public override string ToString()
  {
    return "COSFloat{" + JFloat.ToString(value) + "}";
  }

  /// <inheritdoc />
  public override T Accept<T>(ICOSVisitor<T> visitor)
  {
    return visitor.VisitFromFloat(this);
  }
}

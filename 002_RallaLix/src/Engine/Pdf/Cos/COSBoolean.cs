namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// This class represents a boolean value in the PDF document. There are only the two objects
/// TRUE and FALSE.
/// </summary>
public sealed class COSBoolean : COSBase
{
  /// <summary>
  /// The true boolean token.
  /// </summary>
  public static readonly COSBoolean TRUE = new COSBoolean(true);

  /// <summary>
  /// The false boolean token.
  /// </summary>
  public static readonly COSBoolean FALSE = new COSBoolean(false);

  private readonly bool value;

  private COSBoolean(bool value)
  {
    this.value = value;
  }

  /// <summary>
  /// This will get the value that this object wraps.
  /// </summary>
  /// <returns>The boolean value of this object.</returns>
  public bool GetValue() => value;

  /// <summary>
  /// This will get the boolean value.
  /// </summary>
  /// <param name="value">Parameter telling which boolean value to get.</param>
  /// <returns>The single boolean instance that matches the parameter.</returns>
  public static COSBoolean GetBoolean(bool value)
  {
    return value ? TRUE : FALSE;
  }

  /// <summary>
  /// Shared objects stand for themselves everywhere, so they take no object key.
  /// </summary>
  public override void SetKey(COSObjectKey key)
  {
  }

  /// <inheritdoc />
  public override string ToString()
  {
    return value ? "COSBoolean{true}" : "COSBoolean{false}";
  }

  /// <inheritdoc />
  public override T Accept<T>(ICOSVisitor<T> visitor)
  {
    return visitor.VisitFromBoolean(this);
  }
}

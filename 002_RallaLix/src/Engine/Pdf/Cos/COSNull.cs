namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// This class represents a null PDF object.
/// </summary>
public sealed class COSNull : COSBase
{
  /// <summary>
  /// The one null object in the system.
  /// </summary>
  public static readonly COSNull NULL = new COSNull();

  private COSNull()
  {
  }

  /// <inheritdoc />
  public override string ToString()
  {
    return "COSNull{}";
  }

  /// <inheritdoc />
  public override T Accept<T>(ICOSVisitor<T> visitor)
  {
    return visitor.VisitFromNull(this);
  }
}

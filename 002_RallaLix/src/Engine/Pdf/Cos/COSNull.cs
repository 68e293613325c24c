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

  /// <summary>
  /// Shared objects stand for themselves everywhere, so they take no object key.
  /// </summary>
  public override void SetKey(COSObjectKey key)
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

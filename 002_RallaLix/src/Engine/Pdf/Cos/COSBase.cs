namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// The base object that all objects in the PDF document will extend.
/// </summary>
public abstract class COSBase : COSObjectable
{
  /// <summary>
  /// The key under which this object is stored in its document, or null for a direct object.
  /// </summary>
  private COSObjectKey key;

  /// <summary>
  /// Returns the key of this object when it is an indirect object of a document.
  /// </summary>
  /// <returns>The object key, or null for a direct object.</returns>
  public COSObjectKey GetKey() => key;

  /// <summary>
  /// Sets the key under which this object is stored in its document.
  /// </summary>
  /// <param name="key">The object key.</param>
  public virtual void SetKey(COSObjectKey key)
  {
    this.key = key;
  }

  /// <summary>
  /// Returns the object this one stands for; a reference gives its target, any other object itself.
  /// </summary>
  /// <returns>The resolved object.</returns>
  public virtual COSBase Resolve() => this;

  /// <summary>
  /// Convert this standard java object to a COS object.
  /// </summary>
  /// <returns>The cos object that matches this Java object.</returns>
  public virtual COSBase GetCOSObject() => this;

  /// <summary>
  /// Visitor pattern double dispatch method.
  /// </summary>
  /// <param name="visitor">The object to notify when visiting this object.</param>
  /// <returns>The object that the visitor returns.</returns>
  public abstract T Accept<T>(ICOSVisitor<T> visitor);
}

using RallaLix.Java.Lang;

namespace RallaLix.Java.Io
{
  /// <summary>
  /// A source or sink that can be closed; Dispose closes it, so `using` works.
  /// </summary>
  public interface Closeable : AutoCloseable
  {
  }

  public interface Flushable
  {
    void Flush();
  }

  /// <summary>
  /// Marker for types whose state may be written out.
  /// </summary>
  public interface Serializable
  {
  }

  public interface Externalizable : Serializable
  {
    void WriteExternal(ObjectOutput out_);

    void ReadExternal(ObjectInput in_);
  }

  public interface DataInput
  {
    void ReadFully(sbyte[] b);

    int ReadUnsignedShort();

    int ReadInt();
  }

  public interface ObjectInput : DataInput
  {
    object ReadObject();
  }

  public interface ObjectOutput
  {
    void WriteInt(int v);

    void WriteObject(object obj);
  }
}

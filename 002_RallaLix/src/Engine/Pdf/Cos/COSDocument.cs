using RallaLix.Engine.Pdf.Cos.Security;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// This is the in-memory representation of the PDF document.  You need to
/// call close() on this object when you are done using it!!
/// </summary>
public class COSDocument : Closeable
{
  /// <summary>
  /// Keys keep insertion order, and every access goes through the synchronized wrapper built in the
  /// constructor.
  /// </summary>
  private readonly Map<COSObjectKey, COSBase> objects;
  private COSDictionary trailer;
  private float version;
  private Closeable sourceToClose;
  private bool encrypted;
  private COSSecurityException encryptionError;

  /// <summary>
  /// The PDF version.
  /// </summary>
  public virtual float GetVersion()
  {
    return version;
  }

  /// <summary>
  /// The PDF version.
  /// </summary>
  public virtual void SetVersion(float version)
  {
    this.version = version;
  }

  /// <summary>
  /// Returns the document trailer.
  /// </summary>
  /// <returns>the document trailer.</returns>
  public virtual COSDictionary GetTrailer()
  {
    return trailer;
  }

  /// <summary>
  /// Sets the document trailer.
  /// </summary>
  public virtual void SetTrailer(COSDictionary trailer)
  {
    this.trailer = trailer;
  }

  /// <summary>
  /// Tells whether the document is encrypted or not.
  /// </summary>
  /// <returns>true if the document is encrypted.</returns>
  public virtual bool IsEncrypted()
  {
    return encrypted;
  }

  /// <summary>
  /// Tells the document is encrypted or not.
  /// </summary>
  public virtual void SetEncrypted(bool encrypted)
  {
    this.encrypted = encrypted;
  }

  /// <summary>
  /// Will be set if there was a decryption exception.
  /// </summary>
  /// <returns>The encryption exception.</returns>
  public virtual COSSecurityException GetEncryptionError()
  {
    return encryptionError;
  }

  /// <summary>
  /// Will be set if there was a decryption exception.
  /// </summary>
  /// <param name="encryptionError">exception while decrypting.</param>
  public virtual void SetEncryptionError(COSSecurityException encryptionError)
  {
    this.encryptionError = encryptionError;
  }

  /// <summary>
  /// This will get the catalog dictionary for this document.
  /// </summary>
  /// <returns>The document's /Root dictionary, or null if it is not a dictionary.</returns>
  public virtual COSDictionary GetCatalog()
  {
    // The trailer must be set. A /Root that is missing or not a dictionary gives null.
    var catalog = trailer.GetDictionaryObject(COSName.ROOT);
    return catalog is COSDictionary ? (COSDictionary)catalog : null;
  }



  /// <summary>
  /// This will set an object in the document.
  /// </summary>
  /// <param name="key">The index to save the object at.</param>
  /// <param name="value">The object being saved.</param>
  public virtual void SetObject(COSObjectKey key, COSBase value)
  {
    if (value != null)
    {
      // The value records its own key so it can be referred to by number and generation. A null
      // value is stored with no key set.
      value.SetKey(key);
    }

    _ = objects.Put(key, value);
  }

  /// <summary>
  /// This will get an object from the document.
  /// </summary>
  /// <param name="key">The index to get the object from.</param>
  /// <returns>The requested object.</returns>
  public virtual COSBase GetObject(COSObjectKey key)
  {
    return objects.Get(key);
  }

  /// <summary>
  /// This will find out if the document has the object present.
  /// </summary>
  /// <param name="key">The key to the object.</param>
  /// <returns>true if an object with the "key" is present.</returns>
  public virtual bool HasObject(COSObjectKey key)
  {
    return objects.ContainsKey(key);
  }

  /// <summary>
  /// This will remove an object from the document.
  /// </summary>
  /// <param name="key">The index to remove the object from.</param>
  public virtual void RemoveObject(COSObjectKey key)
  {
    _ = objects.Remove(key);
  }

  /// <summary>
  /// This will get a list of all available object keys.
  /// </summary>
  /// <returns>A list of all object keys.</returns>
  public virtual Collection<COSObjectKey> GetObjectKeys()
  {
    return objects.KeySet();
  }

  /// <summary>
  /// This will get a list of all available objects.
  /// </summary>
  /// <returns>A list of all objects.</returns>
  public virtual Collection<COSBase> GetObjects()
  {
    return objects.Values();
  }

  /// <summary>
  /// This will return the number of objects in the document.
  /// </summary>
  /// <returns>the number of objects.</returns>
  public virtual int Size()
  {
    return objects.Size();
  }

  /// <summary>
  /// This will get the highest number of all objects.
  /// </summary>
  /// <returns>the highest number of all objects.</returns>
  public virtual long GetHighestObjectNumber()
  {
    // Starting at 0 means an empty document yields 0, and its first new object gets number 1.
    long highest = 0;
    // Holds the map's lock for the whole walk so the key set cannot change while it is iterated.
    lock (objects)
    {
      foreach (var surKey in objects.KeySet())
      {
        if (surKey.GetNumber() > highest)
        {
          highest = surKey.GetNumber();
        }
      }
    }

    return highest;
  }

  /// <summary>
  /// This will create a new indirect object.
  /// </summary>
  /// <param name="value">The object wrapped by the indirect object.</param>
  /// <returns>A new indirect object.</returns>
  public virtual COSObject CreateNewIndirectObject(COSBase value)
  {
    // Next number after the highest, generation 0: if the highest is 12, the new key is 13 0.
    // Every key is scanned, so cost grows with the object count.
    COSObjectKey key = new COSObjectKey(GetHighestObjectNumber() + 1, 0);
    SetObject(key, value);
    COSObject obj = new COSObject(this, key, value);
    return obj;
  }

  /// <summary>
  /// This will set the source of the document.
  /// </summary>
  /// <param name="source">Closeable, which will be closed on call of close().</param>
  public virtual void SetSourceToClose(Closeable source)
  {
    sourceToClose = source;
  }

  public virtual void Close()
  {
    // Only the source is closed; the object map and trailer are left as they are.
    if (sourceToClose != null)
    {
      ((AutoCloseable)sourceToClose).Close();
    }
  }

  /// <summary>
  /// Constructor that creates a brand new document in memory.
  /// </summary>
  public COSDocument()
  {
    objects = Collections.SynchronizedMap(new LinkedHashMap<COSObjectKey, COSBase>());
    trailer = new COSDictionary();
    // A new document defaults to PDF version 1.4 with an empty trailer.
    version = 1.4f;
  }
}

using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// This class represents a dictionary where name/value pairs reside.
/// </summary>
public class COSDictionary : COSBase
{
  /// <summary>
  /// The name-value pairs of this dictionary, in insertion order.
  /// </summary>
  private readonly Map<COSName, COSBase> items = new LinkedHashMap<COSName, COSBase>();

  /// <summary>
  /// Constructor.
  /// </summary>
  public COSDictionary()
  {
  }

  /// <summary>
  /// Copy Constructor. This will make a shallow copy of this dictionary.
  /// </summary>
  /// <param name="dict">The dictionary to copy.</param>
  public COSDictionary(COSDictionary dict)
  {
    // The entries are copied; the values themselves are shared.
    items.PutAll(dict.items);
  }

  /// <summary>
  /// This will get the number of elements in the dictionary.
  /// </summary>
  /// <returns>The number of elements in the dictionary.</returns>
  public virtual int Size() => items.Size();

  /// <summary>
  /// This will get an object from this dictionary. If the object is a reference then it will
  /// dereference it. A PDF null object gives null.
  /// </summary>
  /// <param name="key">The key to the object that we are getting.</param>
  /// <returns>The object that matches the key.</returns>
  public virtual COSBase GetDictionaryObject(COSName key)
  {
    var result = items.Get(key);
    if (result != null)
    {
      result = result.Resolve();
    }
    // An entry whose value is null is the same as a missing entry (PDF 32000-1, 7.3.7).
    return result is COSNull ? null : result;
  }

  /// <summary>
  /// This will get an object from this dictionary. If the object is a reference then it will
  /// dereference it.
  /// </summary>
  /// <param name="key">The key to the object that we are getting.</param>
  /// <returns>The object that matches the key.</returns>
  public virtual COSBase GetDictionaryObject(string key) => GetDictionaryObject(COSName.GetPDFName(key));

  /// <summary>
  /// This will set an item in the dictionary. If value is null then the result will be the same
  /// as removeItem( key ).
  /// </summary>
  /// <param name="key">The key to the dictionary object.</param>
  /// <param name="value">The value to the dictionary object.</param>
  public virtual void SetItem(COSName key, COSBase value)
  {
    if (value == null)
    {
      RemoveItem(key);
    }
    else
    {
      items.Put(key, value);
    }
  }

  /// <summary>
  /// This will set an item in the dictionary.
  /// </summary>
  /// <param name="key">The key to the dictionary object.</param>
  /// <param name="value">The value to the dictionary object.</param>
  public virtual void SetItem(string key, COSBase value) => SetItem(COSName.GetPDFName(key), value);

  /// <summary>
  /// This will set an item in the dictionary.
  /// </summary>
  /// <param name="key">The key to the dictionary object.</param>
  /// <param name="value">The value to the dictionary object.</param>
  public virtual void SetBoolean(COSName key, bool value)
  {
    SetItem(key, COSBoolean.GetBoolean(value));
  }

  /// <summary>
  /// This will set an item in the dictionary.
  /// </summary>
  public virtual void SetBoolean(string key, bool value) => SetBoolean(COSName.GetPDFName(key), value);

  /// <summary>
  /// This is a convenience method that will convert the value to a COSName object. If it is null
  /// then the object will be removed.
  /// </summary>
  /// <param name="key">The key to the object.</param>
  /// <param name="value">The string value for the name.</param>
  public virtual void SetName(COSName key, string value)
  {
    SetItem(key, value != null ? COSName.GetPDFName(value) : null);
  }

  /// <summary>
  /// This is a convenience method that will convert the value to a COSName object.
  /// </summary>
  public virtual void SetName(string key, string value) => SetName(COSName.GetPDFName(key), value);

  /// <summary>
  /// This is a convenience method that will convert the value to a COSString object. If it is null
  /// then the object will be removed.
  /// </summary>
  /// <param name="key">The key to the object.</param>
  /// <param name="value">The string value for the name.</param>
  public virtual void SetString(COSName key, string value)
  {
    SetItem(key, value != null ? new COSString(value) : null);
  }

  /// <summary>
  /// This is a convenience method that will convert the value to a COSString object.
  /// </summary>
  public virtual void SetString(string key, string value) => SetString(COSName.GetPDFName(key), value);

  /// <summary>
  /// This is a convenience method that will convert the value to a COSInteger object.
  /// </summary>
  /// <param name="key">The key to the object.</param>
  /// <param name="value">The int value for the name.</param>
  public virtual void SetInt(COSName key, long value)
  {
    SetItem(key, COSInteger.Get(value));
  }

  /// <summary>
  /// This is a convenience method that will convert the value to a COSInteger object.
  /// </summary>
  public virtual void SetInt(string key, long value) => SetInt(COSName.GetPDFName(key), value);

  /// <summary>
  /// This is a convenience method that will convert the value to a COSFloat object.
  /// </summary>
  /// <param name="key">The key to the object.</param>
  /// <param name="value">The float value for the name.</param>
  public virtual void SetFloat(COSName key, float value)
  {
    SetItem(key, new COSFloat(value));
  }

  /// <summary>
  /// This is a convenience method that will convert the value to a COSFloat object.
  /// </summary>
  public virtual void SetFloat(string key, float value) => SetFloat(COSName.GetPDFName(key), value);

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// name.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <returns>The COSName, or null if the entry is missing or not a name.</returns>
  public virtual COSName GetCOSName(COSName key)
  {
    var name = GetDictionaryObject(key);
    return name is COSName ? (COSName)name : null;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// name and convert it to a string.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <returns>The name converted to a string, or null if the entry is not a name.</returns>
  public virtual string GetNameAsString(COSName key)
  {
    var name = GetDictionaryObject(key);
    return name is COSName ? ((COSName)name).GetName() : null;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// name and convert it to a string.
  /// </summary>
  public virtual string GetNameAsString(string key) => GetNameAsString(COSName.GetPDFName(key));

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// string.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <returns>The text of the string, or null if the entry is not a string.</returns>
  public virtual string GetString(COSName key)
  {
    var value = GetDictionaryObject(key);
    return value is COSString ? ((COSString)value).GetString() : null;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// string.
  /// </summary>
  public virtual string GetString(string key) => GetString(COSName.GetPDFName(key));

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// boolean.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <param name="defaultValue">The value returned if the entry is null.</param>
  /// <returns>The value converted to a boolean.</returns>
  public virtual bool GetBoolean(string key, bool defaultValue)
  {
    var value = GetDictionaryObject(key);
    return value is COSBoolean ? ((COSBoolean)value).GetValue() : defaultValue;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be an
  /// integer. If the dictionary value is null then the default value will be returned.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <param name="defaultValue">The value to return if the dictionary item is null.</param>
  /// <returns>The dictionary value as an int.</returns>
  public virtual int GetInt(COSName key, int defaultValue)
  {
    var obj = GetDictionaryObject(key);
    return obj is COSNumber ? ((COSNumber)obj).IntValue() : defaultValue;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be an
  /// integer.
  /// </summary>
  public virtual int GetInt(string key, int defaultValue) => GetInt(COSName.GetPDFName(key), defaultValue);

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// long. If the dictionary value is null then the default value will be returned.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <param name="defaultValue">The value to return if the dictionary item is null.</param>
  /// <returns>The dictionary value as a long.</returns>
  public virtual long GetLong(string key, long defaultValue)
  {
    var obj = GetDictionaryObject(key);
    return obj is COSNumber ? ((COSNumber)obj).LongValue() : defaultValue;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// float. If the dictionary value is null then the default value will be returned.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <param name="defaultValue">The value to return if the dictionary item is null.</param>
  /// <returns>The dictionary value as a float.</returns>
  public virtual float GetFloat(string key, float defaultValue)
  {
    var obj = GetDictionaryObject(key);
    return obj is COSNumber ? ((COSNumber)obj).FloatValue() : defaultValue;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// dictionary.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <returns>The dictionary, or null if the entry is missing or not a dictionary.</returns>
  public virtual COSDictionary GetDictionary(COSName key)
  {
    var value = GetDictionaryObject(key);
    return value is COSDictionary ? (COSDictionary)value : null;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// dictionary.
  /// </summary>
  public virtual COSDictionary GetDictionary(string key) => GetDictionary(COSName.GetPDFName(key));

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be an
  /// array.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <returns>The array, or null if the entry is missing or not an array.</returns>
  public virtual COSArray GetArray(COSName key)
  {
    var value = GetDictionaryObject(key);
    return value is COSArray ? (COSArray)value : null;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be an
  /// array.
  /// </summary>
  public virtual COSArray GetArray(string key) => GetArray(COSName.GetPDFName(key));

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// stream.
  /// </summary>
  /// <param name="key">The key to the item in the dictionary.</param>
  /// <returns>The stream, or null if the entry is missing or not a stream.</returns>
  public virtual COSStream GetStream(COSName key)
  {
    var value = GetDictionaryObject(key);
    return value is COSStream ? (COSStream)value : null;
  }

  /// <summary>
  /// This is a convenience method that will get the dictionary object that is expected to be a
  /// stream.
  /// </summary>
  public virtual COSStream GetStream(string key) => GetStream(COSName.GetPDFName(key));

  /// <summary>
  /// This will remove an item for the dictionary. This will do nothing of the object does not
  /// exist.
  /// </summary>
  /// <param name="key">The key to the item to remove from the dictionary.</param>
  /// <returns>The removed value, or null if there was none.</returns>
  public virtual COSBase RemoveItem(COSName key)
  {
    return items.Remove(key);
  }

  /// <summary>
  /// This will do a lookup into the dictionary, without resolving a reference.
  /// </summary>
  /// <param name="key">The key to the object.</param>
  /// <returns>The item that matches the key, or null.</returns>
  public virtual COSBase GetItem(COSName key)
  {
    return items.Get(key);
  }

  /// <summary>
  /// This will do a lookup into the dictionary, without resolving a reference.
  /// </summary>
  public virtual COSBase GetItem(string key) => GetItem(COSName.GetPDFName(key));

  /// <summary>
  /// Tells whether the dictionary holds the key.
  /// </summary>
  /// <param name="name">The key to find in the map.</param>
  /// <returns>true if the map contains this key.</returns>
  public virtual bool ContainsKey(COSName name)
  {
    return items.ContainsKey(name);
  }

  /// <summary>
  /// Tells whether the dictionary holds the key.
  /// </summary>
  public virtual bool ContainsKey(string name) => ContainsKey(COSName.GetPDFName(name));

  /// <summary>
  /// Returns the names of the entries in this dictionary, in insertion order.
  /// </summary>
  /// <returns>a set containing all keys of the dictionary.</returns>
  public virtual Set<COSName> KeySet()
  {
    return items.KeySet();
  }

  /// <summary>
  /// Returns the name-value entries in this dictionary, in insertion order.
  /// </summary>
  /// <returns>a set of all entries of the dictionary.</returns>
  public virtual Set<Map.Entry<COSName, COSBase>> EntrySet()
  {
    return items.EntrySet();
  }

  /// <summary>
  /// This will get all of the values for the dictionary.
  /// </summary>
  /// <returns>All the values for the dictionary.</returns>
  public virtual Collection<COSBase> Values()
  {
    return items.Values();
  }

  /// <inheritdoc />
  public override bool Equals(object? other)
  {
    // Equal when both hold equal entries; the order of the entries does not matter.
    return other is COSDictionary && ((COSDictionary)other).items.Equals(items);
  }

  /// <inheritdoc />
  public override int GetHashCode()
  {
    return JObject.HashCodeOf(items);
  }

  /// <inheritdoc />
  public override string ToString()
  {
    var sb = new StringBuilder("COSDictionary{");
    foreach (var entry in items.EntrySet())
    {
      _ = sb.Append('/').Append(entry.GetKey().GetName()).Append(':').Append(entry.GetValue()).Append(';');
    }
    return sb.Append('}').ToString();
  }

  /// <inheritdoc />
  public override T Accept<T>(ICOSVisitor<T> visitor)
  {
    return visitor.VisitFromDictionary(this);
  }
}

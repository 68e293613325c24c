using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// This class represent a PDF array.
/// </summary>
public sealed class COSArray : COSBase, Iterable<COSBase>
{
  private readonly RallaLix.Java.Util.List<COSBase> objects;

  /// <summary>
  /// Constructor.
  /// </summary>
  public COSArray()
  {
    objects = new ArrayList<COSBase>();
  }

  /// <summary>
  /// Constructor with a given List.
  /// </summary>
  /// <param name="initial">List of COSBase objects.</param>
  public COSArray(RallaLix.Java.Util.List<COSBase> initial)
  {
    // Copies the given list, so later changes to it do not affect this array. The elements
    // themselves are shared.
    objects = new ArrayList<COSBase>();
    objects.AddAll(initial);
  }

  /// <summary>
  /// The size of the entries of the array.
  /// </summary>
  /// <returns>The size of the array.</returns>
  public int Size() { return objects.Size(); }

  /// <summary>
  /// Trivial check to see if the array has no elements, this method will NOT
  /// check for any null values in the array that might fill it.
  /// </summary>
  /// <returns>True if there are no entries in the array.</returns>
  public bool IsEmpty() { return objects.IsEmpty(); }

  /// <summary>
  /// Get a certain element of the array, this will not dereference the entry if it
  /// is a reference.
  /// </summary>
  /// <param name="index">The index inside the array.</param>
  /// <returns>The object at the position.</returns>
  public COSBase Get(int index) => objects.Get(index);

  /// <summary>
  /// This will get the object from this index.
  /// </summary>
  /// <param name="index">The index into the array.</param>
  /// <returns>The object at the request index.</returns>
  public COSBase GetObject(int index)
  {
    // Unlike Get, resolves a reference to the object it points to. A null slot stays null.
    var retval = objects.Get(index);
    return retval?.Resolve();
  }

  /// <summary>
  /// This will get the number at the specified index, if that objecdt is null then
  /// the default will be given.
  /// </summary>
  /// <param name="index">The index into the array.</param>
  /// <param name="defaultValue">The value to return if the entry is null.</param>
  /// <returns>The object at the index of default if null.</returns>
  public int GetInt(int index, int defaultValue)
  {
    var cosNumber = GetObject(index);
    // Any entry that is not a number after resolution yields the default, including the PDF null
    // object.
    return cosNumber is COSNumber ? ((COSNumber)cosNumber).IntValue() : defaultValue;
  }

  /// <summary>
  /// This will get the number at the specified index, if that objecdt is null then
  /// the default will be given.
  /// </summary>
  /// <param name="index">The index into the array.</param>
  /// <param name="defaultValue">The value to return if the entry is null.</param>
  /// <returns>The object at the index of default if null.</returns>
  public float GetFloat(int index, float defaultValue)
  {
    var object_ = GetObject(index);
    return object_ is COSNumber ? ((COSNumber)object_).FloatValue() : defaultValue;
  }

  /// <summary>
  /// This will get the name at the specified index, or null if the entry is
  /// not a name.
  /// </summary>
  /// <param name="index">The index into the array.</param>
  /// <returns>The object at the index or null.</returns>
  public COSName GetName(int index)
  {
    var object_ = GetObject(index);
    return object_ is COSName ? (COSName)object_ : null;
  }

  /// <summary>
  /// This will add a single object to the array. A null value is stored as
  /// the PDF null object.
  /// </summary>
  /// <param name="value">The object to add to the array.</param>
  public void Add(COSBase value)
  {
    // A null argument is stored as COSNull.NULL, so Get then returns that object rather than null.
    objects.Add(value != null ? value : COSNull.NULL);
  }

  /// <summary>
  /// Insert the object at the specified location.
  /// </summary>
  /// <param name="index">The location to insert it.</param>
  /// <param name="value">The object to add.</param>
  public void Add(int index, COSBase value)
  {
    objects.Add(index, value != null ? value : COSNull.NULL);
  }

  /// <summary>
  /// Update an element at the specified location, replacing previous.
  /// </summary>
  /// <param name="index">The location to replace.</param>
  /// <param name="value">The new object to save.</param>
  public void Set(int index, COSBase value)
  {
    objects.Set(index, value != null ? value : COSNull.NULL);
  }

  /// <summary>
  /// This will remove the item at the requested index.
  /// </summary>
  /// <param name="index">The index into the array.</param>
  /// <returns>The object that is at the index.</returns>
  public COSBase Remove(int index) => objects.Remove(index);

  /// <summary>
  /// This will remove an object from the array.
  /// </summary>
  /// <param name="value">The object to remove.</param>
  /// <returns>True if the item was removed.</returns>
  public bool Remove(COSBase value)
  {
    // Removes the first element equal to the value, not only the same instance.
    return objects.Remove(value);
  }

  /// <summary>
  /// This will remove all elements from the array.
  /// </summary>
  public void Clear()
  {
    objects.Clear();
  }

  /// <summary>
  /// This is a helper method that will get all the items inside this array and copy
  /// them to a new list.
  /// </summary>
  /// <returns>A list with all the items from this array in it.</returns>
  public RallaLix.Java.Util.List<COSBase> ToList()
  {
    // A new list, so changes to it do not alter this array.
    return new ArrayList<COSBase>(objects);
  }

  /// <summary>
  /// This is a helper function that will convert each item in it to a primitive
  /// toFloat.
  /// </summary>
  /// <returns>An aray of primitive floats.</returns>
  public float[] ToFloatArray()
  {
    // Entries that are not numbers become 0: [1 /Name 2.5] gives {1, 0, 2.5}.
    var retval = new float[objects.Size()];
    for (var i = 0; i < retval.Length; i++)
    {
      retval[i] = GetFloat(i, 0f);
    }
    return retval;
  }

  /// <inheritdoc />
  public Iterator<COSBase> Iterator()
  {
    return objects.Iterator();
  }

  /// <inheritdoc />
  public override bool Equals(object? other)
  {
    // Equal when both hold equal elements in the same order.
    return other is COSArray && ((COSArray)other).objects.Equals(objects);
  }

  /// <inheritdoc />
  public override int GetHashCode()
  {
    return RallaLix.Java.Lang.JObject.HashCodeOf(objects);
  }


  /// <summary>
  /// This will print out a string representation of this array.
  /// </summary>
  /// <returns>A string representation of this array.</returns>
  public override string ToString()
  {
    // Elements are separated by single spaces, as in PDF array syntax.
    var sb = new StringBuilder("[");
    for (var i = 0; i < objects.Size(); i++)
    {
      if (i > 0)
      {
        _ = sb.Append(' ');
      }
      _ = sb.Append(objects.Get(i));
    }
    return sb.Append(']').ToString();
  }

  /// <inheritdoc />
  public override T Accept<T>(ICOSVisitor<T> visitor)
  {
    return visitor.VisitFromArray(this);
  }
}

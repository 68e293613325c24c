using System;
using System.Collections.Generic;
using System.Linq;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Map = RallaLix.Java.Util.Map;

namespace RallaLix.Engine.Util;

/// <summary>
/// This class implements a Map with predictable iteration order: keys are
/// iterated in the order in which they were last put into the map. When an
/// existing key is put again, it is moved to the end of the sequence. A key
/// that is removed and reinserted is considered new and is added at the end.
/// <para />
/// Implementation note: the linked list is implemented as a circular one,
/// with a header element.
/// </summary>
public class SequencedHashMap : RallaLix.Java.Util.Map<object, object>, IEnumerable<Map.Entry<object, object>>,
   ICloneable, Externalizable, Serializable
{
  /// <summary>
  /// Return-type selectors for OrderedIterator. They stay in the low bits so they never overlap
  /// EXCLUDE_REMOVE.
  /// </summary>
  private const int KEY = 0;
  private const int VALUE = 1;
  private const int ENTRY = 2;
  /// <summary>
  /// The sign bit serves as a flag in OrderedIterator.returnType marking that Remove is not allowed
  /// yet. It is masked off before the switch on the selector.
  /// </summary>
  private const int EXCLUDE_REMOVE = int.MinValue;

  /// <summary>
  /// Header of the circular list: its next is the first entry and its prev the last. The list is
  /// empty exactly when it points to itself.
  /// </summary>
  private Entry sentinel;
  /// <summary>
  /// Maps each key to its Entry node, not to the value, so a lookup finds the list node directly.
  /// </summary>
  private HashMap<object, object> entries;
  /// <summary>
  /// Bumped by every structural change, and by Put even when it only replaces a value. Iterators
  /// compare it to fail fast.
  /// </summary>
  private long modCount;

  public class Entry : Map.Entry<object, object>
  {
    internal Entry next;
    internal Entry prev;
    private readonly object Key;
    private object value;

    public Entry(object key, object value)
    {
      next = null;
      prev = null;
      this.Key = key;
      this.value = value;
    }

    public virtual object GetKey() => Key;
    public virtual object GetValue() { return value; }

    public virtual object SetValue(object value)
    {
      var oldValue = this.value;
      this.value = value;
      return oldValue;
    }

    /// <summary>
    /// Key hash XOR value hash, with null counting as 0. An Entry therefore hashes like any other
    /// Map.Entry holding the same pair.
    /// </summary>
    public override int GetHashCode()
    {
      return (GetKey() == null ? 0 : RallaLix.Java.Lang.JObject.HashCodeOf(GetKey()))
             ^ (GetValue() == null ? 0 : RallaLix.Java.Lang.JObject.HashCodeOf(GetValue()));
    }

    public override bool Equals(object? obj)
    {
      if (obj == null)
      {
        return false;
      }

      if (obj == this)
      {
        return true;
      }

      if (!(obj is Map.Entry<object, object>))
      {
        return false;
      }
      var other = (Map.Entry<object, object>)obj;
      if (GetKey() == null
          ? other.GetKey() == null : GetKey().Equals(other.GetKey()))
      {
        return GetValue() == null ? other.GetValue() == null : GetValue().Equals(other.GetValue());
      }

      return false;
    }

    public override string ToString()
    {
      return "[" + RallaLix.Java.Lang.JString.ValueOf(GetKey()) + "=" + RallaLix.Java.Lang.JString.ValueOf(GetValue()) + "]";
    }
  }

  /// <summary>
  /// Builds a header with null key and value that links to itself, i.e. an empty list.
  /// </summary>
  private static Entry Sentinel()
  {
    var header = new Entry(null, null);
    header.prev = header;
    header.next = header;
    return header;
  }

  /// <summary>
  /// Construct a new map with default initial size and load factor.
  /// </summary>
  public SequencedHashMap()
  {
    modCount = 0;
    sentinel = Sentinel();
    entries = new HashMap<object, object>();
  }

  /// <summary>
  /// Construct a new map with the specified inital size and the default
  /// load factor.
  /// </summary>
  /// <param name="initialSize">Initial size.</param>
  public SequencedHashMap(int initialSize)
  {
    modCount = 0;
    sentinel = Sentinel();
    entries = new HashMap<object, object>(initialSize);
  }

  /// <summary>
  /// Construct a new map with the specified inital size and load factor.
  /// </summary>
  /// <param name="initialSize">Initial size.</param>
  /// <param name="loadFactor">Load factor.</param>
  public SequencedHashMap(int initialSize, float loadFactor)
  {
    modCount = 0;
    sentinel = Sentinel();
    entries = new HashMap<object, object>(initialSize, loadFactor);
  }

  /// <summary>
  /// Remove an entry from the linked list. Note that this does not remove
  /// the entry from the entries map.
  /// </summary>
  /// <param name="entry">The entry to remove.</param>
  private void Unlink(Entry entry)
  {

    // The removed entry keeps its own next and prev. OrderedIterator.Remove relies on this to
    // continue from pos.next.
    entry.next.prev = entry.prev;
    entry.prev.next = entry.next;
  }

  /// <summary>
  /// Insert an entry at the tail of the linked list (just in front of the
  /// sentinel). We assume that this entry is not currently referenced from
  /// the linked list, and we do not check. This method does not affect the
  /// entries map.
  /// </summary>
  /// <param name="entry">The entry to add.</param>
  private void Append(Entry entry)
  {

    entry.next = sentinel;
    entry.prev = sentinel.prev;

    sentinel.prev.next = entry;
    sentinel.prev = entry;
  }

  // Public methods

  public virtual int Size() { return entries.Size(); }

  /// <summary>
  /// Checks the list. Put, RemoveImpl and Clear keep it in step with the entries map.
  /// </summary>
  public virtual bool IsEmpty() { return sentinel.next == sentinel; }

  public virtual bool ContainsKey(object key) { return entries.ContainsKey(key); }

  public virtual bool ContainsValue(object value)
  {
    if (value == null)
    {
      // Unfortunately we can't simply call entries.containsValue(), because
      // the entries map does not store all of the state we want here.
      for (var pos = sentinel.next; pos != sentinel; pos = pos.next)
      {
        if (pos.GetValue() == null)
        {
          return true;
        }
      }
    }
    else
    {
      for (var pos = sentinel.next; pos != sentinel; pos = pos.next)
      {
        if (value.Equals(pos.GetValue()))
        {
          return true;
        }
      }
    }
    return false;
  }


  public virtual object Get(object o)
  {
    // A missing key and a key mapped to null both give null; use ContainsKey to tell them apart.
    var entry = (Entry)entries.Get(o);
    return entry == null ? null : entry.GetValue();
  }


  public virtual Map.Entry<object, object> GetFirst() { return IsEmpty() ? null : sentinel.next; }


  /// <summary>
  /// On an empty map sentinel.next is the sentinel, so this returns its null key instead of
  /// throwing. The same holds for the other first/last key and value accessors.
  /// </summary>
  public virtual object GetFirstKey() { return sentinel.next.GetKey(); }


  public virtual object GetFirstValue() { return sentinel.next.GetValue(); }


  public virtual Map.Entry<object, object> GetLast() { return IsEmpty() ? null : sentinel.prev; }


  public virtual object GetLastKey() { return sentinel.prev.GetKey(); }


  public virtual object GetLastValue() { return sentinel.prev.GetValue(); }

  /// <summary>
  /// Adds the specified key/value pair to this map. If this map already has
  /// a mapping for this key, that mapping is replaced. In both cases the key
  /// is moved to the end of the sequence.
  /// </summary>
  /// <param name="key">The key to store the value at.</param>
  /// <param name="value">The value to store at the key.</param>
  /// <returns>The previous value, or null if there was none.</returns>
  public virtual object Put(object key, object value)
  {
    modCount++;
    object oldValue = null;
    // An existing entry is unlinked before Append, because Append assumes the entry is not in the
    // list. Re-putting keeps the Entry but moves it to the end: putting a, b, a gives the order b,
    // a.
    var e = (Entry)entries.Get(key);
    if (e != null)
    {
      Unlink(e);
      oldValue = e.SetValue(value);
    }
    else
    {
      e = new Entry(key, value);
      entries.Put(key, e);
    }
    // Add or move the entry to the end of the linked list
    Append(e);

    return oldValue;
  }

  /// <summary>
  /// Remove the specifed key's mapping from this map, if the key exists in
  /// the map.
  /// </summary>
  /// <param name="key">The key to remove.</param>
  /// <returns>The previous value of the mapping, or null if there was none.</returns>
  public virtual object Remove(object key)
  {
    var e = RemoveImpl(key);
    return e == null ? null : e.GetValue();
  }


  private Entry RemoveImpl(object key)
  {

    // modCount changes only when the key was present, so removing an absent key does not
    // invalidate iterators.
    var e = (Entry)entries.Remove(key);
    if (e == null)
      return null;
    modCount++;
    Unlink(e);
    return e;
  }

  /// <summary>
  /// Copy all mappings from a source map into this one. These key/value
  /// pairs are added to the end of the iteration order.
  /// </summary>
  /// <param name="t">A source for mappings to add to the map.</param>
  public void PutAll(RallaLix.Java.Util.Map<object, object> t)
  {
    // Pairs are put in the source's iteration order; keys already here move to the end.
    var iter = t.EntrySet().Iterator();
    while (iter.HasNext())
    {
      var entry = iter.Next();
      Put(entry.GetKey(), entry.GetValue());
    }
  }

  /// <summary>
  /// Remove all mappings from the map.
  /// </summary>
  public virtual void Clear()
  {
    modCount++;
    // Only the sentinel is reset. The old entries drop out of the list without their own links
    // being cleared.
    entries.Clear();
    sentinel.next = sentinel;
    sentinel.prev = sentinel;
  }

  /// <summary>
  /// Compare the specified object with this map for equality. The object
  /// must be a map whose entry set is equal to this map's entry set.
  /// </summary>
  /// <param name="obj">The object to compare to.</param>
  /// <returns>Whether the objects are equal.</returns>
  public override bool Equals(object? obj)
  {
    if (obj == null)
      return false;
    if (obj == this)
      return true;
    if (!(obj is RallaLix.Java.Util.Map<object, object>))
      return false;
    return EntrySet().Equals(((RallaLix.Java.Util.Map<object, object>)obj).EntrySet());
  }

  /// <summary>
  /// Return the hash code of the key/value pairs in the map. This is
  /// calculated as the hash code of the entry set.
  /// </summary>
  /// <returns>The hash code of the key/value pairs in the map,</returns>
  public override int GetHashCode()
  {
    return RallaLix.Java.Lang.JObject.HashCodeOf(EntrySet());
  }

  /// <summary>
  /// Returns a string representation of the map: the key-value mappings in
  /// iteration order, enclosed in brackets, separated by commas, each
  /// rendered as key "=" value.
  /// </summary>
  /// <returns>
  /// a string representation of this map.
  /// </returns>
  public override string ToString()
  {
    var buf = new StringBuilder();
    buf.Append('[');
    for (var pos = sentinel.next; pos != sentinel; pos = pos.next)
    {
      buf.Append(pos.GetKey());
      buf.Append('=');
      buf.Append(pos.GetValue());
      if (pos.next != sentinel)
      {
        buf.Append(',');
      }
    }

    buf.Append(']');
    return buf.ToString();
  }

  /// <summary>
  /// Returns a set view of this map's keys.
  /// </summary>
  public virtual Set<object> KeySet()
  {
    return new Anon_AbstractSet_1(this);
  }

  /// <summary>
  /// Returns a collection view of this map's values.
  /// </summary>
  public virtual Collection<object> Values()
  {
    return new Anon_AbstractCollection_2(this);
  }

  /// <summary>
  /// This interface version returns a LinkedHashSet copy, so changes to it do not reach this map,
  /// unlike the live view from the public EntrySet.
  /// </summary>
  Set<Map.Entry<object, object>> RallaLix.Java.Util.Map<object,object>.EntrySet()
  {
    return new LinkedHashSet<Map.Entry<object, object>>(EntrySet().Select(e => (Map.Entry<object, object>)e));
  }

  /// <summary>
  /// Returns a set view of this map's entries.
  /// </summary>
  public virtual Set<object> EntrySet()
  {
    return new Anon_AbstractSet_3(this);
  }

  /// <summary>
  /// Create a shallow copy of this SequencedHashMap. The Map itself is
  /// cloned, but its contents are not. This is not deep clone.
  /// </summary>
  /// <returns></returns>
  public virtual object Clone()
  {
    // MemberwiseClone copies the sentinel and entries references, so both are replaced before
    // PutAll. Otherwise the copy would share the original's list, and PutAll would append into it.
    var copy = (SequencedHashMap)MemberwiseClone();

    // Give the copy its own private data structures and fill them with the
    // same key/value pairs, without cloning the contents of the map.
    copy.sentinel = Sentinel();
    copy.entries = new HashMap<object, object>();

    copy.PutAll(this);

    return copy;
  }

  /// <summary>
  /// Walks from the head, so cost grows with the index. For index 2 the loop advances twice, to the
  /// second entry, and its next is returned. If the list ends first, the message reports how many
  /// entries were counted: with 2 entries and index 5 that is 2.
  /// </summary>
  private Map.Entry<object, object> GetEntry(int index)
  {
    var pos = sentinel;

    // loop to one before the position
    if (index < 0)
    {
      throw new IndexOutOfRangeException(index + baa.bgq.hm());
    }

    var i = -1;

    for (; i < index - 1 && pos.next != sentinel; i++)
    {
      pos = pos.next;
    }

    // count the entries to make sure we did not exceed the number available
    if (pos.next == sentinel)
    {
      throw new IndexOutOfRangeException(index + baa.bgq.hN() + (i + 1));
    }

    // return the entry
    return pos.next;
  }

  /// <summary>
  /// Gets the key at the specified index.
  /// </summary>
  /// <param name="index">The index to retrieve</param>
  /// <returns>The key at the specified index, or null.</returns>
  /// <exception cref="IndexOutOfRangeException">This exception is thrown if the index is out of bounds.</exception>
  public virtual object Get(int index)
  {
    return GetEntry(index).GetKey();
  }

  /// <summary>
  /// Gets the value at the specified index.
  /// </summary>
  /// <param name="index">The index to retrieve.</param>
  /// <returns>The value at the specified index or null.</returns>
  /// <exception cref="IndexOutOfRangeException">This exception is thrown if the index is out of bounds.</exception>
  public virtual object GetValue(int index)
  {
    return GetEntry(index).GetValue();
  }

  /// <summary>
  /// Gets the index of the specified key, which must be present in the map.
  /// </summary>
  /// <param name="key">The key to find the index of.</param>
  /// <returns>The position of the key in the sequence.</returns>
  public virtual int IndexOf(object key)
  {
    // Counts the steps back to the sentinel, so cost grows with the position. The key must be
    // present; there is no not-found result.
    var e = (Entry)entries.Get(key);
    var pos = 0;

    while (e.prev != sentinel)
    {
      pos++;
      e = e.prev;
    }

    return pos;
  }

  /// <inheritdoc />
  public virtual Iterator<object> Iterator()
  {
    return KeySet().Iterator();
  }

  /// <summary>
  /// Gets the index of the specified key, which must be present in the map.
  /// </summary>
  /// <param name="key">The key to find the index of.</param>
  /// <returns>The position of the key in the sequence.</returns>
  public virtual int LastIndexOf(object key)
  {
    // Keys are unique, so the first and last index of a key coincide.
    return IndexOf(key);
  }

  /// <summary>
  /// Returns the keys of the map in sequence order.
  /// </summary>
  /// <returns>An unmodifiable list of the keys.</returns>
  public virtual RallaLix.Java.Util.List<object> Sequence()
  {
    // A snapshot: later changes to the map do not show in the returned list.
    var l = new ArrayList<object>(Size());

    var iter = KeySet().Iterator();

    while (iter.HasNext())
    {
      l.Add(iter.Next());
    }

    return Collections.UnmodifiableList(l);
  }

  /// <summary>
  /// Removes the element at the specified index.
  /// </summary>
  /// <param name="index">The index of the object to remove.</param>
  /// <returns>The previous value corresponding the key, or null if none.</returns>
  /// <exception cref="IndexOutOfRangeException">This exception is thrown if the index is out of bounds.</exception>
  public virtual object Remove(int index)
  {
    // Resolves the index to its key first, then removes by key. An out-of-range index throws
    // before anything is removed.
    return Remove(Get(index));
  }

  /// <summary>
  /// Reads the key/value pairs written by <see cref="WriteExternal"/>.
  /// </summary>
  public virtual void ReadExternal(ObjectInput in_)
  {
    // Each pair goes through Put, so the read order becomes the sequence order. Entries already in
    // the map are kept, and keys read again move to the end.
    var size = in_.ReadInt();
    for (var i = 0; i < size; i++)
    {
      var key = in_.ReadObject();
      var value = in_.ReadObject();
      Put(key, value);
    }
  }

  /// <summary>
  /// Writes the size followed by each key and value in sequence order.
  /// </summary>
  public virtual void WriteExternal(ObjectOutput out_)
  {
    // The count comes first because ReadExternal reads exactly that many key/value pairs.
    out_.WriteInt(Size());
    for (var pos = sentinel.next; pos != sentinel; pos = pos.next)
    {
      out_.WriteObject(pos.GetKey());
      out_.WriteObject(pos.GetValue());
    }
  }

  /// <summary>
  /// Internal class to handle iteration over the keys, values or entries.
  /// </summary>
  public class OrderedIterator : Iterator<object>
  {
    private readonly SequencedHashMap outer__;
    private Entry pos;
    private long expectedModCount;
    private int returnType;

    public OrderedIterator(SequencedHashMap outer__, int returnType)
    {
      this.outer__ = outer__;
      // Starts at the sentinel, so the first Next moves to the first entry.
      pos = outer__.sentinel;
      expectedModCount = outer__.modCount;
      // The flag bars Remove until Next has been called.
      this.returnType = returnType | EXCLUDE_REMOVE;
    }

    public virtual bool HasNext()
    {
      // Does not check modCount; only Next and Remove fail fast.
      return !(pos.next == outer__.sentinel);
    }

    public virtual object Next()
    {
      if (outer__.modCount != expectedModCount)
      {
        throw new ConcurrentModificationException();
      }
      if (pos.next == outer__.sentinel)
      {
        throw new NoSuchElementException();
      }

      // Clearing the flag permits one Remove for the element about to be returned.
      returnType = returnType & ~EXCLUDE_REMOVE;

      pos = pos.next;
      switch (returnType)
      {
        case KEY:
          return pos.GetKey();
        case VALUE:
          return pos.GetValue();
        case ENTRY:
          return (object)pos;
        default:
          // should never happen
          return (object)pos;
      }
    }

    public virtual void Remove()
    {
      if ((returnType & EXCLUDE_REMOVE) != 0)
      {
        throw new IllegalStateException(baa.bgq.Bis());
      }
      if (outer__.modCount != expectedModCount)
      {
        throw new ConcurrentModificationException();
      }

      // RemoveImpl unlinks pos but leaves its next link, so the following Next still reaches the
      // next entry.
      outer__.RemoveImpl(pos.GetKey());

      // RemoveImpl bumped modCount once. Matching it keeps this iterator valid while other open
      // iterators fail.
      expectedModCount++;
      // Setting the flag again makes a second Remove without a Next throw.
      returnType |= EXCLUDE_REMOVE;
    }
  }

  public sealed class Anon_AbstractSet_1 : AbstractSet<object>
  {
    private readonly SequencedHashMap outer__;

    public Anon_AbstractSet_1(SequencedHashMap outer__)
    {
      this.outer__ = outer__;
    }

    public override Iterator<object> Iterator()
    {
      return new SequencedHashMap.OrderedIterator(outer__, SequencedHashMap.KEY);
    }

    public override bool Remove(object o)
    {
      return outer__.RemoveImpl(o) != null;
    }

    public override void Clear()
    {
      outer__.Clear();
    }

    public override int Size()
    {
      return outer__.Size();
    }

    public override bool IsEmpty()
    {
      return outer__.IsEmpty();
    }

    public override bool Contains(object o)
    {
      return outer__.ContainsKey(o);
    }
  }

  public sealed class Anon_AbstractCollection_2 : AbstractCollection<object>
  {
    private readonly SequencedHashMap outer__;

    public Anon_AbstractCollection_2(SequencedHashMap outer__)
    {
      this.outer__ = outer__;
    }

    public override Iterator<object> Iterator()
    {
      return new OrderedIterator(outer__, SequencedHashMap.VALUE);
    }

    /// <summary>
    /// Removes only the first entry, in sequence order, whose value matches.
    /// </summary>
    public override bool Remove(object value)
    {
      if (value == null)
      {
        for (var pos = outer__.sentinel.next; pos != outer__.sentinel; pos = pos.next)
        {
          if (pos.GetValue() == null)
          {
            outer__.RemoveImpl(pos.GetKey());
            return true;
          }
        }
      }
      else
      {
        for (var pos = outer__.sentinel.next; pos != outer__.sentinel; pos = pos.next)
        {
          if (value.Equals(pos.GetValue()))
          {
            outer__.RemoveImpl(pos.GetKey());
            return true;
          }
        }
      }
      return false;
    }

    public override void Clear()
    {
      outer__.Clear();
    }

    public override int Size()
    {
      return outer__.Size();
    }

    public override bool IsEmpty()
    {
      return outer__.IsEmpty();
    }

    public override bool Contains(object o)
    {
      return outer__.ContainsValue(o);
    }
  }

  public sealed class Anon_AbstractSet_3 : AbstractSet<object>
  {
    private readonly SequencedHashMap outer__;

    public Anon_AbstractSet_3(SequencedHashMap outer__)
    {
      this.outer__ = outer__;
    }


    /// <summary>
    /// Matches only when the key is mapped and the stored pair equals the given entry in both key
    /// and value; anything else gives null.
    /// </summary>
    internal Entry FindEntry(object o)
    {
      if (o == null)
      {
        return null;
      }

      if (!(o is Map.Entry<object, object>))
      {
        return null;
      }

      var e = (Map.Entry<object, object>)o;
      var key = e.GetKey();
      var mapEntry = (Entry)outer__.entries.Get(key);
      return mapEntry != null && mapEntry.Equals(e) ? mapEntry : null;
    }

    public override Iterator<object> Iterator()
    {
      return new SequencedHashMap.OrderedIterator(outer__, SequencedHashMap.ENTRY);
    }

    public override bool Remove(object o)
    {
      var e = FindEntry(o);
      return e != null && outer__.RemoveImpl(e.GetKey()) != null;
    }

    public override void Clear()
    {
      outer__.Clear();
    }

    public override int Size()
    {
      return outer__.Size();
    }

    public override bool IsEmpty()
    {
      return outer__.IsEmpty();
    }

    public override bool Contains(object o)
    {
      return FindEntry(o) != null;
    }
  }
}

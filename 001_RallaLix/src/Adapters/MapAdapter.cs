/*
 * Presents a typed map as a map of objects so that code working with erased types can use it. Each
 * call forwards to the wrapped map, and puts cast their arguments back to the typed key and value.
 * The key, value and entry views are copies taken when called.
 */
using RallaLix.Java.Util;

namespace Adapters;

/// <summary>
/// Erased <c>Map&lt;Object, Object&gt;</c> view over a typed map. Reads pass
/// through; puts cast the key and value back to the typed map's parameters.
/// </summary>
internal sealed class MapAdapter<T0, T1> : Map<object, object>, global::System.Collections.Generic.IEnumerable<Map.Entry<object, object>>, global::System.Collections.IEnumerable
{
    private readonly Map<T0, T1> source;

    public MapAdapter(Map<T0, T1> s) => source = s;

    public int Size() => source.Size();
    public bool IsEmpty() => source.IsEmpty();
    public bool ContainsKey(object key) => source.ContainsKey(key);
    public bool ContainsValue(object value) => source.ContainsValue(value);
    public object? Get(object key) => source.Get(key);
    /// <summary>
    /// A key or value of the wrong runtime type fails here with an InvalidCastException, before the
    /// wrapped map is touched.
    /// </summary>
    public object? Put(object? key, object? value) => source.Put((T0)key!, (T1)value!);
    public object? Remove(object key) => source.Remove(key);
    public void Clear() => source.Clear();
    public Set<object> KeySet() => new LinkedHashSet<object>(source.KeySet().Select(s => (object)s!));
    public Collection<object?> Values() => new ArrayList<object?>(source.Values().Select(s => (object)s!));
    /// <summary>
    /// Each entry is a new SimpleEntry, so setting a value on it does not write back to the wrapped
    /// map.
    /// </summary>
    public Set<Map.Entry<object, object>> EntrySet() => new LinkedHashSet<Map.Entry<object, object>>(source.EntrySet().Select(s => (Map.Entry<object, object>)new AbstractMap.SimpleEntry<object, object>(s.GetKey()!, s.GetValue()!)));
    public global::System.Collections.Generic.IEnumerator<Map.Entry<object, object>> GetEnumerator() => EntrySet().GetEnumerator();
    global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    public override string ToString() => source.ToString()!;
}

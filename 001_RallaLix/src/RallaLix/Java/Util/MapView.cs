namespace RallaLix.Java.Util;

/// <summary>
/// Static factory that mints a typed <see cref="Map{K, V}"/> view over a raw
/// <see cref="Map{Object, Object}"/>, and an erased view over a typed map.
/// </summary>
public static class MapView
{
    /// <summary>
    /// Returns a typed view of the raw map.
    /// </summary>
    /// <typeparam name="K">Compile-time key type assigned at the call site.</typeparam>
    /// <typeparam name="V">Compile-time value type assigned at the call site.</typeparam>
    /// <param name="raw">The underlying raw map.</param>
    /// <returns>A typed map view backed by <paramref name="raw"/>.</returns>
    public static Map<K, V> Of<K, V>(Map<object, object> raw)
        => MapView<K, V>.Of(raw);

    /// <summary>
    /// Returns the map itself when it already is a <c>Map&lt;Object, Object&gt;</c>;
    /// otherwise wraps it in an erased view whose puts cast the key and value
    /// back to the target types, throwing <see cref="InvalidCastException"/> on mismatch.
    /// </summary>
    /// <typeparam name="K">Inferred target key type.</typeparam>
    /// <typeparam name="V">Inferred target value type.</typeparam>
    /// <param name="typed">The underlying typed map.</param>
    /// <returns>An erased view backed by <paramref name="typed"/>.</returns>
    public static Map<object, object> Raw<K, V>(Map<K, V> typed)
        => typed as Map<object, object> ?? new global::Adapters.MapAdapter<K, V>(typed);
}

/// <summary>
/// Typed view over a raw map. Reads and writes pass through with casts; KeySet, Values and
/// EntrySet are typed copies made at call time.
/// </summary>
public sealed class MapView<K, V> : Map<K, V>
{
    private readonly Map<object, object> raw;

    private MapView(Map<object, object> raw) => this.raw = raw;

    /// <summary>A typed map is returned as it is; anything else is wrapped.</summary>
    public static Map<K, V> Of(Map<object, object> raw) => raw as Map<K, V> ?? new MapView<K, V>(raw);

    public int Size() => raw.Size();
    public bool IsEmpty() => raw.IsEmpty();
    public V Get(object key) => (V)raw.Get(key);
    public bool ContainsKey(object key) => raw.ContainsKey(key);
    public bool ContainsValue(object value) => raw.ContainsValue(value);
    public V Put(K key, V value) => (V)raw.Put(key, value);
    public V Remove(object key) => (V)raw.Remove(key);
    public void Clear() => raw.Clear();
    public Set<K> KeySet() => new LinkedHashSet<K>(raw.KeySet().Select(k => (K)k));
    public Collection<V> Values() => new ArrayList<V>(raw.Values().Select(v => (V)v));
    public Set<Map.Entry<K, V>> EntrySet() => new LinkedHashSet<Map.Entry<K, V>>(raw.EntrySet().Select(e => (Map.Entry<K, V>)new AbstractMap.SimpleEntry<K, V>((K)e.GetKey(), (V)e.GetValue())));
    public override string ToString() => raw.ToString();
}

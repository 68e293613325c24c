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

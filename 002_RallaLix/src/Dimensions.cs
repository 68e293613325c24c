/*
 * Exposes fixed unit-conversion factors as static float properties; the engine object in _ref can
 * only be supplied through the internal constructor.
 */
using RallaLix.Java.Lang;
namespace RallaLix;


public class Dimensions {
    internal readonly object _ref;
    internal Dimensions(object reference, global::A.A.bab marker) {
        this._ref = reference;
    }
    public override string ToString() {
        return JObject.ToString(this._ref);
    }
    public override bool Equals(object? obj) {
        return obj is Dimensions x && object.Equals(_ref, x._ref);
    }
    public override int GetHashCode() {
        return JObject.HashCode(_ref);
    }
    private RallaLix.Engine.Dimensions Inner() {
        return (RallaLix.Engine.Dimensions)_ref;
    }
    public static float MM_PER_INCH { get { return 25.4f; } }
    public static float PIXELS_PER_POINT { get { return 1.35f; } }
    public static float POINTS_PER_INCH { get { return 72f; } }
    /// <summary>
    /// Equals POINTS_PER_INCH / MM_PER_INCH, that is 72 / 25.4 ≈ 2.8346, rounded to three decimals.
    /// </summary>
    public static float POINTS_PER_MM { get { return 2.835f; } }
}

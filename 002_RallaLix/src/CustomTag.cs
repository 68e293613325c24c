/*
 * Wraps an engine CustomTag and forwards every getter and setter to it through Inner, inside
 * global::A.A.bhb, so the size and inner code are stored only in the engine object.
 */
using RallaLix.Java.Lang;
namespace RallaLix;


public class CustomTag {
    internal readonly object _ref;
    internal CustomTag(object reference, global::A.A.bab marker) {
        this._ref = reference;
    }
    public override string ToString() {
        return JObject.ToString(this._ref);
    }
    public override bool Equals(object? obj) {
        return obj is CustomTag x && object.Equals(_ref, x._ref);
    }
    public override int GetHashCode() {
        return JObject.HashCode(_ref);
    }
    private RallaLix.Engine.CustomTag Inner() {
        return (RallaLix.Engine.CustomTag)_ref;
    }
    /// <summary>
    /// Unlike the internal constructor, this one creates its own engine object, so each new
    /// CustomTag starts from the engine's defaults.
    /// </summary>
    public CustomTag() : this((object)global::A.A.bhb(() => new RallaLix.Engine.CustomTag()), default) { }
    public bool IsEmptyTag() { return global::A.A.bhb(() => Inner().IsEmptyTag()); }
    /// <summary>
    /// The base argument is forwarded unchanged, as is the one GetWidth takes.
    /// </summary>
    public int GetHeight(int @base) { return global::A.A.bhb(() => Inner().GetHeight(@base)); }
    public int GetWidth(int @base) { return global::A.A.bhb(() => Inner().GetWidth(@base)); }
    public string GetInnerCode() { return global::A.A.bhb(() => Inner().GetInnerCode()); }
    public void SetHeight(int height) { global::A.A.bhb(() => Inner().SetHeight(height)); }
    public void SetInnerCode(string code) { global::A.A.bhb(() => Inner().SetInnerCode(code)); }
    public void SetWidth(int width) { global::A.A.bhb(() => Inner().SetWidth(width)); }
}

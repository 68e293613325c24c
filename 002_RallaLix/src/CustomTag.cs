using RallaLix.Java.Lang;
namespace RallaLix;


/// <summary>
/// Wrapper over an engine custom tag; each call is forwarded through the engine call helper.
/// </summary>
public class CustomTag {
    internal readonly object _ref;
    internal CustomTag(object reference, Lang.FactoryMarker marker) {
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
    public CustomTag() : this((object)Lang._call(() => new RallaLix.Engine.CustomTag()), default) { }
    public bool IsEmptyTag() { return Lang._call(() => Inner().IsEmptyTag()); }
    /// <summary>
    /// The size getters take a base value, and their result is computed by the engine from it.
    /// </summary>
    public int GetHeight(int @base) { return Lang._call(() => Inner().GetHeight(@base)); }
    public int GetWidth(int @base) { return Lang._call(() => Inner().GetWidth(@base)); }
    public string GetInnerCode() { return Lang._call(() => Inner().GetInnerCode()); }
    public void SetHeight(int height) { Lang._call(() => Inner().SetHeight(height)); }
    public void SetInnerCode(string code) { Lang._call(() => Inner().SetInnerCode(code)); }
    public void SetWidth(int width) { Lang._call(() => Inner().SetWidth(width)); }
}

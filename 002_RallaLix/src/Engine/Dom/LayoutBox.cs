using RallaLix.Java.Lang;
using RallaLix.Java.Util;


namespace RallaLix.Engine.Dom;

/// <summary>
/// One rectangle of element layout: 1-based page number, x/y of the top-left corner and
/// width/height, all in points.
/// </summary>
public sealed class LayoutBox {

    private readonly int page;
    private readonly float x;
    private readonly float y;
    private readonly float width;
    private readonly float height;

    public LayoutBox(int page, float x, float y, float width, float height) {
        this.page = page;
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    /// <summary>The 1-based page number.</summary>
    public int GetPage() {
        return this.page;
    }

    public float GetX() {
        return x;
    }

    public float GetY() {
        return y;
    }

    public float GetWidth() {
        return width;
    }

    public float GetHeight() {
        return height;
    }

    /// <summary>
    /// Uses the invariant root locale so the decimal separator is always a dot.
    /// </summary>
    public override string ToString() {
        return JString.Format(Locale.ROOT, "page %d: x=%.3f y=%.3f w=%.3f h=%.3f", this.page, x, y, width, height);
    }
}

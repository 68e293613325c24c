namespace RallaLix.Java.Math;

/// <summary>
/// Java RoundingMode, in Java's order.
/// </summary>
public enum RoundingMode
{
    UP,
    DOWN,
    CEILING,
    FLOOR,
    HALF_UP,
    HALF_DOWN,
    HALF_EVEN,
    UNNECESSARY
}

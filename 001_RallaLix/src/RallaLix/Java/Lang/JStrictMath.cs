using System;

namespace RallaLix.Java.Lang;

/// <summary>
/// Delegates straight to System.Math; this class has no separate strict floating-point path.
/// </summary>
public static class JStrictMath
{
    public static double Sqrt(double a) => Math.Sqrt(a);
    public static double Pow(double a, double b) => Math.Pow(a, b);
    public static double Floor(double a) => Math.Floor(a);
    public static double Ceil(double a) => Math.Ceiling(a);
}

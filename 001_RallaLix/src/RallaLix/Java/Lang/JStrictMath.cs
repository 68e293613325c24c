/*
 * Passes square root, power, floor and ceiling straight through to System.Math, with no extra
 * handling of special values.
 */
using System;

namespace RallaLix.Java.Lang;

public static class JStrictMath
{
    public static double Sqrt(double a) => System.Math.Sqrt(a);
    public static double Pow(double a, double b) => System.Math.Pow(a, b);
    public static double Floor(double a) => System.Math.Floor(a);
    public static double Ceil(double a) => System.Math.Ceiling(a);
}

namespace RallaLix.Java.Lang;

/// <summary>
/// Java's Math where it differs from System.Math: Abs wraps at the minimum value, Round rounds
/// half up and saturates, and the degree conversions use Java's constants.
/// </summary>
public static class JMath
{
    public static int Max(int a, int b) => System.Math.Max(a, b);
    public static long Max(long a, long b) => System.Math.Max(a, b);
    public static float Max(float a, float b) => System.Math.Max(a, b);
    public static double Max(double a, double b) => System.Math.Max(a, b);

    public static int Min(int a, int b) => System.Math.Min(a, b);
    public static long Min(long a, long b) => System.Math.Min(a, b);
    public static float Min(float a, float b) => System.Math.Min(a, b);
    public static double Min(double a, double b) => System.Math.Min(a, b);

    /// <summary>Abs(int.MinValue) is int.MinValue, as in Java; System.Math.Abs would throw.</summary>
    public static int Abs(int a) => a < 0 ? -a : a;
    public static long Abs(long a) => a < 0 ? -a : a;
    public static float Abs(float a) => System.Math.Abs(a);
    public static double Abs(double a) => System.Math.Abs(a);

    /// <summary>
    /// Half up (2.5 gives 3, -2.5 gives -2); NaN gives 0 and values beyond int saturate. The sum is
    /// taken in double, where it is exact for every float.
    /// </summary>
    public static int Round(float a) => JavaCast.ToInt(System.Math.Floor((double)a + 0.5));

    /// <summary>
    /// Half up, decided on the fraction, so 0.49999999999999994 gives 0; NaN gives 0 and values
    /// beyond long saturate.
    /// </summary>
    public static long Round(double a)
    {
        double floor = System.Math.Floor(a);
        return JavaCast.ToLong(a - floor >= 0.5 ? floor + 1 : floor);
    }

    /// <summary>The nearest integer value, ties to even.</summary>
    public static double Rint(double a) => System.Math.Round(a, System.MidpointRounding.ToEven);

    public static double Ceil(double a) => System.Math.Ceiling(a);
    public static double Floor(double a) => System.Math.Floor(a);
    public static double Sqrt(double a) => System.Math.Sqrt(a);
    public static double Pow(double a, double b) => System.Math.Pow(a, b);
    public static double Log(double a) => System.Math.Log(a);
    public static double Log1p(double x) => double.LogP1(x);
    public static double Sin(double a) => System.Math.Sin(a);
    public static double Cos(double a) => System.Math.Cos(a);
    public static double Tan(double a) => System.Math.Tan(a);
    public static double Atan(double a) => System.Math.Atan(a);
    public static double Atan2(double y, double x) => System.Math.Atan2(y, x);
    public static double Hypot(double x, double y) => double.Hypot(x, y);

    public static double ToRadians(double angdeg) => angdeg * 0.017453292519943295;
    public static double ToDegrees(double angrad) => angrad * 57.29577951308232;
}

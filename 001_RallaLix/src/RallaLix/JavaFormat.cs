using System;
using System.Globalization;

namespace RallaLix
{
    /*
     * Форматирование чисел Locale.ROOT в Java означает всегда точку в качестве десятичного разделителя, чтобы преобразования float/double pd4ml, наподобие f.append(v), не зависели от культуры выполняющегося хоста.
     */
    public static class JavaFormat
    {
        /// <summary>
        /// J2N gives Java's number text, so 1.0f becomes "1.0" where .NET would print "1".
        /// </summary>
        public static string Float(float value) => J2N.Numerics.Single.ToString(value, CultureInfo.InvariantCulture);

        public static string Double(double value) => J2N.Numerics.Double.ToString(value, CultureInfo.InvariantCulture);
    }
}

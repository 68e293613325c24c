/*
 * Converts between "#RRGGBB" strings and PDF color arrays. ToHex maps a gray, RGB or CMYK
 * component array to RGB and formats each channel as two uppercase hex digits through ToByte.
 * ToColorArray goes the other way through Parse and, when it succeeds, yields a three-component
 * RGB array, so gray and CMYK colors come back as RGB. Neither method keeps state.
 */
using System;

namespace RallaLix.Engine.Pdf.Xfdf.Internal
{
    using RallaLix.Engine.Pdf.Cos;

    /**
     * Conversions between XFDF-style "#RRGGBB" hex colors and PDF color arrays.
     */
    public sealed class ColorUtil
    {
        private ColorUtil()
        {
        }

        /**
         * @param color the color as a COS array (1, 3 or 4 components)
         * @return "#RRGGBB", or null if the array is absent or has an unknown arity
         */
        public static string ToHex(COSArray color)
        {
            // A null or empty array gives null instead of a formatted color.
            if (color == null || color.Size() == 0)
            {
                return null;
            }
            float[] components = color.ToFloatArray();
            float red;
            float green;
            float blue;
            // The component count selects the color space: 1 is gray, 3 is RGB and 4 is CMYK. Any
            // other count returns null.
            switch (components.Length)
            {
                case 1:
                    float gray = components[0];
                    red = gray;
                    green = gray;
                    blue = gray;
                    break;
                case 3:
                    red = components[0];
                    green = components[1];
                    blue = components[2];
                    break;
                case 4:
                    // Each inverted ink is scaled by the inverted black. For example, C=0, M=1,
                    // Y=1, K=0 gives red 1, green 0 and blue 0, which is "#FF0000".
                    red = (1 - components[0]) * (1 - components[3]);
                    green = (1 - components[1]) * (1 - components[3]);
                    blue = (1 - components[2]) * (1 - components[3]);
                    break;
                default:
                    return null;
            }
            // The ROOT locale keeps the output independent of the user's locale. %02X pads to two
            // digits, so a component of 0.05 becomes 13, written "0D".
            return Java.Lang.JString.Format(Java.Util.Locale.ROOT, "#%02X%02X%02X", 
                new object[]{ ToByte(red), ToByte(green), ToByte(blue) });
        }

        /**
         * @param hex "#RRGGBB" (the leading '#' is optional)
         * @return the color as a COS array with three RGB components, or null if the string does
         * not denote a color
         */
        public static COSArray ToColorArray(string hex)
        {
            float[] components = Parse(hex);
            if (components == null)
            {
                return null;
            }
            COSArray array = new COSArray();
            array.Add(new COSFloat(components[0]));
            array.Add(new COSFloat(components[1]));
            array.Add(new COSFloat(components[2]));
            return array;
        }

        /// <summary>
        /// Returns the three channels as fractions in 0..1. It returns null when the string is
        /// null, is not six characters after trimming and dropping one leading '#', or does not
        /// parse as hex. For example, " #ff8000" gives 1.0, about 0.502 and 0.0.
        /// </summary>
        private static float[] Parse(string hex)
        {
            if (hex == null)
            {
                return null;
            }
            string s = Java.Lang.JString.Trim(hex);
            if (Java.Lang.JString.StartsWith(s, "#"))
            {
                s = Java.Lang.JString.Substring(s, 1);
            }
            if (Java.Lang.JString.Length(s) != 6)
            {
                return null;
            }
            try
            {
                int r = Java.Lang.JInteger.ParseInt(Java.Lang.JString.Substring(s, 0, 2), 16);
                int g = Java.Lang.JInteger.ParseInt(Java.Lang.JString.Substring(s, 2, 4), 16);
                int b = Java.Lang.JInteger.ParseInt(Java.Lang.JString.Substring(s, 4, 6), 16);
                return new float[]{ r / 255.0f, g / 255.0f, b / 255.0f };
            }
            catch (Java.Lang.NumberFormatException)
            {
                return null;
            }
        }

        private static int ToByte(float value)
        {
            // Scales 0..1 to 0..255 and rounds, then clamps the result. An out-of-range component
            // such as 1.2 (306) ends at 255, and negatives end at 0.
            int b = Java.Lang.JMath.Round(value * 255);
            return Java.Lang.JMath.Max(0, Java.Lang.JMath.Min(255, b));
        }
    }
}

using RallaLix.Java.Lang;

namespace RallaLix.Engine.Util
{
    /// <summary>Base64 coding of byte arrays (RFC 4648, standard alphabet).</summary>
    public class Base64
    {
        public static string EncodeBytes(sbyte[] source)
        {
            return System.Convert.ToBase64String((byte[])(object)source);
        }

        /// <summary>
        /// Decodes Base64 text; white space is skipped and missing padding is added. Text that is
        /// no Base64 gives null, reported at the LOG_WARN level of debugLevel.
        /// </summary>
        public static sbyte[] Decode(string s, int debugLevel)
        {
            System.Text.StringBuilder clean = new System.Text.StringBuilder(JString.Length(s));
            foreach (char c in s)
            {
                if (!char.IsWhiteSpace(c))
                {
                    clean.Append(c);
                }
            }
            while (clean.Length % 4 != 0)
            {
                clean.Append('=');
            }
            try
            {
                return (sbyte[])(object)System.Convert.FromBase64String(clean.ToString());
            }
            catch (System.FormatException e)
            {
                Base.PrintLog(Base.LOG_WARN, debugLevel, "Base64", e.Message);
                return null;
            }
        }
    }
}

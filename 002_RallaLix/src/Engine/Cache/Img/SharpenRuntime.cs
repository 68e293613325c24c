namespace Sharpen
{
    /// <summary>Helpers that code converted from Java calls.</summary>
    public static class Runtime
    {
        /// <summary>Decodes UTF-8 bytes.</summary>
        public static string GetStringForBytes(byte[] bytes)
        {
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }
}

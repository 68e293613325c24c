using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Fonts
{
    /// <summary>Converts WOFF 1.0 fonts to plain SFNT (TrueType/OpenType) fonts.</summary>
    public class WoffConverter
    {
        /// <exception cref="InvalidWoffException">if the input is not a readable WOFF 1.0 font</exception>
        public static sbyte[] Convert(sbyte[] input)
        {
            if (!WoffDecoder.IsWoff1(input))
            {
                throw new InvalidWoffException("Not a WOFF 1.0 font");
            }
            try
            {
                return WoffDecoder.ToSfnt(input);
            }
            catch (IllegalArgumentException e)
            {
                throw new InvalidWoffException(JThrowable.GetMessage(e));
            }
        }
    }
}

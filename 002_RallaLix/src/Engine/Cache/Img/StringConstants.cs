namespace RallaLix.Engine.Cache.Img
{
    /// <summary>PNG chunk types and the pieces of the PDF image dictionary that PngParser writes.</summary>
    public static class StringConstants
    {
        /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
        private static string[] slots;

        public const string IHDR = "IHDR";
        public const string IDAT = "IDAT";
        public const string iCCP = "iCCP";
        public const string PLTE = "PLTE";
        public const string tRNS = "tRNS";
        public const string gAMA = "gAMA";
        public const string cHRM = "cHRM";
        public const string bKGD = "bKGD";
        public const string sRGB = "sRGB";
        public const string IEND = "IEND";

        /// <summary>PDF color space names, without the leading slash.</summary>
        public const string ColorSpace_DeviceRGB = "DeviceRGB";
        public const string ColorSpace_DeviceGray = "DeviceGray";

        /// <summary>Ends each entry that takes a value.</summary>
        public static string XObject_Column => slots[0];
        public static string XObject_Subtype_Image => slots[1];
        public static string XObject_ColorSpace => slots[2];
        public const string XObject_BitsPerComponent = "/BitsPerComponent ";
        public const string XObject_Length = "/Length ";
        public const string XObject_Height = "/Height ";
        public const string XObject_Width = "/Width ";
        public const string XObject_Filter_FlateDecode = "/Filter /FlateDecode\n";
        public static string XObject_DecodeParms_Predictor_15 => slots[3];
        public static string XObject_DecodeParms_Colors => slots[4];
        public const string XObject_DecodeParms_Columns = "/Columns ";
        public static string XObject_DecodeParms_Colors_End => slots[5];
        public static string XObject_DecodeParms_Params_End => slots[6];
        public const string XObject_Image_ColorSpace = "/ColorSpace /";
    }
}

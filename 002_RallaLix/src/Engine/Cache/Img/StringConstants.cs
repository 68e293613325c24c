namespace RallaLix.Engine.Cache.Img
{
    /// <summary>PNG chunk types and the pieces of the PDF image dictionary that PngParser writes.</summary>
    public static class StringConstants
    {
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
        public const string XObject_Column = "\n";
        public const string XObject_Subtype_Image = "/Type /XObject /Subtype /Image\n";
        /// <summary>Empty: the color space entry (XObject_Image_ColorSpace) closes the header.</summary>
        public const string XObject_ColorSpace = "";
        public const string XObject_BitsPerComponent = "/BitsPerComponent ";
        public const string XObject_Length = "/Length ";
        public const string XObject_Height = "/Height ";
        public const string XObject_Width = "/Width ";
        public const string XObject_Filter_FlateDecode = "/Filter /FlateDecode\n";
        public const string XObject_DecodeParms_Predictor_15 = "/DecodeParms << /Predictor 15 /BitsPerComponent ";
        /// <summary>Empty: the Colors entry (XObject_DecodeParms_Colors_End) follows the Columns entry.</summary>
        public const string XObject_DecodeParms_Colors = "";
        public const string XObject_DecodeParms_Columns = "/Columns ";
        public const string XObject_DecodeParms_Colors_End = "/Colors ";
        public const string XObject_DecodeParms_Params_End = ">>\n";
        public const string XObject_Image_ColorSpace = "/ColorSpace /";
    }
}

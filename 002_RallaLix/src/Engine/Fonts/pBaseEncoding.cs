namespace RallaLix.Engine.Fonts
{
    /// <summary>Names of the PDF base encodings.</summary>
    public static class pBaseEncoding
    {
        public const string fieldNameWinAnsiEncoding = "WinAnsiEncoding";
    }
}

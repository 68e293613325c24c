using RallaLix.Engine.Pdf.Parser.Obj;

namespace RallaLix.Engine.Pdf.Parser
{
    /// <summary>
    /// The linearization parameter dictionary at the start of a linearized file (PDF 32000-1,
    /// Annex F). For a file that is not linearized every value is 0.
    /// </summary>
    public sealed class Linearization
    {
        private readonly int length;
        private readonly int mainXRefEntriesOffset;

        /// <summary>
        /// Reads the first object of the stream; the stream is left at its start.
        /// </summary>
        public Linearization(Stream.Stream stream, Objects xref)
        {
            stream.Reset();
            try
            {
                Parser parser = new Parser(new Lexer(stream), false, xref);
                Obj.Obj num = parser.GetObj();
                Obj.Obj gen = parser.GetObj();
                Obj.Obj obj = parser.GetObj();
                Obj.Obj dict = parser.GetObj();
                if (num is Int && gen is Int && Parser.XisCmd(obj, "obj") && dict is Dict)
                {
                    PdfObject linearized = ((Dict)dict).Get("Linearized");
                    if (linearized is Number && ((Number)linearized).GetValue() > 0)
                    {
                        length = ((Dict)dict).GetInt("L");
                        mainXRefEntriesOffset = ((Dict)dict).GetInt("T");
                    }
                }
            }
            finally
            {
                stream.Reset();
            }
        }

        /// <summary>The file length that the dictionary records (/L).</summary>
        public int GetLength()
        {
            return length;
        }

        /// <summary>The offset of the first entry of the main cross-reference table (/T).</summary>
        public int GetMainXRefEntriesOffset()
        {
            return mainXRefEntriesOffset;
        }
    }
}

namespace RallaLix.Engine.Fonts.Kerning
{
    /// <summary>A run of glyph ids, start to end inclusive, that a class definition puts in one class.</summary>
    public class ClassRange
    {
        public int start;

        public int end;

        public int classVal;

        public ClassRange(int start, int end, int classVal)
        {
            this.start = start;
            this.end = end;
            this.classVal = classVal;
        }
    }
}

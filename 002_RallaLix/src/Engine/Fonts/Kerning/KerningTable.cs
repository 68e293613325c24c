using RallaLix.Engine.Util;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts.Kerning
{
    /// <summary>
    /// One kerning subtable of a TrueType font. This base reads a 'kern' format 0 subtable; the
    /// GPOS pair adjustment subtables extend it.
    /// </summary>
    public class KerningTable
    {
        protected internal KerningData kerningData;

        /// <summary>Whether the values adjust the horizontal advance.</summary>
        public bool horizontal;

        public PairData pairs;

        /// <summary>The glyph ids the subtable covers, in coverage index order.</summary>
        protected internal ArrayList<int?> coverageArray;

        public KerningTable(KerningData kerningData)
        {
            this.kerningData = kerningData;
        }

        /// <returns>the rank of the subtable when several give a value for one pair (lowest first)</returns>
        public virtual int SortWeight()
        {
            return 0;
        }

        /// <summary>Reads the body of the subtable; data stands after its header.</summary>
        /// <param name="version">the version of the 'kern' table, or the format of a GPOS subtable</param>
        public virtual void Read(TrueType ttf, BytesReader data, int version)
        {
            pairs = new PairData(this);
            pairs.Read(data);
        }

        /// <summary>
        /// Reads the value of a pair that was not read ahead; force reads all of them into pairs.
        /// </summary>
        public virtual int ReadValue(BytesReader data, int left, int right, bool force)
        {
            return 0;
        }
    }
}

using RallaLix.Engine.Util;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts.Kerning
{
    /// <summary>
    /// The kerning pairs of one subtable, keyed by left glyph id &lt;&lt; 16 | right glyph id. This
    /// base holds the pair list of a 'kern' format 0 subtable.
    /// </summary>
    public class PairData
    {
        protected internal readonly KerningTable owner;

        private readonly HashMap<long?, int?> pairs = new HashMap<long?, int?>();

        public PairData(KerningTable owner)
        {
            this.owner = owner;
        }

        /// <summary>Reads a format 0 pair list: its count, three search fields, then left, right, value.</summary>
        public virtual void Read(BytesReader data)
        {
            int count = data.ReadUnsignedShort();
            data.SkipBytes(6);
            for (int i = 0; i < count; i++)
            {
                int left = data.ReadUnsignedShort();
                int right = data.ReadUnsignedShort();
                int value = data.ReadShort();
                if (value != 0)
                {
                    Add(left, right, value);
                }
            }
        }

        public virtual void Add(int left, int right, int value)
        {
            pairs.Put((long)left << 16 | (long)right, value);
        }

        public virtual int GetKerning(int left, int right)
        {
            int? value = pairs.Get((long)left << 16 | (long)right);
            return value.HasValue ? value.Value : 0;
        }

        public virtual HashMap<long?, int?> GetAllPairs()
        {
            return pairs;
        }
    }
}

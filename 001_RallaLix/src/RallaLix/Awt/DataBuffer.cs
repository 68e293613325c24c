/*
 * Abstract indexed pixel store with an int-array implementation. The size given to DataBufferInt
 * is stored as passed and is not compared with the array length; only the array length bounds
 * GetElem and SetElem.
 */
namespace RallaLix.Awt
{
    public abstract class DataBuffer
    {
        public const int TYPE_BYTE = 0;
        public const int TYPE_INT = 3;
        protected int size;
        public abstract int GetElem(int i);
        public abstract void SetElem(int i, int val);
        public int GetSize()
        {
            return size;
        }
    }
    public sealed class DataBufferInt : global::RallaLix.Awt.DataBuffer
    {
        private readonly int[] data;
        public DataBufferInt(int size) : this(new int[size], size)
        {
        }
        public DataBufferInt(int[] dataArray, int size)
        {
            data = dataArray;
            this.size = size;
        }
        public int[] GetData()
        {
            return data;
        }
        public override int GetElem(int i)
        {
            return data[i];
        }
        public override void SetElem(int i, int val)
        {
            data[i] = val;
        }
    }
}

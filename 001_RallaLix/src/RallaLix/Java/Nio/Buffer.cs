namespace RallaLix.Java.Nio
{
    /// <summary>
    /// Java Buffer: the capacity, limit, position and mark that the typed buffers share, with
    /// 0 &lt;= position &lt;= limit &lt;= capacity. A mark of -1 means none is set.
    /// </summary>
    public abstract class Buffer
    {
        protected int mark = -1;
        protected int position;
        protected int limit;
        protected readonly int capacity;

        protected Buffer(int capacity, int limit, int position)
        {
            this.capacity = capacity;
            this.limit = limit;
            this.position = position;
        }

        public int Remaining() => limit - position;

        public abstract bool IsReadOnly();

        public abstract bool IsDirect();

        public abstract bool HasArray();
    }
}

namespace RallaLix.Engine.Util;

/// <summary>
/// LRUMap enhanced to allow adding up memory consumed by the items kept in the map
/// when cache clearing is focused on available memory.
/// </summary>
public class LRUMapExt : LRUMap
{
    protected internal long maxVolume;

    protected internal long currentVolume;

    /// <summary>
    /// Constructs LRUMap with default size and no memory limit.
    /// </summary>
    public LRUMapExt() : this(100, -1L) { }

    /// <summary>
    /// Constructs LRUMap and sets no memory limit.
    /// </summary>
    public LRUMapExt(int size) : base(size)
    {
        // A maxVolume of -1 means no memory limit; only the entry count then bounds this map.
        this.maxVolume = -1L;
        this.currentVolume = 0L;
    }

    /// <summary>
    /// Constructs LRUMap and sets a max memory volume.
    /// </summary>
    public LRUMapExt(int size, long volume) : base(size)
    {
        this.maxVolume = -1L;
        this.currentVolume = 0L;
        this.maxVolume = volume;
    }

    /// <summary>
    /// Sets the current volume of items cached in this map.
    /// </summary>
    public virtual void UpdateCurrentVolume(long vol)
    {
        // Overwrites the running total rather than adding to it.
        this.currentVolume = vol;
    }

    public override bool Equals(object? o)
    {
        return base.Equals(o);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

namespace RallaLix.Icu.Text;

/// <summary>
/// ICU4J <c>BidiRun</c> analog: a logical range [start, limit) whose characters share one
/// embedding level.
/// </summary>
public sealed class BidiRun
{
    private readonly int start;
    private readonly int limit;
    private readonly sbyte level;

    internal BidiRun(int start, int limit, sbyte level)
    {
        this.start = start;
        this.limit = limit;
        this.level = level;
    }

    public int GetStart() => start;

    public int GetLimit() => limit;

    public sbyte GetEmbeddingLevel() => level;
}

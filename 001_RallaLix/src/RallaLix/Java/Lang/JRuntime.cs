/*
 * A single shared instance reports processor count and memory from GC figures; total and max both
 * give the GC's available bytes.
 */
namespace RallaLix.Java.Lang;

using System;

/// <summary>
/// A .NET port of <c>java.lang.Runtime</c>.
/// </summary>
public sealed class JRuntime
{
    private static readonly JRuntime S_INSTANCE = new();
    public static JRuntime GetRuntime() => S_INSTANCE;

    public long TotalMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

    /// <summary>
    /// Available bytes minus the managed heap size, clamped at 0.
    /// </summary>
    public long FreeMemory() =>
        System.Math.Max(0, GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - GC.GetTotalMemory(false));

    public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

    public int AvailableProcessors() => Environment.ProcessorCount;
}

namespace RallaLix.Java.Nio.File
{
    /// <summary>Java StandardCopyOption.</summary>
    public enum StandardCopyOption
    {
        REPLACE_EXISTING,
        ATOMIC_MOVE
    }
}

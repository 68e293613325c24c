namespace RallaLix.Java.Lang;

/// <summary>Java's Comparable: the natural ordering of a type.</summary>
public interface Comparable<in T>
{
    int CompareTo(T o);
}

/// <summary>Java's Runnable.</summary>
public interface Runnable
{
    void Run();
}

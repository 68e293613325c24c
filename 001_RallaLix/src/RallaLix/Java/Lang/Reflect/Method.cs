using System.Reflection;

namespace RallaLix.Java.Lang.Reflect;

/// <summary>
/// JDK <c>java.lang.reflect.Method</c> mirror over a .NET <see cref="System.Reflection.MethodInfo"/>.
/// Unlike raw .NET reflection, <see cref="Invoke"/> wraps a thrown target exception in
/// <see cref="InvocationTargetException"/>.
/// </summary>
public sealed class Method
{
    private readonly MethodInfo info;

    internal Method(MethodInfo info)
    {
        this.info = info;
    }

    public string GetName() => info.Name;

    public object? Invoke(object? obj, params object?[]? args)
    {
        try
        {
            // The receiver is dropped for static methods, so callers may pass any object or null.
            return info.Invoke(info.IsStatic ? null : obj, args);
        }
        catch (TargetInvocationException e)
        {
            // Throw InvocationTargetException (chained from the target's exception)
            // rather than leaking the reflection wrapper.
            throw new InvocationTargetException(e.InnerException);
        }
    }

    /// <summary>
    /// A no-op; reflection here needs no access override.
    /// </summary>
    public void SetAccessible(bool flag)
    {
    }

    public override string ToString() => info.ToString()!;
}

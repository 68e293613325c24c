using System.Reflection;

namespace RallaLix.Java.Lang.Reflect;

/// <summary>
/// JDK <c>java.lang.reflect.Constructor</c> mirror over a .NET
/// <see cref="System.Reflection.ConstructorInfo"/>. <see cref="NewInstance"/> wraps a thrown
/// target exception in <see cref="InvocationTargetException"/>.
/// </summary>
public sealed class Constructor
{
    private readonly ConstructorInfo info;

    internal Constructor(ConstructorInfo info)
    {
        this.info = info;
    }

    /// <summary>
    /// A null or wrongly sized argument array surfaces as a reflection exception, not
    /// InvocationTargetException.
    /// </summary>
    public object? NewInstance(params object?[]? args)
    {
        try
        {
            // Only exceptions thrown inside the constructor body arrive as
            // TargetInvocationException.
            return info.Invoke(args);
        }
        catch (TargetInvocationException e)
        {
            // Wrap the constructor's exception rather than leaking the reflection wrapper.
            throw new InvocationTargetException(e.InnerException);
        }
    }

    public void SetAccessible(bool flag)
    {
    }
}

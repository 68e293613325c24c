/*
 * Java-style reflective field access over a FieldInfo, with modifiers reported as Modifier bit
 * flags.
 */
using System;
using System.Reflection;

namespace RallaLix.Java.Lang.Reflect;

/// <summary>
/// JDK <c>java.lang.reflect.Field</c> mirror over a .NET <see cref="System.Reflection.FieldInfo"/>.
/// Exposes the JDK-named members (getName/getType/getDeclaringClass/getModifiers/
/// get/set/setAccessible).
/// </summary>
public sealed class Field
{
    private readonly FieldInfo info;

    internal Field(FieldInfo info)
    {
        this.info = info;
    }

    public string GetName() => info.Name;

    public Type GetType() => info.FieldType;

    public Type GetDeclaringClass() => info.DeclaringType!;

    public int GetModifiers()
    {
        // Only public, private and protected map to a bit; any other accessibility, such as
        // internal, contributes none.
        int m = info.IsPublic ? Modifier.PUBLIC : (info.IsPrivate ? Modifier.PRIVATE : (info.IsFamily ? Modifier.PROTECTED : 0));

        if (info.IsStatic)
        {
            m |= Modifier.STATIC;
        }

        // Both readonly and const fields count as FINAL.
        if (info.IsInitOnly || info.IsLiteral)
        {
            m |= Modifier.FINAL;
        }

        return m;
    }

    /// <summary>
    /// A static field ignores obj; an instance field with a null obj throws NullReferenceException
    /// before reflection runs.
    /// </summary>
    public object? Get(object? obj) => info.GetValue(info.IsStatic ? null : (obj ?? throw new NullReferenceException()));

    /// <summary>
    /// Convert widens or narrows other numeric types, whereas GetBoolean's cast accepts only a
    /// boxed bool.
    /// </summary>
    public int GetInt(object? obj) => Convert.ToInt32(Get(obj));

    public float GetFloat(object? obj) => Convert.ToSingle(Get(obj));

    public bool GetBoolean(object? obj) => (bool)Get(obj)!;

    public void Set(object? obj, object? value) => info.SetValue(info.IsStatic ? null : obj, value);

    public void SetAccessible(bool flag)
    {
    }

    public bool TrySetAccessible() => true;

    public override string ToString() => info.ToString()!;
}

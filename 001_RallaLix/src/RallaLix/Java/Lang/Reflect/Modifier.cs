/*
 * Bit flags combined with OR, as Field.GetModifiers does, and tested with AND. A public static
 * readonly field gives 0x0001 | 0x0008 | 0x0010 = 0x0019, for which IsPublic, IsStatic and IsFinal
 * are true.
 */
namespace RallaLix.Java.Lang.Reflect;

/// <summary>
/// JDK <c>java.lang.reflect.Modifier</c> analog: classifies <see cref="Field"/>/<see cref="Method"/>
/// mirror modifier ints.
/// </summary>
public static class Modifier
{
    public const int PUBLIC = 0x0001;
    public const int PRIVATE = 0x0002;
    public const int PROTECTED = 0x0004;
    public const int STATIC = 0x0008;
    public const int FINAL = 0x0010;
    public const int ABSTRACT = 0x0400;

    public static bool IsPublic(int m) => (m & PUBLIC) != 0;

    public static bool IsPrivate(int m) => (m & PRIVATE) != 0;

    public static bool IsProtected(int m) => (m & PROTECTED) != 0;

    public static bool IsStatic(int m) => (m & STATIC) != 0;

    public static bool IsFinal(int m) => (m & FINAL) != 0;

    public static bool IsAbstract(int m) => (m & ABSTRACT) != 0;
}

/*
 * Java-style reflection over .NET Type: member lookups wrap results in Field, Method and
 * Constructor and throw Java exceptions where reflection returns null, packages come from
 * lowercased namespaces, and ForName maps dotted Java class names to .NET type names before
 * searching loaded assemblies.
 */
using System.Reflection;
using RallaLix.Java.Lang.Reflect;
using RallaLix.Java.Io;

namespace RallaLix.Java.Lang;

public static class JClass
{

    /// <summary>
    /// Every visibility, instance and static, but nothing inherited.
    /// </summary>
    private const BindingFlags DECLARED_ALL =
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
    /// <summary>
    /// Skips names containing '&lt;', such as auto-property backing fields.
    /// </summary>
    public static Field[] GetDeclaredFields(Type t) =>
        t.GetFields(DECLARED_ALL)
            .Where(c => !c.Name.Contains('<'))
            .Select(c => new Field(c))
            .ToArray();
    public static Field[] GetFields(Type t) =>
        t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Select(c => new Field(c))
            .ToArray();
    public static Field GetField(Type t, string name) =>
        t.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            is { } fi ? new Field(fi) : throw new NoSuchFieldException(name);
    public static Field GetDeclaredField(Type t, string name) =>
        t.GetField(name, DECLARED_ALL)
            is { } fi ? new Field(fi) : throw new NoSuchFieldException(name);
    /// <summary>
    /// Tries the name with its first letter uppercased, so "getName" finds GetName, then the name
    /// as given; only public methods match, and a null type list matches the parameterless
    /// overload.
    /// </summary>
    public static Method GetMethod(Type t, string name, params Type[] parameterTypes) =>
        (t.GetMethod(name.Length > 0 ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, parameterTypes ?? [])
         ?? t.GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, parameterTypes ?? []))
            is { } mi ? new Method(mi) : throw new NoSuchMethodException($"{t.FullName}.{name}");
    public static Constructor GetConstructor(Type t, params Type[] parameterTypes) =>
        t.GetConstructor(parameterTypes ?? []) is { } ci
            ? new Constructor(ci)
            : throw new NoSuchMethodException($"{t.FullName}.<init>()");
    /// <summary>
    /// Also finds non-public constructors.
    /// </summary>
    public static Constructor GetDeclaredConstructor(Type t, params Type[] parameterTypes) =>
        t.GetConstructor(
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
            parameterTypes ?? []) is { } ci
            ? new Constructor(ci)
            : throw new NoSuchMethodException($"{t.FullName}.<init>()");
    /// <summary>
    /// Abstract plus sealed (a static class) gives 24 and is tested first, because otherwise it
    /// would fall into the abstract branch and get 0x400; public types also set 1.
    /// </summary>
    public static int GetModifiers(Type t)
    {
        var m = (t.IsPublic || t.IsNestedPublic) ? 1 : 0;
        if (t.IsAbstract && t.IsSealed) m |= 24;
        else if (t.IsAbstract) m |= 0x400;
        else if (t.IsSealed) m |= 16;
        return m;
    }
    public static Package GetPackage(Type t)
    {
        return new Package(Normalize(t.Namespace ?? ""));
    }

    /// <summary>
    /// ViewerCore and its sub-namespaces are rebased on Viewer with the tail lowercased, e.g.
    /// ViewerCore + ".Parser" gives Viewer + ".parser"; other namespaces are only lowercased.
    /// </summary>
    private static string Normalize(string ns)
    {
        if (ns == JavaPackages.ViewerCore ||
            ns.StartsWith(JavaPackages.ViewerCore + ".", StringComparison.Ordinal))
            return JavaPackages.Viewer + ns[JavaPackages.ViewerCore.Length..].ToLowerInvariant();
        return ns.ToLowerInvariant();
    }
    /// <summary>
    /// For prefixed names, the parts after the first two and before the first capitalized part are
    /// title-cased onto ViewerCore, and '$' becomes '+', the nested-type separator: [p0, p1, x, y,
    /// Outer$Inner] gives ViewerCore + ".X.Y.Outer+Inner".
    /// </summary>
    public static Type ForName(string className)
    {
        var name = className;
        if (name.StartsWith("org.verapdf", StringComparison.Ordinal))
        {
            var parts = name.Split('.');
            var i = Array.FindIndex(parts, c => c.Length > 0 && char.IsUpper(c[0]));
            if (i > 0)
            {
                var rd = parts.Skip(2).Take(i - 2).Select(c => char.ToUpperInvariant(c[0]) + c.Substring(1));
                name = string.Join(".", new[] { JavaPackages.ViewerCore }.Concat(rd)) + "." + string.Join(".", parts.Skip(i)).Replace('$', '+');
            }
        }
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
        {
            var t = a.GetType(name, throwOnError: false);
            if (t != null)
            {
                // Runs the static constructor so the returned type is already initialized.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                return t;
            }
        }
        throw new ClassNotFoundException(className);
    }
    /// <summary>
    /// initialize and loader are ignored.
    /// </summary>
    public static Type ForName(string className, bool initialize, object loader) => ForName(className);
    public static string GetName(Type t) => t.FullName!;
    public static string GetSimpleName(Type t) => t.Name;
    public static bool IsInstance(Type t, object? o) => o is not null && t.IsInstanceOfType(o);
    public static bool IsAssignableFrom(Type t, Type other) => t.IsAssignableFrom(other);
    public static bool IsArray(Type t) => t.IsArray;
    public static bool IsInterface(Type t) => t.IsInterface;
    public static bool IsEnum(Type t) => t.IsEnum;
    public static Type? GetSuperclass(Type t) => t.BaseType;
    /// <summary>
    /// Null passes; a non-instance throws.
    /// </summary>
    public static object? Cast(Type t, object? o)
    {
        if (o is not null && !t.IsInstanceOfType(o)) throw new InvalidCastException();
        return o;
    }
    public static RallaLix.Java.Io.InputStream? GetResourceAsStream(Type t, string name)
        => Resources.Open(t, name);
    public static object? NewInstance(Type t) => Activator.CreateInstance(t);
    public static ClassLoader GetClassLoader(Type t) => ClassLoader.Default;
    /// <summary>
    /// Returns the runtime type of the Type object, not t.
    /// </summary>
    public static Type GetType(Type t) => t.GetType(); // Class.class

    /// <summary>
    /// Null for non-enums; values follow Enum.GetValues order, sorted by underlying value.
    /// </summary>
    public static object?[]? GetEnumConstants(Type t)
    {
        if (!t.IsEnum) return null;
        return Enum.GetValues(t).Cast<object?>().ToArray();
    }
}

using RallaLix.Java.Net;
using RallaLix.Java.Util;

namespace RallaLix.Java.Lang;

/// <summary>
/// Java's ClassLoader over the loaded assemblies: classes are found as JClass.ForName finds them,
/// resources as files under the application directory.
/// </summary>
public class ClassLoader
{
    public static readonly ClassLoader Default = new ClassLoader();

    public Type LoadClass(string name) => JClass.ForName(name);

    /// <summary>The file URL of a resource path (relative to the resource root), or null.</summary>
    public URL GetResource(string name)
    {
        var file = Path.Combine(AppContext.BaseDirectory, name.Replace('/', Path.DirectorySeparatorChar));
        // Paths containing ".." are never looked up, as in Resources.Open.
        return !name.Contains("..") && File.Exists(file) ? new URL(new Uri(file).AbsoluteUri) : null;
    }

    public Enumeration<URL> GetResources(string name)
    {
        var found = new ArrayList<URL>();
        var url = GetResource(name);
        if (url != null)
            found.Add(url);
        return Collections.Enumeration(found);
    }
}

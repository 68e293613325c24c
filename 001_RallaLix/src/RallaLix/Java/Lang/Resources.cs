/*
 * Opens resources by name, first from assembly manifest resources under "resources/", then from
 * files beside the application, returning null when neither exists.
 */
namespace RallaLix.Java.Lang;

public static class Resources
{
    public static Stream? Find(string name)
    {
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.IsDynamic) continue;
            // Backslashes are normalized so names match the slash form; the first match wins.
            foreach (var r in asm.GetManifestResourceNames())
                if (r.Replace('\\', '/') == name)
                    return asm.GetManifestResourceStream(r);
        }
        return null;
    }

    public static RallaLix.Java.Io.InputStream? Open(Type relativeTo, string name)
    {
        // A leading '/' makes the name absolute; other names are placed under the package path of
        // relativeTo.
        var path = name.StartsWith('/')
            ? name[1..]
            : JClass.GetPackage(relativeTo).GetName().Replace('.', '/') + "/" + name;

        var s = Find("resources/" + path);

        if (s == null)
        {
            // anything on disk
            var file = Path.Combine(AppContext.BaseDirectory, path.Replace('/', Path.DirectorySeparatorChar));
            // Paths containing ".." are not opened from disk.
            if (!path.Contains("..") && File.Exists(file)) s = File.OpenRead(file);
        }

        return s == null ? null : new RallaLix.Java.Io.InputStreamFromStream(s);
    }
}

namespace RallaLix.Java.Lang;

/// <summary>Marker for exceptions whose Java message is always null.</summary>
public interface JavaMessageless
{
}

/// <summary>
/// The Java package of the viewer classes and the .NET namespace they are ported to, used by
/// JClass to map class and package names between the two.
/// </summary>
internal static class JavaPackages
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    internal const string Viewer = "org.verapdf";
    internal static string ViewerCore => slots[0];
}

/// <summary>Character constants named by their code.</summary>
public static class JavaConstants
{
    public const char Char10 = '\n';
}

/*
 * Java Throwable calls over .NET exceptions: the cause is InnerException, and JavaMessageless
 * exceptions report a null message.
 */
namespace RallaLix.Java.Lang;

public static class JThrowable
{
    public static string? GetMessage(Exception e) => e is JavaMessageless ? null : e.Message;
    public static string? GetLocalizedMessage(Exception e) => GetMessage(e);
    public static Exception? GetCause(Exception e) => e.InnerException;

    /// <summary>
    /// A null cause gives null; otherwise the cause's ToString form.
    /// </summary>
    public static string? MessageOf(Exception? cause) => cause != null ? ToString(cause) : null;

    /// <summary>
    /// Gives the full type name, plus ": " and the message when there is one.
    /// </summary>
    public static string ToString(Exception e)
    {
        var n = e.GetType().FullName!;
        var m = GetMessage(e);
        return m == null ? n : n + ": " + m;
    }
    public static void PrintStackTrace(Exception e) => Console.Error.WriteLine(e);
    public static void PrintStackTrace(Exception e, RallaLix.Java.Io.PrintStream s) => s.Println(e.ToString());
    public static void PrintStackTrace(Exception e, RallaLix.Java.Io.PrintWriter s) => s.Println(e.ToString());
    /// <summary>
    /// One string per stack trace line; no trace yields a single empty string.
    /// </summary>
    public static object?[] GetStackTrace(Exception e) => (e.StackTrace ?? "").Split('\n').Cast<object?>().ToArray();

    public static void AddSuppressed(Exception e, Exception suppressed) { /* .NET has no suppressed ex */ }
    public static Exception InitCause(Exception e, Exception cause) => e;
    public static Exception FillInStackTrace(Exception e) => e;
}

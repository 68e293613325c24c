/*
 * Captures standard-error output written by one given thread, or by threads whose name contains a
 * fixed marker, into a StringBuilder. Bytes from other threads go to the original stream. Redirect
 * installs a PrintStreamRedirector over a new instance as the process error stream and returns
 * that instance. Finish must then be called with it to reinstall the original stream and collect
 * the text, so the buffer and original stream are carried between the two calls by the instance.
 */
namespace RallaLix.Engine.Css.Util
{
  using System;
  using System.Runtime.CompilerServices;
  using RallaLix.Java.Io;
  using RallaLix.Java.Lang;
  public class StderrRedirector : OutputStream
  {
    private const string toBeIgnored = "";
    private const string propertyName = "pd4ml.enable.stderr.redirects";
    private global::RallaLix.Java.Lang.StringBuilder sb;
    private global::System.Threading.Thread ourThread;
    private global::RallaLix.Java.Io.PrintStream originalStderr;
    private static bool isEnabled;
    /// <summary>
    /// A distinct subclass that Redirect checks for, so an already redirected stream is not wrapped
    /// again.
    /// </summary>
    public class PrintStreamRedirector : PrintStream
    {
      public PrintStreamRedirector(global::RallaLix.Java.Io.OutputStream os) : base(os)
      {
      }

      public PrintStreamRedirector(global::RallaLix.Java.Io.OutputStream os, bool autoFlush, string encoding) : base(os, autoFlush, encoding)
      {
      }
    }

    static StderrRedirector()
    {
      try
      {
        // The property's default is the same string it is compared with, so an unset property
        // yields false and any other value yields true.
        isEnabled = !JString.EqualsIgnoreCase(global::baa.bgq.CF(), JSystem.GetProperty(global::baa.bgq.BEB(), global::baa.bgq.CF()));
      }
      catch (Exception)
      {
        // Any failure while reading the property leaves the flag false.
        isEnabled = false;
      }
    }

    public StderrRedirector(System.Threading.Thread redirectorThread, global::RallaLix.Java.Io.PrintStream originalStderr, global::RallaLix.Java.Lang.StringBuilder sb) : base()
    {
      this.sb = sb;
      ourThread = redirectorThread;
      this.originalStderr = originalStderr;
    }

    public override void Write(int b)
    {
      global::System.Threading.Thread currThread = JThread.CurrentThread();
      if ((currThread == ourThread) || (ThreadMethods.GetName(currThread) != null && JString.IndexOf(ThreadMethods.GetName(currThread), global::baa.bgq.BEb()) >= 0))
      {
        // Each byte is appended as one char.
        sb.Append((char)b);
        return;
      }

      originalStderr.Write(b);
    }

    public static global::RallaLix.Engine.Css.Util.StderrRedirector Redirect(System.Threading.Thread redirectorThread)
    {
      // Returns null when the flag is set or redirection is already in place; Finish accepts that
      // null.
      if (isEnabled || JSystem.err is global::RallaLix.Engine.Css.Util.StderrRedirector.PrintStreamRedirector)
      {
        return null;
      }

      global::RallaLix.Java.Lang.StringBuilder sb = new global::RallaLix.Java.Lang.StringBuilder();
      global::RallaLix.Java.Io.PrintStream originalStderr = JSystem.err;
      global::RallaLix.Engine.Css.Util.StderrRedirector redirectorInstance = new global::RallaLix.Engine.Css.Util.StderrRedirector(redirectorThread, originalStderr, sb);
      try
      {
        JSystem.SetErr(new global::RallaLix.Engine.Css.Util.StderrRedirector.PrintStreamRedirector(redirectorInstance, false, global::baa.bgq.ax()));
      }
      catch (global::RallaLix.Java.Io.UnsupportedEncodingException e)
      {
        // An encoding failure is rethrown wrapped in a RuntimeException.
        throw new global::RallaLix.Java.Lang.RuntimeException(e);
      }

      return redirectorInstance;
    }

    public static string Finish(global::RallaLix.Engine.Css.Util.StderrRedirector instance)
    {
      if (instance == null)
      {
        // A null instance means nothing was redirected, so the error stream is left as it is.
        return global::baa.bgq.M();
      }

      JSystem.SetErr(instance.originalStderr);
      return instance.sb.ToString();
    }
  }
}

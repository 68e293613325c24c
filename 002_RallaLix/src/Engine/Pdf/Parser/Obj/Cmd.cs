using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Parser.Obj;


//Contentstream operator
// example  J 0 j 0.01 w 0 G 1 i []0 d BT ET S S* f F B W n b


public class Cmd : Obj
{
    public string cmd;

    public Cmd(string cmd)
    {
        this.cmd = cmd;
    }

    /// <summary>
    /// The lock with a second lookup makes sure concurrent callers for the same operator name get
    /// one shared instance.
    /// </summary>
    public static Cmd Get(string cmd)
    {
        Cmd cm = (Cmd)cache.Get(cmd);
        if (cm != null)
        {
            return cm;
        }
        lock (cache)
        {
            cm = (Cmd)cache.Get(cmd);
            if (cm != null)
            {
                return cm;
            }
            cm = new Cmd(cmd);
            cache.Put(cmd, cm);
        }
        return cm;
    }

    public override string ToString()
    {
        return cmd;
    }

    public virtual int GetType()
    {
        return 13;
    }

    /// <summary>
    /// The cache is never cleared, so it grows with each distinct operator name.
    /// </summary>
    private static Map<object, object> cache = Collections.SynchronizedMap<object, object>(new HashMap<object, object>());
} //end of  class

/*
 * Holds a set of media names and an ordered list of statements, and writes them as one block: a
 * header line with the names, then each rule, then a closing line.
 */
using RallaLix.Java.Util;
using RallaLix.Java.Io;
namespace RallaLix.Engine.Css;

public class MediaRule
{
    public Set<object> mediaList;
    public Vector<object> statements;

    public MediaRule(Set<object> mediaList)
    {
        this.statements = new Vector<object>();
        this.mediaList = mediaList;
    }

    public virtual void Add(object rule)
    {
        statements.Add(rule);
    }

    /// <summary>
    /// Ba() is printed before each name after the first. Statements that are neither BaseRule nor
    /// MediaRule produce no output, and nested MediaRule blocks write themselves recursively.
    /// </summary>
    public virtual void Serialize(PrintWriter out_)
    {
        out_.Print(baa.bgq.aVq());
        string separator = baa.bgq.M();
        Iterator<object> iterator = mediaList.Iterator();
        while (iterator.HasNext())
        {
            out_.Print(separator);
            out_.Print(iterator.Next());
            separator = baa.bgq.Ba();
        }
        out_.Println(baa.bgq.aUN());
        Iterator<object> iterator2 = statements.Iterator();
        while (iterator2.HasNext())
        {
            object current = iterator2.Next();
            if (current is BaseRule)
            {
                ((BaseRule) current).Serialize(out_);
                out_.Println();
            }
            else if (current is MediaRule)
            {
                ((MediaRule) current).Serialize(out_);
                out_.Println();
            }
        }
        out_.Println(baa.bgq.dw());
    }
}

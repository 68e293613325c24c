using RallaLix.Engine.Pdf.Cos;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Merge.Internal
{
/// <summary>
/// Removes from a document every indirect object that cannot be reached from its trailer.
/// </summary>
public sealed class UnreachableObjectSweeper
{
    private UnreachableObjectSweeper()
    {
    }

    public static void Sweep(COSDocument document)
    {
        Set<COSObjectKey> reachable = new HashSet<COSObjectKey>();
        // Identity, so each container is entered once even when equal copies stand elsewhere.
        Set<COSBase> visited = Collections.NewSetFromMap<COSBase>(new IdentityHashMap<COSBase, bool?>());
        List<COSBase> pending = new ArrayList<COSBase>();
        pending.Add(document.GetTrailer());
        while (!pending.IsEmpty())
        {
            COSBase current = pending.Remove(pending.Size() - 1);
            if (current == null || !visited.Add(current))
            {
                continue;
            }
            // A value that carries its own key is written as a reference to that key.
            if (current.GetKey() != null)
            {
                reachable.Add(current.GetKey());
            }
            if (current is COSObject)
            {
                COSObjectKey key = ((COSObject)current).GetIndirectKey();
                reachable.Add(key);
                COSBase target = document.GetObject(key);
                if (target != null)
                {
                    pending.Add(target);
                }
            }
            else if (current is COSDictionary)
            {
                foreach (COSBase value in ((COSDictionary)current).Values())
                {
                    pending.Add(value);
                }
            }
            else if (current is COSArray)
            {
                foreach (COSBase item in (COSArray)current)
                {
                    pending.Add(item);
                }
            }
        }
        foreach (COSObjectKey key in new ArrayList<COSObjectKey>(document.GetObjectKeys()))
        {
            if (!reachable.Contains(key))
            {
                document.RemoveObject(key);
            }
        }
    }
}
}

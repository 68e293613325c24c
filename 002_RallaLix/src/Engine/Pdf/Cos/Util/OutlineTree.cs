/*
 * Works on the document outline reachable from a catalog's /Outlines entry. Dump walks each
 * sibling chain from /First along /Next, descending into every item's own /First, and emits one
 * indented title per line. PruneForDeletedPage first strips named destinations pointing at a page
 * from /Names/Dests, collecting their names. It then cuts outline items whose /Dest or GoTo action
 * targets that page, either by direct reference or by one of those names, and relinks /Prev,
 * /Next, /First and /Last around them. Each walk uses one identity-based visited set, so cyclic
 * links end the walk instead of looping.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using StringBuilder = RallaLix.Java.Lang.StringBuilder;

namespace RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Утилиты дерева закладок:
/// — Dump(catalog): сериализация дерева закладок в текст;
/// — PruneForDeletedPage: убирает из дерева закладок закладки, указывающие на удалённую
/// страницу, и именованные назначения на неё.
/// </summary>
public sealed class OutlineTree
{
    private OutlineTree()
    {
    }

    /// <summary>
    /// Дамп дерева закладок каталога в текст: каждый пункт — строка с отступом по уровню,
    /// пункты в порядке обхода (/First, далее /Next). Нет /Outlines -> "".
    /// </summary>
    public static string Dump(COSDictionary catalog)
    {
        COSDictionary outlines = catalog.GetDictionary(COSName.OUTLINES);
        if (outlines == null)
        {
            return "";
        }

        StringBuilder sb = new StringBuilder();
        // The walk starts at the outline root's /First; the root itself has no title line.
        DumpLevel(outlines.GetDictionary(COSName.FIRST), 0, sb);
        return sb.ToString();
    }

    private static void DumpLevel(COSDictionary node, int depth, StringBuilder sb)
    {
        // One visited set is shared across all depths, so an item linked from two places is
        // printed only once.
        DumpLevel(node, depth, sb, NewVisitedSet());
    }

    private static void DumpLevel(COSDictionary node, int depth, StringBuilder sb, Set<COSDictionary> visited)
    {
        COSDictionary cur = node;
        // Add fails on a revisit and ends this chain; for example, an item whose /Next points back
        // to itself is printed once.
        while (cur != null && visited.Add(cur))
        {
            string title = cur.GetString(COSName.TITLE);
            if (title != null)
            {
                // Two spaces per level: a top-level item gets none, its child two, a grandchild
                // four. An item without /Title prints nothing, but its children are still walked.
                for (int i = 0; i < depth; i++)
                {
                    sb.Append("  ");
                }

                sb.Append(title).Append('\n');
            }

            COSDictionary first = cur.GetDictionary(COSName.FIRST);
            if (first != null)
            {
                DumpLevel(first, depth + 1, sb, visited);
            }

            cur = Next(cur);
        }
    }

    /// <summary>
    /// Убирает из дерева закладок все закладки на удалённую страницу и
    /// перенастраивает /First|/Last родителей.
    /// </summary>
    public static void PruneForDeletedPage(COSDictionary catalog, COSObjectKey deletedPageKey)
    {
        // Runs before the /Outlines check, so matching named destinations are removed from /Names
        // even when the document has no outline. PruneChain needs the collected names to judge
        // string destinations.
        Set<string> taggedDestinations = TaggedDestinationsTo(catalog, deletedPageKey);

        COSDictionary outlines = catalog.GetDictionary(COSName.OUTLINES);
        if (outlines == null)
        {
            return;
        }

        COSBase firstItem = outlines.GetItem(COSName.FIRST);
        if (ToDict(firstItem) == null)
        {
            return;
        }

        COSBase[] newBounds = PruneChain(firstItem, deletedPageKey, taggedDestinations);
        // Null means every top-level item was cut, so the root loses both /First and /Last.
        if (newBounds == null)
        {
            outlines.RemoveItem(COSName.FIRST);
            outlines.RemoveItem(COSName.LAST);
        }
        else
        {
            outlines.SetItem(COSName.FIRST, newBounds[0]);
            outlines.SetItem(COSName.LAST, newBounds[1]);
        }
    }

    /// <summary>
    /// Вырезает из цепочки (/First, далее /Next) все закладки, указывающие на удалённую страницу,
    /// перенастраивая /Prev|/Next соседей; дочерние цепочки обрабатываются рекурсивно.
    /// Возвращает пару {first, last} или null, если цепочка опустела.
    /// </summary>
    private static COSBase[] PruneChain(COSBase firstItem, COSObjectKey deletedPageKey, Set<string> taggedDestinations)
    {
        return PruneChain(firstItem, deletedPageKey, taggedDestinations, NewVisitedSet());
    }

    private static COSBase[] PruneChain(COSBase firstItem, COSObjectKey deletedPageKey, Set<string> taggedDestinations, Set<COSDictionary> visited)
    {
        // newFirst moves only when the head item is cut; newLast follows the last item the walk
        // kept.
        COSBase newFirst = firstItem;
        COSBase newLast = null;
        COSBase cur = firstItem;
        while (cur != null)
        {
            COSDictionary node = ToDict(cur);
            // A link that is not a dictionary, or an already visited item, stops the walk; items
            // after it stay as they are.
            if (node == null || !visited.Add(node))
            {
                break;
            }

            COSBase next = node.GetItem(COSName.NEXT);
            // A cut item is dropped whole, and its children are never walked.
            if (ReferencesToDeletedPage(node, deletedPageKey, taggedDestinations))
            {
                COSBase prev = node.GetItem(COSName.PREV);
                COSDictionary prevNode = ToDict(prev);
                COSDictionary nextNode = ToDict(next);
                // An item with neither neighbour is the only one left, so the whole chain becomes
                // empty.
                if (prevNode == null && nextNode == null)
                {
                    return null;
                }

                if (prevNode != null && nextNode != null)
                {
                    nextNode.SetItem(COSName.PREV, prev);
                    prevNode.SetItem(COSName.NEXT, next);
                }
                else if (prevNode == null)
                {
                    // Cutting the head: the next item loses /Prev and becomes the chain's first.
                    nextNode.RemoveItem(COSName.PREV);
                    newFirst = next;
                }
                else
                {
                    // Cutting the tail: the previous item loses /Next, becomes last, and the loop
                    // stops because nothing follows.
                    prevNode.RemoveItem(COSName.NEXT);
                    newLast = prev;
                    break;
                }
            }
            else
            {
                COSBase childFirst = node.GetItem(COSName.FIRST);
                if (childFirst != null)
                {
                    // The recursion shares the visited set, so an item reachable from two chains
                    // is processed once.
                    COSBase[] childBounds = PruneChain(childFirst, deletedPageKey, taggedDestinations, visited);
                    if (childBounds == null)
                    {
                        node.RemoveItem(COSName.FIRST);
                        node.RemoveItem(COSName.LAST);
                    }
                    else
                    {
                        node.SetItem(COSName.FIRST, childBounds[0]);
                        node.SetItem(COSName.LAST, childBounds[1]);
                    }
                }
            }

            // Example: for chain A, B, C with B cut, A.Next becomes C and C.Prev becomes A, giving
            // {A, C}. With only C cut, the result is {A, B}.
            newLast = cur;
            cur = next;
        }

        return new COSBase[]{ newFirst, newLast };
    }

    /// <summary>
    /// Указывает ли закладка на удалённую страницу: через /Dest либо через /A /GoTo -> /D.
    /// Именованные назначения проверяются по набору, собранному {@link #TaggedDestinationsTo}.
    /// </summary>
    private static bool ReferencesToDeletedPage(COSDictionary node, COSObjectKey deletedPageKey, Set<string> taggedDestinations)
    {
        COSBase destObj = node.GetItem(COSName.DEST);
        if (destObj == null)
        {
            COSDictionary action = node.GetDictionary(COSName.A);
            // Only a GoTo action is followed, and only when /Dest is absent; other action types
            // never match.
            if (action != null && JString.Equals("GoTo", action.GetNameAsString(COSName.S)))
            {
                destObj = action.GetItem(COSName.D);
            }
        }

        return DestinationReferences(destObj, deletedPageKey, taggedDestinations);
    }

    private static bool DestinationReferences(COSBase destObj, COSObjectKey deletedPageKey, Set<string> taggedDestinations)
    {
        if (destObj == null)
        {
            // PDF 32000-1:2008, §7.11.2 — Destinations: страница назначения не задана
            return false;
        }

        COSBase resolved = destObj.Resolve();
        if (resolved is COSArray)
        {
            COSArray destArray = (COSArray)resolved;
            // Explicit destination: the first array element names the page, compared by object
            // key.
            return !destArray.IsEmpty() && IsReferenceToPage(destArray.Get(0), deletedPageKey);
        }

        if (resolved is COSString)
        {
            // A string is a named destination and matches only names collected from /Names/Dests;
            // other types, such as a name object, give false.
            return taggedDestinations.Contains(((COSString)resolved).GetString());
        }

        return false;
    }

    /// <summary>
    /// Имена назначений из /Catalog/Names/Dests (уровни /Names и /Kids), указывающих на
    /// удалённую страницу; найденные пары удаляются из /Names. Пусто, если уровня нет.
    /// </summary>
    private static Set<string> TaggedDestinationsTo(COSDictionary catalog, COSObjectKey deletedPageKey)
    {
        COSDictionary names = catalog.GetDictionary(COSName.NAMES);
        COSDictionary dests = names != null ? names.GetDictionary(COSName.DESTS) : null;
        if (dests == null)
        {
            // With no /Dests, an empty set is returned and nothing is removed.
            return Collections.EmptySet<string>();
        }

        Set<string> result = new HashSet<string>();
        CollectTaggedDestinations(dests, deletedPageKey, result);
        return result;
    }

    private static void CollectTaggedDestinations(COSDictionary node, COSObjectKey deletedPageKey, Set<string> taggedDestinations)
    {
        CollectTaggedDestinations(node, deletedPageKey, taggedDestinations, NewVisitedSet());
    }

    private static void CollectTaggedDestinations(COSDictionary node, COSObjectKey deletedPageKey, Set<string> taggedDestinations, Set<COSDictionary> visited)
    {
        if (!visited.Add(node))
        {
            return;
        }

        COSArray names = node.GetArray(COSName.NAMES);
        if (names != null)
        {
            // Pairs are walked from the end, so removing one never shifts pairs not yet examined.
            // Example: six entries check 4, 2 and 0. Removing i + 1 before i keeps index i valid.
            for (int i = names.Size() - 2; i >= 0; i -= 2)
            {
                COSBase nameObj = names.GetObject(i);
                if (nameObj is COSString && IsDestinationToDeletedPage(names.GetObject(i + 1), deletedPageKey))
                {
                    taggedDestinations.Add(((COSString)nameObj).GetString());
                    names.Remove(i + 1);
                    names.Remove(i);
                }
            }
        }

        // Kids are visited after this node's own /Names, and each matching pair is removed where
        // it is found.
        COSArray kids = node.GetArray(COSName.KIDS);
        if (kids != null)
        {
            foreach (COSBase kid in kids)
            {
                COSBase resolved = kid.Resolve();
                if (resolved is COSDictionary)
                {
                    CollectTaggedDestinations((COSDictionary)resolved, deletedPageKey, taggedDestinations, visited);
                }
            }
        }
    }

    private static bool IsDestinationToDeletedPage(COSBase valueObj, COSObjectKey deletedPageKey)
    {
        COSBase dest = valueObj;
        // A value is either a dictionary whose /D holds the destination array, or the array
        // itself.
        if (dest is COSDictionary)
        {
            dest = ((COSDictionary)dest).GetItem(COSName.D);
            if (dest == null)
            {
                return false;
            }

            dest = dest.Resolve();
        }

        if (dest is COSArray)
        {
            COSArray destArray = (COSArray)dest;
            return !destArray.IsEmpty() && IsReferenceToPage(destArray.Get(0), deletedPageKey);
        }

        return false;
    }

    private static bool IsReferenceToPage(COSBase baseObj, COSObjectKey deletedPageKey)
    {
        if (baseObj == null)
        {
            return false;
        }

        // A reference is compared by its indirect key, and a direct object by its own key; an
        // object with no key fails to match.
        COSObjectKey key = baseObj is COSObject ? ((COSObject)baseObj).GetIndirectKey() : baseObj.GetKey();
        return deletedPageKey.Equals(key);
    }

    private static Set<COSDictionary> NewVisitedSet()
    {
        return Collections.NewSetFromMap(new IdentityHashMap<COSDictionary, bool?>());
    }

    /// <summary>COSDictionary /Next или null.</summary>
    private static COSDictionary Next(COSDictionary entry)
    {
        return ToDict(entry.GetItem(COSName.NEXT));
    }

    /// <summary>Безопасное преобразование индирект-ссылки/объекта в COSDictionary.</summary>
    private static COSDictionary ToDict(COSBase itemObj)
    {
        if (itemObj == null)
        {
            return null;
        }

        // Resolving first lets both direct dictionaries and indirect references to them work.
        COSBase resolved = itemObj.Resolve();
        if (!(resolved is COSDictionary))
        {
            return null;
        }

        return (COSDictionary)resolved;
    }
}

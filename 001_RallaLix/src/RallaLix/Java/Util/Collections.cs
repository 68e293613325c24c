/*
 * Offers Java-style collection algorithms and factories over this library's List, Set, Map and
 * Collection types. Reverse, Swap, Fill and Shuffle work through the list's Size, Get and Set.
 * Max, Min and BinarySearch wrap their comparator in ComparatorAdapter, passing null when none is
 * given. The Empty, Singleton and NCopies factories build fresh mutable ArrayList, HashSet or
 * HashMap instances. The Unmodifiable methods and SynchronizedList return their argument
 * unchanged.
 */
using Adapters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util
{
    public static class Collections
    {
        public static readonly List<object> EMPTY_LIST = new ArrayList<object>();
        public static readonly Set<object> EMPTY_SET = new HashSet<object>();
        public static readonly Map<object, object> EMPTY_MAP = new HashMap<object, object>();

        public static void Sort<T>(List<T> list)
        {
            // Delegates to the list's own Sort with a null comparator; for a list from
            // Arrays.AsList this sorts the backing array.
            list.Sort(null);
        }

        public static void Sort<T>(List<T> list, Comparator<T> c)
        {
            list.Sort(c);
        }

        public static void Reverse<T>(List<T> list)
        {
            var n = list.Size();
            // Swaps mirrored pairs up to n / 2: with n = 5, mid = 2, so indexes 0-4 and 1-3 are
            // swapped and the middle element stays where it is.
            for (int i = 0, mid = n >> 1; i < mid; i++)
            {
                var temp = list.Get(i);
                list.Set(i, list.Get(n - i - 1));
                list.Set(n - i - 1, temp);
            }
        }

        public static void Swap<T>(List<T> list, int i, int j)
        {
            T temp = list.Get(i);
            list.Set(i, list.Get(j));
            list.Set(j, temp);
        }

        public static void Fill<T>(List<T> list, T obj)
        {
            for (int i = 0; i < list.Size(); i++)
            {
                list.Set(i, obj);
            }
        }

        public static T Max<T>(Collection<T> coll)
        {
            return Max(coll, null);
        }

        public static T Max<T>(Collection<T> coll, Comparator<T>? comp)
        {
            // Emptiness is checked first because otherwise the loop below would simply return
            // default(T).
            if (coll.IsEmpty())
                throw new NoSuchElementException();

            var cmp = new ComparatorAdapter<T>(comp);
            T candidate = default(T);
            var first = true;

            foreach (T element in coll)
            {
                // The first flag seeds the candidate from the first element instead of comparing
                // against default(T). The strict > keeps the earliest of several equal maxima.
                if (first || cmp.Compare(element, candidate) > 0)
                {
                    candidate = element;
                    first = false;
                }
            }

            return candidate;
        }

        public static T Min<T>(Collection<T> coll)
        {
            return Min(coll, null);
        }

        public static T Min<T>(Collection<T> coll, Comparator<T>? comp)
        {
            if (coll.IsEmpty())
                throw new NoSuchElementException();

            var cmp = new ComparatorAdapter<T>(comp);
            T candidate = default(T);
            var first = true;

            foreach (T element in coll)
            {
                // The strict < keeps the earliest of several equal minima.
                if (first || cmp.Compare(element, candidate) < 0)
                {
                    candidate = element;
                    first = false;
                }
            }

            return candidate;
        }

        public static int Frequency(System.Collections.IEnumerable c, object o)
        {
            int count = 0;
            foreach (var element in c)
            {
                // Uses static object.Equals, so a null o counts the null elements.
                if (Equals(element, o))
                    count++;
            }
            return count;
        }

        public static bool AddAll<T>(Collection<T> c, params T[] elements)
        {
            var result = false;
            foreach (var element in elements)
            {
                // Uses |= rather than || so that every element is still added after one Add has
                // returned true.
                result |= c.Add(element);
            }
            return result;
        }

        public static bool Disjoint(System.Collections.IEnumerable c1, System.Collections.IEnumerable c2)
        {
            // Elements match by their own Equals and GetHashCode. c1 is hashed once, and c2 is
            // scanned only until the first shared element.
            var set1 = new System.Collections.Generic.HashSet<object>(c1.Cast<object>());
            return !c2.Cast<object>().Any(set1.Contains);
        }

        public static int BinarySearch<T>(List<T> list, T key)
        {
            return BinarySearch(list, key, null);
        }

        public static int BinarySearch<T>(List<T> list, T key, Comparator<T>? c)
        {
            var comparator = new ComparatorAdapter<T>(c);
            int low = 0;
            int high = list.Size() - 1;

            while (low <= high)
            {
                // The unsigned shift gives the right midpoint even when low + high overflows into
                // a negative int.
                int mid = (low + high) >>> 1;
                int cmp = comparator.Compare(list.Get(mid), key);
                if (cmp < 0)
                    low = mid + 1;
                else if (cmp > 0)
                    high = mid - 1;
                else
                    return mid;
            }

            // Not found returns -(insertion point) - 1. Searching for 4 in {1, 3, 5} moves low to
            // 2, then high to 1, and returns -3.
            return -(low + 1);
        }

        public static void Shuffle<T>(List<T> list)
        {
            Shuffle(list, new Random());
        }

        public static void Shuffle<T>(List<T> list, Random rnd)
        {
            // Fisher-Yates: walking from the end down to index 1, each step swaps position i - 1
            // with an index drawn uniformly from [0, i).
            for (int i = list.Size(); i > 1; i--)
            {
                Swap(list, i - 1, rnd.NextInt(i));
            }
        }

        public static Comparator<T> ReverseOrder<T>()
        {
            return Comparator.ReverseOrder<T>();
        }

        public static Comparator<T> ReverseOrder<T>(Comparator<T>? cmp)
        {
            // A null comparator gives natural reverse order instead of failing on the call to
            // Reversed.
            return cmp == null ? ReverseOrder<T>() : cmp.Reversed();
        }

        public static List<T> EmptyList<T>()
        {
            return new ArrayList<T>();
        }

        public static Set<T> EmptySet<T>()
        {
            return new HashSet<T>();
        }

        public static Map<K, V> EmptyMap<K, V>()
        {
            return new HashMap<K, V>();
        }

        public static Iterator<T> EmptyIterator<T>()
        {
            return new EnumerableIterator<T>(Array.Empty<T>());
        }

        public static List<T> SingletonList<T>(T o)
        {
            return new ArrayList<T>(1) { o };
        }

        public static Set<T> Singleton<T>(T o)
        {
            return new HashSet<T> { o };
        }

        public static Map<K, V> SingletonMap<K, V>(K key, V value)
        {
            var map = new HashMap<K, V>();
            map.Put(key, value);
            return map;
        }

        public static List<T> NCopies<T>(int n, T o)
        {
            // Holds n copies of the same reference o; a negative n makes Enumerable.Repeat throw.
            return new ArrayList<T>(Enumerable.Repeat(o, n));
        }

        public static List<T> UnmodifiableList<T>(List<T> list)
        {
            return list;
        }

        public static Set<T> UnmodifiableSet<T>(Set<T> s)
        {
            return s;
        }

        public static Map<K, V> UnmodifiableMap<K, V>(Map<K, V> m)
        {
            return m;
        }

        public static Collection<T> UnmodifiableCollection<T>(Collection<T> c)
        {
            return c;
        }

        public static SortedMap<K, V> UnmodifiableSortedMap<K, V>(SortedMap<K, V> m)
        {
            return m;
        }

        public static List<T> SynchronizedList<T>(List<T> list)
        {
            return list;
        }

        public static Map<K, V> SynchronizedMap<K, V>(Map<K, V> m)
        {
            return new global::Adapters.SynchronizedMap<K, V>(m);
        }

        public static Set<T> SynchronizedSet<T>(Set<T> s)
        {
            return new global::Adapters.SynchronizedSet<T>(s);
        }

        public static Set<E> NewSetFromMap<E>(Map<E, bool?> map)
        {
            return new MapKeySet<E>(map);
        }

        public static ArrayList<T> List<T>(Enumeration<T> e)
        {
            var result = new ArrayList<T>();
            // Drains the enumeration, so it is exhausted afterwards.
            while (e.HasMoreElements())
            {
                result.Add(e.NextElement());
            }
            return result;
        }

        public static Enumeration<T> Enumeration<T>(Collection<T> c)
        {
            // Snapshots c into a list first, so later changes to c are not seen by the returned
            // enumeration.
            return new EnumerableIterator<T>(c.ToList());
        }
    }
}

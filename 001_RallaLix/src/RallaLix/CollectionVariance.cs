using System.Linq;
using RallaLix.Java.Util;

namespace RallaLix
{
    /*
     * Семантика ковариации Map.putAll(Map<? extends K, ? extends V>) / addAll(Collection<? extends E>) (.NET-интерфейсы вариантны на уровне источника, а не цели, как в Java, поэтому эти конкретные вызовы pd4ml требуют перегрузки на уровне отдельных записей / элементов).
     */
    public static class CollectionVariance
    {
        public static void PutAll<K, V, K2, V2>(this Map<K, V> map, Map<K2, V2> m) where K2 : K where V2 : V
        {
            // Entries are copied to a list first, so passing the map itself as the source does not
            // change it during the loop.
            foreach (var e in m.EntrySet().ToList()) map.Put(e.GetKey(), e.GetValue());
        }

        public static bool AddAll<E, E2>(this Collection<E> c, Collection<E2> other) where E2 : E
        {
            var result = false;
            // True if adding any element changed c; an empty other returns false.
            foreach (var e in other.ToList()) result |= c.Add(e);
            return result;
        }
    }
}

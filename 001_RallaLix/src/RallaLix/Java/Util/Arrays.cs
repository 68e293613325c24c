/*
 * Provides Java-style array helpers on top of System.Array and LINQ: sorting, filling, copying,
 * equality, hashing, binary search, streams and a fixed-size list view. Range overloads take
 * Java's exclusive toIndex and pass toIndex - fromIndex to .NET as a length. The float and double
 * sorts and every generic sort and search route comparisons through JFloat, JDouble or
 * ComparatorAdapter. Every BinarySearch result passes through BinarySearchToJava before it is
 * returned. AsList returns a FixedSizeList that reads and writes the caller's array directly.
 */
using Adapters;
using RallaLix.Java.Lang;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util
{
    /// <summary>
    /// C# emulation of certain JDK Arrays class methods that have no direct .NET BCL equivalent.
    /// </summary>
    public static partial class Arrays
    {
        public static List<T> AsList<T>(params T[] a)
        {
            // The list keeps the params array itself, so for an existing array arr,
            // AsList(arr).Set changes arr, and writes to arr show up in the list.
            return new FixedSizeList<T>(a);
        }

        public static void Sort(int[] a)
        {
            System.Array.Sort(a);
        }

        public static void Sort(int[] a, int fromIndex, int toIndex)
        {
            // Converts the exclusive end into a count: fromIndex 2 and toIndex 5 sort a[2], a[3]
            // and a[4], three elements, and leave the rest in place.
            System.Array.Sort(a, fromIndex, toIndex - fromIndex);
        }

        public static void Sort(long[] a)
        {
            System.Array.Sort(a);
        }

        public static void Sort(short[] a)
        {
            System.Array.Sort(a);
        }

        public static void Sort(char[] a)
        {
            System.Array.Sort(a);
        }

        public static void Sort(sbyte[] a)
        {
            System.Array.Sort(a);
        }

        public static void Sort(float[] a)
        {
            // Ordering follows JFloat.Compare rather than float's default comparer.
            System.Array.Sort(a, Comparer<float>.Create(JFloat.Compare));
        }

        public static void Sort(float[] a, int fromIndex, int toIndex)
        {
            System.Array.Sort(a, fromIndex, toIndex - fromIndex, Comparer<float>.Create(JFloat.Compare));
        }

        public static void Sort(double[] a)
        {
            System.Array.Sort(a, Comparer<double>.Create(JDouble.Compare));
        }

        public static void Sort(double[] a, int fromIndex, int toIndex)
        {
            System.Array.Sort(a, fromIndex, toIndex - fromIndex, Comparer<double>.Create(JDouble.Compare));
        }

        public static void Sort<T>(T[] a)
        {
            // Passes a null comparator, so the whole array is sorted by natural order.
            Sort(a, null);
        }

        public static void Sort<T>(T[] a, Comparator<T>? c)
        {
            Sort(a, 0, a.Length, c);
        }

        /// <summary>
        /// Stable, as Java's object sort is: OrderBy keeps elements that compare equal in their
        /// order. A null comparator sorts by natural order.
        /// </summary>
        public static void Sort<T>(T[] a, int fromIndex, int toIndex, Comparator<T>? c)
        {
            // Copies the range out, sorts the copy with LINQ and writes it back, so elements
            // outside [fromIndex, toIndex) are untouched; this costs a temporary array as long as
            // the range.
            var sorted = a.Skip(fromIndex).Take(toIndex - fromIndex).OrderBy(x => x, new ComparatorAdapter<T>(c)).ToArray();
            System.Array.Copy(sorted, 0, a, fromIndex, sorted.Length);
        }

        public static void Fill<T>(T[] a, T val)
        {
            System.Array.Fill(a, val);
        }

        public static void Fill<T>(T[] a, int fromIndex, int toIndex, T val)
        {
            System.Array.Fill(a, val, fromIndex, toIndex - fromIndex);
        }

        /// <summary>
        /// Pads with default(T) when newLength is larger and truncates when it is smaller: a
        /// length-3 array copied to length 5 gives its three elements followed by two defaults.
        /// </summary>
        public static T[] CopyOf<T>(T[] original, int newLength)
        {
            var copy = new T[newLength];
            System.Array.Copy(original, copy, System.Math.Min(original.Length, newLength));
            return copy;
        }

        /// <summary>
        /// to may pass the end of original, because the copy keeps length to - from and its tail
        /// stays default(T): from 1 and to 6 on a 4-element array copy three elements, then leave
        /// two defaults.
        /// </summary>
        public static T[] CopyOfRange<T>(T[] original, int from, int to)
        {
            if (from > to)
                throw new IllegalArgumentException(from + " > " + to);

            var copy = new T[to - from];
            System.Array.Copy(original, from, copy, 0, System.Math.Min(original.Length - from, to - from));
            return copy;
        }

        /// <summary>
        /// Compares slot by slot with static object.Equals, so nulls in matching slots count as
        /// equal and nested arrays compare by reference.
        /// </summary>
        public static bool Equals<T>(T[] a, T[] b)
        {
            if (a == b) return true;
            if (a == null || b == null || a.Length != b.Length) return false;

            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public static bool DeepEquals(object[] a, object[] b)
        {
            if (a == b) return true;
            if (a == null || b == null || a.Length != b.Length) return false;

            for (int i = 0; i < a.Length; i++)
            {
                if (!DeepElementEquals(a[i], b[i])) return false;
            }
            return true;
        }

        private static bool DeepElementEquals(object? e1, object? e2)
        {
            if (e1 == e2) return true;
            if (e1 == null || e2 == null) return false;
            // Object arrays recurse through DeepEquals. Other arrays, such as int[], compare
            // structurally only when both have exactly the same runtime type, so an int[] and a
            // long[] holding equal values are unequal.
            if (e1 is object[] o1 && e2 is object[] o2) return DeepEquals(o1, o2);
            if (e1 is System.Array a1 && e2 is System.Array a2 && a1.GetType() == a2.GetType())
                return ((IStructuralEquatable)a1).Equals(a2, StructuralComparisons.StructuralEqualityComparer);
            return e1.Equals(e2);
        }

        /// <summary>
        /// Uses Java's list-hash recurrence: for {a, b} the result is 31 * (31 * 1 + h(a)) + h(b),
        /// where each h comes from JObject.HashCode. A null array hashes to 0.
        /// </summary>
        public static int HashCode<T>(T[]? a)
        {
            if (a == null) return 0;

            var hash = 1;
            foreach (var item in a)
            {
                hash = 31 * hash + JObject.HashCode(item);
            }
            return hash;
        }

        /// <summary>
        /// Same recurrence as HashCode, placed inside an unchecked block so overflow wraps even in
        /// a checked build.
        /// </summary>
        public static int GetHashCode<T>(T[]? a)
        {
            if (a == null) return 0;

            var hash = 1;
            unchecked
            {
                foreach (var item in a)
                {
                    hash = hash * 31 + JObject.HashCode(item);
                }
            }
            return hash;
        }

        public static int BinarySearch(int[] a, int key)
        {
            // a must be sorted ascending; when there are duplicates, any matching index may be
            // returned.
            return BinarySearchToJava(System.Array.BinarySearch(a, key));
        }

        public static int BinarySearch(char[] a, char key)
        {
            return BinarySearchToJava(System.Array.BinarySearch(a, key));
        }

        public static int BinarySearch(float[] a, float key)
        {
            return BinarySearchToJava(System.Array.BinarySearch(a, key));
        }

        public static int BinarySearch(int[] a, int fromIndex, int toIndex, int key)
        {
            // Searches only [fromIndex, toIndex). A found index is an absolute position in a, not
            // an offset into the range.
            return BinarySearchToJava(System.Array.BinarySearch(a, fromIndex, toIndex - fromIndex, key));
        }

        public static int BinarySearch<T>(T[] a, T key, Comparator<T>? c)
        {
            // The array must already be sorted by the same comparator, or by natural order when c
            // is null, for the result to be meaningful.
            return BinarySearchToJava(System.Array.BinarySearch(a, key, new ComparatorAdapter<T>(c)));
        }

        public static int BinarySearch<T>(T[] a, int fromIndex, int toIndex, T key, Comparator<T>? c)
        {
            return BinarySearchToJava(System.Array.BinarySearch(a, fromIndex, toIndex - fromIndex, key, new ComparatorAdapter<T>(c)));
        }

        public static int BinarySearch(long[] a, int fromIndex, int toIndex, long key)
        {
            return BinarySearchToJava(System.Array.BinarySearch(a, fromIndex, toIndex - fromIndex, key));
        }

        public static int BinarySearch(char[] a, int fromIndex, int toIndex, char key)
        {
            return BinarySearchToJava(System.Array.BinarySearch(a, fromIndex, toIndex - fromIndex, key));
        }

        /// <summary>
        /// Example: .NET returns -3 for insertion point 2; ~(-3) is 2, and -2 - 1 gives -3, which
        /// is -(insertion point) - 1 as Java expects.
        /// </summary>
        private static int BinarySearchToJava(int dotNetResult)
        {
            // .NET returns the one's complement of where the item could be inserted; Java uses a '-' instead of '~'.
            if (dotNetResult < 0)
                return -~dotNetResult - 1;
            return dotNetResult;
        }

        public static Stream.Stream<T> Stream<T>(T[] a)
        {
            // The array is copied into a list, so later writes to the array do not reach the
            // stream.
            return new Stream.Stream<T>(a.ToList());
        }

        /// <summary>
        /// A list view over a fixed array. Get and Set go straight to the array, while the
        /// index-based Add and Remove throw NotSupportedException.
        /// </summary>
        private sealed class FixedSizeList<T> : AbstractCollection<T>, List<T>, RandomAccess
        {
            private readonly T[] array;

            public FixedSizeList(T[] array)
            {
                // A null array fails here, at construction, rather than on first access.
                this.array = array ?? throw new NullReferenceException();
            }

            public override int Size() => array.Length;

            public T Get(int index) => array[index];

            public T Set(int index, T element)
            {
                var oldValue = array[index];
                array[index] = element;
                return oldValue;
            }

            public void Add(int index, T element) => throw new NotSupportedException();
            public T Remove(int index) => throw new NotSupportedException();

            /// <summary>
            /// Matches with Objects.Equals, so a null o finds the first null slot; returns -1 when
            /// there is no match.
            /// </summary>
            public int IndexOf(object o) => System.Array.FindIndex(array, item => Objects.Equals(item, o));
            public int LastIndexOf(object o) => System.Array.FindLastIndex(array, item => Objects.Equals(item, o));

            public override bool Contains(object o) => IndexOf(o) >= 0;

            /// <summary>
            /// Returns a new ArrayList holding copies of the range, so changes to the sublist do
            /// not reach the array.
            /// </summary>
            public List<T> SubList(int fromIndex, int toIndex) => new ArrayList<T>(array.Skip(fromIndex).Take(toIndex - fromIndex));

            public override Iterator<T> Iterator()
            {
                return new EnumerableIterator<T>(array);
            }

            public ListIterator<T> ListIterator()
            {
                // Iterates an ArrayList copy, so writes made through the iterator change the copy
                // and not the backing array.
                var list = new ArrayList<T>(array);
                return list.ListIterator();
            }

            public ListIterator<T> ListIterator(int index)
            {
                var list = new ArrayList<T>(array);
                return list.ListIterator(index);
            }

            public void Sort(Comparator<T>? c)
            {
                // Sorts the backing array in place, so the array that was passed to AsList is
                // reordered as well.
                Arrays.Sort(array, c);
            }
        }
    }
}

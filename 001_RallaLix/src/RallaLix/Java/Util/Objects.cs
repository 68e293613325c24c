/*
 * Provides Java-style null-aware helpers for equality, hashing, string conversion, null checks and
 * comparison, built on object.Equals and on the JObject, JString and Arrays helpers.
 */
using System;

namespace RallaLix.Java.Util
{
    public static class Objects
    {
        public static bool Equals(object? a, object? b)
        {
            // Reference equality covers two nulls. Otherwise a non-null a decides with its own
            // Equals, so a null a paired with a non-null b is false.
            return (a == b) || (a != null && a.Equals(b));
        }

        public static int HashCode(object? o)
        {
            return o != null ? Lang.JObject.HashCode(o) : 0;
        }

        public static int Hash(params object?[]? values)
        {
            // A null values array hashes to 0. Otherwise Arrays.HashCode applies the 31-based
            // recurrence, so Hash(x) is 31 + the hash of x.
            return Arrays.HashCode(values);
        }

        public static string ToString(object? o)
        {
            return Lang.JString.ValueOf(o);
        }

        public static string ToString(object? o, string nullDefault)
        {
            return (o != null) ? Lang.JObject.ToString(o) : nullDefault;
        }

        public static T RequireNonNull<T>(T? obj)
        {
            if (obj == null)
                throw new NullReferenceException();
            return obj;
        }

        public static T RequireNonNull<T>(T? obj, string message)
        {
            if (obj == null)
                throw new NullReferenceException(message);
            return obj;
        }

        public static T RequireNonNullElse<T>(T? obj, T defaultObj)
        {
            return (obj != null) ? obj : defaultObj;
        }

        public static bool IsNull(object? o)
        {
            return o == null;
        }

        public static bool NonNull(object? o)
        {
            return o != null;
        }

        public static int Compare<T>(T? a, T? b, Comparator<T>? c)
        {
            // Identical references, including two nulls, return 0 without calling the comparator.
            return (ReferenceEquals(a, b)) ? 0 : c.Compare(a, b);
        }
    }
}

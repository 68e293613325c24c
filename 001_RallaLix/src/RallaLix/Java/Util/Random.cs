/*
 * Generates pseudo-random values from a 48-bit linear congruential state using Java's constants,
 * so a given seed always produces the same sequence. Next advances the single seed field and
 * returns its top bits. Every public method builds its result from one or more Next calls, so the
 * order of calls decides which values each caller receives.
 */
using RallaLix.Java.Lang;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RallaLix.Java.Util
{
    // C# reuses the class name 'Random'.
    public class Random
    {
        /// <summary>
        /// Each parameterless constructor steps this value atomically, so two instances created
        /// within the same timestamp tick still get different seeds.
        /// </summary>
        private static long seedUniquifier = 8682522807148012L;

        private const long Multiplier = 0x5DEECE66DL;
        private const long Addend = 0xBL;
        private const long Mask = (1L << 48) - 1;

        private long seed;

        public Random() : this(Interlocked.Increment(ref seedUniquifier) ^ Stopwatch.GetTimestamp()) { }

        public Random(long seed)
        {
            SetSeed(seed);
        }

        public void SetSeed(long s)
        {
            // Mixes the seed with the multiplier and keeps the low 48 bits, which are the
            // generator's entire state.
            seed = (s ^ Multiplier) & Mask;
        }

        protected int Next(int bits)
        {
            seed = (seed * Multiplier + Addend) & Mask;
            // Returns the top bits of the 48-bit state: Next(32) shifts right by 16, and Next(1)
            // shifts right by 47.
            return (int)((long)((ulong)seed >> (48 - bits)));
        }

        public virtual int NextInt()
        {
            return Next(32);
        }

        public virtual int NextInt(int bound)
        {
            if (bound <= 0)
                throw new IllegalArgumentException("bound must be positive");

            var r = Next(31);
            var m = bound - 1;
            // For power-of-two bounds, scales the 31 random bits: bound 8 gives r * 8 >> 31, which
            // is the top three bits of r.
            if ((bound & m) == 0)  // i.e., bound is a power of 2
                return (int)((bound * (long)r) >> 31);

            // Rejects draws that fall in the last, incomplete block of bound values. u - r + m
            // goes negative only when that block would pass int.MaxValue, and in that case a fresh
            // value is drawn.
            for (int u = r;
                 u - (r = u % bound) + m < 0;
                 u = Next(31))   ;
            return r;
        }

        public virtual long NextLong()
        {
            return ((long)Next(32) << 32) + Next(32);
        }

        public bool NextBoolean()
        {
            return Next(1) != 0;
        }

        public float NextFloat()
        {
            return Next(24) / ((float)(1 << 24));
        }

        public double NextDouble()
        {
            // Combines 26 and 27 bits into a 53-bit integer and scales it into [0, 1).
            return (((long)Next(26) << 27) + Next(27)) * (1.0 / (1L << 53));
        }

        public virtual void NextBytes(sbyte[] bytes)
        {
            int i = 0;
            int len = bytes.Length;
            while (i < len)
            {
                var rnd = NextInt();
                // Each int fills up to four bytes, lowest byte first; a 6-byte array uses two ints
                // and drops the top two bytes of the second.
                for (var n = System.Math.Min(len - i, 4); n-- > 0; rnd >>= 8)
                    bytes[i++] = (sbyte)rnd;
            }
        }
    }
}

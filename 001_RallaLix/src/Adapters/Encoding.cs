/*
 * Resolves charset names to Encoding instances whose encoder writes '?' for unmappable characters
 * and whose decoder substitutes the string from Messages.cb(). GetCachedEncoding trims the name
 * and looks it up in a case-insensitive concurrent cache. On a miss, ResolveEncoding checks a
 * fixed set of names held in Messages and then falls back to Encoding.GetEncoding, and
 * WithReplacementFallback clones the result with both fallbacks. The static constructor builds the
 * shared Utf8 instance without a byte-order mark and registers the code-pages provider that code
 * page 1252 needs.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using RallaLix.Java.Io;
using ja;

namespace Adapters;

/**
 * Maps Java charset names to .NET encodings.
 */
internal static class EncodingLookup
{
    public static readonly Encoding Utf8;

    /// <summary>
    /// Keyed by the trimmed name, ignoring case; GetOrAdd may run the factory more than once under
    /// contention, and a name whose resolution throws is never stored.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Encoding> cache =
        new(StringComparer.OrdinalIgnoreCase);

    static EncodingLookup()
    {
        Utf8 = WithReplacementFallback(new UTF8Encoding(false));
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public static Encoding WithReplacementFallback(Encoding s)
    {
        // Clone gives a writable copy, because built-in instances such as Encoding.Latin1 are
        // read-only and throw when their fallbacks are set.
        var e = (Encoding)s.Clone();
        e.EncoderFallback = QuestionMarkFallback.Instance;
        e.DecoderFallback = new DecoderReplacementFallback(Messages.cb());
        return e;
    }

    public static Encoding GetCachedEncoding(string s) =>
        cache.GetOrAdd(s.Trim(), n => WithReplacementFallback(ResolveEncoding(n)));

    private static Encoding ResolveEncoding(string s)
    {
        // Every comparison below uses this trimmed, upper-cased form, and only the final
        // GetEncoding call sees the caller's spelling.
        var name = s.Trim().ToUpperInvariant();

        if (name == Messages.E() || name == Messages.G())
        {
            return Utf8;
        }

        if (name == Messages.F() || name == Messages.cC() || name == Messages.g() || name == Messages.e())
        {
            return Encoding.Latin1;
        }

        if (name == Messages.f() || name == Messages.H())
        {
            return Encoding.ASCII;
        }

        if (name == Messages.h())
        {
            // Big-endian with a byte-order mark; the next two branches are big-endian and
            // little-endian without one.
            return new UnicodeEncoding(true, true);
        }

        if (name == Messages.I() || name == Messages.cD())
        {
            return new UnicodeEncoding(true, false);
        }

        if (name == Messages.i() || name == Messages.cd())
        {
            return new UnicodeEncoding(false, false);
        }

        if (name == Messages.cc() || name == Messages.cE())
        {
            return Encoding.GetEncoding(1252);
        }

        try
        {
            return Encoding.GetEncoding(s);
        }
        catch (ArgumentException)
        {
            throw new UnsupportedEncodingException(s);
        }
    }
}

internal sealed class QuestionMarkFallback : EncoderFallback
{
    public static readonly QuestionMarkFallback Instance = new();

    public override int MaxCharCount => 1;

    public override EncoderFallbackBuffer CreateFallbackBuffer() => new QuestionMarkBuffer();

    private sealed class QuestionMarkBuffer : EncoderFallbackBuffer
    {
        private int pending;

        /// <summary>
        /// Each unmappable char, or each surrogate pair in the next overload, yields exactly one
        /// '?'.
        /// </summary>
        public override bool Fallback(char charUnknown, int index)
        {
            pending = 1;
            return true;
        }

        public override bool Fallback(char charUnknownHigh, char charUnknownLow, int index)
        {
            pending = 1;
            return true;
        }

        /// <summary>
        /// Returns '?' once per fallback and '\0' after that; MovePrevious restores the count so
        /// that the same '?' can be read again.
        /// </summary>
        public override char GetNextChar()
        {
            if (pending <= 0 || pending-- <= 0)
            {
                return '\0';
            }

            return '?';
        }

        public override bool MovePrevious()
        {
            if (pending < 1)
            {
                pending++;
                return true;
            }

            return false;
        }

        public override int Remaining => pending;

        public override void Reset()
        {
            pending = 0;
        }
    }
}

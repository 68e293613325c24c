/*
 * Maps charset names onto System.Text.Encoding objects. Charset pairs a canonical name with an
 * Encoding, and its encoder and decoder use that Encoding to test whether text can be encoded and
 * to turn ByteBuffer contents into strings. ForName normalises aliases through MapName and gets
 * the Encoding from Adapters.EncodingLookup, while StandardCharsets holds preset instances named
 * with the same Messages constants that MapName returns. Strict handling asks for an Encoding on
 * the same code page with exception fallbacks, and decode failures surface as
 * CharacterCodingException, which is an IOException.
 */
using System;
using System.IO;
using System.Text;
using ja;

namespace RallaLix.Java.Nio.Charset
{
    /// <summary>Java Charset mapped onto .NET's Encoding.</summary>
    public class Charset
    {
        /// <summary>
        /// The name returned by Name, DisplayName and ToString, and the only basis of equality; the
        /// Encoding is never compared.
        /// </summary>
        private readonly string dotNetName;
        private readonly Encoding encoding;

        internal Encoding GetEncoding() => this.encoding;

        internal Charset(string name, Encoding encoding)
        {
            this.dotNetName = name;
            this.encoding = encoding;
        }

        public static Charset ForName(string charsetName)
        {
            // The name stored is the canonicalised one, but the lookup receives the caller's
            // original spelling.
            return new Charset(MapName(charsetName), Adapters.EncodingLookup.GetCachedEncoding(charsetName));
        }

        /// <summary>
        /// Only an IOException from the lookup counts as unsupported; any other exception
        /// propagates to the caller.
        /// </summary>
        public static bool IsSupported(string charsetName)
        {
            try
            {
                Adapters.EncodingLookup.GetCachedEncoding(charsetName);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns the shared UTF_8 instance, whatever the platform's own default is.
        /// </summary>
        public static Charset DefaultCharset()
        {
            return StandardCharsets.UTF_8;
        }

        /// <summary>
        /// Compares the upper-cased name against alias constants and returns the canonical name
        /// used by StandardCharsets, so ForName on a recognised alias yields a Charset equal to the
        /// matching standard one. Unrecognised names come back with their original casing.
        /// </summary>
        private static string MapName(string name)
        {
            string upper = name.ToUpperInvariant();
            if (upper == Messages.E())
                return Messages.G();
            if (upper == Messages.e() || upper == Messages.F())
                return Messages.g();
            if (upper == Messages.f())
                return Messages.H();
            return name;
        }

        public string Name() => this.dotNetName;
        public string DisplayName() => this.dotNetName;

        public CharsetEncoder NewEncoder()
        {
            return new CharsetEncoder(this);
        }

        public CharsetDecoder NewDecoder()
        {
            return new CharsetDecoder(this.encoding);
        }

        public override string ToString() => this.dotNetName;
        /// <summary>
        /// Equality ignores case, and the hash uses the invariant upper-case name, so names that
        /// differ only in case hash alike.
        /// </summary>
        public override bool Equals(object obj) => obj is Charset cs && string.Equals(cs.dotNetName, dotNetName, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => this.dotNetName.ToUpperInvariant().GetHashCode();
    }

    /// <summary>Minimal charset encoder.</summary>
    public sealed class CharsetEncoder
    {
        private readonly Encoding encoding;

        internal CharsetEncoder(Charset cs)
        {
            // Rebuilds the encoding for the same code page with exception fallbacks, so an
            // unencodable character throws instead of being replaced. CanEncode relies on this.
            this.encoding = System.Text.Encoding.GetEncoding(cs.GetEncoding().CodePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
        }

        public bool CanEncode(char c) => CanEncode(c.ToString());

        /// <summary>
        /// Encodes the whole string and throws the bytes away. The result is true only if no
        /// character triggered the fallback.
        /// </summary>
        public bool CanEncode(string s)
        {
            try
            {
                encoding.GetBytes(s);
                return true;
            }
            catch (EncoderFallbackException)
            {
                return false;
            }
        }
    }

    /// <summary>Standard Charsets.</summary>
    public static class StandardCharsets
    {
        /// <summary>
        /// UTF_8 uses a preset Encoding. The others are either looked up by their canonical name or
        /// built directly as UnicodeEncoding with the stated byte order and byte order mark
        /// setting.
        /// </summary>
        public static readonly Charset UTF_8 = new(Messages.G(), Adapters.EncodingLookup.Utf8);
        public static readonly Charset ISO_8859_1 = new(Messages.g(), Adapters.EncodingLookup.GetCachedEncoding(Messages.g()));
        public static readonly Charset US_ASCII = new(Messages.H(), Adapters.EncodingLookup.GetCachedEncoding(Messages.H()));
        public static readonly Charset UTF_16 = new(Messages.h(), new UnicodeEncoding(bigEndian: true, byteOrderMark: true));
        public static readonly Charset UTF_16BE = new(Messages.I(), new UnicodeEncoding(bigEndian: true, byteOrderMark: false));
        public static readonly Charset UTF_16LE = new(Messages.i(), new UnicodeEncoding(bigEndian: false, byteOrderMark: false));
    }

    /// <summary>Minimal charset decoder.</summary>
    public sealed class CharsetDecoder
    {
        private readonly Encoding encoding;
        /// <summary>
        /// True when an error action was set to REPORT. IGNORE and REPLACE both leave the base
        /// encoding's own fallback in effect.
        /// </summary>
        private bool reportErrors;

        internal CharsetDecoder(Encoding encoding)
        {
            this.encoding = encoding;
        }

        /// <summary>
        /// Assigns reportErrors, while OnUnmappableCharacter only ORs into it, so call order
        /// matters. OnUnmappableCharacter(REPORT) followed by OnMalformedInput(REPLACE) leaves
        /// errors unreported.
        /// </summary>
        public CharsetDecoder OnMalformedInput(CodingErrorAction action)
        {
            reportErrors = action == CodingErrorAction.REPORT;
            return this;
        }

        public CharsetDecoder OnUnmappableCharacter(CodingErrorAction action)
        {
            reportErrors |= action == CodingErrorAction.REPORT;
            return this;
        }

        /// <summary>
        /// Consumes every remaining byte of input, moving its position to its limit, and decodes
        /// them in one pass. In reporting mode a strict encoding for the same code page is built on
        /// each call, and a DecoderFallbackException is rethrown as CharacterCodingException with
        /// the same message.
        /// </summary>
        public string Decode(ByteBuffer input)
        {
            sbyte[] jb = new sbyte[input.Remaining()];
            input.Get(jb);

            System.Text.Encoding enc = reportErrors
                ? System.Text.Encoding.GetEncoding(encoding.CodePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback)
                : encoding;

            try
            {
                return enc.GetString((byte[])(object)jb);
            }
            catch (DecoderFallbackException ce)
            {
                throw new CharacterCodingException(ce.Message);
            }
        }
    }

    /// <summary>Java CodingErrorAction.</summary>
    public sealed class CodingErrorAction
    {
        /// <summary>
        /// Three fixed instances, compared by reference. The private constructor allows no others,
        /// and the name is used only by ToString.
        /// </summary>
        public static readonly CodingErrorAction IGNORE = new(Messages.J());
        public static readonly CodingErrorAction REPLACE = new(Messages.j());
        public static readonly CodingErrorAction REPORT = new(Messages.K());

        private readonly string name;

        private CodingErrorAction(string name)
        {
            this.name = name;
        }

        public override string ToString() => this.name;
    }

    /// <summary>Java CharacterCodingException.</summary>
    public class CharacterCodingException : System.IO.IOException
    {
        public CharacterCodingException() : base() { }
        public CharacterCodingException(string message) : base(message) { }
    }
}

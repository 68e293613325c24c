/*
 * Finds indirect objects with the same structure and points every reference to them at one shared
 * copy. Deduplicate hashes depth-first from the trailer's Root and Info through the Hash
 * overloads, recording each object's hash and any redirect in one HashState. Only after all
 * hashing ends does Rewrite walk the trailer and every stored object, swapping redirected
 * references for canonical ones. Hashes of referenced objects go into their parents' hashes, so
 * parents that differ only by pointing at duplicate children also collapse.
 */
using System;
using RallaLix.Helpers;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;
using RallaLix.Engine.Pdf.Cos;

namespace RallaLix.Engine.Pdf.Optimizer.Internal
{
    /// <summary>
    /// Collapses structurally identical indirect objects onto one copy, using
    /// a SHA-256 structural hash of each object's value and of its stream
    /// bytes. Font, font descriptor and page dictionaries, and dictionaries
    /// with a /P entry, keep their own copies.
    /// </summary>
    public sealed partial class ContentDeduplicator
    {
        private ContentDeduplicator()
        {
        }

        /// <summary>
        /// Redirects references to duplicate objects to a single canonical
        /// copy. Redirected objects are orphaned rather than removed.
        /// </summary>
        /// <param name="document">The document to rewrite in place</param>
        /// <returns>the number of objects redirected to a duplicate</returns>
        public static int Deduplicate(COSDocument document)
        {
            HashState state = new HashState(document);
            COSDictionary trailer = document.GetTrailer();
            // Only objects reachable from Root and Info are hashed, so an object reachable only
            // from other trailer entries never becomes canonical and is never redirected.
            Hash(trailer.GetItem(COSName.ROOT), state);
            Hash(trailer.GetItem(COSName.INFO), state);
            // With no duplicates the document is left untouched.
            if (state.redirects.IsEmpty())
            {
                return 0;
            }

            // The trailer is rewritten first, so Root or Info references that point at a duplicate
            // move to the canonical copy.
            Rewrite(trailer, document, state.redirects);
            // Walk a snapshot of the object keys.
            foreach (COSObjectKey key in new ArrayList<COSObjectKey>(document.GetObjectKeys()))
            {
                // Every stored object is rewritten, orphaned duplicates included, so references
                // nested in any direct dictionary or array are redirected.
                Rewrite(document.GetObject(key), document, state.redirects);
            }
            // The count is the number of redirected keys, not the number of rewritten references.
            return state.redirects.Size();
        }

        // Hashes an indirect object once and registers colliding objects
        // for redirection to the first one seen.
        private static string Hash(COSObjectKey key, HashState state)
        {
            // The memo means each key is hashed once, and a shared subtree costs one digest
            // however often it is referenced.
            string known = state.hashOf.Get(key);
            if (known != null)
            {
                return known;
            }
            // A key still on the recursion stack means a reference cycle, so a placeholder built
            // from the key stands in for the target's hash and ends the recursion.
            if (state.visiting.Contains(key))
            {
                return "C" + key;
            }
            state.visiting.Add(key);
            COSBase value = state.document.GetObject(key);
            string hash = Hash(value, state);
            state.visiting.Remove(key);
            state.hashOf.Put(key, hash);
            // Objects that cannot be hashed still get a hash, so parents that reference them hash
            // consistently, but they are never canonical or redirected. Example: identical streams
            // 5 0 and 9 0 give canonicalForHash {h → 5 0} and redirects {9 0 → 5 0}, because 5 0
            // is met first.
            if (Hashable(value))
            {
                COSObjectKey canonical = state.canonicalForHash.Get(hash);
                if (canonical == null)
                {
                    state.canonicalForHash.Put(hash, key);
                }
                else if (!canonical.Equals(key))
                {
                    state.redirects.Put(key, canonical);
                }
            }
            return hash;
        }

        /// <summary>
        /// Non-dictionaries always qualify; streams pass through the dictionary checks because they
        /// are cast as dictionaries below.
        /// </summary>
        private static bool Hashable(COSBase value)
        {
            if (!(value is COSDictionary))
            {
                return true;
            }
            COSDictionary dict = (COSDictionary)value;
            string type = dict.GetNameAsString(COSName.TYPE);
            // Font, font descriptor and page dictionaries always keep their own copies, even when
            // they are byte-identical.
            if ("Font".Equals(type) || "FontDescriptor".Equals(type) || "Page".Equals(type))
            {
                return false;
            }
            // Dictionaries that carry a /P entry are also excluded.
            return !dict.ContainsKey(COSName.P);
        }

        /// <summary>
        /// Each kind gets a one-character prefix, so the name /1 and the number 1 give "/1" and
        /// "#1" and cannot collide. Scalars stay literal, while streams, dictionaries and arrays
        /// reduce to SHA-256 hex.
        /// </summary>
        private static string Hash(COSBase value, HashState state)
        {
            if (value == null)
            {
                // A null value hashes as "n", apart from COSNull's "z".
                return "n";
            }
            if (value is COSObject)
            {
                // A reference hashes through its target, so two references to distinct but
                // identical objects hash the same.
                return "R" + Hash(((COSObject)value).GetIndirectKey(), state);
            }
            if (value is COSStream)
            {
                // Stream data is hashed raw, without decoding, and missing data counts as zero
                // bytes.
                string dictHash = Hash((COSDictionary)(COSStream)value, state);
                string dataHash = Hex(state.digest.Digest(OrEmpty(((COSStream)value).GetRawData())));
                // The "S" prefix keeps a stream apart from a plain dictionary with the same
                // entries.
                return Hash("S" + dictHash + ":" + dataHash + "|", state);
            }
            if (value is COSDictionary)
            {
                return Hash("D" + Hash((COSDictionary)value, state) + "|", state);
            }
            if (value is COSArray)
            {
                // Elements are joined in order, so [1 2] and [2 1] hash differently.
                StringBuilder sb = new StringBuilder("A[");
                COSArray array = (COSArray)value;
                for (int i = 0; i < array.Size(); i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    sb.Append(Hash(array.Get(i), state));
                }
                sb.Append(']');
                return Hash(sb.ToString(), state);
            }
            if (value is COSName)
            {
                return "/" + ((COSName)value).GetName();
            }
            if (value is COSString)
            {
                // String bytes are hex-encoded, so any byte value stays distinct in the hash text.
                return "'" + Hex(((COSString)value).GetBytes());
            }
            if (value is COSNumber || value is COSBoolean)
            {
                return "#" + value.ToString();
            }
            if (value is COSNull)
            {
                return "z";
            }
            return "?" + value.ToString();
        }

        private static string Hash(COSDictionary dict, HashState state)
        {
            // Key names are sorted, so entry order does not count: {/B 1 /A 2} and {/A 2 /B 1}
            // both give "A=#2;B=#1;".
            List<string> keys = new ArrayList<string>();
            foreach (COSName name in dict.KeySet())
            {
                keys.Add(name.GetName());
            }
            Collections.Sort(keys);
            StringBuilder sb = new StringBuilder();
            foreach (string key in keys)
            {
                sb.Append(key).Append('=').Append(Hash(dict.GetItem(key), state)).Append(';');
            }
            return sb.ToString();
        }

        private static string Hash(string s, HashState state)
        {
            // The text is digested as UTF-8 with the shared digest, which resets after each call.
            return Hex(state.digest.Digest(JString.GetBytes(s, StandardCharsets.UTF_8)));
        }

        // Replaces every reference to a redirected object with one to its
        // canonical copy.
        private static void Rewrite(COSBase value, COSDocument document, Map<COSObjectKey, COSObjectKey> redirects)
        {
            // Only dictionaries, including stream dictionaries, and arrays hold references, so
            // other values need no walk.
            if (value is COSDictionary)
            {
                COSDictionary dict = (COSDictionary)value;
                // The loop runs over a copy of the key set because entries are replaced during it.
                foreach (COSName name in new ArrayList<COSName>(dict.KeySet()))
                {
                    COSBase child = dict.GetItem(name);
                    COSBase replaced = RedirectIfReference(child, document, redirects);
                    // A reference test finds the one case where RedirectIfReference built a new
                    // object.
                    if (replaced != child)
                    {
                        dict.SetItem(name, replaced);
                    }
                }
            }
            else if (value is COSArray)
            {
                COSArray array = (COSArray)value;
                for (int i = 0; i < array.Size(); i++)
                {
                    COSBase child = array.Get(i);
                    COSBase replaced = RedirectIfReference(child, document, redirects);
                    if (replaced != child)
                    {
                        array.Set(i, replaced);
                    }
                }
            }
        }

        private static COSBase RedirectIfReference(COSBase value, COSDocument document, Map<COSObjectKey, COSObjectKey> redirects)
        {
            if (value is COSObject)
            {
                // One hop is enough, because a key is either canonical or redirected and never
                // both.
                COSObjectKey canonical = redirects.Get(((COSObject)value).GetIndirectKey());
                if (canonical == null)
                {
                    return value;
                }
                return new COSObject(document, canonical);
            }
            // Direct containers are changed in place and returned as the same instance, so the
            // caller stores nothing.
            if (value is COSDictionary || value is COSArray)
            {
                Rewrite(value, document, redirects);
            }
            return value;
        }

        private static sbyte[] OrEmpty(sbyte[] b)
        {
            if (b == null)
            {
                return new sbyte[0];
            }
            return b;
        }

        private static string Hex(sbyte[] bytes)
        {
            // Each byte gives two lowercase hex digits, and the mask keeps a negative sbyte's high
            // nibble in 0..15; -1 gives "ff".
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (sbyte b in bytes)
            {
                sb.Append(JCharacter.ForDigit((b >> 4) & 0xF, 16));
                sb.Append(JCharacter.ForDigit(b & 0xF, 16));
            }
            return sb.ToString();
        }

        /// <summary>Per-document hashing inputs.</summary>
        public sealed partial class HashState
        {
            /// <summary>
            /// The hash memo, keyed by object.
            /// </summary>
            public readonly Map<COSObjectKey, string> hashOf;
            /// <summary>
            /// Keys currently being hashed, used to detect cycles.
            /// </summary>
            public readonly Set<COSObjectKey> visiting;
            /// <summary>
            /// Maps each hash to the first key seen with it.
            /// </summary>
            public readonly Map<string, COSObjectKey> canonicalForHash;
            public readonly Map<COSObjectKey, COSObjectKey> redirects;
            public readonly MessageDigest digest;
            public readonly COSDocument document;

            public HashState(COSDocument document)
            {
                hashOf = new HashMap<COSObjectKey, string>();
                visiting = new HashSet<COSObjectKey>();
                canonicalForHash = new LinkedHashMap<string, COSObjectKey>();
                redirects = new HashMap<COSObjectKey, COSObjectKey>();
                this.document = document;
                try
                {
                    digest = MessageDigest.GetInstance(Algorithm.SHA_256);
                }
                catch (NoSuchAlgorithmException e)
                {
                    throw new IllegalStateException("SHA-256 is required by the Java specification", e);
                }
            }
        }
    }
}

/*
 * Checks the Java-style library under RallaLix.Java against behaviour Java code relies on. It
 * covers collections and their iterators, map defaults and ordering, number parsing and rounding,
 * zlib streams, a cyclic barrier, regular expressions and character properties. The zip checks
 * round-trip data against System.IO.Compression in both directions. A length-only comparator
 * creates ties, so stable sorting can be seen.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Xunit;

namespace RallaLix.Tests
{
    public class JavaUtilTests
    {
        private sealed class ByLength : Comparator<string>
        {
            /// <summary>
            /// Orders by length alone, so strings of equal length compare as equal.
            /// </summary>
            public int Compare(string a, string b) => a.Length - b.Length;
        }

        [Fact]
        public void HashMapKeepsEveryEntryAcrossResizesAndNullKey()
        {
            var map = new HashMap<string, int?>();
            for (int i = 0; i < 100; i++)
                map.Put("k" + i, i);
            map.Put(null, -1);
            // The null key counts as an entry: 100 + 1.
            Assert.Equal(101, map.Size());
            Assert.Equal(57, map.Get("k57"));
            Assert.Equal(-1, map.Get(null));
            // Remove returns the value it took out.
            Assert.Equal(57, map.Remove("k57"));
            Assert.False(map.ContainsKey("k57"));
        }

        [Fact]
        public void HashMapIteratorFailsFastButAllowsItsOwnRemove()
        {
            var map = new HashMap<string, string>();
            map.Put("a", "1");
            map.Put("b", "2");
            var it = map.KeySet().Iterator();
            it.Next();
            // An iterator's own Remove is allowed and keeps the iterator usable.
            it.Remove();
            Assert.Equal(1, map.Size());
            it = map.KeySet().Iterator();
            // Put adds a key after this iterator was made, so its next Next must throw.
            map.Put("c", "3");
            Assert.Throws<ConcurrentModificationException>(() => it.Next());
        }

        [Fact]
        public void TreeMapNavigatesInKeyOrder()
        {
            var map = new TreeMap<int?, string>();
            foreach (var k in new int?[] { 30, 10, 20 })
                map.Put(k, "v" + k);
            Assert.Equal(new int?[] { 10, 20, 30 }, map.KeySet().ToArray(new int?[0]));
            // FloorKey(25) is the greatest key ≤ 25; CeilingKey is the least ≥ 25; LowerKey is
            // strictly below; HigherKey of the largest key is null.
            Assert.Equal(20, map.FloorKey(25));
            Assert.Equal(30, map.CeilingKey(25));
            Assert.Equal(10, map.LowerKey(20));
            Assert.Null(map.HigherKey(30));
            // HeadMap excludes its bound, 30.
            Assert.Equal(new int?[] { 10, 20 }, map.HeadMap(30).KeySet().ToArray(new int?[0]));
            Assert.Equal(30, map.DescendingMap().FirstKey());
        }

        [Fact]
        public void TreeMapEntryIteratorRemovesFromTheMap()
        {
            var map = new TreeMap<string, int?>();
            map.Put("a", 1);
            map.Put("b", 2);
            var it = map.EntrySet().Iterator();
            while (it.HasNext())
                if (it.Next().GetKey() == "a")
                    it.Remove();
            Assert.Equal("{b=2}", map.ToString());
        }

        [Fact]
        public void ListIteratorAndSubListEditTheList()
        {
            var list = new ArrayList<string>(new[] { "a", "b", "c", "d" });
            // Next returns a; Add puts x after it (a,x,b,c,d); Next returns b; Set makes it B;
            // Previous returns B again; Remove drops the element Previous returned, leaving
            // a,x,c,d.
            var li = list.ListIterator();
            li.Next();
            li.Add("x");
            Assert.Equal("b", li.Next());
            li.Set("B");
            li.Previous();
            li.Remove();
            Assert.Equal("[a, x, c, d]", list.ToString());
            // SubList(1,3) is a view of x and c, so clearing it removes them from list.
            list.SubList(1, 3).Clear();
            Assert.Equal("[a, d]", list.ToString());
        }

        [Fact]
        public void CollectionsSortIsStableAndBinarySearchGivesInsertionPoint()
        {
            var list = new ArrayList<string>(new[] { "ccc", "b", "aa", "a", "bb" });
            Collections.Sort(list, new ByLength());
            // Lengths are 3,1,2,1,2; b and a tie and keep their input order, as do aa and bb.
            Assert.Equal("[b, a, aa, bb, ccc]", list.ToString());
            var sorted = Arrays.AsList("a", "c", "e");
            Assert.Equal(1, Collections.BinarySearch(sorted, "c"));
            // "d" would go at index 2, so the result is −2 − 1 = −3.
            Assert.Equal(-3, Collections.BinarySearch(sorted, "d"));
        }

        [Fact]
        public void NaturalOrderIsJavas()
        {
            // Strings compare by UTF-16 code, so 'Z' (90) precedes 'a' (97); NaN sorts above +∞
            // and −0.0 below 0.0, as Java's Double.compare does.
            Assert.True(Comparator.NaturalCompare("Z", "a") < 0);
            Assert.True(Comparator.NaturalCompare(double.NaN, double.PositiveInfinity) > 0);
            Assert.True(Comparator.NaturalCompare(-0.0, 0.0) < 0);
            var set = new TreeSet<string>(new[] { "b", "B", "a" });
            // Natural order puts upper-case B first.
            Assert.Equal("[B, a, b]", set.ToString());
        }

        [Fact]
        public void SetsOfDifferentKindsAreEqualWhenTheyHoldTheSameElements()
        {
            var hash = new HashSet<string>(new[] { "x", "y" });
            var tree = new TreeSet<string>(new[] { "y", "x" });
            // Equality must hold both ways across implementations, and equal sets must share a
            // hash code.
            Assert.True(hash.Equals(tree));
            Assert.True(tree.Equals(hash));
            Assert.Equal(hash.GetHashCode(), tree.GetHashCode());
        }

        [Fact]
        public void IdentityHashMapTellsEqualKeysApart()
        {
            // new string gives two distinct instances with equal content, and the literal "kk" is
            // a third instance.
            string k1 = new string('k', 2), k2 = new string('k', 2);
            var map = new IdentityHashMap<string, int?>();
            map.Put(k1, 1);
            map.Put(k2, 2);
            Assert.Equal(2, map.Size());
            Assert.Equal(2, map.Get(k2));
            Assert.False(map.ContainsKey("kk"));
            // Removing through the key set removes the entry from the map.
            Assert.True(map.KeySet().Remove(k1));
            Assert.Equal(1, map.Size());
        }

        [Fact]
        public void MapDefaultsComputeAndMerge()
        {
            Map<string, int?> map = new TreeMap<string, int?>();
            // For an absent key the function's 1 is stored and returned.
            Assert.Equal(1, map.ComputeIfAbsent("a", k => 1));
            // The present value 1 merged with 2 gives 3.
            Assert.Equal(3, map.Merge("a", 2, (x, y) => x + y));
            // A merge function returning null removes the entry, and Merge returns null.
            Assert.Null(map.Merge("a", 0, (x, y) => null));
            Assert.False(map.ContainsKey("a"));
            Assert.Equal(7, map.GetOrDefault("b", 7));
        }

        [Fact]
        public void QueuesPollInTheirOrder()
        {
            var pq = new PriorityQueue<int?>();
            foreach (var i in new int?[] { 5, 1, 4, 2 })
                pq.Offer(i);
            // Polls come out smallest first, whatever the order of offers.
            Assert.Equal(new int?[] { 1, 2, 4, 5 }, new[] { pq.Poll(), pq.Poll(), pq.Poll(), pq.Poll() });
            var stack = new ArrayDeque<string>();
            stack.Push("a");
            stack.Push("b");
            // Push and Pop work at the same end, so the last pushed comes out first.
            Assert.Equal("b", stack.Pop());
            Assert.Equal("a", stack.Peek());
        }

        [Fact]
        public void LongParsingKeepsJavasRangeAndMessages()
        {
            // Long.MinValue parses even though its magnitude is one more than long.MaxValue.
            Assert.Equal(long.MinValue, JLong.ParseLong("-9223372036854775808"));
            Assert.Equal(255, JInteger.ParseInt("ff", 16));
            // One above long.MaxValue fails with Java's message form.
            var e = Assert.Throws<NumberFormatException>(() => JLong.ParseLong("9223372036854775808"));
            Assert.Equal("For input string: \"9223372036854775808\"", e.Message);
            // One above int.MaxValue.
            Assert.Throws<NumberFormatException>(() => JInteger.ParseInt("2147483648"));
            // A lone sign has no digits.
            Assert.Throws<NumberFormatException>(() => JLong.ParseLong("-"));
            // 'g' is no hex digit; the message names the radix.
            Assert.Contains("under radix 16", Assert.Throws<NumberFormatException>(() => JInteger.ParseInt("g", 16)).Message);
        }

        [Fact]
        public void FloatingPointParsingReadsSignedInfinities()
        {
            Assert.Equal(double.PositiveInfinity, JDouble.ParseDouble("Infinity"));
            // An explicit plus sign is accepted as well as a minus.
            Assert.Equal(double.PositiveInfinity, JDouble.ParseDouble("+Infinity"));
            Assert.Equal(double.NegativeInfinity, JDouble.ParseDouble("-Infinity"));
            Assert.Equal(float.NegativeInfinity, JFloat.ParseFloat("-Infinity"));
        }

        [Fact]
        public void MathRoundsHalfUpAndAbsWraps()
        {
            // Rounds half up: 2.5 gives 3 and −2.5 gives −2, not away from zero.
            Assert.Equal(3, JMath.Round(2.5));
            Assert.Equal(-2, JMath.Round(-2.5));
            // The largest double below 0.5 must give 0; adding 0.5 to it in double arithmetic
            // would round to 1.0.
            Assert.Equal(0, JMath.Round(0.49999999999999994));
            // NaN gives 0, and the float overload saturates 1e20 to int.MaxValue.
            Assert.Equal(0, JMath.Round(float.NaN));
            Assert.Equal(int.MaxValue, JMath.Round(1e20f));
            // Abs(int.MinValue) wraps to itself, since 2^31 has no int form.
            Assert.Equal(int.MinValue, JMath.Abs(int.MinValue));
        }

        [Fact]
        public void InflaterFedInPiecesHandsOutEachByteOnce()
        {
            var plain = new byte[3000];
            // Byte i is i × 7 mod 251, e.g. byte 40 is 280 − 251 = 29.
            for (int i = 0; i < plain.Length; i++) plain[i] = (byte)(i * 7 % 251);
            var zipped = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(zipped, System.IO.Compression.CompressionLevel.Optimal, true))
                z.Write(plain, 0, plain.Length);
            var data = (sbyte[])(object)zipped.ToArray();
            var inflater = new RallaLix.Java.Util.Zip.Inflater();
            // Only the first half of the zlib stream is supplied, so the first Inflate can give
            // back only part of the data.
            inflater.SetInput(data, 0, data.Length / 2);
            var output = new sbyte[plain.Length + 100];
            int first = inflater.Inflate(output, 0, output.Length);
            // At least one byte, and not all 3000.
            Assert.InRange(first, 1, plain.Length - 1);
            // The second call writes after the first result, so any repeated or lost byte breaks
            // the equality below.
            inflater.SetInput(data, data.Length / 2, data.Length - data.Length / 2);
            int second = inflater.Inflate(output, first, output.Length - first);
            Assert.Equal((sbyte[])(object)plain, output[..(first + second)]);
        }

        [Fact]
        public void InflaterInputStreamReadsRawDeflateWithANoWrapInflater()
        {
            var raw = new System.IO.MemoryStream();
            using (var d = new System.IO.Compression.DeflateStream(raw, System.IO.Compression.CompressionLevel.Optimal, true))
                d.Write(new byte[] { 104, 105, 33 }, 0, 3);
            var stream = new RallaLix.Java.Util.Zip.InflaterInputStream(
                new RallaLix.Java.Io.ByteArrayInputStream((sbyte[])(object)raw.ToArray()), new RallaLix.Java.Util.Zip.Inflater(true));
            var output = new sbyte[8];
            // All three bytes come back in a single read.
            Assert.Equal(3, stream.Read(output, 0, output.Length));
            Assert.Equal(new sbyte[] { 104, 105, 33 }, output[..3]);
        }

        [Fact]
        public void DeflaterOutputStreamWritesRawDeflateForANoWrapDeflater()
        {
            var bytes = new RallaLix.Java.Io.ByteArrayOutputStream();
            // Level 9 with nowrap true, so the output is raw deflate that DeflateStream can read.
            var stream = new RallaLix.Java.Util.Zip.DeflaterOutputStream(bytes, new RallaLix.Java.Util.Zip.Deflater(9, true));
            stream.Write(new sbyte[] { 104, 105, 33 }, 0, 3);
            // Close finishes the deflate stream, so the last block is written before the bytes are
            // read.
            stream.Close();
            var raw = new System.IO.Compression.DeflateStream(
                new System.IO.MemoryStream((byte[])(object)bytes.ToByteArray()), System.IO.Compression.CompressionMode.Decompress);
            var output = new System.IO.MemoryStream();
            raw.CopyTo(output);
            Assert.Equal(new byte[] { 104, 105, 33 }, output.ToArray());
        }

        /// <summary>
        /// Barrier action that always throws.
        /// </summary>
        private sealed class FailingAction : Runnable
        {
            public void Run() => throw new System.InvalidOperationException();
        }

        [Fact]
        public void CyclicBarrierBreaksForWaitersWhenItsActionThrows()
        {
            var barrier = new RallaLix.Java.Util.Concurrent.CyclicBarrier(2, new FailingAction());
            // Each party waits at most 5 seconds, so a barrier that never trips fails instead of
            // hanging.
            System.Func<int> arrive = () => barrier.Await(5, RallaLix.Java.Util.Concurrent.TimeUnit.SECONDS);
            var parties = new[] { System.Threading.Tasks.Task.Run(arrive), System.Threading.Tasks.Task.Run(arrive) };
            // Both tasks must end in an exception; only the exception types are kept.
            var thrown = System.Array.ConvertAll(parties, t => Assert.ThrowsAny<System.Exception>(() => t.GetAwaiter().GetResult()).GetType());
            Assert.Contains(typeof(System.InvalidOperationException), thrown);
            // One party gets the action's own exception and the other BrokenBarrierException, and
            // the barrier stays broken.
            Assert.Contains(typeof(RallaLix.Java.Util.Concurrent.BrokenBarrierException), thrown);
            Assert.True(barrier.IsBroken());
        }

        [Fact]
        public void MatcherFindStaysInsideItsRegion()
        {
            var matcher = RallaLix.Java.Util.Regex.Pattern.Compile("\\d").Matcher("1a2b3");
            // Region [1,4) covers "a2b": the first find gives the '2' at index 2, and the '3' at
            // index 4 lies outside.
            matcher.Region(1, 4);
            Assert.True(matcher.Find());
            Assert.Equal(2, matcher.Start());
            Assert.False(matcher.Find());
        }

        [Fact]
        public void NegatedPosixPropertyExcludesItsClass()
        {
            // \P{Lower} matches any character except lower-case letters, so all of "AB1" matches.
            Assert.True(RallaLix.Java.Util.Regex.Pattern.Matches("\\P{Lower}+", "AB1"));
            Assert.False(RallaLix.Java.Util.Regex.Pattern.Matches("\\P{Digit}", "5"));
        }

        [Fact]
        public void ReplacementWithAnEscapedDollarBeforeADigitWritesTheDollar()
        {
            // In C# "\\$1" is \$1: the escaped dollar writes a literal $, and the 1 stays text
            // instead of naming group 1.
            Assert.Equal("$1", RallaLix.Java.Util.Regex.Pattern.Compile("(a)").Matcher("a").ReplaceAll("\\$1"));
        }

        [Fact]
        public void HorizontalWhitespaceMatchesNoDigitOrLetter()
        {
            // None of '8', '0' or 'e' is horizontal whitespace; the tab is.
            Assert.False(RallaLix.Java.Util.Regex.Pattern.Compile("\\h").Matcher("80e").Find());
            Assert.True(RallaLix.Java.Util.Regex.Pattern.Matches("a\\hb", "a\tb"));
        }

        [Fact]
        public void ScriptPropertyClassesMatchTheirBlocks()
        {
            // Script classes must match on their own and inside brackets, and reject a Latin
            // letter.
            Assert.True(RallaLix.Java.Util.Regex.Pattern.Matches("\\p{IsCJK}+", "\u4E2D\u6587"));
            Assert.False(RallaLix.Java.Util.Regex.Pattern.Matches("\\p{IsCJK}", "a"));
            Assert.True(RallaLix.Java.Util.Regex.Pattern.Matches("[\\p{IsBalinese}]+", "\u1B05\u1B13"));
            Assert.False(RallaLix.Java.Util.Regex.Pattern.Matches("\\p{IsBalinese}", "a"));
        }

        [Fact]
        public void DirectionalityFollowsTheBidiClasses()
        {
            // Values follow Java's directionality constants, e.g. 0 left-to-right, 1
            // right-to-left, 2 Arabic letter, 3 European number, 12 whitespace, 16 right-to-left
            // embedding.
            Assert.Equal(0, JCharacter.GetDirectionality('a'));
            Assert.Equal(1, JCharacter.GetDirectionality('\u05D0'));
            Assert.Equal(2, JCharacter.GetDirectionality('\u0627'));
            Assert.Equal(3, JCharacter.GetDirectionality('7'));
            Assert.Equal(6, JCharacter.GetDirectionality('\u0661'));
            Assert.Equal(7, JCharacter.GetDirectionality(','));
            Assert.Equal(8, JCharacter.GetDirectionality('\u0301'));
            Assert.Equal(12, JCharacter.GetDirectionality(' '));
            Assert.Equal(13, JCharacter.GetDirectionality('!'));
            Assert.Equal(16, JCharacter.GetDirectionality('\u202B'));
            Assert.Equal(JCharacter.UnicodeBlock.HEBREW, JCharacter.UnicodeBlock.Of('\u05D0'));
            Assert.Equal(JCharacter.UnicodeScript.HIRAGANA, JCharacter.UnicodeScriptOf(0x3042));
        }
    }
}

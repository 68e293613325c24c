/*
 * Reorders bidirectional text for display, working either on a plain string or on a list of inline
 * items. For a string, the constructor runs Process: digits are handled in place, BidiOrder
 * assigns an embedding level to each character, Arabic letters are shaped (which can shorten the
 * text), and characters at odd levels are mirrored through the static mirrorChars table. For a
 * list of items, Process2 only computes one level per item, and ReorderChunks later returns the
 * items in visual order. Both reorderings reverse maximal runs of positions, from the highest
 * level down to the lowest odd level. The text, length and orderLevels fields must stay aligned
 * index for index, which DoArabicShapping preserves by moving levels along with characters.
 */
using System;
using RallaLix.Engine.Html.Doc.Bidi;
using RallaLix.Engine.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Bidi
{
	/// <summary>
	/// Implementation of the four-level rendering algorithm for right-to-left and left-to-right languages
	/// </summary>
	public sealed class BidiText
	{
		/// <summary>
		/// Process and Process2 compare only against RUN_DIRECTION_RTL, so any other value gives a
		/// base paragraph level of 0.
		/// </summary>
		public const int RUN_DIRECTION_DEFAULT = 0;

		public const int RUN_DIRECTION_NO_BIDI = 1;

		public const int RUN_DIRECTION_LTR = 2;

		public const int RUN_DIRECTION_RTL = 3;

		/// <summary>
		/// Working character buffer that shaping and mirroring edit in place; only the first length
		/// entries are meaningful once shaping has shortened the text.
		/// </summary>
		protected internal char[] text;

		/// <summary>
		/// Set only by the list constructor; the string path leaves it null, so ReorderChunks
		/// depends on that constructor.
		/// </summary>
		protected internal ArrayList<RallaLix.Engine.Html.Doc.Render.InlineItem> chunks;

		/// <summary>
		/// Number of characters or items in use. It starts at the full size, but DoArabicShapping
		/// lowers it when shaped runs come out shorter than their source.
		/// </summary>
		protected internal int length;

		/// <summary>
		/// One embedding level per position. Odd means right-to-left, even means left-to-right;
		/// index i describes text[i] or the chunk at index i.
		/// </summary>
		protected internal sbyte[] orderLevels;

		/// <summary>
		/// Shared across instances and filled once in the static constructor. A lookup result of 0
		/// is treated as "no mirror" in MirrorGlyphs.
		/// </summary>
		protected internal static readonly IntHashtableTemporalImplement mirrorChars;

		/// <summary>
		/// Option flags forwarded unchanged to both ArabicLigaturizer calls; its default is 0.
		/// </summary>
		protected internal int arabicOptions;

		/// <summary>
		/// When false, DoArabicShapping returns at once, so length stays equal to the input length.
		/// </summary>
		private bool shapeArabic = true;

		/// <param name="text">
		/// A
		/// <see cref="string"/>
		/// that contains the client text
		/// </param>
		/// <param name="rtl">
		/// true for right-to-left rendering, false for left-to-right
		/// </param>
		public BidiText(string text, bool rtl)
			: this(text, rtl, true)
		{
		}

		/// <param name="text">
		/// A
		/// <see cref="string"/>
		/// that contains the client text
		/// </param>
		/// <param name="rtl">
		/// true for right-to-left rendering, false for left-to-right
		/// </param>
		/// <param name="shapeArabic">true to shape Arabic characters accordingly by appropriately replacing them with the Font's Unicode code points</param>
		public BidiText(string text, bool rtl, bool shapeArabic)
		{
			// The buffer is later changed in place by ProcessNumbers, shaping and mirroring, so
			// GetText reflects every processing step.
			this.text = JString.ToCharArray(text);
			// Initial logical length; from here on the methods use this field rather than
			// text.Length, because shaping can leave unused slots at the end of the array.
			length = this.text.Length;
			this.shapeArabic = shapeArabic;
			// All processing happens during construction, so GetText and GetProcessedText can be
			// called right after it.
			Process(rtl ? RUN_DIRECTION_RTL : RUN_DIRECTION_LTR);
		}

		/// <summary>Constructor that accepts an arraylist </summary>
		public BidiText(ArrayList<RallaLix.Engine.Html.Doc.Render.InlineItem> chunks, bool rtl)
		{
			// The list is stored by reference. ReorderChunks returns this same instance when no
			// reordering is needed.
			this.chunks = chunks;
			// Levels are computed per item here, so length counts items and orderLevels gets one
			// entry per item.
			length = chunks.Size();
			// The list path only computes levels; it does no number handling, shaping or
			// mirroring.
			Process2(rtl ? RUN_DIRECTION_RTL : RUN_DIRECTION_LTR);
		}

		/// <summary>Do final string, with possible aramaic shaping</summary>
		public string GetText()
		{
			// Returns the processed text still in logical order; it ends at length, so slots freed
			// by shaping are excluded.
			return JString.NewString(text, 0, length);
		}

		/// <summary>Gets the orders of the processed text</summary>
		public void Process(int runDirection)
		{
			// Digits are converted in place before BidiOrder runs, so the levels are computed over
			// the converted characters.
			ArabicLigaturizer.ProcessNumbers(text, 0, length, arabicOptions);
			// Base level 1 for right-to-left and 0 otherwise; this byte is the only way the run
			// direction reaches BidiOrder.
			BidiOrder bidiOrder = new BidiOrder(text, 0, length, ((sbyte)(runDirection == RUN_DIRECTION_RTL ? 1 : 0)));
			sbyte[] levels = bidiOrder.GetLevels();
			// Copies exactly length levels into an array owned by this object, which
			// DoArabicShapping can then compact together with text.
			orderLevels = new sbyte[length];
			for (int i = 0; i < length; i++)
			{
				orderLevels[i] = levels[i];
			}
			// Shaping has to come before mirroring. It compacts text and orderLevels together and
			// shortens length, so the mirror loop then reads matching levels over the shortened
			// text.
			DoArabicShapping();
			MirrorGlyphs();
		}

		/// <summary>Gets the orders of the processed text</summary>
		public void Process2(int runDirection)
		{
			// The list overload of BidiOrder produces one level per item, indexed like chunks.
			BidiOrder bidiOrder = new BidiOrder(chunks, ((sbyte)(runDirection == RUN_DIRECTION_RTL ? 1 : 0)));
			sbyte[] levels = bidiOrder.GetLevels();
			orderLevels = new sbyte[length];
			for (int i = 0; i < length; i++)
			{
				orderLevels[i] = levels[i];
			}
		}

		/// <summary>Replaces chars with their mirrors</summary>
		public void MirrorGlyphs()
		{
			// Only the first length characters are visited, which after shaping is the compacted
			// text.
			for (int i = 0; i < length; i++)
			{
				// Only characters at odd levels are mirrored, that is, those in right-to-left
				// runs. For example, 0x0028 at level 1 becomes 0x0029, while the same character at
				// level 0 or 2 is left alone.
				if ((orderLevels[i] & 1) == 1)
				{
					// The char is looked up as an int key; anything not in the table gives 0 and
					// stays unchanged.
					int m = mirrorChars.Get(text[i]);
					if (m != 0)
					{
						text[i] = unchecked((char)m);
					}
				}
			}
		}

		/// <summary>
		/// Replaces chars in the range 06xx with their Arabic shaped counterparts.
		/// </summary>
		public void DoArabicShapping()
		{
			// With shaping off, text, orderLevels and length are left exactly as Process produced
			// them.
			if (!shapeArabic)
			{
				return;
			}
			// srcStart reads and destStart writes within the same arrays. destStart stays at or
			// behind srcStart as long as Arabic_shape writes no more than the srcLen slots it is
			// given, so unread input is never overwritten.
			int srcStart = 0;
			int destStart = 0;
			// Each pass first copies one stretch of non-Arabic characters, then shapes one run of
			// characters in 0x0600–0x06FF. The loop ends only from the end-of-text check below.
			while (true)
			{
				// Copies non-Arabic characters down to close any gap left by earlier runs that
				// shrank, moving each level with its character.
				while (srcStart < length)
				{
					if (text[srcStart] >= unchecked((int)(0x0600)) && text[srcStart] <= unchecked((int)(0x06FF)))
					{
						break;
					}
					// While no run has shrunk yet the two indices are equal, so the copy is
					// skipped.
					if (srcStart != destStart)
					{
						text[destStart] = text[srcStart];
						orderLevels[destStart] = orderLevels[srcStart];
					}
					srcStart++;
					destStart++;
				}
				// All input has been consumed, so the write position becomes the new logical
				// length. For example, one Latin character followed by three Arabic characters
				// that shape to two gives a length of 3 instead of 4.
				if (srcStart >= length)
				{
					length = destStart;
					return;
				}
				int srcLen;
				int destLen;
				int count;
				int start;
				// start marks the first Arabic character. srcStart moves past it at once because
				// the check above already placed it in range.
				start = srcStart++;
				// Extends the run while characters stay within 0x0600–0x06FF; the first character
				// outside that range ends it.
				while (srcStart < length)
				{
					char c = text[srcStart];
					if (c < unchecked((int)(0x0600)) || c > unchecked((int)(0x06FF)))
					{
						break;
					}
					srcStart++;
				}
				srcLen = srcStart - start;
				// Shapes the run from start and writes the output at destStart in the same buffer,
				// with capacity srcLen. The returned destLen is the number of characters actually
				// written.
				destLen = ArabicLigaturizer.Arabic_shape(text, start, srcLen, text, destStart, srcLen
					, arabicOptions);
				// If output was written to the left of its source, the levels move down too. The
				// shaped characters take the levels of the first destLen source positions. For
				// example, start 5, destStart 3 and destLen 2 copy levels 5 and 6 to 3 and 4,
				// leaving destStart at 5.
				if (start != destStart)
				{
					for (count = 0; count < destLen; count++)
					{
						orderLevels[destStart++] = orderLevels[start++];
					}
					// destStart was already advanced inside the copy loop, so the addition below
					// has to be skipped.
					continue;
				}
				// With no offset the levels are already in place, so only the write position moves
				// forward.
				destStart += destLen;
			}
		}

		/// <summary>Returns a processed text to be shown</summary>
		public string GetProcessedText()
		{
			// Visual order for the whole shaped text, using the current length rather than the
			// original one.
			return Substring(0, length);
		}

		/// <summary>
		/// Takes a logical range [start, end) and returns its characters in visual order. One pass
		/// computes the highest level, the lowest level, the AND of all levels and the OR of all
		/// levels; the low bit of the AND and of the OR chooses a shortcut.
		/// </summary>
		public string Substring(int start, int end)
		{
			// An empty or inverted range returns an empty string before orderLevels[start] is
			// read.
			if (end - start < 1)
			{
				return "";
			}
			char[] result = null;
			sbyte level = orderLevels[start];
			sbyte minLevel = level;
			sbyte level0 = level;
			sbyte lev3 = level;
			for (int i = start + 1; i < end; i++)
			{
				sbyte lev2 = orderLevels[i];
				// The 0xFF masks compare the bytes as unsigned values before they are cast back to
				// sbyte.
				level = (sbyte)JMath.Max(lev2 & unchecked((int)(0xFF)), level & unchecked((int)(0xFF)));
				minLevel = (sbyte)JMath.Min(lev2 & unchecked((int)(0xFF)), minLevel & unchecked(
					(int)(0xFF)));
				level0 &= lev2;
				lev3 |= lev2;
			}
			// If the OR of all levels has a clear low bit, every level is even, so the slice is
			// already in visual order and is copied as is.
			if ((lev3 & 1) == 0)
			{
				return JString.NewString(text, start, end - start);
			}
			// The array is sized to the whole text so that indices match positions in text; only
			// [start, end) is filled and read.
			result = new char[length];
			JSystem.Arraycopy(text, start, result, start, end - start);
			// If the AND of all levels has its low bit set, every level is odd, and a single
			// reversal of the slice gives the visual order.
			if ((level0 & 1) == 1)
			{
				try
				{
					// all odd
					Flip(start, end, result);
				}
				catch (IndexOutOfRangeException e)
				{
					// On an out-of-range index the trace is printed and the partly flipped result
					// is still returned below.
					JThrowable.PrintStackTrace(e);
				}
				return JString.NewString(result, start, end - start);
			}
			// Rounds the lowest level up to an odd number, because reversal stops at the lowest
			// odd level. Levels 0..2 give a minimum of 1, so passes run for levels 2 and then 1.
			minLevel |= 1;
			// Reverses every maximal run at or above the current level, one level at a time from
			// the highest down. For example, "abcde" with levels [0,1,1,2,2] becomes "abced" after
			// level 2 and "adecb" after level 1.
			while (level >= minLevel)
			{
				int startrun = start;
				while (true)
				{
					// Skips positions below the current level, since they are not part of a run at
					// this level.
					while (startrun < end && orderLevels[startrun] < level)
					{
						startrun++;
					}
					if (startrun >= end)
					{
						break;
					}
					// find block length comparing with first one
					int endrun = startrun + 1;
					// The run goes on while levels stay at or above the current one, so deeper
					// runs that were already reversed get reversed again as part of the enclosing
					// run.
					while (endrun < end && orderLevels[endrun] >= level)
					{
						endrun++;
					}
					Flip(startrun, endrun, result);
					// The position at endrun is either end or below the current level, so the next
					// search can start after it.
					startrun = endrun + 1;
				}
				level--;
			}
			return JString.NewString(result, start, end - start);
		}

		/// <summary>Main method of processing</summary>
		public ArrayList<RallaLix.Engine.Html.Doc.Render.InlineItem> ReorderChunks
			()
		{
			// This local shadows the field and counts the items currently in chunks.
			int length = chunks.Size();
			// When no reordering is needed, the caller gets back the very same list instance that
			// was passed to the constructor.
			ArrayList<RallaLix.Engine.Html.Doc.Render.InlineItem> result = chunks;
			// Reads the first level without checking, so this expects at least one item.
			sbyte levelMax = orderLevels[0];
			sbyte levelMin = levelMax;
			sbyte lev0 = levelMax;
			sbyte lev3 = levelMax;
			RallaLix.Engine.Html.Doc.Render.InlineItem[] result2;
			for (int i = 1; i < length; i++)
			{
				sbyte lev2 = orderLevels[i];
				// Same unsigned maximum/minimum and AND/OR scan as in Substring, here over item
				// levels.
				levelMax = (sbyte)JMath.Max(lev2 & unchecked((int)(0xFF)), levelMax & unchecked(
					(int)(0xFF)));
				levelMin = (sbyte)JMath.Min(lev2 & unchecked((int)(0xFF)), levelMin & unchecked(
					(int)(0xFF)));
				lev0 &= lev2;
				lev3 |= lev2;
			}
			// Every level is even, so the items are already in visual order.
			if ((lev3 & 1) == 0)
			{
				return result;
			}
			// Every level is odd: a new list is built with the items in reverse order, and chunks
			// itself is not changed.
			if ((lev0 & 1) == 1)
			{
				// all odd
				result = new ArrayList<RallaLix.Engine.Html.Doc.Render.InlineItem>();
				for (int i = length - 1; i >= 0; i--)
				{
					result.Add(chunks.Get(i));
				}
				return result;
			}
			// The array is sized by the field length, which equals the item count set at
			// construction.
			result2 = new RallaLix.Engine.Html.Doc.Render.InlineItem[this.length];
			result2 = chunks.ToArray(result2);
			// Rounds the lowest level up to odd, exactly as in Substring.
			levelMin |= 1;
			// Same run reversal as in Substring, working on items through Flip2 instead of on
			// characters.
			while (levelMax >= levelMin)
			{
				int startrun = 0;
				while (true)
				{
					while (startrun < length && orderLevels[startrun] < levelMax)
					{
						startrun++;
					}
					if (startrun >= length)
					{
						break;
					}
					// find block length comparing with first one
					int endrun = startrun + 1;
					while (endrun < length && orderLevels[endrun] >= levelMax)
					{
						endrun++;
					}
					Flip2(startrun, endrun, result2);
					// Position endrun is known to be below the current level or past the end, so
					// it is skipped.
					startrun = endrun + 1;
				}
				levelMax--;
			}
			// The reordered array is wrapped in a new list; chunks is not changed on this path
			// either.
			return new ArrayList<RallaLix.Engine.Html.Doc.Render.InlineItem>(Arrays.AsList(result2));
		}

		/// <summary>Flips text being moved back by exchanging chars at start, end positions</summary>
		public void Flip(int start, int end, char[] result)
		{
			// Reverses result over [start, end) by swapping pairs from both ends inward. mid is
			// taken before end is made inclusive. For example, start 1 and end 5 give mid 3 and
			// swap 1↔4 and 2↔3; for an odd-length range the middle element stays where it is.
			int mid = (start + end) / 2;
			end--;
			while (start < mid)
			{
				char lev3 = result[start];
				result[start] = result[end];
				result[end] = lev3;
				start++;
				end--;
			}
		}

		/// <summary>Flips text being moved back by exchanging chars at start, end positions</summary>
		public void Flip2(int start, int end, RallaLix.Engine.Html.Doc.Render.InlineItem
			[] result)
		{
			// Same inward swap as Flip, over [start, end) of an item array. For example, start 0
			// and end 3 swap only positions 0 and 2.
			int mid = (start + end) / 2;
			end--;
			while (start < mid)
			{
				RallaLix.Engine.Html.Doc.Render.InlineItem lev3 = result[start];
				result[start] = result[end];
				result[end] = lev3;
				start++;
				end--;
			}
		}

		/// <summary>
		/// Builds the mirror table once, before any instance uses it, so every BidiText shares the
		/// same read-only mapping.
		/// </summary>
		static BidiText()
		{
			// Entries come in reverse pairs, such as 0x0028→0x0029 and 0x0029→0x0028, so mirroring
			// a character twice restores it.
			mirrorChars = new IntHashtableTemporalImplement();
			mirrorChars.Put(unchecked((int)(0x0028)), unchecked((int)(0x0029)));
			mirrorChars.Put(unchecked((int)(0x0029)), unchecked((int)(0x0028)));
			mirrorChars.Put(unchecked((int)(0x003C)), unchecked((int)(0x003E)));
			mirrorChars.Put(unchecked((int)(0x003E)), unchecked((int)(0x003C)));
			mirrorChars.Put(unchecked((int)(0x005B)), unchecked((int)(0x005D)));
			mirrorChars.Put(unchecked((int)(0x005D)), unchecked((int)(0x005B)));
			mirrorChars.Put(unchecked((int)(0x007B)), unchecked((int)(0x007D)));
			mirrorChars.Put(unchecked((int)(0x007D)), unchecked((int)(0x007B)));
			mirrorChars.Put(unchecked((int)(0x00AB)), unchecked((int)(0x00BB)));
			mirrorChars.Put(unchecked((int)(0x00BB)), unchecked((int)(0x00AB)));
			mirrorChars.Put(unchecked((int)(0x2039)), unchecked((int)(0x203A)));
			mirrorChars.Put(unchecked((int)(0x203A)), unchecked((int)(0x2039)));
			mirrorChars.Put(unchecked((int)(0x2045)), unchecked((int)(0x2046)));
			mirrorChars.Put(unchecked((int)(0x2046)), unchecked((int)(0x2045)));
			mirrorChars.Put(unchecked((int)(0x207D)), unchecked((int)(0x207E)));
			mirrorChars.Put(unchecked((int)(0x207E)), unchecked((int)(0x207D)));
			mirrorChars.Put(unchecked((int)(0x208D)), unchecked((int)(0x208E)));
			mirrorChars.Put(unchecked((int)(0x208E)), unchecked((int)(0x208D)));
			mirrorChars.Put(unchecked((int)(0x2208)), unchecked((int)(0x220B)));
			mirrorChars.Put(unchecked((int)(0x2209)), unchecked((int)(0x220C)));
			mirrorChars.Put(unchecked((int)(0x220A)), unchecked((int)(0x220D)));
			mirrorChars.Put(unchecked((int)(0x220B)), unchecked((int)(0x2208)));
			mirrorChars.Put(unchecked((int)(0x220C)), unchecked((int)(0x2209)));
			mirrorChars.Put(unchecked((int)(0x220D)), unchecked((int)(0x220A)));
			// The partner of this key is far from it in code space; its reverse entry is added
			// further down under the key 0x29F5, and insertion order does not affect lookups.
			mirrorChars.Put(unchecked((int)(0x2215)), unchecked((int)(0x29F5)));
			mirrorChars.Put(unchecked((int)(0x223C)), unchecked((int)(0x223D)));
			mirrorChars.Put(unchecked((int)(0x223D)), unchecked((int)(0x223C)));
			mirrorChars.Put(unchecked((int)(0x2243)), unchecked((int)(0x22CD)));
			mirrorChars.Put(unchecked((int)(0x2252)), unchecked((int)(0x2253)));
			mirrorChars.Put(unchecked((int)(0x2253)), unchecked((int)(0x2252)));
			mirrorChars.Put(unchecked((int)(0x2254)), unchecked((int)(0x2255)));
			mirrorChars.Put(unchecked((int)(0x2255)), unchecked((int)(0x2254)));
			mirrorChars.Put(unchecked((int)(0x2264)), unchecked((int)(0x2265)));
			mirrorChars.Put(unchecked((int)(0x2265)), unchecked((int)(0x2264)));
			mirrorChars.Put(unchecked((int)(0x2266)), unchecked((int)(0x2267)));
			mirrorChars.Put(unchecked((int)(0x2267)), unchecked((int)(0x2266)));
			mirrorChars.Put(unchecked((int)(0x2268)), unchecked((int)(0x2269)));
			mirrorChars.Put(unchecked((int)(0x2269)), unchecked((int)(0x2268)));
			mirrorChars.Put(unchecked((int)(0x226A)), unchecked((int)(0x226B)));
			mirrorChars.Put(unchecked((int)(0x226B)), unchecked((int)(0x226A)));
			mirrorChars.Put(unchecked((int)(0x226E)), unchecked((int)(0x226F)));
			mirrorChars.Put(unchecked((int)(0x226F)), unchecked((int)(0x226E)));
			mirrorChars.Put(unchecked((int)(0x2270)), unchecked((int)(0x2271)));
			mirrorChars.Put(unchecked((int)(0x2271)), unchecked((int)(0x2270)));
			mirrorChars.Put(unchecked((int)(0x2272)), unchecked((int)(0x2273)));
			mirrorChars.Put(unchecked((int)(0x2273)), unchecked((int)(0x2272)));
			mirrorChars.Put(unchecked((int)(0x2274)), unchecked((int)(0x2275)));
			mirrorChars.Put(unchecked((int)(0x2275)), unchecked((int)(0x2274)));
			mirrorChars.Put(unchecked((int)(0x2276)), unchecked((int)(0x2277)));
			mirrorChars.Put(unchecked((int)(0x2277)), unchecked((int)(0x2276)));
			mirrorChars.Put(unchecked((int)(0x2278)), unchecked((int)(0x2279)));
			mirrorChars.Put(unchecked((int)(0x2279)), unchecked((int)(0x2278)));
			mirrorChars.Put(unchecked((int)(0x227A)), unchecked((int)(0x227B)));
			mirrorChars.Put(unchecked((int)(0x227B)), unchecked((int)(0x227A)));
			mirrorChars.Put(unchecked((int)(0x227C)), unchecked((int)(0x227D)));
			mirrorChars.Put(unchecked((int)(0x227D)), unchecked((int)(0x227C)));
			mirrorChars.Put(unchecked((int)(0x227E)), unchecked((int)(0x227F)));
			mirrorChars.Put(unchecked((int)(0x227F)), unchecked((int)(0x227E)));
			mirrorChars.Put(unchecked((int)(0x2280)), unchecked((int)(0x2281)));
			mirrorChars.Put(unchecked((int)(0x2281)), unchecked((int)(0x2280)));
			mirrorChars.Put(unchecked((int)(0x2282)), unchecked((int)(0x2283)));
			mirrorChars.Put(unchecked((int)(0x2283)), unchecked((int)(0x2282)));
			mirrorChars.Put(unchecked((int)(0x2284)), unchecked((int)(0x2285)));
			mirrorChars.Put(unchecked((int)(0x2285)), unchecked((int)(0x2284)));
			mirrorChars.Put(unchecked((int)(0x2286)), unchecked((int)(0x2287)));
			mirrorChars.Put(unchecked((int)(0x2287)), unchecked((int)(0x2286)));
			mirrorChars.Put(unchecked((int)(0x2288)), unchecked((int)(0x2289)));
			mirrorChars.Put(unchecked((int)(0x2289)), unchecked((int)(0x2288)));
			mirrorChars.Put(unchecked((int)(0x228A)), unchecked((int)(0x228B)));
			mirrorChars.Put(unchecked((int)(0x228B)), unchecked((int)(0x228A)));
			mirrorChars.Put(unchecked((int)(0x228F)), unchecked((int)(0x2290)));
			mirrorChars.Put(unchecked((int)(0x2290)), unchecked((int)(0x228F)));
			mirrorChars.Put(unchecked((int)(0x2291)), unchecked((int)(0x2292)));
			mirrorChars.Put(unchecked((int)(0x2292)), unchecked((int)(0x2291)));
			// Another distant pair; the reverse mapping is added later under the key 0x29B8.
			mirrorChars.Put(unchecked((int)(0x2298)), unchecked((int)(0x29B8)));
			mirrorChars.Put(unchecked((int)(0x22A2)), unchecked((int)(0x22A3)));
			mirrorChars.Put(unchecked((int)(0x22A3)), unchecked((int)(0x22A2)));
			mirrorChars.Put(unchecked((int)(0x22A6)), unchecked((int)(0x2ADE)));
			mirrorChars.Put(unchecked((int)(0x22A8)), unchecked((int)(0x2AE4)));
			mirrorChars.Put(unchecked((int)(0x22A9)), unchecked((int)(0x2AE3)));
			mirrorChars.Put(unchecked((int)(0x22AB)), unchecked((int)(0x2AE5)));
			mirrorChars.Put(unchecked((int)(0x22B0)), unchecked((int)(0x22B1)));
			mirrorChars.Put(unchecked((int)(0x22B1)), unchecked((int)(0x22B0)));
			mirrorChars.Put(unchecked((int)(0x22B2)), unchecked((int)(0x22B3)));
			mirrorChars.Put(unchecked((int)(0x22B3)), unchecked((int)(0x22B2)));
			mirrorChars.Put(unchecked((int)(0x22B4)), unchecked((int)(0x22B5)));
			mirrorChars.Put(unchecked((int)(0x22B5)), unchecked((int)(0x22B4)));
			mirrorChars.Put(unchecked((int)(0x22B6)), unchecked((int)(0x22B7)));
			mirrorChars.Put(unchecked((int)(0x22B7)), unchecked((int)(0x22B6)));
			mirrorChars.Put(unchecked((int)(0x22C9)), unchecked((int)(0x22CA)));
			mirrorChars.Put(unchecked((int)(0x22CA)), unchecked((int)(0x22C9)));
			mirrorChars.Put(unchecked((int)(0x22CB)), unchecked((int)(0x22CC)));
			mirrorChars.Put(unchecked((int)(0x22CC)), unchecked((int)(0x22CB)));
			// Completes the pair started by the 0x2243 entry above, so both characters mirror to
			// each other.
			mirrorChars.Put(unchecked((int)(0x22CD)), unchecked((int)(0x2243)));
			mirrorChars.Put(unchecked((int)(0x22D0)), unchecked((int)(0x22D1)));
			mirrorChars.Put(unchecked((int)(0x22D1)), unchecked((int)(0x22D0)));
			mirrorChars.Put(unchecked((int)(0x22D6)), unchecked((int)(0x22D7)));
			mirrorChars.Put(unchecked((int)(0x22D7)), unchecked((int)(0x22D6)));
			mirrorChars.Put(unchecked((int)(0x22D8)), unchecked((int)(0x22D9)));
			mirrorChars.Put(unchecked((int)(0x22D9)), unchecked((int)(0x22D8)));
			mirrorChars.Put(unchecked((int)(0x22DA)), unchecked((int)(0x22DB)));
			mirrorChars.Put(unchecked((int)(0x22DB)), unchecked((int)(0x22DA)));
			mirrorChars.Put(unchecked((int)(0x22DC)), unchecked((int)(0x22DD)));
			mirrorChars.Put(unchecked((int)(0x22DD)), unchecked((int)(0x22DC)));
			mirrorChars.Put(unchecked((int)(0x22DE)), unchecked((int)(0x22DF)));
			mirrorChars.Put(unchecked((int)(0x22DF)), unchecked((int)(0x22DE)));
			mirrorChars.Put(unchecked((int)(0x22E0)), unchecked((int)(0x22E1)));
			mirrorChars.Put(unchecked((int)(0x22E1)), unchecked((int)(0x22E0)));
			mirrorChars.Put(unchecked((int)(0x22E2)), unchecked((int)(0x22E3)));
			mirrorChars.Put(unchecked((int)(0x22E3)), unchecked((int)(0x22E2)));
			mirrorChars.Put(unchecked((int)(0x22E4)), unchecked((int)(0x22E5)));
			mirrorChars.Put(unchecked((int)(0x22E5)), unchecked((int)(0x22E4)));
			mirrorChars.Put(unchecked((int)(0x22E6)), unchecked((int)(0x22E7)));
			mirrorChars.Put(unchecked((int)(0x22E7)), unchecked((int)(0x22E6)));
			mirrorChars.Put(unchecked((int)(0x22E8)), unchecked((int)(0x22E9)));
			mirrorChars.Put(unchecked((int)(0x22E9)), unchecked((int)(0x22E8)));
			mirrorChars.Put(unchecked((int)(0x22EA)), unchecked((int)(0x22EB)));
			mirrorChars.Put(unchecked((int)(0x22EB)), unchecked((int)(0x22EA)));
			mirrorChars.Put(unchecked((int)(0x22EC)), unchecked((int)(0x22ED)));
			mirrorChars.Put(unchecked((int)(0x22ED)), unchecked((int)(0x22EC)));
			mirrorChars.Put(unchecked((int)(0x22F0)), unchecked((int)(0x22F1)));
			mirrorChars.Put(unchecked((int)(0x22F1)), unchecked((int)(0x22F0)));
			mirrorChars.Put(unchecked((int)(0x22F2)), unchecked((int)(0x22FA)));
			mirrorChars.Put(unchecked((int)(0x22F3)), unchecked((int)(0x22FB)));
			mirrorChars.Put(unchecked((int)(0x22F4)), unchecked((int)(0x22FC)));
			mirrorChars.Put(unchecked((int)(0x22F6)), unchecked((int)(0x22FD)));
			mirrorChars.Put(unchecked((int)(0x22F7)), unchecked((int)(0x22FE)));
			mirrorChars.Put(unchecked((int)(0x22FA)), unchecked((int)(0x22F2)));
			mirrorChars.Put(unchecked((int)(0x22FB)), unchecked((int)(0x22F3)));
			mirrorChars.Put(unchecked((int)(0x22FC)), unchecked((int)(0x22F4)));
			mirrorChars.Put(unchecked((int)(0x22FD)), unchecked((int)(0x22F6)));
			mirrorChars.Put(unchecked((int)(0x22FE)), unchecked((int)(0x22F7)));
			mirrorChars.Put(unchecked((int)(0x2308)), unchecked((int)(0x2309)));
			mirrorChars.Put(unchecked((int)(0x2309)), unchecked((int)(0x2308)));
			mirrorChars.Put(unchecked((int)(0x230A)), unchecked((int)(0x230B)));
			mirrorChars.Put(unchecked((int)(0x230B)), unchecked((int)(0x230A)));
			mirrorChars.Put(unchecked((int)(0x2329)), unchecked((int)(0x232A)));
			mirrorChars.Put(unchecked((int)(0x232A)), unchecked((int)(0x2329)));
			mirrorChars.Put(unchecked((int)(0x2768)), unchecked((int)(0x2769)));
			mirrorChars.Put(unchecked((int)(0x2769)), unchecked((int)(0x2768)));
			mirrorChars.Put(unchecked((int)(0x276A)), unchecked((int)(0x276B)));
			mirrorChars.Put(unchecked((int)(0x276B)), unchecked((int)(0x276A)));
			mirrorChars.Put(unchecked((int)(0x276C)), unchecked((int)(0x276D)));
			mirrorChars.Put(unchecked((int)(0x276D)), unchecked((int)(0x276C)));
			mirrorChars.Put(unchecked((int)(0x276E)), unchecked((int)(0x276F)));
			mirrorChars.Put(unchecked((int)(0x276F)), unchecked((int)(0x276E)));
			mirrorChars.Put(unchecked((int)(0x2770)), unchecked((int)(0x2771)));
			mirrorChars.Put(unchecked((int)(0x2771)), unchecked((int)(0x2770)));
			mirrorChars.Put(unchecked((int)(0x2772)), unchecked((int)(0x2773)));
			mirrorChars.Put(unchecked((int)(0x2773)), unchecked((int)(0x2772)));
			mirrorChars.Put(unchecked((int)(0x2774)), unchecked((int)(0x2775)));
			mirrorChars.Put(unchecked((int)(0x2775)), unchecked((int)(0x2774)));
			mirrorChars.Put(unchecked((int)(0x27D5)), unchecked((int)(0x27D6)));
			mirrorChars.Put(unchecked((int)(0x27D6)), unchecked((int)(0x27D5)));
			mirrorChars.Put(unchecked((int)(0x27DD)), unchecked((int)(0x27DE)));
			mirrorChars.Put(unchecked((int)(0x27DE)), unchecked((int)(0x27DD)));
			mirrorChars.Put(unchecked((int)(0x27E2)), unchecked((int)(0x27E3)));
			mirrorChars.Put(unchecked((int)(0x27E3)), unchecked((int)(0x27E2)));
			mirrorChars.Put(unchecked((int)(0x27E4)), unchecked((int)(0x27E5)));
			mirrorChars.Put(unchecked((int)(0x27E5)), unchecked((int)(0x27E4)));
			mirrorChars.Put(unchecked((int)(0x27E6)), unchecked((int)(0x27E7)));
			mirrorChars.Put(unchecked((int)(0x27E7)), unchecked((int)(0x27E6)));
			mirrorChars.Put(unchecked((int)(0x27E8)), unchecked((int)(0x27E9)));
			mirrorChars.Put(unchecked((int)(0x27E9)), unchecked((int)(0x27E8)));
			mirrorChars.Put(unchecked((int)(0x27EA)), unchecked((int)(0x27EB)));
			mirrorChars.Put(unchecked((int)(0x27EB)), unchecked((int)(0x27EA)));
			mirrorChars.Put(unchecked((int)(0x2983)), unchecked((int)(0x2984)));
			mirrorChars.Put(unchecked((int)(0x2984)), unchecked((int)(0x2983)));
			mirrorChars.Put(unchecked((int)(0x2985)), unchecked((int)(0x2986)));
			mirrorChars.Put(unchecked((int)(0x2986)), unchecked((int)(0x2985)));
			mirrorChars.Put(unchecked((int)(0x2987)), unchecked((int)(0x2988)));
			mirrorChars.Put(unchecked((int)(0x2988)), unchecked((int)(0x2987)));
			mirrorChars.Put(unchecked((int)(0x2989)), unchecked((int)(0x298A)));
			mirrorChars.Put(unchecked((int)(0x298A)), unchecked((int)(0x2989)));
			mirrorChars.Put(unchecked((int)(0x298B)), unchecked((int)(0x298C)));
			mirrorChars.Put(unchecked((int)(0x298C)), unchecked((int)(0x298B)));
			mirrorChars.Put(unchecked((int)(0x298D)), unchecked((int)(0x2990)));
			mirrorChars.Put(unchecked((int)(0x298E)), unchecked((int)(0x298F)));
			mirrorChars.Put(unchecked((int)(0x298F)), unchecked((int)(0x298E)));
			mirrorChars.Put(unchecked((int)(0x2990)), unchecked((int)(0x298D)));
			mirrorChars.Put(unchecked((int)(0x2991)), unchecked((int)(0x2992)));
			mirrorChars.Put(unchecked((int)(0x2992)), unchecked((int)(0x2991)));
			mirrorChars.Put(unchecked((int)(0x2993)), unchecked((int)(0x2994)));
			mirrorChars.Put(unchecked((int)(0x2994)), unchecked((int)(0x2993)));
			mirrorChars.Put(unchecked((int)(0x2995)), unchecked((int)(0x2996)));
			mirrorChars.Put(unchecked((int)(0x2996)), unchecked((int)(0x2995)));
			mirrorChars.Put(unchecked((int)(0x2997)), unchecked((int)(0x2998)));
			mirrorChars.Put(unchecked((int)(0x2998)), unchecked((int)(0x2997)));
			mirrorChars.Put(unchecked((int)(0x29B8)), unchecked((int)(0x2298)));
			mirrorChars.Put(unchecked((int)(0x29C0)), unchecked((int)(0x29C1)));
			mirrorChars.Put(unchecked((int)(0x29C1)), unchecked((int)(0x29C0)));
			mirrorChars.Put(unchecked((int)(0x29C4)), unchecked((int)(0x29C5)));
			mirrorChars.Put(unchecked((int)(0x29C5)), unchecked((int)(0x29C4)));
			mirrorChars.Put(unchecked((int)(0x29CF)), unchecked((int)(0x29D0)));
			mirrorChars.Put(unchecked((int)(0x29D0)), unchecked((int)(0x29CF)));
			mirrorChars.Put(unchecked((int)(0x29D1)), unchecked((int)(0x29D2)));
			mirrorChars.Put(unchecked((int)(0x29D2)), unchecked((int)(0x29D1)));
			mirrorChars.Put(unchecked((int)(0x29D4)), unchecked((int)(0x29D5)));
			mirrorChars.Put(unchecked((int)(0x29D5)), unchecked((int)(0x29D4)));
			mirrorChars.Put(unchecked((int)(0x29D8)), unchecked((int)(0x29D9)));
			mirrorChars.Put(unchecked((int)(0x29D9)), unchecked((int)(0x29D8)));
			mirrorChars.Put(unchecked((int)(0x29DA)), unchecked((int)(0x29DB)));
			mirrorChars.Put(unchecked((int)(0x29DB)), unchecked((int)(0x29DA)));
			mirrorChars.Put(unchecked((int)(0x29F5)), unchecked((int)(0x2215)));
			mirrorChars.Put(unchecked((int)(0x29F8)), unchecked((int)(0x29F9)));
			mirrorChars.Put(unchecked((int)(0x29F9)), unchecked((int)(0x29F8)));
			mirrorChars.Put(unchecked((int)(0x29FC)), unchecked((int)(0x29FD)));
			mirrorChars.Put(unchecked((int)(0x29FD)), unchecked((int)(0x29FC)));
			mirrorChars.Put(unchecked((int)(0x2A2B)), unchecked((int)(0x2A2C)));
			mirrorChars.Put(unchecked((int)(0x2A2C)), unchecked((int)(0x2A2B)));
			mirrorChars.Put(unchecked((int)(0x2A2D)), unchecked((int)(0x2A2E)));
			mirrorChars.Put(unchecked((int)(0x2A2E)), unchecked((int)(0x2A2D)));
			mirrorChars.Put(unchecked((int)(0x2A34)), unchecked((int)(0x2A35)));
			mirrorChars.Put(unchecked((int)(0x2A35)), unchecked((int)(0x2A34)));
			mirrorChars.Put(unchecked((int)(0x2A3C)), unchecked((int)(0x2A3D)));
			mirrorChars.Put(unchecked((int)(0x2A3D)), unchecked((int)(0x2A3C)));
			mirrorChars.Put(unchecked((int)(0x2A64)), unchecked((int)(0x2A65)));
			mirrorChars.Put(unchecked((int)(0x2A65)), unchecked((int)(0x2A64)));
			mirrorChars.Put(unchecked((int)(0x2A79)), unchecked((int)(0x2A7A)));
			mirrorChars.Put(unchecked((int)(0x2A7A)), unchecked((int)(0x2A79)));
			mirrorChars.Put(unchecked((int)(0x2A7D)), unchecked((int)(0x2A7E)));
			mirrorChars.Put(unchecked((int)(0x2A7E)), unchecked((int)(0x2A7D)));
			mirrorChars.Put(unchecked((int)(0x2A7F)), unchecked((int)(0x2A80)));
			mirrorChars.Put(unchecked((int)(0x2A80)), unchecked((int)(0x2A7F)));
			mirrorChars.Put(unchecked((int)(0x2A81)), unchecked((int)(0x2A82)));
			mirrorChars.Put(unchecked((int)(0x2A82)), unchecked((int)(0x2A81)));
			mirrorChars.Put(unchecked((int)(0x2A83)), unchecked((int)(0x2A84)));
			mirrorChars.Put(unchecked((int)(0x2A84)), unchecked((int)(0x2A83)));
			mirrorChars.Put(unchecked((int)(0x2A8B)), unchecked((int)(0x2A8C)));
			mirrorChars.Put(unchecked((int)(0x2A8C)), unchecked((int)(0x2A8B)));
			mirrorChars.Put(unchecked((int)(0x2A91)), unchecked((int)(0x2A92)));
			mirrorChars.Put(unchecked((int)(0x2A92)), unchecked((int)(0x2A91)));
			mirrorChars.Put(unchecked((int)(0x2A93)), unchecked((int)(0x2A94)));
			mirrorChars.Put(unchecked((int)(0x2A94)), unchecked((int)(0x2A93)));
			mirrorChars.Put(unchecked((int)(0x2A95)), unchecked((int)(0x2A96)));
			mirrorChars.Put(unchecked((int)(0x2A96)), unchecked((int)(0x2A95)));
			mirrorChars.Put(unchecked((int)(0x2A97)), unchecked((int)(0x2A98)));
			mirrorChars.Put(unchecked((int)(0x2A98)), unchecked((int)(0x2A97)));
			mirrorChars.Put(unchecked((int)(0x2A99)), unchecked((int)(0x2A9A)));
			mirrorChars.Put(unchecked((int)(0x2A9A)), unchecked((int)(0x2A99)));
			mirrorChars.Put(unchecked((int)(0x2A9B)), unchecked((int)(0x2A9C)));
			mirrorChars.Put(unchecked((int)(0x2A9C)), unchecked((int)(0x2A9B)));
			mirrorChars.Put(unchecked((int)(0x2AA1)), unchecked((int)(0x2AA2)));
			mirrorChars.Put(unchecked((int)(0x2AA2)), unchecked((int)(0x2AA1)));
			mirrorChars.Put(unchecked((int)(0x2AA6)), unchecked((int)(0x2AA7)));
			mirrorChars.Put(unchecked((int)(0x2AA7)), unchecked((int)(0x2AA6)));
			mirrorChars.Put(unchecked((int)(0x2AA8)), unchecked((int)(0x2AA9)));
			mirrorChars.Put(unchecked((int)(0x2AA9)), unchecked((int)(0x2AA8)));
			mirrorChars.Put(unchecked((int)(0x2AAA)), unchecked((int)(0x2AAB)));
			mirrorChars.Put(unchecked((int)(0x2AAB)), unchecked((int)(0x2AAA)));
			mirrorChars.Put(unchecked((int)(0x2AAC)), unchecked((int)(0x2AAD)));
			mirrorChars.Put(unchecked((int)(0x2AAD)), unchecked((int)(0x2AAC)));
			mirrorChars.Put(unchecked((int)(0x2AAF)), unchecked((int)(0x2AB0)));
			mirrorChars.Put(unchecked((int)(0x2AB0)), unchecked((int)(0x2AAF)));
			mirrorChars.Put(unchecked((int)(0x2AB3)), unchecked((int)(0x2AB4)));
			mirrorChars.Put(unchecked((int)(0x2AB4)), unchecked((int)(0x2AB3)));
			mirrorChars.Put(unchecked((int)(0x2ABB)), unchecked((int)(0x2ABC)));
			mirrorChars.Put(unchecked((int)(0x2ABC)), unchecked((int)(0x2ABB)));
			mirrorChars.Put(unchecked((int)(0x2ABD)), unchecked((int)(0x2ABE)));
			mirrorChars.Put(unchecked((int)(0x2ABE)), unchecked((int)(0x2ABD)));
			mirrorChars.Put(unchecked((int)(0x2ABF)), unchecked((int)(0x2AC0)));
			mirrorChars.Put(unchecked((int)(0x2AC0)), unchecked((int)(0x2ABF)));
			mirrorChars.Put(unchecked((int)(0x2AC1)), unchecked((int)(0x2AC2)));
			mirrorChars.Put(unchecked((int)(0x2AC2)), unchecked((int)(0x2AC1)));
			mirrorChars.Put(unchecked((int)(0x2AC3)), unchecked((int)(0x2AC4)));
			mirrorChars.Put(unchecked((int)(0x2AC4)), unchecked((int)(0x2AC3)));
			mirrorChars.Put(unchecked((int)(0x2AC5)), unchecked((int)(0x2AC6)));
			mirrorChars.Put(unchecked((int)(0x2AC6)), unchecked((int)(0x2AC5)));
			mirrorChars.Put(unchecked((int)(0x2ACD)), unchecked((int)(0x2ACE)));
			mirrorChars.Put(unchecked((int)(0x2ACE)), unchecked((int)(0x2ACD)));
			mirrorChars.Put(unchecked((int)(0x2ACF)), unchecked((int)(0x2AD0)));
			mirrorChars.Put(unchecked((int)(0x2AD0)), unchecked((int)(0x2ACF)));
			mirrorChars.Put(unchecked((int)(0x2AD1)), unchecked((int)(0x2AD2)));
			mirrorChars.Put(unchecked((int)(0x2AD2)), unchecked((int)(0x2AD1)));
			mirrorChars.Put(unchecked((int)(0x2AD3)), unchecked((int)(0x2AD4)));
			mirrorChars.Put(unchecked((int)(0x2AD4)), unchecked((int)(0x2AD3)));
			mirrorChars.Put(unchecked((int)(0x2AD5)), unchecked((int)(0x2AD6)));
			mirrorChars.Put(unchecked((int)(0x2AD6)), unchecked((int)(0x2AD5)));
			// The entries from here to 0x2AE5 complete the distant pairs begun in the
			// 0x22A6–0x22AB range.
			mirrorChars.Put(unchecked((int)(0x2ADE)), unchecked((int)(0x22A6)));
			mirrorChars.Put(unchecked((int)(0x2AE3)), unchecked((int)(0x22A9)));
			mirrorChars.Put(unchecked((int)(0x2AE4)), unchecked((int)(0x22A8)));
			mirrorChars.Put(unchecked((int)(0x2AE5)), unchecked((int)(0x22AB)));
			mirrorChars.Put(unchecked((int)(0x2AEC)), unchecked((int)(0x2AED)));
			mirrorChars.Put(unchecked((int)(0x2AED)), unchecked((int)(0x2AEC)));
			mirrorChars.Put(unchecked((int)(0x2AF7)), unchecked((int)(0x2AF8)));
			mirrorChars.Put(unchecked((int)(0x2AF8)), unchecked((int)(0x2AF7)));
			mirrorChars.Put(unchecked((int)(0x2AF9)), unchecked((int)(0x2AFA)));
			mirrorChars.Put(unchecked((int)(0x2AFA)), unchecked((int)(0x2AF9)));
			mirrorChars.Put(unchecked((int)(0x3008)), unchecked((int)(0x3009)));
			mirrorChars.Put(unchecked((int)(0x3009)), unchecked((int)(0x3008)));
			mirrorChars.Put(unchecked((int)(0x300A)), unchecked((int)(0x300B)));
			mirrorChars.Put(unchecked((int)(0x300B)), unchecked((int)(0x300A)));
			mirrorChars.Put(unchecked((int)(0x300C)), unchecked((int)(0x300D)));
			mirrorChars.Put(unchecked((int)(0x300D)), unchecked((int)(0x300C)));
			mirrorChars.Put(unchecked((int)(0x300E)), unchecked((int)(0x300F)));
			mirrorChars.Put(unchecked((int)(0x300F)), unchecked((int)(0x300E)));
			mirrorChars.Put(unchecked((int)(0x3010)), unchecked((int)(0x3011)));
			mirrorChars.Put(unchecked((int)(0x3011)), unchecked((int)(0x3010)));
			mirrorChars.Put(unchecked((int)(0x3014)), unchecked((int)(0x3015)));
			mirrorChars.Put(unchecked((int)(0x3015)), unchecked((int)(0x3014)));
			mirrorChars.Put(unchecked((int)(0x3016)), unchecked((int)(0x3017)));
			mirrorChars.Put(unchecked((int)(0x3017)), unchecked((int)(0x3016)));
			mirrorChars.Put(unchecked((int)(0x3018)), unchecked((int)(0x3019)));
			mirrorChars.Put(unchecked((int)(0x3019)), unchecked((int)(0x3018)));
			mirrorChars.Put(unchecked((int)(0x301A)), unchecked((int)(0x301B)));
			mirrorChars.Put(unchecked((int)(0x301B)), unchecked((int)(0x301A)));
			// The last pairs lie in the 0xFF00 block. Every key here fits in 16 bits, matching
			// MirrorGlyphs, which looks up single char values.
			mirrorChars.Put(unchecked((int)(0xFF08)), unchecked((int)(0xFF09)));
			mirrorChars.Put(unchecked((int)(0xFF09)), unchecked((int)(0xFF08)));
			mirrorChars.Put(unchecked((int)(0xFF1C)), unchecked((int)(0xFF1E)));
			mirrorChars.Put(unchecked((int)(0xFF1E)), unchecked((int)(0xFF1C)));
			mirrorChars.Put(unchecked((int)(0xFF3B)), unchecked((int)(0xFF3D)));
			mirrorChars.Put(unchecked((int)(0xFF3D)), unchecked((int)(0xFF3B)));
			mirrorChars.Put(unchecked((int)(0xFF5B)), unchecked((int)(0xFF5D)));
			mirrorChars.Put(unchecked((int)(0xFF5D)), unchecked((int)(0xFF5B)));
			mirrorChars.Put(unchecked((int)(0xFF5F)), unchecked((int)(0xFF60)));
			mirrorChars.Put(unchecked((int)(0xFF60)), unchecked((int)(0xFF5F)));
			mirrorChars.Put(unchecked((int)(0xFF62)), unchecked((int)(0xFF63)));
			mirrorChars.Put(unchecked((int)(0xFF63)), unchecked((int)(0xFF62)));
		}
	}
}

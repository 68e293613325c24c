/*
 * Measures an element's text for line layout and writes it to targets that report IsRtf.
 * InitWidths stores a per-token cache on a ContentElement: a width and a start offset for each
 * breakable token, followed by a closing zero entry. GetMinWidthFrom, GetTokenWidth and GetPortion
 * read that cache, and the shape of the arrays depends on which of them filled it first.
 * GetPortion takes a start offset and the space left and returns a StringRenderer holding the
 * fitted text's bounds, the start of the next portion, its width, and whether it ended the content
 * or a line. Render writes the text with its links, destinations, colours, decorations, direction
 * and baseline shift, and defers to the base renderer for any other target.
 */
using System;
using baa;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Engine.Html.Doc.Style;

namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>
	/// Keeps no text state of its own: the width cache lives in fields of the ContentElement, and
	/// the only field here is the cached link id.
	/// </summary>
	public class ContentRenderer : Renderer
	{
		
		/// <summary>
		/// Id shared by a hyperlink's start and end; -1 means none has been assigned yet (see
		/// GetID).
		/// </summary>
		protected internal int id = -1;
		

		public ContentRenderer(Element element, bool useAwt)
            : base(element) { }

		
		public override string ToString()
		{
			return bgq.ep() + element.GetContent() + bgq.eQ();
		}


		 
		/// <summary>
		/// Minimum width counted from the first character; the measuring rules and the rounding are
		/// in GetMinWidthFrom.
		/// </summary>
		public override int GetMinWidth(float base_)
		{
			return GetMinWidthFrom(0, base_);
		}


		
		/// <summary>
		/// Trims the content before comparing, so content made only of whitespace matches when its
		/// trimmed form equals the string from bgq.M().
		/// </summary>
		public virtual bool IsBlank()
		{
			return JString.Equals(bgq.M(), JString.Trim(element.GetContent()));
		}

		
		/// <summary>
		/// Grows both cache arrays together to index + 1 entries when a write at index would fall
		/// outside them, so widths and positions keep the same length.
		/// </summary>
		private static void EnsureCapacity(ContentElement contentElement, int index)
		{
            if (index >= contentElement.widths.Length)
            {
                contentElement.widths = Arrays.CopyOf(contentElement.widths, index + 1);
                contentElement.positions = Arrays.CopyOf(contentElement.positions, index + 1);
            }
        }


        /// <summary>
        /// Builds the token cache once per element. widths[i] is the measured width of the token
        /// that starts at character offset positions[i], and the arrays end with an entry of width
        /// 0 and position 0 that readers skip by looping to Length - 1. A token runs up to and
        /// including a whitespace character, or up to a point where
        /// ContentElement.AllowedBreakAfter allows a break. Example for "ab cd", if no break is
        /// allowed between these letters: widths = [w("ab "), w("cd"), 0] and positions = [0, 3,
        /// 0].
        /// </summary>
        public virtual void InitWidths()
        {
            if (element is not ContentElement) return;
            var contentElement = (ContentElement)element;
            // Returns when any cache is already present, including the one-entry form
            // GetMinWidthFrom builds for pre and nowrap text, so that form is never replaced here.
            if (contentElement.widths != null) return;
            var content = element.GetContent();
            if (content == null || JString.Length(content) == 0)
                return;
            var metrics = element.GetFontMetrics();
            if (metrics == null) return;
            // With no parent renderer the AWT measure is used.
            var useAwt = GetParent() == null || GetParent().IsUseAwt();
            var chars = JString.ToCharArray(content);
            var end = chars.Length;
            // Drops trailing whitespace but keeps up to two of those characters, and never goes
            // below one character: for "ab   " end becomes 4, covering "ab" and two spaces.
            for (; end > 1; end--)
                if (!JCharacter.IsWhitespace(chars[end - 1])) break;
            if (end < chars.Length && JCharacter.IsWhitespace(chars[end])) end++;
            if (end < chars.Length) end++;
            // First pass counts the entries: 1 for the first token, one more after each whitespace
            // character or allowed break, and one at the last character for the closing entry. For
            // "ab cd" that gives 1 + 1 + 1 = 3. Text of a single character still gets two entries.
            var count = 1;
            var previous = chars[0];
            for (var l = 1; l < end; l++)
            {
                if (JCharacter.IsWhitespace(previous) ||
                    ContentElement.AllowedBreakAfter(previous, chars[l]))
                    count += 1;
                if (l == end - 1) count += 1;
                previous = chars[l];
            }
            if (count == 1) count++;
            contentElement.widths = new float[count];
            contentElement.positions = new int[count];
            // offset is the character offset of the next token, start is the index in chars where
            // it begins, and index is the next entry to write.
            var offset = 0;
            var start = 0;
            var index = 0;
            previous = chars[0];
            // Second pass writes the entries. Inside a token only previous moves on. At a break
            // point before the last character, the finished token is written, including the
            // character that ended it, and the next token starts at position.
            for (var position = 1; position < end; position++)
            {
                if (position < end - 1 && !JCharacter.IsWhitespace(previous) &&
                    !ContentElement.AllowedBreakAfter(previous, chars[position]))
                    previous = chars[position];
                else
                {
                    if (position < end - 1)
                    {
                        previous = chars[position];
                        var token = JString.NewString(chars, start, position - start);
                        start = position;
                        EnsureCapacity(contentElement, index);
                        contentElement.widths[index] = metrics.GetStringWidth(token, useAwt);
                        contentElement.positions[index] = offset;
                        offset += JString.Length(token);
                    }
                    else if (chars[position] == (char)0xad)
                    {
                        // At the last character, a 0xAD character closes the text: the token
                        // before it is written, then an entry of width 0 at its offset, so it adds
                        // nothing to any sum of widths.
                        var token = JString.NewString(chars, start, position - start);
                        EnsureCapacity(contentElement, index);
                        contentElement.widths[index] = metrics.GetStringWidth(token, useAwt);
                        contentElement.positions[index] = offset;
                        offset += JString.Length(token);
                        index++;
                        EnsureCapacity(contentElement, index);
                        contentElement.widths[index] = 0f;
                        contentElement.positions[index] = offset;
                    }
                    else if (JCharacter.IsWhitespace(chars[position]) ||
                         ContentElement.AllowedBreakAfter(previous, chars[position]))
                    {
                        // A last character that is whitespace or follows an allowed break: the
                        // token before it is written, then an entry one space wide at that offset.
                        var token = JString.NewString(chars, start, position - start);
                        EnsureCapacity(contentElement, index);
                        contentElement.widths[index] = metrics.GetStringWidth(token, useAwt);
                        contentElement.positions[index] = offset;
                        offset += JString.Length(token);
                        index++;
                        EnsureCapacity(contentElement, index);
                        contentElement.widths[index] = SpaceWidth(useAwt);
                        contentElement.positions[index] = offset;
                    }
                    else if (!JCharacter.IsWhitespace(chars[position]))
                    {
                        // When the character before the last is a space, a space-width entry is
                        // written at offset, and start and offset move on by one. The final token
                        // then runs through the last character inclusive.
                        if (previous == ' ')
                        {
                            EnsureCapacity(contentElement, index);
                            contentElement.widths[index] = SpaceWidth(useAwt);
                            contentElement.positions[index] = offset;
                            offset++;
                            start++;
                            index++;
                        }
                        var token = JString.NewString(chars, start, position - start + 1);
                        EnsureCapacity(contentElement, index);
                        contentElement.widths[index] = metrics.GetStringWidth(token, useAwt);
                        contentElement.positions[index] = offset;
                    }
                    // Each branch leaves index on the last entry it wrote; this moves it to the
                    // next free slot.
                    index++;
                }
            }
            // No entry was written only when the loop did not run, that is, when end is 1. A lone
            // space or a lone visible character then gets one entry; a lone other whitespace
            // character gets none.
            if (index == 0)
            {
                if (previous == ' ')
                {
                    EnsureCapacity(contentElement, index);
                    contentElement.widths[index++] = SpaceWidth(useAwt);
                }
                else if (!JCharacter.IsWhitespace(previous))
                {
                    EnsureCapacity(contentElement, index);
                    contentElement.widths[index++] = metrics.GetStringWidth(chars[0]+string.Empty, useAwt);
                }
            }
            // Closing entry of width 0 and position 0, which readers stop before.
            EnsureCapacity(contentElement, index);
            contentElement.widths[index] = 0f;
            contentElement.positions[index] = 0;
        }


        /// <summary>
        /// Returns the rounded width of the widest unbreakable piece of text at or after pos. Plain
        /// elements use a whitespace split, content elements use the token cache, and text that may
        /// break anywhere uses a fixed string. For content elements it also fills the cache;
        /// GetPortion reads the arrays but never builds them itself.
        /// </summary>
        override protected internal int GetMinWidthFrom(int pos, float base_)
		{
			var content = element.GetContent();
            if (content == null || JString.Length(content) == 0 || pos >= JString.Length(content)) return 0;
            var metrics = element.GetFontMetrics();
            if (metrics == null) return 0;
            var useAwt = GetParent() == null || GetParent().IsUseAwt();
            // For elements that are not content elements, pos is used only by the check above.
            // Every whitespace-separated token is measured; a token longer than 10 characters with
            // '/' after its first character is split again on bgq.KV(), and each part is measured
            // with that string appended.
            if (!(element is ContentElement))
            {
                var maxWidth = (float)0;
                var tokenizer = new StringTokenizer(content);
                while (tokenizer.HasMoreTokens())
                {
                    var token = tokenizer.NextToken();      
                    if (JString.Length(token) > 10 && JString.IndexOf(token, '/') > 0)
                    {
                        var parts = new StringTokenizer(token, bgq.KV());
                        while (parts.HasMoreTokens())
                        {
                            var part = parts.NextToken();
                            maxWidth = JMath.Max(maxWidth, metrics.GetStringWidth(part + bgq.KV(), useAwt));
                        }
                    }
                    else
                    {
                        maxWidth = JMath.Max(maxWidth, metrics.GetStringWidth(token, useAwt));
                    }
                }
                return JMath.Round(maxWidth);
            }
            var whiteSpace = element.WhiteSpace();
            // break-word is on when either of the two style attributes holds the bgq.apc() value;
            // word-break then selects break-all or keep-all.
            var breakWord = JString.Equals(bgq.apc(), element.Style().GetAttributeValue(bgq.apb(), null));
            breakWord |= JString.Equals(bgq.apc(), element.Style().GetAttributeValue(bgq.atW(), null));
            var wordBreak = ((AbstractElement)element).WordBreak();
            var breakAll = JString.Equals(bgq.apC(), wordBreak);
            var keepAll = JString.Equals(bgq.BLp(), wordBreak);
            // Because | binds tighter than &&, this reads !keepAll && (breakWord || breakAll).
            // Outside pre and nowrap, break-word or break-all, unless cancelled by keep-all, lets
            // text break anywhere. The minimum is then the width of the fixed bgq.ub() string, and
            // InitWidths still runs so the cache exists for later calls.
            if (whiteSpace.GetValueOrDefault() != WhiteSpace.Pre && whiteSpace.GetValueOrDefault() != WhiteSpace.Nowrap && !keepAll && breakWord | breakAll)
            {
                InitWidths();
                return JMath.Round(metrics.GetStringWidth(bgq.ub(), useAwt));
            }
            var width = (float)0;
            var contentElement = (ContentElement)element;
            // pre and nowrap never break, so the minimum is the whole content. It is cached as a
            // one-entry array at position 0, which InitWidths then leaves in place.
            if (whiteSpace.GetValueOrDefault() == WhiteSpace.Pre || whiteSpace.GetValueOrDefault() == WhiteSpace.Nowrap)
            {
                if (contentElement.widths == null)
                {
                    contentElement.widths = new float[1];
                    contentElement.widths[0] = metrics.GetStringWidth(content, useAwt);
                    contentElement.positions = new int[1];
                    contentElement.positions[0] = 0;
                }
                width = contentElement.widths[0];
            }
            else
            {
                // Otherwise the result is the widest token starting at or after pos; the closing
                // entry has width 0 and never wins.
                InitWidths();
                for (var p = 0; p < contentElement.positions.Length; p++)
                    if (contentElement.positions[p] >= pos)
                        width = JMath.Max(width, contentElement.widths[p]);
            }
            return JMath.Round(width);
		}


		
		/// <summary>
		/// Width of the token that contains or starts at character offset pos. If pos is strictly
		/// inside a token, it measures from pos to the next token's start. If pos is exactly a
		/// token's start, it returns the cached width plus one space width, unless that is the last
		/// entry. If pos is past the start of the last real token, it falls through to the closing
		/// entry, whose position 0 is below pos, and measures from pos to the end. With the "ab cd"
		/// cache: pos 1 measures "b ", pos 3 gives w("cd") plus a space, pos 4 measures "d".
		/// </summary>
		public virtual int GetTokenWidth(int pos, bool useAwt)
		{
			if (pos < 0) return 0;
			float[] widths = null;
			int[] positions = null;
			if (element is ContentElement)
			{
				var contentElement = (ContentElement)element;
				InitWidths();
				widths = contentElement.widths;
				positions = contentElement.positions;
			}
            if (widths != null && positions != null)
            {
                for (var index = 0; index < positions.Length; index++)
                {
                    if (index < positions.Length - 1 && positions[index] < pos && positions[index + 1] > pos)
                    {
                        var content = element.GetContent();
                        return JMath.Round(element.GetFontMetrics().GetStringWidth(
                            JString.Substring(content, pos, positions[index + 1]), useAwt));
                    }
                    if (positions[index] == pos)
                    {
                        var spaceWidth = SpaceWidth(useAwt);
                        return JMath.Round(widths[index] + (index == widths.Length - 1 ? 0 : spaceWidth));
                    }
                    if (index == positions.Length - 1 && positions[index] < pos)
                    {
                        var content = element.GetContent();
                        return JMath.Round(element.GetFontMetrics().GetStringWidth(JString.Substring(content, pos),
                                          useAwt));
                    }
                }
                return 0;
            }
            // Fallback used without a cache: skips spaces from pos, then collects characters up to
            // the next space. Only ' ' separates here; other whitespace stays inside the token.
            var text = element.GetContent();
            if (text == null || JString.Length(text) == 0 || pos >= JString.Length(text))
                return 0;
            var token = new StringBuilder();
            for (var i = pos; i < JString.Length(text); i++)
            {
                var ch = JString.CharAt(text, i);
                if (ch == ' ')
                {
                    if (token.Length() > 0) break;
                    continue;
                }
                token.Append(ch);
            }
            return JMath.Round(element.GetFontMetrics().GetStringWidth(token.ToString(), useAwt));
		}

		
		/// <summary>
		/// Measures the text after the last whitespace character: "foo bar" gives the width of
		/// "bar", and content ending in whitespace leaves nothing after it to measure.
		/// </summary>
		public virtual int GetLastTokenWidth(bool useAwt)
		{
			var content = element.GetContent();
			if (content == null) return 0;
			var start = JString.Length(content);
			while ((start > 0) && !JCharacter.IsWhitespace(JString.CharAt(content, start - 1)))
                start--;
			return JMath.Round(StringWidth(JString.Substring(content, start), useAwt));
		}


        /// <summary>
        /// Has no layout step of its own; measuring and splitting happen only when the methods
        /// above are called.
        /// </summary>
        override public RStatus Layout(ReflowPhase? phase)
        {
            return RStatus.OK;
        }


        /// <summary>
        /// Both helpers return 0 when there is no element or no font metrics, so callers can
        /// measure without checking first.
        /// </summary>
        private float StringWidth(string text, bool useAwt)
        {
            if (element == null || element.GetFontMetrics() == null)
                return 0f;
            return element.GetFontMetrics().GetStringWidth(text, useAwt);
        }


		private float SpaceWidth(bool useAwt)
		{
			if (element == null || element.GetFontMetrics() == null)
                return 0;
			return element.GetFontMetrics().GetSpaceWidth(useAwt);
		}


		/// <summary>
		/// Finds how much of the content from fromPos fits in availableSpace. It returns a
		/// StringRenderer with the start, the end of the visible text, the start of the next
		/// portion, the width, a flag for reaching the end and a flag for stopping at a newline. It
		/// tries, in order: an early return past the end, a whole-rest path when nothing overflows,
		/// a token pass over the cache for plain wrapping, and a character pass for every other
		/// case. A shared step then clamps the length and trims trailing whitespace.
		/// </summary>
		virtual public StringRenderer GetPortion(RowRenderer row, int fromPos, float availableSpace, bool skipLeadingWhitespaces, Context context)
		{
			var useAwt = context.UsesAwt();
            var breakWord = JString.Equals(bgq.apc(), ((AbstractElement)element).WordWrap()) ||
                        JString.Equals(bgq.apc(), ((AbstractElement)element).OverflowWrap());
            var wordBreak = ((AbstractElement)element).WordBreak();
            var breakAll = JString.Equals(bgq.apC(), wordBreak);
            var keepAll = JString.Equals(bgq.BLp(), wordBreak);
            bool preserveSpaces = false;
			bool noWrap = false;
            var whiteSpace = element.WhiteSpace();
            // pre keeps leading whitespace and never wraps; nowrap never wraps but still skips
            // leading whitespace; pre-wrap and pre-line keep whitespace and do wrap.
            if (whiteSpace.GetValueOrDefault() == WhiteSpace.Pre)
            {
                skipLeadingWhitespaces = false;
                noWrap = true;
            }
            else if (whiteSpace.GetValueOrDefault() == WhiteSpace.Nowrap)
                noWrap = true;
            else if (whiteSpace.GetValueOrDefault() == WhiteSpace.PreWrap || whiteSpace.GetValueOrDefault() == WhiteSpace.PreLine)
            {
                skipLeadingWhitespaces = false;
                preserveSpaces = true;
            }
            var width = 0f;
            var length = 0;
            var content = element.GetContent();
            var contentLength = JString.Length(content);
            var chars = JString.ToCharArray(content);
            // Moves fromPos past leading whitespace, so the returned portion starts after it.
            if (skipLeadingWhitespaces)
                for (var l = fromPos; l < chars.Length; l++)
                {
                    if (!JCharacter.IsWhitespace(chars[l])) break;
                    fromPos++;
                }
            // Nothing left: returns an empty, complete portion of width 0 at the end of the
            // content.
            if (fromPos >= contentLength)
                return new StringRenderer(element, GetParent(), row, contentLength, contentLength, contentLength, width, true, false);
			float[] widths = null;
			int[] positions = null;
			// The cache is read as it stands. If no earlier call filled it, widths and positions
			// stay null and every cache-based path below is skipped.
			if (element is ContentElement)
			{
				var contentElement = (ContentElement)element;
				widths = contentElement.widths;
				positions = contentElement.positions;
			}
			var overflows = false;
            var hasNewline = false;
            // overflows decides whether the whole rest can be taken at once. With one token plus
            // the closing entry and fromPos 0, that token is simply compared with the space.
            // Otherwise, a fromPos inside a token, or past the start of the last real token,
            // counts as overflow so that the slower paths measure exactly. Entries at or after
            // fromPos are summed, and the first one that does not begin with a space and pushes
            // the rounded sum past availableSpace sets overflow. A newline at an entry start is
            // recorded.
            if (widths != null && widths.Length == 2 && fromPos == 0)
                overflows = (widths[0] >= availableSpace);
            else
                if (widths != null && positions != null)
                {
                    var total = 0f;
                    for (var j = 0; j < widths.Length - 1; j++)
                    {
                        if (j < widths.Length - 2 && positions[j] < fromPos &&
                            fromPos < positions[j + 1])
                        {
                            overflows = true;
                            break;
                        }
                        if (positions[j] >= fromPos)
                        {
                            total += widths[j];
                            if (chars[positions[j]] == '\n')
                            {
                                hasNewline = true;
                            }
                            if (!(JMath.Round(total) > availableSpace) ||
                                chars[positions[j]] == ' ') continue;
                            overflows = true;
                            break;
                        }
                        if (j == widths.Length - 2 && positions[j] < fromPos)
                        {
                            overflows = true;
                            break;
                        }
                    }
                }
            bool kerning = element.GetDocument().GetFontCache().IsApplyKerning();
            // Same rule as in GetMinWidthFrom: outside pre and nowrap, break-word or break-all
            // without keep-all allows breaks anywhere. When this rule or kerning is on, the paths
            // below that add up cached widths are skipped.
            bool breakAnywhere = whiteSpace.GetValueOrDefault() != WhiteSpace.Pre && whiteSpace.GetValueOrDefault() != WhiteSpace.Nowrap &&
                         !keepAll && breakWord | breakAll;
            string rest = null;
            if (!overflows)
            {
                // No overflow, no newline, no kerning and no break-anywhere: the rest is returned
                // whole and complete, with its width summed from the cached entries at or after
                // fromPos.
                if (!hasNewline && !kerning && !breakAnywhere && widths != null &&
                    widths.Length > 1 && positions != null &&
                    chars.Length - fromPos > 0)
                {
                    float total = 0f;
                    for (var k = 0; k < widths.Length - 1; k++)
                    {
                        if (positions[k] < chars.Length &&
                            positions[k] >= fromPos)
                        {
                            if (k < widths.Length - 1 || chars[positions[k]] != ' ')
                                total += widths[k];
                        }
                    }
                    return new StringRenderer(element, GetParent(), row, fromPos,
                        chars.Length, chars.Length,
                        (float)JMath.Round(total), true, false);
                }
                // Otherwise the rest is measured directly. If it fits and has no 0xAD character,
                // it is returned whole, or up to its first newline; in the newline case the next
                // portion starts after the newline and the line break is flagged. A rest
                // containing 0xAD falls through to the passes below even when it fits.
                rest = JString.Substring(content, fromPos);
                float restWidth = (widths != null && widths.Length == 2) ? widths[fromPos] : JMath.Round(StringWidth(rest, useAwt));
                if (restWidth <= availableSpace)
                {
                    int softHyphen = JString.IndexOf(rest, (char)0xAD);
                    if (softHyphen < 0)
                    {
                        int newline = JString.IndexOf(rest, '\n');
                        if (newline >= 0)
                        {
                            return new StringRenderer(
                                element,
                                GetParent(),
                                row,
                                fromPos,
                                fromPos + newline,
                                fromPos + newline + 1,
                                (float)JMath.Round(StringWidth(JString.Substring(rest, 0, newline), useAwt)),
                                false,
                                true
                            );
                        }
                        return new StringRenderer(
                            element,
                            GetParent(),
                            row,
                            fromPos,
                            chars.Length,
                            chars.Length,
                            (float)JMath.Round(restWidth),
                            true,
                            false
                        );
                    }
                }
            }
            // complete, lineBreak and measured carry the token pass's result to the shared step;
            // measured keeps the character pass from running after it.
            bool complete = false;
            bool lineBreak = false;
            bool measured = false;
            // Token pass, for plain wrapping with a cache: walks the entries from fromPos, adding
            // widths until the next one would not fit. It places at least one token, even one
            // wider than availableSpace on its own.
            if (!noWrap && !preserveSpaces && !breakWord && !kerning && !breakAnywhere &&
                widths != null &&
                positions != null)
            {
                var spaceWidth = SpaceWidth(useAwt);
                complete = true;
                float total = 0f;
                for (int i = 0; i < positions.Length - 1; i++)
                {
                    if (positions[i] >= chars.Length)
                        break;
                    if (positions[i] >= fromPos)
                    {
                        var c = chars[positions[i]];
                        // Space entries add no width and are stepped over; when leading whitespace
                        // is kept, a space in the first entry starts the total at one space width.
                        if (c == ' ' && !preserveSpaces)
                        {
                            if (i == 0 && !skipLeadingWhitespaces)
                            {
                                total = spaceWidth;
                            }
                            continue;
                        }

                        if (c == 0xAD && !preserveSpaces)
                            continue;

                        // A newline ends the line before it: length stops at the newline,
                        // lineBreak is set and width is set to 0.
                        if (c == '\n')
                        {
                            length = positions[i] - fromPos;
                            lineBreak = true;
                            width = 0f;
                            complete = false;
                            break;
                        }

                        // complete stays true only while every later real entry begins with a
                        // space; it is set again below when the last real entry is reached.
                        for (int n = i + 1; n < positions.Length - 1; n++)
                        {
                            if (positions[n] >= chars.Length || chars[positions[n]] != ' ')
                            { complete = false; break; }
                        }

                        // Entry i does not fit. If total is above 0, the line ends before entry i,
                        // taking back one space width when the entry before i begins with a space.
                        // If total is still 0, entry i is taken anyway, up to the next entry's
                        // start or to the end when the next entry is the closing one (position 0),
                        // so each call makes progress.
                        if (JMath.Round(total + widths[i]) > availableSpace)
                        {
                            while (skipLeadingWhitespaces && i < positions.Length)
                            {
                                if (chars[positions[i]] != ' ')
                                    break;
                                i++;
                            }
                            if (total > 0f && i < positions.Length - 1)
                            {
                                if (chars[positions[i - 1]] == ' ')
                                {
                                    total -= spaceWidth;
                                }
                                width = total;
                                length = JMath.Max(-1, positions[i] - fromPos);
                                complete = false;
                            }
                            else
                            {
                                if (i == positions.Length - 1)
                                {
                                    complete = true;
                                    length = chars.Length - fromPos;
                                }
                                else
                                {
                                    if (positions[i + 1] == 0)
                                    {
                                        length = chars.Length - fromPos;
                                    }
                                    else
                                    {
                                        length = positions[i + 1] - fromPos;
                                    }
                                }
                                total += widths[i];
                                width = total;
                            }
                            break;
                        }

                        // Reaching the last real entry, the one before the closing entry, means
                        // all the text fits, so length covers the rest of the content.
                        if (i == positions.Length - 2)
                        {
                            complete = true;
                            length = chars.Length - fromPos;
                        }
                        else
                        {
                            length = positions[i] - fromPos;
                        }

                        total += widths[i];

                        // A space width between tokens is added only when more entries follow, the
                        // next entry is not a newline, and the space still fits.
                        if (!complete && !preserveSpaces && i < widths.Length - 2 &&
                            chars[positions[i + 1]] != '\n' &&
                            total + spaceWidth <= availableSpace)
                        {
                            total += spaceWidth;
                        }

                        width = total;
                    }
                }
                width = JMath.Round(width);
                measured = true;
            }
            int newlineIndex = -1;
            if (!measured)
                newlineIndex = JString.IndexOf(content, '\n', fromPos);
            int prefixLength = 0;
            StringBuilder builder;
            // Character pass, used whenever the token pass did not run. Without a newline ahead
            // and with wrapping on, a prefix of whole tokens or words is fitted first, and the
            // per-character loop starts after it.
            if (!measured && !noWrap && newlineIndex < 0)
            {
                var spaceWidth = SpaceWidth(useAwt);
                if (widths != null &&
                    positions != null)
                {
                    // fitted lags one token behind prefixLength: accepting token i stores the old
                    // prefix in fitted before prefixLength moves past i. The loop ends at the
                    // first token for which usedWidth + width + spaceWidth reaches availableSpace.
                    // The prefix therefore stops one accepted token short, and the character loop
                    // measures again from there.
                    int fitted = 0;
                    int usedWidth = 0;
                    width = 0f;
                    for (var i = 0; i < widths.Length - 1; i++)
                    {
                        if (!JCharacter.IsWhitespace(chars[positions[i]]))
                        {
                            // Width of entry i as it lies after fromPos: the part after fromPos
                            // when fromPos falls inside it, the cached width when it starts at or
                            // after fromPos, or the whole rest when it is the last real entry and
                            // starts before fromPos.
                            if (i < widths.Length - 2 &&
                                positions[i] < fromPos &&
                                fromPos < positions[i + 1])
                            {
                                var head = JString.Substring(content, fromPos, positions[i + 1]);
                                width = JMath.Round(StringWidth(head, useAwt));
                            }
                            else
                            {
                                if (positions[i] >= fromPos)
                                {
                                    width = JMath.Round(widths[i]);
                                }
                                else
                                {
                                    if (i == positions.Length - 2 &&
                                        positions[i] < fromPos)
                                    {
                                        rest = ((rest == null)
                                                     ? JString.Substring(content, fromPos)
                                                     : rest);
                                        width = JMath.Round(StringWidth(rest, useAwt));
                                    }
                                }
                            }
                            if (width > 0f)
                            {
                                if ((usedWidth + width + spaceWidth >= availableSpace))
                                    break;
                                fitted = prefixLength;
                                if (i < positions.Length - 2)
                                {
                                    prefixLength = positions[i + 1] - fromPos;
                                    usedWidth = JavaCast.ToInt((double)(usedWidth + (width + spaceWidth)));
                                    continue;
                                }
                                prefixLength = (contentLength - fromPos);
                            }
                        }
                    }
                    prefixLength = fitted;
                    builder = new StringBuilder(JString.Substring(content, fromPos, fromPos + prefixLength));
                }
                else
                {
                    // No cache: the rest is split on bgq.ba() and fitted word by word with the
                    // same one-word lag, counting one character per separator; the final decrement
                    // drops the separator after the last fitted word. Example: words "aa", "bb",
                    // "cc", with the third not fitting, give prefixLength 3 then 6, fitted 3, and
                    // 2 after the decrement, so the prefix is "aa".
                    rest = ((rest == null) ? JString.Substring(content, fromPos) : rest);
                    var words = JString.Split(rest, bgq.ba());
                    int fitted = 0;
                    int usedWidth = 0;
                    for (int w = 0; w < words.Length; w++)
                    {
                        width = JMath.Round(StringWidth(words[w], useAwt));
                        if (usedWidth + width + spaceWidth >= availableSpace)
                            break;
                        fitted = prefixLength;
                        prefixLength += JString.Length(words[w]) + 1;
                        usedWidth = JavaCast.ToInt((double)(usedWidth + (width + spaceWidth)));
                    }
                    prefixLength = fitted;
                    if (prefixLength > 0)
                        prefixLength--;
                    builder = new StringBuilder(JString.Substring(content, fromPos, fromPos + prefixLength));
                }
            }
            else
            {
                // With a newline ahead, or with wrapping off, the character loop starts at fromPos
                // with an empty builder.
                builder = new StringBuilder();
            }
            if (!measured)
            {
                // Character loop: builder holds the text taken so far, and each break point
                // records a width and a length. Overflowing after a break point stops and keeps
                // that earlier result. Overflowing before any break point cuts at the current
                // character, so the line may be wider than availableSpace. previous starts as the
                // last prefix character, or '\0' when there is no prefix.
                bool seenText = prefixLength > 0;
                bool hasBreak = false;
                char previous = (prefixLength == 0) ? '\0' : chars[fromPos + prefixLength - 1];
                for (int index = fromPos + prefixLength; index < chars.Length; index++)
                {
                    char current = chars[index];
                    // A space after visible text, a newline or a 0xAD character is a break
                    // opportunity; spaces before any text are handled by the later branches like
                    // other characters.
                    if ((current == ' ' & seenText) || current == '\n' || current == (char)0xAD)
                    {
                        var text = builder.ToString();
                        float textWidth = JMath.Round(StringWidth(text, useAwt));
                        // The text before this break is too wide. With an earlier break, the loop
                        // stops and keeps that result. Without one, it cuts after this character,
                        // and also after the spaces that follow when leading whitespace is
                        // skipped, accepting the overflow.
                        if (textWidth > availableSpace && !noWrap)
                        {
                            if (hasBreak)
                            {
                                break;
                            }
                            index++;
                            while (skipLeadingWhitespaces && index < chars.Length)
                            {
                                if (chars[index] != ' ')
                                    break;
                                index++;
                            }
                            hasBreak = true;
                            width = JMath.Round(textWidth);
                            length = index - fromPos;
                            break;
                        }
                        // A newline that fits so far ends the portion after it, also passing the
                        // spaces that follow unless wrapping is off, and sets lineBreak.
                        if (current == '\n')
                        {
                            index++;
                            while (!noWrap & skipLeadingWhitespaces && index < chars.Length)
                            {
                                if (chars[index] != ' ')
                                    break;
                                index++;
                            }
                            hasBreak = true;
                            width = JMath.Round(textWidth);
                            length = index - fromPos;
                            lineBreak = true;
                            break;
                        }
                        // Otherwise this break is remembered: the character is appended unless it
                        // is 0xAD, and length includes it. A break at the final character
                        // completes the content.
                        hasBreak = true;
                        if (index == chars.Length - 1)
                        {
                            complete = true;
                        }
                        if (current != 0xAD)
                        {
                            builder.Append(current);
                        }
                        width = JMath.Round(StringWidth(builder.ToString(), useAwt));
                        length = (index - fromPos) + 1;
                    }
                    else if (index == chars.Length - 1)
                    {
                        // Final character with no break at it: the text is accepted whole if it
                        // fits, if there is no earlier break to fall back to, or when wrapping is
                        // off.
                        builder.Append(current);
                        var text = builder.ToString();
                        float textWidth = JMath.Round(StringWidth(text, useAwt));
                        if ((textWidth <= availableSpace || !hasBreak) | noWrap)
                        {
                            hasBreak = true;
                            width = JMath.Round(textWidth);
                            length = (index - fromPos) + 1;
                            complete = true;
                        }
                        // With break-all, or break-word and no earlier break, an overflowing last
                        // character moves to the next portion instead: the width is measured again
                        // without it and length ends before it, unless it is the portion's only
                        // character.
                        if (index > fromPos && (breakAll || (breakWord && !hasBreak)) &&
                            textWidth > availableSpace && !noWrap)
                        {
                            text = JString.Substring(text, 0, JString.Length(text) - 1);
                            width = JMath.Round(StringWidth(text, useAwt));
                            length = index - fromPos;
                            break;
                        }
                    }
                    else if (ContentElement.AllowedBreakAfter(previous, current))
                    {
                        // A break that ContentElement.AllowedBreakAfter allows between previous
                        // and current gets the same overflow test as a space. If the text fits,
                        // current is appended and length ends before it. If adding current then
                        // exceeds availableSpace truncated to an integer (20.7 gives 20), current
                        // is removed and the loop stops.
                        var text = builder.ToString();
                        float textWidth = JMath.Round(StringWidth(text, useAwt));
                        if (textWidth > availableSpace && !noWrap)
                        {
                            if (hasBreak)
                            {
                                break;
                            }
                            index++;
                            while (skipLeadingWhitespaces && index < chars.Length)
                            {
                                if (chars[index] != ' ')
                                    break;
                                index++;
                            }
                            hasBreak = true;
                            width = JMath.Round(textWidth);
                            length = index - fromPos;
                            break;
                        }
                        hasBreak = true;
                        builder.Append(current);
                        width = JMath.Round(StringWidth(builder.ToString(), useAwt));
                        length = index - fromPos;
                        if (width > JavaCast.ToInt((double)availableSpace) && !noWrap)
                        {
                            width = textWidth;
                            builder.SetLength(builder.Length() - 1);
                            break;
                        }
                    }
                    else
                    {
                        // Ordinary character: it is appended. With break-all, or break-word before
                        // any break, the line is cut before the first character that pushes the
                        // text past availableSpace. Example: with characters 6 wide and 20
                        // available, "abcdef" stops at "abc" with width 18 and length 3.
                        builder.Append(current);
                        seenText = true;
                        if (index > fromPos && (breakAll || (breakWord && !hasBreak)))
                        {
                            var text = builder.ToString();
                            if (JMath.Round(StringWidth(text, useAwt)) > availableSpace && !noWrap)
                            {
                                text = JString.Substring(text, 0, JString.Length(text) - 1);
                                width = JMath.Round(StringWidth(text, useAwt));
                                length = index - fromPos;
                                break;
                            }
                        }
                    }

                    previous = current;
                }
            }
            // Shared step: length is clamped to the content, and a length of 0 takes everything
            // that is left, so the caller always advances.
            if (fromPos + length > chars.Length)
            {
                length = (chars.Length - fromPos);
            }
            if (length == 0)
            {
                length = (chars.Length - fromPos);
            }
            // next is taken before trimming, so a trailing whitespace character dropped below is
            // still consumed and does not begin the next portion.
            int next = fromPos + length;
            // An incomplete portion ending in whitespace loses that character from its visible
            // length and width: for "ab " with length 3, the text becomes "ab" and next stays at
            // fromPos + 3.
            if ((!complete && length - 1 >= 0) && fromPos + length - 1 < JString.Length(content) && JCharacter.IsWhitespace(chars[fromPos + length - 1]))
            {
                var trimmed = JString.Substring(content, fromPos, fromPos + length - 1);
                width = JMath.Round(StringWidth(trimmed, useAwt));
                length--;
            }
            width = JMath.Round(width);
            StringRenderer stringRenderer = new StringRenderer(element, GetParent(), row, fromPos, fromPos + length, next, width, complete, lineBreak);
			return stringRenderer;
		}
        

		/// <summary>
		/// Below mode 5 it adds nothing; otherwise it writes one indented line with the content
		/// between the bgq.Ci() and bgq.BLQ() strings.
		/// </summary>
		public override StringBuilder Dump(int mode, int indent)
		{
			if (mode < 5) return new StringBuilder();
			return (new StringBuilder(GetIndent(indent)+(""))).Append(
                baa.bgq.Ci()).Append(element.GetContent()).Append(baa.bgq.BLQ());
		}

		
		/// <summary>
		/// Offset for sub or super text, based on the font size of the nearest ancestor whose own
		/// vertical-align is neither sub nor super, or on the element's own size when there is no
		/// such ancestor. Super raises by a third of that size plus 1; anything else lowers by a
		/// fifth plus 1. At size 12, super gives 5 and sub gives -3.4.
		/// </summary>
		private float BaselineShift(CSSName verticalAlign)
		{
			AbstractElement abstractElement = element.GetParent();
            while (abstractElement != null)
            {
                CSSName parentAlign = abstractElement.Style().GetOwnAttribute(baa.bgq.ahO());
                if (parentAlign != CSSName.SUB && parentAlign != CSSName.SUPER)
                {
                    break;
                }
                abstractElement = abstractElement.GetParent();
            }
            var fontSize = (abstractElement == null) ? element.GetFontSize() : abstractElement.GetFontSize();
            if (verticalAlign != CSSName.SUPER)
            {
                return -(fontSize / 5f + 1f);
            }
            return fontSize / 3f + 1f;
		}


        /// <summary>
        /// For targets reporting IsRtf, sets up everything the text needs before DrawString.
        /// Afterwards it closes the group, hyperlink, baseline shift, decoration and destination in
        /// that order, then restores the colour and background. Any other target goes to the base
        /// renderer.
        /// </summary>
        override public RStatus Render()
        {
            var target = (TargetRenderContext)GetContext();
            if (target.IsRtf())
            {
                var content = element.GetContent();
                // white-space is read from the parent renderer's element, not from this one.
                WhiteSpace? whiteSpace = GetParent().element.WhiteSpace();
                // In RTL content each bracket is swapped for its mirror, so '(' becomes ')' and
                // '[' becomes ']'.
                if (element.HasRtlContent())
                {
                    var chars = JString.ToCharArray(content);
                    for (var i = 0; i < chars.Length; i++)
                    {
                        switch (chars[i])
                        {
                            case '(': chars[i] = ')'; break;
                            case ')': chars[i] = '('; break;
                            case '[': chars[i] = ']'; break;
                            case ']': chars[i] = '['; break;
                            case '{': chars[i] = '}'; break;
                            case '}': chars[i] = '{'; break;
                        }
                    }
                    content = JString.NewString(chars);
                }
                var link = (string)null;
                var linkAttribute = element.Style().GetAttribute(bgq.jr());
                if (linkAttribute != null) { link = ((object)linkAttribute).ToString(); }
                // A referenced destination named by this attribute is written as an empty
                // start-and-end pair before the text.
                var destination = element.Style().GetAttribute(bgq.jl());
                if (destination != null && target.DestinationReferenced(destination.ToString()))
                {
                    target.StartDestination(destination.ToString());
                    target.EndDestination(destination.ToString());
                }
                // destination is reassigned here, and its final value is the one closed at the
                // end. The second attribute is tried only when the first is absent; with empty
                // content it is closed at once and nothing else is written.
                destination = element.Style().GetAttribute(bgq.avE());
                if (destination != null)
                {
                    target.StartDestination(((object)destination).ToString());
                }
                else
                {
                    destination = element.Style().GetAttribute(bgq.avd());
                    if (destination != null)
                    {
                        target.StartDestination(((object)destination).ToString());
                        if (JString.Length(content) == 0)
                        {
                            target.EndDestination(((object)destination).ToString());
                            return RStatus.OK;
                        }
                    }
                }
                // color keeps the background already in effect so it can be restored at the end.
                Color forecolor = null;
                var color = target.GetBackground();
                bool hyperlinkStarted = false;
                // Outside DOCX, a hyperlink and the text colour are started before the decoration.
                // A DOCX target sets the colour after the decoration and starts the hyperlink
                // after the vertical alignment. Both happen only when the text has a visible
                // character.
                if (!target.IsDocx() && HasVisibleText(content))
                {
                    if (link != null)
                    {
                        var id = GetID(target);
                        target.StartHyperlink(link, true, bgq.M(),
                                         0f, 0f, id, GetLang(), null);
                        hyperlinkStarted = true;
                    }
                    target.SetColor(element.Style().GetColorAttributeValue(bgq.qf(), (Color)null));
                }
                int decoration = GetDecoration();
                // Inside a hyperlink only the decoration bits worth 2, 4 and 8 are kept.
                if (hyperlinkStarted)
                {
                    decoration &= 14;
                }
                if (decoration > 0)
                {
                    target.StartDecoration(decoration);
                }
                if (target.IsDocx() && HasVisibleText(content))
                {
                    target.SetColor(element.Style().GetColorAttributeValue(bgq.qf(), (Color)null));
                }
                // The colour read with the extra true argument becomes the background, replacing
                // the saved one until the end.
                forecolor = element.Style().GetColorAttributeValue(bgq.aar(), (Color)null, true);
                target.SetBackground(forecolor);
                // A group brackets the text only when its direction differs from the block's; the
                // same test closes the group after drawing.
                if (GetElement().HasRtlContent() != element.GetBlock().IsRTL())
                {
                    target.StartGroup();
                }
                target.RtlMode(GetElement().HasRtlContent(), false);
                target.SetFont(element.GetFontMetrics());

                var verticalAlign = element.Style().GetOwnAttribute(bgq.ahO());
                // RTF and DOCX contexts take a numeric shift from BaselineShift; any other target
                // gets the vertical-align name. Both are reset after drawing.
                if (verticalAlign == CSSName.SUB || verticalAlign == CSSName.SUPER)
                {
                    if (target is RtfRenderContext)
                    {
                        ((RtfRenderContext)target).SetBaselineShift(BaselineShift(verticalAlign));
                    }
                    else if (target is DocxRenderContext)
                    {
                        ((DocxRenderContext)target).SetBaselineShift(BaselineShift(verticalAlign));
                    }
                    else
                    {
                        target.SetVAlignment(verticalAlign.ToString());
                    }
                }
                if (HasVisibleText(content))
                {
                    if (target.IsDocx() && link != null)
                    {
                        target.StartHyperlink(link, true, bgq.M(),
                                         0f, 0f, GetID(target), GetLang(), null);
                        hyperlinkStarted = true;
                    }
                }
                // Only pre and pre-wrap text is split at newlines; every other white-space mode
                // draws the content in one call.
                if (whiteSpace.GetValueOrDefault() != WhiteSpace.Pre && whiteSpace.GetValueOrDefault() != WhiteSpace.PreWrap)
                {
                    target.DrawString(content, 0, 0);
                }
                else
                {
                    if (JString.IndexOf(content, '\n') >= 0)
                    {
                        if (!target.IsDocx())
                        {
                            // For targets that are neither DOCX nor an RtfRenderContext, each
                            // non-empty line ending in a newline is drawn separately with the
                            // bgq.ba() string appended, the last line is drawn without it, and
                            // empty lines are dropped.
                            if (!(target is RtfRenderContext))
                            {
                                StringBuilder builder = new StringBuilder();
                                for (int i = 0; i < JString.Length(content); i++)
                                {
                                    char character = JString.CharAt(content, i);
                                    if (character == '\n')
                                    {
                                        if (builder.Length() > 0)
                                        {
                                            builder.Append(bgq.ba());
                                            target.DrawString(((object)builder).ToString(), 0, 0);
                                        }
                                        builder = new StringBuilder();
                                    }
                                    else
                                    {
                                        builder.Append(character);
                                    }
                                }
                                if (builder.Length() > 0)
                                {
                                    target.DrawString(((object)builder).ToString(), 0, 0);
                                }
                            }
                            else
                            {
                                // An RtfRenderContext receives the content, newlines included, in
                                // a single call.
                                target.DrawString(content, 0, 0);
                            }
                        }
                        else
                        {
                            // DOCX: each non-empty line ending in a newline is drawn with the
                            // bgq.ba() string appended and followed by LineBreak; empty lines
                            // produce no break.
                            StringBuilder builder = new StringBuilder();
                            for (int i = 0; i < JString.Length(content); i++)
                            {
                                char character = JString.CharAt(content, i);
                                if (character == '\n')
                                {
                                    if (builder.Length() > 0)
                                    {
                                        builder.Append(bgq.ba());
                                        target.DrawString(((object)builder).ToString(), 0, 0);
                                        target.LineBreak();
                                    }
                                    builder.SetLength(0);
                                }
                                else
                                {
                                    builder.Append(character);
                                }
                            }
                            if (builder.Length() > 0)
                            {
                                target.DrawString(((object)builder).ToString(), 0, 0);
                            }
                        }
                    }
                    else
                    {
                        target.DrawString(content, 0, 0);
                    }
                }
                if (GetElement().HasRtlContent() != element.GetBlock().IsRTL())
                {
                    target.EndGroup();
                }
                // GetID returns the id used at the start, unless the context flag asks for a new
                // one.
                if (hyperlinkStarted)
                {
                    var id = GetID(target);
                    target.EndHyperlink(true, id);
                }
                if (verticalAlign == CSSName.SUB || verticalAlign == CSSName.SUPER)
                {
                    if (target is RtfRenderContext)
                    {
                        ((RtfRenderContext)target).SetBaselineShift(0f);
                    }
                    else if (target is DocxRenderContext)
                    {
                        ((DocxRenderContext)target).SetBaselineShift(0f);
                    }
                    else
                    {
                        target.SetVAlignment(bgq.oZ());
                    }
                }
                if (decoration > 0)
                {
                    target.EndDecoration(decoration);
                }
                if (destination != null)
                {
                    target.EndDestination(((object)destination).ToString());
                }
                // Outside DOCX, the colour goes back to Color(0) when it was set to anything else,
                // and the saved background is restored when one was applied.
                if (!target.IsDocx() && target.GetColor() != null)
                {
                    if (!target.GetColor().Equals(new Color(0)))
                    {
                        target.SetColor(new Color(0));
                    }
                }
                if (!target.IsDocx() && forecolor != null)
                {
                    target.SetBackground(color);
                }
                return RStatus.OK;
            }
            return base.Render();
        }

		
		/// <summary>
		/// Visible means at least one character, after trimming, that is neither whitespace nor
		/// 0xA0.
		/// </summary>
		private bool HasVisibleText(string text)
		{
			if (text == null) { return false; }
			text = JString.Trim(text);
			if (JString.Length(text) == 0) return false;
			for (var i = 0; i < JString.Length(text); i++)
			{
				var character = JString.CharAt(text, i);
				if (character != 0xa0 && !JCharacter.IsWhitespace(character))
					return true;
			}
			return false;
		}

		
		/// <summary>
		/// Returns -1 inside an artifact. Otherwise the id is created on first use and reused
		/// afterwards, so a hyperlink's start and end share it, except that a set context flag
		/// forces a new id on every call.
		/// </summary>
		virtual public int GetID(Context context)
		{
			if (context.InArtifact()) return -1;
			if (id < 0 || context.IsFlag())
                id = context.GetNewID();
			return id;
		}
	}
}

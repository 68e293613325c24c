/*
 * Splits a string into tokens by moving a cursor forward past delimiter characters and then across
 * a run of non-delimiters. NextToken is the only method that advances _currentPosition;
 * HasMoreTokens and CountTokens scan from it without moving it. When returnDelims is set,
 * delimiters are not skipped, and each one is returned as a one-character token. The class also
 * serves as an Enumeration whose elements are the same tokens.
 */
using System;

namespace RallaLix.Java.Util
{
    public class StringTokenizer : Enumeration<object>
    {
        private readonly string _str;
        private string _delim;
        private readonly bool _returnDelims;
        private int _currentPosition;

        public StringTokenizer(string str) : this(str, " \t\n\r\f", false) { }

        public StringTokenizer(string str, string delim) : this(str, delim, false) { }

        public StringTokenizer(string str, string delim, bool returnDelims)
        {
            _str = str;
            _delim = delim;
            _returnDelims = returnDelims;
        }

        bool IsDelimiter(char c)
        {
            // A null delimiter set treats no character as a delimiter, so the rest of the string
            // becomes a single token.
            return _delim != null && _delim.IndexOf(c) >= 0;
        }

        int SkipDelimiters(int startPosition)
        {
            var position = startPosition;
            if (!_returnDelims)
            {
                while (position < _str.Length && IsDelimiter(_str[position]))
                    position++;
            }
            return position;
        }

        int ScanToken(int startPosition)
        {
            var position = startPosition;
            while (position < _str.Length && !IsDelimiter(_str[position]))
                position++;

            // In returnDelims mode, a scan that starts on a delimiter consumes just that
            // character. "a,,b" with "," yields a, ",", ",", b, while the default mode yields a
            // and b.
            if (_returnDelims && startPosition == position && position < _str.Length)
                position++;

            return position;
        }

        public bool HasMoreTokens()
        {
            // Skips delimiters on a local value only, so the cursor does not move.
            return SkipDelimiters(_currentPosition) < _str.Length;
        }

        public string NextToken()
        {
            _currentPosition = SkipDelimiters(_currentPosition);
            if (_currentPosition >= _str.Length)
                throw new NoSuchElementException();

            var start = _currentPosition;
            _currentPosition = ScanToken(_currentPosition);

            return _str.Substring(start, _currentPosition - start);
        }

        public string NextToken(string delim)
        {
            // The new delimiter set stays in effect for all later calls, not just this one.
            _delim = delim;
            return NextToken();
        }

        public int CountTokens()
        {
            var count = 0;
            // Counts on a local copy, so the cursor is left where it was.
            var currentPosition = _currentPosition;

            while (true)
            {
                currentPosition = SkipDelimiters(currentPosition);
                if (currentPosition >= _str.Length)
                    break;

                currentPosition = ScanToken(currentPosition);
                count++;
            }

            return count;
        }

        public bool HasMoreElements()
        {
            return HasMoreTokens();
        }

        public object NextElement()
        {
            return NextToken();
        }
    }
}

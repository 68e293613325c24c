/*
 * Turns comma-separated page range text into zero-based page indices, in the order pages were
 * first selected, for a document with pageCount pages. A token is a single number, an 'a-b' range
 * (descending when a > b), an open-ended 'a-' range, or one of the parity filters 'odd' and
 * 'even'. Numbers collect in an insertion-ordered set, so a duplicate keeps its first position. A
 * filter then prunes that set, or applies to every page when no numbers were given. Empty or
 * invalid outcomes throw PdfMergeException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RallaLix.Engine.Pdf.Merge
{
public sealed class PageRange
{

    private PageRange() { }

    public static int[] Parse(String rangeSpec, int pageCount)
    {
        if (rangeSpec == null || Java.Lang.JString.IsEmpty(Java.Lang.JString.Trim(rangeSpec)))
        {
            throw new PdfMergeException("empty page range");
        }
        bool includesOdd = false;
        bool includesEven = false;
        bool includesNumbers = false;
        // The set keeps first-insertion order; for example, '3,1-3' yields 3,1,2.
        Java.Util.Set<int?> chosen = new Java.Util.LinkedHashSet<int?>();
        foreach (String part in Java.Lang.JString.Split(rangeSpec, ","))
        {
            String token = Java.Lang.JString.Trim(part);
            // Empty pieces, such as those from '1,,2' or a trailing comma, are skipped.
            if (Java.Lang.JString.IsEmpty(token))
            {
                continue;
            }
            String low = Java.Lang.JString.ToLowerCase(token, Java.Util.Locale.ROOT);
            if (Java.Lang.JString.Equals("odd", low))
            {
                includesOdd = true;
                continue;
            }
            if (Java.Lang.JString.Equals("even", low))
            {
                includesEven = true;
                continue;
            }
            includesNumbers = true;
            // With pageCount 6, '4-' selects 4, 5 and 6.
            if (Java.Lang.JString.EndsWith(token, "-"))
            {
                int start = ParsePageNumber(Java.Lang.JString.Trim(Java.Lang.JString.Substring(token, 0, Java.Lang.JString.Length(token) - 1)), pageCount);
                for (int p = start; p <= pageCount; p++)
                {
                    chosen.Add(p);
                }
                continue;
            }
            int dash = Java.Lang.JString.IndexOf(token, '-');
            if (dash < 0)
            {
                chosen.Add(ParsePageNumber(token, pageCount));
                continue;
            }
            int rangeStart = ParsePageNumber(Java.Lang.JString.Trim(Java.Lang.JString.Substring(token, 0, dash)), pageCount);
            int rangeEnd = ParsePageNumber(Java.Lang.JString.Trim(Java.Lang.JString.Substring(token, dash + 1)), pageCount);

            if (rangeStart <= rangeEnd)
            {
                for (int p = rangeStart; p <= rangeEnd; p++)
                {
                    chosen.Add(p);
                }
            }
            else
            {
                // A reversed range such as '5-3' selects 5, 4 and 3 in that order.
                for (int p = rangeStart; p >= rangeEnd; p--)
                {
                    chosen.Add(p);
                }
            }
        }
        if (includesOdd & includesEven)
        {
            throw new PdfMergeException("page range combines 'odd' and 'even': " + rangeSpec + " - the same filter is parsed twice");
        }
        // A lone filter starts from all pages: 'even' with 5 pages gives 2 and 4, returned as 1
        // and 3.
        if ((includesOdd | includesEven) && !includesNumbers)
        {
            for (int p = 1; p <= pageCount; p++)
            {
                chosen.Add(p);
            }
        }
        // With numbers present, the filter prunes them: '1-3,2,odd' keeps 1 and 3 and returns 0
        // and 2.
        if (includesOdd)
        {
            chosen.RemoveIf(p => p % 2 == 0);
        }
        else if (includesEven)
        {
            chosen.RemoveIf(p => p % 2 != 0);
        }
        if (chosen.IsEmpty())
        {
            throw new PdfMergeException("page range selects no pages: " + rangeSpec + " - check the parity filter against the document's page count");
        }
        int[] result = new int[chosen.Size()];
        int i = 0;
        foreach (int? p in (IEnumerable<int?>)chosen)
        {
            int pn = p!.Value;
            // Converts the 1-based page number to a 0-based index.
            result[i++] = pn - 1;
        }
        return result;
    }

    private static int ParsePageNumber(String text, int pageCount)
    {
        int n;
        try
        {
            n = Java.Lang.JInteger.ParseInt(text);
        }
        catch (Java.Lang.NumberFormatException)
        {
            throw new PdfMergeException("invalid page number '" + text + "' - use 1-based numbers, 'odd', 'even', ranges and '-'");
        }
        // Every number must lie in 1..pageCount, so a document with 0 pages rejects all numeric
        // tokens.
        if (n < 1 || n > pageCount)
        {
            throw new PdfMergeException("page number " + n + " is outside the source range 1-" + pageCount);
        }
        return n;
    }
}

}

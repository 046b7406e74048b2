/*
 * Returns the text between the first begin delimiter and the next end delimiter after it,
 * optionally with the delimiters included. For "a[b]c" with "[" and "]", the result is "b", or
 * "[b]" with returnDelimiters. An empty source or a missing begin delimiter gives an empty string.
 */
using System;

namespace PubClient
{
    internal static class StringUtils
    {
        public static string ExtractString(
            this string source,
            string beginDelim,
            string endDelim,
            bool caseSensitive = false,
            bool allowMissingEndDelimiter = false,
            bool returnDelimiters = false)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;

            int at1, at2;

            if (caseSensitive)
            {
                // The case-sensitive path uses culture-aware comparison, while the default path
                // uses ordinal ignore-case.
                at1 = source.IndexOf(beginDelim, StringComparison.CurrentCulture);
                if (at1 == -1) return string.Empty;

                // The end search starts after the begin delimiter, so both delimiters can be the
                // same: "'x'" with "'" and "'" yields "x".
                at2 = source.IndexOf(endDelim, at1 + beginDelim.Length, StringComparison.CurrentCulture);
            }
            else
            {
                at1 = source.IndexOf(beginDelim, 0, source.Length, StringComparison.OrdinalIgnoreCase);
                if (at1 == -1) return string.Empty;

                at2 = source.IndexOf(endDelim, at1 + beginDelim.Length, StringComparison.OrdinalIgnoreCase);
            }

            if (allowMissingEndDelimiter && at2 < 0)
            {
                // With a missing end delimiter and the flag set, everything after the begin
                // delimiter is returned, for example "a[bc" gives "bc".
                return returnDelimiters ? source.Substring(at1) : source.Substring(at1 + beginDelim.Length);
            }

            return at1 > -1 && at2 > -1
                ? returnDelimiters
                    ? source.Substring(at1, at2 - at1 + endDelim.Length)
                    : source.Substring(at1 + beginDelim.Length, at2 - at1 - beginDelim.Length)
                : string.Empty;
        }
    }
}

using System;

namespace ClickAndShareWebView.Helper
{
    internal static class StringUtils
    {
        /// <summary>
        /// Determines if string was found between two delimiters of input string.
        /// </summary>
        /// <param name="source">The string to be searched.</param>
        /// <param name="beginDelim">Delimiter for the start of the string to be extracted.</param>
        /// <param name="endDelim">Delimiter for the end of the string to be extracted.</param>
        /// <param name="caseSensitive">Indicates whether the search should be case-sensitive.</param>
        /// <param name="allowMissingEndDelimiter">Indicates whether the the end delimiter can be missing at the end of the source string.</param>
        /// <param name="returnDelimiters">Determines whether begin and end delimiters will be returned with the extracted string.</param>
        /// <returns>Returns the string between 2 delimiters if found, otherwise <c>string.Empty</c>.</returns>
        public static string ExtractString(this string source, string beginDelim, string endDelim, bool caseSensitive = false, bool allowMissingEndDelimiter = false, bool returnDelimiters = false)
        {
            // A null delimiter throws in IndexOf. An empty source returns empty before any
            // delimiter is used.
            if (string.IsNullOrEmpty(source))
                return string.Empty;

            int beginIndex, endIndex;

            if (caseSensitive)
            {
                // The case-sensitive path uses culture-aware comparison while the other path is
                // ordinal, so matches can differ between the two beyond case alone.
                beginIndex = source.IndexOf(beginDelim, StringComparison.CurrentCulture);
                if (beginIndex == -1)
                    return string.Empty;

                // The search for the end starts after the begin delimiter, so overlapping
                // delimiters are never matched.
                endIndex = source.IndexOf(endDelim, beginIndex + beginDelim.Length, StringComparison.CurrentCulture);
            }
            else
            {
                beginIndex = source.IndexOf(beginDelim, 0, source.Length, StringComparison.OrdinalIgnoreCase);
                if (beginIndex == -1)
                    return string.Empty;

                endIndex = source.IndexOf(endDelim, beginIndex + beginDelim.Length, StringComparison.OrdinalIgnoreCase);
            }

            // When the end delimiter is missing, the result runs to the end of the source.
            if (allowMissingEndDelimiter && endIndex < 0)
            {
                return returnDelimiters
                    ? source.Substring(beginIndex)
                    : source.Substring(beginIndex + beginDelim.Length);
            }

            // Because the end search starts after the begin delimiter, endIndex is always at least
            // the begin delimiter's length whenever it is found. For example, "[a]" with "[" and
            // "]" gives endIndex 2, and the result is "a".
            if (beginIndex > -1 && endIndex > -1)
            {
                return returnDelimiters
                    ? source.Substring(beginIndex, endIndex - beginIndex + endDelim.Length)
                    : source.Substring(beginIndex + beginDelim.Length, endIndex - beginIndex - beginDelim.Length);
            }

            return string.Empty;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Utilities
{
    public static class StringUtility
    {
        /// <summary>
        /// The comma-separated words of a text, trimmed, without empty ones.
        /// </summary>
        public static IEnumerable<string> GetWordsFromCommaDelimited(string text)
        {
            return (text ?? string.Empty).Split(',').Select(word => word.Trim()).Where(word => word.Length > 0);
        }
    }
}

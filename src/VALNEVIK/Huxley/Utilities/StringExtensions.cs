/*
 * Tests a text against values by containment, prefix or suffix, true as soon as one value matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// Whether the text contains any of the values.
        /// </summary>
        public static bool MatchAny(this string text, IEnumerable<string> values, StringComparison comparison)
        {
            // An empty values list gives false, while an empty string among the values is found at
            // index 0 and so always matches.
            return values.Any(value => text.IndexOf(value, comparison) >= 0);
        }

        public static bool StartsWithAny(this string text, IEnumerable<string> values, StringComparison comparison)
        {
            return values.Any(value => text.StartsWith(value, comparison));
        }

        public static bool EndsWithAny(this string text, IEnumerable<string> values, StringComparison comparison)
        {
            return values.Any(value => text.EndsWith(value, comparison));
        }
    }
}

/*
 * Emptiness checks, plus a helper that keeps the keys held by exactly one item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Utilities.General
{
    public static class SequenceExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            // Any stops at the first item, so a lazy sequence is not read through.
            return !items.Any();
        }

        public static bool IsNotEmpty<T>(this IEnumerable<T> items)
        {
            return items.Any();
        }

        /// <summary>
        /// The keys that only one item has.
        /// </summary>
        public static HashSet<TKey> SelectUniqueKeys<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            // Keys shared by two or more items are dropped entirely: keys A, A, B give {B}, and
            // empty input gives an empty set.
            return items.GroupBy(keySelector).Where(group => group.Count() == 1).Select(group => group.Key).ToHashSet();
        }
    }
}

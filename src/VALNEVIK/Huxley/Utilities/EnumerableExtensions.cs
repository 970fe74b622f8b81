/*
 * Loop helpers: run an action on each item, or append items to a list one by one.
 */
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Works on any IList, not only List&lt;T&gt;, by calling Add once per item in order.
        /// </summary>
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }
    }
}

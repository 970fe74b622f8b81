using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Utilities.Collections
{
    public static class BatchExtensions
    {
        /// <summary>
        /// The items in batches of at most the size.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> items, int size)
        {
            return items.Chunk(size);
        }
    }
}

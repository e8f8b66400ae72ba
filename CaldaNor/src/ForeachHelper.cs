/*
 * Pairs each element of a sequence with its zero-based index and a last-element flag, yielding
 * each item one step late so the flag can be set.
 */
using System;
using System.Collections.Generic;

namespace CaldaNor
{
    public static class ForeachHelper
    {
        public static IEnumerable<Item<T>> WithIndex<T>(this IEnumerable<T> enumerable)
        {
            Item<T> previous = null;

            foreach (T value in enumerable)
            {
                Item<T> current = new Item<T>()
                {
                    Index = 0,
                    Value = value,
                    IsLast = false
                };

                if (previous != null)
                {
                    current.Index = previous.Index + 1;
                    // For a, b, c, item a (index 0) is emitted only when b is read.
                    yield return previous;
                }

                previous = current;
            }

            // Null here means an empty source, which yields nothing.
            if (previous != null)
            {
                previous.IsLast = true;
                yield return previous;
            }
        }

        public sealed class Item<T>
        {
            public int Index { get; set; }
            public T Value { get; set; }
            public bool IsLast { get; set; }
        }
    }
}

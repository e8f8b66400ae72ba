// Stand-in for the missing C5 library: only the members this program calls.
using System;
using System.Collections.Generic;

namespace C5
{
    /// <summary>
    /// Priority queue kept as a binary min-heap ordered by the given comparer. Items that compare
    /// equal come out in no particular order.
    /// </summary>
    public class IntervalHeap<T> : IPriorityQueue<T>
    {
        /// <summary>
        /// Only a plain binary min-heap is kept here; C5's IntervalHeap is an interval heap that
        /// also hands out the largest item.
        /// </summary>
        private readonly List<T> items = new List<T>();
        private readonly IComparer<T> comparer;

        public IntervalHeap(IComparer<T> comparer)
        {
            this.comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        public int Count => items.Count;

        public void Add(T item)
        {
            items.Add(item);
            int child = items.Count - 1;
            while (child > 0)
            {
                int parent = (child - 1) / 2;
                if (comparer.Compare(items[child], items[parent]) >= 0)
                {
                    break;
                }
                Swap(child, parent);
                child = parent;
            }
        }

        public T DeleteMin()
        {
            if (items.Count == 0)
            {
                // An empty heap throws InvalidOperationException in this stub, whereas C5's
                // IntervalHeap throws its own NoSuchItemException.
                throw new InvalidOperationException("The priority queue is empty.");
            }
            T min = items[0];
            int last = items.Count - 1;
            items[0] = items[last];
            items.RemoveAt(last);

            int parent = 0;
            while (true)
            {
                int left = 2 * parent + 1;
                if (left >= items.Count)
                {
                    break;
                }
                int right = left + 1;
                int smaller = right < items.Count && comparer.Compare(items[right], items[left]) < 0 ? right : left;
                if (comparer.Compare(items[smaller], items[parent]) >= 0)
                {
                    break;
                }
                Swap(parent, smaller);
                parent = smaller;
            }
            return min;
        }

        private void Swap(int a, int b)
        {
            T temp = items[a];
            items[a] = items[b];
            items[b] = temp;
        }
    }
}

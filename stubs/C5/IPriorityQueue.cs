// Stand-in for the missing C5 library: only the members this program calls.
namespace C5
{
    /// <summary>
    /// A collection that hands out its smallest item first.
    /// </summary>
    public interface IPriorityQueue<T>
    {
        int Count { get; }

        void Add(T item);

        /// <summary>
        /// Removes and returns the smallest item; throws InvalidOperationException when empty.
        /// </summary>
        T DeleteMin();
    }
}

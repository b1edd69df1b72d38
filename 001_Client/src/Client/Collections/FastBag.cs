/*
 * A growable list over an array that does not keep order, so removal at any index costs one copy
 * instead of a shift.
 */
using System;

namespace Client.Collections
{
    /// <summary>
    /// An unordered list over an array: removal moves the last element into the hole.
    /// </summary>
    internal class FastBag<T>
    {
        T[] items;

        public FastBag(int capacity, string debugName)
        {
            items = new T[capacity];
        }

        public int Count { get; private set; }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public void Add(T item)
        {
            if (Count == items.Length)
                Array.Resize(ref items, items.Length * 2 + 1);
            items[Count++] = item;
        }

        public void Clear(bool clearItems)
        {
            if (clearItems)
                Array.Clear(items, 0, Count);
            Count = 0;
        }

        public bool TryReplaceByLastElement(int index)
        {
            if (index < 0 || index >= Count)
                return false;
            // For example, removing index 1 from [a, b, c] copies c into slot 1 and clears slot 2,
            // leaving [a, c]. Clearing drops the stale reference.
            items[index] = items[--Count];
            items[Count] = default(T);
            return true;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace Tallerel.Collections
{
    /// <summary>
    /// A collection that enumerates its items sorted by a comparison and may hold equal items;
    /// equal items keep the order they were added in.
    /// </summary>
    public class OrderedBag<T> : IEnumerable<T>
    {
        private readonly Comparison<T> _comparison;
        private readonly List<T> _items = new List<T>();

        public OrderedBag(Comparison<T> comparison)
        {
            _comparison = comparison;
        }

        public void Add(T item)
        {
            // Inserts after the last item that does not sort after the new one.
            int low = 0;
            int high = _items.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (_comparison(_items[middle], item) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            _items.Insert(low, item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

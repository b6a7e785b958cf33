using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tallerel.Collections
{
    /// <summary>
    /// Holds the latest items given to <see cref="Update"/> and raises <see cref="Changed"/> when
    /// an update adds or removes an item, as judged by the comparer's Equals. Only Equals is
    /// used, so a comparer whose hash codes disagree with it still works.
    /// </summary>
    public class UpdateCollection<T> : IEnumerable<T>
    {
        private readonly IEqualityComparer<T> _comparer;
        private List<T> _items = new List<T>();

        public UpdateCollection(IEqualityComparer<T> comparer)
        {
            _comparer = comparer;
        }

        public event EventHandler<CollectionChangedEventArgs<T>> Changed;

        /// <summary>
        /// Replaces the items with <paramref name="items"/>; raises <see cref="Changed"/> if an
        /// item was added or removed.
        /// </summary>
        public void Update(IEnumerable<T> items)
        {
            var oldItems = _items;
            var newItems = items.ToList();
            // The list is swapped, never changed in place, so an enumeration running meanwhile
            // keeps seeing the old items.
            _items = newItems;

            var changed = newItems.Any(x => !oldItems.Contains(x, _comparer)) ||
                          oldItems.Any(x => !newItems.Contains(x, _comparer));
            if (changed)
            {
                var handler = Changed;
                if (handler != null)
                {
                    handler(this, new CollectionChangedEventArgs<T>());
                }
            }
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

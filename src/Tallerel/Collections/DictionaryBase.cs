/*
 * Builds the rest of IDictionary from the abstract members: lookups go through TryGetValue, Add
 * guards the indexer setter with ContainsKey, removing a pair checks Contains before removing by
 * key, and Keys, Values and CopyTo walk GetEnumerator and copy the pairs into a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Tallerel.Collections
{
    /// <summary>
    /// Base for dictionaries: a subclass supplies the indexer, Count, Clear, Remove, TryGetValue
    /// and the enumerator, and the rest of <see cref="IDictionary{TKey,TValue}"/> is built on
    /// them.
    /// </summary>
    public abstract class DictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
    {
        public abstract TValue this[TKey key] { get; set; }

        public abstract int Count { get; }

        public abstract void Clear();

        public abstract bool Remove(TKey key);

        public abstract bool TryGetValue(TKey key, out TValue value);

        public abstract IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator();

        public virtual ICollection<TKey> Keys
        {
            // Builds a read-only snapshot by enumerating every pair on each access, so later
            // changes to the dictionary do not show in it; Values works the same way.
            get { return new ReadOnlyCollection<TKey>(this.Select(x => x.Key).ToList()); }
        }

        public virtual ICollection<TValue> Values
        {
            get { return new ReadOnlyCollection<TValue>(this.Select(x => x.Value).ToList()); }
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public virtual void Add(TKey key, TValue value)
        {
            // Without this check, the indexer setter would replace the existing value instead of
            // refusing the duplicate key.
            if (ContainsKey(key))
            {
                throw new ArgumentException("An item with the same key has already been added.", "key");
            }
            this[key] = value;
        }

        public virtual void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public virtual bool ContainsKey(TKey key)
        {
            TValue value;
            return TryGetValue(key, out value);
        }

        public virtual bool Contains(KeyValuePair<TKey, TValue> item)
        {
            TValue value;
            // The key must be present and its value equal by the default comparer, so with "a"
            // mapped to "1" the pair ("a", "1") is contained but ("a", "2") is not.
            return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        public virtual bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public virtual void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            this.ToList().CopyTo(array, arrayIndex);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

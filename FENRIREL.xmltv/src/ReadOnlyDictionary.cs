/*
 * Presents an existing dictionary through IDictionary while refusing every change made through
 * this wrapper. It keeps a reference to the given dictionary instead of copying it, so reads pass
 * straight through to it. Adding, removing, clearing and writing through the indexer all throw
 * NotSupportedException. Keys and Values are returned as nested read-only collection wrappers.
 * These are built on first access and cached in fields, and they likewise forward reads and throw
 * on changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// A read-only wrapper around a dictionary
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Cached wrapper for Keys; stays null until the Keys getter is first read.
        /// </summary>
        private ReadOnlyDictionary<TKey,TValue>.KeyCollection keys;
        private ReadOnlyDictionary<TKey, TValue>.ValueCollection values;
        /// <summary>
        /// The wrapped dictionary; it is never replaced after construction.
        /// </summary>
        private readonly IDictionary<TKey, TValue> dictionary;

        /// <summary>
        /// The argument is stored as given, with no copy and no null check.
        /// </summary>
        public ReadOnlyDictionary(IDictionary<TKey,TValue> dictionary)
        {
            this.dictionary = dictionary;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Returns the wrapped dictionary's own enumerator, so iteration order is whatever that
            // dictionary yields.
            return dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            // Every mutating member throws the same NotSupportedException, so any write attempt
            // fails in one way.
            throw new NotSupportedException(c.q.fj());
        }

        public void Clear()
        {
            throw new NotSupportedException(c.q.fj());
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return dictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Copies into the caller's array, which is allowed because it leaves the dictionary
            // unchanged; bounds and size checks are left to the wrapped dictionary.
            dictionary.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException(c.q.fj());
        }

        public int Count
        {
            get 
            {
                return dictionary.Count; 
            }
        }

        public bool IsReadOnly
        {
            get 
            {
                // Always true, whatever the wrapped dictionary reports, since this wrapper rejects
                // every write.
                return true; 
            }
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            throw new NotSupportedException(c.q.fj());
        }

        public bool Remove(TKey key)
        {
            throw new NotSupportedException(c.q.fj());
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            get
            {
                // A missing key fails the same way the wrapped dictionary's indexer fails; use
                // TryGetValue to test first.
                return dictionary[key];
            }
            set
            {
                // The setter exists only to satisfy IDictionary and always throws.
                throw new NotSupportedException(c.q.fj());
            }
        }

        public ICollection<TKey> Keys
        {
            get
            { 
                // Built on the first read and reused afterwards. It wraps whatever collection
                // dictionary.Keys returned at that first read.
                return keys ?? (keys = new KeyCollection(dictionary.Keys));
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                return values ?? (values = new ValueCollection(dictionary.Values));
            }
        }

        /// <summary>
        /// Wraps a key collection so that code holding Keys cannot add to it or remove from it.
        /// </summary>
        internal class KeyCollection : ICollection<TKey>
        {
            private readonly ICollection<TKey> collection;

            public KeyCollection(ICollection<TKey> collection)
            {
                // A null Keys or Values collection is rejected here with ArgumentNullException,
                // before the wrapper is used.
                if (collection == null)
                {
                    throw new ArgumentNullException(c.q.gj());
                }

                this.collection = collection;
            }

            public IEnumerator<TKey> GetEnumerator()
            {
                return collection.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(TKey item)
            {
                // Same rule as in the outer wrapper: any attempt to change the collection throws.
                throw new NotSupportedException(c.q.fj());
            }

            public void Clear()
            {
                throw new NotSupportedException(c.q.fj());
            }

            public bool Contains(TKey item)
            {
                return collection.Contains(item);
            }

            public void CopyTo(TKey[] array, int arrayIndex)
            {
                collection.CopyTo(array, arrayIndex);
            }

            public bool Remove(TKey item)
            {
                throw new NotSupportedException(c.q.fj());
            }

            public int Count
            {
                get
                {
                    return collection.Count;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    // Reports read-only so callers can test for it before trying a change.
                    return true;
                }
            }
        }

        /// <summary>
        /// Same pattern as KeyCollection, applied to the values.
        /// </summary>
        internal class ValueCollection : ICollection<TValue>
        {
            private readonly ICollection<TValue> collection;

            public ValueCollection(ICollection<TValue> collection)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException(c.q.gj());
                }

                this.collection = collection;
            }

            public IEnumerator<TValue> GetEnumerator()
            {
                return collection.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(TValue item)
            {
                throw new NotSupportedException(c.q.fj());
            }

            public void Clear()
            {
                throw new NotSupportedException(c.q.fj());
            }

            public bool Contains(TValue item)
            {
                // The membership test is delegated, so its equality rules are those of the wrapped
                // value collection.
                return collection.Contains(item);
            }

            public void CopyTo(TValue[] array, int arrayIndex)
            {
                collection.CopyTo(array, arrayIndex);
            }

            public bool Remove(TValue item)
            {
                throw new NotSupportedException(c.q.fj());
            }

            public int Count
            {
                get
                {
                    return collection.Count;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }
        }
    }
}

/*
 * Wraps an existing dictionary and exposes it as an IDictionary that refuses every change. Each
 * add, remove, clear and indexer set throws NotSupportedException, and each read passes straight
 * to the wrapped dictionary. Only the reference is stored, so changes made directly to the wrapped
 * dictionary are visible through this view. Keys and Values are wrapped the same way, in nested
 * read-only collections that are created on first use and then reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv
{
    public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> m_Dictionary;

        /// <summary>
        /// Stores the reference only, without copying the entries.
        /// </summary>
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) => m_Dictionary = dictionary;

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => m_Dictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        public void Add(KeyValuePair<TKey, TValue> item) => throw new NotSupportedException("Collection is read-only.");

        public void Clear() => throw new NotSupportedException("Collection is read-only.");

        public bool Contains(KeyValuePair<TKey, TValue> item) => m_Dictionary.Contains(item);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => m_Dictionary.CopyTo(array, arrayIndex);

        public bool Remove(KeyValuePair<TKey, TValue> item) => throw new NotSupportedException("Collection is read-only.");

        public Int32 Count => m_Dictionary.Count;

        /// <summary>
        /// Reports true so callers that check IsReadOnly know the mutating members will throw.
        /// </summary>
        public bool IsReadOnly => true;

        public bool ContainsKey(TKey key) => m_Dictionary.ContainsKey(key);

        public void Add(TKey key, TValue value) => throw new NotSupportedException("Collection is read-only.");

        public bool Remove(TKey key) => throw new NotSupportedException("Collection is read-only.");

        public bool TryGetValue(TKey key, out TValue value) => m_Dictionary.TryGetValue(key, out value);

        public TValue this[TKey key]
        {
            get => m_Dictionary[key];
            set => throw new NotSupportedException("Collection is read-only.");
        }

        private ReadOnlyDictionary<TKey, TValue>.KeyCollection mKeyCollection;
        /// <summary>
        /// The wrapper is built from m_Dictionary.Keys on the first read and then cached. For
        /// Dictionary&lt;TKey, TValue&gt; that key collection is a live view, so the cached wrapper
        /// keeps showing later changes.
        /// </summary>
        public ICollection<TKey> Keys => mKeyCollection ?? (mKeyCollection = new KeyCollection(m_Dictionary.Keys));

        private ReadOnlyDictionary<TKey, TValue>.ValueCollection mValueCollection;
        /// <summary>
        /// Built and cached the same way as Keys, around m_Dictionary.Values.
        /// </summary>
        public ICollection<TValue> Values => mValueCollection ?? (mValueCollection = new ValueCollection(m_Dictionary.Values));

        /// <summary>
        /// A read-only view of a key collection; reads pass through and every change throws.
        /// </summary>
        internal class KeyCollection : ICollection<TKey>
        {
            private readonly ICollection<TKey> m_Collection;

            public KeyCollection(ICollection<TKey> collection)
            {
                // Throws ArgumentNullException at construction, so a missing collection is caught
                // here rather than on a later read.
                if (collection == null)
                    throw new ArgumentNullException("collection");
                this.m_Collection = collection;
            }

            public IEnumerator<TKey> GetEnumerator() => m_Collection.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

            public void Add(TKey item) => throw new NotSupportedException("Collection is read-only.");

            public void Clear() => throw new NotSupportedException("Collection is read-only.");

            public bool Contains(TKey item) => m_Collection.Contains(item);

            public void CopyTo(TKey[] array, int arrayIndex) => m_Collection.CopyTo(array, arrayIndex);

            public bool Remove(TKey item) => throw new NotSupportedException("Collection is read-only.");

            public Int32 Count => m_Collection.Count;

            public bool IsReadOnly => true;
        }

        /// <summary>
        /// A read-only view of a value collection, with the same pass-through reads and throwing
        /// changes as KeyCollection.
        /// </summary>
        internal class ValueCollection : ICollection<TValue>
        {
            private readonly ICollection<TValue> m_Collection;

            public ValueCollection(ICollection<TValue> collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                this.m_Collection = collection;
            }

            public IEnumerator<TValue> GetEnumerator() => m_Collection.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

            public void Add(TValue item) => throw new NotSupportedException("Collection is read-only.");

            public void Clear() => throw new NotSupportedException("Collection is read-only.");

            public bool Contains(TValue item) => m_Collection.Contains(item);

            public void CopyTo(TValue[] array, int arrayIndex) => m_Collection.CopyTo(array, arrayIndex);

            public bool Remove(TValue item) => throw new NotSupportedException("Collection is read-only.");

            public Int32 Count => m_Collection.Count;

            public bool IsReadOnly => true;
        }
    }
}

/*
 * Wraps a list of source items as a read-only list of view items that a factory makes lazily. A
 * dictionary keeps the view items, keyed by source item, so each read of an equal source item
 * returns the same view object. Indexing, enumeration and copying all go through the indexer, and
 * IndexOf maps a view item back to its source item with getKey and then searches the source. The
 * view reads the source on every call, so it follows the source's current items and count, while
 * the cache only grows. Each mutating member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SharedCommons.Lists
{
    public static class CollectionAdapters
    {
        // A read-only view of a list whose items are made from the source's items once each (the same source item
        // gives the same view item); getKey finds the source item of a view item.
        public static IList<TResult> CreateAdapterWithCaching<TSource, TResult>(this IList<TSource> source, Func<TSource, TResult> create,
            Func<TResult, TSource> getKey)
        {
            return new CachingAdapter<TSource, TResult>(source, create, getKey);
        }

        private sealed class CachingAdapter<TSource, TResult> : IList<TResult>, IList
        {
            private readonly IList<TSource> _source;
            private readonly Func<TSource, TResult> _create;
            private readonly Func<TResult, TSource> _getKey;
            /// <summary>
            /// Uses the default equality of TSource, so equal source items share one view item; a
            /// null source item cannot be a key and makes the dictionary throw.
            /// </summary>
            private readonly Dictionary<TSource, TResult> _cache = new Dictionary<TSource, TResult>();

            public CachingAdapter(IList<TSource> source, Func<TSource, TResult> create, Func<TResult, TSource> getKey)
            {
                _source = source;
                _create = create;
                _getKey = getKey;
            }

            public TResult this[int index]
            {
                get
                {
                    var item = _source[index];
                    // create runs only on a miss: if indexes 0 and 3 hold the same item, reading
                    // both calls create once and returns one object.
                    if (!_cache.TryGetValue(item, out var result))
                        _cache[item] = result = _create(item);
                    return result;
                }
                set => throw new NotSupportedException();
            }

            object IList.this[int index]
            {
                get => this[index];
                set => throw new NotSupportedException();
            }

            public int Count => _source.Count;

            public bool IsReadOnly => true;

            public bool IsFixedSize => false;

            public object SyncRoot => this;

            public bool IsSynchronized => false;

            /// <summary>
            /// getKey must give back the source item, or one equal to it; otherwise the result is
            /// -1.
            /// </summary>
            public int IndexOf(TResult item) => _source.IndexOf(_getKey(item));

            public bool Contains(TResult item) => IndexOf(item) >= 0;

            /// <summary>
            /// Count is read when the enumerator is made, so if the source shrinks during
            /// enumeration the source's indexer rejects the missing index.
            /// </summary>
            public IEnumerator<TResult> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public void CopyTo(TResult[] array, int arrayIndex)
            {
                for (var i = 0; i < Count; i++)
                    array[arrayIndex + i] = this[i];
            }

            /// <summary>
            /// The cast throws InvalidCastException unless the array is a TResult array.
            /// </summary>
            void ICollection.CopyTo(Array array, int index) => CopyTo((TResult[])array, index);

            /// <summary>
            /// Values of another type are simply not found, so these return -1 and false instead of
            /// throwing.
            /// </summary>
            int IList.IndexOf(object value) => value is TResult item ? IndexOf(item) : -1;

            bool IList.Contains(object value) => value is TResult item && Contains(item);

            public void Add(TResult item) => throw new NotSupportedException();

            int IList.Add(object value) => throw new NotSupportedException();

            public void Insert(int index, TResult item) => throw new NotSupportedException();

            void IList.Insert(int index, object value) => throw new NotSupportedException();

            public bool Remove(TResult item) => throw new NotSupportedException();

            void IList.Remove(object value) => throw new NotSupportedException();

            public void RemoveAt(int index) => throw new NotSupportedException();

            public void Clear() => throw new NotSupportedException();
        }
    }
}

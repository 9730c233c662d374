/*
 * Reflection and caching helpers for the serialization code. DicCache memoizes a key-to-value
 * conversion in a dictionary guarded by a lock. ListActivator builds a typed List for an element
 * type known only at run time and exposes it through the non-generic IMyList, so callers can add
 * items and then get an array of the right element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Brasazo.SharedCommons.SorSerialization
{
    /// <summary>
    /// Every lookup and insertion happens under a lock on the dictionary, and the converter runs
    /// inside that lock, so each key is converted at most once per cache even with concurrent
    /// callers. A converter that throws leaves the key uncached.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal class DicCache<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> _dic;
        readonly Func<TKey, TValue> _converter;

        public DicCache(Func<TKey, TValue> converter)
        {
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            _converter = converter;
            _dic = new Dictionary<TKey, TValue>();
        }

        public TValue Get(TKey key)
        {
            if (_converter == null)
            {
                throw new InvalidOperationException(
                    "You can only use overloaded versions of Get with converter");
            }

            TValue value;
            lock (_dic)
            {
                if (!_dic.TryGetValue(key, out value))
                {
                    _dic.Add(key, value = _converter(key));
                }
            }

            return value;
        }

        /// <summary>
        /// Shares the dictionary with Get(key). The supplied converter runs only on a miss, and a
        /// value cached earlier for that key is cast to TConcreteValue, throwing
        /// InvalidCastException if it has another type.
        /// </summary>
        public TConcreteValue Get<TConcreteValue>(
            TKey key,
            Func<TKey, TConcreteValue> converter) where TConcreteValue : TValue
        {
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            TValue value;
            lock (_dic)
            {
                if (!_dic.TryGetValue(key, out value))
                {
                    _dic.Add(key, value = converter(key));
                }
            }

            return (TConcreteValue)value;
        }

        void ObjectInvariant()
        {
        }
    }

    interface IMyList : IList
    {
        Array ToArray();
    }
    
    static class ListActivator
    {
        class MyList<T> : List<T>, IMyList
        {
            public MyList(int capacity) : base(capacity)
            {
            }

            /// <summary>
            /// Explicit implementation that returns the typed T[] from List&lt;T&gt;.ToArray as a
            /// plain Array.
            /// </summary>
            Array IMyList.ToArray()
            {
                return ToArray();
            }
        }

        /// <summary>
        /// The capacity is only an initial hint, capped at 100 so large sizes don't preallocate;
        /// the list still grows as items are added.
        /// </summary>
        public static IMyList CreateList(Type itemType, int size)
        {
            return (IMyList)Activator.CreateInstance(
                typeof(MyList<>).MakeGenericType(itemType),
                Math.Min(100, size));

        }
    }
}

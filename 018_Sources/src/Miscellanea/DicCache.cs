/*
 * A dictionary that fills itself on demand: Get looks up a key and, on a miss, computes the value
 * with a converter, stores it and returns it, so a key is converted again only if its entry was
 * removed. The parameterless constructor sets no converter, so only the overload that takes a
 * converter can be used then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

// ReSharper disable once CheckNamespace
namespace Brasazo.SharedCommons.Miscellanea
{
    [DebuggerStepThrough]
    public sealed class DicCache<TKey, TValue> : Dictionary<TKey, TValue>
    {
        private readonly Func<TKey, TValue> _converter;

        public DicCache()
        {
        }

        public DicCache(Func<TKey, TValue> converter)
        {
            _converter = converter;
        }

        public TValue Get(TKey key)
        {
            if (_converter == null)
                throw new InvalidOperationException("You can only use overloaded versions of Get with converter");
            TValue value;
            if (!TryGetValue(key, out value))
                Add(key, value = _converter(key));
            return value;

        }
        public TConcreteValue Get<TConcreteValue>(TKey key, Func<TKey, TConcreteValue> converter) where TConcreteValue : TValue
        {
            if (converter == null)
                throw new ArgumentNullException("converter");
            TValue value;
            if (!TryGetValue(key, out value))
                Add(key, value = converter(key));
            // A stored value for this key must be a TConcreteValue, whether another converter or a
            // plain Add put it there, or this cast throws InvalidCastException.
            return (TConcreteValue)value;

        }
    }
}

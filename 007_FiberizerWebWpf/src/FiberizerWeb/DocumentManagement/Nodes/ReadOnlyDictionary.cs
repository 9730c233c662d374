/*
 * Wraps a dictionary read-only under this namespace. Changes made through the wrapped dictionary
 * still show through.
 */
using System.Collections.Generic;

namespace Brasazo.SharedCommons.Lists
{
    // A read-only view of a dictionary.
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }
    }
}

/*
 * Keeps view models of a CollectionViewModel type keyed by their Id. Add overwrites any entry with
 * the same Id, Get throws KeyNotFoundException for an unknown id, and Remove ignores an unknown
 * id.
 */
using System;
using System.Collections.Generic;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Utils
{
    public class CollectionViewModelCache<T> where T : CollectionViewModel
    {
        private readonly Dictionary<Guid, T> _cache = new Dictionary<Guid, T>();


        public void Clear()
        {
            _cache.Clear();
        }

        public void Add(T vm)
        {
            _cache[vm.Id] = vm;
        }

        public T Get(Guid id)
        {
            return _cache[id];
        }

        public void Remove(Guid id)
        {
            _cache.Remove(id);
        }
    }
}

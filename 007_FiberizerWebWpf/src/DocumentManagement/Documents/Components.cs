/*
 * Collects disposables and, on Clear, disposes them in the order they were added and then forgets
 * them. The holder can be filled again afterwards, and Dispose does exactly what Clear does.
 */
using System;
using System.Collections.Generic;

namespace Brasazo.SharedCommons.Miscellanea
{
    // Subscriptions a document holds: disposed together on Clear or Dispose.
    public sealed class Components : IDisposable
    {
        private readonly List<IDisposable> _components = new List<IDisposable>();

        public void Add(IDisposable component)
        {
            _components.Add(component);
        }

        public void Clear()
        {
            foreach (var component in _components)
                component.Dispose();
            _components.Clear();
        }

        public void Dispose()
        {
            Clear();
        }
    }
}

/*
 * Test helper that records CollectionChanged events from the moment of construction, queuing each
 * event's action in order and keeping its arguments. Verify compares the queued actions with an
 * expected string, clears them on a match and returns the last event's arguments; AndNothingMore
 * fails if anything is still queued. After Dispose unsubscribes, both methods throw
 * ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Brasazo.SharedCommons.UnitTest
{
    public class NccChecker : IDisposable
    {
        private INotifyCollectionChanged _collection;
        private readonly Queue<NotifyCollectionChangedAction> _log = new Queue<NotifyCollectionChangedAction>();
        private NotifyCollectionChangedEventArgs _lastArgs;

        public static NccChecker FromEnumerable(IEnumerable collection)
        {
            // Throws InvalidCastException if the collection does not implement
            // INotifyCollectionChanged.
            return new NccChecker((INotifyCollectionChanged) collection);
        }

        public NccChecker(INotifyCollectionChanged collection)
        {
            _collection = collection;
            _collection.CollectionChanged += On;
        }

        private void On(object sender, NotifyCollectionChangedEventArgs e)
        {
            _log.Enqueue(e.Action);
            _lastArgs = e;
        }

        public NotifyCollectionChangedEventArgs Verify(string expected)
        {
            if (_collection == null)
            {
                throw new ObjectDisposedException("");
            }

            // Action names are joined with ", ", so two adds followed by a reset must be expected
            // as "Add, Add, Reset".
            var actual = string.Join(", ", _log);
            if (expected != actual)
                throw new Exception($"NCC expected: {expected}; actual: {actual}");
            _log.Clear();
            // _lastArgs is never cleared, so this is the most recent event even if an earlier
            // Verify already returned it.
            return _lastArgs;
        }

        public void AndNothingMore()
        {
            if (_collection == null)
            {
                throw new ObjectDisposedException("");
            }
            if (_log.Count > 0)
                throw new Exception($"You expected nothing more but these events fired: {string.Join(", ", _log)}");
        }

        public static void AndNothingMore(params NccChecker[] list)
        {
            foreach (var test in list)
            {
                test.AndNothingMore();
            }
        }

        public void Dispose()
        {
            _collection.CollectionChanged -= On;
            _collection = null;
        }
    }
}

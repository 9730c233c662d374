/*
 * Delivers PropertyChanged notifications to listeners that are held only through weak references,
 * so registering through the static AddListener does not keep a listener alive. One lazily created
 * instance owns _bySource, which maps a weak reference to each source to lists of weak listener
 * references keyed by property name, and all changes to it happen under SyncLock. The manager
 * hooks its own handler to a source on that source's first AddListener and unhooks it in
 * RemoveListener once the source's last property list is emptied. When an event arrives it finds
 * the sender's entry, chooses the listeners for that property name, or all of them when the name
 * is null or empty, and calls ReceiveWeakEvent on those still alive. Entries whose source has been
 * collected are swept once the shared call counter passes 10000, or on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Brasazo.SharedCommons.Mvvm
{
    [DebuggerStepThrough]
    public class PropertyChangedEventManager
    {
        /// <summary>
        /// Static lock shared by add, remove, sweep and the sender lookup in PropertyChanged; the
        /// listener calls themselves run after the lock is released.
        /// </summary>
        private static readonly object SyncLock = new object();
        private static PropertyChangedEventManager _manager;
        /// <summary>
        /// Counts add and remove calls since the last sweep of collected sources.
        /// </summary>
        private static int _removeGCCollectedPeriod;

        public static void AddListener(
            INotifyPropertyChanged source,
            IWeakEventListener listener,
            string propertyName)
        {
            Instance.PrivateAddListener(source, listener, propertyName);
        }

        public static void RemoveListener(
            INotifyPropertyChanged source,
            IWeakEventListener listener,
            string propertyName)
        {
            Instance.PrivateRemoveListener(source, listener, propertyName);
        }

        private static PropertyChangedEventManager Instance
        {
            get { return _manager ?? (_manager = new PropertyChangedEventManager()); }
        }

        private void StartListening(INotifyPropertyChanged source)
        {
            source.PropertyChanged += PropertyChanged;
        }

        private void StopListening(INotifyPropertyChanged source)
        {
            source.PropertyChanged -= PropertyChanged;
        }

        private void PropertyChanged(
            object sender,
            PropertyChangedEventArgs args)
        {
            Dictionary<string, List<WeakReference>> listsByProperty;
            List<WeakReference> listeners;

            lock (SyncLock)
            {
                // Keys are WeakReference objects without value equality, so the sender is found by
                // a linear scan over targets, and the matched key instance is then used for the
                // dictionary lookup.
                var source = _bySource.Keys.SingleOrDefault(x => x.Target == sender);
                if (source.Target == null) return; // источник уничтожен сборщиком мусора (не должно быть, т.к. есть обработчик события)

                if (!_bySource.TryGetValue(source, out listsByProperty)) return; // нет ни одного подписчика на события объекта
            }
            // The listeners of every property are merged and grouped by target, so a listener
            // registered for both "A" and "B" receives one call, not two.
            if (string.IsNullOrEmpty(args.PropertyName)) listeners = listsByProperty.Values.SelectMany(x => x).GroupBy(x => x.Target).Select(x => x.First()).ToList(); // изменились все свойства
            else if (!listsByProperty.TryGetValue(args.PropertyName, out listeners)) return; // нет ни одного подписчика на событие в конкретном свойстве

            // Iterates a copy so a listener that adds or removes registrations inside
            // ReceiveWeakEvent does not change the list being enumerated.
            foreach (var reference in listeners.ToArray())
            {
                var listener = (IWeakEventListener) reference.Target;
                if (listener != null)
                {
                    // The manager's own type is passed as the managerType argument, letting
                    // listeners tell which manager raised the call.
                    listener.ReceiveWeakEvent(GetType(), sender, args);
                }
            }
        }

        private void PrivateAddListener(
            INotifyPropertyChanged source,
            IWeakEventListener listener,
            string propertyName)
        {
            lock (SyncLock)
            {
                RemoveGCCollected();
                var referce1 = new WeakReference(listener);

                // Example: a second AddListener for the same source with a new name only adds a
                // list under that name, so StartListening runs once per source entry.
                var referce2 = _bySource.Keys.SingleOrDefault(x => x.Target == source);

                // уже подписан на объект
                if (referce2 != null)
                {
                    // уже подписан на это событие объекта
                    if (_bySource[referce2].ContainsKey(propertyName))
                    {
                        // Nothing checks for duplicates, so a listener added twice for one
                        // property is called twice per change.
                        _bySource[referce2][propertyName].Add(referce1);
                    }

                    // подпишемся на новое событие
                    else
                    {
                        _bySource[referce2].Add(propertyName, new List<WeakReference> {referce1});
                    }
                }

                // подпишемся на объект и событие
                else
                {
                    var listsByProperty = new Dictionary<string, List<WeakReference>>();
                    listsByProperty.Add(propertyName, new List<WeakReference> {referce1});
                    _bySource.Add(new WeakReference(source), listsByProperty);

                    StartListening(source);
                }
            }
        }

        private void PrivateRemoveListener(
            INotifyPropertyChanged source,
            IWeakEventListener listener,
            string propertyName)
        {
            lock (SyncLock)
            {
                RemoveGCCollected();
                var reference = _bySource.Keys.SingleOrDefault(x => x.Target == source);

                if (reference == null) return; // нет подписчиков на объект

                var listsByProperty = _bySource[reference];
                if (!listsByProperty.ContainsKey(propertyName)) return; // нет ни одного подписчика на событие в конкретном свойстве

                var listeners = listsByProperty[propertyName];
                // Only the first matching entry is removed, so a listener added twice has to be
                // removed twice.
                var listener1 = listeners.FirstOrDefault(w => Equals(w.Target, listener));
                if (listener1 == null) return; // подписчик не найден

                listeners.Remove(listener1);
                // Cleanup cascades: the property entry goes only when its list is empty, and the
                // source entry and handler go only when no property entries remain.
                if (listeners.Count != 0) return;

                listsByProperty.Remove(propertyName);
                if (listsByProperty.Count != 0) return;

                StopListening(source);
                _bySource.Remove(reference);
            }
        }

        /// <summary>
        /// force skips the counter check; the sweep removes only source entries whose source was
        /// collected, and dead listener references under live sources stay in their lists.
        /// </summary>
        private void RemoveGCCollected(bool force = false)
        {
            _removeGCCollectedPeriod++;
            if (_removeGCCollectedPeriod > 10000 | force)
            {
                _removeGCCollectedPeriod = 0;
                var forRemove = _bySource.Keys.Where(x => !x.IsAlive).ToList();
                foreach (var reference in forRemove)
                {
                    _bySource.Remove(reference);
                }
            }
        }

        /// <summary>
        /// Test hook that forces an immediate sweep.
        /// </summary>
        public static void RemoveGCCollectedOnlyForTest()
        {
            Instance.RemoveGCCollected(true);
        }

        /// <summary>
        /// Test hook that reports how many source entries are currently tracked.
        /// </summary>
        public static int GetSourceCountOnlyForTest()
        {
            return Instance._bySource.Count();
        }

        // object - weak object references
        private readonly Dictionary<WeakReference, Dictionary<string, List<WeakReference>>> _bySource =
            new Dictionary<WeakReference, Dictionary<string, List<WeakReference>>>();
    }
}

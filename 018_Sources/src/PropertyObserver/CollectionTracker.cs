/*
 * Keeps one property observer for each element of an enumerable, in the same order as the
 * elements. It passes item-added, item-removed, property-changed and collection-operation events
 * to registered handlers. Assigning Values reports each old item as removed, disposes its observer
 * and then attaches to the new sequence. If that sequence raises CollectionChanged,
 * NotifierOnCollectionChanged keeps the observer list in step by index. Handlers are registered
 * through Group and the MyGroup builder, where Watch calls collect filter/property pairs and each
 * Notify call turns every collected pair into a per-item or per-operation handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Brasazo.SharedCommons.Mvvm.PropertyObserver
{
    /// <summary>
    /// TElement must raise PropertyChanged so that each element can be wrapped in a
    /// PropertyObserver. The constraint still allows null references, and CreateObserver rejects
    /// those.
    /// </summary>
    public sealed class CollectionTracker<TElement> : IDisposable
        where TElement : INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers notified about single elements. Each carries a Filter bitmask, tested with
        /// &amp; against NotificationFilter flags, and an optional PropertyName.
        /// </summary>
        private readonly List<ItemHandler> _perItemHandlers = new List<ItemHandler>();
        /// <summary>
        /// Handlers notified once per collection event rather than once per element. Their Filter
        /// and PropertyName are tested the same way as those of per-item handlers.
        /// </summary>
        private readonly List<OperationHandler> _perOperationHandlers = new List<OperationHandler>();
        /// <summary>
        /// Holds one observer per element, in the same order as _values. The Remove and Move
        /// branches address this list by the event's starting indices, so the order must match the
        /// source.
        /// </summary>
        private readonly List<PropertyObserver> _observers = new List<PropertyObserver>();


#pragma warning disable 108
        private IEnumerable<TElement> _values;
#pragma warning restore 108
        public IEnumerable<TElement> Values
        {
            get
            {
                return _values;
            }
            set
            {
                // Comparing the same instance ends here, so reassigning the current sequence
                // raises no removed, added or ChangeReference notifications.
                if (_values == value)
                { return; }
                if (_values != null)
                {
                    var notifier = _values as INotifyCollectionChanged;
                    if (notifier != null)
                        notifier.CollectionChanged -= NotifierOnCollectionChanged;
                    // Old items are reached through their observers' PropertySource before the
                    // observers are disposed. Each Remove-filtered handler sees every outgoing
                    // element once.
                    foreach (var perItemHandler in _perItemHandlers)
                    {
                        foreach (var observer in _observers)
                        {
                            if ((perItemHandler.Filter & NotificationFilter.Remove) != 0)
                                perItemHandler.Act(ItemLevel.ItemRemoved, observer.PropertySource);
                        }
                    }
                    foreach (var observer in _observers)
                    {
                        observer.Dispose();
                    }
                    _observers.Clear();
                }
                _values = value;
                if (_values != null)
                {
                    var notifier = _values as INotifyCollectionChanged;
                    if (notifier != null)
                        notifier.CollectionChanged += NotifierOnCollectionChanged;
                    // AddRange drives CreateObserver over every element, and a null element throws
                    // from CreateObserver at this point.
                    _observers.AddRange(_values.Select(CreateObserver));
                    foreach (var perItemHandler in _perItemHandlers)
                    {
                        // The sequence is enumerated again for each handler after Select has
                        // already read it once, so it must yield the same elements every time.
                        foreach (var vi in _values)
                        {
                            if ((perItemHandler.Filter & NotificationFilter.Add) != 0)
                                perItemHandler.Act(ItemLevel.ItemAdded, vi);
                        }
                    }
                }
                // Runs on every effective assignment, including null, so per-operation handlers
                // hear about detaching as well as attaching. No item is passed with this
                // notification.
                foreach (var perOperationHandler in _perOperationHandlers)
                {
                    if ((perOperationHandler.Filter & NotificationFilter.ChangeReference) != 0)
                        perOperationHandler.Act(Operations.ChangeReference, null);
                }
            }
        }

        /// <summary>
        /// Builds an observer for one element and attaches each existing handler whose filter
        /// includes ItemProperty. Elements that arrive later therefore get the same property
        /// subscriptions as elements present when the handlers were added.
        /// </summary>
        private PropertyObserver CreateObserver(TElement v)
        {
            if (object.Equals(v, null))
            { throw new ArgumentNullException("CollectionTracker does not currently support null items out of technical reasons. Our policy is: 'if you are not fully satisfied, we hate you!'"); }

            var observer = new PropertyObserver(v);
            foreach (var perItemHandler in _perItemHandlers)
            {
                if ((perItemHandler.Filter & NotificationFilter.ItemProperty) != 0)
                {
                    var closure = perItemHandler;
                    observer.RegisterHandler(perItemHandler.PropertyName, o =>
                    {
                        closure.Act(ItemLevel.PropertyChanged, o);
                    });
                }
            }

            foreach (var perOperationHandler in _perOperationHandlers)
            {
                if ((perOperationHandler.Filter & NotificationFilter.ItemProperty) != 0)
                {
                    var closure = perOperationHandler;
                    // Per-operation handlers with the ItemProperty flag also fire on each watched
                    // property change. That change is reported as Operations.ChangeProperty
                    // together with the callback's argument.
                    observer.RegisterHandler(perOperationHandler.PropertyName, o =>
                    {
                        closure.Act(Operations.ChangeProperty, o);
                    });
                }
            }
            return observer;
        }

        /// <summary>
        /// Mirrors each collection change into _observers and then raises notifications. Per-item
        /// handlers run once per affected element, and per-operation handlers run once per event.
        /// </summary>
        private void NotifierOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    // Observers are inserted at consecutive positions starting from
                    // NewStartingIndex. For example, adding two items at index 3 inserts observers
                    // at positions 3 and 4.
                    var i = e.NewStartingIndex;
                    foreach (TElement i1 in e.NewItems)
                    {
                        _observers.Insert(i++, CreateObserver(i1));
                        foreach (var perItemHandler in _perItemHandlers)
                        {
                           if ((perItemHandler.Filter & NotificationFilter.Add) != 0)
                                perItemHandler.Act(ItemLevel.ItemAdded, i1);
                        }
                    }
                }
                    // Runs once for the whole Add event, after every new element has been given an
                    // observer.
                    foreach (var perOperationHandler in _perOperationHandlers)
                    {
                       if ((perOperationHandler.Filter & NotificationFilter.Add) != 0)
                            perOperationHandler.Act(Operations.Add, null);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Every removed element uses the same index, because after RemoveAt the next
                    // old item slides into OldStartingIndex. For example, removing three items at
                    // index 2 removes position 2 three times.
                    foreach (object i in e.OldItems)
                    {
                        _observers[e.OldStartingIndex].Dispose();
                        _observers.RemoveAt(e.OldStartingIndex);
                        foreach (var perItemHandler in _perItemHandlers)
                        {
                           if ((perItemHandler.Filter & NotificationFilter.Remove) != 0)
                                perItemHandler.Act(ItemLevel.ItemRemoved, i);
                        }
                    }
                    foreach (var perOperationHandler in _perOperationHandlers)
                    {
                        if ((perOperationHandler.Filter & NotificationFilter.Remove) != 0)
                            perOperationHandler.Act(Operations.Remove, null);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (var index = 0; index < e.OldItems.Count; index++)
                    {
                        var oldItem = e.OldItems[index];
                        var newItem = (TElement)e.NewItems[index];
                        // Uses the reported position when OldStartingIndex is non-negative.
                        // Otherwise it searches for the observer whose PropertySource matches the
                        // old item.
                        var i = e.OldStartingIndex >= 0 ? e.OldStartingIndex + index : _observers.FindIndex(x => x.PropertySource == oldItem);
                        var observer = _observers[i];
                        observer.Dispose();
                        // The new observer takes the same slot, which keeps the list aligned with
                        // the collection.
                        _observers[i] = (CreateObserver(newItem));
                        // Each handler receives the removal of the old item before the addition of
                        // the new one.
                        foreach (var perItemHandler in _perItemHandlers)
                        {
                            if ((perItemHandler.Filter & NotificationFilter.Remove) != 0)
                                perItemHandler.Act(ItemLevel.ItemRemoved, oldItem);
                            if ((perItemHandler.Filter & NotificationFilter.Add) != 0)
                                perItemHandler.Act(ItemLevel.ItemAdded, newItem);
                        }
                    }
                    foreach (var perOperationHandler in _perOperationHandlers)
                    {
                        if ((perOperationHandler.Filter & NotificationFilter.Replace) != 0)
                            perOperationHandler.Act(Operations.Replace, null);
                    }
                    break;
                // Reset carries no item lists. The old elements are taken from the observers'
                // PropertySource, and the new ones come from re-enumerating _values, which already
                // holds the reset contents.
                case NotifyCollectionChangedAction.Reset:
                    foreach (var observer in _observers)
                    {
                        foreach (var perItemHandler in _perItemHandlers)
                        {
                            if ((perItemHandler.Filter & NotificationFilter.Remove) != 0)
                            {
                                perItemHandler.Act(ItemLevel.ItemRemoved, observer.PropertySource);
                            }
                        }
                        observer.Dispose();
                    }
                    _observers.Clear();
                    // Rebuilds from _values and ignores sender, so this relies on the event coming
                    // from the tracked sequence.
                    _observers.AddRange(_values.Select(CreateObserver));
                    foreach (var perItemHandler in _perItemHandlers)
                    {
                        if ((perItemHandler.Filter & NotificationFilter.Add) != 0)
                            foreach (var vi in _values)
                            {
                                perItemHandler.Act(ItemLevel.ItemAdded, vi);
                            }
                    }

                    foreach (var perOperationHandler in _perOperationHandlers)
                    {
                        if ((perOperationHandler.Filter & NotificationFilter.Reset) != 0)
                            perOperationHandler.Act(Operations.Reset, null);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                {
                    // Move only reorders observers. The block at OldStartingIndex is cut out and
                    // reinserted at NewStartingIndex, no observer is recreated and no handler is
                    // called. Example: moving one item from 0 to 2 in [a,b,c] takes [a], leaves
                    // [b,c], then gives [b,c,a].
                    var moved = _observers.GetRange(e.OldStartingIndex, e.OldItems.Count);
                    _observers.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                    _observers.InsertRange(e.NewStartingIndex, moved);
                }
                    break;
                // Any other action leaves observers and handlers untouched.
                default:
                    break;
            }
        }


        /// <summary>
        /// Extra disposables whose lifetime is tied to the tracker. Dispose disposes each of them
        /// in list order, after the observers.
        /// </summary>
        public readonly List<IDisposable> Components = new List<IDisposable>();
        public CollectionTracker()
        {
        }

        /// <summary>
        /// Assigns through the Values setter so the initial elements get observers. No handlers
        /// exist yet, so no notifications fire.
        /// </summary>
        public CollectionTracker(IEnumerable<TElement> values)
            : this()
        {
            Values = values;
        }

        /// <summary>
        /// Registers a per-item handler for elements created later, through CreateObserver. When it
        /// watches a named property with ItemProperty, it also subscribes on every observer already
        /// present. Existing elements are not reported as added.
        /// </summary>
        private void AddPerItemHandler(ItemHandler h)
        {
            _perItemHandlers.Add(h);
            if (h.PropertyName != null && (h.Filter & NotificationFilter.ItemProperty) != 0)
            {
                foreach (var observer in _observers)
                {
                    observer.RegisterHandler(h.PropertyName, o => h.Act(ItemLevel.PropertyChanged, o));
                }
            }
        }

        /// <summary>
        /// Existing observers get the property subscription whenever PropertyName is non-null.
        /// Observers created later get it only when the filter includes ItemProperty (see
        /// CreateObserver).
        /// </summary>
        private void AddPerOperationHandler(OperationHandler h)
        {
            _perOperationHandlers.Add(h);
            if (h.PropertyName != null)
            {
                foreach (var observer in _observers)
                {
                    observer.RegisterHandler(h.PropertyName, o => h.Act(Operations.ChangeProperty, o));
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the current collection, then disposes the observers and Components.
        /// Unlike reassigning Values, this sends handlers no removal notifications.
        /// </summary>
        public void Dispose()
        {
            var notifier = _values as INotifyCollectionChanged;
            if (notifier != null)
                notifier.CollectionChanged -= NotifierOnCollectionChanged;
            foreach (var observer in _observers)
            {
                observer.Dispose();
            }
            foreach (var component in Components)
            {
                component.Dispose();
            }
        }


        /// <summary>
        /// Hands func a new builder bound to this tracker, so handlers are registered as the
        /// builder's Notify methods run inside func. Returns the tracker for chaining.
        /// </summary>
        public CollectionTracker<TElement> Group(Action<ICollectionTrackerConditionGroup<TElement>> func)
        {
            func(new MyGroup(this));
            return this;
        }

        /// <summary>
        /// One call yields two per-operation handlers: one for the property with the ItemProperty
        /// filter, and one for collection changes with the Collection filter and no property.
        /// </summary>
        public CollectionTracker<TElement> WatchItemPropertyOrCollectionChangeNotifyPerOperation(Expression<Func<TElement, object>> property, Action action)
        {
            return Group(g => g.WatchItemPropertyOrCollectionChange(property).NotifyPerOperation(action));
        }

        public CollectionTracker<TElement> WatchItemPropertyOrCollectionChangeNotifyPerItem(Expression<Func<TElement, object>> property, Action<TElement> action)
        {
            return Group(g => g.WatchItemPropertyOrCollectionChange(property).NotifyPerItem(action));
        }

        /// <summary>
        /// Registers only a property watch, so additions and removals are not reported to the
        /// action.
        /// </summary>
        public CollectionTracker<TElement> WatchItemPropertyChangeNotifyPerItem(Expression<Func<TElement, object>> property, Action<TElement> action)
        {
            return Group(g => g.WatchItemPropertyChange(property).NotifyPerItem(action));
        }


        private class MyGroup : ICollectionTrackerConditionGroup<TElement>
        {
            private readonly CollectionTracker<TElement> _collectionTracker;
            /// <summary>
            /// Filter/property pairs collected by Watch calls. Each Notify call registers one
            /// handler per pair collected so far, so Watch calls must come before the Notify call
            /// they should affect.
            /// </summary>
            private readonly List<Tuple<NotificationFilter, Expression<Func<TElement, object>>>> _watchers = new List<Tuple<NotificationFilter, Expression<Func<TElement, object>>>>();

            public MyGroup(CollectionTracker<TElement> collectionTracker)
            {
                _collectionTracker = collectionTracker;
            }

            public ICollectionTrackerConditionGroup<TElement> WatchItemPropertyChange(Expression<Func<TElement, object>> property)
            {
                _watchers.Add(Tuple.Create(NotificationFilter.ItemProperty, property));
                return this;
            }

            public ICollectionTrackerConditionGroup<TElement> WatchCollectionChange()
            {
                // A collection-level watch has no property name, so the handler built from it
                // subscribes to no observer property.
                _watchers.Add(Tuple.Create<NotificationFilter, Expression<Func<TElement, object>>>(NotificationFilter.Collection, null));
                return this;
            }

            public ICollectionTrackerConditionGroup<TElement> WatchItemPropertyOrCollectionChange(Expression<Func<TElement, object>> property)
            {
                WatchItemPropertyChange(property);
                return WatchCollectionChange();
            }

            public ICollectionTrackerConditionGroup<TElement> NotifyPerOperation(Action action)
            {
                foreach (var watcher in _watchers)
                {
                    // The handler's two arguments are dropped, and the action runs without
                    // details.
                    _collectionTracker.AddPerOperationHandler(OperationHandler.Create<TElement>((l, i) => action.Invoke(), watcher.Item1, watcher.Item2));
                }
                return this;
            }
            public ICollectionTrackerConditionGroup<TElement> NotifyPerOperation(Action<MyCollectionChangeEventArgs> action)
            {
                foreach (var watcher in _watchers)
                {
                    // Registers per-item handlers through AddPerItemHandler, so the action runs
                    // once per affected element. The handler's two arguments are wrapped in
                    // MyCollectionChangeEventArgs.
                    _collectionTracker.AddPerItemHandler(ItemHandler.Create<TElement>((l,i) => action.Invoke(new MyCollectionChangeEventArgs(l, i)), watcher.Item1, watcher.Item2));
                }
                return this;
            }

            public ICollectionTrackerConditionGroup<TElement> NotifyPerItem(Action action)
            {
                foreach (var watcher in _watchers)
                {
                    _collectionTracker.AddPerItemHandler( ItemHandler.Create<TElement>((l,i) => action.Invoke(), watcher.Item1, watcher.Item2));
                }
                return this;
            }

            public ICollectionTrackerConditionGroup<TElement> NotifyPerItem(Action<TElement> action)
            {
                foreach (var watcher in _watchers)
                {
                    _collectionTracker.AddPerItemHandler(ItemHandler.Create<TElement>((l,i) => action.Invoke(i), watcher.Item1, watcher.Item2));
                }
                return this;
            }

            public ICollectionTrackerConditionGroup<TElement> NotifyPerItem(Action<TElement, int> action)
            {
                foreach (var watcher in _watchers)
                {
                    // The int argument is always -1, so no position is passed to the action.
                    _collectionTracker.AddPerItemHandler(ItemHandler.Create<TElement>((l,i) => action.Invoke(i, -1), watcher.Item1, watcher.Item2));
                }
                return this;
            }
        }
    }

    public static class CollectionTracker
    {
        /// <summary>
        /// Extension entry point: list.Track() is the same as new CollectionTracker&lt;T&gt;(list),
        /// so existing elements are observed at once.
        /// </summary>
        public static CollectionTracker<T> Track<T>(this IEnumerable<T> list) where T : INotifyPropertyChanged
        {
            return new CollectionTracker<T>(list);
        }
    }
}

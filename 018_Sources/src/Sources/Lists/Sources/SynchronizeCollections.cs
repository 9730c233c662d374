/*
 * Mirrors changes of one list into another through a converter, either one way or in both
 * directions. Each public method first brings the destination in line with the source according to
 * a BeginningState hint, then subscribes a handler to the source's CollectionChanged event. The
 * source must implement INotifyCollectionChanged, or the cast fails. That handler replays each
 * Reset, Add, Remove or single-item Replace onto the other list, and the returned IDisposable
 * unsubscribes it. In the two-way case both handlers share one Flag, so a change copied by one
 * handler is not echoed back by the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Brasazo.SharedCommons.Miscellanea;

namespace Brasazo.SharedCommons.Lists
{
    public static class SynchronizeCollections
    {
        private class CollectionOneWaySynchronizer<TFrom, TTo> : IDisposable
        {
            private readonly IList<TFrom> _src;
            private readonly IList<TTo> _dest;
            private readonly Func<TFrom, TTo> _convert;
            /// <summary>
            /// While this flag is set, incoming notifications are ignored; TwoWays shares one
            /// instance between both directions.
            /// </summary>
            private readonly Flag _suspend;

            public CollectionOneWaySynchronizer(IList<TFrom> src, IList<TTo> dest,
                Func<TFrom, TTo> convert, Flag suspend = null)
            {
                _src = src;
                _dest = dest;
                _convert = convert;
                _suspend = suspend ?? new Flag();

                ((INotifyCollectionChanged) _src).CollectionChanged += OnSourceChanged;
            }

            private void OnSourceChanged(object s, NotifyCollectionChangedEventArgs e)
            {
                if (_suspend)
                    return;

                // The flag stays set while the destination is modified, so a handler listening to
                // the destination with this same flag returns early instead of copying the change
                // back.
                using (_suspend.Set())
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Reset:
                            _dest.Clear();

                            foreach (TFrom item in _src)
                            {
                                _dest.Add(_convert(item));
                            }

                            break;
                        case NotifyCollectionChangedAction.Add:
                            int index = e.NewStartingIndex;

                            // New items go in one after another from NewStartingIndex; for
                            // example, two items at index 3 land at 3 and 4.
                            foreach (TFrom addedItem in e.NewItems)
                            {
                                _dest.Insert(index++, _convert(addedItem));
                            }
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            for (int i = 0; i < e.OldItems.Count; i++)
                            {
                                // Each removal shifts later items down, so the same index is
                                // removed once per old item.
                                _dest.RemoveAt(e.OldStartingIndex);
                            }

                            break;
                        case NotifyCollectionChangedAction.Replace:
                            // Only a replacement of exactly one item by one item is handled; any
                            // other count throws.
                            if (e.OldItems.Count != 1 || e.NewItems.Count != 1)
                            {
                                throw new NotImplementedException();
                            }

                            TFrom newItem = e.NewItems.Cast<TFrom>().Single();

                            _dest[e.NewStartingIndex] = _convert(newItem);
                            break;
                        // Move and any other action throw.
                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            public void Dispose()
            {
                ((INotifyCollectionChanged) _src).CollectionChanged -= OnSourceChanged;
            }
        }

        public static IDisposable OneWay<TFrom, TTo>(IList<TFrom> src, IList<TTo> dest,
            Func<TFrom, TTo> convert, BeginningState state = BeginningState.Unknown)
        {
            InitialSynch(src, dest, convert, state);

            return new CollectionOneWaySynchronizer<TFrom, TTo>(src, dest, convert);
        }

        public static IDisposable TwoWays<TFrom, TTo>(IList<TFrom> src, IList<TTo> dest,
            Func<TFrom, TTo> forward, Func<TTo, TFrom> backward, BeginningState state = BeginningState.Unknown)
        {
            // The initial fill runs before the handlers subscribe, so its Clear and Add calls on
            // dest are not copied back into src.
            InitialSynch(src, dest, forward, state);

            Flag handleCollectionChangeProcessed = new Flag();

            var srcToDest = new CollectionOneWaySynchronizer<TFrom, TTo>(src, dest, forward, handleCollectionChangeProcessed);
            var destToSrc = new CollectionOneWaySynchronizer<TTo, TFrom>(dest, src, backward, handleCollectionChangeProcessed);

            // Disposing the result unsubscribes both directions.
            return Disposable.GetDisposable(() =>
            {
                srcToDest.Dispose();
                destToSrc.Dispose();
            });
        }

        private static void InitialSynch<TFrom, TTo>(IList<TFrom> src, IList<TTo> dest,
            Func<TFrom, TTo> convert, BeginningState state)
        {
            switch (state)
            {
                case BeginningState.Unknown:
                    InitialSynchRaw(src, dest, convert);
                    break;

                case BeginningState.ProbablySynchronized:
                    // The lists are rebuilt only when the Equal comparison of src against dest
                    // through convert fails.
                    if (!src.Equal(dest, convert))
                    {
                        InitialSynchRaw(src, dest, convert);
                    }
                    break;
                case BeginningState.AtLeastInTheSameOrder:
                    dest.OrderedSynch(src.Select(convert));
                    break;
                case BeginningState.DefinetelyNotSynchronized:
                    InitialSynchRaw(src, dest, convert);
                    break;
                case BeginningState.AlreadySynchronized:
                    // AlreadySynchronized leaves dest untouched; a value matching no case does the
                    // same.
                    break;
            }
        }

        private static void InitialSynchRaw<TFrom, TTo>(IList<TFrom> src,
            IList<TTo> dest, Func<TFrom, TTo> convert)
        {
            // dest is cleared only when it is non-empty, then refilled with each source item
            // converted, in source order.
            if (dest.Count != 0)
            {
                dest.Clear();
            }

            foreach (TFrom el in src)
            {
                dest.Add(convert(el));
            }
        }
    }
}

/*
 * Keeps a CollectionTracker's Values in step with a collection-valued property of a
 * change-notifying object. The compiled selector runs once now, and again whenever the handler
 * registered under that property's name fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Brasazo.SharedCommons.Mvvm.PropertyObserver
{
    public static class ChainTracking
    {
        public static CollectionTracker<TElement> TrackCollection<TTarget, TElement>(
            this TTarget target,
            Expression<Func<TTarget, IEnumerable<TElement>>> expression)
            where TTarget : INotifyPropertyChanged
            where TElement : INotifyPropertyChanged
        {
            var ct = new CollectionTracker<TElement>();
            var exp = expression.Compile();
            var name = expression.GetPropertyName();

            ct.Components.Add(CompositionObserver.TrackProp(target).RegisterHandler(name, i => { ct.Values = exp(i); }));

            // This is set after registration so Values holds the current collection even if no
            // change is ever raised.
            ct.Values = exp(target);

            return ct;
        }
    }
}

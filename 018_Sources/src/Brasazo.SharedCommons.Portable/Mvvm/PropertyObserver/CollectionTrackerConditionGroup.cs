/*
 * Defines a fluent configuration interface over a collection of TElement, where every method
 * returns the group so calls can be chained. The Watch methods choose what to observe: one item
 * property given as an expression, changes to the collection, or either. The Notify methods
 * register callbacks run once per operation, with or without event args, or once per item.
 */
using System;
using System.Linq.Expressions;

namespace Brasazo.SharedCommons.Mvvm.PropertyObserver
{
    public interface ICollectionTrackerConditionGroup<TElement>
    {
        ICollectionTrackerConditionGroup<TElement> WatchItemPropertyChange(
            Expression<Func<TElement, object>> property);

        ICollectionTrackerConditionGroup<TElement> WatchCollectionChange();

        /// <summary>
        /// Takes a single property expression, like WatchItemPropertyChange, and also covers
        /// collection changes.
        /// </summary>
        ICollectionTrackerConditionGroup<TElement> WatchItemPropertyOrCollectionChange(
            Expression<Func<TElement, object>> property);

        ICollectionTrackerConditionGroup<TElement> NotifyPerOperation(Action<MyCollectionChangeEventArgs> action);

        ICollectionTrackerConditionGroup<TElement> NotifyPerOperation(Action action);

        ICollectionTrackerConditionGroup<TElement> NotifyPerItem(Action action);

        ICollectionTrackerConditionGroup<TElement> NotifyPerItem(Action<TElement> action);

        ICollectionTrackerConditionGroup<TElement> NotifyPerItem(Action<TElement, int> action);
    }
}

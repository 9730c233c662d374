/*
 * Adapts typed callbacks to callbacks that take object, for use by the property observers. Handler
 * and ItemHandler store a source type and run their action only when the argument is null or an
 * instance of that type, so objects of other types are skipped without an error. OperationHandler
 * does no such check. Property names are taken from expressions through
 * ReflectionUtils.GetPropertyName. For ItemHandler and OperationHandler the expression is
 * optional, and without it PropertyName stays null. Filter stores the given NotificationFilter for
 * callers to read.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;

namespace Brasazo.SharedCommons.Mvvm.PropertyObserver
{
    [DebuggerStepThrough]
    internal class Handler
    {
        private readonly Type _sourceType;
        public string PropertyName { get; private set; }
        private readonly Action<object> _action;

        public void Act(object obj)
        {
            if (obj == null || _sourceType.IsInstanceOfType(obj))
                _action(obj);
        }

        public Handler(Type sourceType, string propertyName, Action<object> action)
        {
            _sourceType = sourceType;
            PropertyName = propertyName;
            _action = action;
        }

        public static Handler Create<TFrom>(Expression<Func<TFrom, object>> expression,
            Action<TFrom> handler)
        {
            // Actor keeps the typed delegate. Its Action method becomes the Action<object> and
            // casts on each call, and the type check in Act ensures that the cast sees only TFrom
            // instances or null.
            var actor = new Actor<TFrom>(handler);
            return new Handler(typeof(TFrom), ReflectionUtils.GetPropertyName(expression), actor.Action);
        }

        [DebuggerStepThrough]
        class Actor<T>
        {
            private readonly Action<T> _action;

            public Actor(Action<T> action)
            {
                _action = action;
            }

            public void Action(object value)
            {
                _action((T)value);
            }
        }
    }


    internal class ItemHandler
    {
        private readonly Type _sourceType;
        public string PropertyName { get; private set; }
        private readonly Action<ItemLevel, object> _action;
        public NotificationFilter Filter { get; private set; }

        public void Act(ItemLevel whatsHappened, object obj)
        {
            if (obj == null || _sourceType.IsInstanceOfType(obj))
                _action(whatsHappened, obj);
        }

        /// <summary>
        /// This constructor is private, so instances are built only through Create, which derives
        /// the source type from TFrom.
        /// </summary>
        private ItemHandler(Type sourceType, Action<ItemLevel, object> action, NotificationFilter filter, string propertyName = null)
        {
            _sourceType = sourceType;
            PropertyName = propertyName;
            _action = action;
            Filter = filter;
        }
        public static ItemHandler Create<TFrom>(Action<ItemLevel, TFrom> handler, NotificationFilter filter, Expression<Func<TFrom, object>> expression = null)
        {
            // The lambda casts to TFrom. Act has already filtered out objects of other types.
            return new ItemHandler(typeof(TFrom), (a, x) => handler(a, (TFrom)x), filter, expression != null ? ReflectionUtils.GetPropertyName(expression) : null);
        }
    }

    internal class OperationHandler
    {
        public string PropertyName { get; private set; }
        private readonly Action<Operations, object> _action;
        public NotificationFilter Filter { get; private set; }

        public void Act(Operations operation, object obj)
        {
            // Nothing is checked here. The lambda built in Create casts obj to TFrom, so callers
            // must pass a TFrom or null, or the cast throws InvalidCastException.
            _action(operation, obj);
        }

        private OperationHandler(Action<Operations, object> action, NotificationFilter filter, string propertyName = null)
        {
            PropertyName = propertyName;
            _action = action;
            Filter = filter;
        }
        public static OperationHandler Create<TFrom>(Action<Operations, TFrom> handler, NotificationFilter filter, Expression<Func<TFrom, object>> expression = null)
        {
            return new OperationHandler((a, x) => handler(a, (TFrom)x), filter, expression == null ? null : ReflectionUtils.GetPropertyName(expression));
        }
    }

    public class MyCollectionChangeEventArgs
    {
        public MyCollectionChangeEventArgs(ItemLevel itemLevel, INotifyPropertyChanged notifyPropertyChanged)
        {
        }
    }
}

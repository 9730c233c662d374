/*
 * Keeps property-change handlers attached to whichever object is currently held in Value, so
 * callers register handlers once and the handlers follow every replacement. When Value changes,
 * the handlers are unregistered from the old object's PropertyObserver, and a new observer is
 * built for the new object with each handler registered again. TrackProp wraps an object, and the
 * RegisterHandler overloads return the instance so calls can be chained. After
 * NotifyingOnComonentChanged has been called, each replacement of Value also invokes every handler
 * with the new value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Brasazo.SharedCommons.Mvvm.PropertyObserver
{
    public static class CompositionObserver
    {
        public static CompositionObserver<T> TrackProp<T>(this T value)
            where T : INotifyPropertyChanged
        {
            return new CompositionObserver<T>(value);
        }
    }

    public class CompositionObserver<T> : IDisposable
        where T : INotifyPropertyChanged
    {
        /// <summary>
        /// This list outlives value swaps. Observers only receive copies keyed by property name and
        /// are rebuilt from this list.
        /// </summary>
        private readonly List<Handler> _handlers = new List<Handler>();
        private bool _notifyOnComonentChanged;
        private PropertyObserver _observer;

#pragma warning disable 108
        private T _value;
#pragma warning restore 108
        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Assigning an equal value (by object.Equals) does nothing: handlers are neither
                // re-registered nor notified.
                if (object.Equals(_value, value))
                { return; }
                if (_value != null)
                {
                    foreach (var handler in _handlers)
                    {
                        // Handlers that share a property name are all removed by the first call.
                        // Later calls for that name find nothing and return.
                        _observer.UnregisterHandler(handler.PropertyName);
                    }
                    _observer = null;
                }
                _value = value;
                if (_value != null)
                {
                    // When the new value is null, no observer exists, and AddHandler then only
                    // records handlers in the list until a non-null value arrives.
                    _observer = new PropertyObserver(_value);
                    foreach (var handler in _handlers)
                    {
                        _observer.RegisterHandler(handler.PropertyName, handler.Act);
                    }
                }
                if (_notifyOnComonentChanged)
                {
                    NotifyOnComponentChanged();
                }
            }
        }

        private void NotifyOnComponentChanged()
        {
            foreach (var handler in _handlers)
            {
                // Value may be null here. Handler.Act passes null through to the callback.
                handler.Act(Value);
            }
        }

        public CompositionObserver()
        {
        }

        public CompositionObserver(T value)
            : this()
        {
            Value = value;
        }

        public CompositionObserver<T> NotifyingOnComonentChanged(bool notifyNow = false)
        {
            _notifyOnComonentChanged = true;
            if (notifyNow)
                NotifyOnComponentChanged();
            return this;
        }

        public CompositionObserver<T> RegisterHandler(Expression<Func<T, object>> expression, Action<T> handler)
        {
            var h = Handler.Create(expression, handler);
            AddHandler(h);
            return this;
        }

        public CompositionObserver<T> RegisterHandler(string propertyName, Action<T> handler)
        {
            // Handler checks that the object is a T before calling, so this cast does not see
            // objects of other types.
            var h = new Handler(typeof(T), propertyName, x => handler((T)x));
            AddHandler(h);
            return this;
        }

        private void AddHandler(Handler h)
        {
            _handlers.Add(h);
            if (_observer != null)
            {
                _observer.RegisterHandler(h.PropertyName, h.Act);
            }
        }

        /// <summary>
        /// A handler for TOther runs only when the object passed to it is also a TOther or null.
        /// Otherwise Handler.Act skips the call.
        /// </summary>
        public CompositionObserver<T> RegisterHandler<TOther>(Expression<Func<TOther, object>> expression, Action<TOther> handler)
        {
            var h = Handler.Create(expression, handler);
            AddHandler(h);
            return this;
        }

        /// <summary>
        /// This removes only the current observer's listeners. The handler list is kept.
        /// </summary>
        public void Dispose()
        {
            if (_observer != null)
                _observer.Dispose();
        }
    }
}

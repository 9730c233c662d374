/*
 * Listens for PropertyChanged on one source object through WPF's PropertyChangedEventManager and
 * sends each change to handlers keyed by property name. The source is held through a WeakReference
 * so the observer does not keep it alive. Once the source has been collected, registration,
 * unregistration and disposal do nothing. Each property name is registered with the manager once,
 * and further handlers for that name are combined into one multicast delegate. CompositionObserver
 * creates one of these for each value it holds and routes its handlers through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Brasazo.SharedCommons.Mvvm.PropertyObserver
{
    [DebuggerStepThrough]
    internal class PropertyObserver : IWeakEventListener, IDisposable
    {
        /// <summary>
        /// The keys are exactly the property names currently registered with the manager for this
        /// listener, and each value may combine several handlers.
        /// </summary>
        private readonly Dictionary<string, Action<object>> _propertyNameToHandlerMap;
        private readonly WeakReference _propertySourceRef;

        public PropertyObserver(INotifyPropertyChanged propertySource)
        {
            if (propertySource == null)
                throw new ArgumentNullException("propertySource");
            _propertySourceRef = new WeakReference(propertySource);
            _propertyNameToHandlerMap = new Dictionary<string, Action<object>>();
        }

        public void RegisterHandler(string propertyName, Action<object> handler)
        {
            if (PropertySource == null)
                return;
            Action<object> currentHandler;
            if (_propertyNameToHandlerMap.TryGetValue(propertyName, out currentHandler))
            {
                // A listener for this name is already registered, so the new handler is only
                // appended to the multicast delegate and runs after the earlier ones.
                _propertyNameToHandlerMap[propertyName] = (Action<object>)Delegate.Combine(currentHandler, handler);
            }
            else
            {
                PropertyChangedEventManager.AddListener(PropertySource, this, propertyName);
                _propertyNameToHandlerMap[propertyName] = handler;
            }
        }

        public void UnregisterHandler(string propertyName)
        {
            var propertySource = PropertySource;
            if (propertySource == null)
                return;
            if (_propertyNameToHandlerMap.ContainsKey(propertyName))
            {
                // This removes every handler combined under the name at once. A single handler
                // cannot be removed on its own.
                _propertyNameToHandlerMap.Remove(propertyName);

                PropertyChangedEventManager.RemoveListener(propertySource, this, propertyName);
            }
        }

        internal INotifyPropertyChanged PropertySource
        {
            get
            {
                return (INotifyPropertyChanged)_propertySourceRef.Target;
            }
        }

        #region IWeakEventListener Members

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Returning false reports to the manager that the event was not handled by this
            // listener.
            if (managerType != typeof(PropertyChangedEventManager))
                return false;

            var args = (PropertyChangedEventArgs)e;
            string propertyName = args.PropertyName;

            // A null or empty name means that all properties changed, so every handler runs once.
            // ToArray copies the handlers first, so a handler that changes the map does not break
            // the loop.
            if (string.IsNullOrEmpty(propertyName))
            {
                // arbitrary ordering for notification
                foreach (Action<object> propertyHandler in _propertyNameToHandlerMap.Values.ToArray())
                    propertyHandler((INotifyPropertyChanged)sender);
                return true;
            }
            Action<object> handler;
            if (_propertyNameToHandlerMap.TryGetValue(propertyName, out handler))
            {
                // The handler receives the sender from the event, not the weak reference's target.
                handler((INotifyPropertyChanged)sender);
                return true;
            }

            return false;
        }


        #endregion

        public void Dispose()
        {
            var propertySource = PropertySource;
            if (propertySource == null)
                return;
            // The map itself is not cleared, so the handlers stay referenced after disposal.
            foreach (var key in _propertyNameToHandlerMap.Keys)
                PropertyChangedEventManager.RemoveListener(propertySource, this, key);
        }
    }
}

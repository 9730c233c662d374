/*
 * Keeps a list of property-name and action pairs, plus one PropertyChanged handler per subscribed
 * object. AddSubscription takes the name from the member in the expression. Subscribe attaches a
 * handler that runs each matching action with the source. Unsubscribe finds that handler in the
 * dictionary and detaches it.
 */
namespace SchemeEditor.Infrastucture
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using Caliburn.Micro;

    /// <summary>
    /// Runs the actions added for a property whenever that property of a subscribed object changes.
    /// </summary>
    public class PropertyChangedSubscriber<T> where T : INotifyPropertyChanged
    {
        private readonly List<KeyValuePair<string, Action<T>>> _subscriptions = new List<KeyValuePair<string, Action<T>>>();
        private readonly Dictionary<T, PropertyChangedEventHandler> _handlers = new Dictionary<T, PropertyChangedEventHandler>();

        public void AddSubscription(Expression<Func<T, object>> property, Action<T> action)
        {
            _subscriptions.Add(new KeyValuePair<string, Action<T>>(property.GetMemberInfo().Name, action));
        }

        public void Subscribe(T source)
        {
            // Subscribing the same object twice is ignored, so its actions do not run twice per
            // change.
            if (_handlers.ContainsKey(source))
            {
                return;
            }

            PropertyChangedEventHandler handler = (sender, e) =>
            {
                // Iterating a snapshot lets an action add subscriptions without breaking the loop.
                // Ones added that way first run on the next change.
                foreach (var subscription in _subscriptions.ToArray())
                {
                    // A null or empty property name means all properties changed, so every action
                    // runs.
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == subscription.Key)
                    {
                        subscription.Value(source);
                    }
                }
            };
            _handlers[source] = handler;
            source.PropertyChanged += handler;
        }

        public void Unsubscribe(T source)
        {
            if (_handlers.TryGetValue(source, out var handler))
            {
                source.PropertyChanged -= handler;
                _handlers.Remove(source);
            }
        }
    }
}

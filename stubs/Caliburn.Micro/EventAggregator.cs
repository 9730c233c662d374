// Stands in for Caliburn.Micro's IEventAggregator, EventAggregator, IHandle<T>, IHandleWithTask<T> and the
// PublishOnUIThread extensions: subscribers are held weakly and receive every message assignable to the T
// of each IHandle<T> / IHandleWithTask<T> they implement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IHandleWithTask<TMessage>
    {
        Task Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Unsubscribe(object subscriber);

        // marshal runs the delivery (which returns the handlers' tasks joined) where it must run.
        Task PublishAsync(object message, Func<Func<Task>, Task> marshal);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<Handler> _handlers = new List<Handler>();

        public void Subscribe(object subscriber)
        {
            lock (_handlers)
            {
                if (!_handlers.Any(x => x.Matches(subscriber)))
                    _handlers.Add(new Handler(subscriber));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_handlers)
                _handlers.RemoveAll(x => x.Matches(subscriber));
        }

        public Task PublishAsync(object message, Func<Func<Task>, Task> marshal)
        {
            Handler[] handlers;
            lock (_handlers)
            {
                _handlers.RemoveAll(x => x.IsDead);
                handlers = _handlers.ToArray();
            }
            return marshal(() => Task.WhenAll(handlers.SelectMany(x => x.Handle(message)).ToList()));
        }

        private class Handler
        {
            private readonly WeakReference _reference;
            private readonly List<KeyValuePair<Type, MethodInfo>> _methods;

            public Handler(object subscriber)
            {
                _reference = new WeakReference(subscriber);
                _methods = subscriber.GetType().GetInterfaces()
                    .Where(x => x.IsGenericType && (x.GetGenericTypeDefinition() == typeof(IHandle<>)
                                                    || x.GetGenericTypeDefinition() == typeof(IHandleWithTask<>)))
                    .Select(x => new KeyValuePair<Type, MethodInfo>(x.GetGenericArguments()[0], x.GetMethod("Handle")))
                    .ToList();
            }

            public bool IsDead => _reference.Target == null;

            public bool Matches(object subscriber) => _reference.Target == subscriber;

            public IEnumerable<Task> Handle(object message)
            {
                var target = _reference.Target;
                if (target == null)
                    yield break;
                foreach (var method in _methods)
                {
                    if (!method.Key.IsInstanceOfType(message))
                        continue;
                    if (method.Value.Invoke(target, new[] { message }) is Task task)
                        yield return task;
                }
            }
        }
    }

    public static class EventAggregatorExtensions
    {
        // Delivers on the UI thread and returns when the handlers have run (their tasks are not awaited).
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.PublishAsync(message, deliver =>
            {
                Execute.OnUIThread(() => deliver());
                return Task.FromResult(0);
            });
        }

        // Queues the delivery on the UI thread and returns at once.
        public static void BeginPublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.PublishAsync(message, deliver =>
            {
                Execute.BeginOnUIThread(() => deliver());
                return Task.FromResult(0);
            });
        }

        // Delivers on the UI thread; the task completes when the handlers' tasks have.
        public static Task PublishOnUIThreadAsync(this IEventAggregator eventAggregator, object message)
        {
            return eventAggregator.PublishAsync(message, Execute.OnUIThreadAsync);
        }
    }
}

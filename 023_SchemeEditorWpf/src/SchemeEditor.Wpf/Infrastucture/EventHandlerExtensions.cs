/*
 * Null-safe event raisers that invoke the handler only when something is subscribed. The third
 * overload builds the ValueChangingEventArgs from the proposed value, so callers pass only that
 * value.
 */
namespace SchemeEditor.Infrastucture
{
    using System;

    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args)
            where TEventArgs : EventArgs
        {
            handler?.Invoke(sender, args);
        }

        public static void Raise<T>(this EventHandler<ValueChangingEventArgs<T>> handler, object sender, T newValue)
        {
            handler?.Invoke(sender, new ValueChangingEventArgs<T>(newValue));
        }
    }
}

/*
 * Event data that carries a proposed new value of type T, fixed at construction.
 */
namespace SchemeEditor.Infrastucture
{
    using System;

    public class ValueChangingEventArgs<T> : EventArgs
    {
        public T NewValue { get; private set; }

        public ValueChangingEventArgs(T newValue)
        {
            NewValue = newValue;
        }
    }
}

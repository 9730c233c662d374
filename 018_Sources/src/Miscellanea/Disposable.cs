/*
 * Turns actions into IDisposable objects so that a using block runs them on exit. GetDisposable
 * runs its action on every Dispose call. Flag counts nested Set scopes and converts to true while
 * at least one scope is open.
 */
using System;

namespace Brasazo.SharedCommons.Miscellanea
{
    public static class Disposable
    {
        public static IDisposable GetDisposable(Action action)
        {
            return new DisposableDelegate(action);
        }

        private struct DisposableDelegate : IDisposable
        {
            private readonly Action _action;

            public DisposableDelegate(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                _action();
            }
        }
    }

    public sealed class Flag
    {
        private uint _counter;
        /// <summary>
        /// Every Dispose call on the returned handle decrements the counter, so disposing one
        /// handle twice closes two levels.
        /// </summary>
        public IDisposable Set()
        {
            _counter++;
            return new Substractor(this);
        }

        public static implicit operator bool(Flag f)
        {
            return f._counter != 0;
        }

        private struct Substractor : IDisposable
        {
            private readonly Flag _flag;


            public Substractor(Flag flag)
            {
                _flag = flag;
            }

            public void Dispose()
            {
                // Disposing more handles than Set created takes the counter below zero, which
                // throws OverflowException here instead of wrapping to uint.MaxValue.
                checked
                {
                    _flag._counter--;
                }
            }
        }
    }
}

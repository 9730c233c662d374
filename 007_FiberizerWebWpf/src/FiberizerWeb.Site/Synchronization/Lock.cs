/*
 * Provides a non-reentrant exclusive section backed by a single integer flag, set and cleared with
 * Interlocked operations. The synchronous overloads spin until the flag is free or
 * BlockSyncTimeout passes. The async overload polls once per BlockAsyncTimeout for up to
 * TriesCount tries, and BlockOrFail gives up at once and runs a fallback. Every path clears the
 * flag in a finally block. Because the flag has no owner, nesting Block calls on one instance
 * waits on itself until the timeout.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace FiberizerWeb
{
    public class Lock
    {
        // Will block for up to BlockSyncTimeout milliseconds trying to acquire a lock
        public readonly long BlockSyncTimeout = 10000;

        // Will block up to TriesCount with a delay of BlockAsyncTimeout between check for lock to be free
        public readonly TimeSpan BlockAsyncTimeout = TimeSpan.FromSeconds(1);
        /// <summary>
        /// With a one-second delay, 300 tries wait roughly five minutes before throwing.
        /// </summary>
        public readonly int TriesCount = 300;

        /// <summary>
        /// 0 means free and 1 means held; only the caller that swaps 0 to 1 enters.
        /// </summary>
        private int _running = 0;

        public void Block(Action action)
        {
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                var spin = new SpinWait();
                var sw = new Stopwatch();
                sw.Start();
                do
                {
                    // SpinOnce spins briefly at first and yields the thread as the count grows.
                    spin.SpinOnce();
                    if (BlockSyncTimeout < sw.ElapsedMilliseconds)
                        throw new TimeoutException($"Failed to acquire an exclusive lock after {sw.ElapsedMilliseconds} ms");
                }
                while (Interlocked.CompareExchange(ref _running, 1, 0) != 0);
                sw.Stop();
            }
            try
            {
                action();
            }
            finally
            {
                // Lock should be released even if action throws an execption
                Interlocked.Exchange(ref _running, 0);
            }
        }

        public T Block<T>(Func<T> func)
        {
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                var spin = new SpinWait();
                var sw = new Stopwatch();
                sw.Start();
                do
                {
                    spin.SpinOnce();
                    if (BlockSyncTimeout < sw.ElapsedMilliseconds)
                        throw new TimeoutException($"Failed to acquire an exclusive lock after {sw.ElapsedMilliseconds} ms");
                }
                while (Interlocked.CompareExchange(ref _running, 1, 0) != 0);
                sw.Stop();
            }
            try
            {
               return func();
            }
            finally
            {
                // Lock should be released even if func throws an execption
                Interlocked.Exchange(ref _running, 0);
            }
        }

        public async Task Block(Func<Task> func)
        {
            var acquired = false;
            for (var i = 0; i < TriesCount; i++)
            {
                // CompareExchange returns the old value, so anything but 1 means this call took
                // the lock.
                if (1 != Interlocked.CompareExchange(ref _running, 1, 0))
                {
                    acquired = true;
                    break;
                }
                await Task.Delay(BlockAsyncTimeout);
            }
            if (!acquired)
                throw new TimeoutException($"Failed to acquire an exclusive lock after {TriesCount} tries");
            try
            {
                await func();
            }
            finally
            {
                 Interlocked.Exchange(ref _running, 0);
            }
        }

        public async Task BlockOrFail(Func<Task> func, Action onFailAction)
        {
            // If the lock is held, onFailAction runs and func is skipped entirely.
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                onFailAction();
                return;
            }
            try
            {
                await func();
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }
    }
}

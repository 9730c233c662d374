using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FiberizerWeb.Shared.Infrastructure
{
    /// <summary>
    /// collection with mutex protection to avoid collection changed during iteration
    /// Changing list could possibly take more time than current lock timeout possibilities. 
    /// In that case list update will not be performed
    /// </summary>
    public class LockOnList<T>
    {
        private volatile List<T> _list = new List<T>();
        private readonly TimeSpan _timeout = TimeSpan.FromMilliseconds(10);
        private int _triesCount = 60000;

        private int _running;

        public async Task Block(Action<List<T>> modifyListAction)
        {
            var acquired = false;
            for (var i = 0; i < _triesCount; i++)
            {
                if (Interlocked.CompareExchange(ref _running, 1, 0) != 1)
                {
                    acquired = true;
                    break;
                }
                await Task.Delay(_timeout);
            }

            if (!acquired)
            {
                throw new TimeoutException($"Failed to acquire an exclusive lock after {_triesCount} tries");
            }
            try
            {
                modifyListAction(_list);
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }
    }
}

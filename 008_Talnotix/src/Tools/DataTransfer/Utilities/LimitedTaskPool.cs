/*
 * Runs tasks keyed by their item, and admits a new one only when the caller's predicate accepts it
 * against the keys already in the pool. Each added task gets a continuation that removes its entry
 * once it succeeds. Faulted or cancelled tasks stay in the pool, so later WaitAny and WaitAll
 * calls still see them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talnotix.Common.Extensions;

namespace Talnotix.Tools.DataTransfer.Utilities
{
    public class LimitedTaskPool<T>
    {
        #region Fields

        private readonly Func<T, T[], bool> _FreeConditionFunc;
        private readonly ConcurrentDictionary<T, Task<T>> _TaskPool;

        #endregion

        #region Properties

        public KeyValuePair<T, Task<T>>[] Tasks => _TaskPool.ToArray();

        #endregion

        public LimitedTaskPool(Func<T, T[], bool> freeConditionFunc)
        {
            _TaskPool = new ConcurrentDictionary<T, Task<T>>();
            _FreeConditionFunc = freeConditionFunc;
        }

        public bool TryAdd(T item, Func<T, Task<T>> function, CancellationToken cancellationToken)
        {
            if (!_FreeConditionFunc(item, _TaskPool.Keys.ToArray()))
            {
                return false;
            }

            // The task is created before the key is added, so with a duplicate key it still runs
            // but is never tracked.
            var task = function(item);

            if (_TaskPool.TryAdd(item, task))
            {
                task.ContinueWith(SetComplete, cancellationToken);
                return true;
            }

            return false;
        }

        public async Task WaitAny()
        {
            // The outer await yields the finished task and the inner await rethrows its exception.
            // An empty pool makes WhenAny throw ArgumentException.
            await await Task.WhenAny(_TaskPool.Values.ToArray());
        }

        public async Task WaitAll()
        {
            await Task.WhenAll(_TaskPool.Values.ToArray());
        }

        private T SetComplete(Task<T> v)
        {
            // Finds the entry by task reference, because the continuation receives only the task
            // and not its key.
            var (key, _) = _TaskPool.FirstOrDefault(kv => kv.Value == v);

            if (!v.IsFaulted && !v.IsCanceled && !_TaskPool.TryRemove(key, out _))
            {
                throw new InvalidOperationException($"Unable to remove key '{key}' from task pool.");
            }

            return v.IsFaulted || v.IsCanceled ? key : v.Result;
        }
    }
}

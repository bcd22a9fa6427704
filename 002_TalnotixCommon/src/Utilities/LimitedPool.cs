using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Talnotix.Shared;

namespace Talnotix.Common.Utilities
{
    /// <summary>
    /// Object pool with controls
    /// </summary>
    public class LimitedPool<T> : IDisposable where T : class
    {
        private readonly Func<T> m_ValueFactory;
        private readonly Action<T> m_ValueDisposeAction;
        private readonly TimeSpan m_ValueLifetime;
        private readonly ConcurrentStack<LimitedPoolItem<T>> m_IdleItems;
        private bool m_Disposed;

        /// <summary>
        /// Gets the number of idle items in the pool.
        /// </summary>
        public int IdleCount
        {
            get { return m_IdleItems.Count; }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LimitedPool{T}" /> class.
        /// </summary>
        /// <param name="valueFactory">Item factory</param>
        /// <param name="valueDisposeAction">Item Dispose action</param>
        /// <param name="valueLifetime">Item lifetime</param>
        public LimitedPool(Func<T> valueFactory, Action<T> valueDisposeAction, TimeSpan? valueLifetime = null)
        {
StrategyProduct.VerifyMerchant();
            m_ValueFactory = valueFactory;
            m_ValueDisposeAction = valueDisposeAction;
            // Items without an explicit lifetime expire one hour after creation.
            m_ValueLifetime = valueLifetime ?? TimeSpan.FromHours(1);
            m_IdleItems = new ConcurrentStack<LimitedPoolItem<T>>();
        }

        /// <summary>
        /// Tries to get item from the pool. If no ready items found it creates new ones
        /// </summary>
        /// <returns>Item</returns>
        public LimitedPoolItem<T> Get()
        {
            // Stops reusing idle items once disposed; a fresh item is still created below.
            while (!m_Disposed)
            {if(m_IdleItems.TryPop(out var item)) {
                if (!item.IsExpired)
                {
                    return item;
                }
                // Don't cache expired item
                item.Dispose();
                // Finding one expired item discards the rest of the idle stack too, on the
                // assumption that older items are likely expired as well.
                ClearIdleItems();
            } else {break;}
            }
            return new LimitedPoolItem<T>(m_ValueFactory(), ReturnItem, m_ValueLifetime);
        }

        private void ClearIdleItems()
        {
            // Caps how many items one call drains, bounding the array allocated here.
            const int maxItemsToClear = 1000;
            int itemsCount = Math.Min(m_IdleItems.Count, maxItemsToClear);
            if (itemsCount <= 0)
            {
                return;
            }

            var items = new LimitedPoolItem<T>[itemsCount];
            int cnt = m_IdleItems.TryPopRange(items);
            for (int i = 0; i < cnt; i++)
            {
                LimitedPoolItem<T> item = items[i];
                try
                {
                    item.Dispose();
                }
                catch
                {
                    // If one dispose throws, the not-yet-disposed items are pushed back so they
                    // are not lost before rethrowing.
                    int left = i + 1;
                    if (left < cnt)
                    {
                        m_IdleItems.PushRange(items, left, cnt - left);
                    }
                    throw;
                }
            }
        }

        public void Dispose()
        {Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if(disposing) { m_Disposed = true;

            foreach (var kv in m_IdleItems.ToArray())
            {
                m_ValueDisposeAction(kv.Value);
            }}
        }

        private void ReturnItem(LimitedPoolItem<T> item)
        {
            // The CompareExchange makes the dispose action run at most once per item even if
            // Dispose is called repeatedly.
            if (m_Disposed || item.IsExpired)
            {
                if (Interlocked.CompareExchange(ref item.disposedFlag, 1, 0) == 0)
                {
                    m_ValueDisposeAction(item.Value);
                }
            }
            else if (!m_Disposed && !m_IdleItems.Contains(item))
            {
                // Live items go back on top of the stack, so Get reuses the most recently returned
                // item first. An item disposed twice is pushed only once.
                m_IdleItems.Push(item);
            }
        }
    }
}

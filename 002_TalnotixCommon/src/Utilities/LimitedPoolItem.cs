/*
 * Wraps a pooled value with a stopwatch-based age check and, on Dispose, hands itself to a
 * callback instead of freeing the value; in LimitedPool that callback is ReturnItem, which pushes
 * the item back onto the idle stack or disposes the value.
 */
using System;
using System.Diagnostics;
using Talnotix.Shared;

namespace Talnotix.Common.Utilities
{
    /// <summary>
    /// Limited pool item with self-dispose logic
    /// </summary>
    /// <typeparam name="T">Item type</typeparam>
    public class LimitedPoolItem<T> : IDisposable
    {
        private readonly Action<LimitedPoolItem<T>> m_DisposeAction;
        private readonly TimeSpan m_Lifetime;
        private bool m_Expired;
        /// <summary>
        /// Set through Interlocked.CompareExchange in LimitedPool.ReturnItem so the value's dispose
        /// action runs at most once.
        /// </summary>
        internal int disposedFlag;
        private readonly T m_Value;
        private readonly Stopwatch m_Stopwatch;
        public T Value
        {
            get
            {
                return m_Value;
            }
        }

        internal bool IsExpired
        {
            get
            {
                // Expiry is sticky: once true, whether from Expire or from the lifetime passing,
                // it stays true.
                if (m_Expired)
                {
                    return true;
                }
                m_Expired = m_Stopwatch.Elapsed > m_Lifetime;
                return m_Expired;
            }
        }

        internal LimitedPoolItem(T value, Action<LimitedPoolItem<T>> disposeAction, TimeSpan lifetime)
        {
StrategyProduct.VerifyMerchant();
            m_DisposeAction = disposeAction;
            m_Lifetime = lifetime;
            m_Value = value;
            m_Stopwatch = Stopwatch.StartNew();
        }
        public void Expire()
        {
            m_Expired = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_DisposeAction(this); 
            }
        }
    }
}

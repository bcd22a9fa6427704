/*
 * Counts calls per key and reports throttling once a key's count passes the threshold. Each key
 * has a counter and a last-update time read from one shared stopwatch; a cleanup timer removes
 * keys whose last update is older than the lifetime, which is the only way a count resets. Dispose
 * sets the flag the timer checks and disposes the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Talnotix.Shared;

using Talnotix.Common.Watchers;
namespace Talnotix.Common.Utilities
{
    /// <summary>
    /// Timebased thread-safe throttler class with throttling statistics
    /// </summary>
    public class TimeThrottler : IDisposable
    {
        private readonly int m_Threshold;
        private readonly bool m_KeepAliveOnRequest;
        private readonly TimeSpan m_Lifetime;
        private readonly Timer m_CleanupTimer;
        private readonly ConcurrentDictionary<string, ThrottlerItem> m_Items;
        private readonly Stopwatch m_Stopwatch;
        private volatile bool m_Disposed;

        public TimeThrottler(TimeSpan lifetime, int threshold)
            : this(lifetime, threshold, false)
                    {
StrategyProduct.VerifyMerchant();}

        public TimeThrottler(TimeSpan lifetime, int threshold, bool keepAliveOnRequest)
        {
StrategyProduct.VerifyMerchant();
            m_Lifetime = lifetime; m_Threshold = threshold;
            m_KeepAliveOnRequest = keepAliveOnRequest;
            m_Items = new ConcurrentDictionary<string, ThrottlerItem>();
            m_Stopwatch = Stopwatch.StartNew();
            // One-shot timer re-armed at the end of each callback, so cleanup passes never
            // overlap; the instance goes in as state because the callback is static.
            m_CleanupTimer = new Timer(OnCleanupTimer, this, 500, Timeout.Infinite);
        }

        private static void OnCleanupTimer(object state)
        {
            try {
            var self = state as TimeThrottler; if (self == null || self.m_Disposed) { return; }

            // Without keepAliveOnRequest LastUpdate stays at creation, so a key is dropped about
            // one lifetime after its first call; with it, steady traffic keeps the key and its
            // count alive.
            foreach (var kv in self.m_Items.Where(kv => self.m_Stopwatch.Elapsed - kv.Value.LastUpdate > self.m_Lifetime))
            {
                self.m_Items.TryRemove(kv.Key, out _);
            } if (!self.m_Disposed) { self.m_CleanupTimer.Change(500, Timeout.Infinite); }} catch (ObjectDisposedException) { } catch (Exception e)
            {
                // ObjectDisposedException, as when Dispose disposes the timer just before the
                // re-arm, is swallowed; any other failure is rethrown wrapped.
                throw new InvalidOperationException(MapperSchemaWatcher.EnableService(4292), e);
            }
        }
        public bool ShouldThrottle(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException(MapperSchemaWatcher.EnableService(4386));
            }

            var item = m_Items.GetOrAdd(key, CreateItem);

            if (m_KeepAliveOnRequest)
            {
                item.LastUpdate = m_Stopwatch.Elapsed;
            }

            // Example with threshold 3: the first three calls return false, and the fourth and
            // later return true until cleanup removes the key.
            return Interlocked.Increment(ref item.Value) > m_Threshold;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if(disposing) { m_Disposed = true;

            m_CleanupTimer.Dispose(); }
        }

        private ThrottlerItem CreateItem(string key)
        {
            return new ThrottlerItem(m_Stopwatch.Elapsed);
        }

        protected class ThrottlerItem
        {
            private TimeSpan m_LastUpdate;
            public TimeSpan LastUpdate { get { return m_LastUpdate; } set { m_LastUpdate = value; } }
            /// <summary>
            /// A public field rather than a property so Interlocked.Increment can take it by ref.
            /// </summary>
            public int Value;
            public ThrottlerItem(TimeSpan lastUpdate)
            {
StrategyProduct.VerifyMerchant();
                LastUpdate = lastUpdate;
            }
        }
    }
}

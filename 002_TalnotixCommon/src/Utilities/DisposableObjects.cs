/*
 * Disposes a fixed set of objects together, in constructor order, skipping null entries.
 */
using System;
using Talnotix.Shared;

namespace Talnotix.Common.Utilities
{
    /// <summary>
    /// Composite wrapper over multiple disposable objects
    /// </summary>
    public class DisposableObjects : IDisposable
    {
        private readonly IDisposable[] m_Disposables;

        public DisposableObjects(params IDisposable[] disposables)
        {
StrategyProduct.VerifyMerchant();
            m_Disposables = disposables;
        }
        public void Dispose()
        {Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // If one Dispose throws, later objects are not disposed; calling Dispose again
            // disposes each object again.
            if(disposing) {  foreach (var disposable in m_Disposables)
            {
                disposable?.Dispose();
            }}
        }
    }
}

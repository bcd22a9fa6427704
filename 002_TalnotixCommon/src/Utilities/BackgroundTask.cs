/*
 * Runs an async delegate on the thread pool after a startup delay, passes its non-cancellation
 * exceptions to a handler, and lets callers stop it with a bounded wait. The constructor starts
 * the work at once. Cancel, which Dispose also calls, signals the token, waits up to the
 * cancellation timeout and releases the token source; CancelWithoutWait only signals. A token
 * source is created only when no custom token is given, so with a custom token neither cancel
 * method can signal it.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Talnotix.Common.Extensions;
using Talnotix.Shared;

namespace Talnotix.Common.Utilities
{
    /// <summary>
    /// Background task with support for Async/Await patterns with custom cooldowns and cancellation
    /// </summary>
    public class BackgroundTask : IDisposable
    {
        public static readonly TimeSpan DefaultCancellationTimeout;
        private readonly Action<Exception> m_ExceptionHandler;
        private readonly TimeSpan m_CancellationTimeout;
        private CancellationTokenSource m_CancellationTokenSource;
        private Task m_Task;

        static BackgroundTask()
        {
StrategyProduct.VerifyMerchant();
            DefaultCancellationTimeout = TimeSpan.FromSeconds(5);
        }

        public BackgroundTask(Func<CancellationToken, Task> backgroundMethod, Action<Exception> exceptionHandler, 
            TimeSpan startupDelay, TimeSpan cancellationTimeout, CancellationToken customCancellationToken)
        {
StrategyProduct.VerifyMerchant();
            m_ExceptionHandler = exceptionHandler;
            m_CancellationTimeout = cancellationTimeout;
            CancellationToken token;
            // This comparison decides ownership: only this branch creates
            // m_CancellationTokenSource, and the cancel methods check that field for null.
            if (customCancellationToken == CancellationToken.None)
            {
                m_CancellationTokenSource = new CancellationTokenSource();
                token = m_CancellationTokenSource.Token;
            }
            else
            {
                token = customCancellationToken;
            }

            async Task Wrapper()
            {
                try
                {
                    // Cancellation during the delay throws into the catch below, so the background
                    // method never starts; the check also covers cancellation arriving just as the
                    // delay ends.
                    await Task.Delay(startupDelay, token).ConfigureAwait(false);
                    if (!token.IsCancellationRequested)
                    {
                        await backgroundMethod(token).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    // Cancellation exceptions are dropped; any other exception goes to the
                    // handler, or is lost when the handler is null.
                    if (!e.IsOperationCancelledException())
                    {
                        m_ExceptionHandler?.Invoke(e);
                    }
                }
            }
            // Because the token is also given to Task.Run, a token cancelled before scheduling
            // leaves the task cancelled without running Wrapper.
            m_Task = Task.Run(Wrapper, token);
        }
        public void Wait()
        {
            m_Task?.Wait();
        }
        public void CancelWithoutWait()
        {
            if (m_Task == null || m_CancellationTokenSource == null || m_CancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            m_CancellationTokenSource.Cancel();
        }
        public void Cancel()
        {
            if (m_Task != null)
            {
                if (m_CancellationTokenSource != null && !m_CancellationTokenSource.IsCancellationRequested)
                {
                    m_CancellationTokenSource.Cancel();
                }

                try
                { 
                    // If the task does not finish in time it keeps running, and the continuation
                    // fires only if something escapes Wrapper later, such as an exception thrown
                    // by the handler itself.
                    if (!m_Task.Wait(m_CancellationTimeout))
                    {
                        m_Task.ContinueWith(OnTaskFaulted, TaskContinuationOptions.OnlyOnFaulted);
                    }
                }
                catch (Exception e)
                {
                    if (!e.IsOperationCancelledException()) { ExceptionDispatchInfo.Capture(e).Throw(); }
                }
                finally
                {
                    // Clearing the task here makes a later Cancel, including the one from Dispose,
                    // skip the wait.
                    m_Task = null;
                }
            }

            if (m_CancellationTokenSource != null)
            {
                try
                {
                    m_CancellationTokenSource.Dispose();
                }
                catch
                {
                }
                finally
                {
                    m_CancellationTokenSource = null;
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Cancel();
            }
        }

        private void OnTaskFaulted(Task value)
        {
            var ex = value.Exception;
            m_ExceptionHandler?.Invoke(ex);
        }
    }
}

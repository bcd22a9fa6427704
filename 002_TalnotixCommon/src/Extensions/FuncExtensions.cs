using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talnotix.Common.Extensions
{
    public static class FuncExtensions
    {
        /// <summary>
        /// Helper function to call Func multiple times in a row to handle operation failures including the cross-thread processing.
        /// </summary>
        public static T TryMultipleTimes<T>(Func<T> function, TimeSpan delay, int tryCount)
        {
            // tryCount is the number of retries, not the number of calls. With tryCount 3 there
            // are up to 4 calls and 3 pauses. With 0 or less there is one call, and its exception
            // is rethrown.
            int currentAttempt = 0;

            while (true)
            {
                try
                {
                    currentAttempt++;
                    // Every exception type is retried here, including cancellation.
                    return function();
                }
                catch (Exception)
                {
                    // The last failure is rethrown unchanged, with its own stack trace.
                    if (currentAttempt <= tryCount)
                        Thread.Sleep(delay);
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Helper function to call Func multiple times in a row to handle operation failures including the cross-thread processing.
        /// </summary>
        public static async Task<T> TryMultipleTimesAsync<T>(Func<Task<T>> functionAsync, TimeSpan delay, int tryCount)
        {
            // Counting works as in the sync overload: tryCount + 1 calls at most.
            int count = 0;

            while (true)
            {
                try
                {
                    count++;
                    // ConfigureAwait(false) means later attempts may run on a thread-pool thread
                    // rather than the caller's context.
                    return await functionAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Cancellation is never retried and propagates on the first occurrence.
                    if (e is OperationCanceledException)
                        throw;

                    // Thread.Sleep blocks whichever thread is running the continuation for the
                    // whole delay.
                    if (count <= tryCount)
                        Thread.Sleep(delay);
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Helper function to call Func multiple times in a row to handle operation failures including the cross-thread processing.
        /// </summary>
        public static T TryMultipleTimes<T>(Func<T> function, TimeSpan delay, Action<Exception> exceptionLogger, int tryCount)
        {
            int currentAttempt = 0;

            while (true)
            {
                try
                {
                    currentAttempt++;
                    return function();
                }
                catch (Exception e)
                {
                    // The logger is called only for failures that will be retried. The final
                    // failure is thrown without being logged.
                    if (currentAttempt <= tryCount)
                    {
                        // If the logger throws, that exception leaves the method and no retries
                        // are made.
                        exceptionLogger(e);
                        Thread.Sleep(delay);
                    }
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Helper function to call Func multiple times in a row to handle operation failures including the cross-thread processing.
        /// </summary>
        public static async Task<T> TryMultipleTimesAsync<T>(Func<Task<T>> functionAsync, TimeSpan delay, Action<Exception> exceptionLogger, int tryCount)
        {
            int count = 0;

            while (true)
            {
                try
                {
                    count++;
                    return await functionAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Unlike other failures, cancellation is logged even though it ends the
                    // method.
                    if (e is OperationCanceledException)
                    {
                        exceptionLogger(e);

                        throw;
                    }
                    
                    if (count <= tryCount)
                    {
                        exceptionLogger(e);
                        Thread.Sleep(delay);
                    }
                    else
                        throw;
                }
            }
        }

        
        /// <summary>
        /// Helper function to call Action multiple times in a row to handle operation failures including the cross-thread processing.
        /// </summary>
        public static void TryMultipleTimes(Action action, TimeSpan delay, int tryCount)
        {
            // The rule is the same as for the Func overload: tryCount retries after the first
            // call.
            int currentAttempt = 0;

            while (true)
            {
                try
                {
                    currentAttempt++;
                    action();
                    // Leaves the loop on the first success. No pause follows a successful call.
                    break;
                }
                catch (Exception)
                {
                    if (currentAttempt <= tryCount)
                        Thread.Sleep(delay);
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Helper function to call Func multiple times in a row to handle operation failures including the cross-thread processing.
        /// </summary>
        public static async Task TryMultipleTimesAsync(Func<Task> actionAsync, TimeSpan delay, int tryCount)
        {
            int count = 0;

            while (true)
            {
                try
                {
                    count++;
                    await actionAsync().ConfigureAwait(false);
                    break;
                }
                catch (Exception e)
                {
                    // Cancellation stops the retries at once, unlike in the sync Action overload.
                    if (e is OperationCanceledException)
                        throw;

                    if (count <= tryCount)
                        Thread.Sleep(delay);
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Helper function to call Action multiple times in a row to handle operation failures including the cross-thread processing.
        /// </summary>
        public static void TryMultipleTimes(Action action, TimeSpan delay, Action<Exception> exceptionLogger, int tryCount)
        {
            int currentAttempt = 0;

            while (true)
            {
                try
                {
                    currentAttempt++;
                    action();
                    break;
                }
                catch (Exception e)
                {
                    // The final failure is rethrown without reaching the logger.
                    if (currentAttempt <= tryCount)
                    {
                        exceptionLogger(e);
                        Thread.Sleep(delay);
                    }
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Helper function to call Func multiple times in a row to handle operation failures including the cross-thread processing.
        /// </summary>
        public static async Task TryMultipleTimesAsync(Func<Task> actionAsync, TimeSpan delay, Action<Exception> exceptionLogger, int tryCount)
        {
            int count = 0;

            while (true)
            {
                try
                {
                    count++;
                    await actionAsync().ConfigureAwait(false);
                    break;
                }
                catch (Exception e)
                {
                    // Cancellation is logged once and then rethrown, with no pause and no retry.
                    if (e is OperationCanceledException)
                    {
                        exceptionLogger(e);

                        throw;
                    }

                    if (count <= tryCount)
                    {
                        // Each retried failure is logged before the pause, so the log shows at
                        // most tryCount entries besides any cancellation.
                        exceptionLogger(e);
                        Thread.Sleep(delay);
                    }
                    else
                        throw;
                }
            }
        }
    }
}

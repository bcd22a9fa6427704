/*
 * Extension helpers that inspect, rethrow, walk and format exceptions, with no state shared
 * between them. Several follow the InnerException chain: GetMostInnerException goes to its end,
 * GetAllExceptions yields each link starting from the outer one, and ToStringWithoutStackTrace
 * writes one line per link. The aggregate-aware helpers first flatten an AggregateException so
 * that nested aggregates collapse into one level. The Win32 helpers wrap an error code in a plain
 * Exception whose message holds the caller's text, the code and the system description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Talnotix.Common.Extensions
{
    public static class ExceptionExtensions
    {

        /// <summary>
        /// Returns Flattened inner exception of the argument AggregateException. Otherwise returns original exception.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static Exception UnwrapAggregatedException(this Exception ex)
        {
            // Null input gives null instead of throwing.
            if (ex == null)
                return null;

            var aggregate = ex as AggregateException;
            // Flatten merges nested aggregates, and InnerException is the first of the flattened
            // inner exceptions, so any others are dropped.
            if (aggregate != null)
                return aggregate.Flatten().InnerException;

            return ex;
        }

        public static void Throw(this Exception ex)
        {
            // Rethrows through ExceptionDispatchInfo so the original stack trace is kept, whereas
            // `throw ex` would reset it.
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        public static Exception GetMostInnerException(this Exception ex)
        {
            // The result is null only for null input; otherwise it is the first link whose
            // InnerException is null.
            while (ex != null)
            {
                if (ex.InnerException == null)
                    return ex;

                ex = ex.InnerException;
            }

            return ex;
        }

        public static bool IsCritical(this Exception ex)
        {
            return ex is OutOfMemoryException ||
                   ex is AppDomainUnloadedException ||
                   ex is BadImageFormatException ||
                   ex is CannotUnloadAppDomainException ||
                   ex is InvalidProgramException ||
                   ex is ThreadAbortException;
        }

        /// <summary>
        /// Returns all exceptions starting from outer exception.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static IEnumerable<Exception> GetAllExceptions(this Exception ex)
        {
            // Unlike UnwrapAggregatedException, the flattened aggregate itself is yielded first,
            // followed by its first inner exception's chain.
            var aggregate = ex as AggregateException;
            if (aggregate != null)
                ex = aggregate.Flatten();

            yield return ex;

            while (ex.InnerException != null)
            {
                yield return ex.InnerException;
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// Returns true if the exception itself or inner exception is OperationCancelledException.
        /// </summary>
        public static bool IsOperationCancelledException(this Exception ex)
        {
            var operationCanceledException = ex as OperationCanceledException;
            if (operationCanceledException != null)
                return true;

            // Only the aggregate's first inner exception is tested, so a cancellation nested
            // deeper or in a later position gives false; `is` also matches subclasses such as
            // TaskCanceledException.
            return (ex as AggregateException)?.InnerException is OperationCanceledException;
        }

        /// <summary>
        /// Returns true if the exception is related to a lack of memory or disk space.
        /// </summary>
        public static bool IsNotEnoughSystemResourcesException(this Exception ex)
        {
            if (ex is OutOfMemoryException)
                return true;

            // These HResult values match exceptions of any type that carry them.
            if (ex.HResult == -2147024857 ||
                ex.HResult == -2147024784)
                return true;

            // The native error codes are checked only when the exception is a Win32Exception.
            var win32Exception = ex as Win32Exception;
            if (win32Exception != null)
            {
                int errorCode = win32Exception.NativeErrorCode;
                if (errorCode == 1455 ||
                    errorCode == 635 ||
                    errorCode == 8 ||
                    errorCode == 14 ||
                    errorCode == 112 ||
                    errorCode == 1130)
                    return true;
            }

            return false;
        }

        public static string ToStringWithoutStackTrace(this Exception ex, string customMessage = null)
        {
            if (ex == null)
                return null;

            var sb = new StringBuilder();
            int indent = 0;

            do
            {
                // Every link after the first is preceded by an arrow, a newline and one more space
                // of indent; an outer A wrapping B gives "(A) m-->", then " (B) m".
                if (sb.Length > 0)
                    sb.Append("-->" + Environment.NewLine + new string(' ', ++indent));

                sb.AppendFormat("({0}) {1}", ex.GetType().FullName, ex.Message);

                ex = ex.InnerException;
            } while (ex != null);

            // The custom message is joined to the chain by " >>" with no space after.
            return (customMessage != null ? customMessage + " >>" : "") + sb;
        }

        public static Exception GetExceptionForLastWin32Error(string customMessage)
        {
            // The last Win32 error is set by the most recent interop call, so this must run right
            // after the failing call.
            return GetExceptionForWin32Error(customMessage, Marshal.GetLastWin32Error());
        }

        public static Exception GetExceptionForWin32Error(string customMessage, int win32ErrorCode)
        {
            // The Win32Exception is built only to get the system text for the code and is never
            // thrown.
            string win32ErrorMessage = new Win32Exception(win32ErrorCode).Message;

            return new Exception(string.Format("{0}. Win32 error code: {1}. {2}", customMessage, win32ErrorCode, win32ErrorMessage));
        }
    }
}

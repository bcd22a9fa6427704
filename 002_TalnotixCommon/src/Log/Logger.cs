using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Talnotix.Common.Log
{
    /// <summary>
    /// Gives each class its logger. Lines go to the trace listeners of the process (configured in the application's
    /// config file), stamped with time, process id, level and the logger's name.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Gets the logger named after the calling class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog Get()
        {
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new TraceLog(type?.FullName ?? string.Empty);
        }

        /// <summary>
        /// Writes out what the listeners still hold.
        /// </summary>
        public static void Flush()
        {
            Trace.Flush();
        }

        private sealed class TraceLog : ILog
        {
            private readonly string m_Name;

            public TraceLog(string name)
            {
                m_Name = name;
            }

            private void Write(string level, string message, Exception exception)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} {2,-5} {3} - {4}{5}",
                    DateTime.Now, Environment.ProcessId, level, m_Name, message, exception != null ? Environment.NewLine + exception : string.Empty));
            }

            public void Info(string message) => Write("INFO", message, null);

            public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args), null);

            public void Warn(string message) => Write("WARN", message, null);

            public void Warn(string message, Exception exception) => Write("WARN", message, exception);

            public void Error(string message) => Write("ERROR", message, null);

            public void Error(string message, Exception exception) => Write("ERROR", message, exception);
        }
    }
}

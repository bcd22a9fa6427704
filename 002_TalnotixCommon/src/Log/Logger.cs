using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Talnotix.Common.Log
{
    /// <summary>
    /// Gives each class its logger. Lines go to a log file beside the program (its name with ".log"), stamped with
    /// time, process id, level and the logger's name; a log that cannot be opened is skipped.
    /// </summary>
    public static class Logger
    {
        private static readonly object s_SyncRoot = new object();
        private static readonly Lazy<TextWriter> s_Writer = new Lazy<TextWriter>(OpenWriter);

        private static TextWriter OpenWriter()
        {
            try
            {
                var program = Assembly.GetEntryAssembly()?.Location;
                return string.IsNullOrEmpty(program) ? TextWriter.Null : new StreamWriter(Path.ChangeExtension(program, ".log"), true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return TextWriter.Null;
            }
        }

        /// <summary>
        /// Gets the logger named after the calling class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog Get()
        {
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new FileLog(type?.FullName ?? string.Empty);
        }

        /// <summary>
        /// Writes out the lines still buffered.
        /// </summary>
        public static void Flush()
        {
            lock (s_SyncRoot)
                s_Writer.Value.Flush();
        }

        private sealed class FileLog : ILog
        {
            private readonly string m_Name;

            public FileLog(string name)
            {
                m_Name = name;
            }

            private void Write(string level, string message, Exception exception)
            {
                var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} {2,-5} {3} - {4}{5}",
                    DateTime.Now, Environment.ProcessId, level, m_Name, message, exception != null ? Environment.NewLine + exception : string.Empty);
                lock (s_SyncRoot)
                    s_Writer.Value.WriteLine(line);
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

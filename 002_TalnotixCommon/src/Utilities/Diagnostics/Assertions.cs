using System;
using System.Diagnostics;
using Talnotix.Common.Watchers;

namespace Talnotix.Common.Utilities.Diagnostics
{
    /// <summary>
    /// Utility methods for state, argument validation and other frequently used assertions.
    /// Most methods will break execution if attached a debugger, and throw an exception
    /// if no debugger is attached.
    /// </summary>
    /// <remarks>
    /// All methods are very short and hidden from the debugger. Combined with the Conditional attribute, these methods
    /// are very cheap to have in code.
    /// </remarks>
    public static class Assertions
    {
        /// <summary>
        /// These are static fields, so both settings apply to every thread at once.
        /// </summary>
        private static bool _autoLaunchDebugger;

        private static bool _breakOnException;


        /// <summary>
        /// This is used only when BreakOnException is set and no debugger is attached; in that case
        /// a debugger launch is requested.
        /// </summary>
        public static bool AutoLaunchDebugger
        {
            get { return _autoLaunchDebugger; }
            set { _autoLaunchDebugger = value; }
        }

        /// <summary>
        /// Controlls whether all Assertion methods (including State.*) will break on the first missed condition if a debugger is 
        /// attachetted.
        /// </summary>
        public static bool BreakOnException
        {
            get { return _breakOnException; }
            set { _breakOnException = value; }
        }

        /// <summary>
        /// Returns null when breaking is already off, so a using block restores nothing; otherwise
        /// disposal turns BreakOnException back on.
        /// </summary>
        public static IDisposable DisableBreakOnException()
        {
            if (!BreakOnException)
                return null;
            BreakOnException = false;

            return new DisposableAction(() => BreakOnException = true);
        }

        [DebuggerHidden]
        public static void BreakIfAttached()
        {
            // With BreakOnException off, every assertion simply throws without stopping in the
            // debugger.
            if (!BreakOnException)
                return;
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            else if (AutoLaunchDebugger)
            {
                Debugger.Launch();
            }
        }

        /// <summary>
        /// Always returns false, so it can sit in a condition that must stay unmatched, breaking
        /// without changing the outcome.
        /// </summary>
        [DebuggerHidden]
        public static bool BreakIfAttached(this Exception exception)
        {
            BreakIfAttached();
            return false;
        }

        /// <summary>
        /// Checks if the first paramter is not null, and throws an exception or breaks in the debugger depending on whether
        /// a debugger is attached and the BreakOnException property.
        /// </summary>
        [DebuggerHidden]
        public static T ArgumentNotNullPassThrough<T>(this T arg, string paramName) where T : class
        {
            if (arg == null)
            {
                BreakIfAttached();
                throw new ArgumentNullException(paramName);
            }

            return arg;
        }

        /// <summary>
        /// Breaks in the debugger, or throws the given exception if a debugger isn't attached
        /// </summary>
        [DebuggerHidden]
        public static void Throw<TException>(string message) where TException : Exception
        {
            // TException needs a public constructor taking one string, or Activator throws
            // MissingMethodException. Building the exception before the break means that failure
            // shows up first.
            var exception = (Exception)Activator.CreateInstance(typeof (TException), new object[] {message});
            BreakIfAttached();

            throw exception;
        }

        /// <summary>
        /// Breaks in the debugger, or throws the given exception if a debugger isn't attached
        /// </summary>
        [DebuggerHidden]
        public static void Throw<TException>(TException exception) where TException : Exception
        {
            // A null exception is reported as ArgumentNullException instead of throwing null.
            if (exception == null)
                Argument.NotNull(exception, MapperSchemaWatcher.EnableService(7076));
            BreakIfAttached();

            throw exception;
        }


        /// <summary>
        /// Formats a given message with optional argument parameters
        /// </summary>
        /// <param name="format">The message format.</param>
        /// <param name="args">The optional format arguments.</param>
        private static string FormatMessage(string format, params object[] args)
        {
            // With no arguments the text is not formatted, so literal braces need no escaping;
            // with arguments, a bad placeholder throws FormatException.
            if (args == null || args.Length == 0)
            {
                return format;
            }

            return string.Format(format, args);
        }

        /// <summary>
        /// These methods are used to validate arguments. In debug, a failure will break in the debugger 
        /// (or throw an exception if no debugger is attached).
        /// </summary>
        public static class Argument
        {
            /// <summary>
            /// Checks whether the given argument is not null, and throws an exception otherwise. 
            /// Breaks in debugger instead (if attached) if checks are enabled.
            /// </summary>
            [DebuggerHidden]
            public static void NotNull<T>(T arg, string paramName) where T : class
            {
                if (arg == null)
                {
                    BreakIfAttached();
                    throw new ArgumentNullException(paramName);
                }
            }

            /// <summary>
            /// Checks if the first parameter is not null, and throws an exception or breaks into the debugger
            /// depending on whether a debugger is attached or not. It returns the same value as the first argument so
            /// it can be used in assignments.
            ///
            /// <code>SomeField = expression.NotNullPassThrough("expression");</code>
            /// 
            /// </summary>
            [DebuggerHidden]
            public static T NotNullPassThrough<T>(T arg, string paramName) where T : class
            {
                return ArgumentNotNullPassThrough(arg, paramName);
            }
        }

        /// <summary>
        /// A set of methods to validate the state of an object. Failure appropriately raises InvalidOperationException.
        /// </summary>
        public static class State
        {
            /// <summary>
            /// Returns the value so the check can wrap an expression in an assignment.
            /// </summary>
            [DebuggerHidden]
            public static T NotNull<T>(T arg) where T : class
            {
                if (arg == null)
                {
                    BreakIfAttached();
                    throw new InvalidOperationException(MapperSchemaWatcher.EnableService(13656));
                }

                return arg;
            }

            [DebuggerHidden]
            public static void NotNull<T>(T arg, string formatMessage, params object[] args) where T : class
            {
                if (arg == null)
                {
                    BreakIfAttached();

                    throw new InvalidOperationException((FormatMessage(formatMessage, args)));
                }
            }

            /// <summary>
            /// Checks whether the given condition holds. If not, of checks if is enabled the debugger will break. Subsequently an
            /// exception is always thrown.
            /// </summary>
            [DebuggerHidden]
            public static void Condition(bool condition)
            {
                if (!condition)
                {
                    BreakIfAttached();
                    throw new InvalidOperationException(MapperSchemaWatcher.EnableService(13710));
                }
            }

            /// <summary>
            /// Checks whether the given condition holds. If not, of checks if is enabled the debugger will break. Subsequently an
            /// exception is always thrown.
            /// </summary>
            [DebuggerHidden]
            public static void Condition(bool condition, string formatMessage, params object[] args)
            {
                if (!condition)
                {
                    BreakIfAttached();
                    throw new InvalidOperationException(FormatMessage(formatMessage, args));
                }
            }
        }

        /// <summary>
        /// A set of validation methods which are only compiled in Debug builds. These should be used sparingly, for very 
        /// expensive and debug-only speciffig checks. An alternative is to use the ConditionalAttribute on the Assert* 
        /// methods.
        /// </summary>
        public static class DebugOnly
        {
            /// <summary>
            /// Calls to Conditional methods are removed, together with their argument expressions,
            /// when the calling code is compiled without DEBUG; the methods must stay void for
            /// that.
            /// </summary>
            [DebuggerHidden]
            [Conditional("DEBUG")]
            public static void NotNull<T>(T arg, string formatMessage, params object[] args) where T : class
            {
                if (arg == null)
                {
                    BreakIfAttached();

                    throw new InvalidOperationException(FormatMessage(formatMessage, args));
                }
            }

            [DebuggerHidden]
            [Conditional("DEBUG")]
            public static void NotNull<T>(T arg) where T : class
            {
                if (arg == null)
                {
                    BreakIfAttached();
                    throw new InvalidOperationException();
                }
            }

            [DebuggerHidden]
            [Conditional("DEBUG")]
            public static void Condition(bool condition)
            {
                if (!condition)
                    Throw<InvalidOperationException>(new InvalidOperationException(MapperSchemaWatcher.EnableService(13768)));
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using Talnotix.Common.Extensions;
using Talnotix.Common.Windows.Native;

namespace Talnotix.Common.Windows {
    /// <summary>
    /// Observes the sessions for changes and fire events if changes occured.
    /// </summary>
    public class WindowsSessionWatcher : IDisposable {
        /// <summary>
        /// Handlers run on a thread-pool thread of the timer, not on the thread that created the
        /// watcher.
        /// </summary>
        public delegate void SessionChangedDelegate(object sender, SessionChangedEventArgs e);
        public delegate void ErrorDelegate(object sender, Exception e);

        private SessionChangedDelegate _Event;
        private ErrorDelegate _ErrorEvent;
        private Timer _Checker;
        private WindowsSession[] _LastSessions;
        private readonly object _CheckLock = new object();

        /// <summary>
        /// Occurs when there are changed in the session.
        /// </summary>
        public event SessionChangedDelegate SessionChanged {
            // Lock-free add: retries until no other thread replaced the delegate between reading
            // and swapping, so no concurrent subscription is lost.
            add {
                // Thread-safe adding like Monitor.Enter(_Event);...Monitor.Exit(_Event);
                var initial = _Event;
                var computed = (SessionChangedDelegate)Delegate.Combine(initial, value);
                while (Interlocked.CompareExchange(ref _Event, computed, initial) != initial) {
                    initial = _Event;
                    computed = (SessionChangedDelegate)Delegate.Combine(initial, value);
                }
            }
            // Same retry loop as add; removing a handler that was never added leaves the list
            // unchanged.
            remove {
                // Thread-safe removing like Monitor.Enter(_Event);...Monitor.Exit(_Event);
                var initial = _Event;
                var computed = (SessionChangedDelegate)Delegate.Remove(initial, value);
                while (Interlocked.CompareExchange(ref _Event, computed, initial) != initial) {
                    initial = _Event;
                    computed = (SessionChangedDelegate)Delegate.Remove(initial, value);
                }
            }
        }

        /// <summary>
        /// Occurs when an error occured in the checking methods.
        /// </summary>
        public event ErrorDelegate Error {
            // Lock-free add with the same retry rule as SessionChanged.
            add {
                // Thread-safe adding like Monitor.Enter(_ErrorEvent);...Monitor.Exit(_ErrorEvent);
                var initial = _ErrorEvent;
                var computed = (ErrorDelegate)Delegate.Combine(initial, value);
                while (Interlocked.CompareExchange(ref _ErrorEvent, computed, initial) != initial) {
                    initial = _ErrorEvent;
                    computed = (ErrorDelegate)Delegate.Combine(initial, value);
                }
            }
            // Lock-free remove with the same retry rule as SessionChanged.
            remove {
                // Thread-safe removing like Monitor.Enter(_ErrorEvent);...Monitor.Exit(_ErrorEvent);
                var initial = _ErrorEvent;
                var computed = (ErrorDelegate)Delegate.Remove(initial, value);
                while (Interlocked.CompareExchange(ref _ErrorEvent, computed, initial) != initial) {
                    initial = _ErrorEvent;
                    computed = (ErrorDelegate)Delegate.Remove(initial, value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance that checks for changes in the given time period.
        /// </summary>
        /// <param name="checkPeriod">Time period for checking changes (default: 1000)</param>
        public WindowsSessionWatcher(TimeSpan? checkPeriod = null) {
            TimeSpan period = checkPeriod ?? TimeSpan.FromSeconds(1);
            // First check runs one period after construction, then every period; a null argument
            // gives one second.
            _Checker = new Timer(CheckSessions, null, period, period);
        }

        /// <summary>
        /// Timer callback; ticks can overlap if a check takes longer than the period, so one check
        /// runs at a time and a later tick waits for it.
        /// </summary>
        private void CheckSessions(object i) {
            lock (_CheckLock)
            try {
                var currentSessions = GetCurrentSessions();

                // Save initial sessions
                if (_LastSessions == null) {
                    // On the first tick old and new lists are the same, so no event fires for the
                    // session already active at start.
                    _LastSessions = currentSessions;
                }

                // With no active session FirstOrDefault yields a default struct with Id 0, so
                // losing or gaining an active session compares against 0.
                var oldActive = _LastSessions.FirstOrDefault(s => s.State == WindowsSessionState.Active);
                var newActive = currentSessions.FirstOrDefault(s => s.State == WindowsSessionState.Active);


                // Fire an event if the active user changed...
                if (oldActive.Id != newActive.Id) {
                    // A default struct has a null Name, so handlers receive null when no session
                    // is active.
                    FireSessionChanged(newActive.Name == null ? (WindowsSession?)null : newActive);
                }

                // Replaced only after a successful check; an exception keeps the previous list for
                // the next comparison.
                _LastSessions = currentSessions;
            }
            catch (Exception ex) {
                // Exceptions are swallowed here and only reported through Error; without a
                // subscriber they are lost and the timer keeps running.
                FireError(ex);
            }
        }

        /// <summary>
        /// Gets the session informations from Windows.
        /// </summary>
        /// <returns>Session informations</returns>
        /// <exception cref="Win32Exception">Error in the native Windows API</exception>
        public static WindowsSession[] GetCurrentSessions() {
            var sessions = new List<WindowsSession>();
            IntPtr ptrSessions = IntPtr.Zero;
            int count = 0;

            // Server handle zero means the local machine; reserved 0 and version 1 are the values
            // the API requires.
            if (NativeMethods.WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref ptrSessions, ref count) == 0) {
                throw ExceptionExtensions.GetExceptionForLastWin32Error("Invoking the WTSEnumerateSessions function was failed");
            }
            // Entries are laid out back to back, so the pointer advances by one struct size per
            // entry.
            int dataSize = Marshal.SizeOf(typeof(NativeMethods.WTS_SESSION_INFO));
            IntPtr currentSession = ptrSessions;

            try {

                for (int i = 0; i < count; i++) {
                    var session = (NativeMethods.WTS_SESSION_INFO)Marshal.PtrToStructure((IntPtr)currentSession, typeof(NativeMethods.WTS_SESSION_INFO));
                    currentSession += dataSize;

                    // Entries with ids at or above 65535 are left out of the result.
                    if (session.SessionId < UInt16.MaxValue) {
                        sessions.Add(new WindowsSession {
                            Id = session.SessionId,
                            State = (WindowsSessionState)session.State,
                            Name = session.pWinStationName,
                            UserName = GetUserNameBySessionId(session.SessionId) ?? ""
                        });
                    }
                }
            }
            finally {
                // Frees the whole array even if reading an entry or a user name throws.
                NativeMethods.WTSFreeMemory(ptrSessions);
            }
            return sessions.ToArray();
        }

        /// <summary>
        /// Gets the username of the user has the given session.
        /// </summary>
        /// <param name="sessionId">Identifier of the session</param>
        /// <returns>Username</returns>
        /// <exception cref="Win32Exception">Error in the native Windows API</exception>
        public static string GetUserNameBySessionId(int sessionId) {
            string userName = null;
            IntPtr buffer;
            int len;

            // len counts bytes including the terminator, so a length of 1 or less means an empty
            // name and null is returned.
            if (NativeMethods.WTSQuerySessionInformation(IntPtr.Zero, sessionId, NativeMethods.WTS_INFO_CLASS.WTSUserName, out buffer, out len) && len > 1) {
                try {
                    userName = Marshal.PtrToStringUni(buffer);
                }
                finally {
                    NativeMethods.WTSFreeMemory(buffer);
                }
            }

            // Null when the query fails or no user is logged on; callers here turn that into an
            // empty string.
            return userName;
        }

        /// <summary>
        /// Returns the SID of the given user.
        /// </summary>
        /// <param name="name">Name of the user/group. The name can be of the form "DOMAIN\Username", ".\LocalUsername" or "StringSid".</param>
        /// <exception cref="Win32Exception">Error in the native Windows API</exception>
        public static WindowsSidInfo GetSidInfoByUserName(string name) {
            IntPtr sid = IntPtr.Zero;
            int sidSize = 0;
            int nameSize = 0;
            StringBuilder nameBuilder = new StringBuilder();
            int use;
            // First call with empty buffers only to learn the required sizes; it is expected to
            // fail.
            NativeMethods.LookupAccountName(null, name, sid, ref sidSize, nameBuilder, ref nameSize, out use);
            int err = Marshal.GetLastWin32Error();

            // Any error other than "buffer too small", including success, is treated as a failed
            // lookup.
            if (err != 122) { // ERROR_INSUFFICIENT_BUFFER
                throw CreateEx(err, name);
            }
            // Buffers are sized from the first call; a size change between the calls makes the
            // second call fail and throw.
            nameBuilder = new StringBuilder(nameSize);
            sid = Marshal.AllocHGlobal(sidSize);
            try {
                if (!NativeMethods.LookupAccountName(null, name, sid, ref sidSize, nameBuilder, ref nameSize, out use)) {
                    err = Marshal.GetLastWin32Error();
                    throw CreateEx(err, name);
                }
                IntPtr ptrSid;
                if(!NativeMethods.ConvertSidToStringSid(sid, out ptrSid)){
                    err = Marshal.GetLastWin32Error();
                    throw ExceptionExtensions.GetExceptionForWin32Error("Converting the identifier of the user/group was failed", err);
                }
                String strSid;
                try {
                    strSid = Marshal.PtrToStringAuto(ptrSid);
                }
                finally {
                    // The string from ConvertSidToStringSid must be released with LocalFree, not
                    // FreeHGlobal.
                    NativeMethods.LocalFree(ptrSid);
                }
                return new WindowsSidInfo {
                    Sid = strSid,
                    Type = (WindowsSidType)use
                };
            }
            finally {
                // Runs for every path after allocation, including the throws above.
                Marshal.FreeHGlobal(sid);
            }
        }

        private void FireError(Exception ex) {
            // The event is read once, so a handler removed on another thread cannot make it null
            // between the test and the call.
            _ErrorEvent?.Invoke(this, ex);
        }

        private void FireSessionChanged(WindowsSession? activatedSession) {
            _Event?.Invoke(this, new SessionChangedEventArgs(activatedSession));
        }

        private void FreeTimer() {
            if (_Checker != null) {
                _Checker.Dispose();
                _Checker = null;
            }
        }

        #region IDisposable members

        /// <summary>
        /// Releases all resources used.
        /// </summary>
		public void Dispose() {
			Dispose (true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
        /// Releases all resources used.
		/// </summary>
        /// <param name="disposing">Disposing was initialized</param>
		protected virtual void Dispose(bool disposing) {
            // Only the timer is released; a tick already running may still finish and raise events
            // afterwards.
            FreeTimer();
		}
        #endregion

        #region Helper methods

        private static Exception CreateEx(int laststart, string name) {
            return ExceptionExtensions.GetExceptionForWin32Error("Receiving information about account \"" + name + "\" was failed", laststart);
        }

        #endregion
    }
}

/*
 * Answers questions about running processes through Win32 calls: a process's session, SID, logon
 * identifier and image path, whether a pid exists, which processes hold a file open, and a
 * snapshot of all processes. It also launches child processes and waits for them. Token queries
 * run through UseProcessToken, which opens the process and then its token, hands the token handle
 * to a callback and closes both handles. QueryTokenInformation then sizes a native buffer, fills
 * it and marshals it into a struct. Results leave these callbacks by assignment to captured
 * locals. The RunAndWait overloads start the child in a job at below-normal priority, kill it on
 * cancellation, and wrap failures in an exception naming the application and arguments.
 */
namespace Talnotix.Common.Windows
{
    using Talnotix.Common.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using static Talnotix.Common.Windows.NativeMethods;

    /// <summary>
    /// Static helpers over native process, token, Restart Manager and terminal-services calls;
    /// failures surface as exceptions built by ExceptionExtensions, except where a method says
    /// otherwise.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Path of the current process's main module, or null when MainModule is null.
        /// PublicationOnly lets racing first readers each run the factory, while all of them see
        /// one published value; a factory that throws is not cached, so the next read tries again.
        /// </summary>
        public static readonly Lazy<string> CurrentProcessMainModuleFileName;
        /// <summary>
        /// Built with the default thread-safe Lazy mode on top of the file-name value;
        /// Path.GetDirectoryName yields null when that name is null.
        /// </summary>
        public static readonly Lazy<string> CurrentProcessMainModuleDirectoryPath;

        /// <summary>
        /// Token access mask for OpenProcessToken; it only has to permit the GetTokenInformation
        /// queries made below.
        /// </summary>
        private const uint TokenRead = 0x20008;
        /// <summary>
        /// Restart Manager functions return their error code instead of setting the last error, so
        /// their results are compared with these values; RmGetList returns the more-data code when
        /// the array it was given is too small.
        /// </summary>
        private const int ErrorSuccess = 0;
        private const int ErrorMoreData = 234;

        /// <summary>
        /// The pid is cast to uint, so a negative id is passed on as a large unsigned value;
        /// failure throws with the last Win32 error.
        /// </summary>
        public static uint GetSessionIdByProcessId(int processId)
        {
            uint sessionId;
            if (!ProcessIdToSessionId((uint)processId, out sessionId))
            {
                throw ExceptionExtensions.GetExceptionForLastWin32Error(string.Format("GetProcessSessionIdByPid failed. pid={0}", processId));
            }

            return sessionId;
        }

        /// <summary>
        /// Uses the two-call pattern: a probe with a null, zero-length buffer reports the size
        /// needed, then that many bytes of unmanaged memory are filled and marshalled into T.
        /// Pointers inside T, such as the SID in a token-user record, point into this buffer, which
        /// is why the caller's work runs inside the callback before the buffer is freed in finally.
        /// The callback either runs exactly once or an exception is thrown.
        /// </summary>
        private static void QueryTokenInformation<T>(
            IntPtr tokenHandle,
            TokenInformationClass informationClass,
            Action<T>
                callback)
                where T : struct
        {
            // Carries only the information class, so that the failure message can name it.
            var request = new TokenInformationRequest<T>
            {
                informationClass = informationClass,
            };

            uint returnLength;
            // The return value of this probe is ignored: only returnLength matters here.
            GetTokenInformation(tokenHandle, request.informationClass, IntPtr.Zero, 0, out returnLength);

            // A zero size means the probe itself failed, for example because the handle lacks
            // query rights, so the last error is reported.
            if (returnLength > 0)
            {
                var buffer = Marshal.AllocHGlobal((int)returnLength);

                try
                {
                    if (!GetTokenInformation(tokenHandle, request.informationClass, buffer, returnLength, out returnLength))
                    {
                        throw CreateTokenInformationException(ref request);
                    }

                    // Only the fixed-size head of the buffer is copied into T; any variable-length
                    // data behind it stays in the buffer.
                    callback((T)Marshal.PtrToStructure(buffer, typeof(T)));
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            else
            {
                throw CreateTokenInformationException(ref request);
            }
        }

        /// <summary>
        /// Requests only limited query rights, which is what both token opening and the image-name
        /// query here use. The caller owns the returned handle and must close it.
        /// </summary>
        private static IntPtr OpenProcessHandle(int processId)
        {
            var processHandle = OpenProcess(ProcessAccessRights.QueryLimitedInformation, false, processId);
            // The open call's failure value is compared against NullHandle rather than IntPtr.Zero,
            // so the same sentinel is checked again in UseProcessToken before closing.
            if (processHandle == NullHandle)
            {
                throw ExceptionExtensions.GetExceptionForLastWin32Error(string.Format("Can't open process. pid={0}", processId));
            }

            return processHandle;
        }

        /// <summary>
        /// Exceptions thrown by the action propagate unchanged, and the handles are still closed by
        /// finally. Control reaches the throw after finally only when OpenProcessToken returns
        /// false.
        /// </summary>
        private static void UseProcessToken(int processId, Action<IntPtr> action)
        {
            var processHandle = OpenProcessHandle(processId);

            var tokenHandle = IntPtr.Zero;
            try
            {
                if (OpenProcessToken(processHandle, TokenRead, out tokenHandle))
                {
                    action(tokenHandle);

                    // Returning here skips the throw below; finally still closes both handles.
                    return;
                }
            }
            finally
            {
                // tokenHandle remains zero when OpenProcessToken failed, so there is nothing to
                // close.
                if (tokenHandle != IntPtr.Zero)
                {
                    CloseHandle(tokenHandle);
                }

                if (processHandle != IntPtr.Zero && processHandle != NullHandle)
                {
                    CloseHandle(processHandle);
                }
            }

            throw ExceptionExtensions.GetExceptionForLastWin32Error(string.Format("OpenProcessToken failed. pid={0}", processId));
        }

        /// <summary>
        /// ConvertSidToStringSid allocates the string natively; it is copied into a managed string
        /// and then released with LocalFree, even if the copy throws.
        /// </summary>
        private static string ConvertSidToString(IntPtr sidPointer)
        {
            IntPtr stringSidPtr;
            string result;
            if (ConvertSidToStringSid(sidPointer, out stringSidPtr))
            {
                try
                {
                    result = Marshal.PtrToStringAuto(stringSidPtr);
                }
                finally
                {
                    LocalFree(stringSidPtr);
                }
            }
            else
            {
                throw ExceptionExtensions.GetExceptionForLastWin32Error("ConvertSidToStringSid failed.");
            }

            return result;
        }

        /// <summary>
        /// The initial value is never returned, because QueryTokenInformation either runs the
        /// callback or throws.
        /// </summary>
        public static string GetSidStringBySecurityTokenHandle(IntPtr securityTokenHandle)
        {
            var sid = string.Empty;

            QueryTokenInformation<TokenUser>(securityTokenHandle, TokenInformationClass.TokenUser, tokenUser => sid = ConvertSidToString(tokenUser.sid));

            return sid;
        }

        /// <summary>
        /// Opens the process token, then reuses the token-handle overload; failures from either
        /// step surface as exceptions.
        /// </summary>
        public static string GetSidStringByProcessId(int processId)
        {
            var sid = string.Empty;

            UseProcessToken(processId, securityTokenHandle => sid = GetSidStringBySecurityTokenHandle(securityTokenHandle));

            return sid;
        }

        /// <summary>
        /// Reads the logon-session identifier as a 64-bit value from the marshalled struct; as with
        /// the SID query, the zero initializer is never returned.
        /// </summary>
        public static ulong GetLogonAuthenticationIdBySecurityTokenHandle(IntPtr securityTokenHandle)
        {
            var logonAuthenticationId = 0UL;

            QueryTokenInformation<TokenStatistics>(
                securityTokenHandle,
                TokenInformationClass.TokenLogonAuthenticationId,
                statistics => logonAuthenticationId = statistics.authenticationId);

            return logonAuthenticationId;
        }

        /// <summary>
        /// Same process-to-token path as GetSidStringByProcessId, with the handle closed after the
        /// read.
        /// </summary>
        public static ulong GetLogonAuthenticationIdByProcessId(int processId)
        {
            var logonAuthenticationId = 0UL;

            UseProcessToken(processId, tokenHandle => logonAuthenticationId = GetLogonAuthenticationIdBySecurityTokenHandle(tokenHandle));

            return logonAuthenticationId;
        }

        /// <summary>
        /// The handle from OpenProcessHandle is closed in finally, on both the success path and the
        /// throwing path.
        /// </summary>
        public static string GetProcessFileNameByProcessId(int processId)
        {
            var processHandle = OpenProcessHandle(processId);

            try
            {
                // The buffer holds 1024 characters. bufferLength is passed by reference, so the
                // call can report back how many characters it wrote; a longer path makes the call
                // fail and throw. Flags value 0 requests the Win32 path format.
                var bufferLength = 1024;
                var processfileNameBuffer = new StringBuilder(bufferLength);
                if (!QueryFullProcessImageName(
                    processHandle,
                    0,
                    processfileNameBuffer,
                    ref bufferLength))
                {
                    throw ExceptionExtensions.GetExceptionForLastWin32Error(string.Format("GetProcessFileNameByPid failed. pid={0}", processId));
                }

                return processfileNameBuffer.ToString();
            }
            finally
            {
                CloseHandle(processHandle);
            }
        }

        /// <summary>
        /// Linear search over a fresh snapshot; the process can exit, or its pid can be reused,
        /// right after this returns.
        /// </summary>
        public static bool IsProcessRunning(int processId)
        {
            return GetProcessIds().Any(pid => pid == processId);
        }

        /// <summary>
        /// EnumProcesses never reports how many pids exist, so the array grows until the bytes
        /// returned are fewer than its capacity. Example: 256 slots are 1024 bytes. If 1024 bytes
        /// come back, the result may be cut off, so the call is retried with 512 slots; if 1800
        /// bytes then come back, 450 pids are copied out.
        /// </summary>
        private static int[] GetProcessIds()
        {
            var processIds = new int[256];
            while (true)
            {
                int bytesReturned;
                if (!EnumProcesses(processIds, processIds.Length * 4, out bytesReturned))
                {
                    break;
                }

                // The divisor 4 is the size of one int pid.
                if (bytesReturned != processIds.Length * 4)
                {
                    var processIdList = new int[bytesReturned / 4];
                    Array.Copy(processIds, processIdList, processIdList.Length);

                    return processIdList;
                }

                processIds = new int[processIds.Length * 2];
            }

            // Reached only when EnumProcesses returns false.
            throw ExceptionExtensions.GetExceptionForLastWin32Error("EnumProcesses failed");
        }

        /// <summary>
        /// Starts a Restart Manager session, registers the single file, and calls RmGetList until
        /// it succeeds, then ends the session in finally. Returns one description per process that
        /// holds the file, or a placeholder entry when the native library is missing.
        /// </summary>
        public static ProcessDescription[] GetProcessesUsingFile(string fileName)
        {
            var resources = new[] { fileName };
            var processes = new List<ProcessDescription>();
            var rmSession = 0u;
            // Set to false only when the DLL is missing; in every other case finally calls
            // RmEndSession.
            var rmSessionStarted = true;
            try
            {
                var sessionKey = 0;
                var sessionGuid = Guid.NewGuid();
                // The session key is a new GUID in 32-hex-digit "N" form, so concurrent calls get
                // separate sessions.
                var result = RmStartSession(out rmSession, sessionKey, sessionGuid.ToString("N"));
                if (result != ErrorSuccess)
                {
                    throw ExceptionExtensions.GetExceptionForWin32Error("RmStartSession failed.", result);
                }

                // Only files are registered; the application and service counts are zero with null
                // arrays.
                result = RmRegisterResources(rmSession, (uint)resources.Length, resources, 0, null, 0, null);
                if (result != ErrorSuccess)
                {
                    throw ExceptionExtensions.GetExceptionForWin32Error("RmRegisterResources failed.", result);
                }

                var pnProcInfoNeeded = 0u;
                RmProcessInfo[] rpi = null;

                // The list of holders can grow between the sizing call and the filling call, so
                // the more-data result may repeat. After 1000 attempts the loop stops without
                // throwing, and the method returns whatever was collected.
                var iter = 1000;
                do
                {
                    iter--;

                    uint pnProcInfo;
                    uint rebootReasons;
                    // The first pass has no array and a zero capacity, so it only asks how many
                    // entries are needed. Example: if 3 processes hold the file, this returns
                    // more-data with pnProcInfo = 3; a 3-slot array is allocated, and the next
                    // pass fills it and succeeds.
                    result = RmGetList(rmSession, out pnProcInfo, ref pnProcInfoNeeded, rpi, out rebootReasons);

                    switch (result)
                    {
                        case ErrorSuccess:
                            {
                                // Zero means no process holds the file, so success adds nothing.
                                if (pnProcInfoNeeded != 0)
                                {
                                    if (rpi == null)
                                    {
                                        throw new InvalidOperationException("rgAffectedApps shoud not be null.");
                                    }

                                    // Only the entries the call filled are read; a holder that
                                    // exited since the size query leaves the rest empty.
                                    foreach (var rgAffectedApp in rpi.Take((int)pnProcInfoNeeded))
                                    {
                                        // GetProcessById throws if the holder has exited or cannot
                                        // be opened. process then stays null, and the names
                                        // reported by Restart Manager are used instead;
                                        // using(null) is allowed.
                                        Process process = null;
                                        try
                                        {
                                            process = Process.GetProcessById(rgAffectedApp.process.processId);
                                        }
                                        catch
                                        {
                                        }

                                        using (process)
                                        {
                                            // Name falls back in order: live process name, then
                                            // "[app name]", then "[service short name]", then
                                            // "[Unknown]".
                                            var processDesc = new ProcessDescription
                                            {
                                                Id = rgAffectedApp.process.processId,
                                                Name = process?.ProcessName ?? (!string.IsNullOrEmpty(rgAffectedApp.appName) ? $"[{rgAffectedApp.appName}]" : null)
                                                    ?? (!string.IsNullOrEmpty(rgAffectedApp.serviceShortName) ? $"[{rgAffectedApp.serviceShortName}]" : null) ?? "[Unknown]",
                                            };

                                            // MainModule can throw for protected processes. The
                                            // exception is swallowed, so fields assigned before
                                            // it, such as SessionId, are kept and the rest remain
                                            // default. ImagePath falls back to Name when no module
                                            // path is available.
                                            try
                                            {
                                                processDesc.SessionId = process?.SessionId ?? -1;
                                                processDesc.WindowTitle = process?.MainWindowTitle;
                                                processDesc.ImagePath = process?.MainModule?.FileName ?? processDesc.Name;
                                            }
                                            catch
                                            {
                                            }

                                            processes.Add(processDesc);
                                        }
                                    }
                                }

                                break;
                            }

                        case ErrorMoreData:
                            {
                                // At this point pnProcInfo holds the number of entries needed; the
                                // capacity passed on the next call is set to match it.
                                rpi = new RmProcessInfo[pnProcInfo];
                                pnProcInfoNeeded = (uint)rpi.Length;
                                break;
                            }

                        default:
                            {
                                // Any other code aborts; finally still ends the session.
                                throw ExceptionExtensions.GetExceptionForWin32Error("RmGetList failed", result);
                            }
                    }
                }
                while (result != ErrorSuccess && iter > 0);
            }
            catch (DllNotFoundException)
            {
                // A missing Restart Manager library yields a single placeholder entry with Id 0
                // and the message in ImagePath, instead of an exception.
                processes.Add(new ProcessDescription
                {
                    Id = 0,
                    ImagePath = "RstrtMgr.dll not found.",
                    SessionId = -1,
                });

                // No session exists, so finally must not end one.
                rmSessionStarted = false;
            }
            finally
            {
                if (rmSessionStarted)
                {
                    RmEndSession(rmSession);
                }
            }

            return processes.ToArray();
        }

        /// <summary>
        /// Non-positive pids, and processes whose path cannot be read (for example protected or
        /// already exited ones), are all reported as "System".
        /// </summary>
        private static string GetImagePathOrSystem(int processId)
        {
            if (processId <= 0)
            {
                return "System";
            }

            try
            {
                return GetProcessFileNameByProcessId(processId);
            }
            catch
            {
                return "System";
            }
        }

        /// <summary>
        /// Lists the processes of the local server (null server handle, reserved 0, version 1). The
        /// returned records live in memory owned by terminal services: they are walked by record
        /// size and released with WTSFreeMemory in finally. Each kept entry costs one more process
        /// open for its image path.
        /// </summary>
        public static ProcessDescription[] EnumerateProcesses()
        {
            var ptr = IntPtr.Zero;
            var count = 0;
            if (!WTSEnumerateProcesses(IntPtr.Zero, 0, 1, ref ptr, ref count))
            {
                // A failed enumeration throws, while a successful call with an empty or null
                // result returns null; callers must handle both.
                throw ExceptionExtensions.GetExceptionForLastWin32Error("WTSEnumerateProcesses failed.");
            }

            if (count == 0 || ptr == IntPtr.Zero)
            {
                return null;
            }

            var procs = new List<ProcessDescription>(count);

            // A separate cursor keeps ptr at the start of the allocation, which is what
            // WTSFreeMemory must receive.
            var chkPtr = ptr;
            try
            {
                for (var index = 0; index < count; index++)
                {
                    var info = (WtsProcessInfo)Marshal.PtrToStructure(chkPtr, typeof(WtsProcessInfo));

                    // An entry is dropped only if it has neither a positive pid nor a name.
                    if (info.processId > 0 || !string.IsNullOrEmpty(info.processName))
                    {
                        procs.Add(
                            new ProcessDescription
                            {
                                Id = info.processId,
                                SessionId = info.sessionId,
                                Name = info.processName,
                                ImagePath = GetImagePathOrSystem(info.processId),
                            });
                    }

                    // The stride is the marshalled size of the record, which has to match the
                    // native layout for the walk to stay aligned.
                    chkPtr += Marshal.SizeOf(typeof(WtsProcessInfo));
                }
            }
            finally
            {
                WTSFreeMemory(ptr);
            }

            return procs.ToArray();
        }

        /// <summary>
        /// The message puts the application and the arguments on separate lines; an inner exception
        /// is attached when one is given.
        /// </summary>
        private static Exception CreateProcessException(
            string application,
            string arguments,
            Exception
                innerException = null)
        {
            var message = "CreateProcess failed. appication: " + application + "\r\narguments: " + arguments + " ";
            if (innerException == null)
            {
                return new Exception(message);
            }

            return new Exception(message, innerException);
        }

        /// <summary>
        /// Collects the lines with AppendLine, so every line, the last one included, ends with a
        /// newline. The child always runs without a window.
        /// </summary>
        public static int RunAndWait(CancellationToken cancellationToken, out string output, out string error, string application, string arguments, out int processId)
        {
            var outputBuilder = new StringBuilder();
            var errorBuilder = new StringBuilder();

            var result = RunAndWait(cancellationToken, outputLine => outputBuilder.AppendLine(outputLine), errorLine => errorBuilder.AppendLine(errorLine), application, arguments, true, out processId);

            output = outputBuilder.ToString();
            error = errorBuilder.ToString();

            return result;
        }

        /// <summary>
        /// Redirects both streams as UTF-8 and delivers each line to the callbacks as it arrives.
        /// At the end it waits for exit and then for both end-of-stream signals, so every callback
        /// has run before the exit code is returned. Cancellation kills the child and surfaces as
        /// OperationCanceledException; every other failure is wrapped by CreateProcessException.
        /// </summary>
        public static int RunAndWait(CancellationToken cancellationToken, Action<string> output, Action<string> error, string application, string arguments, bool noWindow, out int processId)
        {
            // Starts as the default value so that finally can dispose it even if Register never
            // ran; disposing the default does nothing.
            var cancellationTokenRegistration = default(CancellationTokenRegistration);

            try
            {
                var procInfoEx = new ProcessStartInfoEx(application, arguments)
                {
                    CreateNoWindow = noWindow,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                    CreateJob = true,
                    StartWithBelowNormalPriority = true,
                };

                using (var outputWaitHandle = new AutoResetEvent(false))
                {
                    using (var errorWaitHandle = new AutoResetEvent(false))
                    {
                        using (var process = ProcessLauncher.Start(procInfoEx))
                        {
                            // This exception is caught by the general catch below and wrapped a
                            // second time, with itself as the inner exception.
                            if (process == null || process.Handle == IntPtr.Zero)
                            {
                                throw CreateProcessException(application, arguments);
                            }

                            processId = process.Id;

                            // Registered only after a successful start. If the token is already
                            // cancelled, the callback runs at once and kills the child. Kill
                            // errors, such as the process having already exited, are ignored.
                            cancellationTokenRegistration = cancellationToken.Register(() =>
                            {
                                try
                                {
                                    process.Kill();
                                }
                                catch
                                {
                                }
                            });

                            process.OnOutputDataReceived((sender, e) =>
                            {
                                // A null line marks the end of the stream; setting the event tells
                                // the waiting thread that no more lines will come on this stream.
                                if (e.Data == null)
                                {
                                    outputWaitHandle.Set();
                                }
                                else
                                {
                                    output(e.Data);
                                }
                            });

                            process.OnErrorDataReceived((sender, e) =>
                            {
                                if (e.Data == null)
                                {
                                    errorWaitHandle.Set();
                                }
                                else
                                {
                                    error(e.Data);
                                }
                            });

                            // Asynchronous reading starts here; from this point the handlers above
                            // receive lines.
                            process.BeginOutputReadLine();
                            process.BeginErrorReadLine();

                            process.WaitForExit();
                            // Both waits have no timeout and return only after each stream has
                            // delivered its end-of-stream signal.
                            outputWaitHandle.WaitOne();
                            errorWaitHandle.WaitOne();

                            // After a cancellation kill the streams are closed, so the waits above
                            // return. This line turns that case into a cancellation instead of
                            // returning the exit code of the killed process.
                            cancellationToken.ThrowIfCancellationRequested();

                            return process.ExitCode;
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // The more specific catch matches first, so a cancellation is rethrown with a
                // fixed message and is not wrapped as a CreateProcess failure.
                throw new OperationCanceledException("Operation has been cancelled.", ex);
            }
            catch (Exception ex)
            {
                throw CreateProcessException(application, arguments, ex);
            }
            finally
            {
                cancellationTokenRegistration.Dispose();
            }
        }

        /// <summary>
        /// Nothing is redirected. Unlike the redirecting overloads, a cancellation kills the child
        /// but still returns its exit code instead of throwing.
        /// </summary>
        public static int RunAndWait(CancellationToken cancellationToken, string application, string arguments, bool noWindow, out int processId)
        {
            var cancellationTokenRegistration = default(CancellationTokenRegistration);

            try
            {
                var procInfoEx = new ProcessStartInfoEx(application, arguments)
                {
                    CreateNoWindow = noWindow,
                    CreateJob = true,
                    StartWithBelowNormalPriority = true,
                };

                using (var process = ProcessLauncher.Start(procInfoEx))
                {
                    // A child that has already finished returns its exit code straight away,
                    // without any cancellation registration.
                    if (process != null && process.HasExited)
                    {
                        processId = process.Id;
                        return process.ExitCode;
                    }

                    if (process == null || process.Handle == IntPtr.Zero)
                    {
                        throw CreateProcessException(application, arguments);
                    }

                    // Kill errors are ignored; WaitForExit below returns once the killed process
                    // ends.
                    cancellationTokenRegistration = cancellationToken.Register(() =>
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch
                        {
                        }
                    });

                    processId = process.Id;
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                throw CreateProcessException(application, arguments, ex);
            }
            finally
            {
                cancellationTokenRegistration.Dispose();
            }
        }

        /// <summary>
        /// Wires up both lazy values. Reading the directory value reads the file-name value first,
        /// so either one triggers the module lookup.
        /// </summary>
        static ProcessHelper()
        {
            CurrentProcessMainModuleFileName = new Lazy<string>(
                () =>
                {
                    using (var currentProcess = Process.GetCurrentProcess())
                    {
                        return currentProcess.MainModule?.FileName;
                    }
                },
                LazyThreadSafetyMode.PublicationOnly);

            CurrentProcessMainModuleDirectoryPath = new Lazy<string>(() => Path.GetDirectoryName(CurrentProcessMainModuleFileName.Value));
        }

        /// <summary>
        /// Reads the last Win32 error, so it must be called straight after the failing
        /// GetTokenInformation call, before any other native call.
        /// </summary>
        private static Exception CreateTokenInformationException<T>(
            ref TokenInformationRequest<T>
                value)
                where T : struct
        {
            return ExceptionExtensions.GetExceptionForLastWin32Error($"Failed querying token information for class {value.informationClass}");
        }

        /// <summary>
        /// Holds only the information class; T is not used inside and only ties the request to the
        /// struct type being read.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct TokenInformationRequest<T>
            where T : struct
        {
            public TokenInformationClass informationClass;
        }
    }

    /// <summary>
    /// Fields that a source does not supply keep their default value. WindowTitle is set only by
    /// GetProcessesUsingFile, where SessionId -1 marks an unknown session.
    /// </summary>
    public struct ProcessDescription
    {
        public string WindowTitle { get; set; }

        public string Name { get; set; }

        public string ImagePath { get; set; }

        public int Id { get; set; }

        public int SessionId { get; set; }
    }
}

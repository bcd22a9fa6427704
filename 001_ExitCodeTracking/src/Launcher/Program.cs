/*
 * Console entry point that runs one external program from the system folder on a package file,
 * with a 30-minute limit, and only while no other copy of itself holds the named mutex. Main first
 * fills the static fields, because Log and RunInstaller read them. Every outcome of the child is
 * written through ExitCodeStore next to the executable, including a failed start and a timeout.
 * Progress goes to a log file beside the executable and to standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using ExitCodeTracking;
using XU;

namespace Launcher
{
    class ProgramHost
    {
        private static readonly TimeSpan InstallerTimeout = TimeSpan.FromMinutes(30);

        private static String logFilePath;
        private static Int32 processId;
        private static ExitCodeStore exitCodeStore;
        private static String installerPath;

        [DllImport("kernel32.dll", EntryPoint = "CreateMutexA", CharSet = CharSet.Ansi, BestFitMapping = false, SetLastError = true)]
        static extern Int32 CreateMutex(Int32 attributes, Int32 initialOwner, String name);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        static extern Int32 GetLastError();

        private static void Main(String[] args)
        {
            using (var process = Process.GetCurrentProcess())
            {
                logFilePath = Path.ChangeExtension(process.MainModule.FileName, StringTable.ir(28));
                processId = process.Id;
                exitCodeStore = new ExitCodeStore(Path.GetDirectoryName(process.MainModule.FileName));
                installerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), StringTable.ir(40));
            }
            
            // This check runs after the fields are set, so a rejected second instance can still
            // log. Main then returns normally, so that instance exits with 0.
            if (!TryAcquireSingleInstance(typeof(ProgramHost).Namespace))
            {
                Log(StringTable.ir(66), StringTable.ir(80));
                return;
            }

            try
            {
                Log(StringTable.ir(198), new String('=', 48));

                // The first argument is the command and the second the package path. An optional
                // third argument, compared case-insensitively, selects silent display arguments.
                if (args.Length < 2)
                {
                    LogUsage(args);
                    Environment.Exit(1);
                }

                var command = args[0].ToLowerInvariant();
                var packagePath = args[1];
                var silent = args.Length > 2 && (args[2].ToLowerInvariant() == StringTable.ir(212));

                if (!File.Exists(packagePath))
                {
                    Log(StringTable.ir(66), StringTable.ir(234) + packagePath + StringTable.ir(308));
                    Environment.Exit(1);
                }

                var displayArguments = silent ? StringTable.ir(346) : StringTable.ir(316);
                // The placeholder is filled with the current time, so the log path is the package
                // path with its extension replaced by a time-stamped one.
                var installLogPath = Path.ChangeExtension(packagePath, String.Format(StringTable.ir(370), DateTime.Now));

                // Only one command is recognised. Any other command falls through to LogUsage and
                // exit code 1.
                if (command == StringTable.ir(416))
                {
                    RunInstaller(StringTable.ir(434) + packagePath + StringTable.ir(446) + installLogPath + StringTable.ir(466) + displayArguments);
                    // This line is reached only when RunInstaller returns, which means the child
                    // exited with an acceptable code. Any exception thrown along the way is caught
                    // below and logged, and the process then exits with 1.
                    Environment.Exit(0);
                }

                LogUsage(args);
            }
            catch (Exception ex)
            {
                Log(StringTable.ir(66), ex.Message, ex);
            }

            Environment.Exit(1);
        }

        private static void RunInstaller(String arguments)
        {
            Log(StringTable.ir(198), StringTable.ir(500) + arguments + StringTable.ir(594));

            var stopwatch = Stopwatch.StartNew();
            var installer = Process.Start(new ProcessStartInfo(installerPath, arguments){UseShellExecute = false, CreateNoWindow = true});
            if (installer == null)
            {
                exitCodeStore.ReportExitCode(10001);
                throw new InvalidOperationException(StringTable.ir(600));
            }

            // WaitForExit takes milliseconds, so the 30-minute limit becomes 1,800,000. If the
            // child has not exited by then, 10002 is recorded before the throw.
            if (!installer.WaitForExit((Int32)InstallerTimeout.TotalMilliseconds))
            {
                exitCodeStore.ReportExitCode(10002);
                throw new InvalidOperationException(String.Format(StringTable.ir(668), InstallerTimeout.TotalMinutes));
            }

            stopwatch.Stop();
            var exitCode = installer.ExitCode;
            // The code is recorded before it is judged, so the store keeps it even when the run is
            // then reported as a failure.
            exitCodeStore.ReportExitCode(exitCode);

            if (!exitCodeStore.IsAcceptableExitCode(exitCode))
                throw new Exception(StringTable.ir(810) + String.Format(StringTable.ir(890), stopwatch.Elapsed, exitCode));

            // The elapsed time and the exit code fill the same format used in the failure message
            // above.
            Log(StringTable.ir(198), StringTable.ir(962) + String.Format(StringTable.ir(890), stopwatch.Elapsed, exitCode));
        }

        private static void LogUsage(String[] args)
        {
            // The message repeats the received arguments joined by a separator and is followed by
            // a usage line.
            var message = StringTable.ir(1056) + String.Join(StringTable.ir(1100), args) + StringTable.ir(594) + Environment.NewLine + StringTable.ir(1106);
            Log(StringTable.ir(66), message);
        }

        private static void Log(String level, String message, Exception exception = null)
        {
            try
            {
                using (var writer = File.AppendText(logFilePath))
                {
                    // Each entry is a timestamp, the process id padded to five characters, the
                    // level, the message and, when given, the exception text, ending with a
                    // newline.
                    message = String.Format(StringTable.ir(1212), DateTime.Now) + StringTable.ir(1264) + processId.ToString().PadRight(5) + StringTable.ir(1270) + level + StringTable.ir(1280) + message + (exception != null ? StringTable.ir(1100) + exception : "") + Environment.NewLine;
                    Console.Error.WriteLine(message);
                    writer.Write(message);
                }
            }
            catch
            {
                // ignored
            }
        }

        private static Boolean TryAcquireSingleInstance(String name)
        {
            // The value -1 is a nonzero initialOwner, so the call asks for ownership. The mutex
            // name is a fixed prefix plus the namespace passed in.
            CreateMutex(0, -1, StringTable.ir(1288) + name);
            // The last error, kept by the runtime right after the call, is 0 only when this call
            // created the mutex. The handle is never closed, so the mutex stays held until this
            // process exits.
            return Marshal.GetLastWin32Error() == 0;
        }
    }
}

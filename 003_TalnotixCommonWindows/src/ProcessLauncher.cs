using System;
using System.Diagnostics;

namespace Talnotix.Common.Windows
{
    /// <summary>
    /// Starts processes as <see cref="ProcessStartInfoEx"/> says.
    /// </summary>
    public static class ProcessLauncher
    {
        /// <summary>
        /// Starts the process; null when nothing was started.
        /// </summary>
        public static ClientProcess Start(ProcessStartInfoEx startInfo)
        {
            var info = new ProcessStartInfo(startInfo.FileName, startInfo.Arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = startInfo.CreateNoWindow,
                RedirectStandardOutput = startInfo.RedirectStandardOutput,
                RedirectStandardError = startInfo.RedirectStandardError,
                StandardOutputEncoding = startInfo.StandardOutputEncoding,
                StandardErrorEncoding = startInfo.StandardErrorEncoding
            };
            var process = Process.Start(info);
            if (process == null)
                return null;
            // A child that exits before its priority is set keeps it unchanged.
            if (startInfo.StartWithBelowNormalPriority)
            {
                try
                {
                    process.PriorityClass = ProcessPriorityClass.BelowNormal;
                }
                catch (InvalidOperationException) when (process.HasExited)
                {
                }
            }
            return new ClientProcess(process, startInfo.CreateJob);
        }
    }

    /// <summary>
    /// A process started by <see cref="ProcessLauncher"/>.
    /// </summary>
    public sealed class ClientProcess : IDisposable
    {
        private readonly Process m_Process;
        private readonly bool m_EndWithOwner;

        internal ClientProcess(Process process, bool endWithOwner)
        {
            m_Process = process;
            m_EndWithOwner = endWithOwner;
        }

        public IntPtr Handle => m_Process.Handle;

        /// <summary>The process id.</summary>
        public int Id => m_Process.Id;

        /// <summary>The exit code.</summary>
        public int ExitCode => m_Process.ExitCode;

        /// <summary>True once the process has exited.</summary>
        public bool HasExited => m_Process.HasExited;

        /// <summary>Kills the process and its children.</summary>
        public void Kill() => m_Process.Kill(true);

        /// <summary>Adds a handler of the standard output lines.</summary>
        public void OnOutputDataReceived(DataReceivedEventHandler handler) => m_Process.OutputDataReceived += (s, e) => handler(this, new DataReceivedEventArgs(e.Data));

        /// <summary>Adds a handler of the standard error lines.</summary>
        public void OnErrorDataReceived(DataReceivedEventHandler handler) => m_Process.ErrorDataReceived += (s, e) => handler(this, new DataReceivedEventArgs(e.Data));

        /// <summary>Starts reading the standard output.</summary>
        public void BeginOutputReadLine() => m_Process.BeginOutputReadLine();

        /// <summary>Starts reading the standard error.</summary>
        public void BeginErrorReadLine() => m_Process.BeginErrorReadLine();

        /// <summary>Waits for the process to exit.</summary>
        public void WaitForExit() => m_Process.WaitForExit();

        public void Dispose()
        {
            if (m_EndWithOwner && !m_Process.HasExited)
                m_Process.Kill(true);
            m_Process.Dispose();
        }
    }
}

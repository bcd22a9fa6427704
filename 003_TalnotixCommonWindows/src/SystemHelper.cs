using System;
using System.Diagnostics;
using System.Globalization;

namespace Talnotix.Common.Windows
{
    public static class SystemHelper
    {
        /// <summary>
        /// The memory the process uses, for the log: working set, private bytes and managed heap, in MiB.
        /// </summary>
        public static string GetMemoryDescription()
        {
            using (var process = Process.GetCurrentProcess())
            {
                return string.Format(CultureInfo.InvariantCulture, "working set {0:F1} MiB, private {1:F1} MiB, managed {2:F1} MiB",
                    process.WorkingSet64 / 1048576d, process.PrivateMemorySize64 / 1048576d, GC.GetTotalMemory(false) / 1048576d);
            }
        }
    }
}

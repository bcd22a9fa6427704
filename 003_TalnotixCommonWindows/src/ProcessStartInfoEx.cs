using System.Text;

namespace Talnotix.Common.Windows
{
    /// <summary>
    /// How ProcessLauncher starts a process.
    /// </summary>
    public class ProcessStartInfoEx
    {
        public ProcessStartInfoEx(string fileName, string arguments)
        {
            FileName = fileName;
            Arguments = arguments;
        }

        public string FileName { get; }

        public string Arguments { get; }

        public bool CreateNoWindow { get; set; }

        public bool RedirectStandardOutput { get; set; }

        public bool RedirectStandardError { get; set; }

        public Encoding StandardOutputEncoding { get; set; }

        public Encoding StandardErrorEncoding { get; set; }

        /// <summary>
        /// True to tie the process to its owner: disposing the owner's handle ends the process (and its children)
        /// if it still runs.
        /// </summary>
        public bool CreateJob { get; set; }

        public bool StartWithBelowNormalPriority { get; set; }
    }
}

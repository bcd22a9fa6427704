namespace Talnotix.Drive.Setup.Updater.UI
{
    /// <summary>
    /// Names and settings of the updater window.
    /// </summary>
    internal static class Configuration
    {
        /// <summary>
        /// The file the Launcher writes the installer's exit code to, beside both programs. The Launcher names it
        /// with its hidden string 0, whose stand-in answers "s0".
        /// </summary>
        public const string ExitCodeFileName = "s0";

        /// <summary>
        /// The two lower-case letters of the German cultures.
        /// </summary>
        public const string GermanCultureCode = "de";

        /// <summary>
        /// The power settings key (under HKEY_LOCAL_MACHINE) that holds the fast startup switch.
        /// </summary>
        public const string FastStartupRegistryKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Power";

        /// <summary>
        /// The value that is 1 while fast startup is on.
        /// </summary>
        public const string RegValHiberbootEnabled = "HiberbootEnabled";

        public static class Win32Tools
        {
            public const string ShutdownExe = "shutdown.exe";

            /// <summary>
            /// Restart at once.
            /// </summary>
            public const string ShutdownRestartCommand = "/r /t 0";
        }
    }
}

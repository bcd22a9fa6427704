using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Talnotix.Common.Windows;

namespace Talnotix.Tools.DataTransfer
{
    public partial class App
    {
        /// <summary>
        /// The Startup handler: keeps the UI dispatcher and the process's ids, takes the project folder as the key of
        /// the single-instance check (the first argument when it is a folder, as MainWindow loads it, else the
        /// program's folder), and initializes the application before the main window is created.
        /// </summary>
        private void LoginIssuer(object sender, StartupEventArgs e)
        {
            _UIDispatcher = Dispatcher;
            using (var process = Process.GetCurrentProcess())
            {
                _ProcessId = process.Id;
                _SessionId = process.SessionId;
            }
            var argument = e.Args.FirstOrDefault();
            _InstanceKey = !string.IsNullOrWhiteSpace(argument) && Directory.Exists(argument)
                ? argument
                : ProcessHelper.CurrentProcessMainModuleDirectoryPath.Value;
            Initialize(e.Args);
        }
    }
}

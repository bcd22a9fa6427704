/*
 * Runs at startup: an optional first argument sets the culture for the whole process, then a named
 * mutex decides whether this is the only running instance, and any later instance shuts down with
 * exit code 0.
 */
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Talnotix.Drive.Setup.Updater.UI
{
    public partial class App : Application
    {
        /// <summary>
        /// Only the last error the runtime keeps after the call is used, not the mutex handle. The
        /// handle is never closed, so the mutex lives until the process exits.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateMutexA", CharSet = CharSet.Ansi, BestFitMapping = false, SetLastError = true)]
        private static extern int CreateMutex(int attributes, int initialOwner, string name);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastError();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Any())
            {
                // Must be a name that CultureInfo.CreateSpecificCulture accepts; an unknown name
                // throws.
                SetUiCulture(e.Args[0]);
            }

            if (!IsSingleInstance(typeof(App).Namespace))
            {
                Shutdown(0);
            }
        }

        /// <summary>
        /// Setting the defaults as well as the current thread makes threads without a culture of
        /// their own, such as the window's polling task, use the same language.
        /// </summary>
        private static void SetUiCulture(string cultureName)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture(cultureName);
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
        }

        private static bool IsSingleInstance(string name)
        {
            // The "Global\" prefix puts the mutex in the namespace shared by all sessions. Any
            // nonzero last error counts as another instance; ERROR_ALREADY_EXISTS is the value
            // reported when the name is already taken.
            CreateMutex(0, -1, "Global\\" + name);
            return Marshal.GetLastWin32Error() == 0;
        }
    }
}

/*
 * Shows a progress window while a background task checks the exit-code file next to the executable
 * once a second. When a code appears, the task hands it to the UI thread through the dispatcher: a
 * restart code swaps the progress bar for restart buttons, and any other code hides the window,
 * shows a localized error box and closes it. Restart now starts the configured shutdown tool,
 * while restart later first warns when fast startup counts as enabled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using ExitCodes;
using Localization;
using Talnotix.Drive.Setup.Updater.UI.Properties;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls;

namespace Talnotix.Drive.Setup.Updater.UI
{
    public partial class MainWindow : Window, IComponentConnector
    {
        private readonly Storyboard AnimationStoryboard;

        private readonly ExitCodeStore exitCodeStore;

        /// <summary>
        /// Captured in the constructor; the polling task must go through it because WPF controls
        /// may only be changed on the thread that created them.
        /// </summary>
        private static Dispatcher uiDispatcher;

        public MainWindow()
        {
            InitializeComponent();
            using (Process currentProcess = Process.GetCurrentProcess())
            {
                // The exit-code file is looked up in the folder of the running executable.
                exitCodeStore = new ExitCodeStore(Path.GetDirectoryName(currentProcess.MainModule.FileName));
            }

            uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            AnimationStoryboard = Resources["Animation"] as Storyboard;
            Icon = Imaging.CreateBitmapSourceFromHIcon(UpdaterResources.TalnotixIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            titleLabel.Content = LocalizedStrings.UpdateInProgressTitle;
            messageLabel.Content = LocalizedStrings.UpdateInProgressMessage;
            restartNowButton.Content = LocalizedStrings.RestartNow;
            restartLaterButton.Content = LocalizedStrings.RestartLater;
            // The polling loop is not awaited and has no time limit; it ends only after the first
            // successful read, so the window keeps waiting if no code is ever written.
            Task.Run(async () =>
            {
                while (true)
                {
                    // The delay comes before the read, so the earliest result shows about one
                    // second after start; ConfigureAwait(false) keeps the loop off the UI thread.
                    await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                    int? exitCode = exitCodeStore.ReadExitCode();
                    if (exitCode.HasValue)
                    {
                        if (exitCodeStore.IsRestartCode(exitCode.Value))
                        {
                            // Invoke blocks until OnSuccess or OnError has run on the UI thread,
                            // including any modal box it shows.
                            uiDispatcher.Invoke(OnSuccess);
                        }
                        else
                        {
                            uiDispatcher.Invoke(() => { OnError(exitCode.Value); });
                        }

                        break;
                    }
                }
            });
        }

        private void OnSuccess()
        {
            // Slows the animation to a quarter of its speed while the restart choice is offered.
            AnimationStoryboard.SetSpeedRatio(0.25);
            progressBar.Visibility = Visibility.Hidden;
            restartButtons.Visibility = Visibility.Visible;
            titleLabel.Content = LocalizedStrings.RestartRequiredTitle;
            messageLabel.Content = LocalizedStrings.RestartRequiredMessage;
        }

        private void OnError(int exitCode)
        {
            // The window is hidden but still owns the modal box, which blocks until the user
            // dismisses it; only then does the window close.
            Visibility = Visibility.Hidden;
            MessageBox.Show(this, GetMessageTextForErrorCode(exitCode), LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            Close();
        }

        private static string GetMessageTextForErrorCode(int errorCode)
        {
            string message;
            switch (errorCode)
            {
                case 1500:
                case 1618:
                    message = LocalizedStrings.MsiErrorCode_1500_1618_Message;
                    break;
                case 1631:
                    message = LocalizedStrings.MsiErrorCode_1631_Message;
                    break;
                case 1632:
                    message = LocalizedStrings.MsiErrorCode_1632_Message;
                    break;
                case 1625:
                    message = LocalizedStrings.MsiErrorCode_1625_Message;
                    break;
                case 1601:
                case 1719:
                    message = LocalizedStrings.MsiErrorCode_1601_1719_Message;
                    break;
                case 1923:
                    message = LocalizedStrings.MsiErrorCode_1923_Message;
                    break;
                case 1730:
                    message = LocalizedStrings.MsiErrorCode_1730_Message;
                    break;
                case 1704:
                    message = LocalizedStrings.MsiErrorCode_1704_Message;
                    break;
                default:
                    message = LocalizedStrings.UpdateFailedMessage;
                    break;
            }

            // Fills {0} with the code, so 1632 gives a text ending in "Windows Installer error
            // code: 1632."
            return string.Format(message, errorCode);
        }

        /// <summary>
        /// Reads Configuration.RegValHiberbootEnabled under Configuration.FastStartupRegistryKey in
        /// HKLM: a missing key or value means disabled, and any nonzero value means enabled.
        /// </summary>
        private static bool IsFastStartupEnabled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Configuration.FastStartupRegistryKey))
                {
                    object enabled = key?.GetValue(Configuration.RegValHiberbootEnabled);
                    if (enabled != null)
                    {
                        return Convert.ToInt32(enabled) != 0;
                    }

                    return false;
                }
            }
            catch
            {
                // A failed read, including a value that does not convert to an integer, counts as
                // enabled, so the warning is shown rather than skipped.
                return true;
            }
        }

        private void TitlePanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
                e.Handled = true;
            }
        }

        private void RestartNowButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts the shutdown tool from Configuration with its restart arguments and no
            // console window, then closes without waiting for it.
            Process.Start(new ProcessStartInfo(Configuration.Win32Tools.ShutdownExe, Configuration.Win32Tools.ShutdownRestartCommand)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
            Close();
        }

        private void RestartLaterButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsFastStartupEnabled())
            {
                MessageBox.Show(this, LocalizedStrings.RestartRequiredOnFastStartupMessage, LocalizedStrings.Warning, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The storyboard is null when the Animation resource is not a Storyboard, since the
            // cast uses as; the start is then skipped.
            AnimationStoryboard?.Begin();
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Talnotix.Common.ApiProfile.Model;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Properties;
using Talnotix.Tools.DataTransfer.ViewModel;

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// Default implementation of the IDialogService interface.
    /// </summary>
    internal class DialogService : IDialogService
    {
        /// <summary>
        /// The UI thread dispatcher to enable dialogs to be launched.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Prevents multiple simultaneous calls to the problems window.
        /// </summary>
        private bool _isProblemWindowOpen;

        /// <summary>
        /// Constructor
        /// </summary>
        public DialogService(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Show the specified message.
        /// </summary>
        /// <param name="owner">The optional owner window for the message.</param>
        /// <param name="text">The text inside the message body.</param>
        /// <param name="caption">The message caption.</param>
        /// <param name="buttons">The action buttons to show.</param>
        /// <param name="icon">The icon to show.</param>
        public MessageBoxResult ShowMessage(Window owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            // An owned message box is shown directly on the calling thread, so a caller passing an
            // owner must already be on the owner's thread. Without an owner, the call is
            // marshalled to the UI dispatcher and blocks until the user answers.
            return owner != null ? MessageBox.Show(owner, text, caption, buttons, icon) :
                                   _dispatcher.Invoke(() => MessageBox.Show(text, caption, buttons, icon));
        }

        /// <summary>
        /// Show the message for the given exception.
        /// </summary>
        /// <param name="owner">The optional owner window for the message.</param>
        /// <param name="exception">The exception to obtain the message from.</param>
        public void ShowMessageForException(Window owner, Exception exception)
        {
            // Only the exception's Message is shown, under the localised error caption.
            ShowMessage(owner, exception.Message, LR.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Show the file browsing dialog.
        /// </summary>
        /// <param name="owner">The optional owner window for the message.</param>
        /// <param name="title">The dialog title.</param>
        /// <param name="defaultExtension">The default extension.</param>
        /// <param name="filter">The filter e.g. "CSV (Comma delimited list) (*.csv)|*.csv"</param>
        /// <returns>The file name including the path.</returns>
        public string BrowserForFile(Window owner, string title, string defaultExtension, string filter)
        {
            // CheckFileExists and ValidateNames restrict the result to an existing file with a
            // valid name, so callers receive either a real path or null.
            OpenFileDialog ofd = new OpenFileDialog { InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer), DefaultExt = defaultExtension, Filter = filter, Title = title, ValidateNames = true, CheckFileExists = true };

            // ShowDialog returns a nullable bool; only an explicit true counts as a choice, so
            // both cancel and null give null.
            return ofd.ShowDialog(owner) == true ? ofd.FileName : null;
        }

        /// <summary>
        /// Show the processing dialog.
        /// </summary>
        /// <param name="message">The message shown while processing.</param>
        /// <param name="processingAction">The action to run once the window is shown.</param>
        public bool? ShowProcessingDialog(string message, Action processingAction)
        {
            ProcessingWindow pw = new ProcessingWindow(message, processingAction);

            // Runs on the calling thread and blocks until the window closes; the result is
            // whatever DialogResult the window set.
            return pw.ShowDialog();
        }

        /// <summary>
        /// Show the SSO login dialog.
        /// </summary>
        /// <param name="ssoLoginUrl">The address of the sign-in page.</param>
        /// <param name="proxyUserName">The proxy user name.</param>
        /// <param name="proxyPassword">The proxy password.</param>
        /// <param name="forceWebBasedSso">Whether to log in through the web page only.</param>
        public LoginCredentials ShowSsoLoginDialog(string ssoLoginUrl, string proxyUserName, string proxyPassword, bool forceWebBasedSso)
        {
            SsoLoginWindow slw = new SsoLoginWindow(ssoLoginUrl, proxyUserName, proxyPassword, forceWebBasedSso);

            // Credentials are read only when the dialog closes with true; cancel or close gives
            // null, so callers must handle a null result.
            return slw.ShowDialog() == true ? slw.SsoLoginCredentials : null;
        }

        /// <summary>
        /// Show the problem window.
        /// </summary>
        /// <param name="owner">The problem window owner.</param>
        /// <param name="problems">The problems to show.</param>
        public void ShowSourceProblemDialog(Window owner, ObservableCollection<ProblemItemViewModel> problems)
        {
            // Modal dialogs pump messages, so a second call can arrive while the first window is
            // still showing; this flag makes such a call return at once instead of stacking
            // another problem window.
            if (_isProblemWindowOpen)
                return;

            _isProblemWindowOpen = true;

            try
            {
                ProblemWindow pw = new ProblemWindow(owner, new ProblemViewModel(problems));
                
                pw.ShowDialog();
            }
            finally
            {
                // Cleared in finally so that an exception while building or showing the window
                // does not leave the flag set and block every later call.
                _isProblemWindowOpen = false;
            }
        }
    }
}

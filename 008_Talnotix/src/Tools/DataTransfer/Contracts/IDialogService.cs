/*
 * Puts every dialog a view model needs behind one interface: message boxes, exception reports, a
 * file picker, a processing dialog that runs an action, an SSO login dialog and a list of source
 * problems. Window owner parameters let each dialog be parented to a given window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Talnotix.Common.ApiProfile.Model;
using Talnotix.Drive.UI.Contracts.Model;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.ViewModel;

namespace Talnotix.Tools.DataTransfer.Contracts
{
    public interface IDialogService
    {
        MessageBoxResult ShowMessage(Window owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage icon);
        void ShowMessageForException(Window owner, Exception exception);
        string BrowserForFile(Window owner, string caption, string defaultExtension, string extensionFilters);
        bool? ShowProcessingDialog(string message, Action processingAction);
        /// <summary>
        /// The proxy credentials are passed in with the SSO URL, and the result is a
        /// LoginCredentials object.
        /// </summary>
        LoginCredentials ShowSsoLoginDialog(string ssoLoginUrl, string proxyUserName, string proxyPassword, bool forceWebBasedSso);
        void ShowSourceProblemDialog(Window owner, ObservableCollection<ProblemItemViewModel> problems);
    }
}

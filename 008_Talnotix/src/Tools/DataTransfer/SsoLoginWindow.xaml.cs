using Talnotix.Common.ApiProfile.Model;
using Talnotix.Drive.UI.Controls;
using Talnotix.Common.Log;
using Talnotix.Common.Utilities;
using Talnotix.Common.Windows;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Properties;
using Microsoft;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// Interaction logic for SsoLoginWindow.xaml
    /// </summary>
    public partial class SsoLoginWindow
    {
        /// <summary>
        /// AppLogger
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1311:StaticReadonlyFieldsMustBeginWithUpperCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        private static readonly ILog logger;
        private LoginCredentials ssoLoginCredentials;
        private readonly string ssoLoginUrl;
        private readonly SsoWebBrowser ssoLogin;
        private static FileVersionInfo versionInfo;

        /// <summary>
        /// Gets the SSO login credentials
        /// </summary>
        public LoginCredentials SsoLoginCredentials
        {
            get
            {
                return ssoLoginCredentials;
            }

            private set
            {
                ssoLoginCredentials = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the SsoLoginWindow class.
        /// </summary>
        /// <param name="ssoLoginUrl">The URL of the SSO Login Endpoint</param>
        /// <param name="proxyUserName">The proxy web server username</param>
        /// <param name="proxyPassword">The proxy web server password</param>
        /// <param name="forceWebBasedSso">Do NOT use local SSO emulation.</param>
        public SsoLoginWindow(string ssoLoginUrl, string proxyUserName, string proxyPassword, bool forceWebBasedSso)
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            this.ssoLoginUrl = ssoLoginUrl;
            InitializeComponent();
            var collection = loginGrid.Children;

            // The message holder starts from its default value and is filled with the five
            // localized texts before it is handed to the serializer.
            WebBrowserMessages messages = default(WebBrowserMessages);
            messages.SetCertificateError(Talnotix.Tools.DataTransfer.Properties.LR.SsoCertificateError);
            messages.SetConnectionFailed(Talnotix.Tools.DataTransfer.Properties.LR.SsoConnectionFailed);
            messages.SetLoadingLabel(Talnotix.Tools.DataTransfer.Properties.LR.SsoLoadingLabel);
            messages.SetLoginErrorFormat(Talnotix.Tools.DataTransfer.Properties.LR.SsoLoginErrorFormatString);
            messages.SetPageNotFound(Talnotix.Tools.DataTransfer.Properties.LR.SsoPageNotFound);
            ssoLogin = new SsoWebBrowser(
                collection,
                messages,
                Talnotix.Tools.DataTransfer.Properties.LR.Login_SsoLoginFailed,
                App.UserAgent,
                forceWebBasedSso,
                false)
            {
                ProxyUserName = proxyUserName,
                ProxyPassword = proxyPassword,
            };

            // Both callbacks are registered in the constructor, before the Loaded event starts
            // navigation in OnWindowLoaded, so no result can arrive without a handler.
            ssoLogin.AddCompletedHandler(
                new SsoWebBrowser.CompletedEventHandler(OnLoginCompleted));
            ssoLogin.AddSucceededHandler(
                new SsoWebBrowser.SucceededEventHandler(OnLoginSucceeded));
            Icon = Talnotix.Tools.DataTransfer.Properties.LR.TalnotixIcon.ToImageSource();
        }

        /// <summary>
        /// Gets the user agent to use to communicate with the web service
        /// </summary>
        public static string UserAgent
        {
            get { return UserAgentHelper.GenerateDataTransferUserAgent(VersionInfo.FileMajorPart, VersionInfo.FileMinorPart, AssemblyHelper.GetFullVersionString()); }
        }

        /// <summary>
        /// Gets the Data Transfer assembly's version information.
        /// </summary>
        public static FileVersionInfo VersionInfo
        {
            // The version info is read from disk only once and then cached in a static field; a
            // concurrent first call may read it twice, which is harmless.
            get { return versionInfo ?? (versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)); }
        }

        /// <summary>
        /// Callback on window starting to load
        /// </summary>
        /// <param name="sender">The parameter is not used</param>
        /// <param name="e">The parameter is not used</param>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Navigation to the login URL waits for Loaded, so the browser host inside loginGrid
            // is already part of a visible window.
            ssoLogin.Navigate(ssoLoginUrl);
            // Brings the login window to the front once loading starts.
            Activate();
        }

        /// <summary>
        /// Callback on window closing.
        /// </summary>
        /// <param name="sender">The parameter is not used</param>
        /// <param name="e">The parameter is not used</param>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            try
            {
                // The null check covers the case where the constructor failed before ssoLogin was
                // assigned.
                ssoLogin?.Dispose();
            }
            catch (Exception exception)
            {
                // A failure while disposing is logged and swallowed, so closing the window never
                // throws.
                logger.Error(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(120), exception);
            }
        }

        /// <summary>
        /// Initializes static members of the SsoLoginWindow class.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1648:InheritDocMustBeUsedWithInheritingClass", Justification = "Reviewed. Suppression is OK here.")]
        static SsoLoginWindow()
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            logger = Logger.Get();
        }

        /// <summary>
        /// The callback from login completion
        /// </summary>
        /// <param name="sender">The parameter is not used</param>
        /// <param name="result">The login result</param>
        private void OnLoginCompleted(object sender, WebBrowserFailedEventArgs result)
        {
            if (result.GetMode() == ConnectionModes.Failed || result.GetMode() == ConnectionModes.Error)
            {
                // A null text from the result falls back to the generic connection-failed message,
                // so the dialog never shows an empty message.
                var message = result.GetMessage() ?? Talnotix.Tools.DataTransfer.Properties.LR.SsoConnectionFailed;
                // The error dialog is modal and owned by this window, so Close below waits until
                // the user dismisses it.
                App.Container.GetInstance<IDialogService>().ShowMessage(this, message, Talnotix.Tools.DataTransfer.Properties.LR.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }

            // The window closes on every completion result, including success, but DialogResult
            // stays unset here and reads as false to the caller unless the success callback
            // already set it to true.
            Close();
        }

        /// <summary>
        /// Callback on log-in success event.
        /// </summary>
        /// <param name="sender">The parameter is not used</param>
        /// <param name="result">The SSO login credentials</param>
        private void OnLoginSucceeded(object sender, SsoLoginSucceededEventArgs result)
        {
            // Credentials are stored before DialogResult is set, so a caller that checks for a
            // true dialog result can rely on this property being filled.
            SsoLoginCredentials = new LoginCredentials
            {
                LoginId = result.GetCredentials().LoginId,
                LastSessionAccessKeyId = result.GetCredentials().GetAccessKeyId(),
                LastSessionSecretAccessKey = result.GetCredentials().GetSecretAccessKey(),
            };

            // Setting DialogResult on a window shown with ShowDialog closes it already, and the
            // Close that follows has no further effect.
            DialogResult = true;
            Close();
        }
    }
}

using System.Windows.Controls;
using Talnotix.Drive.UI.Controls;
using System.Web;

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// The single sign-on controller over the embedded browser. The identity provider ends the login by sending the
    /// browser to a page whose query holds <c>loginId</c>, <c>accessKeyId</c> and <c>secretAccessKey</c> (success)
    /// or <c>error</c> (failure). Success raises the success handlers; a failure, and every navigation error the
    /// browser reports, raises the completion handlers.
    /// </summary>
    internal class SsoWebBrowser : WebBrowserHost
    {
        public delegate void CompletedEventHandler(object sender, WebBrowserFailedEventArgs e);

        public delegate void SucceededEventHandler(object sender, SsoLoginSucceededEventArgs e);

        private readonly string m_LoginFailedMessage;
        private CompletedEventHandler m_Completed;
        private SucceededEventHandler m_Succeeded;

        /// <param name="forceWebBasedSso">Log in through the web page only. This tool has no local sign-on, so the
        /// login always goes through the page.</param>
        public SsoWebBrowser(UIElementCollection host, WebBrowserMessages messages, string loginFailedMessage, string userAgent,
            bool forceWebBasedSso, bool allowScheme)
            : base(host, messages, userAgent, true, true, "SSO login", allowScheme)
        {
            m_LoginFailedMessage = loginFailedMessage;
            AddLoadCompletedHandler(OnPageLoaded);
            AddFailedHandler((sender, e) => m_Completed?.Invoke(this, e));
        }

        /// <summary>
        /// Adds a handler of the login's end without success.
        /// </summary>
        public void AddCompletedHandler(CompletedEventHandler handler)
        {
            m_Completed += handler;
        }

        /// <summary>
        /// Adds a handler of the successful login.
        /// </summary>
        public void AddSucceededHandler(SucceededEventHandler handler)
        {
            m_Succeeded += handler;
        }

        private void OnPageLoaded(object sender, WebBrowserLoadCompletedEventArgs e)
        {
            var query = HttpUtility.ParseQueryString(e.GetUrl().Query);
            if (query["accessKeyId"] != null && query["secretAccessKey"] != null)
            {
                m_Succeeded?.Invoke(this, new SsoLoginSucceededEventArgs(query["loginId"], query["accessKeyId"], query["secretAccessKey"]));
            }
            else if (query["error"] != null)
            {
                m_Completed?.Invoke(this, new WebBrowserFailedEventArgs(ConnectionModes.Failed, m_LoginFailedMessage));
            }
        }
    }
}

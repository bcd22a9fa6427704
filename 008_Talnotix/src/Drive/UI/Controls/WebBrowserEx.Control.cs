/*
 * Extends the WebBrowser control in three ways. Static wrappers pass process-wide options and
 * cookies to WinInet, and each throws with the Win32 error as its inner exception when the call
 * fails. A custom site answers QueryService with an IAuthenticate implementation only if the
 * control was built with requestProxyAuthentication, and that implementation supplies
 * ProxyUserName and ProxyPassword. CreateSink connects a DWebBrowserEvents2 sink that reports
 * failed navigations through the NavigateError event, and DetachSink disconnects it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Talnotix.Tools.DataTransfer.Pools;

namespace Talnotix.Drive.UI.Controls
{
    [ExcludeFromCodeCoverage]
    internal class WebBrowserEx : WebBrowser
    {
        #region Native Methods

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int UrlMkSetSessionOption(
            int dwOption, string pBuffer, int dwBufferLength, int dwReserved);
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption,
            ref int lpBuffer, int dwBufferLength);
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetCookieEx(string lpszURL, string lpszCookieName,
            string lpszCookieData, int dwFlags, int dwReserved);
        public static void SuppressCookiePersist()
        {
            // On failure the last Win32 error is converted to an HRESULT and then to an exception,
            // which becomes the inner exception so the native cause is kept.
            if (!SetOption(81, 3))
            {
                throw new Exception(DescriptorConfiguration.SelectConsumer(15530), Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()));
            }
        }
        public static void EndBrowserSession()
        {
            if (!SetOption(42, 0))
            {
                throw new Exception(DescriptorConfiguration.SelectConsumer(15598), Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()));
            }
        }
        private static bool SetOption(int option, int value)
        {
            // A zero internet handle applies the option to the whole process rather than to one
            // connection, and the value goes by reference with a length of 4, the size of an int.
            return InternetSetOption(IntPtr.Zero, option, ref value, 4);
        }
        public static void SetCookie(string url, string cookieData, bool httpOnly = true)
        {
            // The cookie name is passed as null, so cookieData holds the whole cookie, and
            // httpOnly only chooses between flag 8192 and no flags.
            if (!InternetSetCookieEx(url, null, cookieData, httpOnly ? 8192 : 0, 0))
            {
                throw new Exception(DescriptorConfiguration.SelectConsumer(15666), Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()));
            }
        }

        #endregion

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string UserAgent
        {
            get
            {
                return userAgent;
            }
            set
            {
                // The field is assigned before the native call, so a failing call still leaves the
                // getter returning the new value. A null value is stored but never sent, which
                // leaves the session's agent unchanged.
                userAgent = value;
                // The length passed is the string's character count, and any nonzero HRESULT
                // counts as failure.
                if (value != null && UrlMkSetSessionOption(268435457, userAgent, userAgent.Length, 0) != 0)
                {
                    throw new Exception(DescriptorConfiguration.SelectConsumer(15728), Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()));
                }
            }
        }

        /// <summary>
        /// Fixed by the constructor and read by ProxyAuthenticationSite.QueryService each time it
        /// is asked for a service.
        /// </summary>
        internal bool RequestProxyAuthentication
        {
            get
            {
                return requestProxyAuthentication;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ProxyUserName { get => proxyUserName; set => proxyUserName = value; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ProxyPassword { get => proxyPassword; set => proxyPassword = value; }

        public WebBrowserEx(bool requestProxyAuthentication)
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            this.requestProxyAuthentication = requestProxyAuthentication;
            // The flag is already stored when this first navigation starts, so any authentication
            // it triggers sees the final value.
            Navigate(DescriptorConfiguration.SelectConsumer(14974));
        }

        private string userAgent;

        private readonly bool requestProxyAuthentication;
        private string proxyUserName;
        private string proxyPassword;

        #region Events

        /// <summary>
        /// Returned when the sink is connected and kept so DetachSink can disconnect it.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;
        private NavigateErrorEventSink eventSink;

        public void HandleNavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
        {
            // The casts throw if the native arguments have other types. Because cancel is copied
            // by value, a handler that changes e.Cancel does not change the ref argument.
            OnNavigateError(new WebBrowserNavigateErrorEventArgs((string)url, (string)frame, (int)statusCode, cancel));
        }

        protected override WebBrowserSiteBase CreateWebBrowserSiteBase()
        {
            // The WebBrowser host uses this site, which is what lets QueryService hand out
            // IAuthenticate.
            return new ProxyAuthenticationSite(this);
        }


        /// <summary>
        /// Create a sink to listen for events from the ActiveX control's connection point.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void CreateSink()
        {
            // The base sink is created first, then this sink is attached to ActiveXInstance for
            // DWebBrowserEvents2.
            base.CreateSink();
            eventSink = new NavigateErrorEventSink(this);
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, eventSink, typeof(DWebBrowserEvents2));
        }

        /// <summary>
        /// Detach the sink that is listening for events from the ActiveX control's connection point.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void DetachSink()
        {
            // The null check lets DetachSink run when no sink was connected, and clearing the
            // cookie makes a second call do nothing.
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        private sealed class ProxyAuthenticationSite : WebBrowserSite, IAuthenticate, Talnotix.Drive.UI.Controls.IServiceProvider
        {
            private readonly Guid authenticateGuid;
            public ProxyAuthenticationSite(WebBrowserEx browser)
                : base(browser)
            {
                Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
                // The Guid constructor throws if the returned string is not in a valid Guid
                // format.
                authenticateGuid = new Guid(DescriptorConfiguration.SelectConsumer(21022));
                host = browser;
            }

            /// <summary>
            /// Each credential is copied into COM task memory only if non-empty, otherwise its
            /// pointer is left as passed in. This method never frees that memory, and it always
            /// returns 0.
            /// </summary>
            public int Authenticate(ref IntPtr phwnd, ref IntPtr pszUsername, ref IntPtr pszPassword)
            {
                if (!string.IsNullOrEmpty(host.ProxyUserName))
                {
                    pszUsername = Marshal.StringToCoTaskMemAuto(host.ProxyUserName);
                }
                if (!string.IsNullOrEmpty(host.ProxyPassword))
                {
                    pszPassword = Marshal.StringToCoTaskMemAuto(host.ProxyPassword);
                }
                return 0;
            }

            public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
            {
                // Both the service id and the interface id must equal the same Guid, and the
                // constructor flag must be set.
                if (host.RequestProxyAuthentication && guidService.CompareTo(authenticateGuid) == 0 && riid.CompareTo(authenticateGuid) == 0)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(this, typeof(IAuthenticate));
                    return 0;
                }
                else
                {
                    ppvObject = IntPtr.Zero;
                    // No interface is returned, so the caller gets a zero pointer and this failure
                    // HRESULT.
                    return unchecked((int)0x800C0011);
                }
            }

            private readonly WebBrowserEx host;
        }

        private class NavigateErrorEventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            public NavigateErrorEventSink(WebBrowserEx browser)
            {
                Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
                host = browser;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // Does the same conversion as HandleNavigateError, so a handler's change to Cancel
                // is not written back here either.
                host.OnNavigateError(new WebBrowserNavigateErrorEventArgs((string) url,
                                                                            (string) frame,
                                                                            (int) statusCode,
                                                                            cancel));
            }

            private readonly WebBrowserEx host;
        }

        public event WebBrowserNavigateErrorEventHandler NavigateError;
        #endregion Events

        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            // Does nothing when no handler is subscribed, and subclasses can override it to act
            // before or instead of raising the event.
            NavigateError?.Invoke(this, e);
        }

    }
}

/*
 * Declares COM interop interfaces (IAuthenticate and IServiceProvider) with the IUnknown layout,
 * an interface through which embedded-browser script can reach its owner window and close it, and
 * a delegate type for navigation-error events. Inside this namespace, the local IServiceProvider
 * is chosen over System.IServiceProvider even though System is imported.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using WebBrowser = System.Windows.Controls.WebBrowser;

namespace Talnotix.Drive.UI.Controls
{


    /// <summary>
    /// COM interface for authentication with given credentials.
    /// </summary>
    [ComImport]
    [Guid("79EAC9D0-BAF9-11CE-8C82-00AA004BA90B")]
    [ComVisible(false)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAuthenticate
    {
        /// <summary>
        /// PreserveSig hands the COM result code back as an int instead of turning a failure code
        /// into an exception, so callers must check the returned value.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Authenticate(
            ref IntPtr phwnd,
            ref IntPtr pszUsername,
            ref IntPtr pszPassword);
    }

    public interface IEmbeddedWebBrowserJsHandler
    {
        /// <summary>
        /// Gets or sets the Owner.
        /// </summary>
        Window Owner { get; set; }

        void CloseWindow();
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
    [ComVisible(false)]
    public interface IServiceProvider
    {
        /// <summary>
        /// Like Authenticate, this returns the raw result code; ppvObject carries the requested
        /// interface pointer out.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int QueryService(
            ref Guid guidService,
            ref Guid riid,
            out IntPtr ppvObject);
    }

    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);
}

/*
 * Carries the URL, frame, status code and cancel flag of a failed navigation from WebBrowserEx to
 * NavigateError handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Talnotix.Drive.UI.Controls
{
    [ExcludeFromCodeCoverage]
    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel)
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            Url = url;
            Frame = frame;
            StatusCode = statusCode;
            Cancel = cancel;
        }

        public string Url { get => url; set => url = value; }
        public string Frame { get => frame; set => frame = value; }
        public int StatusCode { get => statusCode; set => statusCode = value; }
        /// <summary>
        /// Set from the native cancel argument at construction, but WebBrowserEx does not copy a
        /// changed value back to that argument.
        /// </summary>
        public bool Cancel { get => cancel; set => cancel = value; }

        private string url;

        private string frame;

        private int statusCode;

        private bool cancel;
    }
}

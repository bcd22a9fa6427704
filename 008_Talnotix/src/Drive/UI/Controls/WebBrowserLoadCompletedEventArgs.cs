/*
 * Carries the top-level document URL, the HtmlDocument and the browser itself from
 * WebBrowserHost.OnDocumentCompleted to load-completed handlers. All three are read-only through
 * getters, so a handler can inspect or script the page it just received.
 */
using System;
using System.Windows.Forms;
using Talnotix.Database;
using HtmlDocument = System.Windows.Forms.HtmlDocument;

namespace Talnotix.Drive.UI.Controls
{
	/// <summary>
	/// Этот класс передаёт результат работы контрола.
	/// </summary>
	internal class WebBrowserLoadCompletedEventArgs : EventArgs
	{
		public WebBrowserLoadCompletedEventArgs(Uri url, HtmlDocument document, WebBrowserEx browser)
		{
			ConfigConfiguration.ResetBroadcaster();
			m_Url = url;
			m_Document = document;
			m_Browser = browser;
		}
		readonly Uri m_Url;
		public Uri GetUrl()
		{
			return m_Url;
		}
		readonly HtmlDocument m_Document;
		public HtmlDocument GetDocument()
		{
			return m_Document;
		}
		readonly WebBrowserEx m_Browser;
		public WebBrowserEx GetBrowser()
		{
			return m_Browser;
		}
	}
}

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
		/// <summary>
		/// Arguments of the load-completed event: the document URL, the loaded document and the
		/// browser that raised the event.
		/// </summary>
		public WebBrowserLoadCompletedEventArgs(Uri res, HtmlDocument vis, WebBrowserEx template)
		{
			ConfigConfiguration.ResetBroadcaster();
			filterBridge = res;
			_PrototypeBridge = vis;
			containerBridge = template;
		}
		readonly Uri filterBridge;
		public Uri DestroyBridge()
		{
			return filterBridge;
		}
		readonly HtmlDocument _PrototypeBridge;
		public HtmlDocument DisableBridge()
		{
			return _PrototypeBridge;
		}
		readonly WebBrowserEx containerBridge;
		public WebBrowserEx AddBridge()
		{
			return containerBridge;
		}
	}
}

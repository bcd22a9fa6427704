using System;
using System.Windows.Forms;
using Talnotix.Database;
using Talnotix.Tools.DataTransfer.Mocks;
using HtmlDocument = System.Windows.Forms.HtmlDocument;

namespace Talnotix.Containers
{
	/// <summary>
	/// Этот класс передаёт результат работы контрола.
	/// </summary>
	internal class EventSingletonContainer : EventArgs
	{
		/// <summary>
		/// Arguments of the load-completed event: the document URL, the loaded document and the
		/// browser that raised the event.
		/// </summary>
		public EventSingletonContainer(Uri res, HtmlDocument vis, ThreadAccountMock template)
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
		readonly ThreadAccountMock containerBridge;
		public ThreadAccountMock AddBridge()
		{
			return containerBridge;
		}
	}
}

namespace Talnotix.Drive.UI.Controls
{
	///< summary>
	/// Просто структура обучения.
	///< /summary>
	internal struct WebBrowserMessages
	{
		string m_EventBridge;
		public string SearchBridge()
		{
			return m_EventBridge;
		}
		public void AssetBridge(string value)
		{
			m_EventBridge = value;
		}
		string identifierBridge;
		/// <summary>
		/// Used as a string.Format template with the status code as argument {0}; a null template
		/// makes the format call throw.
		/// </summary>
		public string GetBridge()
		{
			return identifierBridge;
		}
		public void PatchBridge(string config)
		{
			identifierBridge = config;
		}
		string m_FacadeBridge;
		public string RegisterBridge()
		{
			return m_FacadeBridge;
		}
		public void RemoveBridge(string instance)
		{
			m_FacadeBridge = instance;
		}
		string classBridge;
		public string CallBridge()
		{
			return classBridge;
		}
		public void LogoutBridge(string value)
		{
			classBridge = value;
		}
		string m_ReaderBridge;
		public string ReflectBridge()
		{
			return m_ReaderBridge;
		}
		public void PushBridge(string first)
		{
			m_ReaderBridge = first;
		}
	}
}

/*
 * Holds the five display strings WebBrowserHost uses: the loading label, a format template filled
 * with a status code, and texts for connection failure, a missing page and certificate errors. As
 * a struct it is copied into the host's readonly field, so setter calls on the caller's copy
 * afterwards do not reach the host. Unset texts stay null.
 */
namespace Talnotix.Drive.UI.Controls
{
	///< summary>
	/// Просто структура обучения.
	///< /summary>
	internal struct WebBrowserMessages
	{
		string m_LoadingLabel;
		public string GetLoadingLabel()
		{
			return m_LoadingLabel;
		}
		public void SetLoadingLabel(string value)
		{
			m_LoadingLabel = value;
		}
		string m_LoginErrorFormat;
		public string GetLoginErrorFormat()
		{
			return m_LoginErrorFormat;
		}
		public void SetLoginErrorFormat(string value)
		{
			m_LoginErrorFormat = value;
		}
		string m_ConnectionFailed;
		public string GetConnectionFailed()
		{
			return m_ConnectionFailed;
		}
		public void SetConnectionFailed(string value)
		{
			m_ConnectionFailed = value;
		}
		string m_PageNotFound;
		public string GetPageNotFound()
		{
			return m_PageNotFound;
		}
		public void SetPageNotFound(string value)
		{
			m_PageNotFound = value;
		}
		string m_CertificateError;
		public string GetCertificateError()
		{
			return m_CertificateError;
		}
		public void SetCertificateError(string value)
		{
			m_CertificateError = value;
		}
	}
}

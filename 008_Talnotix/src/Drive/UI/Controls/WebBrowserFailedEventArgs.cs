using System;
using System.Diagnostics.CodeAnalysis;

namespace Talnotix.Drive.UI.Controls
{
    /// <summary>
    /// Аргументы события ошибки загрузки страницы.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class WebBrowserFailedEventArgs : EventArgs
    {
        #region Members

        private readonly ConnectionModes m_Mode;
        public ConnectionModes GetMode()
        {
            return m_Mode;
        }
        private readonly string m_Message;
        public string GetMessage()
        {
            return m_Message;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// ivk defaults to null; the Unauthorized event always passes null, while Offline and Error
        /// pass text from WebBrowserMessages that may itself be null.
        /// </summary>
        public WebBrowserFailedEventArgs(ConnectionModes mode, string message = null)
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            m_Mode = mode;
            m_Message = message;
        }
        #endregion
    }


}

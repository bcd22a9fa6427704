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

        private readonly ConnectionModes configBridge;
        public ConnectionModes PublishBridge()
        {
            return configBridge;
        }
        private readonly string _CollectionBridge;
        public string InterruptBridge()
        {
            return _CollectionBridge;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// ivk defaults to null; the Unauthorized event always passes null, while Offline and Error
        /// pass text from WebBrowserMessages that may itself be null.
        /// </summary>
        public WebBrowserFailedEventArgs(ConnectionModes setup, string ivk = null)
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            configBridge = setup;
            _CollectionBridge = ivk;
        }
        #endregion
    }


}

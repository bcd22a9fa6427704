using System;
using System.Diagnostics.CodeAnalysis;
using Talnotix.Collections;

namespace Talnotix.Tools.DataTransfer.Watchers
{
    /// <summary>
    /// Аргументы события ошибки загрузки страницы.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class BaseBridge : EventArgs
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
        /// pass text from MockBridge that may itself be null.
        /// </summary>
        public BaseBridge(ConnectionModes setup, string ivk = null)
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            configBridge = setup;
            _CollectionBridge = ivk;
        }
        #endregion
    }


}

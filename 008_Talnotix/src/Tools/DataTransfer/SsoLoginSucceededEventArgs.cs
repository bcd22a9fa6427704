using System;

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// The result of a successful single sign-on: the login id and the keys of the new session.
    /// </summary>
    internal class SsoLoginSucceededEventArgs : EventArgs
    {
        private readonly SessionCredentials m_Credentials;

        public SsoLoginSucceededEventArgs(string loginId, string accessKeyId, string secretAccessKey)
        {
            m_Credentials = new SessionCredentials(loginId, accessKeyId, secretAccessKey);
        }

        /// <summary>
        /// The credentials the identity provider handed back.
        /// </summary>
        public SessionCredentials GetCredentials()
        {
            return m_Credentials;
        }

        internal class SessionCredentials
        {
            private readonly string m_AccessKeyId;
            private readonly string m_SecretAccessKey;

            public SessionCredentials(string loginId, string accessKeyId, string secretAccessKey)
            {
                LoginId = loginId;
                m_AccessKeyId = accessKeyId;
                m_SecretAccessKey = secretAccessKey;
            }

            public string LoginId { get; }

            /// <summary>
            /// The access key id of the session.
            /// </summary>
            public string GetAccessKeyId()
            {
                return m_AccessKeyId;
            }

            /// <summary>
            /// The secret access key of the session.
            /// </summary>
            public string GetSecretAccessKey()
            {
                return m_SecretAccessKey;
            }
        }
    }
}

using System;

namespace Talnotix.Common.WebApi.Client
{
    /// <summary>
    /// Where an <see cref="ApiClient"/> connects and with which keys, proxy and user agent.
    /// </summary>
    public sealed class ApiCredentials
    {
        public ApiCredentials()
        {
        }

        /// <param name="proxyUrl">The proxy's address; null or empty for a direct connection.</param>
        public ApiCredentials(string endpointUrl, string accessKeyId, string secretAccessKey, string proxyUrl, string proxyUserName,
            string proxyPassword, string userAgent)
        {
            EndpointUrl = endpointUrl;
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
            ProxyUrl = string.IsNullOrEmpty(proxyUrl) ? null : new Uri(proxyUrl);
            ProxyUserName = proxyUserName;
            ProxyPassword = proxyPassword;
            UserAgent = userAgent;
        }

        public string EndpointUrl { get; set; }

        public string AccessKeyId { get; set; }

        public string SecretAccessKey { get; set; }

        public Uri ProxyUrl { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }

        public string UserAgent { get; set; }
    }
}

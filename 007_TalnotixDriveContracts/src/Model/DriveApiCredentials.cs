/*
 * Serializable holder of the credentials and proxy settings for the drive web API, plus the login
 * and user ids they belong to. ToApiCredentials and FromApiCredentials convert to and from the
 * common ApiCredentials type.
 */
using System;
using Talnotix.Common.WebApi.Client;

namespace Talnotix.Drive.Contracts.Model
{
    [Serializable]
    public sealed class DriveApiCredentials
    {
        public string LoginId { get; set; }
        public string UserId { get; set; }
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string EndpointUrl { get; set; }
        public Uri ProxyUrl { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public string UserAgent { get; set; }

        /// <summary>
        /// Copies the seven connection fields; LoginId and UserId are dropped, so a round trip
        /// through ApiCredentials needs them supplied again.
        /// </summary>
        public ApiCredentials ToApiCredentials() =>
            new ApiCredentials
            {
                EndpointUrl = EndpointUrl,
                AccessKeyId = AccessKeyId,
                SecretAccessKey = SecretAccessKey,
                ProxyUrl = ProxyUrl,
                ProxyUserName = ProxyUserName,
                ProxyPassword = ProxyPassword,
                UserAgent = UserAgent,
            };

        /// <summary>
        /// apiCredentials must not be null, because every field is read from it; the ids come from
        /// the separate arguments.
        /// </summary>
        public static DriveApiCredentials FromApiCredentials(string loginId, string userId, ApiCredentials apiCredentials) =>
            new DriveApiCredentials
            {
                LoginId = loginId,
                UserId = userId,
                EndpointUrl = apiCredentials.EndpointUrl,
                AccessKeyId = apiCredentials.AccessKeyId,
                SecretAccessKey = apiCredentials.SecretAccessKey,
                ProxyUrl = apiCredentials.ProxyUrl,
                ProxyUserName = apiCredentials.ProxyUserName,
                ProxyPassword = apiCredentials.ProxyPassword,
                UserAgent = apiCredentials.UserAgent,
            };
    }
}

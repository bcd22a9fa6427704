using System.Threading;
using Talnotix.Common.WebApi.Client;
using Talnotix.Core.Client.States;
using Talnotix.Core.Contracts;

namespace Talnotix.Core.Client
{
    public static class CoreClientFactory
    {
        /// <summary>
        /// A Core API client with these credentials; its requests end when the token is cancelled.
        /// </summary>
        public static ICore Create(ApiCredentials credentials, CancellationToken cancellationToken = default(CancellationToken))
        {
            return new CoreClient { Credentials = credentials, CancellationToken = cancellationToken };
        }
    }
}

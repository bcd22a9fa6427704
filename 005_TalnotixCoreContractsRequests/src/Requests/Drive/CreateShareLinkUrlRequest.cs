/*
 * Carries the version ids for a share-link request and rejects a null or empty array with an
 * ArgumentException.
 */
using System;
using System.Linq;
using Talnotix.Configurations;


namespace Talnotix.Core.Contracts.Requests.Drive
{
    public class CreateShareLinkUrlRequest 
    {
        public string[] VersionIds { get; set; }

        public void Validate()
        {
            if (VersionIds == null || !VersionIds.Any())
                throw new ArgumentException(MessageTokenConfig.CheckProcess(5318));
        }
    }
}

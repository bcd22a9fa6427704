using System;

namespace Talnotix.Core.Contracts.Requests.Login
{
    public class VerifyOneTimePasswordRequest
    {
        public string AccessKeyId { get; set; }

        public void Validate()
        {
            if (string.IsNullOrEmpty(AccessKeyId))
                throw new ArgumentException("The access key id is empty.", nameof(AccessKeyId));
        }
    }
}

using System;

namespace Talnotix.Core.Contracts.Requests.Login
{
    public class CreateSessionKeyRequest
    {
        public string DeviceName { get; set; }

        public string LoginId { get; set; }

        public string Password { get; set; }

        public void Validate()
        {
            if (string.IsNullOrEmpty(LoginId))
                throw new ArgumentException("The login id is empty.", nameof(LoginId));
            if (string.IsNullOrEmpty(Password))
                throw new ArgumentException("The password is empty.", nameof(Password));
        }
    }
}

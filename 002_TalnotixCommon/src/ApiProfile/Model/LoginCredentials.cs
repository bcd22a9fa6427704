namespace Talnotix.Common.ApiProfile.Model
{
    /// <summary>
    /// A login, with the keys of the last session where single sign-on gave them.
    /// </summary>
    public class LoginCredentials
    {
        public string LoginId { get; set; }

        public string Password { get; set; }

        public string LastSessionAccessKeyId { get; set; }

        public string LastSessionSecretAccessKey { get; set; }

        public string LastSessionCoreApiEndpointUrl { get; set; }
    }
}

namespace Talnotix.Common.ApiProfile.Model
{
    /// <summary>
    /// A drive profile: the Core API endpoint, the application keys, the login and single sign-on.
    /// </summary>
    public class DriveProfile : ApiProfile
    {
        public DriveProfile()
        {
            Settings = new ApiProfileSettings();
        }

        public string CoreApiEndpointUrl { get; set; }

        public string ApplicationAccessKeyId { get; set; }

        public string ApplicationSecretAccessKey { get; set; }

        public bool? SsoLogin { get; set; }

        public string SsoLoginUrl { get; set; }

        public string SsoLogoutUrl { get; set; }

        public LoginCredentials Login { get; set; }
    }
}

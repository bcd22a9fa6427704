namespace Talnotix.Common.ApiProfile.Model
{
    /// <summary>
    /// The proxy to go through, if any.
    /// </summary>
    public class ProxyCredentials
    {
        public bool? UseProxy { get; set; }

        public string ProxyUrl { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }
    }
}

namespace Talnotix.Core.Contracts.Model.Login
{
    /// <summary>
    /// A session key pair; a null endpoint keeps the one used to create it.
    /// </summary>
    public class SessionKey
    {
        public string AccessKeyId { get; set; }

        public string SecretAccessKey { get; set; }

        public string CoreApiEndpointUrl { get; set; }
    }
}

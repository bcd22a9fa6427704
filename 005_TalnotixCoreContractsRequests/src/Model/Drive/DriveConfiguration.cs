namespace Talnotix.Core.Contracts.Model.Drive
{
    /// <summary>
    /// The drive settings the server gives the client.
    /// </summary>
    public class DriveConfiguration
    {
        public long? MaximumFileSize { get; set; }

        public string IgnoreFileNamePattern { get; set; }
    }
}

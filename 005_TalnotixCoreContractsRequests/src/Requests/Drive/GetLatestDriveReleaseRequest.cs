namespace Talnotix.Core.Contracts.Requests.Drive
{
    public class GetLatestDriveReleaseRequest
    {
        public string Language { get; set; }

        public string Platform { get; set; }
    }
}

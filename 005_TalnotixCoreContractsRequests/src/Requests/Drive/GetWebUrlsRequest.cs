namespace Talnotix.Core.Contracts.Requests.Drive
{
    public class GetWebUrlsRequest
    {
    }
}

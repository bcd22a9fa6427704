namespace Talnotix.Core.Contracts.Model.Drive
{
    /// <summary>
    /// The web addresses of the drive. (no member is read by the client)
    /// </summary>
    public class WebUrlsInfo
    {
    }
}

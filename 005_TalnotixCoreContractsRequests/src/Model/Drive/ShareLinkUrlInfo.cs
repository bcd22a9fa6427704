namespace Talnotix.Core.Contracts.Model.Drive
{
    /// <summary>
    /// A share link. (no member is read by the client)
    /// </summary>
    public class ShareLinkUrlInfo
    {
    }
}

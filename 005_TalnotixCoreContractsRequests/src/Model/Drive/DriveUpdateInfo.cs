namespace Talnotix.Core.Contracts.Model.Drive
{
    /// <summary>
    /// The latest drive release. (no member is read by the client)
    /// </summary>
    public class DriveUpdateInfo
    {
    }
}

namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// An edit session on a file. (no member is read by the client)
    /// </summary>
    public class FileEditSession
    {
    }
}

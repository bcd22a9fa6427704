namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// File details. (no member is read by the client)
    /// </summary>
    public class BazaFileInfo
    {
    }
}

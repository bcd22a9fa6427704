namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// A version of a file.
    /// </summary>
    public class FileVersion
    {
        public string VersionId { get; set; }
    }
}

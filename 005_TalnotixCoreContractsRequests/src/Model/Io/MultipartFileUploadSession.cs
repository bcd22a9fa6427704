namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// An upload in parts; the version id names the session.
    /// </summary>
    public class MultipartFileUploadSession
    {
        public string VersionId { get; set; }
    }
}

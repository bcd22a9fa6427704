namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// The receipt of an uploaded part, sent back when the upload is completed.
    /// </summary>
    public class UploadFilePartResult
    {
        public int PartNumber { get; set; }

        public string ETag { get; set; }
    }
}

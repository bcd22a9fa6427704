using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class GetFileThumbnailRequest
    {
        public string FileId { get; set; }

        public string VersionId { get; set; }

        public int Page { get; set; }

        public int Size { get; set; }

        public void Validate()
        {
            // A version id, when set, names the content instead of the file id.
            if (VersionId != null)
                RequestValidator.ValidateVersionId(VersionId);
            else
                RequestValidator.ValidateFileId(FileId);
        }
    }
}

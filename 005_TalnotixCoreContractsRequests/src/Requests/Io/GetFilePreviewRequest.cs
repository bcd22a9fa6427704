using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class GetFilePreviewRequest
    {
        public string FileId { get; set; }

        public string VersionId { get; set; }

        public ByteRange ByteRange { get; set; }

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

using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class GetFileInfoRequest
    {
        public string FileId { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFileId(FileId);
        }
    }
}

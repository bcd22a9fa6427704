using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class SetFileEditSessionRequest
    {
        public string FileId { get; set; }

        public FileEditSessionAction Action { get; set; }

        public string[] DriveProcessNames { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFileId(FileId);
        }
    }
}

using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class EnumerateFileSystemEntriesRequest
    {
        public string FolderId { get; set; }

        public FileSystemEnumerationType Type { get; set; }

        public string[] DriveProcessNames { get; set; }

        public string ETag { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFolderId(FolderId);
        }
    }
}

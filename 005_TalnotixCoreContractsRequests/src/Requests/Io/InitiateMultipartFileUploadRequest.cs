using System;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class InitiateMultipartFileUploadRequest
    {
        public string ParentId { get; set; }

        public string FileId { get; set; }

        public string ParentVersionId { get; set; }

        public string Name { get; set; }

        public DateTime? CreationTime { get; set; }

        public DateTime? LastModifiedTime { get; set; }

        public DateTime? LastAccessTime { get; set; }

        public long FileSize { get; set; }

        public int PartSize { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFilePosition(FileSize);
            RequestValidator.ValidateStreamLength(PartSize);
            // A file id makes this a new version of that file.
            if (FileId != null || ParentVersionId != null)
            {
                RequestValidator.ValidateFileId(FileId);
                RequestValidator.ValidateVersionId(ParentVersionId);
            }
            else
            {
                RequestValidator.ValidateFileName(Name, false);
                RequestValidator.ValidateFolderId(ParentId);
            }
            if (CreationTime != null)
                RequestValidator.ValidateDateTime(CreationTime.Value);
            if (LastModifiedTime != null)
                RequestValidator.ValidateDateTime(LastModifiedTime.Value);
            if (LastAccessTime != null)
                RequestValidator.ValidateDateTime(LastAccessTime.Value);
        }
    }
}

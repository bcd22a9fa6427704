using System;
using System.IO;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class InitiateTwoStepFileUploadRequest
    {
        public string ParentId { get; set; }

        public string FileId { get; set; }

        public string ParentVersionId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime? CreationTime { get; set; }

        public DateTime? LastModifiedTime { get; set; }

        public DateTime? LastAccessTime { get; set; }

        public long StreamLength { get; set; }

        public Stream Stream { get; set; }

        public byte[] StreamMd5 { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateStream(Stream);
            RequestValidator.ValidateFilePosition(StreamLength);
            RequestValidator.ValidateStreamMd5(StreamMd5);
            RequestValidator.ValidateDescription(Description);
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
        }
    }
}

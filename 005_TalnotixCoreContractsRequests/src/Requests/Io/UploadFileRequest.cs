/*
 * Describes an upload of a stream and validates it in one of two ways: as a new version of an
 * existing file, or as a new file in a folder. Stream, length, MD5 and description are checked in
 * every case, and the rest of the checks depend on which of the two ways applies.
 */
using System;
using System.IO;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class UploadFileRequest
    {
        public string ParentId { get; set; }

		public string FileId { get; set; }

        public string ParentVersionId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime? CreationTime { get; set; }

        public DateTime? LastModifiedTime { get; set; }

        public DateTime? LastAccessTime { get; set; }

        public Int64 StreamLength { get; set; }
        public Stream Stream { get; set; }
        public byte[] StreamMd5 { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateStream(Stream);
            RequestValidator.ValidateFilePosition(StreamLength);
            RequestValidator.ValidateStreamMd5(StreamMd5);
            RequestValidator.ValidateDescription(Description);

            // Setting either FileId or ParentVersionId selects the existing-file path, where both
            // must then pass; name, parent folder and timestamps go unchecked there.
            if (FileId != null || ParentVersionId != null)
            {
                RequestValidator.ValidateFileId(FileId);
                RequestValidator.ValidateVersionId(ParentVersionId);
            }
            else
            {
                RequestValidator.ValidateFileName(Name, false);
                RequestValidator.ValidateFolderId(ParentId);

                // Each timestamp is optional, and only the ones that are set are validated.
                if (this.CreationTime != null)
                    RequestValidator.ValidateDateTime(CreationTime.Value);
                if (this.LastModifiedTime != null)
                    RequestValidator.ValidateDateTime(LastModifiedTime.Value);
                if (this.LastAccessTime != null)
                    RequestValidator.ValidateDateTime(LastAccessTime.Value);
            }
        }
    }
}

/*
 * Holds a request to move a file to a parent folder under a name, and checks each field through
 * the shared request validator.
 */
using System;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class MoveFileRequest
    {
        public string FileId { get; set; }
        public String ParentId { get; set; }
        public String Name { get; set; }

        public string CurrentVersionId { get; set; }


        public void Validate()
        {
            RequestValidator.ValidateFileId(FileId);
            // The current version id is optional and is checked only when it is supplied.
            if (CurrentVersionId != null)
                RequestValidator.ValidateVersionId(CurrentVersionId);
            RequestValidator.ValidateFolderId(ParentId);
            RequestValidator.ValidateFileName(Name, true);
        }
    }
}

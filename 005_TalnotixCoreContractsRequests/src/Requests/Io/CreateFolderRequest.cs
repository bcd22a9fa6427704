using System;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class CreateFolderRequest
    {
        public string ParentId { get; set; }

        public string Name { get; set; }

        public DateTime? CreationTime { get; set; }

        public DateTime? LastModifiedTime { get; set; }

        public DateTime? LastAccessTime { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFolderId(ParentId);
            RequestValidator.ValidateFolderName(Name, false);
            if (CreationTime != null)
                RequestValidator.ValidateDateTime(CreationTime.Value);
            if (LastModifiedTime != null)
                RequestValidator.ValidateDateTime(LastModifiedTime.Value);
            if (LastAccessTime != null)
                RequestValidator.ValidateDateTime(LastAccessTime.Value);
        }
    }
}

/*
 * Holds a folder move request and checks the folder id, target parent id and new name through the
 * shared validator.
 */
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class MoveFolderRequest
    {
        public string FolderId { get; set; }

        public string ParentId { get; set; }

        public string Name { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFolderId(FolderId);
            // The target parent goes through the same folder-id rule as the moved folder.
            RequestValidator.ValidateFolderId(ParentId);
            RequestValidator.ValidateFolderName(Name, true);
        }
    }
}

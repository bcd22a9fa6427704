using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class DeleteFolderRequest
    {
        public string FolderId { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFolderId(FolderId);
        }
    }
}

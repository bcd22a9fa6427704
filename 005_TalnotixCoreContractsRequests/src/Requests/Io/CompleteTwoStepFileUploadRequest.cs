using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class CompleteTwoStepFileUploadRequest
    {
        public string VersionId { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateVersionId(VersionId);
        }
    }
}

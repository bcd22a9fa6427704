using System;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    public class CompleteMultipartFileUploadRequest
    {
        public string VersionId { get; set; }

        public UploadFilePartResult[] PartResults { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateVersionId(VersionId);
            if (PartResults == null || PartResults.Length == 0)
                throw new ArgumentException("The part results are missing.", nameof(PartResults));
        }
    }
}

using System.IO;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Log
{
    public class UploadDriveLogRequest
    {
        public string DriveLogId { get; set; }

        public Stream Stream { get; set; }

        public long StreamLength { get; set; }

        public string ProblemDescription { get; set; }

        public string ContactEmail { get; set; }

        public string ContactName { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFileId(DriveLogId);
            RequestValidator.ValidateStream(Stream);
            RequestValidator.ValidateStreamLength(StreamLength);
            RequestValidator.ValidateDescription(ProblemDescription);
        }
    }
}

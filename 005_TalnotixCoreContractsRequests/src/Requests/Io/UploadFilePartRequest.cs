using System.IO;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Io
{
    // Request object for the method UploadFilePart.
    public class UploadFilePartRequest
    {
        // The identifier of the version
        public string VersionId { get; set; }
        
        // The number of the part coming in
        public int PartNumber { get; set; }

        // The stream of the part itself.
        public Stream Stream { get; set; }

        // The length of the part
        public long StreamLength { get; set; }

        /// <summary>
        /// The MD5 checksum of the part's data.
        /// </summary>
        public byte[] StreamMd5 { get; set; }

        /// <summary>
        /// Runs every field through RequestValidator before the part is processed, so a new
        /// property needs its own check added here.
        /// </summary>
        public void Validate()
        {
            RequestValidator.ValidateVersionId(this.VersionId);
            RequestValidator.ValidateFilePosition(this.StreamLength);
            RequestValidator.ValidatePartNumber(this.PartNumber);
            RequestValidator.ValidateStream(this.Stream);
            RequestValidator.ValidateStreamLength(this.StreamLength);
            RequestValidator.ValidateStreamMd5(this.StreamMd5);
        }
    }
}

using System.IO;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Ad
{
    public class SynchronizeAdStateRequest
    {
        public string AdStatePackageId { get; set; }

        public Stream Stream { get; set; }

        public long StreamLength { get; set; }

        public byte[] StreamMd5 { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateFileId(AdStatePackageId);
            RequestValidator.ValidateStream(Stream);
            RequestValidator.ValidateStreamLength(StreamLength);
            RequestValidator.ValidateStreamMd5(StreamMd5);
        }
    }
}

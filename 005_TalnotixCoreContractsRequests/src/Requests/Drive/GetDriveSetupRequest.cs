using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Drive
{
    public class GetDriveSetupRequest
    {
        public string Revision { get; set; }

        public string Language { get; set; }

        public string Platform { get; set; }

        public ByteRange ByteRange { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateVersionId(Revision);
        }
    }
}

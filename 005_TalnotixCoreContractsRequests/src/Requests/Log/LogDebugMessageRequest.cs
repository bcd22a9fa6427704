using Talnotix.Core.Contracts.Utilities;

namespace Talnotix.Core.Contracts.Requests.Log
{
    public class LogDebugMessageRequest
    {
        public string Message { get; set; }

        public void Validate()
        {
            RequestValidator.ValidateDescription(Message);
        }
    }
}

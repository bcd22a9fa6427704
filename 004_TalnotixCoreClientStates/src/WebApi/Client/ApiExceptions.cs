using System;

namespace Talnotix.Common.WebApi.Client
{
    /// <summary>
    /// The server could not be reached, or the connection broke.
    /// </summary>
    public class ApiCommunicationException : Exception
    {
        public ApiCommunicationException(string message)
            : base(message)
        {
        }

        public ApiCommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The server failed (a 5xx answer).
    /// </summary>
    public class ApiServerException : Exception
    {
        public ApiServerException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The server sent the request elsewhere (a 3xx answer); <see cref="Location"/> is the absolute address.
    /// </summary>
    public class ApiRedirectException : Exception
    {
        public ApiRedirectException(string location)
            : base("The request is redirected to " + location + ".")
        {
            Location = location;
        }

        public string Location { get; }
    }
}

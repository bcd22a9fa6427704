using System;
using System.IO;
using System.Net.Http;

namespace Talnotix.Common.WebApi.Client
{
    /// <summary>
    /// An answer read as a stream; disposing it releases the answer.
    /// </summary>
    public sealed class StreamResponse : IDisposable
    {
        private readonly HttpResponseMessage m_Response;

        public StreamResponse(HttpResponseMessage response, Stream stream)
        {
            m_Response = response;
            Stream = stream;
        }

        public Stream Stream { get; }

        public string ETag => m_Response.Headers.ETag?.Tag;

        public void Dispose()
        {
            Stream.Dispose();
            m_Response.Dispose();
        }
    }
}

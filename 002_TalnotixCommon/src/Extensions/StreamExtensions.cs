using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Talnotix.Common.Extensions
{
    /// <summary>
    /// Stream helpers.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the rest of the stream as text.
        /// </summary>
        public static async Task<string> ReadAsStringAsync(this Stream stream, Encoding encoding)
        {
            using (var reader = new StreamReader(stream, encoding, false, 4096, true))
                return await reader.ReadToEndAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the rest of the stream to the destination, calling the progress action (if any) after each buffer.
        /// </summary>
        public static async Task CopyToAsync(this Stream source, Stream destination, Action progress, CancellationToken cancellationToken)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                progress?.Invoke();
            }
        }
    }
}

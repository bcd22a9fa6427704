using System;
using System.IO;

namespace Talnotix.Common.IO
{
    /// <summary>
    /// Reads at most the given number of bytes of another stream, from its current position.
    /// </summary>
    public class PartialStream : WrappingReadOnlyStream
    {
        private readonly long m_Length;

        public PartialStream(Stream stream, long length, bool leaveOpen)
            : base(stream, leaveOpen)
        {
            m_Length = length;
        }

        public override long Length => m_Length;

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = BaseStream.Read(buffer, offset, (int)Math.Min(count, m_Length - Position));
            Position += read;
            return read;
        }
    }
}

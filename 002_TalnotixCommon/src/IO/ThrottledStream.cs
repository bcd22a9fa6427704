using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Talnotix.Common.IO
{
    /// <summary>
    /// Reads another stream no faster than a bandwidth in kilobits per second (0 or less: no limit).
    /// </summary>
    public class ThrottledStream : WrappingReadOnlyStream
    {
        private readonly long m_BytesPerSecond;
        private readonly long m_Length;
        private readonly bool m_CanSeek;
        private readonly Stopwatch m_Stopwatch = new Stopwatch();
        private long m_Read;

        /// <param name="stream">The stream read.</param>
        /// <param name="maximumBandwidthKbps">Kilobits per second, 0 or less for no limit.</param>
        /// <param name="length">The length reported.</param>
        /// <param name="canSeek">True to let the position of the stream read be set through this one.</param>
        /// <param name="leaveOpen">True to leave the stream read open.</param>
        public ThrottledStream(Stream stream, int maximumBandwidthKbps, long length, bool canSeek, bool leaveOpen)
            : base(stream, leaveOpen)
        {
            m_BytesPerSecond = maximumBandwidthKbps > 0 ? maximumBandwidthKbps * 1000L / 8 : 0;
            m_Length = length;
            m_CanSeek = canSeek;
        }

        public override long Length => m_Length;

        public override bool CanSeek => m_CanSeek;

        public override long Position
        {
            get => BaseStream.Position;
            set
            {
                if (!m_CanSeek)
                    throw new NotSupportedException();
                BaseStream.Position = value;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!m_CanSeek)
                throw new NotSupportedException();
            return BaseStream.Seek(offset, origin);
        }

        /// <summary>
        /// How long to wait before the next read so that the bytes read so far keep within the bandwidth.
        /// </summary>
        private TimeSpan Delay()
        {
            if (m_BytesPerSecond <= 0)
                return TimeSpan.Zero;
            m_Stopwatch.Start();
            var due = TimeSpan.FromSeconds((double)m_Read / m_BytesPerSecond) - m_Stopwatch.Elapsed;
            return due > TimeSpan.Zero ? due : TimeSpan.Zero;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            Thread.Sleep(Delay());
            var read = BaseStream.Read(buffer, offset, count);
            m_Read += read;
            return read;
        }
    }
}

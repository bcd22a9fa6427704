using System;
using System.IO;

namespace Talnotix.Common.IO
{
    /// <summary>
    /// What a <see cref="MonitoringStream"/> reports.
    /// </summary>
    public enum MonitoringStreamEvent
    {
        ReadProgress,
        ReadCompleted
    }

    /// <summary>
    /// A report of a <see cref="MonitoringStream"/>: the bytes read so far and the payload it was given.
    /// </summary>
    public class MonitoringStreamStatus
    {
        public long ReadBytes { get; set; }

        public object Payload { get; set; }

        public MonitoringStreamEvent Event { get; set; }
    }

    /// <summary>
    /// Passes another stream through and reports each read to a monitoring function; the function answers false to
    /// stop the reading (an <see cref="OperationCanceledException"/>).
    /// </summary>
    public class MonitoringStream : WrappingReadOnlyStream
    {
        private readonly Func<MonitoringStreamStatus, bool> m_Monitor;
        private readonly object m_Payload;
        private bool m_Completed;

        public MonitoringStream(Stream stream, Func<MonitoringStreamStatus, bool> monitor, object payload, bool leaveOpen)
            : base(stream, leaveOpen)
        {
            m_Monitor = monitor;
            m_Payload = payload;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = BaseStream.Read(buffer, offset, count);
            Position += read;
            if (read == 0)
            {
                if (m_Completed)
                    return 0;
                m_Completed = true;
            }
            var status = new MonitoringStreamStatus { ReadBytes = Position, Payload = m_Payload, Event = read > 0 ? MonitoringStreamEvent.ReadProgress : MonitoringStreamEvent.ReadCompleted };
            if (m_Monitor != null && !m_Monitor(status))
                throw new OperationCanceledException();
            return read;
        }
    }
}

using System.IO;

namespace Talnotix.Common.IO
{
    /// <summary>
    /// A read-only stream over another one, which it disposes unless told to leave it open.
    /// </summary>
    public abstract class WrappingReadOnlyStream : ReadOnlyStream
    {
        private readonly bool m_LeaveOpen;

        protected WrappingReadOnlyStream(Stream stream, bool leaveOpen)
        {
            BaseStream = stream;
            m_LeaveOpen = leaveOpen;
        }

        protected Stream BaseStream { get; }

        public override long Length => BaseStream.Length;

        protected override void Dispose(bool disposing)
        {
            if (disposing && !m_LeaveOpen)
                BaseStream.Dispose();
            base.Dispose(disposing);
        }
    }
}

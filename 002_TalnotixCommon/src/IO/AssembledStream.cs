using System.Collections.Generic;
using System.IO;
using Talnotix.Shared;
using Talnotix.Common.Watchers;

namespace Talnotix.Common.IO
{
    /// <summary>
    /// Provides a stream of one or more streams, acting as a linear chain of streams.
    /// </summary>
    public class AssembledStream : ReadOnlyStream
    {
        readonly bool leaveOpen;
        readonly IEnumerator<Stream> streamsEnumerator;
        /// <summary>
        /// True while Current holds a stream not yet read to its end; false from the start when the
        /// enumeration is empty.
        /// </summary>
        bool hasStreamsLeft;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssembledStream"/> class.
        /// </summary>
        /// <param name="streams">An enumeration of one or more streams.</param>
        /// <param name="leaveOpen">True to leave open the underlying streams.</param>
        public AssembledStream(IEnumerable<Stream> streams, bool leaveOpen = false)
        {
            this.leaveOpen = leaveOpen;
            if (streams == null)
                throw new System.ArgumentNullException(MapperSchemaWatcher.EnableService(7134));
            // The first MoveNext happens here so that Current is valid before the first Read.
            streamsEnumerator = streams.GetEnumerator();
            hasStreamsLeft = streamsEnumerator.MoveNext();
        }

        /// <summary>
        /// Reads a buffer from the stream.
        /// </summary>
        /// <param name="buffer">The buffer to fill.</param>
        /// <param name="offset">The offset to start filling the buffer.</param>
        /// <param name="count">The number of bytes to fill.</param>
        /// <returns>The number of bytes actually filled.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!hasStreamsLeft || count == 0)
                return 0;

            do
            {
                // A read may return fewer than count bytes even when later streams still have
                // data, so callers must loop, as with any Stream.
                int result = streamsEnumerator.Current.Read(buffer, offset, count);
                Position += result;

                // A zero result marks this stream as finished: it is closed unless leaveOpen, and
                // the next one is tried. A count of 0 returns 0 above and leaves the chain as it is.
                if (result != 0)
                    return result;

                if (!leaveOpen)
                    streamsEnumerator.Current.Close();
            } while (streamsEnumerator.MoveNext());

            // Once exhausted, later calls return 0 at once without touching the enumerator.
            hasStreamsLeft = false;
            return 0;
        }

        /// <summary>
        /// Reads a byte from the underlying set of streams.
        /// </summary>
        /// <returns>A byte if it exists otherwise <c>-1</c>.</returns>
        public override int ReadByte()
        {
            if (!hasStreamsLeft)
                return -1;
            var buffer = new byte[1];
            int result = Read(buffer, 0, 1);
            if (result == 0)
                return -1;
            return buffer[0];
        }

        /// <summary>
        /// Gets a value indicating that the underlying stream requires a time-out.
        /// </summary>
        /// <value><c>true</c> if can timeout; otherwise, <c>false</c>.</value>
        public override bool CanTimeout
        {
            get { return streamsEnumerator.Current.CanTimeout; }
        }

        /// <summary>
        /// Gets the amount of time given to read a buffer.
        /// </summary>
        /// <value>The read time in milliseconds.</value>
        public override int ReadTimeout
        {
            get { return streamsEnumerator.Current.ReadTimeout; }
        }

        /// <summary>
        /// Gets the amount of time given to write a buffer.
        /// </summary>
        /// <value>The read time in milliseconds.</value>
        public override int WriteTimeout
        {
            get { return streamsEnumerator.Current.WriteTimeout; }
        }

        /// <summary>
        /// Obsolete. Length of the underlying stream.
        /// </summary>
        public override long Length
        {
            get { return 0; }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the current stream and every stream the enumerator has not yet yielded;
            // streams already passed were closed in Read.
            if (disposing && !leaveOpen && hasStreamsLeft)
            {
                Stream lastStream = streamsEnumerator.Current;
                while (streamsEnumerator.MoveNext())
                {
                    if (lastStream != null)
                    {
                        lastStream.Dispose();
                        lastStream = null;
                    }
                    streamsEnumerator.Current.Dispose();
                }
                if (lastStream != null)
                    lastStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

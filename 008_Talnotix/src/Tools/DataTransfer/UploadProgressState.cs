namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// The monitoring payload of an upload: the offset in the file of the part being sent, which the progress adds
    /// to the bytes read of the part.
    /// </summary>
    public class UploadProgressState
    {
        private long m_Offset;

        /// <summary>
        /// Sets the offset of the part being sent.
        /// </summary>
        public void SetOffset(long offset)
        {
            m_Offset = offset;
        }

        /// <summary>
        /// The offset of the part being sent.
        /// </summary>
        public long GetOffset()
        {
            return m_Offset;
        }
    }
}

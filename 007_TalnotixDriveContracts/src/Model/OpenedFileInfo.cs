namespace Talnotix.Drive.Contracts.Model
{
    using System;

    /// <summary>
    /// Describes one file that is currently open on the drive. It implements IStringId through Id.
    /// </summary>
    [Serializable]
    public class OpenedFileInfo : IStringId
    {
        public string Id { get; set; }

        public OpenedFileState State { get; set; }

        public string ProcessPath { get; set; }

        public string FileName { get; set; }

        public long CachedBytes { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// True whenever the cached bytes reach or exceed Size. For example, 8192 of 8192 gives
        /// true, 4096 of 8192 gives false, and an empty file with 0 cached bytes gives true.
        /// </summary>
        public bool IsAvailableOffline
        {
            get { return CachedBytes >= Size; }
        }

        public DateTime Opened { get; set; }
    }
}

namespace Talnotix.Drive.Contracts.Model
{
    using System;

    [Serializable]
    public class SynchronizedEntryInfo : IStringId
    {
        public string Id { get; set; }

        public SynchronizedEntryState State { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Nullable, so an unknown byte count can be told apart from zero bytes uploaded. Size
        /// follows the same rule.
        /// </summary>
        public long? UploadedBytes { get; set; }

        public long? Size { get; set; }

        public DateTime Updated { get; set; }
    }
}

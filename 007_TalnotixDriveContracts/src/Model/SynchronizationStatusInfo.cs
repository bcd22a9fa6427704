namespace Talnotix.Drive.Contracts.Model
{
    using System;

    /// <summary>
    /// A snapshot of synchronization progress. LatestSynchronizedEntries has no initializer, so it
    /// stays null unless it is assigned.
    /// </summary>
    [Serializable]
    public class SynchronizationStatusInfo
    {
        public TimeSpan EstimatedSynchronizationTime { get; set; }

        public SynchronizedEntryInfo[] LatestSynchronizedEntries { get; set; }

        public int NumberOfPendingSynchronizationEntries { get; set; }

        public int DownloadSpeedKbps { get; set; }

        public int UploadSpeedKbps { get; set; }
    }
}

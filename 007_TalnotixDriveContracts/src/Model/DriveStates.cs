namespace Talnotix.Drive.Contracts.Model
{
    /// <summary>The state of a log report (no value is named by the client).</summary>
    public enum DriveLogReportState
    {
    }

    /// <summary>The kind of a drive warning (no value is named by the client).</summary>
    public enum DriveWarningMessageType
    {
    }

    /// <summary>The state of an opened file (no value is named by the client).</summary>
    public enum OpenedFileState
    {
    }

    /// <summary>The state of a synchronized entry (no value is named by the client).</summary>
    public enum SynchronizedEntryState
    {
    }
}

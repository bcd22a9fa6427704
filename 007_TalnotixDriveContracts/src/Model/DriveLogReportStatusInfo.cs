/*
 * Serializable pair of a drive log report's state and its file name.
 */
using System;

namespace Talnotix.Drive.Contracts.Model
{
    [Serializable]
    public class DriveLogReportStatusInfo
    {
        public DriveLogReportState State { get; set; }

        public string ReportFileName { get; set; }
    }
}

/*
 * Serializable snapshot of one mount: its mounting point, owning login and access key, logon
 * session, status flags and how long it has been up.
 */
using System;

namespace Talnotix.Drive.Contracts.Model
{
    [Serializable]
    public class MountInfo
    {
        public string MountingPoint { get; set; }

        public string LoginId { get; set; }

        public uint LogonSessionId { get; set; }

        public string AccessKeyId { get; set; }

        public bool IsOnline { get; set; }

        public bool IsSessionExpired { get; set; }

        public bool IsSynchronized { get; set; }

        public bool IsUndefined { get; set; }

        public TimeSpan UpTime { get; set; }
    }
}

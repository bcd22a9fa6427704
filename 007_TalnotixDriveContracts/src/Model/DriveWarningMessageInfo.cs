/*
 * Serializable warning record with id, type, message, path and creation time. Clone copies every
 * property into a new instance; strings and DateTime cannot be changed in place, so the copy is
 * independent.
 */
using System;

namespace Talnotix.Drive.Contracts.Model
{
    [Serializable]
    public class DriveWarningMessageInfo : IStringId, ICloneable
    {
        public string Id { get; set; }
        public DriveWarningMessageType Type { get; set; }
        public string Message { get; set; }
        public string Path { get; set; }
        public DateTime Created { get; set; }

        public object Clone() =>
            new DriveWarningMessageInfo
            {
                Path = Path,
                Id = Id,
                Type = Type,
                Message = Message,
                Created = Created,
            };
    }
}

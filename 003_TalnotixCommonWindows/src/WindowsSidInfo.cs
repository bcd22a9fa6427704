using System;

namespace Talnotix.Common.Windows {
    /// <summary>
    /// Represents an entry for a group or a user.
    /// </summary>
    public struct WindowsSidInfo {
        /// <summary>
        /// Identifier of the entry.
        /// </summary>
        public string Sid { get; set; }
        /// <summary>
        /// Type of the entry.
        /// </summary>
        public WindowsSidType Type { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>Information about this entry</returns>
        public override string ToString() {
            // Example output: "[User]S-1-5-21-..." with the type name in brackets before the SID
            // string.
            return string.Format("[{0}]{1}", this.Type, this.Sid);
        }
    }
}

namespace Talnotix.Common.Windows {
    /// <summary>
    /// Represents an session on Windows
    /// </summary>
    public struct WindowsSession {
        /// <summary>
        /// Identifier of the session
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Windows station
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Username of the user logged-in on this windows station.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Status of this session.
        /// </summary>
        public WindowsSessionState State { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>Information about this session</returns>
        public override string ToString() {
            // Example: session 1 of user "bob" gives "1:[bob],Console;Active" when Name is
            // "Console".
            return string.Format("{0}:[{1}],{2};{3}", this.Id, this.UserName, this.Name, this.State);
        }
    }
}

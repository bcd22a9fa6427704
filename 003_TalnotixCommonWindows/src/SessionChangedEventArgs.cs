using System;

namespace Talnotix.Common.Windows {
    /// <summary>
    /// Arguments that are used in the "session changed" event.
    /// </summary>
    public class SessionChangedEventArgs : EventArgs {
        /// <summary>
        /// Gets or sets the activated session.
        /// </summary>
        public WindowsSession? ActivatedSession { get; set; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="activatedSession">Activated session</param>
        public SessionChangedEventArgs(WindowsSession? activatedSession) {
            // Null means no session is active after the change.
            ActivatedSession = activatedSession;
        }
    }
}

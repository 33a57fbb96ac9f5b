using Atom.Core.Exceptions;

namespace Atom.SDK.Core
{
    /// <summary>
    /// This class is used as an argument of Disconnected Event
    /// </summary>
    public class DisconnectedEventArgs : ErrorEventArgs
    {
        /// <summary>
        /// If true indicating that connection has been cancelled by the user
        /// otherwise connection has been disconnected by Dialer
        /// </summary>
        public bool Cancelled { get; set; }

        /// <summary>
        /// It shows if disconnection was done intentionally
        /// </summary>
        internal bool IsAutoDisconnect { get; set; }

        /// <summary>
        /// Both arguments are optional, so a bare call reports a dialer-side disconnect with no
        /// error attached.
        /// </summary>
        internal DisconnectedEventArgs(bool cancelled = false, AtomException exception = null) : base(exception)
        {
            // IsAutoDisconnect is not set here and defaults to false.
            Cancelled = cancelled;
        }
    }
}

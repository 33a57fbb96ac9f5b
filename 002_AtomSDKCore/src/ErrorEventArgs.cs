using Atom.Core.Exceptions;
using System;
using Atom.SDK.Core.Models;

namespace Atom.SDK.Core
{
    /// <summary>
    /// This class is used as an argument of connection dependent Error events.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        private string _message;

        /// <summary>
        /// This property contains connection exception.
        /// </summary>
        public AtomException Exception { get; set; }

        /// <summary>
        /// This property contains exception message.
        /// </summary>
        public string Message
        {
            get
            {
                // An empty message counts as unset, so the exception's message is returned in its
                // place.
                if (string.IsNullOrEmpty(_message) && Exception != null)
                {
                    return Exception.Message;
                }

                // Null only when neither a message nor an exception is present.
                return _message;
            }
            private set
            {
                _message = value;
            }
        }

        /// <summary>
        /// Aggregated Connection Details
        /// </summary>
        public ConnectionDetails ConnectionDetails { get; set; }

        /// <summary>
        /// Internal so only the SDK raises these events; a null exception is allowed.
        /// </summary>
        internal ErrorEventArgs(AtomException exception)
        {
            Exception = exception;
        }
    }
}

using Atom.Core.Exceptions;
using Atom.SDK.Core.Enumerations;

namespace Atom.SDK.Core
{
    /// <summary>
    /// This class is used to handle Errors which occur during Connect Method
    /// </summary>
    public class DialErrorEventArgs : ErrorEventArgs
    {
        /// <summary>
        /// Internal so only the SDK raises it; with no exception given, Message and Exception both
        /// stay null.
        /// </summary>
        internal DialErrorEventArgs(AtomException exception = null) : base(exception)
        {
        }

        /// <summary>
        /// Specify DialErrorType
        /// </summary>
        public DialErrorType Type { get; set; }
    }
}

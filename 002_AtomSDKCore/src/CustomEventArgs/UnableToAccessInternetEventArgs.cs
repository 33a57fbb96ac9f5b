using System;
using Atom.Core.Exceptions;

namespace Atom.SDK.Core.CustomEventArgs
{
    /// <summary>
    /// Raised when the internet cannot be reached through the connected tunnel.
    /// </summary>
    public class UnableToAccessInternetEventArgs : EventArgs
    {
        public AtomException Exception { get; set; }
    }
}

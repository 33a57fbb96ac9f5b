using Atom.Core.Exceptions;
using Atom.Core.Models;
using System;

namespace Atom.SDK.Core
{
    /// <summary>
	/// This class is used as an argument of Connected Location event
	/// </summary>
	public class ConnectedLocationEventArgs : EventArgs
    {
        /// <summary>
        /// Represents Connected Location
        /// </summary>
        public Location ConnectedLocation { get; set; }

        /// <summary>
        /// Contains Exception while initiating Connected Location Event
        /// </summary>
        public AtomException Error { get; set; }

    }
}

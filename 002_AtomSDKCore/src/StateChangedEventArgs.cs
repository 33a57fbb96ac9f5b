using Atom.SDK.Core.Enumerations;
using System;

namespace Atom.SDK.Core
{
	/// <summary>
	/// This class is used as an arguments of StateChanged event.
	/// </summary>
    public class StateChangedEventArgs : EventArgs
    {
		/// <summary>
		/// This property contains the state of VPN
		/// </summary>
		public VPNState State { get; private set; }

        /// <summary>
        /// The state is fixed here; the private setter keeps handlers from changing it.
        /// </summary>
        internal StateChangedEventArgs(VPNState state)
        {
            State = state;
        }
    }
}

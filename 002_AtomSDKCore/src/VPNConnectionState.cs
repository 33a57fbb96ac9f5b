/*
 * Deprecated public enum of seventeen connection states, from DISCONNECTED at 0 to VERIFYING_USER
 * at 16, superseded by VPNState.
 */
using System;
using System.Linq;

namespace Atom.SDK.Core
{
    /// <summary>
    /// Without the error flag, uses still compile but raise a warning.
    /// </summary>
    [Obsolete("Please use Atom.SDK.Core.Enumerations.VPNState, This method/property will not be available from next version.")]
    public enum VPNConnectionState
    {
        /// <summary>
        /// Values are implicit, so inserting a member shifts every later number.
        /// </summary>
        DISCONNECTED,
        AUTHENTICATING,
        AUTHENTICATED,
        ASSIGNING_IP,
        CONNECTED,
        PINGING_DATACENTERS,
        VALIDATING,
        GETTING_FASTEST_SERVER,
        SETTING_VPN_ENTRY,
        BUILDING_CONFIGURATION,
        GENERATING_VPN_CREDENTIALS,
        WRITING_OVPN_CONFIGURATION,
        STARTING_OVPN_CONTROLLER,
        STARTING_STEALTH_CONTROLLER,
        OPENING_PORT,
        SETTING_VPN_CREDENTIALS,
        VERIFYING_USER
    }
}

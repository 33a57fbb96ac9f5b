/*
 * The members carry no explicit values, so each one's number is its position: Init is 0 and
 * AtomTerminated 27, and inserting a member renumbers every later one.
 */
namespace Atom.SDK.Core.Enumerations
{
    /// <summary>
    /// The states a dial passes through, as the StateChanged event reports them.
    /// </summary>
    public enum VPNState
    {
        Init,
        ConfigEdited,
        TransportConnecting,
        TransportConnectFail,
        TransportConnectSucceed,
        AuthAttempt,
        AuthSuccess,
        AuthFail,
        AuthReconnect,
        AuthWaiting,
        AuthVerified,
        AuthVpnConnectionStart,
        AuthVpnConnectionEstablishing,
        AuthDynamicChallenge,
        AuthDynamicChallengeFail,
        AuthDynamicChallengeStart,
        /// <summary>
        /// AtomManager's dial raises a subset of the states from Init up to this one, then
        /// AtomModeConnected once the connection is marked connected.
        /// </summary>
        AtomModeConnect,
        AtomModeConnected,
        AtomModeConfigUpdateAvail,
        AtomModeOfflineMonitoring,
        AtomModeMTUServerStart,
        AtomModeMTUSizeAvailable,
        AtomModeDisconnected,
        AtomLinkDown,
        AtomDisconnecting,
        AtomUserCancelled,
        ConfigError,
        AtomTerminated
    }
}

/*
 * Enumerations for server operating system, service startup state, TAP adapter state and VPN
 * connection status. TapAdapterStates attaches System.ComponentModel Description attributes that
 * give readable text for most of its members.
 */
using System.ComponentModel;

namespace Atom.SDK.Core.Enumerations
{
    /// <summary>
    /// Specifies the server operating system.
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// Windows is zero, so an unset ServerType reads as Windows.
        /// </summary>
        Windows = 0x00,
        Linux = 0x01
    }

    public enum ServiceStartupState
    {
        /// <summary>
        /// Unknown is zero, so an unset ServiceStartupState reads as Unknown.
        /// </summary>
        Unknown = 0x00,
        Enabled = 0x01,
        Disabled = 0x02,
        Refused = 0x03,
        Error = 0x04
    }

    internal enum TapAdapterStates
    {
        /// <summary>
        /// NOT_FOUND is negative and has no Description, unlike the states from 0 to 13.
        /// </summary>
        NOT_FOUND = -1,
        [Description("Disabled")]
        DISCONNECTED = 0,
        [Description("Connecting")]
        CONNECTING = 1,
        [Description("Connected")]
        CONNECTED = 2,
        [Description("Disconnecting")]
        DISCONNECTING = 3,
        [Description("Hardware Not Preset")]
        HARDWARE_NOT_PRESET = 4,
        [Description("Hardware Disabled")]
        HADWARE_DISABLED = 5,
        [Description("Hardware Malfunction")]
        HARDWARE_MALFUNCTION = 6,
        [Description("Media Disconnected")]
        MEDIA_DISCONNECTED = 7,
        [Description("Authenticating")]
        AUTHENTICATING = 8,
        [Description("Authenticating Successded")]
        AUTHENTICATING_SUCCESSDED = 9,
        [Description("Authentication Failed")]
        AUTHENTICATION_FAILED = 10,
        [Description("Invalid Address")]
        INAVLID_ADDRESS = 11,
        [Description("Credentials Rerquired")]
        CREDENTIALS_REQUIRED = 12,
        [Description("Other")]
        OTHER = 13
    }

    public enum VPNStatus
    {
        /// <summary>
        /// Connected is zero, so an unset VPNStatus reads as Connected, not Disconnected.
        /// </summary>
        Connected = 0,
        Connecting = 1,
        Disconnected = 2,
        Disconnecting = 3
    }
}

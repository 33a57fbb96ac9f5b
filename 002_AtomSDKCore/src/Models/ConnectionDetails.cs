/*
 * Per-connection record of what was dialed and how long each step took. Json.NET fills fields such
 * as the username, bandwidth, country and IP from the API, while the SDK fills the remaining
 * timing, flag and diagnostic values through setters that are mostly internal. Protocol is not
 * stored: it is resolved on each read by matching the transformed ProtocolSlug against the shared
 * protocol list in Common.
 */
using Atom.Core.Models;
using Atom.SDK.Core.Enumerations;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Atom.SDK.Core.Models
{
    /// <summary>
    /// The public getters with internal setters let SDK users read these details without changing
    /// them.
    /// </summary>
    public class ConnectionDetails
    {
        [JsonProperty("username")]
        public string Username
        {
            get;
            internal set;
        }
        [JsonProperty("bandwidth")]
        public int Bandwidth
        {
            get;
            internal set;
        }
        [JsonProperty("session_duration")]
        public int SessionDuration
        {
            get;
            internal set;
        }
        [JsonProperty("country")]
        public string Country
        {
            get;
            internal set;
        }
        [JsonProperty("ip_address")]
        public string IPAddress
        {
            get;
            internal set;
        }
        [JsonProperty("device_type")]
        public string DeviceType
        {
            get;
            internal set;
        }
        public string ServerAddress
        {
            get;
            internal set;
        }

        public string ServerType
        {
            get;
            internal set;
        }
        public string FastestServerFindingMethod
        {
            get;
            internal set;
        }
        /// <summary>
        /// Computed on every read, so it reflects the current Common.Protocols list rather than a
        /// cached copy.
        /// </summary>
        public Protocol Protocol
        {
            get
            {
                Protocol protocol = null;
                try
                {
                    var protocols = Common.Protocols;
                    // Returns null when the protocol list is missing or the slug is blank.
                    if (protocols != null && ProtocolSlug.IsNotNullOrEmptyOrWhitespace())
                    {
                        // Matches on the transformed slug returned by ProtocolSlug, not the raw
                        // stored value.
                        protocol = protocols.Where(x => x.ProtocolSlug == ProtocolSlug).FirstOrDefault();
                    }
                }
                catch
                {
                    // Any exception during lookup also gives null.
                    protocol = null;
                }
                return protocol;
            }
        }
        internal int SpeedTestServerCode { get; set; }
        public double TimeTakenToFindFastestServer
        {
            get;
            set;
        }
        internal double TimeTakenToGenerateUser
        {
            get;
            set;
        }
        public double TotalTimeTakenToConnect
        {
            get;
            set;
        }
        public string FastestServerFindingApiResponse
        {
            get;
            set;
        }
        internal string FastestServer1
        {
            get;
            set;
        }
        internal string FastestServer2
        {
            get;
            set;
        }
        internal string FastestServer3
        {
            get;
            set;
        }
        internal string SelectedProtocolName
        {
            get;
            set;
        }
        internal string DialedProtocolName
        {
            get;
            set;
        }
        public string ConnectionMethod
        {
            get;
            set;
        }
        /// <summary>
        /// Raw slug as received; it is excluded from JSON so only ProtocolSlug maps to "protocol".
        /// </summary>
        [JsonIgnore]
        string _protocolSlug;

        public string ServerIP
        {
            get;
            set;
        }
        internal bool IsMultiportEnabled { get; set; }
        public bool IsDialedWithMultiport
        {
            get;
            set;
        }
        internal bool IsSplitTunnelingEnabled { get; set; }
        internal bool IsAutomaticPortEnabled { get; set; }
        internal int ManualPort { get; set; }

        public int ConnectionAttempts
        {
            get;
            set;
        }
        internal string UUID { get; set; }

        public string OVPNConfigVersion {
            get;
            set;
        }
        internal string PSK { get; set; }

        public int DialedPort { get; set; }

        public bool IsCancelled { get; set; }
        public bool IsDisconnectedManually { get; set; }
        internal bool IsSmartDialingEnabled { get; set; }
        public bool IsDialedWithSmartDialing
        {
            get;
            set;
        }
        internal bool IsOptimizationEnabled { get; set; }
        public bool IsDialedWithOptimization
        {
            get;
            set;
        }
        internal string SessionID { get; set; }

        public Channel Channel
        {
            get;
            set;
        }
        public City City
        {
            get;
            set;
        }
        /// <summary>
        /// The attribute lets Json.NET bind this non-public property to "protocol".
        /// </summary>
        [JsonProperty("protocol")]
        internal string ProtocolSlug
        {
            get
            {
                // Stores the raw value and transforms it on each read, so the getter may return
                // something different from what was set.
                return Atom.Core.Helpers.Extensions.TransformProtocolSlug(_protocolSlug);
            }
            set
            {
                _protocolSlug = value;
            }
        }
        public bool IsLastConnectionWasUTB
        {
            get;
            set;
        }

        internal int ResellerId { get; set; }
        internal DateTime StartSessionTime { get; set; }
        internal double TimeTakenToConnectServer { get; set; }
        public double TimeElapsedSinceConnect {
            get;
            set;
        }
        internal bool IsIKSEnabled { get; set; }

        internal double TimeDifferenceConnectToConnected { get; set; }

        internal string AtomState { get; set; }

        internal double TimeTakenToCheckInternet { get; set; }

        internal double TimeTakenToOptimize { get; set; }

        internal double TimeTakenToMultiportScan { get; set; }

        internal double TimeTakenToBuildServerQueue { get; set; }

        internal double TimeTakenToValidateHost { get; set; }

        internal double TimeTakenToValidateVPNProperties { get; set; }

        internal double TimeTakenToValidateHostLocally { get; set; }

        internal double TimeTakenToFindRASorOVPNConfiguration { get; set; }

        internal double TimeTakenByValidationAndPerformPreliminaries { get; set; }

        internal double TotalTimeTakenBySDK { get; set; }

        internal bool IsFilterProvided { get; set; }

        internal string ServiceInstallationStatus { get; set; }
        internal string TimeTakenToEnableService { get; set; }

        internal string ServiceEnableFailed { get; set; }

        internal string ServiceErrorMessage { get; set; }

        internal bool IsRecommendedProtocolEnabled { get; set; }
        internal string RecommendedProtocolSlug { get; set; }

        public bool IKSIsEnabled { get; set; }

        public bool IsReconnecting { get; set; }

        public string NASIdentifier { get; set; }

        public bool IsFiltered { get; set; }

        /// <summary>
        /// Nullable so that no filter can be told apart from a default filter type.
        /// </summary>
        public ServerFilterType? FilterType { get; set; }

        public ConnectionType ConnectionType { get; set; }
        internal double TimeTakenToGetAdapterState { get; set; }
        internal bool IsTapInstalledDuringConnection { get; set; }

        internal bool IsTapAdapterAlreadyConnected { get; set; }

        internal bool IsTapAdapterAlreadyInstalled { get; set; }

        internal bool IsTapAdapterEnabled { get; set; }

        internal string TapAdapterStatus { get; set; }

        internal bool IsProtocolSwitchEnabled { get; set; }

        internal string TimeTakenToScanTelnetPort { get; set; }

        internal int TelnetPort { get; set; }

        internal ReconnectType ReconnectType { get; set; }
    }
}

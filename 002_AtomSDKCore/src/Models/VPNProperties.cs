/*
 * Describes one VPN connection request and validates it as it is built. Each public constructor
 * checks its required inputs with HelperMethods.ThrowIfNullOrEmpty, which throws a
 * ValidationException carrying that constructor's error code, and then records the kind of target
 * in ConnectionType. Country, channel and city requests may leave out the protocol, which turns on
 * IsRecommendedProtocolEnabled instead. Two pairs of setters keep their options exclusive:
 * UseOptimization with UseSmartDialing, and AutomaticPort with ManualPort.
 */
using Atom.Core.Enums;
using Atom.Core.Exceptions;
using Atom.Core.Models;
using Atom.Core.Models.Exceptions;
using Atom.SDK.Core.Enumerations;
using Atom.SDK.Core.Enumerations.AtomShield;
using Atom.SDK.Core.Exceptions;
using Atom.SDK.Core.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Atom.SDK.Core.Models
{
    public class VPNProperties
    {
        [JsonIgnore]
        bool _useOptimization;
        [JsonIgnore]
        bool _useSmartDialing;
        [JsonIgnore]
        bool _automaticPort;
        [JsonIgnore]
        int _manualPort;
        public string DedicatedHostName { get; private set; }
        public string PSK { get; private set; }
        public Country Country { get; private set; }
        public Channel Channel { get; private set; }
        public City City { get; private set; }
        public Protocol Protocol { get; internal set; }
        /// <summary>
        /// The secondary and tertiary protocols can be set publicly, and no constructor validates
        /// them.
        /// </summary>
        public Protocol SecondaryProtocol { get; set; }
        public Protocol TertiaryProtocol { get; set; }
        int[] DataCenters { get; set; }
        /// <summary>
        /// Setting true clears UseSmartDialing, whose setter reacts only to true, so the pair
        /// cannot recurse. Setting false changes nothing else, so both flags may be false but never
        /// both true.
        /// </summary>
        public bool UseOptimization
        {
            get { return _useOptimization; }
            set
            {
                _useOptimization = value;
                if (value)
                {
                    UseSmartDialing = false;
                }
            }
        }
        /// <summary>
        /// Mirror of UseOptimization: setting true here clears it.
        /// </summary>
        public bool UseSmartDialing
        {
            get { return _useSmartDialing; }
            set
            {
                _useSmartDialing = value;
                if (value)

                {
                    UseOptimization = false;
                }
            }
        }

        internal string ConnectionMethod { get; set; }
        internal bool IsRecommendedProtocolEnabled { get; private set; }
        internal string RecommendedProtocolSlug { get; set; }
        [JsonProperty(PropertyName = "status")]
        internal bool DedicatedIPVerificationStatus { get; set; }
        public bool UseSplitTunneling { get; set; }
        /// <summary>
        /// Setting true forces ManualPort to 0; the ManualPort setter acts only on values above 0,
        /// so this does not bounce back. Example: setting ManualPort to 443 and then AutomaticPort
        /// to true leaves ManualPort at 0.
        /// </summary>
        public bool AutomaticPort
        {
            get
            {
                return _automaticPort;
            }
            set
            {
                _automaticPort = value;
                if (_automaticPort)
                {
                    ManualPort = 0;
                }
            }
        }
        /// <summary>
        /// A value above 0 turns AutomaticPort off; 0 or a negative value is stored without
        /// touching AutomaticPort, so AutomaticPort false and ManualPort 0 can exist together.
        /// </summary>
        public int ManualPort
        {
            get
            {
                return _manualPort;
            }
            set
            {
                _manualPort = value;
                if (_manualPort > 0)
                {
                    AutomaticPort = false;
                }
            }
        }
        /// <summary>
        /// Set only by the constructor that takes a configuration; otherwise it stays null.
        /// </summary>
        public string Configuration { get; private set; }

        public List<SmartConnectTag> SmartConnectTags { get; private set; }
        public bool EnableIKS { get; set; }
        public bool EnableDNSLeakProtection { get; set; }
        public bool EnableIPv6LeakProtection { get; set; }
        public ServerFilter ServerFilter { get; set; }
        internal ConnectionType ConnectionType { get; set; }

        public Dictionary<string, object> AdditionalProperties { get; set; }

        /// <summary>
        /// DoCheckInternetConnectivity and EnableProtocolSwitch start as true, unlike every other
        /// bool here, so callers must turn them off explicitly.
        /// </summary>
        public bool DoCheckInternetConnectivity { get; set; } = true;

        public bool EnableProtocolSwitch { get; set; } = true;

        public List<AtomShieldFeatureType> AtomShieldFeatures { get; set; }

        /// <summary>
        /// Whether a failed dial moves on to another server.
        /// </summary>
        public bool UseFailover { get; set; }

        public bool UseTunnelAdapterForOpenVPNDialing { get; set; }

        /// <summary>
        /// Leaves everything at its default with no validation; ConnectionType keeps its enum
        /// default.
        /// </summary>
        internal VPNProperties()
        {

        }

        /// <summary>
        /// Country and its CountrySlug are checked with code 5035. A protocol, when given, is
        /// checked on its slug after trimming, so a whitespace-only slug is tested as "" (5036).
        /// Without a protocol, IsRecommendedProtocolEnabled is set and Protocol stays null.
        /// </summary>
        public VPNProperties(Country country, Protocol protocol = null)
        {
            HelperMethods.ThrowIfNullOrEmpty(country, new ValidationException(AtomErrorCodes.Code_5035, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5035)));
            HelperMethods.ThrowIfNullOrEmpty(country.CountrySlug, new ValidationException(AtomErrorCodes.Code_5035, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5035)));
            if (protocol != null)
            {
                HelperMethods.ThrowIfNullOrEmpty(protocol.ProtocolSlug?.Trim(), new ValidationException(AtomErrorCodes.Code_5036, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5036)));
                Protocol = protocol;
            }
            else
            {
                this.IsRecommendedProtocolEnabled = true;
            }
            this.Country = country;
            ConnectionType = ConnectionType.Country;
        }

        /// <summary>
        /// Only the pre-shared key is required (5071). Setting both dialing flags to false just
        /// writes false into fields that already start false, because neither setter cascades on
        /// false.
        /// </summary>
        public VPNProperties(string psk)
        {
            HelperMethods.ThrowIfNullOrEmpty(psk, new ValidationException(AtomErrorCodes.Code_5071, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5071)));
            PSK = psk;
            UseOptimization = false;
            UseSmartDialing = false;
            ConnectionType = ConnectionType.PSK;
        }

        /// <summary>
        /// Protocol is checked before the host name, so when both are missing the exception carries
        /// 5036, not 5070.
        /// </summary>
        public VPNProperties(string dedicatedHostName, Protocol protocol)
        {
            HelperMethods.ThrowIfNullOrEmpty(protocol, new ValidationException(AtomErrorCodes.Code_5036, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5036)));
            HelperMethods.ThrowIfNullOrEmpty(dedicatedHostName, new ValidationException(AtomErrorCodes.Code_5070, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5070)));
            DedicatedHostName = dedicatedHostName;
            Protocol = protocol;
            UseOptimization = false;
            UseSmartDialing = false;
            ConnectionType = ConnectionType.Manual;
        }

        /// <summary>
        /// For an OpenVPN protocol the configuration is required (5084) and kept; for any other
        /// protocol the argument is ignored and Configuration becomes an empty string.
        /// </summary>
        public VPNProperties(string dedicatedHostName, Protocol protocol, string configuration)
        {
            HelperMethods.ThrowIfNullOrEmpty(protocol, new ValidationException(AtomErrorCodes.Code_5036, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5036)));
            HelperMethods.ThrowIfNullOrEmpty(dedicatedHostName, new ValidationException(AtomErrorCodes.Code_5070, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5070)));
            if (protocol != null && protocol.IsOpenVpnProtocol)
            {
                HelperMethods.ThrowIfNullOrEmpty(configuration, new ValidationException(AtomErrorCodes.Code_5084, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5084)));
                Configuration = configuration;
            }
            else
            {
                Configuration = string.Empty;
            }
            DedicatedHostName = dedicatedHostName;
            Protocol = protocol;
            UseOptimization = false;
            UseSmartDialing = false;
            ConnectionType = ConnectionType.ManualWithConfig;


        }

        /// <summary>
        /// Channel and its Id are both checked with code 5088; the protocol is handled the same way
        /// as in the country constructor.
        /// </summary>
        public VPNProperties(Channel channel, Protocol protocol = null)
        {
            HelperMethods.ThrowIfNullOrEmpty(channel, new ValidationException(AtomErrorCodes.Code_5088, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5088)));
            HelperMethods.ThrowIfNullOrEmpty(channel.Id, new ValidationException(AtomErrorCodes.Code_5088, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5088)));
            if (protocol != null)
            {
                HelperMethods.ThrowIfNullOrEmpty(protocol.ProtocolSlug?.Trim(), new ValidationException(AtomErrorCodes.Code_5036, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5036)));
                Protocol = protocol;
            }
            else
            {
                IsRecommendedProtocolEnabled = true;
            }
            Channel = channel;
            UseOptimization = false;
            UseSmartDialing = false;
            ConnectionType = ConnectionType.Channel;
        }

        /// <summary>
        /// The city, its Id and its CountrySlug all report code 5089. Only UseSmartDialing is set
        /// here, so UseOptimization keeps its false default.
        /// </summary>
        public VPNProperties(City city, Protocol protocol = null)
        {
            HelperMethods.ThrowIfNullOrEmpty(city, new ValidationException(AtomErrorCodes.Code_5089, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5089)));
            HelperMethods.ThrowIfNullOrEmpty(city.Id, new ValidationException(AtomErrorCodes.Code_5089, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5089)));
            HelperMethods.ThrowIfNullOrEmpty(city.CountrySlug, new ValidationException(AtomErrorCodes.Code_5089, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5089)));
            if (protocol != null)
            {
                HelperMethods.ThrowIfNullOrEmpty(protocol.ProtocolSlug?.Trim(), new ValidationException(AtomErrorCodes.Code_5036, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5036)));
                Protocol = protocol;
            }
            else
            {
                IsRecommendedProtocolEnabled = true;
            }
            City = city;
            UseSmartDialing = false;
            ConnectionType = ConnectionType.City;
        }
        /// <summary>
        /// Protocol is required (5036); the tag list is stored as given, so it may be null.
        /// </summary>
        public VPNProperties(Protocol protocol, List<SmartConnectTag> smartConnectTags = null)
        {
            HelperMethods.ThrowIfNullOrEmpty(protocol, new ValidationException(AtomErrorCodes.Code_5036, AtomErrorCodes.GetErrorMessage(AtomErrorCodes.Code_5036)));

            Protocol = protocol;
            SmartConnectTags = smartConnectTags;
            UseOptimization = false;
            UseSmartDialing = false;

            ConnectionType = ConnectionType.SmartConnect;
        }
    }
}

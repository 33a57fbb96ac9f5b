/*
 * Holds the SDK's process-wide settings in one static class, together with `Urls`, its table of
 * default endpoints. Most members are read-only getters that rebuild a path or URL on every read.
 * Installation and data folders are built from the ProgramFiles and ProgramData environment
 * variables. PAAS API URLs join the mutable `CurrentBaseURL` with a relative path from `ApiUrls`.
 * That base URL is first read from the registry in the static constructor, and `ChangeBaseURL` can
 * later switch it between the primary and secondary hosts. `AppSettings`, `ApiUrls` and
 * `ParentApplicationName` create their value on first read and cache it in a private field.
 */
using Atom.Core;
using Atom.Core.Exceptions;
using Atom.Core.Models;
using Atom.SDK.Core.Enumerations;
using Atom.SDK.Core.Helpers;
using Atom.SDK.Core.Models;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Hubs;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Atom.SDK.Core
{
	/// <summary>
	/// Static holder whose properties act as shared mutable state for the SDK, so a value written
	/// by one component is what every other reader sees next.
	/// </summary>
	internal static class Common
    {
		///<summary>
		/// Defines The Name Of The Windows Service
		///</summary>
        internal static string AtomServiceName { get; set; } = "AtomService";

        /// <summary>
        /// Inventory lists plus VPN and session values kept here between calls; none is initialised
        /// in this class, so each stays null until assigned.
        /// </summary>
        internal static List<Protocol> Protocols { get; set; }
        internal static List<Country> Countries { get; set; }
        internal static List<City> Cities { get; set; }
        internal static List<Channel> Channels { get; set; }
        internal static VPNProperties VPNProperties { get; set; }

        internal static Credentials Credentials { get; set; }
        internal static string LastSuccessURL { get; set; }
        internal static string UUID { get; set; }
        internal static string WhiteLabeledAdapterName { get; set; }
        /// <summary>
        /// This key is used for store the TAP Adapter Installer error message that we get from 
        /// TapAdapterInstaller method, is the field works as a class property
        /// </summary>
        internal static string TapAdapterInstallerErrorMessage { get; set; }
        internal static string WhiteLabeledBaseUrl = "";
        /// <summary>
        /// Backing cache for AppSettings; once set, the configuration file is not reopened.
        /// </summary>
        internal static Configuration _appSettings;
        /// <summary>
        /// Lazily opens a separate configuration file named Atom.SDK.Net.dll.config instead of the
        /// host application's own config.
        /// </summary>
        internal static Configuration AppSettings
        {
            get
            {
                if (_appSettings == null)
                {
                    ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
                    // DirectoryInfo over the assembly's file path has the folder containing the
                    // assembly as its Parent, so the config file is looked up next to the SDK DLL.
                    string configFilePath = new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent.FullName + "\\Atom.SDK.Net.dll.config";
                    configFileMap.ExeConfigFilename = configFilePath;
                    _appSettings = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
                }
                return _appSettings;
            }
        }
        /// <summary>
        /// Backing field for ApiUrls, created on first read when nothing has been assigned.
        /// </summary>
        private static Urls _ApiUrls;

        /// <summary>
        /// Builds the full path of rasdial.exe in the Windows system directory on each read.
        /// </summary>
        internal static string PATH_RASDIAL { get { return System.Environment.SystemDirectory + "\\rasdial.exe"; } }
        internal static string OPENVPN_SERVICE_NAME { get { return "OpenVpnService"; } }
        internal static string OPENVPN_ADAPTER_NAME { get { return "TAP-Windows Adapter V9"; } }

        /// <summary>
        /// Asset and log folders sit under the Atom folder in ProgramData, not under Program Files.
        /// </summary>
        internal static string ASSET_DIR { get { return Common.AtomProgramDataPath + "\\" + ASSET_FOLDER_NAME; } }
        internal static string LOG_DIR { get { return Common.AtomProgramDataPath + "\\logs"; } }

        /// <summary>
        /// Stealth names and path are all returned as empty strings.
        /// </summary>
        internal static string STEALTH_ADAPTER_NAME { get { return string.Empty; } }
        internal static string STEALTH_SERVICE_NAME { get { return string.Empty; } }
        internal static string STEALTH_CLIENT_PATH { get { return string.Empty; } }

        /// <summary>
        /// Calls GetIdentifier on every read.
        /// </summary>
        internal static string Identifier { get { return GetIdentifier(); } }

        /// <summary>
        /// OpenVPN client configuration lines; the management line uses port 31749, the first entry
        /// of TelnetDefaultPortList, and the final remote line still carries the $ServerToDial,
        /// {PortToDial} and $ProtocolToDial tokens to be replaced with real values.
        /// </summary>
        internal static List<string> OPENVPN_Config_Lines = new List<string>
        {
          "client",
          "dev tun",
          "persist-key",
          "persist-tun",
          "connect-timeout 30",
          "connect-retry-max 1",
          "connect-retry 3",
          "resolv-retry 15",
          "tls-auth Wdc.key 1",
          "cipher AES-256-CBC",
          "comp-lzo",
          "verb 1",
          "mute 20",
          "mute-replay-warnings",
          "float",
          "ifconfig-nowarn",
          "auth-user-pass login.conf",
          "tls-exit",
          "hand-window 30",
          "ping-exit 30",
          "management-query-passwords",
          "auth-retry nointeract",
          "management 127.0.0.1 31749",
          "route-method exe",
          "route-delay 2",
          "route 0.0.0.0 0.0.0.0",
          "remote $ServerToDial {PortToDial} $ProtocolToDial"
        };

        /// <summary>
        /// Extra OpenVPN directives: the pull-filter line ignores a pushed redirect-gateway, and
        /// the default route through vpn_gateway gets metric 9999, so any route with a lower metric
        /// is preferred over it.
        /// </summary>
        internal static List<string> OPENVPN_Split_Routes = new List<string>
        {
          "pull-filter ignore redirect-gateway",
          "route 0.0.0.0 0.0.0.0 vpn_gateway 9999",
          "route vpn_gateway 255.255.255.255 net_gateway"
        };

        /// <summary>
        /// Starts as an empty list, while the matching string form names the range 9040-9049, which
        /// is ten ports.
        /// </summary>
        internal static List<int> TelnetPortDefaultRange = new List<int>() { };
        internal static string TelnetPortDefaultRangeString = "9040-9049";
        /// <summary>
        /// Five consecutive management ports, 31749 through 31753.
        /// </summary>
        internal static List<int> TelnetDefaultPortList = new List<int>() { 31749, 31750, 31751, 31752, 31753 };
        /// <summary>
        /// OpenVPN directive text kept apart from the template lines above, so it is only applied
        /// where code adds it.
        /// </summary>
        internal static string OPENVPN_DNSLeakCommand = "block-outside-dns";

        internal static string ASSET_FOLDER_NAME { get { return "asset"; } }
        internal static string Utility_FolderName { get { return "Utility"; } }
        internal static string Ovpn_FolderName { get { return "ovpn"; } }
        internal static string DriverFolderPath_Windows10x86 { get { return "driver/windows10/x86"; } }
        internal static string DriverFolderPath_Windows10x64 { get { return "driver/windows10/x64"; } }
        internal static string DriverFolderPath_Windowsx86 { get { return "driver/windows/x86"; } }
        internal static string DriverFolderPath_Windowsx64 { get { return "driver/windows/x64"; } }
        internal static string AtomService_FolderName { get { return "AtomService"; } }
        internal static string Utility_WriteFileName { get { return "PingInfoHostAddresses.txt"; } }
        internal static string Utility_ReadFileName { get { return "PingInfoHostAddressesWithLatencies.txt"; } }
        internal static string OvpnAdapterName { get { return "tap-windows adapter v9"; } }
        internal static string AtomInstallationLog { get { return "AtomInstallationLog.txt"; } }
        internal static string HOST_FINISHER_CS_FILE_NAME { get { return "HostFinisher.bat"; } }
        internal static string ACTUAL_DESKTOP_ICON_PATH { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory); } }
        internal static string ACTUAL_START_MENU_ICON_PATH { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonPrograms); } }
        /// <summary>
        /// Decrypted through CryptoHelper on every read; the result is not cached.
        /// </summary>
        internal static string StagingToken { get { return CryptoHelper.Decrypt("ENCRYPTED_STAGING_TOKEN_PLACEHOLDER"); } }
        /// <summary>
        /// Decrypts the telemetry_key of the current ApiUrls, so replacing ApiUrls changes the
        /// token returned.
        /// </summary>
        internal static string GetToken { get { return CryptoHelper.Decrypt(ApiUrls.telemetry_key); } }
        internal static string SplitTunnelingDriverName { get { return "avpndriver"; } }
        internal static string ServiceNameKey { get { return "ServiceName"; } }
        internal static string LastServiceNameKey { get { return "LastServiceName"; } }
        internal static string ServiceWhiteSpaceCharacter { get { return "{sp}"; } }
        internal static string AtomServiceInstallationErrorKey { get { return "AtomServiceInstallationError"; } }
        internal static string SplitTunnelingInstallationErrorKey { get { return "SplittunnelingInstallationError"; } }

        /// <summary>
        /// Connected-location lookups allow 3 attempts; 3 * 1000 gives a 3000 ms gap between
        /// retries, the same value as the initial delay below.
        /// </summary>
        internal const int ConnectedLocationAttempts = 3;
        internal const int ConnectedLocationReattemptsDurationInMilliseconds = 3 * 1000;
        internal const int DelayForGetConnectedLocationInMilliseconds = 3000;
        internal static bool IsIPAppliedForSplitTunneling { get; set; }

        internal static string CurrentBaseURL { get; set; }
        internal static int ResellerID { get; set; }

        /// <summary>
        /// Prefers ProgramFiles(x86) when that variable exists, as it does on 64-bit Windows, and
        /// otherwise falls back to ProgramFiles.
        /// </summary>
        internal static string ProgramFilePath
        {
            get
            {
                if (System.Environment.GetEnvironmentVariables()["ProgramFiles(x86)"] != null)
                {
                    return System.Environment.GetEnvironmentVariables()["ProgramFiles(x86)"].ToString();
                }
                else
                {
                    return System.Environment.GetEnvironmentVariables()["ProgramFiles"].ToString();
                }
            }
        }

        /// <summary>
        /// Reads the ProgramData environment variable on each call.
        /// </summary>
        internal static string ProgramDataPath
        {
            get
            {
                return System.Environment.GetEnvironmentVariables()["ProgramData"].ToString();
            }
        }

        /// <summary>
        /// Both Atom roots append "\Atom"; for example, a ProgramData of C:\ProgramData gives
        /// C:\ProgramData\Atom.
        /// </summary>
        internal static string AtomProgramFilePath
        {
            get
            {
                return ProgramFilePath + "\\Atom";
            }
        }
        internal static string AtomProgramDataPath
        {
            get
            {
                return ProgramDataPath + "\\Atom";
            }
        }

        /// <summary>
        /// Utility tools live directly under the Atom program folder, while ovpn files and drivers
        /// sit under its AtomService subfolder.
        /// </summary>
        internal static string UtilityFolderPath 
        {
            get
            {
                return Common.AtomProgramFilePath + "\\" + Utility_FolderName;
            }
        }

        internal static string OvpnFolderPath 
        {
            get
            {
                return Common.AtomProgramFilePath + "\\" + AtomService_FolderName + "\\" + Ovpn_FolderName;
            }
        }

        /// <summary>
        /// Driver folders join backslash-separated parents with forward-slash relative parts, such
        /// as ...\Atom\AtomService\driver/windows10/x86.
        /// </summary>
        internal static string DriverFolderPathWindows10x86
        {
            get
            {
                return Common.AtomProgramFilePath + "\\" + AtomService_FolderName + "\\" + DriverFolderPath_Windows10x86;
            }
        }
        internal static string DriverFolderPathWindows10x64
        {
            get
            {
                return Common.AtomProgramFilePath + "\\" + AtomService_FolderName + "\\" + DriverFolderPath_Windows10x64;
            }
        }
        internal static string DriverFolderPathWindowsx86
        {
            get
            {
                return Common.AtomProgramFilePath + "\\" + AtomService_FolderName + "\\" + DriverFolderPath_Windowsx86;
            }
        }
        internal static string DriverFolderPathWindowsx64
        {
            get
            {
                return Common.AtomProgramFilePath + "\\" + AtomService_FolderName + "\\" + DriverFolderPath_Windowsx64;
            }
        }
        internal static string AtomServiceFolderPath
        {
            get
            {
                return Common.AtomProgramFilePath + "\\" + AtomService_FolderName;
            }
        }

        /// <summary>
        /// Chooses the RAS adapter name in order of precedence: the white-labelled name first, then
        /// the RAS_ADAPTER_NAME key from AppSettings, and "Atom" when both are null, empty or
        /// whitespace.
        /// </summary>
        internal static string RAS_ADAPTER_NAME
        {
            get
            {
                if (WhiteLabeledAdapterName.IsNotNullOrEmptyOrWhitespace())
                {
                    return WhiteLabeledAdapterName;
                }
                else if (AppSettings.Get("RAS_ADAPTER_NAME").IsNotNullOrEmptyOrWhitespace())
                {
                    return AppSettings.Get("RAS_ADAPTER_NAME");
                }
                return "Atom";
            }
        }
        /// <summary>
        /// Getter creates a Urls with its built-in defaults if none is set; the setter lets every
        /// URL property below switch to another set of endpoints at once.
        /// </summary>
        internal static Urls ApiUrls
        {
            get
            {
                if (_ApiUrls == null)
                {
                    _ApiUrls = new Urls();
                }

                return _ApiUrls;
            }
            set
            {
                _ApiUrls = value;
            }
        }
        /// <summary>
        /// Adds a trailing slash when CurrentBaseURL lacks one, so relative paths such as
        /// "auth/v1/accessToken" join as base + "/" + path; CurrentBaseURL must be set before any
        /// PAASAPI_ or Get...Url property that uses it is read.
        /// </summary>
        private static string PAASAPI_Base
        {
            get
            {
                string baseUrl = CurrentBaseURL;
                if (!baseUrl.EndsWith("/"))
                {
                    return baseUrl + "/";
                }
                return baseUrl;
            }
        }
        /// <summary>
        /// Each PAAS endpoint is rebuilt on every read, so a change to CurrentBaseURL or ApiUrls
        /// applies to the next request at once.
        /// </summary>
        internal static string PAASAPI_accessToken { get { return PAASAPI_Base + ApiUrls.auth_accessToken; } }
        internal static string PAASAPI_getServersWithoutPsk { get { return PAASAPI_Base + ApiUrls.speedtest_getServersWithoutPsk; } }
        internal static string PAASAPI_getServers { get { return PAASAPI_Base + ApiUrls.speedtest_getServers; } }
        internal static string PAASAPI_generateUser { get { return PAASAPI_Base + ApiUrls.vam_generate; } }
        internal static string PAASAPI_verifyDedicatedIpUser { get { return PAASAPI_Base + ApiUrls.vap_verifyDedicatedIpUser; } }
        internal static string PAASAPI_getLastConnectionDetails { get { return PAASAPI_Base + ApiUrls.ca_getLastConnectionDetails; } }
        internal static string PAASAPI_postVpnError { get { return PAASAPI_Base + ApiUrls.ca_postVpnError; } }
        /// <summary>
        /// Returns the same base as PAASAPI_Base.
        /// </summary>
        private static string PAAS_Base_Assets
        {
            get
            {
                return PAASAPI_Base;
            }
        }
        internal static string PAASAPI_getSmartConnect { get { return PAASAPI_Base + ApiUrls.inventory_getSmartConnect; } }
        internal static string PAASAPI_getProtocols { get { return PAASAPI_Base + ApiUrls.inventory_getProtocols; } }
        internal static string PAASAPI_getCountries { get { return PAASAPI_Base + ApiUrls.inventory_getCountries; } }
        internal static string PAASAPI_getChannels { get { return PAASAPI_Base + ApiUrls.inventory_getChannels; } }
        internal static string PAASAPI_getCities { get { return PAASAPI_Base + ApiUrls.inventory_getCities; } }
        internal static string PAASAPI_getDataCenters { get { return PAASAPI_Base + ApiUrls.inventory_getAllDatacenters; } }
        internal static string PAASAPI_getOvpnConfiguration { get { return PAASAPI_Base + ApiUrls.inventory_getOvpnConfiguration; } }
        internal static string PAASAPI_getResellerMixpanelEvent { get { return PAASAPI_Base + ApiUrls.inventory_getResellerMixpanelEvent; } }

        /// <summary>
        /// The IP location URL uses the base_url_dialerxn host rather than CurrentBaseURL, so base
        /// URL switching does not affect it.
        /// </summary>
        internal static string GetIPLocationUrl { get { return ApiUrls.base_url_dialerxn + ApiUrls.ip_location; } }
        /// <summary>
        /// These three return absolute URLs from ApiUrls unchanged, with no base prefix.
        /// </summary>
        internal static string GetLocalJsonUrl { get { return ApiUrls.S3_localJson; } }
        internal static string GetApiUrlsJsonUrl { get { return ApiUrls.S3_ApiUrl; } }
        internal static string GetRemoteConfigUrl { get { return ApiUrls.S3_RemoteConfigURL; } }
        internal static string GetConfigWithValidateHostUrl { get { return PAASAPI_Base + ApiUrls.inventory_validateDedicatedIp; } }
        internal static string GetAcknowledgmentServersUrl { get { return PAASAPI_Base + ApiUrls.inventory_getAcknowledgmentServers; } }
        /// <summary>
        /// The smart-connect country URL and the connected-location URL point to the same
        /// ipmanagement endpoint.
        /// </summary>
        internal static string GetConnectedCountryForSmartConnectURL { get { return PAASAPI_Base + ApiUrls.ipmanagement_iplocation; } }
        internal static string GetConnectedLocationURL { get { return PAASAPI_Base + ApiUrls.ipmanagement_iplocation; } }
        internal static string GetIPToLocationURL { get { return PAASAPI_Base + ApiUrls.ipmanagement_ip2location; } }

        internal static int TimeoutForOpenVPN { get; set; }

        /// <summary>
        /// Key names for request parameters and headers; X-AccessToken is the key that carries the
        /// access token.
        /// </summary>
        internal static string PARAM_secretKey_key { get { return "secretKey"; } }
        internal static string PARAM_refreshToken_key { get { return "refreshToken"; } }
        internal static string PARAM_grantType_key { get { return "grantType"; } }

        internal static string PARAM_AccessToken_key { get { return "X-AccessToken"; } }
        internal static string PARAM_sPsk_key { get { return "sPsk"; } }
        internal static string PARAM_sIp_key { get { return "sIp"; } }
        internal static string PARAM_sUsername_key { get { return "sUsername"; } }
        internal static string PARAM_iResellerId_key { get { return "iResellerId"; } }
        internal static string PARAM_uuid_key { get { return "uuid"; } }
        internal static string PARAM_sUserIp_key { get { return "sUserIp"; } }
        internal static string PARAM_sHost { get { return "sHost"; } }
        internal static string PARAM_iProtocol { get { return "iProtocol"; } }
        internal static string PARAM_sServerFilter_key { get { return "sServerFilter"; } }
        internal static string PARAM_sProtocol { get { return "sProtocol"; } }
        internal static string PARAM_sProtocolSlug { get { return "sProtocolSlug"; } }
        internal static string PARAM_iCountryId_key { get { return "iCountryId"; } }
        internal static string PARAM_sCountrySlug_key { get { return "sCountrySlug"; } }
        internal static string PARAM_iChannelId_key { get { return "iChannelId"; } }
        internal static string PARAM_iCityId_key { get { return "iCityId"; } }
        internal static string PARAM_iProtocolNumber1_key { get { return "iProtocolNumber1"; } }
        internal static string PARAM_iProtocolNumber2_key { get { return "iProtocolNumber2"; } }
        internal static string PARAM_iProtocolNumber3_key { get { return "iProtocolNumber3"; } }
        internal static string PARAM_sProtocolSlug1_key { get { return "sProtocolSlug1"; } }
        internal static string PARAM_sProtocolSlug2_key { get { return "sProtocolSlug2"; } }
        internal static string PARAM_sProtocolSlug3_key { get { return "sProtocolSlug3"; } }

        internal static IHubProxy HubProxy { get; set; }
        internal static AtomConfiguration AtomConfiguration { get; set; }

        internal static bool IsConnectedWithOVPN { get; set; }

        internal static string PARAM_sDeviceType_key { get { return "sDeviceType"; } }
        internal static string PARAM_sDeviceType_value { get { return "windows"; } }

        /// <summary>
        /// These texts match lines in OPENVPN_Config_Lines; the management value omits the port.
        /// </summary>
        internal static string PARAM_pass { get { return "management-query-passwords"; } }
        internal static string PARAM_auth { get { return "auth-retry nointeract"; } }
        internal static string PARAM_management { get { return "management 127.0.0.1"; } }

        internal static string SignalRErrorMessage { get; set; }
        internal static string ServiceErrorMessage { get; set; }
        internal static bool IsAuthProvided { get; set; }

        /// <summary>
        /// Cache for ParentApplicationName; null, empty or whitespace counts as not yet resolved.
        /// </summary>
        private static string _parentApplicationName;
        internal static string ParentApplicationName
        {
            get
            {
                // A cached value that is null, empty or whitespace is resolved again on the next
                // read, so an empty lookup result is retried each time.
                if (_parentApplicationName.IsNotNullOrEmptyOrWhitespace())
                {
                    return _parentApplicationName;
                }
                _parentApplicationName = HelperMethods.GetParentApplicationName();
                return _parentApplicationName;
            }
            set
            {
                _parentApplicationName = value;
            }
        }

        /// <summary>
        /// Returns a fixed string.
        /// </summary>
        private static string GetIdentifier()
        {
            return "APP_IDENTIFIER_PLACEHOLDER";
        }

        internal static string LOCAL_FILE_NAME { get { return "localdata.json"; } }
        internal static string LOCAL_EVENTS_FILE_NAME { get { return "local.json"; } }
        internal static string LOCAL_REMOTE_CONFIG_FILE_NAME { get { return "remoteConfig.json"; } }

        /// <summary>
        /// CodeBase is a file URI, so after taking its directory name the first six characters are
        /// cut to drop the URI prefix and leave a plain folder path.
        /// </summary>
        internal static string AppDirectory { get { return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6); } }
        internal static string GatewayAddress { get; set; }
        internal static string OSName { get { return HelperMethods.GetOSName(); } }

        /// <summary>
        /// Refreshes the shared GatewayAddress; an empty string is stored when no gateway is found.
        /// </summary>
        internal static void GetGatewayAddress()
        {
            GatewayAddress = GetGatewayAddresses();
        }

        /// <summary>
        /// Checks only interfaces whose lower-cased name contains "local area" or "wlan", and
        /// returns the first gateway address found, or "" if none.
        /// </summary>
        internal static string GetGatewayAddresses()
        {
            string result = "";
            try
            {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var networkInterface in networkInterfaces)
                {
                    if (networkInterface.Name.ToLower().Contains("local area") || networkInterface.Name.ToLower().Contains("wlan"))
                    {
                        try
                        {
                            // An interface without gateways makes FirstOrDefault return null, so
                            // reading Address throws; the inner catch skips that interface and the
                            // loop goes on.
                            result = networkInterface.GetIPProperties().GatewayAddresses.FirstOrDefault().Address.ToString();
                            // Stops at the first matching interface that yields a non-empty
                            // gateway.
                            if (!string.IsNullOrEmpty(result))
                            {
                                break;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            { }

            // Any failure listing interfaces is swallowed, so callers get "" rather than an
            // exception.
            return result;
        }

        /// <summary>
        /// Returns only the path part of an absolute URL, such as "/auth/v1/accessToken"; new Uri
        /// throws on a relative or malformed string.
        /// </summary>
        internal static string GetEndPoint(string url)
        {
            Uri uri = new Uri(url);

            if (uri != null)
                return uri.AbsolutePath;
            else
                return url;
        }

        /// <summary>
        /// apiUrl is a host name compared with hosts from GetHostName. isRetry reports whether it
        /// matches the last successful host while being neither the primary nor the secondary host.
        /// </summary>
        internal static void ChangeBaseURL(string apiUrl, out bool isRetry)
        {
            if (apiUrl == LastSuccessURL.GetHostName() && apiUrl != ApiUrls.base_url.GetHostName() && apiUrl != ApiUrls.secondary_base_url.GetHostName())
            {
                isRetry = true;
            }
            else
            {
                isRetry = false;
            }

            // Changes the base to whichever configured host did not fail: any host other than the
            // primary switches to base_url, and a failure on the primary host switches to
            // secondary_base_url.
            if (apiUrl != ApiUrls.base_url.GetHostName())
            {
                CurrentBaseURL = ApiUrls.base_url;
            }
            else if (apiUrl != ApiUrls.secondary_base_url.GetHostName())
            {
                CurrentBaseURL = ApiUrls.secondary_base_url;
            }
        }

        /// <summary>
        /// Runs once before first use of Common; a failure reading the registry is swallowed,
        /// leaving CurrentBaseURL null until set elsewhere.
        /// </summary>
        static Common()
        {
            try
            {
                Common.CurrentBaseURL = HelperMethods.ReadUrlFromRegistry();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Endpoint table with default values in plain mutable fields; PAAS entries are relative paths
    /// joined to the current base by Common, while the rest are full URLs used as they are.
    /// </summary>
    class Urls
    {
        #region
        /// <summary>
        /// Primary and secondary hosts that ChangeBaseURL moves between; the dialer host serves
        /// only the ip_location path.
        /// </summary>
        internal string secondary_base_url = "https://secondary-api.example/";
        internal string base_url = "https://api.example/";
        internal string base_url_dialerxn = "https://dialer.example/";

        /// <summary>
        /// Relative paths with no leading slash, because PAASAPI_Base already ends with one.
        /// </summary>
        internal string auth_accessToken = "auth/v1/accessToken";

        internal string speedtest_getServersWithoutPsk = "speedtest/v1/serversWithoutPsk";
        internal string speedtest_getServers = "speedtest/v1/getServers";

        internal string vam_generate = "vam/v1/generate";

        internal string vap_verifyDedicatedIpUser = "vap/v1/verifyDedicatedIpUser";

        internal string ca_getLastConnectionDetails = "ca/v1/getLastConnectionDetails";
        internal string ca_postVpnError = "ca/v1/postVpnError";

        internal string inventory_getProtocols = "inventory/v2/protocols";
        internal string inventory_getCountries = "inventory/v2/countries";
        internal string inventory_getChannels = "inventory/v2/channels";
        internal string inventory_getSmartConnect = "inventory/v1/smartconnect";
        internal string inventory_getCities = "inventory/v2/cities";
        internal string inventory_getAllDatacenters = "inventory/v1/getAllDatacenters";
        internal string inventory_getResellerMixpanelEvent = "inventory/v1/getResellerMixpanelEvent";
        internal string inventory_getOvpnConfiguration = "inventory/v2/configuration/ovpn";


        /// <summary>
        /// Carries its own query string and is appended to base_url_dialerxn, not to the PAAS base.
        /// </summary>
        internal string ip_location = "dialer/select-location/Dialer_XMLS/ip_location.php?method=json";

        internal string S3_localJson = "https://assets.example/windows/3.6.0";
        internal string S3_ApiUrl = "https://assets.example/windows/3.6.0/api_urls.json";
        internal string S3_RemoteConfigURL = "https://assets.example/windows/3.6.0/remoteconfig";

        /// <summary>
        /// Public host and three URLs kept for internet availability checks, ordered primary,
        /// secondary and tertiary.
        /// </summary>
        internal string internet_availability_public_dns = "google.com";
        internal string internet_availability_primary_url = "http://google.com";
        internal string internet_availability_secondary_url = "http://captive.apple.com";
        internal string internet_availability_tertiary_url = "https://assets.example/internet_connectivity.txt";

        internal string staging_congfig_URL = "http://staging-api.example/user/dedicated-ip/validate";
        internal string inventory_validateDedicatedIp = "vap/v1/host/validate";

        internal string ipmanagement_iplocation = "ipmanagement/v1/ip/location";

        internal string ipmanagement_ip2location = "ipmanagement/v1/ip2Location";

        internal string inventory_getAcknowledgmentServers = "inventory/v1/server/acknowledgmentServer";
        /// <summary>
        /// Encrypted value that Common.GetToken decrypts with CryptoHelper on each read.
        /// </summary>
        internal string telemetry_key = "ENCRYPTED_TELEMETRY_KEY_PLACEHOLDER";
        #endregion
    }
}

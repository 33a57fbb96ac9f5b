/*
 * Builds one entry of a Windows RAS phonebook as a bracketed section name plus key=value options,
 * and renders it as INI-style text. The main constructor fills in a fixed set of defaults, takes
 * the strategy and device names from the protocol, puts the host into PhoneNumber and maps split
 * tunneling onto IpPrioritizeRemote. Options the caller supplies are merged in last. ToString
 * walks EntryOptions, so whatever the dictionary holds at that moment is what gets written.
 */
using Atom.Core.Models;
using Atom.SDK.Core.Enumerations;
using System;
using System.Collections.Generic;
using System.Text;
namespace Atom.SDK.Core.Models
{
    internal class PhoneBookEntry
    {
        internal string EntryName { get; set; }
        Dictionary<string, string> _entryOptions;
        /// <summary>
        /// The getter creates an empty dictionary whenever the backing field is null, so it never
        /// returns null, even after null has been assigned through the setter.
        /// </summary>
        internal Dictionary<string, string> EntryOptions
        {
            get
            {
                if (_entryOptions == null)
                {
                    _entryOptions = new Dictionary<string, string>();
                }
                return _entryOptions;
            }
            set
            {
                _entryOptions = value;
            }
        }

        internal PhoneBookEntry(string entryName,
                                   string host,
                                   Protocol protocol,
                                   bool useSplitTunneling = false,
                                   Dictionary<string, string> additionalOptions = null)
        {
            EntryName = entryName;
            // Options are written through the indexer, which adds or overwrites, so writing a key
            // twice keeps its last value instead of throwing.
            EntryOptions["Encoding"] = "1";
            EntryOptions["PBVersion"] = "1";
            EntryOptions["Type"] = "2";
            EntryOptions["AutoLogon"] = "0";
            EntryOptions["UseRasCredentials"] = "1";
            // VpnStrategy, PreferredDevice and Device are the only options taken from the
            // protocol; every other option is fixed or comes from host, useSplitTunneling or
            // additionalOptions.
            EntryOptions["VpnStrategy"] = protocol.ToVpnStrategy().ToString();
            EntryOptions["ExcludedProtocols"] = "0";
            EntryOptions["LcpExtensions"] = "1";
            EntryOptions["DataEncryption"] = "256";
            EntryOptions["SwCompression"] = "0";
            EntryOptions["NegotiateMultilinkAlways"] = "1";
            EntryOptions["SkipDoubleDialDialog"] = "0";
            EntryOptions["DialMode"] = "0";
            EntryOptions["OverridePref"] = "15";
            EntryOptions["RedialAttempts"] = "0";
            EntryOptions["RedialSeconds"] = "60";
            EntryOptions["IdleDisconnectSeconds"] = "0";
            EntryOptions["RedialOnLinkFailure"] = "0";
            EntryOptions["CallbackMode"] = "0";
            EntryOptions["CustomDialDll"] = "";
            EntryOptions["CustomDialFunc"] = "";
            EntryOptions["CustomRasDialDll"] = "";
            EntryOptions["ForceSecureCompartment"] = "0";
            EntryOptions["DisableIKENameEkuCheck"] = "0";
            EntryOptions["AuthenticateServer"] = "0";
            EntryOptions["ShareMsFilePrint"] = "1";
            EntryOptions["BindMsNetClient"] = "1";
            EntryOptions["SharedPhoneNumbers"] = "0";
            EntryOptions["GlobalDeviceSettings"] = "0";
            EntryOptions["PrerequisiteEntry"] = "";
            EntryOptions["PrerequisitePbk"] = "";
            EntryOptions["PreferredPort"] = "VPN3-0";
            EntryOptions["PreferredDevice"] = protocol.ToDeviceName();
            EntryOptions["PreferredBps"] = "0";
            EntryOptions["PreferredHwFlow"] = "0";
            EntryOptions["PreferredProtocol"] = "0";
            EntryOptions["PreferredCompression"] = "0";
            EntryOptions["PreferredSpeaker"] = "0";
            EntryOptions["PreferredMdmProtocol"] = "0";
            EntryOptions["PreviewUserPw"] = "0";
            EntryOptions["PreviewDomain"] = "0";
            EntryOptions["PreviewPhoneNumber"] = "0";
            EntryOptions["ShowDialingProgress"] = "0";
            EntryOptions["ShowMonitorIconInTaskBar"] = "0";
            EntryOptions["CustomAuthKey"] = "0";
            EntryOptions["AuthRestrictions"] = "552";
            // Written as 0 when split tunneling is requested and as 1 otherwise; in a RAS
            // phonebook this flag decides whether traffic goes through the remote network's
            // gateway.
            EntryOptions["IpPrioritizeRemote"] = useSplitTunneling ? "0" : "1";
            EntryOptions["IpInterfaceMetric"] = "0";
            EntryOptions["IpHeaderCompression"] = "0";
            EntryOptions["IpAddress"] = "0.0.0.0";
            EntryOptions["IpDnsAddress"] = "0.0.0.0";
            EntryOptions["IpDns2Address"] = "0.0.0.0";
            EntryOptions["IpWinsAddress"] = "0.0.0.0";
            EntryOptions["IpWins2Address"] = "0.0.0.0";
            EntryOptions["IpAssign"] = "1";
            EntryOptions["IpNameAssign"] = "1";
            EntryOptions["IpDnsFlags"] = "0";
            EntryOptions["IpNBTFlags"] = "1";
            EntryOptions["TcpWindowSize"] = "0";
            EntryOptions["UseFlags"] = "2";
            EntryOptions["IpSecFlags"] = "0";
            EntryOptions["IpDnsSuffix"] = "";
            EntryOptions["Ipv6Assign"] = "1";
            EntryOptions["Ipv6Address"] = "::";
            EntryOptions["Ipv6PrefixLength"] = "0";
            EntryOptions["Ipv6PrioritizeRemote"] = "0";
            EntryOptions["Ipv6InterfaceMetric"] = "0";
            EntryOptions["Ipv6NameAssign"] = "1";
            EntryOptions["Ipv6DnsAddress"] = "::";
            EntryOptions["Ipv6Dns2Address"] = "::";
            EntryOptions["Ipv6Prefix"] = "0000000000000000";
            EntryOptions["Ipv6InterfaceId"] = "0000000000000000";
            EntryOptions["DisableClassBasedDefaultRoute"] = "0";
            EntryOptions["DisableMobility"] = "0";
            EntryOptions["NetworkOutageTime"] = "0";
            EntryOptions["ProvisionType"] = "0";
            EntryOptions["PreSharedKey"] = "";
            EntryOptions["NETCOMPONENTS"] = "";
            EntryOptions["ms_msclient"] = "1";
            EntryOptions["ms_server"] = "1";
            EntryOptions["MEDIA"] = "rastapi";
            EntryOptions["Port"] = "VPN3-0";
            EntryOptions["Device"] = protocol.ToDeviceName();
            // Device and DEVICE are separate keys because the dictionary uses the default
            // case-sensitive comparer, so both lines appear in the output.
            EntryOptions["DEVICE"] = "vpn";
            // A null host is stored as an empty string, so PhoneNumber always holds a non-null
            // value.
            EntryOptions["PhoneNumber"] = (host ?? "");
            EntryOptions["AreaCode"] = "";
            EntryOptions["CountryCode"] = "0";
            EntryOptions["CountryID"] = "0";
            EntryOptions["UseDialingRules"] = "0";
            EntryOptions["Comment"] = "";
            EntryOptions["FriendlyName"] = "";
            EntryOptions["LastSelectedPhone"] = "0";
            EntryOptions["PromoteAlternates"] = "0";
            EntryOptions["TryNextAlternateOnFail"] = "1";
            // Extra options are merged only after every default is set; whether an existing key
            // gets replaced is decided by AddRange and its second argument, which is true here.
            if (additionalOptions != null)
            {
                EntryOptions.AddRange(additionalOptions, true);

            }
        }
        /// <summary>
        /// Leaves EntryName null and EntryOptions empty until they are assigned; ToString on such
        /// an entry yields just "[]" followed by a newline.
        /// </summary>
        internal PhoneBookEntry()
        {

        }
        /// <summary>
        /// With EntryName "Work" and a single option Type=2, the result is "[Work]" and then
        /// "Type=2", each followed by Environment.NewLine; options come out in the dictionary's
        /// enumeration order.
        /// </summary>
        public override string ToString()
        {
            string phonebookEntry = "[" + EntryName + "]" + Environment.NewLine;
            foreach (var option in EntryOptions)
            {
                phonebookEntry = phonebookEntry + option.Key + "=" + option.Value + Environment.NewLine;
            }
            return phonebookEntry;
        }
    }
}

/*
 * JSON model of a default VPN account, read from vpn_username and vpn_password.
 */
using Newtonsoft.Json;


namespace Atom.SDK.Core.Models
{
    internal class LocalDefaultAccount
    {
        [JsonProperty("vpn_username")]
        internal string VPNUsername { get; set; }
        [JsonProperty("vpn_password")]
        internal string VPNPassword { get; set; }
    }
}

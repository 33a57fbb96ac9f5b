/*
 * Describes one candidate server for speed testing, with its host, keys, port and configuration
 * details held in snake_case properties.
 */
using Atom.Core.Helpers;
using Atom.Core.Models;
using Newtonsoft.Json;

namespace Atom.SDK.Core.Models
{
    internal class SpeedTestServer
    {
        internal string host { get; set; }
        internal string hub_key { get; set; }
        internal string acknowledgement_server { get; set; }
        internal string port_number { get; set; }
        internal int destination_country { get; set; }
        internal string server_type { get; set; }
        internal string speedtest_method { get; set; }
        internal string configuration_version { get; set; }
        internal string configuration { get; set; }
        internal bool multiport { get; set; }
        [JsonProperty("nasidentifier")]
        internal string nasidentifier { get; set; }
        [JsonProperty("filter_success")]
        internal bool? filter_success { get; set; }
        [JsonIgnore]
        internal int UDPMultiPort { get; set; }
        [JsonProperty("protocol", NullValueHandling = NullValueHandling.Ignore)]
        internal string ProtocolSlug { get { return Atom.Core.Helpers.Extensions.TransformProtocolSlug(_protocolSlug); } set { _protocolSlug = value; } }
        string _protocolSlug;
        internal string country { get; set; }
        /// <summary>
        /// Read-only alias for hub_key.
        /// </summary>
        internal string shared_key
        {
            get
            {
                return hub_key;
            }
        }
    }
}

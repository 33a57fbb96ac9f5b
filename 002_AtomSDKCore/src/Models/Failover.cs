/*
 * Failover lists per protocol, each a string array keyed by a lowercase JSON name.
 */
using Newtonsoft.Json;

namespace Atom.SDK.Core.Models
{
    public class Failover
    {
        [JsonProperty("tcp")]
        public string[] TCP { get; set; }

        [JsonProperty("l2tp")]
        public string[] L2TP { get; set; }

        /// <summary>
        /// The JSON key is "ikev", not the full protocol name.
        /// </summary>
        [JsonProperty("ikev")]
        public string[] IKEV { get; set; }

        [JsonProperty("udp")]
        public string[] UDP { get; set; }

        [JsonProperty("pptp")]
        public string[] PPTP { get; set; }

        [JsonProperty("sstp")]
        public string[] SSTP { get; set; }
    }
}

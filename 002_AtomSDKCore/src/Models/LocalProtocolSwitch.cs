/*
 * JSON model pairing a protocol_number with a protocol_id; both are integers that read as 0 when
 * absent.
 */
using Newtonsoft.Json;

namespace Atom.SDK.Core.Models
{
    internal class LocalProtocolSwitch
    {
        [JsonProperty("protocol_number")]
        internal int ProtocolNumber { get; set; }
        [JsonProperty("protocol_id")]
        internal int ProtocolId { get; set; }
    }
}

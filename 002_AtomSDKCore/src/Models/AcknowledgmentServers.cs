/*
 * JSON model for one acknowledgement server, read from the "dns" key.
 */
using Newtonsoft.Json;

namespace Atom.SDK.Core.Models
{
    internal class AcknowledgmentServers
    {
        [JsonProperty("dns")]
        internal string Dns { get; set; }

    }
}

/*
 * Holds a smart connection's host, protocol, server type and configuration version under
 * snake_case JSON names set by Newtonsoft attributes.
 */
using Newtonsoft.Json;


namespace Atom.SDK.Core.Models
{
    internal class LocalDataSmartConnect
    {
        [JsonProperty("host", NullValueHandling = NullValueHandling.Ignore)]
        internal string Host { get; set; }
        /// <summary>
        /// Ignoring nulls cannot apply to an int, so protocol_number is always written, as 0 when
        /// unset.
        /// </summary>
        [JsonProperty("protocol_number", NullValueHandling = NullValueHandling.Ignore)]
        internal int ProtocolNumber { get; set; }
        [JsonProperty("protocol", NullValueHandling = NullValueHandling.Ignore)]
        internal string Protocol { get; set; }
        [JsonProperty("server_type", NullValueHandling = NullValueHandling.Ignore)]
        internal string ServerType { get; set; }
        [JsonProperty("configuration_version", NullValueHandling = NullValueHandling.Ignore)]
        internal string ConfigurationVersion { get; set; }
    }
}

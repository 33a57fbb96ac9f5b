/*
 * JSON model of one DNS entry: name, type, configuration version, acknowledgement server, port
 * number and multiport flag.
 */
using Newtonsoft.Json;
using System;


namespace Atom.SDK.Core.Models
{
    internal class LocalDns
    {
        /// <summary>
        /// With NullValueHandling.Ignore, null strings are left out when writing, and JSON nulls
        /// are skipped when reading, so the property stays null.
        /// </summary>
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        internal string Name { get; set; }
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        internal string Type { get; set; }
        [JsonProperty("configuration_version", NullValueHandling = NullValueHandling.Ignore)]
        internal string ConfigurationVersion { get; set; }
        [JsonProperty("acknowledgement_server", NullValueHandling = NullValueHandling.Ignore)]
        internal string AcknowledgementServer { get; set; }
        /// <summary>
        /// Not nullable, so a missing port_number reads as 0.
        /// </summary>
        [JsonProperty("port_number")]
        internal int PortNumber { get; set; }
        [JsonProperty("multiport")]
        internal bool MultiPort { get; set; }

    }
}

/*
 * Json.NET reads a host check response into a username, a protocol slug and a list of versioned
 * configurations.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Atom.SDK.Core.Models
{
    class VerifyHost
    {
       [JsonProperty("username")]
        internal string Username { get; set; }

        [JsonProperty("protocol")]
        internal string ProtocolSlug { get; set; }

        [JsonProperty("configurations")]
        internal List<APIConfiguration> Configurations { get; set; }
    }

    /// <summary>
    /// One configuration text together with its version string.
    /// </summary>
    class APIConfiguration
    {
        [JsonProperty("configuration_version")]
        internal string ConfigurationVersion { get; set; }

        [JsonProperty("configuration")]
        internal string Configuration { get; set; }
    }
}

/*
 * JSON model that ties an OpenVPN configuration_version string to the list of protocols read from
 * the protocols key.
 */
using Atom.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Atom.SDK.Core.Models
{
    internal class OvpnConfiguration
    {
        [JsonProperty("configuration_version")]
        internal string ConfigurationVersion { get; set; }
        [JsonProperty("protocols")]
        internal List<Protocol> Protocol { get; set; }
    }
}

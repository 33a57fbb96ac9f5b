/*
 * Json.NET wraps the "ovpn_configuration" array of an API response into a list of
 * OvpnConfiguration models.
 */
using Atom.SDK.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class ApiOvpnConfiguration
    {
        [JsonProperty("ovpn_configuration")]
        internal List<OvpnConfiguration> OvpnConfigurations { get; set; }
    }
}

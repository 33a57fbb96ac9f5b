/*
 * Json.NET fills this wrapper from the "remote_config" object and exposes it as one
 * RemoteConfigFile.
 */
using Atom.SDK.Core.Models;
using Newtonsoft.Json;

namespace Atom.SDK.Core.DataTransferModels
{
    class RemoteConfigurationDataTransfer
    {
        [JsonProperty("remote_config")]
        internal RemoteConfigFile RemoteConfiguration { get; set; }
    }
}

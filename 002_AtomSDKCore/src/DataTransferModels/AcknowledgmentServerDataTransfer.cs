/*
 * Json.NET fills this wrapper from the "acknowledgement_servers" array of an API response.
 */
using Atom.SDK.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class AcknowledgmentServerDataTransfer
    {
        [JsonProperty("acknowledgement_servers")]
        internal List<AcknowledgmentServers> AcknowledgmentServers { get; set; }
    }
}

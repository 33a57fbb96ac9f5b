/*
 * Json.NET fills this wrapper from the "protocols" array of an API response.
 */
using Atom.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class ProtocolDataTransfer
    {
        [JsonProperty("protocols")]
        internal List<Protocol> Protocols { get; set; }
    }
}

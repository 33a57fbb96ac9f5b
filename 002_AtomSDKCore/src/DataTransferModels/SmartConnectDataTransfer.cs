/*
 * Json.NET fills this wrapper from the "smart_connect" array, giving a list of SmartConnect
 * entries.
 */
using Atom.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class SmartConnectDataTransfer
    {
        [JsonProperty("smart_connect")]
        internal List<SmartConnect> SmartConnect { get; set; }
    }
}

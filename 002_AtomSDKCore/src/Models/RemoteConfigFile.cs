/*
 * Holds remote settings for network-change optimization, OpenVPN timeout and telnet ports, each
 * mapped by its JSON key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Atom.SDK.Core.Models
{
    class RemoteConfigFile
    {
        [JsonProperty("isOptimizationOnNetworkChangeEnable")]
        internal bool IsOptimizationOnNetworkChangeEnable { get; set; }

        [JsonProperty("optimizationTimeIntervalInSeconds")]
        internal int OptimizationTimeIntervalInSeconds { get; set; }

        /// <summary>
        /// The JSON key says seconds, so the value is in seconds.
        /// </summary>
        [JsonProperty("timeoutForOpenVPNInSeconds")]
        internal int TimeoutForOpenVPN { get; set; }

        /// <summary>
        /// Ports arrive both as a list and as a separate range string.
        /// </summary>
        [JsonProperty("telnetPorts")]
        internal List<int> TelnetPortList { get; set; }

        [JsonProperty("telnetPortRange")]
        internal string TelnetPortRange { get; set; }
    }
}

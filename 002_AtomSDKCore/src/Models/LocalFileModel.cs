/*
 * Root JSON model of a local data file. It holds a reseller id and a staging flag together with
 * catalog lists (locations, protocols, accounts, configurations, channels, event names,
 * acknowledgement servers), each mapped from one snake_case key.
 */
using Atom.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Atom.SDK.Core.Models
{
    internal class LocalFileModel
    {
        [JsonProperty("reseller_id")]
        internal int ResellerId { get; set; }
        [JsonProperty("is_staging")]
        internal bool IsStaging { get; set; }
        /// <summary>
        /// None of these lists has an initializer, so a key that is missing from the JSON leaves
        /// its list null rather than empty.
        /// </summary>
        [JsonProperty("data_centers")]
        internal List<DataCenter> DataCenters { get; set; }
        [JsonProperty("countries")]
        internal List<Country> Countries { get; set; }
        [JsonProperty("cities")]
        internal List<City> Cities { get; set; }
        [JsonProperty("protocols")]
        internal List<Protocol> Protocols { get; set; }
        [JsonProperty("default_account")]
        internal List<LocalDefaultAccount> DefaultAccount { get; set; }
        [JsonProperty("ovpn_configuration")]
        internal List<OvpnConfiguration> OVPNConfiguration { get; set; }
        [JsonProperty("smart_connect")]
        internal List<SmartConnect> SmartConnects { get; set; }
        [JsonProperty("channels")]
        internal List<Channel> Channels { get; set; }
        [JsonProperty("mixpanel_event")]
        internal List<string> MixpanelEvents { get; set; }
        [JsonProperty("acknowledgement_servers")]
        internal List<AcknowledgmentServers> AcknowledgmentServers { get; set; }
        /// <summary>
        /// Uses the same Country type as the countries list; only the default_countries key tells
        /// the two lists apart.
        /// </summary>
        [JsonProperty("default_countries")]
        internal List<Country> DefaultRecommendedCountries { get; set; }

    }
}

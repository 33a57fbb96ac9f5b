/*
 * Holds a country's name and slug, mapped from JSON "name" and "slug".
 */
using Newtonsoft.Json;

namespace Atom.SDK.Core.Models
{
    class SmartConnectConnectedCountry
    {
        [JsonProperty("name")]
        internal string Name { get; set; }

        [JsonProperty("slug")]
        internal string Slug { get; set; }
    }
}
